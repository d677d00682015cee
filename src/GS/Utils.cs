/*
 * Static helpers that turn structures into bytes and back through Marshal, and strings into
 * one-byte-per-character zero-terminated bytes and back.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GS
{
    /// <summary>
    /// Conversions between VGI packets and their structures and strings (one byte a character, null-terminated).
    /// </summary>
    public static class Utils
    {
        public static byte[] StructToByte(object obj)
        {
            int size = Marshal.SizeOf(obj);
            byte[] buffer = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                // false because the fresh block holds no earlier structure; finally frees it even
                // if this throws.
                Marshal.StructureToPtr(obj, ptr, false);
                Marshal.Copy(ptr, buffer, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return buffer;
        }

        public static T ByteToStruct<T>(byte[] buffer)
        {
            // Pinned so the buffer can't move while read; it must hold at least Marshal.SizeOf<T>
            // bytes.
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        public static int ObjectSizeOf(object obj)
        {
            return Marshal.SizeOf(obj);
        }

        public static byte[] StringToNullByte(string str)
        {
            // Example: "AB" gives 41 42 00.
            return Encoding.Latin1.GetBytes(str + "\0");
        }

        public static string BytesToNullString(byte[] buffer, int offset, int length)
        {
            // Searches only the window; with no zero the whole window is used, e.g. offset 2,
            // length 4 over 'H' 'i' 00 'x' gives "Hi".
            int end = Array.IndexOf(buffer, (byte)0, offset, length);
            return Encoding.Latin1.GetString(buffer, offset, (end < 0 ? offset + length : end) - offset);
        }
    }
}
