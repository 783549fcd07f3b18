using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Core;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>SNP genotyping: allelic discrimination of each well from its two allele channels.</summary>
    public static class SnpAnalyzer
    {
        /// <summary>A new target's Ct threshold of both alleles when the experiment's template sets none.</summary>
        public const double DefaultCtThreshold = 35;

        /// <summary>The genotype of each SnpCall value.</summary>
        private static readonly SnpGenotype[] CallGenotypes = { SnpGenotype.无效结果, SnpGenotype.纯合突变型1, SnpGenotype.纯合突变型2, SnpGenotype.杂合突变型 };

        /// <summary>Analyses again at another 1-based cycle (0: the last), which the setting keeps.</summary>
        public static void Analyze(Experiment exp, int cycle)
        {
            exp.Analysis.Setting.SnpSetting.Cycle = cycle;
            Analyze(exp);
        }

        /// <summary>
        /// Calls the results by hand (IsManual, kept by later analyses), or with null gives them
        /// back to the automatic call, which is made again.
        /// </summary>
        public static void SetCall(Experiment exp, IEnumerable<SnpWdResult> results, SnpGenotype? genotype)
        {
            foreach (var result in results.ToList())
            {
                result.IsManual = genotype.HasValue;
                result.Genotype = genotype ?? result.Genotype;
            }
            if (!genotype.HasValue)
            {
                Analyze(exp);
            }
        }

        /// <summary>
        /// Rebuilds the SNP result. For each target with two assays (allele 1 and allele 2) and
        /// each well that is not omitted and holds it, the two alleles' amplification curves
        /// (CtData when present, else the amplification stage's readings less an automatic
        /// baseline) up to SnpSetting.Cycle give the values: the Ct at each allele's threshold
        /// (the Ct setting's manual threshold, else the automatic one), or the fluorescence at that
        /// cycle; Data holds them, 0 for none. The call compares them with the target's X and Y
        /// thresholds; NTC wells are NTC; a manual genotype of the previous result is kept.
        /// </summary>
        public static void Analyze(Experiment exp)
        {
            var previous = exp.Analysis.Result.SnpResult.WdResults;
            var result = new SnpResult();
            var readings = GetAmplificationReadings(exp);
            int cycle = exp.Analysis.Setting.SnpSetting.Cycle;
            foreach (var detector in exp.Detector_Collection.Where(d => d.Assays.Count >= 2))
            {
                var wells = exp.Plate.Wells.Where(w => !w.Omit && w.Tasks.Any(t => t.DetectorName == detector.Name)).ToList();
                if (wells.Count == 0)
                    continue;
                var setting = GetSetting(exp, detector.Name);
                bool isCt = setting.DataKind == SnpAnalysisDataKind.CT;
                var values = detector.Assays.Take(2).Select(assay =>
                {
                    var curves = wells.Select(w => Cut(GetCurve(exp, readings, assay.ChannelIndex, w.WellIndex), cycle)).ToList();
                    if (!isCt)
                        return curves.Select(c => c == null ? double.NaN : c[c.Length - 1]).ToArray();
                    double threshold = GetCtThreshold(exp, assay, curves.Where(c => c != null).ToList());
                    return curves.Select(c => c == null ? double.NaN : AmplificationAlg.Ct(c, threshold)).ToArray();
                }).ToList();
                for (int i = 0; i < wells.Count; i++)
                {
                    var wd = new SnpWdResult { WellIndex = wells[i].WellIndex, DetectorName = detector.Name };
                    wd.Data = values.Select(v => double.IsNaN(v[i]) ? 0 : v[i]).ToArray();
                    var old = previous.FirstOrDefault(r => r.WellIndex == wd.WellIndex && r.DetectorName == wd.DetectorName);
                    if (old != null && old.IsManual)
                    {
                        wd.Genotype = old.Genotype;
                        wd.IsManual = true;
                    }
                    else if (wells[i].FindAssayTasks(t => t.TaskType == AssayTaskType.NTC && detector.Assays.Contains(t.Assay)).Any())
                        wd.Genotype = SnpGenotype.NTC;
                    else
                        wd.Genotype = CallGenotypes[(int)SnpAlg.Call(values[0][i], values[1][i], setting.XCtThreshold, setting.YCtThreshold, isCt)];
                    result.WdResults.Add(wd);
                }
            }
            exp.Analysis.Result.SnpResult = result;
        }

        /// <summary>The target's setting, added when missing with the template's thresholds or the default.</summary>
        private static SnpDetectorAnalysisSetting GetSetting(Experiment exp, string detectorName)
        {
            var settings = exp.Analysis.Setting.SnpSetting.DetectorSettings;
            var setting = settings.FirstOrDefault(s => s.DetectorName == detectorName);
            if (setting == null)
            {
                var template = exp.TemplateSetting;
                setting = new SnpDetectorAnalysisSetting
                {
                    DetectorName = detectorName,
                    XCtThreshold = template.XCtThreshold > 0 ? template.XCtThreshold : DefaultCtThreshold,
                    YCtThreshold = template.YCtThreshold > 0 ? template.YCtThreshold : DefaultCtThreshold,
                };
                settings.Add(setting);
            }
            return setting;
        }

        private static double GetCtThreshold(Experiment exp, Assay assay, List<double[]> curves)
        {
            var ct = exp.Analysis.Setting.CtSetting.AssaySettings.FirstOrDefault(s => s.Assay == assay && !s.AutomaticThreshold && s.Threshold > 0);
            return ct != null ? ct.Threshold : curves.Count == 0 ? double.NaN : AmplificationAlg.AutoThreshold(curves);
        }

        /// <summary>One reading per cycle of the first CtSetting.UsedStages stage, else of the program's first cycling stage that scans.</summary>
        private static List<RawFlrData> GetAmplificationReadings(Experiment exp)
        {
            var used = exp.Analysis.Setting.CtSetting.UsedStages;
            int stage = used.Length > 0 ? used[0] : exp.Run_Program.Stages.FindIndex(AnalysisHelper.IsCycling);
            return MeltAnalyzer.GetReadings(exp).Where(r => r.StageIndex == stage)
                .GroupBy(r => r.CycleIndex).OrderBy(g => g.Key).Select(g => g.Last()).ToList();
        }

        /// <summary>The analysed curve of CtData, else the baseline-subtracted readings; null when there is neither.</summary>
        private static double[] GetCurve(Experiment exp, List<RawFlrData> readings, int channel, int well)
        {
            var analysed = exp.Analysis.CtData.GetIntensities(channel, well);
            if (analysed != null)
                return analysed;
            if (readings.Count < 3 || channel >= readings[0].Intensities.Length)
                return null;
            var raw = readings.Select(r => r.Intensities[channel][well]).ToArray();
            int start, end;
            AmplificationAlg.AutoBaseline(raw, out start, out end);
            return AmplificationAlg.SubtractBaseline(raw, start, end);
        }

        private static double[] Cut(double[] curve, int cycle)
        {
            return curve == null || cycle <= 0 || cycle >= curve.Length ? curve : curve.Take(cycle).ToArray();
        }
    }
}
