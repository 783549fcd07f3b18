using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Core;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>Melt curves of the melt stage: each well's derivative and its peaks (Tm).</summary>
    public static class MeltAnalyzer
    {
        /// <summary>A new assay's peak threshold: this share of the highest derivative of its wells.</summary>
        public const double DefaultThresholdRatio = 0.1;

        /// <summary>
        /// Rebuilds the melt result from the melt stage's readings (calibrated when stored): per
        /// assay and well that holds it (omitted ones too: the pages hide them), the fluorescence
        /// resampled evenly from the lowest to the highest temperature read, its derivative -dF/dT
        /// (times MeltSetting.DerivativeMethodKey) and the peaks. An assay keeps the peak threshold
        /// of the previous result (a cleared result reads as empty). Empty without at least three readings over a temperature span.
        /// </summary>
        public static void Analyze(Experiment exp)
        {
            var previous = exp.Analysis.Result.MeltResult.AssayResults;
            var result = new MeltResult();
            int stage = GetMeltStageIndex(exp);
            var readings = GetReadings(exp).Where(r => r.StageIndex == stage).OrderBy(r => r.Temperature).ToList();
            if (stage >= 0 && readings.Count >= 3 && readings[readings.Count - 1].Temperature > readings[0].Temperature)
            {
                var temps = readings.Select(r => r.Temperature).ToArray();
                double start = temps[0], end = temps[temps.Length - 1];
                var even = EvenTemps(start, end, temps.Length);
                bool negate = exp.Analysis.Setting.MeltSetting.DerivativeMethodKey >= 0;
                foreach (var detector in exp.Detector_Collection)
                {
                    foreach (var assay in detector.Assays.Where(a => a.ChannelIndex < readings[0].Intensities.Length))
                    {
                        var assayResult = new MeltAssayResult { DetectorName = detector.Name, ChannelIndex = assay.ChannelIndex };
                        foreach (var well in GetWells(exp, assay))
                        {
                            var raw = readings.Select(r => r.Intensities[assay.ChannelIndex][well.WellIndex]).ToArray();
                            var f = even.Select(t => NumericsMethods.Interpolate(temps, raw, t)).ToArray();
                            assayResult.WcResults.Add(new MeltWcResult(well.WellIndex, assay.ChannelIndex)
                            {
                                StartTemp = start,
                                EndTemp = end,
                                Intensities = f,
                                Derivatives = MeltAlg.Derivative(even, f, negate),
                            });
                        }
                        if (assayResult.WcResults.Count == 0)
                            continue;
                        var old = previous.Find(detector.Name, assay.ChannelIndex);
                        assayResult.PeakThreshold = old != null ? old.PeakThreshold
                            : DefaultThresholdRatio * assayResult.WcResults.SelectMany(w => w.Derivatives).Max();
                        result.AssayResults.Add(assayResult);
                    }
                }
            }
            exp.Analysis.Result.MeltResult = result;
            ExcuteForMeltThresholdChanged(exp);
        }

        /// <summary>Finds each well's peaks again at or above its assay's PeakThreshold, highest first.</summary>
        public static void ExcuteForMeltThresholdChanged(Experiment exp)
        {
            foreach (var assayResult in exp.Analysis.Result.MeltResult.AssayResults)
            {
                foreach (var wc in assayResult.WcResults)
                {
                    wc.Peaks = MeltAlg.FindPeaks(GetTemps(wc), wc.Derivatives, assayResult.PeakThreshold)
                        .Select(p => new MeltPeakInfo { Temp = p.Temp, Derivative = p.Derivative }).ToArray();
                    wc.ValidPeakCount = wc.Peaks.Length;
                }
            }
        }

        /// <summary>The temperatures of a result's Intensities and Derivatives.</summary>
        internal static double[] GetTemps(MeltWcResult wc)
        {
            return EvenTemps(wc.StartTemp, wc.EndTemp, wc.Intensities.Length);
        }

        /// <summary>n temperatures evenly from start to end, rounded to 0.0001 °C so that region bounds meet them exactly.</summary>
        private static double[] EvenTemps(double start, double end, int n)
        {
            return Enumerable.Range(0, n).Select(i => Math.Round(start + (end - start) * i / (n - 1), 4)).ToArray();
        }

        /// <summary>MeltSetting.UsedStageIndex, or else the program's first melt stage; -1 when there is none.</summary>
        internal static int GetMeltStageIndex(Experiment exp)
        {
            int used = exp.Analysis.Setting.MeltSetting.UsedStageIndex;
            return used >= 0 ? used : exp.Run_Program.Stages.FindIndex(s => s.StageType == RunStageType.MeltStage);
        }

        /// <summary>The calibrated readings when stored for all raw readings, else the raw ones.</summary>
        internal static RawFlrDataCollection GetReadings(Experiment exp)
        {
            var cali = exp.CaliIntensities;
            return cali != null && cali.Count >= exp.RawData.Count ? cali : exp.RawData;
        }

        /// <summary>The plate wells that hold the assay.</summary>
        internal static IEnumerable<Well> GetWells(Experiment exp, Assay assay)
        {
            return exp.Plate.Wells.Where(w => w.FindAssayTask(assay) != null);
        }
    }
}
