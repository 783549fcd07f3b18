using System.Collections.Generic;
using Newtonsoft.Json;
using PellaRa.BridaRa.Models.WellFactors;

namespace PellaRa.BridaRa.Models
{
    /// <summary>One fluorescence scan of the plate.</summary>
    public class RawFlrData
    {
        public int StageIndex { get; set; }
        public int StepIndex { get; set; }
        public int CycleIndex { get; set; }

        /// <summary>Block temperature at the scan (°C); used by melt stages.</summary>
        public double Temperature { get; set; }

        /// <summary>Per channel: whether Intensities of that channel are calibrated values.</summary>
        public bool[] IsCalibrated { get; set; }

        /// <summary>Intensities[channel][well].</summary>
        public double[][] Intensities { get; set; }
    }

    public class RawFlrDataCollection : List<RawFlrData>
    {
    }

    /// <summary>The instrument corrections a run's data is read with.</summary>
    public class Calibration
    {
        /// <summary>Null when crosstalk correction is off.</summary>
        public CrosstalkParameter Crosstalk { get; set; }

        /// <summary>Null when the well proportion correction is off.</summary>
        public FlrProportionParameter FlrProportion { get; set; }

        public Gain Gain { get; set; } = new Gain();

        [JsonIgnore]
        public bool CrosstalkEnabled => Crosstalk != null;

        [JsonIgnore]
        public bool FlrProportionEnabled => FlrProportion != null;
    }

    /// <summary>Coefficients[from][to]: the share of channel from's dye that channel to reads.</summary>
    public class CrosstalkParameter
    {
        public double[][] Coefficients { get; set; }
    }

    public class Gain
    {
        public GainType GainType { get; set; }

        /// <summary>Gain of each channel (index 0 is channel 1).</summary>
        public int[] Values { get; set; }
    }
}

namespace PellaRa.BridaRa.Models.WellFactors
{
    /// <summary>Proportions[channel][well]: the factor that evens out well-to-well fluorescence differences.</summary>
    public class FlrProportionParameter
    {
        public double[][] Proportions { get; set; }
    }
}
