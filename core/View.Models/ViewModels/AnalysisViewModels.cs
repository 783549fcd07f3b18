using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>
    /// Whether the analysis settings and the plate still match the last analysis. PlateVersion
    /// counts plate edits; a pending change is kept in the experiment's IsNeedAnalyzeAgain.
    /// </summary>
    public class AnalysisSettingInfoModel
    {
        private readonly Experiment experiment;
        private int analyzedPlateVersion;

        public AnalysisSettingInfoModel(Experiment experiment)
        {
            this.experiment = experiment;
        }

        /// <summary>Raised by FireSettingChanged: the analysis should run again.</summary>
        public event EventHandler SettingChanged;

        public int PlateVersion { get; private set; }

        /// <summary>The plate changed since the given PlateVersion; -1 compares with the last analysis.</summary>
        public bool IsPlateSettingChanged(int plateVersion)
        {
            return PlateVersion != (plateVersion == -1 ? analyzedPlateVersion : plateVersion);
        }

        /// <summary>Settings or plate changed since the last analysis.</summary>
        public bool IsSettingChanged()
        {
            return experiment.Analysis.IsNeedAnalyzeAgain || IsPlateSettingChanged(-1);
        }

        public void FireSettingChanged()
        {
            experiment.Analysis.IsNeedAnalyzeAgain = true;
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Counts a plate edit (targets, tasks, quantities, samples, omitted wells).</summary>
        public void PlateChanged()
        {
            PlateVersion++;
        }

        /// <summary>An analysis has run on the current settings and plate.</summary>
        public void AcceptAnalysis()
        {
            experiment.Analysis.IsNeedAnalyzeAgain = false;
            analyzedPlateVersion = PlateVersion;
        }
    }

    /// <summary>A gene study document's data: renaming the study raises StudyName.</summary>
    public class GeneStudyInfoViewModel : ViewModelBase
    {
        public GeneStudyInfoViewModel(GeneStudyInfo studyInfo)
        {
            StudyInfo = studyInfo;
        }

        public GeneStudyInfo StudyInfo { get; private set; }

        public string StudyName
        {
            get { return StudyInfo.Name; }
            set
            {
                StudyInfo.Name = value;
                OnPropertyChanged(nameof(StudyName));
            }
        }

        /// <summary>Set when experiments were added or removed since the RQ result was last shown.</summary>
        public bool IsStudyExperimentChanged { get; set; }
    }

    /// <summary>A QC rule with its value and switch (written to the rule) and its latest results.</summary>
    public class QcRuleViewModel : ViewModelBase
    {
        public QcRuleViewModel(QcRule rule)
        {
            Rule = rule;
        }

        public QcRule Rule { get; private set; }

        public double Value
        {
            get { return Rule.Value; }
            set { Rule.Value = value; OnPropertyChanged(nameof(Value)); }
        }

        public bool IsUsed
        {
            get { return Rule.IsUsed; }
            set { Rule.IsUsed = value; OnPropertyChanged(nameof(IsUsed)); }
        }

        public IEnumerable<QcRuleResult> QcResults { get; private set; }

        /// <summary>The results as the grid shows them.</summary>
        public string QcResultText { get; private set; }

        public void SetResults(IEnumerable<QcRuleResult> results, string text)
        {
            QcResults = results;
            QcResultText = text;
            OnPropertyChanged(nameof(QcResults));
            OnPropertyChanged(nameof(QcResultText));
        }
    }

    /// <summary>One row of the RQ table: a target in a sample.</summary>
    public class RqAnalysisResultTableViewModel
    {
        public RqAnalysisResultTableViewModel(RqSdResult result)
        {
            Result = result;
        }

        public RqSdResult Result { get; private set; }
        public string DetectorName => Result.DetectorName;
        public string SampleId => Result.SampleId;
        public double CtMean => Result.CtMean;
        public double DeltaCt => Result.DeltaCt;
        public double DeltaDeltaCt => Result.DeltaDeltaCt;
        public double Rq => Result.Rq;
        public double RqMin => Result.RqMin;
        public double RqMax => Result.RqMax;
    }

    /// <summary>The RQ result of an experiment or of a gene study: its table rows, and the samples and targets the bars group by.</summary>
    public class RqResultViewModel
    {
        public RqResultViewModel(Experiment experiment) : this(experiment.Analysis.Result.RqResult)
        {
        }

        public RqResultViewModel(GeneStudyInfo studyInfo) : this(studyInfo.RqResult)
        {
        }

        private RqResultViewModel(RqResult result)
        {
            Items = (result?.SdResults ?? new List<RqSdResult>()).Select(r => new RqAnalysisResultTableViewModel(r)).ToList();
        }

        public List<RqAnalysisResultTableViewModel> Items { get; private set; }
        public List<string> SampleIds => Items.Select(i => i.SampleId).Distinct().ToList();
        public List<string> DetectorNames => Items.Select(i => i.DetectorName).Distinct().ToList();
    }

    /// <summary>One imported standard of the standard list: its known concentration and the texts the analysis fills.</summary>
    public class StdWellInfoViewModel : ViewModelBase
    {
        public StdWellInfoViewModel(ImportedStdCurveItem curve, ImportedStdCurveUsedAssay usedAssay, Assay assay)
        {
            Curve = curve;
            UsedAssay = usedAssay;
            Assay = assay;
        }

        public ImportedStdCurveItem Curve { get; private set; }
        public ImportedStdCurveUsedAssay UsedAssay { get; private set; }
        public Assay Assay { get; private set; }
        public string Concentration => ConcentrationHelper.Format(Curve.Concentration);

        /// <summary>The extra well index the analysis gives the standard (GetWellCount() and up).</summary>
        public int WellIndex { get; set; }
        public string Index { get; set; }
        public string Ct { get; set; }
        public string CalQuantity { get; set; }
        public string CtMean { get; set; }
        public string CtSD { get; set; }
        public string ConcentrationMean { get; set; }
        public string ConcentrationSD { get; set; }
    }
}
