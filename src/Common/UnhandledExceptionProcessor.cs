using System.Windows.Threading;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Common
{
    public static class UnhandledExceptionProcessor
    {
        /// <summary>Logs and shows an error the UI thread left unhandled; the program goes on.</summary>
        public static void ProcessException(DispatcherUnhandledExceptionEventArgs e)
        {
            AppHelper.Logger.Error(e.Exception);
            e.Handled = true;
            MsgBox.ShowError(e.Exception.Message);
        }
    }
}
