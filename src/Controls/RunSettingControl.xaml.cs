/*
 * A WPF user control that shows the live status of a PCR run for one document and hosts the start,
 * stop, add-cycle, remove-cycle and skip-stage buttons. The Document setter prepares a
 * PcrRunHelper and the idle or running layout, and each runtime snapshot assigned to RuntimeInfo
 * rewrites the status text blocks and remembers some of its values for the next one. The control
 * subscribes to the shared RunExperimentManager.Instance in its constructor and unsubscribes in
 * Dispose. Cycle edits set a flag so a later snapshot can fetch the remaining time again and
 * recompute the total. Document must be set before RuntimeInfo is assigned, because the setter
 * reads Document.Experiment without a null check.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.OperationLogSystem;
using PellaRa.BridaRa.View.Controllers;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls {
    public partial class RunSettingControl : UserControl, IDisposable {
        /// <summary>
        /// Values from the previous snapshot, with -1 meaning none seen yet; lastRunStage and
        /// lastCycleCount are compared in the RuntimeInfo setter to detect that a cycle edit has
        /// shown up.
        /// </summary>
        private int lastRunStage = -1;
        private int lastRunStep = -1;
        private int lastRunCycle = -1;
        private int lastCycleCount = -1;
        /// <summary>
        /// Created only when the document has no result yet; while it is null, the start button
        /// passes its checks and saves but starts nothing.
        /// </summary>
        PcrRunHelper pcrRunner;
        /// <summary>
        /// Set by the start button and consumed by the first later snapshot whose remaining seconds
        /// are positive.
        /// </summary>
        bool isFirstRun = false;
        /// <summary>
        /// Set after a successful add-cycle, remove-cycle or skip-stage request, and cleared once
        /// the snapshot shows a different stage or cycle count.
        /// </summary>
        bool isChgRunProg = false;

        /// <summary>
        /// Write-only property: a null snapshot or a cover temperature of exactly 0 is treated as
        /// no data and blanks all status fields.
        /// </summary>
        public RuntimeInfoViewModel RuntimeInfo {
            set {
                if(value == null || value.CoverTemp == 0) {
                    clearAllStatus();
                    return;
                }

                if(Document.Experiment.RunInfo != null) {
                    txbSerialNo.Text = Document.Experiment.RunInfo.SerialNo;
                    txbSerialNo2.Text = Document.Experiment.RunInfo.SerialNo;
                }

                // While the cover is being brought to temperature, only the cover temperature is
                // shown and every other field is left blank.
                if(RunExperimentController != null && RunExperimentController.RunExperimentContext.IsCoverTempControling) {
                    clearAllStatus();

                    this.txbCoverTemp.Text = value.CoverTemp + I18nHelper.GetMessage("TempUnit");
                }
                else {
                    // The device counters are zero-based and are shown one-based: RunCycle 4 with
                    // CycleCount 40 displays "5/40".
                    this.txbRunStage.Text = (value.RunStage + 1).ToString();
                    this.txbRunCycle.Text = (value.RunCycle + 1) + "/" + value.CycleCount;
                    this.txbRunStep.Text = (value.RunStep + 1).ToString();
                    this.txbCoverTemp.Text = value.CoverTemp + I18nHelper.GetMessage("TempUnit");
                    this.txbRealTemp.Text = value.RealTemp + I18nHelper.GetMessage("TempUnit");
                    this.txbTargetTemp.Text = value.TargetTemp + I18nHelper.GetMessage("TempUnit");
                    this.txbLeaveRunSeconds.Text = SecondToFriendlyTime(value.LeaveRunSeconds);
                    // The total run time is taken from the remaining seconds of the first positive
                    // snapshot after a start, e.g. 5400 seconds gives "001:30:00", and it is
                    // stored in RunInfo so it survives later snapshots.
                    if(value.LeaveRunSeconds > 0) {
                        if(isFirstRun) {
                            isFirstRun = false;
                            sendRemTime();
                            this.txbTotalTime.Text = SecondToFriendlyTime(value.LeaveRunSeconds);
                            value.Experiment.RunInfo.totalTime = this.txbTotalTime.Text;
                        }
                        if(isChgRunProg) {
                            // After a cycle edit, the remaining time is requested and the total
                            // recomputed only once a snapshot reports a different stage or cycle
                            // count than the previous one.
                            if(lastRunStage != value.RunStage || lastCycleCount != value.CycleCount) {
                                isChgRunProg = false;
                                sendRemTime();
                                this.txbTotalTime.Text = SecondToFriendlyTime(value.LeaveRunSeconds);
                                value.Experiment.RunInfo.totalTime = this.txbTotalTime.Text;
                            }
                        }
                    }
                    // A hold stage as the final stage has no end, so the remaining time shows
                    // infinity and the total becomes the elapsed run seconds.
                    if(value.RunStage == value.Experiment.RunInfo.Program.Stages.Count - 1 && value.Experiment.RunInfo.Program.Stages[value.RunStage].StageType == RunStageType.HoldStage) {
                        this.txbLeaveRunSeconds.Text = "∞";
                        this.txbTotalTime.Text = SecondToFriendlyTime(value.RunSeconds); 
                        value.Experiment.RunInfo.totalTime = this.txbTotalTime.Text;
                    }
                }

                SetRunState();
                enableCycControlButtons(value);

                // Always read back from RunInfo, which restores the total time after the
                // cover-temperature branch blanked it through clearAllStatus.
                txbTotalTime.Text = value.Experiment.RunInfo.totalTime;

                // Stored after the comparisons above so that the next snapshot compares against
                // this one.
                lastRunStage = value.RunStage;
                lastRunStep = value.RunStep;
                lastRunCycle = value.RunCycle;
                lastCycleCount = value.CycleCount;
            }
        }


        /// <summary>
        /// Besides blanking the text, resetting the trackers to -1 makes the next snapshot count as
        /// a stage change for any pending cycle edit.
        /// </summary>
        private void clearAllStatus() {
            this.txbRunStage.Text = string.Empty;
            this.txbRunCycle.Text = string.Empty;
            this.txbRunStep.Text = string.Empty;
            this.txbCoverTemp.Text = string.Empty;
            this.txbRealTemp.Text = string.Empty;
            this.txbLeaveRunSeconds.Text = string.Empty;
            this.txbTargetTemp.Text = string.Empty;
            this.txbTotalTime.Text = string.Empty;

            lastRunStage = -1;
            lastRunStep = -1;
            lastRunCycle = -1;
            lastCycleCount = -1;
        }

        private PcrDocument _document;
        public PcrDocument Document {
            get {
                return _document;
            }
            set {
                _document = value;
                // A run helper is made only for documents without results, and the cycle and skip
                // buttons are disabled when the experiment purpose is not a normal experiment.
                if(!_document.Experiment.HasResult()) {
                    this.pcrRunner = new PcrRunHelper(value);
                }
                if (!ExperimentPurpose.IsNormalExperiment(_document.Experiment))
                {
                    this.btnPluseCycle.IsEnabled = false;
                    this.btnMinusCycle.IsEnabled = false;
                    this.btnSkipStage.IsEnabled = false;
                }
                SetRunState();
            }
        }

        private bool isRunning = false;
        /// <summary>
        /// Switches the layout between the idle and running views each time it is set.
        /// </summary>
        public bool IsRunning {
            get {
                return isRunning;
            }
            set {
                isRunning = value;
                ShowHiddenCtrls(isRunning);
            }
        }

        /// <summary>
        /// Resolved from the manager on every access, so it can be null when no run controller
        /// exists.
        /// </summary>
        private RunExperimentController RunExperimentController {
            get {
                return RunExperimentManager.Instance.RunExperimentController;
            }
        }

        /// <summary>
        /// These four subscriptions are the ones Dispose removes.
        /// </summary>
        public RunSettingControl() {
            InitializeComponent();
            RunExperimentManager.Instance.OnRunCompleted += Instance_OnRunCompleted;
            RunExperimentManager.Instance.OnRunStarted += Instance_OnRunStarted;
            RunExperimentManager.Instance.OnRunRequired += Instance_OnRunRequired;
            RunExperimentManager.Instance.PropertyChanged += Instance_PropertyChanged;
            ShowHiddenCtrls(IsRunning);
        }

        /// <summary>
        /// Indexes the stages of Run_Program with the zero-based RunStage; during a melt stage
        /// add-cycle and remove-cycle are disabled, while the skip-stage button keeps its current
        /// state.
        /// </summary>
        private void enableCycControlButtons(RuntimeInfoViewModel runtimeInfo) {
            if (Document == null) {
                return;
            }
            if(!ExperimentPurpose.IsNormalExperiment(Document.Experiment))
            {
                this.btnPluseCycle.IsEnabled = false;
                this.btnMinusCycle.IsEnabled = false;
                this.btnSkipStage.IsEnabled = false;
                return;
            }
            if(Document.Experiment.Run_Program.Stages[runtimeInfo.RunStage].StageType == RunStageType.MeltStage) {
                this.btnPluseCycle.IsEnabled = false;
                this.btnMinusCycle.IsEnabled = false;
            }
            else {
                this.btnPluseCycle.IsEnabled = true;
                this.btnMinusCycle.IsEnabled = true;
            }
        }

        /// <summary>
        /// The state text comes from the localization key "RunStatus." followed by the run state's
        /// enum name, except while the cover temperature is being controlled.
        /// </summary>
        private void SetRunState() {
            if(RunExperimentController == null) {
                this.txbRunState.Text = "";
            }
            else if(RunExperimentController.RunExperimentContext.IsCoverTempControling) {
                this.txbRunState.Text = "" + I18nHelper.GetMessage("RunStatus.CoverTempControling");
            }
            else {
                this.txbRunState.Text = I18nHelper.GetMessage("RunStatus." + this.Document.Experiment.RunState.ToString());
            }

            if(Document.Experiment.RunInfo != null) {
                // DateTime.MinValue is treated as "not set", so a run that has not started or
                // ended shows blank times.
                if(Document.Experiment.RunInfo.StartTime != DateTime.MinValue) {
                    this.txbRunStartTime.Text = Document.Experiment.RunInfo.StartTime.ToString("yyyy/MM/dd HH:mm:ss");
                    this.txbRunStartTime2.Text = Document.Experiment.RunInfo.StartTime.ToString("yyyy/MM/dd HH:mm:ss");
                }
                else {
                    txbRunStartTime.Text = string.Empty;
                    txbRunStartTime2.Text = string.Empty;
                }
                if(Document.Experiment.RunInfo.EndTime != DateTime.MinValue) {
                    this.txbRunEndTime.Text = Document.Experiment.RunInfo.EndTime.ToString("yyyy/MM/dd HH:mm:ss");
                    this.txbRunEndTime2.Text = Document.Experiment.RunInfo.EndTime.ToString("yyyy/MM/dd HH:mm:ss");
                }
                else {
                    txbRunEndTime.Text = string.Empty;
                    txbRunEndTime2.Text = string.Empty;
                }
                txbSerialNo.Text = Document.Experiment.RunInfo.SerialNo;
                txbSerialNo2.Text = Document.Experiment.RunInfo.SerialNo;
            }
        }

        /// <summary>
        /// Running shows the detail grids, the cycle panel, the stop button and the cycle buttons
        /// and hides the start button and the duplicate serial and time panels; idle does the
        /// reverse.
        /// </summary>
        private void ShowHiddenCtrls(bool show) {
            if(show) {
                this.txbSerialNoPanel.Visibility = Visibility.Collapsed;
                this.txbRunStartTime2Panel.Visibility = Visibility.Collapsed;
                this.txbRunEndTime2Panel.Visibility = Visibility.Collapsed;
                this.btnPluseCycle.Visibility = Visibility.Visible;
                this.btnMinusCycle.Visibility = Visibility.Visible;
                this.btnStartRun.Visibility = Visibility.Collapsed;
                this.gridCyclePanel.Visibility = Visibility.Visible;
                this.btnStopRun.Visibility = this.gridCyclePanel.Visibility;
                this.gridDetail1.Visibility = Visibility.Visible;
                this.gridDetail2.Visibility = Visibility.Visible;
                this.gridDetail3.Visibility = Visibility.Visible;
            }
            else {
                // Hidden rather than Collapsed keeps the cycle panel's space in the layout, and
                // the stop button copies this visibility on the next lines.
                this.gridCyclePanel.Visibility = Visibility.Hidden;   
                this.txbSerialNoPanel.Visibility = Visibility.Visible;
                this.txbRunStartTime2Panel.Visibility = Visibility.Visible;
                this.txbRunEndTime2Panel.Visibility = Visibility.Visible;
                this.btnPluseCycle.Visibility = Visibility.Collapsed;
                this.btnMinusCycle.Visibility = Visibility.Collapsed;
                this.btnStopRun.Visibility = this.gridCyclePanel.Visibility;
                this.btnStartRun.Visibility = Visibility.Visible;
                this.gridDetail1.Visibility = Visibility.Collapsed;
                this.gridDetail2.Visibility = Visibility.Collapsed;
                this.gridDetail3.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Days are folded into a three-digit hour field: 90061 seconds (1 day, 1 hour, 1 minute, 1
        /// second) gives "025:01:01".
        /// </summary>
        private string SecondToFriendlyTime(int s) {
            TimeSpan t = TimeSpan.FromSeconds(s);

            return string.Format("{0:000}:{1:00}:{2:00}",
                               t.Hours + t.Days * 24,
                               t.Minutes,
                               t.Seconds);
        }

        private void btnStartRun_Click(object sender, RoutedEventArgs e)
        {
            // The order is permission check, run precondition check, save, then start; any failing
            // step returns before the run starts.
            if(!UserManager.Instance.HasPermission(PermissionItems.StartRun)) {
                MsgBox.ShowError(I18nHelper.GetMessage("Permssion.Error.NoPermission", I18nHelper.GetEnumText(PermissionItems.StartRun)));
                return;
            }
            StartRunCheckResult result = PcrRunHelper.CheckIsRunEnable(Document);
            if(result != StartRunCheckResult.Success) {
                MsgBox.ShowError(PcrRunHelper.GetStartRunCheckErrorMsg(result));
                return;
            }
            // 运行前若未保存，提示保存
            if(string.IsNullOrEmpty(Document.FilePath)) {
                // Cancel, or Yes followed by a failed save, aborts the start; No continues with
                // the document unsaved.
                MsgBoxResult answer = MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("WhetherToSaveExperiment"));
                if(answer == MsgBoxResult.Cancel || (answer == MsgBoxResult.Yes && !Document.Save(true))) {
                    return;
                }
                if(answer == MsgBoxResult.Yes) {
                    OperatorLogManager.Instance.AddPrcSaveLog(AppCommon.PcrDocuments.Current.Title);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(Document.FilePath))
                {
                    // Files with the .abfq extension are written through ExperimentFileHelper, and
                    // other files are saved through the document itself.
                    if (System.IO.Path.GetExtension(Document.FilePath) == ".abfq")
                    {
                        ExperimentFileHelper.SaveAndroidExperiment(Document.FilePath, Document.Experiment);
                    }
                    else
                    {
                        Document.Save(true);
                    }
                }
                else
                {
                    Document.Save(true);
                }
            }

            if (this.pcrRunner != null) {
                // Clearing totalTime and raising isFirstRun lets the first positive snapshot of
                // the new run set the total time.
                isFirstRun = true;
                Document.Experiment.RunInfo.totalTime = "";
                this.pcrRunner.StartRun(null);
            }
        }

        private void Instance_OnRunRequired(PcrDocument arg) {

        }

        /// <summary>
        /// The manager raises these events for any document, so only events for this control's own
        /// document, compared by reference, change its state.
        /// </summary>
        private void Instance_OnRunStarted(PcrDocument arg) {
            if(arg == Document) {
                SetRunState();
                IsRunning = true;
            }
        }

        private void Instance_OnRunCompleted(PcrDocument arg) {
            if(arg == Document) {
                SetRunState();
                IsRunning = false; 
            }
        }

        private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {

        }

        private void btnPlusCycle_Click(object sender, RoutedEventArgs e) {
            try {
                // Only the control whose document owns the current run may change it; errors are
                // logged and shown instead of propagating to the UI thread.
                if(RunExperimentManager.Instance.OwnerDocument == Document) {
                    RunExperimentController.PlusCycle();
                    isChgRunProg = true;
                }
            }
            catch(Exception ex) {
                AppHelper.Logger.Error(ex);
                MsgBox.ShowError(ex.Message);
            }
        }

        private void btnMinusCycle_Click(object sender, RoutedEventArgs e) {
            try {
                if(RunExperimentManager.Instance.OwnerDocument == Document) {
                    RunExperimentController.MinusCycle();
                    isChgRunProg = true;
                }
            } 
            catch(Exception ex) {
                AppHelper.Logger.Error(ex);
                MsgBox.ShowError(ex.Message);
            }
        }

        private void sendRemTime() {
            try {
                // Asks the controller to send the remaining time, guarded by the same ownership
                // check and error handling as the cycle buttons.
                if(RunExperimentManager.Instance.OwnerDocument == Document) {
                    RunExperimentController.SendRemTime();
                }
            }
            catch(Exception ex) {
                AppHelper.Logger.Error(ex);
                MsgBox.ShowError(ex.Message);
            }
        }

        private void btnStopRun_Click(object sender, RoutedEventArgs e) {
            // Only an explicit Yes proceeds; the stop runs inside a wait box and only if a run
            // context exists and the manager reports a run in progress.
            if(MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("ConfirmStopRun")) != MsgBoxResult.Yes)
                return;

            WaitBoxHelper.WaitBox.Process(msgBox => {
                if(RunExperimentManager.Instance.RunExperimentContext != null &&
                    RunExperimentManager.Instance.IsRunning) {
                    this.RunExperimentController.Stop();
                }
            }, I18nHelper.GetMessage("RunView.Stopping")); 
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
           
        }
        

        private void btnSkipStage_Click(object sender, RoutedEventArgs e) {
            try {
                // Skipping a stage also changes the remaining time, so it raises the same flag as
                // the cycle edits.
                if(RunExperimentManager.Instance.OwnerDocument == Document) {
                    RunExperimentController.SkipCurrentRunStage();
                    isChgRunProg = true;
                }
            }
            catch(Exception ex) {
                AppHelper.Logger.Error(ex);
                MsgBox.ShowError(ex.Message);
            }
        }

        public void Dispose() {
            // Removing the handlers stops the manager from keeping a reference to this control and
            // calling it after it is discarded.
            RunExperimentManager.Instance.OnRunCompleted -= Instance_OnRunCompleted;
            RunExperimentManager.Instance.OnRunStarted -= Instance_OnRunStarted;
            RunExperimentManager.Instance.OnRunRequired -= Instance_OnRunRequired;
            RunExperimentManager.Instance.PropertyChanged -= Instance_PropertyChanged;
        }
    }
}
