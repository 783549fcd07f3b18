using PellaRa.BridaRa.Algorithms.Core;
using Xunit;

namespace Program.Tests.Algorithms
{
    public class SnpAlgTests
    {
        [Fact]
        public void CallsTheFourKindsOfWells()
        {
            Assert.Equal(SnpCall.Allele1, SnpAlg.Call(24, double.NaN, 35, 35, true));
            Assert.Equal(SnpCall.Allele2, SnpAlg.Call(37, 25, 35, 35, true));
            Assert.Equal(SnpCall.Heterozygous, SnpAlg.Call(25, 26, 35, 35, true));
            Assert.Equal(SnpCall.Undetermined, SnpAlg.Call(double.NaN, double.NaN, 35, 35, true));
            Assert.Equal(SnpCall.Allele1, SnpAlg.Call(5000, 300, 1000, 1000, false));
        }
    }
}
