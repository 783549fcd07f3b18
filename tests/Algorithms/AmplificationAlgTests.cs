using System;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Core;
using Xunit;

namespace Program.Tests.Algorithms
{
    public class AmplificationAlgTests
    {
        // 40 cycles of a drifting background plus a logistic of height 1000, midpoint 25, scale 1.5.
        private static double[] Logistic()
        {
            return Enumerable.Range(1, 40).Select(c => 100 + 0.5 * c + 1000 / (1 + Math.Exp(-(c - 25) / 1.5))).ToArray();
        }

        [Fact]
        public void CtIsWhereTheLogisticCrossesTheThreshold()
        {
            var raw = Logistic();
            int start, end;
            AmplificationAlg.AutoBaseline(raw, out start, out end);
            var corrected = AmplificationAlg.SubtractBaseline(raw, start, end);

            // 1000 / (1 + e^(-(c - 25) / 1.5)) = 100 at c = 25 - 1.5 ln 9.
            Assert.Equal(25 - 1.5 * Math.Log(9), AmplificationAlg.Ct(corrected, 100), 0.05);
        }

        [Fact]
        public void AFlatCurveHasNoCt()
        {
            var random = new Random(1);
            var flat = Enumerable.Range(1, 40).Select(c => 100 + random.NextDouble()).ToArray();
            var curves = new[] { Logistic(), flat }.Select(f => AmplificationAlg.SubtractBaseline(f, 3, 15)).ToList();

            double threshold = AmplificationAlg.AutoThreshold(curves);

            Assert.InRange(threshold, 1, 250);
            Assert.True(double.IsNaN(AmplificationAlg.Ct(curves[1], threshold)));
        }

        [Fact]
        public void QuanBeautifyDrawsTenPointsPerCycleThroughTheReadingsWithoutOvershoot()
        {
            var data = new double[] { 0, 0, 1, 10, 100, 110, 110 };

            var points = NumericsMethods.QuanBeautify(data, false);

            Assert.Equal(70, points.Length);
            Assert.Equal(100, points[40]);
            Assert.All(points.Zip(points.Skip(1), (a, b) => b - a), step => Assert.True(step >= -1e-9));
            Assert.True(points.Max() <= 110 + 1e-9);
        }
    }
}
