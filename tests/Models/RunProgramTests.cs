/*
 * Builds the two-stage PCR program that ExperimentTests.Create also uses. Checks
 * RunProgram.DeepClone against AreEqual at program, stage and step level. A clone compares equal.
 * A changed step gradient, cycle count or step count makes it unequal, while the original keeps
 * its values.
 */
using PellaRa.BridaRa.Models;
using Xunit;

namespace Program.Tests.Models
{
    public class RunProgramTests
    {
        /// <summary>
        /// A 95 °C hold of 120 s, then 40 cycles of 95 °C for 10 s and 60 °C for 30 s with a scan
        /// and a gradient of 5. Other tests depend on the two stages and the 40 cycles.
        /// </summary>
        internal static RunProgram TwoStagePcr()
        {
            var program = new RunProgram { IsCoverEnabled = true, CoverTemp = 105, RunMode = 2 };
            var hold = new RunStage { StageType = RunStageType.Normal, CycleCount = 1 };
            hold.Steps.Add(new RunStep { TargetTemp = 95, HoldSeconds = 120, RampRate = 4 });
            var cycling = new RunStage { StageType = RunStageType.Normal, CycleCount = 40 };
            cycling.Steps.Add(new RunStep { TargetTemp = 95, HoldSeconds = 10, RampRate = 4 });
            cycling.Steps.Add(new RunStep { TargetTemp = 60, HoldSeconds = 30, RampRate = 4, IsScan = true, GradTemp = 5 });
            program.Stages.Add(hold);
            program.Stages.Add(cycling);
            return program;
        }

        [Fact]
        public void ACloneIsEqualUntilOneOfItsStepsChanges()
        {
            var program = TwoStagePcr();
            var clone = program.DeepClone();
            Assert.True(clone.AreEqual(program));
            Assert.True(clone.Stages[1].AreEqual(program.Stages[1]));

            // A gradient of null compared with 5 counts as a difference at both step and program
            // level.
            clone.Stages[1].Steps[1].GradTemp = null;
            Assert.False(clone.Stages[1].Steps[1].AreEqual(program.Stages[1].Steps[1]));
            Assert.False(clone.AreEqual(program));
            // The original still has 5, so the clone's steps are copies, not shared objects.
            Assert.Equal(5, program.Stages[1].Steps[1].GradTemp);
        }

        [Fact]
        public void StagesDifferInCyclesOrStepCount()
        {
            var program = TwoStagePcr();
            var fewerCycles = program.DeepClone();
            fewerCycles.Stages[1].CycleCount = 35;
            Assert.False(fewerCycles.AreEqual(program));

            var moreSteps = program.DeepClone();
            // The added step is an equal copy, so the stages differ only in step count.
            moreSteps.Stages[0].Steps.Add(moreSteps.Stages[0].Steps[0].DeepClone());
            Assert.False(moreSteps.Stages[0].AreEqual(program.Stages[0]));
        }
    }
}
