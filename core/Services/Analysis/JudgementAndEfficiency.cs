using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Core;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services.ConfigStorage;

namespace PellaRa.BridaRa.Services
{
    /// <summary>The program-wide positive/negative rule that assays with Judgement Default follow.</summary>
    public static class NegativeJudgementHelper
    {
        public const double DefaultReferenceCt = 35;

        /// <summary>The saved default, else: positive when the Ct is below 35.</summary>
        public static NegativeJudgementSetting GetDefaultSetting()
        {
            var file = DefaultFile();
            return file.Exists() ? file.Load().Model
                : new NegativeJudgementSetting { Judgement = NegativeJudgementTargets.Ct, ReferenceCt = DefaultReferenceCt };
        }

        public static void SaveDefaultSetting(NegativeJudgementSetting setting)
        {
            DefaultFile().Save(setting);
        }

        private static ConfigFile<NegativeJudgementSetting> DefaultFile()
        {
            return AppHelper.ConfigFile.GetFile<NegativeJudgementSetting>("negativejudgement.json");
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
