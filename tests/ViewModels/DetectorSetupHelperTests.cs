/*
 * Tests DetectorSetupHelper on a 48-well experiment with the default dyes. It covers how new
 * targets are named, the assays an SNP target gets, how assays fill the channels of one tube and
 * then a second tube, and the removal of a target with its last assay. Create returns the
 * experiment through an out parameter so each test can check that edits reach the model.
 */
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using Xunit;

namespace Program.Tests.ViewModels
{
    public class DetectorSetupHelperTests
    {
        private static DetectorSetupHelper Create(ExperimentType type, out Experiment exp)
        {
            exp = new Experiment { Plate = new Plate(PlateType.Pt48) };
            exp.Experiment_Property.ExperimentType = type;
            exp.Dye_Collection.AddRange(DyeHelper.CreateDefaultDyes());
            return new DetectorSetupHelper(new DetectorViewModels(exp));
        }

        [Fact]
        public void NewTargetsGetTheLowestFreeNameAndLandInTheExperiment()
        {
            Experiment exp;
            var helper = Create(ExperimentType.STANDARD, out exp);
            // A standard target comes with a single row, on Tube1 with the FAM dye.
            var first = Assert.Single(helper.AddTarget(exp));
            helper.AddTarget(exp);
            Assert.Equal(new[] { "Target 1", "Target 2" }, exp.Detector_Collection.Select(d => d.Name));
            Assert.Equal("Tube1", first.TubeName);
            Assert.Equal("FAM", first.DyeName);

            // After Target 1 is deleted, the next new target takes the lowest free number, 1. It
            // is appended after Target 2, not put back in its old place.
            helper.DeleteTarget(first);
            helper.AddTarget(exp);
            Assert.Equal(new[] { "Target 2", "Target 1" }, exp.Detector_Collection.Select(d => d.Name));
            // The data source holds one assay name per target, so two in all.
            Assert.Equal(2, helper.GetDataSource().Select(r => r.AssayName).Distinct().Count());
        }

        [Fact]
        public void AnSnpTargetHasTwoAllelesOnTwoChannelsOfTubeOne()
        {
            Experiment exp;
            var helper = Create(ExperimentType.SNP, out exp);
            var rows = helper.AddTarget(exp);
            Assert.Equal(new[] { "FAM", "VIC" }, rows.Select(r => r.DyeName));
            // The two alleles get different assays, with row Index 0 and 1 in the same tube.
            Assert.Equal(new[] { 0, 1 }, rows.Select(r => r.Index));
            Assert.NotEqual(rows[0].AssayName, rows[1].AssayName);
            Assert.Equal(2, exp.Detector_Collection.Single().Assays.Count);
        }

        [Fact]
        public void AssaysTakeTheFreeChannelsOfTheirTubeBesideThePassiveReference()
        {
            Experiment exp;
            var helper = Create(ExperimentType.STANDARD, out exp);
            // With ROX as the passive reference, its channel is not handed out to assays.
            exp.Experiment_Property.PassiveReferenceDyeName = "ROX";
            var row = helper.AddTarget(exp)[0];
            var other = helper.AddTarget(exp)[0];

            // The first row already uses FAM, so the next three assays get VIC, CY5 and CY5.5. The
            // fourth call finds no free channel in the tube and returns null.
            var dyes = Enumerable.Range(0, 4).Select(i => helper.AddAssay(exp, row, null, true, false)?.DyeName).ToList();
            Assert.Equal(new[] { "VIC", "CY5", "CY5.5", null }, dyes);
            // The three new assays sit right after the target's first row, which pushes the other
            // target's row to index 4.
            Assert.Equal(4, helper.GetDataSource().IndexOf(other));

            // A new tube hands out channels from the start again, so its assay gets FAM with
            // IndexTube 0, and the target's TubeCount becomes 2.
            var tube2 = helper.addTubeAssay(exp, "Tube2", row, null, true, false, 0);
            Assert.Equal("FAM", tube2.DyeName);
            Assert.Equal(0, tube2.IndexTube);
            Assert.Equal(2, exp.Detector_Collection[0].TubeCount);
            // The new tube's row follows the first target's four rows, ahead of the other target.
            Assert.Equal(4, helper.GetDataSource().IndexOf(tube2));
        }

        [Fact]
        public void DeletingTheLastAssayOfATargetRemovesTheTarget()
        {
            Experiment exp;
            var helper = Create(ExperimentType.RELATIVE, out exp);
            var row = helper.AddRelativeOrHrmTarget(exp, null)[0];
            helper.AddRelativeOrHrmTarget(exp, null);
            // In a relative experiment, the assay takes the target's name.
            Assert.Equal(row.TargetName, row.AssayName);

            // Deleting the only assay of Target 1 removes that target from the experiment as well.
            helper.DeleteAssay(row);
            Assert.Equal(new[] { "Target 2" }, exp.Detector_Collection.Select(d => d.Name));
        }
    }
}
