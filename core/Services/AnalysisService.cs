using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Commons;
using PellaRa.BridaRa.Algorithms.Core;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Models.Analysis;

namespace PellaRa.BridaRa.Services
{
    public static class ServiceHelper
    {
        private static readonly IAnalysisService AnalysisService = new AnalysisService();

        public static IAnalysisService GetAnalysisService()
        {
            return AnalysisService;
        }
    }

    public interface IAnalysisService
    {
        /// <summary>Runs the analysis the experiment needs and stores its results in exp.Analysis.</summary>
        void Analyze(Experiment exp);

        /// <summary>The HRM curves again after a pre- or post-melt region moved.</summary>
        void ExcuteForPrePostMeltRegionChanged(Experiment exp);

        /// <summary>The melt peaks again after a peak threshold moved.</summary>
        void ExcuteForMeltThresholdChanged(Experiment exp);
    }

    /// <summary>
    /// The analysis: calibration, amplification curves and Ct per assay, standard curves and
    /// concentrations, the RQ table of relative quantification experiments, and the melt, HRM and
    /// SNP analyses.
    /// </summary>
    public class AnalysisService : IAnalysisService
    {
        /// <summary>
        /// Prepares the settings, stores the calibrated data (normal experiments), rebuilds CtData,
        /// the Ct results, standard curves and the RQ result, then the melt result (with the HRM
        /// result for the HRM types) and the SNP result of SNP experiments; clears
        /// IsNeedAnalyzeAgain and marks a finished run Analyzed.
        /// </summary>
        public void Analyze(Experiment exp)
        {
            AnalysisHelper.PrepareAnalysisSetting(exp);
            exp.CaliIntensities = ExperimentPurpose.IsNormalExperiment(exp) ? new CalibrationAlg().Calibrate(exp, CalibrationDataType.Empty) : null;
            var result = exp.Analysis.Result;
            result.WcResults = new List<CtWcResult>();
            result.ExWcResults = new List<CtWcResult>();
            result.StandardResults = new List<StandardCurveResult>();
            exp.Analysis.CtData = new CtData();
            AnalyzeCt(exp);
            AnalyzeStandardCurves(exp);
            result.RqResult = exp.Experiment_Property.ExperimentType == ExperimentType.RELATIVE
                ? RqAnalyzer.Analyze(new[] { exp }, exp.Analysis.Setting.RqSetting) : new RqResult();
            var type = exp.Experiment_Property.ExperimentType;
            if (type == ExperimentType.HRM || type == ExperimentType.HRM_TM)
            {
                HrmAnalyzer.Analyze(exp);
            }
            else
            {
                MeltAnalyzer.Analyze(exp);
            }
            if (type == ExperimentType.SNP)
            {
                SnpAnalyzer.Analyze(exp);
            }
            exp.Analysis.IsNeedAnalyzeAgain = false;
            if (exp.HasResult() && exp.RunState != RunStatus.RUNNING)
            {
                exp.RunState = RunStatus.Analyzed;
            }
        }

        public void ExcuteForPrePostMeltRegionChanged(Experiment exp)
        {
            HrmAnalyzer.ExcuteForPrePostMeltRegionChanged(exp);
        }

        public void ExcuteForMeltThresholdChanged(Experiment exp)
        {
            MeltAnalyzer.ExcuteForMeltThresholdChanged(exp);
        }

        /// <summary>
        /// Per assay: each well's curve less its baseline (CtData), the threshold (automatic ones
        /// are written back to the setting), and a Ct result for every plate well holding the
        /// assay (Ct 0: omitted, no data or never crosses), plus the imported standards when used.
        /// </summary>
        private static void AnalyzeCt(Experiment exp)
        {
            var curves = GetCycleCurves(exp);
            var analysis = exp.Analysis;
            var stdCurveSetting = analysis.Setting.StdCurveSetting;
            int wellCount = exp.GetWellCount();
            foreach (var setting in analysis.Setting.CtSetting.AssaySettings.Where(s => s.Assay != null))
            {
                var assay = setting.Assay;
                int ch = assay.ChannelIndex;
                var wells = new List<KeyValuePair<int, double[]>>();
                foreach (var well in exp.Plate.Wells.Where(w => w.FindAssayTask(assay) != null))
                {
                    var raw = curves(ch, well.WellIndex);
                    wells.Add(new KeyValuePair<int, double[]>(well.WellIndex, raw == null ? null : SubtractBaseline(raw, setting)));
                }
                var extra = new List<KeyValuePair<int, double[]>>();
                ImportedStdCurveItem item;
                ImportedStdCurveUsedAssay used;
                for (int i = 0; stdCurveSetting.IsUsedImportedSetting && stdCurveSetting.ImportedSetting.GetImportedStdCurveAndUsedAssay(i, out item, out used); i++)
                {
                    if (exp.GetAssay(wellCount + i, ch) == assay && item.Intensities != null && item.Intensities.Length >= 3)
                    {
                        extra.Add(new KeyValuePair<int, double[]>(wellCount + i, SubtractBaseline(item.Intensities, setting)));
                    }
                }
                var forThreshold = wells.Where(w => w.Value != null && !exp.Plate.Wells[w.Key].Omit).Select(w => w.Value).ToList();
                if (setting.AutomaticThreshold && forThreshold.Count > 0)
                {
                    setting.Threshold = AmplificationAlg.AutoThreshold(forThreshold);
                }
                AddResults(exp, wells, ch, setting.Threshold, analysis.Result.WcResults);
                AddResults(exp, extra, ch, setting.Threshold, analysis.Result.ExWcResults);
            }
        }

        private static void AddResults(Experiment exp, List<KeyValuePair<int, double[]>> curves, int ch, double threshold, List<CtWcResult> results)
        {
            foreach (var curve in curves)
            {
                double ct = double.NaN;
                if (curve.Value != null)
                {
                    exp.Analysis.CtData.Intensities.Add(new CtIntensity { ChannelIndex = ch, WellIndex = curve.Key, Values = curve.Value });
                    bool omitted = curve.Key < exp.GetWellCount() && exp.Plate.Wells[curve.Key].Omit;
                    ct = omitted ? double.NaN : AmplificationAlg.Ct(curve.Value, threshold);
                }
                results.Add(new CtWcResult { WellIndex = curve.Key, ChannelIndex = ch, Ct = double.IsNaN(ct) ? 0 : ct });
            }
        }

        private static double[] SubtractBaseline(double[] raw, CtAssayAnalysisSetting setting)
        {
            int start = setting.BaselineStart, end = setting.BaselineEnd;
            if (setting.AutomaticBaseline || start < 1 || end <= start || start >= raw.Length)
            {
                AmplificationAlg.AutoBaseline(raw, out start, out end);
            }
            return AmplificationAlg.SubtractBaseline(raw, start, end);
        }

        /// <summary>
        /// The amplification curve of a channel and well: the last scan of each cycle of the used
        /// stages, divided by the passive reference channel's reading when the experiment names
        /// one; null without the channel or with fewer than three cycles.
        /// </summary>
        private static Func<int, int, double[]> GetCycleCurves(Experiment exp)
        {
            var data = exp.CaliIntensities ?? exp.RawData;
            var scans = exp.Analysis.Setting.CtSetting.UsedStages
                .SelectMany(stage => data.Where(r => r.StageIndex == stage).GroupBy(r => r.CycleIndex).OrderBy(g => g.Key).Select(g => g.Last()))
                .ToList();
            var refDye = exp.Experiment_Property.PassiveReferenceDyeName;
            int refCh = string.IsNullOrEmpty(refDye) || refDye == "None" ? -1 : exp.Dye_Collection.GetChannelByDye(refDye) - 1;
            return (ch, well) =>
            {
                if (scans.Count < 3 || scans.Any(s => ch >= s.Intensities.Length || well >= s.Intensities[ch].Length))
                {
                    return null;
                }
                bool normalize = refCh >= 0 && refCh != ch && scans.All(s => refCh < s.Intensities.Length && s.Intensities[refCh][well] > 0);
                return scans.Select(s => normalize ? s.Intensities[ch][well] / s.Intensities[refCh][well] : s.Intensities[ch][well]).ToArray();
            };
        }

        /// <summary>
        /// Per assay, the standard curve through its imported standards when they are used, else
        /// through its plate standards (not omitted, with a known concentration); then the
        /// concentration of each of the assay's results with a Ct.
        /// </summary>
        private static void AnalyzeStandardCurves(Experiment exp)
        {
            var result = exp.Analysis.Result;
            var imported = exp.Analysis.Setting.StdCurveSetting.ImportedSetting;
            int wellCount = exp.GetWellCount();
            foreach (var assay in exp.Analysis.Setting.CtSetting.AssaySettings.Select(s => s.Assay).Where(a => a != null))
            {
                var standards = result.ExWcResults.Where(r => exp.GetAssay(r.WellIndex, r.ChannelIndex) == assay)
                    .Select(r => new KeyValuePair<CtWcResult, double>(r, imported.GetImportedStdCurve(r.WellIndex - wellCount).Concentration)).ToList();
                if (standards.Count == 0)
                {
                    standards = (from well in exp.Plate.Wells
                                 where !well.Omit
                                 let task = well.FindAssayTask(assay)
                                 where task != null && task.TaskType == AssayTaskType.Standard && task.KnownConcentration > 0
                                 let r = result.GetWcResult(well.WellIndex, assay.ChannelIndex)
                                 where r != null
                                 select new KeyValuePair<CtWcResult, double>(r, task.KnownConcentration)).ToList();
                }
                var cts = standards.Select(s => s.Key.Ct > 0 ? s.Key.Ct : double.NaN).ToList();
                double slope, intercept, r2;
                if (!QuantificationAlg.FitStandardCurve(cts, standards.Select(s => s.Value).ToList(), out slope, out intercept, out r2))
                {
                    continue;
                }
                result.StandardResults.Add(new StandardCurveResult
                {
                    DetectorName = assay.Detector?.Name,
                    ChannelIndex = assay.ChannelIndex,
                    AssayName = assay.Name,
                    Slop = slope,
                    Intercept = intercept,
                    R2 = r2,
                    Efficiency = QuantificationAlg.Efficiency(slope),
                    NumberOfValidStandard = cts.Count(c => !double.IsNaN(c)),
                });
                foreach (var r in exp.GetCtWcResults(assay).Where(r => r.Ct > 0))
                {
                    r.Concentration = QuantificationAlg.Quantity(r.Ct, slope, intercept);
                }
            }
        }
    }
}
