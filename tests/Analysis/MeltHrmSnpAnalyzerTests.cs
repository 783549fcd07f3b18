/*
 * Builds small 48-well experiments with synthetic fluorescence and checks the melt, HRM and SNP
 * analyzers on them. Create and AddReading assemble the plate, program, target and readings, while
 * Melt, CreateHrm and CreateSnp shape the curves. Each test runs an analyzer and reads the result
 * objects stored on the experiment. Several tests then edit a threshold, region or call and
 * analyze again to see what carries over.
 */
using System;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using Program.Tests.Models;
using Xunit;

namespace Program.Tests.Analysis
{
    public class MeltHrmSnpAnalyzerTests
    {
        /// <summary>
        /// A 48-well experiment, program hold / 40 cycles / melt, target "T" with one assay per
        /// given channel (0-based) in wells 0 to wellCount - 1.
        /// </summary>
        private static Experiment Create(int wellCount, params int[] channels)
        {
            // After the hold and the 40-cycle stage, the melt stage added next is index 2, which
            // the melt and HRM readings use; the SNP readings use the cycling stage, index 1.
            var exp = new Experiment { Plate = new Plate(PlateType.Pt48), Run_Program = RunProgramTests.TwoStagePcr() };
            exp.Run_Program.Stages.Add(new RunStage { StageType = RunStageType.MeltCurve });
            exp.Dye_Collection.AddRange(DyeHelper.CreateDefaultDyes());
            var detector = new Detector { Name = "T" };
            foreach (int ch in channels)
                detector.Assays.Add(new Assay { Detector = detector, Name = "A" + ch, TubeName = "Tube1", Dye = exp.Dye_Collection[ch] });
            exp.Detector_Collection.Add(detector);
            for (int w = 0; w < wellCount; w++)
            {
                var task = new DetectorTask { DetectorName = "T" };
                // Every well below wellCount gets one task holding an unknown of each assay.
                task.AssayTasks.AddRange(detector.Assays.Select(a => new AssayTask { Assay = a, TaskType = AssayTaskType.UnKnown }));
                exp.Plate.Wells[w].Tasks.Add(task);
            }
            return exp;
        }

        /// <summary>Adds one reading of a stage: value(channel, well) for each of two channels and 48 wells.</summary>
        private static void AddReading(Experiment exp, int stage, int cycle, double temp, Func<int, int, double> value)
        {
            // Intensities are indexed [channel][well] for two channels and all 48 wells, and
            // neither channel is marked calibrated.
            exp.RawData.Add(new RawFlrData
            {
                StageIndex = stage, CycleIndex = cycle, Temperature = temp, IsCalibrated = new bool[2],
                Intensities = Enumerable.Range(0, 2).Select(ch => Enumerable.Range(0, 48).Select(w => value(ch, w)).ToArray()).ToArray(),
            });
        }

        /// <summary>
        /// A falling logistic from height to zero, centred on tm. Its steepest -dF/dT, at tm, is
        /// height / (4 width): 1000 and 0.6 give about 417, and 200 and 0.6 about 83.
        /// </summary>
        private static double Melt(double t, double tm, double width, double height)
        {
            return height / (1 + Math.Exp((t - tm) / width));
        }

        [Fact]
        public void MeltGivesTheTmAndAPeakUnderARaisedThresholdIsNotCounted()
        {
            var exp = Create(1, 0);
            // Readings in falling temperature order: a melt at 82.3 °C (peak -dF/dT about 417) and one at 75 °C (about 83).
            for (int i = 60; i >= 0; i--)
                AddReading(exp, 2, 0, 65 + 0.5 * i, (ch, w) => 300 + Melt(65 + 0.5 * i, 82.3, 0.6, 1000) + Melt(65 + 0.5 * i, 75, 0.6, 200));

            // The readings were added from 95 down to 65, yet the start and end temperatures come
            // out as 65 and 95, and the larger peak comes first.
            MeltAnalyzer.Analyze(exp);
            var wc = exp.Analysis.Result.MeltResult.AssayResults.Single().WcResults.Single();
            Assert.Equal(65, wc.StartTemp);
            Assert.Equal(95, wc.EndTemp);
            Assert.Equal(2, wc.ValidPeakCount);
            Assert.Equal(82.3, wc.Peaks[0].Temp, 1);
            Assert.Equal(75, wc.Peaks[1].Temp, 1);

            // 150 lies between the peak heights of about 417 and 83, so only the 82.3 °C peak
            // should still count.
            exp.Analysis.Result.MeltResult.AssayResults[0].PeakThreshold = 150;
            MeltAnalyzer.ExcuteForMeltThresholdChanged(exp);
            // wc was read before the change, so the threshold handler must update the existing
            // result in place.
            Assert.Equal(1, wc.ValidPeakCount);
            // A full analysis afterwards keeps the raised threshold.
            MeltAnalyzer.Analyze(exp);
            Assert.Equal(1, exp.Analysis.Result.MeltResult.AssayResults[0].WcResults[0].ValidPeakCount);
        }

        /// <summary>An HRM experiment of seven wells, reference well 1, well 6 omitted: wells 0-2 melt sharply, 3-6 broadly, each at a slightly different Tm, height and background.</summary>
        [Fact]
        public void AnExperimentFromATemplateWithItsMeltAndCurveResultsClearedIsAnalysed()
        {
            var exp = Create(1, 0);
            for (int i = 0; i <= 60; i++)
                AddReading(exp, 2, 0, 65 + 0.5 * i, (ch, w) => 300 + Melt(65 + 0.5 * i, 82.3, 0.6, 1000));
            // With the melt, HRM and curve results removed, the service's Analyze must rebuild the
            // melt result from scratch.
            exp.Analysis.Result.MeltResult = null;
            exp.Analysis.Result.HRMResult = null;
            exp.Analysis.CtData = null;

            new AnalysisService().Analyze(exp);

            Assert.Equal(82.3, exp.Analysis.Result.MeltResult.AssayResults.Single().WcResults.Single().Peaks[0].Temp, 0);
        }

        private static Experiment CreateHrm()
        {
            var exp = Create(7, 0);
            exp.Experiment_Property.ExperimentType = ExperimentType.HRM;
            exp.Analysis.Setting.HRMSetting.ReferenceWellIndex = 1;
            exp.Plate.Wells[6].Omit = true;
            // Each well's background is 50 + 10 w and its height 1000 + 100 w, so well 3 sits at
            // 80 and melts by 1300; wells from 7 up stay flat at 50.
            double[] widths = { 0.5, 0.5, 0.5, 1.2, 1.2, 1.2, 1.2 }, tms = { 80, 80.1, 79.9, 80.05, 79.95, 80.1, 80 };
            // 101 readings from 70 to 90 °C in steps of 0.2.
            for (int i = 0; i <= 100; i++)
                AddReading(exp, 2, 0, 70 + 0.2 * i, (ch, w) => w < 7 ? 50 + 10 * w + Melt(70 + 0.2 * i, tms[w], widths[w], 1000 + 100 * w) : 50);
            return exp;
        }

        [Fact]
        public void TwoHrmCurveShapesFallIntoTwoGroupsAndTheReferenceDiffersByZero()
        {
            var exp = CreateHrm();
            HrmAnalyzer.Analyze(exp);

            var wcs = exp.Analysis.Result.HRMResult.AssayResults.Single().HRMWcResults;
            // The sharp wells 0-2 share one genotype and the broad wells 3-5 the other; the
            // omitted well 6 gets 无效结果.
            Assert.Equal(new[] { SnpGenotype.纯合突变型1, SnpGenotype.纯合突变型1, SnpGenotype.纯合突变型1, SnpGenotype.纯合突变型2, SnpGenotype.纯合突变型2, SnpGenotype.纯合突变型2, SnpGenotype.无效结果 },
                wcs.Select(w => w.Genotype).ToArray());
            // The reference well is compared with itself, so its difference curve is zero
            // throughout.
            Assert.All(wcs[1].DifferenceData, d => Assert.Equal(0, d));
            Assert.True(wcs[4].DifferenceData.Max(Math.Abs) > 5);
            var setting = exp.Analysis.Setting.HRMSetting.HRMAssaySettings.Single();
            // The automatic regions lie clear of the transitions, which centre near 80 °C.
            Assert.True(setting.PreMeltStop < 78 && setting.PostMeltStart > 82);
            // The analysed temperatures start within one 0.2 °C step of the pre-melt start, and
            // the aligned curve starts at 100.
            Assert.InRange(wcs[0].TempData[0], setting.PreMeltStart, setting.PreMeltStart + 0.2);
            Assert.Equal(100, wcs[0].AlignedData[0], 0);
        }

        [Fact]
        public void MovedRegionsAreKeptAndTheReferenceWellsGroupBecomesHomozygote1()
        {
            var exp = CreateHrm();
            HrmAnalyzer.Analyze(exp);
            var setting = exp.Analysis.Setting.HRMSetting.HRMAssaySettings.Single();
            // Moves the pre-melt start and the post-melt stop, clears Used and switches the
            // reference to well 4, a broad-curve well.
            setting.PreMeltStart = 72;
            setting.PostMeltStop = 88;
            setting.Used = false;
            exp.Analysis.Setting.HRMSetting.ReferenceWellIndex = 4;

            ServiceHelper.GetAnalysisService().ExcuteForPrePostMeltRegionChanged(exp);

            var wcs = exp.Analysis.Result.HRMResult.AssayResults.Single().HRMWcResults;
            // The reference well's group takes 纯合突变型1, so the broad wells now carry it and the
            // sharp wells get 纯合突变型2.
            Assert.Equal(new[] { SnpGenotype.纯合突变型2, SnpGenotype.纯合突变型1 }, new[] { wcs[0].Genotype, wcs[3].Genotype });
            Assert.All(wcs[4].DifferenceData, d => Assert.Equal(0, d));
            // The analysed span now runs exactly from the moved 72 to 88, and re-analysis does not
            // reset the moved start.
            Assert.Equal(72, wcs[0].TempData.First());
            Assert.Equal(88, wcs[0].TempData.Last());
            Assert.Equal(72, setting.PreMeltStart);
        }

        /// <summary>An SNP experiment of four wells: allele 1 (channel 0) amplifies in wells 0 and 2, allele 2 (channel 1) in wells 1 and 2, neither in well 3.</summary>
        private static Experiment CreateSnp()
        {
            // Channels 0 and 1 carry the two alleles, and the 40 cycles are stored as stage 1 with
            // cycle indices 0 to 39.
            var exp = Create(4, 0, 1);
            exp.Experiment_Property.ExperimentType = ExperimentType.SNP;
            // The table is indexed [channel, well]; the value function tests w < 4 first, so wells
            // 4 to 47 never read past it.
            bool[,] amplifies = { { true, false, true, false }, { false, true, true, false } };
            // The background is 100 + 0.5 c with a sine wobble under 1; amplifying wells add a
            // logistic of 2000 centred on cycle 25, reaching 1000 there.
            for (int c = 1; c <= 40; c++)
                AddReading(exp, 1, c - 1, 60, (ch, w) => 100 + 0.5 * c + Math.Sin(c * 1.3 + w + ch)
                    + (w < 4 && amplifies[ch, w] ? 2000 / (1 + Math.Exp((25 - c) / 1.5)) : 0));
            return exp;
        }

        [Fact]
        public void SnpCallsTheFourKindsOfWellsAndKeepsAManualCallAtAnotherCycle()
        {
            var exp = CreateSnp();
            var expected = new[] { SnpGenotype.纯合突变型1, SnpGenotype.纯合突变型2, SnpGenotype.杂合突变型, SnpGenotype.无效结果 };

            SnpAnalyzer.Analyze(exp);
            var results = exp.Analysis.Result.SnpResult.WdResults;
            Assert.Equal(expected, results.Select(r => r.Genotype).ToArray());
            // The first data value lies between 14 and 22, and the second, for the channel that
            // never rises in well 0, is 0.
            Assert.InRange(results[0].Data[0], 14, 22);
            Assert.Equal(0, results[0].Data[1]);

            var setting = exp.Analysis.Setting.SnpSetting.DetectorSettings.Single();
            // Calling from fluorescence with both thresholds at 1000 must give the same four
            // calls.
            setting.DataKind = SnpAnalysisDataKind.Fluorescence;
            setting.XCtThreshold = setting.YCtThreshold = 1000;
            SnpAnalyzer.Analyze(exp);
            Assert.Equal(expected, exp.Analysis.Result.SnpResult.WdResults.Select(r => r.Genotype).ToArray());

            exp.Analysis.Result.SnpResult.WdResults[2].Genotype = SnpGenotype.纯合突变型2;
            exp.Analysis.Result.SnpResult.WdResults[2].IsManual = true;
            // At cycle 15 the rise is only 2000 / (1 + e^(10 / 1.5)), about 2.5, far below 1000.
            // Every automatic call therefore becomes 无效结果, while the manual call on well 2
            // survives.
            SnpAnalyzer.Analyze(exp, 15);
            results = exp.Analysis.Result.SnpResult.WdResults;
            Assert.Equal(new[] { SnpGenotype.无效结果, SnpGenotype.无效结果, SnpGenotype.纯合突变型2, SnpGenotype.无效结果 }, results.Select(r => r.Genotype).ToArray());
            Assert.True(results[2].IsManual);
            // The cycle passed to Analyze is stored in the SNP setting.
            Assert.Equal(15, exp.Analysis.Setting.SnpSetting.Cycle);
        }

        [Fact]
        public void AManualCallStandsUntilTheWellIsGivenBackToTheAutomaticCall()
        {
            var exp = CreateSnp();
            SnpAnalyzer.Analyze(exp);
            // Wells 0 and 1 are set by hand to 杂合突变型, and the Analyze that follows must not
            // overwrite them.
            SnpAnalyzer.SetCall(exp, exp.Analysis.Result.SnpResult.WdResults.Take(2), SnpGenotype.杂合突变型);
            SnpAnalyzer.Analyze(exp);
            var results = exp.Analysis.Result.SnpResult.WdResults;
            Assert.Equal(new[] { SnpGenotype.杂合突变型, SnpGenotype.杂合突变型 }, results.Take(2).Select(r => r.Genotype).ToArray());
            Assert.True(results[0].IsManual && results[1].IsManual);

            // Passing null hands well 0 back to the automatic call, 纯合突变型1, while well 1 stays
            // manual; the result list is read again afterwards.
            SnpAnalyzer.SetCall(exp, results.Take(1), null);
            results = exp.Analysis.Result.SnpResult.WdResults;
            Assert.Equal(new[] { SnpGenotype.纯合突变型1, SnpGenotype.杂合突变型 }, results.Take(2).Select(r => r.Genotype).ToArray());
            Assert.False(results[0].IsManual);
        }
    }
}
