// Stand-in for the outside library DynamicDataDisplay, written from the program's calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Filters;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// A graph of a data source, drawn over the whole viewport through its transform and redrawn
    /// when the viewport or the data change. Only what it draws takes the mouse.
    /// </summary>
    public abstract class PointsGraphBase : FrameworkElement, IPlotterElement
    {
        private readonly IPointDataSource dataSource;
        private Viewport2D viewport;

        internal PointsGraphBase(IPointDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }
            this.dataSource = dataSource;
        }

        public int ZIndex
        {
            get { return Panel.GetZIndex(this); }
            set { Panel.SetZIndex(this, value); }
        }

        void IPlotterElement.OnPlotterAttached(Plotter plotter)
        {
            viewport = ((ChartPlotter)plotter).Viewport;
            viewport.Children.Add(this);
            dataSource.DataChanged += OnDataChanged;
        }

        void IPlotterElement.OnPlotterDetaching(Plotter plotter)
        {
            dataSource.DataChanged -= OnDataChanged;
            viewport.Children.Remove(this);
            viewport = null;
        }

        internal Rect GetDataBounds()
        {
            Rect bounds = Rect.Empty;
            foreach (Point p in dataSource.GetPoints())
            {
                if (PointFilter.IsFinite(p))
                {
                    bounds.Union(p);
                }
            }
            return bounds;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (viewport != null)
            {
                Render(drawingContext, viewport.Transform, dataSource);
            }
        }

        internal abstract void Render(DrawingContext dc, CoordinateTransform transform, IPointDataSource source);

        private void OnDataChanged(object sender, EventArgs e)
        {
            InvalidateVisual();
        }
    }

    /// <summary>A polyline through the points in their order; a non-finite point breaks it.</summary>
    public class LineGraph : PointsGraphBase
    {
        private double strokeThickness;

        internal LineGraph(IPointDataSource dataSource, Brush stroke, double thickness, string description) : base(dataSource)
        {
            Stroke = stroke;
            strokeThickness = thickness;
            Description = description;
        }

        public double StrokeThickness
        {
            get { return strokeThickness; }
            set
            {
                strokeThickness = value;
                InvalidateVisual();
            }
        }

        private Brush stroke;

        /// <summary>The line's brush; setting it redraws the line.</summary>
        public Brush Stroke
        {
            get { return stroke; }
            set
            {
                stroke = value;
                InvalidateVisual();
            }
        }

        internal string Description { get; private set; }

        internal override void Render(DrawingContext dc, CoordinateTransform transform, IPointDataSource source)
        {
            var geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                bool inFigure = false;
                foreach (Point p in source.GetPoints())
                {
                    if (!PointFilter.IsFinite(p))
                    {
                        inFigure = false;
                        continue;
                    }
                    Point screen = transform.DataToScreen(p);
                    if (inFigure)
                    {
                        ctx.LineTo(screen, true, true);
                    }
                    else
                    {
                        ctx.BeginFigure(screen, false, false);
                        inFigure = true;
                    }
                }
            }
            geometry.Freeze();
            dc.DrawGeometry(null, new Pen(Stroke, strokeThickness) { LineJoin = PenLineJoin.Round }, geometry);
        }
    }

    /// <summary>Draws its marker at each finite point.</summary>
    public class MarkerPointsGraph : PointsGraphBase
    {
        private readonly ShapePointMarker marker;

        internal MarkerPointsGraph(IPointDataSource dataSource, ShapePointMarker marker) : base(dataSource)
        {
            this.marker = marker;
        }

        internal override void Render(DrawingContext dc, CoordinateTransform transform, IPointDataSource source)
        {
            if (marker == null)
            {
                return;
            }
            foreach (Point p in source.GetPoints())
            {
                if (PointFilter.IsFinite(p))
                {
                    marker.Render(dc, transform.DataToScreen(p));
                }
            }
        }
    }

    /// <summary>The line and the marker graph that one AddLineGraph call adds for one data source.</summary>
    public class LineAndMarker<T>
    {
        public LineGraph LineGraph { get; internal set; }

        public T MarkerGraph { get; internal set; }
    }

    public static class Plotter2DExtensions
    {
        public static LineGraph AddLineGraph(this ChartPlotter plotter, IPointDataSource dataSource, Color color)
        {
            return plotter.AddLineGraph(dataSource, color, 1, null);
        }

        public static LineGraph AddLineGraph(this ChartPlotter plotter, IPointDataSource dataSource, Color color, double thickness)
        {
            return plotter.AddLineGraph(dataSource, color, thickness, null);
        }

        /// <summary>Adds a line of the given colour and thickness; a description puts it in the legend.</summary>
        public static LineGraph AddLineGraph(this ChartPlotter plotter, IPointDataSource dataSource, Color color, double thickness, string description)
        {
            var line = new LineGraph(dataSource, new SolidColorBrush(color), thickness, description);
            plotter.Children.Add(line);
            return line;
        }

        /// <summary>Adds a line drawn with the pen and, above it, the marker at each point.</summary>
        public static LineAndMarker<MarkerPointsGraph> AddLineGraph(this ChartPlotter plotter, IPointDataSource dataSource, Pen linePen, ShapePointMarker marker, string description)
        {
            var result = new LineAndMarker<MarkerPointsGraph>
            {
                LineGraph = new LineGraph(dataSource, linePen.Brush, linePen.Thickness, description),
                MarkerGraph = new MarkerPointsGraph(dataSource, marker)
            };
            plotter.Children.Add(result.LineGraph);
            plotter.Children.Add(result.MarkerGraph);
            return result;
        }

        public static Point DataToScreen(this Point point, CoordinateTransform transform)
        {
            return transform.DataToScreen(point);
        }

        public static Point ScreenToData(this Point point, CoordinateTransform transform)
        {
            return transform.ScreenToData(point);
        }

        /// <summary>The chart applies no data transform, so viewport coordinates are data coordinates.</summary>
        public static Point ScreenToViewport(this Point point, CoordinateTransform transform)
        {
            return transform.ScreenToData(point);
        }
    }
}
