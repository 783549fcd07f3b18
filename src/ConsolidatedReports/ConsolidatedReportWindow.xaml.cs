/*
 * Hosts the consolidated report viewer beside the print items control, with custom title-bar
 * buttons. On load it wires the helper to the experiment and to the control's curve settings and
 * shows a reduced size-test document. Once the window has first rendered, it builds the full
 * document from the selected items. After that the create button is enabled only when the
 * selection or curve settings differ from those the shown document was built with.
 */
using PellaRa.BridaRa.Commons.Log;
using PellaRa.BridaRa.MsgBoxHelper;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.WaitBoxHelper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports
{
    public partial class ConsolidatedReportWindow : Window
    {
        public ExperimentViewModel Experiment { get; set; }

        public string ExperFileName { get; set; }

        public ConsolidatedReportWindow()
        {
            this._helper = new ConsolidatedReportHelper();
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The viewer's find bar, copy and print buttons are hidden and its context menu
            // removed, which leaves ButtonPrintReport_Click as the way to print.
            FrameworkElement findToolBar = Helpers.FindVisualChildByName<FrameworkElement>(this.docViewer, "PART_FindToolBarHost");
            if (findToolBar != null)
            {
                findToolBar.Visibility = Visibility.Hidden;
            }
            FrameworkElement copyButton = Helpers.FindVisualChildByName<FrameworkElement>(this.docViewer, "CopyButton");
            if (copyButton != null)
            {
                copyButton.Visibility = Visibility.Hidden;
            }
            FrameworkElement printButton = Helpers.FindVisualChildByName<FrameworkElement>(this.docViewer, "PrintButton");
            if (printButton != null)
            {
                printButton.Visibility = Visibility.Hidden;
            }
            this.docViewer.ContextMenu = null;
            // The helper needs the experiment before GetReportItems reads it. It needs the curve
            // settings before any CreateDocument call, which copies them into the manager.
            this._helper.ExperModel = this.Experiment;
            this._helper.ExperFileName = this.ExperFileName;
            this.ctrlPrintItems.SettingsChanged = new Action(this.OnSettingsChanged);
            this.ctrlPrintItems.Initialize(this._helper.GetReportItems());
            this._helper.AmpCurveSetting = this.ctrlPrintItems.AmpCurveSetting;
            this._helper.RqCurveSetting = this.ctrlPrintItems.RqCurveSetting;
            // The full document is built only after ContentRendered, and the reduced document
            // fills the viewer until then.
            this.ContentRendered += this.ConsolidatedReportWindow_ContentRendered;
            FixedDocument document = this._helper.CreateDocumentForNeedActualHeight();
            this.docViewer.Document = document;
        }

        private void ConsolidatedReportWindow_ContentRendered(object sender, EventArgs e)
        {
            this.UpdateReportDocument();
        }

        private void OnSettingsChanged()
        {
            // Compares the current selection with the one the shown document was built from,
            // position by position. Both come from the same cached list, so the order is stable.
            // Example: after building Base, RunProgram and Detector, unticking Detector gives two
            // types against three, so the button is enabled. Ticking it again restores equality
            // and disables the button unless a curve setting differs.
            bool changed = false;
            ConsolidatedReportItemType[] selectedItemTypes = this._helper.GetReportItems().Where((ConsolidatedReportItem x) => x.IsSelected).Select((ConsolidatedReportItem x) => x.ItemType).ToArray<ConsolidatedReportItemType>();
            if (this._selectedItemTypes != null && this._selectedItemTypes.Length == selectedItemTypes.Length)
            {
                for (int i = 0; i < selectedItemTypes.Length; i++)
                {
                    if (selectedItemTypes[i] != this._selectedItemTypes[i])
                    {
                        changed = true;
                        break;
                    }
                }
            }
            else
            {
                changed = true;
            }
            // Curve settings only count when their section is selected.
            if (!changed && selectedItemTypes.Contains(ConsolidatedReportItemType.AmpCurve))
            {
                changed = this._helper.IsAmpCurveSettingChanged();
            }
            if (!changed && selectedItemTypes.Contains(ConsolidatedReportItemType.PlotRelativeResult))
            {
                changed = this._helper.IsRqCurveSettingChanged();
            }
            this.btnCreateReport.IsEnabled = changed;
        }

        private void UpdateReportDocument()
        {
            // The selection is captured up front, so the stored baseline matches what was built.
            ConsolidatedReportItemType[] selectedItemTypes = (from x in this._helper.GetReportItems()
                                                             where x.IsSelected
                                                             select x.ItemType).ToArray<ConsolidatedReportItemType>();
            WaitBox.Process(delegate (IWaitBoxProcessing x)
            {
                // Dispatcher.Invoke runs the build and the button update on the window's UI
                // thread.
                this.Dispatcher.Invoke(new Action(delegate ()
                {
                    this.docViewer.Document = this._helper.CreateDocument(selectedItemTypes, false);
                }));
                this.Dispatcher.Invoke(new Action(delegate ()
                {
                    this.btnCreateReport.IsEnabled = false;
                }));
            }, I18nHelper.GetMessage("WaitBox.CreateConsolideReport", new object[0]));
            // Becomes the baseline for OnSettingsChanged. It is null before the first build, which
            // makes any selection count as changed.
            this._selectedItemTypes = selectedItemTypes;
        }

        private void ButtonCreateReport_Click(object sender, RoutedEventArgs e)
        {
            this.btnCreateReport.IsEnabled = false;
            this.UpdateReportDocument();
        }

        /// <summary>
        /// Print errors are logged and shown in a message box instead of propagating.
        /// </summary>
        private void ButtonPrintReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.docViewer.Print();
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex);
                MsgBox.ShowError(ex.Message);
            }
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                base.DragMove();
            }
        }

        private void BtnMinimum_Click(object sender, RoutedEventArgs e)
        {
            base.WindowState = WindowState.Minimized;
        }

        private void BtnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // The current bounds are saved so BtnNormal_Click can restore them. The window is then
            // sized to the work area, which excludes the taskbar.
            this.rcnormal = new Rect(base.Left, base.Top, base.Width, base.Height);
            base.Left = SystemParameters.WorkArea.Left;
            base.Top = SystemParameters.WorkArea.Top;
            Rect workArea = SystemParameters.WorkArea;
            base.Width = workArea.Width;
            base.Height = workArea.Height;
            this.btnMaximize.Visibility = Visibility.Hidden;
            this.btnNormal.Visibility = Visibility.Visible;
        }

        private void BtnNormal_Click(object sender, RoutedEventArgs e)
        {
            base.Left = this.rcnormal.Left;
            base.Top = this.rcnormal.Top;
            base.Width = this.rcnormal.Width;
            base.Height = this.rcnormal.Height;
            this.btnMaximize.Visibility = Visibility.Visible;
            this.btnNormal.Visibility = Visibility.Hidden;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private readonly ConsolidatedReportHelper _helper;

        private ConsolidatedReportItemType[] _selectedItemTypes;

        private Rect rcnormal;
    }
}
