using System.Linq;

namespace PellaRa.BridaRa.Services
{
    public static class GradTempHelper
    {
        /// <summary>
        /// Temperatures of the 12 columns of the gradient block under a gradient: linear from min
        /// at the first column to max at the last.
        /// </summary>
        public static double[] Calculate48(double min, double max)
        {
            return Enumerable.Range(0, 12).Select(i => min + (max - min) * i / 11).ToArray();
        }
    }
}
