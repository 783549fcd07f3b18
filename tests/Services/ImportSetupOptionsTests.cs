/*
 * Checks ExperimentEditor.ImportSetupOptions. It copies targets, samples, well tasks, run program
 * and Ct used stages from a source of the same experiment type, and keeps the destination's name.
 * The copied tasks and analysis setting are bound to the new assay objects. A source of another
 * type throws ApplicationException and leaves the program object in place.
 */
using System;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using Xunit;

namespace Program.Tests.Services
{
    [Collection("DyeTable")]
    public class ImportSetupOptionsTests
    {
        [Fact]
        public void AnExperimentTakesTheTargetsSamplesPlateAndProgramOfAnother()
        {
            var source = UIServiceDataProvider.GetNewExperiment(ExperimentType.STANDARD, PlateType.Pt96);
            var detector = new Detector { Name = "GAPDH" };
            detector.Assays.Add(new Assay { Name = "GAPDH", Dye = source.Dye_Collection[0] });
            source.Detector_Collection.Add(detector);
            source.Sample_Collection.Add(ExperimentEditor.CreateSample(source, "S1"));
            var well = source.Plate.Wells[0];
            well.SampleId = "S1";
            well.Tasks.Add(new DetectorTask { DetectorName = "GAPDH", AssayTasks = { new AssayTask { Assay = detector.Assays[0], TaskType = AssayTaskType.Standard, KnownConcentration = 100 } } });
            // A copy of stage 0 goes in front, making three stages, and the Ct used stage becomes
            // index 2; both must come across.
            source.Run_Program.Stages.Insert(0, source.Run_Program.Stages[0].DeepClone());
            source.Analysis.Setting.CtSetting.UsedStages = new[] { 2 };
            var exp = UIServiceDataProvider.GetNewExperiment(ExperimentType.STANDARD, PlateType.Pt96);
            // The destination's name is set here so the test can check that the import keeps it.
            string name = exp.Experiment_Property.Name = "mine";

            ExperimentEditor.ImportSetupOptions(exp, source);

            Assert.Equal(name, exp.Experiment_Property.Name);
            Assert.Equal("S1", exp.Sample_Collection.Single().SampleId);
            Assert.Equal(3, exp.Run_Program.Stages.Count);
            Assert.Equal(new[] { 2 }, exp.Analysis.Setting.CtSetting.UsedStages);
            var assay = exp.Detector_Collection.Single().Assays.Single();
            // The assay is a new object, and the well's task and the analysis setting both point
            // at that copy.
            Assert.NotSame(detector.Assays[0], assay);
            var task = exp.Plate.Wells[0].FindAssayTasks(t => true).Single();
            Assert.Same(assay, task.Assay);
            // The known concentration travels with the task.
            Assert.Equal(100, task.KnownConcentration);
            Assert.Same(assay, exp.Analysis.Setting.CtSetting.AssaySettings.Single().Assay);
            // Well 1 of the source had no tasks and still has none.
            Assert.Empty(source.Plate.Wells[1].Tasks);
        }

        [Fact]
        public void ASetupOfAnotherExperimentTypeIsRefused()
        {
            var exp = UIServiceDataProvider.GetNewExperiment(ExperimentType.STANDARD, PlateType.Pt96);
            var program = exp.Run_Program;

            Assert.Throws<ApplicationException>(() => ExperimentEditor.ImportSetupOptions(exp, UIServiceDataProvider.GetNewExperiment(ExperimentType.SNP, PlateType.Pt96)));
            // The same program object remains, so the refusal came before the program was
            // replaced.
            Assert.Same(program, exp.Run_Program);
        }
    }
}
