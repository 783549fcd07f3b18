using System;
using PellaRa.BridaRa.Algorithms.Core;
using Xunit;

namespace Program.Tests.Algorithms
{
    public class QuantificationAlgTests
    {
        [Fact]
        public void ATenfoldDilutionSeriesGivesTheIdealCurveAndTheUnknownsQuantity()
        {
            // Perfect doubling: each tenfold dilution costs log2(10) = 3.32 cycles.
            var quantities = new[] { 1e6, 1e5, 1e4, 1e3, 1e2, double.NaN };
            var cts = new double[6];
            for (int i = 0; i < 5; i++)
            {
                cts[i] = 38 - Math.Log(quantities[i], 2) + (i == 2 ? 0.05 : 0);
            }
            cts[5] = double.NaN;

            double slope, intercept, r2;
            Assert.True(QuantificationAlg.FitStandardCurve(cts, quantities, out slope, out intercept, out r2));

            Assert.Equal(-3.32, slope, 0.01);
            Assert.InRange(r2, 0.999, 1);
            Assert.Equal(1.0, QuantificationAlg.Efficiency(slope), 0.01);
            Assert.Equal(3e4, QuantificationAlg.Quantity(38 - Math.Log(3e4, 2), slope, intercept), 300.0);
        }

        [Fact]
        public void RqFollowsTheDeltaDeltaCt()
        {
            // Sample: target 22, controls 15.5 and 16.5; reference sample: ΔCt 9. ΔΔCt = -3.
            double deltaCt = QuantificationAlg.DeltaCt(22, new[] { 15.5, 16.5, double.NaN });
            double rqMin, rqMax;

            double rq = QuantificationAlg.Rq(deltaCt, 9, 0.5, 1, out rqMin, out rqMax);

            Assert.Equal(8, rq, 6);
            Assert.Equal(Math.Sqrt(0.5), NumericsMethods.StdDev(new[] { 15.5, 16.5, double.NaN }), 9);
            Assert.Equal(Math.Pow(2, 2.5), rqMin, 6);
            Assert.Equal(Math.Pow(2, 3.5), rqMax, 6);
            Assert.Equal(1.96, QuantificationAlg.ConfidenceFactor(0.95), 0.001);
            Assert.Equal(8, QuantificationAlg.RqWithEfficiency(22, 16, 25, 16, 1, 1), 6);
        }
    }
}
