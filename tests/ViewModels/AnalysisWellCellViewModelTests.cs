/*
 * Tests the view model of one well's analysis cell, which holds one row per assay. It covers the
 * row text, the ordering by DisplayIndex, and the filtering of visible rows by task type and dye
 * name.
 */
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using Xunit;

namespace Program.Tests.ViewModels
{
    public class AnalysisWellCellViewModelTests
    {
        [Fact]
        public void AResultCellShowsTheRowsOfTheChosenTasksAndDyesWithTheirCtOrPeaks()
        {
            var dyes = DyeHelper.CreateDefaultDyes();
            var unknown = new Assay { Name = "T", Dye = dyes[0] };
            var ntc = new Assay { Name = "N", Dye = dyes[1] };
            var melt = new Assay { Name = "M", Dye = dyes[2] };
            var well = new Well(0);
            var task = new DetectorTask { DetectorName = "T" };
            task.AssayTasks.Add(new AssayTask { Assay = unknown, TaskType = AssayTaskType.UnKnown });
            task.AssayTasks.Add(new AssayTask { Assay = ntc, TaskType = AssayTaskType.NTC });
            task.AssayTasks.Add(new AssayTask { Assay = melt, TaskType = AssayTaskType.UnKnown });
            well.Tasks.Add(task);
            var cell = new AnalysisWellCellDspViewModel(well);
            // Rows are added out of order; VisibleRows is expected to sort them by DisplayIndex
            // into unknown, NTC, melt.
            cell.Add(new AnalysisWellCellRowDspViewModel(cell) { Assay = ntc, AnalysisResult = new CtWcResult { Ct = 0 }, DisplayIndex = 20 });
            cell.Add(new AnalysisWellCellRowDspViewModel(cell) { Assay = unknown, AnalysisResult = new CtWcResult { Ct = 23.456 }, DisplayIndex = 10 });
            cell.Add(new AnalysisWellCellRowDspViewModel(cell)
            {
                Assay = melt,
                MeltPeaks = new[] { new MeltPeakInfo { Temp = 82.34 }, new MeltPeakInfo { Temp = 85.06 } },
                DisplayIndex = 30,
            });

            // The text is the dye name and a value. Ct shows with two decimals (23.456 gives
            // 23.46), a Ct of 0 shows as a dash, and melt peaks show with one decimal joined by a
            // slash (82.34 and 85.06 give 82.3/85.1).
            Assert.Equal(new[] { dyes[0].Name + " 23.46", dyes[1].Name + " -", dyes[2].Name + " 82.3/85.1" }, cell.VisibleRows.Select(r => r.Text));
            // Each row's task type comes from the well's task for its assay, so the NTC row is
            // hidden here.
            cell.DisplayedTaskType = new[] { AssayTaskType.UnKnown };
            Assert.Equal(new[] { unknown, melt }, cell.VisibleRows.Select(r => r.Assay));
            // The filters combine, so a row must match both the task type and the dye to stay
            // visible.
            cell.DisplayedDyes = new[] { dyes[2].Name };
            Assert.Equal(new[] { melt }, cell.VisibleRows.Select(r => r.Assay));
        }
    }
}
