using System;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Core;
using PellaRa.BridaRa.HRMSharp;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>High resolution melt: normalised, aligned and difference curves and genotype groups.</summary>
    public static class HrmAnalyzer
    {
        /// <summary>Largest temperature shift (°C) the alignment applies to a curve.</summary>
        public const double AlignTolerance = 0.3;

        /// <summary>Groups lie within this RMS distance (normalised %) of each other.</summary>
        public const double GroupDistance = 3;

        /// <summary>A well melts when its fall is at least this share of the assay's largest.</summary>
        public const double MinMeltRatio = 0.1;

        /// <summary>The genotypes of the groups in turn, the reference well's group first.</summary>
        private static readonly SnpGenotype[] GroupGenotypes = { SnpGenotype.纯合突变型1, SnpGenotype.纯合突变型2, SnpGenotype.杂合突变型 };

        /// <summary>Melt analysis, then the HRM curves and groups.</summary>
        public static void Analyze(Experiment exp)
        {
            MeltAnalyzer.Analyze(exp);
            ExcuteForPrePostMeltRegionChanged(exp);
        }

        /// <summary>
        /// Rebuilds the HRM result from the melt result. Per assay, the curves are normalised
        /// between its pre- and post-melt regions (found anew while the setting's Used is set) and
        /// kept from the pre-melt start to the post-melt stop, aligned, and less the reference well's
        /// curve when the reference well holds the assay. The wells that melt are grouped; the
        /// reference well's group, else the first, is homozygote 1, the next ones homozygote 2 and
        /// heterozygote, any further ones undetermined; NTC wells are NTC, and omitted wells and the
        /// wells that do not melt undetermined, all left out of the groups.
        /// </summary>
        public static void ExcuteForPrePostMeltRegionChanged(Experiment exp)
        {
            var hrmSetting = exp.Analysis.Setting.HRMSetting;
            var result = new HRMResult();
            foreach (var melt in exp.Analysis.Result.MeltResult.AssayResults)
            {
                var assay = exp.Detector_Collection.Where(d => d.Name == melt.DetectorName)
                    .SelectMany(d => d.Assays).FirstOrDefault(a => a.ChannelIndex == melt.ChannelIndex);
                if (assay == null || melt.WcResults.Count == 0)
                    continue;
                var temps = MeltAnalyzer.GetTemps(melt.WcResults[0]);
                var setting = GetSetting(exp, melt, assay, temps);
                var keep = temps.Select((t, i) => i).Where(i => temps[i] >= setting.PreMeltStart && temps[i] <= setting.PostMeltStop).ToArray();
                var hrmTemps = keep.Select(i => temps[i]).ToArray();
                var wcs = melt.WcResults;
                var normalized = wcs.Select(w => HrmAlg.Normalize(temps, w.Intensities, setting.PreMeltStart, setting.PreMeltStop,
                    setting.PostMeltStart, setting.PostMeltStop)).Select(c => keep.Select(i => c[i]).ToArray()).ToList();
                var aligned = HrmAlg.Align(hrmTemps, normalized, AlignTolerance);
                int reference = wcs.FindIndex(w => w.WellIndex == hrmSetting.ReferenceWellIndex);

                var wells = wcs.Select(w => exp.Plate.Wells[w.WellIndex]).ToList();
                var falls = wcs.Select((w, k) => wells[k].Omit ? double.NaN : Mean(temps, w.Intensities, setting.PreMeltStart, setting.PreMeltStop)
                    - Mean(temps, w.Intensities, setting.PostMeltStart, setting.PostMeltStop)).ToList();
                double largest = falls.Where(f => !double.IsNaN(f)).DefaultIfEmpty(0).Max();
                var genotypes = wcs.Select((w, k) => IsNtc(wells[k], assay) ? SnpGenotype.NTC
                    : !(falls[k] >= MinMeltRatio * largest) ? SnpGenotype.无效结果 : (SnpGenotype?)null).ToArray();
                var grouped = Enumerable.Range(0, wcs.Count).Where(k => genotypes[k] == null).ToList();
                if (grouped.Count > 0)
                {
                    var groups = HrmAlg.Group(grouped.Select(k => aligned[k]).ToList(), GroupDistance, 0);
                    int first = groups[Math.Max(0, grouped.IndexOf(reference))];
                    for (int g = 0; g < grouped.Count; g++)
                    {
                        int order = groups[g] == first ? 0 : groups[g] < first ? groups[g] + 1 : groups[g];
                        genotypes[grouped[g]] = order < GroupGenotypes.Length ? GroupGenotypes[order] : SnpGenotype.无效结果;
                    }
                }

                var assayResult = new HRMAssayResult { DetectorName = melt.DetectorName, ChannelIndex = melt.ChannelIndex };
                for (int k = 0; k < wcs.Count; k++)
                {
                    assayResult.HRMWcResults.Add(new HRMWcResult
                    {
                        WellIndex = wcs[k].WellIndex,
                        ChannelIndex = wcs[k].ChannelIndex,
                        Genotype = genotypes[k].Value,
                        TempData = hrmTemps,
                        AlignedData = aligned[k],
                        DifferenceData = reference < 0 ? null : HrmAlg.Difference(aligned[k], aligned[reference]),
                    });
                }
                result.AssayResults.Add(assayResult);
            }
            exp.Analysis.Result.HRMResult = result;
        }

        /// <summary>The assay's HRM setting, added when missing; while Used is set its regions are found from the curves.</summary>
        private static HRMAssayAnalysisSetting GetSetting(Experiment exp, MeltAssayResult melt, Assay assay, double[] temps)
        {
            var settings = exp.Analysis.Setting.HRMSetting.HRMAssaySettings;
            var setting = settings.FirstOrDefault(s => s.DetectorName == melt.DetectorName && s.ChannelIndex == melt.ChannelIndex);
            if (setting == null)
            {
                setting = new HRMAssayAnalysisSetting { DetectorName = melt.DetectorName, ChannelIndex = melt.ChannelIndex, AssayName = assay.Name, Assay = assay, Used = true };
                settings.Add(setting);
            }
            if (setting.Used)
            {
                var mean = temps.Select((t, i) => melt.WcResults.Average(w => w.Derivatives[i])).ToArray();
                var regions = HrmRegions.Find(temps, mean);
                setting.PreMeltStart = regions[0];
                setting.PreMeltStop = regions[1];
                setting.PostMeltStart = regions[2];
                setting.PostMeltStop = regions[3];
            }
            return setting;
        }

        private static bool IsNtc(Well well, Assay assay)
        {
            var task = well.FindAssayTask(assay);
            return task != null && task.TaskType == AssayTaskType.NTC;
        }

        private static double Mean(double[] temps, double[] values, double from, double to)
        {
            return NumericsMethods.Mean(values.Where((v, i) => temps[i] >= from && temps[i] <= to));
        }
    }
}
