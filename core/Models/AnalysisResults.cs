using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models.Analysis;

namespace PellaRa.BridaRa.Models
{
    public class AnalysisResult
    {
        /// <summary>Ct result of each plate well and channel that has an assay.</summary>
        public List<CtWcResult> WcResults { get; set; } = new List<CtWcResult>();

        /// <summary>Ct results of the imported standards (extra wells, see ImportedStdCurveSetting).</summary>
        public List<CtWcResult> ExWcResults { get; set; } = new List<CtWcResult>();

        public List<StandardCurveResult> StandardResults { get; set; } = new List<StandardCurveResult>();
        private MeltResult meltResult;
        private HRMResult hrmResult;

        /// <summary>Setting null clears it: it reads as an empty result until the next analysis.</summary>
        public MeltResult MeltResult
        {
            get { return meltResult ?? (meltResult = new MeltResult()); }
            set { meltResult = value; }
        }

        /// <summary>Setting null clears it: it reads as an empty result until the next analysis.</summary>
        public HRMResult HRMResult
        {
            get { return hrmResult ?? (hrmResult = new HRMResult()); }
            set { hrmResult = value; }
        }
        public SnpResult SnpResult { get; set; } = new SnpResult();
        public RqResult RqResult { get; set; } = new RqResult();

        /// <summary>The plate result of a well and 0-based channel; null when there is none.</summary>
        public CtWcResult GetWcResult(int wellIndex, int channelIndex)
        {
            return WcResults.FirstOrDefault(r => r.WellIndex == wellIndex && r.ChannelIndex == channelIndex);
        }
    }

    /// <summary>The Ct result of one well and channel (Wc); Ct 0 means no amplification.</summary>
    public class CtWcResult
    {
        public int WellIndex { get; set; }
        public int ChannelIndex { get; set; }
        public double Ct { get; set; }
        public double Concentration { get; set; }
    }

    /// <summary>Statistics of a group of replicate wells.</summary>
    public class CtScResult
    {
        public double CtMean { get; set; }
        public double CtSD { get; set; }
        public double ConcentrationMean { get; set; }
        public double ConcentrationSD { get; set; }

        /// <summary>Mean and sample SD over the positive Cts and over the positive concentrations.</summary>
        public static CtScResult Of(IEnumerable<CtWcResult> results)
        {
            var list = results.ToList();
            var cts = list.Select(r => r.Ct).Where(v => v > 0).ToList();
            var concs = list.Select(r => r.Concentration).Where(v => v > 0).ToList();
            return new CtScResult
            {
                CtMean = Mean(cts),
                CtSD = SD(cts),
                ConcentrationMean = Mean(concs),
                ConcentrationSD = SD(concs),
            };
        }

        private static double Mean(List<double> values)
        {
            return values.Count == 0 ? 0 : values.Average();
        }

        private static double SD(List<double> values)
        {
            if (values.Count < 2)
                return 0;
            double mean = values.Average();
            return Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / (values.Count - 1));
        }
    }

    /// <summary>The analysed amplification curves.</summary>
    public class CtData
    {
        public List<CtIntensity> Intensities { get; set; } = new List<CtIntensity>();

        /// <summary>The curve of a 0-based channel and a well; null when there is none.</summary>
        public double[] GetIntensities(int channelIndex, int wellIndex)
        {
            return Intensities.FirstOrDefault(i => i.ChannelIndex == channelIndex && i.WellIndex == wellIndex)?.Values;
        }
    }

    /// <summary>Slope/intercept of Ct = Slop * log10(concentration) + Intercept.</summary>
    public class StandardCurveResult
    {
        public string DetectorName { get; set; }
        public int ChannelIndex { get; set; }
        public string AssayName { get; set; }
        public double Slop { get; set; }
        public double Intercept { get; set; }
        public double R2 { get; set; }

        /// <summary>Amplification efficiency, 10^(-1/Slop) - 1.</summary>
        public double Efficiency { get; set; }

        public int NumberOfValidStandard { get; set; }
    }

    public class MeltResult
    {
        public MeltAssayResultCollection AssayResults { get; set; } = new MeltAssayResultCollection();
    }

    public class MeltAssayResultCollection : List<MeltAssayResult>
    {
        public MeltAssayResult Find(string detectorName, int channelIndex)
        {
            return this.FirstOrDefault(r => r.DetectorName == detectorName && r.ChannelIndex == channelIndex);
        }
    }

    public class MeltAssayResult
    {
        public string DetectorName { get; set; }
        public int ChannelIndex { get; set; }

        /// <summary>Derivative level a peak must reach to count.</summary>
        public double PeakThreshold { get; set; }

        public List<MeltWcResult> WcResults { get; set; } = new List<MeltWcResult>();
    }

    /// <summary>The melt curve of one well and channel, sampled evenly from StartTemp to EndTemp.</summary>
    public class MeltWcResult
    {
        public MeltWcResult() { }

        public MeltWcResult(int wellIndex, int channelIndex)
        {
            WellIndex = (short)wellIndex;
            ChannelIndex = (byte)channelIndex;
        }

        public short WellIndex { get; set; }
        public byte ChannelIndex { get; set; }
        public double StartTemp { get; set; }
        public double EndTemp { get; set; }
        public double[] Intensities { get; set; } = new double[0];

        /// <summary>-dF/dT at the same temperatures as Intensities.</summary>
        public double[] Derivatives { get; set; } = new double[0];

        /// <summary>The first ValidPeakCount entries of Peaks are the peaks above the threshold.</summary>
        public int ValidPeakCount { get; set; }

        public MeltPeakInfo[] Peaks { get; set; } = new MeltPeakInfo[0];
    }

    public class MeltPeakInfo
    {
        public double Temp { get; set; }
        public double Derivative { get; set; }
    }

    public class HRMResult
    {
        public List<HRMAssayResult> AssayResults { get; set; } = new List<HRMAssayResult>();
    }

    public class HRMAssayResult
    {
        public string DetectorName { get; set; }
        public int ChannelIndex { get; set; }
        public List<HRMWcResult> HRMWcResults { get; set; } = new List<HRMWcResult>();
    }

    /// <summary>The normalized HRM curve of one well and channel; all arrays share TempData's temperatures.</summary>
    public class HRMWcResult
    {
        public short WellIndex { get; set; }
        public byte ChannelIndex { get; set; }
        public SnpGenotype Genotype { get; set; }
        public double[] TempData { get; set; }
        public double[] AlignedData { get; set; }

        /// <summary>AlignedData less the reference well's; null when there is no reference.</summary>
        public double[] DifferenceData { get; set; }
    }

    public class SnpResult
    {
        public List<SnpWdResult> WdResults { get; set; } = new List<SnpWdResult>();
    }

    /// <summary>The genotype call of one well; Data holds the allele 1 and allele 2 values (Ct or fluorescence).</summary>
    public class SnpWdResult
    {
        public int WellIndex { get; set; }
        public string DetectorName { get; set; }
        public double[] Data { get; set; } = new double[2];
        public SnpGenotype Genotype { get; set; }

        /// <summary>True when the user set the genotype by hand.</summary>
        public bool IsManual { get; set; }
    }

    public class RqResult
    {
        public List<RqSdResult> SdResults { get; set; } = new List<RqSdResult>();
    }

    /// <summary>The relative quantity of one target in one sample (ΔΔCt method); NaN where a value cannot be computed.</summary>
    public class RqSdResult
    {
        public string DetectorName { get; set; }
        public string SampleId { get; set; }
        public double CtMean { get; set; }
        public double DeltaCt { get; set; }
        public double DeltaDeltaCt { get; set; }
        public double Rq { get; set; }
        public double RqMin { get; set; }
        public double RqMax { get; set; }
    }

    public class QcSetting
    {
        public List<QcRule> Rules { get; set; } = new List<QcRule>();
    }

    public class QcRule
    {
        public string RuleId { get; set; }
        public double Value { get; set; }
        public bool IsUsed { get; set; }
    }

    /// <summary>The wells that fail a QC rule for one assay.</summary>
    public class QcRuleResult
    {
        public string RuleId { get; set; }
        public Assay Assay { get; set; }
        public List<int> Wells { get; set; } = new List<int>();
    }
}

namespace PellaRa.BridaRa.Models.Analysis
{
    /// <summary>The analysed curve of one well and 0-based channel, one value per cycle.</summary>
    public class CtIntensity
    {
        public int ChannelIndex { get; set; }
        public int WellIndex { get; set; }
        public double[] Values { get; set; }
    }
}
