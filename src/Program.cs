/*
 * Runs the desktop application's startup sequence. It sets up logging and process-wide handlers
 * for unhandled and unobserved task exceptions, runs a pre-startup check, starts the startup
 * service with the current theme name, and logs the application and algorithm versions. Only after
 * all of these succeed does it create and run the App. A failure in any step ends Main before the
 * App is built, and both global handlers route through LogThenExit, which logs and terminates the
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using PellaRa.BridaRa.Algorithms;
using PellaRa.BridaRa.Commons.Log;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI
{
    internal static class Program
    {
        private static App _app;

        /// <summary>
        /// WPF windows need a single-threaded apartment thread, so Main must carry this attribute.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // The logger is assigned first because every later step, including both global
            // exception handlers, writes through it.
            AppHelper.Logger = LogManager.GetCurrentClassLogger();
            AppHelper.Logger.Info("Program Start...");

            AppDomain.CurrentDomain.UnhandledException +=
                CurrentDomainOnUnhandledException;

            TaskScheduler.UnobservedTaskException +=
                TaskSchedulerOnUnobservedTaskException;

            try
            {
                AppHelper.Logger.Info("ProcessBeforeStartup...");
                // A false result ends the program quietly, before any theme, startup service or
                // window exists.
                if (!FileAssociationHelper.ProcessBeforeStartup())
                {
                    return;
                }

                AppHelper.Logger.Info("AppStartupService.Startup...");
                AppHelper.CurrentTheme = ThemeManager.Provider;
                new AppStartupService().Startup(AppHelper.CurrentTheme.GetThemeName());
            }
            catch (ApplicationException ex)
            {
                // ApplicationException is the case shown to the user, in a box captioned with the
                // executable's file name; any other exception falls to the next clause and is only
                // logged.
                AppHelper.Logger.Error(ex.ToString());
                string caption = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
                MessageBox.Show(ex.Message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex.ToString());
                return;
            }

            // Uses the entry assembly's file when there is one, otherwise the executing assembly;
            // its ProductName also captions the algorithm error box below.
            var fileVersionInfo = FileVersionInfo
                .GetVersionInfo(Assembly.GetEntryAssembly() == null
                    ? Assembly.GetExecutingAssembly().Location
                    : Assembly.GetEntryAssembly().Location);

            try
            {               
                // Reading the algorithm version doubles as the check that the algorithms load, and
                // a failure stops startup before the App is created.
                var algVersion = AlgorithmManager.GetAlgVersion();
                AppHelper.Logger.Info($"Application Version: v{fileVersionInfo.ProductVersion} ({fileVersionInfo.ProductName})");
                AppHelper.Logger.Info($"Algorithm Version: v{algVersion}");
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error("Load Algorithms failed: {ex}", ex.ToString());
                MessageBox.Show(I18nHelper.GetMessage("CanNotLoadAlgorithmsException"), fileVersionInfo.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            _app = new App();
            _app.Run();
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender,
            UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            LogThenExit(new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception));
        }

        private static void CurrentDomainOnUnhandledException(object sender,
            UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // The as cast yields a null inner exception when the thrown object is not an
            // Exception.
            LogThenExit(new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception));
        }

        /// <summary>
        /// Both global handlers end here, so any unhandled or unobserved exception terminates the
        /// process with exit code -1 after a short pause.
        /// </summary>
        private static void LogThenExit(Exception ex)
        {
            AppHelper.Logger.Error($"Unhandled exception: {ex}");
            AppHelper.Logger.Error("====== Unhandled Exception 采集完毕 ======");
            // 等待日志写入文件.
            Task.Delay(300).Wait();

            Environment.Exit(-1);
        }
    }
}
