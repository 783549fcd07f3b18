/*
 * Shows the plate layout as a DataGrid with one template column per plate column. Each cell is a
 * WellNew bound to RowWells[i] of a MyPlateViewModel row built from the experiment's wells.
 * Setting ExperimentViewModel or calling UpdateView rebuilds the columns and the items source.
 * SetPlateAsRenderSize, which also runs on Loaded, shares the grid's rendered size among columns
 * and rows, with a floor of 45. FitToView switches instead to auto-width columns and the fixed
 * height from getRowHeight. Data must be bound before sizing, because setGridSize divides by
 * colcount and rowcount.
 */
using PellaRa.BridaRa.View.UI.Controls;
using Microsoft.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using DataGridColumn = Microsoft.Windows.Controls.DataGridColumn;
using DataGridLength = Microsoft.Windows.Controls.DataGridLength;
using DataGridLengthUnitType = Microsoft.Windows.Controls.DataGridLengthUnitType;
using DataGridTemplateColumn = Microsoft.Windows.Controls.DataGridTemplateColumn;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// Interaction logic for ReportPlateControl.xaml
    /// </summary>
    public partial class ReportPlateControl : UserControl
    {
        /// <summary>
        /// Plate dimensions from the last InitDataBind, used as divisors when sharing space among
        /// cells.
        /// </summary>
        int colcount, rowcount;
        private ExperimentViewModel _experimentViewModel;
        public ExperimentViewModel ExperimentViewModel
        {
            get { return _experimentViewModel; }
            set
            {
                _experimentViewModel = value;
                initDataSource();
            }
        }

        /// <summary>
        /// Row source for dgPlate, rebuilt on each data bind.
        /// </summary>
        private MyPlateViewModel plateViewModel;
        #region Variables
        /// <summary>
        /// Keep track of the minimum width of columns for grid.
        /// </summary>
        double MinColumnWidth = 45;
        // Keep track of the minimum height of rows for grid.
        double MinRowHeight = 45;
        /// <summary>
        /// Keep track of possible minimal column or row value
        /// </summary>
        private double _minColumnOrRowValue = 45;
        #endregion
        public ReportPlateControl()
        {
            InitializeComponent();
            // Sizing waits for Loaded so that RenderSize reflects the laid-out grid.
            Loaded += ReportPlateControl_Loaded;
        }

        public void SetDataGridMinWidth(int minWidth)
        {
            this.dgPlate.MinWidth = minWidth;
        }
        public void UpdateView()
        {
            initDataSource();
            this.SetPlateAsRenderSize();
        }
        private void ReportPlateControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetPlateAsRenderSize();
        }
        private double getRowHeight()
        {
            // lineCount is set to 5, which gives a height of 5 × 15 + 30 = 105.
            int lineCount = -1;
            try
            {
                lineCount = 5;
            }
            catch
            {
            }
            if (lineCount == -1)
            {
                return 25;
            }
            double lineHeight = 15.0;
            double padding = 30.0;
            return lineCount * lineHeight + padding;
        }

        private void initDataSource()
        {


            InitDataBind(ExperimentViewModel.PlateSettingViewModel.Wells);
        }

        public void FitToView()
        {

            foreach (DataGridColumn dataGridColumn in dgPlate.Columns)
            {

                // Auto width lets each column size to its content instead of the share computed in
                // setGridSize.
                dataGridColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            }
            dgPlate.RowHeight = getRowHeight(); ;

        }
        private void InitDataBind(PlateViewModel wells)
        {
            //Create table
            this.initMyPlateViewModel(wells);
            colcount = wells.ColumnCount;
            rowcount = wells.RowCount;
            CreateTable(colcount, rowcount);
            this.dgPlate.ItemsSource = plateViewModel;

        }
        private void initMyPlateViewModel(PlateViewModel wells)
        {
            plateViewModel = new MyPlateViewModel(wells);
        }
        private void CreateTable(int width, int height)
        {
            // Columns are cleared first so a rebind replaces them rather than adding a second set.
            this.dgPlate.Columns.Clear();
            for (int i = 0; i < width; i++)
            {
                DataGridTemplateColumn gridColumn = new DataGridTemplateColumn();
                gridColumn.Header = (i + 1).ToString();
                var style = (Style)FindResource("CenterAlignedColumnHeaderStyle");
                gridColumn.HeaderStyle = style;
                gridColumn.SortMemberPath = "tt";
                DataTemplate dataTemplate = new DataTemplate();
                var template = new FrameworkElementFactory(typeof(WellNew));

                // Column i binds to the i-th well of each row; for i = 2 the path is "RowWells[2]"
                // and the header is "3".
                var myBinding = new System.Windows.Data.Binding
                {
                    Path = new PropertyPath("RowWells[" + i.ToString() + "]"),
                };

                template.SetBinding(WellNew.WellDependency, myBinding);
                dataTemplate.VisualTree = template;

                gridColumn.CellTemplate = dataTemplate;

                dgPlate.Columns.Add(gridColumn);
            }
        }

        public void SetPlateAsRenderSize()
        {
            this.setGridSize(this.dgPlate.RenderSize);
        }
        private void setGridSize(Size size)
        {
            // Example: width 660, offset 60 and 12 columns give 50 − 1.5 = 48.5. Height 400,
            // header 40 and 8 rows give 45 − 1 = 44, which the check below raises to 45.
            MinColumnWidth = (size.Width - this.dgPlate.CellsPanelHorizontalOffset) / colcount;
            MinColumnWidth -= 1.5;
            MinRowHeight = (size.Height - this.dgPlate.ColumnHeaderHeight) / rowcount;
            MinRowHeight -= 1.0;
            if (MinColumnWidth < this._minColumnOrRowValue)
            {
                MinColumnWidth = this._minColumnOrRowValue;
            }
            if (MinRowHeight < this._minColumnOrRowValue)
            {
                MinRowHeight = this._minColumnOrRowValue;
            }
            this.dgPlate.RowHeight = MinRowHeight;
            foreach (DataGridColumn dataGridColumn in this.dgPlate.Columns)
            {

                dataGridColumn.Width = new DataGridLength(MinColumnWidth);
            }
        }

        /// <summary>
        /// Clearing on every change keeps plate cells from showing a selection.
        /// </summary>
        private void dgPlate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dgPlate.SelectedCells.Clear();
        }
    }
}
