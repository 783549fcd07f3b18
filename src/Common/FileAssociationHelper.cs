using System;
using System.Threading;
using System.Windows;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// One running program per user: a second start hands the file it was given to the running
    /// one (FileHandOver) and ends.
    /// </summary>
    public class FileAssociationHelper
    {
        private static Mutex _instanceMutex;

        /// <summary>True for the first start; false when another start runs and has been handed this start's file.</summary>
        public static bool ProcessBeforeStartup()
        {
            bool createdNew;
            _instanceMutex = new Mutex(true, FileHandOver.Name, out createdNew);
            if (createdNew)
            {
                return true;
            }
            if (!FileHandOver.Send(FileHandOver.Name, GetFilePathFromCommandLine(), 10000))
            {
                AppHelper.Logger.Info("The running program did not answer; this start ends.");
            }
            return false;
        }

        public static string GetFilePathFromCommandLine()
        {
            return FileHandOver.GetFilePath(Environment.GetCommandLineArgs());
        }

        /// <summary>
        /// Receives the files of later starts: the callback gets each path on the window's
        /// thread; a start without a file only brings the window to the front.
        /// </summary>
        public void Registry(Window window, Action<string> callback)
        {
            FileHandOver.Listen(FileHandOver.Name, path => window.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!string.IsNullOrEmpty(path))
                {
                    callback(path);
                    return;
                }
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }
                window.Activate();
            })));
        }
    }
}
