using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PellaRa.BridaRa.Models
{
    /// <summary>
    /// An experiment: setup, run program, run data and analysis. A new instance holds only empty
    /// parts (no wells, no dyes), so a JSON reader can fill it; after reading, call
    /// RestoreReferences.
    /// </summary>
    public class Experiment
    {
        /// <summary>Experiment_Property.Properties key that marks an archived (read-only) experiment with "true".</summary>
        public const string ArchivedPropertyKey = "IsArchived";

        public ExperimentProperty Experiment_Property { get; set; } = new ExperimentProperty();
        public Plate Plate { get; set; } = new Plate();
        public SampleCollection Sample_Collection { get; set; } = new SampleCollection();
        public ColumnSetting ColumnSetting { get; set; } = new ColumnSetting();
        public DetectorCollection Detector_Collection { get; set; } = new DetectorCollection();

        /// <summary>The dye of each channel the experiment can use.</summary>
        public DyeCollection Dye_Collection { get; set; } = new DyeCollection();

        public RunProgram Run_Program { get; set; } = new RunProgram();
        public RunInfo RunInfo { get; set; } = new RunInfo();
        public RunStatus RunState { get; set; }
        public RawFlrDataCollection RawData { get; set; } = new RawFlrDataCollection();

        /// <summary>Calibrated RawData as last computed; null when not stored.</summary>
        public RawFlrDataCollection CaliIntensities { get; set; }

        /// <summary>Show RawData rather than calibrated data.</summary>
        public bool IsUseRawData { get; set; }

        public Calibration Calibration { get; set; } = new Calibration();
        public AnalysisInfo Analysis { get; set; } = new AnalysisInfo();
        public AnalysisSetting2 AnalysisSetting2 { get; set; } = new AnalysisSetting2();
        public ExperTemplateSettingContent TemplateSetting { get; set; } = new ExperTemplateSettingContent();
        public ViewState ViewState { get; set; } = new ViewState();

        /// <summary>Path of the file the experiment was opened from or saved to; null for a new one.</summary>
        [JsonIgnore]
        public string FileName { get; set; }

        /// <summary>Set when the plate was edited, for the run page to redraw.</summary>
        [JsonIgnore]
        public bool plateEditFlg { get; set; }

        /// <summary>Raised by the run whenever new fluorescence arrives; 0 before any.</summary>
        [JsonIgnore]
        public int RunFlrIntensityVersion { get; set; }

        /// <summary>The experiment has been run: it holds fluorescence data.</summary>
        public bool HasResult()
        {
            return RawData != null && RawData.Count > 0;
        }

        /// <summary>An analysis produced amplification curves.</summary>
        public bool HasQuanResult()
        {
            return Analysis?.CtData?.Intensities != null && Analysis.CtData.Intensities.Count > 0;
        }

        public bool HasMeltResult()
        {
            return Analysis?.Result?.MeltResult?.AssayResults != null && Analysis.Result.MeltResult.AssayResults.Count > 0;
        }

        public bool IsArchivedExperiment()
        {
            return Experiment_Property.Properties.Get(ArchivedPropertyKey) == "true";
        }

        public int GetWellCount()
        {
            return Plate.Wells.Count;
        }

        /// <summary>Channels 1..n of the experiment's dye table.</summary>
        public int GetValidChannelCount()
        {
            return Dye_Collection.Count == 0 ? 0 : Dye_Collection.Max(d => d.Channel);
        }

        /// <summary>
        /// Drops everything a run and its analysis produced (run info, data, corrections, results,
        /// curves) and leaves the setup, program and analysis settings.
        /// </summary>
        public void ClearRunAndResult()
        {
            RunState = RunStatus.NONE;
            RunInfo = new RunInfo();
            RawData = new RawFlrDataCollection();
            CaliIntensities = null;
            RunFlrIntensityVersion = 0;
            Calibration.Crosstalk = null;
            Calibration.FlrProportion = null;
            Analysis.Result = new AnalysisResult();
            Analysis.CtData = new CtData();
            Analysis.IsNeedAnalyzeAgain = false;
        }

        public Experiment DeepClone()
        {
            var clone = JsonConvert.DeserializeObject<Experiment>(JsonConvert.SerializeObject(this));
            clone.RestoreReferences();
            clone.FileName = FileName;
            return clone;
        }

        /// <summary>
        /// Sets the back-references JSON leaves out (Assay.Detector, Well.Plate) and points the
        /// assays of wells and analysis settings at the Detector_Collection's instances again.
        /// </summary>
        public void RestoreReferences()
        {
            foreach (var detector in Detector_Collection)
                foreach (var assay in detector.Assays)
                    assay.Detector = detector;
            foreach (var well in Plate.Wells)
            {
                well.Plate = Plate;
                foreach (var task in well.Tasks)
                    foreach (var assayTask in task.AssayTasks.Where(t => t.Assay != null))
                        assayTask.Assay = FindAssay(task.DetectorName, assayTask.Assay.ChannelIndex, assayTask.Assay.Name) ?? assayTask.Assay;
            }
            var setting = Analysis.Setting;
            var assaySettings = setting.CtSetting.AssaySettings.Cast<AssayAnalysisSetting>()
                .Concat(setting.MeltSetting.AssaySettings).Concat(setting.HRMSetting.HRMAssaySettings).Concat(TemplateSetting.AssaySettings);
            foreach (var s in assaySettings)
                s.Assay = FindAssay(s.DetectorName, s.ChannelIndex, s.AssayName) ?? s.Assay;
        }

        /// <summary>
        /// The assay of a well's 0-based channel. Indexes from GetWellCount() on are the imported
        /// standards; their assay is found through the imported setting.
        /// </summary>
        public Assay GetAssay(int wellIndex, int channelIndex)
        {
            if (wellIndex < 0)
                return null;
            if (wellIndex < GetWellCount())
                return Plate.Wells[wellIndex].FindAssayTasks(t => t.ChannelIndex == channelIndex).Select(t => t.Assay).FirstOrDefault();
            ImportedStdCurveItem curve;
            ImportedStdCurveUsedAssay used;
            if (!Analysis.Setting.StdCurveSetting.ImportedSetting.GetImportedStdCurveAndUsedAssay(wellIndex - GetWellCount(), out curve, out used))
                return null;
            return FindAssay(used.DetectorName, used.ChannelIndex, used.AssayName);
        }

        /// <summary>The Ct results (plate wells and imported standards) whose assay is this one.</summary>
        public IEnumerable<CtWcResult> GetCtWcResults(Assay assay)
        {
            var result = Analysis.Result;
            return result.WcResults.Concat(result.ExWcResults).Where(r => GetAssay(r.WellIndex, r.ChannelIndex) == assay);
        }

        /// <summary>
        /// Statistics of the replicate group of a result's well: the wells that are not omitted and
        /// hold the same assay with the same task, and the same known concentration (standards)
        /// or the same sample (other tasks; a well without a sample is a replicate of itself alone).
        /// Null when the well has no assay on that channel.
        /// </summary>
        public CtScResult GetCtScResult(CtWcResult wcResult)
        {
            if (wcResult == null || wcResult.WellIndex < 0 || wcResult.WellIndex >= GetWellCount())
                return null;
            var well = Plate.Wells[wcResult.WellIndex];
            var task = well.FindAssayTasks(t => t.ChannelIndex == wcResult.ChannelIndex).FirstOrDefault();
            if (task == null)
                return null;
            var group = Plate.Wells.Where(w => !w.Omit && w.FindAssayTasks(t => t.ChannelIndex == task.ChannelIndex
                    && t.TaskType == task.TaskType && t.Assay != null && t.Assay.AreEqual(task.Assay)
                    && (task.TaskType == AssayTaskType.Standard ? t.KnownConcentration == task.KnownConcentration : w == well || !string.IsNullOrEmpty(well.SampleId) && w.SampleId == well.SampleId)).Any());
            return CtScResult.Of(group.Select(w => Analysis.Result.GetWcResult(w.WellIndex, wcResult.ChannelIndex)).Where(r => r != null));
        }

        /// <summary>Statistics of the imported standards of an assay with the given concentration; null when there are none.</summary>
        public CtScResult GetStandardCtScResult(Assay assay, double concentration)
        {
            var imported = Analysis.Setting.StdCurveSetting.ImportedSetting;
            var results = Analysis.Result.ExWcResults.Where(r => GetAssay(r.WellIndex, r.ChannelIndex) == assay
                && imported.GetImportedStdCurve(r.WellIndex - GetWellCount())?.Concentration == concentration).ToList();
            return results.Count == 0 ? null : CtScResult.Of(results);
        }

        private Assay FindAssay(string detectorName, int channelIndex, string assayName)
        {
            var detector = Detector_Collection.FirstOrDefault(d => d.Name == detectorName);
            return detector?.Assays.FirstOrDefault(a => a.ChannelIndex == channelIndex && a.Name == assayName);
        }
    }

    public class ExperimentProperty
    {
        public string Name { get; set; }
        public ExperimentType ExperimentType { get; set; }

        /// <summary>One of the ExperimentPurpose constants; null for a normal experiment.</summary>
        public string Purpose { get; set; }

        public string UserName { get; set; }
        public string Comment { get; set; }

        /// <summary>Dye of the passive reference channel; null, empty or "None" for none.</summary>
        public string PassiveReferenceDyeName { get; set; }

        public PropertyDictionary Properties { get; set; } = new PropertyDictionary();
    }

    /// <summary>Named text values.</summary>
    public class PropertyDictionary : Dictionary<string, string>
    {
        /// <summary>The value, or null when there is none.</summary>
        public string Get(string key)
        {
            string value;
            return TryGetValue(key, out value) ? value : null;
        }

        public void Set(string key, string value)
        {
            this[key] = value;
        }
    }

    /// <summary>View choices saved with the experiment (for example the plate's sample column).</summary>
    public class ViewState : PropertyDictionary
    {
    }

    /// <summary>What an experiment is for: a normal experiment (Purpose null) or an instrument measurement.</summary>
    public static class ExperimentPurpose
    {
        public const string CrosstalkCorrectionParameterMeasurement = "CrosstalkCorrectionParameterMeasurement";
        public const string CrosstalkGainParameterMeasurement = "CrosstalkGainParameterMeasurement";
        public const string BaselineMeasurement = "BaselineMeasurement";
        public const string ReferenceGainMeasurement = "ReferenceGainMeasurement";
        public const string ProportionMeasurement = "ProportionMeasurement";

        public static bool IsNormalExperiment(Experiment experiment)
        {
            return string.IsNullOrEmpty(experiment.Experiment_Property.Purpose);
        }

        public static bool IsBaselineMeasurement(Experiment experiment)
        {
            return experiment.Experiment_Property.Purpose == BaselineMeasurement;
        }
    }
}
