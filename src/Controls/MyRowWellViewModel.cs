/*
 * Wraps one row of wells, wrapping each of the row's WellViewModel items in an
 * AnalysisResultWellViewModel once, in the constructor, and reads the row number through the
 * wrapped row.
 */
using PellaRa.BridaRa.View.Models.ViewModels;
using System.Collections.Generic;


namespace PellaRa.BridaRa.View.UI.Controls
{
    public class MyRowWellViewModel
    {
        private List<AnalysisResultWellViewModel> _rowWells = new List<AnalysisResultWellViewModel>();

        public List<AnalysisResultWellViewModel> RowWells { get { return _rowWells; } }

        public int RowNumber { get { return RowWellViewModel.RowNumber; } }

        /// <summary>
        /// Setting this after construction does not rebuild RowWells, which stay built from the
        /// constructor's row.
        /// </summary>
        public RowWellViewModel RowWellViewModel { get; set; }

        public MyRowWellViewModel(RowWellViewModel rwvm)
        {
            RowWellViewModel = rwvm;
            foreach (WellViewModel wvm in rwvm.RowWells)
            {
                RowWells.Add(new AnalysisResultWellViewModel(wvm));
            }
        }
    }
}
