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
            var data = new double[] { 0, 0, 1, 10, 100, 110, 110 };

            var points = NumericsMethods.QuanBeautify(data, false);

            Assert.Equal(70, points.Length);
            Assert.Equal(100, points[40]);
            Assert.All(points.Zip(points.Skip(1), (a, b) => b - a), step => Assert.True(step >= -1e-9));
            Assert.True(points.Max() <= 110 + 1e-9);
        }
    }
}
