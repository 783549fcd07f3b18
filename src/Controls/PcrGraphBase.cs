using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Research.DynamicDataDisplay;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// The program's chart. The mouse wheel zooms the visible rectangle around the mouse; while
    /// ShowNegative is off the visible rectangle is cut at Y = 0. Its context menu enlarges or
    /// restores the chart (OnZoomIn / OnZoomOut, which the pages answer), fits it to its curves,
    /// switches raw data (when ShowRawData has handlers) and saves or copies its picture.
    /// </summary>
    public class PcrGraphBase : ChartPlotter
    {
        private static readonly RoutedCommand SavePictureCommand = new RoutedCommand();
        private static readonly RoutedCommand CopyPictureCommand = new RoutedCommand();
        private const double WheelZoomFactor = 1.2;
        private bool showNegative;

        public PcrGraphBase()
        {
            MouseNavigation = true;
            // A transparent background lets the empty chart area take the wheel and the context menu.
            Viewport.Background = Brushes.Transparent;
            CommandBindings.Add(new CommandBinding(SavePictureCommand, (s, e) => SavePicture()));
            CommandBindings.Add(new CommandBinding(CopyPictureCommand, (s, e) => Clipboard.SetImage(CreateImage())));
            CoustomContextMenu = new PcrGraphContextMenu(this, SavePictureCommand, CopyPictureCommand);
            ContextMenu = CoustomContextMenu;
            Viewport.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Visible")
                {
                    RestrictToPositive();
                }
            };
        }

        /// <summary>The context menu's "enlarge" item: the page gives the chart more room.</summary>
        public event EventHandler OnZoomIn;

        /// <summary>The context menu's "restore" item: the page gives the chart its usual room.</summary>
        public event EventHandler OnZoomOut;

        /// <summary>The context menu's raw data item, shown only while this has handlers.</summary>
        public event EventHandler ShowRawData;

        public PcrGraphContextMenu CoustomContextMenu { get; private set; }

        /// <summary>Called before and after the context menu's fit; IsManualFitting is true in between.</summary>
        public Action<PcrGraphBase> OnBeforeManualFitToView { get; set; }

        public Action<PcrGraphBase> OnAfterManualFitToView { get; set; }

        public bool IsManualFitting { get; private set; }

        /// <summary>False (the default) keeps the visible rectangle at Y >= 0 whenever it reaches above 0.</summary>
        public bool ShowNegative
        {
            get { return showNegative; }
            set
            {
                showNegative = value;
                RestrictToPositive();
            }
        }

        /// <summary>Wheel zoom; Helper.RemoveSysControlsFromGraph turns it off.</summary>
        internal bool MouseNavigation { get; set; }

        internal void ManualFitToView()
        {
            IsManualFitting = true;
            try
            {
                OnBeforeManualFitToView?.Invoke(this);
                FitToView();
                OnAfterManualFitToView?.Invoke(this);
            }
            finally
            {
                IsManualFitting = false;
            }
        }

        internal void RaiseZoom(bool zoomIn)
        {
            (zoomIn ? OnZoomIn : OnZoomOut)?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseShowRawData()
        {
            ShowRawData?.Invoke(this, EventArgs.Empty);
        }

        internal bool HasRawDataHandlers
        {
            get { return ShowRawData != null; }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!MouseNavigation || e.Handled)
            {
                return;
            }
            Point at = e.GetPosition(Viewport).ScreenToData(Viewport.Transform);
            double factor = e.Delta > 0 ? 1 / WheelZoomFactor : WheelZoomFactor;
            Rect visible = Viewport.Visible;
            Viewport.Visible = new Rect(at.X - (at.X - visible.X) * factor, at.Y - (at.Y - visible.Y) * factor,
                visible.Width * factor, visible.Height * factor);
            e.Handled = true;
        }

        private void RestrictToPositive()
        {
            Rect visible = Viewport.Visible;
            if (!showNegative && visible.Y < 0 && visible.Bottom > 0)
            {
                Viewport.Visible = new Rect(visible.X, 0, visible.Width, visible.Bottom);
            }
        }

        /// <summary>The chart as drawn now, on white.</summary>
        private BitmapSource CreateImage()
        {
            var picture = new Border
            {
                Width = Math.Max(1, ActualWidth),
                Height = Math.Max(1, ActualHeight),
                Background = Brushes.White,
                Child = new Rectangle { Fill = new VisualBrush(this) }
            };
            return Helpers.CreateElementScreenshot(picture);
        }

        private void SavePicture()
        {
            string fileName = FileDlgHelper.Save(I18nHelper.GetMessage("ImageFileFilter")).GetFilename();
            if (fileName != null)
            {
                Helpers.SaveBitmapToFile(CreateImage(), fileName);
            }
        }
    }

    /// <summary>
    /// The chart's context menu. SaveMenuItem and CopyPicture run the chart's own save and copy
    /// through their Command; a page that clears Command handles Click itself.
    /// </summary>
    public class PcrGraphContextMenu : ContextMenu
    {
        internal PcrGraphContextMenu(PcrGraphBase graph, ICommand save, ICommand copy)
        {
            Add("Graph.Menu.ZoomIn", (s, e) => graph.RaiseZoom(true));
            Add("Graph.Menu.ZoomOut", (s, e) => graph.RaiseZoom(false));
            Add("Graph.Menu.FitToView", (s, e) => graph.ManualFitToView());
            MenuItem rawData = Add("Graph.Menu.ShowRawData", (s, e) => graph.RaiseShowRawData());
            Items.Add(new Separator());
            SaveMenuItem = Add("Graph.Menu.SavePicture", null);
            SaveMenuItem.Command = save;
            SaveMenuItem.CommandTarget = graph;
            CopyPicture = Add("Graph.Menu.CopyPicture", null);
            CopyPicture.Command = copy;
            CopyPicture.CommandTarget = graph;
            Opened += (s, e) => rawData.Visibility = graph.HasRawDataHandlers ? Visibility.Visible : Visibility.Collapsed;
        }

        public MenuItem SaveMenuItem { get; private set; }

        public MenuItem CopyPicture { get; private set; }

        private MenuItem Add(string headerKey, RoutedEventHandler click)
        {
            var item = new MenuItem { Header = I18nHelper.GetMessage(headerKey) };
            if (click != null)
            {
                item.Click += click;
            }
            Items.Add(item);
            return item;
        }
    }
}
