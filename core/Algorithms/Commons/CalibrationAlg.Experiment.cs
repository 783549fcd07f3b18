using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services.Configs;

namespace PellaRa.BridaRa.Algorithms.Commons
{
    /// <summary>Which scans Calibrate reads; Empty puts no restriction on them.</summary>
    public enum CalibrationDataType
    {
        Empty = 0,
    }

    public partial class CalibrationAlg
    {
        /// <summary>
        /// The experiment's scans with its corrections applied, as new items (RawData stays as it
        /// is): crosstalk between the channels of each well when Calibration.Crosstalk is set, the
        /// well proportion when Calibration.FlrProportion is set, and the gain, scaling a channel
        /// read at the experiment's gain to the instrument's base gain (GainSettingConfig.BaseGains)
        /// when both are known and differ. IsCalibrated marks the channels a correction changed; a
        /// scan the instrument already marked calibrated is copied as it is.
        /// </summary>
        public RawFlrDataCollection Calibrate(Experiment exp, CalibrationDataType dataType)
        {
            var cali = exp.Calibration;
            var result = new RawFlrDataCollection();
            foreach (var raw in exp.RawData)
            {
                int channels = raw.Intensities.Length;
                var values = raw.Intensities.Select(c => (double[])c.Clone()).ToArray();
                var calibrated = new bool[channels];
                if (raw.IsCalibrated != null && raw.IsCalibrated.Any(x => x))
                {
                    calibrated = (bool[])raw.IsCalibrated.Clone();
                }
                else
                {
                    CorrectCrosstalk(cali.Crosstalk?.Coefficients, values, calibrated);
                    var proportions = cali.FlrProportion?.Proportions;
                    for (int ch = 0; proportions != null && ch < channels && ch < proportions.Length; ch++)
                    {
                        for (int w = 0; w < values[ch].Length && w < proportions[ch].Length; w++)
                        {
                            if (proportions[ch][w] > 0)
                            {
                                values[ch][w] /= proportions[ch][w];
                                calibrated[ch] = true;
                            }
                        }
                    }
                    var used = cali.Gain?.Values;
                    var baseGains = GainSettingConfig.BaseGains;
                    for (int ch = 0; used != null && baseGains != null && ch < channels && ch < used.Length && ch < baseGains.Length; ch++)
                    {
                        if (used[ch] > 0 && baseGains[ch] > 0 && used[ch] != baseGains[ch])
                        {
                            values[ch] = CorrectGain(values[ch], baseGains[ch], used[ch]);
                            calibrated[ch] = true;
                        }
                    }
                }
                result.Add(new RawFlrData
                {
                    StageIndex = raw.StageIndex,
                    StepIndex = raw.StepIndex,
                    CycleIndex = raw.CycleIndex,
                    Temperature = raw.Temperature,
                    IsCalibrated = calibrated,
                    Intensities = values,
                });
            }
            return result;
        }

        /// <summary>Unmixes the channels the coefficients cover ([from][to], the diagonal taken as 1), well by well.</summary>
        private static void CorrectCrosstalk(double[][] coefficients, double[][] values, bool[] calibrated)
        {
            int n = coefficients == null ? 0 : System.Math.Min(coefficients.Length, values.Length);
            if (n < 2)
            {
                return;
            }
            var matrix = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    matrix[i, j] = i == j ? 1 : j < coefficients.Length && coefficients[j] != null && i < coefficients[j].Length ? coefficients[j][i] : 0;
                }
            }
            int wells = values.Take(n).Min(c => c.Length);
            for (int w = 0; w < wells; w++)
            {
                var corrected = CorrectCrosstalk(matrix, Enumerable.Range(0, n).Select(ch => values[ch][w]).ToArray());
                for (int ch = 0; ch < n; ch++)
                {
                    values[ch][w] = corrected[ch];
                }
            }
            for (int ch = 0; ch < n; ch++)
            {
                calibrated[ch] = true;
            }
        }
    }
}
