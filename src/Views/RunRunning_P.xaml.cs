/*
 * Shows the stages of the monitored run program in a stage control and marks the stage and step
 * being run, refreshing once a second while the document is running. Setting MainPage hooks this
 * page to the document's PropertyChanged and run-monitor view model, builds the first stage list
 * and, for a document already running, starts following at once. Each tick rebuilds the list only
 * when the live program no longer equals the copy kept from the last rebuild, then copies the
 * current stage, step and runtime info into the controls. When the run stops, the timer halts and
 * both indexes go to -1, and Dispose detaches everything through the same MainPage setter.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Controls;

namespace PellaRa.BridaRa.View.UI.Views {
	/// <summary>
	/// RunRunning_P.xaml
	/// </summary>
	public partial class RunRunning_P : IPcrSubPage {

		#region 变量
		/// <summary>
		/// One RunStageViewModel per stage of the monitored program; createRunStages clears and
		/// refills this same collection each time.
		/// </summary>
		ObservableCollection<RunStageViewModel> RunStages = new ObservableCollection<RunStageViewModel>();
		RunMonitorViewModel source;
		DispatcherTimer dt;
		/// <summary>
		/// Copy of the program the stage list was last built from; null makes the next tick
		/// rebuild.
		/// </summary>
		RunProgram lastRunProgram;

		#endregion

		#region 构造

		public RunRunning_P() {
			InitializeComponent();
			// The timer ticks on the UI dispatcher, so its handler may touch controls directly; it
			// stays off until the document reports it is running.
			dt = new DispatcherTimer();
			dt.Tick += new EventHandler(dt_Tick);
			dt.Interval = TimeSpan.FromSeconds(1);
		}
		#endregion

		#region 方法

		private void SetRunTimeData(RuntimeInfoViewModel rtivm) {
			ctrlRunSetting.RuntimeInfo = rtivm;
		}

		/// <summary>
		/// With no program the collection is left empty, but it is still handed to the stage
		/// control so old stages disappear.
		/// </summary>
		private void createRunStages(RunMonitorViewModel tmvm) {
			var rivm = tmvm.RunInfoViewModel;
			RunStageViewModel rsvm = null;
			RunStages.Clear();
			if (rivm.Program != null) {
				foreach (var stage in rivm.Program.Stages) {
					rsvm = new RunStageViewModel(stage);
					RunStages.Add(rsvm);
				}
			}
			ctrlShowRunStages.StageList = RunStages;
		}

		#endregion

		#region
		private void Page_Loaded(object sender, RoutedEventArgs e) {
			// While the experiment has no run program, the stage control shows the run method's
			// stages in place of the monitored ones.
			if (MainPage.BaseDocument.Experiment.RunInfo.Program == null) {
				ctrlShowRunStages.StageList = MainPage.BaseDocument.ExperimentViewModel.RunMethodViewModel.RunStages;
			}

		}

		private void BaseDocument_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Only IsRunning changes matter; other property names are ignored.
			if (e.PropertyName == "IsRunning") {
				bool isRunning = (sender as PcrDocument).IsRunning;
				dt.IsEnabled = isRunning;
				if (isRunning) {
					// Clearing the kept copy makes the first tick rebuild; until then the control
					// gets an empty list.
					this.lastRunProgram = null;
					ctrlShowRunStages.StageList = new ObservableCollection<RunStageViewModel>();
				}
				else {
					// Both indexes go to -1 once the run ends.
					ctrlShowRunStages.CurrentStage = -1;
					ctrlShowRunStages.CurrentStep = -1;
				}
			}
		}

		private void dt_Tick(object sender, EventArgs e) {
			if (this.source != null) {
				var tmvm = this.source;
				// A rebuild happens when no copy is kept or the live program differs from it, for
				// example after a stage is added mid-run.
				if (this.lastRunProgram == null || !tmvm.RunInfoViewModel.Program.AreEqual(this.lastRunProgram)) {
					this.createRunStages(tmvm);
					// A deep copy is kept so later edits to the live program still compare as
					// different; with no program yet none is kept, and the next tick looks again.
					this.lastRunProgram = tmvm.RunInfoViewModel.Program?.DeepClone();
				}
				// The indexes are copied on every tick, whether or not the list was rebuilt.
				ctrlShowRunStages.CurrentStage = source.RuntimeInfoViewModel.RunStage;
				ctrlShowRunStages.CurrentStep = source.RuntimeInfoViewModel.RunStep;
				RuntimeInfoViewModel rtivm = tmvm.RuntimeInfoViewModel;
				SetRunTimeData(rtivm);
			}

		}

		private void ExperimentViewModel_OnClearRunAndResultEvent(object sender, EventArgs e) {
		}


		#endregion

		#region IPage 成员

		private IPcrMainPage _MainPage;
		public IPcrMainPage MainPage {
			get {
				return _MainPage;
			}
			set {
				// The timer and the handlers follow one document: they leave the previous one first.
				if (_MainPage != null) {
					dt.Stop();
					_MainPage.BaseDocument.PropertyChanged -= BaseDocument_PropertyChanged;
					_MainPage.BaseDocument.ExperimentViewModel.OnClearRunAndResultEvent -= ExperimentViewModel_OnClearRunAndResultEvent;
				}
				_MainPage = value;

				if (_MainPage == null) return;

				_MainPage.BaseDocument.PropertyChanged += new PropertyChangedEventHandler(BaseDocument_PropertyChanged);
				_MainPage.BaseDocument.ExperimentViewModel.OnClearRunAndResultEvent += new EventHandler<EventArgs>(ExperimentViewModel_OnClearRunAndResultEvent);
				ctrlRunSetting.Document = _MainPage.BaseDocument;
				// The run monitor is read once here; every tick reads from this reference.
				source = MainPage.BaseDocument.ExperimentViewModel.RunMonitorViewModel;
				createRunStages(source);
				// A document already running has no IsRunning change to come: its run is followed from here.
				if (_MainPage.BaseDocument.IsRunning) BaseDocument_PropertyChanged(_MainPage.BaseDocument, new PropertyChangedEventArgs("IsRunning"));
			}
		}


		public object Data_Context {
			get {
				return this.DataContext;
			}
			set {
				this.DataContext = value;
			}
		}

		public void PageNavigated() {

		}

		/// <summary>
		/// Navigation out of and into this page is always allowed.
		/// </summary>
		public bool RequireNavigateOut() {
			return true;
		}

		public bool RequireNavigateIn() {
			return true;
		}

		#endregion

		#region IDisposable 成员

		public void Dispose() {
			ctrlRunSetting.Dispose();
			MainPage = null; // stops the timer and detaches the handlers
		}

		#endregion

	}
}
