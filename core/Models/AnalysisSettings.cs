using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PellaRa.BridaRa.Models.Analysis;

namespace PellaRa.BridaRa.Models
{
    /// <summary>The type of Experiment.Analysis: settings, results and the analysed curves.</summary>
    public class AnalysisInfo
    {
        /// <summary>Set when data or corrections changed since the last analysis.</summary>
        public bool IsNeedAnalyzeAgain { get; set; }

        public AnalysisSetting Setting { get; set; } = new AnalysisSetting();
        public AnalysisResult Result { get; set; } = new AnalysisResult();
        private CtData ctData;

        /// <summary>Setting null clears it: it reads as empty curves until the next analysis.</summary>
        public CtData CtData
        {
            get { return ctData ?? (ctData = new CtData()); }
            set { ctData = value; }
        }
    }

    public class AnalysisSetting
    {
        public CtAnalysisSetting CtSetting { get; set; } = new CtAnalysisSetting();
        public MeltAnalysisSetting MeltSetting { get; set; } = new MeltAnalysisSetting();
        public SnpAnalysisSetting SnpSetting { get; set; } = new SnpAnalysisSetting();
        public StandardCurveSetting StdCurveSetting { get; set; } = new StandardCurveSetting();
        public HRMAnalysisSetting HRMSetting { get; set; } = new HRMAnalysisSetting();
        public RqAnalysisSetting RqSetting { get; set; } = new RqAnalysisSetting();
    }

    /// <summary>Names the assay a per-assay setting belongs to.</summary>
    public abstract class AssayAnalysisSetting
    {
        public string DetectorName { get; set; }
        public int ChannelIndex { get; set; }
        public string AssayName { get; set; }

        /// <summary>Serialized as a copy; Experiment.RestoreReferences puts the Detector_Collection's instance back.</summary>
        public Assay Assay { get; set; }
    }

    public class CtAnalysisSetting
    {
        /// <summary>Indexes of the run stages whose scans are the amplification curves.</summary>
        public int[] UsedStages { get; set; } = new int[0];

        public List<CtAssayAnalysisSetting> AssaySettings { get; set; } = new List<CtAssayAnalysisSetting>();
    }

    public class CtAssayAnalysisSetting : AssayAnalysisSetting
    {
        public double Threshold { get; set; }
        public bool AutomaticThreshold { get; set; }
        public bool AutomaticBaseline { get; set; }

        /// <summary>1-based first and last baseline cycle.</summary>
        public int BaselineStart { get; set; }
        public int BaselineEnd { get; set; }
    }

    public class MeltAnalysisSetting
    {
        /// <summary>Index of the run stage analysed as the melt curve.</summary>
        public short UsedStageIndex { get; set; } = -1;

        /// <summary>+1 or -1: the sign the derivative curves are shown with.</summary>
        public int DerivativeMethodKey { get; set; } = 1;

        public List<MeltAssayAnalysisSetting> AssaySettings { get; set; } = new List<MeltAssayAnalysisSetting>();
    }

    public class MeltAssayAnalysisSetting : AssayAnalysisSetting
    {
    }

    public class SnpAnalysisSetting
    {
        /// <summary>1-based cycle the calls are made at (endpoint fluorescence, or Ct from the cycles up to it); 0 is the last cycle.</summary>
        public int Cycle { get; set; }

        public List<SnpDetectorAnalysisSetting> DetectorSettings { get; set; } = new List<SnpDetectorAnalysisSetting>();
    }

    public class SnpDetectorAnalysisSetting
    {
        public string DetectorName { get; set; }
        public SnpAnalysisDataKind DataKind { get; set; }
        public double XCtThreshold { get; set; }
        public double YCtThreshold { get; set; }
    }

    public class StandardCurveSetting
    {
        /// <summary>True when standards come from curves imported from another experiment.</summary>
        public bool IsUsedImportedSetting { get; set; }

        public ImportedStdCurveSetting ImportedSetting { get; set; } = new ImportedStdCurveSetting();
    }

    /// <summary>
    /// Standard curves imported from another experiment. Each curve of each used assay becomes
    /// an extra well: extra well i has the well index GetWellCount() + i, counted over UsedAssays
    /// in order and over each assay's Curves in order.
    /// </summary>
    public class ImportedStdCurveSetting
    {
        public List<ImportedStdCurveAssay> Assays { get; set; } = new List<ImportedStdCurveAssay>();
        public List<ImportedStdCurveUsedAssay> UsedAssays { get; set; } = new List<ImportedStdCurveUsedAssay>();

        /// <summary>Cycles of the longest used curve; 0 when nothing is imported.</summary>
        public int GetSamplingCycleCount()
        {
            return ExtraWells().Select(x => x.Value.Intensities == null ? 0 : x.Value.Intensities.Length).DefaultIfEmpty(0).Max();
        }

        /// <summary>The imported assay a used assay maps to; null when its ImportedAssayId is not valid.</summary>
        public ImportedStdCurveAssay GetImportedAssay(ImportedStdCurveUsedAssay usedAssay)
        {
            int id = usedAssay.ImportedAssayId;
            return id >= 0 && id < Assays.Count ? Assays[id] : null;
        }

        /// <summary>The extra-well offset of a curve of a used assay; -1 when it is not one.</summary>
        public int GetExWellIndex(ImportedStdCurveUsedAssay usedAssay, ImportedStdCurveItem curve)
        {
            int index = 0;
            foreach (var well in ExtraWells())
            {
                if (well.Key == usedAssay && well.Value == curve)
                    return index;
                index++;
            }
            return -1;
        }

        public ImportedStdCurveItem GetImportedStdCurve(int exWellIndex)
        {
            ImportedStdCurveItem curve;
            ImportedStdCurveUsedAssay usedAssay;
            GetImportedStdCurveAndUsedAssay(exWellIndex, out curve, out usedAssay);
            return curve;
        }

        /// <summary>False, with both nulls, when there is no such extra well.</summary>
        public bool GetImportedStdCurveAndUsedAssay(int exWellIndex, out ImportedStdCurveItem curve, out ImportedStdCurveUsedAssay usedAssay)
        {
            var well = exWellIndex < 0 ? default(KeyValuePair<ImportedStdCurveUsedAssay, ImportedStdCurveItem>) : ExtraWells().ElementAtOrDefault(exWellIndex);
            usedAssay = well.Key;
            curve = well.Value;
            return curve != null;
        }

        private IEnumerable<KeyValuePair<ImportedStdCurveUsedAssay, ImportedStdCurveItem>> ExtraWells()
        {
            foreach (var used in UsedAssays)
            {
                var assay = GetImportedAssay(used);
                if (assay == null)
                    continue;
                foreach (var curve in assay.Curves)
                    yield return new KeyValuePair<ImportedStdCurveUsedAssay, ImportedStdCurveItem>(used, curve);
            }
        }
    }

    /// <summary>Maps an assay of this experiment to an imported assay (ImportedAssayId below 0: none).</summary>
    public class ImportedStdCurveUsedAssay
    {
        public int ImportedAssayId { get; set; } = -1;
        public string DetectorName { get; set; }
        public int ChannelIndex { get; set; }
        public string AssayName { get; set; }
    }

    /// <summary>One imported standard: its known concentration and its amplification curve.</summary>
    public class ImportedStdCurveItem
    {
        public double Concentration { get; set; }

        /// <summary>Fluorescence per cycle.</summary>
        public double[] Intensities { get; set; }
    }

    public class HRMAnalysisSetting
    {
        public int ReferenceWellIndex { get; set; }
        public List<HRMAssayAnalysisSetting> HRMAssaySettings { get; set; } = new List<HRMAssayAnalysisSetting>();
    }

    /// <summary>The pre- and post-melt temperature regions curves are normalized between.</summary>
    public class HRMAssayAnalysisSetting : AssayAnalysisSetting
    {
        public double PreMeltStart { get; set; }
        public double PreMeltStop { get; set; }
        public double PostMeltStart { get; set; }
        public double PostMeltStop { get; set; }

        /// <summary>Cleared when the user moves a region, so the analysis takes the user's regions.</summary>
        public bool Used { get; set; }
    }

    public class RqAnalysisSetting
    {
        public List<string> EndogenousControlDetectors { get; set; } = new List<string>();

        /// <summary>The calibrator sample RQ values are relative to.</summary>
        public string ReferenceSampleId { get; set; }
    }

    /// <summary>Experiment settings kept apart from the analysis settings.</summary>
    public class AnalysisSetting2
    {
        public NegativeJudgementSetting DefaultNegativeJudgementSetting { get; set; }

        /// <summary>The QC rules of the experiment as the QC summary page edits them; null until first used.</summary>
        public QcSetting QcSetting { get; set; }
    }

    /// <summary>Positive when Ct is above 1 and below ReferenceCt, or concentration above ReferenceConcentration.</summary>
    public class NegativeJudgementSetting
    {
        public NegativeJudgementTargets Judgement { get; set; }
        public double? ReferenceCt { get; set; }
        public double? ReferenceConcentration { get; set; }
    }

    /// <summary>What a template brought into a new experiment.</summary>
    public class ExperTemplateSettingContent
    {
        public List<CtAssayAnalysisSetting> AssaySettings { get; set; } = new List<CtAssayAnalysisSetting>();
        public double XCtThreshold { get; set; }
        public double YCtThreshold { get; set; }
        public bool IsUseTemplateGain { get; set; }
        public bool IsUseYinAndYangParam { get; set; }
    }
}

namespace PellaRa.BridaRa.Models.Analysis
{
    /// <summary>An imported assay and its standard curves.</summary>
    public class ImportedStdCurveAssay
    {
        public string DetectorName { get; set; }
        public string AssayName { get; set; }
        public List<ImportedStdCurveItem> Curves { get; set; } = new List<ImportedStdCurveItem>();
    }
}
