using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Jalvatec;
using Xunit;

namespace GS.NORTAREN.Tests
{
    /// <summary>Pipe client acting as GS-Manager: sends VGI commands and collects the notifications.</summary>
    internal sealed class GsManager : IDisposable
    {
        /// <summary>
        /// The name must match the GS's pipe server.
        /// </summary>
        private readonly NamedPipeClientStream m_pipe = new NamedPipeClientStream(".", "Jalvatec_Generator_GS", PipeDirection.InOut, PipeOptions.Asynchronous);
        private readonly BlockingCollection<(uint id, byte[] payload)> m_notifications = new BlockingCollection<(uint, byte[])>();
        private readonly Task m_connected;

        /// <summary>Starts connecting, as GS-Manager does while it starts the GS.</summary>
        public GsManager()
        {
            // Send waits on this task. A connect that times out after 10 s makes Send throw and
            // ends the reader.
            m_connected = m_pipe.ConnectAsync(10000);
            Task.Run(async () =>
            {
                try
                {
                    await m_connected;
                    // Header: signature at 0, payload length at 4, id at 8, the same layout Send
                    // writes.
                    byte[] header = new byte[12];
                    while (true)
                    {
                        // The end of the pipe or a failed connect throws, and the catch marks the
                        // queue complete. That is what lets Closed return true.
                        await m_pipe.ReadExactlyAsync(header);
                        byte[] payload = new byte[BitConverter.ToUInt32(header, 4)];
                        await m_pipe.ReadExactlyAsync(payload);
                        m_notifications.Add((BitConverter.ToUInt32(header, 8), payload));
                    }
                }
                catch (Exception)
                {
                    m_notifications.CompleteAdding();
                }
            });
        }

        /// <summary>Sends a command with its payload: bytes, ints, doubles and null-terminated strings.</summary>
        public void Send(uint command, params object[] values)
        {
            m_connected.Wait();
            List<byte> payload = new List<byte>();
            foreach (object value in values)
            {
                switch (value)
                {
                    // Values are appended in argument order. Any type not listed adds nothing.
                    case byte b: payload.Add(b); break;
                    case int i: payload.AddRange(BitConverter.GetBytes(i)); break;
                    case double d: payload.AddRange(BitConverter.GetBytes(d)); break;
                    // Strings go out in Latin-1 with a terminating zero byte.
                    case string text: payload.AddRange(Encoding.Latin1.GetBytes(text + "\0")); break;
                }
            }

            byte[] packet = new byte[12 + payload.Count];
            BitConverter.GetBytes(Protocol_VGI.VGI_HEADER_SIG).CopyTo(packet, 0);
            BitConverter.GetBytes(payload.Count).CopyTo(packet, 4);
            BitConverter.GetBytes(command).CopyTo(packet, 8);
            payload.CopyTo(packet, 12);
            m_pipe.Write(packet);
        }

        /// <summary>The notifications up to and with the next one of this id.</summary>
        public List<(uint id, byte[] payload)> Until(uint id)
        {
            List<(uint, byte[])> taken = new List<(uint, byte[])>();
            while (true)
            {
                // Each notification has 5 s to arrive. On failure, the message lists the ids
                // received so far.
                if (!m_notifications.TryTake(out var notification, 5000))
                    Assert.Fail("No " + Protocol_VGI.VGICodeToStr((int)id) + "; got " + string.Join(", ", taken.ConvertAll(n => Protocol_VGI.VGICodeToStr((int)n.Item1))));
                taken.Add(notification);
                if (notification.id == id)
                    return taken;
            }
        }

        /// <summary>The payload of the next notification of this id.</summary>
        public byte[] Next(uint id)
        {
            List<(uint id, byte[] payload)> taken = Until(id);
            return taken[taken.Count - 1].payload;
        }

        /// <summary>The first payload of each of these ids, taken until all have come.</summary>
        public Dictionary<uint, byte[]> Collect(params uint[] ids)
        {
            Dictionary<uint, byte[]> collected = new Dictionary<uint, byte[]>();
            foreach (uint id in ids)
            {
                // An id already met while waiting for an earlier one is not waited for again.
                // TryAdd keeps the first payload of each id.
                if (!collected.ContainsKey(id))
                    Until(id).ForEach(n => collected.TryAdd(n.id, n.payload));
            }
            return collected;
        }

        /// <summary>True when the GS closes the pipe within 5 s.</summary>
        public bool Closed()
        {
            // Drains until nothing arrives for 5 s. IsCompleted is true only if the reader stopped
            // and the queue is empty.
            while (m_notifications.TryTake(out _, 5000))
            {
            }
            return m_notifications.IsCompleted;
        }

        public void Dispose()
        {
            m_pipe.Dispose();
        }

        public static string String(byte[] payload)
        {
            return Encoding.Latin1.GetString(payload).TrimEnd('\0');
        }

        /// <summary>A list of entries, each a length byte and a null-terminated string.</summary>
        public static List<string> Strings(byte[] payload)
        {
            List<string> entries = new List<string>();
            // Each entry is its length byte followed by that many bytes. For example, 3,'A','B',0
            // gives "AB" and the next entry starts 4 bytes on.
            for (int i = 0; i < payload.Length; i += payload[i] + 1)
                entries.Add(Encoding.Latin1.GetString(payload, i + 1, payload[i]).TrimEnd('\0'));
            return entries;
        }
    }
}
