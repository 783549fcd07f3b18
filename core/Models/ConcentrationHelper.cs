using System;

namespace PellaRa.BridaRa.Models
{
    public static class ConcentrationHelper
    {
        /// <summary>The quantity a well gets when it becomes a standard without one.</summary>
        public const double DefaultStandardConcentration = 1;

        /// <summary>
        /// A concentration for display: plain with up to two decimals between 0.01 and 10000,
        /// scientific (1.23E+05) outside; not-a-number gives "".
        /// </summary>
        public static string Format(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return "";
            }
            double abs = Math.Abs(value);
            return abs != 0 && (abs < 0.01 || abs >= 10000) ? value.ToString("0.00E+00") : value.ToString("0.##");
        }
    }
}
