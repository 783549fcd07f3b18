using System.Linq;

namespace PellaRa.BridaRa.Services
{
    public static class GradTempHelper
    {
        /// <summary>
        /// Temperatures of the 8 columns of the 48-well block (6 rows by 8 columns) under a
        /// gradient: linear from min at the first column to max at the last.
        /// </summary>
        public static double[] Calculate48(double min, double max)
        {
            return Enumerable.Range(0, 8).Select(i => min + (max - min) * i / 7).ToArray();
        }
    }
}
