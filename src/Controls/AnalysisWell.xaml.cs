/*
 * Draws one well cell and redraws it whenever the bound view model is replaced or raises any
 * PropertyChanged. The dependency-property callback moves the PropertyChanged subscription from
 * the old view model to the new one, so only the current one drives redraws. Each redraw rebuilds
 * the panel from scratch: the well name, then one coloured text line per visible row.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>A cell of the plate-shaped result grid: the well's name and its visible result rows, each in its assay's colour.</summary>
    public partial class AnalysisWell : UserControl
    {
        /// <summary>
        /// The callback runs for every new value, including null, and receives the old value so
        /// that value's handler can be detached.
        /// </summary>
        public static readonly DependencyProperty WellDetailDependency = DependencyProperty.Register(
            "WellDetail", typeof(AnalysisWellCellDspViewModel), typeof(AnalysisWell),
            new PropertyMetadata(null, (d, e) => ((AnalysisWell)d).OnWellDetailChanged(e)));

        public AnalysisWell()
        {
            InitializeComponent();
        }

        public AnalysisWellCellDspViewModel WellDetail
        {
            get { return (AnalysisWellCellDspViewModel)GetValue(WellDetailDependency); }
            set { SetValue(WellDetailDependency, value); }
        }

        private void OnWellDetailChanged(DependencyPropertyChangedEventArgs e)
        {
            var old = e.OldValue as AnalysisWellCellDspViewModel;
            if (old != null)
            {
                // Detaching here stops a replaced view model from still redrawing this cell.
                old.PropertyChanged -= WellDetail_PropertyChanged;
            }
            if (WellDetail != null)
            {
                WellDetail.PropertyChanged += WellDetail_PropertyChanged;
            }
            ShowRows();
        }

        private void WellDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ShowRows();
        }

        private void ShowRows()
        {
            // Clearing comes first, so a null WellDetail leaves an empty panel and a null name.
            pnlRows.Children.Clear();
            txtWellName.Text = WellDetail?.Well.Name;
            if (WellDetail == null)
            {
                return;
            }
            foreach (var row in WellDetail.VisibleRows)
            {
                // Rows without an assay are drawn in black.
                var color = row.Assay != null ? row.Assay.RenderSetting.BackColor.DrawingColor2MediaColor() : Colors.Black;
                pnlRows.Children.Add(new TextBlock { Text = row.Text, Foreground = new SolidColorBrush(color) });
            }
        }
    }
}
