using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Models.WellFactors;
using PellaRa.BridaRa.Services.Configs;

namespace PellaRa.BridaRa.Services.ExperimentEditHelpers
{
    /// <summary>
    /// The instrument's calibration measurements: each a short run of a calibration plate whose finished run
    /// leaves a file in the config folder of the instrument's serial number.
    /// </summary>
    public partial class ExperimentEditor
    {
        internal const string CrosstalkFileName = "crosstalk.json", ProportionFileName = "proportion.json", BaselineFileName = "baseline.json",
            ReferenceGainFileName = "referencegain.json", CrosstalkGainFileName = "crosstalkgain.json";

        /// <summary>A dye well is filled as a standard of this many copies: a signal at its plateau from the first cycles.</summary>
        const double DyeQuantity = 1e12;

        /// <summary>The reading the reference gain brings a dye plate's mean to.</summary>
        const double ReferenceLevel = 20000;

        /// <summary>An empty plate: baseline.json holds each well's background per channel, [channel][well].</summary>
        public static Experiment CreateBaselineMeasurementExperiment(PlateType plateType)
        {
            return CreateMeasurementExperiment(plateType, ExperimentPurpose.BaselineMeasurement, (well, dye) => false);
        }

        /// <summary>Every well with every dye: proportion.json holds each well's reading over the plate's mean.</summary>
        public static Experiment CreateProportionMeasurementExperiment(PlateType plateType)
        {
            return CreateMeasurementExperiment(plateType, ExperimentPurpose.ProportionMeasurement, (well, dye) => true);
        }

        /// <summary>Every well with every dye: referencegain.json holds the gain per channel that brings the plate's mean to ReferenceLevel.</summary>
        public static Experiment CreateReferenceGainMeasurementExperiment(PlateType plateType)
        {
            return CreateMeasurementExperiment(plateType, ExperimentPurpose.ReferenceGainMeasurement, (well, dye) => true);
        }

        /// <summary>Dye k alone in column k, the other columns empty: crosstalk.json holds what each channel reads of each dye.</summary>
        public static Experiment CreateCrosstalkCorrectionParameterMeasurementExperiment(PlateType plateType)
        {
            return CreateMeasurementExperiment(plateType, ExperimentPurpose.CrosstalkCorrectionParameterMeasurement, (well, dye) => well % plateType.ColumnCount == dye);
        }

        /// <summary>As the crosstalk measurement; crosstalkgain.json holds the crosstalk taken back to equal gains.</summary>
        public static Experiment CreateCrosstalkGainParameterMeasurementExperiment(PlateType plateType)
        {
            return CreateMeasurementExperiment(plateType, ExperimentPurpose.CrosstalkGainParameterMeasurement, (well, dye) => well % plateType.ColumnCount == dye);
        }

        /// <summary>A plate with the dyes of DyeHelper.UsedDyes where hasDye(well index, dye index) says, read five times at 60 °C.</summary>
        static Experiment CreateMeasurementExperiment(PlateType plateType, string purpose, Func<int, int, bool> hasDye)
        {
            var exp = new Experiment { Plate = new Plate(plateType), ColumnSetting = ColumnSetting.CreateDefault() };
            exp.Experiment_Property.Name = I18nHelper.GetMessage("ExperimentPurpose." + purpose) + DateTime.Now.ToString("_yyyyMMddHHmmss");
            exp.Experiment_Property.Purpose = purpose;
            // The gain MainWindow sets before a crosstalk or baseline measurement (GainSettingConfig.SetDefaultGain).
            if (GainSettingConfig.Gains != null) exp.Calibration.Gain.Values = (int[])GainSettingConfig.Gains.Clone();
            exp.Dye_Collection.AddRange(DyeHelper.UsedDyes.Where(d => !d.IsEmpty).Select(d => new Dye(d.Name, d.Channel, false)));
            foreach (var dye in exp.Dye_Collection)
            {
                var detector = new Detector { Name = dye.Name };
                detector.Assays.Add(new Assay { Detector = detector, Name = dye.Name, TubeName = "1", Dye = dye });
                exp.Detector_Collection.Add(detector);
            }
            foreach (var well in exp.Plate.Wells)
            {
                for (int k = 0; k < exp.Detector_Collection.Count; k++)
                {
                    if (!hasDye(well.WellIndex, k)) continue;
                    var detector = exp.Detector_Collection[k];
                    well.Tasks.Add(new DetectorTask
                    {
                        DetectorName = detector.Name,
                        AssayTasks = { new AssayTask { Assay = detector.Assays[0], TaskType = AssayTaskType.Standard, KnownConcentration = DyeQuantity } }
                    });
                }
            }
            var program = exp.Run_Program;
            program.IsCoverEnabled = true;
            program.CoverTemp = 105;
            program.RunMode = 2;
            program.Stages.Add(new RunStage { CycleCount = 5, Steps = { new RunStep { TargetTemp = 60, HoldSeconds = 10, RampRate = 4, IsScan = true } } });
            return exp;
        }

        /// <summary>Writes the file a finished measurement run gives; pmt is the gain each channel was read at.</summary>
        internal static void SaveMeasurementResult(Experiment exp, double[] pmt)
        {
            string serial = FileHelper.AsFileName(exp.RunInfo.SerialNo);
            var level = MeasuredLevels(exp);
            var files = AppHelper.ConfigFile;
            switch (exp.Experiment_Property.Purpose)
            {
                case ExperimentPurpose.BaselineMeasurement:
                    files.GetFile<double[][]>(serial, BaselineFileName).Save(level);
                    break;
                case ExperimentPurpose.ProportionMeasurement:
                    var proportions = level.Select(ch => ch.Select(v => v / ch.Average()).ToArray()).ToArray();
                    files.GetFile<FlrProportionParameter>(serial, ProportionFileName).Save(new FlrProportionParameter { Proportions = proportions });
                    break;
                case ExperimentPurpose.ReferenceGainMeasurement:
                    var gains = level.Select((ch, i) => (int)Math.Round(pmt[i] * ReferenceLevel / ch.Average())).ToArray();
                    files.GetFile<Gain>(serial, ReferenceGainFileName).Save(new Gain { Values = gains });
                    break;
                case ExperimentPurpose.CrosstalkCorrectionParameterMeasurement:
                    files.GetFile<CrosstalkParameter>(serial, CrosstalkFileName).Save(new CrosstalkParameter { Coefficients = MeasuredCrosstalk(exp, level) });
                    break;
                case ExperimentPurpose.CrosstalkGainParameterMeasurement:
                    var crosstalk = MeasuredCrosstalk(exp, level).Select((row, from) => row.Select((c, to) => c * pmt[from] / pmt[to]).ToArray()).ToArray();
                    files.GetFile<CrosstalkParameter>(serial, CrosstalkGainFileName).Save(new CrosstalkParameter { Coefficients = crosstalk });
                    break;
            }
        }

        /// <summary>Per dye channel and well, the mean reading of the run's later half (the first scans may still rise).</summary>
        static double[][] MeasuredLevels(Experiment exp)
        {
            var scans = exp.RawData.Skip(exp.RawData.Count / 2).ToList();
            int channels = Math.Min(exp.GetValidChannelCount(), scans[0].Intensities.Length);
            return Enumerable.Range(0, channels)
                .Select(ch => Enumerable.Range(0, exp.GetWellCount()).Select(w => scans.Average(s => s.Intensities[ch][w])).ToArray()).ToArray();
        }

        /// <summary>
        /// Coefficients[from][to]: the background-free reading of channel to over that of channel from, in the
        /// wells of dye from alone; the background is the empty wells' reading.
        /// </summary>
        static double[][] MeasuredCrosstalk(Experiment exp, double[][] level)
        {
            var empty = WellsWithDye(exp, t => true, false);
            var background = level.Select(ch => empty.Count == 0 ? 0 : empty.Average(w => ch[w])).ToArray();
            return level.Select((x, from) =>
            {
                var dyed = WellsWithDye(exp, t => t.ChannelIndex == from, true);
                if (dyed.Count == 0) return level.Select((y, to) => to == from ? 1.0 : 0).ToArray();
                var signal = level.Select((ch, to) => dyed.Average(w => ch[w]) - background[to]).ToArray();
                return signal.Select(s => s / signal[from]).ToArray();
            }).ToArray();
        }

        static List<int> WellsWithDye(Experiment exp, Func<AssayTask, bool> task, bool with)
        {
            return exp.Plate.Wells.Where(w => w.FindAssayTasks(t => t.Assay != null && task(t)).Any() == with).Select(w => w.WellIndex).ToList();
        }
    }
}
