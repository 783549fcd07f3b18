using System.Collections.Generic;

namespace PellaRa.BridaRa.Models
{
    /// <summary>A gene study: relative quantification across several experiments.</summary>
    public class GeneStudyInfo
    {
        public string Name { get; set; }
        public List<StudyExperiment> Experiments { get; set; } = new List<StudyExperiment>();

        /// <summary>Null until set; it is cleared when the first experiment is removed.</summary>
        public RqAnalysisSetting RqSetting { get; set; }

        public RqResult RqResult { get; set; } = new RqResult();
    }

    public class StudyExperiment
    {
        public StudyExperiment() { }

        public StudyExperiment(Experiment experiment, string filePath)
        {
            Experiment = experiment;
            FilePath = filePath;
        }

        public Experiment Experiment { get; set; }
        public string FilePath { get; set; }
    }
}
