// Stand-in for the outside library DynamicDataDisplay, written from the program's calls.
using System;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.Filters
{
    /// <summary>Non-finite points (NaN, infinity) are left out of drawing and bounds.</summary>
    internal static class PointFilter
    {
        internal static bool IsFinite(Point p)
        {
            return !double.IsNaN(p.X) && !double.IsInfinity(p.X) && !double.IsNaN(p.Y) && !double.IsInfinity(p.Y);
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.ViewportRestrictions
{
    /// <summary>Keeps the visible rectangle finite and of positive size.</summary>
    internal static class DataRectRestriction
    {
        private const double MarginFraction = 0.05;

        /// <summary>
        /// False for an empty or non-finite rectangle. A zero width or height is widened around its
        /// centre: to a tenth of the centre's magnitude, or to 1 at zero (a point at (60, 0) gives
        /// X 57..63, Y -0.5..0.5).
        /// </summary>
        internal static bool TryRestrict(Rect rect, out Rect restricted)
        {
            restricted = rect;
            if (rect.IsEmpty || !IsFinite(rect.X) || !IsFinite(rect.Y) || !IsFinite(rect.Width) || !IsFinite(rect.Height))
            {
                return false;
            }
            double cx = rect.X + rect.Width / 2;
            double cy = rect.Y + rect.Height / 2;
            double width = Widen(rect.Width, cx);
            double height = Widen(rect.Height, cy);
            restricted = new Rect(cx - width / 2, cy - height / 2, width, height);
            return true;
        }

        internal static Rect AddMargin(Rect rect)
        {
            rect.Inflate(rect.Width * MarginFraction, rect.Height * MarginFraction);
            return rect;
        }

        private static double Widen(double size, double centre)
        {
            return size > 0 ? size : centre == 0 ? 1 : Math.Abs(centre) / 10;
        }

        private static bool IsFinite(double d)
        {
            return !double.IsNaN(d) && !double.IsInfinity(d);
        }
    }
}
