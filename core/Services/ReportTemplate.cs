/*
 * Builds the report of an experiment from the print settings of one report type. Build reads the
 * type's title, falling back to a localised default when it is blank. It walks the type's parts in
 * print order and skips any part switched off. Fill turns each remaining part into a section, from
 * fixed label/value rows, from the export's tables, from well results or from curves. A section
 * that gets neither rows nor curves is dropped, so the report only holds parts with data.
 */
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services.Configs;

namespace PellaRa.BridaRa.Services
{
    /// <summary>An experiment's report: its title and the parts printed, in order.</summary>
    public class ReportContent
    {
        public string Title { get; set; }
        public List<ReportSection> Sections { get; } = new List<ReportSection>();
    }

    /// <summary>A part of a report: a table (Header null for label/value rows), or curves.</summary>
    public class ReportSection
    {
        public string Part { get; set; }
        public string Title { get; set; }
        public object[] Header { get; set; }
        public List<object[]> Rows { get; } = new List<object[]>();
        public List<ReportCurve> Curves { get; } = new List<ReportCurve>();
    }

    /// <summary>One curve of a well and channel (0-based).</summary>
    public class ReportCurve
    {
        public int ChannelIndex { get; set; }
        public double[] X { get; set; }
        public double[] Y { get; set; }
    }

    /// <summary>
    /// The report templates: per ReportType a title and the parts printed, kept in the user
    /// settings as "report_print.&lt;ReportType&gt;.title" and ".&lt;part&gt;" ("false": left
    /// out) by the print-setting windows; and an experiment's report built from them. A part
    /// the experiment has no data for is left out.
    /// </summary>
    public static class ReportTemplate
    {
        /// <summary>
        /// The melt report's AllParts is this list with MeltCurve, DerivativeCurve and MeltResult
        /// placed after AmpCurve and before Conclusion.
        /// </summary>
        public static readonly string[] GeneralParts = { "ExperimentInfo", "SampleInfo", "ResultTable", "AmpCurve", "Conclusion", "Signature" };

        private static readonly string[] AllParts = { "ExperimentInfo", "SampleInfo", "ResultTable", "AmpCurve", "MeltCurve", "DerivativeCurve", "MeltResult", "Conclusion", "Signature" };

        public static string SettingPrefix(ReportType type)
        {
            return "report_print." + type;
        }

        /// <summary>The parts a report of the type can hold, in print order; the melt report holds the general and the melt parts.</summary>
        public static string[] Parts(ReportType type)
        {
            // Only DefaultMeltReportA4 gets the melt parts; every other report type gets
            // GeneralParts.
            return type == ReportType.DefaultMeltReportA4 ? AllParts : GeneralParts;
        }

        public static ReportContent Build(Experiment exp, ReportType type, IUserConfig config)
        {
            string prefix = SettingPrefix(type);
            var content = new ReportContent { Title = config.GetValue(prefix + ".title") };
            if (string.IsNullOrWhiteSpace(content.Title))
            {
                content.Title = I18nHelper.GetMessage("Report.DefaultTitle");
            }
            // Only the exact setting text "false" leaves a part out; any other value keeps it, so
            // a part is printed unless switched off.
            foreach (string part in Parts(type).Where(p => config.GetValue(prefix + "." + p) != "false"))
            {
                var section = new ReportSection { Part = part, Title = I18nHelper.GetMessage("ReportPrintPart." + part) };
                Fill(section, exp);
                // ExperimentInfo always adds six rows and Signature three, so these two stay in
                // whenever they are selected; the other parts can drop out for lack of data.
                if (section.Rows.Count > 0 || section.Curves.Count > 0)
                {
                    content.Sections.Add(section);
                }
            }
            return content;
        }

        private static void Fill(ReportSection section, Experiment exp)
        {
            var property = exp.Experiment_Property;
            // Indexes of omitted wells, used to filter only the curve parts; the table parts take
            // their rows as ExportTables and WellResult give them.
            var omitted = new HashSet<int>(exp.Plate.Wells.Where(w => w.Omit).Select(w => w.WellIndex));
            switch (section.Part)
            {
                case "ExperimentInfo":
                    section.Rows.Add(new object[] { I18nHelper.GetMessage("FileInfo.Name"), property.Name });
                    section.Rows.Add(new object[] { I18nHelper.GetMessage("FileInfo.Type"), property.ExperimentType.GetTypeText() });
                    section.Rows.Add(new object[] { I18nHelper.GetMessage("FileInfo.Creator"), property.UserName });
                    section.Rows.Add(new object[] { I18nHelper.GetMessage("FileInfo.SerialNo"), exp.RunInfo.SerialNo });
                    // Time turns an unset time into null, so the row prints with an empty value.
                    section.Rows.Add(new object[] { I18nHelper.GetMessage("FileInfo.StartTime"), Time(exp.RunInfo.StartTime) });
                    section.Rows.Add(new object[] { I18nHelper.GetMessage("FileInfo.EndTime"), Time(exp.RunInfo.EndTime) });
                    break;
                case "SampleInfo":
                    Table(section, exp, ExperExportItem.SampleSetup);
                    break;
                case "ResultTable":
                    Table(section, exp, ExperExportItem.Results);
                    break;
                case "AmpCurve":
                    // Intensities with null Values or of an omitted well give no curve; X is the
                    // cycle number from 1, so 40 values plot against cycles 1 to 40.
                    section.Curves.AddRange(exp.Analysis.CtData.Intensities.Where(i => i.Values != null && !omitted.Contains(i.WellIndex)).Select(i => new ReportCurve
                    {
                        ChannelIndex = i.ChannelIndex,
                        X = Enumerable.Range(1, i.Values.Length).Select(c => (double)c).ToArray(),
                        Y = i.Values
                    }));
                    break;
                case "MeltCurve":
                case "DerivativeCurve":
                    // MeltCurve and DerivativeCurve share this loop over all assays' well results,
                    // differing only in which array becomes Y.
                    foreach (var curve in exp.Analysis.Result.MeltResult.AssayResults.SelectMany(a => a.WcResults).Where(r => !omitted.Contains(r.WellIndex)))
                    {
                        var y = section.Part == "MeltCurve" ? curve.Intensities : curve.Derivatives;
                        int n = y.Length;
                        section.Curves.Add(new ReportCurve
                        {
                            ChannelIndex = curve.ChannelIndex,
                            X = Enumerable.Range(0, n).Select(i => n > 1 ? curve.StartTemp + (curve.EndTemp - curve.StartTemp) * i / (n - 1) : curve.StartTemp).ToArray(),
                            Y = y
                        });
                    }
                    break;
                case "MeltResult":
                    section.Header = ExportTables.Headers("Well", "SampleName", "Target", "Tm");
                    // Only results with a Tm value give a row.
                    section.Rows.AddRange(WellResult.Of(exp).Where(r => r.Tm.HasValue).Select(r => new object[] { r.Well.Name, r.SampleName, r.Target, r.Tm }));
                    break;
                case "Conclusion":
                    section.Header = ExportTables.Headers("Well", "SampleName", "Target", "Call");
                    // Only results with a call give a row.
                    section.Rows.AddRange(WellResult.Of(exp).Where(r => r.Call != null).Select(r => new object[] { r.Well.Name, r.SampleName, r.Target, r.Call }));
                    break;
                case "Signature":
                    foreach (string key in new[] { "Report.Signature.Tester", "Report.Signature.Reviewer", "Report.Signature.Date" })
                    {
                        // The value cell is null, so each signature row prints its label only.
                        section.Rows.Add(new object[] { I18nHelper.GetMessage(key), null });
                    }
                    break;
            }
        }

        private static string Time(System.DateTime time)
        {
            // DateTime.MinValue counts as no time and gives null instead of a printed date.
            return time == System.DateTime.MinValue ? null : time.ToString();
        }

        /// <summary>The export's table of the item (wells with a target, row by row): its first row is the header.</summary>
        private static void Table(ReportSection section, Experiment exp, ExperExportItem item)
        {
            // The export builds one table for the single item asked for, with wells arranged
            // horizontally; its first row holds the column names.
            var rows = ExportTables.Build(exp, new[] { item }, ExperExportWellArrangeMethod.Horizontal, true, null, false)[0].Rows;
            section.Header = rows[0];
            // Every row after the header becomes a data row of the section.
            section.Rows.AddRange(rows.Skip(1));
        }
    }
}
