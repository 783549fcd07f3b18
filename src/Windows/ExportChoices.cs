using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Services;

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

        /// <summary>A folder chosen by the user, or null when cancelled.</summary>
        public static string PickFolder(string start)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = start ?? "" })
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
