/*
 * Builds .xls workbooks with NPOI. The two ExportCommonExperimentData overloads get tables from
 * ExportTables.Build, and the stage overload names one file per stage inside a folder it creates.
 * Both hand the tables to XlsWriter.Write. The inspection schedule and the result summary each
 * build one ExportTable and use the same writer, which makes one sheet per table with row 0 in
 * bold, creates the folders it needs and overwrites the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    public interface IExcelService
    {
        /// <summary>Writes the items of the experiment as sheets of one .xls file at path.</summary>
        void ExportCommonExperimentData(Experiment exp, IEnumerable<ExperExportItem> items, ExperExportWellArrangeMethod arrange, bool skipEmptyWells, string path);

        /// <summary>
        /// Writes the items of the experiment as analysed for one run stage (0-based) into the
        /// folder at path, as "&lt;experiment&gt;_Stage&lt;n&gt;.xls"; the stage's raw data only.
        /// </summary>
        void ExportCommonExperimentData(Experiment exp, IEnumerable<ExperExportItem> items, ExperExportWellArrangeMethod arrange, bool skipEmptyWells, int stage, string path);
    }

    /// <summary>The Excel export written with NPOI (.xls, no Excel needed).</summary>
    public class DefaultExcelServiceImpl : IExcelService
    {
        private readonly bool _noSmooth;

        /// <param name="noSmooth">Write the amplification curves without the 3-point smoothing of the curve view.</param>
        public DefaultExcelServiceImpl(bool noSmooth)
        {
            _noSmooth = noSmooth;
        }

        public void ExportCommonExperimentData(Experiment exp, IEnumerable<ExperExportItem> items, ExperExportWellArrangeMethod arrange, bool skipEmptyWells, string path)
        {
            XlsWriter.Write(ExportTables.Build(exp, items, arrange, skipEmptyWells, null, _noSmooth), path);
        }

        public void ExportCommonExperimentData(Experiment exp, IEnumerable<ExperExportItem> items, ExperExportWellArrangeMethod arrange, bool skipEmptyWells, int stage, string path)
        {
            Directory.CreateDirectory(path);
            // The stage is 0-based in the call and 1-based in the name, so stage 0 gives
            // "<name>_Stage1.xls". A missing name falls back to "Experiment" and is made
            // file-safe.
            string file = Path.Combine(path, FileHelper.AsFileName(exp.Experiment_Property.Name ?? "Experiment") + "_Stage" + (stage + 1) + ".xls");
            XlsWriter.Write(ExportTables.Build(exp, items, arrange, skipEmptyWells, stage, _noSmooth), file);
        }
    }

    internal static class XlsWriter
    {
        /// <summary>One sheet per table (names made safe and unique), the header row in bold.</summary>
        public static void Write(IEnumerable<ExportTable> tables, string path)
        {
            // HSSFWorkbook writes the binary .xls format, which holds at most 65,536 rows and 256
            // columns per sheet.
            var workbook = new HSSFWorkbook();
            // One bold style is shared by every header cell, since an .xls workbook holds only a
            // limited number of cell styles.
            var bold = workbook.CreateCellStyle();
            var font = workbook.CreateFont();
            font.IsBold = true;
            bold.SetFont(font);
            foreach (var table in tables)
            {
                string name = WorkbookUtil.CreateSafeSheetName(table.Name);
                // Repeated names get " (2)", " (3)" and so on, and the base name is cut to stay
                // within the 31-character sheet-name limit. For example, a 40-character name with
                // " (2)" keeps its first 27 characters.
                for (int n = 2; workbook.GetSheet(name) != null; n++)
                {
                    string suffix = " (" + n + ")";
                    name = WorkbookUtil.CreateSafeSheetName(table.Name.Substring(0, Math.Min(table.Name.Length, 31 - suffix.Length)) + suffix);
                }
                var sheet = workbook.CreateSheet(name);
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    var row = sheet.CreateRow(r);
                    for (int c = 0; c < table.Rows[r].Length; c++)
                    {
                        object value = table.Rows[r][c];
                        // Null values create no cell, so they stay blank and do not become 0 or
                        // empty text.
                        if (value == null)
                        {
                            continue;
                        }
                        var cell = row.CreateCell(c);
                        if (value is string)
                        {
                            cell.SetCellValue((string)value);
                        }
                        else
                        {
                            cell.SetCellValue(Convert.ToDouble(value));
                        }
                        if (r == 0)
                        {
                            cell.CellStyle = bold;
                        }
                    }
                }
            }
            // An .xls needs at least one sheet, so an empty table list still gets one blank sheet.
            if (workbook.NumberOfSheets == 0)
            {
                workbook.CreateSheet();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            // The file is opened only after every sheet is built, so a failure while building
            // leaves an existing file untouched; FileMode.Create then truncates it.
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(stream);
            }
        }
    }

    /// <summary>The inspection schedule: the samples on the plate with their columns, wells and targets.</summary>
    public static class InspectionScheduleHelper
    {
        public static void Export(Experiment exp, string path)
        {
            // The header below is No, then each non-colour sample column, then Wells and Target,
            // in the same order as each row.
            var columns = exp.ColumnSetting.GetSampleColumns().Where(c => c.DataType != ColumnDataType.Color).ToList();
            var table = new ExportTable(I18nHelper.GetMessage("ExportFileName.InspectionScheduleA", exp.Experiment_Property.Name),
                ExportTables.Headers("No").Concat(columns.Select(c => c.GetLocalizedName())).Concat(ExportTables.Headers("Wells", "Target")));
            // One row per sample id found on a well. Wells with no id, and samples placed on no
            // well, are not listed.
            var placed = exp.Plate.Wells.Where(w => !string.IsNullOrEmpty(w.SampleId)).GroupBy(w => w.SampleId);
            foreach (var group in placed)
            {
                var sample = exp.Sample_Collection.FirstOrDefault(s => s.SampleId == group.Key);
                // Rows.Count includes the header at row 0, so numbering starts at 1. A placed id
                // with no matching sample fills only its sample-id column. Only tasks with assay
                // tasks give targets, each detector name listed once.
                table.Add(new object[] { table.Rows.Count }
                    .Concat(columns.Select(c => sample == null ? (c.Name == KnownColumns.SampleId ? group.Key : null) : c.Format(sample.Get(c.Name))))
                    .Concat(new object[]
                    {
                        string.Join(", ", group.Select(w => w.Name)),
                        string.Join(", ", group.SelectMany(w => w.Tasks).Where(t => t.AssayTasks.Count > 0).Select(t => t.DetectorName).Distinct())
                    }));
            }
            XlsWriter.Write(new[] { table }, path);
        }
    }

    /// <summary>
    /// The inspection result summary: per sample and target, the wells, the mean Ct and quantity
    /// and the result (positive when any well is positive, negative when every judged well is
    /// negative; genotype calls as they are).
    /// </summary>
    public static class InspectionResultSummaryHelper
    {
        public static void Export(Experiment exp, string path)
        {
            var table = new ExportTable(I18nHelper.GetMessage("ExportFileName.InspectionResultSummaryA", exp.Experiment_Property.Name),
                ExportTables.Headers("SampleId", "SampleName", "Target", "Dye", "Wells", "CtMean", "Quantity", "Call"));
            // Grouping by sample id, target and dye keeps one target read on two dyes as separate
            // rows; results without a sample id are dropped.
            var groups = WellResult.Of(exp).Where(r => !string.IsNullOrEmpty(r.SampleId)).GroupBy(r => new { r.SampleId, r.Target, r.Assay.DyeName });
            foreach (var g in groups)
            {
                // Only results with IsPositive set decide the call. For example, wells judged
                // positive, negative and undecided give Positive, and negative plus undecided
                // gives Negative. When no well is judged, the distinct calls are joined with
                // commas, and the text is empty when every call is null.
                var judged = g.Where(r => r.IsPositive.HasValue).ToList();
                string call = judged.Count > 0
                    ? I18nHelper.GetMessage(judged.Any(r => r.IsPositive.Value) ? "AqResultConclusion.Positive" : "AqResultConclusion.Negative")
                    : string.Join(", ", g.Select(r => r.Call).Where(c => c != null).Distinct());
                // SampleName is taken from the group's first result.
                table.Add(new object[] { g.Key.SampleId, g.First().SampleName, g.Key.Target, g.Key.DyeName, string.Join(", ", g.Select(r => r.Well.Name)),
                    Mean(g.Select(r => r.Ct)), Mean(g.Select(r => r.Quantity)), call });
            }
            XlsWriter.Write(new[] { table }, path);
        }

        /// <summary>
        /// Averages only the values present: Ct 20, null and 22 gives 21, and all null gives null,
        /// which leaves the cell blank.
        /// </summary>
        private static double? Mean(IEnumerable<double?> values)
        {
            var list = values.Where(v => v.HasValue).Select(v => v.Value).ToList();
            return list.Count == 0 ? (double?)null : list.Average();
        }
    }
}
