using PellaRa.BridaRa.Algorithms.Core;
using PellaRa.BridaRa.Services;
using Xunit;

namespace Program.Tests.Algorithms
{
    public class TaCalculatorTests
    {
        [Fact]
        public void TaIsTheLowerPrimerTmLessFive()
        {
            // 20 bases with 10 G/C: 64.9 + 41 * (10 - 16.4) / 20 = 51.78; 12 G/C: 55.88.
            Assert.Equal(46.78, TaCalculator.Ta("GCGCGCGCGC atatatatat", "GGGGCCCCAAAATTTTGGCC"), 6);
            // Short primer: Wallace 2 * 6 + 4 * 6.
            Assert.Equal(36, TaCalculator.PrimerTm("ACGTACGTACGT"));
        }

        [Fact]
        public void TheGradientRunsLinearlyAcrossTheEightColumns()
        {
            Assert.Equal(new[] { 60, 61, 62, 63, 64, 65, 66, 67.0 }, GradTempHelper.Calculate48(60, 67));
        }
    }
}
