using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.Algorithms.Core
{
    /// <summary>A peak of a melt derivative: its temperature (Tm) and height.</summary>
    public class MeltPeak
    {
        public double Temp { get; set; }
        public double Derivative { get; set; }
    }

    /// <summary>Melt curve derivative and peaks; temperatures ascend.</summary>
    public static class MeltAlg
    {
        /// <summary>
        /// Derivative of a melt curve: the fluorescence smoothed over 2 readings each side, then
        /// central differences against temperature (one-sided at the ends); negate gives -dF/dT,
        /// whose peaks are the melting temperatures.
        /// </summary>
        public static double[] Derivative(double[] temps, double[] intensities, bool negate)
        {
            var y = NumericsMethods.Smooth(intensities, 2);
            int n = y.Length;
            var d = new double[n];
            for (int i = 0; i < n; i++)
            {
                int a = Math.Max(0, i - 1), b = Math.Min(n - 1, i + 1);
                d[i] = (y[b] - y[a]) / (temps[b] - temps[a]) * (negate ? -1 : 1);
            }
            return d;
        }

        /// <summary>
        /// The valid peaks: local maxima of the derivative at or above the threshold, highest
        /// first, each placed at the vertex of the parabola through it and its two neighbours.
        /// </summary>
        public static List<MeltPeak> FindPeaks(double[] temps, double[] derivative, double threshold)
        {
            var peaks = new List<MeltPeak>();
            for (int i = 1; i < derivative.Length - 1; i++)
            {
                double y1 = derivative[i - 1], y2 = derivative[i], y3 = derivative[i + 1];
                if (y2 < threshold || y2 <= y1 || y2 < y3)
                {
                    continue;
                }
                double u1 = temps[i - 1] - temps[i], u3 = temps[i + 1] - temps[i];
                double a = ((y3 - y2) / u3 - (y1 - y2) / u1) / (u3 - u1);
                double b = (y1 - y2) / u1 - a * u1;
                peaks.Add(new MeltPeak { Temp = temps[i] - b / (2 * a), Derivative = y2 - b * b / (4 * a) });
            }
            return peaks.OrderByDescending(p => p.Derivative).ToList();
        }
    }
}
