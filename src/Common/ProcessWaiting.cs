using System;
using System.Windows;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// Marks work that runs on the UI thread: the wait cursor on the element and the main
    /// window's busy bar, until the returned object is disposed.
    /// </summary>
    public static class ProcessWaiting
    {
        private static Action<bool> show;
        private static int running;

        /// <summary>
        /// Sets how the busy bar is shown and hidden. No caller reports progress steps, so the
        /// forward action is not called.
        /// </summary>
        public static void Initialize(Action<bool> show, Action<double> forward)
        {
            ProcessWaiting.show = show;
        }

        public static IDisposable Start(FrameworkElement element, bool showBusy)
        {
            return new Waiting(element, showBusy);
        }

        private class Waiting : IDisposable
        {
            private readonly FrameworkElement element;
            private readonly Cursor oldCursor;
            private readonly bool showBusy;
            private bool disposed;

            public Waiting(FrameworkElement element, bool showBusy)
            {
                this.element = element;
                this.showBusy = showBusy;
                oldCursor = element.Cursor;
                element.Cursor = Cursors.Wait;
                if (showBusy && running++ == 0 && show != null)
                {
                    show(true);
                }
            }

            public void Dispose()
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                element.Cursor = oldCursor;
                if (showBusy && --running == 0 && show != null)
                {
                    show(false);
                }
            }
        }
    }
}
