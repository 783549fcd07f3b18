/*
 * Wraps a plate view model as a list holding one MyRowWellViewModel per row, in the plate's
 * enumeration order, and keeps the plate so its experiment can be reached.
 */
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using System.Collections.Generic;


namespace PellaRa.BridaRa.View.UI.Controls
{
    public class MyPlateViewModel : List<MyRowWellViewModel>
    {
        public PlateViewModel PlateViewModel { get; private set; }

        public MyPlateViewModel(PlateViewModel pv)
        {
            PlateViewModel = pv;
            foreach (var rw in pv)
            {
                Add(new MyRowWellViewModel(rw));
            }
        }

        public ExperimentViewModel ExperimentViewModel
        {
            get { return PlateViewModel.ExperimentViewModel; }
        }
    }
}
