/*
 * Runs a single-instance, byte-mode named pipe server on a thread-pool task. It waits for a
 * client, reads framed packets and hands each one to the callback. When that client goes, it
 * disposes the pipe and opens a new one. The connected pipe is published in m_pipe under
 * m_writeLock, which the reading task shares with PipeAsyncWrite, getStatus and
 * StopNamedPipeServer, so writes only reach the client now connected. m_cancel is created once and
 * never renewed, so after StopNamedPipeServer a later StartNamedPipeServer ends at once.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Jalvatec.GS;
using Jalvatec.GS.Logger;

namespace GS
{
    /// <summary>
    /// Named pipe server that GS-Manager (gs-m.exe) connects to: hands each VGI packet it reads to the callback
    /// and writes the notifications back. When GS-Manager leaves, it waits for the next one.
    /// </summary>
    public class CNamedPipeServer
    {
        private const string className = "CNamedPipeServer";
        /// <summary>
        /// A packet is this header plus a payload whose length is the UInt32 in header bytes 4 to
        /// 7.
        /// </summary>
        private const int VGI_HEADER_SIZE = 12;

        private readonly string m_pipeName;
        /// <summary>
        /// Held for every read or change of m_pipe and for a whole write, so writes never
        /// interleave and no pipe is disposed mid-write.
        /// </summary>
        private readonly object m_writeLock = new object();
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        private NamedPipeServerStream m_pipe;

        public CNamedPipeServer(string pipeName)
        {
            m_pipeName = pipeName;
        }

        /// <summary>
        /// Returns at once; the callback is later called from serve's thread-pool thread, one
        /// packet at a time.
        /// </summary>
        public void StartNamedPipeServer(DelegateNotifyData callback)
        {
            Task.Run(() => serve(callback, m_cancel.Token));
        }

        public bool getStatus()
        {
            lock (m_writeLock)
            {
                return m_pipe != null && m_pipe.IsConnected;
            }
        }

        public void StopNamedPipeServer()
        {
            Log.d(className, "StopNamedPipeServer");
            // Cancelling first keeps serve from opening another pipe once this one is disposed.
            m_cancel.Cancel();
            lock (m_writeLock)
            {
                m_pipe?.Dispose();
                m_pipe = null;
            }
        }

        /// <summary>
        /// Writes synchronously; gives false when no client is connected or the write throws, which
        /// is only logged.
        /// </summary>
        public bool PipeAsyncWrite(byte[] buffer, int length)
        {
            lock (m_writeLock)
            {
                if (m_pipe == null || !m_pipe.IsConnected)
                    return false;
                try
                {
                    m_pipe.Write(buffer, 0, length);
                    m_pipe.Flush();
                    return true;
                }
                catch (Exception e)
                {
                    Log.d(className, "Write failed: {0}", e.Message);
                    return false;
                }
            }
        }

        private async Task serve(DelegateNotifyData callback, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                NamedPipeServerStream pipe = null;
                try
                {
                    // One instance at a time: the next one is made only after finally has disposed
                    // this one.
                    pipe = new NamedPipeServerStream(m_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    // Cancellation here is caught below with pipe already set, so there is no
                    // delay and the loop ends.
                    await pipe.WaitForConnectionAsync(token);
                    lock (m_writeLock)
                    {
                        m_pipe = pipe;
                    }
                    Log.d(className, "GS-Manager connected.");

                    byte[] header = new byte[VGI_HEADER_SIZE];
                    while (true)
                    {
                        // Throws when the client closes the pipe, which ends this client's session
                        // through the catch.
                        await pipe.ReadExactlyAsync(header, token);
                        // Example: length bytes 10 00 00 00 give a 12 + 16 = 28-byte packet, read
                        // in the machine's byte order.
                        byte[] packet = new byte[VGI_HEADER_SIZE + BitConverter.ToUInt32(header, 4)];
                        header.CopyTo(packet, 0);
                        await pipe.ReadExactlyAsync(packet, VGI_HEADER_SIZE, packet.Length - VGI_HEADER_SIZE, token);
                        // The callback gets the whole packet, header included, and the next read
                        // waits until it returns.
                        callback(TYPE_PIPE_NOTIFY.DATA_IN, "", packet);
                    }
                }
                catch (Exception e)
                {
                    Log.d(className, "GS-Manager disconnected: {0}", e.Message);
                    // the pipe could not be made: try again a little later
                    if (pipe == null)
                        await Task.Delay(1000);
                }
                finally
                {
                    lock (m_writeLock)
                    {
                        // StopNamedPipeServer may already have cleared it, so only this pipe is
                        // cleared.
                        if (m_pipe == pipe)
                            m_pipe = null;
                    }
                    pipe?.Dispose();
                }
            }
        }
    }
}
