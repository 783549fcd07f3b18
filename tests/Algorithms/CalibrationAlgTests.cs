using PellaRa.BridaRa.Algorithms.Commons;
using Xunit;

namespace Program.Tests.Algorithms
{
    public class CalibrationAlgTests
    {
        [Fact]
        public void CrosstalkCorrectionRecoversTheUnmixedSignals()
        {
            var signals = new double[] { 1000, 200, 0 };
            var crosstalk = new double[,] { { 1, 0.1, 0 }, { 0.2, 1, 0.05 }, { 0, 0.3, 1 } };
            var raw = new double[3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    raw[i] += crosstalk[i, j] * signals[j];
                }
            }

            var corrected = CalibrationAlg.CorrectCrosstalk(crosstalk, raw);

            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(signals[i], corrected[i], 9);
            }
        }
    }
}
