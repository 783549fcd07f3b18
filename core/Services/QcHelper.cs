using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>The QC rules the program knows; a rule's text is the message "QC.Rule.&lt;RuleId&gt;" with its value.</summary>
    public static class KnownQcRules
    {
        /// <summary>An NTC well has a Ct (no value).</summary>
        public const string NtcAmplification = "NtcAmplification";

        /// <summary>A replicate group's Ct SD is above the value.</summary>
        public const string ReplicateCtSd = "ReplicateCtSd";

        /// <summary>The standard curve's R² is below the value; flags the assay's standards.</summary>
        public const string StandardCurveR2 = "StandardCurveR2";

        /// <summary>The efficiency differs from 100 % by more than the value (%); flags the assay's standards.</summary>
        public const string Efficiency = "Efficiency";

        /// <summary>A positive control has no Ct or a Ct above the value.</summary>
        public const string PositiveControlCt = "PositiveControlCt";

        /// <summary>Every known rule at its default value, in use.</summary>
        public static List<QcRule> CreateDefaultRules()
        {
            return new List<QcRule>
            {
                new QcRule { RuleId = NtcAmplification, IsUsed = true },
                new QcRule { RuleId = ReplicateCtSd, Value = 0.5, IsUsed = true },
                new QcRule { RuleId = StandardCurveR2, Value = 0.98, IsUsed = true },
                new QcRule { RuleId = Efficiency, Value = 10, IsUsed = true },
                new QcRule { RuleId = PositiveControlCt, Value = 35, IsUsed = true },
            };
        }

        public static string GetFullDescription(QcRule rule)
        {
            return I18nHelper.GetMessage("QC.Rule." + rule.RuleId, rule.Value);
        }

        public static bool CanEditValue(QcRule rule)
        {
            return rule.RuleId != NtcAmplification;
        }
    }

    public static class QcHelper
    {
        /// <summary>The experiment's QC rules, the known rules with their default values at first.</summary>
        public static QcSetting GetQcSetting(Experiment exp)
        {
            return exp.AnalysisSetting2.QcSetting ?? (exp.AnalysisSetting2.QcSetting = new QcSetting { Rules = KnownQcRules.CreateDefaultRules() });
        }

        /// <summary>The results of every rule in use.</summary>
        public static List<QcRuleResult> GetQcResults(Experiment exp, QcSetting setting)
        {
            return setting.Rules.Where(r => r.IsUsed).SelectMany(r => GetQcRuleResults(exp, setting, r)).ToList();
        }

        /// <summary>One result per assay with wells (not omitted) that break the rule, in well order.</summary>
        public static List<QcRuleResult> GetQcRuleResults(Experiment exp, QcSetting setting, QcRule rule)
        {
            var results = new List<QcRuleResult>();
            foreach (var assay in exp.Detector_Collection.SelectMany(d => d.Assays))
            {
                var wells = FailingWells(exp, assay, rule).Distinct().OrderBy(w => w).ToList();
                if (wells.Count > 0)
                {
                    results.Add(new QcRuleResult { RuleId = rule.RuleId, Assay = assay, Wells = wells });
                }
            }
            return results;
        }

        private static IEnumerable<int> FailingWells(Experiment exp, Assay assay, QcRule rule)
        {
            var result = exp.Analysis.Result;
            var tasks = (from well in exp.Plate.Wells
                         where !well.Omit
                         let task = well.FindAssayTask(assay)
                         let wc = result.GetWcResult(well.WellIndex, assay.ChannelIndex)
                         where task != null && wc != null
                         select new { task.TaskType, wc }).ToList();
            Func<AssayTaskType, Func<CtWcResult, bool>, IEnumerable<int>> wells = (type, fails) =>
                tasks.Where(t => t.TaskType == type && fails(t.wc)).Select(t => t.wc.WellIndex);
            var curve = result.StandardResults.FirstOrDefault(s => s.DetectorName == assay.Detector?.Name && s.ChannelIndex == assay.ChannelIndex && s.AssayName == assay.Name);
            switch (rule.RuleId)
            {
                case KnownQcRules.NtcAmplification:
                    return wells(AssayTaskType.NTC, wc => wc.Ct > 0);
                case KnownQcRules.ReplicateCtSd:
                    return tasks.Where(t => t.wc.Ct > 0 && exp.GetCtScResult(t.wc)?.CtSD > rule.Value).Select(t => t.wc.WellIndex);
                case KnownQcRules.StandardCurveR2:
                    return curve != null && curve.R2 < rule.Value ? wells(AssayTaskType.Standard, wc => true) : new int[0];
                case KnownQcRules.Efficiency:
                    return curve != null && Math.Abs(curve.Efficiency - 1) * 100 > rule.Value ? wells(AssayTaskType.Standard, wc => true) : new int[0];
                case KnownQcRules.PositiveControlCt:
                    return wells(AssayTaskType.PositiveControl, wc => wc.Ct <= 0 || wc.Ct > rule.Value);
                default:
                    return new int[0];
            }
        }
    }
}
