// Stand-in for the outside library DynamicDataDisplay, written from the program's calls.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
    /// <summary>A marker of Size (screen units), filled with Fill and outlined with Pen.</summary>
    public abstract class ShapePointMarker
    {
        protected ShapePointMarker()
        {
            Size = 5;
            Fill = Brushes.Red;
            Pen = new Pen(Brushes.Black, 1);
        }

        public double Size { get; set; }

        public Brush Fill { get; set; }

        public Pen Pen { get; set; }

        /// <summary>Draws the marker centred on the given screen point.</summary>
        public abstract void Render(DrawingContext dc, Point screenPoint);
    }

    public class CirclePointMarker : ShapePointMarker
    {
        public override void Render(DrawingContext dc, Point screenPoint)
        {
            dc.DrawEllipse(Fill, Pen, screenPoint, Size / 2, Size / 2);
        }
    }
}
