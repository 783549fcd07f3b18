using System;
using System.Collections.Generic;
using System.Windows;

namespace PellaRa.BridaRa.View.UI.Common
{
    public static class GraphHelper
    {
        /// <summary>
        /// The curve's Y at x, interpolated linearly on the first segment (in point order) whose X
        /// range holds x. Throws ArgumentOutOfRangeException when no segment does.
        /// </summary>
        public static double GetYCrossValue(List<Point> points, double x)
        {
            for (int i = 1; i < points.Count; i++)
            {
                Point a = points[i - 1], b = points[i];
                if (x >= Math.Min(a.X, b.X) && x <= Math.Max(a.X, b.X))
                {
                    return a.X == b.X ? a.Y : a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X);
                }
            }
            throw new ArgumentOutOfRangeException(nameof(x), x, "x lies outside the curve.");
        }
    }
}
