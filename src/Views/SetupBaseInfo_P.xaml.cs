/*
 * Hosts the setup page of a PCR document: a grid with one row per assay, where targets, tubes,
 * alleles, dyes, colours and remarks are edited, next to pickers for the experiment type and the
 * passive reference dye. Assigning MainPage wires the document's events, rebuilds the grid columns
 * for the experiment type, and builds the row list through DetectorSetupHelper from the base info
 * view model's detectors; that list becomes the grid's ItemsSource. Toolbar actions arrive as
 * routed commands, handled in OnExecuteCommand and gated in OnCanExecuteCommand. The gating
 * handler also runs padInitial, which copies row values into the cell controls, once the firstLoad
 * flag is set and every cell exists. Renames and channel changes made in a row reach the stored
 * analysis results and settings through the UpdateDetectorName and UpdateAssayInfo delegates
 * handed to the rows.
 */
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons;
using PellaRa.BridaRa.View.Commons.Converters;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Windows;
using Microsoft.Win32;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using DataGridColumn = Microsoft.Windows.Controls.DataGridColumn;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;



namespace PellaRa.BridaRa.View.UI.Views
{

	/// <summary>
	/// SetupBaseInfo_P.xaml 的交互逻辑
	/// </summary>
	public partial class SetupBaseInfo_P : UserControl, IPcrSubPage
	{
        /// <summary>
        /// Positions of the grid's columns in the order the constructor saves them; padInitial,
        /// SetTargetPanelEnable and InitializeDataGrid address cells and columns by these numbers,
        /// so they must follow any change to the column order.
        /// </summary>
        private const int ColIndexTarget = 0;
        private const int ColIndexTube = 1;
        private const int ColIndexAllele = 2;
        private const int ColIndexDye = 3;
        private const int ColIndexColor = 4;
        private const int ColIndexRemark = 5;

        #region 属性
        /// <summary>
        /// Each of these type checks reads through MainPage, so it can only be used after MainPage
        /// has been assigned.
        /// </summary>
        public bool IsAbsolute
        {
            get
            {
                return MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.Absolute;
            }
        }
        public bool IsHRM
        {
            get
            {
                return MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.HRM;
            }
        }

        /// <summary>
        /// Each getter asks commandHelper for the command by name at call time; the equality tests
        /// in OnExecuteCommand and OnCanExecuteCommand only match if a name returns the same
        /// command object that the constructor bound.
        /// </summary>
        public static RoutedUICommand DeleteTargetCommand { get { return commandHelper.GetCommand("DeleteTargetCommand"); } }
        public static RoutedUICommand DeleteAssayCommand { get { return commandHelper.GetCommand("DeleteAssayCommand"); } }
        public static RoutedUICommand AddTargetCommand { get { return commandHelper.GetCommand("AddTargetCommand"); } }
        public static RoutedUICommand AddAssayCommand { get { return commandHelper.GetCommand("AddAssayCommand"); } }
        public static RoutedUICommand OpenLibWindowCommand { get { return commandHelper.GetCommand("OpenLibWindowCommand"); } }
        public static RoutedCommand IntIncreaseCommand { get { return commandHelper.GetCommand("IntIncreaseCommand"); } }
        public static RoutedCommand IntDecreaseCommand { get { return commandHelper.GetCommand("IntDecreaseCommand"); } }
        public static RoutedUICommand AddTubeAssayCommand { get { return commandHelper.GetCommand("AddTubeAssayCommand"); } }
        private static UICommandHelper commandHelper = new UICommandHelper(typeof(SetupBaseInfo_P));
        public ExperimentViewModel ExperimentViewModel { get; set; }
        public ExperimentType ExperimentType
        {
            get
            {
                return MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType;
            }
        }
		#endregion

		#region 依赖属性

		/// <summary>
		/// Read by OnCanExecuteCommand: while it is true, the colour command is disabled.
		/// </summary>
		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SetupBaseInfo_P), new UIPropertyMetadata(false, IsReadOnlyChangedCallback));

		private static void IsReadOnlyChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
		{
			SetupBaseInfo_P setup = (SetupBaseInfo_P)property;
		}
		#endregion

		/// <summary>
		/// Snapshot of the columns declared in XAML, taken in the constructor, so that
		/// InitializeDataGrid can clear the grid and add the same columns back, all visible, before
		/// hiding some of them for the experiment type.
		/// </summary>
		List<DataGridColumn> columns = new List<DataGridColumn>();

		/// <summary>
		/// Rows shown in the grid, one per assay; several rows can share one Detector, which is why
		/// getTargetCount removes duplicates. It stays null until initBaseInfoViewModel receives a
		/// base info view model.
		/// </summary>
		private ObservableCollection<DetectorDisplayViewModels> _detectorSourceList;
		/// <summary>
		/// Recreated on every initBaseInfoViewModel call; all adds and deletes of targets, assays
		/// and tubes go through it, and it owns the list above.
		/// </summary>
		private DetectorSetupHelper _detectorSetupHelper;
		private DetectorViewModels _detectorsEdit;
		/// <summary>
		/// Request for a padInitial pass. Loading, SNP adds and library imports set it; padInitial
		/// clears it. OnCanExecuteCommand acts on it only once checkDataGrid reports that every
		/// cell exists.
		/// </summary>
		private bool firstLoad = false;
		/// <summary>
		/// The columns are copied before any other code can clear the grid, and every toolbar
		/// command is routed to the same pair of execute and can-execute handlers.
		/// </summary>
		public SetupBaseInfo_P()
		{
			InitializeComponent();

            foreach (DataGridColumn dgc in this.DataGrid_Target.Columns)
            {
                columns.Add(dgc);
            }

            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.SelectColorCommand, OnExecuteCommand, OnCanExecuteCommand));
            this.CommandBindings.Add(new CommandBinding(DeleteTargetCommand, OnExecuteCommand, OnCanExecuteCommand));
            this.CommandBindings.Add(new CommandBinding(DeleteAssayCommand, OnExecuteCommand, OnCanExecuteCommand));
            this.CommandBindings.Add(new CommandBinding(AddAssayCommand, OnExecuteCommand, OnCanExecuteCommand));
            this.CommandBindings.Add(new CommandBinding(AddTargetCommand, OnExecuteCommand, OnCanExecuteCommand));
            this.CommandBindings.Add(new CommandBinding(OpenLibWindowCommand, OnExecuteCommand, OnCanExecuteCommand));
            this.CommandBindings.Add(new CommandBinding(IntIncreaseCommand, OnExecuteCommand, OnCanExecuteCommand));
            this.CommandBindings.Add(new CommandBinding(IntDecreaseCommand, OnExecuteCommand, OnCanExecuteCommand));
        }

        /// <summary>
        /// Dispatches each bound command to its action. After each add, delete or import the
        /// document view model is told the content changed.
        /// </summary>
        private void OnExecuteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ManagedDocumentCommands.SelectColorCommand)
            {                
                // The colour button may come in as the command parameter or only as the event's
                // original source. Either way, its DataContext must be the row it colours.
                FrameworkElement element = e.Parameter as FrameworkElement;
                if (element == null)
                {
                    element = e.OriginalSource as FrameworkElement;
                }
                DetectorDisplayViewModels dvm = (DetectorDisplayViewModels)element.DataContext;
                ColorSelect_W cs;
                cs = new ColorSelect_W(element, 8, 420);
                // The detector palette is held as System.Drawing colours, so it is converted to
                // WPF colours for the dialog.
                List<Color> colors = new List<Color>();
                foreach (System.Drawing.Color color in ColorTables.DetectorColors)
                {
                    colors.Add(color.DrawingColor2MediaColor());
                }
                cs.ColorSource = colors;

                cs.Owner = Application.Current.MainWindow;
                cs.ShowDialog();

                // Reads the colour back from the button's Background after the dialog closes, and
                // applies it to the button's row.
                Brush b = (Brush)element.GetType().GetProperty("Background").GetValue(element, null);
                // A SolidColorBrush prints as its colour string, which ColorConverter parses back
                // into the Color stored on the row.
                dvm.Color = (Color)ColorConverter.ConvertFromString(b.ToString());
            }
            #region 删除靶标
            else if (e.Command == DeleteTargetCommand)
            {
                deleteSelectedTarget();
            }
            #endregion
            #region 删除Assay
            else if (e.Command == DeleteAssayCommand)
            {
                deleteSelectedAssay();
            }
            #endregion
            #region 添加通道(靶标库）
            else if (e.Command == AddAssayCommand)
            {
                // addAssay returns null when nothing was added, so nothing is selected. The
                // collection-changed handler wires only the validators, so the rename delegates
                // for a new row are set here.
                DetectorDisplayViewModels assVM = addAssay();
                if (assVM == null) return;
                assVM.UpdateDetectorName = UpdateDetectorName;
                assVM.UpdateAssayInfo = UpdateAssayInfo;
                ((SetupBaseInfo_P)sender).DataGrid_Target.SelectedItem = assVM;
                MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();
            }
            #endregion
            #region 添加靶标（靶标库）
            else if (e.Command == AddTargetCommand)
            {
                // Each new row gets the rename delegates, and the first of them is selected so
                // that the tube and arrangement controls follow it.
                List<DetectorDisplayViewModels> addVMs = addTarget();
                if (addVMs != null && addVMs.Count > 0)
                {
                    foreach (DetectorDisplayViewModels vm in addVMs)
                    {
                        vm.UpdateDetectorName = UpdateDetectorName;
                        vm.UpdateAssayInfo = UpdateAssayInfo;
                    }
                    ((SetupBaseInfo_P)sender).DataGrid_Target.SelectedItem = addVMs.First();
                }

                MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();
            }
            #endregion
            #region 靶标库
            else if (e.Command == OpenLibWindowCommand)
            {
                openLibWindow();
                MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();
            }
            #endregion
            #region 管管数
            else if (e.Command == IntIncreaseCommand)
            {
                Add_Tube();
            }
            else if (e.Command == IntDecreaseCommand)
            {
                Decrease_Tube();
            }
            #endregion
        }

        /// <summary>
        /// Every command starts out enabled, and the branches below can only disable it. The colour
        /// command is enabled only for a button parameter while the page is not read-only.
        /// </summary>
        private void OnCanExecuteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // A single branch runs per query; the target and assay branches can also end early,
            // before the padInitial check at the bottom.
            e.CanExecute = true;
            if (e.Command == ManagedDocumentCommands.SelectColorCommand)
            {
                e.CanExecute = (e.Parameter is FrameworkElement) && !IsReadOnly;
            }
            else if (e.Command == DeleteTargetCommand)
            {
                // A target cannot be deleted when nothing is selected, or when any selected target
                // already has assay tasks in a plate well.
                if (DataGrid_Target.SelectedItem == null)
                {
                    e.CanExecute = false;
                    return;
                }
                foreach (DetectorDisplayViewModels selectVm in DataGrid_Target.SelectedItems)
                {
                    if (IsTargetUsed(selectVm.Detector))
                    {
                        e.CanExecute = false;
                        break;
                    }
                }

            }
            else if (e.Command == DeleteAssayCommand)
            {
                if (DataGrid_Target.SelectedItem == null)
                {
                    e.CanExecute = false;
                    return;
                }
                // For HRM and Relative experiments, any non-empty selection can be deleted.
                if (IsHRM || IsRelative)
                {
                    e.CanExecute = true;
                    return;
                }
                // In other types the delete is refused when the number of selected rows equals a
                // selected row's detector assay count (for example, both rows of a two-assay
                // target selected), when an assay is used on the plate, when an SNP target has
                // exactly two assays, or when the selection spans more than one detector.
                foreach (DetectorDisplayViewModels selectVm in DataGrid_Target.SelectedItems)
                {
                    if (DataGrid_Target.SelectedItems.Count == selectVm.Detector.Assays.Count)
                    {
                        e.CanExecute = false;
                        break;
                    }
                    if (IsAssayUsed(selectVm.Assay))
                    {
                        e.CanExecute = false;
                        break;
                    }
                    foreach (DetectorDisplayViewModels item in DataGrid_Target.SelectedItems)
                    {
                        if (IsSNP && selectVm.Detector.Assays.Count == 2)
                        {
                            e.CanExecute = false;
                            break;
                        }
                        if (item.Detector != selectVm.Detector)
                        {
                            e.CanExecute = false;
                            break;
                        }
                    }

                }
                return;
            }

            else if (e.Command == AddAssayCommand)
            {
                // SNP always allows the command. In the other types it is refused only when the
                // selected row's tube has no free dye channel; with no selection it stays enabled.
                if (IsSNP)
                {
                    e.CanExecute = true;
                    return;
                }
                else
                {
                    DetectorDisplayViewModels dvm = DataGrid_Target.SelectedItem as DetectorDisplayViewModels;
                    if (dvm != null)
                    {
                        if (!nextVaildChannel(dvm)) { e.CanExecute = false; return; }
                    }
                    foreach (DetectorDisplayViewModels selectVm in DataGrid_Target.SelectedItems)
                    {
                        if (IsTargetUsed(selectVm.Detector))
                        {
                            e.CanExecute = true;
                            break;
                        }
                    }
                }
            
            }
            else if (e.Command == AddTargetCommand)
            {
                // Both the new-target and library commands are limited by the number of distinct
                // targets.
                e.CanExecute = checkCanAddTarget();
            }
            else if (e.Command == OpenLibWindowCommand)
            {
                if (!checkCanAddTarget()) { e.CanExecute = false; return; }
            }
            // WPF re-queries CanExecute on input and focus changes, so this handler also acts as a
            // retry point: padInitial runs on the first query after firstLoad is set in which
            // checkDataGrid finds every cell generated.
            if (firstLoad && checkDataGrid())//初始化(有数据显示到UI界面才能初始化)
            {
                padInitial();
            }
        }
        /// <summary>
        /// 是否可以添加靶标
        /// </summary>
        /// <returns></returns>
        private bool checkCanAddTarget()
        {
            // Example: with rows (A,tube1), (A,tube2) and (B,tube1), the count is 2, and a new
            // target is allowed while that stays below MaxTargetDisplayCount.
            return getTargetCount() < MaxMinValueConsts.MaxTargetDisplayCount;
        }
        /// <summary>
        /// 获取靶标个数
        /// </summary>
        /// <returns></returns>
        private int getTargetCount()
        {
            // Collects distinct Detector objects by Contains, so several assay rows of one target
            // count once; the list must already be built.
            List<Detector> detectors = new List<Detector>();
            foreach (DetectorDisplayViewModels vm in _detectorSourceList)
            {
                if (!detectors.Contains(vm.Detector))
                {
                    detectors.Add(vm.Detector);
                }
            }
            return detectors.Count;
        }
        /// <summary>
        /// 删除靶标
        /// </summary>
        private void deleteSelectedTarget()
        {
            // Only an explicit Yes proceeds; No and Cancel both leave the rows unchanged.
            MsgBoxResult res = MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("SureToDelete"));
            if (res != MsgBoxResult.Yes) return;
            // The loop walks a copy of the selection, because each delete changes the bound list
            // and therefore the grid's SelectedItems.
            foreach (DetectorDisplayViewModels dvm in selectedItems())
            {
                _detectorSetupHelper.DeleteTarget(dvm);
            }

            // Reselecting the first remaining row keeps the tube controls tied to a row; with no
            // rows left, a new assay has no target to attach to.
            if (_detectorSourceList.Count > 0)
                DataGrid_Target.SelectedItem = _detectorSourceList.First();
            if (_detectorSourceList.Count == 0)
            {
                btnNewAssay.IsEnabled = false;
            }
            else
            {
                btnNewAssay.IsEnabled = true;
            }
            MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();
        }
        /// <summary>
        /// Copies the grid's current selection into a separate list, so callers can delete rows
        /// while iterating it.
        /// </summary>
        private List<DetectorDisplayViewModels> selectedItems()
        {
            List<DetectorDisplayViewModels> list = new List<DetectorDisplayViewModels>();
            foreach (DetectorDisplayViewModels dvm in DataGrid_Target.SelectedItems)
            {
                list.Add(dvm);
            }
            return list;
        }

        /// <summary>
        /// Returns every row, across all targets, whose TubeName equals the given row's tube.
        /// </summary>
        private List<DetectorDisplayViewModels> getSNPDeleteItems(DetectorDisplayViewModels selectedItem)
        {
            List<DetectorDisplayViewModels> list = new List<DetectorDisplayViewModels>();
            foreach (DetectorDisplayViewModels dvm in DataGrid_Target.ItemsSource)
            {
                if (dvm.TubeName.Equals(selectedItem.TubeName))
                {
                    list.Add(dvm);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns every row of the given row's detector, in grid order, including the row itself.
        /// </summary>
        private List<DetectorDisplayViewModels> getDeleteItems(DetectorDisplayViewModels selectedItem)
        {
            List<DetectorDisplayViewModels> list = new List<DetectorDisplayViewModels>();
            foreach (DetectorDisplayViewModels dvm in DataGrid_Target.ItemsSource)
            {
                if (dvm.Detector.Equals(selectedItem.Detector))
                {
                    list.Add(dvm);
                }
            }
            return list;
        }
        /// <summary>
        /// 删除通道
        /// </summary>
        private void deleteSelectedAssay()
        {
            // In SNP the rows with Index 0 and 1 are the two allele rows of a target and are kept;
            // only extra rows with Index 2 and above are deleted. Content-changed is raised for
            // every selected row.
            MsgBoxResult res = MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("SureToDelete"));
            if (res != MsgBoxResult.Yes) return;
            foreach (DetectorDisplayViewModels dvm in selectedItems())
            {
                if (IsSNP)
                {
                    if (dvm.Index >= 2)
                    {
                        _detectorSetupHelper.DeleteAssay(dvm);
                    }
                    MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();
                }
                else
                {
                    _detectorSetupHelper.DeleteAssay(dvm);
                    MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();
                }
            }

            if (_detectorSourceList.Count > 0)
                DataGrid_Target.SelectedItem = _detectorSourceList.First();
        }
        
        /// <summary>
        /// A plate uses an assay when any well task contains an assay task with the same detector
        /// name, channel index and tube name; the match is by these values, not by object identity.
        /// </summary>
        private bool IsAssayUsed(Assay assay)
        {
            foreach (Well well in _MainPage.BaseDocument.Experiment.Plate.Wells)
            {
                foreach (DetectorTask detTask in well.Tasks)
                {
                    if (detTask.AssayTasks.Any(aa => aa.Assay.Detector.Name == assay.Detector.Name && aa.ChannelIndex == assay.ChannelIndex&&aa.Assay.TubeName==assay.TubeName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A target counts as used as soon as any assay task in any well names its detector,
        /// whatever the channel or tube.
        /// </summary>
        private bool IsTargetUsed(Detector det)
        {
            foreach (Well well in _MainPage.BaseDocument.Experiment.Plate.Wells)
            {
                foreach (DetectorTask detTask in well.Tasks)
                {
                    if (detTask.AssayTasks.Any(aa => aa.Assay.Detector.Name == det.Name))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Every path enables the panel. Only a document that is neither a baseline measurement,
        /// nor running, nor holding results then locks the dye cells of assays already placed on
        /// the plate.
        /// </summary>
        private void ControlTargetPanelEnable(PcrDocument doc)
        {
            if (ExperimentPurpose.IsBaselineMeasurement(doc.Experiment))
            {
                SetTargetPanelEnable(true);
                return;
            }
            if (doc.IsRunning || doc.Experiment.HasResult())
            {

                SetTargetPanelEnable(true);

            }
            else
            {
                SetTargetPanelEnable(true);
                ControlCtrlsWhenTargetUsedInPlate();
            }
        }

        /// <summary>
        /// Sets the toolbar buttons, then the target, dye and remark cells of every row. The local
        /// list of column numbers hides the field of the same name.
        /// </summary>
        private void SetTargetPanelEnable(bool enable)
        {
            btnDelTarget.IsEnabled = enable;
            btnDelAssay.IsEnabled = enable;
            btnNewAssay.IsEnabled = enable;
            btnNewTarget.IsEnabled = enable;
            btnTargetLib.IsEnabled = enable;
            if (_detectorSourceList == null)
            {
                return;
            }
            var columns = new List<int>() { ColIndexTarget, ColIndexDye, ColIndexRemark };//0:靶标名,3:染料,5:备注
            // Rows without a generated container return no cell and are skipped, so only the rows
            // currently built are changed.
            for (int row = 0; row < _detectorSourceList.Count; row++)
            {
                foreach (int col in columns)
                {
                    EnableDataGridCell(row, col, enable);
                }
            }
        }

        private void EnableDataGridCell(int row, int col, bool enable)
        {
            var cell = DataGridHelper.GetCell(DataGrid_Target, row, col);
            if (cell != null)
                cell.IsEnabled = enable;
        }

        /// <summary>
        /// Example: when row 2's assay appears in a well task, its dye cell is disabled, while rows
        /// not on the plate keep an editable dye.
        /// </summary>
        private void ControlCtrlsWhenTargetUsedInPlate()
        {
            if (_detectorSourceList == null)
            {
                return;
            }
            for (int row = 0; row < _detectorSourceList.Count; row++)
            {
                DetectorDisplayViewModels ddvm = _detectorSourceList[row];
                EnableDataGridCell(row, ColIndexDye, !IsAssayUsed(ddvm.Assay));
            }
        }

        /// <summary>
        /// 添加靶标
        /// </summary>
        /// <returns>添加的DetectorDisplayViewModels集合</returns>
        private List<DetectorDisplayViewModels> addTarget()
        {
            // SNP targets take their own path, which also labels the two allele rows; firstLoad
            // makes the next CanExecute query push those labels into the cells.
            if (IsSNP)
            {
                firstLoad = true;
                return addSNPTarget();
            }

            Experiment exper = MainPage.BaseDocument.Experiment;
            DetectorDisplayViewModels item = DataGrid_Target.SelectedItem as DetectorDisplayViewModels;

            // The helper decides how many rows a new target gets; with none added, the new-assay
            // button is disabled because no target exists to extend.
            List<DetectorDisplayViewModels> addVMs = _detectorSetupHelper.AddTarget(exper);
            if (addVMs.Count > 0)
            {
                DataGrid_Target.ScrollIntoView(addVMs[0]);
                btnNewAssay.IsEnabled = true;
            }
            else
            {
                btnNewAssay.IsEnabled = false;
            }
            return addVMs;
        }

        /// <summary>
        /// The current rows are passed to the helper as a plain list. HRM and Relative add a whole
        /// new target row through AddRelativeOrHrmTarget, and the other types add an assay to the
        /// selected row's target; either result can be null.
        /// </summary>
        private DetectorDisplayViewModels addAssay()
        {
            List<DetectorDisplayViewModels> ddvms = new List<DetectorDisplayViewModels>();
            DetectorDisplayViewModels item = DataGrid_Target.SelectedItem as DetectorDisplayViewModels;
            foreach (DetectorDisplayViewModels dvm in DataGrid_Target.ItemsSource)
            {
                ddvms.Add(dvm);
            }
            if (IsRelative || IsHRM)
            {
                DetectorDisplayViewModels newViewModel = _detectorSetupHelper.AddRelativeOrHrmTarget(MainPage.BaseDocument.Experiment, ddvms)[0];
                if (newViewModel != null)
                {
                    DataGrid_Target.ScrollIntoView(newViewModel);
                }
                return newViewModel;
            }
            else
            {
                DetectorDisplayViewModels newViewModel = _detectorSetupHelper.AddAssay(MainPage.BaseDocument.Experiment, item, ddvms, true, IsSNP);
                if (newViewModel != null)
                {
                    DataGrid_Target.ScrollIntoView(newViewModel);
                }
                return newViewModel;
            }
        }

        /// <summary>
        /// 得到所有探针的染料
        /// </summary>
        /// <returns>所有探针的染料</returns>
        public IList<DyeModel> GetAllDye2()
        {
            List<DyeModel> dyes = new List<DyeModel>();
            if (MainPage != null)
            {
                foreach (Dye dye in MainPage.BaseDocument.Experiment.Dye_Collection)
                {
                    dyes.Add(new DyeModel(dye));
                }
            }

            return dyes;
        }

        /// <summary>
        /// The experiment's complete dye collection. It is the default source of every dye combo
        /// box, and padInitial looks up dye positions in it.
        /// </summary>
        public IEnumerable<Dye> AllDyes
        {
            get
            {
                return MainPage.BaseDocument.Experiment.Dye_Collection;
            }
        }

        /// <summary>
        /// Collects the channels that the row's target already uses in the row's tube and looks for
        /// any experiment dye on another channel. Example: tube uses channels 1 and 2, dyes exist
        /// on 1, 2 and 3, so the result is true.
        /// </summary>
        private bool nextVaildChannel(DetectorDisplayViewModels models)
        {

            var usedAssays = models.Detector.Assays.Where(x => x.TubeName == models.TubeName).ToList();
            byte[] usedChannels = usedAssays.Select(x => x.Dye.Channel).Distinct().ToArray();
            Dye validDye = MainPage.BaseDocument.Experiment.Dye_Collection.Where(x => Array.IndexOf(usedChannels, x.Channel) < 0).FirstOrDefault();
            if (validDye == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Relative experiments keep the full dye list. In the other types the list is narrowed,
        /// just before it opens, to the dyes the row may still take.
        /// </summary>
        private void dyeComboBox_DropDownOpened(object sender, EventArgs e)
        {
            if (MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.Relative)
            {
                return;
            }
            ComboBox cBox = (ComboBox)sender;
            DataGridRow row = TreeHelper.FindVisualAncestor<DataGridRow>(cBox);
            cBox.ItemsSource = createDyeItemsSource((DetectorDisplayViewModels)row.Item);
        }

        /// <summary>
        /// Restoring the full list on close keeps the combo's item positions equal to AllDyes,
        /// which padInitial relies on when it sets SelectedIndex from an AllDyes index.
        /// </summary>
        private void dyeComboBox_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cBox = (ComboBox)sender;
            if (cBox.ItemsSource != AllDyes)
            {
                cBox.ItemsSource = AllDyes;
            }
        }

        /// <summary>
        /// Offers the row's own dye plus every dye whose channel is free in the row's target and
        /// tube, leaving out the reference dye's channel. Example: dyes on channels 1 to 4, row on
        /// 1, a sibling on 2, reference on 4, so dyes on 1 and 3 are offered.
        /// </summary>
        private IEnumerable<Dye> createDyeItemsSource(DetectorDisplayViewModels ddvm)
        {
            List<Dye> dyes = new List<Dye>();
            var usedAssays = ddvm.Detector.Assays.Where(x => x.TubeName == ddvm.TubeName).ToList();
            byte selectedChannel = ddvm.Assay.Dye.Channel;
            IEnumerable<byte> usedChannels = usedAssays.Select(a => a.Dye.Channel);
            // With no reference dye the channel stays 0, so only a dye on channel 0 would be
            // skipped. cmbRefDye must already have a selected value, which This_Loaded sets.
            byte refDyeChannel = 0;
            if (!cmbRefDye.SelectedValue.Equals("None"))
            {
                refDyeChannel = MainPage.BaseDocument.Experiment.Dye_Collection.GetChannelByDye((string)cmbRefDye.SelectedValue);
            }
            foreach (Dye dye in MainPage.BaseDocument.Experiment.Dye_Collection)
            {
                if (dye.Channel == refDyeChannel) continue;
                if (dye.Channel == selectedChannel)
                {
                    dyes.Add(dye);
                }
                else if (!usedChannels.Contains(dye.Channel))
                {
                    dyes.Add(dye);
                }
            }
            return dyes;
        }

        private void openLibWindow()
        {
            // The library dialog is modal and open for selection. Nothing changes unless it
            // returns true.
            TargetLibrary_W tlw = new TargetLibrary_W("project");
            TargetLibraryEditor editor
				= new TargetLibraryEditor(MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType, PlateType.Pt48);
            tlw.TargetLibraryEditor = editor;
            tlw.IsSelectAble = true;
            bool? bRes = tlw.ShowDialog();
            if (bRes == true)
            {
                firstLoad = true;
                List<Detector> selectedTarget = tlw.SelectedDetectors;
                // If any chosen detector shares a name with an existing target, the whole batch is
                // refused, not just the clashing entries.
                if (_detectorSetupHelper.DetectorViewModels.Any(d => selectedTarget.Any(st=>d.TargetName == st.Name)))
                {
                    MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Message.CannotAddTarget"));
                    return;
                }
                // Stops silently at the target limit. Example: with one slot left and three
                // chosen, only the first is added. The name check also skips a second chosen
                // detector whose name matches one already added in this loop.
                foreach (Detector item in selectedTarget)
                {
                    if (!checkCanAddTarget())
                    {
                        return;
                    }
                    if (_detectorSetupHelper.DetectorViewModels.Where(d => d.TargetName == item.Name).Count() == 0)
                    {
                        addExistedTarget(item);
                    }
                }
            }
        }
        /// <summary>
        /// SNP imports go through the path that labels allele rows; other types add the library
        /// detector as it is.
        /// </summary>
        private List<DetectorDisplayViewModels> addExistedTarget(Detector det)
        {
            List<DetectorDisplayViewModels> ret = null;
            if (IsSNP)
            {
                ret = addSNPTarget(det);
            }
            else
            {
                ret = _detectorSetupHelper.AddTarget(det);
            }

            return ret;
        }

        /// <summary>
        /// Handed to each row as its assay-name validator: a name already used by any other row, in
        /// any target, is refused with a warning.
        /// </summary>
        private bool checkCanSetAssayName(DetectorDisplayViewModels targetVm, string assayName)
        {
            if (_detectorSourceList.FirstOrDefault(t => t != targetVm && t.AssayName == assayName) != null)
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Message.DuplicatedAssay"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Empty names are refused. Duplicates are checked only against rows with Index 0, the
        /// first row of each target, so the other rows of the edited target, which share its name,
        /// do not count as clashes.
        /// </summary>
        private bool checkCanSetTargetName(DetectorDisplayViewModels targetVm, string targetName)
        {
            if (string.IsNullOrEmpty(targetName))
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Message.DetecotrNameCannotBeEmpty"));
                return false;
            }
            if (_detectorSourceList.FirstOrDefault(t => t != targetVm && t.Index == 0 && t.TargetName == targetName) != null)
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Message.DuplicatedDetectorName"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works like the target-name check, but compares only rows with IndexTube 0 and refuses
        /// empty or duplicated tube names.
        /// </summary>
        private bool checkCanSetTubeName(DetectorDisplayViewModels targetVm, string tubeName)
        {
            if (string.IsNullOrEmpty(tubeName))
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Message.TubeNameCannotBeEmpty"));
                return false;
            }
            if (_detectorSourceList.FirstOrDefault(t => t != targetVm && t.IndexTube == 0 && t.TubeName == tubeName) != null)
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Message.DuplicatedTubeName"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// HRM and Relative have no target or tube editing on this page, so target buttons, tube
        /// count and arrangement controls are collapsed there. The assay buttons are left as they
        /// are in that branch.
        /// </summary>
        private void hiddenAddDelAssays()
        {
            if (ExperimentType == ExperimentType.Relative || ExperimentType == ExperimentType.HRM)
            {
                btnNewTarget.Visibility = System.Windows.Visibility.Collapsed;
                btnDelTarget.Visibility = System.Windows.Visibility.Collapsed;
                txtBlockTargetName.Visibility = System.Windows.Visibility.Collapsed;
                txtTubeNum.Visibility = System.Windows.Visibility.Collapsed;
                rdVertical.Visibility = System.Windows.Visibility.Collapsed;
                rdHorizontal.Visibility = System.Windows.Visibility.Collapsed;

            }
            else
            {
                btnNewTarget.Visibility = System.Windows.Visibility.Visible;
                btnDelTarget.Visibility = System.Windows.Visibility.Visible;
                btnNewAssay.Visibility = System.Windows.Visibility.Visible;
                btnDelAssay.Visibility = System.Windows.Visibility.Visible;
                txtBlockTargetName.Visibility = System.Windows.Visibility.Visible;
                txtTubeNum.Visibility = System.Windows.Visibility.Visible;
                rdVertical.Visibility = System.Windows.Visibility.Visible;
                rdHorizontal.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Only SNP rows need labels and tube names filled in before the list is bound.
        /// </summary>
        private void InitTargetSourceList(ObservableCollection<DetectorDisplayViewModels> sourceList)
        {
            if (IsSNP)
            {
                InitSnpTargetSourceList(sourceList);
            }
        }

        /// <summary>
        /// Runs each time the page loads; MainPage must already be set.
        /// </summary>
        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            ControlTargetPanelEnable(MainPage.BaseDocument);
            // Calibration purposes fix their targets, so the type picker, target buttons and
            // arrangement options are hidden, while the assay buttons stay enabled.
            if (MainPage.BaseDocument.Experiment.Experiment_Property.Purpose == ExperimentPurpose.CrosstalkCorrectionParameterMeasurement ||
                MainPage.BaseDocument.Experiment.Experiment_Property.Purpose == ExperimentPurpose.CrosstalkGainParameterMeasurement ||
                MainPage.BaseDocument.Experiment.Experiment_Property.Purpose == ExperimentPurpose.BaselineMeasurement ||
                MainPage.BaseDocument.Experiment.Experiment_Property.Purpose == ExperimentPurpose.ReferenceGainMeasurement ||
                MainPage.BaseDocument.Experiment.Experiment_Property.Purpose == ExperimentPurpose.ProportionMeasurement)
            {
                txbExper.Visibility = System.Windows.Visibility.Hidden;
                cmbExper.Visibility = System.Windows.Visibility.Hidden;
				btnNewTarget.Visibility = System.Windows.Visibility.Hidden;
                btnDelTarget.Visibility = System.Windows.Visibility.Hidden;
                btnNewAssay.IsEnabled = true;
                btnDelAssay.IsEnabled = true;
                rdHorizontal.Visibility = System.Windows.Visibility.Hidden;
                rdVertical.Visibility = System.Windows.Visibility.Hidden;
                txtHorizontal.Visibility = System.Windows.Visibility.Hidden;
                txtVertical.Visibility = System.Windows.Visibility.Hidden;
            }
            // Once a document is running, has results, or has been saved to a file, the type can
            // no longer change: the picker is replaced by a text naming the current type.
            if (MainPage.BaseDocument.IsRunning || MainPage.BaseDocument.Experiment.HasResult() || MainPage.BaseDocument.Experiment.FileName != null)
            {
                cmbExper.Visibility = Visibility.Collapsed;
                ExperTypeName.Visibility = Visibility.Visible;
                if (IsAbsolute)
                {
                    ExperTypeName.Text = I18nHelper.GetMessage("HomePage.FileNew.Absolute");
                }
                else if (IsRelative)
                {
                    ExperTypeName.Text = I18nHelper.GetMessage("HomePage.FileNew.Relative");
                }
                else if (IsHRM)
                {
                    ExperTypeName.Text = I18nHelper.GetMessage("HomePage.FileNew.HRM");
                }
                else if (IsSNP)
                {
                    ExperTypeName.Text = I18nHelper.GetMessage("HomePage.FileNew.Snp");
                }
            }

            DetectorDisplayViewModels dvm = DataGrid_Target.SelectedItem as DetectorDisplayViewModels;
            // Without a selected row the arrangement options are hidden, so there is nothing to show.
            if (_detectorSourceList.Count > 0 && dvm != null)
            {
                if (dvm.Detector.TubeArrangement == "Horizontal")
                {
                    rdHorizontal.IsChecked = true;
                }
                else
                {
                    rdVertical.IsChecked = true;
                }
            }

            // Requests a padInitial pass so that the cells show the row values on the next
            // CanExecute query.
            firstLoad = true;
            ExperTypeComboBox_Initialized();

            // A missing or empty stored reference dye is shown as the None entry. Setting the
            // selection also writes it back through CmbRefDye_SelectionChanged.
            string cmbRefValue = MainPage.BaseDocument.Experiment.Experiment_Property.PassiveReferenceDyeName;
            if (cmbRefValue == null || cmbRefValue.Equals("") || cmbRefValue.Equals("None"))
            {
                cmbRefDye.SelectedValue = "None";
            }
            else
            {
                cmbRefDye.SelectedValue = MainPage.BaseDocument.Experiment.Experiment_Property.PassiveReferenceDyeName;
            }
        }

        /// <summary>
        /// True only when every checked column has generated content for every row, which
        /// padInitial needs because it casts each control it finds. HRM and Relative skip the
        /// target and tube columns, which InitializeDataGrid collapses for those types. An empty
        /// row list gives true.
        /// </summary>
        private bool checkDataGrid()
        {
            if (IsHRM || IsRelative)
            {
                for (int i = 2; i < DataGrid_Target.Columns.Count; i++)
                {
                    for (int j = 0; j < _detectorSourceList.Count; j++)
                    {
                        if (DataGrid_Target.Columns[i].GetCellContent(DataGrid_Target.Items[j]) == null)
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < DataGrid_Target.Columns.Count; i++)
                {
                    for (int j = 0; j < _detectorSourceList.Count; j++)
                    {
                        if (DataGrid_Target.Columns[i].GetCellContent(DataGrid_Target.Items[j]) == null)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Pushes view-model values into the template controls of every realized cell. Each control
        /// is written only when it differs, because writes such as the remark text raise
        /// TextChanged, which copies the text back to the box's row.
        /// </summary>
        private void padInitial()
        {
            // Cleared before the work starts, so an exception, which the catch only logs, does not
            // make every later CanExecute query retry the pass.
            firstLoad = false;
            try
            {
                for (int i = 0; i < this.DataGrid_Target.Columns.Count; i++)
                {
                    DataGridColumn dgc = DataGrid_Target.Columns[i];
                    for (int j = 0; j < _detectorSourceList.Count; j++)
                    {

                        if (i == ColIndexAllele)
                        {
                            TextBox txtAssayName = (TextBox)DataGridHelper.FindName(DataGrid_Target, i, j, "txtAssayName");
							if (txtAssayName.Text != _detectorSourceList[j].AssayName)
							{
								txtAssayName.Text = _detectorSourceList[j].AssayName;
							}
                            // SNP allele names come from the helper and labels, so the allele box
                            // is read-only there and editable in other types.
                            if (IsSNP)
                            {
                                txtAssayName.IsReadOnly = true;
                            }
                            else
                            {
                                txtAssayName.IsReadOnly = false;
                            }
                        }
                        if (i == ColIndexDye)
                        {

                            ComboBox cmbDye
                                = (ComboBox)DataGridHelper.FindName(DataGrid_Target, i, j, "cmbDye");
							// Setting SelectedIndex from the dye's position in AllDyes raises
							// cmbDye_SelectionChanged, which writes the same dye name back to that
							// row.
							if (cmbDye.Text != _detectorSourceList[j].DyeName)
							{
                                cmbDye.Text = _detectorSourceList[j].DyeName;
								cmbDye.SelectedIndex = AllDyes.ToList().IndexOf(_detectorSourceList[j].Assay.Dye);
							}
						}
                        if (i == ColIndexColor)
                        {
                            MyColorConverter mcc = new MyColorConverter();

                            Button btn = (Button)DataGridHelper.FindNameCustom(DataGrid_Target, i, j, "btnColor");
                            // A button with no background yet, or with a different colour, gets a
                            // new brush; an existing background is expected to be a
                            // SolidColorBrush.
                            if (btn.Background == null || ((SolidColorBrush)btn.Background).Color != _detectorSourceList[j].Color)
                            {
                                btn.Background = new SolidColorBrush(_detectorSourceList[j].Color);
                            }
						}
                        if (i == ColIndexRemark)
                        {
                            TextBox txtBeizhu
                                = (TextBox)DataGridHelper.FindName(DataGrid_Target,
                                                         i, j, "txtBeizhu");
							if (txtBeizhu.Text != _detectorSourceList[j].Remark)
							{
								txtBeizhu.Text = _detectorSourceList[j].Remark;
							}
                        }
                        // Target and tube boxes are filled only for Absolute and SNP; the other
                        // types collapse those columns.
                        if (IsAbsolute || IsSNP)
                        {
                            if (i == ColIndexTarget)
                            {
                                TextBox txtTargetName
                                   = (TextBox)DataGridHelper.FindName(DataGrid_Target,
                                                            i, j, "txtTargetName");
								// The Visible flags hide the repeated name on a target's follow-on
								// rows. Visibility is only changed when the text is rewritten, so
								// a box whose text already matches keeps its current visibility.
								if (txtTargetName.Text != _detectorSourceList[j].TargetName)
								{
                                    txtTargetName.Text = _detectorSourceList[j].TargetName;
                                    if (!_detectorSourceList[j].Visible)
                                    {
                                        txtTargetName.Visibility = Visibility.Hidden;
                                    }
                                }
                            }
                            if (i == ColIndexTube)
                            {
                                TextBox txtTubeName
                               = (TextBox)DataGridHelper.FindName(DataGrid_Target,
                                                        i, j, "txtTubeName");
                                if (txtTubeName.Text != _detectorSourceList[j].TubeName)
                                {
                                    txtTubeName.Text = _detectorSourceList[j].TubeName;
                                    if (!_detectorSourceList[j].VisibleTube)
                                    {
                                        txtTubeName.Visibility = Visibility.Hidden;
                                    }

                                }
                            }


                        }


                    }
                }
            }
            catch (Exception e)
            {
                AppHelper.Logger.Error(e);
            }
        }

        private void BaseDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Starting or stopping a run re-applies the panel enabling, including the dye-cell
            // lock for assays on the plate.
            if (e.PropertyName == "IsRunning")
            {
                PcrDocument pd = sender as PcrDocument;
                ControlTargetPanelEnable(pd);
            }
        }
        private void InitializeDataGrid()
        {
            // Columns may have been hidden by an earlier experiment type, so all saved columns are
            // re-added and made visible before the per-type hiding below.
            DataGrid_Target.Columns.Clear();
            foreach (DataGridColumn dc in columns)
            {
                dc.Visibility = Visibility.Visible;
                DataGrid_Target.Columns.Add(dc);
            }
            // HRM and Relative hide the target and tube columns. Absolute hides the assay buttons,
            // and SNP sets up its allele column.
            if (IsRelative || IsHRM)
            {
                DataGrid_Target.Columns[ColIndexTarget].Visibility = Visibility.Collapsed;
                DataGrid_Target.Columns[ColIndexTube].Visibility = Visibility.Collapsed;
            }
            else if (IsAbsolute)
            {
                btnNewAssay.Visibility = Visibility.Collapsed;
                btnDelAssay.Visibility = Visibility.Collapsed;
            }
            else if (IsSNP)
            {
                InitSNP();
            }
        }

        private void initBaseInfoViewModel(BaseInfoViewModel bivm)
        {
            if (bivm != null)
            {
                // Removing the handler before adding it keeps a single subscription when the same
                // view model is initialised again, as after a setup import.
                bivm.PropertyChanged -= bivm_PropertyChanged;
                bivm.PropertyChanged += new PropertyChangedEventHandler(bivm_PropertyChanged);
                _detectorsEdit = bivm.Detectors;
                _detectorSetupHelper = new DetectorSetupHelper(bivm.Detectors);
                // A new helper and row list replace the old ones. SNP fix-ups run before the list
                // is bound, so the grid never shows the unlabelled rows.
                _detectorSourceList = _detectorSetupHelper.GetDataSource();
                InitTargetSourceList(_detectorSourceList);
                _detectorSourceList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(detectorSourceList_CollectionChanged);
                DataGrid_Target.ItemsSource = _detectorSourceList;
                // Rows that exist at load get validators, the rename delegates and the property
                // handler. Rows added later get theirs from the collection-changed handler and the
                // add commands.
                foreach (DetectorDisplayViewModels ddvm in _detectorSourceList)
                {

                    ddvm.CheckCanSetTargetName = checkCanSetTargetName;
                    ddvm.CheckCanSetAssayName = checkCanSetAssayName;
                    ddvm.CheckCanSetTubeName = checkCanSetTubeName;
                    ddvm.PropertyChanged += DetectorDisplayViewModel_PropertyChanged;
                    ddvm.UpdateDetectorName = UpdateDetectorName;
                    ddvm.UpdateAssayInfo = UpdateAssayInfo;
                }

                if (_detectorSourceList.Count > 0)
                    DataGrid_Target.SelectedItem = _detectorSourceList[0];
            }
        }

        private bool IsOnSetupOptionsImported = false;
        /// <summary>
        /// An import of setup options replaces the detectors, so the whole row list is rebuilt from
        /// the view model.
        /// </summary>
        private void bivm_OnSetupOptionsImported(object sender, EventArgs e)
        {
            IsOnSetupOptionsImported = true;
            initDataSource();
        }
        /// <summary>
        /// Needs the row list built first, because the cell enabling walks _detectorSourceList.
        /// </summary>
        private void initOther()
        {
            SetTargetPanelEnable(MainPage.BaseDocument.IsDocumentEditAble);
            ControlTargetPanelEnable(MainPage.BaseDocument);
            hiddenAddDelAssays();
        }
        /// <summary>
        /// The order matters: the data source must exist before initOther enables cells and sets
        /// button visibility.
        /// </summary>
        private void initDataSource()
        {
            ExperimentViewModel evm = MainPage.BaseDocument.ExperimentViewModel;
            initBaseInfoViewModel(evm.BaseInfoViewModel);
            initOther();
        }
        private IPcrMainPage _MainPage;
        /// <summary>
        /// Assigning a non-null page wires the page to its document. The grid columns are set up
        /// first, because they depend on the experiment type, then the rows are built, and finally
        /// the reference dye list is filled. A null value leaves the page unwired.
        /// </summary>
        public IPcrMainPage MainPage
        {
            get
            {
                return _MainPage;
            }
            set
            {
                _MainPage = value;
                if (_MainPage == null)
                    return;
                _MainPage.BaseDocument.ExperimentViewModel.BaseInfoViewModel.OnSetupOptionsImported += bivm_OnSetupOptionsImported;
                _MainPage.BaseDocument.PropertyChanged += BaseDocument_PropertyChanged;

                InitializeDataGrid();
                initDataSource();
                RefDyeComboBox_Initialized();
            }
        }

        public object Data_Context
        {
            get => this.DataContext;
            set => this.DataContext = value;
        }

        /// <summary>
        /// Rows added later get the same validators and property handler as the initial rows. Rows
        /// leaving the list, in any change that reports OldItems, are detached so they no longer
        /// call back into the page.
        /// </summary>
        private void detectorSourceList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (DetectorDisplayViewModels ddvm in e.NewItems)
                {
                    ddvm.PropertyChanged += DetectorDisplayViewModel_PropertyChanged;
                    ddvm.CheckCanSetTargetName = checkCanSetTargetName;
                    ddvm.CheckCanSetAssayName = checkCanSetAssayName;
                    ddvm.CheckCanSetTubeName = checkCanSetTubeName;
                }
            }
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (DetectorDisplayViewModels ddvm in e.OldItems)
                {
                    ddvm.PropertyChanged -= DetectorDisplayViewModel_PropertyChanged;
                    ddvm.CheckCanSetTargetName = null;
                    ddvm.CheckCanSetAssayName = null;
                    ddvm.CheckCanSetTubeName = null;
                }
            }
        }

        /// <summary>
        /// Only an experiment-name change matters here: the main window title is reset and the
        /// document title takes the new name.
        /// </summary>
        private void bivm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ExperimentName")
            {
                BaseInfoViewModel viewModel
                    = (BaseInfoViewModel)sender;

                (Application.Current.MainWindow as MainWindow).ResetWindowTitle();
                MainPage.BaseDocument.Title = viewModel.ExperimentName;
            }

        }

        /// <summary>
        /// When the first row (Index 0) of a target is renamed, every other row of the same
        /// DetectorViewModel is sent FireTargetNameChangedEvent. A rename made on a later row
        /// notifies no one.
        /// </summary>
        private void DetectorDisplayViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DetectorDisplayViewModels vm = sender as DetectorDisplayViewModels;
            if (e.PropertyName == "TargetName")
            {
                foreach ( DetectorDisplayViewModels ddvm in _detectorSourceList)
                {
                    if (ddvm != vm && ddvm.DetectorViewModel == vm.DetectorViewModel && vm.Index == 0)
                    {
                        ddvm.FireTargetNameChangedEvent();
                    }
                }
            }
        }
        #region "IPcrSubPage 成员"

        public void PageNavigated()
        {
        }

        /// <summary>
        /// Navigation is never blocked. If results exist and analysis settings changed, the change
        /// is announced first, then any open cell edit is committed so it reaches its row before
        /// content-changed is raised.
        /// </summary>
        public bool RequireNavigateOut()
        {
            if (MainPage.BaseDocument.Experiment.HasResult() && MainPage.BaseDocument.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
            {
                MainPage.BaseDocument.ExperimentViewModel.AnalysisSettingInfoModel.FireSettingChanged();
            }
            DataGrid_Target.CommitEdit();

            MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();

            return true;
        }

        public bool RequireNavigateIn()
        {
			return true;
		}

        #endregion

        private void dyeComboBox_Initialized(object sender, System.EventArgs e)
        {
            ((ComboBox)sender).ItemsSource = AllDyes;
        }

        /// <summary>
        /// The type list is built once. Medical builds offer only Absolute and SNP. The handler is
        /// removed and added again so that repeated calls, from each load and from a refused
        /// switch, keep one subscription.
        /// </summary>
        private void ExperTypeComboBox_Initialized()
        {
            if (ExperTypeList == null)
            {
                ExperTypeList = new List<KeyValuePair<ExperimentType, string>>();
                ExperTypeList.Add(new KeyValuePair<ExperimentType, string>(ExperimentType.Absolute, I18nHelper.GetMessage("HomePage.FileNew.Absolute")));
                if (!AppHelper.IsMedical)
                {
                    ExperTypeList.Add(new KeyValuePair<ExperimentType, string>(ExperimentType.Relative, I18nHelper.GetMessage("HomePage.FileNew.Relative")));
                    ExperTypeList.Add(new KeyValuePair<ExperimentType, string>(ExperimentType.HRM, I18nHelper.GetMessage("HomePage.FileNew.HRM")));
                }
                ExperTypeList.Add(new KeyValuePair<ExperimentType, string>(ExperimentType.Snp, I18nHelper.GetMessage("HomePage.FileNew.Snp")));
                cmbExper.ItemsSource = ExperTypeList;
            }

            // On the first call the handler is not yet attached, so this selection raises nothing.
            // On a refused switch it re-enters the handler with the current type, which returns at
            // once.
            cmbExper.SelectedValue = MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType;
            cmbExper.SelectionChanged -= cmbExper_SelectionChanged;
            cmbExper.SelectionChanged += cmbExper_SelectionChanged;
        }

        private List<KeyValuePair<ExperimentType, string>> ExperTypeList = null;

        /// <summary>
        /// Switching type replaces the document: a fresh experiment of the chosen type is created,
        /// keeping only name, user and comment.
        /// </summary>
        private void cmbExper_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            ExperimentType experType = (ExperimentType)cmbExper.SelectedValue;
            ExperimentViewModel oldVM = MainPage.BaseDocument.ExperimentViewModel;
            if (experType == MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType) return;
            // Unsaved changes need a Yes. Any other answer puts the picker back on the current
            // type.
            if (oldVM.PartHasChanged())
            {
                if (MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("SetupView.Message.CutExperimentPrompt")) != MsgBoxResult.Yes)
                {
                    ExperTypeComboBox_Initialized();
                    return;
                }
            }
            Experiment newExper = UIServiceDataProvider.GetNewExperiment(experType, AppCommon.PlateType);
            ExperimentViewModel viewmodel = new ExperimentViewModel(newExper);
            viewmodel.BaseInfoViewModel.ExperimentName = oldVM.BaseInfoViewModel.ExperimentName;
            viewmodel.BaseInfoViewModel.UserName = oldVM.BaseInfoViewModel.UserName;
            viewmodel.BaseInfoViewModel.Comment = oldVM.BaseInfoViewModel.Comment;
            MainPage.BaseDocument = DocumentCreator.CreateDocument(viewmodel);
            MainPage.BaseDocument.Id = viewmodel.BaseInfoViewModel.ExperimentName;
            MainPage.BaseDocument.Title = viewmodel.BaseInfoViewModel.ExperimentName;
            PcrDocumentInitializer.Initialize(MainPage.BaseDocument);

            PcrDocument prevPage = AppCommon.PcrDocuments.Current;
            // The new document is inserted just after the selected one, the current one is
            // replaced, then the old one is removed. Example: old at index 2, new inserted at 3,
            // old removed, so the new one ends up at 2.
            int index = AppCommon.PcrDocuments.Select((s, i) => new { value = s.IsSelected, index = i }).Where(x => x.value).First().index;
            AppCommon.PcrDocuments.InsertPcrDocument(MainPage.BaseDocument, index + 1);

            AppCommon.PcrDocuments.Current = MainPage.BaseDocument;
            AppCommon.PcrDocuments.Current.ExperimentViewModel.UpdateView();
            AppCommon.PcrDocuments.RemoveDocument(prevPage);
        }
        /// <summary>
        /// Stores the arrangement on the experiment detector equal to the selected row's detector.
        /// Without a selection nothing changes.
        /// </summary>
        private void Horizontal_Checked(object sender, EventArgs e)
        {
            if (DataGrid_Target.SelectedItem == null)
            {
                return;
            }
            string arrange = "Horizontal";
            DetectorDisplayViewModels selectedDetector = (DetectorDisplayViewModels)DataGrid_Target.SelectedItem;
            foreach (Detector det in MainPage.BaseDocument.ExperimentViewModel.Experiment.Detector_Collection)
            {
                if (det.Equals(selectedDetector.Detector))
                {
                    det.TubeArrangement = arrange;
                }
            }
        }
        /// <summary>
        /// Stores the vertical arrangement in the same way as Horizontal_Checked.
        /// </summary>
        private void Vertical_Checked(object sender, EventArgs e)
        {
			if (DataGrid_Target.SelectedItem == null)
			{
				return;
			}
			string arrange = "Vertical";
			DetectorDisplayViewModels selectedDetector = (DetectorDisplayViewModels)DataGrid_Target.SelectedItem;
			foreach (Detector det in MainPage.BaseDocument.ExperimentViewModel.Experiment.Detector_Collection)
			{
				if (det.Equals(selectedDetector.Detector))
				{
					det.TubeArrangement = arrange;
				}
			}
        }

        /// <summary>
        /// In SNP the two allele rows, Index 0 and 1, cannot be deleted; only the extra rows can.
        /// </summary>
        private void cells_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DetectorDisplayViewModels target = (DataGrid_Target.SelectedItem as DetectorDisplayViewModels);
            if (IsSNP && target != null)
            {
                if (target.Index == 0 || target.Index == 1)
                {
                    btnDelAssay.IsEnabled = false;
                }
                else
                {
                    btnDelAssay.IsEnabled = true;
                }

            }

            // With no row selected the arrangement options are hidden and the tube count shows 1.
            if (target == null)
            {
                rdHorizontal.Visibility = Visibility.Hidden;
                rdVertical.Visibility = Visibility.Hidden;
                txtHorizontal.Visibility = Visibility.Hidden;
                txtVertical.Visibility = Visibility.Hidden;
                txtTubeNum.Text = "1";
                return;
            }
            int count = target.Detector.TubeCount;

            txtTubeNum.Text = count.ToString();
            // Arrangement only matters for two or more tubes. With one tube the options are
            // hidden, otherwise they show the detector's stored arrangement.
            if (count < 2)
            {
                rdHorizontal.Visibility = Visibility.Hidden;
                rdVertical.Visibility = Visibility.Hidden;
                txtHorizontal.Visibility = Visibility.Hidden;
                txtVertical.Visibility = Visibility.Hidden;
            }
            else
            {
                rdHorizontal.Visibility = Visibility.Visible;
                rdVertical.Visibility = Visibility.Visible;
                txtHorizontal.Visibility = Visibility.Visible;
                txtVertical.Visibility = Visibility.Visible;
                if((target.Detector.TubeArrangement == "Horizontal"))
                {
                    rdHorizontal.IsChecked = true;
                }else
                {
                    rdVertical.IsChecked = true;
                }
            }
        }


        /// <summary>
        /// Returns the rows of the item's target that belong to the tube of its last row in grid
        /// order. The item itself matches, so the list is never empty. Example: tube1 FAM, tube1
        /// VIC, tube2 FAM returns the tube2 row.
        /// </summary>
        private List<DetectorDisplayViewModels> getDeleteTubeItems(DetectorDisplayViewModels item)
        {
            List<DetectorDisplayViewModels> list = new List<DetectorDisplayViewModels>();
            foreach (DetectorDisplayViewModels dvm in DataGrid_Target.ItemsSource)
            {
                if (dvm.Detector.Equals(item.Detector))
                {
                    list.Add(dvm);
                }
            }
            DetectorDisplayViewModels lastItem = list.Last();
            return list.Where(x => x.Assay.TubeName == lastItem.TubeName).ToList();
        }
        /// <summary>
        /// 减管数
        /// </summary>
        private void Decrease_Tube()
        {
            // Exactly one row must be selected, because the tube count belongs to one target.
            if (selectedItems().Count > 1 || selectedItems().Count < 1)
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Target.ChooseOneDetector"));
                return;
            }
            try
            {
                int count = Int32.Parse(txtTubeNum.Text) - 1;
                if (selectedItems().Count > 1 || selectedItems().Count < 1)
                {
                    MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Target.ChooseOneDetector"));
                    return;
                }

                // A result of 0 means only one tube is left, so the count text is reset to 1 and
                // nothing is deleted.
                if (count == 0 || count > 10)
                {
                    this.txtTubeNum.Text = "1";
                    return;
                }
                if (selectedItems().Count == 1)
                {
                    List<DetectorDisplayViewModels> items = getDeleteItems(selectedItems().First());
                    List<DetectorDisplayViewModels> tubeItems = getDeleteTubeItems(selectedItems().First());

                    // Only rows of the last tube that no well uses are deleted, and the count text
                    // changes only when a row is removed.
                    foreach (DetectorDisplayViewModels item in tubeItems)
                    {
                        if (!IsAssayUsed(item.Assay))
                        {

                            _detectorSetupHelper.DeleteAssay(item); 
                            MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();

                            this.txtTubeNum.Text = count.ToString();
                        }
                        
                    }
                    // The row list was captured before the deletes, so this index points at the
                    // last row before the removed tube. Example: 3 rows, 1 removed, index 1.
                    DataGrid_Target.SelectedItem = items[items.Count - 1 - tubeItems.Count];
                }


            }
            catch (FormatException)
            { }
        }
        /// <summary>
        /// 添加管数
        /// </summary>
        private void Add_Tube()
        {
            try
            {
                if (selectedItems().Count > 1 || selectedItems().Count < 1)
                {
                    MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.Target.ChooseOneDetector"));
                    return;
                }
                // At most 10 tubes: when the shown count is 10, the result of 11 adds nothing.
                int count = Int32.Parse(txtTubeNum.Text) + 1;
                if (count == 0 || count > 10)
                {
                    return;
                }
                if (!(this.DataGrid_Target.SelectedItem is DetectorDisplayViewModels))
                {
                    return;
                }
                DetectorDisplayViewModels detVm = this.DataGrid_Target.SelectedItem as DetectorDisplayViewModels;
                int tempIndex = 0;
                string tubeName = "";
                // Picks the smallest positive number whose localized tube name no assay of the
                // target uses yet. Example: names ending in 1 and 3 exist, so the new name ends in
                // 2.
                while ((++tempIndex) > 0)
                {
                    tubeName = I18nHelper.GetMessage("SetupView.Target.TubeName") + tempIndex.ToString();
                    if (!detVm.Detector.Assays.Any(x=>x.TubeName == tubeName))
                    {
                        break;
                    }
                }
                // Absolute adds one assay row. SNP adds the two allele rows to the new tube, with
                // indices 1 and 2. Other types only update the count text.
                if (IsAbsolute)
                {
                    DetectorDisplayViewModels viewmodel = addTube(tubeName, IsSNP, 0);
                    this.DataGrid_Target.ScrollIntoView(viewmodel);
                    this.DataGrid_Target.SelectedItem = viewmodel;
                    MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();
                }
                else if (IsSNP)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        addSnpTube(tubeName, i);
                    }
                }
                this.txtTubeNum.Text = count.ToString();
            }
            catch (Exception e)
            {
                AppHelper.Logger.Error(e);
            }
        }

        /// <summary>
        /// Shifts the allele index by one before passing it on, selects each new row, scrolls to
        /// the second one, and requests a padInitial pass.
        /// </summary>
        private void addSnpTube(string tubeName, int index)
        {
            DetectorDisplayViewModels viewmodel = addTube(tubeName, IsSNP, index + 1);
            MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();
            this.DataGrid_Target.SelectedItem = viewmodel;
            if (index == 1)
            {
                this.DataGrid_Target.ScrollIntoView(viewmodel);
            }
            firstLoad = true;
        }
        /// <summary>
        /// Creates one assay in the named tube for the selected row's target, passing the current
        /// rows as a plain list.
        /// </summary>
        private DetectorDisplayViewModels addTube(string tubeName, bool isSNP, int i)
        {
            List<DetectorDisplayViewModels> ddvms = new List<DetectorDisplayViewModels>();
            DetectorDisplayViewModels item = DataGrid_Target.SelectedItem as DetectorDisplayViewModels;
            foreach (DetectorDisplayViewModels dvm in DataGrid_Target.ItemsSource)
            {
                ddvms.Add(dvm);
            }
            return _detectorSetupHelper.addTubeAssay(MainPage.BaseDocument.Experiment, tubeName, item, ddvms, true, isSNP, i);
        }

        /// <summary>
        /// Handed to rows as a delegate. It replaces the old detector name in each stored result
        /// collection, then in each analysis setting, so existing results and settings stay linked
        /// to the renamed target.
        /// </summary>
        private void UpdateDetectorName(string oldDetName, string newDetName)
        {
            Experiment exp = MainPage.BaseDocument.ExperimentViewModel.Experiment;
            if (exp.Analysis.Result.MeltResult.AssayResults != null && exp.Analysis.Result.MeltResult.AssayResults.Count > 0)
            {
                foreach (MeltAssayResult maResult in exp.Analysis.Result.MeltResult.AssayResults)
                {
                    if (maResult.DetectorName.Equals(oldDetName))
                    {
                        maResult.DetectorName = newDetName;
                    }
                }
            }
            if (exp.Analysis.Result.SnpResult.WdResults != null && exp.Analysis.Result.SnpResult.WdResults.Count > 0)
            {
                foreach (SnpWdResult maResult in exp.Analysis.Result.SnpResult.WdResults)
                {
                    if (maResult.DetectorName.Equals(oldDetName))
                    {
                        maResult.DetectorName = newDetName;
                    }
                }
            }
            if (exp.Analysis.Result.StandardResults != null && exp.Analysis.Result.StandardResults.Count > 0)
            {
                foreach (StandardCurveResult maResult in exp.Analysis.Result.StandardResults)
                {
                    if (maResult.DetectorName.Equals(oldDetName))
                    {
                        maResult.DetectorName = newDetName;
                    }
                }
            }
            if (exp.Analysis.Result.RqResult.SdResults != null && exp.Analysis.Result.RqResult.SdResults.Count > 0)
            {
                foreach (RqSdResult maResult in exp.Analysis.Result.RqResult.SdResults)
                {
                    if (maResult.DetectorName.Equals(oldDetName))
                    {
                        maResult.DetectorName = newDetName;
                    }
                }
            }
            if (exp.Analysis.Result.HRMResult.AssayResults != null && exp.Analysis.Result.HRMResult.AssayResults.Count > 0)
            {
                foreach (HRMAssayResult maResult in exp.Analysis.Result.HRMResult.AssayResults)
                {
                    if (maResult.DetectorName.Equals(oldDetName))
                    {
                        maResult.DetectorName = newDetName;
                    }
                }
            }


            // Without analysis settings, only the results above are renamed.
            if (MainPage.BaseDocument.ExperimentViewModel.Experiment.Analysis.Setting == null) return;
            if (exp.Analysis.Setting.StdCurveSetting.ImportedSetting.UsedAssays != null && exp.Analysis.Setting.StdCurveSetting.ImportedSetting.UsedAssays.Count > 0)
            {
                foreach (ImportedStdCurveUsedAssay maResult in exp.Analysis.Setting.StdCurveSetting.ImportedSetting.UsedAssays)
                {
                    if (maResult.DetectorName.Equals(oldDetName))
                    {
                        maResult.DetectorName = newDetName;
                    }
                }
            }
            if (exp.Analysis.Setting.SnpSetting.DetectorSettings != null && exp.Analysis.Setting.SnpSetting.DetectorSettings.Count > 0)
            {
                foreach (SnpDetectorAnalysisSetting maResult in exp.Analysis.Setting.SnpSetting.DetectorSettings)
                {
                    if (maResult.DetectorName.Equals(oldDetName))
                    {
                        maResult.DetectorName = newDetName;
                    }
                }
            }
            // Endogenous controls are stored as bare names, so matching entries are overwritten in
            // place by index.
            RqAnalysisSetting rqAnalysissetting = exp.Analysis.Setting.RqSetting;
            if (rqAnalysissetting.EndogenousControlDetectors != null && rqAnalysissetting.EndogenousControlDetectors.Count() > 0)
            {
                for (int i = 0; i < rqAnalysissetting.EndogenousControlDetectors.Count(); i++)
                {
                    if (rqAnalysissetting.EndogenousControlDetectors[i].Equals(oldDetName))
                    {
                        rqAnalysissetting.EndogenousControlDetectors[i] = newDetName;
                    }
                }
            }
            if (exp.Analysis.Setting.MeltSetting.AssaySettings != null && exp.Analysis.Setting.MeltSetting.AssaySettings.Count > 0)
            {
                foreach (MeltAssayAnalysisSetting maResult in exp.Analysis.Setting.MeltSetting.AssaySettings)
                {
                    if (maResult.DetectorName.Equals(oldDetName))
                    {
                        maResult.DetectorName = newDetName;
                    }
                }
            }
            if (exp.Analysis.Setting.CtSetting.AssaySettings != null && exp.Analysis.Setting.CtSetting.AssaySettings.Count > 0)
            {
                foreach (CtAssayAnalysisSetting maResult in exp.Analysis.Setting.CtSetting.AssaySettings)
                {
                    if (maResult.DetectorName.Equals(oldDetName))
                    {
                        maResult.DetectorName = newDetName;
                    }
                }
            }
            if (exp.Analysis.Setting.HRMSetting.HRMAssaySettings != null && exp.Analysis.Setting.HRMSetting.HRMAssaySettings.Count > 0)
            {
                foreach (HRMAssayAnalysisSetting maResult in exp.Analysis.Setting.HRMSetting.HRMAssaySettings)
                {
                    if (maResult.DetectorName.Equals(oldDetName))
                    {
                        maResult.DetectorName = newDetName;
                    }
                }
            }
        }

        /// <summary>
        /// Handed to rows as a delegate. Records that match the old assay by detector name and
        /// channel index get the new channel, and where they store one, the new assay name and
        /// Assay reference.
        /// </summary>
        private void UpdateAssayInfo(Assay oldAssay, Assay newAssay)
        {
            Experiment exp = MainPage.BaseDocument.ExperimentViewModel.Experiment;

            if (exp.Analysis.Result.MeltResult.AssayResults != null && exp.Analysis.Result.MeltResult.AssayResults.Count > 0)
            {
                foreach (MeltAssayResult maResult in exp.Analysis.Result.MeltResult.AssayResults)
                {
                    if (maResult.DetectorName.Equals(oldAssay.Detector.Name) && maResult.ChannelIndex == oldAssay.ChannelIndex)
                    {
                        maResult.ChannelIndex = newAssay.ChannelIndex;
                        // Melt results also store the channel per well result, so those entries
                        // move to the new channel as well.
                        foreach (MeltWcResult wcResult in maResult.WcResults)
                        {
                            if (wcResult.ChannelIndex == oldAssay.ChannelIndex)
                            {
                                wcResult.ChannelIndex = newAssay.ChannelIndex;
                            }
                        }
                    }
                }
            }

            if (exp.Analysis.Result.StandardResults != null && exp.Analysis.Result.StandardResults.Count > 0)
            {
                foreach (StandardCurveResult maResult in exp.Analysis.Result.StandardResults)
                {
                    if (maResult.DetectorName.Equals(oldAssay.Detector.Name) && maResult.ChannelIndex == oldAssay.ChannelIndex)
                    {
                        maResult.ChannelIndex = newAssay.ChannelIndex;
                        maResult.AssayName = newAssay.Name;
                    }
                }
            }

            if (exp.Analysis.Result.HRMResult.AssayResults != null && exp.Analysis.Result.HRMResult.AssayResults.Count > 0)
            {
                foreach (HRMAssayResult maResult in exp.Analysis.Result.HRMResult.AssayResults)
                {
                    if (maResult.DetectorName.Equals(oldAssay.Detector.Name) && maResult.ChannelIndex == oldAssay.ChannelIndex)
                    {
                        maResult.ChannelIndex = newAssay.ChannelIndex;
                    }
                }
            }



            // Without analysis settings, only the results above are updated.
            if (MainPage.BaseDocument.ExperimentViewModel.Experiment.Analysis.Setting == null) return;
            if (exp.Analysis.Setting.StdCurveSetting.ImportedSetting.UsedAssays != null && exp.Analysis.Setting.StdCurveSetting.ImportedSetting.UsedAssays.Count > 0)
            {
                foreach (ImportedStdCurveUsedAssay maResult in exp.Analysis.Setting.StdCurveSetting.ImportedSetting.UsedAssays)
                {
                    if (maResult.DetectorName.Equals(oldAssay.Detector.Name) && maResult.ChannelIndex == oldAssay.ChannelIndex)
                    {
                        maResult.ChannelIndex = newAssay.ChannelIndex;
                        maResult.AssayName = newAssay.Name;
                    }
                }
            }
            if (exp.Analysis.Setting.MeltSetting.AssaySettings != null && exp.Analysis.Setting.MeltSetting.AssaySettings.Count > 0)
            {
                foreach (MeltAssayAnalysisSetting maResult in exp.Analysis.Setting.MeltSetting.AssaySettings)
                {
                    if (maResult.DetectorName.Equals(oldAssay.Detector.Name) && maResult.ChannelIndex == oldAssay.ChannelIndex)
                    {
                        maResult.ChannelIndex = newAssay.ChannelIndex;
                        maResult.AssayName = newAssay.Name;
                        maResult.Assay = newAssay;
                    }
                }
            }
            if (exp.Analysis.Setting.CtSetting.AssaySettings != null && exp.Analysis.Setting.CtSetting.AssaySettings.Count > 0)
            {
                foreach (CtAssayAnalysisSetting maResult in exp.Analysis.Setting.CtSetting.AssaySettings)
                {
                    if (maResult.DetectorName.Equals(oldAssay.Detector.Name) && maResult.ChannelIndex == oldAssay.ChannelIndex)
                    {
                        maResult.ChannelIndex = newAssay.ChannelIndex;
                        maResult.AssayName = newAssay.Name;
                        maResult.Assay = newAssay;
                    }
                }
            }
            if (exp.Analysis.Setting.HRMSetting.HRMAssaySettings != null && exp.Analysis.Setting.HRMSetting.HRMAssaySettings.Count > 0)
            {
                foreach (HRMAssayAnalysisSetting maResult in exp.Analysis.Setting.HRMSetting.HRMAssaySettings)
                {
                    if (maResult.DetectorName.Equals(oldAssay.Detector.Name) && maResult.ChannelIndex == oldAssay.ChannelIndex)
                    {
                        maResult.ChannelIndex = newAssay.ChannelIndex;
                        maResult.AssayName = newAssay.Name;
                        maResult.Assay = newAssay;
                    }
                }
            }
        }
        /// <summary>
        /// Assigning the current index back leaves the selection unchanged.
        /// </summary>
        private void CmbDye_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ((ComboBox)sender).SelectedIndex = ((ComboBox)sender).SelectedIndex;
        }

        /// <summary>
        /// Handling the preview stops the wheel from stepping through dyes while the pointer is
        /// over a dye box.
        /// </summary>
        private void CmbDye_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }
        private void cmbDye_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box's own row takes the dye; padInitial selecting a row's own dye changes
            // nothing. A combo box without an item, as during template setup, is skipped.
            DetectorDisplayViewModels row = ((ComboBox)sender).DataContext as DetectorDisplayViewModels;
            if (row == null || ((ComboBox)sender).SelectedItem == null)
                return;
            row.DyeName = (((ComboBox)sender).SelectedItem as Dye).Name;
        }

        public void Text_ChangedEvent(object sender, TextChangedEventArgs e)
        {
            try
            {
                // TextChanged also fires while padInitial fills cells; the text box's own row takes
                // the text.
                DetectorDisplayViewModels row = ((TextBox)sender).DataContext as DetectorDisplayViewModels;
                if (row == null)
                    return;
                row.Remark = ((TextBox)sender).Text;
                return;
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
            }

        }
        /// <summary>
        /// Only HRM and Relative react. If any row, the selected one included, already has the
        /// typed assay name, the selected row's assay name is set back to its target name; this
        /// acts on the selected row, not on the box's own row.
        /// </summary>
        private void TxtAssayName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsHRM || IsRelative)
            {
                try
                {
                    if (DataGrid_Target.CurrentItem == null || DataGrid_Target.SelectedItem == null)
                        return;
                    string text = ((TextBox)sender).Text;
                    foreach (DetectorDisplayViewModels ddvm in _detectorSourceList)
                    {
                        if (ddvm.AssayName == text)
                        {
                            ((DetectorDisplayViewModels)DataGrid_Target.SelectedItem).AssayName = ((DetectorDisplayViewModels)DataGrid_Target.SelectedItem).TargetName;
                            return;
                        }
                    }
                    return;
                }
                catch (Exception ex)
                {
                    AppHelper.Logger.Error(ex);
                }
            }
        }
        /// <summary>
        /// In HRM and Relative the target column is collapsed, so leaving the assay box copies its
        /// text into the row's target name. Anything the setter throws is logged.
        /// </summary>
        private void TxtAssayName_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((!IsHRM && !IsRelative))
            {
                return;
            }
            TextBox tb = sender as TextBox;
            DetectorDisplayViewModels dvm = tb?.DataContext as DetectorDisplayViewModels;
            if (dvm != null)
            {
                try
                {
                    dvm.TargetName = tb.Text;
                }
                catch (Exception ex)
                {
                    AppHelper.Logger.Error(ex);
                }
            }
        }
        /// <summary>The boxes and buttons of a cell keep the click from the grid, so their row is picked here.</summary>
        private void DataGridRow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = (DataGridRow)sender;
            // Only plain clicks select here. Ctrl and Shift clicks keep the grid's own
            // multi-select.
            if (!row.IsSelected && Keyboard.Modifiers == ModifierKeys.None)
            {
                DataGrid_Target.SelectedItem = row.Item;
            }
        }

        /// <summary>
        /// Moving focus to the grid when the pointer leaves takes it from any cell editor, which
        /// fires LostFocus handlers such as TxtAssayName_LostFocus.
        /// </summary>
        private void DataGrid_Target_MouseLeave(object sender, MouseEventArgs e)
        {
            DataGrid_Target.Focus();
        }

        public bool IsRelative
        {
            get
            {
                return MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.Relative;
            }

        }

        public bool IsSNP
        {
            get
            {
                return MainPage.BaseDocument.Experiment.Experiment_Property.ExperimentType == ExperimentType.Snp;
            }

        }
        /// <summary>
        /// SNP shows the allele column with its own header and widens the grid to fit it. Assay
        /// buttons are collapsed because alleles come in fixed pairs.
        /// </summary>
        public void InitSNP()
        {
            if (IsSNP)
            {
                btnNewAssay.Visibility = Visibility.Collapsed;
                btnDelAssay.Visibility = Visibility.Collapsed;
                DataGrid_Target.Columns[ColIndexAllele].Visibility = Visibility.Visible;
                DataGrid_Target.Columns[ColIndexAllele].Header = I18nHelper.GetMessage("SetupView.Target.Allele");
                DataGrid_Target.Width += 250;
                AssayColumnInitializer.Initialize(DataGrid_Target);
            }
        }

        /// <summary>
        /// When the helper returns exactly two rows, both go to the first tube and are labelled
        /// allele 1 and allele 2. Outside SNP the result is null.
        /// </summary>
        public List<DetectorDisplayViewModels> addSNPTarget()
        {
            if (IsSNP)
            {
                Experiment exper = MainPage.BaseDocument.Experiment;
                DetectorDisplayViewModels item = DataGrid_Target.SelectedItem as DetectorDisplayViewModels;

                List<DetectorDisplayViewModels> addVMs = _detectorSetupHelper.AddTarget(exper);
                if (addVMs.Count == 2)
                {
                    addVMs[0].TubeName = I18nHelper.GetMessage("SetupView.Target.TubeName") + 1.ToString();
                    addVMs[0].AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Allele1");
                    addVMs[1].TubeName = I18nHelper.GetMessage("SetupView.Target.TubeName") + 1.ToString();
                    addVMs[1].AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Allele2");
                }

                return addVMs;
            }
            return null;
        }
        /// <summary>
        /// A library detector with two rows gets both allele labels. A single row is labelled as
        /// object 1, and any other count is left unlabelled.
        /// </summary>
        private List<DetectorDisplayViewModels> addSNPTarget(Detector det)
        {
            List<DetectorDisplayViewModels> addVMs = _detectorSetupHelper.AddTarget(det);
            if (addVMs.Count == 2)
            {
                addVMs[0].AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Allele1");
                addVMs[1].AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Allele2");
            }
            if (addVMs.Count == 1)
            {
                addVMs[0].AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Object") + 1.ToString();
            }
            return addVMs;
        }
        /// <summary>
        /// Rows loaded without a tube are put in the first tube. Stored assay names have every
        /// occurrence of the first literal replaced with the second, and the two allele rows get
        /// their display labels.
        /// </summary>
        private void InitSnpTargetSourceList(ObservableCollection<DetectorDisplayViewModels> sourceList)
        {
            if (!IsSNP)
            {
                return;
            }
            foreach (var dvm in sourceList)
            {
                if (dvm.TubeName == null)
                {
                    dvm.TubeName = I18nHelper.GetMessage("SetupView.Target.TubeName") + 1.ToString();
                }
                if (dvm.AssayName.Contains("等位基因"))
                {
                    dvm.AssayName = dvm.AssayName.Replace("等位基因", "纯合");
                }
                if (dvm.Index == 0)
                {
                    dvm.AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Allele1");
                }
                else if (dvm.Index == 1)
                {
                    dvm.AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Allele2");
                }
            }
        }

        /// <summary>
        /// Replaces the reference dye list with the None and ROX entries and routes every later
        /// change to CmbRefDye_SelectionChanged.
        /// </summary>
        private void RefDyeComboBox_Initialized()
        {
            DyesSource = new DyeCollection();
            DyesSource.Add(SpaceDye);
            DyesSource.Add(RoxDye);
            cmbRefDye.ItemsSource = DyesSource;
            cmbRefDye.SelectionChanged += CmbRefDye_SelectionChanged;
        }

        /// <summary>
        /// Items of the reference dye picker; SelectedValue is compared against their names.
        /// </summary>
        DyeCollection DyesSource = new DyeCollection();
        Dye SpaceDye = new Dye("None", 0, true);
        Dye RoxDye = new Dye("ROX", 3, false);
        private void CmbRefDye_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            // ROX is refused while any detector has an assay on ChannelIndex 2. Resetting to None
            // raises this handler again, which stores None, and then this call returns.
            if (((string)cmbRefDye.SelectedValue).Equals("ROX"))
            {
                foreach (Detector det in MainPage.BaseDocument.Experiment.Detector_Collection)
                {
                    long roxcount = det.Assays.Count(x => x.ChannelIndex == 2);
                    if (roxcount > 0)
                    {
                        cmbRefDye.SelectedValue = "None";
                        return;
                    }
                }
            }
            MainPage.BaseDocument.Experiment.Experiment_Property.PassiveReferenceDyeName = (string)cmbRefDye.SelectedValue;
        }
    }
}
