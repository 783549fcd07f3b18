/*
 * Tests the experiment view models against the Experiment they wrap. It covers well edits written
 * back as tasks and sample ids, wells loaded from the model, well info rows, SNP rows, plate row
 * wrapping, target row edits, change tracking, sample list edits, run program edits and rebuilding
 * the view. Create builds the fixture and Detector makes targets whose assays are named after the
 * target and dye. Well fetches a well view model by index, and Target clones a target row for one
 * well. Most tests edit through the view model and then read the Experiment directly, so a pass
 * shows the edit reached the model.
 */
using System.Linq;
using PellaRa.BridaRa;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;
using Xunit;

namespace Program.Tests.ViewModels
{
    public class ViewModelsTests
    {
        /// <summary>A 48-well experiment: target "T1" with FAM and VIC assays, target "T2" (ROX), samples S1 and S2; well A02 holds T1-FAM as a standard with S1.</summary>
        private static Experiment Create()
        {
            var exp = new Experiment { Plate = new Plate(PlateType.Pt48) };
            exp.Dye_Collection.AddRange(DyeHelper.CreateDefaultDyes());
            exp.ColumnSetting = ColumnSetting.CreateDefault();
            exp.Detector_Collection.Add(Detector("T1", exp.Dye_Collection[0], exp.Dye_Collection[1]));
            exp.Detector_Collection.Add(Detector("T2", exp.Dye_Collection[2]));
            foreach (var id in new[] { "S1", "S2" })
            {
                exp.Sample_Collection.Add(new Sample { SampleId = id });
            }
            var task = new DetectorTask { DetectorName = "T1" };
            task.AssayTasks.Add(new AssayTask { Assay = exp.Detector_Collection[0].Assays[0], TaskType = AssayTaskType.Standard, KnownConcentration = 10 });
            // Wells[1] is the A02 well from the summary; later tests read its task and sample.
            exp.Plate.Wells[1].Tasks.Add(task);
            exp.Plate.Wells[1].SampleId = "S1";
            return exp;
        }

        /// <summary>
        /// Each assay points back to its detector and is named as the target name followed by the
        /// dye name, such as T1FAM, which the tests use to find rows.
        /// </summary>
        private static Detector Detector(string name, params Dye[] dyes)
        {
            var detector = new Detector { Name = name };
            foreach (var dye in dyes)
            {
                detector.Assays.Add(new Assay { Detector = detector, Name = name + dye.Name, TubeName = "Tube1", Dye = dye });
            }
            return detector;
        }

        private static WellViewModel Well(ExperimentViewModel vm, int index)
        {
            return vm.PlateSettingViewModel.Wells.GetWellByIndex(index);
        }

        private static TargetSelectViewModel Target(ExperimentViewModel vm, string assayName, WellViewModel well)
        {
            // Finds the target row by assay name in the base info list and clones it bound to the
            // given well.
            return new TargetSelectViewModel(vm.BaseInfoViewModel.Detectors.First(r => r.AssayName == assayName)).Clone(well);
        }

        [Fact]
        public void TargetsAndSampleSetOnAWellLandInTheWellModel()
        {
            var exp = Create();
            var vm = new ExperimentViewModel(exp);
            var well = Well(vm, 5);

            var fam = Target(vm, "T1FAM", well);
            // Standard with quantity 100 is expected to show up as the assay task's
            // KnownConcentration.
            fam.TaskType = AssayTaskType.Standard;
            fam.Quantity = 100;
            well.Targets.Add(fam);
            well.Targets.Add(Target(vm, "T1VIC", well));
            well.Targets.Add(Target(vm, "T2ROX", well));
            // Samples[1] is S2.
            well.Sample = vm.SampleInfoViewModel.Samples[1];

            var model = exp.Plate.Wells[5];
            Assert.Equal("S2", model.SampleId);
            // The three target rows group into one task per detector: T1 with two assay tasks and
            // T2 with one.
            Assert.Equal(new[] { "T1", "T2" }, model.Tasks.Select(t => t.DetectorName));
            Assert.Equal(new[] { "T1FAM", "T1VIC" }, model.Tasks[0].AssayTasks.Select(t => t.Assay.Name));
            // The assay task refers to the experiment's own Assay object.
            Assert.Same(exp.Detector_Collection[0].Assays[0], model.Tasks[0].AssayTasks[0].Assay);
            Assert.Equal(100, model.Tasks[0].AssayTasks[0].KnownConcentration);

            // Edits made after adding still write through. The task type changes in place,
            // removing the T2 row drops its task, and a null sample clears SampleId.
            fam.TaskType = AssayTaskType.NTC;
            well.Targets.RemoveAt(2);
            well.Sample = null;
            Assert.Equal(AssayTaskType.NTC, model.Tasks[0].AssayTasks[0].TaskType);
            Assert.Equal(new[] { "T1" }, model.Tasks.Select(t => t.DetectorName));
            Assert.Null(model.SampleId);
        }

        [Fact]
        public void WellsLoadTheirTargetsAndSampleFromTheModel()
        {
            // The view model is built from the model alone. Well 1 already holds the T1 FAM
            // standard with S1, so the well view model is expected to show it.
            var well = Well(new ExperimentViewModel(Create()), 1);

            Assert.Equal("S1", well.Sample.SampleId);
            var target = Assert.Single(well.Targets);
            Assert.Equal(AssayTaskType.Standard, target.TaskType);
            Assert.Equal(10, target.Quantity);
            // Channel reads one above the assay's ChannelIndex: 1 here for FAM at index 0, and 4
            // for CY5 at index 3 in a later test.
            Assert.Equal(1, target.Channel);
            Assert.Same(target, well.GetTargetWithChannel(1));
        }

        [Fact]
        public void WellInfosHasOneRowPerWellAndTargetAndFollowsTheTargets()
        {
            var vm = new ExperimentViewModel(Create());
            // With false there is one row per well and target, so 48 here, since only one well has
            // a target. With true, only wells with targets are listed, so one row.
            var infos = new WellInfos(vm.PlateSettingViewModel.Wells, false);
            Assert.Equal(48, infos.Count);
            Assert.Single(new WellInfos(vm.PlateSettingViewModel.Wells, true));

            int raised = 0;
            infos.OnTargetAddedOrDelete += (s, e) => raised++;
            var well = Well(vm, 1);
            var standard = infos.First(r => r.Well == well);
            // Editing the target's quantity updates the row's Quantity text, formatted by
            // ConcentrationHelper.
            standard.Target.Quantity = 1e6;
            Assert.Equal(ConcentrationHelper.Format(1e6), standard.Quantity);
            // A second target on the well adds a row (48 to 49) and raises OnTargetAddedOrDelete.
            well.Targets.Add(Target(vm, "T2ROX", well));
            Assert.Equal(49, infos.Count);
            Assert.Equal(2, infos.Count(r => r.Well == well && r.Target != null));

            // Clearing the targets leaves a single row for the well with no target, and the
            // counter ends at 2 across the add and the clear.
            well.Targets.Clear();
            var rows = infos.Where(r => r.Well == well).ToList();
            Assert.Null(Assert.Single(rows).Target);
            Assert.Equal(2, raised);
        }

        [Fact]
        public void SnpRowShowsTheCallOfItsWellsResult()
        {
            var exp = Create();
            // The SNP setting for T1 uses CT data, so the row reads Ct values from the result's
            // Data array.
            exp.Analysis.Setting.SnpSetting.DetectorSettings.Add(new SnpDetectorAnalysisSetting { DetectorName = "T1", DataKind = SnpAnalysisDataKind.CT });
            // There is also a result for well index 4, so the row for well index 5 must pick its
            // own result.
            exp.Analysis.Result.SnpResult.WdResults.Add(new SnpWdResult { WellIndex = 4, Genotype = SnpGenotype.纯合突变型2, Data = new double[] { 1, 2 } });
            exp.Analysis.Result.SnpResult.WdResults.Add(new SnpWdResult { WellIndex = 5, Genotype = SnpGenotype.杂合突变型, Data = new[] { 25.456, 0 }, IsManual = true });
            var vm = new ExperimentViewModel(exp);
            var well = Well(vm, 5);
            well.Targets.Add(Target(vm, "T1FAM", well));
            well.Targets.Add(Target(vm, "T1VIC", well));

            var row = new SNPWellInfoViewModel(well, exp.Analysis);

            Assert.Equal(SnpGenotype.杂合突变型.GetEnumText(), row.Call);
            // The value 25.456 shows as 25.46, and the 0 for allele 2 shows as a dash.
            Assert.Equal("25.46", row.Allele1CTValue);
            Assert.Equal("-", row.Allele2CTValue);
            // Alleles 1 and 2 are the dyes of the well's two T1 assays, in the order they were
            // added.
            Assert.Equal(new[] { "FAM", "VIC" }, new[] { row.Allele1, row.Allele2 });
            // WellNum is the well index plus one, so index 5 gives 6.
            Assert.Equal(6, row.WellNum);
        }

        [Fact]
        public void MyPlateViewModelWrapsEveryRow()
        {
            var plate = new ExperimentViewModel(Create()).PlateSettingViewModel.Wells;
            var wrapped = new MyPlateViewModel(plate);

            // The plate has 4 rows here. Each wrapper row keeps its row number and wraps the same
            // well view models in the same order.
            Assert.Equal(4, wrapped.Count);
            Assert.Equal(new[] { 0, 1, 2, 3 }, wrapped.Select(r => r.RowNumber));
            Assert.Equal(plate.SelectMany(r => r.RowWells), wrapped.SelectMany(r => r.RowWells).Select(w => w.WellViewModel));
        }

        [Fact]
        public void TargetRowEditsAreValidatedAndWrittenToTheTargets()
        {
            var exp = Create();
            var vm = new ExperimentViewModel(exp);
            var row = vm.BaseInfoViewModel.Detectors.First(r => r.AssayName == "T1FAM");
            string renamed = null;
            Assay before = null;
            // This check refuses a rename to T2, an existing target, and leaves the model
            // unchanged.
            row.CheckCanSetTargetName = (r, name) => name != "T2";
            // The callbacks record the old and new names and the replaced assay, so the test can
            // see they were called.
            row.UpdateDetectorName = (oldName, newName) => renamed = oldName + ">" + newName;
            row.UpdateAssayInfo = (oldAssay, assay) => before = oldAssay;

            row.TargetName = "T2";
            Assert.Equal("T1", exp.Detector_Collection[0].Name);
            // An accepted rename updates the detector and the DetectorName of the well tasks that
            // use it.
            row.TargetName = "HBV";
            Assert.Equal("T1>HBV", renamed);
            Assert.Equal("HBV", exp.Plate.Wells[1].Tasks[0].DetectorName);

            // Switching the dye to CY5 replaces the row's Assay. The callback gets the old assay,
            // still at ChannelIndex 0, and the well target's Channel follows to 4.
            row.DyeName = "CY5";
            Assert.Equal(3, row.Assay.ChannelIndex);
            Assert.Equal(0, before.ChannelIndex);
            Assert.Equal(4, Well(vm, 1).Targets[0].Channel);

            // Removing the row deletes the assay from its target and moves T1VIC up to index 0. It
            // also removes the assay from well 1 in both the view model and the model, whose task
            // list is then empty.
            vm.BaseInfoViewModel.Detectors.Remove(row);
            Assert.Equal(new[] { "T1VIC" }, exp.Detector_Collection[0].Assays.Select(a => a.Name));
            Assert.Equal(0, vm.BaseInfoViewModel.Detectors.First(r => r.AssayName == "T1VIC").Index);
            Assert.Empty(Well(vm, 1).Targets);
            Assert.Empty(exp.Plate.Wells[1].Tasks);
        }

        [Fact]
        public void PlateEditsNeedAnalysisUntilItSucceedsAndMarkTheDocumentChanged()
        {
            var vm = new ExperimentViewModel(Create());
            var info = vm.AnalysisSettingInfoModel;
            // The PlateVersion taken before the edit is compared later to tell whether the plate
            // has changed since.
            int version = info.PlateVersion;
            Assert.False(info.IsSettingChanged());
            Assert.False(vm.PartHasChanged());

            // Omitting a well counts as a plate setting change and marks the document changed.
            Well(vm, 7).IsOmit = true;
            Assert.True(info.IsPlateSettingChanged(version));
            Assert.True(info.IsSettingChanged());
            Assert.True(vm.PartHasChanged());

            // A successful analysis clears the setting change, and AcceptChange clears the
            // document change. FireSettingChanged then marks the settings changed again without
            // any edit.
            vm.FireAnalysisSuccessEvent();
            vm.AcceptChange();
            Assert.False(info.IsSettingChanged());
            Assert.False(vm.PartHasChanged());
            info.FireSettingChanged();
            Assert.True(info.IsSettingChanged());
        }

        [Fact]
        public void SampleListEditsReachTheTableAndTheExperiment()
        {
            var exp = Create();
            var samples = new ExperimentViewModel(exp).SampleInfoViewModel;

            // Adding S3 and removing S1 through the view model updates both the sample table and
            // the experiment.
            samples.Samples.Add(new SampleViewModel(new Sample { SampleId = "S3" }));
            samples.Samples.RemoveAt(0);
            // The cell is taken from S3's row by column. Setting it to "42" stores the text "42"
            // in the sample, while the cell reads back the number 42.
            var cell = (PellaRa.BridaRa.View.Models.EditableSampleCellWrap)samples.GetRowWithId("S3")[KnownColumns.Age];
            cell.Value = "42";

            Assert.Equal(new[] { "S2", "S3" }, exp.Sample_Collection.Select(s => s.SampleId));
            Assert.Equal(2, samples.SampleTable.Rows.Count);
            Assert.Equal("42", exp.Sample_Collection[1].Get(KnownColumns.Age));
            Assert.Equal(42, cell.Value);
        }

        [Fact]
        public void StageAndStepEditsRewriteTheRunProgram()
        {
            var exp = Create();
            exp.Run_Program.Stages.Add(new RunStage { Steps = { new RunStep { TargetTemp = 95 }, new RunStep { TargetTemp = 60 } } });
            var method = new ExperimentViewModel(exp).RunMethodViewModel;
            var stage = method.RunStages[0];

            // Inserting a 72 degree step moves the 60 degree step to index 2, which is then set to
            // 58.
            stage.Steps.Insert(1, new RunStepViewModel(new RunStep { TargetTemp = 72 }));
            stage.Steps[2].TargetTemp = 58;
            stage.CycleCount = 40;
            // Selecting index 2 marks only that step as selected.
            stage.SelectedIdx = 2;
            // A melt curve stage appended through the view model reaches the run program, and its
            // one step is flagged as the last melt step.
            method.RunStages.Add(new RunStageViewModel(new RunStage { StageType = RunStageType.MeltCurve, Steps = { new RunStep() } }));

            Assert.Equal(new double[] { 95, 72, 58 }, exp.Run_Program.Stages[0].Steps.Select(s => s.TargetTemp));
            Assert.Equal(40, exp.Run_Program.Stages[0].CycleCount);
            Assert.Equal(RunStageType.MeltCurve, exp.Run_Program.Stages[1].StageType);
            Assert.Equal(new[] { false, false, true }, stage.Steps.Select(s => s.IsSelected));
            Assert.True(method.RunStages[1].Steps[0].IsLastMeltSetp);
        }

        [Fact]
        public void UpdateViewRebuildsThePartsFromTheExperimentAndTellsThePages()
        {
            var exp = Create();
            var vm = new ExperimentViewModel(exp);
            var oldPlate = vm.PlateSettingViewModel.Wells;
            int events = 0;
            vm.PlateSettingViewModel.OnSetupOptionsImported += (s, e) => events++;
            vm.OnViewUpdated += (s, e) => events++;
            // The task is added to the model after the view model was built, so only UpdateView
            // can bring it into the wells.
            exp.Plate.Wells[9].Tasks.Add(new DetectorTask { DetectorName = "T2", AssayTasks = { new AssayTask { Assay = exp.Detector_Collection[1].Assays[0] } } });

            vm.UpdateView();

            // UpdateView replaces the wells collection with a new one. Each of the two events
            // fires once, so the counter reaches 2.
            Assert.NotSame(oldPlate, vm.PlateSettingViewModel.Wells);
            Assert.Equal("T2", Assert.Single(Well(vm, 9).Targets).TargetName);
            Assert.Equal(2, events);
        }
    }
}
