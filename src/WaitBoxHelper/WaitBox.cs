using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using PellaRa.BridaRa.CustomizedView.WaitBox;

namespace PellaRa.BridaRa.WaitBoxHelper
{
    /// <summary>The running wait box, handed to the work.</summary>
    public interface IWaitBoxProcessing
    {
    }

    public static class WaitBox
    {
        /// <summary>Makes the box to show; the App sets it at start.</summary>
        public static Func<IWaitBox> WaitBoxProvider { get; set; }

        /// <summary>
        /// Runs the work on a worker thread while a modal box titled <paramref name="title"/> is
        /// shown, and returns when the work is done. The work reaches the UI through the
        /// dispatcher; its exception is rethrown here, to the caller.
        /// </summary>
        public static void Process(Action<IWaitBoxProcessing> work, string title)
        {
            IWaitBox box = WaitBoxProvider();
            box.Title = title;
            Dispatcher ui = Dispatcher.CurrentDispatcher;
            Exception error = null;
            var worker = new Thread(() =>
            {
                try
                {
                    work(box);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    ui.BeginInvoke(new Action(box.Close));
                }
            });
            worker.IsBackground = true;
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();
            box.ShowDialog();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }
}
