using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// The text export: the tables of the Excel export, tab-separated, wells row by row, empty
    /// wells left out. Into one file, each table under its name, or, when the path is a folder,
    /// one "&lt;experiment&gt;_&lt;table&gt;.txt" per table.
    /// </summary>
    public class ExperExportToTextService
    {
        private readonly bool _noSmooth;

        /// <param name="noSmooth">Write the amplification curves without the 3-point smoothing of the curve view.</param>
        public ExperExportToTextService(bool noSmooth)
        {
            _noSmooth = noSmooth;
        }

        public void Export(Experiment exp, IEnumerable<ExperExportItem> items, string path)
        {
            var tables = ExportTables.Build(exp, items, ExperExportWellArrangeMethod.Horizontal, true, null, _noSmooth);
            if (Directory.Exists(path))
            {
                string name = FileHelper.AsFileName(exp.Experiment_Property.Name ?? "Experiment");
                foreach (var table in tables)
                {
                    File.WriteAllText(Path.Combine(path, name + "_" + FileHelper.AsFileName(table.Name) + ".txt"), Text(table), Encoding.UTF8);
                }
                return;
            }
            File.WriteAllText(path, string.Join("\r\n", tables.Select(t => "[" + t.Name + "]\r\n" + Text(t))), Encoding.UTF8);
        }

        private static string Text(ExportTable table)
        {
            var text = new StringBuilder();
            foreach (var row in table.Rows)
            {
                text.Append(string.Join("\t", row.Select(c => c is string ? ((string)c).Replace('\t', ' ').Replace("\r", "").Replace('\n', ' ')
                    : c == null ? "" : System.Convert.ToDouble(c).ToString("R", CultureInfo.InvariantCulture)))).Append("\r\n");
            }
            return text.ToString();
        }
    }
}
