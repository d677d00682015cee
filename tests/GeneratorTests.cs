using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Jalvatec;
using Xunit;

namespace GS.NORTAREN.Tests
{
    /// <summary>What the generator reports on its own, and the commands on the generator as a whole.</summary>
    public class GeneratorTests
    {
        private static string Code(byte[] notifyError)
        {
            // Byte 1 is the code's length including its terminator, and the text starts at byte 2.
            // For example, length 4 gives "E18".
            return Encoding.Latin1.GetString(notifyError, 2, notifyError[1] - 1);
        }

        [Fact]
        public void ExposureGivesReadyExposureMeasuredDoseNormalAndHu()
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                // Payload: 81 kV, 12.5 mA, mAs 0.1, time 0.0063. The mAs update is the last one
                // the dose sends.
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DOSE, Protocol_VGI.DOSE_MODE_3P, 81, 12.5, 0.1, 0.0063, Protocol_VGI.FOCUS_NONE);
                bench.Manager.Next(Protocol_VGI.NOTIFY_MAS);
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_EXPOSURE);

                // The HU value comes last after an exposure, so everything before it is collected.
                List<(uint id, byte[] payload)> notes = bench.Manager.Until(Protocol_VGI.NOTIFY_HU_VALUE);
                Assert.Contains("<- SET_SOFTWARE_EXP", bench.StandInOutput);
                Assert.Equal(new byte[] { Protocol_VGI.EXPOSURE_READY, Protocol_VGI.EXPOSURE_EXPOSURE, Protocol_VGI.EXPOSURE_NORMAL },
                    notes.Where(n => n.id == Protocol_VGI.NOTIFY_RAD_EXPOSURE_STATUS).Select(n => n.payload[0]));
                // The first byte of the closing HU value is 1.
                Assert.Equal(1, notes.Last().payload[0]);

                // measured 810, 125 and 63 (x 10): 81 kV, 12.5 mA, 6.3 ms
                byte[] dose = notes.Single(n => n.id == Protocol_VGI.NOTIFY_EXPOSURED_DOSE_VALUE).payload;
                // Layout: the int kV at 0, then doubles for mA at 4, mAs at 12 and time at 20. The
                // mAs is 12.5 × 0.0063 = 0.07875.
                Assert.Equal(81, BitConverter.ToInt32(dose, 0));
                Assert.Equal(12.5, BitConverter.ToDouble(dose, 4));
                Assert.Equal(12.5 * 0.0063, BitConverter.ToDouble(dose, 12), 10);
                Assert.Equal(0.0063, BitConverter.ToDouble(dose, 20), 10);

                bench.Manager.Send(Protocol_VGI.COMMAND_GET_EXPOSURED_DOSE);
                // Get answers with the dose kept from the exposure, byte for byte.
                Assert.Equal(dose, bench.Manager.Next(Protocol_VGI.NOTIFY_EXPOSURED_DOSE_VALUE));
            }
        }

        [Fact]
        public void HeatUnitsReachGsManagerAndAreKept()
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                bench.StandIn.Command("hu 42");
                Assert.Equal(42, bench.Manager.Next(Protocol_VGI.NOTIFY_HU_VALUE)[0]);
                bench.Manager.Send(Protocol_VGI.COMMAND_GET_HU);
                Assert.Equal(42, bench.Manager.Next(Protocol_VGI.NOTIFY_HU_VALUE)[0]);
            }
        }

        [Fact]
        public void ErrorAndWarningAreNotifiedAndResetClearsThem()
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                bench.StandIn.Command("error 18");
                List<(uint id, byte[] payload)> notes = bench.Manager.Until(Protocol_VGI.NOTIFY_ERROR);
                // An error must not be preceded by a clear.
                Assert.DoesNotContain(notes, n => n.id == Protocol_VGI.NOTIFY_CLEAR_ERROR);
                Assert.Equal(Protocol_VGI.ERROR_RECOVERABLE, notes.Last().payload[0]);
                Assert.Equal("E18", Code(notes.Last().payload));

                bench.StandIn.Command("warning 2A");
                // "warning 2A" arrives as W2A.
                Assert.Equal("W2A", Code(bench.Manager.Next(Protocol_VGI.NOTIFY_WARNING)));

                bench.Manager.Send(Protocol_VGI.COMMAND_RESET_ERROR);
                // VxComm's own clear notifications, then the generator's all-zero error and warning codes
                foreach (uint clear in new[] { Protocol_VGI.NOTIFY_CLEAR_ERROR, Protocol_VGI.NOTIFY_CLEAR_WARNING, Protocol_VGI.NOTIFY_CLEAR_ERROR, Protocol_VGI.NOTIFY_CLEAR_WARNING })
                    bench.Manager.Next(clear);
                Assert.Contains("<- SET_RESET", bench.StandInOutput);
            }
        }

        [Fact]
        public void ExposureEnableReachesTheGeneratorAndComesBack()
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                // Payload: a byte, then the enable flag as an int. Only the int comes back.
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_EXPOSURE_ENABLE, (byte)0, 1);
                Assert.Equal(1, BitConverter.ToInt32(bench.Manager.Next(Protocol_VGI.NOTIFY_EXPOSURE_ENABLE), 0));
                Assert.Contains("<- SET_XRAY_ENABLE 1 ", bench.StandInOutput);
            }
        }

        [Fact]
        public void RebootReachesTheGeneratorAndItsStateComesBack()
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_REBOOT);
                // After the reboot the generator's state is sent again. kV is back at 70 once the
                // closing clear has come.
                Assert.Equal(70, BitConverter.ToInt32(bench.Manager.Collect(Protocol_VGI.NOTIFY_KV, Protocol_VGI.NOTIFY_CLEAR_ERROR)[Protocol_VGI.NOTIFY_KV], 0));
                Assert.Contains("<- SET_REBOOT", bench.StandInOutput);
            }
        }

        [Fact]
        public void StatusIsGoodWhileTheLinkIsUpElseError()
        {
            using (Bench bench = new Bench(type: "SERIAL"))
            {
                bench.Ready();
                bench.Manager.Send(Protocol_VGI.COMMAND_GET_STATUS);
                Assert.Equal(Protocol_VGI.GENERATOR_GOOD, bench.Manager.Next(Protocol_VGI.NOTIFY_GENERATOR_STATUS)[0]);
                Assert.Equal(Protocol_VGI.EXPOSURE_NORMAL, bench.Manager.Next(Protocol_VGI.NOTIFY_RAD_EXPOSURE_STATUS)[0]);

                bench.BreakSerialLink();
                byte status = Protocol_VGI.GENERATOR_GOOD;
                // Polls for at most 5 s until the GS notices that the link is gone.
                for (int i = 0; i < 50 && status == Protocol_VGI.GENERATOR_GOOD; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    bench.Manager.Send(Protocol_VGI.COMMAND_GET_STATUS);
                    status = bench.Manager.Next(Protocol_VGI.NOTIFY_GENERATOR_STATUS)[0];
                }
                Assert.Equal(Protocol_VGI.GENERATOR_ERROR, status);
                // Without a link, commands to the generator report failure.
                Assert.False(bench.Gs.OnKvUp());
            }
        }

        [Fact]
        public void ExitStopsTheLinkAndThePipe()
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_EXIT);

                // The pipe must be closed within 5 s of the exit.
                Assert.True(bench.Manager.Closed());
                string log = File.ReadAllText("NORTAREN.log");
                // The log is shared across tests, so only the lines after the last exit count.
                string exit = log.Substring(log.LastIndexOf("COMMAND_SET_EXIT"));
                Assert.Contains("Generator link closed.", exit);
                Assert.Contains("StopNamedPipeServer", exit);

                // connecting again waits for the generator's answer once more
                bench.StandIn.Dispose();
                Assert.False(bench.Gs.OnConnect());
            }
        }
    }
}
