using System;
using System.Windows.Threading;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Controllers;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Common;

// The run control of core/View.Controllers for the program's document class. In PellaRa.BridaRa.View, the
// namespace around every page, since SubMainWindow_P names RunExperimentManager without a using for it.
namespace PellaRa.BridaRa.View
{
    /// <summary>The program's one run manager.</summary>
    public class RunExperimentManager : RunExperimentManager<PcrDocument>
    {
        public static RunExperimentManager Instance { get; } = new RunExperimentManager();

        /// <summary>
        /// A run starts from a cleared experiment; while it runs, the document's runtime view model follows
        /// the run control's readings; a finished normal run has been analysed, which the pages hear, and
        /// the document shows its analysis.
        /// </summary>
        RunExperimentManager() : base(document => document.Experiment)
        {
            OnRunRequired += document => document.ExperimentViewModel.ClearRunAndResult();
            OnRunStarted += document =>
            {
                var context = RunExperimentContext;
                var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(RunExperimentController.PollInterval) };
                timer.Tick += (s, e) =>
                {
                    document.ExperimentViewModel.RunMonitorViewModel.RuntimeInfoViewModel.RuntimeInfo = context.RuntimeInfo;
                    if (!context.IsRunning) timer.Stop();
                };
                timer.Start();
            };
            OnRunCompleted += document =>
            {
                var exp = document.Experiment;
                if (exp.HasResult() && ExperimentPurpose.IsNormalExperiment(exp))
                {
                    document.ExperimentViewModel.FireAnalysisSuccessEvent();
                    (document.MainPage as ISubMainWindowPage)?.NavigateToRun(document);
                }
                // The run pages' timers have stopped: the warnings of the run's end are shown here.
                new RunWarningMessageManager(document).ShowIfExists();
            };
        }
    }

    public class PcrRunHelper : PcrRunHelper<PcrDocument>
    {
        public PcrRunHelper(PcrDocument document) : base(RunExperimentManager.Instance, document)
        {
        }

        public static StartRunCheckResult CheckIsRunEnable(PcrDocument document)
        {
            return CheckIsRunEnable(document.Experiment);
        }

        /// <summary>
        /// Starts the document's run. An auto-gain experiment without a well given asks for the well first
        /// (cancel: no run). An instrument that refuses is shown.
        /// </summary>
        public new void StartRun(string autoGainWellName)
        {
            try
            {
                var experiment = Document.Experiment;
                if (autoGainWellName == null && experiment.Calibration.Gain.GainType == GainType.Auto_Gain)
                {
                    var window = ControlCreator.Create<ISelectAutoGainWellWindow>();
                    window.Exper = experiment;
                    window.SelectedWellName = I18nHelper.GetMessage("Setup.AutoGain.AutoSelectWell");
                    if (window.ShowDialog() != true) return;
                    autoGainWellName = window.SelectedWellName;
                }
                base.StartRun(autoGainWellName);
            }
            catch (InstrumentException ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBox.ShowError(ex.Message);
            }
        }
    }

    public class RunWarningMessageManager
    {
        readonly PcrDocument document;

        public RunWarningMessageManager(PcrDocument document)
        {
            this.document = document;
        }

        /// <summary>Shows, each once, the warnings the document's run has raised since the last call.</summary>
        public void ShowIfExists()
        {
            var manager = RunExperimentManager.Instance;
            if (manager.OwnerDocument != document || manager.RunExperimentContext == null) return;
            foreach (var message in manager.RunExperimentContext.TakeWarnings()) MsgBox.ShowWarning(message);
        }
    }
}
