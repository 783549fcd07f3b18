/*
 * Turns the experiment of the attached main page into a flow document that is shown in a viewer or
 * printed. CreateDocument asks ReportTemplate.Build for the content of the report type selected in
 * the combo box. It adds a centred title, then for each section a heading and either a table of
 * its rows or, when the section has curves, a chart drawn on a canvas. The page listens to
 * InspectionSheetHelper's static TemplateChanged only between Loaded and Unloaded. Printing builds
 * a fresh document sized to the printer's printable area.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.Views.ReportTemplates
{
    /// <summary>
    /// The report step of a document: the experiment's report as the template of the chosen
    /// report type builds it (ReportTemplate), shown as a flow document and printable. It is
    /// built again when shown and when a template changes.
    /// </summary>
    public partial class Inspection_P : UserControl, IPcrSubPage
    {
        /// <summary>
        /// Colours by channel index, wrapping after six: ChannelIndex 6 gets the first colour
        /// again.
        /// </summary>
        private static readonly Brush[] ChannelBrushes = { Brushes.RoyalBlue, Brushes.ForestGreen, Brushes.Orange, Brushes.Crimson, Brushes.Purple, Brushes.SaddleBrown };

        public Inspection_P()
        {
            InitializeComponent();
            // One item per enum value in declaration order, with the value in Tag, where the
            // ReportType property reads it back.
            foreach (ReportType type in Enum.GetValues(typeof(ReportType)))
            {
                cboReportType.Items.Add(new ComboBoxItem { Content = type.GetEnumText(), Tag = type });
            }
            // Uses BlankSheet's numeric value as the item index; the SelectionChanged this raises
            // comes before the page is loaded, so it builds nothing.
            cboReportType.SelectedIndex = (int)ReportType.BlankSheet;
        }

        /// <summary>The experiment reported.</summary>
        public Experiment Experiment { get; set; }

        private IPcrMainPage mainPage;

        /// <summary>The document's main page; its experiment is the one reported.</summary>
        public IPcrMainPage MainPage
        {
            get { return mainPage; }
            set
            {
                mainPage = value;
                // Replacing the main page swaps the experiment but does not rebuild the shown
                // document; that waits for the next load or navigation.
                Experiment = value == null ? null : value.BaseDocument.Experiment;
            }
        }

        public object Data_Context { get; set; }

        public bool RequireNavigateOut()
        {
            return true;
        }

        public bool RequireNavigateIn()
        {
            return true;
        }

        public void PageNavigated()
        {
            ReloadReportContent();
        }

        private ReportType ReportType
        {
            // Needs a selected item: a null SelectedItem makes the cast yield null and reading Tag
            // throws.
            get { return (ReportType)((ComboBoxItem)cboReportType.SelectedItem).Tag; }
        }

        public void ReloadReportContent()
        {
            // Without an experiment the viewer gets null and shows no document.
            viewer.Document = CreateDocument();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing here and unsubscribing on Unloaded keeps the static event from holding
            // the page after it leaves the tree; the reload picks up templates saved while it was
            // unloaded.
            InspectionSheetHelper.TemplateChanged += InspectionSheetHelper_TemplateChanged;
            ReloadReportContent();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            InspectionSheetHelper.TemplateChanged -= InspectionSheetHelper_TemplateChanged;
        }

        private void InspectionSheetHelper_TemplateChanged(object sender, EventArgs e)
        {
            ReloadReportContent();
        }

        private void cboReportType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the change made by the constructor's initial selection; Loaded builds the
            // first document.
            if (IsLoaded)
            {
                ReloadReportContent();
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new PrintDialog();
            var document = CreateDocument();
            // The document is built before the dialog, so no print dialog opens without an
            // experiment.
            if (document == null || dialog.ShowDialog() != true)
            {
                return;
            }
            // Page and column width both equal the printable width, so text runs in one column
            // across the page.
            document.PageWidth = dialog.PrintableAreaWidth;
            document.PageHeight = dialog.PrintableAreaHeight;
            document.ColumnWidth = dialog.PrintableAreaWidth;
            dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, I18nHelper.GetMessage("Report.PrintTitle"));
        }

        /// <summary>The report as a flow document; null without an experiment.</summary>
        private FlowDocument CreateDocument()
        {
            if (Experiment == null)
            {
                return null;
            }
            var content = ReportTemplate.Build(Experiment, ReportType, AppHelper.UserConfig);
            var document = new FlowDocument { PagePadding = new Thickness(40), FontSize = 12, FontFamily = new FontFamily("Segoe UI") };
            document.Blocks.Add(new Paragraph(new Run(content.Title)) { FontSize = 20, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center });
            foreach (var section in content.Sections)
            {
                document.Blocks.Add(new Paragraph(new Run(section.Title)) { FontSize = 14, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 14, 0, 4) });
                // A section with any curves is shown only as a chart and its rows are not printed;
                // BlockUIContainer lets a UI element sit among the document's blocks.
                document.Blocks.Add(section.Curves.Count > 0 ? new BlockUIContainer(Chart(section)) : (Block)Table(section));
            }
            return document;
        }

        private static Table Table(ReportSection section)
        {
            var table = new Table { CellSpacing = 0, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0.5) };
            // Column count is the longest of the rows and the header, and a missing header counts
            // as zero cells. Example: header of 3 cells, rows of 2 and 4 → 4 columns. The
            // concatenation always holds at least one array, so Max never sees an empty sequence.
            int columns = section.Rows.Concat(new[] { section.Header ?? new object[0] }).Max(r => r.Length);
            for (int i = 0; i < columns; i++)
            {
                table.Columns.Add(new TableColumn());
            }
            var group = new TableRowGroup();
            if (section.Header != null)
            {
                group.Rows.Add(Row(section.Header, FontWeights.Bold));
            }
            foreach (var row in section.Rows)
            {
                group.Rows.Add(Row(row, FontWeights.Normal));
            }
            table.RowGroups.Add(group);
            return table;
        }

        private static TableRow Row(object[] cells, FontWeight weight)
        {
            var row = new TableRow { FontWeight = weight };
            foreach (var cell in cells)
            {
                row.Cells.Add(new TableCell(new Paragraph(new Run(Text(cell)))) { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0.5), Padding = new Thickness(3, 1, 3, 1) });
            }
            return row;
        }

        private static string Text(object cell)
        {
            // Doubles show up to three decimals in the current culture, and NaN shows blank:
            // 1.23456 → "1.235", 2.0 → "2"; null also shows blank.
            if (cell is double)
            {
                double value = (double)cell;
                return double.IsNaN(value) ? "" : value.ToString("0.###");
            }
            return cell == null ? "" : cell.ToString();
        }

        /// <summary>The section's curves on one plot, coloured by channel, with the ranges at the axes' ends.</summary>
        private static FrameworkElement Chart(ReportSection section)
        {
            const double width = 600, height = 240;
            // Only finite Y values enter the ranges; X is not checked. Zip stops at the shorter
            // array, as the drawing loop does.
            var points = section.Curves.SelectMany(c => c.X.Zip(c.Y, (x, y) => new Point(x, y))).Where(p => !double.IsNaN(p.Y) && !double.IsInfinity(p.Y)).ToList();
            if (points.Count == 0)
            {
                // With no finite point the section shows an empty text block instead of a chart.
                return new TextBlock();
            }
            double xMin = points.Min(p => p.X), xMax = points.Max(p => p.X), yMin = points.Min(p => p.Y), yMax = points.Max(p => p.Y);
            // A flat range gets span 1 so scaling never divides by zero; if every Y is 5, the line
            // runs along the bottom edge.
            double xSpan = xMax > xMin ? xMax - xMin : 1, ySpan = yMax > yMin ? yMax - yMin : 1;
            var canvas = new Canvas { Width = width, Height = height, ClipToBounds = true };
            foreach (var curve in section.Curves)
            {
                var line = new Polyline { Stroke = ChannelBrushes[curve.ChannelIndex % ChannelBrushes.Length], StrokeThickness = 1 };
                for (int i = 0; i < curve.X.Length && i < curve.Y.Length; i++)
                {
                    if (!double.IsNaN(curve.Y[i]) && !double.IsInfinity(curve.Y[i]))
                    {
                        // Scales to canvas pixels and flips Y, since canvas Y grows downward.
                        // Example: x 0–40, y 0–100, point (20, 25) → (300, 180).
                        line.Points.Add(new Point((curve.X[i] - xMin) / xSpan * width, height - (curve.Y[i] - yMin) / ySpan * height));
                    }
                }
                canvas.Children.Add(line);
            }
            var panel = new DockPanel();
            // The 60 left margin lines the x labels up with the canvas, past the 60-wide y-axis
            // column.
            var xAxis = new DockPanel { Margin = new Thickness(60, 0, 0, 0) };
            DockPanel.SetDock(xAxis, Dock.Bottom);
            xAxis.Children.Add(new TextBlock { Text = Text(xMin) });
            xAxis.Children.Add(new TextBlock { Text = Text(xMax), HorizontalAlignment = HorizontalAlignment.Right });
            var yAxis = new DockPanel { Width = 60 };
            var top = new TextBlock { Text = Text(yMax) };
            DockPanel.SetDock(top, Dock.Top);
            yAxis.Children.Add(top);
            yAxis.Children.Add(new TextBlock { Text = Text(yMin), VerticalAlignment = VerticalAlignment.Bottom });
            // Order matters here: the x axis docks first, across the full bottom; the y axis takes
            // the left of what remains; and the framed canvas, added last, fills the rest.
            panel.Children.Add(xAxis);
            panel.Children.Add(yAxis);
            panel.Children.Add(new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = canvas });
            // DownOnly lets the chart shrink to fit a narrow page but never grow past its natural
            // size.
            return new Viewbox { Child = panel, Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly, HorizontalAlignment = HorizontalAlignment.Left };
        }
    }
}
