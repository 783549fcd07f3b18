// Stand-in for the outside library DynamicDataDisplay, written from the program's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    /// <summary>Content shown in the viewport, centred on the screen point of Position (data coordinates).</summary>
    public class ViewportUIContainer : ContentControl, IPlotterElement
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(Point), typeof(ViewportUIContainer),
            new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        void IPlotterElement.OnPlotterAttached(Plotter plotter)
        {
            ((ChartPlotter)plotter).Viewport.Children.Add(this);
        }

        void IPlotterElement.OnPlotterDetaching(Plotter plotter)
        {
            ((ChartPlotter)plotter).Viewport.Children.Remove(this);
        }
    }

    /// <summary>
    /// A numeric axis beside the viewport: ticks at round steps (1, 2 or 5 times a power of ten)
    /// across the visible range, about one per 80 px horizontally or 40 px vertically, each labelled.
    /// Added to a plotter's Children it becomes the plotter's axis of its orientation.
    /// </summary>
    public class NumericAxis : FrameworkElement, IPlotterElement
    {
        private const double TickLength = 4;
        private readonly bool horizontal;
        private Viewport2D viewport;
        private double[] ticks = new double[0];
        private string format = "F0";

        internal NumericAxis(Orientation orientation)
        {
            horizontal = orientation == Orientation.Horizontal;
        }

        /// <summary>Raised when the set of tick values changes.</summary>
        public event EventHandler TicksChanged;

        void IPlotterElement.OnPlotterAttached(Plotter plotter)
        {
            var chart = (ChartPlotter)plotter;
            if (horizontal)
            {
                chart.HorizontalAxis = this;
            }
            else
            {
                chart.VerticalAxis = this;
            }
        }

        void IPlotterElement.OnPlotterDetaching(Plotter plotter)
        {
            var chart = (ChartPlotter)plotter;
            if (chart.HorizontalAxis == this)
            {
                chart.HorizontalAxis = null;
            }
            else if (chart.VerticalAxis == this)
            {
                chart.VerticalAxis = null;
            }
        }

        internal void Bind(Viewport2D target)
        {
            if (viewport != null)
            {
                viewport.PropertyChanged -= OnViewportChanged;
            }
            viewport = target;
            if (viewport != null)
            {
                viewport.PropertyChanged += OnViewportChanged;
                UpdateTicks();
            }
        }

        /// <summary>Rounds a raw step up or down to 1, 2, 5 or 10 times its power of ten.</summary>
        internal virtual double RoundStep(double rawStep)
        {
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rawStep)));
            double norm = rawStep / magnitude;
            return (norm < 1.5 ? 1 : norm < 3 ? 2 : norm < 7 ? 5 : 10) * magnitude;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (horizontal)
            {
                return new Size(0, TickLength + 2 + Label(0).Height);
            }
            double widest = ticks.Select(t => Label(t).Width).DefaultIfEmpty(0).Max();
            return new Size(widest + TickLength + 4, 0);
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (viewport == null)
            {
                return;
            }
            var pen = new Pen(Brushes.Black, 1);
            foreach (double value in ticks)
            {
                FormattedText label = Label(value);
                if (horizontal)
                {
                    double x = viewport.Transform.DataToScreen(new Point(value, 0)).X;
                    dc.DrawLine(pen, new Point(x, 0), new Point(x, TickLength));
                    dc.DrawText(label, new Point(x - label.Width / 2, TickLength + 1));
                }
                else
                {
                    double y = viewport.Transform.DataToScreen(new Point(0, value)).Y;
                    double right = ActualWidth;
                    dc.DrawLine(pen, new Point(right - TickLength, y), new Point(right, y));
                    dc.DrawText(label, new Point(right - TickLength - 2 - label.Width, y - label.Height / 2));
                }
            }
        }

        private void OnViewportChanged(object sender, ExtendedPropertyChangedEventArgs e)
        {
            UpdateTicks();
        }

        private void UpdateTicks()
        {
            Rect visible = viewport.Visible;
            double min = horizontal ? visible.Left : visible.Top;
            double max = horizontal ? visible.Right : visible.Bottom;
            double length = horizontal ? viewport.ActualWidth : viewport.ActualHeight;
            double count = Math.Max(2, Math.Floor(length / (horizontal ? 80 : 40)));
            double step = RoundStep((max - min) / count);
            var values = new List<double>();
            // The count bound stops the loop where i + 1 == i (a tiny range far from zero).
            for (double i = Math.Ceiling(min / step); i * step <= max && values.Count < 100; i++)
            {
                values.Add(i * step);
            }
            format = "F" + Math.Min(15, Math.Max(0, (int)-Math.Floor(Math.Log10(step))));
            InvalidateVisual();
            if (!values.SequenceEqual(ticks))
            {
                ticks = values.ToArray();
                InvalidateMeasure();
                TicksChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private FormattedText Label(double value)
        {
            return new FormattedText(value.ToString(format, CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes
{
    /// <summary>A horizontal axis whose ticks fall on whole numbers only.</summary>
    public class HorizontalIntegerAxis : NumericAxis
    {
        public HorizontalIntegerAxis() : base(Orientation.Horizontal)
        {
        }

        internal override double RoundStep(double rawStep)
        {
            return Math.Max(1, base.RoundStep(rawStep));
        }
    }
}
