using System;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// One report page: a header with the experiment name and the date, the sections stacked in
    /// the body (each 15 below the previous, a titled one with a 20 high title line), and a
    /// footer "page i of N".
    /// </summary>
    public partial class ReportPageControl : UserControl
    {
        /// <summary>Header (40) and footer (30) heights together.</summary>
        private const double FrameHeight = 70;

        public ReportPageControl(ExperimentViewModel experimentViewModel)
        {
            InitializeComponent();
            txtExperimentName.Text = experimentViewModel.Experiment.Experiment_Property.Name;
            txtDate.Text = DateTime.Now.ToString("d");
        }

        /// <summary>Adds a section below the last one; a null or empty title adds no title line.</summary>
        public void AddChildElement(FrameworkElement element, string title)
        {
            var section = new StackPanel { Margin = new Thickness(0, 15, 0, 0) };
            if (!string.IsNullOrEmpty(title))
            {
                section.Children.Add(new TextBlock { Text = title, Height = 20, FontSize = 13, FontWeight = FontWeights.Bold });
            }
            section.Children.Add(element);
            bodyPanel.Children.Add(section);
        }

        /// <summary>The height the sections can take: the page height less header and footer.</summary>
        public double GetPageBodyHeight()
        {
            return Height - FrameHeight;
        }

        public void SetPageInfo(int pageCount, int pageIndex)
        {
            txtPageInfo.Text = I18nHelper.GetMessage("ConsolidatedReport.PageInfoB", pageIndex, pageCount);
        }
    }
}
