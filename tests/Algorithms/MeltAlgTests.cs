using System;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Core;
using Xunit;

namespace Program.Tests.Algorithms
{
    public class MeltAlgTests
    {
        [Fact]
        public void TheMainPeakGivesTheTmAndASmallPeakUnderTheThresholdIsNotCounted()
        {
            // A melt at 82.3 °C (peak -dF/dT about 400) and a small one at 75 °C (about 40).
            var temps = Enumerable.Range(0, 151).Select(i => 65 + 0.2 * i).ToArray();
            var f = temps.Select(t => 1000 / (1 + Math.Exp((t - 82.3) / 0.6)) + 100 / (1 + Math.Exp((t - 75) / 0.6))).ToArray();

            var derivative = MeltAlg.Derivative(temps, f, true);
            var peaks = MeltAlg.FindPeaks(temps, derivative, 100);

            Assert.Single(peaks);
            Assert.Equal(82.3, peaks[0].Temp, 0.01);
            Assert.Equal(2, MeltAlg.FindPeaks(temps, derivative, 10).Count);
        }
    }
}
