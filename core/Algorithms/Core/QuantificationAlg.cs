using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.BridaRa.Algorithms.Core
{
    /// <summary>Standard curve and relative quantification (ΔΔCt). No Ct is NaN.</summary>
    public static class QuantificationAlg
    {
        /// <summary>
        /// Least-squares standard curve Ct = slope * log10(quantity) + intercept over the standards
        /// with a Ct and a positive quantity; false (outputs NaN) with fewer than two distinct quantities.
        /// </summary>
        public static bool FitStandardCurve(IList<double> cts, IList<double> quantities, out double slope, out double intercept, out double r2)
        {
            var x = new List<double>();
            var y = new List<double>();
            for (int i = 0; i < cts.Count; i++)
            {
                if (!double.IsNaN(cts[i]) && quantities[i] > 0)
                {
                    x.Add(Math.Log10(quantities[i]));
                    y.Add(cts[i]);
                }
            }
            slope = intercept = r2 = double.NaN;
            if (x.Distinct().Count() < 2)
            {
                return false;
            }
            NumericsMethods.LinearFit(x, y, out slope, out intercept, out r2);
            return true;
        }

        /// <summary>Amplification efficiency from the standard curve's slope: 10^(-1/slope) - 1 (1 is 100 %).</summary>
        public static double Efficiency(double slope)
        {
            return Math.Pow(10, -1 / slope) - 1;
        }

        /// <summary>Quantity of an unknown from its Ct on the standard curve; NaN for no Ct.</summary>
        public static double Quantity(double ct, double slope, double intercept)
        {
            return Math.Pow(10, (ct - intercept) / slope);
        }

        /// <summary>ΔCt: the target's Ct less the mean Ct of the endogenous controls (missing ones left out).</summary>
        public static double DeltaCt(double targetCt, IEnumerable<double> controlCts)
        {
            return targetCt - NumericsMethods.Mean(controlCts);
        }

        /// <summary>SD of a ΔCt from the SDs of the target's and the control's Cts.</summary>
        public static double DeltaCtSd(double targetSd, double controlSd)
        {
            return Math.Sqrt(targetSd * targetSd + controlSd * controlSd);
        }

        /// <summary>
        /// RQ = 2^-ΔΔCt with ΔΔCt = deltaCt - refDeltaCt (the reference sample's ΔCt); rqMin and
        /// rqMax at ΔΔCt -/+ k * sd, where sd is the SD of the ΔCt and k is 1 for ±1 SD or
        /// ConfidenceFactor(level) for a confidence level.
        /// </summary>
        public static double Rq(double deltaCt, double refDeltaCt, double sd, double k, out double rqMin, out double rqMax)
        {
            double ddct = deltaCt - refDeltaCt;
            rqMin = Math.Pow(2, -(ddct + k * sd));
            rqMax = Math.Pow(2, -(ddct - k * sd));
            return Math.Pow(2, -ddct);
        }

        /// <summary>
        /// Two-sided normal quantile for a confidence level (0.95 gives 1.96), by the rational
        /// approximation of Abramowitz and Stegun 26.2.23 (error below 0.00045).
        /// </summary>
        public static double ConfidenceFactor(double level)
        {
            double t = Math.Sqrt(-2 * Math.Log((1 - level) / 2));
            return t - (2.515517 + 0.802853 * t + 0.010328 * t * t) / (1 + 1.432788 * t + 0.189269 * t * t + 0.001308 * t * t * t);
        }

        /// <summary>
        /// Efficiency-corrected RQ (Pfaffl): (1 + Et)^(refTargetCt - targetCt) / (1 + Ec)^(refControlCt - controlCt),
        /// efficiencies as fractions (1 is 100 %, which gives 2^-ΔΔCt).
        /// </summary>
        public static double RqWithEfficiency(double targetCt, double controlCt, double refTargetCt, double refControlCt, double targetEfficiency, double controlEfficiency)
        {
            return Math.Pow(1 + targetEfficiency, refTargetCt - targetCt) / Math.Pow(1 + controlEfficiency, refControlCt - controlCt);
        }
    }
}
