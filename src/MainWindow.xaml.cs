/*
 * Runs the main application window: a strip of PCR document tabs bound to the shared
 * AppCommon.PcrDocuments collection, a status bar, a popup message area, an idle-logout timer and
 * the routed command bindings behind the menus. The constructor subscribes to collection, message
 * and user events, registers every command group through RegisterCommands, and puts the login
 * layer over the content. Window_ContentRendered then starts a background instrument auto-connect
 * thread and shows the login. CanExecute handlers read the current document, its experiment, the
 * instrument or the logged-in user, and Executed handlers act on that same current document,
 * mostly logging exceptions and showing them in an error box. Slow file, analysis and instrument
 * work runs inside WaitBoxHelper.WaitBox.Process, and new documents are opened back on the
 * application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PellaRa.BridaRa.Algorithms.Misc.PcrArchive;
using PellaRa.BridaRa.Commons.Log;
using PellaRa.BridaRa.Commons.Utility;
using PellaRa.BridaRa.CustomizedView.FileDlg;
using PellaRa.BridaRa.CustomizedView.FileDlg.FileNameOperations;
using PellaRa.BridaRa.CustomizedView.WaitBox;
using PellaRa.BridaRa.HRMSharp;
using PellaRa.BridaRa.I18N;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.Configs;
using PellaRa.BridaRa.Services.ConfigStorage;
using PellaRa.BridaRa.Services.DataQuery;
using PellaRa.BridaRa.Services.OperationLogSystem;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Controllers;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using PellaRa.BridaRa.View.Models;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models.EventArgsSet;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Views;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using PellaRa.BridaRa.View.UI.Common;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Microsoft.Windows.Controls;
using PellaRa.BridaRa.View.UI.Windows;
using PellaRa.BridaRa.View.UI.Views.ReportTemplates;
using System.Reflection.Emit;
using ExperimentEditHelpers = PellaRa.BridaRa.Services.ExperimentEditHelpers;

namespace PellaRa.BridaRa.View.UI
{
    public partial class MainWindow : Window, IMainWindow
    {
        /// <summary>
        /// Tooltip of the document that owns the popup message on display;
        /// PcrDocuments_DocumentRemoved compares against it to drop the message when that document
        /// is closed.
        /// </summary>
        string DocToolTip = null;

        /// <summary>
        /// Static alias of the shared collection taken when the type is initialised, so
        /// PcrDocuments and AppCommon.PcrDocuments refer to the same object throughout this class.
        /// </summary>
        static PcrDocumentCollection PcrDocuments = AppCommon.PcrDocuments;
        /// <summary>
        /// Background thread started in Window_ContentRendered; disConnect, OnExecuteConnectCommand
        /// (through disConnect) and MainWindow_Closing abort it if it is still running.
        /// </summary>
        private Thread AutoConnectThread;
        /// <summary>
        /// Overlay layer over ViewContent; it holds the login control, which ShowLogin and
        /// CloseLogin show and hide under the name "Login".
        /// </summary>
        private JLayer _jLayer;
        private UserLoginWindow_W _loginControl;
        /// <summary>
        /// Raised by FireOnSampleAutoCompleteColumnChanged after the sample column dialog is
        /// confirmed with OK.
        /// </summary>
        public System.EventHandler OnSampleAutoCompleteColumnChanged;
        /// <summary>
        /// Idle-logout time in minutes. Every handler that starts or restarts the timer first
        /// checks LogoutTime &gt; 0, so zero or a negative value keeps the idle logout off.
        /// </summary>
        private int LogoutTime;
        /// <summary>
        /// Idle-logout countdown. Each user activity restarts it with Stop then Start, and when it
        /// fires Timer_Tick logs the user out and shows the login again.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Singleton whose MessageChanged event drives the popup shown in messageCtrlPlaceHolder.
        /// </summary>
        private Common.MessageManager MessageManager = Common.MessageManager.Instance;

        /// <summary>
        /// True only for a real document: false when there is no current document or when the
        /// current one is the Home tab or of unknown type.
        /// </summary>
        public bool IsCurrentDocument
        {
            get
            {
                // The null test comes first so the type checks never read a missing Current.
                return AppCommon.PcrDocuments.Current != null && AppCommon.PcrDocuments.Current.DocumentType != PcrDocumentType.UNKNOW && AppCommon.PcrDocuments.Current.DocumentType != PcrDocumentType.HOME;
            }
        }
        private enum CheckAndDoMetroUICommandResult
        {
            Success,
            Failed,
            NotMetroUICommand
        };

        /// <summary>
        /// Read once in the constructor; later changes come in through UserLogoutTimeChanged
        /// instead.
        /// </summary>
        private static int GetIntervalTime()
        {
            return UserManager.Instance.LogoutTime();
        }

        /// <summary>
        /// With no subscriber the delegate is null, so the call does nothing rather than throw.
        /// </summary>
        public void FireOnSampleAutoCompleteColumnChanged()
        {
            if (this.OnSampleAutoCompleteColumnChanged != null)
            {
                this.OnSampleAutoCompleteColumnChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// All three analysis commands share one CanExecute handler, which treats QcSummary with an
        /// extra rule.
        /// </summary>
        private void RegisterAnalysisCommands()
        {
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.AnalysisSettings, OnExecuteAnalysisSettingsCommand, OnCanExecuteAnalysisCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.Analyze, OnExecuteAnalyzeCommand, OnCanExecuteAnalysisCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.QcSummary, OnExecuteQcSummaryCommand, OnCanExecuteAnalysisCommand));
        }
        /// <summary>
        /// Decides only when the window itself is the sender; otherwise CanExecute keeps its
        /// default of false. An analysis command needs a finished run with a result, and the
        /// current page must belong to the Analysis or Report group.
        /// </summary>
        private void OnCanExecuteAnalysisCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            if (sender == this)
            {
                Experiment exp = GetCurrentExperiment();
                // An experiment that is running or has not started gives nothing to analyse, so
                // the commands stay off.
                if (exp == null || !exp.HasResult() || exp.RunState != RunStatus.FINISH)
                {
                    e.CanExecute = false;
                }
                else
                {
                    // Current cannot be null here, since GetCurrentExperiment returned an
                    // experiment read from it.
                    string groupName = AppCommon.PcrDocuments.Current.PcrPageNavigator.GetCurrentPageGroupName();
                    if (!(groupName == UIConsts.GroupName_Analysis || groupName == UIConsts.GroupName_Report))
                    {
                        e.CanExecute = false;
                    }
                    else
                    {
                        // The QC summary shows quantitative results, so it also needs such a
                        // result and analysis settings that are unchanged since the last analysis.
                        if (e.Command == ManagedDocumentCommands.QcSummary)
                        {
                            if (!AppCommon.PcrDocuments.Current.Experiment.HasQuanResult() ||
                                AppCommon.PcrDocuments.Current.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
                            {
                                e.CanExecute = false;
                                return;
                            }
                        }
                        e.CanExecute = true;
                    }
                }
            }
        }
        private void OnExecuteAnalysisSettingsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Handled is set before the dialog opens, so the command stops routing even when the
            // dialog throws.
            e.Handled = true;
            try
            {
                UIAnalysisHelper.ShowAnalysisSettings(AppCommon.PcrDocuments.Current);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteAnalyzeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                // Runs the analysis on the current document; the null and false arguments are
                // passed to UIAnalysisHelper.Analyze unchanged.
                UIAnalysisHelper.Analyze(AppCommon.PcrDocuments.Current, null, false);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// Has no catch: an exception still leaves the handler, but the finally block clears the
        /// consolidated-report flag first.
        /// </summary>
        private void OnExecuteQcSummaryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                // Only a SubMainWindow_P main page can navigate to the QC summary; for any other
                // page nothing happens.
                var page = PcrDocuments.Current.MainPage as SubMainWindow_P;
                if (page != null)
                {
                    page.NavigateToQcSummary();
                }
            }
            finally
            {
                // Cleared whether or not the navigation succeeded, so the view model never stays
                // marked as inside a consolidated report.
                PcrDocuments.Current.ExperimentViewModel.IsInConsolidatedReport = false;
            }
        }
        public MainWindow()
        {
            // The collection handlers are subscribed before InitNavDocument, so adding and
            // selecting the Home tab already runs them and sets the title and path.
            InitializeComponent();
            this.Closing += MainWindow_Closing;

            PcrDocuments.CurrentChanged += PcrDocuments_CurrentChanged;
            PcrDocuments.CollectionChanged += PcrDocuments_CollectionChanged;
            PcrDocuments.DocumentRemoved += PcrDocuments_DocumentRemoved;
            InitNavDocument();
            // Must run after InitializeComponent, because the command bindings and input gestures
            // go on this window.
            RegisterCommands();

            // Every change of the shared message replaces the popup through
            // MessageManager_MessageChanged.
            MessageManager.MessageChanged += MessageManager_MessageChanged;

            // The first callback shows or hides the indeterminate progress bar pb when a wait
            // starts or ends; the second passes progress steps to pb.ProcessForward.
            ProcessWaiting.Initialize(isShow =>
            {
                if (isShow)
                {
                    this.pb.IsIndeterminate = true;
                    this.pb.Visibility = Visibility.Visible;
                }
                else
                {
                    this.pb.IsIndeterminate = false;
                    this.pb.Visibility = Visibility.Collapsed;
                }
            }, forward =>
            {
                this.pb.ProcessForward(forward);
            });

            // The controller receives this window in its constructor; the window keeps no
            // reference to it.
            new InstrumentStatusController(this);
            // Resizing the status grid changes the width left for the path, so the path is
            // shortened again.
            statusGrid.SizeChanged += statusGrid_SizeChanged;

            // The login control is placed in the layer once; later logins only show and hide it.
            _jLayer = new JLayer(ViewContent);
            _loginControl = new Windows.UserLoginWindow_W(_jLayer);
            _jLayer.Add(_loginControl);
            // The handler attached here, Instance_ManagerInitialized, has an empty body.
            OperatorLogManager.Instance.ManagerInitialized += Instance_ManagerInitialized;


            // DefaultAdmin runs before the login and logout events are subscribed, so anything it
            // raises does not reach this window's handlers.
            UserManager.Instance.DefaultAdmin();
            //用户登录
            UserManager.Instance.UserLoginChanged += Instance_UserLoginChanged;
            //用户登出
            UserManager.Instance.UserLogoutChanged += Instance_UserLogoutChanged;

            UserManager.Instance.UserLogoutTimeChanged += Instance_UserLogoutTimeChanged;
            // Uses the logout time stored for the user at start-up; zero leaves the timer interval
            // unset, and no code starts the timer while LogoutTime is not positive.
            LogoutTime = GetIntervalTime();

            timer.Tick += Timer_Tick;
            if (LogoutTime != 0)
                timer.Interval = TimeSpan.FromMinutes(LogoutTime);
            // Preview: buttons handle MouseDown, and a click on one is activity too.
            this.PreviewMouseDown += MainWindow_MouseDown;
            // Key presses and wheel turns also count as activity and restart the idle countdown.
            this.KeyDown += MainWindow_KeyDown;
            this.MouseWheel += MainWindow_MouseWheel;
            // Deactivated, not LostFocus, which bubbles up from every control that loses focus.
            this.Deactivated += MainWindow_LostFocus;
            // Coming back to the window restarts the countdown that Deactivated stopped.
            Activated += MainWindow_Activated;
        }

        /// <summary>
        /// Stores the new logout minutes. While a user is logged in and the value is positive, the
        /// timer gets the new interval and restarts from now; otherwise it is stopped. For example,
        /// changing to 5 while logged in logs the user out after 5 idle minutes from this moment.
        /// </summary>
        private void Instance_UserLogoutTimeChanged(object sender, CustomEventArgs<int> e)
        {
            LogoutTime = e.Arg;
            if (UserManager.Instance.IsLogin && LogoutTime > 0)
            {
                timer.Interval = TimeSpan.FromMinutes(e.Arg);
                // Stop then Start makes the countdown begin again from the current moment rather
                // than carry on from an earlier start.
                timer.Stop();
                timer.Start();
            }
            else
                timer.Stop();
        }

        /// <summary>
        /// Activity handler: while logged in with a positive logout time, the countdown restarts
        /// from now.
        /// </summary>
        private void MainWindow_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (UserManager.Instance.IsLogin && LogoutTime > 0)
            {
                timer.Stop();
                timer.Start();
            }
        }

        /// <summary>
        /// Same restart as the mouse handlers; a key press shows the user is present.
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (UserManager.Instance.IsLogin && LogoutTime > 0)
            {
                timer.Stop();
                timer.Start();
            }
        }

        /// <summary>
        /// Returning to the window restarts the countdown at its full length, so time spent in
        /// other windows is never counted.
        /// </summary>
        private void MainWindow_Activated(object sender, EventArgs e)
        {
            if (UserManager.Instance.IsLogin && LogoutTime > 0)
            {
                timer.Stop();
                timer.Start();
            }
        }

        /// <summary>
        /// Wired to Deactivated. The timer is stopped without any login check, so a user can never
        /// be logged out while another application has focus.
        /// </summary>
        private void MainWindow_LostFocus(object sender, EventArgs e)
        {
            timer.Stop();
        }

        /// <summary>
        /// Refreshes the login control's data before the layer is shown, so it presents current
        /// values each time; 0.5 and false are passed to JLayer.Show as they stand.
        /// </summary>
        public void ShowLogin()
        {
            _loginControl.InitDataSource();
            _jLayer.Show("Login", 0.5, false);

        }


        /// <summary>
        /// Hides the same named layer that ShowLogin shows.
        /// </summary>
        public void CloseLogin()
        {
            _jLayer.Hide("Login");
        }



        /// <summary>
        /// Wired to PreviewMouseDown, so the click is seen even when a button handles the bubbling
        /// MouseDown.
        /// </summary>
        private void MainWindow_MouseDown(object sender, MouseEventArgs e)
        {
            if (UserManager.Instance.IsLogin && LogoutTime > 0)
            {
                timer.Stop();
                timer.Start();
            }
        }


        private void Instance_ManagerInitialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the new user's name and starts the idle countdown only when a positive logout time
        /// is configured.
        /// </summary>
        private void Instance_UserLoginChanged(object sender, CustomEventArgs<AppUser> e)
        {
            Console.WriteLine("-------------Instance_UserLoginChanged-----------------");
            lblUserName.Content = UserManager.Instance.LoginUser.UserName;

            if (LogoutTime > 0)
            {
                timer.Start();
            }
            else
                timer.Stop();
        }

        /// <summary>
        /// Idle time has run out: the user is logged out and the login layer is shown. Timer_Tick
        /// does not stop the timer itself.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            UserManager.Instance.Logout();
            ShowLogin();
        }

        /// <summary>
        /// Clears the shown user name and stops the countdown, so no further ticks come until the
        /// next login starts the timer again.
        /// </summary>
        private void Instance_UserLogoutChanged(object sender, CustomEventArgs<AppUser> e)
        {
            lblUserName.Content = "";
            timer.Stop();
        }

        /// <summary>
        /// Removing the document that owns the popup sets the message to null, which closes the
        /// popup through MessageChanged. The match is by tooltip text, so any document with the
        /// same tooltip also clears it. Focus then returns to the tab list.
        /// </summary>
        private void PcrDocuments_DocumentRemoved(object sender, DocumentRemovedEventArgs e)
        {
            if (e.Document.Tooltip == DocToolTip)
                MessageManager.Instance.Message = null;
            NavListBox.Focus();
        }

        /// <summary>
        /// Column widths depend on the grid size, so the space for the path is measured again.
        /// </summary>
        private void statusGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResetDocumentPath();
        }

        /// <summary>
        /// Writes the current document's full path into docFullPath, shortened from the middle when
        /// it is too wide. Home, unknown or unsaved documents show an empty string.
        /// </summary>
        public void ResetDocumentPath()
        {
            string path = string.Empty;
            if (this.IsCurrentDocument)
            {
                path = AppCommon.PcrDocuments.Current.FilePath;

                if (!string.IsNullOrEmpty(path))
                {
                    // Measures text in pixels with docFullPath's own font, family, style, weight,
                    // stretch and size, so the measurement matches what is drawn; the width
                    // includes trailing spaces and is truncated to an int.
                    Func<string, int> fGetWidth = text =>
                    {
                        FormattedText formattedText = new FormattedText(text, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface(this.docFullPath.FontFamily, this.docFullPath.FontStyle, this.docFullPath.FontWeight, this.docFullPath.FontStretch), this.docFullPath.FontSize, Brushes.Black);

                        return (int)formattedText.WidthIncludingTrailingWhitespace;
                    };

                    // Column 2 holds the path; 30 pixels of it are kept free as a margin.
                    int displayWidth = (int)this.statusGrid.ColumnDefinitions[2].ActualWidth - 30;
                    int pathWidth = fGetWidth(path);

                    // When the path is too wide, its tail is kept and the middle is replaced by
                    // the root plus "...". For example, with 500 pixels available and "C:\...",
                    // which measures 20, 480 pixels are left for the tail. Characters are added
                    // from the end until that budget goes negative, and the path is cut just after
                    // that character.
                    if (pathWidth > displayWidth)
                    {
                        // Path.GetPathRoot gives "C:\" for a local path and the server and share
                        // part for a UNC path, so the prefix keeps the drive or share visible.
                        string preText = string.Format("{0}...", Path.GetPathRoot(path));

                        int rest = displayWidth - fGetWidth(preText);

                        char[] chars = path.ToCharArray();

                        // Characters are measured one at a time, so their sum can differ from the
                        // width of the whole string. If the loop ends without the budget going
                        // negative, the path is shown whole; if the prefix alone is wider than the
                        // space, the first character tried makes the budget negative and only the
                        // prefix, such as "C:\...", remains.
                        for (int i = chars.Length - 1; i >= 0; i--)
                        {
                            rest -= fGetWidth(chars[i].ToString());
                            if (rest < 0)
                            {
                                path = preText + path.Substring(i + 1);
                                break;
                            }
                        }
                    }
                }
            }
            this.docFullPath.Text = path;
        }

        /// <summary>
        /// The getter reads statusBar.Text, while the setter replaces the content of gridStatusBar
        /// through setStatusContent.
        /// </summary>
        public string StatusBarString
        {
            get { return this.statusBar.Text; }
            set { setStatusContent(value); }
        }

        public Panel StatusPanel
        {
            get { return this.gridStatusBar; }
        }

        /// <summary>
        /// Non-empty text is wrapped in a new TextBlock; null or empty text clears the panel. The
        /// cast to UIElement selects the other overload rather than recursing into this one.
        /// </summary>
        private void setStatusContent(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                TextBlock tb = new TextBlock();
                tb.Text = text;
                setStatusContent(tb);
            }
            else
            {
                setStatusContent((UIElement)null);
            }
        }

        /// <summary>
        /// The panel holds at most one element: whatever was there is removed before the new one is
        /// added.
        /// </summary>
        private void setStatusContent(UIElement element)
        {
            this.gridStatusBar.Children.Clear();
            if (element != null)
            {
                this.gridStatusBar.Children.Add(element);
            }
        }
        /// <summary>
        /// Builds "AppTitle - name": the experiment name when the current document has an
        /// experiment, otherwise the study name, otherwise the plain application title. For
        /// example, an experiment named Run1 gives "AppTitle - Run1".
        /// </summary>
        public void ResetWindowTitle()
        {
            string title = AppHelper.Config.Setting.AppTitle;
            Experiment exper = GetCurrentExperiment();
            if (exper != null)
            {
                title = string.Format("{0} - {1}", title, exper.Experiment_Property.Name);
            }
            else if (AppCommon.PcrDocuments.Current.StudyViewModel != null)
            {
                title = string.Format("{0} - {1}", title, AppCommon.PcrDocuments.Current.StudyViewModel.StudyName);
            }

            this.Title = title;
        }

        public void SetAnalysisSettingChangedMsg()
        {
            setSettingChangeMessage();
        }
        /// <summary>
        /// Clears every child of gridStatusBar, so any status text set through StatusBarString also
        /// goes.
        /// </summary>
        public void ClearAnalysisSettingChangedMsg()
        {
            this.gridStatusBar.Children.Clear();
        }
        /// <summary>
        /// Panel holding the "analyse again" message, built once and reused. Its highlight
        /// storyboard is started when it is first built and repeats forever, so showing the panel
        /// again needs no new animation.
        /// </summary>
        StackPanel messageSpBackup = null;
        /// <summary>
        /// Builds the red message with its pulsing opacity on first use, then only places the
        /// cached panel back into the status bar.
        /// </summary>
        private void setSettingChangeMessage()
        {
            if (messageSpBackup == null)
            {
                StackPanel sp = new StackPanel();
                sp.Margin = new Thickness(10, 5, 0, 0);
                sp.Orientation = Orientation.Horizontal;

                TextBlock tb = new TextBlock();
                // Starts at 0.4, the value of the first key frame, so the animation does not jump
                // when it begins.
                tb.Opacity = 0.4;
                var sb = getHighlightSB(tb);
                tb.Foreground = Brushes.Red;
                tb.Text = I18nHelper.GetMessage("Analysis.SettingHasChangedReAnalysisPlz");
                sp.Children.Add(tb);

                sb.Begin();

                messageSpBackup = sp;
            }

            setStatusContent(messageSpBackup);
        }

        /// <summary>
        /// Pulses the text opacity: after a 0.1 s delay it is 0.4 at 0.1 s, rises to 1 by 0.5 s and
        /// holds until 0.9 s. AutoReverse then plays it back down to 0.4, and
        /// RepeatBehavior.Forever repeats the cycle for as long as the storyboard runs.
        /// </summary>
        private Storyboard getHighlightSB(TextBlock tb)
        {
            var opAni = new DoubleAnimationUsingKeyFrames();
            opAni.BeginTime = TimeSpan.FromSeconds(0.1);
            Storyboard.SetTarget(opAni, tb);
            PropertyPath pathOp = new PropertyPath("(UIElement.Opacity)");
            Storyboard.SetTargetProperty(opAni, pathOp);

            var opkeyFrame1 = new SplineDoubleKeyFrame(0.4, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1)));
            var opkeyFrame2 = new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5)));
            var opkeyFrame3 = new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.9)));
            opAni.KeyFrames.Add(opkeyFrame1);
            opAni.KeyFrames.Add(opkeyFrame2);
            opAni.KeyFrames.Add(opkeyFrame3);
            return new Storyboard { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever, Children = { opAni } };
        }
        /// <summary>
        /// Registers every command group first, then the About, Help and language commands. The
        /// logging handler is attached last, so only bindings present at that moment get it, and
        /// only when Info logging is enabled at construction.
        /// </summary>
        private void RegisterCommands()
        {
            RegisterFileCommands();
            RegisterInstrumentCommands();
            RegisterToolCommands(); RegisterAnalysisCommands();
            RegisterReportCommands();
            RegisterDataSummaryCommands();
            RegisterUpperCommands();


            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.About, OnExecuteAboutCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.HelpContent, OnExecuteHelpContentCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.SwitchLanguage, OnExecuteSwitchLanguageCommand, OnCanExecuteSwitchLanguageCommand));

            if (AppHelper.Logger.IsInfoEnabled)
            {
                // One shared handler is added to each binding's Executed event next to its own
                // handler, so every executed command is logged once.
                ExecutedRoutedEventHandler handler = (sender, e) => { LogExecutedRoutedEvent(sender, e); };
                foreach (var binding in this.CommandBindings)
                {
                    ((CommandBinding)binding).Executed += handler;
                }
            }
        }

        /// <summary>
        /// Logs the command name, when it is a RoutedCommand, with the sender and parameter. The
        /// namespace prefix is removed from the sender's text, so
        /// "PellaRa.BridaRa.View.UI.MainWindow" is logged as "MainWindow"; a null sender is logged
        /// as an empty string.
        /// </summary>
        private static void LogExecutedRoutedEvent(object sender, ExecutedRoutedEventArgs e)
        {
            string command = null;
            var routedCommand = e.Command as RoutedCommand;
            if (routedCommand != null)
            {
                command = routedCommand.Name;
            }
            var senderName = (sender ?? "").ToString();
            const string prefix = "PellaRa.BridaRa.View.UI.";
            if (senderName.StartsWith(prefix))
            {
                senderName = senderName.Substring(prefix.Length);
            }
            AppHelper.Logger.Info("[excute], Sender:{0}, Command:{1}, Parameter:{2}", senderName, command, e.Parameter);
        }

        private void OnExecuteAboutCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog receives the configured number of valid channels and opens modal over the
            // main window.
            Window w = new Windows.About_W(AppHelper.Config.Setting.Channel.ValidChannelCount);
            w.Owner = this;
            w.ShowDialog();
        }
        private void OnExecuteHelpContentCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The guide is looked for next to the executing assembly and opened with the
                // shell's default program for PDF files; only an IOException is caught here.
                string location = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string userGuide = Path.Combine(location, "UserGuide.pdf");
                Process.Start(userGuide);
            }
            catch (IOException ex)
            {
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// Parameter "0" selects the "en" folder and "1" the "zh" folder beside the executable.
        /// After confirmation, that folder's default.conf and UserGuide.pdf are copied over the
        /// copies in the executable's folder.
        /// </summary>
        private void OnExecuteSwitchLanguageCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                string location = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string defaultConfig = Path.Combine(location, "default.conf");
                string userGuide = Path.Combine(location, "UserGuide.pdf");
                string languageLocation = null;
                string targetDefaultConfig = null;
                string targetUserGuide = null;
                string message = null;

                // int.Parse throws when the parameter is not a number; the throw happens inside
                // the try, but only an IOException is caught.
                int language = int.Parse(e.Parameter.ToString());
                switch (language)
                {
                    case 0:
                        languageLocation = Path.Combine(location, "en");
                        message = I18nHelper.GetMessage("SwitchLanguage.English");
                        break;
                    case 1:
                        languageLocation = Path.Combine(location, "zh");
                        message = I18nHelper.GetMessage("SwitchLanguage.Chinese");
                        break;
                }

                targetDefaultConfig = Path.Combine(languageLocation, "default.conf");
                targetUserGuide = Path.Combine(languageLocation, "UserGuide.pdf");

                // Nothing is overwritten unless the language folder and both of its files exist.
                if (!Directory.Exists(languageLocation) || !File.Exists(targetDefaultConfig) || !File.Exists(targetUserGuide))
                {
                    MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("SwitchLanguage.LanguagePackage.NoExists"));
                    return;
                }

                string confirmMessage = string.Format(I18nHelper.GetMessage("SwitchLanguage.Confirm"), message);
                if (MsgBoxHelper.MsgBox.ShowYesNo(confirmMessage) == MsgBoxResult.Yes)
                {
                    // The copies overwrite the existing files; a confirmed switch replaces the
                    // active configuration and guide.
                    File.Copy(targetDefaultConfig, defaultConfig, true);
                    File.Copy(targetUserGuide, userGuide, true);

                    MsgBoxHelper.MsgBox.ShowInformation(I18nHelper.GetMessage("SwitchLanguage.Success"));
                }
            }
            catch (IOException ex)
            {
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// Disables the option for the language already active and leaves every other value
        /// enabled. Only the window itself as sender is handled.
        /// </summary>
        private void OnCanExecuteSwitchLanguageCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            if (sender == this)
            {
                e.CanExecute = true;
                int language = int.Parse(e.Parameter.ToString());
                switch (language)
                {
                    case 0:
                        if (I18nHelper.IsEnglish())
                        {
                            e.CanExecute = false;
                        }
                        break;
                    case 1:
                        if (I18nHelper.IsChinese())
                        {
                            e.CanExecute = false;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Both close paths only clear the shared message; the popup itself is removed by
        /// MessageManager_MessageChanged.
        /// </summary>
        private void messageCtrl_CtrlClose(object sender, RoutedEventArgs e)
        {
            MessageManager.Instance.Message = null;
        }
        private void messageCtrl_OnClose(Controls.PopupMessageCloseEventArgs e)
        {
            MessageManager.Instance.Message = null;
        }
        /// <summary>
        /// Removes the popup and forgets its context; with nothing shown it does nothing.
        /// </summary>
        private void CloseMessage()
        {
            if (messageCtrlPlaceHolder.Children.Count > 0)
            {
                messageCtrlPlaceHolder.Children.Clear();
                CurrentMsg = null;
            }
        }
        /// <summary>
        /// Opens the popup: after 0.1 s the height grows from 0 to 200 px and the opacity from 0.4
        /// to 1, both finishing at 1.0 s, so the full effect lasts 1.1 s. The storyboard runs once.
        /// </summary>
        private Storyboard CreateShowMessageStoryboard(PellaRa.BridaRa.View.UI.Controls.PopupMessageControl messageCtrl)
        {
            var heightAni = new DoubleAnimationUsingKeyFrames();
            heightAni.BeginTime = TimeSpan.FromSeconds(0.1);
            Storyboard.SetTarget(heightAni, messageCtrl);
            PropertyPath pathHeight = new PropertyPath("(FrameworkElement.Height)");
            Storyboard.SetTargetProperty(heightAni, pathHeight);

            var heightKeyFrame1 = new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1)));
            var heightKeyFrame2 = new SplineDoubleKeyFrame(200, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.0)));
            heightAni.KeyFrames.Add(heightKeyFrame1);
            heightAni.KeyFrames.Add(heightKeyFrame2);

            var opAni = new DoubleAnimationUsingKeyFrames();
            opAni.BeginTime = TimeSpan.FromSeconds(0.1);
            Storyboard.SetTarget(opAni, messageCtrl);
            PropertyPath pathOp = new PropertyPath("(UIElement.Opacity)");
            Storyboard.SetTargetProperty(opAni, pathOp);

            var opkeyFrame1 = new SplineDoubleKeyFrame(0.4, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1)));
            var opkeyFrame2 = new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.0)));
            opAni.KeyFrames.Add(opkeyFrame1);
            opAni.KeyFrames.Add(opkeyFrame2);
            return new Storyboard { Children = { heightAni, opAni } };
        }
        /// <summary>
        /// Context of the popup on display, or null when none is shown.
        /// </summary>
        Common.MessageButtonContext CurrentMsg = null;
        /// <summary>
        /// Builds one 250-pixel-wide popup docked at the bottom, above all siblings, and starting
        /// at height 0 so the storyboard can open it. Custom buttons take precedence; otherwise the
        /// default buttons are added and their clicks are passed to DefaultButtons.OnButtonClicked
        /// when it is set.
        /// </summary>
        private void ShowMessage(Common.MessageButtonContext context)
        {
            // Remembered so that closing the owner document also removes its message.
            DocToolTip = context.OwnerDocument.Tooltip;
            CurrentMsg = context;

            var messageCtrl = new PellaRa.BridaRa.View.UI.Controls.PopupMessageControl();
            Panel.SetZIndex(messageCtrl, int.MaxValue);
            messageCtrl.Opacity = 1;
            messageCtrl.Height = 0;
            messageCtrl.Width = 250;
            DockPanel.SetDock(messageCtrl, Dock.Bottom);
            this.messageCtrlPlaceHolder.Children.Add(messageCtrl);
            messageCtrl.MessageString = context.Message;
            messageCtrl.CloseAble = context.CloseAble;
            messageCtrl.OnClose += messageCtrl_OnClose;
            if (context.CustomButtons != null)
            {
                foreach (var btn in context.CustomButtons)
                {
                    messageCtrl.AddButton(btn.Content, btn.ClickAction);
                }
            }
            else
            {
                messageCtrl.AddButton(context.DefaultButtons.DefaultButtons);

                messageCtrl.ButtonClickAction = action =>
                    {
                        if (context.DefaultButtons.OnButtonClicked != null)
                        {
                            context.DefaultButtons.OnButtonClicked(action);
                        }
                    };
            }

            var sb = CreateShowMessageStoryboard(messageCtrl);
            sb.Begin();
        }

        /// <summary>
        /// Replaces rather than stacks: an existing popup is closed first, and a new one is shown
        /// only when the manager holds a message, so setting the message to null just closes. The
        /// sender must be the MessageManager, since its Message is read directly.
        /// </summary>
        private void MessageManager_MessageChanged(object sender, EventArgs e)
        {
            Common.MessageManager manager = sender as Common.MessageManager;
            if (CurrentMsg != null)
            {
                CloseMessage();
            }

            if (manager.Message != null)
            {
                ShowMessage(manager.Message);
            }
        }
        /// <summary>
        /// Creates the Home tab from a null source with title, tooltip and Id all "Home"; the Id
        /// must be non-null for NavListBox_SelectionChanged to show it. Both lists share the same
        /// collection, and selecting index 0 makes Home the current document.
        /// </summary>
        private void InitNavDocument()
        {
            PcrDocument tab = Common.DocumentCreator.CreateDocument(null);
            tab.Title = "Home";
            tab.Tooltip = "Home";
            tab.Id = "Home";
            PcrDocuments.Add(tab);

            NavListBox.ItemsSource = AppCommon.PcrDocuments;
            lbDocs.ItemsSource = AppCommon.PcrDocuments;

            NavListBox.SelectedIndex = 0;
        }
        /// <summary>
        /// Refreshes the title, the path and the re-analysis message for the newly current
        /// document.
        /// </summary>
        private void PcrDocuments_CurrentChanged(object sender, EventArgs e)
        {
            ResetWindowTitle();
            ResetDocumentPath();
            // The "analyse again" message follows the current document: shown on its SettingChanged,
            // cleared by its successful analysis.
            var viewModel = PcrDocuments.Current == null ? null : PcrDocuments.Current.ExperimentViewModel;
            if (viewModel != null)
            {
                // Removing before adding keeps one subscription per view model when a document
                // becomes current again. Subscriptions on earlier documents stay, which does no
                // harm because ShowAnalysisSettingState only reads the current document.
                viewModel.AnalysisSettingInfoModel.SettingChanged -= ShowAnalysisSettingState;
                viewModel.AnalysisSettingInfoModel.SettingChanged += ShowAnalysisSettingState;
                viewModel.OnAnalysisSuccessEvent -= ShowAnalysisSettingState;
                viewModel.OnAnalysisSuccessEvent += ShowAnalysisSettingState;
            }
            // Evaluated once now, so the message matches the new document without waiting for one
            // of its events.
            ShowAnalysisSettingState(this, EventArgs.Empty);
        }
        /// <summary>
        /// The message appears only when the current experiment has a result and its settings have
        /// changed since; with no result there is nothing to analyse again, so the message is
        /// cleared.
        /// </summary>
        private void ShowAnalysisSettingState(object sender, EventArgs e)
        {
            var viewModel = PcrDocuments.Current == null ? null : PcrDocuments.Current.ExperimentViewModel;
            if (viewModel != null && viewModel.Experiment.HasResult() && viewModel.AnalysisSettingInfoModel.IsSettingChanged())
                SetAnalysisSettingChangedMsg();
            else
                ClearAnalysisSettingChangedMsg();
        }
        /// <summary>
        /// Ignores changes that only remove a selection. A selected document with a non-null Id
        /// becomes current and its main page replaces the frame content, so the frame only ever
        /// holds the current page.
        /// </summary>
        private void NavListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
                return;
            // A tab chosen from the open Home drop-down closes the drop-down first.
            if (ddbHome.IsOpen)
            {
                ddbHome.IsOpen = false;
            }
            PcrDocument doc = (PcrDocument)e.AddedItems[0];
            if (doc != null && doc.Id != null)
            {
                PcrDocuments.Current = doc;

                frame.Children.Clear();
                frame.Children.Add(doc.MainPage);
            }

            // Runs for every selection, so the Home button's colours always match the current
            // document.
            setHomeButtonBackColor();

            NavListBox.ScrollIntoView(doc);
        }

        /// <summary>
        /// Brings the window forward for any save prompts. Closing is refused while no user is
        /// logged in and any document besides Home is open, or when any document refuses to close;
        /// only then is the auto-connect thread aborted.
        /// </summary>
        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Activate();
            // Count() includes the Home tab, so a value above 1 means at least one real document
            // is open.
            if (!UserManager.Instance.IsLogin && PcrDocuments.Count() > 1)
            {
                e.Cancel = true;
                return;
            }
            if (!saveDocuments())
            {
                e.Cancel = true;
                return;
            }
            // Thread.Abort ends the background connect attempt, so it does not run on after the
            // window has closed.
            if (AutoConnectThread != null && AutoConnectThread.ThreadState != System.Threading.ThreadState.Stopped)
            {
                AppHelper.Logger.Info("开始关闭" + DateTime.Now.ToString());
                AutoConnectThread.Abort();
                AppHelper.Logger.Info("关闭成功" + DateTime.Now.ToString());
            }
        }

        private static ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Registers the file-association callback first, so paths handed over later reach
        /// openDocumentCallback, then opens any file named on this process's command line.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            new FileAssociationHelper().Registry(this, openDocumentCallback);

            try
            {
                string filePath = FileAssociationHelper.GetFilePathFromCommandLine();
                if (!string.IsNullOrEmpty(filePath))
                {
                    OpenExperFile(filePath);
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Runs on the window's dispatcher with Invoke, which waits until the work is done. The
        /// window is brought forward first; an "fqx" path only sets AppHelper.IsStartupFromMetroUI,
        /// and any other path is opened as a document.
        /// </summary>
        private void openDocumentCallback(string filePath)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    ActiveWindow();
                    if (filePath.ToLower().EndsWith("fqx"))
                    {
                        AppHelper.IsStartupFromMetroUI = true;
                    }
                    else {
                        OpenExperFile(filePath);
                    }
                }
                catch (Exception ex)
                {
                    AppHelper.Logger.Error(ex);
                    MsgBoxHelper.MsgBox.ShowError(ex.Message);
                }
            }), null);
        }

        /// <summary>
        /// A minimised window comes back maximised. Setting Topmost and then clearing it lifts the
        /// window above other applications without keeping it always on top.
        /// </summary>
        private void ActiveWindow()
        {
            if (WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Maximized;
            }

            this.Topmost = true;
            this.Activate();
            this.Topmost = false;
        }
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }
        /// <summary>
        /// Only the exact, case-sensitive value "FIRMWARE" opens the firmware dialog; any other
        /// value does nothing.
        /// </summary>
        private void DoUpgradeCommand(string p)
        {
            if (p == "FIRMWARE")
            {
                FirmwareUpgrade();

            }
        }

        /// <summary>
        /// Opens a file named from outside the application. Count includes the Home tab, so opening
        /// is refused once the count exceeds UIConsts.MaxAvailableDocuments.
        /// </summary>
        private void OpenExperFile(string filePath)
        {
            if (PcrDocuments.Count > UIConsts.MaxAvailableDocuments)
            {
                MsgBoxHelper.MsgBox.ShowInformation(I18nHelper.GetMessage("File.MaxAvailableDocuments"));
                return;
            }

            // The path is compared exactly and case-sensitively; a document already open for it is
            // selected instead of being loaded a second time.
            if (PcrDocuments.Any(x => x.FilePath == filePath))
            {
                PcrDocuments.First(x => x.FilePath == filePath).IsSelected = true;
            }
            else if (filePath.ToLower().EndsWith(I18nHelper.GetMessage("StudyFileExt")))
            {
                PcrDocument pcrDoc = App.OpenPcrDocument(RecentOpenExperHelper.OpenStudy(filePath), true);

                if (pcrDoc != null)
                {
                    pcrDoc.FilePath = filePath;
                }
            }
            else if (filePath.ToLower().EndsWith(I18nHelper.GetMessage("PcrFileExt.Android")))
            {
                // Android files are converted into an Experiment before they become a document.
                Experiment exp = UIServiceDataProvider.OpenAndroidExperiment(filePath).Convert();
                PcrDocument pcrDoc = App.OpenPcrDocument(exp, true);

                if (pcrDoc != null)
                {
                    pcrDoc.FilePath = filePath;
                    ResetWindowTitle();
                }
            }
            else
            {
                Experiment exp = UIServiceDataProvider.OpenExperiment(filePath);
                // A non-empty TemplateContents property marks a template, and templates are
                // refused here rather than opened as experiments.
                if (!string.IsNullOrEmpty(exp.Experiment_Property.Properties.Get("TemplateContents")))
                {
                    MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("File.CanNotOpenTemplate"));
                    return;
                }
                PcrDocument pcrDoc = App.OpenPcrDocument(exp, true);
                if (pcrDoc != null)
                {
                    pcrDoc.FilePath = filePath;
                    ResetWindowTitle();
                }
            }
        }
        private void PcrDocuments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (PcrDocuments.Count > 1)
            {
                this.ddbHome.Visibility = Visibility.Visible;
                this.ddbHomeDummy.Visibility = Visibility.Visible;
            }
            else
            {
                this.ddbHome.Visibility = Visibility.Collapsed;
                this.ddbHomeDummy.Visibility = Visibility.Collapsed;
            }
        }
        private void btHome_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 is the Home tab added by InitNavDocument.
            NavListBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Double-clicking the title closes the current real document; it is removed from the tabs
        /// only when its Close returns true.
        /// </summary>
        private void LabelDocumentTitle_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsCurrentDocument)
            {
                PcrDocument pcrDoc = AppCommon.PcrDocuments.Current;
                if (pcrDoc.Close())
                {
                    PcrDocuments.Remove(pcrDoc);
                }
            }
        }
        /// <summary>
        /// Closes every real document, skipping Home and unknown types. It iterates over a copy
        /// because Remove changes the collection, and it stops at the first document whose Close
        /// returns false, leaving the documents closed before it already removed.
        /// </summary>
        private bool saveDocuments()
        {
            foreach (PcrDocument doc in PcrDocuments.ToList())
            {
                if (doc.DocumentType != PcrDocumentType.UNKNOW && doc.DocumentType != PcrDocumentType.HOME)
                {
                    if (!doc.Close())
                    { return false; }
                    else
                    {
                        PcrDocuments.Remove(doc);
                    }
                }
            }
            return true;
        }

        #region 最大化
        /// <summary>
        /// Gives the page the whole window by collapsing the menu and the navigation strip and
        /// setting the first grid row to zero height.
        /// </summary>
        public void Maximized()
        {
            this.ctrlMenu.Visibility = Visibility.Collapsed;
            this.NavBorder.Visibility = Visibility.Collapsed;
            this.gridMain.RowDefinitions[0].Height = new GridLength(0);
        }
        #endregion

        #region 最小化
        /// <summary>
        /// Undoes Maximized, restoring the 35-pixel first row.
        /// </summary>
        public void Minimized()
        {
            this.ctrlMenu.Visibility = Visibility.Visible;
            this.NavBorder.Visibility = Visibility.Visible;
            this.gridMain.RowDefinitions[0].Height = new GridLength(35);
        }
        #endregion

        #region GetCurrentExperiment
        /// <summary>
        /// Returns null when there is no current document; otherwise it returns that document's
        /// Experiment, which can itself be null, for example for Home or a study.
        /// </summary>
        public Experiment GetCurrentExperiment()
        {
            if (PcrDocuments.Current == null) return null;
            return PcrDocuments.Current.Experiment;
        }
        #endregion

        #region 设置Home按钮的背景色
        /// <summary>
        /// Home selected: selected background and border. Otherwise, while the mouse is over the
        /// button, only the background shows as selected and the border is left as it was; when it
        /// is not, both return to the unselected brushes. Current must not be null here.
        /// </summary>
        private void setHomeButtonBackColor()
        {

            if (PcrDocuments.Current.DocumentType == PcrDocumentType.HOME)
            {

                this.btHome.Background = this.FindResource("DocumentSelectedBackgroundBrush") as Brush;
                this.btHome.BorderBrush = this.FindResource("DocumentSelectedBorderBrush") as Brush;

            }
            else
            {
                if (this.btHome.IsMouseOver)
                {
                    this.btHome.Background = this.FindResource("DocumentSelectedBackgroundBrush") as Brush;
                }
                else
                {
                    this.btHome.Background = this.FindResource("DocumentNotSelectedBackgroundBrush") as Brush;
                    this.btHome.BorderBrush = this.FindResource("DocumentNotSelectedBorderBrush") as Brush;
                }
            }
        }
        #endregion

        private void ddbHomeDummy_Click(object sender, RoutedEventArgs e)
        {
            this.ddbHome.IsOpen = true;
        }
        #region 暴露ImgLabel的DoubleClick
        /// <summary>
        /// Lets other code attach its own double-click handler to imgLabel.
        /// </summary>
        public void setImgLabelDoubleClickHandler(MouseButtonEventHandler handler)
        {
            this.imgLabel.MouseDoubleClick += handler;
        }
        #endregion

        #region 暴露ImgStatus的信息
        /// <summary>
        /// The same text serves as the status image's tooltip and as the visible label next to it.
        /// </summary>
        public void setImgStatusInfo(string toolTip, ImageSource source)
        {
            this.imgStatus.ToolTip = toolTip;
            this.imgStatus.Source = source;
            this.imgContent.Content = toolTip;
        }
        #endregion

        #region Window_ContentRendered

        /// <summary>
        /// Starts connecting to the instrument on a background thread once the content is drawn,
        /// then shows the login so the connection attempt runs while the user logs in.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            AutoConnectThread = new Thread(AutoConnect);
            AutoConnectThread.Start();

            ShowLogin();
        }

        private void AutoConnect()
        {
            // The null argument is passed on as it stands; OnExecuteConnectCommand likewise passes
            // null as the port name when automatic connection is wanted.
            ConnectInstrumentHelper.ConnectInstrumentTread(null);
        }
        #endregion
        #region disConnect
        /// <summary>
        /// Stops only the background auto-connect thread; it does not close an instrument
        /// connection. Any exception from Abort is ignored.
        /// </summary>
        public void disConnect()
        {
            if (AutoConnectThread.ThreadState != System.Threading.ThreadState.Stopped)
                try
                {
                    AutoConnectThread.Abort();

                }
                catch (Exception)
                {

                }

        }
        #endregion

        /// <summary>
        /// Query, batch query and archive-directory commands are always enabled; database export
        /// and archiving need an experiment with a result.
        /// </summary>
        private void RegisterDataSummaryCommands()
        {
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.DataQuery, OnExecuteSampleResultQueryCommand, OnCanExecuteDataSummaryCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.DataQueryBatch, OnExecuteDataQueryBatchCommand, OnCanExecuteDataSummaryCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ExportSampleResultToDb, OnExecuteExportSampleResultToDbCommand, OnCanExecuteExperResultCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ExperimentArchive, OnExecuteExperimentArchiveCommand, OnCanExecuteExperResultCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ArchivedExperimentDirectory, OnExecuteArchivedExperimentDirectoryCommand, OnCanExecuteDataSummaryCommand));
        }
        /// <summary>
        /// Always enabled, whoever the sender is.
        /// </summary>
        private void OnCanExecuteDataSummaryCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>Commands that export or archive the current experiment's results.</summary>
        private void OnCanExecuteExperResultCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // A missing document or experiment counts as having no result.
            Experiment exper = GetCurrentExperiment();
            e.CanExecute = exper != null && exper.HasResult();
        }
        
        /// <summary>
        /// Single modeless query window: a second command activates the open one, and its Closed
        /// handler clears the field so the next command builds a new window.
        /// </summary>
        Windows.DataQuery_W _currentQueryWindow = null;

        private void OnExecuteSampleResultQueryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                if (_currentQueryWindow == null)
                {
                    _currentQueryWindow = new Windows.DataQuery_W();
                    _currentQueryWindow.Closed += (sender1, e1) =>
                    {
                        _currentQueryWindow = null;
                    };
                    _currentQueryWindow.Show();
                }
                else
                {
                    _currentQueryWindow.Activate();
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteExportSampleResultToDbCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {

                // Export is refused while settings have changed without a new analysis, so the
                // database never receives results that disagree with the shown settings.
                if (AppCommon.PcrDocuments.Current.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
                {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("CannotExportToDbBecauseOfNeedAnayzeAgain"));
                    return;
                }
                // The save dialog starts at the configured database path and does not warn when
                // the chosen file already exists.
                string dbPath = AppHelper.Config.GetDataQueryFilePath();
                dbPath = FileDlgHelper.Save(I18nHelper.GetMessage("DataQueryFileFilter"), x =>
                {
                    x.DefaultFileName = dbPath;
                    x.OverwritePrompt = false;
                }).GetFilename();
                if (string.IsNullOrEmpty(dbPath))
                {
                    return;
                }
                Experiment exper = GetCurrentExperiment();
                // Writes the current experiment's results into the chosen database through a
                // DataAccessor; the second argument is null.
                ExperToDbExporter exporter = new ExperToDbExporter(exper, new DataAccessor(dbPath, null));
                exporter.Execute();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteArchivedExperimentDirectoryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                // The directory dialog is modal and owned by the main window.
                Window w = new Windows.ExperimentArchivedDirectory_W();
                w.Owner = this;
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// Archives the current experiment. OnContentChanged runs before the settings check, the
        /// same order the export handlers use.
        /// </summary>
        private void OnExecuteExperimentArchiveCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                Experiment exp = GetCurrentExperiment();
                if (exp == null) return;
                AppCommon.PcrDocuments.Current.ExperimentViewModel.OnContentChanged();
                if (AppCommon.PcrDocuments.Current.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
                {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("CannotArchiveBecauseOfNeedAnayzeAgain"));
                    return;
                }
                // With no archive directory configured, the directory dialog opens first; if it
                // closes with the directory still empty, archiving is abandoned.
                if (string.IsNullOrEmpty(AppHelper.UserConfig.ExperimentArchivedDirectory))
                {
                    Window w = new Windows.ExperimentArchivedDirectory_W();
                    w.Owner = this;
                    w.ShowDialog();
                    if (string.IsNullOrEmpty(AppHelper.UserConfig.ExperimentArchivedDirectory))
                    {
                        return;
                    }
                }
                // Archive returns the path written, which the success message shows.
                string path = ExperimentArchiveService.Archive(exp);
                MsgBoxHelper.MsgBox.ShowInformation(I18nHelper.GetMessage("ExperimentArchivedSuccessA", path));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Same single-window pattern as _currentQueryWindow, for the batch query window.
        /// </summary>
        private Windows.DataQueryBatch_W _currentQueryBatchWindow = null;
        private void OnExecuteDataQueryBatchCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                if (_currentQueryBatchWindow == null)
                {
                    _currentQueryBatchWindow = new Windows.DataQueryBatch_W();
                    _currentQueryBatchWindow.Closed += (sender1, e1) =>
                    {
                        _currentQueryBatchWindow = null;
                    };
                    _currentQueryBatchWindow.Show();
                }
                else
                {
                    _currentQueryBatchWindow.Activate();
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Ctrl+N runs NewDocument with parameter "0", which creates a standard experiment, and
        /// Ctrl+O runs Open. Most file commands share OnExecuteFileCommand and
        /// OnCanExecuteFileCommand, which tell them apart by command.
        /// </summary>
        private void RegisterFileCommands()
        {
            var newDocumentCommand = new CommandBinding(ManagedDocumentCommands.NewDocument, OnExecuteFileCommand, OnCanExecuteFileCommand);
            this.InputBindings.Add(new InputBinding(newDocumentCommand.Command,
                              new KeyGesture(Key.N, ModifierKeys.Control)) { CommandParameter = "0" });
            this.CommandBindings.Add(newDocumentCommand);
            //新建带文件头的实验
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.NewDocumentWithFile, OnExecuteFileCommand, OnCanExecuteFileCommand));
            //新增研究
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.NewGeneStudy, OnExecuteNewGeneStudyCommand, OnCanExecuteFileCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.SaveCurrent, OnExecuteSaveCommand, OnCanExecuteFileCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.SaveAsAndroid, OnExecuteSaveAsAndroidCommand, OnCanExecuteFileCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.SaveAs, OnExecuteSaveAsCommand, OnCanExecuteFileCommand));
            //SaveAsTemplateCommand
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.SaveAsTemplate, OnExecuteFileCommand, OnCanExecuteFileCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.SaveAsAndroidTemplate, OnExecuteFileCommand, OnCanExecuteFileCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ExportStandardCurve, OnExecuteExportStandardCurveCommand, OnCanExecuteExportStandardCurveCommand));

            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.Exit, OnExecuteFileCommand, OnCanExecuteFileCommand));
            var openCommand = new CommandBinding(ManagedDocumentCommands.Open, OnExecuteFileCommand, OnCanExecuteFileCommand);
            this.InputBindings.Add(new InputBinding(openCommand.Command, new KeyGesture(Key.O, ModifierKeys.Control)));
            this.CommandBindings.Add(openCommand);
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.OpenTemplate, OnExecuteFileCommand, OnCanExecuteFileCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.OpenCover, OnExecuteFileCommand, OnCanExecuteFileCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.CloseTabCommand, OnExecuteFileCommand, OnCanExecuteFileCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.Import, OnExecuteFileCommand, OnCanExecuteFileCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ExportToExcelCommand, OnExecuteFileCommand, OnCanExecuteFileCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ExportToTextCommand, OnExecuteFileCommand, OnCanExecuteFileCommand));

            // These four are enabled by OnCanExecuteExperFileCommand, which requires an experiment
            // in the current document.
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.FileInfo, OnExecuteFileInfoCommand, OnCanExecuteExperFileCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ImportCorrection, OnExecuteImportCorrectionCommand, OnCanExecuteExperFileCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ExportCorrection, OnExecuteExportCorrectionCommand, OnCanExecuteExperFileCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ExportRawData, OnExecuteExportRawDataCommand, OnCanExecuteExperFileCommand));
        }
        /// <summary>
        /// Dispatches each shared file command to its method and marks it handled; an event already
        /// handled elsewhere is skipped. Any exception, including the wrapped Excel error from
        /// ExportToExcel, is logged and shown here.
        /// </summary>
        private void OnExecuteFileCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!e.Handled)
                {
                    if (e.Command == ManagedDocumentCommands.Exit)
                    {
                        // Closing the main window goes through MainWindow_Closing, which can still
                        // cancel it.
                        Application.Current.MainWindow.Close();

                        e.Handled = true;
                    }
                    else if (e.Command == ManagedDocumentCommands.SaveAsTemplate)
                    {
                        SaveAsTemplate(false);
                        e.Handled = true;
                    }
                    else if (e.Command == ManagedDocumentCommands.SaveAsAndroidTemplate)
                    {
                        SaveAsTemplate(true);
                        e.Handled = true;
                    }
                    else if (e.Command == ManagedDocumentCommands.NewDocument)
                    {
                        // The parameter chooses the experiment type, "0" to "3"; see NewDocument.
                        NewDocument(int.Parse(e.Parameter.ToString()));
                        e.Handled = true;
                    }
                    else if (e.Command == ManagedDocumentCommands.Open || e.Command == ManagedDocumentCommands.OpenTemplate)
                    {
                        if (e.Command == ManagedDocumentCommands.Open)
                        {
                            // 0 opens any supported file, 1 only template files.
                            OpenExperiment(0);
                        }
                        else
                        {
                            OpenExperiment(1);
                        }
                        e.Handled = true;
                    }
                    else if (e.Command == ManagedDocumentCommands.CloseTabCommand)
                    {
                        CloseDocument(e);
                        e.Handled = true;
                    }
                    else if (e.Command == ManagedDocumentCommands.ExportToExcelCommand)
                    {
                        this.ExportToExcel();
                        e.Handled = true;
                    }
                    else if (e.Command == ManagedDocumentCommands.ExportToTextCommand)
                    {
                        this.ExportToText();
                        e.Handled = true;
                    }
                    else if (e.Command == ManagedDocumentCommands.NewDocumentWithFile)
                    {
                        // Parameter "0" starts from a template file and "1" from an experiment
                        // file.
                        NewDocumentWithFile(int.Parse(e.Parameter.ToString()));
                        e.Handled = true;
                    }
                    else if (e.Command == ManagedDocumentCommands.OpenCover)
                    {
                        OpenCover();
                        e.Handled = true;
                    }
                    else if (e.Command == ManagedDocumentCommands.Import)
                    {
                        ImportSetupOptions();
                        e.Handled = true;
                    }

                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// Decides only when the window is the sender and a document is current. Commands start
        /// enabled and the branches below narrow them; commands with no branch, such as Exit,
        /// OpenTemplate and CloseTabCommand, stay enabled.
        /// </summary>
        private void OnCanExecuteFileCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            if (sender == this &&
                AppCommon.PcrDocuments.Current != null)
            {
                e.CanExecute = true;

                PcrDocument doc = AppCommon.PcrDocuments.Current;

                if (e.Command == ManagedDocumentCommands.NewDocument || e.Command == ManagedDocumentCommands.NewDocumentWithFile || e.Command == ManagedDocumentCommands.NewGeneStudy || e.Command == ManagedDocumentCommands.Open)
                {
                    // Creating or opening needs room and the User_Edit permission. With a limit of
                    // 10, for instance, the commands stay enabled while the count, Home included,
                    // is 10 or less.
                    e.CanExecute =
                        AppCommon.PcrDocuments.Count <= UIConsts.MaxAvailableDocuments
                        && UserManager.Instance.HasPermission(PermissionItems.User_Edit);
                }
                else if (e.Command == ManagedDocumentCommands.SaveCurrent
                    || e.Command == ManagedDocumentCommands.SaveAs
                    || e.Command == ManagedDocumentCommands.SaveAsAndroid)
                {
                    // The Home tab has nothing to save, and saving needs the User_Edit permission.
                    e.CanExecute = doc.DocumentType != PcrDocumentType.HOME 
                        && UserManager.Instance.HasPermission(PermissionItems.User_Edit);
                }
                else if (e.Command == ManagedDocumentCommands.Import)
                {
                    // The setup of an experiment that has run stays with its data.
                    e.CanExecute = doc.Experiment != null && !doc.Experiment.HasResult() && doc.Experiment.RunState != RunStatus.RUNNING;
                }
                else if (e.Command == ManagedDocumentCommands.SaveAsTemplate)
                {
                    // A template is built from an experiment, so a study or Home document cannot
                    // be saved as one.
                    if (doc.Experiment == null)
                    {
                        e.CanExecute = false;
                    }
                }
                else if (e.Command == ManagedDocumentCommands.SaveAsAndroidTemplate)
                {
                    if (doc.Experiment == null)
                    {
                        e.CanExecute = false;
                    }
                }
                else if (e.Command == ManagedDocumentCommands.ExportToExcelCommand)
                {
                    PcrDocument pcrDoc = AppCommon.PcrDocuments.Current;
                    // Exports need an analysed experiment and the Export permission.
                    e.CanExecute =
                             pcrDoc.Experiment != null
                          && pcrDoc.Experiment.HasResult()
                          && UserManager.Instance.HasPermission(PermissionItems.Export);
                }
                else if (e.Command == ManagedDocumentCommands.ExportToTextCommand)
                {
                    PcrDocument pcrDoc = AppCommon.PcrDocuments.Current;
                    e.CanExecute =
                             pcrDoc.Experiment != null
                          && pcrDoc.Experiment.HasResult()
                          && UserManager.Instance.HasPermission(PermissionItems.Export);
                }
                else if (e.Command == ManagedDocumentCommands.OpenCover)
                {
                    PcrDocument pcrDoc = AppCommon.PcrDocuments.Current;
                    // The cover may be opened with no experiment, but not while the current
                    // experiment is running.
                    e.CanExecute =
                        pcrDoc.Experiment == null
                        || !(pcrDoc.Experiment.RunState == RunStatus.RUNNING);
                }
            }
        }
        /// <summary>
        /// No sender check here. FileInfo needs only an experiment; the other commands also need a
        /// result.
        /// </summary>
        private void OnCanExecuteExperFileCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            Experiment exper = GetCurrentExperiment();
            if (exper == null)
            {
                e.CanExecute = false;
                return;
            }

            if (e.Command == ManagedDocumentCommands.FileInfo)
            {
                e.CanExecute = true;
                return;
            }

            if (!exper.HasResult())
            {
                e.CanExecute = false;
                return;
            }

            if (e.Command == ManagedDocumentCommands.ImportCorrection)
            {
                var serialNo = exper.RunInfo.SerialNo;
                // && binds tighter than ||: enabled when crosstalk correction is off and a
                // crosstalk file exists for the run's serial number, or proportion correction is
                // off and a proportion file exists for it.
                if (!exper.Calibration.CrosstalkEnabled && AppHelper.ConfigFile.GetCrosstalkFile(serialNo).Exists()
                    || !exper.Calibration.FlrProportionEnabled && AppHelper.ConfigFile.GetFlrProportionFile(serialNo).Exists())
                {
                    e.CanExecute = true;
                    return;
                }
                e.CanExecute = false;
                return;
            }

            // Exporting correction or raw data needs at least one correction enabled. For example,
            // crosstalk on and proportion off enables the export, while ImportCorrection depends
            // on whether a proportion file exists.
            e.CanExecute = exper.Calibration.CrosstalkEnabled || exper.Calibration.FlrProportionEnabled;
        }
        private void OnExecuteFileInfoCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog is given the current experiment and opened modally with no owner set.
            var dlg = new Windows.FileInfo_W
            {
                Experiment = GetCurrentExperiment()
            };
            dlg.ShowDialog();
        }
        /// <summary>
        /// Loads only the corrections not yet enabled, each from the file kept for the run's serial
        /// number, and applies basegain.ini when present. Any load flags the experiment for
        /// re-analysis and fires SettingChanged, which lets ShowAnalysisSettingState show the
        /// "analyse again" message; when nothing was loaded no message appears.
        /// </summary>
        private void OnExecuteImportCorrectionCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            Experiment exper = GetCurrentExperiment();
            try
            {
                var modified = false;
                string serialNo = exper.RunInfo.SerialNo;
                if (!exper.Calibration.CrosstalkEnabled)
                {
                    var crosstalkFile = AppHelper.ConfigFile.GetCrosstalkFile(serialNo);
                    if (crosstalkFile.Exists())
                    {
                        exper.Calibration.Crosstalk = crosstalkFile.Load().Model;
                        modified = true;
                    }
                }
                if (!exper.Calibration.FlrProportionEnabled)
                {
                    var proportionFile = AppHelper.ConfigFile.GetFlrProportionFile(serialNo);
                    if (proportionFile.Exists())
                    {
                        exper.Calibration.FlrProportion = proportionFile.Load().Model;
                        modified = true;
                    }
                }

                // 获取校正文件夹下基础增益
                var basegainFilePath = Path.Combine(Path.Combine(AppHelper.Config.GetConfigDir(), exper.RunInfo.SerialNo), "basegain.ini");
                if (File.Exists(basegainFilePath))
                {
                    GainSettingConfig.SetGainConfig(basegainFilePath);
                    modified = true;
                }

                if (modified)
                {
                    exper.Analysis.IsNeedAnalyzeAgain = true;
                    // Fired on the current document's settings model, whose SettingChanged event
                    // PcrDocuments_CurrentChanged subscribed to.
                    AppCommon.PcrDocuments.Current.ExperimentViewModel.AnalysisSettingInfoModel.FireSettingChanged();

                    MsgBoxHelper.MsgBox.ShowInformation(I18nHelper.GetMessage("CalibrationImportSuccess"));
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// The file is chosen before the try block. The experiment is deep-cloned, and only the
        /// copy loses its corrections and is flagged for re-analysis before it is saved, so the
        /// open document stays unchanged.
        /// </summary>
        private void OnExecuteExportRawDataCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            string file = FileDlgHelper.Save(I18nHelper.GetMessage("PcrFileFilter.Experiment")).GetFilename();
            if (string.IsNullOrEmpty(file)) return;
            try
            {
                Experiment exper = GetCurrentExperiment();
                exper = exper.DeepClone();
                exper.Analysis.IsNeedAnalyzeAgain = true;
                exper.Calibration.Crosstalk = null;
                exper.Calibration.FlrProportion = null;
                UIServiceDataProvider.SaveExperiment(exper, file);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteExportCorrectionCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // A cancelled dialog gives an empty name and the handler returns without exporting.
            string file = FileDlgHelper.Save(I18nHelper.GetMessage("CalibrationZipFileFilter")).GetFilename();
            if (string.IsNullOrEmpty(file)) return;
            try
            {
                var exper = GetCurrentExperiment();
                CalibrationParameterHelper.ExportCalibrationParameters(file, exper);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// 0 standard, 1 relative, 2 SNP and 3 HRM; any other value yields null and the method
        /// returns without creating anything.
        /// </summary>
        private static void NewDocument(int type)
        {
            Experiment exp = null;
            if (type == 0)
            {
                exp = UIServiceDataProvider.GetNewExperiment(ExperimentType.STANDARD, AppCommon.PlateType);
            }
            else if (type == 1)
            {
                exp = UIServiceDataProvider.GetNewExperiment(ExperimentType.RELATIVE, AppCommon.PlateType);
            }
            else if (type == 2)
            {
                exp = UIServiceDataProvider.GetNewExperiment(ExperimentType.SNP, AppCommon.PlateType);
            }
            else if (type == 3)
            {
                exp = UIServiceDataProvider.GetNewExperiment(ExperimentType.HRM, AppCommon.PlateType);
            }
            if (exp == null) return;
            WaitBoxHelper.WaitBox.Process(x =>
            {
                var action = new Action(() =>
                {
                    var pcrDoc = App.OpenPcrDocument(exp, true);

                    OperatorLogManager.Instance.AddPrcCreateLog(pcrDoc.Title);
                });
                // The document is opened through the application dispatcher with Invoke, which
                // holds the wait-box body until the document exists.
                Application.Current.Dispatcher.Invoke(action, DispatcherPriority.Normal);

            }, I18nHelper.GetMessage("WaitBox.CreateDocument"));
        }
        private void SaveAsAndroid()
        {
            // The suggested name is the current file name without its extension, or null for a
            // document never saved.
            string name = AppCommon.PcrDocuments.Current.FilePath;
            if (name != null) name = Path.GetFileNameWithoutExtension(name);
            // Only a successful save accepts the view model's changes, refreshes the title and
            // writes the save log.
            if (AppCommon.PcrDocuments.Current.SaveAsAndroid(name))
            {
                if (AppCommon.PcrDocuments.Current.ExperimentViewModel != null)
                {
                    AppCommon.PcrDocuments.Current.ExperimentViewModel.AcceptChange();
                }
                ResetWindowTitle();
                OperatorLogManager.Instance.AddPrcSaveLog(AppCommon.PcrDocuments.Current.Title);
            }
        }
        private void saveAsCurrent()
        {
            string name = AppCommon.PcrDocuments.Current.FilePath;
            if (name != null) name = Path.GetFileNameWithoutExtension(name);
            if (AppCommon.PcrDocuments.Current.SaveAs(name))
            {
                // 增加内存数据注入
                if (AppCommon.PcrDocuments.Current.ExperimentViewModel != null)
                {
                    AppCommon.PcrDocuments.Current.ExperimentViewModel.AcceptChange();
                }
                ResetWindowTitle();
                OperatorLogManager.Instance.AddPrcSaveLog(AppCommon.PcrDocuments.Current.Title);
            }
        }
        private void saveCurrent()
        {


            // The true argument is passed to Save as it stands; the title and log are updated only
            // on success.
            if (AppCommon.PcrDocuments.Current.Save(true))
            {
                ResetWindowTitle();
                OperatorLogManager.Instance.AddPrcSaveLog(AppCommon.PcrDocuments.Current.Title);
            }
        }
        /// <summary>
        /// Non-medical builds set isProfessionalVersion on the live experiment before the dialog
        /// opens, so the property stays set even if the dialog is cancelled. The save log is
        /// written only when the dialog returns true.
        /// </summary>
        private void SaveAsTemplate(bool forAndroid)
        {

            AppCommon.PcrDocuments.Current.ExperimentViewModel.OnContentChanged();
            Experiment exp = AppCommon.PcrDocuments.Current.ExperimentViewModel.Experiment;

            if (!AppHelper.IsMedical)
            {
                exp.Experiment_Property.Properties.Set("isProfessionalVersion", "true");
            }

            var saveTemplate = new Windows.SaveTemplate_W(exp, forAndroid);
            saveTemplate.Owner = this;
            if (saveTemplate.ShowDialog().GetValueOrDefault())
            {
                OperatorLogManager.Instance.AddPrcSaveLog(AppCommon.PcrDocuments.Current.Title);
            }
        }
        /// <summary>
        /// Takes the targets, samples, plate and run method of an experiment or template file into the current
        /// experiment; its pages reload them.
        /// </summary>
        private void ImportSetupOptions()
        {
            // A cancelled dialog gives an empty name and the import ends without changes.
            string filePath = FileDlgHelper.Open(I18nHelper.GetMessage("PcrFileFilter.Import")).GetFilename();
            DispatcherHelper.DoEvents();
            if (string.IsNullOrEmpty(filePath)) return;
            string ext = Path.GetExtension(filePath).ToLower();
            // Android and Android-template files are converted; any other extension is loaded as a
            // native experiment. The lower-cased extension is compared with the configured
            // extension messages.
            Experiment source = I18nHelper.GetMessage("PcrFileExt.Android") == ext || I18nHelper.GetMessage("PcrFileExt.AndroidTemplate") == ext
                ? UIServiceDataProvider.OpenAndroidExperiment(filePath).Convert()
                : UIServiceDataProvider.OpenExperiment(filePath);
            var viewModel = AppCommon.PcrDocuments.Current.ExperimentViewModel;
            // The imported setup goes into the current experiment, and UpdateView makes its pages
            // reload it.
            ExperimentEditHelpers.ExperimentEditor.ImportSetupOptions(viewModel.Experiment, source);
            viewModel.UpdateView();
        }
        private void OpenCover()
        {
            PcrInstrument.Current.OpenCover();
        }
        /// <summary>
        /// type 0 lists every supported file, any other value only templates. A file already open
        /// is never loaded twice: Yes selects its tab, and No or Cancel return without doing
        /// anything.
        /// </summary>
        private void OpenExperiment(int type)
        {
            try
            {
                string filePath = null;
                if (type == 0)
                {
                    filePath = FileNameGetter.GetOpenAllFileName();
                }
                else
                {
                    filePath = FileNameGetter.GetOpenTemplateFileName();
                }
                DispatcherHelper.DoEvents();
                if (string.IsNullOrEmpty(filePath)) return;
                var pcrDoc = AppCommon.PcrDocuments.FirstOrDefault(d => d.FilePath == filePath);
                if (pcrDoc != null)//有了,需要向用户确认
                {
                    string filename = Path.GetFileName(pcrDoc.FilePath);
                    var result = MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("ConfirmOpenExistExperiment", filename));
                    if (result == MsgBoxResult.Yes)
                    {
                        pcrDoc.IsSelected = true;
                        return;
                    }
                    return;
                }
                // The file is read inside the wait box; every dialog and every document creation
                // is sent to the application dispatcher.
                WaitBoxHelper.WaitBox.Process(x =>
                {
                    var ext = Path.GetExtension(filePath).ToLower();

                    if (I18nHelper.GetMessage("StudyFileExt") == ext)
                    {
                        GeneStudyInfo studyInfo = RecentOpenExperHelper.OpenStudy(filePath);
                        var action = new Action(() =>
                        {
                            var doc = App.OpenPcrDocument(studyInfo, false);
                            doc.FilePath = filePath;
                            doc.IsSelected = true;
                        });
                        Application.Current.Dispatcher.Invoke(action, DispatcherPriority.Normal);
                    }
                    else if (I18nHelper.GetMessage("PcrFileExt.Android") == ext || I18nHelper.GetMessage("PcrFileExt.AndroidTemplate") == ext)
                    {
                        var androidExperiment = UIServiceDataProvider.OpenAndroidExperiment(filePath);
                        var exp = androidExperiment.Convert();
                        // Only 96-well plates are accepted; any other plate type shows an error
                        // and nothing opens.
                        if (!exp.Plate.PlateType.AreEqual(PlateType.Pt96))
                        {
                            var showError = new Action(() =>
                            {
                                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("HomePage.Open96WellExp"));

                            });
                            Application.Current.Dispatcher.Invoke(showError, DispatcherPriority.Normal);
                            return;
                        }
                        // Medical builds refuse normal HRM and STANDARD experiments.
                        if (AppHelper.IsMedical && ExperimentPurpose.IsNormalExperiment(exp))
                        {

                            if (exp.Experiment_Property.ExperimentType == ExperimentType.HRM || exp.Experiment_Property.ExperimentType == ExperimentType.STANDARD)
                            {
                                var showError = new Action(() =>
                                {
                                    MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("File.CanNotOpenTypeNotMatch"));

                                });
                                Application.Current.Dispatcher.Invoke(showError, DispatcherPriority.Normal);
                                return;
                            }
                        }
                        var action = new Action(() =>
                        {
                            var doc = App.OpenPcrDocument(exp, false);
                            doc.FilePath = filePath;
                            doc.IsSelected = true;
                        });
                        Application.Current.Dispatcher.Invoke(action, DispatcherPriority.Normal);

                    }
                    else
                    {
                        Experiment exp = UIServiceDataProvider.OpenExperiment(filePath);

                        if (!exp.Plate.PlateType.AreEqual(PlateType.Pt96))
                        {
                            var showError = new Action(() =>
                            {
                                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("HomePage.Open96WellExp"));

                            });
                            Application.Current.Dispatcher.Invoke(showError, DispatcherPriority.Normal);
                            return;
                        }
                        if (AppHelper.IsMedical && ExperimentPurpose.IsNormalExperiment(exp))
                        {
                            if (exp.Experiment_Property.ExperimentType == ExperimentType.HRM || exp.Experiment_Property.ExperimentType == ExperimentType.STANDARD)
                            {
                                var showError = new Action(() =>
                                {
                                    MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("File.CanNotOpenTypeNotMatch"));

                                });
                                Application.Current.Dispatcher.Invoke(showError, DispatcherPriority.Normal);
                                return;
                            }
                        }
                        var action = new Action(() =>
                        {
                            // Checked on the dispatcher just before the document would open;
                            // native files carrying TemplateContents are refused here.
                            if (!string.IsNullOrEmpty(exp.Experiment_Property.Properties.Get("TemplateContents")))
                            {
                                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("File.CanNotOpenTemplate"));
                                return;
                            }
                            var doc = App.OpenPcrDocument(exp, false);
                            doc.FilePath = filePath;
                            doc.IsSelected = true;

                        });
                        Application.Current.Dispatcher.Invoke(action, DispatcherPriority.Normal);
                    }

                }, I18nHelper.GetMessage("WaitBox.OpenDocument"));

            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// Closes the document passed as the command parameter; any other parameter type is
        /// ignored, and removal follows only when Close returns true.
        /// </summary>
        private void CloseDocument(ExecutedRoutedEventArgs e)
        {
            PcrDocument pcrDoc = null;
            if (e.Parameter != null)
            {
                pcrDoc = e.Parameter as PcrDocument;
            }
            if (pcrDoc != null)
            {
                if (pcrDoc.Close())
                {
                    PcrDocuments.Remove(pcrDoc);
                }
            }
        }
        /// <summary>
        /// Merged mode analyses each run stage on its own and exports it into ExportNewPath, then
        /// restores the original stage selection and analyses again. Otherwise it exports once into
        /// ExportOldPath with the current analysis.
        /// </summary>
        private void ExportToExcel()
        {
            try
            {
                var exper = GetCurrentExperiment();
                // The stage choices are saved here because merged export overwrites them for each
                // stage.
                var oldUsedStages = exper.Analysis.Setting.CtSetting.UsedStages;
                var oldUsedStageIndex = exper.Analysis.Setting.MeltSetting.UsedStageIndex;
                RunStageCollection stages = exper.Run_Program.Stages;
                // One array reused for each PreStage: element 0 holds the stage index used for Ct
                // analysis.
                int[] usedStage = new int[1];
                int stage = 0;
                AppCommon.PcrDocuments.Current.ExperimentViewModel.OnContentChanged();

                if (AppCommon.PcrDocuments.Current.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
                {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("CannotExportToExcelBecauseOfNeedAnayzeAgain"));
                    return;
                }
                ExperExportExcel_W dlg = new ExperExportExcel_W();
                dlg.Owner = this;
                dlg.Experiment = exper;
                dlg.NPOIExportItems = ExperExportHelper.GetNPOIAvailableExportExcelItems(GetCurrentExperiment());
                dlg.ExportItems = ExperExportHelper.GetAvailableExportExcelItems(GetCurrentExperiment());
                dlg.WellArrangeMethod = ExperExportWellArrangeMethod.Vertical;
                dlg.IsNotExportEmptyWell = true;
                if (!dlg.ShowDialog().GetValueOrDefault()) return;

                ExperExportWellArrangeMethod wellArrangeMethod = dlg.WellArrangeMethod;
                var exportItems = dlg.ExportItems;
                var isNotExportEmptyWell = dlg.IsNotExportEmptyWell;

                IExcelService es;
                // The "export_no_smooth_data" user setting set to "true" is passed to the Excel
                // service as true.
                es = new DefaultExcelServiceImpl(AppHelper.UserConfig.GetValue("export_no_smooth_data") == "true");

                if (dlg.IsMergedIntoOneFolder)
                {
                    WaitBoxHelper.WaitBox.Process(x =>
                    {
                        // Merged export uses the NPOI item list, not the items picked in the
                        // dialog.
                        exportItems = dlg.NPOIExportItems;

                        // Hold stages are skipped. A PreStage with fewer than 6 cycles or no scan
                        // is skipped; otherwise it becomes the Ct stage, and a melt stage right
                        // after it is analysed together with it and skipped by i++. Other stages
                        // are exported with index i. For example [Hold, PreStage of 40 cycles with
                        // 1 scan, Melt, Hold] gives one export with stage 1, and the melt index
                        // set to 2.
                        for (int i = 0; i < stages.Count; i++)
                        {
                            stage = i;
                            if (stages[i].StageType != RunStageType.HoldStage && stages[i].StageType != RunStageType.InfiniteHoldStage)
                            {
                                //1.PreStage是阻塞的
                                if (stages[i].StageType == RunStageType.PreStage)
                                {
                                    usedStage[0] = i;
                                    if (stages[i].CycleCount < 6 || stages[i].ScanCount < 1)
                                    {
                                        stage = -1;
                                        // When a short PreStage is skipped, a melt stage after it
                                        // is not consumed and gets its own export later in the
                                        // loop.
                                        continue;
                                    }
                                    //2.PreStage之后有熔解
                                    if (i < stages.Count - 1 && stages[i + 1].StageType == RunStageType.MeltStage)
                                    {
                                        exper.Analysis.Setting.CtSetting.UsedStages = usedStage;
                                        exper.Analysis.Setting.MeltSetting.UsedStageIndex = (short)(i + 1);
                                        i++;
                                    }
                                    else
                                    { exper.Analysis.Setting.CtSetting.UsedStages = usedStage; }
                                }
                                else if (stages[i].StageType == RunStageType.MeltStage)
                                {
                                    //3.熔解前不存在PreStage
                                    exper.Analysis.Setting.MeltSetting.UsedStageIndex = (short)i;
                                }

                                //4.存在有效扩增曲线，需要进行分析
                                if (stage > -1)
                                {

                                    ServiceHelper.GetAnalysisService().Analyze(AppCommon.PcrDocuments.Current.Experiment);

                                    es.ExportCommonExperimentData(GetCurrentExperiment(), exportItems, wellArrangeMethod, isNotExportEmptyWell, stage, dlg.ExportNewPath);
                                }
                            }

                        }
                        // Restores the saved choices and analyses again, so the open document's
                        // results match its own settings.
                        AppCommon.PcrDocuments.Current.Experiment.Analysis.Setting.CtSetting.UsedStages = oldUsedStages;
                        AppCommon.PcrDocuments.Current.Experiment.Analysis.Setting.MeltSetting.UsedStageIndex = oldUsedStageIndex;
                        ServiceHelper.GetAnalysisService().Analyze(AppCommon.PcrDocuments.Current.Experiment);
                    }, I18nHelper.GetMessage("WaitBox.ExportToExcel"));
                    // Opens the export location in the shell once the wait box has finished.
                    if (dlg.ExportNewPath != null)
                    {
                        Process.Start(dlg.ExportNewPath);
                    }
                }
                else
                {
                    WaitBoxHelper.WaitBox.Process(x =>
                    {
                        es.ExportCommonExperimentData(GetCurrentExperiment(), exportItems, wellArrangeMethod, isNotExportEmptyWell, dlg.ExportOldPath);
                    }, I18nHelper.GetMessage("WaitBox.ExportToExcel"));
                    if (dlg.ExportOldPath != null)
                    {
                        Process.Start(dlg.ExportOldPath);
                    }
                }
                OperatorLogManager.Instance.AddPrcExportLog(AppCommon.PcrDocuments.Current.Title);
            }
            catch (COMException ex)
            {
                // Excel COM errors are wrapped and rethrown; OnExecuteFileCommand's catch logs and
                // shows them.
                throw ExcelExceptionHelper.Wrap(ex);
            }
        }


        /// <summary>
        /// Has no try block of its own; errors reach OnExecuteFileCommand's catch. After the
        /// export, a path naming a file opens its folder and a path naming a folder opens that
        /// folder.
        /// </summary>
        private void ExportToText()
        {
            AppCommon.PcrDocuments.Current.ExperimentViewModel.OnContentChanged();
            if (AppCommon.PcrDocuments.Current.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("CannotExportToTextBecauseOfNeedAnayzeAgain"));
                return;
            }
            Experiment exper = GetCurrentExperiment();
            var dlg = new ExperExportText_W();
            dlg.Owner = this;
            dlg.Experiment = exper;
            if (!dlg.ShowDialog().GetValueOrDefault()) return;

            var useSmoothData = AppHelper.UserConfig.GetValue("export_no_smooth_data") == "true";
            ExperExportToTextService exportService = new ExperExportToTextService(useSmoothData);
            exportService.Export(exper, dlg.ExportItems, dlg.ExportPath);

            if (File.Exists(dlg.ExportPath))
            {
                Process.Start(Path.GetDirectoryName(dlg.ExportPath));
            }
            else if (Directory.Exists(dlg.ExportPath))
            {
                Process.Start(dlg.ExportPath);
            }
            OperatorLogManager.Instance.AddPrcExportLog(AppCommon.PcrDocuments.Current.Title);
        }


        /// <summary>
        /// Starts disabled and becomes enabled only at the end after every check passes: finished
        /// run, quantitative result, settings unchanged since analysis, no imported standard-curve
        /// setting, and a standard result with at least two valid standards, the fewest that define
        /// a curve.
        /// </summary>
        private void OnCanExecuteExportStandardCurveCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = false;
            Experiment exper = GetCurrentExperiment();
            if (exper == null || exper.RunState != RunStatus.FINISH || !exper.HasQuanResult())
            {
                return;
            }
            // OnContentChanged runs on every CanExecute query, which WPF repeats often.
            AppCommon.PcrDocuments.Current.ExperimentViewModel.OnContentChanged();
            if (AppCommon.PcrDocuments.Current.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
            {
                return;
            }
            if (exper.Analysis.Setting != null && exper.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting)
            {
                return;
            }
            if (!exper.Analysis.Result.StandardResults.Any(x => x.NumberOfValidStandard >= 2))
            {
                return;
            }
            e.CanExecute = true;
        }
        private void OnExecuteExportStandardCurveCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            string file = FileDlgHelper.Save(I18nHelper.GetMessage("StandardCurveFileFilter")).GetFilename();
            if (!string.IsNullOrEmpty(file))
            {
                var exper = GetCurrentExperiment();
                // ExperimentFileHelper.GetFile supplies the file object for the chosen path, and
                // the current experiment's standard curve goes into it.
                ExperimentFileHelper.GetFile(file).Save(exper);
            }
        }
        /// <summary>
        /// The study is created inside the wait box and opened on the application dispatcher.
        /// </summary>
        private void OnExecuteNewGeneStudyCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                WaitBoxHelper.WaitBox.Process(x =>
                {
                    GeneStudyInfo study = GeneStudyHelper.CreateStudy();

                    var action = new Action(() =>
                    {
                        App.OpenPcrDocument(study, true);
                    });
                    Application.Current.Dispatcher.Invoke(action, DispatcherPriority.Normal);

                }, I18nHelper.GetMessage("WaitBox.CreateDocument"));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteSaveCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                // Archived experiments are refused; a study has no experiment and skips the check.
                // Save As has no such check.
                if (AppCommon.PcrDocuments.Current.Experiment != null && GetCurrentExperiment().IsArchivedExperiment())
                {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("MainWindow.CannotSaveArchivedExperiment"));
                    return;
                }
                saveCurrent();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteSaveAsAndroidCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                if (AppCommon.PcrDocuments.Current.Experiment != null && GetCurrentExperiment().IsArchivedExperiment())
                {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("MainWindow.CannotSaveArchivedExperiment"));
                    return;
                }
                SaveAsAndroid();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteSaveAsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                saveAsCurrent();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// type 0 starts from a template file and 1 from an experiment file; any other value leaves
        /// the path null and returns. Study files are refused by throwing, which the catch below
        /// shows as an error.
        /// </summary>
        private void NewDocumentWithFile(int type)
        {

            string filePath = null;
            try
            {
                if (type == 0)
                {
                    filePath = FileNameGetter.GetOpenTemplateFileName();
                }
                else if (type == 1)
                {
                    filePath = FileNameGetter.GetOpenExperimentFileName();
                }

                DispatcherHelper.DoEvents();
                if (string.IsNullOrEmpty(filePath)) return;

                if (filePath.ToLower().EndsWith(I18nHelper.GetMessage("StudyFileExt")))
                {
                    AppHelper.Logger.Error("");
                    throw new ApplicationException(I18nHelper.GetMessage("无法从基因研究新建实验。"));
                }
                WaitBoxHelper.WaitBox.Process(x =>
                {
                    Experiment exp = null;
                    string ext = Path.GetExtension(filePath).ToLower();

                    if (I18nHelper.GetMessage("PcrFileExt.Android") == ext || I18nHelper.GetMessage("PcrFileExt.AndroidTemplate") == ext)
                    {
                        exp = UIServiceDataProvider.OpenAndroidExperiment(filePath).Convert();
                    }
                    else
                    {
                        exp = UIServiceDataProvider.OpenExperiment(filePath);
                    }

                    // Same plate and medical-build checks as OpenExperiment, made before anything
                    // is created.
                    if (!exp.Plate.PlateType.AreEqual(PlateType.Pt96))
                    {
                        var showError = new Action(() =>
                        {
                            MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("HomePage.Open96WellExp"));

                        });
                        Application.Current.Dispatcher.Invoke(showError, DispatcherPriority.Normal);
                        return;
                    }
                    if (AppHelper.IsMedical && ExperimentPurpose.IsNormalExperiment(exp))
                    {
                        if (exp.Experiment_Property.ExperimentType == ExperimentType.HRM || exp.Experiment_Property.ExperimentType == ExperimentType.STANDARD)
                        {
                            var showError = new Action(() =>
                            {
                                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("File.CanNotOpenTypeNotMatch"));

                            });
                            Application.Current.Dispatcher.Invoke(showError, DispatcherPriority.Normal);
                            return;
                        }
                    }
                    var action = new Action(() =>
                    {
                        //清空Experiment新建时不需要的数据。
                        exp.TemplateSetting = new ExperTemplateSettingContent();

                        // TemplateContents holds the flags as an int; when absent every part is
                        // used. The property is removed so the new experiment is no longer taken
                        // for a template, which OpenExperFile and OpenExperiment refuse.
                        ExperTemplateContents experTemplateContents = ExperTemplateContents.All;
                        var expTemplateType = exp.Experiment_Property.Properties.Get("TemplateContents");
                        if (!string.IsNullOrEmpty(expTemplateType))
                        {
                            experTemplateContents = (ExperTemplateContents)int.Parse(expTemplateType);
                            exp.Experiment_Property.Properties.Remove("TemplateContents");
                        }

                        // win8模板解析选中项有阳性参照、阴性参照、扩增参数，导致解析失败
                        // 需判断选中项，故该方法只能放在该函数下
                        if (experTemplateContents.HasFlag(ExperTemplateContents.IncludeAnalysisSettings)  //保存在客户端本地
                            && exp.Analysis.Setting != null)
                        {
                            if (exp.Analysis.Setting.CtSetting != null)
                            {
                                exp.TemplateSetting.AssaySettings = exp.Analysis.Setting.CtSetting.AssaySettings;
                            }
                            if (exp.Analysis.Setting.SnpSetting != null
                                && exp.Analysis.Setting.SnpSetting.DetectorSettings.Count > 0)
                            {
                                exp.TemplateSetting.XCtThreshold = exp.Analysis.Setting.SnpSetting.DetectorSettings[0].XCtThreshold;
                                exp.TemplateSetting.YCtThreshold = exp.Analysis.Setting.SnpSetting.DetectorSettings[0].YCtThreshold;
                            }
                        }
                        // These flags only mark TemplateSetting to use the template's gain and its
                        // yin and yang wells.
                        if (experTemplateContents.HasFlag(ExperTemplateContents.IncludeGainSettings))
                        {
                            exp.TemplateSetting.IsUseTemplateGain = true;
                        }
                        if (experTemplateContents.HasFlag(ExperTemplateContents.IncludeYinAndYangWells))
                        {
                            exp.TemplateSetting.IsUseYinAndYangParam = true;
                        }
                        // Removes run data, results and the archive marker, so the new experiment
                        // can be saved; OnExecuteSaveCommand refuses archived experiments.
                        exp.ClearRunAndResult();
                        exp.Experiment_Property.Properties.Remove(Experiment.ArchivedPropertyKey);

                        // Win8上，不清空结果。导致基因分型实验打开模板时Setting为空
                        if (type == 0 || type == 1)
                        {
                            exp.Analysis.Result.MeltResult = null;
                            exp.Analysis.CtData = null;
                            exp.Analysis.Result.HRMResult = null;
                        }

                        // With no file name, the first save asks where to write; both types get a
                        // freshly generated experiment name.
                        exp.FileName = null;
                        if (type == 0)
                        {
                            exp.Experiment_Property.Name = ExperimentEditHelpers.ExperimentEditor.CreateExperimentName();
                        }
                        else if (type == 1)
                        {
                            exp.Experiment_Property.Name = ExperimentEditHelpers.ExperimentEditor.CreateExperimentName();
                        }

                        var pcr = App.OpenPcrDocument(exp, false);
                        pcr.IsSelected = true;
                        OperatorLogManager.Instance.AddPrcCreateLog(pcr.Title);

                    });
                    Application.Current.Dispatcher.Invoke(action, DispatcherPriority.Normal);

                }, I18nHelper.GetMessage("WaitBox.OpenDocument"));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// All five instrument commands share OnCanExecuteInstrumentCommand.
        /// </summary>
        private void RegisterInstrumentCommands()
        {
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.Connect, OnExecuteConnectCommand, OnCanExecuteInstrumentCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.SearchInstrument, OnExecuteSearchInstrumentCommand, OnCanExecuteInstrumentCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.Disconnect, OnExecuteDisconnectCommand, OnCanExecuteInstrumentCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.BuzzerAlarmSetting, OnExecuteBuzzerAlarmSettingCommand, OnCanExecuteInstrumentCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.InstrumentInformation, OnExecuteInstrumentInformationCommand, OnCanExecuteInstrumentCommand));
        }
        /// <summary>
        /// Connect and search need a disconnected instrument, disconnect and information a
        /// connected one, and the alarm setting is always enabled. Only the window as sender is
        /// handled.
        /// </summary>
        private void OnCanExecuteInstrumentCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            if (sender == this)
            {
                if (e.Command == ManagedDocumentCommands.Connect)
                {
                    e.CanExecute = !PcrInstrument.Current.IsInstrumentConnected();
                }
                else if (e.Command == ManagedDocumentCommands.SearchInstrument)
                {
                    e.CanExecute = !PcrInstrument.Current.IsInstrumentConnected();
                }
                else if (e.Command == ManagedDocumentCommands.Disconnect)
                {
                    e.CanExecute = PcrInstrument.Current.IsInstrumentConnected();
                }
                else if (e.Command == ManagedDocumentCommands.InstrumentInformation)
                {
                    e.CanExecute = PcrInstrument.Current.IsInstrumentConnected();
                }
                else if (e.Command == ManagedDocumentCommands.BuzzerAlarmSetting)
                {
                    e.CanExecute = true;
                }
            }
        }
        /// <summary>
        /// A port name containing "auto" in any case becomes null, which requests automatic
        /// connection; for example "COM3" is kept and "Auto" gives null. The auto-connect thread is
        /// stopped first so two attempts do not overlap.
        /// </summary>
        private void OnExecuteConnectCommand(object sender, ExecutedRoutedEventArgs e)
        {
            string portName = (string)e.Parameter;
            if (portName != null && portName.ToLower().IndexOf("auto") >= 0) portName = null;
            e.Handled = true;
            disConnect();
            ConnectInstrumentHelper.ConnectInstrument(portName);
        }
        /// <summary>
        /// The port comes from the search dialog, and the serial connection is made inside the wait
        /// box. A failed connection gets a generic message, apart from errors in the dialog itself.
        /// </summary>
        private void OnExecuteSearchInstrumentCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                Windows.SearchInstrument_W dlg = new Windows.SearchInstrument_W();
                dlg.Owner = this;
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    string portName = dlg.SelectedPortName;
                    DispatcherHelper.DoEvents();
                    try
                    {
                        WaitBoxHelper.WaitBox.Process(x =>
                        {
                            PcrInstrument.Current.Connect(InstrumentAddress.CreateSerialAddress(portName));
                        }, I18nHelper.GetMessage("WaitBox.ConnectInstrument"));
                    }
                    catch (Exception ex)
                    {
                        AppHelper.Logger.Error("Failed to connect to instrument. Error:{0}", ex.Message);
                        MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("FailedToConnect"));
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteDisconnectCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                // Disconnecting is refused while a run is in progress.
                if(PcrInstrument.Current.RunContext!=null && PcrInstrument.Current.RunContext.IsRunning)
                {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("CannotDisconnectBecauseOfProgramIsRunning"));
                    return;
                }
                PcrInstrument.Current.Close();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error("Failed to disconnect from instrument. Error:{0}", ex.Message);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteBuzzerAlarmSettingCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                Windows.InstrumentAlarmSetting_W dlg = new Windows.InstrumentAlarmSetting_W();
                dlg.Owner = this;
                // The dialog starts from the saved alarm setting and writes it back only on OK.
                dlg.AlarmSetting = BuzzerAlarmSettingHelper.ReadAlarmSetting();
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    BuzzerAlarmSettingHelper.SaveAlarmSetting(dlg.AlarmSetting);
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteInstrumentInformationCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (!PcrInstrument.Current.IsInstrumentConnected()) return;
            ShowInstrumentInformation();
        }

        /// <summary>
        /// ReadRunMinutes runs first so the run time in the snapshot is current; the dialog shows
        /// values copied at this moment.
        /// </summary>
        public void ShowInstrumentInformation()
        {
            try
            {
                PcrInstrument.Current.ReadRunMinutes();
                InstrumentInfo info = new InstrumentInfo()
                {
                    SerialNo = PcrInstrument.Current.SerialNo,
                    RunMinutes = PcrInstrument.Current.HasRunMinutes,
                    PortName = PcrInstrument.Current.ConnectedAddress.Address,
                    IsRunning = (PcrInstrument.Current.RunContext != null && PcrInstrument.Current.RunContext.IsRunning),
                    FirmwareVersion = PcrInstrument.Current.FirmwareVersion
                };

                Windows.InstrumentInformation_W dlg = new Windows.InstrumentInformation_W();
                dlg.Owner = this;
                dlg.InstrumentInfo = info;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// The inspection schedule and result summary need a result, through
        /// OnCanExecuteExperResultCommand; the others use OnCanExecuteReportCommand.
        /// </summary>
        private void RegisterReportCommands()
        {
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ReportTemplateDesign, OnExecuteReportTemplateDesignCommand, OnCanExecuteReportCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ReportPrintSetting, OnExecuteReportPrintSettingCommand, OnCanExecuteReportCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.DefaultNegativeJudgementSetting, OnExecuteDefaultNegativeJudgementSettingCommand, OnCanExecuteReportCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ConsolidatedReports, OnExecuteConsolidatedReportsCommand, OnCanExecuteReportCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.NegativeJudgementSetting, OnExecuteNegativeJudgementSettingCommand, OnCanExecuteReportCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.InspectionSchedule, OnExecuteInspectionScheduleCommand, OnCanExecuteExperResultCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.InspectionResultSummary, OnExecuteInspectionResultSummaryCommand, OnCanExecuteExperResultCommand));
        }
        /// <summary>
        /// The early returns leave CanExecute at false. Consolidated reports need a normal
        /// experiment with a result and unchanged settings; the negative-judgement setting needs a
        /// relative experiment with at least one detector; the rest are always enabled.
        /// </summary>
        private void OnCanExecuteReportCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            if (sender == this)
            {
                if (e.Command == ManagedDocumentCommands.ConsolidatedReports)
                {
                    Experiment exp = GetCurrentExperiment();
                    if (exp == null || !exp.HasResult() || !ExperimentPurpose.IsNormalExperiment(exp) ||
                        AppCommon.PcrDocuments.Current.ExperimentViewModel.AnalysisSettingInfoModel.IsSettingChanged())
                    {
                        return;
                    }
                }
                else if (e.Command == ManagedDocumentCommands.NegativeJudgementSetting)
                {
                    Experiment exp = GetCurrentExperiment();
                    if (exp == null || exp.Experiment_Property.ExperimentType != ExperimentType.RELATIVE
                        || exp.Detector_Collection.Count == 0)
                    {
                        return;
                    }
                }
                e.CanExecute = true;
            }
        }

        private void OnExecuteReportTemplateDesignCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                // "1", "2" and "3" pick the report type to design; any other value does nothing.
                if (e.Parameter.ToString() == "1")
                {
                    InspectionSheetHelper.StartDesigner(ReportType.BlankSheet);
                }
                else if (e.Parameter.ToString() == "2")
                {
                    InspectionSheetHelper.StartDesigner(ReportType.DefaultRelativeReportA4);
                }
                else if (e.Parameter.ToString() == "3")
                {
                    InspectionSheetHelper.StartDesigner(ReportType.DefaultMeltReportA4);
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteReportPrintSettingCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                // A null parameter becomes an empty string, which opens the general print setting
                // with BlankSheet.
                string parameter = (e.Parameter ?? string.Empty).ToString();
                if (parameter == "3")
                {
                    var reportPrintSetting = new Windows.MeltReportPrintSetting_W();
                    reportPrintSetting.Owner = this;
                    reportPrintSetting.ShowDialog();
                }
                else
                {
                    var reportPrintSetting = new Windows.ReportPrintSetting_W();
                    reportPrintSetting.Owner = this;
                    reportPrintSetting.ReportType = parameter == "2" ? ReportType.DefaultMeltReportA4 : ReportType.BlankSheet;
                    if (reportPrintSetting.ShowDialog().GetValueOrDefault())
                    {
                        // Only a confirmed BlankSheet setting reloads an open inspection page.
                        if (reportPrintSetting.ReportType == ReportType.BlankSheet)
                        {
                            ReloadPageIfCurrentPageIsInspectionPage();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteConsolidatedReportsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                PellaRa.BridaRa.View.UI.ConsolidatedReports.ConsolidatedReportWindow window = new ConsolidatedReports.ConsolidatedReportWindow();
                window.Owner = this;
                window.Experiment = PcrDocuments.Current.ExperimentViewModel;
                window.ExperFileName = PcrDocuments.Current.FilePath;
                // The flag is set before the dialog opens and cleared in the finally block, even
                // when the dialog fails.
                window.Experiment.IsInConsolidatedReport = true;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
            finally
            {
                PcrDocuments.Current.ExperimentViewModel.IsInConsolidatedReport = false;
            }
        }
        private void OnExecuteDefaultNegativeJudgementSettingCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                Windows.DefaultNegativeJudgementSetting_W dlg = new Windows.DefaultNegativeJudgementSetting_W();
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteNegativeJudgementSettingCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                Experiment exper = GetCurrentExperiment();
                Windows.NegativeJudgementSetting_W dlg = new Windows.NegativeJudgementSetting_W();
                dlg.Owner = this;
                dlg.Detectors = exper.Detector_Collection;
                // The dialog edits the experiment's default negative judgement; the value is
                // written back and the inspection page reloaded only on OK.
                dlg.DefaultJudgementSetting = exper.AnalysisSetting2.DefaultNegativeJudgementSetting;
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    exper.AnalysisSetting2.DefaultNegativeJudgementSetting = dlg.DefaultJudgementSetting;
                    ReloadPageIfCurrentPageIsInspectionPage();
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }


        /// <summary>
        /// Reloads the report only when the current main page is a SubMainWindow_P whose shown page
        /// is Inspection_P.
        /// </summary>
        private static void ReloadPageIfCurrentPageIsInspectionPage()
        {
            SubMainWindow_P subMainWindowPage = PcrDocuments.Current.MainPage as SubMainWindow_P;
            if (subMainWindowPage != null)
            {
                Inspection_P inspectionPage = subMainWindowPage.CurrentPage as Inspection_P;
                if (inspectionPage != null)
                {
                    inspectionPage.ReloadReportContent();
                }
            }
        }
        private void OnExecuteInspectionScheduleCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                PcrDocuments.Current.ExperimentViewModel.OnContentChanged();
                Experiment exper = GetCurrentExperiment();
                // The suggested file name is built from a message with the experiment name and
                // made into a valid file name by AsFileName.
                string filePath = FileDlgHelper.Save(I18nHelper.GetMessage("XlsFileFilter"), x =>
                {
                    x.DefaultFileName = FileHelper.AsFileName(I18nHelper.GetMessage("ExportFileName.InspectionScheduleA", exper.Experiment_Property.Name));
                }).GetFilename();
                if (string.IsNullOrEmpty(filePath))
                {
                    return;
                }
                InspectionScheduleHelper.Export(GetCurrentExperiment(), filePath);
            }
            catch (COMException ex)
            {
                // Excel COM errors are wrapped and rethrown; this handler has no other catch.
                throw ExcelExceptionHelper.Wrap(ex);
            }
        }
        private void OnExecuteInspectionResultSummaryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                PcrDocuments.Current.ExperimentViewModel.OnContentChanged();
                Experiment exper = GetCurrentExperiment();
                string filePath = FileDlgHelper.Save(I18nHelper.GetMessage("XlsFileFilter"), x =>
                {
                    x.DefaultFileName = FileHelper.AsFileName(I18nHelper.GetMessage("ExportFileName.InspectionResultSummaryA", exper.Experiment_Property.Name));
                }).GetFilename();
                if (string.IsNullOrEmpty(filePath))
                {
                    return;
                }
                // Same flow as the schedule export, writing the result summary for the experiment
                // read before the dialog.
                InspectionResultSummaryHelper.Export(exper, filePath);
            }
            catch (COMException ex)
            {
                throw ExcelExceptionHelper.Wrap(ex);
            }
        }

        private string _msgBoxCaption;
        /// <summary>
        /// Computed on first read from the Windows Forms product name, with a trailing ".exe"
        /// removed in any case, so "App.EXE" gives "App". Setting null or an empty string makes the
        /// next read compute it again.
        /// </summary>
        public string MsgBoxCaption
        {
            get
            {
                if (string.IsNullOrEmpty(_msgBoxCaption))
                {
                    _msgBoxCaption = System.Windows.Forms.Application.ProductName;
                    if (_msgBoxCaption != null && _msgBoxCaption.ToLower().EndsWith(".exe"))
                        _msgBoxCaption = _msgBoxCaption.Substring(0, _msgBoxCaption.Length - 4);
                }
                return _msgBoxCaption;
            }
            set { _msgBoxCaption = value; }
        }


        /// <summary>
        /// The five target-library commands share one handler, as do the two crosstalk
        /// measurements.
        /// </summary>
        private void RegisterToolCommands()
        {
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.GainSetting, OnExecuteGainSettingCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ScanMethod, OnExecuteScanMethodCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.CustomizeDye, OnExecuteCustomizeDyeCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.SampleColumnSet, OnExecuteSampleColumnSetCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.TargetLibrary, OnExecuteTargetLibraryCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.AbsoluteTargetLibrary, OnExecuteTargetLibraryCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.RelativeTargetLibrary, OnExecuteTargetLibraryCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.SnpTargetLibrary, OnExecuteTargetLibraryCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.HRMTargetLibrary, OnExecuteTargetLibraryCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.InstrumentCalibrationParameter, OnExecuteInstrumentCalibrationParameterCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ImportInstrumentCalibrationParameter, OnExecuteImportInstrumentCalibrationParameterCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.CrosstalkCorrectionParameterMeasurement, OnExecuteCrosstalkMeasurementCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.CrosstalkGainParameterMeasurement, OnExecuteCrosstalkMeasurementCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.SystemMaintain, OnExecuteSystemMaintainCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.AdjustYAxis, OnExecuteAdjustYAxisCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.AdjustXAxis, OnExecuteAdjustXAxisCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.RunTime, OnExecuteRunTimeCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ProportionSet, OnExecuteProportionSetCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.SerialNo, OnExecuteSerialNoCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.PMTInfo, OnExecutePMTInfoCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.CurrentInfo, OnExecuteCurrentInfoCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.BaselineMeasurement, OnExecuteBaselineMeasurementCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ProportionMeasurement, OnExecuteProportionMeasurementCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.WellDiffMeasurement, OnExecuteWellDiffMeasurementCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ReferenceGainMeasurement, OnExecuteReferenceGainMeasurementCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.EfficiencyParameterExtraction, OnExecuteEfficiencyParameterExtractionCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.OldFileUpgrade, OnExecuteOldFileUpgradeCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.FirmwareUpgrade, OnExecuteFirmwareUpgradeCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.Log, OnLogCommand, OnCanExecuteToolCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.TaCalculator, OnTaCalculatorCommand, OnCanExecuteToolCommand));

        }
        /// <summary>
        /// Only the window as sender is handled. Maintenance commands that talk to the instrument
        /// need it connected and idle; efficiency extraction, system maintenance and the log have
        /// their own rules, and commands without a branch stay enabled.
        /// </summary>
        private void OnCanExecuteToolCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            if (sender == this)
            {
                if (e.Command == ManagedDocumentCommands.GainSetting)
                {
                    e.CanExecute = AppCommon.PcrDocuments.Current.Experiment != null;
                }
                else if (e.Command == ManagedDocumentCommands.AdjustYAxis ||
                    e.Command == ManagedDocumentCommands.AdjustXAxis ||
                    e.Command == ManagedDocumentCommands.RunTime ||
                    e.Command == ManagedDocumentCommands.SerialNo ||
                    e.Command == ManagedDocumentCommands.PMTInfo ||
                    e.Command == ManagedDocumentCommands.ProportionSet ||
                    e.Command == ManagedDocumentCommands.CurrentInfo
                    )
                {
                    // Three conditions: IsConnected, not IsBusy, and IsInstrumentConnected.
                    e.CanExecute = PcrInstrument.Current.IsConnected && !PcrInstrument.Current.IsBusy;
                    e.CanExecute = e.CanExecute && PcrInstrument.Current.IsInstrumentConnected();
                }
                else if (e.Command == ManagedDocumentCommands.BaselineMeasurement ||
                    e.Command == ManagedDocumentCommands.ReferenceGainMeasurement)
                {
                    e.CanExecute = true;
                }
                else if (e.Command == ManagedDocumentCommands.EfficiencyParameterExtraction)
                {
                    // Efficiency extraction needs a normal document with a quantitative result (a study has no experiment).
                    e.CanExecute = AppCommon.PcrDocuments.Current.DocumentType == PcrDocumentType.NORMAL && AppCommon.PcrDocuments.Current.Experiment != null && AppCommon.PcrDocuments.Current.Experiment.HasQuanResult();
                }
                else if (e.Command == ManagedDocumentCommands.SystemMaintain)
                {
                    e.CanExecute = UserManager.Instance.HasPermission(PermissionItems.Tool);
                    if (e.CanExecute)
                    {
                        // This runs every time WPF queries CanExecute, so the submenu children are
                        // shown again on each query while the permission holds.
                        this.ctrlMenu.ShowSystemMaintainChildren();
                    }
                }
                else if (e.Command == ManagedDocumentCommands.Log)
                {
                    e.CanExecute = UserManager.Instance.HasPermission(PermissionItems.UserLogQuery);
                }
                else
                {
                    e.CanExecute = true;
                }
            }
        }
        private void OnCanExecuteSampleAutoCompleteColumnDefCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Ignored on the Home tab. Gain can be edited only before the experiment has run or
        /// produced a result.
        /// </summary>
        private void OnExecuteGainSettingCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (AppCommon.PcrDocuments.Current.DocumentType == PcrDocumentType.HOME) return;
            try
            {
                var exper = AppCommon.PcrDocuments.Current.Experiment;
                var gainSetting = new Windows.GainSetting_W()
                {
                    Owner = this,
                    Gain = exper.Calibration.Gain,
                    exper = exper,
                    CanEditGain = (exper.RunState != RunStatus.RUNNING) && !exper.HasResult(),
                    ValidChannelCount = exper.GetValidChannelCount()
                };
                gainSetting.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteScanMethodCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                ScanMethod_W dlg = new ScanMethod_W();
                dlg.Owner = this;
                // The dialog starts from the stored scan method, is editable only while the
                // instrument is idle, and on OK the choice is written back as "scan_method".
                dlg.ScanMethod = ScanMethodHelper.Parse(AppHelper.UserConfig.ScanMethod);
                dlg.IsCanEdit = !PcrInstrument.Current.IsBusy;
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    (AppHelper.UserConfig as GenericUserConfig).Set("scan_method", ScanMethodHelper.AsString(dlg.ScanMethod));
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteCustomizeDyeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var customizeDye = new CustomizeDye_W();
            customizeDye.Owner = this;
            // The dialog is given DyeHelper.UsedDyes itself, and on OK that same collection is
            // saved to the dye file.
            customizeDye.DyeColumns = DyeHelper.UsedDyes;

            if (customizeDye.ShowDialog().GetValueOrDefault())
            {
                AppHelper.ConfigFile.GetDyeFile().Save(DyeHelper.UsedDyes);
            }
        }
        private void OnExecuteSampleColumnSetCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var w = new Windows.SampleColumnSet_W();
            w.Owner = this;
            // Subscribers are told only when the dialog returns true.
            if (w.ShowDialog().GetValueOrDefault())
            {
                FireOnSampleAutoCompleteColumnChanged();
            }
        }
        private void OnExecuteInstrumentCalibrationParameterCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            var w = new Windows.InstrumentCalibrationParameter_W();
            w.Owner = this;
            w.ShowDialog();
        }
        private void OnExecuteImportInstrumentCalibrationParameterCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Several files may be chosen; their parameters are extracted first and then imported.
            string[] filenames = FileDlgHelper.Open(I18nHelper.GetMessage("ImportInstrumentCalibrationParametersFileFilter")).GetFilenames();
            try
            {
                var result = CalibrationParameterHelper.ExtractInstrumentCalibrationParameters(filenames);
                CalibrationParameterHelper.ImportInstrumentCalibrationParameters(result);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// Executing only marks the command handled; its submenu is shown by
        /// OnCanExecuteToolCommand.
        /// </summary>
        private void OnExecuteSystemMaintainCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
        }
        private void OnExecuteAdjustYAxisCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                PcrInstrument.Current.AdjustYAxis();
                // The system log entry is written only after AdjustYAxis returns without throwing.
                OperatorLogManager.Instance.AddSystemLog(I18nHelper.GetMessage("Menu.Tool.Maintain.AdjustYAxis"));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        private void OnExecuteAdjustXAxisCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                AdjustXAxis_W dlg = new AdjustXAxis_W();
                dlg.Owner = this;
                // The log entry and the adjusting flag come before the adjustment starts, and the
                // flag is not cleared in this method. The result arrives through the callback and
                // is shown on the window's dispatcher.
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    OperatorLogManager.Instance.AddSystemLog(I18nHelper.GetMessage("Menu.Tool.Maintain.AdjustXAxis"));
                    InstrumentControlHelper.AdjustingXAxis = true;
                    PcrInstrument.Current.AdjustXAxis(dlg.SelectedChannels, result =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            StringBuilder msg = new StringBuilder();
                            msg.Append(I18nHelper.GetMessage("MainWindow.OriginPos")).AppendLine();
                            // For each valid channel, result[f, 1] and result[f, 3] are shown, or
                            // "?" for both when either is not positive; for example 120 and 340 on
                            // the first channel give "F1, 左=120, 右=340". Each line ends with
                            // AppendLine, which adds the two characters removed below.
                            for (int f = 0; f < AppHelper.Config.GetValidChannelCount(); f++)
                            {
                                if (result[f, 1] > 0 && result[f, 3] > 0)
                                {
                                    msg.AppendFormat("F{0}, {1}={3}, {2}={4}", f + 1, '左', '右', result[f, 1], result[f, 3]).AppendLine();
                                }
                                else
                                {
                                    msg.AppendFormat("F{0}, {1}={3}, {2}={4}", f + 1, '左', '右', "?", "?").AppendLine();
                                }
                            }
                            msg.Remove(msg.Length - 2, 2);//remove新行
                            MsgBoxHelper.MsgBox.ShowWarning(msg.ToString());
                        }));
                    });
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteRunTimeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Only Yes continues; the log entry is written before the reset runs, so it is
            // recorded even if the reset fails.
            if (MsgBoxHelper.MsgBox.ShowYesNoCancel(I18nHelper.GetMessage("ConfirmClearRunTime")) != MsgBoxResult.Yes) return;
            OperatorLogManager.Instance.AddSystemLog(I18nHelper.GetMessage("Menu.Tool.Maintain.ClearRunTime"));
            try
            {
                WaitBoxHelper.WaitBox.Process(x =>
                {
                    PcrInstrument.Current.ResetRunTime();
                }, I18nHelper.GetMessage("WaitBox.ResetRunTime"));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteProportionSetCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Returns only when both connection checks are false.
            if (!PcrInstrument.Current.IsConnected && !PcrInstrument.Current.IsInstrumentConnected()) return;
            try
            {
                OperatorLogManager.Instance.AddSystemLog(I18nHelper.GetMessage("Menu.Tool.Maintain.ProportionSet"));
                // Proportions are read from the instrument once and cached in PRT. The dialog is
                // editable only while the instrument is idle, and values go back to the instrument
                // only when it was editable and closed with OK.
                if (PcrInstrument.Current.PRT == null) PcrInstrument.Current.ReadPRTInfo();
                var proportionSetting = new Windows.ProportionSetting_W();
                proportionSetting.Owner = this;
                proportionSetting.CanEdit = !PcrInstrument.Current.IsBusy;
                if (PcrInstrument.Current.PRT != null)
                {
                    proportionSetting.ProportionCollection = PcrInstrument.Current.PRT;
                }
                if (proportionSetting.ShowDialog().GetValueOrDefault())
                {
                    if (proportionSetting.CanEdit)
                    {
                        PcrInstrument.Current.SetProportion(proportionSetting.ProportionCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteSerialNoCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                OperatorLogManager.Instance.AddSystemLog(I18nHelper.GetMessage("Menu.Tool.Maintain.SerialNo"));
                var w = new Windows.SerialNo_W();
                w.Owner = this;
                w.SerialNo = PcrInstrument.Current.SerialNo;
                // The new serial number is sent to the instrument only after OK.
                if (w.ShowDialog().GetValueOrDefault())
                {
                    DispatcherHelper.DoEvents();
                    PcrInstrument.Current.SetSerialNo(w.SerialNo);
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecutePMTInfoCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (!PcrInstrument.Current.IsConnected && !PcrInstrument.Current.IsInstrumentConnected()) return;
            try
            {
                OperatorLogManager.Instance.AddSystemLog(I18nHelper.GetMessage("Menu.Tool.Maintain.PMTInfo"));
                // Same pattern as the proportion setting: PMT information is read on first use,
                // edited only while idle, and written back on OK.
                if (PcrInstrument.Current.PMT == null) PcrInstrument.Current.ReadPMTInfo();
                var w = new Windows.PMTSetting_W();
                w.Owner = this;
                w.PMTInfoCollection = PcrInstrument.Current.PMT;
                w.CanEdit = !PcrInstrument.Current.IsBusy;
                if (w.ShowDialog().GetValueOrDefault())
                {
                    if (w.CanEdit)
                    {
                        PcrInstrument.Current.SetPMTInfo(w.PMTInfoCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteCurrentInfoCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (!PcrInstrument.Current.IsConnected && !PcrInstrument.Current.IsInstrumentConnected()) return;
            try
            {
                // Current information is read again when missing or empty.
                if (PcrInstrument.Current.CurrentInfo == null || PcrInstrument.Current.CurrentInfo.Count == 0) PcrInstrument.Current.ReadCurrentInfo();
                var w = new Windows.CurrentSetting_W();
                w.CurrentCollection = PcrInstrument.Current.CurrentInfo;
                w.Owner = this;
                w.CanEdit = !PcrInstrument.Current.IsBusy;
                if (w.ShowDialog().GetValueOrDefault())
                {
                    if (w.CanEdit)
                    {
                        PcrInstrument.Current.SetCurrentInfo(w.CurrentCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteBaselineMeasurementCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                OperatorLogManager.Instance.AddSystemLog(I18nHelper.GetMessage("Menu.Tool.Maintain.BaselineMeasurement"));
                // The default gain is set first, then a baseline measurement experiment opens as a
                // new document.
                GetGainSetting();
                App.OpenPcrDocument(ExperimentEditHelpers.ExperimentEditor.CreateBaselineMeasurementExperiment(AppCommon.PlateType), true);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteProportionMeasurementCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                OperatorLogManager.Instance.AddSystemLog(I18nHelper.GetMessage("Menu.Tool.Maintain.ProportionMeasurement"));
                // Unlike baseline and crosstalk measurement, the gain is not reset first.
                App.OpenPcrDocument(ExperimentEditHelpers.ExperimentEditor.CreateProportionMeasurementExperiment(AppCommon.PlateType), true);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteWellDiffMeasurementCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                var dlg = new Windows.WellDiffAdjust_W();
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// Returns nothing; it only calls GainSettingConfig.SetDefaultGain, and the baseline and
        /// crosstalk measurements call it first.
        /// </summary>
        private static void GetGainSetting()
        {
            #region 设置全部通道均衡口增益值为最大值
            GainSettingConfig.SetDefaultGain();
            #endregion
        }
        private void OnExecuteReferenceGainMeasurementCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                OperatorLogManager.Instance.AddSystemLog(I18nHelper.GetMessage("Menu.Tool.Maintain.ReferenceGainMeasurement"));
                App.OpenPcrDocument(ExperimentEditHelpers.ExperimentEditor.CreateReferenceGainMeasurementExperiment(AppCommon.PlateType), true);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// 串扰系数测定/串扰增益系数测定
        /// </summary>
        private void OnExecuteCrosstalkMeasurementCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                // The gain is reset before either measurement experiment is built; any other
                // command builds nothing.
                GetGainSetting();
                Experiment exp = null;
                //串扰系数测定
                if (e.Command == ManagedDocumentCommands.CrosstalkCorrectionParameterMeasurement)
                {
                    exp = ExperimentEditHelpers.ExperimentEditor.CreateCrosstalkCorrectionParameterMeasurementExperiment(AppCommon.PlateType);
                }
                else if (e.Command == ManagedDocumentCommands.CrosstalkGainParameterMeasurement)
                {
                    //串扰增益测定
                    exp = ExperimentEditHelpers.ExperimentEditor.CreateCrosstalkGainParameterMeasurementExperiment(AppCommon.PlateType);
                }
                if (exp != null)
                {
                    App.OpenPcrDocument(exp, true);
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteOldFileUpgradeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                // FileUpgrade.exe is started from the entry assembly's folder, as a separate
                // process.
                string path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "FileUpgrade.exe");
                Process.Start(path);
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteEfficiencyParameterExtractionCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                WaitBoxHelper.WaitBox.Process(x =>
                {
                    // Amplification efficiency is saved from the current experiment inside the
                    // wait box.
                    AmplificationEfficiencyHelper.Save(GetCurrentExperiment());
                }, I18nHelper.GetMessage("WaitBox.EfficiencyParameterExtraction"));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteTargetLibraryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                // The parent TargetLibrary command does nothing.
                if (e.Command == ManagedDocumentCommands.TargetLibrary) return;
                // STANDARD is the default, used by AbsoluteTargetLibrary.
                ExperimentType experimentType = ExperimentType.STANDARD;
                if (e.Command == ManagedDocumentCommands.RelativeTargetLibrary)
                {
                    experimentType = ExperimentType.RELATIVE;
                }
                else if (e.Command == ManagedDocumentCommands.SnpTargetLibrary)
                {
                    experimentType = ExperimentType.SNP;
                }
                else if (e.Command == ManagedDocumentCommands.HRMTargetLibrary)
                {
                    experimentType = ExperimentType.HRM;
                }
                // The library window opens for the chosen experiment type and plate, with
                // IsSelectAble false.
                var win = new Windows.TargetLibrary_W("tool");
                win.Owner = this;
                win.TargetLibraryEditor = new Services.TargetLibraryEditor(experimentType, AppCommon.PlateType);
                win.IsSelectAble = false;
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnExecuteFirmwareUpgradeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            FirmwareUpgrade();
        }

        /// <summary>
        /// The firmware dialog is modal; the log entry is written before it opens.
        /// </summary>
        private void FirmwareUpgrade()
        {
            try
            {
                OperatorLogManager.Instance.AddSystemLog(I18nHelper.GetMessage("Menu.Tool.Upgrade"));
                Window w = new Windows.FirmwareUpgrade_W();
                w.Owner = this;
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        private void OnLogCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                var dlg = new Windows.LogQuery_W();
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnTaCalculatorCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                var dlg = new Windows.TaCalculator_W();
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// All six user and management commands share OnCanExecuteUpperCommand.
        /// </summary>
        private void RegisterUpperCommands()
        {
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.ExpManagement, OnExpManagementCommand, OnCanExecuteUpperCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.TemplateManagement, OnTemplateManagementCommand, OnCanExecuteUpperCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.UserManager, OnUserManagerCommand, OnCanExecuteUpperCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.UserSwitch, OnUserSwitchCommand, OnCanExecuteUpperCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.UserEditPsw, OnUserEditPswCommand, OnCanExecuteUpperCommand));
            this.CommandBindings.Add(new CommandBinding(ManagedDocumentCommands.UserAutoTimeSet, OnUserAutoTimeSetCommand, OnCanExecuteUpperCommand));
        }
        private void OnCanExecuteUpperCommand(object sender, CanExecuteRoutedEventArgs e)
        {

            // UserSwitch needs a logged-in user; ExpManagement, TemplateManagement and
            // UserAutoTimeSet are always enabled. Only the window as sender is handled.
            if (sender == this)
            {

                if (e.Command.Equals(ManagedDocumentCommands.UserManager))
                {
                    // User management is denied to operators. Password editing is denied to
                    // administrators, and both need a logged-in user.
                    if (UserManager.Instance.IsLogin && UserManager.Instance.LoginUser.UserType != AppUser.Operator)
                    {
                        e.CanExecute = true;
                    }
                    else
                    {
                        e.CanExecute = false;
                    }
                }
                else if (e.Command.Equals(ManagedDocumentCommands.UserSwitch))
                {
                    if (UserManager.Instance.IsLogin)
                    {
                        e.CanExecute = true;
                    }
                    else
                    {
                        e.CanExecute = false;
                    }
                }
                else if (e.Command.Equals(ManagedDocumentCommands.UserEditPsw))
                {
                    if (UserManager.Instance.IsLogin && UserManager.Instance.LoginUser.UserType != AppUser.Administrator)
                    {
                        e.CanExecute = true;
                    }
                    else
                    {
                        e.CanExecute = false;
                    }
                }
                else
                {
                    e.CanExecute = true;
                }
            }
        }


        /// <summary>
        /// Single modeless management window, with the same activate-or-create pattern as the query
        /// windows; its field is declared below.
        /// </summary>
        private void OnExpManagementCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (_currentManagementWindow == null)
                {
                    _currentManagementWindow = new Windows.ExperManagement_W(false);
                    _currentManagementWindow.Closed += (sender1, e1) =>
                    {
                        _currentManagementWindow = null;
                    };
                    _currentManagementWindow.Show();
                }
                else
                {
                    _currentManagementWindow.Activate();
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        Windows.ExperManagement_W _currentManagementWindow = null;
        private void OnTemplateManagementCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (_currentTemplateWindow == null)
                {
                    _currentTemplateWindow = new Windows.TemplateManagement_W();
                    _currentTemplateWindow.Closed += (sender1, e1) =>
                    {
                        _currentTemplateWindow = null;
                    };
                    _currentTemplateWindow.Show();
                }
                else
                {
                    _currentTemplateWindow.Activate();
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        Windows.TemplateManagement_W _currentTemplateWindow = null;

        /// <summary>
        /// Opened modally with no owner set.
        /// </summary>
        private void OnUserManagerCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var dlg = new Windows.UserManager_W();
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnUserSwitchCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // On Yes the user is logged out and the login layer is shown, the same steps as an
                // idle timeout.
                if (MsgBoxHelper.MsgBox.ShowYesNo(I18nHelper.GetMessage("UserManagerAddWindow.Msg.SwitchUser")) == MsgBoxResult.Yes)
                {
                    UserManager.Instance.Logout();
                    ShowLogin();
                }
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
        private void OnUserEditPswCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The dialog is given the logged-in user, so it works on that account.
                var dlg = new Windows.UserManager_Edit_W()
                    {
                        AppUser = UserManager.Instance.LoginUser
                    };
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// The idle timer follows a new value only when UserManager raises UserLogoutTimeChanged.
        /// </summary>
        private void OnUserAutoTimeSetCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var dlg = new Windows.UserManager_LogoutTime_W();
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }


    }
}
