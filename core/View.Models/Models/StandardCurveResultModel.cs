/*
 * Wraps a standard curve result and its assay as the display strings of one result row: a target
 * label built from the detector name and dye, and slope, intercept, R² and efficiency formatted
 * into localized messages.
 */
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.Models.Models.Graph
{
    /// <summary>The values of a standard curve as its result row shows them (efficiency in per cent).</summary>
    public class StandardCurveResultModel
    {
        public StandardCurveResultModel(StandardCurveResult result, Assay assay)
        {
            Result = result;
            Assay = assay;
        }

        public StandardCurveResult Result { get; private set; }
        public Assay Assay { get; private set; }

        public string Target => Assay.Detector?.Name + "-" + Assay.DyeName;
        public string Slope => I18nHelper.GetMessage("StandardCurve.SlopeA", Result.Slop.ToString("0.000"));
        public string Intercept => I18nHelper.GetMessage("StandardCurve.InterceptA", Result.Intercept.ToString("0.000"));
        public string R2 => I18nHelper.GetMessage("StandardCurve.R2A", Result.R2.ToString("0.0000"));
        /// <summary>
        /// Efficiency is scaled by 100 and shown with one decimal, so 0.987 is shown as 98.7.
        /// </summary>
        public string Efficiency => I18nHelper.GetMessage("StandardCurve.EfficiencyA", (Result.Efficiency * 100).ToString("0.0"));
    }
}
