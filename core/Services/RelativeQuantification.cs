using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Core;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>Relative quantification by ΔΔCt over the unknown wells of one or more experiments.</summary>
    internal static class RqAnalyzer
    {
        /// <summary>
        /// One row per target that is not an endogenous control and per sample it was measured in
        /// (unknown wells, not omitted, with a sample ID; wells with the same sample are replicates
        /// across experiments too): the mean Ct, ΔCt against the mean of the controls' mean Cts,
        /// ΔΔCt against the reference sample (the first sample when none is set) and RQ = 2^-ΔΔCt
        /// with RqMin/RqMax at ±1 SD of the ΔCt. Values that cannot be computed are NaN.
        /// </summary>
        internal static RqResult Analyze(IEnumerable<Experiment> experiments, RqAnalysisSetting setting)
        {
            var cts = new List<Tuple<string, string, double>>();
            foreach (var exp in experiments)
            {
                foreach (var well in exp.Plate.Wells.Where(w => !w.Omit && !string.IsNullOrEmpty(w.SampleId)))
                {
                    foreach (var task in well.Tasks)
                    {
                        foreach (var at in task.AssayTasks.Where(t => t.TaskType == AssayTaskType.UnKnown && t.Assay != null))
                        {
                            var r = exp.Analysis.Result.GetWcResult(well.WellIndex, at.ChannelIndex);
                            cts.Add(Tuple.Create(task.DetectorName, well.SampleId, r != null && r.Ct > 0 ? r.Ct : double.NaN));
                        }
                    }
                }
            }
            var controls = setting?.EndogenousControlDetectors ?? new List<string>();
            var samples = cts.Select(c => c.Item2).Distinct().ToList();
            var reference = string.IsNullOrEmpty(setting?.ReferenceSampleId) ? samples.FirstOrDefault() : setting.ReferenceSampleId;
            Func<string, string, List<double>> ctsOf = (d, s) => cts.Where(c => c.Item1 == d && c.Item2 == s).Select(c => c.Item3).ToList();
            Func<string, string, double> deltaCt = (d, s) => QuantificationAlg.DeltaCt(NumericsMethods.Mean(ctsOf(d, s)), controls.Select(c => NumericsMethods.Mean(ctsOf(c, s))));
            var result = new RqResult();
            foreach (var detector in cts.Select(c => c.Item1).Distinct().Where(d => !controls.Contains(d)))
            {
                double refDelta = deltaCt(detector, reference);
                foreach (var sample in samples.Where(s => ctsOf(detector, s).Count > 0))
                {
                    var target = ctsOf(detector, sample);
                    var controlSds = controls.Select(c => ctsOf(c, sample)).Where(v => !double.IsNaN(NumericsMethods.Mean(v)))
                        .Select(v => NumericsMethods.StdDev(v)).Select(sd => double.IsNaN(sd) ? 0 : sd).ToList();
                    double controlSd = controlSds.Count == 0 ? 0 : Math.Sqrt(controlSds.Sum(sd => sd * sd)) / controlSds.Count;
                    double targetSd = NumericsMethods.StdDev(target);
                    double delta = deltaCt(detector, sample);
                    double rqMin, rqMax;
                    double rq = QuantificationAlg.Rq(delta, refDelta, QuantificationAlg.DeltaCtSd(double.IsNaN(targetSd) ? 0 : targetSd, controlSd), 1, out rqMin, out rqMax);
                    result.SdResults.Add(new RqSdResult
                    {
                        DetectorName = detector,
                        SampleId = sample,
                        CtMean = NumericsMethods.Mean(target),
                        DeltaCt = delta,
                        DeltaDeltaCt = delta - refDelta,
                        Rq = rq,
                        RqMin = rqMin,
                        RqMax = rqMax,
                    });
                }
            }
            return result;
        }
    }

    public static class GeneStudyAnalyzer
    {
        /// <summary>
        /// Relative quantification across the study's experiments into study.RqResult, with the
        /// study's RQ setting (a copy of the first experiment's when the study has none). An
        /// experiment without a current quantification result is analysed first.
        /// </summary>
        public static void Analyze(GeneStudyInfo study)
        {
            var experiments = Experiments(study).ToList();
            study.RqSetting = GetSetting(study);
            foreach (var exp in experiments.Where(e => e.Analysis.IsNeedAnalyzeAgain || !e.HasQuanResult()))
            {
                ServiceHelper.GetAnalysisService().Analyze(exp);
            }
            study.RqResult = RqAnalyzer.Analyze(experiments, study.RqSetting);
        }

        /// <summary>The study's RQ setting; when it has none, a copy of its first experiment's.</summary>
        public static RqAnalysisSetting GetSetting(GeneStudyInfo study)
        {
            if (study.RqSetting != null)
            {
                return study.RqSetting;
            }
            var first = Experiments(study).FirstOrDefault()?.Analysis.Setting.RqSetting;
            return new RqAnalysisSetting
            {
                EndogenousControlDetectors = new List<string>(first?.EndogenousControlDetectors ?? new List<string>()),
                ReferenceSampleId = first?.ReferenceSampleId,
            };
        }

        /// <summary>The targets of the experiments (a study's or one), in order of first appearance.</summary>
        public static List<string> GetTargetNames(IEnumerable<Experiment> experiments)
        {
            return experiments.Where(e => e != null).SelectMany(e => e.Detector_Collection).Select(d => d.Name).Distinct().ToList();
        }

        /// <summary>The sample IDs of the wells an RQ table is made of (unknown, not omitted), in order of first appearance.</summary>
        public static List<string> GetSampleIds(IEnumerable<Experiment> experiments)
        {
            return experiments.Where(e => e != null).SelectMany(e => e.Plate.Wells)
                .Where(w => !w.Omit && !string.IsNullOrEmpty(w.SampleId) && w.FindAssayTasks(t => t.TaskType == AssayTaskType.UnKnown).Any())
                .Select(w => w.SampleId).Distinct().ToList();
        }

        private static IEnumerable<Experiment> Experiments(GeneStudyInfo study)
        {
            return study.Experiments.Select(e => e.Experiment).Where(e => e != null);
        }
    }

    public static partial class GeneStudyHelper
    {
        /// <summary>
        /// Null when the experiment can join the study, else why not (the message key is
        /// GeneStudy.MergeExperErr.&lt;code&gt;): NotRelative, NoResult, Duplicate (the file is in
        /// the study), NoCommonTarget (no target shared with the study's first experiment).
        /// </summary>
        public static string CheckMergeExperiment(GeneStudyInfo study, Experiment exp, string filePath)
        {
            if (exp.Experiment_Property.ExperimentType != ExperimentType.RELATIVE)
            {
                return "NotRelative";
            }
            if (!exp.HasResult())
            {
                return "NoResult";
            }
            var path = Path.GetFullPath(filePath);
            if (study.Experiments.Any(e => e.FilePath != null && string.Equals(Path.GetFullPath(e.FilePath), path, StringComparison.OrdinalIgnoreCase)))
            {
                return "Duplicate";
            }
            var first = study.Experiments.Select(e => e.Experiment).FirstOrDefault(e => e != null);
            if (first != null && !first.Detector_Collection.Any(d => exp.Detector_Collection.Any(x => x.Name == d.Name)))
            {
                return "NoCommonTarget";
            }
            return null;
        }
    }
}
