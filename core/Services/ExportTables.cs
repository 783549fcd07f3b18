/*
 * Turns an experiment into named sheets of rows for export. Each row is an array of cells, and the
 * first row is the header. Build makes one builder that fixes which wells appear and in what
 * order. It then runs each requested item once, in enum order. Most items give one sheet; raw,
 * amplification and melt data give one sheet per channel, with one or two columns per well in the
 * builder's well order.
 */
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Algorithms.Core;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>A sheet of an export: its name and its rows, the first being the header; cells are text, numbers or null.</summary>
    internal class ExportTable
    {
        /// <summary>
        /// The header becomes Rows[0], so data rows added later always follow it.
        /// </summary>
        public ExportTable(string name, IEnumerable<object> header)
        {
            Name = name;
            Rows.Add(header.ToArray());
        }

        public string Name { get; private set; }

        public List<object[]> Rows { get; } = new List<object[]>();

        public void Add(IEnumerable<object> cells)
        {
            Rows.Add(cells.ToArray());
        }
    }

    /// <summary>The tables of the export items, shared by the Excel and the text export.</summary>
    internal class ExportTables
    {
        private readonly Experiment _exp;
        private readonly List<Well> _wells;

        /// <param name="arrange">Horizontal: row by row (A01, A02...); vertical: column by column (A01, B01...).</param>
        /// <param name="skipEmptyWells">Leave out the wells without a target.</param>
        private ExportTables(Experiment exp, ExperExportWellArrangeMethod arrange, bool skipEmptyWells)
        {
            _exp = exp;
            var type = exp.Plate.PlateType;
            // With skipEmptyWells, a well stays only if some task has at least one assay task.
            // Vertical sorts by X*RowCount+Y. With RowCount 8, location (0,7) gives 7 and (1,0)
            // gives 8, so wells sharing X come together, ordered by Y. Horizontal sorts by
            // WellIndex.
            _wells = exp.Plate.Wells
                .Where(w => !skipEmptyWells || w.Tasks.Any(t => t.AssayTasks.Count > 0))
                .OrderBy(w => arrange == ExperExportWellArrangeMethod.Vertical
                    ? type.GetWellLocation(w.WellIndex).X * type.RowCount + type.GetWellLocation(w.WellIndex).Y
                    : w.WellIndex)
                .ToList();
        }

        /// <param name="stage">The run stage whose raw data is written; null for all stages.</param>
        /// <param name="noSmooth">Amplification curves as analysed; otherwise 3-point smoothed as drawn.</param>
        public static List<ExportTable> Build(Experiment exp, IEnumerable<ExperExportItem> items, ExperExportWellArrangeMethod arrange,
            bool skipEmptyWells, int? stage, bool noSmooth)
        {
            var builder = new ExportTables(exp, arrange, skipEmptyWells);
            var tables = new List<ExportTable>();
            // Distinct and OrderBy make each item appear once, in enum order, however the caller
            // lists them. An item with no case in the switch adds no sheet.
            foreach (var item in items.Distinct().OrderBy(i => i))
            {
                string title = item.GetEnumText();
                switch (item)
                {
                    case ExperExportItem.SampleSetup:
                        tables.Add(builder.SampleSetup(title));
                        break;
                    case ExperExportItem.RawData:
                        tables.AddRange(builder.RawData(title, stage));
                        break;
                    case ExperExportItem.AmplificationData:
                        tables.AddRange(builder.Amplification(title, noSmooth));
                        break;
                    case ExperExportItem.Results:
                        tables.Add(builder.Results(title));
                        break;
                    case ExperExportItem.MeltData:
                        tables.AddRange(builder.Melt(title));
                        break;
                    case ExperExportItem.StandardCurve:
                        tables.Add(builder.StandardCurve(title));
                        break;
                    case ExperExportItem.RelativeQuantification:
                        tables.Add(builder.Rq(title));
                        break;
                }
            }
            return tables;
        }

        /// <summary>The column header texts of the keys (Export.Column.&lt;key&gt;).</summary>
        public static object[] Headers(params string[] keys)
        {
            // Each key is looked up as a message, so Headers("Ct") gives the text of
            // Export.Column.Ct.
            return keys.Select(k => (object)I18nHelper.GetMessage("Export.Column." + k)).ToArray();
        }

        private ExportTable SampleSetup(string title)
        {
            var table = new ExportTable(title, Headers("Well", "SampleId", "SampleName", "Target", "Dye", "Task", "KnownQuantity", "Omit"));
            foreach (var well in _wells)
            {
                // A null SampleId never matches, so the sample and its name cell stay null.
                var sample = _exp.Sample_Collection.FirstOrDefault(s => s.SampleId != null && s.SampleId == well.SampleId);
                var tasks = well.Tasks.SelectMany(t => t.AssayTasks.Select(a => new { t.DetectorName, Task = a })).ToList();
                // A well without assay tasks still gets one row. That row holds only three cells,
                // fewer than the header.
                if (tasks.Count == 0)
                {
                    table.Add(new object[] { well.Name, well.SampleId, sample?.Get(KnownColumns.SampleName) });
                }
                foreach (var t in tasks)
                {
                    // Known quantity is filled only for Standard tasks. The Omit cell repeats the
                    // Omit column title as a marker and is null for wells that are not omitted.
                    table.Add(new object[] { well.Name, well.SampleId, sample?.Get(KnownColumns.SampleName), t.DetectorName, t.Task.Assay?.DyeName,
                        t.Task.TaskType.GetEnumText(), t.Task.TaskType == AssayTaskType.Standard ? (object)t.Task.KnownConcentration : null, well.Omit ? I18nHelper.GetMessage("Export.Column.Omit") : null });
                }
            }
            return table;
        }

        /// <summary>Per channel: one row per scan (stage, step, cycle, temperature), one column per well.</summary>
        private IEnumerable<ExportTable> RawData(string title, int? stage)
        {
            // The number of channel sheets is the longest Intensities array among the chosen
            // scans, and 0 when there are none. For example, scans with 4 and 6 channels give 6
            // sheets, and sheets 5 and 6 list only the 6-channel scans.
            var scans = _exp.RawData.Where(r => stage == null || r.StageIndex == stage).ToList();
            foreach (int channel in Enumerable.Range(0, scans.Select(s => s.Intensities.Length).DefaultIfEmpty(0).Max()))
            {
                var table = new ExportTable(title + " " + DyeName(channel), Headers("Stage", "Step", "Cycle", "Temperature").Concat(_wells.Select(w => w.Name)));
                foreach (var s in scans.Where(s => s.Intensities.Length > channel))
                {
                    // Stage, step and cycle are shown 1-based. Intensities are indexed by the
                    // plate's WellIndex, not by the position in _wells.
                    table.Add(new object[] { s.StageIndex + 1, s.StepIndex + 1, s.CycleIndex + 1, s.Temperature }
                        .Concat(_wells.Select(w => (object)s.Intensities[channel][w.WellIndex])));
                }
                yield return table;
            }
        }

        /// <summary>Per channel: one row per cycle, one column per well, of the analysed curves.</summary>
        private IEnumerable<ExportTable> Amplification(string title, bool noSmooth)
        {
            var ctData = _exp.Analysis.CtData;
            // Channels come from the analysed curves, each once and ascending.
            foreach (int channel in ctData.Intensities.Select(i => i.ChannelIndex).Distinct().OrderBy(c => c))
            {
                // A well without a curve keeps null, and its column stays empty.
                var curves = _wells.Select(w => ctData.GetIntensities(channel, w.WellIndex))
                    .Select(c => c == null || noSmooth ? c : NumericsMethods.Smooth(c, 1)).ToList();
                var table = new ExportTable(title + " " + DyeName(channel), Headers("Cycle").Concat(_wells.Select(w => w.Name)));
                // The row count is the longest curve. Shorter curves get null cells past their
                // end.
                int cycles = curves.Max(c => c == null ? 0 : c.Length);
                for (int i = 0; i < cycles; i++)
                {
                    table.Add(new object[] { i + 1 }.Concat(curves.Select(c => c != null && i < c.Length ? (object)c[i] : null)));
                }
                yield return table;
            }
        }

        private ExportTable Results(string title)
        {
            var table = new ExportTable(title, Headers("Well", "SampleId", "SampleName", "Target", "Dye", "Task", "Ct", "Quantity", "Tm", "Call"));
            // Row content and order come from WellResult.Of over the chosen wells.
            foreach (var r in WellResult.Of(_exp, _wells))
            {
                table.Add(new object[] { r.Well.Name, r.SampleId, r.SampleName, r.Target, r.Assay.DyeName, r.Task.GetEnumText(), r.Ct, r.Quantity, r.Tm, r.Call });
            }
            return table;
        }

        /// <summary>Per channel: one row per temperature, the fluorescence and -dF/dT of each well.</summary>
        private IEnumerable<ExportTable> Melt(string title)
        {
            var assays = _exp.Analysis.Result.MeltResult.AssayResults;
            // Only channels where some assay has well results get a sheet.
            foreach (int channel in assays.Where(a => a.WcResults.Count > 0).Select(a => a.ChannelIndex).Distinct().OrderBy(c => c))
            {
                // For each well, this takes the first result on this channel across all assays, or
                // null when there is none.
                var curves = _wells.Select(w => assays.Where(a => a.ChannelIndex == channel).SelectMany(a => a.WcResults)
                    .FirstOrDefault(r => r.WellIndex == w.WellIndex)).ToList();
                var table = new ExportTable(title + " " + DyeName(channel),
                    Headers("Temperature").Concat(_wells.SelectMany(w => new object[] { w.Name, w.Name + " -dF/dT" })));
                // The temperature axis comes from the channel's first well result alone. Its
                // Intensities length sets the number of rows.
                var first = assays.First(a => a.ChannelIndex == channel && a.WcResults.Count > 0).WcResults[0];
                int n = first.Intensities.Length;
                for (int i = 0; i < n; i++)
                {
                    // This spreads the temperatures evenly from StartTemp to EndTemp. For example,
                    // with 60 to 95 and n = 36, row i = 1 gives 60 + 35*1/35 = 61. A single point
                    // (n = 1) takes StartTemp and avoids dividing by zero.
                    double temp = n > 1 ? first.StartTemp + (first.EndTemp - first.StartTemp) * i / (n - 1) : first.StartTemp;
                    // Each well fills two cells, fluorescence then -dF/dT. A missing or shorter
                    // curve gives two nulls through new object[2], and a short Derivatives array
                    // gives a null derivative.
                    table.Add(new object[] { temp }.Concat(curves.SelectMany(c => c == null || i >= c.Intensities.Length ? new object[2]
                        : new object[] { c.Intensities[i], i < c.Derivatives.Length ? (object)c.Derivatives[i] : null })));
                }
                yield return table;
            }
        }

        private ExportTable StandardCurve(string title)
        {
            var table = new ExportTable(title, Headers("Target", "Dye", "Slope", "Intercept", "R2", "Efficiency", "ValidStandards"));
            foreach (var r in _exp.Analysis.Result.StandardResults)
            {
                // The dye column is named through DyeName, so a channel without a dye still shows
                // a channel label.
                table.Add(new object[] { r.DetectorName, DyeName(r.ChannelIndex), r.Slop, r.Intercept, r.R2, r.Efficiency, r.NumberOfValidStandard });
            }
            return table;
        }

        private ExportTable Rq(string title)
        {
            var table = new ExportTable(title, Headers("Target", "SampleId", "CtMean", "DeltaCt", "DeltaDeltaCt", "Rq", "RqMin", "RqMax"));
            // There is one row per entry of the RQ result's SdResults, in their stored order.
            foreach (var r in _exp.Analysis.Result.RqResult.SdResults)
            {
                table.Add(new object[] { r.DetectorName, r.SampleId, r.CtMean, r.DeltaCt, r.DeltaDeltaCt, r.Rq, r.RqMin, r.RqMax });
            }
            return table;
        }

        private string DyeName(int channelIndex)
        {
            // Dyes number channels from 1 while the code counts from 0. Channel 0 therefore looks
            // for the dye with Channel 1 and, when there is none, is labelled "Channel 1".
            return _exp.Dye_Collection.FirstOrDefault(d => d.Channel == channelIndex + 1)?.Name ?? "Channel " + (channelIndex + 1);
        }
    }
}
