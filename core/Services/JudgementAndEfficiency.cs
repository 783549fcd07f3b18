using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Core;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>The program-wide positive/negative rule that assays with Judgement Default follow.</summary>
    public static class NegativeJudgementHelper
    {
        /// <summary>
        /// The rule the default negative judgement window keeps in the user settings
        /// (negative_judgement.judgement, .reference_ct, .reference_concentration); Ct without a
        /// reference when none is kept.
        /// </summary>
        public static NegativeJudgementSetting GetDefaultSetting()
        {
            Func<string, double?> number = key =>
            {
                double value;
                return double.TryParse(AppHelper.UserConfig.GetValue("negative_judgement." + key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
            };
            return new NegativeJudgementSetting
            {
                Judgement = AppHelper.UserConfig.GetValue("negative_judgement.judgement") == NegativeJudgementTargets.Concentration.ToString()
                    ? NegativeJudgementTargets.Concentration : NegativeJudgementTargets.Ct,
                ReferenceCt = number("reference_ct"),
                ReferenceConcentration = number("reference_concentration"),
            };
        }
    }

    /// <summary>The amplification efficiency of one well and 0-based channel (1 is 100 %).</summary>
    public class WellEfficiency
    {
        public int WellIndex { get; set; }
        public int ChannelIndex { get; set; }
        public double Efficiency { get; set; }
    }

    public static class AmplificationEfficiencyHelper
    {
        public const string FileName = "efficiency.json";

        /// <summary>
        /// Saves the efficiency of each analysed curve with a Ct to efficiency.json in the
        /// instrument's folder (serial number) of the config folder.
        /// </summary>
        public static void Save(Experiment exp)
        {
            var list = new List<WellEfficiency>();
            foreach (var curve in exp.Analysis.CtData.Intensities)
            {
                var wc = exp.Analysis.Result.GetWcResult(curve.WellIndex, curve.ChannelIndex);
                double e = wc == null ? double.NaN : GetEfficiency(curve.Values, wc.Ct);
                if (!double.IsNaN(e))
                {
                    list.Add(new WellEfficiency { WellIndex = curve.WellIndex, ChannelIndex = curve.ChannelIndex, Efficiency = e });
                }
            }
            AppHelper.ConfigFile.GetFile<List<WellEfficiency>>(FileHelper.AsFileName(exp.RunInfo.SerialNo), FileName).Save(list);
        }

        /// <summary>
        /// Efficiency in the exponential phase: 10^slope - 1, the slope of log10 of the
        /// baseline-subtracted curve over the four cycles around the Ct; NaN without a Ct or with a
        /// value not above 0 there.
        /// </summary>
        internal static double GetEfficiency(double[] curve, double ct)
        {
            int first = (int)ct - 2;
            if (!(ct > 0) || first < 0 || first + 4 > curve.Length || curve.Skip(first).Take(4).Any(v => v <= 0))
            {
                return double.NaN;
            }
            double slope, intercept, r2;
            NumericsMethods.LinearFit(Enumerable.Range(first, 4).Select(i => (double)i).ToList(),
                curve.Skip(first).Take(4).Select(Math.Log10).ToList(), out slope, out intercept, out r2);
            return Math.Pow(10, slope) - 1;
        }
    }
}
