using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Models.Analysis;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// The standard-curve file (.std): per assay with a standard curve of two or more valid
    /// points, the known quantity and analysed amplification curve of each standard well that is
    /// not omitted. Another experiment imports the list as its ImportedStdCurveSetting.Assays.
    /// </summary>
    public class StandardCurveFile
    {
        public StandardCurveFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public void Save(Experiment experiment)
        {
            var assays = new List<ImportedStdCurveAssay>();
            foreach (var curve in experiment.Analysis.Result.StandardResults.Where(r => r.NumberOfValidStandard >= 2))
            {
                var assay = new ImportedStdCurveAssay { DetectorName = curve.DetectorName, AssayName = curve.AssayName };
                foreach (var well in experiment.Plate.Wells.Where(w => !w.Omit))
                {
                    var task = well.Tasks.Where(t => t.DetectorName == curve.DetectorName).SelectMany(t => t.AssayTasks)
                        .FirstOrDefault(t => t.TaskType == AssayTaskType.Standard && t.Assay != null && t.ChannelIndex == curve.ChannelIndex && t.Assay.Name == curve.AssayName);
                    var intensities = task == null ? null : experiment.Analysis.CtData.GetIntensities(curve.ChannelIndex, well.WellIndex);
                    if (intensities != null)
                        assay.Curves.Add(new ImportedStdCurveItem { Concentration = task.KnownConcentration, Intensities = intensities });
                }
                if (assay.Curves.Count > 0)
                    assays.Add(assay);
            }
            ExperimentFileHelper.Write(Path, assays);
        }

        public List<ImportedStdCurveAssay> Load()
        {
            return JsonConvert.DeserializeObject<List<ImportedStdCurveAssay>>(System.IO.File.ReadAllText(Path));
        }
    }
}
