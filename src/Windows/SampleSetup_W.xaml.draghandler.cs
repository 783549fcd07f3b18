/*
 * Handles drops in the sample grid by delegating to the library's default drop handler. Items that
 * were selected before the drop are selected again afterwards, and any sort on the grid's view is
 * then cleared so the dropped order stays as placed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using GongSolutions.Wpf.DragDrop;
using DataGrid = Microsoft.Windows.Controls.DataGrid;

namespace PellaRa.BridaRa.View.UI.Windows
{
    public class SampleDraghandler : IDropTarget
    {
        private DataGrid dgSamples = null;
        private ICollectionView view = null;

        public SampleDraghandler(DataGrid samplesGrid)
        {
            this.dgSamples = samplesGrid;
        }

        /// <summary>
        /// The view is looked up on first use from the grid's ItemsSource at that time and then
        /// cached.
        /// </summary>
        private ICollectionView ViewToSet
        {
            get
            {
                if (view == null)
                {
                    view = CollectionViewSource.GetDefaultView(this.dgSamples.ItemsSource);
                }

                return view;
            }
        }
        public void DragOver(IDropInfo dropInfo)
        {
            DragDrop.DefaultDropHandler.DragOver(dropInfo);
        }

        public void Drop(IDropInfo dropInfo)
        {
            // backup a copy of selected ones
            var selItems = new List<object>();
            
            foreach (var obj in this.dgSamples.SelectedItems)
            {
                selItems.Add(obj);
            }

            // drop events, automatically operate source selected, so use backed up copy.
            DragDrop.DefaultDropHandler.Drop(dropInfo);

            // restore selection
            this.dgSamples.SelectedItems.Clear();
            foreach (var obj in selItems)
            {
                this.dgSamples.SelectedItems.Add(obj);
            }
            // Clearing sort descriptions keeps a view sort from reordering the items the drop just
            // moved.
            ViewToSet.SortDescriptions.Clear();
        }
    }
}
