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
    }
}
