using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Models.RealTimePCRModel;
using PellaRa.BridaRa.View.Controllers;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>
    /// The run method: adding, moving or removing stages rewrites the experiment's Run_Program.Stages;
    /// the Ct analysis's used stages follow their stages (a removed stage is dropped).
    /// </summary>
    public class RunMethodViewModel : ViewModelBase
    {
        private readonly Experiment experiment;

        public RunMethodViewModel(Experiment experiment)
        {
            this.experiment = experiment;
            Load();
        }

        public event EventHandler OnSetupOptionsImported;

        public ObservableCollection<RunStageViewModel> RunStages { get; private set; }

        /// <summary>Lid temperature (°C) and reaction volume (µl) of the run program.</summary>
        public double CoverTemp
        {
            get { return experiment.Run_Program.CoverTemp; }
            set { experiment.Run_Program.CoverTemp = value; OnPropertyChanged(nameof(CoverTemp)); }
        }

        public int TubeVolume
        {
            get { return experiment.Run_Program.TubeVolume; }
            set { experiment.Run_Program.TubeVolume = value; OnPropertyChanged(nameof(TubeVolume)); }
        }

        public void Reload()
        {
            Load();
            OnPropertyChanged(nameof(RunStages));
            OnPropertyChanged(nameof(CoverTemp));
            OnPropertyChanged(nameof(TubeVolume));
            OnSetupOptionsImported?.Invoke(this, EventArgs.Empty);
        }

        private void Load()
        {
            RunStages = new ObservableCollection<RunStageViewModel>(experiment.Run_Program.Stages.Select(s => new RunStageViewModel(s)));
            RunStages.CollectionChanged += (s, e) =>
            {
                var ctSetting = experiment.Analysis.Setting.CtSetting;
                var used = experiment.Run_Program.Stages.Where((stage, i) => ctSetting.UsedStages.Contains(i)).ToList();
                experiment.Run_Program.Stages.Clear();
                experiment.Run_Program.Stages.AddRange(RunStages.Select(vm => vm.RunStage));
                ctSetting.UsedStages = used.Select(stage => experiment.Run_Program.Stages.IndexOf(stage)).Where(i => i >= 0).ToArray();
            };
        }
    }

    /// <summary>
    /// A stage: its settings write through to the RunStage, and adding, moving or removing steps
    /// rewrites RunStage.Steps. SelectedIdx is the selected step (-1 none).
    /// </summary>
    public class RunStageViewModel : ViewModelBase
    {
        private int selectedIdx = -1;

        public RunStageViewModel(RunStage stage)
        {
            RunStage = stage;
            Steps = new ObservableCollection<RunStepViewModel>(stage.Steps.Select(s => new RunStepViewModel(s) { RunStageViewModel = this }));
            Steps.CollectionChanged += Steps_CollectionChanged;
        }

        public RunStage RunStage { get; private set; }
        public ObservableCollection<RunStepViewModel> Steps { get; private set; }

        public RunStageType StageType
        {
            get { return RunStage.StageType; }
            set
            {
                RunStage.StageType = value;
                OnPropertyChanged(nameof(StageType));
            }
        }

        public int CycleCount
        {
            get { return RunStage.CycleCount; }
            set
            {
                RunStage.CycleCount = value;
                OnPropertyChanged(nameof(CycleCount));
                OnPropertyChanged(nameof(MaxExtionBeginCycle));
            }
        }

        public int SelectedIdx
        {
            get { return selectedIdx; }
            set
            {
                selectedIdx = value;
                OnPropertyChanged(nameof(SelectedIdx));
                foreach (var step in Steps)
                {
                    step.OnPropertyChanged(nameof(RunStepViewModel.IsSelected));
                }
            }
        }

        /// <summary>The cycles a step's touchdown or extension can start at: 1 to the stage's cycle count.</summary>
        public int MaxExtionBeginCycle => Math.Max(1, CycleCount);
        public int MinExtionBeginCycle => 1;

        private void Steps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (RunStepViewModel step in e.NewItems ?? new RunStepViewModel[0])
            {
                step.RunStageViewModel = this;
            }
            RunStage.Steps = Steps.Select(s => s.RunStep).ToList();
            foreach (var step in Steps)
            {
                step.OnPropertyChanged(nameof(RunStepViewModel.IsLastMeltSetp));
            }
        }
    }

    /// <summary>A step: its settings write through to the RunStep. FromTemp, the temperature the step starts from, is for display only.</summary>
    public class RunStepViewModel : ViewModelBase
    {
        private double fromTemp;

        public RunStepViewModel(RunStep step)
        {
            RunStep = step;
        }

        public RunStep RunStep { get; private set; }
        public RunStageViewModel RunStageViewModel { get; set; }

        public double TargetTemp
        {
            get { return RunStep.TargetTemp; }
            set { RunStep.TargetTemp = value; OnPropertyChanged(nameof(TargetTemp)); OnGradChanged(); }
        }

        public double FromTemp
        {
            get { return fromTemp; }
            set { Set(ref fromTemp, value); }
        }

        public int HoldSeconds
        {
            get { return RunStep.HoldSeconds; }
            set { RunStep.HoldSeconds = value; OnPropertyChanged(nameof(HoldSeconds)); }
        }

        public double RampRate
        {
            get { return RunStep.RampRate; }
            set { RunStep.RampRate = value; OnPropertyChanged(nameof(RampRate)); }
        }

        public bool IsScan
        {
            get { return RunStep.IsScan; }
            set { RunStep.IsScan = value; OnPropertyChanged(nameof(IsScan)); }
        }

        public double? GradTemp
        {
            get { return RunStep.GradTemp; }
            set { RunStep.GradTemp = value; OnPropertyChanged(nameof(GradTemp)); OnGradChanged(); }
        }

        /// <summary>The block temperature at the middle and at the last column under the gradient; null without one.</summary>
        public double? GradMidTemp => TargetTemp + GradTemp / 2;
        public double? GradEndTemp => TargetTemp + GradTemp;

        private void OnGradChanged()
        {
            OnPropertyChanged(nameof(GradMidTemp));
            OnPropertyChanged(nameof(GradEndTemp));
        }

        /// <summary>The step is the stage's SelectedIdx.</summary>
        public bool IsSelected => RunStageViewModel != null && RunStageViewModel.SelectedIdx >= 0
            && RunStageViewModel.SelectedIdx < RunStageViewModel.Steps.Count && RunStageViewModel.Steps[RunStageViewModel.SelectedIdx] == this;

        /// <summary>The last step of a melt stage, which must stay.</summary>
        public bool IsLastMeltSetp => RunStageViewModel != null && RunStageViewModel.StageType == RunStageType.MeltCurve
            && RunStageViewModel.Steps.LastOrDefault() == this;
    }

    /// <summary>What the run pages show: the recorded run and the live state.</summary>
    public class RunMonitorViewModel : ViewModelBase
    {
        public RunMonitorViewModel(Experiment experiment)
        {
            RunInfoViewModel = new RunInfoViewModel(experiment);
            RuntimeInfoViewModel = new RuntimeInfoViewModel(experiment);
        }

        public RunInfoViewModel RunInfoViewModel { get; private set; }

        /// <summary>Replaced by a blank one when the run and results are cleared.</summary>
        public RuntimeInfoViewModel RuntimeInfoViewModel { get; set; }
    }

    /// <summary>The experiment's recorded run (read through, so it follows a cleared RunInfo).</summary>
    public class RunInfoViewModel : ViewModelBase
    {
        private readonly Experiment experiment;

        public RunInfoViewModel(Experiment experiment)
        {
            this.experiment = experiment;
        }

        /// <summary>The program sent to the instrument; null before a run.</summary>
        public RunProgram Program => experiment.RunInfo.Program;

        public List<TempRecord> Temps => experiment.RunInfo.Temps;
    }

    /// <summary>
    /// The live state of a run, as the run control last read it from the instrument (RuntimeInfo,
    /// all zero before the first reading). Stage, step and cycle are 0-based; temperatures in °C;
    /// times in seconds.
    /// </summary>
    public class RuntimeInfoViewModel : ViewModelBase
    {
        private RuntimeInfo runtimeInfo = new RuntimeInfo();

        public RuntimeInfoViewModel(Experiment experiment)
        {
            Experiment = experiment;
        }

        public Experiment Experiment { get; private set; }

        public int RunStage => runtimeInfo.RunStage;
        public int RunStep => runtimeInfo.RunStep;
        public int RunCycle => runtimeInfo.RunCycle;
        public int CycleCount => runtimeInfo.CycleCount;
        public double CoverTemp => runtimeInfo.CoverTemp;
        public double RealTemp => runtimeInfo.RealTemp;
        public double TargetTemp => runtimeInfo.TargetTemp;

        /// <summary>Seconds left; 0 while unknown.</summary>
        public int LeaveRunSeconds => runtimeInfo.LeaveRunSeconds;

        /// <summary>Seconds run so far.</summary>
        public int RunSeconds => runtimeInfo.RunSeconds;

        /// <summary>Setting it (null: no change) changes every value above.</summary>
        public RuntimeInfo RuntimeInfo
        {
            get { return runtimeInfo; }
            set
            {
                if (value == null || value == runtimeInfo) return;
                runtimeInfo = value;
                OnPropertyChanged(string.Empty);
            }
        }
    }
}
