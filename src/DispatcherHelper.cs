/*
 * Lets the current thread's dispatcher work through its pending queue before the caller goes on.
 */
using System.Windows.Threading;

namespace PellaRa.BridaRa.View.UI
{
    public static class DispatcherHelper
    {
        /// <summary>Runs the UI work already queued (layout, rendering, input) and returns.</summary>
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f =>
                {
                    ((DispatcherFrame)f).Continue = false;
                    return null;
                }), frame);
            // Blocks in a nested loop until the Background-priority callback stops the frame, so
            // everything queued at a higher priority runs first.
            Dispatcher.PushFrame(frame);
        }
    }
}
