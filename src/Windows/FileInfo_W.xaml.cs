/*
 * Fills a read-only list of labelled facts about the Experiment set by the caller when the window
 * loads: its name, path, type, creator, file times and run details. Each label comes from a
 * message key through Fact, which turns a null value into an empty string. TimeText shows an unset
 * run time as an empty cell.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Shows the file facts of the experiment, read-only.</summary>
    public partial class FileInfo_W : Window
    {
        public FileInfo_W()
        {
            InitializeComponent();
        }

        public Experiment Experiment { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var exp = Experiment;
            // With no experiment set, the list is left empty.
            if (exp == null)
            {
                return;
            }
            // The file times are read only when the path names an existing file; an unsaved
            // experiment, or one whose file is gone, shows them as empty.
            bool saved = !string.IsNullOrEmpty(exp.FileName) && File.Exists(exp.FileName);
            lstFacts.ItemsSource = new List<KeyValuePair<string, string>>
            {
                Fact("FileInfo.Name", exp.Experiment_Property.Name),
                Fact("FileInfo.Path", exp.FileName),
                Fact("FileInfo.Type", exp.Experiment_Property.ExperimentType.GetTypeText()),
                Fact("FileInfo.Creator", exp.Experiment_Property.UserName),
                Fact("FileInfo.Created", saved ? File.GetCreationTime(exp.FileName).ToString() : null),
                Fact("FileInfo.Modified", saved ? File.GetLastWriteTime(exp.FileName).ToString() : null),
                Fact("FileInfo.SerialNo", exp.RunInfo.SerialNo),
                Fact("FileInfo.StartTime", TimeText(exp.RunInfo.StartTime)),
                Fact("FileInfo.EndTime", TimeText(exp.RunInfo.EndTime)),
            };
        }

        internal static KeyValuePair<string, string> Fact(string key, string value)
        {
            return new KeyValuePair<string, string>(I18nHelper.GetMessage(key), value ?? "");
        }

        internal static string TimeText(DateTime time)
        {
            // DateTime.MinValue is shown as an empty cell rather than as the first day of year 1.
            return time == DateTime.MinValue ? "" : time.ToString();
        }
    }
}
