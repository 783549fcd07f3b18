/*
 * Writes three result rows into a new DataAccessor database file in the temp folder and reads them
 * back. Query filters by sample id, name text, a date range and target, and QueryBySampleIds takes
 * a list of sample ids.
 */
using System;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Services.DataQuery;
using Xunit;

namespace Program.Tests.Services
{
    public class DataAccessorTests
    {
        [Fact]
        public void InsertedRowsAreFoundByFilterAndByIdList()
        {
            // A new GUID file name, so every run starts from an empty database.
            var db = new DataAccessor(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"), null);
            var day = new DateTime(2024, 3, 5, 14, 30, 0);
            db.Insert(new[]
            {
                new SampleResultRow { ExperimentName = "E1", RunDate = day, Well = "A1", SampleId = "S1", SampleName = "Liver 1", Target = "GAPDH", Ct = 21.5, Tm = null },
                new SampleResultRow { ExperimentName = "E1", RunDate = day, Well = "A2", SampleId = "S2", SampleName = "Liver 2", Target = "ACTB", Ct = null },
                new SampleResultRow { ExperimentName = "E2", RunDate = day.AddDays(3), Well = "B1", SampleId = "S1", SampleName = "Liver 1", Target = "GAPDH", Ct = 22.0 }
            });

            // "Liver" matches all three names. A range of day.Date to day.Date still takes the
            // 14:30 rows of that day and drops E2, three days later. GAPDH then leaves only A1.
            var found = db.Query(null, "Liver", day.Date, day.Date, "GAPDH").Single();
            Assert.Equal("A1", found.Well);
            Assert.Equal(21.5, found.Ct);
            // A null Tm reads back as null and the time of day survives, so the value equals day.
            Assert.Null(found.Tm);
            Assert.Equal(day, found.RunDate);
            // Null arguments apply no filter; S1 appears in two rows.
            Assert.Equal(2, db.Query("S1", null, null, null, null).Count);
            // S9 matches nothing and adds no row. The wells are sorted because no order is
            // asserted.
            Assert.Equal(new[] { "A1", "A2", "B1" }, db.QueryBySampleIds(new[] { "S2", "S1", "S9" }).Select(r => r.Well).OrderBy(w => w));
        }
    }
}
