using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.Controllers
{
    /// <summary>
    /// Polls the instrument each second, off the UI thread, and shows in the main window's status icon whether
    /// it is connected and whether it runs or is busy; a double click on the icon shows the connected
    /// instrument's information. Nothing is read while the X axis is being adjusted.
    /// </summary>
    public class InstrumentStatusController
    {
        private static ImageSource disconnectedIcon, connectedIcon, runningIcon;

        private readonly IMainWindow window;
        private readonly Dispatcher dispatcher;
        /// <summary>Held so it is not collected: the window's double-click handler holds this controller.</summary>
        private readonly Timer timer;
        private int polling;
        private string shownText;

        /// <summary>Made on the UI thread.</summary>
        public InstrumentStatusController(IMainWindow window)
        {
            this.window = window;
            dispatcher = Dispatcher.CurrentDispatcher;
            window.setImgLabelDoubleClickHandler(OnDoubleClick);
            Show(false, false);
            timer = new Timer(x => Poll(), null, 1000, 1000);
        }

        private void Poll()
        {
            if (InstrumentControlHelper.AdjustingXAxis || Interlocked.Exchange(ref polling, 1) == 1)
            {
                return;
            }
            try
            {
                var instrument = PcrInstrument.Current;
                var context = instrument.RunContext;
                bool running = false;
                // The program's own run is read by its run controller; a run found at connect is read here.
                if (instrument.IsConnected && (!instrument.IsBusy || (context != null && context.IsRunning && !RunExperimentManager.Instance.IsRunning)))
                {
                    try
                    {
                        running = instrument.ReadStatus().IsRunning;
                    }
                    catch (InstrumentException)
                    {
                        // IsInstrumentConnected below tells whether it still answers.
                    }
                }
                running |= instrument.IsBusy;
                bool connected = instrument.IsInstrumentConnected();
                dispatcher.BeginInvoke(new Action(() => Show(connected, running)));
            }
            finally
            {
                polling = 0;
            }
        }

        private void Show(bool connected, bool running)
        {
            string serialNo = PcrInstrument.Current.SerialNo;
            string text = !connected ? I18nHelper.GetMessage("InstrumentStatus.Disconnected")
                : I18nHelper.GetMessage(running ? "InstrumentStatus.RunningA" : "InstrumentStatus.ConnectedA", serialNo);
            if (text == shownText)
            {
                return;
            }
            shownText = text;
            if (disconnectedIcon == null)
            {
                disconnectedIcon = Icon(Colors.LightGray);
                connectedIcon = Icon(Colors.LimeGreen);
                runningIcon = Icon(Colors.Orange);
            }
            window.setImgStatusInfo(text, !connected ? disconnectedIcon : running ? runningIcon : connectedIcon);
        }

        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (PcrInstrument.Current.IsInstrumentConnected())
            {
                window.ShowInstrumentInformation();
            }
        }

        private static ImageSource Icon(Color color)
        {
            var drawing = new GeometryDrawing(new SolidColorBrush(color), new Pen(Brushes.Gray, 1), new EllipseGeometry(new Point(8, 8), 7, 7));
            var image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }
    }
}
