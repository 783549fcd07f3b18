using System;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Core;
using Xunit;

namespace Program.Tests.Algorithms
{
    public class HrmAlgTests
    {
        [Fact]
        public void TwoCurveShapesFallIntoTwoGroups()
        {
            var temps = Enumerable.Range(0, 201).Select(i => 70 + 0.1 * i).ToArray();
            // Three sharp melts and three broad ones, each at a slightly different Tm and height.
            var widths = new[] { 0.5, 0.5, 0.5, 1.2, 1.2, 1.2 };
            var tms = new[] { 80.0, 80.2, 79.8, 80.1, 79.9, 80.3 };
            var normalized = widths.Select((w, k) => HrmAlg.Normalize(temps,
                temps.Select(t => 50 + k * 10 + (1000 + k * 100) / (1 + Math.Exp((t - tms[k]) / w))).ToArray(),
                71, 73, 87, 89)).ToList();

            var aligned = HrmAlg.Align(temps, normalized, 1);
            var differences = aligned.Select(a => HrmAlg.Difference(a, aligned[0])).ToList();
            var groups = HrmAlg.Group(differences, 2, 0);

            Assert.All(differences[0], d => Assert.Equal(0, d));
            Assert.Equal(new[] { 0, 0, 0, 1, 1, 1 }, groups);
        }
    }
}
