using System.Collections.Generic;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>One export item as a check box of the export windows.</summary>
    internal class ExportItemChoice
    {
        public ExperExportItem Item { get; set; }
        public string Text { get; set; }
        public bool IsChecked { get; set; }

        public static List<ExportItemChoice> Of(IEnumerable<ExperExportItem> items)
        {
            return (items ?? Enumerable.Empty<ExperExportItem>())
                .Select(i => new ExportItemChoice { Item = i, Text = i.GetEnumText(), IsChecked = true }).ToList();
        }

        public static List<ExperExportItem> Checked(IEnumerable<ExportItemChoice> choices)
        {
            return choices.Where(c => c.IsChecked).Select(c => c.Item).ToList();
        }

        /// <summary>
        /// A folder, or a file of the filter named by filterKey (offered as the experiment's name with
        /// the extension), chosen by the user from the experiment's folder; null or empty when cancelled.
        /// </summary>
        public static string PickPath(Experiment experiment, bool folder, string filterKey, string extension)
        {
            string dir = string.IsNullOrEmpty(experiment?.FileName) ? null : Path.GetDirectoryName(experiment.FileName);
            if (!folder)
            {
                return FileDlgHelper.Save(I18nHelper.GetMessage(filterKey), c => c.DefaultFileName = Path.Combine(dir ?? "",
                    FileHelper.AsFileName(experiment?.Experiment_Property.Name ?? "Experiment") + extension)).GetFilename();
            }
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = dir ?? "" })
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
