/*
 * Displays a plate as a grid of colored wells under one temperature label per column, with two
 * sliders setting the low and high ends of a gradient. The constructor sizes the grid from the
 * plate type. Once the window has rendered, one pass draws the wells and the header labels. After
 * that, each slider change enforces the range rules and rewrites the labels using
 * GradTempHelper.Calculate48. Setting TargetTemp or GradTemp moves the sliders, so the same rules
 * and relabeling apply.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows {
    /// <summary>
    /// ShowGradRange_W.xaml 的交互逻辑
    /// </summary>
    public partial class ShowGradRange_W {

        private double targetTemp;
        /// <summary>
        /// Hex colors parsed into colorList at construction; DrawCyc picks one per column by column
        /// index.
        /// </summary>
        private readonly List<string> colorStringList = new List<string> {
            "#610061",
            "#7800E6",
            "#0032FF",
            "#00D5FF",
            "#16FF00",
            "#98FF00",
            "#FFFF00",
            "#FF8F00",
            "#FF0000",
            "#FF0000",
            "#E60000",
            "#A70000",
            "#610061",
            "#7800E6",
            "#0032FF",
            "#00D5FF",
            "#16FF00",
            "#98FF00",
            "#FFFF00",
            "#FF8F00",
            "#FF0000",
            "#FF0000",
            "#E60000",
            "#A70000"
        };

        /// <summary>
        /// Pixel size of each well row and column; the ellipses fill it less a 3 px margin.
        /// </summary>
        private readonly double ellipseWidth = 50;

        private readonly List<Color> colorList = new List<Color>();

        /// <summary>
        /// Header labels in column order, filled by DrawCyc, so index i is column i in reSetValues.
        /// </summary>
        private readonly List<TextBlock> valueList = new List<TextBlock>();

        /// <summary>
        /// Largest allowed gap in degrees between the two sliders.
        /// </summary>
        private readonly int maxSpan = 36;

        public ShowGradRange_W(Experiment exp)
        {
            InitializeComponent();
            Experiment = exp;
            initColorList();
            initGridRowsAndCols();
        }

        public double TargetTemp {
            get { return targetTemp; }

            set {
                targetTemp = value;
                // Assigning slider values raises their ValueChanged handlers, which may adjust
                // them further.
                setSldValue();
            }
        }

        /// <summary>
        /// Width of the range above TargetTemp; the end slider sits at TargetTemp + GradTemp.
        /// </summary>
        private double gradTemp = 1;

        public double GradTemp {
            get { return gradTemp; }
            set
            {
                gradTemp = value;
                setSldValue();
            }
        }

        private void setSldValue() {
            sldStart.Value = TargetTemp;
            sldEnd.Value = GradTemp + TargetTemp;
        }

        public Experiment Experiment { get; private set; }

        private int RowCount {
            get { return Experiment.Plate.PlateType.RowCount; }
        }

        private int ColCount {
            get { return Experiment.Plate.PlateType.ColumnCount; }
        }

        private void initColorList() {
            colorList.Clear();
            foreach (var s in colorStringList) {
                colorList.Add((Color) ColorConverter.ConvertFromString(s));
            }
        }

        /// <summary>
        /// Row 0 keeps the default star height for the labels; rows 1 to RowCount are fixed at
        /// ellipseWidth.
        /// </summary>
        private void initGridRowsAndCols() {

            gridShowTemp.RowDefinitions.Clear();
            gridShowTemp.ColumnDefinitions.Clear();
            for (var i = 0; i < RowCount + 1; i++) {
                var rd = new RowDefinition();
                if (i != 0)  {
                    rd.Height = new System.Windows.GridLength(ellipseWidth); 
                }
                
                gridShowTemp.RowDefinitions.Add(rd);
            }
            for(var i=0; i<ColCount; i++) {
                var cd = new ColumnDefinition();
                cd.Width = new System.Windows.GridLength(ellipseWidth);
                gridShowTemp.ColumnDefinitions.Add(cd);
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // Drawing waits for first render, so the slider values set before then are the ones
            // shown.
            DrawCyc();
        }

        /// <summary>
        /// Each column gets one label and RowCount wells, all sharing the color at that column's
        /// index.
        /// </summary>
        private void DrawCyc() {
            var temps = getGradTemp(sldStart.Value, sldEnd.Value);
            for (var col=0; col<ColCount; col++) {
                setValue(temps[col], col);
                for (var row = 0; row < RowCount; row++) {
                    DrawCyc(row, col,colorList[col%ColCount]);
                }
            }
        }

        private void DrawCyc(int row,int col, Color color) {
            var grid = new Grid();
            var ellipse = new Ellipse();
            const int margin = 3;
            ellipse.Margin = new System.Windows.Thickness(margin);
            ellipse.Stretch = Stretch.Fill;
            ellipse.Fill = new SolidColorBrush(color);
            ellipse.Stroke =  new SolidColorBrush(Colors.Black);
            Grid.SetColumn(grid, col);
            // Offset by one because grid row 0 holds the temperature labels.
            Grid.SetRow(grid, row+1);
            var tb = new TextBlock();
            tb.Text = getWellName(row, col);
            tb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            grid.Children.Add(ellipse);
            grid.Children.Add(tb);
            gridShowTemp.Children.Add(grid);
        }

        /// <summary>
        /// Wells are numbered row by row, e.g. row 1, col 2 on a 12-column plate gives index 14.
        /// </summary>
        private string getWellName(int row,int col) {
            var index = row * Experiment.Plate.PlateType.ColumnCount + col;
            return Experiment.Plate.GetWellName(index);
        }

        /// <summary>
        /// Builds the column header: the value to one decimal above a 30 px red tick that points
        /// down at the wells.
        /// </summary>
        private void setValue(double temp,int col) {
            var sp = new StackPanel();
            var tb = new TextBlock();
            tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            tb.Text = temp.ToString("0.0");
            var canvas = new Canvas();
            canvas.Margin = new System.Windows.Thickness(0, 0, 0, 30);
            canvas.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            var line = new Line();
            line.Stroke = new SolidColorBrush(Colors.Red);
            line.X1 = 0;
            line.X2 = 0;
            line.Y1 = 0;
            line.Y2 = 30;
            canvas.Children.Add(line);
            sp.Children.Add(tb);
            sp.Children.Add(canvas);
            Grid.SetColumn(sp, col);
            Grid.SetRow(sp, 0);
            valueList.Add(tb);
            // Bottom alignment keeps the tick against the first well row whatever height row 0
            // takes.
            sp.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            gridShowTemp.Children.Add(sp);
        }

        private void reSetValues() {
            // Slider events can fire before DrawCyc has built the labels; until every column has
            // one there is nothing to update.
            if (valueList.Count != ColCount) {
                return;
            }
            var temps = getGradTemp(sldStart.Value, sldEnd.Value);
            for(var i = 0; i < ColCount; i++) {
                valueList[i].Text = temps[i].ToString("0.0");
            }
        }

        private double[] getGradTemp(double min, double max) {
            return GradTempHelper.Calculate48(min, max);
        }

        private void sldStart_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)

        {
            if (sldEnd == null || sldStart == null || Experiment == null) {
                return;
            }
            // Slider values are truncated to whole degrees, and start is kept at least one below
            // end.
            var current = (int) e.NewValue;
             
            if (current >= sldEnd.Value) {
                current = (int)sldEnd.Value - 1;
            }
            // The span is kept at most maxSpan (36) degrees. With the end at 90 and the start
            // dragged to 40, the end is pulled down to 76.
            if (sldEnd.Value - current > maxSpan) {
                sldEnd.Value = current + maxSpan;
                // If pulling the end up would pass 100, both ends are pinned to the top of the
                // range instead (start 64, end 100).
                if (sldEnd.Value > 100) {
                    sldEnd.Value = 100;
                    sldStart.Value = 100 - maxSpan;
                }

            }
            // Reassigning the slider value raises this handler again with the corrected value.
            sldStart.Value = current;
            reSetValues();
        }

        /// <summary>
        /// Mirrors the start handler: end is kept at least one above start, and when the span
        /// exceeds maxSpan the start is raised, e.g. start 10 and end dragged to 60 moves start to
        /// 24.
        /// </summary>
        private void sldEnd_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (sldEnd == null || sldStart == null || Experiment == null) {
                return;
            }
            var current = (int) e.NewValue;
            if (current <= sldStart.Value) {
                current = (int) sldStart.Value + 1;
            }
            if (sldStart.Value + maxSpan < current) {
                sldStart.Value = current - maxSpan;
                // Near the bottom, both ends are pinned to 0 and maxSpan.
                if (sldStart.Value < 0) {
                    sldStart.Value = 0;
                    sldEnd.Value = maxSpan;
                }
            }
            sldEnd.Value = current;
            reSetValues();
        }
    }
}
