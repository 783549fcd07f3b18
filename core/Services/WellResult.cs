using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// The analysed result of one target (assay) in one well, as the exports, the sample-result
    /// database and the inspection summary write it. Missing values are null.
    /// </summary>
    internal class WellResult
    {
        public Well Well { get; set; }
        public string SampleId { get; set; }
        public string SampleName { get; set; }
        public string Target { get; set; }
        public Assay Assay { get; set; }
        public AssayTaskType Task { get; set; }
        public double? Ct { get; set; }
        public double? Quantity { get; set; }
        public double? Tm { get; set; }

        /// <summary>The genotype (SNP, HRM) or the positive/negative conclusion; null when there is none.</summary>
        public string Call { get; set; }

        /// <summary>Null when the well has no judged result.</summary>
        public bool? IsPositive { get; set; }

        /// <summary>
        /// One result per assay placed in each of the given wells that is not omitted (all wells
        /// of the plate when wells is null).
        /// </summary>
        public static List<WellResult> Of(Experiment exp, IEnumerable<Well> wells = null)
        {
            var result = exp.Analysis.Result;
            var rows = new List<WellResult>();
            foreach (var well in (wells ?? exp.Plate.Wells).Where(w => !w.Omit))
            {
                var sample = exp.Sample_Collection.FirstOrDefault(s => s.SampleId != null && s.SampleId == well.SampleId);
                foreach (var task in well.Tasks)
                {
                    foreach (var assayTask in task.AssayTasks.Where(t => t.Assay != null))
                    {
                        int channel = assayTask.ChannelIndex;
                        var wc = result.GetWcResult(well.WellIndex, channel);
                        var row = new WellResult
                        {
                            Well = well,
                            SampleId = well.SampleId,
                            SampleName = sample?.Get(KnownColumns.SampleName),
                            Target = task.DetectorName,
                            Assay = assayTask.Assay,
                            Task = assayTask.TaskType,
                            Ct = Positive(wc?.Ct),
                            Quantity = Positive(wc?.Concentration),
                            Tm = PeakTemp(result.MeltResult.AssayResults.Find(task.DetectorName, channel), well.WellIndex),
                        };
                        var snp = result.SnpResult.WdResults.FirstOrDefault(r => r.WellIndex == well.WellIndex && r.DetectorName == task.DetectorName);
                        var hrm = result.HRMResult.AssayResults.FirstOrDefault(r => r.DetectorName == task.DetectorName && r.ChannelIndex == channel)
                            ?.HRMWcResults.FirstOrDefault(r => r.WellIndex == well.WellIndex);
                        if (snp != null || hrm != null)
                        {
                            row.Call = (snp != null ? snp.Genotype : hrm.Genotype).GetEnumText();
                        }
                        else if (wc != null)
                        {
                            row.IsPositive = Judge(exp, assayTask.Assay, wc);
                            if (row.IsPositive.HasValue)
                            {
                                row.Call = I18nHelper.GetMessage(row.IsPositive.Value ? "AqResultConclusion.Positive" : "AqResultConclusion.Negative");
                            }
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// The negative judgement of the assay, or of the experiment's default when the assay
        /// keeps Default: positive when 1 &lt; Ct &lt; the reference Ct, or when the quantity is
        /// above the reference quantity. An experiment without a rule of its own takes the program's
        /// default (Report › Default negative judgement). Null without a reference value.
        /// </summary>
        private static bool? Judge(Experiment exp, Assay assay, CtWcResult wc)
        {
            var rule = assay.Judgement;
            double? referenceCt = assay.ReferenceCt, referenceConcentration = assay.ReferenceConcentration;
            if (rule == NegativeJudgementTargets.Default)
            {
                var setting = exp.AnalysisSetting2.DefaultNegativeJudgementSetting ?? NegativeJudgementHelper.GetDefaultSetting();
                rule = setting.Judgement;
                referenceCt = setting.ReferenceCt;
                referenceConcentration = setting.ReferenceConcentration;
            }
            if (rule == NegativeJudgementTargets.Ct)
            {
                return referenceCt.HasValue ? wc.Ct > 1 && wc.Ct < referenceCt.Value : (bool?)null;
            }
            return referenceConcentration.HasValue ? wc.Concentration > referenceConcentration.Value : (bool?)null;
        }

        private static double? PeakTemp(MeltAssayResult melt, int wellIndex)
        {
            var curve = melt?.WcResults.FirstOrDefault(r => r.WellIndex == wellIndex);
            return curve != null && curve.ValidPeakCount > 0 ? curve.Peaks[0].Temp : (double?)null;
        }

        private static double? Positive(double? value)
        {
            return value.HasValue && value.Value > 0 && !double.IsNaN(value.Value) ? value : null;
        }
    }
}
