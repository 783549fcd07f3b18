/*
 * Starts the WPF application and wires up global services. OnStartup sets the plate type,
 * registers factories that map interfaces to concrete views, applies themes and hooks the
 * dispatcher's exception handler. It then creates and shows the main window and installs the
 * providers for wait boxes and message boxes. The static OpenPcrDocument overloads only forward to
 * PcrDocumentHelper.
 */
using PellaRa.BridaRa;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.View.UI.Views;
using PellaRa.BridaRa.View.UI.Windows;
using System.Collections.Generic;
using System.Windows;

namespace PellaRa.BridaRa.View.UI
{
    public partial class App : Application
    {
        /// <summary>
        /// Casts Application.MainWindow with "as", so this is null whenever the main window is not
        /// a MainWindow.
        /// </summary>
        internal MainWindow Window => this.MainWindow as MainWindow;
        protected override void OnStartup(StartupEventArgs e)
        {
            AppCommon.PlateType = PlateType.Pt96;
            RegistryControlCreator();
            InitializeDefaultTheme();

            // Only exceptions raised on this dispatcher's thread reach the handler; exceptions on
            // worker threads do not.
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;

            MainWindow window = new MainWindow();

            window.Minimized();


            window.Icon =
                   ((System.Windows.Controls.Image)FindResource("AppIcon")).Source;

            // WPF makes the first Window created in the application its MainWindow, so this shows
            // the window built above.
            Application.Current.MainWindow.Show();

            //注册一些方法
            base.OnStartup(e);
            // Builds the wait box's display text from its title through the localized
            // "WaitBox.TextConvertToTitleA" message.
            WaitBox_W.TitleToTextConveter = (string waitTitle) =>
            {
                return I18nHelper.GetMessage("WaitBox.TextConvertToTitleA", waitTitle);
            };

            // Each request for a wait box gets a new WaitBox_W instance.
            WaitBoxHelper.WaitBox.WaitBoxProvider = () => { return new WaitBox_W(); };

            MsgBoxHelper.MsgBox.Provider = new CustomizeMsgBox();
        }

        void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            UnhandledExceptionProcessor.ProcessException(e);
        }

        private void InitializeDefaultTheme()
        {
            // 初始化默认主题
            ThemeManager.Provider.ApplyApplicationThemes();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }

        /// <summary>
        /// 打开 PCR 实验主窗口
        /// </summary>
        public static PcrDocument OpenPcrDocument(GeneStudyInfo exp, bool active = true)
        {
            return PcrDocumentHelper.OpenPcrDocument(exp, active);
        }

        /// <summary>
        /// 打开 PCR 实验主窗口
        /// </summary>
        public static PcrDocument OpenPcrDocument(Experiment exp, bool active = true)
        {
            return PcrDocumentHelper.OpenPcrDocument(exp, active);
        }

        ///<summary>
        ///注册一些创建控件回调方法
        ///</summary>
        private void RegistryControlCreator()
        {
            ControlCreator.RegistryCreator<ISelectAutoGainWellWindow>(() =>
             {
                 return new SelectAutoGainWell_W();
             });
            ControlCreator.RegistryCreator<IHomePage>(() =>
            {
                return new Home_P();
            });
            // The casts expect param1 to be an ICollection<PageGroup> and param2 a PcrDocument;
            // any other argument throws InvalidCastException.
            ControlCreator.RegistryCreator<ISubMainWindowPage>(
                (param1, param2) =>
                {
                    var pageGroupList=(ICollection<PageGroup>)param1;
                    var doc=(PcrDocument)param2;
                    return new SubMainWindow_P(pageGroupList, doc);
                });
        }
    }
}
