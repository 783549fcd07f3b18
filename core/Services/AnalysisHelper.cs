using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Core;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    public static class AnalysisHelper
    {
        /// <summary>
        /// Gives every assay of the experiment its Ct, melt and HRM settings and drops those of
        /// assays that are gone; a new Ct setting takes the template's values for the assay, else
        /// an automatic threshold and baseline. Unless every chosen Ct stage is a cycling stage it
        /// picks the first cycling stage, and with no valid melt stage the first melt stage with scans.
        /// Any change marks an experiment with data for analysis again.
        /// </summary>
        public static void PrepareAnalysisSetting(Experiment exp)
        {
            var setting = exp.Analysis.Setting;
            var assays = exp.Detector_Collection.SelectMany(d => d.Assays).ToList();
            bool changed = Sync(setting.CtSetting.AssaySettings, assays, a => NewCtSetting(exp, a))
                | Sync(setting.MeltSetting.AssaySettings, assays, a => new MeltAssayAnalysisSetting())
                | Sync(setting.HRMSetting.HRMAssaySettings, assays, a => new HRMAssayAnalysisSetting { Used = true });

            var stages = exp.Run_Program.Stages;
            var usedStages = setting.CtSetting.UsedStages ?? new int[0];
            if (usedStages.Length == 0 || usedStages.Any(i => i < 0 || i >= stages.Count || !IsCycling(stages[i])))
            {
                int stage = stages.FindIndex(IsCycling);
                var used = stage < 0 ? new int[0] : new[] { stage };
                changed |= !used.SequenceEqual(usedStages);
                setting.CtSetting.UsedStages = used;
            }
            int melt = setting.MeltSetting.UsedStageIndex;
            if (melt < 0 || melt >= stages.Count || stages[melt].StageType != RunStageType.MeltCurve)
            {
                var found = (short)stages.FindIndex(s => s.StageType == RunStageType.MeltCurve && s.ScanCount > 0);
                changed |= found != melt;
                setting.MeltSetting.UsedStageIndex = found;
            }
            if (changed && exp.HasResult())
            {
                exp.Analysis.IsNeedAnalyzeAgain = true;
            }
        }

        /// <summary>A stage analysed for Ct: a normal stage of more than one cycle with scans.</summary>
        internal static bool IsCycling(RunStage stage)
        {
            return stage.StageType == RunStageType.Normal && stage.CycleCount > 1 && stage.ScanCount > 0;
        }

        private static CtAssayAnalysisSetting NewCtSetting(Experiment exp, Assay assay)
        {
            var template = exp.TemplateSetting.AssaySettings.FirstOrDefault(t => Names(t, assay));
            return template == null
                ? new CtAssayAnalysisSetting
                {
                    AutomaticThreshold = true,
                    AutomaticBaseline = true,
                    BaselineStart = AmplificationAlg.DefaultBaselineStart,
                    BaselineEnd = AmplificationAlg.DefaultBaselineEnd,
                }
                : new CtAssayAnalysisSetting
                {
                    Threshold = template.Threshold,
                    AutomaticThreshold = template.AutomaticThreshold,
                    AutomaticBaseline = template.AutomaticBaseline,
                    BaselineStart = template.BaselineStart,
                    BaselineEnd = template.BaselineEnd,
                };
        }

        /// <summary>One setting per assay, in the assays' order; true when anything changed.</summary>
        private static bool Sync<T>(List<T> settings, List<Assay> assays, Func<Assay, T> create) where T : AssayAnalysisSetting
        {
            bool changed = false;
            var kept = new List<T>();
            foreach (var assay in assays)
            {
                var s = settings.FirstOrDefault(x => x.Assay == assay) ?? settings.FirstOrDefault(x => Names(x, assay));
                if (s == null || !Names(s, assay))
                {
                    changed = true;
                    s = s ?? create(assay);
                    s.DetectorName = assay.Detector?.Name;
                    s.ChannelIndex = assay.ChannelIndex;
                    s.AssayName = assay.Name;
                }
                s.Assay = assay;
                kept.Add(s);
            }
            changed |= kept.Count != settings.Count;
            settings.Clear();
            settings.AddRange(kept);
            return changed;
        }

        private static bool Names(AssayAnalysisSetting s, Assay assay)
        {
            return s.DetectorName == assay.Detector?.Name && s.ChannelIndex == assay.ChannelIndex && s.AssayName == assay.Name;
        }
    }
}
