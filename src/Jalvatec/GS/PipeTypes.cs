/*
 * Defines the pieces of a named-pipe link: a callback delegate tagged by notification kind, a
 * transport kind and a fixed-layout packet.
 */
using System.Runtime.InteropServices;

namespace Jalvatec.GS
{
    public delegate void DelegateNotifyData(TYPE_PIPE_NOTIFY enType, string strMessage, byte[] rcvData);

    public enum TYPE_PIPE_NOTIFY : int
    {
        USER,
        ERROR,
        DATA_IN,
        DATA_OUT,
    }
        
    public enum VxIO : int
    {
        SERIAL,
        BLUETOOTH,
        TCP,
        UDP
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SNamedPipePacket
    {
        public int nCmd;
        public uint dwProcessID;
        public uint dwSessionID;
        /// <summary>
        /// ByValTStr embeds a 260-character ANSI buffer, so longer strings are cut to 259
        /// characters plus a null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szArgsMsg;
    }

}
