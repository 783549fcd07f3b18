using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.Algorithms.Core
{
    /// <summary>
    /// Baseline, threshold and Ct of amplification curves. Cycle numbers are 1-based: data[i] is
    /// the reading of cycle i + 1. No Ct is NaN.
    /// </summary>
    public static class AmplificationAlg
    {
        public const int DefaultBaselineStart = 3;
        public const int DefaultBaselineEnd = 15;

        /// <summary>Take-off cycle: where the second difference of the 3-point smoothed curve is largest.</summary>
        public static int TakeoffCycle(double[] data)
        {
            var y = NumericsMethods.Smooth(data, 1);
            int best = y.Length;
            double max = double.MinValue;
            for (int i = 1; i < y.Length - 1; i++)
            {
                double d2 = y[i + 1] - 2 * y[i] + y[i - 1];
                if (d2 > max)
                {
                    max = d2;
                    best = i + 1;
                }
            }
            return best;
        }

        /// <summary>
        /// Automatic baseline: from cycle 3 to 3 cycles before the curve, less its baseline, rises
        /// for good above 0.3 % of its height and 3 times the baseline's SD (the whole curve when it
        /// ends below that), spanning at least 3 cycles. The first guess ends 3 cycles before the
        /// take-off; the fit and the search are repeated once.
        /// </summary>
        public static void AutoBaseline(double[] data, out int start, out int end)
        {
            int n = data.Length;
            start = Math.Max(1, Math.Min(DefaultBaselineStart, n - 2));
            end = Math.Min(DefaultBaselineEnd, TakeoffCycle(data) - 3);
            for (int pass = 0; pass < 2; pass++)
            {
                end = Math.Min(n, Math.Max(end, start + 2));
                var r = SubtractBaseline(data, start, end);
                double rise = Math.Max(0.003 * r.Skip(start - 1).Max(), 3 * NumericsMethods.StdDev(r.Skip(start - 1).Take(end - start + 1)));
                int last = n;
                while (last > start && r[last - 1] > rise)
                {
                    last--;
                }
                end = last == n ? n : last - 3;
            }
            end = Math.Min(n, Math.Max(end, start + 2));
        }

        /// <summary>
        /// The curve less the least-squares line through its cycles start to end (inclusive); less
        /// their mean below 5 cycles, where a line's slope would mostly be noise or early rise.
        /// </summary>
        public static double[] SubtractBaseline(double[] data, int start, int end)
        {
            var x = new List<double>();
            var y = new List<double>();
            for (int c = Math.Max(1, start); c <= Math.Min(end, data.Length); c++)
            {
                x.Add(c);
                y.Add(data[c - 1]);
            }
            double slope, intercept, r2;
            NumericsMethods.LinearFit(x, y, out slope, out intercept, out r2);
            if (x.Count < 5)
            {
                slope = 0;
                intercept = y.Average();
            }
            return data.Select((v, i) => v - (slope * (i + 1) + intercept)).ToArray();
        }

        /// <summary>
        /// Threshold for an assay from its baseline-subtracted curves: midway on a log scale between
        /// 10 times the mean SD of the curves over their automatic baseline cycles and a quarter of
        /// the highest value of all curves, so well above the noise yet in the exponential phase;
        /// when that quarter lies lower, the quarter, but at least 3 times the SD.
        /// </summary>
        public static double AutoThreshold(IEnumerable<double[]> corrected)
        {
            var noise = new List<double>();
            double plateau = 0;
            foreach (var f in corrected)
            {
                int start, end;
                AutoBaseline(f, out start, out end);
                noise.Add(NumericsMethods.StdDev(f.Skip(start - 1).Take(end - start + 1)));
                plateau = Math.Max(plateau, f.Max());
            }
            double sd = NumericsMethods.Mean(noise), low = 10 * sd, high = plateau / 4;
            return high > low ? Math.Sqrt(low * high) : Math.Max(high, 3 * sd);
        }

        /// <summary>
        /// Ct: the fractional cycle where the curve passes the threshold for the last time from
        /// below, so that it stays above to the end; log-linear between the two cycles (linear when
        /// the lower value is not positive). NaN when the curve ends below the threshold or never
        /// lies below it.
        /// </summary>
        public static double Ct(double[] corrected, double threshold)
        {
            int i = corrected.Length - 1;
            while (i >= 0 && corrected[i] >= threshold)
            {
                i--;
            }
            if (i < 0 || i == corrected.Length - 1)
            {
                return double.NaN;
            }
            double a = corrected[i], b = corrected[i + 1];
            double frac = a > 0 ? Math.Log(threshold / a) / Math.Log(b / a) : (threshold - a) / (b - a);
            return i + 1 + frac;
        }
    }
}
