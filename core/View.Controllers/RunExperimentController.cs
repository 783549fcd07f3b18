using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Instrument;
using Newtonsoft.Json;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Models.RealTimePCRModel;
using PellaRa.BridaRa.Models.WellFactors;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.Configs;
using PellaRa.BridaRa.Services.ExperimentEditHelpers;

namespace PellaRa.BridaRa.View.Controllers
{
    /// <summary>Where a run stands, as the run pages show it: stage, step and cycle from 0, temperatures in °C, times in seconds.</summary>
    public class RuntimeInfo
    {
        public int RunStage { get; set; }
        public int RunStep { get; set; }
        public int RunCycle { get; set; }
        public int CycleCount { get; set; }
        public double CoverTemp { get; set; }

        /// <summary>The block temperature; under a gradient LeftTemp is its left and Temp4 its right side.</summary>
        public double RealTemp { get; set; }

        public double TargetTemp { get; set; }
        public double LeftTemp { get; set; }
        public double Temp4 { get; set; }
        public int RunSeconds { get; set; }
        public int LeaveRunSeconds { get; set; }

        /// <summary>Set while the gain is being adjusted, before the program itself runs.</summary>
        public bool IsAutoGaining { get; set; }
    }

    /// <summary>One run of an experiment: the latest runtime info (null before the first status) and the warnings not yet shown.</summary>
    public class RunExperimentContext
    {
        readonly ConcurrentQueue<string> warnings = new ConcurrentQueue<string>();

        internal RunExperimentContext(Experiment experiment)
        {
            Experiment = experiment;
        }

        public Experiment Experiment { get; }
        public RuntimeInfo RuntimeInfo { get; internal set; }
        public bool IsRunning { get; internal set; }
        public bool IsCoverTempControling { get; internal set; }

        internal void AddWarning(string message)
        {
            warnings.Enqueue(message);
        }

        /// <summary>The warnings raised since the last call.</summary>
        public List<string> TakeWarnings()
        {
            var list = new List<string>();
            string message;
            while (warnings.TryDequeue(out message)) list.Add(message);
            return list;
        }
    }

    /// <summary>
    /// Runs an experiment on the connected instrument: sends its program and plate, then follows the run on a
    /// background thread, adding the scans to the experiment's raw data and the temperatures to its run info.
    /// Changes to the experiment and RunCompleted go through the starting thread's synchronization context
    /// (the UI thread), so that the pages read the experiment on their own thread.
    /// </summary>
    public class RunExperimentController
    {
        /// <summary>Milliseconds between two status reads.</summary>
        public static int PollInterval { get; set; } = 500;

        const double DefaultCoverTemp = 105, SampleQuantity = 1e4, AutoGainLevel = 1500, MinPmt = 300, MaxPmt = GainSettingConfig.MaxGain;
        static readonly SimRunState[] Ended = { SimRunState.Finished, SimRunState.Stopped, SimRunState.Idle };

        readonly PcrInstrument instrument = PcrInstrument.Current;
        readonly SimProgram program;
        readonly SimPlate plate;
        readonly object polling = new object();
        SynchronizationContext ui;
        List<ChannelValue> devicePmt, runPmt;
        int autoGainWell = -1, failures;
        volatile bool autoGaining, stopped;

        public RunExperimentController(Experiment experiment)
        {
            RunExperimentContext = new RunExperimentContext(experiment);
            program = ToSimProgram(experiment.Run_Program);
            plate = ToSimPlate(experiment);
        }

        public RunExperimentContext RunExperimentContext { get; }

        /// <summary>Raised once the run has ended and the experiment holds its end.</summary>
        public event EventHandler RunCompleted;

        Experiment Experiment
        {
            get { return RunExperimentContext.Experiment; }
        }

        /// <summary>
        /// Starts the run. With an auto-gain experiment, autoGainWellName names the well whose reading sets each
        /// channel's gain (any other text: the brightest filled well of the channel). Throws InstrumentException.
        /// </summary>
        public void Start(string autoGainWellName)
        {
            if (!instrument.IsConnected) throw new InstrumentException("The instrument is not connected.");
            if (instrument.IsBusy) throw new InstrumentException("The instrument is busy.");
            ui = SynchronizationContext.Current;
            var exp = Experiment;
            instrument.ReadPMTInfo();
            runPmt = devicePmt = instrument.PMT;
            instrument.SetScanMethod(ScanMethodHelper.Parse(AppHelper.UserConfig.ScanMethod));
            if (exp.Calibration.Gain.GainType == GainType.Auto_Gain)
            {
                var well = exp.Plate.Wells.FirstOrDefault(w => w.Name == autoGainWellName);
                autoGainWell = well == null ? -1 : well.WellIndex;
                autoGaining = true;
            }
            else
            {
                // A gain set per channel (GainSetting_W) is the PMT the run reads at; Finish gives the instrument's back.
                var gains = exp.Calibration.Gain.Values;
                if (gains != null && gains.Any(g => g > 0))
                {
                    runPmt = devicePmt.Select(p => new ChannelValue { Channel = p.Channel, Value = p.Channel < gains.Length && gains[p.Channel] > 0 ? gains[p.Channel] : p.Value }).ToList();
                    instrument.SetPMTInfo(runPmt);
                }
                instrument.StartRun(program, plate);
            }
            var info = exp.RunInfo;
            info.SerialNo = instrument.SerialNo;
            info.StartTime = DateTime.Now;
            info.EndTime = DateTime.MinValue;
            info.Program = exp.Run_Program.DeepClone();
            info.Temps = new List<TempRecord>();
            exp.RawData = new RawFlrDataCollection();
            exp.CaliIntensities = null;
            exp.RunState = RunStatus.RUNNING;
            if (ExperimentPurpose.IsNormalExperiment(exp)) LoadCorrections(exp);
            RunExperimentContext.IsRunning = true;
            RunExperimentContext.IsCoverTempControling = true;
            new Thread(Follow) { IsBackground = true, Name = "Run" }.Start();
        }

        /// <summary>Takes the instrument's corrections for this serial number, as the analysis reads them.</summary>
        void LoadCorrections(Experiment exp)
        {
            try
            {
                var crosstalk = AppHelper.ConfigFile.GetCrosstalkFile(exp.RunInfo.SerialNo);
                if (crosstalk.Exists()) exp.Calibration.Crosstalk = crosstalk.Load().Model;
                var proportion = AppHelper.ConfigFile.GetFlrProportionFile(exp.RunInfo.SerialNo);
                if (proportion.Exists()) exp.Calibration.FlrProportion = proportion.Load().Model;
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException)
            {
                AppHelper.Logger.Error(ex);
                RunExperimentContext.AddWarning(ex.Message);
            }
        }

        public void Stop()
        {
            stopped = true;
            instrument.Stop();
        }

        public void PlusCycle()
        {
            instrument.PlusCycle();
        }

        public void MinusCycle()
        {
            instrument.MinusCycle();
        }

        public void SkipCurrentRunStage()
        {
            instrument.SkipStage();
        }

        /// <summary>Reads the status now, so that the remaining time follows a changed program at once.</summary>
        public void SendRemTime()
        {
            Poll(false);
        }

        void Follow()
        {
            try
            {
                if (autoGaining) AutoGain();
                while (Poll(true)) Thread.Sleep(PollInterval);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                RunExperimentContext.AddWarning(ex.Message);
            }
            Finish();
        }

        /// <summary>
        /// Reads the plate once at the first scanning step's temperature and sets each channel's PMT so that the
        /// chosen well (or the channel's brightest filled well) reads AutoGainLevel; the gains go to the experiment.
        /// </summary>
        void AutoGain()
        {
            var gainRead = new SimProgram { CoverTemperature = program.CoverTemperature };
            var scanStep = program.Stages.SelectMany(s => s.Steps).FirstOrDefault(s => s.Scan) ?? program.Stages[0].Steps[0];
            gainRead.Stages.Add(new SimStage { Steps = { new SimStep { Temperature = scanStep.Temperature, Seconds = 1, Scan = true } } });
            RunExperimentContext.RuntimeInfo = new RuntimeInfo { IsAutoGaining = true };
            instrument.StartRun(gainRead, plate);
            while (Poll(false)) Thread.Sleep(PollInterval);
            var scan = instrument.ReadScans().LastOrDefault();
            if (scan == null || stopped) return;
            runPmt = devicePmt.Select(p =>
            {
                var values = scan.Values[p.Channel];
                var wells = autoGainWell >= 0 ? new[] { autoGainWell } : plate.Wells.Where(w => w.Channels.Contains(p.Channel)).Select(w => w.Index).ToArray();
                double level = wells.Length == 0 ? 0 : wells.Max(w => values[w]);
                double pmt = level > 0 ? Math.Max(MinPmt, Math.Min(MaxPmt, Math.Round(p.Value * AutoGainLevel / level))) : p.Value;
                return new ChannelValue { Channel = p.Channel, Value = pmt };
            }).ToList();
            instrument.SetPMTInfo(runPmt);
            var gains = runPmt.Select(p => (int)p.Value).ToArray();
            Apply(() => Experiment.Calibration.Gain.Values = gains);
            autoGaining = false;
            if (!stopped) instrument.StartRun(program, plate);
        }

        /// <summary>Reads the status, and with record the new scans and the temperature into the experiment; false once the run has ended.</summary>
        bool Poll(bool record)
        {
            SimStatus status;
            List<SimScan> scans = null;
            lock (polling)
            {
                try
                {
                    status = instrument.ReadStatus();
                    if (record && !autoGaining) scans = instrument.ReadScans();
                    failures = 0;
                }
                catch (InstrumentException ex)
                {
                    if (failures++ == 0) RunExperimentContext.AddWarning(I18nHelper.GetMessage("RunWarning.NoAnswer", ex.Message));
                    return instrument.IsConnected;
                }
                RunExperimentContext.IsCoverTempControling = status.State == SimRunState.CoverHeating;
                // While the gain is adjusted no remaining time is told: the run pages take the first one as the total.
                RunExperimentContext.RuntimeInfo = new RuntimeInfo
                {
                    RunStage = status.Stage, RunStep = status.Step, RunCycle = status.Cycle, CycleCount = status.CycleCount,
                    CoverTemp = status.CoverTemp, RealTemp = status.BlockTemp, TargetTemp = status.TargetTemp,
                    LeftTemp = status.LeftTemp, Temp4 = status.RightTemp, RunSeconds = status.ElapsedSeconds,
                    LeaveRunSeconds = autoGaining ? 0 : status.RemainingSeconds, IsAutoGaining = autoGaining
                };
            }
            if (scans != null) Apply(() => Record(status, scans));
            return !Ended.Contains(status.State);
        }

        void Record(SimStatus status, List<SimScan> scans)
        {
            var exp = Experiment;
            var temps = exp.RunInfo.Temps;
            if (temps.Count == 0 || temps[temps.Count - 1].Seconds < status.ElapsedSeconds)
            {
                temps.Add(new TempRecord { Seconds = status.ElapsedSeconds, RealTemp = Tenths(status.BlockTemp), CoverTemp = Tenths(status.CoverTemp), TargetTemp = Tenths(status.TargetTemp) });
            }
            // Cycles added or taken during the run become part of the program.
            if (status.IsRunning && status.Stage < exp.RunInfo.Program.Stages.Count && status.CycleCount > 0)
            {
                exp.RunInfo.Program.Stages[status.Stage].CycleCount = status.CycleCount;
                if (status.Stage < exp.Run_Program.Stages.Count) exp.Run_Program.Stages[status.Stage].CycleCount = status.CycleCount;
            }
            foreach (var scan in scans)
            {
                exp.RawData.Add(new RawFlrData
                {
                    StageIndex = scan.Stage, StepIndex = scan.Step, CycleIndex = scan.Cycle, Temperature = scan.Temperature,
                    IsCalibrated = new bool[scan.Values.Length], Intensities = scan.Values
                });
            }
            if (scans.Count > 0) exp.RunFlrIntensityVersion++;
        }

        void Finish()
        {
            var context = RunExperimentContext;
            try
            {
                if (runPmt != devicePmt && instrument.IsConnected) instrument.SetPMTInfo(devicePmt);
            }
            catch (InstrumentException ex)
            {
                context.AddWarning(ex.Message);
            }
            Apply(() =>
            {
                var exp = Experiment;
                exp.RunInfo.EndTime = DateTime.Now;
                exp.RunState = exp.HasResult() ? RunStatus.FINISH : RunStatus.NONE;
                if (exp.HasResult() && !ExperimentPurpose.IsNormalExperiment(exp))
                {
                    try
                    {
                        ExperimentEditor.SaveMeasurementResult(exp, runPmt.Select(p => p.Value).ToArray());
                    }
                    catch (Exception ex)
                    {
                        AppHelper.Logger.Error(ex);
                        context.AddWarning(ex.Message);
                    }
                }
                else if (exp.HasResult())
                {
                    try
                    {
                        ServiceHelper.GetAnalysisService().Analyze(exp);
                    }
                    catch (Exception ex)
                    {
                        AppHelper.Logger.Error(ex);
                        context.AddWarning(ex.Message);
                    }
                }
                context.IsRunning = false;
                context.IsCoverTempControling = false;
                if (RunCompleted != null) RunCompleted(this, EventArgs.Empty);
            });
        }

        void Apply(Action change)
        {
            if (ui == null) change();
            else ui.Send(x => change(), null);
        }

        static int Tenths(double temperature)
        {
            return (int)Math.Round(temperature * 10);
        }

        /// <summary>Stage by stage and step by step the model's program, so that the instrument's indexes are the model's.</summary>
        internal static SimProgram ToSimProgram(RunProgram model)
        {
            var result = new SimProgram { CoverTemperature = !model.IsCoverEnabled ? 0 : model.CoverTemp > 0 ? model.CoverTemp : DefaultCoverTemp };
            foreach (var stage in model.Stages)
            {
                bool endless = stage.StageType == RunStageType.InfiniteHoldStage;
                result.Stages.Add(new SimStage
                {
                    Cycles = Math.Max(1, stage.CycleCount),
                    Melt = stage.StageType == RunStageType.MeltStage,
                    Steps = stage.Steps.Select(s => new SimStep
                    {
                        Temperature = s.TargetTemp, Seconds = endless ? 0 : Math.Max(1, s.HoldSeconds), Ramp = s.RampRate, Scan = s.IsScan, Gradient = s.GradTemp ?? 0,
                        Touchdown = s.LadderTemp ?? 0, Extension = s.ExtensionSeconds ?? 0, FromCycle = s.ExtensionBeginCycle
                    }).ToList()
                });
            }
            return result;
        }

        /// <summary>
        /// The filled wells: the channels of their assays, and their template: a standard's quantity, none for
        /// no-template and negative controls, SampleQuantity for the other tasks.
        /// </summary>
        internal static SimPlate ToSimPlate(Experiment experiment)
        {
            var result = new SimPlate { WellCount = experiment.GetWellCount() };
            foreach (var well in experiment.Plate.Wells)
            {
                var tasks = well.FindAssayTasks(t => t.Assay != null).ToList();
                if (tasks.Count == 0) continue;
                result.Wells.Add(new SimWell
                {
                    Index = well.WellIndex,
                    Channels = tasks.Select(t => (int)t.ChannelIndex).Distinct().ToArray(),
                    Quantity = tasks.Max(t => t.TaskType == AssayTaskType.Standard ? t.KnownConcentration
                        : t.TaskType == AssayTaskType.NTC || t.TaskType == AssayTaskType.NegativeControl ? 0 : SampleQuantity)
                });
            }
            return result;
        }
    }
}
