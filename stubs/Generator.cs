// Stand-in for the Nortaren X-ray generator, a device: it speaks the generator's 14-byte packets over UDP
// (127.0.0.1:8080) or a serial device, keeps its own state and answers each command with the matching updates.
// It carries only what GS.NORTAREN sends and reads; it is not the generator's firmware.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

namespace GeneratorStandIn
{
    public class Generator : IDisposable
    {
        public const int UdpPort = 8080;
        private const int PACKET_SIZE = 14;
        private const byte FROM_GENERATOR = 0x02;

        private static readonly Dictionary<byte, string> Names = new Dictionary<byte, string>
        {
            { 1, "CONNECT" }, { 10, "SET_RKVMATIME" }, { 11, "SET_RKV" }, { 12, "SET_RMA" }, { 13, "SET_RTIME" },
            { 21, "SET_NO_BUCKY" }, { 22, "SET_BUCKY1" }, { 23, "SET_BUCKY2" }, { 30, "SET_AEC" },
            { 33, "SET_AEC_SCREEN_SLOW" }, { 34, "SET_AEC_SCREEN_NORMAL" }, { 35, "SET_AEC_SCREEN_FAST" },
            { 40, "SET_AEC_DENSITY" }, { 60, "SET_XRAY_ENABLE" }, { 91, "SET_RESET" }, { 92, "SET_REBOOT" },
            { 95, "SET_SOFTWARE_EXP" }, { 96, "SET_FOCAL_SPOT" }, { 110, "SET_TIME_MAS_SELECT" }, { 115, "SET_2POINT_RKVMAS" },
            { 201, "UPDATE_RKVMATIME" }, { 202, "UPDATE_BUCKY" }, { 203, "UPDATE_AEC" }, { 230, "UPDATE_TIME_MAS_SELECT" },
            { 240, "UPDATE_EXP_STATE" }, { 241, "UPDATE_HU_PERCENT" }, { 243, "UPDATE_FOCAL_SPOT" },
            { 245, "UPDATE_FB_RKVMATIME" }, { 246, "UPDATE_XRAY_ENABLE" }, { 253, "UPDATE_WARNING" }, { 254, "UPDATE_ERROR" },
        };

        private readonly List<double> m_ma;
        private readonly List<double> m_ms;
        private readonly TextWriter m_output;
        private readonly object m_lock = new object();
        private UdpClient m_udp;
        private IPEndPoint m_gs;
        private SerialPort m_serial;

        // the generator's state
        private byte m_kv = 70;
        private byte m_maIndex;
        private byte m_timeIndex;
        private byte m_masIndex;
        private byte m_bucky;
        private byte m_chamber;
        private byte m_field;
        private byte m_screen = 2;
        private byte m_densityIndex;
        private byte m_select = 1;
        private byte m_hu;
        private byte m_focus = 1;
        private byte m_xray;
        private byte m_warning;
        private readonly byte[] m_errors = new byte[3];

        /// <summary>Reads the MA and MS tables of the GS's config; prints each packet to output.</summary>
        public Generator(string configFile, TextWriter output)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(configFile);
            m_ma = table(xml, "MA");
            m_ms = table(xml, "MS");
            m_output = output;
        }

        private static List<double> table(XmlDocument xml, string name)
        {
            return xml.GetElementsByTagName(name)[0].ChildNodes.OfType<XmlElement>()
                .Select(item => double.Parse(item.GetAttribute("Value"), CultureInfo.InvariantCulture)).ToList();
        }

        public void StartUdp()
        {
            m_udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, UdpPort));
            run(() =>
            {
                IPEndPoint from = null;
                byte[] packet = m_udp.Receive(ref from);
                m_gs = from;
                return packet;
            });
            m_output.WriteLine("listening on UDP " + m_udp.Client.LocalEndPoint);
        }

        public void StartSerial(string device)
        {
            m_serial = new SerialPort(device);
            m_serial.Open();
            run(() =>
            {
                byte[] packet = new byte[PACKET_SIZE];
                m_serial.BaseStream.ReadExactly(packet);
                return packet;
            });
            m_output.WriteLine("listening on " + device);
        }

        private void run(Func<byte[]> read)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (true)
                        receive(read());
                }
                catch (Exception)
                {
                    m_output.WriteLine("link closed");
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            m_udp?.Dispose();
            m_serial?.Dispose();
        }

        /// <summary>A line typed on the input: "error CODE", "warning CODE" (hex) or "hu N".</summary>
        public void Command(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            lock (m_lock)
            {
                if (words.Length == 2 && words[0] == "error" && byte.TryParse(words[1], NumberStyles.HexNumber, null, out m_errors[0]))
                    send(254, m_errors);
                else if (words.Length == 2 && words[0] == "warning" && byte.TryParse(words[1], NumberStyles.HexNumber, null, out m_warning))
                    send(253, m_warning);
                else if (words.Length == 2 && words[0] == "hu" && byte.TryParse(words[1], out m_hu))
                    send(241, m_hu);
                else
                    m_output.WriteLine("commands: error CODE, warning CODE (hex), hu N");
            }
        }

        private void receive(byte[] packet)
        {
            lock (m_lock)
            {
                if (packet.Length != PACKET_SIZE || packet[0] != 0xF0 || packet[1] != 0x0A || packet[13] != 0x0F || packet[12] != checksum(packet))
                {
                    m_output.WriteLine("<- bad packet " + BitConverter.ToString(packet));
                    return;
                }
                byte[] data = packet.Skip(4).Take(8).ToArray();
                print("<-", packet[3], data);
                answer(packet[3], data);
            }
        }

        private void answer(byte command, byte[] d)
        {
            switch (command)
            {
                case 1:
                case 92:
                    sendDose();
                    send(202, m_bucky);
                    sendAec();
                    send(230, m_select);
                    send(240, 0);
                    send(241, m_hu);
                    send(243, m_focus);
                    send(246, m_xray);
                    send(253, m_warning);
                    send(254, m_errors);
                    break;
                case 10:
                    m_kv = d[0];
                    m_maIndex = d[1];
                    m_timeIndex = d[2];
                    sendDose();
                    break;
                case 11:
                    m_kv = d[0];
                    sendDose();
                    break;
                case 12:
                    m_maIndex = d[0];
                    sendDose();
                    break;
                case 13:
                    m_timeIndex = d[0];
                    sendDose();
                    break;
                case 115:
                    m_kv = d[0];
                    m_masIndex = d[1];
                    sendDose();
                    break;
                case 21:
                case 22:
                case 23:
                    m_bucky = (byte)(command - 21);
                    send(202, m_bucky);
                    break;
                case 30:
                    m_chamber = d[0];
                    m_field = d[1];
                    sendAec();
                    break;
                case 33:
                case 34:
                case 35:
                    m_screen = (byte)(command - 32);
                    sendAec();
                    break;
                case 40:
                    m_densityIndex = d[0];
                    sendAec();
                    break;
                case 96:
                    m_focus = d[0];
                    send(243, m_focus);
                    break;
                case 110:
                    m_select = d[0];
                    send(230, m_select);
                    break;
                case 60:
                    m_xray = d[0];
                    send(246, m_xray);
                    break;
                case 91:
                    Array.Clear(m_errors);
                    m_warning = 0;
                    send(254, m_errors);
                    send(253, m_warning);
                    break;
                case 95:
                    expose();
                    break;
            }
        }

        /// <summary>Ready, exposure, the measured kV, mA and ms (x 10, little-endian), normal, and the heat units up.</summary>
        private void expose()
        {
            send(240, 1);
            send(240, 2);
            byte[] measured = new[] { m_kv * 10.0, m_ma[m_maIndex] * 10, m_ms[m_timeIndex] * 1000 * 10 }
                .SelectMany(value => BitConverter.GetBytes((ushort)Math.Round(value))).ToArray();
            send(245, measured);
            send(240, 0);
            m_hu = (byte)Math.Min(100, m_hu + 1);
            send(241, m_hu);
        }

        private void sendDose()
        {
            send(201, m_kv, m_maIndex, m_timeIndex, m_masIndex);
        }

        private void sendAec()
        {
            send(203, m_chamber, m_field, m_screen, m_densityIndex);
        }

        private void send(byte update, params byte[] data)
        {
            byte[] packet = new byte[PACKET_SIZE];
            packet[0] = 0xF0;
            packet[1] = 0x0A;
            packet[2] = FROM_GENERATOR;
            packet[3] = update;
            data.CopyTo(packet, 4);
            packet[12] = checksum(packet);
            packet[13] = 0x0F;

            print("->", update, data);
            if (m_serial != null)
                m_serial.Write(packet, 0, packet.Length);
            else if (m_gs != null)
                m_udp.Send(packet, packet.Length, m_gs);
        }

        private static byte checksum(byte[] packet)
        {
            byte sum = 0;
            for (int i = 2; i < 12; i++)
                sum ^= packet[i];
            return sum;
        }

        private void print(string direction, byte command, byte[] data)
        {
            string name;
            if (!Names.TryGetValue(command, out name))
                name = command.ToString();
            m_output.WriteLine(direction + " " + name + " " + string.Join(" ", data));
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: GeneratorStandIn GS.NORTAREN.xml [serial device]");
                return;
            }

            using (Generator generator = new Generator(args[0], Console.Out))
            {
                if (args.Length > 1)
                    generator.StartSerial(args[1]);
                else
                    generator.StartUdp();

                string line;
                while ((line = Console.ReadLine()) != null)
                    generator.Command(line);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
