using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.Algorithms.Core
{
    /// <summary>
    /// Shared numerics: replicate statistics, least squares, smoothing, interpolation and the
    /// drawing of amplification curves. Missing values are NaN.
    /// </summary>
    public static class NumericsMethods
    {
        /// <summary>Points drawn per cycle by QuanBeautify.</summary>
        public const int PointsPerCycle = 10;

        /// <summary>Mean of the values that are not NaN; NaN when there are none.</summary>
        public static double Mean(IEnumerable<double> values)
        {
            var v = values.Where(x => !double.IsNaN(x)).ToList();
            return v.Count == 0 ? double.NaN : v.Average();
        }

        /// <summary>Sample standard deviation (n - 1) of the values that are not NaN; NaN below two values.</summary>
        public static double StdDev(IEnumerable<double> values)
        {
            var v = values.Where(x => !double.IsNaN(x)).ToList();
            if (v.Count < 2)
            {
                return double.NaN;
            }
            double m = v.Average();
            return Math.Sqrt(v.Sum(x => (x - m) * (x - m)) / (v.Count - 1));
        }

        /// <summary>Least-squares line y = slope * x + intercept; r2 is the coefficient of determination.</summary>
        public static void LinearFit(IList<double> x, IList<double> y, out double slope, out double intercept, out double r2)
        {
            double mx = x.Average(), my = y.Average(), sxx = 0, sxy = 0, syy = 0;
            for (int i = 0; i < x.Count; i++)
            {
                sxx += (x[i] - mx) * (x[i] - mx);
                sxy += (x[i] - mx) * (y[i] - my);
                syy += (y[i] - my) * (y[i] - my);
            }
            slope = sxx > 0 ? sxy / sxx : 0;
            intercept = my - slope * mx;
            r2 = sxx > 0 && syy > 0 ? sxy * sxy / (sxx * syy) : 1;
        }

        /// <summary>Linear interpolation of y at a point of the ascending x; held at the end values outside x.</summary>
        public static double Interpolate(double[] x, double[] y, double at)
        {
            int n = x.Length;
            if (at <= x[0])
            {
                return y[0];
            }
            if (at >= x[n - 1])
            {
                return y[n - 1];
            }
            int i = Array.BinarySearch(x, at);
            if (i >= 0)
            {
                return y[i];
            }
            i = ~i;
            return y[i - 1] + (y[i] - y[i - 1]) * (at - x[i - 1]) / (x[i] - x[i - 1]);
        }

        /// <summary>Moving average over half points each side, the window cut short at the ends.</summary>
        public static double[] Smooth(double[] y, int half)
        {
            var result = new double[y.Length];
            for (int i = 0; i < y.Length; i++)
            {
                int a = Math.Max(0, i - half), b = Math.Min(y.Length - 1, i + half);
                double sum = 0;
                for (int k = a; k <= b; k++)
                {
                    sum += y[k];
                }
                result[i] = sum / (b - a + 1);
            }
            return result;
        }

        /// <summary>
        /// Points for drawing an amplification curve: PointsPerCycle points per cycle, point
        /// k * PointsPerCycle being cycle k's reading (3-point smoothed first when smooth is set),
        /// the points between by monotone cubic (Fritsch-Carlson) interpolation, which keeps the
        /// curve from overshooting; the points after the last cycle hold its value.
        /// </summary>
        public static double[] QuanBeautify(double[] data, bool smooth)
        {
            int n = data.Length;
            var y = smooth ? Smooth(data, 1) : data;
            var result = new double[n * PointsPerCycle];
            var m = new double[n];
            for (int i = 0; i < n; i++)
            {
                double left = i > 0 ? y[i] - y[i - 1] : double.NaN;
                double right = i < n - 1 ? y[i + 1] - y[i] : double.NaN;
                m[i] = double.IsNaN(left) ? (double.IsNaN(right) ? 0 : right)
                    : double.IsNaN(right) ? left
                    : left * right <= 0 ? 0 : (left + right) / 2;
            }
            for (int i = 0; i < n - 1; i++)
            {
                double d = y[i + 1] - y[i];
                if (d == 0)
                {
                    m[i] = m[i + 1] = 0;
                    continue;
                }
                double a = m[i] / d, b = m[i + 1] / d, s = a * a + b * b;
                if (s > 9)
                {
                    m[i] = 3 * a * d / Math.Sqrt(s);
                    m[i + 1] = 3 * b * d / Math.Sqrt(s);
                }
            }
            for (int i = 0; i < n; i++)
            {
                for (int k = 0; k < PointsPerCycle; k++)
                {
                    double t = (double)k / PointsPerCycle, t2 = t * t, t3 = t2 * t;
                    result[i * PointsPerCycle + k] = i == n - 1 ? y[i]
                        : (2 * t3 - 3 * t2 + 1) * y[i] + (t3 - 2 * t2 + t) * m[i]
                          + (3 * t2 - 2 * t3) * y[i + 1] + (t3 - t2) * m[i + 1];
                }
            }
            return result;
        }
    }
}
