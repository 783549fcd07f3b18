/*
 * Turns the sample collection into a string grid. Every sample column except the Color ones
 * becomes a text column, and each sample becomes an array of formatted cell texts. A pager reads
 * the total and the header height through IReportPagingControl and then shows slices with
 * UpdateView. ExperimentViewModel must be set before that.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>The sample table: one column per sample column (colour left out), one row per sample.</summary>
    public partial class ReportSampleControl : UserControl, IReportPagingControl
    {
        private ExperimentViewModel experimentViewModel;
        private string[][] rows = new string[0][];

        public ReportSampleControl()
        {
            InitializeComponent();
        }

        /// <summary>Setting it builds the columns and all rows, and shows them all.</summary>
        public ExperimentViewModel ExperimentViewModel
        {
            get { return experimentViewModel; }
            set
            {
                experimentViewModel = value;
                var exp = value.Experiment;
                var columns = exp.ColumnSetting.GetSampleColumns().Where(c => c.DataType != ColumnDataType.Color).ToList();
                dgSamples.Columns.Clear();
                for (int i = 0; i < columns.Count; i++)
                {
                    // Column i binds to index i of a row array, so it shows that row's i-th
                    // formatted value; the star width shares the grid's width equally.
                    dgSamples.Columns.Add(new DataGridTextColumn { Header = columns[i].GetLocalizedName(), Binding = new Binding("[" + i + "]"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
                }
                // The cells are formatted once here, in the same column order as the bindings, so
                // a page change only slices this array.
                rows = exp.Sample_Collection.Select(s => columns.Select(c => c.Format(s.Get(c.Name))).ToArray()).ToArray();
                UpdateView(0, rows.Length);
            }
        }

        public void SetDataGridMinWidth(int minWidth)
        {
            dgSamples.MinWidth = minWidth;
        }

        public void UpdateView(int index, int count)
        {
            dgSamples.ItemsSource = rows.Skip(index).Take(count).ToList();
        }

        public int GetTotalCount()
        {
            return rows.Length;
        }

        public double GetHeaderHeight()
        {
            return dgSamples.ColumnHeaderHeight;
        }
    }
}
