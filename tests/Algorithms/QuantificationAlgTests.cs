/*
 * Works one ΔΔCt example through the relative-quantity routines, with the NaN-skipping standard
 * deviation and the 95 % confidence factor.
 */
using System;
using PellaRa.BridaRa.Algorithms.Core;
using Xunit;

namespace Program.Tests.Algorithms
{
    public class QuantificationAlgTests
    {
        [Fact]
        public void RqFollowsTheDeltaDeltaCt()
        {
            // Sample: target 22, controls 15.5 and 16.5; reference sample: ΔCt 9. ΔΔCt = -3.
            double deltaCt = QuantificationAlg.DeltaCt(22, new[] { 15.5, 16.5, double.NaN });
            double rqMin, rqMax;

            // The NaN control is skipped, so the control mean is 16 and ΔCt is 6; against 9 that
            // is -3, and 2 to the power 3 gives 8.
            double rq = QuantificationAlg.Rq(deltaCt, 9, 0.5, 1, out rqMin, out rqMax);

            Assert.Equal(8, rq, 6);
            Assert.Equal(Math.Sqrt(0.5), NumericsMethods.StdDev(new[] { 15.5, 16.5, double.NaN }), 9);
            // The bounds are 2 raised to 3 ∓ 0.5, that is 2^2.5 and 2^3.5.
            Assert.Equal(Math.Pow(2, 2.5), rqMin, 6);
            Assert.Equal(Math.Pow(2, 3.5), rqMax, 6);
            Assert.Equal(1.96, QuantificationAlg.ConfidenceFactor(0.95), 0.001);
            // With the last two arguments at 1, the same -3 cycles, 22 - 16 against 25 - 16, gives
            // 8 again.
            Assert.Equal(8, QuantificationAlg.RqWithEfficiency(22, 16, 25, 16, 1, 1), 6);
        }
    }
}
