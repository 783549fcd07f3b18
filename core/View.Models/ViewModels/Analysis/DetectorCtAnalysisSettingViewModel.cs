namespace PellaRa.BridaRa.View.Models.ViewModels.Analysis
{
    /// <summary>The threshold shown for one assay (target name and 0-based channel) of the Ct plot.</summary>
    public class DetectorCtAnalysisSettingViewModel : ViewModelBase
    {
        private double threshold;
        private bool automaticThreshold;

        public string DetectorName { get; set; }
        public int ChannelIndex { get; set; }

        public double Threshold
        {
            get { return threshold; }
            set { Set(ref threshold, value); }
        }

        public bool AutomaticThreshold
        {
            get { return automaticThreshold; }
            set { Set(ref automaticThreshold, value); }
        }
    }
}
