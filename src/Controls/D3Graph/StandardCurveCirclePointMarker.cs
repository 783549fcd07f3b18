using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

namespace PellaRa.BridaRa.View.UI.Controls.D3Graph
{
    /// <summary>A standard's point on the standard curve: a filled circle inside a ring, so it stands out from the unknowns.</summary>
    public class StandardCurveCirclePointMarker : ShapePointMarker
    {
        public override void Render(DrawingContext dc, Point screenPoint)
        {
            dc.DrawEllipse(null, Pen, screenPoint, Size / 2 + 2, Size / 2 + 2);
            dc.DrawEllipse(Fill, Pen, screenPoint, Size / 2, Size / 2);
        }
    }
}
