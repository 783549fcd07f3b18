/*
 * Implements IMsgBox with the WPF MessageBox. Each public method picks the buttons and icon and
 * passes them to Show. Show moves to the UI thread when needed, picks an owner window and a
 * caption, and maps the WPF result onto MsgBoxResult.
 */
using System;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.MsgBoxHelper;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// The program's message box: a WPF message box over the active window, shown on the UI
    /// thread also when a wait box's work calls it.
    /// </summary>
    public class CustomizeMsgBox : IMsgBox
    {
        public void ShowError(string message)
        {
            Show(message, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowWarning(string message)
        {
            Show(message, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void ShowInformation(string message)
        {
            Show(message, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public MsgBoxResult ShowYesNo(string message)
        {
            return Show(message, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        public MsgBoxResult ShowYesNoCancel(string message)
        {
            return Show(message, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        }

        private static MsgBoxResult Show(string message, MessageBoxButton buttons, MessageBoxImage image)
        {
            var app = Application.Current;
            // Without an Application there is no dispatcher to check, so the box is shown directly
            // on the calling thread.
            if (app != null && !app.Dispatcher.CheckAccess())
            {
                // Invoke blocks the calling thread until the user answers. It re-enters Show on
                // the UI thread, where CheckAccess passes.
                return app.Dispatcher.Invoke(new Func<MsgBoxResult>(() => Show(message, buttons, image)));
            }
            // The active window owns the box so it stays in front of an open dialog. MainWindow is
            // the fallback.
            Window owner = app == null ? null
                : app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? app.MainWindow;
            string caption = app == null || app.MainWindow == null ? string.Empty : app.MainWindow.Title;
            // A hidden or not yet shown owner is not used; the box is then shown without an owner.
            MessageBoxResult result = owner != null && owner.IsVisible
                ? MessageBox.Show(owner, message, caption, buttons, image)
                : MessageBox.Show(message, caption, buttons, image);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    return MsgBoxResult.Yes;
                case MessageBoxResult.No:
                    return MsgBoxResult.No;
                case MessageBoxResult.OK:
                    return MsgBoxResult.OK;
                // Cancel and None both become Cancel, so closing a YesNoCancel box with its close
                // button reports Cancel.
                default:
                    return MsgBoxResult.Cancel;
            }
        }
    }
}
