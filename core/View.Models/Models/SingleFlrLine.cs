using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.Models.Models
{
    /// <summary>One point of a drawn curve; a changed Intensity redraws the curve it feeds.</summary>
    public class SingleFlrLine : ViewModelBase
    {
        private double intensity;

        public int ChannelIndex { get; set; }

        /// <summary>X of a melt plot point (temperature).</summary>
        public int FlrHorIndex { get; set; }

        /// <summary>X of an amplification plot point (cycle).</summary>
        public double CycleIndex { get; set; }

        public double Intensity
        {
            get { return intensity; }
            set { Set(ref intensity, value); }
        }
    }
}
