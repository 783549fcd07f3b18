using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// The program's files, all JSON (Newtonsoft.Json): the experiment and template file (.pcr) is
    /// the Experiment itself, and a template carries the experiment property TemplateContents
    /// (its ExperTemplateContents as a number); the Android experiment and template files (.abfq,
    /// .abft) are an AndroidExperiment; the gene study (.pcrs) is a GeneStudyInfo with its
    /// experiments inside; the standard-curve file (.std) is a StandardCurveFile. Every read
    /// restores the experiment's references.
    /// </summary>
    public static class ExperimentFileHelper
    {
        /// <summary>The experiment property that marks a template.</summary>
        public const string TemplateContentsKey = "TemplateContents";

        private const string NativeKey = "Experiment_Property";
        private const string AndroidKey = "Experiment";

        public static Experiment OpenExperiment(string path)
        {
            return ToExperiment(Read<Experiment>(path, NativeKey), path);
        }

        public static void SaveExperiment(Experiment experiment, string path)
        {
            Write(path, experiment);
            experiment.FileName = path;
        }

        public static AndroidExperiment OpenAndroidExperiment(string path)
        {
            var android = Read<AndroidExperiment>(path, AndroidKey);
            android.Experiment.FileName = path;
            return android;
        }

        public static void SaveAndroidExperiment(string path, Experiment experiment)
        {
            Write(path, AndroidExperiment.From(experiment));
            experiment.FileName = path;
        }

        /// <summary>Writes the experiment in the format of the path's extension: Android for an Android experiment or template, else the program's own.</summary>
        public static void Save(Experiment experiment, string path)
        {
            string ext = Path.GetExtension(path).ToLower();
            if (ext == I18nHelper.GetMessage("PcrFileExt.Android") || ext == I18nHelper.GetMessage("PcrFileExt.AndroidTemplate"))
                SaveAndroidExperiment(path, experiment);
            else
                SaveExperiment(experiment, path);
        }

        /// <summary>Any experiment or template file, Android or the program's own, told apart by its content.</summary>
        public static Experiment AutoLoad(string path)
        {
            HashSet<string> keys;
            string text = ReadText(path, out keys);
            if (keys.Contains(AndroidKey))
            {
                return ToExperiment(JsonConvert.DeserializeObject<AndroidExperiment>(text).Experiment, path);
            }
            Require(keys, NativeKey, path);
            return ToExperiment(JsonConvert.DeserializeObject<Experiment>(text), path);
        }

        /// <summary>
        /// Saves a copy of the experiment, without run data and results, as a template in the format
        /// of the path's extension (see Save). The settings the contents leave out are reset.
        /// </summary>
        public static void SaveTemplate(string path, Experiment experiment, ExperTemplateContents contents)
        {
            var template = experiment.DeepClone();
            template.ClearRunAndResult();
            template.Experiment_Property.Properties.Remove(Experiment.ArchivedPropertyKey);
            if (!contents.HasFlag(ExperTemplateContents.IncludeAnalysisSettings))
                template.Analysis.Setting = new AnalysisSetting();
            if (!contents.HasFlag(ExperTemplateContents.IncludeGainSettings))
                template.Calibration.Gain = new Gain();
            if (!contents.HasFlag(ExperTemplateContents.IncludeYinAndYangWells))
                template.AnalysisSetting2 = new AnalysisSetting2();
            template.Experiment_Property.Properties.Set(TemplateContentsKey, ((int)contents).ToString());
            Save(template, path);
        }

        /// <summary>The standard-curve file at the path.</summary>
        public static StandardCurveFile GetFile(string path)
        {
            return new StandardCurveFile(path);
        }

        /// <summary>Reads a file whose top-level JSON object must have the given key.</summary>
        internal static T Read<T>(string path, string requiredKey)
        {
            HashSet<string> keys;
            string text = ReadText(path, out keys);
            Require(keys, requiredKey, path);
            return JsonConvert.DeserializeObject<T>(text);
        }

        internal static void Write(string path, object model)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(model));
        }

        private static Experiment ToExperiment(Experiment experiment, string path)
        {
            experiment.RestoreReferences();
            experiment.FileName = path;
            return experiment;
        }

        /// <summary>The file's text and the keys of its top-level object (none when it is no JSON object).</summary>
        private static string ReadText(string path, out HashSet<string> keys)
        {
            string text = File.ReadAllText(path);
            keys = new HashSet<string>();
            try
            {
                using (var reader = new JsonTextReader(new StringReader(text)))
                {
                    if (!reader.Read() || reader.TokenType != JsonToken.StartObject)
                        return text;
                    while (reader.Read() && reader.TokenType == JsonToken.PropertyName)
                    {
                        keys.Add((string)reader.Value);
                        reader.Read();
                        reader.Skip();
                    }
                }
            }
            catch (JsonReaderException)
            {
                keys.Clear();
            }
            return text;
        }

        private static void Require(HashSet<string> keys, string key, string path)
        {
            if (!keys.Contains(key))
                throw new InvalidDataException(I18nHelper.GetMessage("File.InvalidFormatA", Path.GetFileName(path)));
        }
    }

    /// <summary>
    /// The Android app's experiment (.abfq) and template (.abft) file: the format version, a
    /// summary the app lists its files by, and the whole experiment under "Experiment".
    /// </summary>
    public class AndroidExperiment
    {
        public const int CurrentVersion = 1;

        public int Version { get; set; }
        public string Name { get; set; }
        public ExperimentType ExperimentType { get; set; }
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }
        public RunStatus RunState { get; set; }
        public Experiment Experiment { get; set; }

        public static AndroidExperiment From(Experiment experiment)
        {
            var plateType = experiment.Plate.PlateType;
            return new AndroidExperiment
            {
                Version = CurrentVersion,
                Name = experiment.Experiment_Property.Name,
                ExperimentType = experiment.Experiment_Property.ExperimentType,
                RowCount = plateType == null ? 0 : plateType.RowCount,
                ColumnCount = plateType == null ? 0 : plateType.ColumnCount,
                RunState = experiment.RunState,
                Experiment = experiment,
            };
        }

        /// <summary>The experiment, its references restored.</summary>
        public Experiment Convert()
        {
            Experiment.RestoreReferences();
            return Experiment;
        }
    }
}
