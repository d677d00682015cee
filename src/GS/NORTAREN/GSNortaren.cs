/*
 * Links a generator to the VxComm command set. OnConnect opens a serial, TCP or UDP link chosen by
 * the configured connection type. It starts a background reader, sends CONNECT and waits for any
 * valid packet. The reader joins received bytes, cuts them into checked 14-byte packets, stores
 * each update in m_Generator and passes it on through the Notify methods. Set, Up/Down and dose
 * commands only send packets, as this class writes m_Generator only in onPacket. Get commands
 * therefore notify the values from the generator's last updates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Jalvatec;
using Jalvatec.GS;
using Jalvatec.GS.Logger;

namespace GS.NORTAREN
{
    /// <summary>
    /// Generator server of the Nortaren series: GS-Manager's commands go to the generator as 14-byte packets,
    /// the generator's updates come back to GS-Manager as notifications.
    /// </summary>
    internal class GSNortaren : VxComm
    {
        private const string className = "GSNortaren";

        #region Packet

        /// <summary>
        /// Layout: bytes 0-1 header, 2 direction, 3 command or update code, 4-11 data, 12 checksum,
        /// 13 tail.
        /// </summary>
        private const int PACKET_SIZE = 14;
        private const byte HEADER1 = 0xF0;
        private const byte HEADER2 = 0x0A;
        private const byte TAIL = 0x0F;
        private const byte TO_GENERATOR = 0x01;
        private const int CHECKSUM_INDEX = 12;
        private const int DATA_INDEX = 4;

        // GS -> generator
        private const byte CONNECT = 1;
        private const byte SET_RKVMATIME = 10;
        private const byte SET_RKV = 11;
        private const byte SET_RMA = 12;
        private const byte SET_RTIME = 13;
        private const byte SET_NO_BUCKY = 21;           // SET_BUCKY1, SET_BUCKY2 follow
        private const byte SET_AEC = 30;
        private const byte SET_AEC_SCREEN_SLOW = 33;    // SET_AEC_SCREEN_NORMAL, SET_AEC_SCREEN_FAST follow
        private const byte SET_AEC_DENSITY = 40;
        private const byte SET_XRAY_ENABLE = 60;
        private const byte SET_RESET = 91;
        private const byte SET_REBOOT = 92;
        private const byte SET_SOFTWARE_EXP = 95;
        private const byte SET_FOCAL_SPOT = 96;
        private const byte SET_TIME_MAS_SELECT = 110;
        private const byte SET_2POINT_RKVMAS = 115;

        // generator -> GS
        private const byte UPDATE_RKVMATIME = 201;
        private const byte UPDATE_BUCKY = 202;
        private const byte UPDATE_AEC = 203;
        private const byte UPDATE_TIME_MAS_SELECT = 230;
        private const byte UPDATE_EXP_STATE = 240;
        private const byte UPDATE_HU_PERCENT = 241;
        private const byte UPDATE_FOCAL_SPOT = 243;
        private const byte UPDATE_FB_RKVMATIME = 245;
        private const byte UPDATE_XRAY_ENABLE = 246;
        private const byte UPDATE_WARNING = 253;
        private const byte UPDATE_ERROR = 254;

        // SET_TIME_MAS_SELECT / UPDATE_TIME_MAS_SELECT
        private const byte SELECT_TIME = 1;
        private const byte SELECT_MAS = 2;

        #endregion Packet

        /// <summary>
        /// Milliseconds OnConnect waits for the first valid packet after CONNECT.
        /// </summary>
        private const int CONNECT_TIMEOUT = 3000;

        private readonly VxGenerator m_Generator;
        private IGeneratorIO m_IO;
        private Thread m_ReadThread;
        /// <summary>
        /// Set by OnConnect and OnStop and read on the reader thread; the reader also clears it
        /// when the link ends, which OnGetStatus then reports.
        /// </summary>
        private volatile bool m_bRunning;
        /// <summary>
        /// Set by onPacket for every valid packet, whatever its code; OnConnect resets and waits on
        /// it, and OnGetStatus polls it.
        /// </summary>
        private readonly ManualResetEvent m_FirstPacket = new ManualResetEvent(false);

        // measured in the last exposure
        private int m_nFBKV;
        private double m_dFBMA;
        private double m_dFBMS;

        public GSNortaren(string configFile) : this(new VxGenerator(configFile))
        {
        }

        private GSNortaren(VxGenerator generator) : base(generator)
        {
            m_Generator = generator;
            InitReceptorList();
            InitializeVxComm();
        }

        #region Generator link

        public override bool OnConnect()
        {
            Log.d(className, "OnConnect type :{0}", m_Generator.ConnectionType);

            VxIO type;
            // An unknown connection type fails before any link is made.
            if (!Enum.TryParse(m_Generator.ConnectionType, out type))
                return false;

            switch (type)
            {
                case VxIO.SERIAL:
                case VxIO.BLUETOOTH:
                    VxSerial serial = new VxSerial();
                    serial.SetPort(m_Generator.Port);
                    m_IO = serial;
                    break;
                case VxIO.TCP:
                    m_IO = new VxTCP();
                    break;
                // Every parsed type other than SERIAL, BLUETOOTH and TCP gets UDP.
                default:
                    m_IO = new VxUDP();
                    break;
            }

            if (!m_IO.Connect())
            {
                Log.d(className, "Failed to connect the generator.");
                return false;
            }

            // The reader runs before CONNECT is sent, so the answer is read.
            m_bRunning = true;
            m_ReadThread = new Thread(readPackets);
            m_ReadThread.IsBackground = true;
            m_ReadThread.Start();

            // Clears a signal left from an earlier connection.
            m_FirstPacket.Reset();
            send(CONNECT);
            // Any valid packet counts as the answer; on a timeout the link and reader stay open
            // until OnStop.
            if (!m_FirstPacket.WaitOne(CONNECT_TIMEOUT))
            {
                Log.d(className, "No answer from the generator.");
                return false;
            }

            Log.d(className, "Generator connected.");
            return true;
        }

        public override bool OnStop()
        {
            Log.d(className, "OnStop");
            // Cleared before DisConnect so the reader, once its Read returns, leaves the loop
            // instead of handling more data; Join gives it up to 1 s.
            m_bRunning = false;
            if (m_IO != null)
                m_IO.DisConnect();
            if (m_ReadThread != null)
                m_ReadThread.Join(1000);
            StopVxComm();
            return true;
        }

        /// <summary>
        /// Data goes to offsets 4 onward and must fit the 8 bytes before the checksum; unused bytes
        /// stay zero. Example: SET_RKV with 70 (0x46) gives F0 0A 01 0B 46 00 00 00 00 00 00 00 4C
        /// 0F. Gives false before OnConnect or when the write fails.
        /// </summary>
        private bool send(byte command, params byte[] data)
        {
            byte[] packet = new byte[PACKET_SIZE];
            packet[0] = HEADER1;
            packet[1] = HEADER2;
            packet[2] = TO_GENERATOR;
            packet[3] = command;
            data.CopyTo(packet, DATA_INDEX);
            // The checksum covers bytes 2 to 11, so it is taken only after command and data are in
            // place.
            packet[CHECKSUM_INDEX] = checksum(packet);
            packet[PACKET_SIZE - 1] = TAIL;

            Log.d(className, "Send command {0} : {1}", command, BitConverter.ToString(data));
            return m_IO != null && m_IO.Write(packet);
        }

        private static byte checksum(byte[] packet)
        {
            // Header and tail are left out; for CONNECT with no data the result is 01 ^ 01 = 00.
            byte sum = 0;
            for (int i = 2; i < CHECKSUM_INDEX; i++)
                sum ^= packet[i];
            return sum;
        }

        /// <summary>
        /// Reads from the link until it closes or OnStop: UDP gives a packet a datagram, serial a byte stream.
        /// </summary>
        private void readPackets()
        {
            // Kept across reads, so a packet split over two reads is completed by the next one.
            List<byte> received = new List<byte>();

            while (m_bRunning)
            {
                byte[] data = m_IO.Read();
                // Null or empty data is taken as the link closing, and so is OnStop.
                if (!m_bRunning || data == null || data.Length == 0)
                    break;

                received.AddRange(data);
                // cutPackets takes what it returns out of received, leaving only a partial packet
                // or stray bytes.
                foreach (byte[] packet in cutPackets(received))
                    onPacket(packet);
            }

            // Also reached when the link drops by itself, so OnGetStatus then reports an error.
            m_bRunning = false;
            Log.d(className, "Generator link closed.");
        }

        /// <summary>
        /// Cuts the packets out of the received bytes at their header. Bytes before a header are dropped, so is
        /// a packet with a wrong tail or checksum; an incomplete packet stays for the next read.
        /// </summary>
        private static List<byte[]> cutPackets(List<byte> received)
        {
            List<byte[]> packets = new List<byte[]>();

            while (true)
            {
                int start = 0;
                // Stops at the last byte at the latest, so a lone trailing F0 that may start a
                // header is kept: 33 F0 becomes F0.
                while (start + 1 < received.Count && !(received[start] == HEADER1 && received[start + 1] == HEADER2))
                    start++;
                received.RemoveRange(0, start);

                // Fewer than 14 bytes from the header: wait for more data.
                if (received.Count < PACKET_SIZE)
                    return packets;

                byte[] packet = received.GetRange(0, PACKET_SIZE).ToArray();
                if (packet[PACKET_SIZE - 1] == TAIL && packet[CHECKSUM_INDEX] == checksum(packet))
                {
                    packets.Add(packet);
                    received.RemoveRange(0, PACKET_SIZE);
                }
                else
                {
                    Log.d(className, "Dropped packet : {0}", BitConverter.ToString(packet));
                    // Only the first byte is dropped, so a real header inside the rejected 14
                    // bytes is found by the next scan.
                    received.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Turns an update of the generator into the generator's values and its notification to GS-Manager.
        /// </summary>
        private void onPacket(byte[] packet)
        {
            byte update = packet[3];
            byte d1 = packet[DATA_INDEX];
            Log.d(className, "Update {0} : {1}", update, BitConverter.ToString(packet, DATA_INDEX, 8));

            // Codes not listed do nothing here but still set m_FirstPacket below.
            switch (update)
            {
                case UPDATE_RKVMATIME:
                    // kV comes as its value, while mA, ms and mAs come as indexes into the config
                    // tables; for example, byte 5 = 2 gives MaList[2].
                    m_Generator.KV = d1;
                    m_Generator.MA = m_Generator.MaList[packet[DATA_INDEX + 1]];
                    m_Generator.MS = m_Generator.MsList[packet[DATA_INDEX + 2]];
                    m_Generator.MAS = m_Generator.MasList[packet[DATA_INDEX + 3]];
                    NotifyKV(m_Generator.KV);
                    NotifyMA(m_Generator.MA);
                    NotifyMS(m_Generator.MS);
                    NotifyMAS(m_Generator.MAS);
                    break;
                case UPDATE_BUCKY:
                    // Stored as the index, notified as its value.
                    m_Generator.Receptor = d1;
                    NotifyReceptor(m_Generator.GetIndexToValue_Receptor(d1));
                    break;
                case UPDATE_AEC:
                    // Bytes 4 to 7 hold AEC type, field, film and density index; the density
                    // itself is looked up in DensityList.
                    m_Generator.AecType = d1;
                    m_Generator.AecFieldValue = packet[DATA_INDEX + 1];
                    m_Generator.AecFilm = packet[DATA_INDEX + 2];
                    m_Generator.IndexDensity = packet[DATA_INDEX + 3];
                    m_Generator.Density = m_Generator.DensityList[m_Generator.IndexDensity];
                    NotifyAECField(m_Generator.AecType, (int)m_Generator.AecFieldValue);
                    NotifyAECFILM(m_Generator.AecFilm);
                    NotifyDensity(m_Generator.Density);
                    break;
                case UPDATE_TIME_MAS_SELECT:
                    // Only SELECT_TIME gives 3-point; any other value, not only SELECT_MAS, gives
                    // 2-point.
                    m_Generator.DoseMode = d1 == SELECT_TIME ? Protocol_VGI.DOSE_MODE_3P : Protocol_VGI.DOSE_MODE_2P;
                    NotifyDOSEMode(m_Generator.DoseMode);
                    break;
                case UPDATE_EXP_STATE:
                    m_Generator.ExposureStatus = d1;
                    NotifyExposureStatus(d1);
                    break;
                case UPDATE_HU_PERCENT:
                    m_Generator.HeatUnit = d1;
                    NotifyHUValue(d1);
                    break;
                case UPDATE_FOCAL_SPOT:
                    m_Generator.Focus = d1;
                    NotifyFocus(d1);
                    break;
                case UPDATE_FB_RKVMATIME:
                    // kV, mA and ms x 10, each little-endian
                    m_nFBKV = (int)Math.Round(BitConverter.ToUInt16(packet, DATA_INDEX) / 10.0);
                    m_dFBMA = BitConverter.ToUInt16(packet, DATA_INDEX + 2) / 10.0;
                    m_dFBMS = BitConverter.ToUInt16(packet, DATA_INDEX + 4) / 10.0 / 1000.0;
                    // Reports the new dose at once: in the example above, with mAs = 100.0 x 0.01
                    // = 1.0.
                    OnGetExposuredDose();
                    break;
                case UPDATE_XRAY_ENABLE:
                    // Notified only; not stored in m_Generator.
                    NotifyExposureEnable(d1);
                    break;
                case UPDATE_WARNING:
                    // Code 0 clears the warning; any other goes out as W plus two hex digits, e.g.
                    // 0x1A gives W1A.
                    if (d1 == 0)
                        NotifyClearWarning();
                    else
                        NotifyWarning("W" + d1.ToString("X2"), "Generator warning");
                    break;
                case UPDATE_ERROR:
                    bool bError = false;
                    // Bytes 4 to 6 each hold a code and every nonzero one is reported on its own,
                    // e.g. 00 2B 00 gives one error E2B; all zero clears.
                    for (int i = DATA_INDEX; i < DATA_INDEX + 3; i++)
                    {
                        if (packet[i] != 0)
                        {
                            bError = true;
                            NotifyError(Protocol_VGI.ERROR_RECOVERABLE, "E" + packet[i].ToString("X2"), "Generator error");
                        }
                    }
                    if (!bError)
                        NotifyClearError();
                    break;
            }
            // Every packet that passed cutPackets counts, even one with an unknown code.
            m_FirstPacket.Set();
        }

        #endregion Generator link
        #region GS-Manager commands

        /// <summary>
        /// The index of the next (step 1) or previous (step -1) table entry from the current one; at an end it stays.
        /// </summary>
        private static int nextIndex(int index, int step, int count)
        {
            // Example: index 0 with step -1 stays 0, and index 4 with step 1 and count 5 stays 4.
            // A negative index, as for a value missing from its table, steps to 0 either way.
            return Math.Max(0, Math.Min(count - 1, index + step));
        }

        /// <summary>
        /// Steps from the value the generator last reported, so two presses before its update both
        /// send the same target.
        /// </summary>
        private bool stepKv(int step)
        {
            List<int> kvList = m_Generator.KvList;
            // kV is sent as the table's value, while the other steps send a table index.
            return send(SET_RKV, (byte)kvList[nextIndex(m_Generator.GetKvToIndex(m_Generator.KV), step, kvList.Count)]);
        }

        private bool stepMa(int step)
        {
            return send(SET_RMA, (byte)nextIndex(m_Generator.GetMaToIndex(m_Generator.MA), step, m_Generator.MaList.Count));
        }

        private bool stepMs(int step)
        {
            return send(SET_RTIME, (byte)nextIndex(m_Generator.GetMsToIndex(m_Generator.MS), step, m_Generator.MsList.Count));
        }

        private bool stepMas(int step)
        {
            // Uses the 2-point command, sending the current kV with the new mAs index.
            return send(SET_2POINT_RKVMAS, m_Generator.KV, (byte)nextIndex(m_Generator.GetMasToIndex(m_Generator.MAS), step, m_Generator.MasList.Count));
        }

        private bool stepDensity(int step)
        {
            return send(SET_AEC_DENSITY, (byte)nextIndex(m_Generator.GetDensityToIndex(m_Generator.Density), step, m_Generator.DensityList.Count));
        }

        public override bool OnKvUp()
        {
            return stepKv(1);
        }

        public override bool OnKvDown()
        {
            return stepKv(-1);
        }

        public override bool OnGetKv()
        {
            return NotifyKV(m_Generator.KV);
        }

        public override bool OnMaUp()
        {
            return stepMa(1);
        }

        public override bool OnMaDown()
        {
            return stepMa(-1);
        }

        public override bool OnGetMa()
        {
            return NotifyMA(m_Generator.MA);
        }

        public override bool OnMsUp()
        {
            return stepMs(1);
        }

        public override bool OnMsDown()
        {
            return stepMs(-1);
        }

        public override bool OnGetMs()
        {
            return NotifyMS(m_Generator.MS);
        }

        public override bool OnMasUp()
        {
            return stepMas(1);
        }

        public override bool OnMasDown()
        {
            return stepMas(-1);
        }

        public override bool OnGetMas()
        {
            return NotifyMAS(m_Generator.MAS);
        }

        public override bool OnDensityUp()
        {
            return stepDensity(1);
        }

        public override bool OnDensityDown()
        {
            return stepDensity(-1);
        }

        public override bool OnSetDensity(double dDensity)
        {
            int index = m_Generator.GetDensityToIndex(dDensity);
            // A density missing from the table is refused without sending.
            if (index < 0)
                return false;
            return send(SET_AEC_DENSITY, (byte)index);
        }

        public override bool OnGetDensity()
        {
            return NotifyDensity(m_Generator.Density);
        }

        public override bool OnSetFocus(byte bFocus)
        {
            return send(SET_FOCAL_SPOT, bFocus);
        }

        public override bool OnGetFocus()
        {
            return NotifyFocus(m_Generator.Focus);
        }

        public override bool OnSetReceptor(string sReceptor)
        {
            // The list position is the offset from SET_NO_BUCKY: 0 gives 21, 1 gives 22, 2 gives
            // 23.
            int index = m_Generator.GetReceptorList().IndexOf(sReceptor);
            if (index < 0)
                return false;
            return send((byte)(SET_NO_BUCKY + index));
        }

        public override bool OnGetReceptor()
        {
            return NotifyReceptor(m_Generator.GetIndexToValue_Receptor(m_Generator.Receptor));
        }

        public override bool OnSetAecField(byte bAecType, uint nAecField)
        {
            // Only the low byte of nAecField is sent.
            return send(SET_AEC, bAecType, (byte)nAecField);
        }

        public override bool OnGetAecField()
        {
            return NotifyAECField(m_Generator.AecType, (int)m_Generator.AecFieldValue);
        }

        public override bool OnSetAecFilm(byte bAECValue)
        {
            // Values from AECFILM_SLOW to AECFILM_FAST map to consecutive commands from 33, so
            // AECFILM_SLOW + 1 gives 34.
            if (bAECValue < Protocol_VGI.AECFILM_SLOW || bAECValue > Protocol_VGI.AECFILM_FAST)
                return false;
            return send((byte)(SET_AEC_SCREEN_SLOW + bAECValue - Protocol_VGI.AECFILM_SLOW));
        }

        public override bool OnGetAecFilm()
        {
            return NotifyAECFILM(m_Generator.AecFilm);
        }

        public override bool OnSetDoseMode(byte bDoseMode)
        {
            // Any other mode is refused without sending.
            if (bDoseMode == Protocol_VGI.DOSE_MODE_3P)
                return send(SET_TIME_MAS_SELECT, SELECT_TIME);
            if (bDoseMode == Protocol_VGI.DOSE_MODE_2P)
                return send(SET_TIME_MAS_SELECT, SELECT_MAS);
            return false;
        }

        public override bool OnSetDose(int nKV, double dMA, double dMAS, double dMS, byte bFocus)
        {
            int maIndex = m_Generator.GetMaToIndex(dMA);
            int msIndex = m_Generator.GetMsToIndex(dMS);
            int masIndex = m_Generator.GetMasToIndex(dMAS);
            // Uses the mode last reported by the generator, not one still pending in a sent
            // command.
            bool b2P = m_Generator.DoseMode == Protocol_VGI.DOSE_MODE_2P;
            // In 2-point mode kV and mAs must be in their tables, otherwise kV, mA and ms; only
            // those values are sent.
            if (m_Generator.GetKvToIndex(nKV) < 0 || (b2P ? masIndex < 0 : maIndex < 0 || msIndex < 0))
                return false;

            // kV goes as its value, the rest as table indexes.
            bool bSent = b2P ? send(SET_2POINT_RKVMAS, (byte)nKV, (byte)masIndex)
                             : send(SET_RKVMATIME, (byte)nKV, (byte)maIndex, (byte)msIndex);
            if (bFocus != Protocol_VGI.FOCUS_NONE)
                bSent &= send(SET_FOCAL_SPOT, bFocus);
            return bSent;
        }

        public override bool OnSetExposure()
        {
            return send(SET_SOFTWARE_EXP);
        }

        public override bool OnGetExposuredDose()
        {
            // mAs is mA times the stored time, e.g. 100.0 x 0.01 = 1.0; before any exposure every
            // value is zero.
            return NotifyExposuredDOSEValue(m_nFBKV, m_dFBMA, m_dFBMA * m_dFBMS, m_dFBMS);
        }

        public override bool OnGetHu()
        {
            return NotifyHUValue(m_Generator.HeatUnit);
        }

        public override bool OnResetError()
        {
            // The base reset runs first, but the result is that of the send alone.
            base.OnResetError();
            return send(SET_RESET);
        }

        public override bool OnReboot()
        {
            return send(SET_REBOOT);
        }

        public override bool OnSetExposureEnable(int nExposureEnable)
        {
            // Only the low byte of nExposureEnable is sent.
            return send(SET_XRAY_ENABLE, (byte)nExposureEnable);
        }

        public override bool OnGetStatus()
        {
            // WaitOne(0) tests without blocking: the link counts as up only while the reader runs
            // and after a valid packet since OnConnect.
            bool bLinkUp = m_bRunning && m_FirstPacket.WaitOne(0);
            NotifyGeneratorStatus(bLinkUp ? Protocol_VGI.GENERATOR_GOOD : Protocol_VGI.GENERATOR_ERROR);
            // The result is that of this second notification only.
            return NotifyExposureStatus(m_Generator.ExposureStatus);
        }

        #endregion GS-Manager commands
    }
}
