/*
 * Draws a standard-curve chart from an experiment's analysis result. For each standard result with
 * at least two valid standards it draws a fitted line, markers for the standards (plate wells or
 * imported standards) and markers for every other positive-concentration result, plus a panel of
 * per-curve details. Setting Experiment rebuilds everything, and ExperimentViewModel must already
 * be set when that happens. Changing the target, the selected wells or the imported-curve indices
 * only changes visibility: lines are matched against the target, and points run through a list of
 * predicates. Two lists of FlrGraphModel tie each plotted graph back to its assay, well and result
 * for filtering and tooltips, and the plot's save and copy menu items are handled here.
 */
using PellaRa.BridaRa;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Commons;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Controls.D3Graph;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using WellViewModel = PellaRa.BridaRa.View.Models.ViewModels.WellViewModel;
using Point = System.Windows.Point;
using ToolTip = System.Windows.Controls.ToolTip;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.View.Models.Models.Graph;

namespace PellaRa.BridaRa.View.UI.Controls {
    public partial class AnalysisStandardControl : UserControl, IDisposable {

        private ObservableCollection<string> targetList = new ObservableCollection<string>();

        /// <summary>
        /// Created on first use and shared by every standard marker as its red one-pixel outline.
        /// </summary>
        private Pen penForStandard {
            get {
                if (standardPen == null) {
                    standardPen = new Pen(System.Windows.Media.Brushes.Red, 1);
                }
                return standardPen;
            }
        }

        /// <summary>
        /// Created on first use and shared by every non-standard marker as its gray outline.
        /// </summary>
        private Pen penForUnStandard {
            get {
                if (unStandardPen == null) {
                    unStandardPen = new Pen(System.Windows.Media.Brushes.Gray, 1);
                }
                return unStandardPen;
            }
        }

        private Pen standardPen;
        private Pen unStandardPen;


        /// <summary>
        /// These three events are raised again from the plotter's own events, with this control as
        /// the sender.
        /// </summary>
        public event EventHandler<EventArgs> OnZoomIn;
        public event EventHandler<EventArgs> OnZoomOut;
        public event EventHandler<EventArgs> ShowRawData;

        /// <summary>
        /// Rows of well view models from the plate setting, or null when no ExperimentViewModel is
        /// set; getWellsFromWellViewModel reads them row by row.
        /// </summary>
        private ObservableCollection<RowWellViewModel> WellList {
            get {
                return (ExperimentViewModel != null) ? ExperimentViewModel.PlateSettingViewModel.Wells : null;
            }
        }


        /// <summary>
        /// One entry per plotted marker: standard points carry Tag true and all other points carry
        /// Tag false; filterPoint walks this list.
        /// </summary>
        private List<FlrGraphModel> pointGraphViewModelList = new List<FlrGraphModel>();
        /// <summary>
        /// One entry per fitted line whose target was found in some well; ShowHiddenGraphs walks
        /// this list.
        /// </summary>
        private List<FlrGraphModel> lineGraphViewModelList = new List<FlrGraphModel>();


        public IList<WellViewModel> SelectedWell {
            get { return chaceSelectedWell; }
            // A non-null value reapplies line and point visibility; null only stores the value,
            // which Dispose relies on.
            set {
                chaceSelectedWell = value;
                if (value != null) {
                    ShowHiddenGraphs();
                }
            }
        }

        private IList<WellViewModel> chaceSelectedWell;

        /// <summary>
        /// Running number for the Std.N labels of imported points; clearOldData resets it to zero
        /// on every rebuild.
        /// </summary>
        private int _importedStdAddedIndex;

        public ExperimentViewModel experimentViewModel;
        public ExperimentViewModel ExperimentViewModel {
            get {
                return experimentViewModel;
            }
            // Only hands the experiment to the target selector and draws nothing. It must be set
            // before Experiment, because the rebuild reads
            // ExperimentViewModel.AnalysisSettingInfoModel and WellList.
            set {
                experimentViewModel = value;
                if (value != null) {
                    ctrlTarget.Experiment = value.Experiment;
                }
            }
        }

        private bool _chkShowUnStdPointsIsChecked = true;
        /// <summary>
        /// Read by filterByUnStdChk. The setter does not refilter, so the caller has to call
        /// filterPoint or ShowHiddenGraphs afterwards.
        /// </summary>
        public bool ChkShowUnStdPointsIsChecked {
            get { return _chkShowUnStdPointsIsChecked; }
            set { _chkShowUnStdPointsIsChecked = value; }
        }

        private Experiment _experiment;
        public Experiment Experiment {
            get { return _experiment; }
            // A non-null value clears and redraws the whole chart; null only stores the value and
            // leaves the current graphs in place.
            set {
                _experiment = value;
                if (value != null) {
                    updateUserInterface();
                }
            }
        }

        /// <summary>
        /// Public so the page can also call it; it also fits the view, but only when at least one
        /// fitted line exists.
        /// </summary>
        public void ctrlTarget_OnTargetSelectChanged(TargetSelectItem item) {
            selectedTarget = item;
            ShowHiddenGraphs(true);
        }

        // The target last chosen, on the page's selector or this control's own.
        private TargetSelectItem selectedTarget;
        /// <summary>
        /// Falls back to the selector's current item until the first selection event has been
        /// received.
        /// </summary>
        private TargetSelectItem SelectedTarget => selectedTarget ?? ctrlTarget.SelectedItem;

        /// <summary>
        /// Default visible region, x 0 to 10 and y 0 to 40. When there are no curves, a transparent
        /// line is also drawn across it so that FitToView has something to fit.
        /// </summary>
        private Rect emptiedFittedRect = new Rect(0, 0, 10, 40);
        private DataTemplate dtStandardCurveResultTemp;
        private DataTemplate toolTipDataTemplate;
        private List<StandardCurveResultModel> standardCurveResultList = new List<StandardCurveResultModel>();


        public AnalysisStandardControl() {
            InitializeComponent();
            plotter.ShowNegative = true;
            plotter.Viewport.Visible = emptiedFittedRect;
            plotter.FocusVisualStyle = null; //avoid select border
            plotter.OnZoomIn += (s, e) => {
                if (OnZoomIn != null) {
                    OnZoomIn(this, e);
                }
            };
            plotter.OnZoomOut += (s, e) => {
                if (OnZoomOut != null) {

                    OnZoomOut(this, e);
                }
            };
            plotter.ShowRawData += (s, e) => {
                if (this.ShowRawData != null) {
                    this.ShowRawData(this, e);
                }
            };
            // The point filters must exist before anything calls filterPoint.
            initFlterList();
            ctrlTarget.OnTargetSelectChanged += ctrlTarget_OnTargetSelectChanged;
            // Moves the plot's save and copy menu items onto this control's own handlers.
            initSaveMenuItem();
        }

        /// <summary>
        /// After the rebuild, an empty result list means no curve was drawn, so the transparent
        /// placeholder line from (0,0) to (10,40) keeps the axes at a sensible range.
        /// </summary>
        private void updateUserInterface() {
            createGraphWithFullDataSource();
            if (standardCurveResultList.Count() == 0) {
                createLineGraph(emptiedFittedRect.TopLeft, emptiedFittedRect.BottomRight, Colors.Transparent);
                plotter.FitToView();
            }
            plotter.LegendVisible = false;
        }
        /// <summary>
        /// Fits the view only when the analysis group is visible and its checked page is the
        /// standard-curve page. The one-shot timer pushes the fit about 20 ms later, onto a later
        /// dispatcher tick, and stops itself on its first tick so the fit runs only once.
        /// </summary>
        public void DelayFitToViewIfPlotterVisible(PcrDocument pcrDoc) {
            var analysisGroup = pcrDoc.PcrPageNavigator.GetPageGroup(UIConsts.GroupName_Analysis);
            if (analysisGroup.GroupVisibility) {
                var selectedPage = analysisGroup.Pages.FirstOrDefault(p => p.IsChecked);
                if (selectedPage != null && selectedPage.PageUri == UIConsts.Uri_Analysis_StandardCurvePage) {
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(20);
                    timer.Start();
                    timer.Tick += (x, y) => {
                        timer.Stop();
                        timer = null;
                        plotter.FitToView();
                    };
                }
            }
        }

        /// <summary>
        /// Removes only the plotted lines and markers and the detail panel, then resets both graph
        /// lists, the curve results and the Std.N counter, so a rebuild never adds to what was
        /// drawn before.
        /// </summary>
        private void clearOldData() {
            clearDetails();
            clearAllChildGraphs();
            lineGraphViewModelList.Clear();
            pointGraphViewModelList.Clear();
            standardCurveResultList.Clear();
            _importedStdAddedIndex = 0;
        }
        private void createGraphWithFullDataSource() {
            clearOldData();
            // Draws only when there is an experiment with a result, the analysis settings are
            // unchanged since that result, and there is at least one standard result.
            if (!(Experiment == null || Experiment.Analysis.Result == null
                || ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
                && Experiment.Analysis.Result.StandardResults.Count > 0) {
                // Decides whether standards are the imported rows that follow the plate wells or
                // the plate wells with a Standard task.
                var usesImported = Experiment.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting;
                var res = Experiment.Analysis.Result;

                foreach (var stdResult in res.StandardResults) {
                    // A curve needs at least two valid standards; results with fewer are skipped
                    // entirely and get no line, points or details.
                    if (stdResult.NumberOfValidStandard >= 2) {

                        var det = Experiment.Detector_Collection.FirstOrDefault(x => x.Name == stdResult.DetectorName);
                        if (det != null) {
                            // The assay must match the result on channel, detector name and assay
                            // name.
                            var assay =
                                 det.Assays.FirstOrDefault(a => a.ChannelIndex == stdResult.ChannelIndex && stdResult.DetectorName == a.Detector.Name && stdResult.AssayName == a.Name);

                            if (assay != null) {
                                var color = assay.RenderSetting.GetBackColor();
                                var nonZeroConcList = Experiment.GetCtWcResults(assay).ToList();
                                // Keeps only results with a concentration above double.Epsilon,
                                // which drops zero and negative concentrations.
                                nonZeroConcList = nonZeroConcList.Where(x => x.Concentration > double.Epsilon).ToList();
                                if (nonZeroConcList.Count > 0) {

                                    var minCt = nonZeroConcList.Min(x => x.Ct);
                                    var maxCt = nonZeroConcList.Max(x => x.Ct);
                                    // Inverts Ct = Slop·x + Intercept to find where the fit
                                    // reaches each Ct. For example, with Intercept 40 and Slop
                                    // -3.3, a Ct of 20 gives x ≈ 6.06 and a Ct of 30 gives x ≈
                                    // 3.03, so the line spans only the Ct range of the data.
                                    var coAtMinCt = (minCt - stdResult.Intercept) / stdResult.Slop;
                                    var coAtMaxCt = (maxCt - stdResult.Intercept) / stdResult.Slop;

                                    var line = createLineGraph(new Point(coAtMinCt, minCt), new Point(coAtMaxCt, maxCt), color);
                                    TargetSelectViewModel targetSelectVM = null;
                                    // Looks for the first well, in index order, holding a target
                                    // with this detector, channel and assay; target channels are
                                    // one-based, hence the +1. Each plate index j is mapped into
                                    // WellList, so WellList must cover every plate well.
                                    for (int j = 0; j < Experiment.Plate.Wells.Count; j++) {
                                        targetSelectVM = getWellsFromWellViewModel(WellList, j).Targets.FirstOrDefault(t => t.TargetName == stdResult.DetectorName && t.Channel == assay.ChannelIndex + 1 && t.AssayName == assay.Name);
                                        if (targetSelectVM != null) {
                                            break;
                                        }
                                    }
                                    // A line with no matching target is still drawn, but it never
                                    // enters lineGraphViewModelList, so ShowHiddenGraphs never
                                    // changes its visibility.
                                    if (targetSelectVM != null) {
                                        var lineGraphModel = new FlrGraphModel() { LineGraph = line };
                                        lineGraphModel.Assay = targetSelectVM.DetectorViewModel.Assay;
                                        lineGraphViewModelList.Add(lineGraphModel);
                                    }
                                    // With imported standards, a standard is a result whose well
                                    // index lies past the plate's wells and whose assay is this
                                    // one. Otherwise the well must hold a Standard task for this
                                    // assay with a known concentration above zero.
                                    var stdRes = nonZeroConcList.Where(wcResult => {
                                        if (usesImported) {
                                            return wcResult.WellIndex >= Experiment.GetWellCount() && Experiment.GetAssay(wcResult.WellIndex, wcResult.ChannelIndex) == assay;
                                        } else {
                                            AssayTask at = Experiment.Plate.Wells[wcResult.WellIndex].FindAssayTask(assay);
                                            if (at == null) {
                                                return false;
                                            }
                                            return at.TaskType == AssayTaskType.Standard && at.KnownConcentration > 0;
                                        }

                                    }).ToList();
                                    if (stdRes.Count >= 2) {
                                        createStandardPoints(stdRes, color);
                                    }
                                    // The curve's detail entry is added even when fewer than two
                                    // standard points could be plotted.
                                    standardCurveResultList.Add(new StandardCurveResultModel(stdResult, assay));
                                }
                            }

                        }
                    }
                }
                // Non-standard points, details and the fit happen only if at least one curve was
                // accepted.
                if (standardCurveResultList.Count > 0) {
                    createUnStandardPoints(res);
                    createDetailsForStandard(standardCurveResultList);
                    plotter.FitToView();
                }
            }

        }
        private void createStandardPoints(IList<CtWcResult> stdRes, Color color) {
            // With imported standards, plate-well rows are dropped so that only imported points
            // remain.
            if (Experiment.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting) {
                stdRes = stdRes.Where(x => x.WellIndex >= Experiment.GetWellCount()).ToList();
            }

            foreach (var item in stdRes) {
                Point point;
                if (item.WellIndex >= Experiment.GetWellCount()) {
                    // Indices past the plate's wells count into the imported list. For example,
                    // with 96 wells, index 98 is imported item 2.
                    int idxImported = item.WellIndex - Experiment.GetWellCount();
                    var st = Experiment.Analysis.Setting.StdCurveSetting.ImportedSetting.GetImportedStdCurve(idxImported);
                    // x is log10 of the known concentration and y is the measured Ct, so the point
                    // lands on the fitted line's axes.
                    point = new Point(Math.Log10(st.Concentration), item.Ct);
                } else {
                    // Uses the first assay task of this well on the result's channel.
                    var at = Experiment.Plate.Wells.FirstOrDefault(x => x.WellIndex == item.WellIndex).FindAssayTasks(x => x.ChannelIndex == item.ChannelIndex).First();
                    point = new Point(Math.Log10(at.KnownConcentration), item.Ct);
                }


                var lma = createPoints(point, color, penForStandard, true);
                var flrGraph = new FlrGraphModel() { Tag = true };
                flrGraph.LineAndMarker = lma.First();
                // Standard markers sit at 999, above the 998 of non-standard markers, so they stay
                // on top where the two overlap.
                flrGraph.LineAndMarker.MarkerGraph.ZIndex = 999;

                if (WellList != null && WellList.Count > 0) {
                    if (item.WellIndex < Experiment.GetWellCount()) {
                        flrGraph.WellInfo = getWellsFromWellViewModel(WellList, item.WellIndex);
                        flrGraph.Assay = Experiment.GetAssay(item.WellIndex, item.ChannelIndex);
                    } else {
                        // Imported points get a synthetic well with a running label Std.1, Std.2
                        // and so on, counted again on each redraw.
                        flrGraph.WellInfo = new WellViewModel(new Well(item.WellIndex), ExperimentViewModel, null) { WellName = $"Std.{_importedStdAddedIndex + 1}" };
                        int idxImported = item.WellIndex - Experiment.GetWellCount();
                        ImportedStdCurveItem stdItem;
                        ImportedStdCurveUsedAssay assay;
                        Experiment.Analysis.Setting.StdCurveSetting.ImportedSetting.GetImportedStdCurveAndUsedAssay(idxImported, out stdItem, out assay);
                        // Stored so that the tooltip shows the imported known concentration
                        // instead of a computed one.
                        flrGraph.SetStandardConcentration(stdItem.Concentration);
                        flrGraph.Assay = Experiment.Detector_Collection.First(x => x.Name == assay.DetectorName).Assays.First(x => x.ChannelIndex == assay.ChannelIndex && x.Name == assay.AssayName);
                        _importedStdAddedIndex++;
                    }

                    // Kept for the tooltip, which shows its Ct and concentration.
                    flrGraph.WdAnalysisResult = item;
                }

                flrGraph.LineAndMarker.MarkerGraph.ToolTip = GetToopTipContent(flrGraph);
                pointGraphViewModelList.Add(flrGraph);
            }
        }

        /// <summary>
        /// Adds a marker for every result with a positive concentration and a known assay,
        /// including standard wells. A standard well therefore has two markers, and the standard
        /// one stays on top because of its higher ZIndex.
        /// </summary>
        private void createUnStandardPoints(AnalysisResult res) {
            if (res == null || res.WcResults.Count == 0) {
                return;
            }

            for (int i = 0; i < res.WcResults.Count; i++) {
                var item = res.WcResults[i];
                if (item.Concentration > 0) {
                    var assay = Experiment.GetAssay(item.WellIndex, item.ChannelIndex);

                    if (assay != null) {
                        var color = assay.RenderSetting.GetBackColor();
                        //add scatter
                        var lma = createPoints(new Point(Math.Log10(item.Concentration), item.Ct), color, penForUnStandard, false);

                        var flrGraph = new FlrGraphModel() { Tag = false };
                        flrGraph.LineAndMarker = lma.First();
                        flrGraph.LineAndMarker.MarkerGraph.ZIndex = 998;

                        if (WellList != null && WellList.Count > 0) {
                            flrGraph.WellInfo = getWellsFromWellViewModel(WellList, item.WellIndex);
                            // Matches on detector name and one-based channel only, unlike the line
                            // lookup, which also compares the assay name.
                            var targetVM = flrGraph.WellInfo.Targets.FirstOrDefault(t => t.TargetName == assay.Detector.Name && t.Channel == item.ChannelIndex + 1);
                            if (targetVM != null) {
                                flrGraph.Assay = targetVM.DetectorViewModel.Assay;
                            }

                            flrGraph.WdAnalysisResult = item;
                        }
                        pointGraphViewModelList.Add(flrGraph);
                        flrGraph.LineAndMarker.MarkerGraph.ToolTip = GetToopTipContent(flrGraph);
                    }
                }
            }
        }
        /// <summary>
        /// Builds one WrapPanel per curve result from the cached template, with the result as its
        /// DataContext, and stacks the panels on a white background in the detail grid.
        /// </summary>
        private void createDetailsForStandard(List<StandardCurveResultModel> standardCurveResultList) {
            gridDetail.Children.Clear();
            if (standardCurveResultList.Count == 0) {
                return;
            }
            // The template is looked up once and reused on later rebuilds.
            if (dtStandardCurveResultTemp == null) {
                dtStandardCurveResultTemp = this.FindResource("standardCurveResultTemp") as DataTemplate;
            }

            var stackPanel = new StackPanel();
            stackPanel.Margin = new Thickness(3);
            stackPanel.Background = new SolidColorBrush(Colors.White);
            foreach (var result in standardCurveResultList) {
                var pannel = dtStandardCurveResultTemp.LoadContent() as WrapPanel;
                pannel.DataContext = result;
                pannel.Margin = new Thickness(10, 5, 10, 5);
                stackPanel.Children.Add(pannel);
            }

            gridDetail.Children.Add(stackPanel);
        }

        /// <summary>
        /// Removes only LineGraph and MarkerPointsGraph children, so axes and other plot parts
        /// stay.
        /// </summary>
        private void clearAllChildGraphs() {

            for (int i = 0; i < this.plotter.Children.Count; i++) {
                var item = this.plotter.Children[i];
                if (item is LineGraph || item is MarkerPointsGraph) {
                    this.plotter.Children.Remove(item);
                    // Removing an item shifts the next one into slot i, so the index steps back to
                    // check that slot again.
                    i--;
                }
            }
        }
        private void clearDetails() {
            gridDetail.Children.Clear();
        }

        /*Filter*/
        private List<Predicate<FlrGraphModel>> pointFilterList = new List<Predicate<FlrGraphModel>>();

        private List<int> _selectedImportedCurveWellIndexList = new List<int>();
        public List<int> SelectedImportedCurveWellIndexList {
            get { return _selectedImportedCurveWellIndexList; }
            // Assigning a new list reapplies the point filters at once; changing the existing list
            // in place does not.
            set {
                _selectedImportedCurveWellIndexList = value;
                filterPoint();

            }
        }

        /// <summary>
        /// Does nothing until a target is known. Otherwise it refilters the points and shows a line
        /// when the target is "all", or when it matches the line's assay or detector name,
        /// depending on the target's kind.
        /// </summary>
        public void ShowHiddenGraphs(bool fitToView = false) {
            TargetSelectItem ts = SelectedTarget;

            if (ts == null) {
                return;
            }
            FlrGraphFilterHelper.getGraphFilter(SelectedTarget, SelectedWell);
            filterPoint();
            foreach (var item in lineGraphViewModelList) {
                bool isShow = ts.IsAll;
                if (ts.IsAssay) {
                    isShow = isShow || item.Assay.AreEqual(ts.Assay);
                } else if (ts.IsDetector) {
                    isShow = isShow || item.Assay.Detector.Name == ts.Detector.Name;
                }
                item.LineGraph.Visibility = isShow ? Visibility.Visible : Visibility.Collapsed;
            }
            // Fits only on request and only when there is at least one fitted line to fit to.
            if (fitToView && lineGraphViewModelList.Count > 0) {
                plotter.FitToView();
            }
        }
        public void filterPoint() {

            foreach (var item in pointGraphViewModelList) {
                // Points whose well is omitted are always hidden, whatever the filters say.
                if (!item.WellInfo.IsOmit) {
                    bool isShowDefault = true;
                    foreach (Predicate<FlrGraphModel> filterItem in this.pointFilterList) {
                        if (!filterItem(item)) {
                            item.LineAndMarker.MarkerGraph.Visibility = Visibility.Collapsed;
                            isShowDefault = false;
                            break;
                        }
                    }
                    if (isShowDefault) {
                        item.LineAndMarker.MarkerGraph.Visibility = Visibility.Visible;
                    }
                } else {
                    item.LineAndMarker.MarkerGraph.Visibility = Visibility.Collapsed;
                }
            }
        }
        private void initFlterList() {
            pointFilterList.Clear();
            pointFilterList.Add(filterByUnStdChk);
            // The lambda reads the target, wells and imported indices each time it runs, so later
            // changes to them take effect without rebuilding the list.
            Predicate<FlrGraphModel> filterByChk = model => {
                return FlrGraphFilterHelper.getGraphFilterForStdCurve(SelectedTarget, SelectedWell, SelectedImportedCurveWellIndexList)(model);
            };
            pointFilterList.Add(filterByChk);
        }
        private bool filterByUnStdChk(FlrGraphModel model) {
            // Only a Tag that reads as true marks a standard point. Any other point is rejected
            // while the unstandard-points box is unchecked, and accepted otherwise.
            if (!(model.Tag != null && bool.Parse(model.Tag.ToString())) && !ChkShowUnStdPointsIsChecked) {
                return false;
            }
            return true;
        }

        private void initSaveMenuItem() {
            // With the command cleared, only the Click handler below runs for each item.
            plotter.CoustomContextMenu.SaveMenuItem.Command = null;
            plotter.CoustomContextMenu.SaveMenuItem.CommandTarget = null;
            plotter.CoustomContextMenu.SaveMenuItem.Click += SaveMenuItem_Click;

            plotter.CoustomContextMenu.CopyPicture.Command = null;
            plotter.CoustomContextMenu.CopyPicture.CommandTarget = null;
            plotter.CoustomContextMenu.CopyPicture.Click += CopyPicture_Click;
        }

        private void CopyPicture_Click(object sender, RoutedEventArgs e) {
            Clipboard.Clear();
            Clipboard.SetImage(createImage());
        }

        /// <summary>
        /// Paints a Border of gridSaveGraph's current size with a uniformly stretched VisualBrush
        /// of that grid, then hands it to the helper for rendering to a bitmap.
        /// </summary>
        private BitmapSource createImage() {
            Border b = new Border();
            VisualBrush bs = new VisualBrush { Visual = gridSaveGraph };
            bs.Stretch = Stretch.Uniform;
            b.Background = bs;
            b.Height = gridSaveGraph.ActualHeight;
            b.Width = gridSaveGraph.ActualWidth;
            return Helpers.CreateElementScreenshot(b);
        }

        private void SaveMenuItem_Click(object sender, RoutedEventArgs e) {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "PNG (*.png)|*.png|JPEG (*.jpg)|*.jpg|BMP (*.bmp)|*.bmp|GIF (*.gif)|*.gif|All files (*.*)|*.*";
            // Index 1 is the first entry, PNG; only the chosen file name reaches
            // Helpers.SaveBitmapToFile.
            sfd.FilterIndex = 1;
            if (sfd.ShowDialog() == true) {
                string pictureName = sfd.FileName;
                Helpers.SaveBitmapToFile(createImage(), pictureName);
            }
        }

        /// <summary>
        /// Maps a flat well index row-major, taking the row width from the first row. For example,
        /// with 12 wells per row, index 26 gives row 2, column 2. The list must not be empty and
        /// all rows must be of equal length.
        /// </summary>
        private WellViewModel getWellsFromWellViewModel(ObservableCollection<RowWellViewModel> wells, int idx) {
            int wellsperrow = wells[0].RowWells.Count;
            int r = idx / wellsperrow;
            int c = idx % wellsperrow;
            return wells[r].RowWells[c];
        }


        /// <summary>
        /// A straight segment of width 1 in the given color, added to the plot at once.
        /// </summary>
        private LineGraph createLineGraph(Point startPoint, Point endPoint, Color c) {
            RawDataSource rs = new RawDataSource(new Point[] { startPoint, endPoint });
            return plotter.AddLineGraph(rs, c, 1);
        }

        private List<LineAndMarker<MarkerPointsGraph>> createPoints(Point point, Color c, Pen pen, bool isStandardPoint) {
            return createPoints(new Point[] { point }, c, pen, isStandardPoint);
        }

        /// <summary>
        /// Each point gets its own data source and graph. The connecting line gets a transparent
        /// zero-width pen and is collapsed, so only the marker shows. Standard markers are size 8
        /// and the others size 6.
        /// </summary>
        private List<LineAndMarker<MarkerPointsGraph>> createPoints(Point[] points, Color c, Pen pen, bool isStandardPoint) {
            var result = new List<LineAndMarker<MarkerPointsGraph>>();

            foreach (var item in points) {
                RawDataSource rs = new RawDataSource(new Point[] { item });
                ShapePointMarker marker = null;
                if (isStandardPoint) {
                    marker = new StandardCurveCirclePointMarker() { Size = 8 };
                } else {
                    marker = new CirclePointMarker { Size = 6 };
                }

                marker.Fill = new SolidColorBrush(c);
                marker.Pen = pen;

                var lma = plotter.AddLineGraph(rs,
                                new Pen(System.Windows.Media.Brushes.Transparent, 0),
                    marker, null);
                lma.LineGraph.Visibility = Visibility.Collapsed;
                result.Add(lma);
            }
            return result;
        }

        private double getCurrentX() {

            var mousePosInData = getmousePosInData();
            return mousePosInData.X;
        }

        /// <summary>
        /// Converts the mouse position over the viewport from screen to data coordinates through
        /// the viewport's current transform.
        /// </summary>
        private Point getmousePosInData() {
            Point mouse_position = Mouse.GetPosition(plotter.Viewport);
            var t = plotter.Viewport.Transform;
            return mouse_position.ScreenToData(t);
        }

        private double getCurrentY() {
            var mousePosInData = getmousePosInData();
            return mousePosInData.Y;
        }

        private FrameworkElement GetToopTipContent(FlrGraphModel fgm) {
            if (fgm == null) {
                return null;
            }
            if (toolTipDataTemplate == null) {
                toolTipDataTemplate = this.FindResource("toolTipTemplate") as DataTemplate;
            }
            // A fresh panel is made on each call, so every marker owns its own tooltip content.
            DockPanel dockPanel = toolTipDataTemplate.LoadContent() as DockPanel;

            GraphTooltipModel model = new GraphTooltipModel();
            WellViewModel wellVm = fgm.WellInfo;
            // Sample name and id are hidden instead of shown blank when the helper finds them
            // empty.
            if (!StringHelper.IsNullOrEmptyOrBackspace(wellVm.SampleName)) {
                model.SampleName = wellVm.SampleName;
            } else {
                model.IsShowSampleName = false;
            }
            if (!StringHelper.IsNullOrEmptyOrBackspace(wellVm.SampleId)) {
                model.SampleId = wellVm.SampleId;
            } else {
                model.IsShowSampleId = false;
            }

            string targetInfo = fgm.GetWellTargetInfoString();
            model.CustomString = targetInfo;
            // The point's own coordinates: log10 of its (known or computed) concentration, and its Ct.
            if (fgm.WdAnalysisResult != null) {
                double conc = true.Equals(fgm.Tag) ? fgm.GetStandardConcentration() : fgm.WdAnalysisResult.Concentration;
                // Both values are rounded to two places. For example, a concentration of 1000 and
                // a Ct of 25.456 give "3,25.46".
                model.XYValue = Math.Round(Math.Log10(conc), 2).ToString() + "," + Math.Round(fgm.WdAnalysisResult.Ct, 2).ToString();
            }
            model.WellName = wellVm.Well.Name;

            if (fgm.WdAnalysisResult != null) {
                model.CtValue = Math.Round(fgm.WdAnalysisResult.Ct, 2).ToString();
                if (fgm.Tag != null) {
                    // Standard points show their stored known concentration, formatted only when
                    // it is above zero. All other points show the computed concentration.
                    if (bool.Parse(fgm.Tag.ToString())) {
                        var conc = fgm.GetStandardConcentration();
                        if (conc > 0) {
                            model.Concentration = ConcentrationHelper.Format(conc);
                        }
                        model.IsShowKnownConcentration = true;
                    } else {
                        model.IsShowKnownConcentration = false;
                        model.Concentration = ConcentrationHelper.Format(fgm.WdAnalysisResult.Concentration);
                    }
                } else {
                    model.IsShowKnownConcentration = false;
                    model.Concentration = ConcentrationHelper.Format(fgm.WdAnalysisResult.Concentration);
                }

            }
            dockPanel.DataContext = model;
            return dockPanel;
        }

        /// <summary>
        /// Finds the model whose LineGraph is the sender; when there is none, the tooltip gets null
        /// content.
        /// </summary>
        private void chart_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            LineGraph lg = sender as LineGraph;
            var flrGraph = pointGraphViewModelList.FirstOrDefault(flr => flr.LineGraph == lg);

            ToolTip toolTip = new ToolTip();
            toolTip.Content = GetToopTipContent(flrGraph);
            lg.ToolTip = toolTip;
        }


        /// <summary>
        /// Clears the graphs and lists first, then every plot child, then drops the references. The
        /// null setters neither redraw nor refilter.
        /// </summary>
        public void Dispose() {
            clearOldData();
            plotter.Children.Clear();
            Experiment = null;
            ExperimentViewModel = null;
            SelectedWell = null;
        }
    }
}
