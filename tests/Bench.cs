using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GeneratorStandIn;
using Jalvatec.GS.Logger;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GS.NORTAREN.Tests
{
    /// <summary>
    /// The generator stand-in, GS-Manager connecting, and the GS started as MainWindow starts it.
    /// </summary>
    internal sealed class Bench : IDisposable
    {
        public const string Config = "GS.NORTAREN.xml";

        static Bench()
        {
            // the GS's constructor blocks the test's pool thread, as it blocks MainWindow's thread: keep the pipe's threads coming
            ThreadPool.SetMinThreads(16, 16);
        }

        private readonly StringWriter m_output = new StringWriter();
        private readonly Process m_socat;
        public readonly Generator StandIn;
        public readonly GsManager Manager;
        public readonly GSNortaren Gs;

        /// <summary>
        /// type is the config's link: UDP, TCP, or SERIAL over a socat pty pair (the GS on COM1, the stand-in on GEN)
        /// </summary>
        public Bench(bool withGenerator = true, string type = "UDP", Action beforeStart = null)
        {
            string config = Config;
            if (type != "UDP")
            {
                // The copy is named after the type, for example SERIAL.xml, and differs from the
                // UDP config only in its Type attribute.
                config = type + ".xml";
                File.WriteAllText(config, File.ReadAllText(Config).Replace("Type=\"UDP\"", "Type=\"" + type + "\""));
            }
            if (type == "SERIAL")
            {
                // Stale links are removed so the wait below only sees the links of the socat just
                // started.
                File.Delete("COM1");
                File.Delete("GEN");
                m_socat = Process.Start("socat", "pty,link=COM1,raw,echo=0 pty,link=GEN,raw,echo=0");
                // Waits at most 5 s (50 × 100 ms) for both links. The constructor goes on even if
                // they never appear.
                for (int i = 0; i < 50 && !(File.Exists("COM1") && File.Exists("GEN")); i++)
                    Thread.Sleep(100);
            }
            if (withGenerator)
            {
                StandIn = new Generator(Config, TextWriter.Synchronized(m_output));
                if (type == "SERIAL")
                    StandIn.StartSerial("GEN");
                else
                    StandIn.StartUdp();
            }

            beforeStart?.Invoke();
            // The client starts connecting (10 s timeout) before the GS constructor blocks, so the
            // pipe server finds it waiting.
            Manager = new GsManager();
            Log.SetLogger("NORTAREN");
            Gs = new GSNortaren(config);
        }

        /// <summary>Waits for the generator status and the whole CONNECT answer (its last update clears the error).</summary>
        public Dictionary<uint, byte[]> Ready()
        {
            return Manager.Collect(Jalvatec.Protocol_VGI.NOTIFY_GENERATOR_STATUS, Jalvatec.Protocol_VGI.NOTIFY_CLEAR_ERROR);
        }

        /// <summary>Ends socat: the serial link is gone.</summary>
        public void BreakSerialLink()
        {
            m_socat.Kill();
            m_socat.WaitForExit();
        }

        public string StandInOutput
        {
            get { return m_output.ToString(); }
        }

        public void Dispose()
        {
            // The GS stops first, so it closes the pipe and link while both peers still exist.
            Gs.OnStop();
            Manager.Dispose();
            StandIn?.Dispose();
            // A test may already have called BreakSerialLink; killing an exited process would
            // throw.
            if (m_socat != null && !m_socat.HasExited)
                BreakSerialLink();
        }
    }
}
