/*
 * Shows the melt-curve analysis of an experiment as two WPF plots: fluorescence intensity against
 * temperature in plotterFlr and the derivative in plotterDer. Setting ExperimentViewModel calls
 * updateUserInterface, which runs createMeltGraph. That method clears the old lines, draws one
 * line per well and channel result, and wraps each line in an FlrGraphModel held in one of two
 * lists. It also adds one draggable PeakTempVerLine per assay result. Target and well selection
 * then filter, recolour and show those models and lines. Dragging the selected assay's line writes
 * a new PeakThreshold, reruns the analysis service and raises OnMeltThresholdChanged.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Controls;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.Filters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PellaRa.BridaRa.Models.WellFactors;
using PellaRa.Real.QPcr.PCR.View.Graph.Controls.MenuPlottAdjust.Window;
using Enums = PellaRa.BridaRa.View.Models.Enums;

namespace PellaRa.BridaRa.View.UI.Controls
{
	/// <summary>
	/// AnalysisMeltControl.xaml 的交互逻辑
	/// </summary>
	public partial class AnalysisMeltControl : UserControl, IDisposable
	{
		/// <summary>
		/// Rows of plate wells from the bound view model; null until ExperimentViewModel has been
		/// set.
		/// </summary>
		private ObservableCollection<RowWellViewModel> WellList
		{
			get
			{
				if (ExperimentViewModel != null)
					return ExperimentViewModel.PlateSettingViewModel.Wells;
				else
					return null;
			}
		}

		private Enums.GraphColorDisplayType graphColorDisplayType;
		/// <summary>
		/// Every assignment, even of the same value, pushes the colour mode into all graph models
		/// of both lists.
		/// </summary>
		public Enums.GraphColorDisplayType GraphColorDisplayType
		{
			get { return graphColorDisplayType; }
			set
			{
				graphColorDisplayType = value;
				setGraphColor(value);
			}
		}

		/// <summary>
		/// Backing store for SelectedWell; the setter re-filters line visibility but does not touch
		/// the threshold thumbs.
		/// </summary>
		private IList<WellViewModel> chaceSelectedWell;

		public IList<WellViewModel> SelectedWell
		{
			get
			{
				return chaceSelectedWell;
			}
			set
			{
				chaceSelectedWell = value;
				ShowHiddenGraphs();
			}
		}

		private void ctrlTarget_OnTargetItemChanged(DetectorViewModel arg1, string arg2)
		{
			// Assigning the property to itself runs its setter, so the current colour mode is
			// reapplied after a target item changes.
			GraphColorDisplayType = GraphColorDisplayType;
		}
        public event EventHandler<EventArgs> OnZoomIn;

        public event EventHandler<EventArgs> OnZoomOut;

        public event EventHandler<EventArgs> OnMeltThresholdChanged;

        /// <summary>
        /// Assay whose threshold line is shown and draggable; null when nothing is selected or a
        /// detector with other than exactly one assay is chosen.
        /// </summary>
        Assay SelecteAssay;
		/// <summary>
		/// A detector with a single assay counts as that assay, so its threshold line can still be
		/// shown and dragged.
		/// </summary>
		private void ctrlTarget_OnTargetSelectChanged(TargetSelectItem item)
		{
			if (item == null) return;
			if (item.IsAssay)
			{
				SelecteAssay = item.Assay;
			}
			else if (item.IsDetector && item.Detector.Assays.Count == 1)
			{
				SelecteAssay = item.Detector.Assays[0];
			}
			else SelecteAssay = null;

			ShowHiddenGraphs();
			showHiddenThumbs();
			plotterDer.FitToView();
		}

		public ExperimentViewModel experimentViewModel;

		/// <summary>
		/// The value must be non-null, because its Experiment is read before anything else; the
		/// menu helper is created only on the first assignment and stays bound to that experiment.
		/// </summary>
		public ExperimentViewModel ExperimentViewModel
		{
			get { return experimentViewModel; }
			set
			{
				ctrlTarget.Experiment = value.Experiment;
				experimentViewModel = value;
				if (menuHelper == null)
				{
					menuHelper = new MenuPlotMinIntensityHelper(value.Experiment, plotterFlr, MenuPlotMinIntensityKind.MeltCurve);
					menuHelper.SetAdjustPoint += new EventHandler<EventArgs>(menuHelper_SetAdjustPoint);
				}
				updateUserInterface();
			}
		}

		/// <summary>
		/// Last line hovered in each plot, kept so its thickness can be reset to 1 when the mouse
		/// enters another line in the same plot.
		/// </summary>
		private LineGraph lastEnterFlrLg;
		private LineGraph lastEnterDfdtLg;
		private DataTemplate toolTipDataTemplate;

		/// <summary>
		/// Models for the fluorescence lines (Tag 0); the next list holds the derivative lines (Tag
		/// 1), and both are filled only by createMeltGraph.
		/// </summary>
		private List<FlrGraphModel> meltGraphFlrViewModelList = new List<FlrGraphModel>();
		private List<FlrGraphModel> meltGraphDfDtViewModelList = new List<FlrGraphModel>();
		private ObservableCollection<DetectorViewModel> targetList = new ObservableCollection<PellaRa.BridaRa.View.Models.ViewModels.DetectorViewModel>();
		/// <summary>
		/// One threshold line per melt assay result, all placed on plotterDer.
		/// </summary>
		private List<PeakTempVerLine> PeakTempVerLineList = new List<PeakTempVerLine>();
		/// <summary>
		/// Set the first time the derivative tab is selected, so the delayed fit in
		/// TabControl_SelectionChanged runs only once.
		/// </summary>
		private bool Index1Showed;

		public AnalysisMeltControl()
		{
			InitializeComponent();
			cmbGraphColor.SelectionChanged += new SelectionChangedEventHandler(cmbGraphColor_SelectionChanged);
			ctrlTarget.OnTargetSelectChanged += ctrlTarget_OnTargetSelectChanged;
			ctrlTarget.OnTargetItemChanged += ctrlTarget_OnTargetItemChanged;
			plotterDer.Viewport.PropertyChanged += Viewport_PropertyChanged;
			plotterDer.Legend.ManageEventsOnPlotterChildrenChanged = false;
			plotterFlr.Legend.ManageEventsOnPlotterChildrenChanged = false;
			plotterDer.ShowNegative = true;
            plotterDer.OnZoomIn += (s, e) =>
            {
                if (OnZoomIn != null)
                {
                    OnZoomIn(this, e);
                }
            };

            plotterDer.OnZoomOut += (s, e) =>
            {
                if (OnZoomOut != null)
                {
                    OnZoomOut(this, e);
                }
            };
            plotterFlr.OnZoomIn += (s, e) =>
            {
                if (OnZoomIn != null)
                {
                    OnZoomIn(this, e);
                }
            };

            plotterFlr.OnZoomOut += (s, e) =>
            {
                if (OnZoomOut != null)
                {
                    OnZoomOut(this, e);
                }
            };
            // setAdjustPoint clamps 500 up to its floor, so the adjust line reaches 1000 during a
            // manual fit and returns to the menu helper's value afterwards.
            plotterFlr.OnBeforeManualFitToView = p =>
            {
                setAdjustPoint(500);
            };
            plotterFlr.OnAfterManualFitToView= p =>
            {
                setAdjustPoint(-1);
            };

            // After a manual fit the derivative plot fits again on its own data, which includes
            // the transparent anchor line added in createMeltGraph.
            plotterDer.OnAfterManualFitToView = p =>
            {
                plotterDer.FitToView();
            };
       }

		/// <summary>
		/// While the derivative viewport scrolls or zooms, each threshold line keeps its Y value
		/// and its X is moved to the visible left edge; manual fitting is skipped.
		/// </summary>
		private void Viewport_PropertyChanged(object sender, ExtendedPropertyChangedEventArgs e)
		{
			if (plotterDer.IsManualFitting) return;
			if (e.PropertyName == "Visible")
			{
				Viewport2D v = sender as Viewport2D;
				foreach (PeakTempVerLine p in PeakTempVerLineList)
				{
					p.setPosition(new Point(v.Visible.Left, p.CurrentPosition.Y));
				}
			}
		}

		private void cmbGraphColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Index 0 selects well colours; any other index selects target colours.
			if (cmbGraphColor.SelectedIndex == 0)
			{
				GraphColorDisplayType = Enums.GraphColorDisplayType.WellColor;
			}
			else
			{
				GraphColorDisplayType = Enums.GraphColorDisplayType.TargetGraph;
			}
		}

		private void clearOldData()
		{
			meltGraphFlrViewModelList.Clear();
			meltGraphDfDtViewModelList.Clear();
			clearAllChildGraphs();
			clearPeakTempVerLines();
		}

		/// <summary>
		/// The index is stepped back after each removal so the child that shifts into slot i is
		/// still checked; AdjustChart is kept so the adjust line survives a redraw.
		/// </summary>
		private void clearAllChildGraphs()
		{
			for (int i = 0; i < plotterFlr.Children.Count; i++)
			{
				var child = plotterFlr.Children[i];
				if (child is LineGraph && child != AdjustChart)
				{
					plotterFlr.Children.Remove(child);
					i--;
				}
			}
			for (int i = 0; i < plotterDer.Children.Count; i++)
			{
				var child = plotterDer.Children[i];
				if (child is LineGraph)
				{
					plotterDer.Children.Remove(child);
					i--;
				}
			}
		}

		private void updateUserInterface()
		{
			using (PerformanceHelper.Start(this, "updateUserInterface"))
			{
				// The adjust line is placed before drawing, so it is already part of the
				// fluorescence data when createMeltGraph fits the view.
				setAdjustPoint(-1);
				createMeltGraph();
				plotterFlr.LegendVisible = false;
				plotterDer.LegendVisible = false;
			}
		}

		/// <summary>
		/// Shortcut that assumes experimentViewModel and its analysis result are set.
		/// </summary>
		MeltResult MeltResult
		{
			get { return experimentViewModel.Experiment.Analysis.Result.MeltResult; }
		}


		#region draw graph
		private void createMeltGraph()
		{
			Experiment expr = experimentViewModel.Experiment;
			MeltResult melt = expr.Analysis.Result.MeltResult;
			var analysisSetting = expr.Analysis.Setting;
			int derivativeKey = 1;
			if (analysisSetting != null)
			{
				derivativeKey = analysisSetting.MeltSetting.DerivativeMethodKey;
			}

			// With no melt result the method returns before clearOldData, so any previously drawn
			// graphs stay on the plotters.
			if (melt == null)
			{
				return;
			}
			clearOldData();

			// Draws every well and channel result of every assay onto the given plotter, with
			// yProvider choosing intensities or derivatives; results of omitted wells are skipped.
			Action<ChartPlotter, Func<MeltWcResult, double[]>> draw = (plotter, yProvider) =>
			{
				foreach (var wd in from x in melt.AssayResults
								   from y in x.WcResults
								   select y)
				{
					if (expr.Plate.Wells.Where(x => x.WellIndex == wd.WellIndex).FirstOrDefault().Omit)
					{
						continue;
					}
					Color color = getLineColor(wd.WellIndex, wd.ChannelIndex);
					double[] datas = yProvider(wd);
					int count = datas.Length;
					// Samples are spread evenly from StartTemp to EndTemp; for example 60 to 95
					// with 36 values gives a step of 1.0 and points at 60, 61 and so on up to 95.
					double tempStep = (wd.EndTemp - wd.StartTemp) / (count - 1);
					// Starts at -1 because it is pre-incremented, so the first point gets index 0
					// and sits at StartTemp.
					double tempIndex = -1;
					Point[] points;
					if (plotter == plotterDer)
					{
						// Derivatives already carry the DerivativeMethodKey sign (the melt
						// analysis applies it), so they are plotted as stored.
						points = (from y in datas
								  select new Point(wd.StartTemp + tempStep * ++tempIndex, y)).ToArray();
					}
					else
					{
						points = (from y in datas
								  select new Point(wd.StartTemp + tempStep * ++tempIndex, y)).ToArray();
					}
					RawDataSource rds = new RawDataSource(points);
					LineGraph lineGraph = plotter.AddLineGraph(rds, color, 1);
					lineGraph.ZIndex = 1;

					// Tag 0 marks fluorescence models and Tag 1 derivative models; a line whose
					// well has no target on that channel is still drawn but gets no model, so
					// filtering and tooltips ignore it.
					if (plotter == plotterFlr)
					{
						FlrGraphModel flrGraphModel = createFlrGraphModel(lineGraph, wd, 0);
						if (flrGraphModel != null)
						{
							meltGraphFlrViewModelList.Add(flrGraphModel);
						}
					}
					else
					{
						FlrGraphModel flrGraphModel = createFlrGraphModel(lineGraph, wd, 1);
						if (flrGraphModel != null)
						{
							meltGraphDfDtViewModelList.Add(flrGraphModel);
						}
					}
				}
			};
			draw(plotterFlr, x => x.Intensities);
			draw(plotterDer, x => x.Derivatives);

			// A transparent vertical line from (start temperature, 0) to (start temperature, 50)
			// on the derivative plot keeps that range inside the plotted data; 60 is used when no
			// well result exists.
			List<Point> anchorPoints = new List<Point>();
			EnumerableDataSource<Point> anchorData = new EnumerableDataSource<Point>(anchorPoints);
			anchorData.SetXMapping(x => x.X);
			anchorData.SetYMapping(x => x.Y);
			double anchorTemp = (melt.AssayResults.Count() > 0 && melt.AssayResults[0].WcResults.Count > 0) ?
				melt.AssayResults[0].WcResults[0].StartTemp : 60;
			anchorPoints.Add(new Point(anchorTemp, 0));
			anchorPoints.Add(new Point(anchorTemp, 50));
			plotterDer.AddLineGraph(anchorData, Colors.Transparent);
            
			createHorLines();
			FitToView();
            
        }
        public void FitToView()
        {
            plotterFlr.FitToView();
            plotterDer.FitToView();

        }
        /// <summary>
        /// Refits only when the analysis page group is visible and its checked page is the
        /// melt-curve page; a 20 ms one-shot timer fits whichever tab is selected, with index 0
        /// meaning fluorescence.
        /// </summary>
        public void DelayFitToViewIfPlotterVisible(PcrDocument pcrDoc)
        {
            var pg = pcrDoc.PcrPageNavigator.GetPageGroup(UIConsts.GroupName_Analysis);
            if (pg.GroupVisibility)
            {
                PageInfo pf = pg.Pages.FirstOrDefault(p => p.IsChecked);
                if (pf != null && pf.PageUri == UIConsts.Uri_Analysis_MeltCurvePage)
                {
                    var dt = new DispatcherTimer();
                    dt.Interval = TimeSpan.FromMilliseconds(20);
                    dt.Start();
                    dt.Tick += (x, y) =>
                    {

                        dt.Stop();
                        dt = null;
                        if (tcGraph.SelectedIndex == 0)
                        {
                            plotterFlr.FitToView();
                        }
                        else
                        {
                            plotterDer.FitToView();
                        }
                    };

                }
            }
        }
		/// <summary>
		/// Channel indexes in results start at 0, while GetTargetWithChannel is given a value one
		/// higher; when no target is found the method returns null before any mouse handlers are
		/// attached.
		/// </summary>
		private FlrGraphModel createFlrGraphModel(LineGraph chart, MeltWcResult wd, int type)
		{
			WellViewModel wellViewModel = getWellsFromWellViewModel(WellList, wd.WellIndex);
			var target = wellViewModel.GetTargetWithChannel(wd.ChannelIndex + 1);
			if (target == null) return null;

			chart.MouseEnter += new MouseEventHandler(chart_MouseEnter);
			chart.MouseLeave += new MouseEventHandler(chart_MouseLeave);
			chart.Tag = type;
			FlrGraphModel flrGraphModel = new FlrGraphModel()
			{
				LineGraph = chart,
				WellInfo = wellViewModel,
				WdMeltResult = wd,
				Assay = target.DetectorViewModel.Assay,
				Tag = type
			};
			return flrGraphModel;
		}

		private void chart_MouseLeave(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Thickens the hovered line to 3, resets the line hovered before it in the same plot, and
		/// builds a fresh tooltip for the current mouse position on each entry.
		/// </summary>
		private void chart_MouseEnter(object sender, MouseEventArgs e)
		{
			LineGraph lg = sender as LineGraph;
			lg.StrokeThickness = 3;
			if (lg.Tag == null) return;
			FlrGraphModel flrGraph = null;
			if (int.Parse(lg.Tag.ToString()) == 0)
			{
				flrGraph = meltGraphFlrViewModelList.FirstOrDefault(flr => flr.LineGraph == lg);
				if (lastEnterFlrLg != null && lastEnterFlrLg != lg)
				{
					lastEnterFlrLg.StrokeThickness = 1;
				}
				lastEnterFlrLg = lg;
			}
			else
			{
				flrGraph = meltGraphDfDtViewModelList.FirstOrDefault(flr => flr.LineGraph == lg);
				if (lastEnterDfdtLg != null && lastEnterDfdtLg != lg)
				{
					lastEnterDfdtLg.StrokeThickness = 1;
				}
				lastEnterDfdtLg = lg;
			}

			ToolTip t = new ToolTip();
			t.Content = GetToopTipContent(flrGraph);
			lg.ToolTip = t;
		}

		/// <summary>
		/// The colour depends only on the well; channelIndex does not affect it.
		/// </summary>
		private Color getLineColor(short wellIndex, byte channelIndex)
		{
			WellViewModel wellViewModel = getWellsFromWellViewModel(WellList, wellIndex);
			return wellViewModel.WellColor;
		}

		/// <summary>
		/// Maps a flat well index to row and column, taking the row length from row 0; with 12
		/// wells per row, index 30 gives row 2, column 6.
		/// </summary>
		private WellViewModel getWellsFromWellViewModel(ObservableCollection<RowWellViewModel> wells, int idx)
		{
			int rowWellCount = wells[0].RowWells.Count;
			int rowIndex = idx / rowWellCount;
			int colIndex = idx % rowWellCount;
			return wells[rowIndex].RowWells[colIndex];
		}

		public void ShowHiddenGraphs()
		{
			// The filter combines the selected target item with the selected wells; the same
			// filter is applied to both lists, but only the fluorescence plot is refitted.
			Func<FlrGraphModel, bool> filter =
				FlrGraphFilterHelper.getGraphFilter(ctrlTarget.SelectedItem, SelectedWell);

            foreach (var flr in meltGraphFlrViewModelList)
			{
				bool visible = filter(flr);
				flr.LineGraph.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
			}
			foreach (var flr in meltGraphDfDtViewModelList)
			{
				bool visible = filter(flr);
				flr.LineGraph.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
			}
            plotterFlr.FitToView();
		}

		private void setGraphColor(Enums.GraphColorDisplayType type)
		{
			foreach (var flr in meltGraphFlrViewModelList)
			{
				flr.GraphColorDisplayType = type;
			}
			foreach (var flr in meltGraphDfDtViewModelList)
			{
				flr.GraphColorDisplayType = type;
			}
		}
		#endregion
		/// <summary>
		/// Finds the threshold line whose assay result matches the selected assay by detector name
		/// and channel index.
		/// </summary>
		private PeakTempVerLine CurrentPeakTempVerLine
		{
			get
			{
				if (SelecteAssay == null) return null;
				return PeakTempVerLineList
					.FirstOrDefault(p => p.OwnerMeltAssayResult.DetectorName == SelecteAssay.Detector.Name
						&& p.OwnerMeltAssayResult.ChannelIndex == SelecteAssay.ChannelIndex);
			}
		}
		private MeltAssayResult SelectedAssayResults
		{
			get
			{
				if (SelecteAssay == null) return null;
				return MeltResult.AssayResults
					.FirstOrDefault(r => r.DetectorName == SelecteAssay.Detector.Name
						&& r.ChannelIndex == SelecteAssay.ChannelIndex);
			}
		}
		private void clearPeakTempVerLines()
		{
			foreach (var thumb in PeakTempVerLineList)
			{
				thumb.RemoveFromPlotter();
			}
			PeakTempVerLineList.Clear();
		}

		/// <summary>
		/// Builds one threshold line per assay result, coloured with the matching detector's
		/// display colour and styled with the ThumbStyleHor resource, then shows only the selected
		/// assay's line.
		/// </summary>
		private void createHorLines()
		{
			clearPeakTempVerLines();
			foreach (var item in MeltResult.AssayResults)
			{
				var display = ExperimentViewModel.BaseInfoViewModel.Detectors
					.FirstOrDefault(d => d.Detector.Name == item.DetectorName && d.Assay.ChannelIndex == item.ChannelIndex);
				Style styleHor = (Style)FindResource("ThumbStyleHor");
				PeakTempVerLine line = new PeakTempVerLine(plotterDer, item, styleHor, display.Color);
				line.DragDelta += new DragDeltaEventHandler(thumb_DragDelta);
				line.DragCompleted += new DragCompletedEventHandler(line_DragCompleted);
				PeakTempVerLineList.Add(line);
			}
			showHiddenThumbs();
		}

		/// <summary>
		/// When a drag ends, the selected line's Y becomes the assay's PeakThreshold and the melt
		/// analysis reruns under a waiting indicator; nothing changes if no line or result matches
		/// the selection.
		/// </summary>
		private void line_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			using (ProcessWaiting.Start(Application.Current.MainWindow, true))
			{
				PeakTempVerLine line = CurrentPeakTempVerLine;
				if (line == null) return;

				double newPeakThreshold = line.CurrentPosition.Y;

				MeltResult melt = this.experimentViewModel.Experiment.Analysis.Result.MeltResult;
				MeltAssayResult assayResult = SelectedAssayResults;
				if (assayResult == null) return;
				assayResult.PeakThreshold = newPeakThreshold;
                ServiceHelper.GetAnalysisService().ExcuteForMeltThresholdChanged(ExperimentViewModel.Experiment);
                if (OnMeltThresholdChanged != null)
                {
                    OnMeltThresholdChanged(this, EventArgs.Empty);
                }
            }
		}

		/// <summary>
		/// Smallest derivative over every well result of the selected assay, or -1 when no assay is
		/// selected; the next method returns the largest in the same way.
		/// </summary>
		private double getCurrentMinDerivative()
		{
			if (SelecteAssay != null)
			{
				return (from r in MeltResult.AssayResults.ToList()
						.Where(ar => ar.DetectorName == SelecteAssay.Detector.Name
							&& ar.ChannelIndex == SelecteAssay.ChannelIndex)
						from w in r.WcResults
						select w.Derivatives).Min(r => r.Min());
			}
			return -1;
		}

		private double getCurrentMaxDerivative()
		{
			if (SelecteAssay != null)
			{
				return (from r in MeltResult.AssayResults.ToList()
						.Where(ar => ar.DetectorName == SelecteAssay.Detector.Name
								  && ar.ChannelIndex == SelecteAssay.ChannelIndex)
						from w in r.WcResults
						select w.Derivatives).Max(r => r.Max());
			}
			return -1;
		}

		private void hiddenThumbs()
		{
			foreach (var thumb in PeakTempVerLineList)
			{
				thumb.SetVisibility(false);
			}
		}

		/// <summary>
		/// Without a selected assay all thumbs are hidden; otherwise only the thumb matching its
		/// channel and detector name stays visible.
		/// </summary>
		private void showHiddenThumbs()
		{
			if (SelecteAssay == null)
			{
				hiddenThumbs();
				return;
			}
			foreach (var thumb in PeakTempVerLineList)
			{
				if (SelecteAssay.ChannelIndex == thumb.OwnerMeltAssayResult.ChannelIndex
					&& SelecteAssay.Detector.Name == thumb.OwnerMeltAssayResult.DetectorName)
				{
					thumb.SetVisibility(true);
				}
				else
				{
					thumb.SetVisibility(false);
				}
			}
		}

		/// <summary>
		/// Follows the mouse Y in derivative coordinates, clamped to between 0 and the selected
		/// assay's largest derivative; with a maximum of 2.5, a mouse Y of 3.1 becomes 2.5 and -0.4
		/// becomes 0.
		/// </summary>
		private void thumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			if (this.SelecteAssay == null) return;
			double newYValue = getCurrentY(1);
			double minY = 0;
			double maxY = getCurrentMaxDerivative();
			if (minY == -1 || maxY == -1) return;
			if (newYValue < minY)
				newYValue = minY;
			if (newYValue > maxY)
				newYValue = maxY;
			var currentLine = CurrentPeakTempVerLine;
			if (currentLine == null) return;
			currentLine.setPosition(newYValue);
		}

		/// <summary>
		/// Chooses the tooltip template by Tag and hides an empty sample name or id; mouse X and Y
		/// are rounded to two decimals, and Ct and concentration appear only when WdAnalysisResult
		/// is set.
		/// </summary>
		private FrameworkElement GetToopTipContent(FlrGraphModel fgm)
		{
			if (fgm == null) return null;
			if (int.Parse(fgm.Tag.ToString()) == 0)
				toolTipDataTemplate = (DataTemplate)this.FindResource("toolTipTemplate");
			else
				toolTipDataTemplate = (DataTemplate)this.FindResource("toolTipTemplateDer");
			DockPanel tip =
				toolTipDataTemplate.LoadContent() as DockPanel;

			GraphTooltipModel gt = new GraphTooltipModel();
			WellViewModel wvm = fgm.WellInfo;
			if (!wvm.SampleName.IsNullOrEmptyOrBackspace())
			{
				gt.SampleName = wvm.SampleName.ToString();
			}
			else
			{
				gt.IsShowSampleName = false;
			}
			if (!wvm.SampleId.IsNullOrEmptyOrBackspace())
			{
				gt.SampleId = wvm.SampleId;
			}
			else
			{
				gt.IsShowSampleId = false;
			}

			string customString = fgm.GetWellTargetInfoString();
			gt.CustomString = customString;
			if (int.Parse(fgm.Tag.ToString()) == 0)
			{
				double xx = GetCurrentX(0);
				double yy = getCurrentY(0);
				gt.XValue = Math.Round(xx, 2).ToString();
				gt.YValue = Math.Round(yy, 2).ToString();
			}
			else
			{
				gt.XValue = Math.Round(GetCurrentX(1), 2).ToString();
				gt.YValue = Math.Round(getCurrentY(1), 2).ToString();
			}

			StringBuilder sb = new StringBuilder(300);
			// Adds one line per valid peak in the form "label: temperature , derivative", each
			// with up to two decimals, with no newline after the last one.
			for (int i = 0; i < fgm.WdMeltResult.ValidPeakCount; i++)
			{
				sb.Append(I18nHelper.GetMessage("Analysis.ToolTip.PeakTempA", new object[] { i + 1 })).Append(": ")
					.Append(fgm.WdMeltResult.Peaks[i].Temp.ToString("0.##")).Append(" , ")
					.Append(fgm.WdMeltResult.Peaks[i].Derivative.ToString("0.##"));
				if (i != fgm.WdMeltResult.ValidPeakCount - 1)
					sb.Append(Environment.NewLine);
			}
			if (sb.Length > 0)
				gt.CustomString2 = sb.ToString();

			gt.WellName = wvm.Well.Name;
			if (fgm.WdAnalysisResult != null)
			{
				gt.CtValue = Math.Round(fgm.WdAnalysisResult.Ct, 2).ToString();
				gt.Concentration = Math.Round(fgm.WdAnalysisResult.Concentration, 2).ToString();
			}

			tip.DataContext = gt;
			return tip;
		}

		double GetCurrentX(int type)
		{
			return getmousePosInData(type).X;
		}

		/// <summary>
		/// Converts the mouse position over the chosen viewport (0 for fluorescence, any other
		/// value for derivative) from screen to data coordinates using that viewport's transform.
		/// </summary>
		Point getmousePosInData(int type)
		{
			Point pos;
			CoordinateTransform ct;
			if (type == 0)
			{
				pos = Mouse.GetPosition(this.plotterFlr.Viewport);
				ct = plotterFlr.Viewport.Transform;
			}
			else
			{
				pos = Mouse.GetPosition(this.plotterDer.Viewport);
				ct = plotterDer.Viewport.Transform;
			}
			return pos.ScreenToData(ct);
		}

		double getCurrentY(int type)
		{
			return getmousePosInData(type).Y;
		}

		/// <summary>
		/// Interpolates Y on the given polyline at currentX; on any exception it falls back to the
		/// mouse Y.
		/// </summary>
		double getCurrentY(int type, List<Point> pointList, double currentX)
		{
			try
			{
				return GraphHelper.GetYCrossValue(pointList, currentX);
			}
			catch
			{
				return getCurrentY(type);
			}
		}

		/// <summary>
		/// Picks a number format from the range: G3 by default and F0 when the gap lies strictly
		/// between 1000 and 1000000, while a negative log gives more digits; for min 0 and max
		/// 0.05, ln 0.05 ≈ -2.996 truncates to -2, giving G4.
		/// </summary>
		string getRoundedValue(double min, double max, double value)
		{
			int bigG = getDifferenceLog(min, max);
			string gFormat = "G3";
			double gap = Math.Abs(max - min);
			if (1000 < gap && gap < 1000000)
			{
				gFormat = "F0";
			}
			if (bigG < 0)
			{
				gFormat = "G" + (-bigG + 2).ToString();
			}
			return value.ToString(gFormat);
		}

		int getDifferenceLog(double min, double max)
		{
			// Uses the natural logarithm, truncated toward zero by the cast.
			return (int)Math.Log(Math.Abs(max - min));
		}

		/// <summary>
		/// Shows a wait cursor while the derivative tab is not yet selected; DoEvents lets it
		/// appear, and TabControl_SelectionChanged sets it back to an arrow.
		/// </summary>
		private void TabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (tcGraph.SelectedIndex != 1)
			{
				Application.Current.MainWindow.Cursor = Cursors.Wait;
				DispatcherHelper.DoEvents();
			}
		}

		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The first time the derivative tab is shown, a one-shot background timer fits that
			// plot after 500 ms.
			if (!Index1Showed && sender == tcGraph && tcGraph.SelectedIndex == 1)
			{
				Index1Showed = true;
				DispatcherTimer dt = new DispatcherTimer(DispatcherPriority.Background, this.Dispatcher);
				dt.Tick += (s, dte) =>
				{
					dt.Stop();
					plotterDer.FitToView();
				};
				dt.Interval = TimeSpan.FromMilliseconds(500);
				dt.Start();
			}

			Application.Current.MainWindow.Cursor = Cursors.Arrow;

		}

		/// <summary>
		/// Removes all ViewportUIContainer children from the derivative plot, stepping the index
		/// back after each removal.
		/// </summary>
		private void clearViewportUIContainer()
		{
			for (int i = 0; i < plotterDer.Children.Count; i++)
			{
				var child = plotterDer.Children[i];
				if (child is Microsoft.Research.DynamicDataDisplay.Charts.ViewportUIContainer)
				{
					plotterDer.Children.Remove(child);
					i--;
				}
			}
		}

		#region IDisposable 成员

		public void Dispose()
		{
			// Clears every child of both plotters, including the adjust line and the anchor line.
			this.plotterDer.Children.Clear();
			this.plotterFlr.Children.Clear();
		}

		#endregion

		/// <summary>
		/// The adjust line is two points at the same X, the start temperature truncated to an int,
		/// with Y 0 and the chosen intensity; drawn transparent, it only extends the fluorescence
		/// data range.
		/// </summary>
		MenuPlotMinIntensityHelper menuHelper;
		LineGraph AdjustChart;
		EnumerableDataSource<SingleFlrLine> AdjustDataSource;
		private ObservableCollection<SingleFlrLine> AdjustPoints = new ObservableCollection<SingleFlrLine>();
		private void menuHelper_SetAdjustPoint(object sender, EventArgs e)
		{
			setAdjustPoint();
		}
		/// <summary>
		/// The intensity defaults to the menu helper's MinIntensity, is replaced by any positive
		/// argument, and is never below 1000; for example -1 with MinIntensity 300 gives 1000.
		/// </summary>
		private void setAdjustPoint(int minIntensity=-1 )
		{
			if (menuHelper == null) return;
			int intensity = menuHelper.MinIntensity;
            if (minIntensity > 0)
            {
                intensity = minIntensity;
            }
			if (intensity < 1000) intensity = 1000;
			// Points left at X 0 are discarded once a melt result exists, so the line is rebuilt
			// at the real start temperature.
			if (ExperimentViewModel.Experiment.HasMeltResult() && AdjustPoints.Count() > 0 && AdjustPoints[0].FlrHorIndex == 0)
			{//表示是MQM图
				AdjustPoints.Clear();
			}
			if (AdjustPoints.Count() == 0)
			{
				// The first well result of the first assay that has one supplies the start
				// temperature; when none exists a MeltWcResult(0, 0) is used in its place.
				var wcMeltResult = ExperimentViewModel.Experiment.Analysis.Result.MeltResult.AssayResults.SelectMany(x => x.WcResults).FirstOrDefault();
                if (wcMeltResult == null)
                {
                    wcMeltResult = new MeltWcResult(0, 0);
                }
				
				SingleFlrLine firstFlr = new SingleFlrLine()
				{
					FlrHorIndex = (int)wcMeltResult.StartTemp,
					Intensity = 0
				};
				SingleFlrLine secondFlr = new SingleFlrLine()
				{
					FlrHorIndex = (int)wcMeltResult.StartTemp,
					Intensity = intensity
				};
				AdjustPoints.Add(firstFlr);
				AdjustPoints.Add(secondFlr);
				AdjustDataSource = new EnumerableDataSource<SingleFlrLine>(AdjustPoints);
				AdjustDataSource.SetXMapping(i => i.FlrHorIndex);
				AdjustDataSource.SetYMapping(i => i.Intensity);
				AdjustChart = plotterFlr.AddLineGraph(AdjustDataSource, Colors.Transparent);
			}
			else
			{
				// Once built, only the top point's intensity changes, and the X position stays
				// where it was first set.
				AdjustPoints[1].Intensity = intensity;
			}
		}

        /// <summary>
        /// 16新增熔解曲线放大条修改位置问题 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Half the control's width is applied to the tbContent text block in the FlrCurveTt
            // and DerCurveTt templates; each part is skipped when FindName finds no such element.
            var actualWidth = ((AnalysisMeltControl) sender).ActualWidth/2;
            var textFlrRoot = (TextBlock) FlrCurveTt.Template.FindName("tbContent", FlrCurveTt);
            if (textFlrRoot != null)
            {
                textFlrRoot.Width = actualWidth;
            }


            var textDerRoot = (TextBlock)DerCurveTt.Template.FindName("tbContent", DerCurveTt);
            if (textDerRoot != null)
            {
                textDerRoot.Width = actualWidth;
            }
        }
	}
}
