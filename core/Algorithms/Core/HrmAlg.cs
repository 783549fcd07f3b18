using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.Algorithms.Core
{
    /// <summary>High resolution melt: normalisation, alignment, difference curves and genotype groups.</summary>
    public static class HrmAlg
    {
        /// <summary>
        /// Normalises a melt curve to 100 at the mean of its pre-melt region and 0 at the mean of
        /// its post-melt region, linear in between (regions are inclusive temperature ranges).
        /// </summary>
        public static double[] Normalize(double[] temps, double[] intensities, double preStart, double preEnd, double postStart, double postEnd)
        {
            double top = RegionMean(temps, intensities, preStart, preEnd);
            double bottom = RegionMean(temps, intensities, postStart, postEnd);
            return intensities.Select(v => 100 * (v - bottom) / (top - bottom)).ToArray();
        }

        /// <summary>
        /// Aligns normalised curves on their common ascending temperatures: each is shifted along
        /// the temperature so that it falls through 50 at the mean such temperature of all curves,
        /// the shift held within ±tolerance, and read back on the temperatures linearly.
        /// </summary>
        public static List<double[]> Align(double[] temps, IList<double[]> normalized, double tolerance)
        {
            var crossings = normalized.Select(c => Crossing50(temps, c)).ToList();
            double target = NumericsMethods.Mean(crossings);
            return normalized.Select((c, k) =>
            {
                double shift = double.IsNaN(crossings[k]) ? 0 : Math.Max(-tolerance, Math.Min(tolerance, target - crossings[k]));
                return temps.Select(t => NumericsMethods.Interpolate(temps, c, t - shift)).ToArray();
            }).ToList();
        }

        /// <summary>Difference curve of an aligned curve to the reference's aligned curve.</summary>
        public static double[] Difference(double[] aligned, double[] reference)
        {
            return aligned.Select((v, i) => v - reference[i]).ToArray();
        }

        /// <summary>
        /// Genotype groups of curves (difference curves) by average-linkage hierarchical clustering
        /// on the RMS distance: the two closest groups merge until count groups remain when count
        /// is positive, else while they lie within maxDistance. Returns each curve's group,
        /// numbered from 0 in order of the groups' first curves.
        /// </summary>
        public static int[] Group(IList<double[]> curves, double maxDistance, int count)
        {
            int n = curves.Count;
            var dist = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    dist[i, j] = dist[j, i] = Math.Sqrt(curves[i].Select((v, k) => (v - curves[j][k]) * (v - curves[j][k])).Average());
                }
            }
            var groups = Enumerable.Range(0, n).Select(i => new List<int> { i }).ToList();
            while (groups.Count > Math.Max(count, 1))
            {
                int bestA = 0, bestB = 1;
                double best = double.MaxValue;
                for (int a = 0; a < groups.Count; a++)
                {
                    for (int b = a + 1; b < groups.Count; b++)
                    {
                        double d = groups[a].SelectMany(i => groups[b], (i, j) => dist[i, j]).Average();
                        if (d < best)
                        {
                            best = d;
                            bestA = a;
                            bestB = b;
                        }
                    }
                }
                if (count <= 0 && best > maxDistance)
                {
                    break;
                }
                groups[bestA].AddRange(groups[bestB]);
                groups.RemoveAt(bestB);
            }
            var result = new int[n];
            var ordered = groups.OrderBy(g => g.Min()).ToList();
            for (int g = 0; g < ordered.Count; g++)
            {
                foreach (var i in ordered[g])
                {
                    result[i] = g;
                }
            }
            return result;
        }

        private static double RegionMean(double[] temps, double[] values, double from, double to)
        {
            return NumericsMethods.Mean(values.Where((v, i) => temps[i] >= from && temps[i] <= to));
        }

        private static double Crossing50(double[] temps, double[] normalized)
        {
            for (int i = 0; i < normalized.Length - 1; i++)
            {
                double a = normalized[i], b = normalized[i + 1];
                if (a >= 50 && b < 50)
                {
                    return temps[i] + (a - 50) / (a - b) * (temps[i + 1] - temps[i]);
                }
            }
            return double.NaN;
        }
    }
}
