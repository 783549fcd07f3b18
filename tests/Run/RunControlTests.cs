/*
 * Runs whole experiments on the simulated instrument through RunExperimentManager. Each test
 * connects the shared PcrInstrument, sets the controller's static poll interval to 10, and learns
 * of the end of a run when OnRunCompleted sets a ManualResetEventSlim. Dispose stops a run still
 * going and waits for it, then closes the instrument and puts the time scale and poll interval
 * back to 60 and 500. RunToEnd raises the simulator's time scale and blocks until completion. The
 * slow tests use scale 1 to act during a run. The calibration tests delete the config files they
 * write under the instrument serial number.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Instrument;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.Configs;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using PellaRa.BridaRa.View.Controllers;
using PellaRa.BridaRa.View.Models.ViewModels;
using Xunit;

namespace Program.Tests.Run
{
    /// <summary>
    /// Same collection as PcrInstrumentTests, so the two classes never drive the shared instrument
    /// and the static simulator settings at the same time.
    /// </summary>
    [Collection("Instrument")]
    public class RunControlTests : IDisposable
    {
        readonly PcrInstrument pcr = PcrInstrument.Current;
        readonly RunExperimentManager<Experiment> manager = new RunExperimentManager<Experiment>(e => e);
        /// <summary>
        /// Stays set once a run completes, so a test that runs twice must Reset it before the
        /// second run.
        /// </summary>
        readonly ManualResetEventSlim completed = new ManualResetEventSlim();

        public RunControlTests()
        {
            pcr.Connect(InstrumentAddress.CreateSerialAddress(InstrumentAddress.SimulatorPortName));
            RunExperimentController.PollInterval = 10;
            manager.OnRunCompleted += e => completed.Set();
        }

        public void Dispose()
        {
            // Waits up to 5 s for the stopped run to report completion before the instrument is
            // closed.
            if (manager.IsRunning)
            {
                manager.RunExperimentController.Stop();
                completed.Wait(5000);
            }
            pcr.Close();
            SimCycler.Instance.TimeScale = 60;
            RunExperimentController.PollInterval = 500;
        }

        /// <summary>FAM standards of 10^6..10^2 copies in A01-A05 and a no-template control in A06; a hold, then cycles of 95/60 °C reading at 60 °C.</summary>
        static Experiment DilutionSeries(int cycles)
        {
            var exp = new Experiment { Plate = new Plate(PlateType.Pt96) };
            exp.Dye_Collection.AddRange(DyeHelper.CreateDefaultDyes());
            var detector = new Detector { Name = "T1" };
            var assay = new Assay { Detector = detector, Name = "T1", TubeName = "1", Dye = exp.Dye_Collection[0] };
            detector.Assays.Add(assay);
            exp.Detector_Collection.Add(detector);
            for (int i = 0; i < 6; i++)
            {
                // Wells 0-4 are standards of 10^6 down to 10^2 copies (i = 0 gives 10^6); well 5
                // is a no-template control at 0.
                var task = new AssayTask { Assay = assay, TaskType = i < 5 ? AssayTaskType.Standard : AssayTaskType.NTC, KnownConcentration = i < 5 ? Math.Pow(10, 6 - i) : 0 };
                exp.Plate.Wells[i].Tasks.Add(new DetectorTask { DetectorName = "T1", AssayTasks = { task } });
            }
            exp.Run_Program.IsCoverEnabled = true;
            // Stage 0 is a single 95 °C hold with no scan; stage 1 holds the cycles.
            exp.Run_Program.Stages.Add(new RunStage { Steps = { new RunStep { TargetTemp = 95, HoldSeconds = 30 } } });
            exp.Run_Program.Stages.Add(new RunStage
            {
                CycleCount = cycles,
                Steps = { new RunStep { TargetTemp = 95, HoldSeconds = 10 }, new RunStep { TargetTemp = 60, HoldSeconds = 30, IsScan = true } }
            });
            return exp;
        }

        void RunToEnd(Experiment exp, string autoGainWell = null)
        {
            SimCycler.Instance.TimeScale = 1e6;
            manager.Start(exp, autoGainWell);
            // Ten seconds of real time; at scale 1e6 a 40-cycle run ends well within it.
            Assert.True(completed.Wait(10000), "the run did not end");
        }

        [Fact]
        public void ARunToTheEndLeavesOneReadingPerCycleOfEveryWellAndChannelAndIsAnalysed()
        {
            var exp = DilutionSeries(40);
            RunToEnd(exp);

            Assert.False(manager.IsRunning);
            Assert.Equal(RunStatus.FINISH, exp.RunState);
            // Analysed at the end: the Ct rises along the dilution series; the no-template control has none.
            var cts = Enumerable.Range(0, 5).Select(w => exp.Analysis.Result.GetWcResult(w, 0).Ct).ToArray();
            // Sorting the Cts ascending must not change their order, so the Ct never falls down
            // the dilution series.
            Assert.Equal(cts.OrderBy(c => c), cts);
            Assert.True(cts[0] > 0 && cts[0] < cts[4]);
            // A Ct of 0 means the control never reached threshold.
            Assert.Equal(0, exp.Analysis.Result.GetWcResult(5, 0).Ct);
            // One reading per cycle 0-39, all from stage 1, because the hold stage has no scan
            // step.
            Assert.Equal(Enumerable.Range(0, 40), exp.RawData.Select(d => d.CycleIndex));
            Assert.All(exp.RawData, d => Assert.Equal(1, d.StageIndex));
            Assert.All(exp.RawData, d => Assert.Equal(SimCycler.Channels, d.Intensities.Length));
            Assert.All(exp.RawData, d => Assert.All(d.Intensities, ch => Assert.Equal(96, ch.Length)));
            Assert.True(exp.RunFlrIntensityVersion > 0);
            // The run record carries the serial number of the instrument it ran on.
            Assert.Equal(pcr.SerialNo, exp.RunInfo.SerialNo);
            Assert.True(exp.RunInfo.EndTime >= exp.RunInfo.StartTime && exp.RunInfo.StartTime > DateTime.MinValue);
            Assert.NotEmpty(exp.RunInfo.Temps);
            // The 10^6 standard rises above its early reading, the no-template control does not.
            Assert.True(exp.RawData[39].Intensities[0][0] > 3 * exp.RawData[2].Intensities[0][0]);
            Assert.True(exp.RawData[39].Intensities[0][5] < 1.1 * exp.RawData[2].Intensities[0][5]);
        }

        [Fact]
        public void ATouchdownStepIsReadAtItsFallingTemperatures()
        {
            var exp = DilutionSeries(5);
            // A ladder of -1 lowers the scan temperature by one degree per cycle: cycle 0 reads at
            // 60 °C, cycle 4 at 56 °C.
            exp.Run_Program.Stages[1].Steps[1].LadderTemp = -1;
            RunToEnd(exp);

            Assert.Equal(new double[] { 60, 59, 58, 57, 56 }, exp.RawData.Select(d => d.Temperature));
        }

        [Fact]
        public void AScannedStageInsertedAfterTheHoldLeavesTheCtOnTheCyclingStage()
        {
            var exp = DilutionSeries(40);
            // The analysis setting is prepared first. The inserted stage then moves the cycling
            // stage from index 1 to 2, and the asserts still expect Ct values and standard
            // results.
            AnalysisHelper.PrepareAnalysisSetting(exp);
            var inserted = new RunStage { CycleCount = 5, Steps = { new RunStep { TargetTemp = 60, HoldSeconds = 10, IsScan = true } } };
            new RunMethodViewModel(exp).RunStages.Insert(1, new RunStageViewModel(inserted));
            RunToEnd(exp);

            Assert.All(Enumerable.Range(0, 5), w => Assert.True(exp.Analysis.Result.GetWcResult(w, 0).Ct > 0));
            Assert.NotEmpty(exp.Analysis.Result.StandardResults);
        }

        [Fact]
        public void StopDuringARunEndsIt()
        {
            // Scale 1 keeps the run going long enough for Stop to land during it.
            SimCycler.Instance.TimeScale = 1;
            manager.Start(DilutionSeries(40), null);
            Assert.True(manager.IsRunning);

            manager.RunExperimentController.Stop();

            Assert.True(completed.Wait(5000));
            Assert.False(manager.IsRunning);
            Assert.False(pcr.IsBusy);
        }

        [Fact]
        public void PlusCycleRaisesTheCycleCountOfTheRunningStage()
        {
            SimCycler.Instance.TimeScale = 1;
            var exp = DilutionSeries(5);
            // Without the hold, the running stage is the 5-cycle one, so one PlusCycle makes 6.
            exp.Run_Program.Stages.RemoveAt(0);
            manager.Start(exp, null);

            manager.RunExperimentController.PlusCycle();
            // RuntimeInfo is read only after SendRemTime, here and in the skip-stage test.
            manager.RunExperimentController.SendRemTime();

            Assert.Equal(6, manager.RunExperimentContext.RuntimeInfo.CycleCount);
        }

        [Fact]
        public void SkipStageGoesOnToTheNextStageWithLessTimeLeft()
        {
            SimCycler.Instance.TimeScale = 1;
            manager.Start(DilutionSeries(5), null);
            manager.RunExperimentController.SendRemTime();
            // Time left while still in stage 0, the hold.
            int before = manager.RunExperimentContext.RuntimeInfo.LeaveRunSeconds;

            manager.RunExperimentController.SkipCurrentRunStage();
            manager.RunExperimentController.SendRemTime();

            Assert.Equal(1, manager.RunExperimentContext.RuntimeInfo.RunStage);
            Assert.True(manager.RunExperimentContext.RuntimeInfo.LeaveRunSeconds < before);
        }

        [Fact]
        public void CheckIsRunEnableRefusesWithoutAnInstrumentOrARunnableProgram()
        {
            var exp = DilutionSeries(5);
            Assert.Equal(StartRunCheckResult.Success, PcrRunHelper<Experiment>.CheckIsRunEnable(exp));

            exp.Run_Program.Stages[0].Steps.Clear();
            // An empty stage makes the program unrunnable.
            Assert.Equal(StartRunCheckResult.InvalidRunProgram, PcrRunHelper<Experiment>.CheckIsRunEnable(exp));

            pcr.Close();
            // The program is still invalid here, yet the result is InstrumentNotConnected, so the
            // connection is checked first.
            Assert.Equal(StartRunCheckResult.InstrumentNotConnected, PcrRunHelper<Experiment>.CheckIsRunEnable(exp));
        }

        [Fact]
        public void AutoGainBringsTheChosenWellToTheGainLevelAndGivesThePmtBack()
        {
            var exp = DilutionSeries(3);
            exp.Calibration.Gain.GainType = GainType.Auto_Gain;
            // Auto gain is set on A06, the no-template control at index 5. Its first channel-0
            // reading must then land within 1450-1550.
            RunToEnd(exp, "A06");

            Assert.InRange(exp.RawData[0].Intensities[0][5], 1450, 1550);
            Assert.Equal(SimCycler.Channels, exp.Calibration.Gain.Values.Length);
            pcr.ReadPMTInfo();
            // After the run every PMT reads 600 again.
            Assert.All(pcr.PMT, p => Assert.Equal(600, p.Value));
        }

        [Fact]
        public void AGainSetPerChannelIsThePmtTheRunReadsAtAndIsGivenBack()
        {
            var exp = DilutionSeries(3);
            RunToEnd(exp);
            // Reading of well 5 at the PMT the device already had; the second run uses a gain of
            // 300 to compare against it.
            double atDevicePmt = exp.RawData[0].Intensities[0][5];
            exp.ClearRunAndResult();
            exp.Calibration.Gain.Values = new[] { 300 };
            completed.Reset();
            RunToEnd(exp);

            // A gain of 300 against the 600 the device had should roughly halve the reading, so
            // the ratio must lie within 0.4-0.6.
            Assert.InRange(exp.RawData[0].Intensities[0][5] / atDevicePmt, 0.4, 0.6);
            pcr.ReadPMTInfo();
            Assert.All(pcr.PMT, p => Assert.Equal(600, p.Value));
        }

        [Fact]
        public void AReferenceGainMeasurementAfterAnotherMeasurementGivesTheSameGains()
        {
            // The reference gain file is per instrument serial and is deleted afterwards, even if
            // the test fails.
            var file = AppHelper.ConfigFile.GetFile<Gain>(pcr.SerialNo, "referencegain.json");
            try
            {
                RunToEnd(ExperimentEditor.CreateReferenceGainMeasurementExperiment(PlateType.Pt96));
                var first = file.Load().Model.Values;
                // The highest gain a baseline or crosstalk measurement leaves for the measurements after it (GainSettingConfig.SetDefaultGain).
                var exp = ExperimentEditor.CreateReferenceGainMeasurementExperiment(PlateType.Pt96);
                // One MaxGain per channel, as many as the first measurement wrote.
                exp.Calibration.Gain.Values = Enumerable.Repeat(GainSettingConfig.MaxGain, first.Length).ToArray();
                completed.Reset();
                RunToEnd(exp);

                // Each new gain must lie within 1% of the first measurement's gain.
                Assert.All(file.Load().Model.Values.Zip(first, (g, f) => (double)g / f), r => Assert.InRange(r, 0.99, 1.01));
            }
            finally
            {
                File.Delete(file.Path);
            }
        }

        [Fact]
        public void ACrosstalkMeasurementWritesTheCrosstalkOfItsSingleDyeWells()
        {
            var exp = ExperimentEditor.CreateCrosstalkCorrectionParameterMeasurementExperiment(PlateType.Pt96);
            // Crosstalk coefficients are stored per instrument serial and deleted afterwards.
            var file = AppHelper.ConfigFile.GetFile<CrosstalkParameter>(pcr.SerialNo, "crosstalk.json");
            try
            {
                RunToEnd(exp);

                var coefficients = file.Load().Model.Coefficients;
                Assert.Equal(5, coefficients.Length);
                for (int from = 0; from < 5; from++)
                    for (int to = 0; to < 5; to++)
                        Assert.InRange(coefficients[from][to], from == to ? 1 : -0.01, from == to ? 1 : 0.01);
            }
            finally
            {
                File.Delete(file.Path);
            }
        }
    }
}
