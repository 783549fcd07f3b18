/*
 * Checks two amplification routines on made-up readings. The smoothing behind drawn curves must
 * rise through the readings without passing them. The automatic baseline must stop before the
 * rise, so that the Ct of the background-subtracted curve matches a known logistic crossing.
 */
using System;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Core;
using Xunit;

namespace Program.Tests.Algorithms
{
    public class AmplificationAlgTests
    {
        [Fact]
        public void QuanBeautifyDrawsTenPointsPerCycleThroughTheReadingsWithoutOvershoot()
        {
            // Seven readings give 70 points, and index 40 starts the fifth reading, so it must
            // equal that reading, 100.
            var data = new double[] { 0, 0, 1, 10, 100, 110, 110 };

            var points = NumericsMethods.QuanBeautify(data, false);

            Assert.Equal(70, points.Length);
            Assert.Equal(100, points[40]);
            // No step between neighbouring points may fall by more than 1e-9, so the drawn curve
            // never dips.
            Assert.All(points.Zip(points.Skip(1), (a, b) => b - a), step => Assert.True(step >= -1e-9));
            Assert.True(points.Max() <= 110 + 1e-9);
        }

        [Fact]
        public void AutoBaselineEndsBeforeTheRiseSoTheCtIsTheBackgroundFreeCurves()
        {
            var random = new Random(3);
            // Background 500 drifting 1.5 per cycle, noise SD about 1; logistic of height 3000
            // centred on cycle 20: 100 is crossed at cycle 20 - 1.5 ln 29 = 14.95.
            var curve = Enumerable.Range(1, 40).Select(c => 500 + 1.5 * c + 3000 / (1 + Math.Exp(-(c - 20) / 1.5)) + 3.5 * (random.NextDouble() - 0.5)).ToArray();
            var flat = Enumerable.Range(1, 40).Select(c => 500 - 0.5 * c + 3.5 * (random.NextDouble() - 0.5)).ToArray();
            int start, end;

            // The Ct at threshold 100 on the curve less its fitted baseline must lie within 0.1 of
            // 14.95.
            AmplificationAlg.AutoBaseline(curve, out start, out end);
            Assert.Equal(20 - 1.5 * Math.Log(29), AmplificationAlg.Ct(AmplificationAlg.SubtractBaseline(curve, start, end), 100), 0.1);
            AmplificationAlg.AutoBaseline(flat, out start, out end);
            // The flat, slightly falling series has no rise, so its baseline runs to the last
            // cycle, 40.
            Assert.Equal(40, end);
        }
    }
}
