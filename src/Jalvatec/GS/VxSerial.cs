/*
 * Carries generator bytes over a serial port through IGeneratorIO. The setters configure the one
 * SerialPort before Connect, which opens the named port or, when none was set, scans the system's
 * ports and keeps the first that opens. Read and Write close the port on any I/O error, and the
 * finalizer closes it too.
 */
using System;
using System.Windows;
using System.IO.Ports;

using Jalvatec.GS.Logger;

namespace Jalvatec.GS
{
    public class VxSerial : IGeneratorIO
    {
        private const string className = "VxSerial";
        /// <summary>
        /// The port name stays "NoPort" until SetPort is called, and Connect reads that name as a
        /// request to scan.
        /// </summary>
        private SerialPort m_SerialPort = null;

        public VxSerial()
        {
            m_SerialPort = new SerialPort();
            m_SerialPort.PortName = "NoPort";
        }

        ~VxSerial()
        {
            // Closes the port when the object is collected, then drops the reference, after which
            // Read and Write skip the port.
            DisConnect();
            m_SerialPort = null;
        }

        public bool SetBaudRate(int rate)
        {
            // SerialPort validates the value, so an invalid rate such as 0 throws here instead of
            // returning false.
            m_SerialPort.BaudRate = rate;
            return true;
        }

        public bool SetPort(string port)
        {
            m_SerialPort.PortName = port;
            return true;
        }

        public bool SetParity(Parity parity)
        {
            m_SerialPort.Parity = parity;
            return true;
        }

        public bool SetStopBit(StopBits bits)
        {
            m_SerialPort.StopBits = bits;
            return true;
        }

        public bool SetDTR(bool bEnable)
        {
            m_SerialPort.DtrEnable = bEnable;
            return true;
        }

        public bool SetRTS(bool bEnable)
        {
            m_SerialPort.RtsEnable = bEnable;
            return true;
        }

        public bool Connect()
        {
            if (m_SerialPort.PortName != "NoPort")
            {
                try
                {
                    Log.d(className, "port open :{0}", m_SerialPort.PortName);
                    m_SerialPort.Open();
                    return true;
                }
                catch (Exception ex)
                {
                    Log.d(className, "Port open failed.");
                    m_SerialPort.Close();
                    return false;
                }
            }
            else
            {
                string[] ports = System.IO.Ports.SerialPort.GetPortNames();

                if (ports.Length == 0)
                    return false;
                // Ports are tried in the order GetPortNames returns them. When all fail, PortName
                // is left as the last one tried, so the next Connect opens only that name instead
                // of scanning again.
                foreach (string port in ports)
                {
                    m_SerialPort.PortName = port;
                    try
                    {
                        m_SerialPort.Open();
                        Log.d(className, "port open :{0}", port);
                        return true;
                    }
                    catch (Exception)
                    {
                        m_SerialPort.Close();
                        continue;
                    }
                }
            }

            return false;
        }

        public bool DisConnect()
        {
            if (m_SerialPort == null)
                return true;

            // the reading thread closes the port when its read fails, as OnStop's close makes it do
            lock (m_SerialPort)
                m_SerialPort.Close();
            return true;
        }

        public byte[] Read()
        {
            // Reads at most 256 bytes per call.
            Byte[] recv_msg = new byte[256];

            int readlen = 0;
            if (m_SerialPort != null)
            {
                try
                {
                    readlen = m_SerialPort.Read(recv_msg, 0, recv_msg.Length);
                }
                catch (Exception e)
                {
                    // After an error the port is closed and readlen stays 0, so the caller gets an
                    // empty array.
                    Log.i(className, "Port closed.");
                    DisConnect();
                }

            }

            // Trims the buffer to the bytes read: 10 bytes give a 10-byte array, and a full
            // 256-byte read returns the buffer itself.
            if (readlen != recv_msg.Length)
            {
                byte[] ret = new byte[readlen];
                Array.Copy(recv_msg, ret, readlen);
                return ret;
            }

            return recv_msg;
        }

        public bool Write(byte[] data)
        {
            // With no port object the write is skipped and true is still returned; only an
            // exception from the port gives false.
            if (m_SerialPort != null)
            {
                try
                {
                    m_SerialPort.Write(data, 0, data.Length);
                }
                catch (Exception e)
                {
                    Log.i(className, "Port closed. " + e.ToString());
                    
                    DisConnect();
                    return false;
                }
            }

            return true;
        }
    }
}
