/*
 * Checks UIServiceDataProvider.GetNewExperiment for each experiment type on a 96-well plate,
 * including the number of stages, the cycling stage named by CtSetting.UsedStages and the melt
 * stage index. Also checks the method-editor helpers that build a default stage and a copy of a
 * step. The "DyeTable" collection keeps these tests from running alongside
 * ImportSetupOptionsTests.
 */
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using Xunit;

namespace Program.Tests.Models
{
    [Collection("DyeTable")]
    public class NewExperimentTests
    {
        [Theory]
        [InlineData(ExperimentType.STANDARD, 2)]
        [InlineData(ExperimentType.RELATIVE, 2)]
        [InlineData(ExperimentType.SNP, 3)]
        [InlineData(ExperimentType.HRM, 3)]
        public void ANewExperimentIsReadyToRun(ExperimentType type, int stageCount)
        {
            var exp = UIServiceDataProvider.GetNewExperiment(type, PlateType.Pt96);

            Assert.Equal(type, exp.Experiment_Property.ExperimentType);
            Assert.False(string.IsNullOrEmpty(exp.Experiment_Property.Name));
            Assert.Equal(96, exp.GetWellCount());
            // The channel count equals the highest channel among DyeHelper.UsedDyes.
            Assert.Equal(DyeHelper.UsedDyes.Max(d => d.Channel), exp.GetValidChannelCount());
            // The experiment gets its own dye objects, not the shared table's.
            Assert.NotSame(DyeHelper.UsedDyes[0], exp.Dye_Collection[0]);
            Assert.NotEmpty(exp.ColumnSetting.GetSampleColumns());
            Assert.True(exp.Run_Program.IsCoverEnabled);

            var stages = exp.Run_Program.Stages;
            Assert.Equal(stageCount, stages.Count);
            // UsedStages must hold exactly one index (Single throws otherwise). The stage it names
            // is checked for 40 cycles and one scan.
            var cycling = stages[exp.Analysis.Setting.CtSetting.UsedStages.Single()];
            Assert.Equal(40, cycling.CycleCount);
            Assert.Equal(1, cycling.ScanCount);
            var last = stages.Last();
            bool melt = type == ExperimentType.HRM;
            Assert.Equal(melt ? RunStageType.MeltCurve : RunStageType.Normal, last.StageType);
            // Only HRM has a melt stage, at index 2 (the third of its three stages); -1 marks
            // none.
            Assert.Equal(melt ? 2 : -1, exp.Analysis.Setting.MeltSetting.UsedStageIndex);
            // SNP ends with a stage of one cycle with one scan.
            if (type == ExperimentType.SNP)
                Assert.True(last.CycleCount == 1 && last.ScanCount == 1);
        }

        [Fact]
        public void TheMethodEditorAddsADefaultStageAndACopyOfTheGivenStep()
        {
            var exp = UIServiceDataProvider.GetNewExperiment(ExperimentType.STANDARD, PlateType.Pt96);
            // The helper names are spelled as the data provider declares them.
            var melt = UIServiceDataProvider.CreateDefalutRunStage(exp, RunStageType.MeltCurve);
            Assert.Equal(RunStageType.MeltCurve, melt.RunStage.StageType);
            Assert.Contains(melt.RunStage.Steps, s => s.IsScan);

            var step = exp.Run_Program.Stages[1].Steps[1];
            var copy = UIServiceDataProvider.CreataDefaultRunStep(exp, step);
            // Changing the copy's temperature must leave the original step alone, so the copy is a
            // separate object.
            copy.TargetTemp = step.TargetTemp + 1;
            Assert.NotEqual(step.TargetTemp, copy.TargetTemp);
        }
    }
}
