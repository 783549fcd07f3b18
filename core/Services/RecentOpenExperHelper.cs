using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>The gene-study file (.pcrs): the GeneStudyInfo with its experiments inside, so it opens without their files.</summary>
    public static class RecentOpenExperHelper
    {
        public static GeneStudyInfo OpenStudy(string path)
        {
            var study = ExperimentFileHelper.Read<GeneStudyInfo>(path, "Experiments");
            foreach (var item in study.Experiments)
                item.Experiment.RestoreReferences();
            return study;
        }

        public static void SaveStudy(GeneStudyInfo study, string path)
        {
            ExperimentFileHelper.Write(path, study);
        }
    }
}
