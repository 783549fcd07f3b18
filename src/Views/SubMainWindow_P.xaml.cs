/*
 * Hosts the steps of one PCR experiment document: a row of step radio buttons, a tab strip (tc)
 * listing the sub-pages of the chosen step, and a frame that shows one page at a time. The
 * constructor sets BaseDocument before PageGroups; the PageGroups setter maps page URIs to
 * data-context keys, subscribes to every PageInfo, and creates the pages up front in navCahce,
 * handing each IPcrSubPage this control and its slice of the experiment view model. Checking a
 * PageInfo or clicking a step button leads to Navigate. Navigate asks the current sub-page whether
 * it may leave, re-selects the old tab through UnNavigate if not, and otherwise swaps the cached
 * page into the frame. The StartBusy overloads show the busy indicator, run the work through an
 * asynchronous delegate call, and post StopBusy back to the dispatcher when the work ends.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.View.Models.Events.Delegates;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.ConsolidatedReports;
using Microsoft.Windows.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using DataGrid = Microsoft.Windows.Controls.DataGrid;
using DataGridCellInfo = Microsoft.Windows.Controls.DataGridCellInfo;
using DataGridSelectionUnit = Microsoft.Windows.Controls.DataGridSelectionUnit;

namespace PellaRa.BridaRa.View.UI.Views
{
    /// <summary>
    /// SubMainWindow_P.xaml 的交互逻辑
    /// </summary>
    public partial class SubMainWindow_P : UserControl, IPcrMainPage, IDisposable, ISubMainWindowPage, INotifyPropertyChanged
    {
        /// <summary>
        /// URI of the page now in the frame. It is null until the first successful Navigate, which
        /// is the only place it changes. Navigate uses it to skip a request for the page already
        /// shown, and UnNavigate uses it to find the tab to re-check.
        /// </summary>
        private string _CurrentUri;

        /// <summary>
        /// The control now in the frame. It can be null when CreateInstance found no type for the
        /// URI, so every use checks it first.
        /// </summary>
        private UserControl _CurrentPage;

        /// <summary>
        /// Page instances keyed by page URI. PreLoadUris fills it, and Navigate adds pages on
        /// demand. Instances are reused, so a page keeps its state between visits. A null entry
        /// records a URI for which no type was found.
        /// </summary>
        private Dictionary<string, UserControl> navCahce = new Dictionary<string, UserControl>(); //已加载页面
        /// <summary>
        /// Maps page URI to DataContextKey. loadDataContext reads it to pick each preloaded page's
        /// view-model slice.
        /// </summary>
        private Dictionary<string, string> dataContextCahce = new Dictionary<string, string>();

        private PcrDocument _BaseDocument;
        private ICollection<PageGroup> _PageGroups;

        /// <summary>
        /// Backing fields for the two enable flags; both start true, and the properties raise
        /// PropertyChanged so bound targets update.
        /// </summary>
        bool _IsExperAnalysisEnable = true;
        bool _IsReportEnable = true;

        /// <summary>
        /// Read-only from outside. This_Loaded reads it back through BaseDocument.MainPage to
        /// restore the selected step.
        /// </summary>
        public string CurrentUri
        {
            get { return _CurrentUri; }
        }

        public UserControl CurrentPage
        {
            get
            {
                return _CurrentPage;
            }
        }

        public bool IsExperAnalysisEnable
        {
            get
            {
                return _IsExperAnalysisEnable;
            }
            set
            {
                _IsExperAnalysisEnable = value;
                OnPropertyChanged("IsExperAnalysisEnable");
            }
        }

        public bool IsReportEnable
        {
            get
            {
                return _IsReportEnable;
            }
            set
            {
                _IsReportEnable = value;
                OnPropertyChanged("IsReportEnable");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Empties only the page cache. The page still in the frame and _CurrentPage stay as they
        /// are, and a later Navigate to any URI creates a fresh instance.
        /// </summary>
        public void Clear()
        {
            navCahce.Clear();
        }

        #region 构造方法
        /// <summary>
        /// Builds only the XAML tree. No command binding is added, and no document or page groups
        /// are set.
        /// </summary>
        public SubMainWindow_P()
        {
            InitializeComponent();
        }


        /// <summary>
        /// 实验主页面的构造方法
        /// </summary>
        /// <param name="pageGroups">实验主页面的页集合</param>
        public SubMainWindow_P(ICollection<PageGroup> pageGroups, PcrDocument baseDoc)
        {
            this.InitializeComponent();
            // Routes RequireNavCommand to this control. OnCanExecuteCommand enables it only for a
            // parameter that differs from the current URI.
            this.CommandBindings.Add(new CommandBinding(Common.ManagedDocumentCommands.RequireNavCommand,
                OnExecuteCommand, OnCanExecuteCommand));
            // The document is assigned before PageGroups because the PageGroups setter preloads
            // pages, and loadDataContext needs BaseDocument.ExperimentViewModel to give them a
            // data context. The MainPage back-reference is what This_Loaded reads.
            this.BaseDocument = baseDoc;
            this.BaseDocument.MainPage = this;
            this.PageGroups = pageGroups;
            // Gene-study layout: shows the GeneStudy panel, hides the normal step strip and
            // collapses its height to 0, checks the gene-study radio, and returns before the
            // initial navigation to the base-info page.
            if (PageGroups.Any(pg => pg.GroupName == UIConsts.GroupName_GeneStudySteup))
            {
                GeneStudy.Visibility = System.Windows.Visibility.Visible;
                NormalPage.Visibility = System.Windows.Visibility.Hidden;
                NormalPage.Height = 0;
                this.geneStudyRadio.IsChecked = true;
                return;
            }
            else
            {
                // Experiments that are not normal lose the sample-info, analysis and report steps.
                // Collapsed, unlike Hidden, frees the space they would take in the strip.
                if (!ExperimentPurpose.IsNormalExperiment(BaseDocument.Experiment))
                {
                    sampleInfoRadio.Visibility = System.Windows.Visibility.Collapsed;
                    experAnalysisRadio.Visibility = System.Windows.Visibility.Collapsed;
                    experReportRadio.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            BaseDocument.Experiment.HasResult();
            
            // Checks the project-info step and then opens the base-info page directly. Navigate
            // returns at once if that page is already current.
            this.projectInfoRadio.IsChecked = true;
            this.Navigate(UIConsts.Uri_Setup_BaseInfoPage);
        }
        #endregion
        /// <summary>
        /// The first Loaded event is skipped because the constructor has already chosen the step.
        /// Later Loaded events, raised when the control is shown again, re-check the step radio
        /// that matches the current URI or its page group.
        /// </summary>
        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isFirstLoad)
            {
                _isFirstLoad = false;
            }
            else//恢复状态代码
            {
                // getCurrentPageGroup returns null while no page has been shown. Otherwise it
                // returns the first group that holds a page with CurrentUri.
                var uri = ((SubMainWindow_P)BaseDocument.MainPage).CurrentUri;
                var currentPageGroup = ((SubMainWindow_P)BaseDocument.MainPage).getCurrentPageGroup();
                #region pageGroup
                // The four setup pages map to their own step buttons. This chain does not return,
                // so the group checks below still run after it.
                if (uri == UIConsts.Uri_Setup_BaseInfoPage)
                {
                    projectInfoRadio.IsChecked = true;
                }
                else if (uri == UIConsts.Uri_Setup_RunMethodPage)
                {
                    programRadio.IsChecked = true;
                }
                else if (uri == UIConsts.Uri_Setup_SampleInfoPage)
                {
                    sampleInfoRadio.IsChecked = true;
                }
                else if (uri == UIConsts.Uri_Setup_PlateSettingPage)
                {
                    plateRadio.IsChecked = true;
                }
                #endregion
                #region 页面内容
                // Running, analysis and report pages are recognised by their group rather than by
                // URI, because each of those steps has several sub-pages.
                if (currentPageGroup.GroupName == UIConsts.GroupName_ProgramRunning)
                {
                    experRunningRadio.IsChecked = true;
                    return;
                }

                if (currentPageGroup.GroupName == UIConsts.GroupName_Analysis)
                {
                    experAnalysisRadio.IsChecked = true;
                    return;
                }

                if (currentPageGroup.GroupName == UIConsts.GroupName_Report)
                {
                    experReportRadio.IsChecked = true;
                    return;
                }
                #endregion
            }
        }

        /// <summary>
        /// True until the first Loaded event has been seen.
        /// </summary>
        private bool _isFirstLoad = true;
        /// <summary>
        /// Width class of the layout last applied, either 1920 or 1280. It starts at 1920, so the
        /// wide branch does nothing until the narrow layout has been applied once.
        /// </summary>
        private int _currentPageSize = 1920;
        /// <summary>
        /// 根据窗口尺寸修改界面
        /// </summary>
        /// <param name="windowWidth"></param>
        private void setPageSize(double windowWidth)
        {
            // In the gene-study layout the normal step strip is hidden, so there is nothing to
            // resize.
            if (PageGroups.Any(pg => pg.GroupName == UIConsts.GroupName_GeneStudySteup))
            {
                return;
            }

            // Two layouts. Any width of 1920 or more gives a 60-high strip, a 270-wide first
            // button, 300-wide others and label left margins of 130 and 170. Anything narrower
            // gives 40, 180, 210, 90 and 120. For example, resizing from 1600 to 1920 switches to
            // the wide layout once, while a later change from 1920 to 2560 returns at the check
            // below.
            if (windowWidth >= 1920)
            {
                if (_currentPageSize == 1920)
                {
                    return;
                }

                _currentPageSize = 1920;

                NormalPage.Height = 60;
                projectInfoRadio.Width = 270;
                // FindName on a template returns null when the template has not been applied yet,
                // hence the null checks. Because _currentPageSize is already updated, a label
                // missed here keeps its old margin until the next layout switch.
                TextBlock projectInfoTb = (TextBlock)projectInfoRadio.Template.FindName("projectBlc", projectInfoRadio);
                if (projectInfoTb != null)
                {
                    projectInfoTb.Margin = new Thickness(130, 0, 8, 0);
                }

                programRadio.Width = 300;
                TextBlock programTb = (TextBlock)programRadio.Template.FindName("programBlc", programRadio);
                if (programTb != null)
                {
                    programTb.Margin = new Thickness(170, 0, 8, 0);
                }

                sampleInfoRadio.Width = 300;
                TextBlock sampleTb = (TextBlock)sampleInfoRadio.Template.FindName("sampleBlc", sampleInfoRadio);
                if (sampleTb != null)
                {
                    sampleTb.Margin = new Thickness(170, 0, 8, 0);
                }

                plateRadio.Width = 300;
                TextBlock plateTb = (TextBlock)plateRadio.Template.FindName("plateBlc", plateRadio);
                if (plateTb != null)
                {
                    plateTb.Margin = new Thickness(170, 0, 8, 0);
                }

                experRunningRadio.Width = 300;
                TextBlock experRunningTb = (TextBlock)experRunningRadio.Template.FindName("experRunningBlc", experRunningRadio);
                if (experRunningTb != null)
                {
                    experRunningTb.Margin = new Thickness(170, 0, 8, 0);
                }

                experAnalysisRadio.Width = 300;
                TextBlock experAnalysisTb = (TextBlock)experAnalysisRadio.Template.FindName("experAnalysisBlc", experAnalysisRadio);
                if (experAnalysisTb != null)
                {
                    experAnalysisTb.Margin = new Thickness(170, 0, 8, 0);
                }

                experReportRadio.Width = 300;
                TextBlock experReportTb = (TextBlock)experReportRadio.Template.FindName("experReportBlc", experReportRadio);
                if (experReportTb != null)
                {
                    experReportTb.Margin = new Thickness(170, 0, 8, 0);
                }
            }
            else
            {
                // Narrow layout; the same steps as the wide branch, with the smaller sizes.
                if (_currentPageSize == 1280)
                {
                    return;
                }

                _currentPageSize = 1280;

                NormalPage.Height = 40;
                projectInfoRadio.Width = 180;
                TextBlock projectInfoTb = (TextBlock)projectInfoRadio.Template.FindName("projectBlc", projectInfoRadio);
                if (projectInfoTb != null)
                {
                    projectInfoTb.Margin = new Thickness(90, 0, 8, 0);
                }

                programRadio.Width = 210;
                TextBlock programTb = (TextBlock)programRadio.Template.FindName("programBlc", programRadio);
                if (programTb != null)
                {
                    programTb.Margin = new Thickness(120, 0, 8, 0);
                }

                sampleInfoRadio.Width = 210;
                TextBlock sampleTb = (TextBlock)sampleInfoRadio.Template.FindName("sampleBlc", sampleInfoRadio);
                if (sampleTb != null)
                {
                    sampleTb.Margin = new Thickness(120, 0, 8, 0);
                }

                plateRadio.Width = 210;
                TextBlock plateTb = (TextBlock)plateRadio.Template.FindName("plateBlc", plateRadio);
                if (plateTb != null)
                {
                    plateTb.Margin = new Thickness(120, 0, 8, 0);
                }

                experRunningRadio.Width = 210;
                TextBlock experRunningTb = (TextBlock)experRunningRadio.Template.FindName("experRunningBlc", experRunningRadio);
                if (experRunningTb != null)
                {
                    experRunningTb.Margin = new Thickness(120, 0, 8, 0);
                }

                experAnalysisRadio.Width = 210;
                TextBlock experAnalysisTb = (TextBlock)experAnalysisRadio.Template.FindName("experAnalysisBlc", experAnalysisRadio);
                if (experAnalysisTb != null)
                {
                    experAnalysisTb.Margin = new Thickness(120, 0, 8, 0);
                }

                experReportRadio.Width = 210;
                TextBlock experReportTb = (TextBlock)experReportRadio.Template.FindName("experReportBlc", experReportRadio);
                if (experReportTb != null)
                {
                    experReportTb.Margin = new Thickness(120, 0, 8, 0);
                }
            }
        }

        void This_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The cast requires this handler to be attached only to this control's own
            // SizeChanged. ActualWidth already holds the new width when the event fires.
            var w = (SubMainWindow_P)sender;
            setPageSize(w.ActualWidth);
        }

        #region Command



        public void Maximized()
        {

        }

        public void Minimized()
        {

        }

        //检验左侧导航能否响应
        void OnExecuteCommand(object sender, ExecutedRoutedEventArgs e)
        {
        }

        void OnCanExecuteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute starts false. It becomes true only when this control is the sender, a
            // parameter is given, and the parameter's text differs from the current URI. Asking
            // for the page already shown therefore stays disabled.
            if (sender == this && e.Parameter != null &&
                e.Parameter.ToString() != _CurrentUri)
            {
                e.CanExecute = true;
            }
        }
        #endregion

        #region MapDataContextKeys
        /// <summary>
        /// Walks every page of every group. Pages with no key are skipped. Because of the
        /// ContainsValue check, the first page found with a given key claims it: if pages A and B
        /// both carry key "X", only A is mapped, and loadDataContext leaves B's Data_Context unset.
        /// </summary>
        private void MapDataContextKeys()
        {
            foreach (var pageGroup in PageGroups)
            {
                foreach (var p in pageGroup.Pages)
                {
                    if (p.DataContextKey != null && !dataContextCahce.ContainsValue(p.DataContextKey))
                    {
                        dataContextCahce.Add(p.PageUri, p.DataContextKey);
                    }
                }
            }
        }

        /// <summary>
        /// Unchecks every invisible page of the group so that a hidden page cannot stay selected. A
        /// null group is ignored.
        /// </summary>
        private void UnSelectHidden(PageGroup parent)
        {
            if (parent == null) return;

            foreach (var item in parent.Pages)
            {
                if (!item.Visibility)
                {
                    item.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Returns the URI of the first page in the group that is checked, visible and has a URI.
        /// It returns null for a null group or when no page qualifies.
        /// </summary>
        private string GetSelectUri(PageGroup parent)
        {
            if (parent == null) return null;

            foreach (var item in parent.Pages)
            {
                if (item.IsChecked && item.Visibility && !string.IsNullOrEmpty(item.PageUri))
                {
                    return item.PageUri;
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Uses First, so CurrentUri must belong to some group whenever it is set.
        /// </summary>
        private PageGroup getCurrentPageGroup()
        {
            if (!string.IsNullOrEmpty(CurrentUri))
                return PageGroups.First(pg => pg.Pages.FirstOrDefault(f => f.PageUri == CurrentUri) != null);

            return null;
        }

        /// <summary>
        /// 后退
        /// </summary>
        /// <returns></returns>
        private void UnNavigate()
        {
            // Runs while CurrentUri still names the page that refused to be left. It finds that
            // page's PageInfo, then selects its group and checks it again so the tabs match the
            // frame. If re-checking raises an IsChecked change, page_PropertyChanged calls
            // Navigate with the current URI, which returns at once.
            PageInfo pageModel = null;
            bool isFound = false;
            //找到达该页面的导航
            foreach (PageGroup pageGrp in PageGroups)
            {
                foreach (PageInfo pageInfo in pageGrp.Pages)
                {
                    if (pageInfo.PageUri == CurrentUri)
                    {
                        pageModel = pageInfo;
                        isFound = true;
                        break;
                    }
                }
                if (isFound)
                {
                    break;
                }
            }
            //跳转至该页面
            // A page that belongs to no group (a step's fallback page) has no tab to check again.
            if (pageModel == null) return;
            pageModel.OwnerPageGroup.IsSelected = true;
            pageModel.IsChecked = true;
        }

        public void NavigateToRun(PcrDocument pcrDoc)
        {
            // Opens the analysis step. It chooses the melt-curve page only when the experiment has
            // melt results but no quantification results. With both kinds of result, or with
            // neither, it chooses the Ct-curve page.
            this.experAnalysisRadio.IsChecked = true;
            if (!pcrDoc.Experiment.HasQuanResult() && (pcrDoc.Experiment.HasMeltResult()))
            {
                this.Navigate(UIConsts.Uri_Analysis_MeltCurvePage);
            }
            else
            {
                Navigate(UIConsts.Uri_Analysis_CtCurvePage);
            }
        }

        /// <summary>Opens the report step on the QC summary page (shown for any experiment with Ct results).</summary>
        public void NavigateToQcSummary()
        {
            // Selects the report step. Visibility is OR-ed, so the QC page is made visible and no
            // page that was visible is hidden. Only the QC page ends up checked, which leads
            // through page_PropertyChanged to Navigate. The report group must exist, since First
            // throws otherwise.
            this.experReportRadio.IsChecked = true;
            foreach (var page in PageGroups.First(pg => pg.GroupName == UIConsts.GroupName_Report).Pages)
            {
                bool qc = page.PageUri == UIConsts.Uri_Report_QcSummaryPage;
                page.Visibility |= qc;
                page.IsChecked = qc;
            }
        }

        /// <summary>
        /// 在当前窗口加载页面。
        /// </summary>
        private void Navigate(string uri)
        {
            // The using block disposes what ProcessWaiting.Start returns on every exit, including
            // the early returns and exceptions.
            using (ProcessWaiting.Start(Application.Current.MainWindow, true))
            {
                try
                {
                    // An empty URI, a missing document or the page already shown leaves everything
                    // unchanged.
                    if (string.IsNullOrEmpty(uri)
                        || BaseDocument == null
                        || uri == _CurrentUri)
                        return;

                    // A page not preloaded is created here. Unlike pages from PreLoadUris, it does
                    // not pass through loadDataContext. A null result is cached too, so the type
                    // lookup is not repeated.
                    if (!navCahce.ContainsKey(uri))
                    {
                        UserControl page = CreateInstance(uri);
                        navCahce.Add(uri, page);
                    }
                    //跳转至下一步前执行前导航方法，如果此方法返回false，则停留在原导航页面。
                    if (_CurrentPage != null && _CurrentPage is IPcrSubPage && !(_CurrentPage as IPcrSubPage).RequireNavigateOut())
                    {
                        this.UnNavigate();
                        return;
                    }
                    //处理进入下一步的操作
                    if (navCahce[uri] != null && navCahce[uri] is IPcrSubPage)
                    {
                        (navCahce[uri] as IPcrSubPage).RequireNavigateIn();
                    }

                    // The current URI changes only after the old page agreed to leave and the new
                    // page was told it is entering. During RequireNavigateIn, CurrentUri still
                    // names the old page.
                    _CurrentUri = uri;
                    // 加载新的页面
                    _CurrentPage = navCahce[uri];

                    // The frame holds at most one child, the current page.
                    frame.Children.Clear();
                    // A page not (yet) in the program leaves the step empty.
                    if (_CurrentPage != null) frame.Children.Add(_CurrentPage);

                    DispatcherHelper.DoEvents();
                    if (_CurrentPage != null && _CurrentPage is IPcrSubPage)
                    {
                        (_CurrentPage as IPcrSubPage).PageNavigated();
                    }
                }
                catch (Exception ex)
                {
                    // CurrentUri in the message is the old page if the failure came before the
                    // switch, and the new one if it came after.
                    AppHelper.Logger.Error("从{0}导航到{1}时发生错误！\n{2}", CurrentUri, uri, ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Strips ".xaml", prefixes this class's namespace, and tries this assembly first, then a
        /// loaded assembly named "View.Windows". For example, "SampleInfoPage.xaml" becomes
        /// "PellaRa.BridaRa.View.UI.Views.SampleInfoPage". It returns null when neither assembly
        /// has the type or the type is not a UserControl. A constructor that throws is logged and
        /// rethrown.
        /// </summary>
        private UserControl CreateInstance(string name)
        {
            try
            {
                name = name.Replace(".xaml", "");

                string ns = this.GetType().Namespace;

                var page = this.GetType().Assembly.CreateInstance(ns + "." + name) as UserControl;
                if (page == null)
                {
                    var asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "View.Windows");
                    if (asm != null)
                    {
                        page = asm.CreateInstance(ns + "." + name) as UserControl;
                    }
                }
                return page;
            }
            catch
            {
                AppHelper.Logger.Error("创建{0}的实例失败!", name);
                throw;
            }
        }

        /// <summary>
        /// Removing before adding keeps a single subscription per PageInfo and group, even when the
        /// same items appear again after PageGroups is reassigned.
        /// </summary>
        private void BindEvents()
        {
            foreach (var pageGroup in PageGroups)
            {
                foreach (var pageInfo in pageGroup.Pages)
                {
                    pageInfo.PropertyChanged -= page_PropertyChanged;
                    pageInfo.PropertyChanged += page_PropertyChanged;
                }
                pageGroup.PropertyChanged -= groupItem_PropertyChanged;
                pageGroup.PropertyChanged += groupItem_PropertyChanged;
            }
        }

        #region EVENT处理方法

        /// <summary>
        /// 设置跳转方向
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void page_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsChecked changes matter, and unchecking does nothing, so navigation happens
            // when a page becomes checked.
            if (e.PropertyName == "IsChecked")
            {
                var pageInfo = sender as PageInfo;
                // Under the Telmerex theme, checking the page "ConsolidReportPage" opens a modal
                // consolidated-report window instead of navigating. If the experiment is missing,
                // has no result, is not a normal experiment, or has changed analysis settings, the
                // handler returns with the page left checked and nothing opened.
                if (ThemeHelper.IsTelmerex() && pageInfo.PageUri == "ConsolidReportPage" && pageInfo.IsChecked)
                {
                    if (BaseDocument.ExperimentViewModel.Experiment == null
                        || !BaseDocument.ExperimentViewModel.Experiment.HasResult()
                        || !ExperimentPurpose.IsNormalExperiment(BaseDocument.ExperimentViewModel.Experiment)
                        || AppCommon.PcrDocuments.Current.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged()
                        )
                        return;

                    var win = new ConsolidatedReportWindow();
                    win.Owner = Application.Current.MainWindow;
                    win.Experiment = BaseDocument.ExperimentViewModel;
                    win.ExperFileName = AppCommon.PcrDocuments.Current.FilePath;
                    win.Experiment.IsInConsolidatedReport = true;
                    win.ShowDialog();
                    // Unchecking after the dialog closes raises IsChecked again, but with false,
                    // so this handler does nothing more.
                    pageInfo.IsChecked = false;
                    return;
                }
                if (pageInfo.IsChecked)
                {
                    Navigate(pageInfo.PageUri);
                }
            }
        }

        /// <summary>
        /// 界面切换时添加的渐变效果
        /// </summary>
        private void frame_Navigated(object sender, NavigationEventArgs e)
        {
            // 取动画资源
            DoubleAnimation da = (DoubleAnimation)this.Resources["MyFadeInAnimationResource"];
            // 开始动画
            frame.BeginAnimation(OpacityProperty, da, HandoffBehavior.SnapshotAndReplace);
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The run manager is shared by all documents, so its IsRunning is copied only when it
            // is running this window's document. Any property change on the manager triggers the
            // copy.
            if (RunExperimentManager.Instance.OwnerDocument == BaseDocument)
            {
                this.BaseDocument.IsRunning = (sender as RunExperimentManager).IsRunning;
            }
        }
        #endregion

        #region 页面公共

        /// <summary>
        /// 获取包含该实验界面的主窗体
        /// </summary>
        /// <returns></returns>
        public PcrDocument BaseDocument
        {
            get { return _BaseDocument; }
            // The handler on the shared run manager is attached once, however often a different
            // document is assigned, and removed in Dispose.
            set
            {
                if (_BaseDocument != value)
                {
                    RunExperimentManager.Instance.PropertyChanged -= Instance_PropertyChanged;
                    RunExperimentManager.Instance.PropertyChanged += Instance_PropertyChanged;
                }
                _BaseDocument = value;
            }
        }

        /// <summary>
        /// 页面组
        /// </summary>
        public ICollection<PageGroup> PageGroups
        {
            get { return _PageGroups; }
            // Setting the groups rebuilds the context map, rewires the change handlers and
            // preloads pages; the order matters because PreLoadUris reads dataContextCahce filled
            // by MapDataContextKeys.
            set
            {
                _PageGroups = value;
                MapDataContextKeys();
                BindEvents();
                PreLoadUris();
            }
        }

        /// <summary>
        /// Selection snapshots per DataGrid, filled by cahceDataGrid and applied by reSetDataGrid.
        /// </summary>
        Dictionary<DataGrid, List<object>> selectItemsDic = new Dictionary<DataGrid, List<object>>();
        Dictionary<DataGrid, IList<DataGridCellInfo>> selectCellsDic = new Dictionary<DataGrid, IList<DataGridCellInfo>>();

        private void cahceDataGrid()
        {
            // Collects every DataGrid below gridLefeNav and drops the previous snapshot. Selected
            // items and cells are copied into new lists, so later selection changes do not alter
            // the snapshot. Grids with nothing selected are not recorded, so reSetDataGrid leaves
            // them alone.
            var dataGrids = gridLefeNav.GetDescendants().Where(d => d is DataGrid).Cast<DataGrid>().ToList();
            selectItemsDic.Clear();
            selectCellsDic.Clear();

            foreach (var item in dataGrids)
            {
                if (item.SelectedItems.Count > 0 && !selectItemsDic.ContainsKey(item))
                {
                    var list = new List<object>();
                    foreach (var selectItem in item.SelectedItems)
                    {
                        list.Add(selectItem);
                    }

                    selectItemsDic.Add(item, list);
                }

                if (item.SelectedCells.Count > 0 && !selectCellsDic.ContainsKey(item))
                {
                    IList<DataGridCellInfo> cellList = new List<DataGridCellInfo>();
                    foreach (var selectItem in item.SelectedCells)
                    {
                        cellList.Add(selectItem);
                    }

                    selectCellsDic.Add(item, cellList);
                }
            }
        }

        private void reSetDataGrid()
        {
            // Replaces each recorded grid's selection with its saved items and cells.
            foreach (var item in selectItemsDic.Keys)
            {
                item.SelectedItems.Clear();

                foreach (var dataItem in selectItemsDic[item])
                {
                    item.SelectedItems.Add(dataItem);
                }
            }

            foreach (var item in selectCellsDic.Keys)
            {
                // Saved cells are applied only when the selection unit is not FullRow; full-row
                // grids are restored from their items alone.
                if (item.SelectionUnit != DataGridSelectionUnit.FullRow)
                {
                    item.SelectedCells.Clear();
                    foreach (var cellItem in selectCellsDic[item])
                    {
                        item.SelectedCells.Add(cellItem);
                    }
                }
            }
        }

        /// <summary>
        /// 显示忙
        /// </summary>
        public void StartBusy(string str)
        {
            // Touches busyIndicator directly, so it must run on the UI thread.
            this.busyIndicator.BusyContent = str;
            this.busyIndicator.IsBusy = true;
            DispatcherHelper.DoEvents();
        }

        public void StartBusy()
        {
            // Shows the indicator with empty content.
            StartBusy("");
        }
        /// <summary>
        /// 结束忙，显示正常
        /// </summary>
        public void StopBusy()
        {
            // Only clears IsBusy; the busy text stays until the next StartBusy.
            this.busyIndicator.IsBusy = false;
        }

        /// <summary>
        /// 页面处理繁重数据或者等待耗时操作完成前显示忙界面
        /// </summary>
        public void StartBusy(Action a, string busyString)
        {
            // The work runs through the delegate's BeginInvoke, away from the UI thread. The
            // finally in createDele posts StopBusy at Background priority, so the indicator clears
            // even when the work throws.
            StartBusy(busyString);
            var d = this.createDele(a);
            // EndInvoke runs on the UI thread, where an exception of the work is shown as an error.
            d.BeginInvoke(r => Dispatcher.BeginInvoke(new Action(() => d.EndInvoke(r))), null);
        }

        public void StartBusy(Action a, AsyncCallback ac, string busyString)
        {
            // ac runs on the worker thread after the work. StopBusy is only posted to the
            // dispatcher, so ac may run before or after the indicator actually clears.
            StartBusy(busyString);
            var d = this.createDele(a);
            d.BeginInvoke(ac, null);
        }

        public void StartBusy<T>(Func<T> a, AsyncCallback ac, string busyString)
        {
            StartBusy(busyString);
            // The result holder is passed as the async state, so ac reads the value from the
            // IAsyncResult's AsyncState as BusyExecReslut<T>. Result keeps its default if the
            // function throws.
            BusyExecReslut<T> res = new BusyExecReslut<T>();
            var d = this.createDele(a, res);
            d.BeginInvoke(ac, res);
        }

        private NoArgDelegate createDele<T>(Func<T> a, BusyExecReslut<T> res)
        {
            // The closure writes the function's return value into the shared holder before
            // StopBusy is posted.
            return delegate()
            {
                try
                {
                    res.Result = a();
                }
                finally
                {
                    this.busyIndicator.Dispatcher.BeginInvoke(DispatcherPriority.Background, new NoArgDelegate(this.StopBusy));
                }
            };
        }
        private NoArgDelegate createDele(Action a)
        {
            return delegate()
            {
                try
                {
                    a();
                }
                finally
                {
                    this.busyIndicator.Dispatcher.BeginInvoke(DispatcherPriority.Background, new NoArgDelegate(this.StopBusy));
                }
            };
        }

        

        void loadDataContext(UserControl p, string pageUri)
        {
            // Only IPcrSubPage pages are set up, and only while their MainPage is still unset, so
            // a page is prepared at most once. Data_Context is set only when the URI has a mapped
            // key and the document has a view model.
            if (p is IPcrSubPage)
            {
                var subPage = (IPcrSubPage)p;
                if (subPage.MainPage == null)
                {
                    subPage.MainPage = this;
                    if (dataContextCahce.ContainsKey(pageUri) && BaseDocument != null
                        && BaseDocument.ExperimentViewModel != null)
                    {
                        subPage.Data_Context = BaseDocument.ExperimentViewModel.Get(dataContextCahce[pageUri]);
                    }
                }
            }
        }
        /// <summary>
        /// Creates every page that has a URI and is not yet cached. A null instance is cached as
        /// well, and loadDataContext does nothing for it because the type check fails.
        /// </summary>
        private void PreLoadUris()
        {
            foreach (var item in PageGroups)
            {
                foreach (var p in item.Pages)
                {
                    if (!string.IsNullOrEmpty(p.PageUri) && !navCahce.ContainsKey(p.PageUri))
                    {
                        var page = CreateInstance(p.PageUri);
                        navCahce.Add(p.PageUri, page);
                        loadDataContext(page, p.PageUri);
                    }
                }
            }
        }

        /// <summary>
        /// Registered with no metadata, so ExperimentName defaults to null.
        /// </summary>
        public static readonly DependencyProperty ExperimentNameDependency = DependencyProperty.Register("ExperimentName", typeof(string), typeof(SubMainWindow_P));
        public string ExperimentName
        {
            get { return (string)GetValue(ExperimentNameDependency); }
            set { SetValue(ExperimentNameDependency, value); }
        }
        #endregion

        #region Dispose
        public  void Dispose()
        {
            // Empties the frame, detaches the page handlers and clears each group's Pages and the
            // group collection itself. These are the collections passed in, so other holders see
            // them emptied too. Cached pages that implement IDisposable are then disposed, and the
            // handler on the shared run manager is removed. A second call finds everything empty.
            this._CurrentPage = null;

            frame.Children.Clear();
            foreach (var item in PageGroups)
            {
                foreach (var page in item.Pages)
                {
                    page.PropertyChanged -= page_PropertyChanged;
                }
                item.Pages.Clear();
            }
            
            this.PageGroups.Clear();
            foreach (var item in navCahce)
            {
                if (item.Value is IDisposable)
                    (item.Value as IDisposable).Dispose();
            }
            navCahce.Clear();
            RunExperimentManager.Instance.PropertyChanged -= Instance_PropertyChanged;
        }

        #endregion

        private void btnShowHidden_Click(object sender, RoutedEventArgs e)
        {
        }

        #region PageGroup Btn event
        /// <summary>
        /// 项目信息页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProjectInfoBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setup steps have no sub-page tabs, so the tab strip is emptied.
            if (tc != null)
            {
                tc.ItemsSource = null;
            }
            Navigate(UIConsts.Uri_Setup_BaseInfoPage);
        }

        /// <summary>
        /// 实验设置页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExperSetBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tc != null)
            {
                tc.ItemsSource = null;
            }
            Navigate(UIConsts.Uri_Setup_RunMethodPage);
        }

        private void PlateWellSetBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tc != null)
            {
                tc.ItemsSource = null;
            }
            // The navigation is posted to the dispatcher at Normal priority, so it runs after this
            // click handler returns rather than inside it.
            Action action = () =>
            {
                Navigate(UIConsts.Uri_Setup_PlateSettingPage);
            };
            Application.Current.Dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
        }

        /// <summary>
        /// 样本信息页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SampleInfoBtn_Click(object sender, RoutedEventArgs e)
        {
            if (tc != null)
            {
                tc.ItemsSource = null;
            }
            Navigate(UIConsts.Uri_Setup_SampleInfoPage);
        }

        /// <summary>
        /// 实验运行页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExperRunningBtn_Click(object sender, RoutedEventArgs e)
        {
            // Fills the tab strip with the running group's pages, then posts navigation to the
            // checked page. It falls back to the run-method page when the group has no pages. A
            // non-empty group needs a checked page, since First throws otherwise.
            var ExperRunningPages = PageGroups.First(pg => pg.GroupName == UIConsts.GroupName_ProgramRunning).Pages;
            tc.ItemsSource = ExperRunningPages;
            Action action;
            if (ExperRunningPages.Count > 0)
            {
                action = () =>
                {
                    Navigate(ExperRunningPages.First(p => p.IsChecked).PageUri);
                };
            }
            else
            {
                action = () =>
                {
                    Navigate(UIConsts.Uri_RunRunMethodPage);
                };
            }

            Application.Current.Dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
        }

        /// <summary>
        /// 实验分析页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExperAnalysisBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern for analysis, but the target page must be both checked and visible.
            var AnalysisPage = PageGroups.First(pg => pg.GroupName == UIConsts.GroupName_Analysis).Pages;
            tc.ItemsSource = AnalysisPage;
            Action action;
            if (AnalysisPage.Count > 0)
            {
                action = () =>
                {
                    Navigate(AnalysisPage.First(p => p.IsChecked && p.Visibility).PageUri);
                };
            }
            else
            {
                action = () =>
                {
                    Navigate(UIConsts.Uri_Analysis_CtCurvePage);
                };
            }

            Application.Current.Dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
         }

        /// <summary>
        /// 报告设置页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExperReportBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern for the report group, with the report-design page as the fallback.
            var ReportDesignPage = PageGroups.First(pg => pg.GroupName == UIConsts.GroupName_Report).Pages;
            tc.ItemsSource = ReportDesignPage;
            Action action;
            if (ReportDesignPage.Count > 0)
            {
                action = () =>
                {
                    Navigate(ReportDesignPage.First(p => p.IsChecked && p.Visibility).PageUri);
                };
            }
            else
            {
                action = () =>
                {
                    Navigate(UIConsts.Uri_Report_ReportDesignPage);
                };
            }

            Application.Current.Dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
        }

        private void GeneStudyBtn_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other step handlers, this one navigates at once instead of through the
            // dispatcher, and it does nothing while PageGroups is null.
            if (PageGroups != null)
            {
                var geneStudyPages = PageGroups.First(pg => pg.GroupName == UIConsts.GroupName_GeneStudySteup).Pages;
                tc.ItemsSource = geneStudyPages;

                if (geneStudyPages.Count > 0)
                {
                    Navigate(geneStudyPages.First(p => p.IsChecked).PageUri);
                }
                else
                {
                    Navigate(UIConsts.Uri_GeneStudy_SetupPage);
                }
            }
        }

        #endregion

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {

        }
        #region 左侧事件
        void groupItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        #endregion
    }
}
