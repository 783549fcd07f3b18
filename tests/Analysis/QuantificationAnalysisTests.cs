/*
 * Runs the quantification pipeline end to end on synthetic one-row experiments. The tests cover Ct
 * with automatic and fixed thresholds, choice of the cycling stage, standard curves, and relative
 * quantity for one experiment and for a gene study. They also cover QC rules, amplification
 * efficiency, crosstalk and gain calibration, and export of calibration parameters. NewExperiment,
 * AddAssay and Place build the plate and its tasks, and Run fills 45 cycles of readings from a
 * crossing cycle per channel and well. UseThreshold first prepares the analysis settings and then
 * fixes every assay's threshold before Analyze is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Commons;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.Configs;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using Xunit;

namespace Program.Tests.Analysis
{
    public class QuantificationAnalysisTests
    {
        /// <summary>
        /// The number of cycles in the program, of readings Run produces, and of values expected
        /// per well.
        /// </summary>
        private const int Cycles = 45;

        [Fact]
        public void AnalyzeGivesTheCtOfAKnownCurveAndNoneForAFlatOne()
        {
            var exp = NewExperiment(ExperimentType.STANDARD);
            var fam = AddAssay(exp, "T", 1);
            Place(exp, 0, fam, AssayTaskType.UnKnown);
            Place(exp, 1, fam, AssayTaskType.UnKnown);
            Run(exp, (ch, well) => ch == 0 && well == 0 ? 30 : double.NaN);

            // The automatic threshold lies far below 100, so the curve crosses it before cycle 30.
            ServiceHelper.GetAnalysisService().Analyze(exp);
            // The flat well gets a Ct of 0, meaning no Ct.
            Assert.InRange(exp.Analysis.Result.GetWcResult(0, 0).Ct, 20, 30);
            Assert.Equal(0, exp.Analysis.Result.GetWcResult(1, 0).Ct);
            // A threshold fixed at 100 matches Run's crossing height, so well 0's Ct becomes 30.
            UseThreshold(exp, 100);

            ServiceHelper.GetAnalysisService().Analyze(exp);

            Assert.Equal(30, exp.Analysis.Result.GetWcResult(0, 0).Ct, 0.05);
            Assert.Equal(0, exp.Analysis.Result.GetWcResult(1, 0).Ct);
            // The curve data hold one value per cycle, 45, and a finished analysis clears the need
            // to analyze again.
            Assert.Equal(Cycles, exp.Analysis.CtData.GetIntensities(0, 1).Length);
            Assert.False(exp.Analysis.IsNeedAnalyzeAgain);
        }

        [Fact]
        public void ANewTargetTakesTheTemplatesSettingAndCallsForAnotherAnalysis()
        {
            var exp = NewExperiment(ExperimentType.STANDARD);
            Place(exp, 0, AddAssay(exp, "T", 1), AssayTaskType.UnKnown);
            Run(exp, (ch, well) => double.NaN);
            ServiceHelper.GetAnalysisService().Analyze(exp);
            // The template holds a fixed threshold of 50 for a target N that the experiment does
            // not have yet.
            exp.TemplateSetting.AssaySettings.Add(new CtAssayAnalysisSetting { DetectorName = "N", ChannelIndex = 1, AssayName = "N", Threshold = 50 });
            AddAssay(exp, "N", 2);

            // Preparing again keeps T's entry first, appends N with the template's threshold, and
            // flags the analysis as needing another run.
            AnalysisHelper.PrepareAnalysisSetting(exp);

            var settings = exp.Analysis.Setting.CtSetting.AssaySettings;
            Assert.Equal(new[] { "T", "N" }, settings.Select(s => s.DetectorName));
            Assert.False(settings[1].AutomaticThreshold);
            Assert.Equal(50, settings[1].Threshold);
            Assert.True(exp.Analysis.IsNeedAnalyzeAgain);
        }

        [Fact]
        public void AStageInsertedBeforeTheCyclesLeavesTheCyclesAnalysed()
        {
            var exp = UIServiceDataProvider.GetNewExperiment(ExperimentType.STANDARD, PlateType.Pt96);
            AnalysisHelper.PrepareAnalysisSetting(exp);
            // The new experiment's single Ct stage is the cycling stage, kept by reference for the
            // check below.
            var cycling = exp.Run_Program.Stages[exp.Analysis.Setting.CtSetting.UsedStages.Single()];

            // Inserting a hold at index 0 shifts the cycling stage up by one, and the Ct stage
            // index must follow it.
            exp.Run_Program.Stages.Insert(0, new RunStage { Steps = { new RunStep { TargetTemp = 50, HoldSeconds = 120 } } });
            AnalysisHelper.PrepareAnalysisSetting(exp);

            Assert.Same(cycling, exp.Run_Program.Stages[exp.Analysis.Setting.CtSetting.UsedStages.Single()]);
        }

        [Fact]
        public void ACtStageThatIsNotACyclingStageGivesWayToTheCyclingStage()
        {
            var exp = UIServiceDataProvider.GetNewExperiment(ExperimentType.MeltingCurve, PlateType.Pt96);
            var cycling = exp.Run_Program.Stages[1];
            // The hold deleted without moving the Ct stage (1), which is now the melt stage.
            exp.Run_Program.Stages.RemoveAt(0);

            // The stale index 1 now names the melt stage, so preparing must move it back to the
            // cycling stage, now at index 0.
            AnalysisHelper.PrepareAnalysisSetting(exp);

            Assert.Same(cycling, exp.Run_Program.Stages[exp.Analysis.Setting.CtSetting.UsedStages.Single()]);
        }

        [Fact]
        public void ATenfoldDilutionSeriesGivesTheIdealStandardCurveAndTheUnknownsConcentration()
        {
            var exp = NewExperiment(ExperimentType.STANDARD);
            var fam = AddAssay(exp, "T", 1);
            // Standards from 1e6 down to 1e2 go in wells 0-4, and well 5 holds an unknown of 3e4
            // whose known quantity is left at 0.
            var quantities = new[] { 1e6, 1e5, 1e4, 1e3, 1e2, 3e4 };
            for (int i = 0; i < quantities.Length; i++)
            {
                Place(exp, i, fam, i < 5 ? AssayTaskType.Standard : AssayTaskType.UnKnown, i < 5 ? quantities[i] : 0);
            }
            // Perfect doubling: each tenfold dilution costs log2(10) = 3.32 cycles. Automatic
            // baseline and threshold.
            Run(exp, (ch, well) => ch == 0 && well < quantities.Length ? 42 - Math.Log(quantities[well], 2) : double.NaN);

            // Crossings are 42 - log2 q: 22.07 for 1e6, 35.36 for 1e2 and 27.13 for the unknown.
            // That is a slope of -3.32 per tenfold step with the signal doubling each cycle, an
            // efficiency of 1.0.
            ServiceHelper.GetAnalysisService().Analyze(exp);

            var curve = exp.Analysis.Result.StandardResults.Single();
            Assert.Equal(-3.32, curve.Slop, 0.03);
            Assert.Equal(1.0, curve.Efficiency, 0.02);
            Assert.Equal(5, curve.NumberOfValidStandard);
            // Reading 27.13 back through the curve must return about 3e4.
            Assert.InRange(exp.Analysis.Result.GetWcResult(5, 0).Concentration, 2.9e4, 3.1e4);
        }

        [Fact]
        public void RelativeQuantityFollowsTheDeltaDeltaCt()
        {
            var exp = NewExperiment(ExperimentType.RELATIVE);
            var target = AddAssay(exp, "T", 1);
            var control = AddAssay(exp, "REF", 2);
            // Sample S1 (reference): target 30, control 25; S2: target 27, control 25. ΔΔCt = -3.
            var cts = new Dictionary<int, double[]> { { 0, new double[] { 30, 25 } }, { 1, new double[] { 27, 25 } } };
            for (int well = 0; well < 2; well++)
            {
                Place(exp, well, target, AssayTaskType.UnKnown, 0, "S" + (well + 1));
                Place(exp, well, control, AssayTaskType.UnKnown, 0, "S" + (well + 1));
            }
            // For each well, channel 0 gets the target's crossing and channel 1 the control's.
            Run(exp, (ch, well) => ch < 2 && well < 2 ? cts[well][ch] : double.NaN);
            // REF is the endogenous control and S1 the reference sample; the fixed threshold of
            // 100 makes the Cts equal the crossings.
            exp.Analysis.Setting.RqSetting.EndogenousControlDetectors.Add("REF");
            exp.Analysis.Setting.RqSetting.ReferenceSampleId = "S1";
            UseThreshold(exp, 100);

            ServiceHelper.GetAnalysisService().Analyze(exp);

            var rows = exp.Analysis.Result.RqResult.SdResults;
            // Only the target gets rows, one per sample; the control gets none.
            Assert.Equal(new[] { "T", "T" }, rows.Select(r => r.DetectorName));
            Assert.Equal(1, rows.Single(r => r.SampleId == "S1").Rq, 1e-9);
            // S2's ΔΔCt of -3 gives 2^3 = 8, and S1 against itself gives 1.
            Assert.Equal(8, rows.Single(r => r.SampleId == "S2").Rq, 0.1);
        }

        [Fact]
        public void TheNtcRuleFlagsTheNtcWellThatAmplifies()
        {
            var exp = NewExperiment(ExperimentType.STANDARD);
            var fam = AddAssay(exp, "T", 1);
            Place(exp, 0, fam, AssayTaskType.UnKnown);
            Place(exp, 1, fam, AssayTaskType.NTC);
            Place(exp, 2, fam, AssayTaskType.NTC);
            // Wells 0 and 1 rise at cycle 30 and well 2 stays flat, so of the two NTC wells only
            // well 1 amplifies.
            Run(exp, (ch, well) => ch == 0 && well < 2 ? 30 : double.NaN);
            ServiceHelper.GetAnalysisService().Analyze(exp);
            var setting = QcHelper.GetQcSetting(exp);

            var results = QcHelper.GetQcRuleResults(exp, setting, setting.Rules.Single(r => r.RuleId == KnownQcRules.NtcAmplification));

            // The rule gives one result, for the fam assay, and it lists only well 1.
            Assert.Equal(new[] { 1 }, results.Single().Wells);
            Assert.Same(fam, results.Single().Assay);
        }

        [Fact]
        public void UnknownsWithoutASampleAreNoReplicatesOfEachOther()
        {
            var exp = NewExperiment(ExperimentType.STANDARD);
            var fam = AddAssay(exp, "T", 1);
            for (int well = 0; well < 3; well++)
            {
                Place(exp, well, fam, AssayTaskType.UnKnown);
            }
            // The Cts 14, 19 and 24 lie 5 cycles apart; an empty result shows that wells without a
            // sample are not grouped as replicates.
            Run(exp, (ch, well) => ch == 0 && well < 3 ? 14 + 5 * well : double.NaN);
            UseThreshold(exp, 100);
            ServiceHelper.GetAnalysisService().Analyze(exp);
            var setting = QcHelper.GetQcSetting(exp);

            Assert.Empty(QcHelper.GetQcRuleResults(exp, setting, setting.Rules.Single(r => r.RuleId == KnownQcRules.ReplicateCtSd)));
        }

        [Fact]
        public void AGeneStudyComparesTheSamplesOfItsExperimentsWithTheStudysSetting()
        {
            // Experiment 1: S1 (target 30, control 25); experiment 2: S2 (target 27, control 25) and an NTC well.
            var study = new GeneStudyInfo();
            // Each sample gets its own experiment with a fixed threshold of 100, and each
            // experiment also has an NTC well 1 of sample N.
            foreach (var sample in new[] { "S1", "S2" })
            {
                var exp = NewExperiment(ExperimentType.RELATIVE);
                var target = AddAssay(exp, "T", 1);
                var control = AddAssay(exp, "REF", 2);
                Place(exp, 0, target, AssayTaskType.UnKnown, 0, sample);
                Place(exp, 0, control, AssayTaskType.UnKnown, 0, sample);
                Place(exp, 1, target, AssayTaskType.NTC, 0, "N");
                Run(exp, (ch, well) => well == 0 && ch < 2 ? (ch == 1 ? 25 : sample == "S1" ? 30 : 27) : double.NaN);
                UseThreshold(exp, 100);
                exp.Analysis.Setting.RqSetting.EndogenousControlDetectors.Add("REF");
                study.Experiments.Add(new StudyExperiment(exp, sample + ".pcr"));
            }
            // The endogenous controls, samples and targets are gathered across the study's
            // experiments; N, used only on NTC wells, is not listed.
            Assert.Equal(new[] { "REF" }, GeneStudyAnalyzer.GetSetting(study).EndogenousControlDetectors);
            Assert.Equal(new[] { "S1", "S2" }, GeneStudyAnalyzer.GetSampleIds(study.Experiments.Select(e => e.Experiment)));
            Assert.Equal(new[] { "T", "REF" }, GeneStudyAnalyzer.GetTargetNames(study.Experiments.Select(e => e.Experiment)));
            // Analyze uses the study's own setting, with S2 as the reference.
            study.RqSetting = new RqAnalysisSetting { EndogenousControlDetectors = { "REF" }, ReferenceSampleId = "S2" };

            GeneStudyAnalyzer.Analyze(study);

            var rows = study.RqResult.SdResults;
            Assert.Equal(1, rows.Single(r => r.SampleId == "S2").Rq, 1e-9);
            // S1 against S2 gives (30 - 25) - (27 - 25) = 3, so its Rq is 2^-3 = 0.125.
            Assert.Equal(0.125, rows.Single(r => r.SampleId == "S1").Rq, 0.01);
        }

        [Fact]
        public void EditingAQcRulesValueChangesTheWellsThatFailIt()
        {
            var exp = NewExperiment(ExperimentType.STANDARD);
            var fam = AddAssay(exp, "T", 1);
            Place(exp, 0, fam, AssayTaskType.PositiveControl);
            Place(exp, 1, fam, AssayTaskType.PositiveControl);
            // The two positive controls cross at 30 and 38.
            Run(exp, (ch, well) => ch == 0 && well < 2 ? 30 + 8 * well : double.NaN);
            UseThreshold(exp, 100);
            ServiceHelper.GetAnalysisService().Analyze(exp);
            var setting = QcHelper.GetQcSetting(exp);
            var rule = new QcRuleViewModel(setting.Rules.Single(r => r.RuleId == KnownQcRules.PositiveControlCt));
            // With the rule's starting value, only the Ct of 38 fails.
            Assert.Equal(new[] { 1 }, QcHelper.GetQcRuleResults(exp, setting, rule.Rule).Single().Wells);

            // Edits through the view model reach the rule it wraps: at 29 both Cts exceed the
            // value and fail, and at 40 neither does.
            rule.Value = 29;

            Assert.Equal(new[] { 0, 1 }, QcHelper.GetQcRuleResults(exp, setting, rule.Rule).Single().Wells);
            rule.Value = 40;
            Assert.Empty(QcHelper.GetQcRuleResults(exp, setting, rule.Rule));
            // The edited value stays with the experiment.
            Assert.Equal(40, QcHelper.GetQcSetting(exp.DeepClone()).Rules.Single(r => r.RuleId == KnownQcRules.PositiveControlCt).Value);
        }

        [Fact]
        public void EfficiencyComesFromTheGrowthAroundTheCt()
        {
            // Each cycle multiplies the signal by 1.9, so the growth per cycle less one is 0.9
            // around cycle 10.5, while a Ct of 0 gives NaN.
            var curve = Enumerable.Range(0, 20).Select(i => Math.Pow(1.9, i)).ToArray();

            Assert.Equal(0.9, AmplificationEfficiencyHelper.GetEfficiency(curve, 10.5), 1e-9);
            Assert.True(double.IsNaN(AmplificationEfficiencyHelper.GetEfficiency(curve, 0)));
        }

        [Fact]
        public void CalibrateRemovesTheCrosstalkOfOneChannelIntoAnother()
        {
            var exp = NewExperiment(ExperimentType.STANDARD);
            // 20 % of channel 1's dye shows in channel 2.
            exp.Calibration.Crosstalk = new CrosstalkParameter { Coefficients = new[] { new[] { 1, 0.2 }, new[] { 0, 1.0 } } };
            // One well: channel 1 reads 1000 and channel 2 reads 250, of which 200 is 20 % of 1000
            // crossing over.
            exp.RawData.Add(new RawFlrData { Intensities = new[] { new double[] { 1000 }, new double[] { 200 + 50 } } });

            var calibrated = new CalibrationAlg().Calibrate(exp, CalibrationDataType.Empty).Single();

            Assert.Equal(1000, calibrated.Intensities[0][0], 1e-9);
            // Channel 2 drops to its own 50 and is marked calibrated.
            Assert.Equal(50, calibrated.Intensities[1][0], 1e-9);
            Assert.True(calibrated.IsCalibrated[1]);
            // Calibrate returns new data, and the raw reading keeps its 250.
            Assert.Equal(250, exp.RawData[0].Intensities[1][0]);
        }

        [Fact]
        public void CalibrateScalesAChannelReadAtAnotherGainToTheBaseGain()
        {
            var ini = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            // The base gains are 100 and 200, while the run used 50 and 200.
            File.WriteAllLines(ini, new[] { "[Gain]", "Channel1=100", "Channel2=200" });
            var exp = NewExperiment(ExperimentType.STANDARD);
            exp.Calibration.Gain.Values = new[] { 50, 200 };
            exp.RawData.Add(new RawFlrData { Intensities = new[] { new double[] { 300 }, new double[] { 300 } } });
            try
            {
                GainSettingConfig.SetGainConfig(ini);

                var calibrated = new CalibrationAlg().Calibrate(exp, CalibrationDataType.Empty).Single();

                // Channel 1 was read at half its base gain, so its 300 scales by 100 / 50 to 600.
                // Channel 2 matches its base gain, so it stays at 300 and is not marked.
                Assert.Equal(new double[] { 600, 300 }, calibrated.Intensities.Select(c => c[0]));
                Assert.Equal(new[] { true, false }, calibrated.IsCalibrated);
            }
            finally
            {
                File.Delete(ini);
                // Runs after the file is deleted, setting the gain config again from a path that
                // no longer exists.
                GainSettingConfig.SetGainConfig(ini);
            }
        }

        [Fact]
        public void ExportedCalibrationParametersAreExtractedByTheInstrumentsSerialNumber()
        {
            var exp = NewExperiment(ExperimentType.STANDARD);
            exp.RunInfo.SerialNo = "SN-1";
            exp.Calibration.Crosstalk = new CrosstalkParameter { Coefficients = new[] { new[] { 1, 0.2 } } };
            var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            try
            {
                // Exports the crosstalk of an experiment from instrument SN-1 into a zip, then
                // reads it back keyed by serial number. Only the crosstalk file is present, and it
                // holds 0.2 as text.
                CalibrationParameterHelper.ExportCalibrationParameters(zip, exp);

                var instrument = CalibrationParameterHelper.ExtractInstrumentCalibrationParameters(new[] { zip }).Single();

                Assert.Equal("SN-1", instrument.SerialNo);
                Assert.Equal(new[] { CalibrationParameterHelper.CrosstalkFileName }, instrument.Files.Keys);
                Assert.Contains("0.2", System.Text.Encoding.UTF8.GetString(instrument.Files[CalibrationParameterHelper.CrosstalkFileName]));
            }
            finally
            {
                File.Delete(zip);
            }
        }

        private static Experiment NewExperiment(ExperimentType type)
        {
            // A one-row plate with the default dyes and one stage of 45 cycles, with a single
            // scanned step at 60 °C, which Run then fills.
            var exp = new Experiment { Plate = new Plate(new PlateType(1, 8)), Dye_Collection = DyeHelper.CreateDefaultDyes() };
            exp.Experiment_Property.ExperimentType = type;
            var stage = new RunStage { CycleCount = Cycles };
            stage.Steps.Add(new RunStep { TargetTemp = 60, IsScan = true });
            exp.Run_Program.Stages.Add(stage);
            return exp;
        }

        private static void UseThreshold(Experiment exp, double threshold)
        {
            // The settings must be prepared first, so that each target has an assay setting to
            // overwrite.
            AnalysisHelper.PrepareAnalysisSetting(exp);
            foreach (var setting in exp.Analysis.Setting.CtSetting.AssaySettings)
            {
                setting.AutomaticThreshold = false;
                setting.Threshold = threshold;
            }
        }

        private static Assay AddAssay(Experiment exp, string detectorName, byte channel)
        {
            var detector = new Detector { Name = detectorName };
            // Takes the first default dye whose Channel equals the given number; a number with no
            // dye makes First throw.
            var assay = new Assay { Name = detectorName, Detector = detector, Dye = exp.Dye_Collection.First(d => d.Channel == channel) };
            detector.Assays.Add(assay);
            exp.Detector_Collection.Add(detector);
            return assay;
        }

        /// <summary>
        /// Each call adds one task and also sets the well's sample, so the last call wins; placing
        /// two assays on one well needs the same sample in both calls.
        /// </summary>
        private static void Place(Experiment exp, int well, Assay assay, AssayTaskType type, double known = 0, string sample = null)
        {
            var task = new DetectorTask { DetectorName = assay.Detector.Name };
            task.AssayTasks.Add(new AssayTask { Assay = assay, TaskType = type, KnownConcentration = known });
            exp.Plate.Wells[well].Tasks.Add(task);
            exp.Plate.Wells[well].SampleId = sample;
        }

        /// <summary>
        /// A finished run: a background of 100 with a little noise, plus, where crossing gives a
        /// cycle, a logistic of height 1000 and scale 1.5 that is 100 above the background there.
        /// </summary>
        private static void Run(Experiment exp, Func<int, int, double> crossing)
        {
            // A fixed seed keeps the noise, and so every Ct, the same on each run.
            var random = new Random(7);
            int wells = exp.GetWellCount();
            for (int cycle = 1; cycle <= Cycles; cycle++)
            {
                // Five channels, each with one value per well; crossing returns NaN for the
                // channels and wells that stay flat.
                var values = new double[5][];
                for (int ch = 0; ch < 5; ch++)
                {
                    values[ch] = new double[wells];
                    for (int well = 0; well < wells; well++)
                    {
                        double ct = crossing(ch, well);
                        // At cycle = ct the exponent is ln 9, so the logistic is 1000 / (1 + 9) =
                        // 100 above the background, the height a threshold of 100 meets.
                        double signal = double.IsNaN(ct) ? 0 : 1000 / (1 + Math.Exp(-(cycle - ct - 1.5 * Math.Log(9)) / 1.5));
                        // The noise is uniform within ±0.5 around the background of 100.
                        values[ch][well] = 100 + signal + random.NextDouble() - 0.5;
                    }
                }
                exp.RawData.Add(new RawFlrData { CycleIndex = cycle, Intensities = values });
            }
            exp.RunState = RunStatus.FINISH;
        }
    }
}
