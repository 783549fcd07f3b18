using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>One plate row of the plate-shaped result grid: its wells' cells, by column.</summary>
    public class AnalysisResultItemModel
    {
        public int RowNumber { get; set; }
        public List<AnalysisWellCellDspViewModel> Wells { get; set; } = new List<AnalysisWellCellDspViewModel>();
    }

    /// <summary>
    /// The result cell of a well: one row per assay placed in it. VisibleRows are the rows whose task
    /// is in DisplayedTaskType and whose dye is in DisplayedDyes (null: all), by DisplayIndex.
    /// </summary>
    public class AnalysisWellCellDspViewModel : ViewModelBase
    {
        private readonly List<AnalysisWellCellRowDspViewModel> rows = new List<AnalysisWellCellRowDspViewModel>();
        private IList<AssayTaskType> displayedTaskType;
        private IList<string> displayedDyes;

        public AnalysisWellCellDspViewModel(Well well)
        {
            Well = well;
        }

        public Well Well { get; private set; }
        public Experiment Experiment { get; set; }

        public IList<AssayTaskType> DisplayedTaskType
        {
            get { return displayedTaskType; }
            set { displayedTaskType = value; OnPropertyChanged(nameof(VisibleRows)); }
        }

        public IList<string> DisplayedDyes
        {
            get { return displayedDyes; }
            set { displayedDyes = value; OnPropertyChanged(nameof(VisibleRows)); }
        }

        public List<AnalysisWellCellRowDspViewModel> VisibleRows => rows
            .Where(r => (displayedTaskType == null || displayedTaskType.Contains(r.TaskType)) && (displayedDyes == null || displayedDyes.Contains(r.Assay?.DyeName)))
            .OrderBy(r => r.DisplayIndex).ToList();

        public void Add(AnalysisWellCellRowDspViewModel row)
        {
            rows.Add(row);
            OnPropertyChanged(nameof(VisibleRows));
        }
    }

    /// <summary>One assay of a result cell: its dye with the Ct ("-" for none), or with its valid melt peak temperatures.</summary>
    public class AnalysisWellCellRowDspViewModel
    {
        public AnalysisWellCellRowDspViewModel(AnalysisWellCellDspViewModel cell)
        {
            Cell = cell;
        }

        public AnalysisWellCellDspViewModel Cell { get; private set; }
        public Assay Assay { get; set; }
        public CtWcResult AnalysisResult { get; set; }
        public MeltPeakInfo[] MeltPeaks { get; set; }
        public int DisplayIndex { get; set; }

        public AssayTaskType TaskType => Cell.Well.FindAssayTask(Assay)?.TaskType ?? AssayTaskType.None;

        public string Text
        {
            get
            {
                string value = MeltPeaks != null ? string.Join("/", MeltPeaks.Select(p => p.Temp.ToString("0.0")))
                    : AnalysisResult != null && AnalysisResult.Ct > 0 ? AnalysisResult.Ct.ToString("0.00") : "-";
                return Assay?.DyeName + " " + value;
            }
        }
    }
}
