using System;
using System.Linq;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services.ExperimentEditHelpers
{
    /// <summary>Builds parts of experiments; partial, the instrument measurement experiments are in another file.</summary>
    public partial class ExperimentEditor
    {
        /// <summary>A name for a new experiment, from the time.</summary>
        public static string CreateExperimentName()
        {
            return I18nHelper.GetMessage("ExperimentEditor.NewExperimentNameA", DateTime.Now.ToString("yyyyMMddHHmmss"));
        }

        /// <summary>
        /// A sample with the ID and, where the experiment has those columns, a name (the ID) and a
        /// colour of the sample colour table picked by the ID, so IDs counting up get neighbouring
        /// colours. It is not added to the experiment.
        /// </summary>
        public static Sample CreateSample(Experiment experiment, string sampleId)
        {
            var sample = new Sample { SampleId = sampleId };
            var columns = experiment.ColumnSetting.GetSampleColumns().ToList();
            if (columns.Any(c => c.Name == KnownColumns.SampleName))
                sample.Set(KnownColumns.SampleName, sampleId);
            var colorColumn = columns.FirstOrDefault(c => c.Name == KnownColumns.Color);
            if (colorColumn != null)
            {
                int hash = 0;
                foreach (char c in sampleId ?? "")
                    hash = unchecked(hash * 31 + c);
                var colors = ColorTables.SampleColors;
                sample.Set(KnownColumns.Color, colorColumn.AsString(colors[(hash % colors.Length + colors.Length) % colors.Length]));
            }
            return sample;
        }

        /// <summary>
        /// Takes the setup of another experiment or template of the same type and plate: its targets and dyes,
        /// samples and sample columns, plate and run method (with the stages its analysis uses). The name, run
        /// data and the other analysis settings stay; the assays' analysis settings follow the new targets.
        /// </summary>
        public static void ImportSetupOptions(Experiment experiment, Experiment source)
        {
            if (source.Experiment_Property.ExperimentType != experiment.Experiment_Property.ExperimentType)
                throw new ApplicationException(I18nHelper.GetMessage("File.CanNotOpenTypeNotMatch"));
            if (!source.Plate.PlateType.AreEqual(experiment.Plate.PlateType))
                throw new ApplicationException(I18nHelper.GetMessage("HomePage.Open96WellExp"));
            var copy = source.DeepClone();
            experiment.Detector_Collection = copy.Detector_Collection;
            experiment.Dye_Collection = copy.Dye_Collection;
            experiment.Sample_Collection = copy.Sample_Collection;
            experiment.ColumnSetting = copy.ColumnSetting;
            experiment.Plate = copy.Plate;
            experiment.Run_Program = copy.Run_Program;
            experiment.Analysis.Setting.CtSetting.UsedStages = copy.Analysis.Setting.CtSetting.UsedStages;
            experiment.Analysis.Setting.MeltSetting.UsedStageIndex = copy.Analysis.Setting.MeltSetting.UsedStageIndex;
            experiment.RestoreReferences();
            AnalysisHelper.PrepareAnalysisSetting(experiment);
        }
    }
}
