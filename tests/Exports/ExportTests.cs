/*
 * Checks the ways an analysed experiment leaves the program: an Excel sheet, a tab-separated text
 * file, rows in a results database and an archived copy. Each test builds the same 96-well
 * experiment with Analysed. Each also writes into its own temporary directory, which the
 * constructor creates and Dispose deletes with its contents, so no test sees another's files.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using PellaRa.BridaRa.Algorithms.Misc.PcrArchive;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.DataQuery;
using Xunit;

namespace Program.Tests.Exports
{
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this GUID gives every test a directory of
        /// its own.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ExportTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>A 96-well run: GAPDH (FAM) in A01 (S1, Ct 21.5) and B01 (S2, no Ct); the other wells empty.</summary>
        private static Experiment Analysed()
        {
            var exp = new Experiment { Plate = new Plate(PlateType.Pt96), Dye_Collection = DyeHelper.CreateDefaultDyes() };
            exp.Experiment_Property.Name = "Run 1";
            exp.RunInfo.StartTime = new DateTime(2024, 5, 6, 7, 8, 9);
            var target = new Detector { Name = "GAPDH" };
            target.Assays.Add(new Assay { Detector = target, Name = "GAPDH", Dye = exp.Dye_Collection[0] });
            exp.Detector_Collection.Add(target);
            foreach (var place in new[] { new { Well = 0, Sample = "S1" }, new { Well = 12, Sample = "S2" } })
            {
                exp.Sample_Collection.Add(new Sample { SampleId = place.Sample });
                // Index 12 is the first well of the second row of twelve, which the exports name
                // B01.
                var well = exp.Plate.Wells[place.Well];
                well.SampleId = place.Sample;
                var task = new DetectorTask { DetectorName = "GAPDH" };
                task.AssayTasks.Add(new AssayTask { Assay = target.Assays[0], TaskType = AssayTaskType.UnKnown });
                well.Tasks.Add(task);
            }
            exp.Sample_Collection[0].Set(KnownColumns.SampleName, "Liver");
            exp.Analysis.Result.WcResults.Add(new CtWcResult { WellIndex = 0, ChannelIndex = 0, Ct = 21.5 });
            // The Ct of 0 is what the exports must treat as no Ct; the Excel test expects an empty
            // cell for it.
            exp.Analysis.Result.WcResults.Add(new CtWcResult { WellIndex = 12, ChannelIndex = 0, Ct = 0 });
            return exp;
        }

        [Fact]
        public void TheExcelExportHoldsTheCtOfEachWellInArrangedOrder()
        {
            string path = Path.Combine(_dir, "run.xls");
            new DefaultExcelServiceImpl(false).ExportCommonExperimentData(Analysed(), new[] { ExperExportItem.Results }, ExperExportWellArrangeMethod.Vertical, true, path);

            using (var stream = File.OpenRead(path))
            {
                var sheet = new HSSFWorkbook(stream).GetSheet("Results");
                // LastRowNum is zero-based, so 2 means one header row plus one row for each well
                // with a task; the empty wells give no rows.
                Assert.Equal(2, sheet.LastRowNum);
                Assert.Equal("A01", sheet.GetRow(1).GetCell(0).StringCellValue);
                // Column 6 holds the Ct; B01's cell in that column is not created at all.
                Assert.Equal(21.5, sheet.GetRow(1).GetCell(6).NumericCellValue);
                Assert.Equal("B01", sheet.GetRow(2).GetCell(0).StringCellValue);
                Assert.Null(sheet.GetRow(2).GetCell(6));
            }
        }

        [Fact]
        public void TheTextExportHoldsTheCt()
        {
            string path = Path.Combine(_dir, "run.txt");
            new ExperExportToTextService(false).Export(Analysed(), new[] { ExperExportItem.Results }, path);

            // The expected line runs well, sample id, sample name, target, dye, task and Ct,
            // separated by tabs.
            Assert.Contains("A01\tS1\tLiver\tGAPDH\tFAM\tUnknown\t21.5\t", File.ReadAllText(path));
        }

        [Fact]
        public void AnExportedRunIsFoundByQueryAndReplacedWhenExportedAgain()
        {
            var db = new DataAccessor(Path.Combine(_dir, "results.db"), null);
            var exp = Analysed();
            // Exporting the same run twice must replace rows rather than add them, so the query
            // below finds a single S1 row.
            new ExperToDbExporter(exp, db).Execute();
            new ExperToDbExporter(exp, db).Execute();

            // The query filters by sample id and target name, with the other filters left null.
            var found = db.Query("S1", null, null, null, "GAPDH").Single();
            Assert.Equal(21.5, found.Ct);
            Assert.Equal("Run 1", found.ExperimentName);
            Assert.Equal("Unknown", found.Task);
            // Both wells come back, including S2, which has no Ct.
            Assert.Equal(2, db.QueryBySampleIds(new[] { "S1", "S2" }).Count);
        }

        [Fact]
        public void ArchivingMarksTheExperimentAndWritesItsCopy()
        {
            var exp = Analysed();
            // Archive marks the experiment it is given, in place, and returns the path of the copy
            // it writes; the copy must carry the mark too.
            string path = ExperimentArchiveService.Archive(exp, _dir);

            Assert.True(exp.IsArchivedExperiment());
            Assert.True(JsonConvert.DeserializeObject<Experiment>(File.ReadAllText(path)).IsArchivedExperiment());
        }
    }
}
