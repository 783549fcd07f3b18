/*
 * Builds a fresh list of label and value pairs on each call to UpdateView and sets it as the
 * list's ItemsSource, so calling it again for another experiment replaces every row. Each pair
 * comes from FileInfo_W.Fact with a message key, and the two run times pass through
 * FileInfo_W.TimeText first.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Windows;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>The experiment's name, file, type, creator, instrument, run times and comment.</summary>
    public partial class ReportExperimentBaseInfoControl : UserControl
    {
        public ReportExperimentBaseInfoControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// fileName is shown exactly as the caller passes it and is not read from the experiment; a
        /// null Experiment_Property or RunInfo throws here.
        /// </summary>
        public void UpdateView(ExperimentViewModel experimentViewModel, string fileName)
        {
            var exp = experimentViewModel.Experiment;
            var property = exp.Experiment_Property;
            lstFacts.ItemsSource = new List<KeyValuePair<string, string>>
            {
                FileInfo_W.Fact("FileInfo.Name", property.Name),
                FileInfo_W.Fact("FileInfo.Path", fileName),
                FileInfo_W.Fact("FileInfo.Type", property.ExperimentType.GetTypeText()),
                FileInfo_W.Fact("FileInfo.Creator", property.UserName),
                FileInfo_W.Fact("FileInfo.SerialNo", exp.RunInfo.SerialNo),
                FileInfo_W.Fact("FileInfo.StartTime", FileInfo_W.TimeText(exp.RunInfo.StartTime)),
                FileInfo_W.Fact("FileInfo.EndTime", FileInfo_W.TimeText(exp.RunInfo.EndTime)),
                FileInfo_W.Fact("ConsolidatedReport.Comment", property.Comment),
            };
        }
    }
}
