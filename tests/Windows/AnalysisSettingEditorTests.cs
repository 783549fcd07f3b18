/*
 * Tests AnalysisSettingEditor on a small plate with three stages: a hold stage, a 40-cycle stage
 * scanning at 60 degrees and a melt stage. There is one target, T, whose dye is on channel 1. The
 * editor reads its values from the experiment when built. Validate returns null when the settings
 * are acceptable and a message otherwise, and only Apply writes the values back.
 */
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Windows;
using Xunit;

namespace Program.Tests.Windows
{
    public class AnalysisSettingEditorTests
    {
        [Fact]
        public void ApplyWritesTheStagesAndEachTargetsBaselineAndThreshold()
        {
            var exp = NewExperiment();
            var editor = new AnalysisSettingEditor(exp);
            // Of the three stages, only index 1 is listed for Ct, and it starts as used. The melt
            // curve stage at index 2 is preselected as the melt stage.
            Assert.Equal(new[] { 1 }, editor.CtStages.Select(s => s.Index));
            Assert.True(editor.CtStages[0].IsUsed);
            Assert.Equal(2, editor.MeltStage.Index);
            var row = editor.Assays.Single();
            // Sets a manual baseline from cycle 3 to 12 and a manual threshold of 250 on the only
            // assay row.
            row.AutomaticBaseline = false;
            row.BaselineStart = 3;
            row.BaselineEnd = 12;
            row.AutomaticThreshold = false;
            row.Threshold = 250;
            // Clearing the melt stage is written back as UsedStageIndex -1.
            editor.MeltStage = null;

            Assert.Null(editor.Validate());
            editor.Apply();

            var setting = exp.Analysis.Setting;
            var ct = setting.CtSetting.AssaySettings.Single();
            Assert.Equal(new[] { false, false }, new[] { ct.AutomaticBaseline, ct.AutomaticThreshold });
            Assert.Equal(new[] { 3, 12 }, new[] { ct.BaselineStart, ct.BaselineEnd });
            Assert.Equal(250, ct.Threshold);
            Assert.Equal(new[] { 1 }, setting.CtSetting.UsedStages);
            Assert.Equal(-1, setting.MeltSetting.UsedStageIndex);
        }

        [Fact]
        public void ABaselineEndingBeforeItsStartOrNoAmplificationStageIsRefused()
        {
            var exp = NewExperiment();
            var editor = new AnalysisSettingEditor(exp);
            var row = editor.Assays.Single();
            row.AutomaticBaseline = false;
            row.BaselineStart = 10;
            row.BaselineEnd = 10;
            // A baseline whose end equals its start is already refused, with a message containing
            // "baseline".
            Assert.Contains("baseline", editor.Validate());

            row.AutomaticBaseline = true;
            // With automatic baseline back on, unticking the only Ct stage leaves no amplification
            // stage, so validation still fails.
            editor.CtStages[0].IsUsed = false;
            Assert.NotNull(editor.Validate());
        }

        [Fact]
        public void ARelativeExperimentsEditorWritesItsControlsAndReferenceSample()
        {
            var exp = NewExperiment();
            exp.Experiment_Property.ExperimentType = ExperimentType.RELATIVE;
            var task = new DetectorTask { DetectorName = "T" };
            task.AssayTasks.Add(new AssayTask { Assay = exp.Detector_Collection[0].Assays[0], TaskType = AssayTaskType.UnKnown });
            exp.Plate.Wells[2].Tasks.Add(task);
            exp.Plate.Wells[2].SampleId = "S1";
            var editor = new AnalysisSettingEditor(exp);
            Assert.Equal(new[] { "T" }, editor.RqTargets);
            // RqSamples holds S1 even though the experiment's sample collection is empty, so the
            // sample ids come from the wells.
            Assert.Equal(new[] { "S1" }, editor.RqSamples);
            editor.RqControls = new List<string> { "T" };
            editor.RqReferenceSample = "S1";

            // Apply copies the chosen endogenous controls and reference sample into RqSetting.
            editor.Apply();

            Assert.Equal(new[] { "T" }, exp.Analysis.Setting.RqSetting.EndogenousControlDetectors);
            Assert.Equal("S1", exp.Analysis.Setting.RqSetting.ReferenceSampleId);
        }

        private static Experiment NewExperiment()
        {
            // The target's assay takes the default dye on channel 1.
            var exp = new Experiment { Plate = new Plate(new PlateType(1, 8)), Dye_Collection = DyeHelper.CreateDefaultDyes() };
            var hold = new RunStage();
            hold.Steps.Add(new RunStep { TargetTemp = 95 });
            var cycling = new RunStage { CycleCount = 40 };
            // Only the cycling and melt stages have a scanning step.
            cycling.Steps.Add(new RunStep { TargetTemp = 60, IsScan = true });
            var melt = new RunStage { StageType = RunStageType.MeltCurve };
            melt.Steps.Add(new RunStep { TargetTemp = 95, IsScan = true });
            exp.Run_Program.Stages.AddRange(new[] { hold, cycling, melt });
            var detector = new Detector { Name = "T" };
            detector.Assays.Add(new Assay { Name = "T", Detector = detector, Dye = exp.Dye_Collection.First(d => d.Channel == 1) });
            exp.Detector_Collection.Add(detector);
            return exp;
        }
    }
}
