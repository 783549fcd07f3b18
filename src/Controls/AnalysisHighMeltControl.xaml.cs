/*
 * Draws melt-curve analysis for an experiment on four plotters: raw fluorescence, derivative,
 * aligned and difference curves, built from the melt and HRM results. Setting ExperimentViewModel
 * runs updateUserInterface, which clears and redraws the line graphs and wraps each one in an
 * FlrGraphModel. Those models sit in one list per plot, tagged 0 to 3, and hover, tooltip, colour
 * and visibility code all walk these lists. A target chosen in ctrlTarget sets selectedItem and
 * SelecteAssay, filters the lines and places the pre-melt and post-melt thumbs from the matching
 * HRM setting. Dragging any of the eight thumbs clamps the X, writes it into the HRM settings,
 * mirrors it on the twin plot and rebuilds the red or blue bracket. A per-assay peak threshold
 * line on the derivative plot can be dragged, and releasing it stores the threshold and reruns the
 * threshold analysis.
 */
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
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using static PellaRa.BridaRa.View.UI.Common.AppCommon;
using PellaRa.BridaRa.View.UI.Common;
using DataSources = Microsoft.Research.DynamicDataDisplay.DataSources;
using PellaRa.Real.QPcr.PCR.View.Graph.Controls.MenuPlottAdjust.Window;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// AnalysisHighMeltControl.xaml 的交互逻辑
    /// </summary>
    public partial class AnalysisHighMeltControl : UserControl, IDisposable
    {
        #region 声明区

        /// <summary>
        /// Decimal places kept when a dragged temperature is rounded for the stored setting and for
        /// the thumb label; for example a mouse X of 61.23456 becomes 61.235.
        /// </summary>
        private const int RoundCount = 3;

        /// <summary>
        /// Smallest allowed width of one region, between its own start and stop thumbs. With
        /// pre-melt stop at 70.0, the pre-melt start thumb cannot go right of 69.8, and the stop
        /// thumb cannot go left of start plus 0.2.
        /// </summary>
        private const double LineSpaceLength = 0.2;
        /// <summary>
        /// Minimum gap between the pre-melt stop and the post-melt start.
        /// </summary>
        private const double SpaceLength = 0.5;
        /// <summary>
        /// Threshold in data units on the fluorescence plot's visible height. When the view is
        /// shorter than this, the cover builders call setAdjustPointForHRM(-1), which sets the
        /// transparent adjust line's top to an intensity of 10.
        /// </summary>
        private const int MIN_HEIGHT = 10;
        /// <summary>
        /// Scratch holder that GetToopTipContent reassigns on every call to the template matching
        /// the hovered line's tag; no state carries between tooltips.
        /// </summary>
        private DataTemplate toolTipDataTemplate;
        /// <summary>
        /// Debounces fluorescence axis tick changes. Every change restarts this 100 ms timer, so
        /// only a pause in changes rebuilds the pre-melt and post-melt fluorescence covers against
        /// the new transform.
        /// </summary>
        DispatcherTimer flrTicksChangeTimer;
        /// <summary>
        /// Same debounce for the derivative plot; its tick rebuilds the two derivative covers.
        /// </summary>
        DispatcherTimer derTicksChangeTimer;

        /// <summary>
        /// Assay whose peak threshold line is shown and can be dragged. It is null when the
        /// selection is neither an assay nor a detector with exactly one assay, and the threshold
        /// drag handlers then do nothing.
        /// </summary>
        private Assay SelecteAssay;
        /// <summary>
        /// Backing field of ExperimentViewModel. Only the property setter passes the experiment to
        /// ctrlTarget and redraws; writing this field alone does neither.
        /// </summary>
        public ExperimentViewModel experimentViewModel;
        /// <summary>
        /// Set the first time the derivative tab (index 1) is selected, so the delayed derivative
        /// fit in TabControl_SelectionChanged runs once per control instance.
        /// </summary>
        private bool Index1Showed;

        /// <summary>
        /// The four cover lines are two-point horizontal segments between a region's start and stop
        /// thumbs: red for pre-melt and blue for post-melt, with one pair per plot. Each rebuild
        /// removes the old LineGraph and adds a new one.
        /// </summary>
        private LineGraph preMeltFlrCover;
        private LineGraph postMeltFlrCover;
        private LineGraph preMeltDerCover;
        private LineGraph postMeltDerCover;

        /// <summary>
        /// Data X of each region bound. One to four belong to the fluorescence plot and five to
        /// eight to the derivative plot, and each pair (1/5, 2/6, 3/7, 4/8) is kept equal by the
        /// drag handlers.
        /// </summary>
        private double xValueOne;
        private double xValueTwo;
        private double xValueThree;
        private double xValueFour;
        private double xValueFive;
        private double xValueSix;
        private double xValueSeven;
        private double xValueEight;

        /// <summary>
        /// Arrowhead segments of the covers. Each cover end gets two short lines that meet at the
        /// cover point: One to Four belong to the pre-melt fluorescence cover, Five to Eight to the
        /// post-melt fluorescence cover, and the Der fields mirror these on the derivative plot.
        /// </summary>
        private LineGraph PreMeltFlrOne;
        private LineGraph PreMeltFlrTwo;
        private LineGraph PreMeltFlrThree;
        private LineGraph PreMeltFlrFour;
        private LineGraph PostMeltFlrFive;
        private LineGraph PostMeltFlrSix;
        private LineGraph PostMeltFlrSeven;
        private LineGraph PostMeltFlrEight;
        private LineGraph PreMeltDerOne;
        private LineGraph PreMeltDerTwo;
        private LineGraph PreMeltDerThree;
        private LineGraph PreMeltDerFour;
        private LineGraph PostMeltDerFive;
        private LineGraph PostMeltDerSix;
        private LineGraph PostMeltDerSeven;
        private LineGraph PostMeltDerEight;

        #endregion

        #region 事件

        /// <summary>
        /// Each zoom event of any of the four plotters is re-raised with this control as sender and
        /// the plotter's own event args, so a listener needs to subscribe only here.
        /// </summary>
        public event EventHandler<EventArgs> OnZoomIn;
        public event EventHandler<EventArgs> OnZoomOut;
        /// <summary>
        /// Raised after a dragged peak threshold has been stored on the assay result and the melt
        /// threshold analysis has been rerun.
        /// </summary>
        public event EventHandler<EventArgs> OnMeltThresholdChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Plate wells grouped by row. getWellsFromWellViewModel indexes into it by row and column,
        /// and it returns null until ExperimentViewModel is set.
        /// </summary>
        private ObservableCollection<RowWellViewModel> WellList
        {
            get
            {
                if (ExperimentViewModel != null)
                {
                    return ExperimentViewModel.PlateSettingViewModel.Wells;
                }
                return null;
            }
        }
        #region color settting
        GraphColorDisplayType graphColorDisplayType;
        /// <summary>
        /// The setter always pushes the mode to every graph model through setGraphColor, even when
        /// the value is unchanged. ctrlTarget_OnTargetItemChanged relies on this to reapply the
        /// current mode.
        /// </summary>
        public GraphColorDisplayType GraphColorDisplayType
        {
            get { return graphColorDisplayType; }
            set
            {
                graphColorDisplayType = value;
                setGraphColor(value);
            }
        }





        #endregion
        /// <summary>
        /// 包含选择Targetitem和SelectedWell
        /// </summary>
        TargetSelectItem selectedItem;

        /// <summary>
        /// Backing store of SelectedWell. Assigning SelectedWell refilters the lines of all four
        /// plots at once and refits them, through ShowHiddenGraphs and CoverFitToView.
        /// </summary>
        IList<WellViewModel> chaceSelectedWell;
        /// <summary>
        /// 目标孔集合
        /// </summary>
        public IList<WellViewModel> SelectedWell
        {
            get { return chaceSelectedWell; }
            set
            {
                chaceSelectedWell = value;
                ShowHiddenGraphs();
            }
        }



        /// <summary>
        /// 当选择项改变时，也要更新CorrentAssay
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void ctrlTarget_OnTargetItemChanged(DetectorViewModel arg1, string arg2)
        {
            // Assigning the property to itself runs its setter, which pushes the current colour
            // mode to every stored graph model again.
            GraphColorDisplayType = GraphColorDisplayType;
        }

        /// <summary>
        /// 目标通道选择改变后，重绘
        /// </summary>
        /// <param name="item">可以为null</param>
        private void ctrlTarget_OnTargetSelectChanged(TargetSelectItem item)
        {
            // A null selection leaves SelecteAssay, selectedItem, the thumbs and the visible lines
            // as they were.
            if (item == null) return;
            if (item.IsAssay)
            {
                SelecteAssay = item.Assay;
            }
            else
            {
                if (item.IsDetector)
                {
                    // A detector gets a threshold assay only when it has exactly one assay. With
                    // two or more, SelecteAssay is null, so every peak threshold line is hidden
                    // and threshold drags do nothing.
                    SelecteAssay = item.Detector.Assays.Count == 1 ? item.Detector.Assays[0] : null;
                }
                else SelecteAssay = null;
            }

            // Order matters: visibility and the reference list come first, selectedItem is stored
            // before showThumbs and the cover rebuild because both read it.
            ShowHiddenGraphs();
            ShowDifRefer(item);
            selectedItem = item;
            showThumbs(item);
            showHiddenThumbs();
            CoverFitToView();
        }


        /// <summary>
        /// Hides all eight thumb containers, both fluorescence and derivative. Used for detector
        /// and multi-detector selections, which have no single HRM region setting to show.
        /// </summary>
        void showHiddedenCover()
        {
            containerThumbParentOne.Visibility = Visibility.Hidden;
            containerThumbParentTwo.Visibility = Visibility.Hidden;
            containerThumbParentThree.Visibility = Visibility.Hidden;
            containerThumbParentFour.Visibility = Visibility.Hidden;
            containerThumbParentFive.Visibility = Visibility.Hidden;
            containerThumbParentSix.Visibility = Visibility.Hidden;
            containerThumbParentSeven.Visibility = Visibility.Hidden;
            containerThumbParentEight.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Only the first matching setting is used. The fluorescence and derivative containers get
        /// the same X so both plots show the same regions, and the xValue fields are
        /// reseeded from these positions so the next drag clamps against them.
        /// </summary>
        private void makePosition(List<HRMAssayAnalysisSetting> result)
        {
            // Example: a setting with PreMeltStart 65, PreMeltStop 70, PostMeltStart 85 and
            // PostMeltStop 90 puts containers One and Five at X 65, Two and Six at 70, Three and
            // Seven at 85, and Four and Eight at 90. Y is 0 here; the cover builders move each
            // container to the visible top.
            Point pointStartFlr = new Point(result[0].PreMeltStart, 0);
            containerThumbParentOne.Position = pointStartFlr;
            containerThumbParentFive.Position = pointStartFlr;
            Point pointStopFlr = new Point(result[0].PreMeltStop, 0);
            containerThumbParentTwo.Position = pointStopFlr;
            containerThumbParentSix.Position = pointStopFlr;
            Point pointPostStartFlr = new Point(result[0].PostMeltStart, 0);
            containerThumbParentThree.Position = pointPostStartFlr;
            containerThumbParentSeven.Position = pointPostStartFlr;
            Point pointPostStopFlr = new Point(result[0].PostMeltStop, 0);
            containerThumbParentFour.Position = pointPostStopFlr;
            containerThumbParentEight.Position = pointPostStopFlr;

            txtPreMeltStartFlr.Text = result[0].PreMeltStart.ToString();
            txtPreMeltStopFlr.Text = result[0].PreMeltStop.ToString();
            txtPostMeltStartFlr.Text = result[0].PostMeltStart.ToString();
            txtPostMeltStopFlr.Text = result[0].PostMeltStop.ToString();

            txtPreMeltStartDer.Text = result[0].PreMeltStart.ToString();
            txtPreMeltStopDer.Text = result[0].PreMeltStop.ToString();
            txtPostMeltStartDer.Text = result[0].PostMeltStart.ToString();
            txtPostMeltStopDer.Text = result[0].PostMeltStop.ToString();
            // Reading the positions back makes the clamp fields equal to what is shown, so the
            // next drag checks its limits against these values and not against older drags.
            xValueOne = containerThumbParentOne.Position.X;
            xValueTwo = containerThumbParentTwo.Position.X;
            xValueThree = containerThumbParentThree.Position.X;
            xValueFour = containerThumbParentFour.Position.X;

            xValueFive = containerThumbParentFive.Position.X;
            xValueSix = containerThumbParentSix.Position.X;
            xValueSeven = containerThumbParentSeven.Position.X;
            xValueEight = containerThumbParentEight.Position.X;

            containerThumbParentOne.Visibility = Visibility.Visible;
            containerThumbParentTwo.Visibility = Visibility.Visible;
            containerThumbParentThree.Visibility = Visibility.Visible;
            containerThumbParentFour.Visibility = Visibility.Visible;
            containerThumbParentFive.Visibility = Visibility.Visible;
            containerThumbParentSix.Visibility = Visibility.Visible;
            containerThumbParentSeven.Visibility = Visibility.Visible;
            containerThumbParentEight.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Checks Detectors, then Detector, then Assay. Only an assay selection that has a matching
        /// HRM setting shows thumbs. An assay without a match, or an experiment without analysis
        /// settings, leaves the thumbs as they were, and a null item does nothing.
        /// </summary>
        private void showThumbs(TargetSelectItem item)
        {
            if (item != null)
            {
                if (item.Detectors != null)
                {
                    showHiddedenCover();
                    return;
                }
                if (item.Detector != null)
                {
                    showHiddedenCover();
                    return;
                }
                if (item.Assay != null)
                {
                    if (experimentViewModel.Experiment.Analysis.Setting != null)
                    {
                        // Settings are matched on detector name plus dye name, the same key the
                        // assay branch of the drag handlers uses when writing values back. Only
                        // result[0] is used.
                        List<HRMAssayAnalysisSetting> result = experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(ar => ar.DetectorName == item.Assay.Detector.Name && ar.Assay.DyeName == item.Assay.DyeName).ToList();
                        if (result.Count > 0)
                        {
                            makePosition(result);
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Fills the reference-well combo with wells that have at least one task. A multi-detector
        /// item takes all of them, a detector takes wells with a task of that detector, and an
        /// assay takes wells whose task assay lists contain it. Keys are well names and values are
        /// Well objects.
        /// </summary>
        private void ShowDifRefer(TargetSelectItem item)
        {

            Dictionary<string, Well> dicWell = new Dictionary<string, Well>();

            foreach (Well well in experimentViewModel.Experiment.Plate.Wells.Where(well => well.Tasks != null && well.Tasks.Count > 0))
            {
                if (item.Detectors != null)
                {
                    dicWell.Add(well.Name, well);
                    continue;
                }
                if (item.Detector != null)
                {
                    foreach (DetectorTask detectortask in well.Tasks)
                    {
                        if (detectortask.DetectorName.Equals(item.Detector.Name))
                        {
                            dicWell.Add(well.Name, well);
                        }
                    }
                    continue;
                }

                if (item.Assay != null)
                {
                    foreach (DetectorTask detectortask in well.Tasks)
                    {
                        if (detectortask.Assays.Contains(item.Assay))
                        {
                            dicWell.Add(well.Name, well);
                        }
                    }
                }

            }
            // DisplayMemberPath Key shows the well name, and SelectedValuePath Value makes
            // cmbDif.SelectedValue the Well object that cmbDif_SelectionChanged casts.
            cmbDif.DisplayMemberPath = "Key";
            cmbDif.SelectedValuePath = "Value";
            cmbDif.ItemsSource = dicWell;
            // When the list has at least one well, selecting index 0 raises SelectionChanged.
            // Choosing a target therefore also makes the first listed well the reference and
            // reruns the region analysis and the redraw.
            cmbDif.SelectedIndex = 0;

        }

        /// <summary>
        /// 设置数据
        /// </summary>
        public ExperimentViewModel ExperimentViewModel
        {
            // The value must not be null, because value.Experiment is read before anything is
            // stored. ctrlTarget gets the experiment first, then the field is set, then every plot
            // is redrawn.
            get { return experimentViewModel; }
            set
            {
                ctrlTarget.Experiment = value.Experiment;
                experimentViewModel = value;
                updateUserInterface();
            }
        }
        #endregion

        #region 模型
        /// <summary>
        /// One model list per plot: fluorescence (tag 0), derivative (tag 1), aligned (tag 2) and
        /// difference (tag 3). The hover handler finds a line's model here by reference, and
        /// ShowHiddenGraphs and setGraphColor walk all four lists.
        /// </summary>
        List<FlrGraphModel> meltGraphFlrViewModelList = new List<FlrGraphModel>();
        List<FlrGraphModel> meltGraphDfDtViewModelList = new List<FlrGraphModel>();
        List<FlrGraphModel> alignedGraphFlrViewModelList = new List<FlrGraphModel>();
        List<FlrGraphModel> diffGraphFlrViewModelList = new List<FlrGraphModel>();
        ObservableCollection<DetectorViewModel> targetList = new ObservableCollection<DetectorViewModel>();
        #endregion
        /// <summary>
        /// One threshold line per melt assay result, all on the derivative plot. showHiddenThumbs
        /// keeps visible only the line whose detector name and channel match SelecteAssay.
        /// </summary>
        readonly List<PeakTempVerLine> PeakTempVerLineList = new List<PeakTempVerLine>();
        /// <summary>
        /// Arrowhead size in screen pixels. Each arrow line starts 6 px inward along X from a cover
        /// end and 5 px above or below the cover line, then runs to that end point.
        /// </summary>
        private double ARROW_WIDTH = 6;
        private double ARROW_HIGHT = 5;
        /// <summary>
        /// Pixels by which the cover line is moved down on screen after it is placed at 80% of the
        /// visible Y range.
        /// </summary>
        private double CONVER_Y_ADDITION = 5;
        /// <summary>
        /// Wires the selection handlers, forwards all zoom events and installs the manual-fit
        /// hooks. It then builds the initial covers, which return at once because selectedItem is
        /// still null, and starts the debounced cover rebuilds on axis tick changes.
        /// </summary>
        public AnalysisHighMeltControl()
        {
            InitializeComponent();

            cmbGraphColor.SelectionChanged += cmbGraphColor_SelectionChanged;
            ctrlTarget.OnTargetSelectChanged += ctrlTarget_OnTargetSelectChanged;
            ctrlTarget.OnTargetItemChanged += ctrlTarget_OnTargetItemChanged;
            cmbDif.SelectionChanged += cmbDif_SelectionChanged;
            plotterDer.Viewport.PropertyChanged += Viewport_PropertyChanged;

            plotterDer.Legend.ManageEventsOnPlotterChildrenChanged = false;
            plotterFlr.Legend.ManageEventsOnPlotterChildrenChanged = false;
            plotterDer.ShowNegative = true;

            plotterAli.Legend.ManageEventsOnPlotterChildrenChanged = false;
            plotterDif.Legend.ManageEventsOnPlotterChildrenChanged = false;
            plotterAli.ShowNegative = true;
            plotterDif.ShowNegative = true;
            // All eight zoom forwarders follow one pattern: check for subscribers, then raise this
            // control's event with this as sender.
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

            plotterAli.OnZoomIn += (s, e) =>
            {
                if (OnZoomIn != null)
                {
                    OnZoomIn(this, e);
                }
            };
            plotterAli.OnZoomOut += (s, e) =>
            {
                if (OnZoomOut != null)
                {
                    OnZoomOut(this, e);
                }
            };

            plotterDif.OnZoomIn += (s, e) =>
            {
                if (OnZoomIn != null)
                {
                    OnZoomIn(this, e);
                }
            };
            plotterDif.OnZoomOut += (s, e) =>
            {
                if (OnZoomOut != null)
                {
                    OnZoomOut(this, e);
                }
            };


            // Before a manual fit on the fluorescence plot, the transparent adjust line's top is
            // set to intensity 500; setAdjustPoint only raises values under 400, so 500 stays.
            // After the fit it is reset from the menu helper's minimum. When menuHelper is null,
            // both calls return without change.
            plotterFlr.OnBeforeManualFitToView = (p) =>
            {
                setAdjustPoint(500);
            };
            plotterFlr.OnAfterManualFitToView = (p) =>
            {
                setAdjustPoint();
            };
            // The derivative, aligned and difference plotters simply fit again once a manual fit
            // finishes.
            plotterDer.OnAfterManualFitToView = (p) =>
            {
                plotterDer.FitToView();
            };
            plotterAli.OnAfterManualFitToView = (p) =>
            {
                plotterAli.FitToView();
            };

            plotterDif.OnAfterManualFitToView = (p) =>
            {
                plotterDif.FitToView();
            };



            CreatePreMeltFlrCover();
            CreatePostMeltFlrCover();
            CreatePreMeltDerCover();
            CreatePostMeltDerCover();


            // The tick stops the timer first, so one burst of tick changes yields exactly one
            // rebuild.
            flrTicksChangeTimer = new DispatcherTimer();
            flrTicksChangeTimer.Interval = TimeSpan.FromMilliseconds(100);
            flrTicksChangeTimer.Tick += (sender, e) =>
            {
                flrTicksChangeTimer.Stop();

                CreatePreMeltFlrCover();
                CreatePostMeltFlrCover();
            };

            derTicksChangeTimer = new DispatcherTimer();
            derTicksChangeTimer.Interval = TimeSpan.FromMilliseconds(100);
            derTicksChangeTimer.Tick += (sender, e) =>
                                            {
                                                derTicksChangeTimer.Stop();
                                                CreatePreMeltDerCover();
                                                CreatePostMeltDerCover();
                                            };

            // Stop followed by Start restarts the 100 ms countdown. Five tick changes 30 ms apart
            // therefore give one rebuild, 100 ms after the last change.
            plotterFlr.VerticalAxis.TicksChanged += (sender, e) =>
                                                        {
                                                            flrTicksChangeTimer.Stop();
                                                            flrTicksChangeTimer.Start();
                                                        };
            plotterDer.VerticalAxis.TicksChanged += (sender, e) =>
                                                        {
                                                            derTicksChangeTimer.Stop();
                                                            derTicksChangeTimer.Start();
                                                        };



        }

        #region 事件
        /// <summary>
        /// When the derivative plot's visible rectangle changes outside a manual fit, each
        /// threshold line is moved to the new left edge and keeps its threshold Y. Other viewport
        /// property changes are ignored.
        /// </summary>
        private void Viewport_PropertyChanged(object sender, Microsoft.Research.DynamicDataDisplay.ExtendedPropertyChangedEventArgs e)
        {
            if (plotterDer.IsManualFitting) return;
            if (e.PropertyName == "Visible")
            {
                var viewport = sender as Microsoft.Research.DynamicDataDisplay.Viewport2D;
                foreach (PeakTempVerLine peakTempVerLine in PeakTempVerLineList)
                {
                    peakTempVerLine.setPosition(new System.Windows.Point(viewport.Visible.Left, peakTempVerLine.CurrentPosition.Y));
                }
            }
        }
        #region Color Combo



        /// <summary>
        /// Combo index 0 maps to Default and 1 to None; any other index maps to Color. The draw
        /// code separately treats index 2 as genotype colouring when it picks line colours.
        /// </summary>
        private void cmbGraphColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbGraphColor.SelectedIndex == 0)
            {
                GraphColorDisplayType = GraphColorDisplayType.Default;
            }
            else if (cmbGraphColor.SelectedIndex == 1)
            {
                GraphColorDisplayType = GraphColorDisplayType.None;
            }
            else
            {
                GraphColorDisplayType = GraphColorDisplayType.Color;
            }
        }
        #endregion
        /// <summary>
        /// 基准孔改变后，重绘
        /// </summary>
        private void cmbDif_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Without analysis settings no reference can be stored, and the method returns before
            // ShowHiddenGraphs as well.
            if (experimentViewModel.Experiment.Analysis.Setting == null)
            {
                return;
            }
            if (cmbDif.SelectedValue != null)
            {
                // Stores the chosen well's index as the HRM reference, reruns the analysis that
                // depends on the pre-melt and post-melt regions, then redraws all plots.
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.ReferenceWellIndex = ((Well)cmbDif.SelectedValue).WellIndex;

                ServiceHelper.GetAnalysisService().ExcuteForPrePostMeltRegionChanged(ExperimentViewModel.Experiment);
                // The groups follow the reference well, so every plot is redrawn with the new genotypes.
                updateUserInterface();
            }

            // Runs also when SelectedValue is null, for example after the combo's source was
            // replaced with an empty list.
            ShowHiddenGraphs();
        }
        /// <summary>
        /// 创建差异化图表
        /// </summary>
        private void createDifferenceGraph()
        {
            // Draws one difference curve for each HRM well result that has DifferenceData. Without
            // an HRM result it returns before clearing the model list. Lines are only added, never
            // removed, so updateUserInterface calls clearDiffChildrenLine just before this.
            var expr = experimentViewModel.Experiment;


            HRMResult hrmMelt = expr.Analysis.Result.HRMResult;
            if (hrmMelt == null)
            {
                return;
            }
            // In updateUserInterface, createMeltGraph has already drawn difference lines and
            // models. clearDiffChildrenLine removed those lines, so the list is emptied here to
            // match before the lines are drawn again.
            diffGraphFlrViewModelList.Clear();
            Action<ChartPlotter> drawCCVGraph = (plotter) =>
            {
                var wds = hrmMelt.AssayResults.SelectMany(x => x.HRMWcResults);

                foreach (var hr in wds)
                {
                    Color lineColor;
                    // Index 2 of the colour combo colours by genotype; every other index uses the
                    // well's own colour.
                    if (cmbGraphColor.SelectedIndex == 2)
                    {
                        lineColor = getGenotypeLineColor(hr.Genotype);
                    }
                    else
                    {
                        lineColor = getLineColor(hr.WellIndex, hr.ChannelIndex);
                    }

                    if (hr.DifferenceData != null)
                    {
                        // Each difference value is paired with the TempData entry at the same
                        // index. TempData [70.0, 70.1] and DifferenceData [0.2, -0.1] give the
                        // points (70.0, 0.2) and (70.1, -0.1).
                        DataSources.RawDataSource lineSource = new DataSources.RawDataSource(
                                        hr.DifferenceData.Select((dif, index) => new Point(hr.TempData[index], dif)).ToArray());
                        LineGraph lineGraph = plotter.AddLineGraph(lineSource, lineColor, 1);
                        lineGraph.ZIndex = 1;
                        // A null model means the well has no target on that channel. The line
                        // stays drawn but has no hover handlers, and ShowHiddenGraphs never hides
                        // it.
                        FlrGraphModel model = createFlrGraphModel_HRM(lineGraph, hr, 3);
                        if (model != null)
                        {
                            model.Genotype = hr.Genotype;
                            diffGraphFlrViewModelList.Add(model);
                        }
                    }
                }
            };

            drawCCVGraph(plotterDif);

            FitToView();
        }
        /// <summary>
        /// 清空差异化图表子节点图像
        /// </summary>
        private void clearDiffChildrenLine()
        {
            // After a removal, i is stepped back so the element that shifted into slot i is
            // checked too. Only LineGraph children are removed; other child types stay.
            for (int i = 0; i < plotterDif.Children.Count; i++)
            {
                IPlotterElement elemNew = plotterDif.Children[i];
                if (elemNew is LineGraph)
                {
                    plotterDif.Children.Remove(elemNew);
                    i--;
                }
            }
        }
        /// <summary>
        /// 清除数据
        /// </summary>
        private void clearOldData()
        {
            // Model lists first, then the line graphs, then the threshold lines. The covers and
            // arrow segments are LineGraphs too, so they go as well, and CoverFitToView or a
            // debounced rebuild adds them back.
            meltGraphFlrViewModelList.Clear();
            meltGraphDfDtViewModelList.Clear();
            alignedGraphFlrViewModelList.Clear();
            diffGraphFlrViewModelList.Clear();


            clearAllChildGraphs();
            clearPeakTempVerLines();
        }
        /// <summary>
        /// 清空子节点图表
        /// </summary>
        private void clearAllChildGraphs()
        {
            // On the fluorescence and aligned plots the transparent AdjustChart is kept, so the
            // adjust line survives redraws and setAdjustPoint can keep changing its top point.
            for (int i = 0; i < plotterFlr.Children.Count; i++)
            {
                IPlotterElement elemNew = plotterFlr.Children[i];
                if (elemNew is LineGraph && elemNew != AdjustChart)
                {
                    plotterFlr.Children.Remove(elemNew);
                    i--;
                }
            }
            for (int i = 0; i < plotterDer.Children.Count; i++)
            {
                IPlotterElement elemNew = plotterDer.Children[i];
                if (elemNew is LineGraph)
                {
                    plotterDer.Children.Remove(elemNew);
                    i--;
                }
            }
            for (int i = 0; i < plotterAli.Children.Count; i++)
            {
                IPlotterElement elemNew = plotterAli.Children[i];
                if (elemNew is LineGraph && elemNew != AdjustChart)
                {
                    plotterAli.Children.Remove(elemNew);
                    i--;
                }
            }
            for (int i = 0; i < plotterDif.Children.Count; i++)
            {
                IPlotterElement elemNew = plotterDif.Children[i];
                if (elemNew is LineGraph)
                {
                    plotterDif.Children.Remove(elemNew);
                    i--;
                }
            }
        }
        /// <summary>
        /// 更新界面
        /// </summary>
        private void updateUserInterface()
        {

            // The order is: adjust line, melt plots (which clear everything and draw all four
            // plots), difference plot again, legends hidden, thumbs placed from the stored
            // selection, then a fit with covers rebuilt for the new ranges. The whole pass is
            // timed by PerformanceHelper.
            using (PerformanceHelper.Start(this, "updateUserInterface"))
            {
                setAdjustPoint();
                createMeltGraph();

                clearDiffChildrenLine();
                createDifferenceGraph();
                plotterFlr.LegendVisible = false;
                plotterDer.LegendVisible = false;
                plotterAli.LegendVisible = false;
                plotterDif.LegendVisible = false;
                showThumbs(selectedItem);
                CoverFitToView();



            }
        }
        /// <summary>
        /// Shortcut to the experiment's melt result; reading it before ExperimentViewModel is set
        /// throws.
        /// </summary>
        private MeltResult MeltResult
        {
            get { return experimentViewModel.Experiment.Analysis.Result.MeltResult; }
        }
        /// <summary>
        /// 创建熔化图表
        /// </summary>
        private void createMeltGraph()
        {
            // Without a melt result it returns before clearing, so the previous lines, models and
            // threshold lines stay on screen.
            var expr = experimentViewModel.Experiment;

            MeltResult meltResult = expr.Analysis.Result.MeltResult;
            if (meltResult == null)
            {
                return;
            }
            clearOldData();


            // Draws every well result of every melt assay onto the given plotter, taking Y values
            // from yProvider. It is run once for fluorescence and once for derivatives.
            Action<ChartPlotter, Func<MeltWcResult, double[]>> drawCCVGraph = (plotter, yProvider) =>
            {
                foreach (var assayResult in expr.Analysis.Result.MeltResult.AssayResults)
                {
                    foreach (var wd in assayResult.WcResults)
                    {
                        // Each result's well must be present in the plate, because FirstOrDefault
                        // is dereferenced directly. Omitted wells get no line in either plot.
                        if (expr.Plate.Wells.Where(x => x.WellIndex == wd.WellIndex).FirstOrDefault().Omit)
                        {
                            continue;
                        }
                        Color lineColor;
                        HRMWcResult hr = null;
                        // The well's HRM result is looked up in every mode, so a later switch to
                        // genotype colours finds the genotype on the model.
                        var hrmassayResult = expr.Analysis.Result.HRMResult?.AssayResults.Where(x => x.ChannelIndex == assayResult.ChannelIndex && x.DetectorName == assayResult.DetectorName).FirstOrDefault();
                        if (hrmassayResult != null)
                        {
                            hr = hrmassayResult.HRMWcResults.Where(x => x.WellIndex == wd.WellIndex).FirstOrDefault();
                        }

                        if (cmbGraphColor.SelectedIndex == 2)
                        {
                            lineColor = getGenotypeLineColor(hr != null ? hr.Genotype : SnpGenotype.无效结果);
                        }
                        else
                        {
                            lineColor = getLineColor(wd.WellIndex, wd.ChannelIndex);
                        }
                        double[] ar = yProvider(wd);
                        int count = ar.Length;
                        // The X axis is spread evenly between StartTemp and EndTemp. For example,
                        // StartTemp 65, EndTemp 95 and 301 values give a step of 0.1, with points
                        // at 65.0, 65.1 and so on up to 95.0.
                        double tempStep = (wd.EndTemp - wd.StartTemp) / (count - 1);
                        // The counter starts at -1 because the lambda pre-increments it, so the
                        // first point uses index 0. ToArray evaluates the Select once and in
                        // order, so each value gets the next index.
                        double tempIndex = -1;//记录当前温度索引值
                        DataSources.RawDataSource lineSource = new DataSources.RawDataSource(
                                        ar.Select(y =>
                                                  new Point(wd.StartTemp + tempStep * (++tempIndex), y)).ToArray());
                        LineGraph lineGraph = plotter.AddLineGraph(lineSource, lineColor, 1);
                        lineGraph.ZIndex = 1;
                        // Tag 0 marks fluorescence lines and tag 1 derivative lines.
                        if (plotter == plotterFlr)
                        {

                            FlrGraphModel model = createFlrGraphModel(lineGraph, wd, 0);
                            if (hr != null && model != null)
                            {
                                model.Genotype = hr.Genotype;
                            }
                            if (model != null)
                            {
                                meltGraphFlrViewModelList.Add(model);
                            }
                        }
                        else
                        {
                            FlrGraphModel model = createFlrGraphModel(lineGraph, wd, 1);
                            if (hr != null && model != null)
                            {
                                model.Genotype = hr.Genotype;
                            }
                            if (model != null)
                            {
                                meltGraphDfDtViewModelList.Add(model);
                            }
                        }
                    }
                }
            };
            // Both plots draw from the same well results, so a well with a fluorescence line also
            // has a derivative line, with the same colour and filter.
            drawCCVGraph(plotterFlr, x => x.Intensities);
            drawCCVGraph(plotterDer, x => x.Derivatives);

            // Without an HRM result the aligned and difference plots stay empty. The transparent
            // start-temperature line and the threshold lines are then not created, and this method
            // does not fit the plots.
            HRMResult hrmMelt = expr.Analysis.Result.HRMResult;
            if (hrmMelt == null)
            {
                return;
            }
            Action<ChartPlotter> drawccv = (plotter) =>
            {
                var wds = hrmMelt.AssayResults.SelectMany(x => x.HRMWcResults);

                foreach (var hr in wds)
                {
                    Color lineColor;

                    if (cmbGraphColor.SelectedIndex == 2)
                    {
                        lineColor = getGenotypeLineColor(hr.Genotype);
                    }
                    else
                    {
                        lineColor = getLineColor(hr.WellIndex, hr.ChannelIndex);
                    }
                    // The aligned plot draws AlignedData for every HRM well result, with tag 2.
                    // The difference branch draws only results that have DifferenceData, with tag
                    // 3.
                    if (plotter == plotterAli)
                    {
                        DataSources.RawDataSource lineSource = new DataSources.RawDataSource(
                                        hr.AlignedData.Select((ali, index) => new Point(hr.TempData[index], ali)).ToArray());
                        LineGraph lineGraph = plotter.AddLineGraph(lineSource, lineColor, 1);
                        lineGraph.ZIndex = 1;
                        FlrGraphModel model = createFlrGraphModel_HRM(lineGraph, hr, 2);

                        if (model != null)
                        {
                            model.Genotype = hr.Genotype;
                            alignedGraphFlrViewModelList.Add(model);
                        }
                    }
                    else
                    {
                        if (hr.DifferenceData != null)
                        {
                            DataSources.RawDataSource lineSource = new DataSources.RawDataSource(
                                            hr.DifferenceData.Select((dif, index) => new Point(hr.TempData[index], dif)).ToArray());
                            LineGraph lineGraph = plotter.AddLineGraph(lineSource, lineColor, 1);
                            lineGraph.ZIndex = 1;
                            FlrGraphModel model = createFlrGraphModel_HRM(lineGraph, hr, 3);

                            if (model != null)
                            {
                                model.Genotype = hr.Genotype;
                                diffGraphFlrViewModelList.Add(model);
                            }
                        }
                    }
                }
            };
            drawccv(plotterAli);
            drawccv(plotterDif);

            List<Point> preMeltRegionPoints = new List<Point>();
            EnumerableDataSource<Point> preMeltRegionSource = new EnumerableDataSource<Point>(preMeltRegionPoints);
            preMeltRegionSource.SetXMapping(x => x.X);
            preMeltRegionSource.SetYMapping(x => x.Y);
            // Uses the start temperature of the first well result of the first assay, or 60 when
            // there are none. A transparent vertical segment from Y 0 to 50 at that X is added to
            // the derivative plot, where it takes part in the plot's content like any other line
            // graph.
            double minTemp = meltResult.AssayResults.Count() > 0 && meltResult.AssayResults[0].WcResults.Count > 0 ? meltResult.AssayResults[0].WcResults[0].StartTemp : 60;
            preMeltRegionPoints.Add(new Point(minTemp, 0));
            preMeltRegionPoints.Add(new Point(minTemp, 50));
            plotterDer.AddLineGraph(preMeltRegionSource, Colors.Transparent);

            // Threshold lines are created last, one per melt assay result, and their visibility is
            // set from SelecteAssay.
            createHorLines();
            FitToView();
        }
        /// <summary>
        /// Fits all four plotters, including those on tabs that are not currently shown.
        /// </summary>
        public void FitToView()
        {
            plotterFlr.FitToView();
            plotterDer.FitToView();
            plotterAli.FitToView();
            plotterDif.FitToView();
        }
        public void DelayFitToViewIfPlotterVisible()
        {
            // Acts only when the analysis page group is visible and its checked page is the
            // high-melt page. Then, after a 20 ms dispatcher delay, it fits only the plot of the
            // tab selected in tcGraph.
            PageGroup group = PcrDocuments.Current.PcrPageNavigator.GetPageGroup(UIConsts.GroupName_Analysis);
            if (group.GroupVisibility)
            {
                PageInfo currentPage = group.Pages.FirstOrDefault(p => p.IsChecked);
                if (currentPage != null && currentPage.PageUri == UIConsts.Uri_Analysis_HighMeltCurvePage)
                {
                    // The timer is started before Tick is attached. This works because the tick
                    // can only run on this dispatcher after the current method has returned.
                    DispatcherTimer dt = new DispatcherTimer();
                    dt.Interval = TimeSpan.FromMilliseconds(20);
                    dt.Start();
                    dt.Tick += (x, y) =>
                        {
                            dt.Stop();
                            dt = null;
                            // Tab order matches the line tags: 0 fluorescence, 1 derivative, 2
                            // aligned, 3 difference.
                            switch (tcGraph.SelectedIndex)
                            {
                                case 0:
                                    this.plotterFlr.FitToView();
                                    break;
                                case 1:
                                    this.plotterDer.FitToView();
                                    break;
                                case 2:
                                    this.plotterAli.FitToView();
                                    break;
                                case 3:
                                    this.plotterDif.FitToView();
                                    break;
                            }
                        };
                }
            }
        }
        /// <summary>
        /// 创建FLRViewmodel
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="wd"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private FlrGraphModel createFlrGraphModel(LineGraph chart, MeltWcResult wd, int type)
        {
            // Finds the well by flat index, then its target on channel wd.ChannelIndex + 1.
            // Without a target it returns null before hooking any events, so the line gets no
            // hover behaviour. The tag is stored on both the line and the model, and the hover and
            // tooltip code branch on it.
            WellViewModel well = getWellsFromWellViewModel(WellList, wd.WellIndex);
            TargetSelectViewModel target = well.GetTargetWithChannel(wd.ChannelIndex + 1);
            if (target == null) return null;
            chart.MouseEnter += chart_MouseEnter;
            chart.MouseLeave += chart_MouseLeave;
            chart.Tag = type;
            FlrGraphModel flrViewModel = new FlrGraphModel
            {
                LineGraph = chart,
                WellInfo = well,
                WdMeltResult = wd,
                Assay = target.DetectorViewModel.Assay,
                Tag = type
            };

            return flrViewModel;
        }
        private FlrGraphModel createFlrGraphModel_HRM(LineGraph chart, HRMWcResult hr, int type)
        {

            // Same as createFlrGraphModel, but WdMeltResult stays null, so tooltips of aligned and
            // difference lines list no peak temperatures.
            WellViewModel well = getWellsFromWellViewModel(WellList, hr.WellIndex);
            TargetSelectViewModel target = well.GetTargetWithChannel(hr.ChannelIndex + 1);
            if (target == null) return null;
            chart.MouseEnter += chart_MouseEnter;
            chart.MouseLeave += chart_MouseLeave;
            chart.Tag = type;
            FlrGraphModel flrViewModel = new FlrGraphModel
            {
                LineGraph = chart,
                WellInfo = well,
                WdMeltResult = null,
                Assay = target.DetectorViewModel.Assay,
                Tag = type
            };

            return flrViewModel;
        }


        //鼠标悬浮时，线变粗
        LineGraph lastEnterFlrLg;
        /// <summary>
        /// Last hovered line per plot. Hovering another line in the same plot sets this one back to
        /// thickness 1, so at most one line per plot stays thick through hovers.
        /// </summary>
        LineGraph lastEnterDfdtLg;
        LineGraph lastEnterAliLg;
        LineGraph lastEnterDifLg;
        private void chart_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void chart_MouseEnter(object sender, MouseEventArgs e)
        {
            // Sets thickness 3 on the entered line and finds its model by reference in the list
            // chosen by the tag. A new tooltip is built on every enter, so its X and Y are the
            // mouse position at entry. A line whose model was not found gets a tooltip with null
            // content.
            LineGraph lg = sender as LineGraph;
            lg.StrokeThickness = 3;
            if (lg.Tag != null)
            {
                FlrGraphModel current = null;

                if (int.Parse(lg.Tag.ToString()) == 0)
                {
                    current = meltGraphFlrViewModelList.FirstOrDefault(flr => flr.LineGraph == lg);
                    if (lastEnterFlrLg != null && lastEnterFlrLg != lg)
                    {
                        lastEnterFlrLg.StrokeThickness = 1;
                    }
                    lastEnterFlrLg = lg;
                }
                else if (int.Parse(lg.Tag.ToString()) == 1)
                {
                    current = meltGraphDfDtViewModelList.FirstOrDefault(flr => flr.LineGraph == lg);
                    if (lastEnterDfdtLg != null && lastEnterDfdtLg != lg)
                    {
                        lastEnterDfdtLg.StrokeThickness = 1;
                    }
                    lastEnterDfdtLg = lg;
                }
                else if (int.Parse(lg.Tag.ToString()) == 2)
                {
                    current = alignedGraphFlrViewModelList.FirstOrDefault(flr => flr.LineGraph == lg);
                    if (lastEnterAliLg != null && lastEnterAliLg != lg)
                    {
                        lastEnterAliLg.StrokeThickness = 1;
                    }
                    lastEnterAliLg = lg;
                }
                else if (int.Parse(lg.Tag.ToString()) == 3)
                {
                    current = diffGraphFlrViewModelList.FirstOrDefault(flr => flr.LineGraph == lg);
                    if (lastEnterDifLg != null && lastEnterDifLg != lg)
                    {
                        lastEnterDifLg.StrokeThickness = 1;
                    }
                    lastEnterDifLg = lg;
                }
                ToolTip tooltip = new ToolTip();
                tooltip.Content = GetToopTipContent(current);
                lg.ToolTip = tooltip;
            }
        }

        #endregion

        #region 设置颜色

        /// <summary>
        /// 获取画图线颜色
        /// </summary>
        /// <param name="wellIndex"></param>
        /// <param name="channelIndex"></param>
        private Color getLineColor(short wellIndex, byte channelIndex)
        {
            // The colour comes from the well view model alone, so every channel of a well gets the
            // same colour.
            return getWellsFromWellViewModel(WellList, wellIndex).WellColor;
        }

        /// <summary>
        /// 获取画图线颜色
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private Color getGenotypeLineColor(SnpGenotype type)
        {
            // Maps the four listed genotypes to their table colours; any other genotype value
            // falls through to the NTC colour.
            if (type == SnpGenotype.无效结果)
            {
                return UIColorTables.Genotype.Undetermined;
            }
            else if (type == SnpGenotype.纯合突变型1)
            {
                return UIColorTables.Genotype.Homozygote1;
            }
            else if (type == SnpGenotype.纯合突变型2)
            {
                return UIColorTables.Genotype.Homozygote2;
            }
            else if (type == SnpGenotype.杂合突变型)
            {
                return UIColorTables.Genotype.Heterozygote;
            }
            return UIColorTables.Genotype.NTC;

        }
        #endregion

        #region 通过well下标获取Well对象
        private WellViewModel getWellsFromWellViewModel(ObservableCollection<RowWellViewModel> wells, int idx)
        {
            // The flat index is split by the length of row 0. With 12 wells per row, index 27
            // gives row 2, column 3. Every row must be at least as long as row 0, and an empty
            // well list throws.
            int perRowSize = wells[0].RowWells.Count; //每一行的孔数目（孔板的行数)
            int row = idx / perRowSize;
            int col = idx % perRowSize;
            return wells[row].RowWells[col];
        }
        #endregion
        #region 通过选择变化显示或隐藏图表
        /// <summary>
        /// 通过选择变化隐藏或显示图表
        /// </summary>
        public void ShowHiddenGraphs()
        {

            // One filter built from ctrlTarget's selection and SelectedWell decides every line in
            // all four plots. Hidden lines are Collapsed, and CoverFitToView then fits the plots
            // and rebuilds the covers for the new ranges.
            Func<FlrGraphModel, bool> condition = FlrGraphFilterHelper.getGraphFilter(ctrlTarget.SelectedItem, this.SelectedWell);

            foreach (FlrGraphModel item in this.meltGraphFlrViewModelList)
            {
                var result = condition(item);
                item.LineGraph.Visibility = result ? Visibility.Visible : Visibility.Collapsed;
            }

            foreach (FlrGraphModel item in this.meltGraphDfDtViewModelList)
            {
                var result = condition(item);
                item.LineGraph.Visibility = result ? Visibility.Visible : Visibility.Collapsed;
            }
            foreach (FlrGraphModel item in this.alignedGraphFlrViewModelList)
            {
                var result = condition(item);
                item.LineGraph.Visibility = result ? Visibility.Visible : Visibility.Collapsed;
            }
            foreach (FlrGraphModel item in this.diffGraphFlrViewModelList)
            {
                var result = condition(item);
                item.LineGraph.Visibility = result ? Visibility.Visible : Visibility.Collapsed;
            }
            CoverFitToView();
        }
        #region 背景遮盖
        public void CoverFitToView()
        {
            // Covers and arrow segments are removed before the fit, so the fitted ranges come from
            // the data lines alone. They are then rebuilt against the new transforms.
            plotterFlr.Children.Remove(preMeltFlrCover);
            plotterFlr.Children.Remove(postMeltFlrCover);
            plotterDer.Children.Remove(preMeltDerCover);
            plotterDer.Children.Remove(postMeltDerCover);

            plotterFlr.Children.Remove(PreMeltFlrOne);
            plotterFlr.Children.Remove(PreMeltFlrTwo);
            plotterFlr.Children.Remove(PreMeltFlrThree);
            plotterFlr.Children.Remove(PreMeltFlrFour);
            plotterFlr.Children.Remove(PostMeltFlrFive);
            plotterFlr.Children.Remove(PostMeltFlrSix);
            plotterFlr.Children.Remove(PostMeltFlrSeven);
            plotterFlr.Children.Remove(PostMeltFlrEight);

            plotterDer.Children.Remove(PreMeltDerOne);
            plotterDer.Children.Remove(PreMeltDerTwo);
            plotterDer.Children.Remove(PreMeltDerThree);
            plotterDer.Children.Remove(PreMeltDerFour);
            plotterDer.Children.Remove(PostMeltDerFive);
            plotterDer.Children.Remove(PostMeltDerSix);
            plotterDer.Children.Remove(PostMeltDerSeven);
            plotterDer.Children.Remove(PostMeltDerEight);

            FitToView();
            CreatePreMeltFlrCover();
            CreatePostMeltFlrCover();
            CreatePreMeltDerCover();
            CreatePostMeltDerCover();

        }
        #endregion
        #endregion

        #region 设置图表颜色
        private void setGraphColor(GraphColorDisplayType type)
        {
            // Sets the mode on every stored model in all four lists. Lines drawn without a model
            // are left unchanged.
            foreach (FlrGraphModel item in this.meltGraphFlrViewModelList)
            {
                item.GraphColorDisplayType = type;
            }
            foreach (FlrGraphModel item in this.meltGraphDfDtViewModelList)
            {
                item.GraphColorDisplayType = type;
            }
            foreach (FlrGraphModel item in this.alignedGraphFlrViewModelList)
            {
                item.GraphColorDisplayType = type;
            }
            foreach (FlrGraphModel item in this.diffGraphFlrViewModelList)
            {
                item.GraphColorDisplayType = type;
            }
        }

        #endregion



        #region 根节点阈线
        PeakTempVerLine CurrentPeakTempVerLine
        {
            get
            {
                if (SelecteAssay == null)
                {
                    return null;
                }
                // Matched on detector name and channel index, the same key SelectedAssayResults
                // and showHiddenThumbs use. Null when no assay is selected or no line matches.
                return PeakTempVerLineList.FirstOrDefault(p => p.OwnerMeltAssayResult.DetectorName == SelecteAssay.Detector.Name && p.OwnerMeltAssayResult.ChannelIndex == SelecteAssay.ChannelIndex);
            }
        }

        MeltAssayResult SelectedAssayResults
        {
            get
            {
                if (SelecteAssay == null)
                {
                    return null;
                }
                // Melt assay result for the selected assay, found by detector name and channel
                // index. line_DragCompleted writes the new threshold into it.
                return MeltResult.AssayResults.FirstOrDefault(r => r.DetectorName == SelecteAssay.Detector.Name && r.ChannelIndex == SelecteAssay.ChannelIndex);
            }
        }
        /// <summary>
        /// 清除所有阈线
        /// </summary>
        private void clearPeakTempVerLines()
        {
            // Each line takes itself off its plotter before the list is emptied, so no threshold
            // line is left behind on the derivative plot.
            foreach (var item in PeakTempVerLineList)
            {
                item.RemoveFromPlotter();
            }
            PeakTempVerLineList.Clear();
        }
        /// <summary>
        /// 创建阈线
        /// </summary>
        private void createHorLines()
        {
            // Creates one line per melt assay result, coloured from the detector view model with
            // the same detector name and channel; each result needs such a view model. Every line
            // shares the same two drag handlers, which act on CurrentPeakTempVerLine and ignore
            // the sender.
            clearPeakTempVerLines();
            foreach (var item in MeltResult.AssayResults)
            {
                var detectorvm = ExperimentViewModel.BaseInfoViewModel.Detectors.FirstOrDefault(d => d.Detector.Name == item.DetectorName && d.Assay.ChannelIndex == item.ChannelIndex);
                Style thStyle = this.FindResource("ThumbStyleHor") as Style;
                PeakTempVerLine ver = new PeakTempVerLine(plotterDer, item, thStyle, detectorvm.Color);
                ver.DragDelta += thumb_DragDelta;
                ver.DragCompleted += line_DragCompleted;
                PeakTempVerLineList.Add(ver);
            }

            showHiddenThumbs();
        }
        private void thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (SelecteAssay == null) return;
            var verline = CurrentPeakTempVerLine;

            // Y is the mouse position in derivative-plot data coordinates, clamped to the range
            // from 0 to the largest derivative of the selected assay. With a maximum of 1.8, a
            // mouse Y of 2.3 gives 1.8 and -0.4 gives 0. Only the line moves here; the value is
            // stored when the drag completes.
            double y = getCurrentY(1);
            //获取Y值范围
            var minY = 0;
            var maxY = getCurrentMaxDerivative();
            if (minY == -1 || maxY == -1d) return;

            if (y < minY)
            {
                y = minY;
            }
            if (y > maxY)
            {
                y = maxY;
            }
            if (verline == null)
            {
                return;
            }
            verline.setPosition(y);
        }

        void line_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Runs under a wait indicator on the main window. It takes the line's current Y as the
            // selected assay result's PeakThreshold, reruns the threshold analysis on the
            // experiment and notifies listeners. With no line or no assay result it returns
            // without storing anything.
            using (ProcessWaiting.Start(System.Windows.Application.Current.MainWindow, true))
            {
                var verline = CurrentPeakTempVerLine;
                if (verline == null) return;
                double y = verline.CurrentPosition.Y;
                var rs = experimentViewModel.Experiment.Analysis.Result.MeltResult;

                var assayResult = SelectedAssayResults;
                if (assayResult == null) return;
                assayResult.PeakThreshold = y;
                ServiceHelper.GetAnalysisService().ExcuteForMeltThresholdChanged(ExperimentViewModel.Experiment);
                if (OnMeltThresholdChanged != null)
                {
                    OnMeltThresholdChanged(this, EventArgs.Empty);
                }

            }
        }

        /// <summary>
        /// 获取峰值温度的最小边界
        /// </summary>
        /// <returns></returns>
        private double getCurrentMinDerivative()
        {

            if (SelecteAssay != null)
            {
                return MeltResult.AssayResults.Where(ar => ar.DetectorName == SelecteAssay.Detector.Name && ar.ChannelIndex == SelecteAssay.ChannelIndex).ToList().SelectMany(r => r.WcResults).SelectMany(r => r.Derivatives).Min();
            }
            return -1;
        }
        /// <summary>
        /// 获取峰值温度的最大边界
        /// </summary>
        /// <returns></returns>
        private double getCurrentMaxDerivative()
        {
            if (SelecteAssay != null)
            {
                // Largest value over all Derivatives of all well results of the selected assay,
                // used as the upper clamp for threshold drags. Returns -1 when no assay is
                // selected.
                return MeltResult.AssayResults.Where(ar => ar.DetectorName == SelecteAssay.Detector.Name && ar.ChannelIndex == SelecteAssay.ChannelIndex).ToList().SelectMany(r => r.WcResults).SelectMany(r => r.Derivatives).Max();
            }
            return -1;
        }
        /// <summary>
        /// 隐藏所有阈值线
        /// </summary>
        private void hiddenThumbs()
        {
            // Hides every threshold line; used when no assay is selected.
            foreach (var ver in PeakTempVerLineList)
            {
                ver.SetVisibility(false);
            }
        }
        /// <summary>
        /// 显示可见的阈值线
        /// </summary>
        private void showHiddenThumbs()
        {
            // Only the line whose result matches the selected assay's channel and detector name is
            // shown. With no assay selected, all lines are hidden.
            if (SelecteAssay == null)
            {
                hiddenThumbs();
                return;
            }
            foreach (var ver in PeakTempVerLineList)
            {
                if (SelecteAssay.ChannelIndex == ver.OwnerMeltAssayResult.ChannelIndex && SelecteAssay.Detector.Name == ver.OwnerMeltAssayResult.DetectorName)
                {
                    ver.SetVisibility(true);
                }
                else
                {
                    ver.SetVisibility(false);
                }
            }
        }

        #endregion


        #region Window_Loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the reference combo with every well that has a SampleId, without selecting
            // one. ShowDifRefer replaces this source whenever a target is selected.
            Dictionary<string, Well> dicWell = new Dictionary<string, Well>();
            foreach (Well well in experimentViewModel.Experiment.Plate.Wells.Where(well => well.SampleId != null))
            {
                dicWell.Add(well.Name, well);
            }
            cmbDif.DisplayMemberPath = "Key";
            cmbDif.SelectedValuePath = "Value";
            cmbDif.ItemsSource = dicWell;
        }
        #endregion

        private double getMinTemp()
        {
            // Start temperature of the first well result across all assays. It is the left limit
            // for pre-melt start drags, and at least one well result must exist.
            return MeltResult.AssayResults.SelectMany(r => r.WcResults).ElementAt(0).StartTemp;
        }

        private double getMaxTemp()
        {
            // End temperature of the same first well result; it is the right limit for post-melt
            // stop drags.
            return MeltResult.AssayResults.SelectMany(r => r.WcResults).ElementAt(0).EndTemp;
        }

        #region tooltip
        private FrameworkElement GetToopTipContent(FlrGraphModel fgm)
        {
            if (fgm == null) return null;
            // The template is chosen by the line tag, and its root must be a DockPanel. The model
            // carries the sample name, or hides that row when the name is empty, together with the
            // well and target text, the mouse X and Y rounded to 2 places, the peaks, and the well
            // name.
            if (int.Parse(fgm.Tag.ToString()) == 0)
            {
                toolTipDataTemplate = this.FindResource("toolTipTemplate") as DataTemplate;

            }
            else if (int.Parse(fgm.Tag.ToString()) == 1)
            {
                toolTipDataTemplate = this.FindResource("toolTipTemplateDer") as DataTemplate;

            }
            else if (int.Parse(fgm.Tag.ToString()) == 2)
            {
                toolTipDataTemplate = this.FindResource("toolTipTemplateAli") as DataTemplate;
            }
            else if (int.Parse(fgm.Tag.ToString()) == 3)
            {
                toolTipDataTemplate = this.FindResource("toolTipTemplateDif") as DataTemplate;
            }
            DockPanel dPanel = toolTipDataTemplate.LoadContent() as DockPanel;
            GraphTooltipModel model = new GraphTooltipModel();
            var well = fgm.WellInfo;
            if (!string.IsNullOrEmpty(well.SampleName))
            {
                model.SampleName = well.SampleName;
            }
            else
            {
                model.IsShowSampleName = false;
            }
            string wellTargetInfo = fgm.GetWellTargetInfoString();
            model.CustomString = wellTargetInfo;
            // X and Y are read from the mouse over the plot that matches the tag, not from the
            // curve. They show where the pointer was when it entered the line.
            double xValue = this.GetCurrentX(int.Parse(fgm.Tag.ToString()));
            double yValue = getCurrentY(int.Parse(fgm.Tag.ToString()));

            model.XValue = Math.Round(xValue, 2).ToString();
            model.YValue = Math.Round(yValue, 2).ToString();
            StringBuilder stringBuilder = new StringBuilder(300);
            if (fgm.WdMeltResult != null)
            {
                // One row per valid peak: the localized peak label for i + 1, then ': ', the
                // temperature and the derivative in format 0.##. For example, 78.416 shows as
                // 78.42 and 84.1 stays 84.1. Rows are joined by newlines, with none after the
                // last.
                for (int i = 0; i < fgm.WdMeltResult.ValidPeakCount; i++)
                {
                    stringBuilder.Append(I18nHelper.GetMessage("Analysis.ToolTip.PeakTempA", new object[] { i + 1 }));
                    stringBuilder.Append(": ");
                    stringBuilder.Append(fgm.WdMeltResult.Peaks[i].Temp.ToString("0.##"));
                    stringBuilder.Append(" , ");
                    stringBuilder.Append(fgm.WdMeltResult.Peaks[i].Derivative.ToString("0.##"));
                    if (i != fgm.WdMeltResult.ValidPeakCount - 1)
                    {
                        stringBuilder.Append(Environment.NewLine);
                    }
                }
            }
            if (stringBuilder.Length > 0)
            {
                model.CustomString2 = stringBuilder.ToString();
            }
            model.WellName = well.Well.Name;
            // Ct and concentration are filled only when the model carries an analysis result;
            // otherwise those fields keep their defaults.
            if (fgm.WdAnalysisResult != null)
            {
                model.CtValue = Math.Round(fgm.WdAnalysisResult.Ct, 2).ToString();
                model.Concentration = Math.Round(fgm.WdAnalysisResult.Concentration, 2).ToString();
            }

            dPanel.DataContext = model;

            return dPanel;
        }
        /// <summary>
        /// 获取鼠标当前对应的x轴的值
        /// </summary>
        /// <returns></returns>
        private double GetCurrentX(int type)
        {
            return getmousePosInData(type).X;
        }

        private System.Windows.Point getmousePosInData(int type)
        {

            System.Windows.Point ScreenPosition;
            CoordinateTransform t;


            // Tags 0, 1 and 2 pick the fluorescence, derivative and aligned plots; any other value
            // uses the difference plot. The mouse position relative to that viewport is converted
            // to data coordinates through the viewport's transform.
            if (type == 0)
            {
                ScreenPosition = Mouse.GetPosition(plotterFlr.Viewport);
                t = plotterFlr.Viewport.Transform;

            }
            else if (type == 1)
            {
                ScreenPosition = Mouse.GetPosition(plotterDer.Viewport);
                t = plotterDer.Viewport.Transform;

            }
            else if (type == 2)
            {
                ScreenPosition = Mouse.GetPosition(plotterAli.Viewport);
                t = plotterAli.Viewport.Transform;

            }
            else
            {
                ScreenPosition = Mouse.GetPosition(plotterDif.Viewport);
                t = plotterDif.Viewport.Transform;
            }
            return ScreenPosition.ScreenToData(t);
        }
        /// <summary>
        /// 关闭鼠标时 焦点的y值
        /// </summary>
        /// <returns></returns>
        private double getCurrentY(int type)
        {
            return getmousePosInData(type).Y;
        }

        private double getCurrentY(int type, List<Point> pointList, double currentX)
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
        private string getRoundedValue(double min, double max, double value)
        {
            //有些值会非常的大，或者很小，这些数值用科学计数法，并且有指数显示
            int dif = getDifferenceLog(min, max);
            //和Max相差数量级为“3”的震荡图数值不需要科学计数法表示
            string format = "G3";
            double difabs = Math.Abs(max - min);
            if (1000 < difabs && difabs < 1000000)
            {
                format = "F0";//0位小数
            }
            if (dif < 0)
            {
                format = "G" + (-dif + 2).ToString();
            }

            return value.ToString(format);
        }
        private int getDifferenceLog(double min, double max)
        {
            return (int)(Math.Log(Math.Abs(max - min)));
        }
        #endregion

        #region def
        private void TabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Unless the derivative tab is already selected, a wait cursor is shown, and DoEvents
            // processes pending dispatcher work so the cursor appears before the tab switch.
            // TabControl_SelectionChanged sets the arrow back.
            if (tcGraph.SelectedIndex != 1)
            {
                System.Windows.Application.Current.MainWindow.Cursor = Cursors.Wait;
                DispatcherHelper.DoEvents();
            }
        }
        #endregion

        private void TabItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Shows the reference-well panel StkDif; the plot tab handlers collapse it again.
            StkDif.Visibility = Visibility.Visible;
        }

        private void TabItem_PlotMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            StkDif.Visibility = Visibility.Collapsed;
        }

        DataSources.RawDataSource dataSourcePreMeltRegionFlr;
        DataSources.RawDataSource dataSourcePostMeltRegionFlr;
        DataSources.RawDataSource dataSourcePreMeltRegionDer;
        DataSources.RawDataSource dataSourcePostMeltRegionDer;
        /// <summary>
        /// Does nothing until a target has been selected, and an InvalidOperationException anywhere
        /// in the build ends it quietly. The cover Y is 80% of the way from the visible Top to
        /// Bottom, moved 5 px down on screen. For Top 1000 and Bottom 0 that is 200 before the
        /// move.
        /// </summary>
        private void CreatePreMeltFlrCover()
        {
            if (selectedItem != null)
            {
                try
                {
                    if (plotterFlr.Viewport.Visible.Size.Height < MIN_HEIGHT)
                    {
                        setAdjustPointForHRM(-1);
                    }
                    dataSourcePreMeltRegionFlr = null;
                    CoordinateTransform ts = plotterFlr.Viewport.Transform;
                    Point ScreenOriginPoint = new Point(0, 0);
                    double plotterflrheight = plotterFlr.Viewport.ActualHeight;
                    double lefttop = plotterFlr.Viewport.Visible.Top;
                    double leftbottom = plotterFlr.Viewport.Visible.Bottom;
                    double precent = 0.8;

                    double rightbottomY = (leftbottom - lefttop) * precent + lefttop;
                    Point screenbottomPoint = new Point(0, rightbottomY).DataToScreen(ts);
                    rightbottomY = new Point(screenbottomPoint.X, screenbottomPoint.Y + CONVER_Y_ADDITION).ScreenToData(ts).Y;


                    // The thumbs hang from the visible top, with a height of twice 80% of the
                    // viewport's pixel height. A 300 px viewport gives 480 px thumbs, and each
                    // container adds its label height plus 1.
                    containerThumbParentOne.Position = new Point(containerThumbParentOne.Position.X, lefttop);
                    containerThumbParentTwo.Position = new Point(containerThumbParentTwo.Position.X, lefttop);
                    thumbPreMeltStartFlr.Height = plotterflrheight * precent * 2;
                    thumbPreMeltStopFlr.Height = plotterflrheight * precent * 2;

                    containerThumbParentOne.Height = thumbPreMeltStartFlr.Height + txtPreMeltStartFlr.ActualHeight + 1;
                    containerThumbParentTwo.Height = thumbPreMeltStartFlr.Height + txtPreMeltStartFlr.ActualHeight + 1;

                    Point[] mypoints = new Point[] {
                        new Point(containerThumbParentOne.Position.X, rightbottomY),
                        new Point(containerThumbParentTwo.Position.X, rightbottomY)};
                    dataSourcePreMeltRegionFlr = new DataSources.RawDataSource(mypoints);

                    // The previous cover is removed before the new one is added, so the plot holds
                    // exactly one pre-melt cover at a time.
                    plotterFlr.Children.Remove(preMeltFlrCover);
                    preMeltFlrCover = plotterFlr.AddLineGraph(dataSourcePreMeltRegionFlr, Colors.Red, 2, "preMeltFlrCover");
                    Point startScreen = containerThumbParentOne.Position.DataToScreen(ts);
                    Point stopScreen = containerThumbParentTwo.Position.DataToScreen(ts);


                    Point coverScreen = new Point(0, rightbottomY).DataToScreen(ts);
                    //relative
                    System.Windows.Point startArrowUpper = new Point(startScreen.X + ARROW_WIDTH, coverScreen.Y - ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource startArrowUpperSource = new DataSources.RawDataSource(new Point[] { startArrowUpper, mypoints[0] });
                    plotterFlr.Children.Remove(this.PreMeltFlrOne);
                    this.PreMeltFlrOne = plotterFlr.AddLineGraph(startArrowUpperSource, Colors.Red, 2);
                    System.Windows.Point startArrowLower = new Point(startScreen.X + ARROW_WIDTH, coverScreen.Y + ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource startArrowLowerSource = new DataSources.RawDataSource(new Point[] { startArrowLower, mypoints[0] });
                    plotterFlr.Children.Remove(this.PreMeltFlrTwo);
                    this.PreMeltFlrTwo = plotterFlr.AddLineGraph(startArrowLowerSource, Colors.Red, 2);
                    System.Windows.Point stopArrowLower = new Point(stopScreen.X - ARROW_WIDTH, coverScreen.Y + ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource stopArrowLowerSource = new DataSources.RawDataSource(new Point[] { stopArrowLower, mypoints[1] });
                    plotterFlr.Children.Remove(this.PreMeltFlrThree);
                    this.PreMeltFlrThree = plotterFlr.AddLineGraph(stopArrowLowerSource, Colors.Red, 2);
                    System.Windows.Point stopArrowUpper = new Point(stopScreen.X - ARROW_WIDTH, coverScreen.Y - ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource stopArrowUpperSource = new DataSources.RawDataSource(new Point[] { stopArrowUpper, mypoints[1] });
                    plotterFlr.Children.Remove(this.PreMeltFlrFour);
                    this.PreMeltFlrFour = plotterFlr.AddLineGraph(stopArrowUpperSource, Colors.Red, 2);
                    // Covers and arrows are shown only for an assay selection when the HRM result
                    // has at least one assay result; otherwise they stay in the plot but are
                    // collapsed.
                    if (selectedItem != null && selectedItem.Assay != null && experimentViewModel.Experiment.Analysis.Result.HRMResult?.AssayResults.Count > 0)
                    {
                        preMeltFlrCover.Visibility = System.Windows.Visibility.Visible;
                        PreMeltFlrOne.Visibility = System.Windows.Visibility.Visible;
                        PreMeltFlrTwo.Visibility = System.Windows.Visibility.Visible;
                        PreMeltFlrThree.Visibility = System.Windows.Visibility.Visible;
                        PreMeltFlrFour.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        preMeltFlrCover.Visibility = Visibility.Collapsed;
                        preMeltFlrCover.Visibility = Visibility.Collapsed;
                        PreMeltFlrOne.Visibility = Visibility.Collapsed;
                        PreMeltFlrTwo.Visibility = Visibility.Collapsed;
                        PreMeltFlrThree.Visibility = Visibility.Collapsed;
                        PreMeltFlrFour.Visibility = Visibility.Collapsed;
                    }

                }
                catch (InvalidOperationException)
                {
                }
            }
        }
        private void CreatePostMeltFlrCover()
        {
            // Builds the blue post-melt fluorescence cover between containers Three and Four,
            // using the same 80% position, 5 px move, thumb sizing and visibility rule as the
            // pre-melt cover.
            if (selectedItem != null)
            {
                try
                {
                    if (plotterFlr.Viewport.Visible.Size.Height < MIN_HEIGHT)
                    {
                        setAdjustPointForHRM(-1);
                    }
                    dataSourcePostMeltRegionFlr = null;
                    CoordinateTransform ts = plotterFlr.Viewport.Transform;
                    Point ScreenOriginPoint = new Point(0, 0);
                    double plotterflrheight = plotterFlr.Viewport.ActualHeight;
                    double lefttop = plotterFlr.Viewport.Visible.Top;
                    double leftbottom = plotterFlr.Viewport.Visible.Bottom;
                    double precent = 0.8;

                    double rightbottomY = (leftbottom - lefttop) * precent + lefttop;
                    Point screenbottomPoint = new Point(0, rightbottomY).DataToScreen(ts);
                    rightbottomY = new Point(screenbottomPoint.X, screenbottomPoint.Y + CONVER_Y_ADDITION).ScreenToData(ts).Y;


                    containerThumbParentThree.Position = new Point(containerThumbParentThree.Position.X, lefttop);
                    containerThumbParentFour.Position = new Point(containerThumbParentFour.Position.X, lefttop);
                    thumbPostMeltStartFlr.Height = plotterflrheight * precent * 2;
                    thumbPostMeltStopFlr.Height = plotterflrheight * precent * 2;

                    containerThumbParentThree.Height = thumbPostMeltStartFlr.Height + txtPostMeltStartFlr.ActualHeight + 1;
                    containerThumbParentFour.Height = thumbPostMeltStartFlr.Height + txtPostMeltStopFlr.ActualHeight + 1;

                    Point[] mypoints = new Point[] {
                        new Point(containerThumbParentThree.Position.X, rightbottomY),
                    new Point(containerThumbParentFour.Position.X, rightbottomY)};
                    dataSourcePostMeltRegionFlr = new DataSources.RawDataSource(mypoints);

                    plotterFlr.Children.Remove(postMeltFlrCover);
                    postMeltFlrCover = plotterFlr.AddLineGraph(dataSourcePostMeltRegionFlr, System.Windows.Media.Colors.Blue, 2, "postMeltFlrCover");
                    Point startScreen = containerThumbParentThree.Position.DataToScreen(ts);
                    Point stopScreen = containerThumbParentFour.Position.DataToScreen(ts);


                    Point coverScreen = new Point(0, rightbottomY).DataToScreen(ts);
                    //relative
                    System.Windows.Point startArrowUpper = new Point(startScreen.X + ARROW_WIDTH, coverScreen.Y - ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource startArrowUpperSource = new DataSources.RawDataSource(new Point[] { startArrowUpper, mypoints[0] });
                    plotterFlr.Children.Remove(this.PostMeltFlrFive);
                    this.PostMeltFlrFive = plotterFlr.AddLineGraph(startArrowUpperSource, Colors.Blue, 2);
                    System.Windows.Point startArrowLower = new Point(startScreen.X + ARROW_WIDTH, coverScreen.Y + ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource startArrowLowerSource = new DataSources.RawDataSource(new Point[] { startArrowLower, mypoints[0] });
                    plotterFlr.Children.Remove(this.PostMeltFlrSix);
                    this.PostMeltFlrSix = plotterFlr.AddLineGraph(startArrowLowerSource, Colors.Blue, 2);
                    System.Windows.Point stopArrowLower = new Point(stopScreen.X - ARROW_WIDTH, coverScreen.Y + ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource stopArrowLowerSource = new DataSources.RawDataSource(new Point[] { stopArrowLower, mypoints[1] });
                    plotterFlr.Children.Remove(this.PostMeltFlrSeven);
                    this.PostMeltFlrSeven = plotterFlr.AddLineGraph(stopArrowLowerSource, Colors.Blue, 2);
                    System.Windows.Point stopArrowUpper = new Point(stopScreen.X - ARROW_WIDTH, coverScreen.Y - ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource stopArrowUpperSource = new DataSources.RawDataSource(new Point[] { stopArrowUpper, mypoints[1] });
                    plotterFlr.Children.Remove(this.PostMeltFlrEight);
                    this.PostMeltFlrEight = plotterFlr.AddLineGraph(stopArrowUpperSource, Colors.Blue, 2);
                    // The cover's ZIndex is set to its position in the plotter's Children
                    // collection, which changes as other children are added or removed.
                    int index = plotterFlr.Children.IndexOf(postMeltFlrCover);
                    postMeltFlrCover.ZIndex = index;
                    if (selectedItem != null && selectedItem.Assay != null && experimentViewModel.Experiment.Analysis.Result.HRMResult?.AssayResults.Count > 0)
                    {
                        postMeltFlrCover.Visibility = System.Windows.Visibility.Visible;
                        PostMeltFlrFive.Visibility = System.Windows.Visibility.Visible;
                        PostMeltFlrSix.Visibility = System.Windows.Visibility.Visible;
                        PostMeltFlrSeven.Visibility = System.Windows.Visibility.Visible;
                        PostMeltFlrEight.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        postMeltFlrCover.Visibility = Visibility.Collapsed;
                        PostMeltFlrFive.Visibility = Visibility.Collapsed;
                        PostMeltFlrSix.Visibility = Visibility.Collapsed;
                        PostMeltFlrSeven.Visibility = Visibility.Collapsed;
                        PostMeltFlrEight.Visibility = Visibility.Collapsed;
                    }

                }
                catch (InvalidOperationException)
                {
                }
            }
        }
        private void CreatePreMeltDerCover()
        {
            // Builds the red pre-melt cover on the derivative plot between containers Five and
            // Six. The Y values come from the derivative viewport, but the thumb heights use the
            // fluorescence viewport's pixel height.
            if (selectedItem != null)
            {
                try
                {
                    dataSourcePreMeltRegionDer = null;
                    CoordinateTransform ts = plotterDer.Viewport.Transform;
                    Point ScreenOriginPoint = new Point(0, 0);
                    double plotterflrheight = this.plotterFlr.Viewport.ActualHeight;
                    double lefttop = plotterDer.Viewport.Visible.Top;
                    double leftbottom = plotterDer.Viewport.Visible.Bottom;
                    double precent = 0.8;

                    double rightbottomY = ((leftbottom - lefttop) * precent) + lefttop;
                    Point screenbottomPoint = new Point(0, rightbottomY).DataToScreen(ts);
                    rightbottomY = new Point(screenbottomPoint.X, screenbottomPoint.Y + CONVER_Y_ADDITION).ScreenToData(ts).Y;


                    containerThumbParentFive.Position = new Point(containerThumbParentFive.Position.X, lefttop);
                    containerThumbParentSix.Position = new Point(containerThumbParentSix.Position.X, lefttop);
                    thumbPreMeltStartDer.Height = plotterflrheight * precent * 2;
                    thumbPreMeltStopDer.Height = plotterflrheight * precent * 2;

                    containerThumbParentFive.Height = thumbPreMeltStartDer.Height + txtPreMeltStartDer.ActualHeight + 1;
                    containerThumbParentSix.Height = thumbPreMeltStartDer.Height + txtPreMeltStopDer.ActualHeight + 1;

                    Point[] mypoints = new Point[] {
                    new  Point(containerThumbParentFive.Position.X,rightbottomY),
                    new  Point(containerThumbParentSix.Position.X,rightbottomY)};
                    dataSourcePreMeltRegionDer = new DataSources.RawDataSource(mypoints);

                    plotterDer.Children.Remove(preMeltDerCover);
                    preMeltDerCover = plotterDer.AddLineGraph(dataSourcePreMeltRegionDer, Colors.Red, 2, "preMeltDerCover");
                    Point startScreen = containerThumbParentFive.Position.DataToScreen(ts);
                    Point stopScreen = containerThumbParentSix.Position.DataToScreen(ts);
                    Point coverScreen = new Point(0, rightbottomY).DataToScreen(ts);
                    System.Windows.Point startArrowUpper = new Point(startScreen.X + ARROW_WIDTH, coverScreen.Y - ARROW_HIGHT).ScreenToViewport(ts);
                    //relative
                    DataSources.RawDataSource startArrowUpperSource = new DataSources.RawDataSource(new Point[] { startArrowUpper, mypoints[0] });
                    plotterDer.Children.Remove(this.PreMeltDerOne);
                    this.PreMeltDerOne = plotterDer.AddLineGraph(startArrowUpperSource, Colors.Red, 2);
                    System.Windows.Point startArrowLower = new Point(startScreen.X + ARROW_WIDTH, coverScreen.Y + ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource startArrowLowerSource = new DataSources.RawDataSource(new Point[] { startArrowLower, mypoints[0] });
                    plotterDer.Children.Remove(this.PreMeltDerTwo);
                    this.PreMeltDerTwo = plotterDer.AddLineGraph(startArrowLowerSource, Colors.Red, 2);
                    System.Windows.Point stopArrowLower = new Point(stopScreen.X - ARROW_WIDTH, coverScreen.Y + ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource stopArrowLowerSource = new DataSources.RawDataSource(new Point[] { stopArrowLower, mypoints[1] });
                    plotterDer.Children.Remove(this.PreMeltDerThree);
                    this.PreMeltDerThree = plotterDer.AddLineGraph(stopArrowLowerSource, Colors.Red, 2);
                    System.Windows.Point stopArrowUpper = new Point(stopScreen.X - ARROW_WIDTH, coverScreen.Y - ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource stopArrowUpperSource = new DataSources.RawDataSource(new Point[] { stopArrowUpper, mypoints[1] });
                    plotterDer.Children.Remove(this.PreMeltDerFour);
                    this.PreMeltDerFour = plotterDer.AddLineGraph(stopArrowUpperSource, Colors.Red, 2);

                    int index = plotterDer.Children.IndexOf(preMeltDerCover);
                    preMeltDerCover.ZIndex = index;
                    if (selectedItem != null && selectedItem.Assay != null && experimentViewModel.Experiment.Analysis.Result.HRMResult?.AssayResults.Count > 0)
                    {
                        preMeltDerCover.Visibility = System.Windows.Visibility.Visible;
                        PreMeltDerOne.Visibility = System.Windows.Visibility.Visible;
                        PreMeltDerTwo.Visibility = System.Windows.Visibility.Visible;
                        PreMeltDerThree.Visibility = System.Windows.Visibility.Visible;
                        PreMeltDerFour.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        preMeltDerCover.Visibility = Visibility.Collapsed;
                        PreMeltDerOne.Visibility = Visibility.Collapsed;
                        PreMeltDerTwo.Visibility = Visibility.Collapsed;
                        PreMeltDerThree.Visibility = Visibility.Collapsed;
                        PreMeltDerFour.Visibility = Visibility.Collapsed;
                    }

                }
                catch (InvalidOperationException)
                {
                }
            }
        }
        private void CreatePostMeltDerCover()
        {
            // Builds the blue post-melt cover on the derivative plot between containers Seven and
            // Eight, with the same layout as the derivative pre-melt cover.
            if (selectedItem != null)
            {
                try
                {
                    dataSourcePostMeltRegionDer = null;
                    CoordinateTransform ts = plotterDer.Viewport.Transform;
                    Point ScreenOriginPoint = new Point(0, 0);
                    double plotterflrheight = this.plotterFlr.Viewport.ActualHeight;
                    double lefttop = plotterDer.Viewport.Visible.Top;
                    double leftbottom = plotterDer.Viewport.Visible.Bottom;
                    double precent = 0.8;

                    double rightbottomY = ((leftbottom - lefttop) * precent) + lefttop;
                    Point screenbottomPoint = new Point(0, rightbottomY).DataToScreen(ts);
                    rightbottomY = new Point(screenbottomPoint.X, screenbottomPoint.Y + CONVER_Y_ADDITION).ScreenToData(ts).Y;


                    containerThumbParentSeven.Position = new Point(containerThumbParentSeven.Position.X, lefttop);
                    containerThumbParentEight.Position = new Point(containerThumbParentEight.Position.X, lefttop);
                    thumbPostMeltStartDer.Height = plotterflrheight * precent * 2;
                    thumbPostMeltStopDer.Height = plotterflrheight * precent * 2;

                    containerThumbParentSeven.Height = thumbPostMeltStartDer.Height + txtPostMeltStartDer.ActualHeight + 1;
                    containerThumbParentEight.Height = thumbPostMeltStartDer.Height + txtPostMeltStopDer.ActualHeight + 1;

                    Point[] mypoints = new Point[] {
                      new  Point(containerThumbParentSeven.Position.X,rightbottomY),
                        new Point(containerThumbParentEight.Position.X,rightbottomY)};
                    dataSourcePostMeltRegionDer = new DataSources.RawDataSource(mypoints);

                    plotterDer.Children.Remove(postMeltDerCover);
                    postMeltDerCover = plotterDer.AddLineGraph(dataSourcePostMeltRegionDer, Colors.Blue, 2, "postMeltDerCover");
                    Point startScreen = containerThumbParentSeven.Position.DataToScreen(ts);
                    Point stopScreen = containerThumbParentEight.Position.DataToScreen(ts);
                    Point coverScreen = new Point(0, rightbottomY).DataToScreen(ts);
                    System.Windows.Point startArrowUpper = new Point(startScreen.X + ARROW_WIDTH, coverScreen.Y - ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource startArrowUpperSource = new DataSources.RawDataSource(new Point[] { startArrowUpper, mypoints[0] });
                    //relative
                    plotterDer.Children.Remove(this.PostMeltDerFive);
                    this.PostMeltDerFive = plotterDer.AddLineGraph(startArrowUpperSource, Colors.Blue, 2);
                    System.Windows.Point startArrowLower = new Point(startScreen.X + ARROW_WIDTH, coverScreen.Y + ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource startArrowLowerSource = new DataSources.RawDataSource(new Point[] { startArrowLower, mypoints[0] });
                    plotterDer.Children.Remove(this.PostMeltDerSix);
                    this.PostMeltDerSix = plotterDer.AddLineGraph(startArrowLowerSource, Colors.Blue, 2);
                    System.Windows.Point stopArrowLower = new Point(stopScreen.X - ARROW_WIDTH, coverScreen.Y + ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource stopArrowLowerSource = new DataSources.RawDataSource(new Point[] { stopArrowLower, mypoints[1] });
                    plotterDer.Children.Remove(this.PostMeltDerSeven);
                    this.PostMeltDerSeven = plotterDer.AddLineGraph(stopArrowLowerSource, Colors.Blue, 2);
                    System.Windows.Point stopArrowUpper = new Point(stopScreen.X - ARROW_WIDTH, coverScreen.Y - ARROW_HIGHT).ScreenToViewport(ts);
                    DataSources.RawDataSource stopArrowUpperSource = new DataSources.RawDataSource(new Point[] { stopArrowUpper, mypoints[1] });
                    plotterDer.Children.Remove(this.PostMeltDerEight);
                    this.PostMeltDerEight = plotterDer.AddLineGraph(stopArrowUpperSource, Colors.Blue, 2);
                    int index = plotterDer.Children.IndexOf(postMeltDerCover);
                    postMeltDerCover.ZIndex = index;
                    if (selectedItem != null && selectedItem.Assay != null && experimentViewModel.Experiment.Analysis.Result.HRMResult?.AssayResults.Count > 0)
                    {
                        postMeltDerCover.Visibility = System.Windows.Visibility.Visible;
                        PostMeltDerFive.Visibility = System.Windows.Visibility.Visible;
                        PostMeltDerSix.Visibility = System.Windows.Visibility.Visible;
                        PostMeltDerSeven.Visibility = System.Windows.Visibility.Visible;
                        PostMeltDerEight.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        postMeltDerCover.Visibility = Visibility.Collapsed;
                        PostMeltDerFive.Visibility = Visibility.Collapsed;
                        PostMeltDerSix.Visibility = Visibility.Collapsed;
                        PostMeltDerSeven.Visibility = Visibility.Collapsed;
                        PostMeltDerEight.Visibility = Visibility.Collapsed;
                    }

                }
                catch (InvalidOperationException)
                {
                }
            }
        }
        #region 块状区的拉动事件
        private void thumb_DragDeltaOne(object sender, DragDeltaEventArgs e)
        {
            // Pre-melt start drag on the fluorescence plot. The mouse X is rounded to 3 places,
            // kept at least 0.2 below the pre-melt stop, then kept at or above the first start
            // temperature; that last check wins if the two conflict. With stop 70, a mouse X of
            // 69.95 gives 69.8, and a mouse X of 50 with start temperature 60 gives 60.
            double minTemp = getMinTemp();
            CoordinateTransform ts = plotterFlr.Viewport.Transform;
            Point mouseScreen = System.Windows.Input.Mouse.GetPosition(this.plotterFlr.Viewport);

            System.Windows.Point mouseData = mouseScreen.ScreenToData(ts);
            xValueOne = mouseData.X;

            #region
            xValueOne = Math.Round(xValueOne, RoundCount);
            if (xValueOne >= xValueTwo - LineSpaceLength)
            {
                xValueOne = xValueTwo - LineSpaceLength;
            }
            if (xValueOne <= minTemp)
            {
                xValueOne = minTemp;
            }
            txtPreMeltStartFlr.Text = Math.Round(xValueOne, RoundCount).ToString();
            // Where the value is written depends on the selection. No selection or a
            // multi-detector item writes the first HRM setting. A detector writes the setting
            // matching its name and its first assay's dye, and an assay writes the setting
            // matching its detector and dye. In every case Used is set to false, and the detector
            // and assay branches need a matching setting.
            if (selectedItem == null)
            {
                //全局多通道探针
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PreMeltStart = xValueOne;
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detectors != null)
            {
                //多检测器全局变化,注意与assay的区分
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PreMeltStart = xValueOne;
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detector != null)
            {
                //多检测器局部变化
                List<HRMAssayAnalysisSetting> result =
                    experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(
                        ar =>
                        ar.DetectorName == selectedItem.Detector.Name &&
                        ar.Assay.DyeName == selectedItem.Detector.Assays[0].DyeName).ToList();
                result[0].PreMeltStart = xValueOne;
                result[0].Used = false;
            }
            else if (selectedItem.Assay != null)
            {
                //单检测器小探针变化
                List<HRMAssayAnalysisSetting> result = experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(ar => ar.DetectorName == selectedItem.Assay.Detector.Name && ar.Assay.DyeName == selectedItem.Assay.DyeName).ToList();
                result[0].PreMeltStart = xValueOne;
                result[0].Used = false;
            }

            // The Y of each container is kept, and only X moves. Only the fluorescence cover is
            // rebuilt here; the derivative cover follows the moved container Five at its next
            // rebuild.
            this.containerThumbParentOne.Position = new System.Windows.Point(xValueOne, containerThumbParentOne.Position.Y);
            // The derivative twin takes the same X, and its value is synced so later
            // derivative drags clamp against it.
            this.containerThumbParentFive.Position = new System.Windows.Point(xValueOne, containerThumbParentFive.Position.Y);
            xValueFive = xValueOne;

            txtPreMeltStartDer.Text = Math.Round(xValueOne, RoundCount).ToString();

            #endregion
            CreatePreMeltFlrCover();

        }
        private void thumb_DragDeltaTwo(object sender, DragDeltaEventArgs e)
        {
            // Pre-melt stop drag. It is kept at least 0.2 above the pre-melt start, then at least
            // 0.5 below the post-melt start, and the second check wins. With a start of 65 and a
            // post-melt start of 85, a mouse X of 64 gives 65.2, and 84.9 gives 84.5.
            CoordinateTransform ts = plotterFlr.Viewport.Transform;
            Point mouseScreen = System.Windows.Input.Mouse.GetPosition(this.plotterFlr.Viewport);

            System.Windows.Point mouseData = mouseScreen.ScreenToData(ts);
            xValueTwo = mouseData.X;
            #region
            xValueTwo = Math.Round(xValueTwo, RoundCount);
            if (xValueTwo <= xValueOne + LineSpaceLength)
            {
                xValueTwo = xValueOne + LineSpaceLength;
            }

            if (xValueTwo >= xValueThree - SpaceLength)
            {
                xValueTwo = xValueThree - SpaceLength;
            }
            txtPreMeltStopFlr.Text = Math.Round(xValueTwo, RoundCount).ToString();
            if (selectedItem == null)
            {
                //全局多通道探针
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PreMeltStop = xValueTwo;

                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detectors != null)
            {
                //多检测器全局变化,注意与assay的区分
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PreMeltStop = xValueTwo;

                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detector != null)
            {
                //多检测器局部变化
                List<HRMAssayAnalysisSetting> result =
                    experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(
                        ar =>
                        ar.DetectorName == selectedItem.Detector.Name &&
                        ar.Assay.DyeName == selectedItem.Detector.Assays[0].DyeName).ToList();
                result[0].PreMeltStop = xValueTwo;
                result[0].Used = false;
            }
            else if (selectedItem.Assay != null)
            {
                //单检测器小探针变化
                List<HRMAssayAnalysisSetting> result = experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(ar => ar.DetectorName == selectedItem.Assay.Detector.Name && ar.Assay.DyeName == selectedItem.Assay.DyeName).ToList();
                result[0].PreMeltStop = xValueTwo;
                result[0].Used = false;
            }

            // The twin container Six and xValueSix take the same value, so derivative drags clamp
            // against it.
            this.containerThumbParentTwo.Position = new System.Windows.Point(xValueTwo, containerThumbParentTwo.Position.Y);
            this.containerThumbParentSix.Position = new System.Windows.Point(xValueTwo, containerThumbParentSix.Position.Y);
            xValueSix = xValueTwo;

            txtPreMeltStopDer.Text = Math.Round(xValueTwo, RoundCount).ToString();
            #endregion
            CreatePreMeltFlrCover();

        }
        private void thumb_DragDeltaThree(object sender, DragDeltaEventArgs e)
        {
            // Post-melt start drag. It is kept at least 0.2 below the post-melt stop, then at
            // least 0.5 above the pre-melt stop, and the second check wins. With a pre-melt stop
            // of 70 and a post-melt stop of 90, a mouse X of 69 gives 70.5, and 89.95 gives 89.8.
            CoordinateTransform ts = plotterFlr.Viewport.Transform;
            Point mouseScreen = System.Windows.Input.Mouse.GetPosition(this.plotterFlr.Viewport);

            System.Windows.Point mouseData = mouseScreen.ScreenToData(ts);
            xValueThree = mouseData.X;
            #region
            xValueThree = Math.Round(xValueThree, RoundCount);
            if (xValueThree >= xValueFour - LineSpaceLength)
            {
                xValueThree = xValueFour - LineSpaceLength;
            }
            if (xValueThree <= xValueTwo + SpaceLength)
            {
                xValueThree = xValueTwo + SpaceLength;
            }
            txtPostMeltStartFlr.Text = Math.Round(xValueThree, RoundCount).ToString();
            if (selectedItem == null)
            {
                //全局多通道探针
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PostMeltStart = xValueThree;

                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detectors != null)
            {
                //多检测器全局变化,注意与assay的区分
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PostMeltStart = xValueThree;

                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detector != null)
            {
                //多检测器局部变化
                List<HRMAssayAnalysisSetting> result =
                    experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(
                        ar =>
                        ar.DetectorName == selectedItem.Detector.Name &&
                        ar.Assay.DyeName == selectedItem.Detector.Assays[0].DyeName).ToList();
                result[0].PostMeltStart = xValueThree;
                result[0].Used = false;
            }
            else if (selectedItem.Assay != null)
            {
                //单检测器小探针变化
                List<HRMAssayAnalysisSetting> result = experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(ar => ar.DetectorName == selectedItem.Assay.Detector.Name && ar.Assay.DyeName == selectedItem.Assay.DyeName).ToList();
                result[0].PostMeltStart = xValueThree;
                result[0].Used = false;
            }

            this.containerThumbParentThree.Position = new System.Windows.Point(xValueThree, containerThumbParentThree.Position.Y);
            this.containerThumbParentSeven.Position = new System.Windows.Point(xValueThree, containerThumbParentSeven.Position.Y);
            xValueSeven = xValueThree;
            txtPostMeltStartDer.Text = Math.Round(xValueThree, RoundCount).ToString();
            #endregion
            CreatePostMeltFlrCover();

        }
        private void thumb_DragDeltaFour(object sender, DragDeltaEventArgs e)
        {
            // Post-melt stop drag. It is kept at least 0.2 above the post-melt start, then at or
            // below the first well result's end temperature, which wins. With a start of 85 and an
            // end temperature of 95, a mouse X of 84 gives 85.2 and 97 gives 95.
            double maxTemp = getMaxTemp();

            CoordinateTransform ts = plotterFlr.Viewport.Transform;
            Point mouseScreen = System.Windows.Input.Mouse.GetPosition(this.plotterFlr.Viewport);

            System.Windows.Point mouseData = mouseScreen.ScreenToData(ts);
            xValueFour = mouseData.X;
            #region
            xValueFour = Math.Round(xValueFour, RoundCount);
            if (xValueFour <= xValueThree + LineSpaceLength)
            {
                xValueFour = xValueThree + LineSpaceLength;
            }
            if (xValueFour >= maxTemp)
            {
                xValueFour = maxTemp;
            }
            txtPostMeltStopFlr.Text = Math.Round(xValueFour, RoundCount).ToString();
            if (selectedItem == null)
            {
                //全局多通道探针
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PostMeltStop = xValueFour;

                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detectors != null)
            {
                //多检测器全局变化,注意与assay的区分
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PostMeltStop = xValueFour;

                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detector != null)
            {
                //多检测器局部变化
                List<HRMAssayAnalysisSetting> result =
                    experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(
                        ar =>
                        ar.DetectorName == selectedItem.Detector.Name &&
                        ar.Assay.DyeName == selectedItem.Detector.Assays[0].DyeName).ToList();
                result[0].PostMeltStop = xValueFour;
                result[0].Used = false;
            }
            else if (selectedItem.Assay != null)
            {
                //单检测器小探针变化
                List<HRMAssayAnalysisSetting> result = experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(ar => ar.DetectorName == selectedItem.Assay.Detector.Name && ar.Assay.DyeName == selectedItem.Assay.DyeName).ToList();
                result[0].PostMeltStop = xValueFour;
                result[0].Used = false;
            }

            this.containerThumbParentFour.Position = new System.Windows.Point(xValueFour, containerThumbParentFour.Position.Y);
            this.containerThumbParentEight.Position = new System.Windows.Point(xValueFour, containerThumbParentEight.Position.Y);
            xValueEight = xValueFour;
            txtPostMeltStopDer.Text = Math.Round(xValueFour, RoundCount).ToString();
            #endregion
            CreatePostMeltFlrCover();

        }


        private void thumb_DragDeltaFive(object sender, DragDeltaEventArgs e)
        {
            // Derivative twin of thumb_DragDeltaOne. The same clamps and setting writes use
            // xValueFive and xValueSix, then container One and xValueOne are synced, and only the
            // derivative pre-melt cover is rebuilt.
            double minTemp = getMinTemp();
            CoordinateTransform ts = plotterDer.Viewport.Transform;
            Point mouseScreen = System.Windows.Input.Mouse.GetPosition(this.plotterDer.Viewport);

            System.Windows.Point mouseData = mouseScreen.ScreenToData(ts);
            xValueFive = mouseData.X;

            #region
            xValueFive = Math.Round(xValueFive, RoundCount);
            if (xValueFive >= xValueSix - LineSpaceLength)
            {
                xValueFive = xValueSix - LineSpaceLength;
            }
            if (xValueFive <= minTemp)
            {
                xValueFive = minTemp;
            }
            txtPreMeltStartDer.Text = Math.Round(xValueFive, RoundCount).ToString();
            if (selectedItem == null)
            {
                //全局多通道探针
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PreMeltStart = xValueFive;
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detectors != null)
            {
                //多检测器全局变化,注意与assay的区分
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PreMeltStart = xValueFive;
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detector != null)
            {
                //多检测器局部变化
                List<HRMAssayAnalysisSetting> result =
                    experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(
                        ar =>
                        ar.DetectorName == selectedItem.Detector.Name &&
                        ar.Assay.DyeName == selectedItem.Detector.Assays[0].DyeName).ToList();
                result[0].PreMeltStart = xValueFive;
                result[0].Used = false;
            }
            else if (selectedItem.Assay != null)
            {
                //单检测器小探针变化
                List<HRMAssayAnalysisSetting> result = experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(ar => ar.DetectorName == selectedItem.Assay.Detector.Name && ar.Assay.DyeName == selectedItem.Assay.DyeName).ToList();
                result[0].PreMeltStart = xValueFive;
                result[0].Used = false;
            }

            this.containerThumbParentFive.Position = new System.Windows.Point(xValueFive, containerThumbParentFive.Position.Y);
            this.containerThumbParentOne.Position = new System.Windows.Point(xValueFive, containerThumbParentOne.Position.Y);
            xValueOne = xValueFive;
            txtPreMeltStartFlr.Text = Math.Round(xValueFive, RoundCount).ToString();
            #endregion
            CreatePreMeltDerCover();

        }
        private void thumb_DragDeltaSix(object sender, DragDeltaEventArgs e)
        {
            // Derivative twin of thumb_DragDeltaTwo: the value is kept at least 0.2 above Five and
            // 0.5 below Seven, then mirrored to container Two and xValueTwo.
            CoordinateTransform ts = plotterDer.Viewport.Transform;
            Point mouseScreen = System.Windows.Input.Mouse.GetPosition(this.plotterDer.Viewport);

            System.Windows.Point mouseData = mouseScreen.ScreenToData(ts);
            xValueSix = mouseData.X;
            #region
            xValueSix = Math.Round(xValueSix, RoundCount);
            if (xValueSix <= xValueFive + LineSpaceLength)
            {
                xValueSix = xValueFive + LineSpaceLength;
            }

            if (xValueSix >= xValueSeven - SpaceLength)
            {
                xValueSix = xValueSeven - SpaceLength;
            }
            txtPreMeltStopDer.Text = Math.Round(xValueSix, RoundCount).ToString();
            if (selectedItem == null)
            {
                //全局多通道探针
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PreMeltStop = xValueSix;

                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detectors != null)
            {
                //多检测器全局变化,注意与assay的区分
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PreMeltStop = xValueSix;

                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detector != null)
            {
                //多检测器局部变化
                List<HRMAssayAnalysisSetting> result =
                    experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(
                        ar =>
                        ar.DetectorName == selectedItem.Detector.Name &&
                        ar.Assay.DyeName == selectedItem.Detector.Assays[0].DyeName).ToList();
                result[0].PreMeltStop = xValueSix;
                result[0].Used = false;
            }
            else if (selectedItem.Assay != null)
            {
                //单检测器小探针变化
                List<HRMAssayAnalysisSetting> result = experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(ar => ar.DetectorName == selectedItem.Assay.Detector.Name && ar.Assay.DyeName == selectedItem.Assay.DyeName).ToList();
                result[0].PreMeltStop = xValueSix;
                result[0].Used = false;
            }

            this.containerThumbParentSix.Position = new System.Windows.Point(xValueSix, containerThumbParentSix.Position.Y);
            this.containerThumbParentTwo.Position = new System.Windows.Point(xValueSix, containerThumbParentOne.Position.Y);
            xValueTwo = xValueSix;
            txtPreMeltStopFlr.Text = Math.Round(xValueSix, RoundCount).ToString();
            #endregion
            CreatePreMeltDerCover();

        }
        private void thumb_DragDeltaSeven(object sender, DragDeltaEventArgs e)
        {
            // Derivative twin of thumb_DragDeltaThree: the value is kept at least 0.2 below Eight
            // and 0.5 above Six, then mirrored to container Three and xValueThree.
            CoordinateTransform ts = plotterDer.Viewport.Transform;
            Point mouseScreen = System.Windows.Input.Mouse.GetPosition(this.plotterDer.Viewport);

            System.Windows.Point mouseData = mouseScreen.ScreenToData(ts);
            xValueSeven = mouseData.X;
            #region
            xValueSeven = Math.Round(xValueSeven, RoundCount);
            if (xValueSeven >= xValueEight - LineSpaceLength)
            {
                xValueSeven = xValueEight - LineSpaceLength;
            }
            if (xValueSeven <= xValueSix + SpaceLength)
            {
                xValueSeven = xValueSix + SpaceLength;
            }
            txtPostMeltStartDer.Text = Math.Round(xValueSeven, RoundCount).ToString();
            if (selectedItem == null)
            {
                //全局多通道探针
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PostMeltStart = xValueSeven;

                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detectors != null)
            {
                //多检测器全局变化,注意与assay的区分
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PostMeltStart = xValueSeven;

                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detector != null)
            {
                //多检测器局部变化
                List<HRMAssayAnalysisSetting> result =
                    experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(
                        ar =>
                        ar.DetectorName == selectedItem.Detector.Name &&
                        ar.Assay.DyeName == selectedItem.Detector.Assays[0].DyeName).ToList();
                result[0].PostMeltStart = xValueSeven;
                result[0].Used = false;
            }
            else if (selectedItem.Assay != null)
            {
                //单检测器小探针变化
                List<HRMAssayAnalysisSetting> result = experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(ar => ar.DetectorName == selectedItem.Assay.Detector.Name && ar.Assay.DyeName == selectedItem.Assay.DyeName).ToList();
                result[0].PostMeltStart = xValueSeven;
                result[0].Used = false;
            }

            this.containerThumbParentSeven.Position = new System.Windows.Point(xValueSeven, containerThumbParentSeven.Position.Y);
            this.containerThumbParentThree.Position = new System.Windows.Point(xValueSeven, containerThumbParentOne.Position.Y);
            xValueThree = xValueSeven;
            txtPostMeltStartFlr.Text = Math.Round(xValueSeven, RoundCount).ToString();
            #endregion
            CreatePostMeltDerCover();

        }
        private void thumb_DragDeltaEight(object sender, DragDeltaEventArgs e)
        {
            // Derivative twin of thumb_DragDeltaFour: the value is kept at least 0.2 above Seven
            // and at most the end temperature, then mirrored to container Four and xValueFour.
            double maxTemp = getMaxTemp();

            CoordinateTransform ts = plotterDer.Viewport.Transform;
            Point mouseScreen = System.Windows.Input.Mouse.GetPosition(this.plotterDer.Viewport);

            System.Windows.Point mouseData = mouseScreen.ScreenToData(ts);
            xValueEight = mouseData.X;
            #region
            xValueEight = Math.Round(xValueEight, RoundCount);
            if (xValueEight <= xValueSeven + LineSpaceLength)
            {
                xValueEight = xValueSeven + LineSpaceLength;
            }
            if (xValueEight >= maxTemp)
            {
                xValueEight = maxTemp;
            }
            txtPostMeltStopDer.Text = Math.Round(xValueEight, RoundCount).ToString();
            if (selectedItem == null)
            {
                //全局多通道探针
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PostMeltStop = xValueEight;

                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detectors != null)
            {
                //多检测器全局变化,注意与assay的区分
                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).PostMeltStop = xValueEight;

                experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.ElementAt(0).Used = false;
            }
            else if (selectedItem.Detector != null)
            {
                //多检测器局部变化
                List<HRMAssayAnalysisSetting> result =
                    experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(
                        ar =>
                        ar.DetectorName == selectedItem.Detector.Name &&
                        ar.Assay.DyeName == selectedItem.Detector.Assays[0].DyeName).ToList();
                result[0].PostMeltStop = xValueEight;
                result[0].Used = false;
            }
            else if (selectedItem.Assay != null)
            {
                //单检测器小探针变化
                List<HRMAssayAnalysisSetting> result = experimentViewModel.Experiment.Analysis.Setting.HRMSetting.HRMAssaySettings.Where(ar => ar.DetectorName == selectedItem.Assay.Detector.Name && ar.Assay.DyeName == selectedItem.Assay.DyeName).ToList();
                result[0].PostMeltStop = xValueEight;
                result[0].Used = false;
            }

            this.containerThumbParentEight.Position = new System.Windows.Point(xValueEight, containerThumbParentEight.Position.Y);
            this.containerThumbParentFour.Position = new System.Windows.Point(xValueEight, containerThumbParentOne.Position.Y);
            xValueFour = xValueEight;
            txtPostMeltStopDer.Text = Math.Round(xValueEight, RoundCount).ToString();
            #endregion
            CreatePostMeltDerCover();

        }
        #endregion
        private void TabItem_PlotMouseLeftButtonUpOne(object sender, MouseButtonEventArgs e)
        {
            StkDif.Visibility = Visibility.Collapsed;
        }

        private void TabItem_PlotMouseLeftButtonUpTwo(object sender, MouseButtonEventArgs e)
        {
            // Fits the derivative plot and hides the reference-well panel when this plot tab is
            // clicked.
            plotterDer.FitToView();
            StkDif.Visibility = Visibility.Collapsed;
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selections in nested selectors also arrive
            // here. The sender check limits the one-time 800 ms background-priority derivative fit
            // to tcGraph, while the cursor is set back to the arrow for every selection change.
            if (!Index1Showed && sender == tcGraph && tcGraph.SelectedIndex == 1)
            {
                Index1Showed = true;
                var dt = new DispatcherTimer(DispatcherPriority.Background, this.Dispatcher);
                dt.Tick += (s, dte) =>
                {
                    dt.Stop();
                    plotterDer.FitToView();
                };
                dt.Interval = TimeSpan.FromMilliseconds(800);
                dt.Start();
            }
            System.Windows.Application.Current.MainWindow.Cursor = Cursors.Arrow;
        }

        private void clearViewportUIContainer()
        {
            for (int i = 0; i < plotterDer.Children.Count; i++)
            {
                IPlotterElement elemNew = plotterDer.Children[i];
                if (elemNew is ViewportUIContainer)
                {
                    plotterDer.Children.Remove(elemNew);
                    i--;
                }
            }
        }

        public void Dispose()
        {
            // Clears every child of the four plotters, which includes data lines, covers, arrows
            // and the adjust line.
            this.plotterDer.Children.Clear();
            this.plotterFlr.Children.Clear();
            this.plotterAli.Children.Clear();
            this.plotterDif.Children.Clear();
        }
        /// <summary>
        /// Source of the minimum intensity for the adjust line; while it is null, setAdjustPoint
        /// returns without change.
        /// </summary>
        MenuPlotMinIntensityHelper menuHelper;
        /// <summary>
        /// Transparent vertical line on the fluorescence plot, at the truncated first start
        /// temperature, from intensity 0 up to a minimum. clearAllChildGraphs keeps it, and only
        /// its top point's intensity is changed after it is built.
        /// </summary>
        Microsoft.Research.DynamicDataDisplay.LineGraph AdjustChart;
        Microsoft.Research.DynamicDataDisplay.DataSources.EnumerableDataSource<SingleFlrLine> AdjustDataSource;
        ObservableCollection<SingleFlrLine> AdjustPoints = new ObservableCollection<SingleFlrLine>();
        void menuHelper_SetAdjustPoint(object sender, EventArgs e)
        {
            setAdjustPoint();
        }
        private void setAdjustPoint(int minIntensity = -1)
        {
            if (menuHelper == null)
            {
                return;
            }
            // The minimum comes from the menu helper, or from the argument when it is positive,
            // and is raised to at least 400. A menu value of 250 with no argument gives 400, and
            // an argument of 500 gives 500.
            int min = menuHelper.MinIntensity;
            if (minIntensity > 0)
            {
                min = minIntensity;
            }

            if (min < 400) min = 400;
            // When melt results exist but the stored line sits at X 0, it was built before any
            // well result existed. Its points are discarded so the next step rebuilds them at the
            // real start temperature.
            if (ExperimentViewModel.Experiment.HasMeltResult())
            {
                if (AdjustPoints.Count > 0 && AdjustPoints[0].FlrHorIndex == 0)
                {
                    AdjustPoints.Clear();
                }
            }

            // First build: two points at (int)StartTemp, for example 65.7 gives 65, at intensity 0
            // and at the minimum. Later calls only set the second point's intensity.
            if (AdjustPoints.Count() == 0)
            {
                //第一次时
                MeltWcResult wd = ExperimentViewModel.Experiment.Analysis.Result.MeltResult.AssayResults.SelectMany(x => x.WcResults).FirstOrDefault();
                if (wd == null)
                {
                    wd = new MeltWcResult(0, 0);
                }
                SingleFlrLine firstFlr = new SingleFlrLine()
                {
                    FlrHorIndex = (int)wd.StartTemp,
                    Intensity = 0
                };
                SingleFlrLine secondFlr = new SingleFlrLine()
                {
                    FlrHorIndex = (int)wd.StartTemp,
                    Intensity = min
                };
                AdjustPoints.Add(firstFlr);
                AdjustPoints.Add(secondFlr);
                AdjustDataSource = new DataSources.EnumerableDataSource<SingleFlrLine>(AdjustPoints);
                AdjustDataSource.SetXMapping(x => x.FlrHorIndex);
                AdjustDataSource.SetYMapping(i => i.Intensity);
                AdjustChart = plotterFlr.AddLineGraph(AdjustDataSource, System.Windows.Media.Colors.Transparent);
                return;
            }
            AdjustPoints[1].Intensity = min;
        }
        private void setAdjustPointForHRM(int minIntensity = -1)
        {
            // Same structure as setAdjustPoint, but the menu helper is ignored and the floor is
            // MIN_HEIGHT. The cover builders pass -1, so the top point is set to 10, replacing
            // whatever setAdjustPoint set.
            int min = 0;
            if (minIntensity > 0)
            {
                min = minIntensity;
            }

            if (min < MIN_HEIGHT) min = MIN_HEIGHT;
            if (ExperimentViewModel.Experiment.HasMeltResult())
            {
                if (AdjustPoints.Count > 0 && AdjustPoints[0].FlrHorIndex == 0)
                {
                    AdjustPoints.Clear();
                }
            }

            if (AdjustPoints.Count() == 0)
            {
                //第一次时
                MeltWcResult wd = ExperimentViewModel.Experiment.Analysis.Result.MeltResult.AssayResults.SelectMany(x => x.WcResults).FirstOrDefault();
                if (wd == null)
                {
                    wd = new MeltWcResult(0, 0);
                }
                SingleFlrLine firstFlr = new SingleFlrLine()
                {
                    FlrHorIndex = (int)wd.StartTemp,
                    Intensity = 0
                };
                SingleFlrLine secondFlr = new SingleFlrLine()
                {
                    FlrHorIndex = (int)wd.StartTemp,
                    Intensity = min
                };
                AdjustPoints.Add(firstFlr);
                AdjustPoints.Add(secondFlr);
                AdjustDataSource = new DataSources.EnumerableDataSource<SingleFlrLine>(AdjustPoints);
                AdjustDataSource.SetXMapping(x => x.FlrHorIndex);
                AdjustDataSource.SetYMapping(i => i.Intensity);
                AdjustChart = plotterFlr.AddLineGraph(AdjustDataSource, System.Windows.Media.Colors.Transparent);
                return;
            }
            AdjustPoints[1].Intensity = min;
        }
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UserControl control = sender as UserControl;
            // Each of the four tab header texts gets a quarter of the control's width; 800 px
            // gives 200 px. Headers whose template has no tbContent element keep their width.
            double tabWidth = control.ActualWidth / 4;


            TextBlock tb = tabPlotterFlr.Template.FindName("tbContent", tabPlotterFlr) as TextBlock;
            if (tb != null)
            {
                tb.Width = tabWidth;
            }
            TextBlock tbder = tabPlotterDer.Template.FindName("tbContent", tabPlotterDer) as TextBlock;
            if (tbder != null)
            {
                tbder.Width = tabWidth;
            }
            TextBlock tbali = tabPlotterAligned.Template.FindName("tbContent", tabPlotterAligned) as TextBlock;
            if (tbali != null)
            {
                tbali.Width = tabWidth;
            }
            TextBlock tbdif = tabPlotterDifference.Template.FindName("tbContent", tabPlotterDifference) as TextBlock;
            if (tbdif != null)
            {
                tbdif.Width = tabWidth;
            }

            // The pixel sizes have changed, so all four covers and their thumbs are rebuilt for
            // the new transforms.
            CreatePreMeltFlrCover();
            CreatePostMeltFlrCover();
            CreatePreMeltDerCover();
            CreatePostMeltDerCover();

        }
    }
}
