using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// Sample IDs and the sample CSV file: a header row of column names (the localised name on
    /// export; the column name or any of its localised names on import), then one row per sample
    /// in display text; comma separated, quoted where needed, UTF-8.
    /// </summary>
    public static class SampleHelper
    {
        /// <summary>
        /// count IDs from firstId on: firstId itself, then its trailing number counted up with its
        /// zero padding kept ("S009" gives "S009", "S010", "S011"); an ID that ends in no number
        /// gets one ("A" gives "A", "A1", "A2").
        /// </summary>
        public static List<string> GenerateSampleId(string firstId, int count)
        {
            firstId = firstId ?? "";
            int end = firstId.Length;
            while (end > 0 && char.IsDigit(firstId[end - 1]))
                end--;
            string prefix = firstId.Substring(0, end);
            var digits = firstId.Substring(end).ToCharArray();
            var ids = new List<string>();
            for (int n = 0; n < count; n++)
            {
                if (n > 0)
                {
                    int i = digits.Length - 1;
                    while (i >= 0 && digits[i] == '9')
                        digits[i--] = '0';
                    if (i < 0)
                        digits = ("1" + new string(digits)).ToCharArray();
                    else
                        digits[i]++;
                }
                ids.Add(prefix + new string(digits));
            }
            return ids;
        }

        /// <summary>The samples of the file with values in the given columns; rows without an ID are skipped.</summary>
        public static List<Sample> GetSamplesFromCsv(IEnumerable<ColumnDef> columns, string fileName)
        {
            var rows = ParseCsv(File.ReadAllText(fileName, Encoding.UTF8));
            var header = rows.Count == 0 ? new List<string>() : rows[0];
            var defs = header.Select(h => columns.FirstOrDefault(c => Matches(c, h.Trim()))).ToList();
            if (!defs.Any(d => d != null && d.Name == KnownColumns.SampleId))
                throw new InvalidDataException(I18nHelper.GetMessage("SampleCsv.NoSampleIdColumn"));
            var samples = new List<Sample>();
            for (int r = 1; r < rows.Count; r++)
            {
                var sample = new Sample();
                for (int c = 0; c < defs.Count && c < rows[r].Count; c++)
                {
                    var text = rows[r][c];
                    if (defs[c] == null || string.IsNullOrWhiteSpace(text))
                        continue;
                    var value = defs[c].Parse(text);
                    if (value == null)
                        throw new InvalidDataException(I18nHelper.GetMessage("SampleCsv.InvalidValueC", r + 1, header[c], text));
                    sample.Set(defs[c].Name, defs[c].AsString(value));
                }
                if (!string.IsNullOrEmpty(sample.SampleId))
                    samples.Add(sample);
            }
            return samples;
        }

        public static void ExportSampleToCsv(Experiment experiment, string fileName)
        {
            var columns = experiment.ColumnSetting.GetSampleColumns().ToList();
            var text = new StringBuilder();
            text.AppendLine(string.Join(",", columns.Select(c => Quote(c.GetLocalizedName()))));
            foreach (var sample in experiment.Sample_Collection)
                text.AppendLine(string.Join(",", columns.Select(c => Quote(c.Format(sample.Get(c.Name))))));
            File.WriteAllText(fileName, text.ToString(), new UTF8Encoding(true));
        }

        private static bool Matches(ColumnDef column, string header)
        {
            return string.Equals(column.Name, header, StringComparison.OrdinalIgnoreCase)
                || column.LocalizedNames.Values.Any(n => string.Equals(n, header, StringComparison.OrdinalIgnoreCase));
        }

        private static string Quote(string cell)
        {
            cell = cell ?? "";
            return cell.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? cell : "\"" + cell.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>Rows of cells; a quoted cell may hold commas, line breaks and doubled quotes.</summary>
        private static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch != '"')
                        cell.Append(ch);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                        cell.Append(text[++i]);
                    else
                        quoted = false;
                }
                else if (ch == '"')
                    quoted = true;
                else if (ch == ',')
                {
                    row.Add(cell.ToString());
                    cell.Clear();
                }
                else if (ch == '\n' || ch == '\r')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    row.Add(cell.ToString());
                    cell.Clear();
                    if (row.Any(c => c.Length > 0))
                        rows.Add(row);
                    row = new List<string>();
                }
                else
                    cell.Append(ch);
            }
            row.Add(cell.ToString());
            if (row.Any(c => c.Length > 0))
                rows.Add(row);
            return rows;
        }
    }
}
