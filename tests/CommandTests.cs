using System;
using Jalvatec;
using Xunit;

namespace GS.NORTAREN.Tests
{
    /// <summary>GS-Manager's set and get commands, through the generator and back.</summary>
    public class CommandTests
    {
        /// <summary>
        /// Payloads are read from offset 0 in the platform's byte order, as Send writes them.
        /// </summary>
        private static int Int(byte[] payload)
        {
            return BitConverter.ToInt32(payload, 0);
        }

        private static double Double(byte[] payload)
        {
            return BitConverter.ToDouble(payload, 0);
        }

        /// <summary>kV (an int on the pipe, the value on the wire), mA, ms and mAs (doubles, table indices on the wire).</summary>
        [Theory]
        [InlineData(Protocol_VGI.COMMAND_SET_KV_UP, Protocol_VGI.COMMAND_SET_KV_DOWN, Protocol_VGI.COMMAND_GET_KV, Protocol_VGI.NOTIFY_KV, 70, 71, "SET_RKV 71")]
        [InlineData(Protocol_VGI.COMMAND_SET_MA_UP, Protocol_VGI.COMMAND_SET_MA_DOWN, Protocol_VGI.COMMAND_GET_MA, Protocol_VGI.NOTIFY_MA, 10, 12.5, "SET_RMA 1")]
        [InlineData(Protocol_VGI.COMMAND_SET_MS_UP, Protocol_VGI.COMMAND_SET_MS_DOWN, Protocol_VGI.COMMAND_GET_MS, Protocol_VGI.NOTIFY_MS, 0.005, 0.0063, "SET_RTIME 1")]
        [InlineData(Protocol_VGI.COMMAND_SET_MAS_UP, Protocol_VGI.COMMAND_SET_MAS_DOWN, Protocol_VGI.COMMAND_GET_MAS, Protocol_VGI.NOTIFY_MAS, 0.1, 0.125, "SET_2POINT_RKVMAS 70 1")]
        public void UpDownAndGet(ushort up, ushort down, ushort get, ushort notify, double start, double next, string sent)
        {
            // Only kV arrives as an int. For example, kV up from 70 puts SET_RKV 71 on the wire,
            // while mA up from 10 to 12.5 sends table index 1.
            Func<byte[], double> value = payload => notify == Protocol_VGI.NOTIFY_KV ? Int(payload) : Double(payload);
            using (Bench bench = new Bench())
            {
                bench.Ready();
                bench.Manager.Send(up);
                Assert.Equal(next, value(bench.Manager.Next(notify)));
                // The trailing space pins the whole argument, so SET_RKV 71 cannot match a longer
                // number.
                Assert.Contains("<- " + sent + " ", bench.StandInOutput);

                bench.Manager.Send(down);
                // Down must return exactly to the start value, and the get below proves the GS
                // kept it.
                Assert.Equal(start, value(bench.Manager.Next(notify)));
                bench.Manager.Send(get);
                Assert.Equal(start, value(bench.Manager.Next(notify)));
            }
        }

        [Fact]
        public void UpAtTheTopAndDownAtTheBottomStay()
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_MA_DOWN);
                // mA down from the lowest value stays at 10 and still sends index 0 to the
                // generator.
                Assert.Equal(10, Double(bench.Manager.Next(Protocol_VGI.NOTIFY_MA)));
                Assert.Contains("<- SET_RMA 0 ", bench.StandInOutput);

                // Raises kV to 125, the top of its table, so the up below has nowhere to go.
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DOSE, Protocol_VGI.DOSE_MODE_3P, 125, 10.0, 0.05, 0.005, Protocol_VGI.FOCUS_NONE);
                Assert.Equal(125, Int(bench.Manager.Next(Protocol_VGI.NOTIFY_KV)));
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_KV_UP);
                Assert.Equal(125, Int(bench.Manager.Next(Protocol_VGI.NOTIFY_KV)));
                // At the top, the up still sends 125 rather than nothing.
                Assert.Contains("<- SET_RKV 125 ", bench.StandInOutput);
            }
        }

        [Fact]
        public void DensityUpDownSetAndGet()
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DENSITY_UP);
                // Density starts at -3, so one step up gives -2 and one step down returns to -3.
                Assert.Equal(-2, Double(bench.Manager.Next(Protocol_VGI.NOTIFY_DENSITY)));
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DENSITY_DOWN);
                Assert.Equal(-3, Double(bench.Manager.Next(Protocol_VGI.NOTIFY_DENSITY)));

                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DENSITY, 2.0);
                Assert.Equal(2, Double(bench.Manager.Next(Protocol_VGI.NOTIFY_DENSITY)));
                // Density 2 goes to the generator as 5.
                Assert.Contains("<- SET_AEC_DENSITY 5 ", bench.StandInOutput);
                bench.Manager.Send(Protocol_VGI.COMMAND_GET_DENSITY);
                Assert.Equal(2, Double(bench.Manager.Next(Protocol_VGI.NOTIFY_DENSITY)));
            }
        }

        /// <summary>Focus and AEC film: a byte set, the generator's update, and get.</summary>
        [Theory]
        [InlineData(Protocol_VGI.COMMAND_SET_FOCUS, Protocol_VGI.COMMAND_GET_FOCUS, Protocol_VGI.NOTIFY_FOCUS, Protocol_VGI.FOCUS_LARGE, "SET_FOCAL_SPOT 2")]
        [InlineData(Protocol_VGI.COMMAND_SET_AEC_FILM, Protocol_VGI.COMMAND_GET_AEC_FILM, Protocol_VGI.NOTIFY_AEC_FILM, Protocol_VGI.AECFILM_FAST, "SET_AEC_SCREEN_FAST")]
        public void SetAndGet(ushort set, ushort get, ushort notify, byte value, string sent)
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                bench.Manager.Send(set, value);
                // Focus and AEC film notifications carry the value in their first byte.
                Assert.Equal(value, bench.Manager.Next(notify)[0]);
                Assert.Contains("<- " + sent + " ", bench.StandInOutput);
                bench.Manager.Send(get);
                Assert.Equal(value, bench.Manager.Next(notify)[0]);
            }
        }

        [Fact]
        public void ReceptorSetByNameAndGet()
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_RECEPTOR, "BUCKY1");
                Assert.Equal("BUCKY1", GsManager.String(bench.Manager.Next(Protocol_VGI.NOTIFY_RECEPTOR)));
                // The receptor name becomes part of the command: BUCKY1 is sent as SET_BUCKY1.
                Assert.Contains("<- SET_BUCKY1 ", bench.StandInOutput);
                bench.Manager.Send(Protocol_VGI.COMMAND_GET_RECEPTOR);
                Assert.Equal("BUCKY1", GsManager.String(bench.Manager.Next(Protocol_VGI.NOTIFY_RECEPTOR)));
            }
        }

        [Fact]
        public void AecFieldSetAndGet()
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                int field = (int)(Protocol_VGI.AEC_LEFT_ENABLE | Protocol_VGI.AEC_CENTER_ENABLE);
                // Payload: the chamber byte, then the field mask as an int.
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_AEC_FIELD, Protocol_VGI.AEC_3_CHAMBER, field);
                byte[] aec = bench.Manager.Next(Protocol_VGI.NOTIFY_AEC_FIELD);
                Assert.Equal(Protocol_VGI.AEC_3_CHAMBER, aec[0]);
                // The notification keeps the same layout: the chamber at byte 0, the int mask from
                // byte 1.
                Assert.Equal(field, BitConverter.ToInt32(aec, 1));
                Assert.Contains("<- SET_AEC 1 5 ", bench.StandInOutput);

                bench.Manager.Send(Protocol_VGI.COMMAND_GET_AEC_FIELD);
                // Get must answer with the very bytes of the last update.
                Assert.Equal(aec, bench.Manager.Next(Protocol_VGI.NOTIFY_AEC_FIELD));
            }
        }

        [Fact]
        public void DoseModeSet2PAnd3P()
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DOSEMODE, Protocol_VGI.DOSE_MODE_2P);
                Assert.Equal(Protocol_VGI.DOSE_MODE_2P, bench.Manager.Next(Protocol_VGI.NOTIFY_DOSEMODE)[0]);
                // 2P goes on the wire as SET_TIME_MAS_SELECT 2.
                Assert.Contains("<- SET_TIME_MAS_SELECT 2 ", bench.StandInOutput);
                bench.Manager.Send(Protocol_VGI.COMMAND_GET_DOSEMODE);
                Assert.Equal(Protocol_VGI.DOSE_MODE_2P, bench.Manager.Next(Protocol_VGI.NOTIFY_DOSEMODE)[0]);

                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DOSEMODE, Protocol_VGI.DOSE_MODE_3P);
                Assert.Equal(Protocol_VGI.DOSE_MODE_3P, bench.Manager.Next(Protocol_VGI.NOTIFY_DOSEMODE)[0]);
            }
        }

        [Fact]
        public void SetDoseSendsKvMaTimeAndFocusOrKvMasIn2P()
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                // Payload: mode, kV, mA, mAs, time, focus. In 3P the generator gets kV plus mA and
                // time as table indices (81 13 13).
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DOSE, Protocol_VGI.DOSE_MODE_3P, 81, 200.0, 20.0, 0.1, Protocol_VGI.FOCUS_LARGE);

                // The updates come back in the order kV, mA, ms, focus.
                Assert.Equal(81, Int(bench.Manager.Next(Protocol_VGI.NOTIFY_KV)));
                Assert.Equal(200, Double(bench.Manager.Next(Protocol_VGI.NOTIFY_MA)));
                Assert.Equal(0.1, Double(bench.Manager.Next(Protocol_VGI.NOTIFY_MS)));
                Assert.Equal(Protocol_VGI.FOCUS_LARGE, bench.Manager.Next(Protocol_VGI.NOTIFY_FOCUS)[0]);
                Assert.Contains("<- SET_RKVMATIME 81 13 13 ", bench.StandInOutput);

                // in the generator's 2P mode: kV and the mAs index; an mAs not in its table sends nothing
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DOSEMODE, Protocol_VGI.DOSE_MODE_2P);
                // Drains the dose-mode update so the next kV read belongs to the dose below.
                bench.Manager.Next(Protocol_VGI.NOTIFY_DOSEMODE);
                // An mAs of 11 is not in the table, so this dose must not reach the wire at all.
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DOSE, Protocol_VGI.DOSE_MODE_2P, 82, 100.0, 11.0, 0.1, Protocol_VGI.FOCUS_NONE);
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DOSE, Protocol_VGI.DOSE_MODE_2P, 80, 0.0, 10.0, 0.0, Protocol_VGI.FOCUS_NONE);
                Assert.Equal(80, Int(bench.Manager.Next(Protocol_VGI.NOTIFY_KV)));
                // An mAs of 10 goes out as index 20.
                Assert.Equal(10, Double(bench.Manager.Next(Protocol_VGI.NOTIFY_MAS)));
                Assert.Contains("<- SET_2POINT_RKVMAS 80 20 ", bench.StandInOutput);
                Assert.DoesNotContain("SET_2POINT_RKVMAS 82", bench.StandInOutput);
            }
        }

        [Fact]
        public void ValuesNotInTheirTableAndOtherDoseModesAreRefused()
        {
            using (Bench bench = new Bench())
            {
                bench.Ready();
                // Each of these must be refused: density 0.5 and mA 11 are not in their tables,
                // time 0.11 is not either, kV 126 is above 125, BUCKY3 is unknown, and 1P is not
                // handled.
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DENSITY, 0.5);
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DOSE, Protocol_VGI.DOSE_MODE_3P, 81, 11.0, 1.1, 0.1, Protocol_VGI.FOCUS_LARGE);
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DOSE, Protocol_VGI.DOSE_MODE_3P, 81, 10.0, 1.1, 0.11, Protocol_VGI.FOCUS_LARGE);
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DOSE, Protocol_VGI.DOSE_MODE_3P, 126, 10.0, 1.1, 0.1, Protocol_VGI.FOCUS_LARGE);
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_RECEPTOR, "BUCKY3");
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_DOSEMODE, Protocol_VGI.DOSE_MODE_1P);
                // the stand-in answers in order: once this comes back, anything sent before has been answered
                bench.Manager.Send(Protocol_VGI.COMMAND_SET_AEC_FILM, Protocol_VGI.AECFILM_SLOW);
                bench.Manager.Next(Protocol_VGI.NOTIFY_AEC_FILM);

                string received = bench.StandInOutput;
                // None of the refused settings may have reached the generator.
                foreach (string command in new[] { "SET_AEC_DENSITY", "SET_RKVMATIME", "SET_FOCAL_SPOT", "SET_BUCKY", "SET_TIME_MAS_SELECT" })
                    Assert.DoesNotContain("<- " + command, received);

                bench.Manager.Send(Protocol_VGI.COMMAND_GET_DENSITY);
                // The defaults are unchanged: density -3, kV 70 and receptor NO-BUCKY.
                Assert.Equal(-3, Double(bench.Manager.Next(Protocol_VGI.NOTIFY_DENSITY)));
                bench.Manager.Send(Protocol_VGI.COMMAND_GET_KV);
                Assert.Equal(70, Int(bench.Manager.Next(Protocol_VGI.NOTIFY_KV)));
                bench.Manager.Send(Protocol_VGI.COMMAND_GET_RECEPTOR);
                Assert.Equal("NO-BUCKY", GsManager.String(bench.Manager.Next(Protocol_VGI.NOTIFY_RECEPTOR)));
            }
        }
    }
}
