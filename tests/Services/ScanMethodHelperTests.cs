/*
 * Checks that a scan method written to text parses back unchanged, and that text which can't be
 * parsed falls back to row-by-row scanning with serpentine off.
 */
using PellaRa.BridaRa.Services;
using Xunit;

namespace Program.Tests.Services
{
    public class ScanMethodHelperTests
    {
        [Fact]
        public void TextRoundTripsAndUnknownTextGivesTheDefault()
        {
            var method = ScanMethodHelper.Parse(ScanMethodHelper.AsString(new ScanMethod { Direction = ScanDirection.ByColumn, Serpentine = true }));
            Assert.Equal(ScanDirection.ByColumn, method.Direction);
            Assert.True(method.Serpentine);

            method = ScanMethodHelper.Parse("sideways");
            Assert.Equal(ScanDirection.ByRow, method.Direction);
            Assert.False(method.Serpentine);
        }
    }
}
