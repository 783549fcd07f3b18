/*
 * Checks Experiment against one small standard-curve setup built by Create, which each test calls
 * afresh so changes don't carry over. The tests cover deep-clone independence and reference
 * remapping, what ClearRunAndResult keeps, replicate statistics over wells sharing an assay task
 * and sample, and imported standard curves addressed as well indexes past the plate. A last test
 * checks that the alias names of several enums are equal values.
 */
using System.Drawing;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Models.Analysis;
using Xunit;

namespace Program.Tests.Models
{
    public class ExperimentTests
    {
        /// <summary>A 96-well experiment with target "T1" (FAM) in wells 0-3: A01/A02 sample S1, A03 S2, A04 a standard.</summary>
        internal static Experiment Create()
        {
            // TwoStagePcr gives a hold stage and a 40-cycle stage;
            // DeepCloneIsIndependentAndKeepsItsOwnReferences checks the 40 on the original after
            // changing the clone.
            var exp = new Experiment { Plate = new Plate(PlateType.Pt96), Run_Program = RunProgramTests.TwoStagePcr() };
            exp.Experiment_Property.ExperimentType = ExperimentType.STANDARD;
            exp.Dye_Collection.AddRange(DyeHelper.CreateDefaultDyes());
            var detector = new Detector { Name = "T1" };
            var assay = new Assay { Detector = detector, Name = "T1", TubeName = "Tube1", Dye = exp.Dye_Collection[0] };
            // A colour other than the default, so the clone test can see that the render setting
            // is copied.
            assay.RenderSetting.BackColor = Color.FromArgb(255, 10, 20, 30);
            detector.Assays.Add(assay);
            exp.Detector_Collection.Add(detector);
            string[] samples = { "S1", "S1", "S2", null };
            for (int i = 0; i < samples.Length; i++)
            {
                var task = new DetectorTask { DetectorName = "T1" };
                // Only well 3 is a standard, at 100; the three unknowns carry a known
                // concentration of 0.
                task.AssayTasks.Add(new AssayTask { Assay = assay, TaskType = i == 3 ? AssayTaskType.Standard : AssayTaskType.UnKnown, KnownConcentration = i == 3 ? 100 : 0 });
                exp.Plate.Wells[i].Tasks.Add(task);
                exp.Plate.Wells[i].SampleId = samples[i];
            }
            // The analysis setting points at the same Assay object as the tasks, so the clone test
            // can check that this shared reference is remapped to the clone's assay.
            exp.Analysis.Setting.CtSetting.AssaySettings.Add(new CtAssayAnalysisSetting { DetectorName = "T1", AssayName = "T1", ChannelIndex = 0, Assay = assay, Threshold = 0.2 });
            // Raw data, Ct intensities and a melt assay result make the Has...Result checks in
            // ClearRunAndResultKeepsOnlyTheSetup start out true.
            exp.RawData.Add(new RawFlrData { IsCalibrated = new bool[5], Intensities = new[] { new double[96] } });
            exp.Analysis.CtData.Intensities.Add(new CtIntensity { ChannelIndex = 0, WellIndex = 0, Values = new double[] { 1, 2, 4 } });
            exp.Analysis.Result.MeltResult.AssayResults.Add(new MeltAssayResult { DetectorName = "T1" });
            // Ct per well 0-3; each result's concentration is its index plus one, so 1, 2, 3, 4.
            double[] cts = { 20, 22, 30, 15 };
            for (int i = 0; i < cts.Length; i++)
                exp.Analysis.Result.WcResults.Add(new CtWcResult { WellIndex = i, ChannelIndex = 0, Ct = cts[i], Concentration = i + 1 });
            exp.RunState = RunStatus.FINISH;
            return exp;
        }

        [Fact]
        public void DeepCloneIsIndependentAndKeepsItsOwnReferences()
        {
            var exp = Create();
            var clone = exp.DeepClone();

            var cloneAssay = clone.Detector_Collection[0].Assays[0];
            Assert.NotSame(exp.Detector_Collection[0].Assays[0], cloneAssay);
            // Links inside the clone must point into the clone's own graph: assay to detector,
            // well task to assay, analysis setting to assay, well to plate.
            Assert.Same(clone.Detector_Collection[0], cloneAssay.Detector);
            Assert.Same(cloneAssay, clone.Plate.Wells[1].Tasks[0].AssayTasks[0].Assay);
            Assert.Same(cloneAssay, clone.Analysis.Setting.CtSetting.AssaySettings[0].Assay);
            Assert.Same(clone.Plate, clone.Plate.Wells[5].Plate);
            Assert.Equal(96, clone.GetWellCount());
            // Index 12 starts the second row of twelve, hence B01.
            Assert.Equal("B01", clone.Plate.Wells[12].Name);
            Assert.Equal(exp.Detector_Collection[0].Assays[0].RenderSetting.BackColor.ToArgb(), cloneAssay.RenderSetting.BackColor.ToArgb());
            Assert.True(clone.Run_Program.AreEqual(exp.Run_Program));

            // Changing the clone must leave the original's sample, cycle count and assay name
            // untouched.
            clone.Plate.Wells[0].SampleId = "X";
            clone.Run_Program.Stages[1].CycleCount = 10;
            cloneAssay.Name = "T2";
            Assert.Equal("S1", exp.Plate.Wells[0].SampleId);
            Assert.Equal(40, exp.Run_Program.Stages[1].CycleCount);
            Assert.Equal("T1", exp.Detector_Collection[0].Assays[0].Name);
        }

        [Fact]
        public void ClearRunAndResultKeepsOnlyTheSetup()
        {
            var exp = Create();
            Assert.True(exp.HasResult() && exp.HasQuanResult() && exp.HasMeltResult());

            exp.ClearRunAndResult();

            Assert.False(exp.HasResult());
            Assert.False(exp.HasQuanResult());
            Assert.False(exp.HasMeltResult());
            Assert.Equal(RunStatus.NONE, exp.RunState);
            Assert.Empty(exp.Analysis.Result.WcResults);
            // The melt result object stays in place, but without results HasMeltResult is false.
            Assert.NotNull(exp.Analysis.Result.MeltResult);
            Assert.Single(exp.Plate.Wells[0].Tasks);
            Assert.Single(exp.Analysis.Setting.CtSetting.AssaySettings);
            Assert.Equal(2, exp.Run_Program.Stages.Count);
        }

        [Fact]
        public void ReplicatesAreTheWellsWithTheSameAssayTaskAndSample()
        {
            var exp = Create();
            // Well 1 (S1, T1) has well 0 as its replicate. The Cts 20 and 22 give a mean of 21 and
            // an SD of sqrt(((20-21)² + (22-21)²) / (2-1)) = sqrt(2), with n-1 in the divisor. The
            // concentrations 1 and 2 give a mean of 1.5.
            var stats = exp.GetCtScResult(exp.Analysis.Result.GetWcResult(1, 0));
            Assert.Equal(21, stats.CtMean, 6);
            Assert.Equal(System.Math.Sqrt(2), stats.CtSD, 6);
            Assert.Equal(1.5, stats.ConcentrationMean, 6);

            // Omitted wells leave the replicate group, so only well 1's Ct of 22 is left.
            exp.Plate.Wells[0].Omit = true;
            Assert.Equal(22, exp.GetCtScResult(exp.Analysis.Result.GetWcResult(1, 0)).CtMean, 6);
            Assert.Equal(30, exp.GetCtScResult(exp.Analysis.Result.GetWcResult(2, 0)).CtMean, 6);
            // Well 50 has no task and no result, so no statistics are built.
            Assert.Null(exp.GetCtScResult(new CtWcResult { WellIndex = 50 }));
        }

        [Fact]
        public void ImportedStandardsAreExtraWellsAfterThePlate()
        {
            var exp = Create();
            var imported = exp.Analysis.Setting.StdCurveSetting.ImportedSetting;
            var source = new ImportedStdCurveAssay();
            source.Curves.Add(new ImportedStdCurveItem { Concentration = 10, Intensities = new double[40] });
            source.Curves.Add(new ImportedStdCurveItem { Concentration = 1000, Intensities = new double[40] });
            imported.Assays.Add(source);
            // The entry with id 0 ties the imported curves of source to assay T1.
            imported.UsedAssays.Add(new ImportedStdCurveUsedAssay { ImportedAssayId = -1, DetectorName = "T1", AssayName = "T1" });
            imported.UsedAssays.Add(new ImportedStdCurveUsedAssay { ImportedAssayId = 0, DetectorName = "T1", AssayName = "T1" });
            // Extra wells are numbered after the 96 plate wells: curve 0 is index 96 and curve 1
            // (1000 copies) is 97. This Ct of 18 belongs to curve 1.
            exp.Analysis.Result.ExWcResults.Add(new CtWcResult { WellIndex = 97, ChannelIndex = 0, Ct = 18 });

            var assay = exp.Detector_Collection[0].Assays[0];
            // The sampling cycle count comes from the curves' 40 intensities.
            Assert.Equal(40, imported.GetSamplingCycleCount());
            Assert.Equal(1, imported.GetExWellIndex(imported.UsedAssays[1], source.Curves[1]));
            Assert.Same(assay, exp.GetAssay(97, 0));
            // Only two curves exist (96 and 97), so 98 has no assay.
            Assert.Null(exp.GetAssay(98, 0));
            Assert.Equal(1000, imported.GetImportedStdCurve(1).Concentration);
            Assert.Equal(18, exp.GetStandardCtScResult(assay, 1000).CtMean);
            // Curve 0 (10 copies, well 96) has no Ct result, so it gets no statistics.
            Assert.Null(exp.GetStandardCtScResult(assay, 10));
            // Five results: the four plate wells plus the one extra well 97.
            Assert.Equal(5, exp.GetCtWcResults(assay).Count());
        }

        [Fact]
        public void EverySpellingOfAKindIsOneValue()
        {
            Assert.True(ExperimentType.SNP == ExperimentType.SnpGenotyping && ExperimentType.Snp == ExperimentType.SNP);
            Assert.True(ExperimentType.RELATIVE == ExperimentType.RelativeQuantification && ExperimentType.Relative == ExperimentType.RELATIVE);
            Assert.True(ExperimentType.HRM == ExperimentType.HighResolutionMelt && ExperimentType.STANDARD == ExperimentType.AbsoluteQuantification);
            Assert.True(SnpAnalysisDataKind.CT == SnpAnalysisDataKind.RealTimeCt && SnpAnalysisDataKind.Fluorescence == SnpAnalysisDataKind.EndPointFluorescence);
            Assert.True(RunStageType.Normal == RunStageType.PreStage && RunStageType.MeltCurve == RunStageType.MeltStage && RunStageType.Infinite == RunStageType.HoldStage);
        }
    }
}
