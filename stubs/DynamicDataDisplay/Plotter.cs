// Stand-in for the outside library DynamicDataDisplay, written from the program's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>Anything a plotter holds in its Children: graphs, axes, positioned UI.</summary>
    public interface IPlotterElement
    {
        void OnPlotterAttached(Plotter plotter);

        void OnPlotterDetaching(Plotter plotter);
    }

    /// <summary>A control whose Children are attached to it on Add and detached on Remove/Clear.</summary>
    [ContentProperty("Children")]
    public abstract class Plotter : ContentControl
    {
        protected Plotter()
        {
            Children = new PlotterChildren(this);
        }

        public Collection<IPlotterElement> Children { get; private set; }

        internal virtual void OnChildrenChanged()
        {
        }

        private sealed class PlotterChildren : Collection<IPlotterElement>
        {
            private readonly Plotter owner;

            public PlotterChildren(Plotter owner)
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, IPlotterElement item)
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }
                base.InsertItem(index, item);
                item.OnPlotterAttached(owner);
                owner.OnChildrenChanged();
            }

            protected override void RemoveItem(int index)
            {
                this[index].OnPlotterDetaching(owner);
                base.RemoveItem(index);
                owner.OnChildrenChanged();
            }

            protected override void SetItem(int index, IPlotterElement item)
            {
                RemoveItem(index);
                InsertItem(index, item);
            }

            protected override void ClearItems()
            {
                foreach (IPlotterElement item in this.ToList())
                {
                    item.OnPlotterDetaching(owner);
                }
                base.ClearItems();
                owner.OnChildrenChanged();
            }
        }
    }

    /// <summary>
    /// A chart: the viewport (data area) with a vertical axis on its left, a horizontal axis below
    /// and a legend in its top right corner.
    /// </summary>
    public class ChartPlotter : Plotter
    {
        private readonly Grid layout = new Grid();
        private NumericAxis horizontalAxis;
        private NumericAxis verticalAxis;
        private bool legendVisible = true;

        /// <summary>
        /// The library's ChartPlotter adds mouse navigation and a context menu to its children by
        /// default, so the user can pan and zoom. This stub adds neither.
        /// </summary>
        public ChartPlotter()
        {
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layout.ColumnDefinitions.Add(new ColumnDefinition());
            layout.RowDefinitions.Add(new RowDefinition());
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Viewport = new Viewport2D();
            Legend = new Legend();
            Grid.SetColumn(Viewport, 1);
            Grid.SetColumn(Legend, 1);
            layout.Children.Add(Viewport);
            layout.Children.Add(Legend);
            Content = layout;
            HorizontalAxis = new NumericAxis(Orientation.Horizontal);
            VerticalAxis = new NumericAxis(Orientation.Vertical);
            UpdateLegend();
        }

        public Viewport2D Viewport { get; private set; }

        public Legend Legend { get; private set; }

        public NumericAxis HorizontalAxis
        {
            get { return horizontalAxis; }
            set { PlaceAxis(ref horizontalAxis, value, 1, 1); }
        }

        public NumericAxis VerticalAxis
        {
            get { return verticalAxis; }
            set { PlaceAxis(ref verticalAxis, value, 0, 0); }
        }

        public bool LegendVisible
        {
            get { return legendVisible; }
            set
            {
                legendVisible = value;
                UpdateLegend();
            }
        }

        /// <summary>
        /// Sets the visible rectangle to the data bounds of the graphs that are not collapsed, plus a
        /// small margin. Without such data the visible rectangle stays as it is.
        /// </summary>
        public void FitToView()
        {
            Rect bounds = Rect.Empty;
            foreach (PointsGraphBase graph in Children.OfType<PointsGraphBase>())
            {
                if (graph.Visibility != Visibility.Collapsed)
                {
                    bounds.Union(graph.GetDataBounds());
                }
            }
            Rect fitted;
            if (DataRectRestriction.TryRestrict(bounds, out fitted))
            {
                Viewport.Visible = DataRectRestriction.AddMargin(fitted);
            }
        }

        internal override void OnChildrenChanged()
        {
            if (Legend.ManageEventsOnPlotterChildrenChanged)
            {
                Legend.Refresh(Children);
            }
            UpdateLegend();
        }

        private void UpdateLegend()
        {
            Legend.Visibility = legendVisible && Legend.HasEntries ? Visibility.Visible : Visibility.Collapsed;
        }

        private void PlaceAxis(ref NumericAxis field, NumericAxis axis, int row, int column)
        {
            if (field == axis)
            {
                return;
            }
            if (field != null)
            {
                layout.Children.Remove(field);
                field.Bind(null);
            }
            field = axis;
            if (axis != null)
            {
                Grid.SetRow(axis, row);
                Grid.SetColumn(axis, column);
                layout.Children.Add(axis);
                axis.Bind(Viewport);
            }
        }
    }

    /// <summary>Lists the plotter's line graphs that have a description, each with its colour.</summary>
    public class Legend : Border
    {
        private readonly StackPanel entries = new StackPanel();

        internal Legend()
        {
            ManageEventsOnPlotterChildrenChanged = true;
            Child = entries;
            Background = Brushes.White;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            Padding = new Thickness(4);
            Margin = new Thickness(8);
            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Top;
        }

        /// <summary>When false, the legend no longer follows changes of the plotter's children.</summary>
        public bool ManageEventsOnPlotterChildrenChanged { get; set; }

        internal bool HasEntries
        {
            get { return entries.Children.Count > 0; }
        }

        internal void Refresh(IEnumerable<IPlotterElement> children)
        {
            entries.Children.Clear();
            foreach (LineGraph line in children.OfType<LineGraph>().Where(l => !string.IsNullOrEmpty(l.Description)))
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal };
                row.Children.Add(new Rectangle { Width = 16, Height = 2, Fill = line.Stroke, Margin = new Thickness(0, 0, 4, 0) });
                row.Children.Add(new TextBlock { Text = line.Description });
                entries.Children.Add(row);
            }
        }
    }
}
