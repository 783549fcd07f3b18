/*
 * Copies an experiment's analysis settings into editable lists and rows, checks them, and writes
 * them back. The constructor first lets AnalysisHelper fill in every assay's settings. It then
 * builds stage choices only for stages that have scans, splitting normal stages (Ct) from
 * melt-curve stages. Each CtAssayRow holds copies of one assay's values until Apply.
 * AnalysisSetting_W calls Validate and calls Apply only when Validate returns null, because Apply
 * itself checks nothing and writes straight into the experiment's setting objects.
 */
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// A copy of an experiment's analysis settings for AnalysisSetting_W to edit: the stages whose scans are
    /// the amplification curves, the melt stage, and per assay the baseline (automatic or its cycles) and the
    /// threshold (automatic or its value); for a relative quantification experiment the endogenous
    /// controls and the reference sample. Apply writes the copy back.
    /// </summary>
    public class AnalysisSettingEditor
    {
        /// <summary>
        /// The experiment's own setting object; Apply writes into it rather than into a copy.
        /// </summary>
        private readonly AnalysisSetting setting;

        /// <summary>First gives every assay its settings (AnalysisHelper.PrepareAnalysisSetting).</summary>
        public AnalysisSettingEditor(Experiment exp)
        {
            AnalysisHelper.PrepareAnalysisSetting(exp);
            setting = exp.Analysis.Setting;
            var stages = exp.Run_Program.Stages;
            // Zero-based positions in Run_Program.Stages of the stages with at least one scan;
            // stages without scans appear in neither list.
            var indexes = Enumerable.Range(0, stages.Count).Where(i => stages[i].ScanCount > 0).ToList();
            // A Ct stage starts checked when its index is already in UsedStages. Melt stages get
            // no IsUsed flag because only one of them is chosen, through MeltStage.
            CtStages = indexes.Where(i => stages[i].StageType == RunStageType.Normal)
                .Select(i => new StageChoice(i) { IsUsed = setting.CtSetting.UsedStages.Contains(i) }).ToList();
            MeltStages = indexes.Where(i => stages[i].StageType == RunStageType.MeltCurve).Select(i => new StageChoice(i)).ToList();
            // Null when the stored index matches no offered melt stage, for example -1 or a stage
            // that has no scans; Apply then stores -1.
            MeltStage = MeltStages.FirstOrDefault(s => s.Index == setting.MeltSetting.UsedStageIndex);
            Assays = setting.CtSetting.AssaySettings.Select(a => new CtAssayRow(a)).ToList();
            IsRelative = exp.Experiment_Property.ExperimentType == ExperimentType.RELATIVE;
            RqTargets = GeneStudyAnalyzer.GetTargetNames(new[] { exp });
            RqSamples = GeneStudyAnalyzer.GetSampleIds(new[] { exp });
            // Stored controls whose target is no longer among the experiment's targets are dropped
            // here, so Apply does not keep them.
            RqControls = setting.RqSetting.EndogenousControlDetectors.Where(RqTargets.Contains).ToList();
            RqReferenceSample = setting.RqSetting.ReferenceSampleId;
        }

        public List<StageChoice> CtStages { get; private set; }

        public List<StageChoice> MeltStages { get; private set; }

        /// <summary>Null: no melt analysis.</summary>
        public StageChoice MeltStage { get; set; }

        public List<CtAssayRow> Assays { get; private set; }

        public bool IsRelative { get; private set; }

        /// <summary>The targets offered as endogenous controls and the samples offered as the reference.</summary>
        public List<string> RqTargets { get; private set; }
        public List<string> RqSamples { get; private set; }

        public List<string> RqControls { get; set; }
        public string RqReferenceSample { get; set; }

        /// <summary>What is wrong with the edited values; null when they can be applied.</summary>
        public string Validate()
        {
            // Fails only when Ct stages are offered and none is checked; an experiment with no
            // scanned normal stage passes with an empty UsedStages.
            if (CtStages.Count > 0 && !CtStages.Any(s => s.IsUsed))
            {
                return I18nHelper.GetMessage("AnalysisSetting.NoCtStage");
            }
            foreach (var row in Assays)
            {
                // A manual baseline needs a start of at least 1 and an end strictly after the
                // start: 3–15 passes, while 3–3 and 0–10 fail. Rows with an automatic baseline are
                // not checked, but their cycle values are still written back.
                if (!row.AutomaticBaseline && (row.BaselineStart < 1 || row.BaselineEnd <= row.BaselineStart))
                {
                    return I18nHelper.GetMessage("AnalysisSetting.InvalidBaselineA", row.DetectorName);
                }
                // The negated comparison also rejects NaN, which a plain "Threshold <= 0" test
                // would let through.
                if (!row.AutomaticThreshold && !(row.Threshold > 0))
                {
                    return I18nHelper.GetMessage("AnalysisSetting.InvalidThresholdA", row.DetectorName);
                }
            }
            return null;
        }

        public void Apply()
        {
            setting.CtSetting.UsedStages = CtStages.Where(s => s.IsUsed).Select(s => s.Index).ToArray();
            // -1 stands for no melt analysis; the index is cast to short to fit UsedStageIndex.
            setting.MeltSetting.UsedStageIndex = (short)(MeltStage == null ? -1 : MeltStage.Index);
            foreach (var row in Assays)
            {
                row.Apply();
            }
            if (IsRelative)
            {
                // The stored object is replaced rather than edited, and ToList copies the controls
                // so later changes to RqControls do not reach it; a non-relative experiment keeps
                // its stored setting.
                setting.RqSetting = new RqAnalysisSetting { EndogenousControlDetectors = RqControls.ToList(), ReferenceSampleId = RqReferenceSample };
            }
        }
    }

    /// <summary>
    /// One offered stage, with its zero-based index and, for Ct stages, whether it is checked.
    /// ToString shows the index counting from 1, so index 0 appears as stage 1.
    /// </summary>
    public class StageChoice
    {
        public StageChoice(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }

        public bool IsUsed { get; set; }

        public override string ToString()
        {
            return I18nHelper.GetMessage("AnalysisSetting.StageA", Index + 1);
        }
    }

    /// <summary>
    /// Edits one assay's baseline and threshold on copied values, so grid edits reach the assay
    /// setting only when Apply runs. DetectorName and AssayName are read-only and serve for display
    /// and messages.
    /// </summary>
    public class CtAssayRow
    {
        private readonly CtAssayAnalysisSetting setting;

        public CtAssayRow(CtAssayAnalysisSetting setting)
        {
            this.setting = setting;
            DetectorName = setting.DetectorName;
            AssayName = setting.AssayName;
            AutomaticBaseline = setting.AutomaticBaseline;
            BaselineStart = setting.BaselineStart;
            BaselineEnd = setting.BaselineEnd;
            AutomaticThreshold = setting.AutomaticThreshold;
            Threshold = setting.Threshold;
        }

        public string DetectorName { get; private set; }
        public string AssayName { get; private set; }
        public bool AutomaticBaseline { get; set; }
        public int BaselineStart { get; set; }
        public int BaselineEnd { get; set; }
        public bool AutomaticThreshold { get; set; }
        public double Threshold { get; set; }

        /// <summary>
        /// AnalysisSettingEditor.Apply calls this for every row. It writes all five values, even
        /// those that the automatic flags make unused.
        /// </summary>
        internal void Apply()
        {
            setting.AutomaticBaseline = AutomaticBaseline;
            setting.BaselineStart = BaselineStart;
            setting.BaselineEnd = BaselineEnd;
            setting.AutomaticThreshold = AutomaticThreshold;
            setting.Threshold = Threshold;
        }
    }
}
