/*
 * Carries generator bytes as UDP datagrams through IGeneratorIO. The server address, server port
 * and local port are set first, and Connect builds and binds the socket from them. Write then
 * sends each message to the server endpoint, while Read waits for one datagram from any sender.
 * Errors close the socket but keep the reference.
 */
using System;
using System.Net;
using System.Net.Sockets;


namespace Jalvatec.GS
{
    public class VxUDP : IGeneratorIO
    {
        private const string className = "VxUDP";

        /// <summary>
        /// Local port to bind; left at 0, it lets the system choose a free port.
        /// </summary>
        private int m_myPort;
        /// <summary>
        /// Each ReceiveFrom updates this to the sender of the last datagram.
        /// </summary>
        private EndPoint m_epRemote;
        private Socket m_client;
        private IPEndPoint m_serverEP;
        private IPEndPoint m_reader;
        /// <summary>
        /// Read only when Connect builds the server endpoint, so changes made after Connect take
        /// effect at the next Connect.
        /// </summary>
        private string m_serverIpAddr = "127.0.0.1";
        private int m_serverPort = 8080;

        public VxUDP()
        {

        }

        ~VxUDP()
        {
            DisConnect();
            m_client = null;
        }

        public bool Connect()
        {
            m_client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Binds on every local IPv4 address; Bind throws if the port is in use, and
            // IPAddress.Parse throws on a malformed server address, both before the checks below.
            m_reader = new IPEndPoint(IPAddress.Any, m_myPort);
            m_serverEP = new IPEndPoint(IPAddress.Parse(m_serverIpAddr), m_serverPort);

            m_epRemote = m_reader;

            m_client.Bind(m_reader);

            if (m_client == null || m_reader == null || m_serverEP == null)
                return false;

            return true;
        }

        public bool DisConnect()
        {
            if (m_client != null)
                m_client.Close();

            // Returns false whether or not a socket was closed. m_client is kept, so later Write
            // and Read calls on the closed socket report failure.
            return false;
        }

        public bool Write(byte[] msg)
        {
            if (m_client != null)
            {
                try
                {
                    m_client.SendTo(msg, msg.Length, SocketFlags.None, m_serverEP);
                }
                catch (Exception e)
                {
                    Logger.Log.i(className, "Write error :" + e.ToString());
                    return false;
                }
            }
            return m_client != null;
        }

        public byte[] Read()
        {
            // Fixed 14-byte buffer for one datagram.
            Byte[] recv_msg = new byte[14];
            int recv = 0;
        
            if (m_client != null)
            {
                Array.Clear(recv_msg, 0, recv_msg.Length);//초기화
                try
                {
                    recv = m_client.ReceiveFrom(recv_msg, ref m_epRemote);
                }
                catch (Exception e)
                {
                    Logger.Log.i(className, "UDP closed. :{0}", e.ToString());
                    DisConnect();
                }
                

            }

            // The whole 14-byte buffer is returned even for a shorter datagram, so a 6-byte
            // datagram comes back with 8 trailing zeros; no data or an error gives null.
            if(recv>0)
                return recv_msg;

            return null;
        }

        public bool SetServerIpAddr(string addr)
        {
            m_serverIpAddr = addr;
            return true;
        }

        public bool SetServerPort(int port)
        {
            m_serverPort = port;
            return true;
        }

        public bool SetMyPort(int port)
        {
            m_myPort = port;
            return true;
        }
    }
}
