/*
 * Runs the shared PcrInstrument singleton against the simulator serial port. The constructor
 * connects before each test. Dispose stops any run still going, closes the connection and sets
 * SimCycler's time scale back to 60, because the tests raise it and the simulator instance is
 * shared. One test starts a 40-cycle program on a six-well dilution plate, then polls status and
 * scans until the run ends. The other checks that a closed or unreachable instrument throws
 * InstrumentException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Instrument;
using PellaRa.BridaRa.Services;
using Xunit;

namespace Program.Tests.Instrument
{
    /// <summary>
    /// xUnit runs tests of one collection one after another; RunControlTests joins the same
    /// "Instrument" collection, so the two classes never drive PcrInstrument.Current at once.
    /// </summary>
    [Collection("Instrument")]
    public class PcrInstrumentTests : IDisposable
    {
        readonly PcrInstrument pcr = PcrInstrument.Current;

        public PcrInstrumentTests()
        {
            pcr.Connect(InstrumentAddress.CreateSerialAddress(InstrumentAddress.SimulatorPortName));
        }

        public void Dispose()
        {
            if (pcr.IsConnected) pcr.Stop();
            pcr.Close();
            SimCycler.Instance.TimeScale = 60;
        }

        /// <summary>
        /// A 30 s hold at 95 °C, then `cycles` cycles of 95 °C for 10 s and 60 °C for 30 s. Only
        /// the 60 °C step scans, so the run gives one scan per cycle of the second stage.
        /// </summary>
        static SimProgram ShortProgram(int cycles)
        {
            var program = new SimProgram();
            program.Stages.Add(new SimStage { Steps = { new SimStep { Temperature = 95, Seconds = 30 } } });
            program.Stages.Add(new SimStage { Cycles = cycles, Steps = { new SimStep { Temperature = 95, Seconds = 10 }, new SimStep { Temperature = 60, Seconds = 30, Scan = true } } });
            return program;
        }

        [Fact]
        public void ARunGivesOneReadingPerCycleAndATenfoldDilutionCrossesInOrder()
        {
            SimCycler.Instance.TimeScale = 1e6;
            var plate = new SimPlate();
            // Wells 0-4 hold 10^6 down to 10^2 copies (i = 0 gives 10^(6-0), i = 4 gives 10^2);
            // well 5 holds none. Well 6 is never added, so it has no template either.
            for (int i = 0; i < 6; i++) plate.Wells.Add(new SimWell { Index = i, Channels = new[] { 0 }, Quantity = i < 5 ? Math.Pow(10, 6 - i) : 0 });
            pcr.StartRun(ShortProgram(40), plate);

            var scans = new List<SimScan>();
            var watch = Stopwatch.StartNew();
            while (pcr.ReadStatus().IsRunning)
            {
                // Fails the test if the run takes more than 5 s of real time, instead of looping
                // forever.
                Assert.True(watch.ElapsedMilliseconds < 5000);
                scans.AddRange(pcr.ReadScans());
                Thread.Sleep(1);
            }
            // One more read after the status says stopped, to collect scans that arrived after the
            // last poll.
            scans.AddRange(pcr.ReadScans());

            Assert.False(pcr.RunContext.IsRunning);
            Assert.Equal(Enumerable.Range(0, 40), scans.Select(s => s.Cycle));
            Assert.All(scans, s => Assert.All(s.Values, ch => Assert.Equal(96, ch.Length)));
            Assert.All(scans, s => Assert.Equal(SimCycler.Channels, s.Values.Length));
            // The first cycle over one and a half times the well's early reading; -1 when never.
            var crossing = Enumerable.Range(0, 7).Select(w => scans.FindIndex(s => s.Values[0][w] > 1.5 * scans[2].Values[0][w])).ToList();
            // A higher quantity must cross earlier: 10^6 in well 0 crosses before 10^5 in well 1,
            // and so on down to well 4.
            for (int w = 1; w < 5; w++) Assert.True(crossing[w] > crossing[w - 1], string.Join(",", crossing));
            Assert.True(crossing[0] > 2);
            // Well 5 (zero quantity) and well 6 (no SimWell at all) must never exceed 1.5 times
            // their cycle-2 reading.
            Assert.Equal(-1, crossing[5]);
            Assert.Equal(-1, crossing[6]);
        }

        [Fact]
        public void TheDriverRefusesReadsWhenNotConnected()
        {
            // Dispose later sees IsConnected false, so it skips Stop and only calls Close again.
            pcr.Close();
            Assert.Throws<InstrumentException>(() => pcr.ReadRunMinutes());

            Assert.Throws<InstrumentException>(() => pcr.Connect(InstrumentAddress.CreateSerialAddress("NO-SUCH-PORT")));
            Assert.False(pcr.IsConnected);
        }
    }
}
