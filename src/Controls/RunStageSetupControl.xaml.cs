/*
 * Edits a run program as an ordered list of run stages, each holding steps with target
 * temperatures, along with the cover-temperature and run-mode settings on the experiment's
 * Run_Program. StageList is the shared state: setting it wires PropertyChanged handlers on every
 * stage and step, binds it to the list view lv and re-chains each step's start temperature through
 * ResetviewModeList, which runs again after every add, delete or temperature change. Selection is
 * held in two places, the list view's selected row (a whole stage) and each stage view model's
 * SelectedIdx (a step), and GetSelectStage reads them in that order. New stages and steps are
 * built through UIServiceDataProvider and capped at 20, so Experiment must be set before any are
 * added. Assigning MainPage connects the control to its document, which decides the read-only
 * state and the cover checkbox.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Windows;
using PellaRa.BridaRa.View.UI.Views.Other;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// RunStageSetupControl.xaml 的交互逻辑
    /// </summary>
    public partial class RunStageSetupControl : UserControl, IPcrSubPage
    {
        /// <summary>
        /// Set true while btnDelete_Click removes a batch of stages or steps, so that SelectOneItem
        /// does not clear the step selection of stages the loop has not reached yet.
        /// </summary>
        bool isDelete = false;

        /// <summary>
        /// Static, so the class-wide command and key bindings registered in the constructor exist
        /// once per process; the static getters below expose them.
        /// </summary>
        private static RoutedCommand m_IncreaseCommand;
        private static RoutedCommand m_DecreaseCommand;
        private static RoutedCommand m_IntIncreaseCommand;
        private static RoutedCommand m_IntDecreaseCommand;

        //最大温度跨度宽度
        private double MaxTemp = 105;
        /// <summary>
        /// List index of the melt-curve stage that OnCanExecuteCommand protects from deletion in
        /// HRM_TM experiments. It starts at 2, and the add and remove methods shift it so that it
        /// keeps following the same stage.
        /// </summary>
        private int firstMeltStageIdx = 2;
        /// <summary>
        /// Backs IsStageSelectable; when it is false, lv_PreviewMouseLeftButtonDown swallows clicks
        /// on the list so the user cannot pick a stage row.
        /// </summary>
        private bool stageSelectable = true;
        /// <summary>
        /// Records for each spinner control whether it currently holds keyboard focus. The GotFocus
        /// and LostFocus handlers write it, and UpDownControl_MouseLeave reads it so a focused
        /// spinner keeps its border when the mouse leaves.
        /// </summary>
        private Dictionary<object, bool> ctrlFocusdDic = new Dictionary<object, bool>();

        public RunStageSetupControl()
        {
            InitializeComponent();
            // When AppHelper.IsMedical is set, the quick-mode panel is collapsed.
            if (AppHelper.IsMedical)
            {
                this.QuickModePanel.Visibility = Visibility.Collapsed;
            }
            // Loaded syncs the cover checkbox and the run-mode radios from Experiment, which can
            // be assigned after construction.
            this.Loaded += SetupRunMethodPage_Loaded;
            // The delete command is bound per instance. Its CanExecute rules gate the keyboard
            // gesture and are also checked by btnDelete_Click.
            this.CommandBindings.Add(new CommandBinding(DeleteStageOrStepColorCommand, OnExecuteCommand, OnCanExecuteCommand));

            // Class bindings apply to every DoubleUpDown and IntegerUpDown in the application, not
            // only to those inside this control, so the first instance registers them for all.
            if (m_IncreaseCommand != null) return;
            // Double spinners step by 1 on the Up and Down keys, except the gradient fields, which
            // OnIncreaseCommand and OnDecreaseCommand single out by name.
            m_IncreaseCommand = new RoutedCommand("IncreaseCommand", typeof(DoubleUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(DoubleUpDown), new CommandBinding(m_IncreaseCommand, OnIncreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(DoubleUpDown), new InputBinding(m_IncreaseCommand, new KeyGesture(Key.Up)));
            m_DecreaseCommand = new RoutedCommand("DecreaseCommand", typeof(DoubleUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(DoubleUpDown), new CommandBinding(m_DecreaseCommand, OnDecreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(DoubleUpDown), new InputBinding(m_DecreaseCommand, new KeyGesture(Key.Down)));

            // Integer spinners get the same Up and Down key bindings, with a fixed step of 1.
            m_IntIncreaseCommand = new RoutedCommand("IntIncreaseCommand", typeof(IntegerUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(IntegerUpDown), new CommandBinding(m_IntIncreaseCommand, OnIncreaseCommandInt));
            CommandManager.RegisterClassInputBinding(typeof(IntegerUpDown), new InputBinding(m_IntIncreaseCommand, new KeyGesture(Key.Up)));
            m_IntDecreaseCommand = new RoutedCommand("IntDecreaseCommand", typeof(IntegerUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(IntegerUpDown), new CommandBinding(m_IntDecreaseCommand, OnDecreaseCommandInt));
            CommandManager.RegisterClassInputBinding(typeof(IntegerUpDown), new InputBinding(m_IntDecreaseCommand, new KeyGesture(Key.Down)));
        }

        /// <summary>
        /// Runs each time the control is loaded, so the checkbox and radios are refreshed whenever
        /// the page is shown again.
        /// </summary>
        private void SetupRunMethodPage_Loaded(object sender, RoutedEventArgs e)
        {
            setCoverStateCheckState();
        }

        #region commands
        /// <summary>
        /// Created lazily on first access through DeleteStageOrStepColorCommand and then shared by
        /// all instances.
        /// </summary>
        private static RoutedUICommand _DeleteStageOrStepColorCommand = null;

        public static RoutedUICommand DeleteStageOrStepColorCommand
        {
            get
            {
                if (_DeleteStageOrStepColorCommand == null)
                {
                    _DeleteStageOrStepColorCommand = new RoutedUICommand("DeleteStageOrStepColorCommand", "SeleDeleteStageOrStepColorCommandctColorCommand", typeof(RunStageSetupControl));
                }
                return _DeleteStageOrStepColorCommand;
            }
        }

        /// <summary>
        /// Deletes the selected steps of the single stage returned by GetSelectStage, or that whole
        /// stage when none of its steps is selected. Unlike btnDelete_Click, it asks for no
        /// confirmation and handles only one stage.
        /// </summary>
        void OnExecuteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Skips an event that another handler further along the route has already handled.
            if (e.Handled) return;

            var selectvm = GetSelectStage();
            if (selectvm == null) return;

            // A SelectedIdx above -1 means a step is selected inside the stage, so only the
            // selected steps go; -1 means the stage row itself was picked in the list view.
            if (selectvm.SelectedIdx > -1)
            {
                RemoveTempClasses(selectvm);
            }
            else
            {
                RemoveTemperatureClassViewModel(selectvm);
            }
        }

        void OnCanExecuteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            var selectvm = GetSelectStage();
            // CanExecute starts out true, and each rule below can turn it off.
            e.CanExecute = true;
            if (selectvm == null)
            {
                e.CanExecute = false;
                return;
            }
            //新实验中，step type设置为对熔tm，第一个阶段不能删除
            if (Experiment != null)
            {
                // In HRM_TM experiments, the melt-curve stage at firstMeltStageIdx cannot be
                // deleted while it is the row selected in the list view.
                if ((Experiment.Experiment_Property.ExperimentType == ExperimentType.HRM_TM) && (selectvm.StageType == RunStageType.MeltCurve) && (firstMeltStageIdx == this.lv.SelectedIndex))
                {
                    e.CanExecute = false;
                }
            }

            // With only one stage left, neither the stage nor its only step can be deleted. For
            // example, one stage with a single step selected at index 0 is blocked, but one of two
            // steps may still go.
            if (StageList.Count == 1)
            {
                if (lv.SelectedIndex == 0)
                {
                    e.CanExecute = false;
                    return;
                }
                else if (selectvm.Steps.Count == 1 && selectvm.SelectedIdx == 0)
                {
                    e.CanExecute = false;
                    return;
                }
            }
            //对溶解曲线阶段需要禁拒绝删除Stage的最后一个Step
            else if (selectvm.StageType == RunStageType.MeltCurve && selectvm.Steps.Count > 1 && selectvm.SelectedIdx > -1)
            {
                // IsLastMeltSetp marks the step that must remain, so in a melt stage with several
                // steps only the other steps can be deleted.
                e.CanExecute = !selectvm.Steps[selectvm.SelectedIdx].IsLastMeltSetp;
            }

        }


        #endregion commands

        #region Research Mode and Address Mode Selection

        /// <summary>
        /// Must be set before any stage or step is added, because newRunStage and newRunStep throw
        /// ArgumentNullException without it. The cover and run-mode handlers also read Run_Program
        /// from it directly.
        /// </summary>
        public Experiment Experiment
        {
            get; set;
        }

        /// <summary>
        /// Index into StageList, defaulting to -1 for none; setting it selects the first step of
        /// that stage through StageChanged.
        /// </summary>
        public int CurrentStage
        {
            get { return (int)GetValue(CurrentStageDependency); }
            set { SetValue(CurrentStageDependency, value); }
        }

        public static readonly DependencyProperty CurrentStageDependency =
            DependencyProperty.Register("CurrentStage", typeof(int), typeof(RunStageSetupControl),
                new FrameworkPropertyMetadata(-1, new PropertyChangedCallback(StageChanged)));
        public ObservableCollection<RunStageViewModel> StageList
        {
            get
            {
                return (ObservableCollection<RunStageViewModel>)GetValue(StageListDependency);
            }
            set
            {
                // A null value is replaced with an empty collection. The CLR setter does more than
                // SetValue: it subscribes to every stage and step, sets lv.ItemsSource and
                // re-chains temperatures. A binding that writes the dependency property directly
                // reaches only TempClassItemsChanged, which just re-chains temperatures.
                if (value == null)
                {
                    value = new ObservableCollection<RunStageViewModel>();
                }
                SetValue(StageListDependency, value); this.RegisterEvents(value);
                this.lv.ItemsSource = value;
                ResetviewModeList();
            }
        }

        public bool IsStageSelectable { get { return stageSelectable; } set { stageSelectable = value; } }

        public static readonly DependencyProperty StageListDependency = DependencyProperty.Register("StageList",
          typeof(ObservableCollection<RunStageViewModel>), typeof(RunStageSetupControl),
          new FrameworkPropertyMetadata(new ObservableCollection<RunStageViewModel>(), new PropertyChangedCallback(TempClassItemsChanged)));

        /// <summary>
        /// These getters return null until the first instance has run its constructor.
        /// </summary>
        public static RoutedCommand IncreaseCommand
        {
            get { return m_IncreaseCommand; }
        }

        public static RoutedCommand DecreaseCommand
        {
            get { return m_DecreaseCommand; }
        }
        //应用在温度setupControl上的命令事件的处理方法
        private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DoubleUpDown control = sender as DoubleUpDown;
            if (control != null)
            {
                if (!control.Value.HasValue)
                {
                    control.Value = 0;
                }

                //解决阶段梯度的控制整数跳动问题
                if (control.Name == "duGradVisible1" || control.Name == "duGradVisible2" || control.Name == "duGradVisible3")
                {
                    control.Value = control.Value + 0.1;
                }
                else
                {
                    control.Value = control.Value + 1;
                }
            }
        }

        /// <summary>
        /// Mirrors OnIncreaseCommand: a blank value becomes 0, then 0.1 is subtracted for the
        /// gradient fields and 1 for all others, so Down on an empty ordinary field yields -1.
        /// </summary>
        private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DoubleUpDown control = sender as DoubleUpDown;
            if (control != null)
            {
                if (!control.Value.HasValue)
                {
                    control.Value = 0;
                }
                //解决阶段梯度的控制整数跳动问题
                if (control.Name == "duGradVisible1" || control.Name == "duGradVisible2" || control.Name == "duGradVisible3")
                {
                    control.Value = control.Value - 0.1;
                }
                else
                {
                    control.Value = control.Value - 1;
                }
            }
        }

        public static RoutedCommand IntIncreaseCommand { get { return m_IntIncreaseCommand; } }
        public static RoutedCommand IntDecreaseCommand { get { return m_IntDecreaseCommand; } }

        //应用在step setupControl(RunStepSetupControl)上的命令事件的处理方法
        private static void OnIncreaseCommandInt(object sender, ExecutedRoutedEventArgs e)
        {
            IntegerUpDown control = sender as IntegerUpDown;
            if (control != null)
            {
                control.Value = control.Value + 1;
            }
        }

        private static void OnDecreaseCommandInt(object sender, ExecutedRoutedEventArgs e)
        {
            IntegerUpDown control = sender as IntegerUpDown;
            if (control != null)
            {
                control.Value = control.Value - 1;
            }
        }

        /// <summary>
        /// 通过该方法将当前选定的stage的第一个step设为选中
        /// </summary>
        private static void StageChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            RunStageSetupControl setupControl = dependencyObject as RunStageSetupControl;

            if (setupControl == null)
            {
                return;
            }
            else if (setupControl.CurrentStage >= 0)
            {
                // Only a stage index inside StageList whose stage has at least one step is
                // applied. For example, CurrentStage 5 with 3 stages changes nothing.
                var newStepIdx = 0;
                if (setupControl.StageList.Count > setupControl.CurrentStage)
                {
                    if (setupControl.StageList.ElementAt(setupControl.CurrentStage).Steps.Count > newStepIdx)
                    {
                        setupControl.StageList.ElementAt(setupControl.CurrentStage).SelectedIdx = newStepIdx;
                    }
                }
            }
        }

        public int CurrentStep
        {
            get { return (int)GetValue(CurrentStepDependency); }
            set { SetValue(CurrentStepDependency, value); }
        }

        public static readonly DependencyProperty CurrentStepDependency =
            DependencyProperty.Register("CurrentStep", typeof(int), typeof(RunStageSetupControl),
                new FrameworkPropertyMetadata(-1, new PropertyChangedCallback(StepChanged)));

        /// <summary>
        /// Writes the new step index into the current stage's SelectedIdx when the stage index is
        /// in range and the step index is below the step count. A negative index always passes that
        /// count check, so -1 is written too and clears the step selection.
        /// </summary>
        private static void StepChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            RunStageSetupControl setupControl = dependencyObject as RunStageSetupControl;
            if (setupControl == null)
            {
                return;
            }
            else if (setupControl.CurrentStage >= 0 && setupControl.StageList.Count > setupControl.CurrentStage)
            {
                if (setupControl.StageList.ElementAt(setupControl.CurrentStage).Steps.Count > (int)args.NewValue)
                {
                    setupControl.StageList.ElementAt(setupControl.CurrentStage).SelectedIdx = (int)args.NewValue;
                }
            }
        }

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(RunStageSetupControl),
                new UIPropertyMetadata(true, new PropertyChangedCallback(IsEditableChanged)));

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }
        /// <summary>
        /// Read only by IsEditableChanged when IsEditable turns false. Changing this flag
        /// afterwards has no effect until IsEditable changes again.
        /// </summary>
        bool isVisilityPage = false;
        public bool isVisility
        {
            get
            {
                return isVisilityPage;
            }
            set
            {
                isVisilityPage = value;
            }
        }
        /// <summary>
        /// Sizes the header: 80 when the control is editable, or when it is not editable but
        /// isVisility is set, and 0 otherwise, which hides the header.
        /// </summary>
        private static void IsEditableChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RunStageSetupControl setupControl = obj as RunStageSetupControl;
            // IsEditable is registered as bool, so the string parsed here is always "True" or
            // "False".
            bool editable = bool.Parse(args.NewValue.ToString());
            if (editable)
            {
                setupControl.headCtrl.HeaderHeight = 80;

            }
            else
            {
                if (!editable && setupControl.isVisility)
                {
                    setupControl.headCtrl.HeaderHeight = 80;

                }
                else
                {
                    setupControl.headCtrl.HeaderHeight = 0;
                }
            }
        }

        private static void TempClassItemsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Only re-chains temperatures; wiring event handlers to the new items happens in the
            // StageList CLR setter.
            var setupcontrol = obj as RunStageSetupControl;
            setupcontrol.ResetviewModeList();
        }

        #endregion

        #region events

        /// <summary>
        /// Shared handler for every stage and step view model. A stage's SelectedIdx change keeps
        /// step selection to one stage, a step's IsScan change keeps one scanned step per stage,
        /// and a FromTemp or TargetTemp change re-chains start temperatures.
        /// </summary>
        private void ts_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedIdx")
            {
                var vm = (sender as RunStageViewModel);
                // A change to -1 is ignored, so the resets SelectOneItem makes on the other stages
                // do not start another round of SelectOneItem.
                if (vm.SelectedIdx != -1)
                {
                    SelectOneItem(vm);
                }
            }
            else if (e.PropertyName == "IsScan")
            {
                var vm = (sender as RunStepViewModel);
                SingleCheckIsScan(vm);
            }
            else if (e.PropertyName == "FromTemp" || e.PropertyName == "TargetTemp")
            {
                // An edit to one temperature can shift the start of every later step in every
                // later stage, so the whole chain is rebuilt.
                ResetviewModeList();
            }

        }

        /// <summary>
        /// Unlike the command path, the button deletes across every stage that has a selected step,
        /// after a single Yes/No/Cancel prompt. Any answer other than Yes clears both the row
        /// selection and all step selections and stops.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {

            // The rules of the delete command (last stage, last melt step...) hold for the button too.
            if (!DeleteStageOrStepColorCommand.CanExecute(null, this)) return;
            var selectvms = GetSelectStages();
            // A stage picked in the list has no selected step; it is deleted whole.
            if (selectvms.Count == 0 && GetSelectStage() != null) selectvms.Add(GetSelectStage());
            if (selectvms.Count >= 1)
            {
                var steptitle = I18nHelper.GetMessage("RunView.Status.Step");
                if (MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("SetupView.SetupRunMethod.ConfirmDelete") + "?") != MsgBoxResult.Yes)
                {
                    this.lv.SelectedIndex = -1;
                    ClearSelection();
                    return;
                }
            }
            // isDelete stays true for the whole loop, so removing steps, which can change
            // SelectedIdx, does not make SelectOneItem clear stages that are still to be
            // processed.
            isDelete = true;
            foreach (var selectvm in selectvms)
            {


                if (selectvm == null)
                {
                    return;
                }
                if (selectvm.SelectedIdx > -1)
                {
                    RemoveTempClasses(selectvm);
                }
                else
                {
                    RemoveTemperatureClassViewModel(selectvm);
                }
            }
            isDelete = false;
        }


        /// <summary>
        /// Adding steps is enabled only when a stage is selected and it is not an Infinite stage,
        /// and the add-step label is dimmed to match. Picking a stage row then clears every step
        /// selection, so a row selection and a step selection never stand together after this
        /// handler.
        /// </summary>
        private void lv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectvm = GetSelectStage();

            btnAddstep.IsEnabled = selectvm != null && selectvm.StageType != RunStageType.Infinite;

            cmbAddstep.IsEnabled = btnAddstep.IsEnabled;
            if (cmbAddstep.IsEnabled)
            {
                txtcmbCategoryAdd1.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF");
            }
            else
            {
                txtcmbCategoryAdd1.Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#707070");
            }

            if (lv.SelectedIndex == -1)
            {
                return;
            }


            ClearSelection();
        }

        private void btnAddstep_Click(object sender, RoutedEventArgs e)
        {
            AddStepAfter();
        }

        //通过拖动设置从一个温度点到另一个温度点之间的变化速度，在这里实现了对slider控件的客户化定制
        private void tempSlider_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!IsEditable) return;

            Thumb thumb = sender as Thumb;
            if (thumb != null)
            {
                Canvas cnvs = (Canvas)thumb.FindName("canvas1");
                Canvas cnvso = (Canvas)thumb.FindName("canvasOuter");
                if (cnvs != null)
                {
                    double top = Canvas.GetTop(cnvs) + e.VerticalChange;
                    Canvas.SetTop(cnvs, top);
                }
            }
        }

        #endregion

        #region 演绎器一些使用命令的方法
        private void lv_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsStageSelectable) e.Handled = true;
        }
        /// <summary>
        /// Each combo item carries a RunStageType name in its Tag. An Infinite stage is kept last:
        /// it is only ever appended, and a second one is refused. While one exists, a new stage
        /// goes just before it when nothing or the Infinite stage is selected, and otherwise after
        /// the selected stage. For example, with [A, B, Infinite] and nothing selected, the new
        /// stage goes to index 2 and Infinite moves to 3.
        /// </summary>
        private void addStageSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0) return;
            try
            {
                var item = e.AddedItems[0] as ComboBoxItem;
                if (item != null)
                {
                    if (item.Tag != null)
                    {
                        var type = (RunStageType)Enum.Parse(typeof(RunStageType), item.Tag.ToString());

                        // Checking only the last stage is enough, because Infinite stages can only
                        // be added at the end and other stages are always placed before them.
                        var hasInfinite = StageList.Count > 0 ? StageList.Last().StageType == RunStageType.Infinite : false;
                        if (type == RunStageType.Infinite && hasInfinite)
                        {
                            MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.SetupRunMethod.CannotAddTwoInfiniteStage"));
                            return;
                        }

                        if (type == RunStageType.Infinite)
                        {
                            this.AddStage(StageList.Count, type);
                        }
                        else if (hasInfinite)
                        {
                            var selectvm = GetSelectStage();
                            if (selectvm == null || selectvm.StageType == RunStageType.Infinite)
                            {
                                this.AddStage(StageList.Count - 1, type);
                            }
                            else
                            {
                                this.AddStageAfter(type);
                            }
                        }
                        else
                        {
                            this.AddStageAfter(type);
                        }
                    }
                }
            }
            finally
            {
                // Resetting to no selection lets the same item be picked again; being in finally,
                // it also runs when parsing the tag or adding the stage throws.
                cmbAddstage.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// A Tag of "Before" inserts before the selected step, or at the start when none is
        /// selected; any other item inserts after it, or at the end. Infinite stages take no steps.
        /// </summary>
        private void addStepSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0) return;
            try
            {
                var selectvm = GetSelectStage();
                if (selectvm == null)
                {
                    return;
                }
                if (selectvm.StageType == RunStageType.Infinite)
                {
                    return;
                }
                var item = e.AddedItems[0] as ComboBoxItem;
                if (item != null)
                {
                    if (item.Tag != null && item.Tag.ToString() == "Before")
                    {
                        this.AddStepBefore();
                    }
                    else
                    {
                        this.AddStepAfter();
                    }
                }
            }
            finally
            {
                cmbAddstep.SelectedIndex = -1;
            }
        }
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer sv = e.OriginalSource as ScrollViewer;
            if (sv == null || e.HorizontalChange == 0)
            {
                return;
            }
            // A horizontal change of exactly plus or minus 16 is widened to a full step of 203.
            // For example, offset 0 moves to 16 and is then set to 16 + 203 - 16 = 203. The
            // follow-up scroll event reports 187, not 16, so it is not widened again.
            double scrollStep = 203;
            //解释： 当鼠标滚动时，滚动条移动16，右移动连滚动移动步长为203，向左滚动。
            if (e.HorizontalChange == 16)
            {
                sv.ScrollToHorizontalOffset(sv.HorizontalOffset + scrollStep - 16);
            }
            else if (e.HorizontalChange == -16)
            {
                sv.ScrollToHorizontalOffset(sv.HorizontalOffset - scrollStep + 16);
            }
        }

        /// <summary>
        /// Once canvasOuter has been laid out, stores its usable height (grid height minus 100) in
        /// its Tag, then redraws the temperature rule for the grid height minus 90.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Grid grd = sender as Grid;
            Canvas cnvs = (Canvas)View.Commons.Util.Helpers.FindVisualElement(grd, "canvasOuter");
            if (cnvs.ActualHeight != 0)
            {
                cnvs.Tag = grd.ActualHeight - 100;
            }

            SetRule(grd.ActualHeight - 90);

        }

        /// <summary>
        /// Shows the current stage list in a modal window owned by the main window.
        /// </summary>
        private void showGrid_Click(object sender, RoutedEventArgs e)
        {
            var showgrid = new ShowRunStage_W(this.StageList)
            { Owner = Application.Current.MainWindow };

            showgrid.ShowDialog();
        }

        private void setFocusd(Object ctrl, bool f)
        {
            if (!ctrlFocusdDic.ContainsKey(ctrl))
            {
                ctrlFocusdDic.Add(ctrl, f);
            }
            else
            {
                ctrlFocusdDic[ctrl] = f;
            }
        }

        /// <summary>
        /// Null means this control has never seen the given spinner gain or lose focus.
        /// </summary>
        private bool? getFocused(Object ctrl)
        {
            if (ctrlFocusdDic.ContainsKey(ctrl))
            {
                return ctrlFocusdDic[ctrl];
            }
            return null;
        }

        /// <summary>
        /// Tests the three spinner types in turn and handles the first match; a sender of any other
        /// type is ignored.
        /// </summary>
        private void UpDownControl_GotFocus(object sender, RoutedEventArgs e)
        {
            var ctrl = sender as DoubleUpDown;
            if (ctrl != null)
            {
                ctrl.BorderThickness = new Thickness(1);
                setFocusd(ctrl, true);
                return;
            }

            var integerControl = sender as MyIntegerUpDown;
            if (integerControl != null)
            {
                integerControl.BorderThickness = new Thickness(1);
                setFocusd(integerControl, true);
                return;
            }

            var dapicker = sender as Microsoft.Windows.Controls.DateTimeUpDown;
            if (dapicker != null)
            {
                dapicker.BorderThickness = new Thickness(1);
                setFocusd(dapicker, true);
                return;
            }
        }

        private void UpDownControl_LostFocus(object sender, RoutedEventArgs e)
        {
            var ctrl = sender as DoubleUpDown;
            if (ctrl != null)
            {
                ctrl.BorderThickness = new Thickness(0);
                setFocusd(ctrl, false);
                return;
            }

            var intctrl = sender as MyIntegerUpDown;
            if (intctrl != null)
            {
                intctrl.BorderThickness = new Thickness(0);
                setFocusd(intctrl, false);
                return;
            }

            var dateUpDownCtrl = sender as Microsoft.Windows.Controls.DateTimeUpDown;
            if (dateUpDownCtrl != null)
            {
                dateUpDownCtrl.BorderThickness = new Thickness(0);
                setFocusd(dateUpDownCtrl, false);
                return;
            }
        }

        private void UpDownControl_MouseEnter(object sender, RoutedEventArgs e)
        {
            ctrlActived(sender as DependencyObject);
        }

        /// <summary>
        /// A focused double or integer spinner that has a Tag keeps its border and only hides its
        /// spinner buttons. A DateTimeUpDown always loses both. Everything else, including
        /// unfocused or untagged spinners, goes on to ctrlUnActived.
        /// </summary>
        private void UpDownControl_MouseLeave(object sender, RoutedEventArgs e)
        {
            var ctrl = sender as DoubleUpDown;
            if (ctrl != null && ctrl.Tag != null)
            {
                var focused = getFocused(ctrl);
                if (focused.HasValue)
                {
                    if (focused.Value)
                    {
                        ctrl.ShowButtonSpinner = false;
                        return;
                    }
                }
            }
            var intctrl = sender as MyIntegerUpDown;
            if (intctrl != null && intctrl.Tag != null)
            {
                var focused = getFocused(intctrl);
                if (focused.HasValue)
                {
                    if (focused.Value)
                    {
                        intctrl.ShowButtonSpinner = false;
                        return;
                    }
                }
            }
            var dapicker = sender as Microsoft.Windows.Controls.DateTimeUpDown;
            if (dapicker != null)
            {
                dapicker.BorderThickness = new Thickness(0);
                dapicker.ShowButtonSpinner = false;
                return;
            }

            ctrlUnActived(sender as DependencyObject);

        }

        /// <summary>
        /// On mouse enter, shows the spinner buttons and a 1-pixel border for whichever of the
        /// three supported types the sender is.
        /// </summary>
        private void ctrlActived(object sender)
        {
            var doubleSpinner = sender as DoubleUpDown;
            if (doubleSpinner != null)
            {
                doubleSpinner.ShowButtonSpinner = true;
                doubleSpinner.BorderThickness = new Thickness(1);
                return;
            }

            var intgSpinner = sender as MyIntegerUpDown;
            if (intgSpinner != null)
            {
                intgSpinner.BorderThickness = new Thickness(1);
                intgSpinner.ShowButtonSpinner = true;
                return;
            }

            var dateCtrl = sender as Microsoft.Windows.Controls.DateTimeUpDown;
            if (dateCtrl != null)
            {
                dateCtrl.BorderThickness = new Thickness(1);
                dateCtrl.ShowButtonSpinner = true;
                return;
            }

        }

        private void ctrlUnActived(object sender)
        {
            var doubleSpinner = sender as DoubleUpDown;
            if (doubleSpinner != null)
            {
                doubleSpinner.BorderThickness = new Thickness(0);
                doubleSpinner.ShowButtonSpinner = false;
                return;
            }

            var intgSpinner = sender as MyIntegerUpDown;
            if (intgSpinner != null)
            {
                intgSpinner.BorderThickness = new Thickness(0);
                intgSpinner.ShowButtonSpinner = false;
                return;
            }

            var dateCtrl = sender as Microsoft.Windows.Controls.DateTimeUpDown;
            if (dateCtrl != null)
            {
                dateCtrl.BorderThickness = new Thickness(0);
                dateCtrl.ShowButtonSpinner = false;
                return;
            }
        }

        #endregion

        #region private methods
        /// <summary>
        /// Subscribes ts_PropertyChanged to each stage and to each step it holds at the time of the
        /// call. Steps and stages added later get the handler from newRunStep and newRunStage
        /// instead.
        /// </summary>
        public void RegisterEvents(ObservableCollection<RunStageViewModel> tcvmList)
        {
            foreach (var item in tcvmList)
            {
                item.PropertyChanged += ts_PropertyChanged;
                foreach (var stepvm in item.Steps)
                {
                    stepvm.PropertyChanged += ts_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// When a step turns IsScan on, every other step in its stage is switched off. For example,
        /// scanning step 2 of 3 clears steps 1 and 3. Each of those writes raises IsScan again, but
        /// with false, so nothing more happens.
        /// </summary>
        private void SingleCheckIsScan(RunStepViewModel vm)
        {
            if (vm.IsScan && vm.RunStageViewModel != null)
            {
                foreach (var item in vm.RunStageViewModel.Steps)
                {
                    if (item != vm)
                    {
                        item.IsScan = false;
                    }
                }
            }
        }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Keeps step selection to one stage by resetting the other stages' SelectedIdx and
        /// clearing the list-view row. Holding either Ctrl key skips this, so steps in several
        /// stages can be selected for btnDelete_Click; isDelete skips it too.
        /// </summary>
        void SelectOneItem(RunStageViewModel vm)
        {
            if (vm.SelectedIdx == -1)
            {
                return;
            }
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || isDelete) return;
            foreach (var item in this.StageList)
            {
                if (item != vm)
                {
                    item.SelectedIdx = -1;
                }
            }
            lv.SelectedIndex = -1;
        }

        /// <summary>
        /// A row selected in the list view takes priority; otherwise returns the first stage with a
        /// selected step. With a Ctrl multi-selection, only that first stage is returned.
        /// </summary>
        RunStageViewModel GetSelectStage()
        {
            if (lv.SelectedIndex > -1)
            {
                return lv.Items[lv.SelectedIndex] as RunStageViewModel;
            }

            foreach (var item in this.StageList)
            {
                if (item.SelectedIdx != -1)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every stage that has a selected step, ignoring the list-view row selection.
        /// </summary>
        List<RunStageViewModel> GetSelectStages()
        {
            List<RunStageViewModel> stages = new List<RunStageViewModel>();
            foreach (var item in this.StageList)
            {
                if (item.SelectedIdx != -1)
                {
                    stages.Add(item);
                }
            }

            return stages;
        }
        void ClearSelection()
        {
            foreach (var item in this.StageList)
            {
                item.SelectedIdx = -1;
            }
        }

        /// <summary>
        /// 将每个step的起始温度设为前一个step的目标温度，第一个step从25度开始
        /// </summary>
        void ResetviewModeList()
        {
            // lastTemp of -1 means no step has been seen yet, so the first step across all stages
            // starts at 25. Each later step starts at the previous step's TargetTemp, across stage
            // boundaries; for example, targets 95, 60 and 72 give starts 25, 95 and 60.
            double lastTemp = -1;
            if (StageList == null)
            {
                return;
            }
            foreach (var stage in StageList)
            {
                foreach (var step in stage.Steps)
                {
                    if (lastTemp > -1)
                    {
                        if (step.FromTemp != lastTemp)
                        {
                            step.FromTemp = lastTemp;
                        }
                    }
                    else
                    {
                        step.FromTemp = 25;
                    }
                    lastTemp = step.TargetTemp;
                }
            }
        }

        /// <summary>
        /// 删除选中的step，stage中没有step时删除该stage
        /// </summary>
        /// <param name="selectedvm"></param>
        void RemoveTempClasses(RunStageViewModel selectedvm)
        {
            // Walks backwards so that RemoveAt does not shift the indices still to be checked.
            // Steps are chosen by their own IsSelected flag, not by SelectedIdx.
            for (int i = selectedvm.Steps.Count - 1; i >= 0; i--)
            {
                if (selectedvm.Steps[i].IsSelected)
                {
                    selectedvm.Steps.RemoveAt(i);
                }
            }
            this.ResetviewModeList();
            if (selectedvm.Steps.Count == 0)
            {
                RemoveTemperatureClassViewModel(selectedvm);
            }
        }

        void RemoveTemperatureClassViewModel(RunStageViewModel selectedvm)
        {
            // firstMeltStageIdx follows the protected first melt stage. It is moved down when the
            // removed stage lay before it.
            int idx = StageList.IndexOf(selectedvm);
            StageList.RemoveAt(idx);
            // For example, with firstMeltStageIdx 2, removing stage 0 makes it 1, while removing
            // stage 2 or any later stage leaves it unchanged.
            if (idx < firstMeltStageIdx)
            {
                firstMeltStageIdx--;
            }
            this.ResetviewModeList();
        }

        /// <summary>
        /// Inserts after the stage returned by GetSelectStage, or at the end when nothing is
        /// selected.
        /// </summary>
        void AddStageAfter(RunStageType type)
        {
            var selectvm = GetSelectStage();
            var idx2Add = lv.Items.Count;
            if (selectvm != null)
            {
                idx2Add = StageList.IndexOf(selectvm) + 1;
            }
            AddStage(idx2Add, type);
            // AddStage has already selected the new row, so this compares the new stage's own
            // index. For example, inserting at 2 with firstMeltStageIdx 2 moves it to 3, while
            // inserting at 3 leaves it at 2.
            if (lv.SelectedIndex <= firstMeltStageIdx)
            {
                firstMeltStageIdx++;
            }
        }

        /// <summary>
        /// Same as AddStageAfter, but inserts at the selected stage's index, pushing that stage
        /// down, or at 0 when nothing is selected.
        /// </summary>
        void AddStageBefore(RunStageType type)
        {
            var selectvm = GetSelectStage();
            var idx2Add = 0;
            if (selectvm != null)
            {
                idx2Add = StageList.IndexOf(selectvm);
            }
            AddStage(idx2Add, type);
            if (lv.SelectedIndex <= firstMeltStageIdx)
            {
                firstMeltStageIdx++;
            }
        }

        void AddStage(int idx2Add, RunStageType type)
        {
            // Refuses with a warning once 20 stages exist. Otherwise the new stage is selected in
            // the list and scrolled into view, and the temperature chain is rebuilt from it
            // onwards.
            if (StageList.Count >= 20)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.SetupRunMethod.CannotAddNewRunStage"));
                return;
            }
            var newvm = this.newRunStage(type);
            StageList.Insert(idx2Add, newvm);
            this.lv.SelectedItem = newvm;
            this.lv.ScrollIntoView(newvm);
            ResetviewModeList();
        }

        /// <summary>
        /// Inserts after the selected step, or at the end of the stage when no step is selected.
        /// For example, with 3 steps and step 1 selected, the new step lands at index 2.
        /// </summary>
        void AddStepAfter()
        {
            var selectvm = GetSelectStage();
            if (selectvm == null) return;

            var idx2Add = selectvm.Steps.Count;
            if (selectvm.SelectedIdx > -1)
            {
                idx2Add = selectvm.SelectedIdx + 1;
            }
            AddStep(selectvm, idx2Add);
        }

        /// <summary>
        /// Inserts at the selected step's index, pushing that step down, or at 0 when no step is
        /// selected.
        /// </summary>
        void AddStepBefore()
        {
            var selectvm = GetSelectStage();
            if (selectvm == null) return;

            var idx2Add = 0;
            if (selectvm.SelectedIdx > -1)
            {
                idx2Add = selectvm.SelectedIdx;
            }

            AddStep(selectvm, idx2Add);
        }
        void AddStep(RunStageViewModel selectedvm, int idx2Add)
        {
            // Refuses once the stage has 20 steps. The template is the selected step, or the
            // stage's last step, so the stage must already hold at least one step because
            // Steps[sourceIdx] is read directly.
            if (selectedvm.Steps.Count >= 20)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("SetupView.SetupRunMethod.CannotAddNewRunStep"));
                return;
            }
            var sourceIdx = selectedvm.Steps.Count - 1;
            if (selectedvm.SelectedIdx > -1)
            {
                sourceIdx = selectedvm.SelectedIdx;
            }

            //根据人工需求快速添加一些和上一步的步骤设定的属性相同的step，这些属性包括步骤的温度和步骤的时间等，同时要考虑在对溶解曲线阶段要修改一些属性。
            if (selectedvm.RunStage.StageType == RunStageType.MeltCurve)
            {
                // Melt-curve copies are deep clones with a ramp rate of 4 and scanning off, so the
                // original keeps the stage's single scan. Other stages pass the template RunStep
                // itself to CreataDefaultRunStep, which builds the new view model from it.
                var clonedStep = selectedvm.Steps[sourceIdx].RunStep.DeepClone();
                clonedStep.RampRate = 4;
                clonedStep.IsScan = false;
                selectedvm.Steps.Insert(idx2Add, newRunStep(selectedvm, clonedStep));
            }
            else
            {
                selectedvm.Steps.Insert(idx2Add, newRunStep(selectedvm, selectedvm.Steps[sourceIdx].RunStep));
            }

            // Setting SelectedIdx raises the stage's change notification, which ts_PropertyChanged
            // turns into SelectOneItem unless Ctrl is held.
            selectedvm.SelectedIdx = idx2Add;
            lv.ScrollIntoView(selectedvm);
            ResetviewModeList();
        }

        /// <summary>
        /// Draws the 0 to 100 rule. The length is h - 70, the offset is the part lying above 100 on
        /// a scale topped by MaxTemp, and five ticks divide the rest evenly, each label sitting 40
        /// below its line. For example, h 490 gives length 420, offset 420 - 42000 / 105 = 20, rule
        /// height 400 and ticks at 20, 120, 220, 320 and 420.
        /// </summary>
        private void SetRule(double h)
        {
            double length = GetLength(h);
            double offset = this.getOffset(h);
            length -= offset;
            cavRule.Height = length;
            double margin = 40;
            double tickSpacing = length / 4;

            this.line100.Y1 = tickSpacing * 0 + offset;
            this.line100.Y2 = tickSpacing * 0 + offset;
            Canvas.SetTop(lbl100, this.line100.Y1 + margin);

            this.line75.Y1 = tickSpacing * 1 + offset;
            this.line75.Y2 = tickSpacing * 1 + offset;
            Canvas.SetTop(lbl75, this.line75.Y1 + margin);

            this.line50.Y1 = tickSpacing * 2 + offset;
            this.line50.Y2 = tickSpacing * 2 + offset;
            Canvas.SetTop(lbl50, this.line50.Y1 + margin);

            this.line25.Y1 = tickSpacing * 3 + offset;
            this.line25.Y2 = tickSpacing * 3 + offset;
            Canvas.SetTop(lbl25, this.line25.Y1 + margin);

            this.line0.Y1 = tickSpacing * 4 + offset;
            this.line0.Y2 = tickSpacing * 4 + offset;
            Canvas.SetTop(lbl0, this.line0.Y1 + margin);
        }

        private double GetLength(double actualH)
        {
            return actualH - 30 * 2 - 10;
        }
        /// <summary>
        /// Repeats GetLength's formula and returns the share of that length lying above 100 when
        /// MaxTemp is the top of the scale; with MaxTemp 105, that is 5/105 of it.
        /// </summary>
        private double getOffset(double actualH)
        {
            double length = actualH - 30 * 2 - 10;
            return length - ((length * 100) / MaxTemp);
        }

        /// <summary>
        /// Builds a default stage for the experiment and type, then subscribes the shared handler
        /// to it and to each of its initial steps, because new stages never pass through
        /// RegisterEvents.
        /// </summary>
        private RunStageViewModel newRunStage(RunStageType type = RunStageType.Normal)
        {
            if (Experiment == null)
            {
                throw new ArgumentNullException("Experiment");
            }

            var runStage = UIServiceDataProvider.CreateDefalutRunStage(Experiment, type);
            runStage.PropertyChanged += ts_PropertyChanged;
            foreach (var item in runStage.Steps)
            {
                item.PropertyChanged += ts_PropertyChanged;
            }
            return runStage;
        }

        /// <summary>
        /// Links the step back to its stage, as SingleCheckIsScan and seniorSetting_Click need, and
        /// subscribes the shared handler.
        /// </summary>
        private RunStepViewModel newRunStep(RunStageViewModel runStagevm, RunStep rs)
        {
            if (Experiment == null)
            {
                throw new ArgumentNullException("Experiment");
            }
            var step = UIServiceDataProvider.CreataDefaultRunStep(Experiment, rs);
            step.RunStageViewModel = runStagevm;
            step.PropertyChanged += ts_PropertyChanged;
            return step;
        }
        #endregion



        /// <summary>
        /// Opens the gradient-range window only for a label tagged with a step that has a GradTemp,
        /// passing it the step's target temperature and gradient value.
        /// </summary>
        private void lblGradRange_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var lab = sender as Label;
            if (lab.Tag == null)
            {
                return;
            }
            if (!(lab.Tag is RunStepViewModel))
            {
                return;
            }
            var vm = lab.Tag as RunStepViewModel;
            if (!vm.GradTemp.HasValue)
            {
                return;
            }
            ShowGradRange_W gradrange = new ShowGradRange_W(this.Experiment);
            gradrange.TargetTemp = vm.TargetTemp;
            gradrange.GradTemp = vm.GradTemp.Value;
            gradrange.Owner = Application.Current.MainWindow;
            gradrange.ShowDialog();
        }

        #region 校验值输入金额的范围以及属性产生的联动变化

        //温度梯度的变化联动温度变化的判断
        private void GradTemp_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null)
            {
                return;
            }
            MyIntegerUpDown udgrad = sender as MyIntegerUpDown;
            if (udgrad == null)
            {
                return;
            }
            if (udgrad.Tag == null || !(udgrad.Tag is RunStepViewModel))
            {
                return;
            }
            RunStepViewModel stepvm = udgrad.Tag as RunStepViewModel;
            if (stepvm.TargetTemp == MaxMinValueConsts.MaxTempValue)
            {
                udgrad.Value = null;
                return;
            }
            var gradTemp = int.Parse(e.NewValue.ToString());
            if (gradTemp + stepvm.TargetTemp > MaxMinValueConsts.MaxTempValue)
            {
                udgrad.Value = (int)(MaxMinValueConsts.MaxTempValue - stepvm.TargetTemp);
            }
            else if (gradTemp + stepvm.TargetTemp < MaxMinValueConsts.MinTempValue)
            {
                udgrad.Value = (int)(MaxMinValueConsts.MinTempValue - stepvm.TargetTemp);
            }
            // Asks the control to re-run coercion on the value that was just set.
            udgrad.CoerceValue(Microsoft.Windows.Controls.IntegerUpDown.ValueProperty);
        }

        //升降温度梯度的变化联动温度变化的判断
        void LadderSet_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null)
            {
                return;
            }
            MyIntegerUpDown udLadder = sender as MyIntegerUpDown;
            if (udLadder == null)
            {
                return;
            }
            if (udLadder.Tag == null || !(udLadder.Tag is RunStepViewModel))
            {
                return;
            }
            RunStepViewModel stepvm = udLadder.Tag as RunStepViewModel;
            if (stepvm.TargetTemp == MaxMinValueConsts.MaxTempValue)
            {
                udLadder.Value = null;
                return;
            }
            var gradTemp = int.Parse(e.NewValue.ToString());
            double? targetTemp = gradTemp + stepvm.TargetTemp + stepvm.GradTemp;
            if (targetTemp > MaxMinValueConsts.MaxTempValue)
            {
                var tempset = MaxMinValueConsts.MaxTempValue - stepvm.TargetTemp - stepvm.GradTemp;
                udLadder.Value = (int)tempset.Value;
            }
            else if (targetTemp < MaxMinValueConsts.MinTempValue)
            {
                var tempset = MaxMinValueConsts.MinTempValue - stepvm.TargetTemp - stepvm.GradTemp;
                udLadder.Value = (int)tempset.Value;
            }
            udLadder.CoerceValue(Microsoft.Windows.Controls.IntegerUpDown.ValueProperty);
        }

        /// <summary>
        /// Holding time is edited as a time of day and kept under one hour by dropping any hour
        /// part; for example, 1:05:30 becomes 0:05:30. The reassignment raises this handler again
        /// with hour 0, which then does nothing.
        /// </summary>
        private void StepHoldingSeconds_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var control = (DateTimeUpDown)sender;
            var value = control.Value;
            if (value.HasValue)
            {
                if (value.Value.Hour > 0)
                {
                    control.Value = value.Value.AddHours(-value.Value.Hour);
                }
            }
        }

        #endregion

        /// <summary>
        /// For crosstalk-gain and baseline-measurement experiments, copies the first stage's model
        /// CycleCount into its view model. At least one stage must exist, since index 0 is read
        /// directly.
        /// </summary>
        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            if (Experiment == null)
            {
                return;
            }
            if ((Experiment.Experiment_Property.Purpose == ExperimentPurpose.CrosstalkGainParameterMeasurement) || ExperimentPurpose.IsBaselineMeasurement(Experiment))
            {
                (lv.Items[0] as RunStageViewModel).CycleCount = StageList[0].RunStage.CycleCount;
            }
        }

        /// <summary>
        /// An emptied ramp-rate box is refilled with 4, the same rate AddStep gives melt-curve
        /// copies. Focus then moves from the list to the box and back, so the box gains focus and
        /// loses it again with the new text.
        /// </summary>
        private void txbRampRate_LostFocus(object sender, RoutedEventArgs e)
        {
            var rampRateBox = sender as ScrollAbleNumberTextBox;
            if (rampRateBox.Text == string.Empty)
            {
                rampRateBox.Text = "4";
                lv.Focus();
                rampRateBox.Focus();
                lv.Focus();
            }
        }

        #region IPcrSubPage Members

        /// <summary>
        /// Each change re-evaluates the cover controls through setCoverStatEnable, which reads
        /// Experiment, so Experiment must be set by then.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(RunStageSetupControl),
                new UIPropertyMetadata(false, IsReadOnlyChangedCallback));

        private static void IsReadOnlyChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            ((RunStageSetupControl)property).setCoverStatEnable();
        }

        private IPcrMainPage _MainPage;
        public IPcrMainPage MainPage
        {
            get { return _MainPage; }
            // Setting this subscribes to the document's property changes and to setup-option
            // imports, and marks the page read-only when the experiment already has results. It
            // then refreshes the cover controls, and initDataSource finally recomputes IsReadOnly
            // and IsEnabled from the document.
            set
            {
                this._MainPage = value;
                if (_MainPage == null)
                {
                    return;
                }
                _MainPage.BaseDocument.PropertyChanged += BaseDocument_PropertyChanged;
                _MainPage.BaseDocument.ExperimentViewModel.RunMethodViewModel.OnSetupOptionsImported += new EventHandler(RunMethodViewModel_OnSetupOptionsImported);
                if (_MainPage.BaseDocument.Experiment.HasResult()) this.IsReadOnly = true;
                this.setCoverStateCheckState();
                this.setCoverStatEnable();
                setCoverStatEnable();
                initDataSource();
            }
        }

        public object Data_Context
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        public void PageNavigated()
        {
        }

        /// <summary>
        /// Leaving the page reports a content change to the experiment view model; navigation is
        /// never blocked.
        /// </summary>
        public bool RequireNavigateOut()
        {
            MainPage.BaseDocument.ExperimentViewModel.OnContentChanged();
            return true;
        }

        public bool RequireNavigateIn()
        {
            return true;
        }

        /// <summary>
        /// IsReadOnly comes from controlTargetPanelEnable, while IsEnabled follows the document's
        /// IsDocumentEditAble.
        /// </summary>
        private void initDataSource()
        {
            controlTargetPanelEnable(_MainPage.BaseDocument);
            IsEnabled = _MainPage.BaseDocument.IsDocumentEditAble;
        }

        #endregion

        #region cover control.
        /// <summary>
        /// Writes straight into the experiment's Run_Program and enables the cover temperature box;
        /// unchecking writes false and disables it.
        /// </summary>
        private void chkCoverStat_Checked(object sender, RoutedEventArgs e)
        {
            this.Experiment.Run_Program.IsCoverEnabled = true;
            setCoverStatEnable();
        }

        /// <summary>
        /// The cover temperature box follows IsCoverEnabled, while the checkbox itself is locked
        /// only by IsReadOnly.
        /// </summary>
        private void setCoverStatEnable()
        {
            coverTemp.IsEnabled = this.Experiment.Run_Program.IsCoverEnabled;
            chkCoverStat.IsEnabled = !this.IsReadOnly;
        }

        private void chkCoverStat_Unchecked(object sender, RoutedEventArgs e)
        {
            this.Experiment.Run_Program.IsCoverEnabled = false;
            setCoverStatEnable();
        }

        /// <summary>
        /// RunMode 1 checks the quick radio and 2 the standard radio; any other value leaves both
        /// radios as they are.
        /// </summary>
        private void setCoverStateCheckState()
        {
            if (Experiment != null)
            {
                chkCoverStat.IsChecked = Experiment.Run_Program.IsCoverEnabled;
                if (Experiment.Run_Program.RunMode == 1)
                {
                    radQuickMode.IsChecked = true;
                }
                else if (Experiment.Run_Program.RunMode == 2)
                {
                    radStandardMode.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Experiments that are not normal are always read-only; normal ones are read-only only
        /// while running or once they have results.
        /// </summary>
        private void controlTargetPanelEnable(PcrDocument doc)
        {
            if (!ExperimentPurpose.IsNormalExperiment(doc.Experiment))
            {
                IsReadOnly = true;
                return;
            }
            if (doc.IsRunning || doc.Experiment.HasResult())
            {
                IsReadOnly = true;
            }
            else
            {
                IsReadOnly = false;
            }
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Only IsRunning changes are acted on. They re-evaluate read-only state, so editing
        /// unlocks again when a run stops and the experiment has no results.
        /// </summary>
        private void BaseDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsRunning")
            {
                var doc = sender as PcrDocument;
                controlTargetPanelEnable(doc);
            }
        }

        /// <summary>
        /// After options are imported, the cover temperature and tube volume boxes are refreshed
        /// from Run_Program as text.
        /// </summary>
        void RunMethodViewModel_OnSetupOptionsImported(object sender, EventArgs e)
        {
            coverTemp.Text = MainPage.BaseDocument.ExperimentViewModel.Experiment.Run_Program.CoverTemp.ToString();
            tubeVolume.Text = MainPage.BaseDocument.ExperimentViewModel.Experiment.Run_Program.TubeVolume.ToString();
        }

        #endregion event handlers

        /// <summary>
        /// Opens the advanced settings dialog for the step in the button's Tag, passing the stage's
        /// MaxExtionBeginCycle and whether editing is allowed.
        /// </summary>
        private void seniorSetting_Click(object sender, RoutedEventArgs e)
        {
            RunStepViewModel rsvm = (sender as Button).Tag as RunStepViewModel;
            int max = rsvm.RunStageViewModel.MaxExtionBeginCycle;
            int min = rsvm.RunStageViewModel.MinExtionBeginCycle;
            int cyle = this.StageList[0].RunStage.CycleCount;
            SeniorSetting seniorSetting = new SeniorSetting(rsvm, max, this.IsEditable);
            seniorSetting.ShowDialog();
        }

        /// <summary>
        /// Returns the culture name of the current Windows Forms input language, which
        /// TmPicker_LostFocus tests for a "zh" prefix.
        /// </summary>
        private string GetCultureType()
        {
            return System.Windows.Forms.InputLanguage.CurrentInputLanguage.Culture.Name;
        }

        /// <summary>
        /// On Return, focus is moved to the DoubleUpDown that raised the key event.
        /// </summary>
        private void TempTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var c = sender as DoubleUpDown;
                if (c != null)
                {
                    c.Focus();
                }
            }
        }

        #region 调用win32API改变输入法

        /// <summary>
        /// Win32 imports used by TmPicker_GotFocus and TmPicker_LostFocus to switch the keyboard
        /// layout while a time picker has focus.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool PostMessage(int hhwnd, uint msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// 加载键盘布局  
        /// </summary>  
        /// <param name="pwszKLID">指向以空结尾的字符串的指针，该字符串包含了来自预定义的 KLID 的十六进制数字字符。此值用作键盘布局的名称。</param>  
        /// <param name="Flags">键盘布局的输入选项，可选下列值。</param>  
        /// <returns></returns>  
        [DllImport("user32.dll")]
        private static extern IntPtr LoadKeyboardLayout(string pwszKLID, uint Flags);

        //设置程序窗口焦点变换后，输入法中文状态改变  
        private const uint WM_INPUTLANGCHANGEREQUEST = 0x50;
        /// <summary>
        /// Posting to HWND_BROADCAST sends the layout-change request to all top-level windows, not
        /// only this one.
        /// </summary>
        private const int HWND_BROADCAST = 0x0000FFFF;
        /// <summary>
        /// Layout identifiers passed to LoadKeyboardLayout; en_US is requested while a time picker
        /// has focus.
        /// </summary>
        private static string en_US = "00000409";
        private static string cn_ZH = "00000804";
        private const uint KLF_ACTIVATE = 1;
        #endregion

        #region 应用到温度范围控制的属性
        /// <summary>
        /// Holds the culture name captured when a time picker gains focus; TmPicker_LostFocus uses
        /// it to pick the layout to request again.
        /// </summary>
        public string CurrentLanguage
        {
            get { return (string)GetValue(CurrentLanguageProperty); }
            set { SetValue(CurrentLanguageProperty, value); }
        }

        public static readonly DependencyProperty CurrentLanguageProperty =
            DependencyProperty.Register("CurrentLanguage", typeof(string), typeof(RunStageSetupControl),
            new PropertyMetadata(null));
        #endregion

        /// <summary>
        /// Records the current input culture first, then broadcasts a request to activate the en_US
        /// layout.
        /// </summary>
        private void TmPicker_GotFocus(object sender, RoutedEventArgs e)
        {
            CurrentLanguage = this.GetCultureType();
            PostMessage(HWND_BROADCAST, WM_INPUTLANGCHANGEREQUEST, IntPtr.Zero, LoadKeyboardLayout(en_US, KLF_ACTIVATE));
            GetCultureType();

        }

        /// <summary>
        /// A saved culture starting with "zh" maps to cn_ZH, and any other culture, or none, maps
        /// to en_US.
        /// </summary>
        private void TmPicker_LostFocus(object sender, RoutedEventArgs e)
        {
            // On leaving the picker, the layout that was active before is broadcast again.
            PostMessage(HWND_BROADCAST, WM_INPUTLANGCHANGEREQUEST, IntPtr.Zero, LoadKeyboardLayout(CurrentLanguage != null && CurrentLanguage.StartsWith("zh") ? cn_ZH : en_US, KLF_ACTIVATE));
        }

        /// <summary>
        /// Sets RunMode to 1, highlights the quick label with the blue style and greys the standard
        /// one. RadStandardMode_Checked mirrors this with RunMode 2.
        /// </summary>
        private void RadQuickMode_Checked(object sender, RoutedEventArgs e)
        {
            this.Experiment.Run_Program.RunMode = 1;
            var blueStyle = (Style)(this.FindResource("CustomBlueFontStyle"));
            txtQuick.Style = blueStyle;
            var grayStyle = (Style)(this.FindResource("CustomGrayFontStyle"));
            txtStd.Style = grayStyle;
        }

        private void RadStandardMode_Checked(object sender, RoutedEventArgs e)
        {
            this.Experiment.Run_Program.RunMode = 2;
            var blueStyle = (Style)(this.FindResource("CustomBlueFontStyle"));
            txtStd.Style = blueStyle;
            var grayStyle = (Style)(this.FindResource("CustomGrayFontStyle"));
            txtQuick.Style = grayStyle;
        }
    }
}
