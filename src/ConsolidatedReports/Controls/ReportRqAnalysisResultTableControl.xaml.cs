/*
 * Keeps the experiment's RQ rows in memory and serves them through IReportPagingControl: a paging
 * caller reads the total count and header height, then shows one slice per page with UpdateView.
 * ExperimentViewModel must be set first, since that fills the rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>The RQ table: per sample and target the Ct mean, ΔCt, ΔΔCt and RQ with its range.</summary>
    public partial class ReportRqAnalysisResultTableControl : UserControl, IReportPagingControl
    {
        private ExperimentViewModel experimentViewModel;
        private List<RqAnalysisResultTableViewModel> rows = new List<RqAnalysisResultTableViewModel>();

        public ReportRqAnalysisResultTableControl()
        {
            InitializeComponent();
        }

        /// <summary>Setting it loads the experiment's RQ result and shows all rows.</summary>
        public ExperimentViewModel ExperimentViewModel
        {
            get { return experimentViewModel; }
            set
            {
                experimentViewModel = value;
                // The rows are rebuilt from a new RqResultViewModel on every set, and a null value
                // throws.
                rows = new RqResultViewModel(value.Experiment).Items;
                UpdateView(0, rows.Count);
            }
        }

        public void SetDataGridMinWidth(int minWidth)
        {
            dgRqResult.MinWidth = minWidth;
        }

        public void UpdateView(int index, int count)
        {
            // Skip and Take stop at the end of the list; e.g. 25 rows, index 20 and count 10 show
            // rows 20 to 24, and index 30 shows none.
            dgRqResult.ItemsSource = rows.Skip(index).Take(count).ToList();
        }

        public int GetTotalCount()
        {
            return rows.Count;
        }

        public double GetHeaderHeight()
        {
            return dgRqResult.ColumnHeaderHeight;
        }
    }
}
