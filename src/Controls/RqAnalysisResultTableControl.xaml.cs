/*
 * Fills the grid dgRq with the Items of RqResult and, on every selection change, raises
 * ReslutSelectChanged with the grid's whole current selection, not just the rows added or removed.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>The RQ table, one row per target and sample; a change of the selected rows raises ReslutSelectChanged with them.</summary>
    public partial class RqAnalysisResultTableControl : UserControl
    {
        private RqResultViewModel rqResult;

        public RqAnalysisResultTableControl()
        {
            InitializeComponent();
        }

        public event EventHandler<SelectedEventArgs<RqAnalysisResultTableViewModel>> ReslutSelectChanged;

        public RqResultViewModel RqResult
        {
            get { return rqResult; }
            set
            {
                rqResult = value;
                // A null RqResult clears the grid, because ItemsSource becomes null.
                dgRq.ItemsSource = value?.Items;
            }
        }

        private void dgRq_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OfType skips any selected item that is not a row view model, so the list holds only
            // table rows.
            var selected = dgRq.SelectedItems.OfType<RqAnalysisResultTableViewModel>().ToList();
            ReslutSelectChanged?.Invoke(this, new SelectedEventArgs<RqAnalysisResultTableViewModel>(selected));
        }
    }
}
