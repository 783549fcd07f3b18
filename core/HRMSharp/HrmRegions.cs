using System;
using System.Linq;

namespace PellaRa.BridaRa.HRMSharp
{
    /// <summary>Automatic pre- and post-melt regions of high resolution melt curves.</summary>
    public static class HrmRegions
    {
        /// <summary>Width of each region (°C).</summary>
        public const double Width = 1;

        /// <summary>Gap between a region and the melt transition (°C).</summary>
        public const double Gap = 0.5;

        /// <summary>
        /// The regions on either side of the melt transition: the span around the highest point of
        /// the (absolute) mean derivative where it stays at or above a tenth of that point. Each
        /// region is Width wide, Gap away from the transition, held within the temperatures, and
        /// rounded to 0.1 °C. Returns preStart, preStop, postStart, postStop.
        /// </summary>
        public static double[] Find(double[] temps, double[] meanDerivative)
        {
            var d = meanDerivative.Select(Math.Abs).ToArray();
            int peak = Array.IndexOf(d, d.Max()), lo = peak, hi = peak;
            while (lo > 0 && d[lo - 1] >= d[peak] / 10)
                lo--;
            while (hi < d.Length - 1 && d[hi + 1] >= d[peak] / 10)
                hi++;
            double first = temps[0], last = temps[temps.Length - 1];
            double preStop = Math.Max(first + Gap, temps[lo] - Gap), postStart = Math.Min(last - Gap, temps[hi] + Gap);
            return new[] { Math.Max(first, preStop - Width), preStop, postStart, Math.Min(last, postStart + Width) }
                .Select(t => Math.Round(t, 1)).ToArray();
        }
    }
}
