/*
 * Draws the real, cover and target temperature curves of a run and shows twelve
 * gradient-temperature boxes, refreshing once a second while the document is running. Setting
 * MainPage hooks the document's events, loads temperatures the run already holds, and starts
 * following at once if the document is running. Each tick passes runtime info to the setting
 * control, appends new samples to the chart, and fills or clears the gradient boxes for the
 * current step. When a run starts the chart series are emptied. When it stops, one last tick is
 * taken before the timer halts, and the boxes are cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Views
{
   public partial class RunTemperature_P : IPcrSubPage
    {

		#region 变量

		RunMonitorViewModel source;
		DispatcherTimer dt;
		/// <summary>
		/// Set on each IsRunning change to whether any step of the run program has a gradient
		/// temperature.
		/// </summary>
		bool _isHasGradTemp = false;
		/// <summary>
		/// True once the real-temperature series holds at least one point.
		/// </summary>
		private bool loaded {
			get {
				return ctrlShowTemp.SourceRealTemp != null && ctrlShowTemp.SourceRealTemp.Count > 0;
			}
		}
		private ExperimentViewModel ExperimentViewModel {
			get {
				return MainPage.BaseDocument.ExperimentViewModel;
			}
		}
		private Experiment Experiment {
			get {
				return MainPage.BaseDocument.Experiment;
			}
		}
		/// <summary>
		/// Weights for the twelve gradient boxes, in box order: box i shows RealTemp + (Temp4 -
		/// LeftTemp) * scaleArray[i], so RealTemp 60.0, Temp4 62.0 and LeftTemp 58.0 give box 2
		/// (weight 0.12) 60.48, shown as "60.5℃".
		/// </summary>
		double[] scaleArray = new double[] { 0, 0.01, 0.12, 0.26, 0.38, 0.46, 0.52, 0.60, 0.72, 0.88, 0.97, 1.00 };
		#endregion

		#region 构造
		public RunTemperature_P()
		{
			InitializeComponent();
			InitializeComponent();
			dt = new DispatcherTimer();
			dt.Tick += new EventHandler(dt_Tick);
			dt.Interval = TimeSpan.FromSeconds(1);
			ctrlShowTemp.SetPlateType(PlateType.Pt48);
		    // One box per weight in scaleArray, added in order so the box index matches the weight
		    // index in SetGradTempData.
		    int setNumber = 12;

		    var style = (Style)FindResource("CornerIputNumberBox");
		    for (int i = 0; i < setNumber; i++)
		    {
		        TextBox tb = new TextBox();
		        tb.Text = "  ℃";
		        tb.Style = style;
		        SetTemp.Children.Add(tb);
		    }
		}
		#endregion


		#region 方法

		/// <summary>
		/// Appends only new samples: the last drawn point is removed and redrawn, since it may have
		/// changed. Example: the chart holds 5 points and Temps holds 8, so index 4 is removed and
		/// i runs 4..7, leaving 8 points. This relies on the three series having equal length and
		/// Temps keeping earlier samples in order.
		/// </summary>
		private void SetTempCtrlData(RunInfoViewModel rivm) {

			int tempCount = rivm.Temps.Count;

			if (tempCount > 0 ) {

				//添加数据
				int len = ctrlShowTemp.SourceCoverTemp.Count - 1;
				if (len > -1) {
					ctrlShowTemp.SourceCoverTemp.RemoveAt(ctrlShowTemp.SourceCoverTemp.Count-1);
					ctrlShowTemp.SourceTargetTemp.RemoveAt(ctrlShowTemp.SourceTargetTemp.Count - 1);
					ctrlShowTemp.SourceRealTemp.RemoveAt(ctrlShowTemp.SourceRealTemp.Count - 1);
				}
				else {
					// An empty chart starts from index 0, so every sample is added.
					len = 0;
				}
                for (int i = len; i < tempCount; i++) {
					var temp = rivm.Temps[i];
					// Temperatures are in tenths of a degree: 653 becomes 65.3.
					var rt = new TempTimeModel { Time = temp.Seconds, Value = (double)temp.RealTemp / 10 };
					var ct = new TempTimeModel { Time = temp.Seconds, Value = (double)temp.CoverTemp / 10 };
                    var tt = new TempTimeModel { Time = temp.Seconds, Value = (double)temp.TargetTemp / 10 };
                    ctrlShowTemp.SourceCoverTemp.Add(ct);
                    ctrlShowTemp.SourceRealTemp.Add(rt);
                    ctrlShowTemp.SourceTargetTemp.Add(tt);
                }
				// The view is refitted only after samples were added; nothing is redrawn when
				// Temps is empty.
				ctrlShowTemp.FitToView();
				ctrlShowTemp.UpdateGradTemp(Experiment);
			}
		}

        

		private void SetRunTimeData(RuntimeInfoViewModel rtivm) {
			this.ctrlRunSetting.RuntimeInfo = rtivm;
		}

		/// <summary>
		/// Replaces the chart with every sample in rivm through one SetTemps call; only the cover
		/// and real curves are filled here, and a null rivm leaves the chart as it is.
		/// </summary>
		private void loadTempDataWhenNew(RunInfoViewModel rivm) {
            if (rivm != null)
            {
                this.ctrlShowTemp.SourceCoverTemp.Clear();
                this.ctrlShowTemp.SourceRealTemp.Clear();
                this.ctrlShowTemp.SourceTargetTemp.Clear();

                var realTemp = new List<TempTimeModel>();
                var coverTemp = new List<TempTimeModel>();
                foreach (var temp in rivm.Temps)
                {
                    var rt = new TempTimeModel { Time = temp.Seconds, Value = (double)temp.RealTemp / 10 };
                    var ct = new TempTimeModel { Time = temp.Seconds, Value = (double)temp.CoverTemp / 10 };
                    coverTemp.Add(ct);
                    realTemp.Add(rt);
                }

                if (rivm.Temps.Count > 0)
                {
                    this.ctrlShowTemp.SetTemps(coverTemp, realTemp);
                    this.ctrlShowTemp.FitToView();
                }
            }
		}

		private void dt_Tick(object sender, EventArgs e) {
			var tmvm = this.source;

			RuntimeInfoViewModel rtivm = tmvm.RuntimeInfoViewModel;
			RunInfoViewModel rivm = tmvm.RunInfoViewModel;
			if (rtivm != null) {
				SetRunTimeData(rtivm);
				// The chart and the gradient boxes update only while runtime info exists.
				SetTempCtrlData(rivm);
				SetGradTempData(rtivm);
			}
		}

		private void ExperimentViewModel_OnClearRunAndResultEvent(object sender, EventArgs e) {

		}

		private void BaseDocument_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			

			if (e.PropertyName == "IsRunning") {
				bool isRunning = (sender as PcrDocument).IsRunning;
				// The run's last temperatures arrive with its end: a followed run gets one last tick.
				if (dt.IsEnabled && !isRunning) dt_Tick(dt, EventArgs.Empty);
				dt.IsEnabled = isRunning;
				if (isRunning) {
					// A new run starts from an empty chart; its first tick then adds all samples.
					ctrlShowTemp.SourceCoverTemp.Clear();
					ctrlShowTemp.SourceRealTemp.Clear();
					ctrlShowTemp.SourceTargetTemp.Clear();
				}
				else {
					clearGradTemp();
				}
				_isHasGradTemp = Experiment.Run_Program.Stages.Any(x => x.Steps.Any(y => y.GradTemp.HasValue));
			}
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
					ExperimentViewModel.OnClearRunAndResultEvent -= ExperimentViewModel_OnClearRunAndResultEvent;
					_MainPage.BaseDocument.PropertyChanged -= BaseDocument_PropertyChanged;
				}
				_MainPage = value;

				if (_MainPage == null) return;
				source = ExperimentViewModel.RunMonitorViewModel;
				// XAML bindings on this page read the run info view model.
				Data_Context = ExperimentViewModel.RunMonitorViewModel.RunInfoViewModel;

				ExperimentViewModel.OnClearRunAndResultEvent += new EventHandler<EventArgs>(ExperimentViewModel_OnClearRunAndResultEvent);
				_MainPage.BaseDocument.PropertyChanged += new PropertyChangedEventHandler(BaseDocument_PropertyChanged);
				// A document that already holds a recorded run shows its curves as soon as the
				// page is attached.
				loadTempDataWhenNew(ExperimentViewModel.RunMonitorViewModel.RunInfoViewModel);
				ctrlRunSetting.Document = _MainPage.BaseDocument;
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
			ctrlShowTemp.Dispose();
			MainPage = null; // stops the timer and detaches the handlers
		}

		#endregion

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{

		}

	    /// <summary>
	    /// Fills the boxes only when the current step has a gradient temperature, and clears them
	    /// otherwise; any exception, such as a stage or step index outside the program, is logged
	    /// and the boxes keep their text.
	    /// </summary>
	    private void SetGradTempData(RuntimeInfoViewModel rtivm)
	    {
	        try
	        {
                int runstage = rtivm.RunStage;
	            int runstep = rtivm.RunStep;
	            var step = Experiment.Run_Program.Stages[runstage].Steps[runstep];
	            if (step != null)
	            {
	                if (step.GradTemp != null)
	                {
	                    var i = 0;
	                    foreach (var item in SetTemp.Children)
	                    {
	                        if(item is TextBox)
	                        {
	                            (item as TextBox).Text = (rtivm.RealTemp + (rtivm.RuntimeInfo.Temp4 - rtivm.RuntimeInfo.LeftTemp)*scaleArray[i]).ToString("0.0")+"℃";
	                            i++;
	                        }
	                    }
	                    // Returning here keeps the filled boxes from being cleared below.
	                    return;
	                }
	            }
	            clearGradTemp();
	        }
	        catch(Exception ex)
	        {
	            AppHelper.Logger.Error(ex);
	        }
	    }

	    /// <summary>
	    /// Leaves every box showing only the unit sign.
	    /// </summary>
	    public void clearGradTemp()
	    {
	        foreach (var item in SetTemp.Children)
	        {
	            if (item is TextBox)
	            {
	                (item as TextBox).Text = "℃";
	            }
	        }
	    }
	}
}
