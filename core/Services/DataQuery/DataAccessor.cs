/*
 * Stores and reads per-well, per-target sample results in a SQLite file. Every public call opens
 * its own connection through Open, which creates the SampleResult table and its SampleId index
 * when they are absent, so a new or empty file works on first use. Replace deletes one experiment
 * run's rows and inserts the new ones in one transaction, and Insert is Replace with no delete.
 * Query and QueryBySampleIds both go through Select, which maps each row back into a
 * SampleResultRow and orders the rows by run date, experiment, well and insert order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace PellaRa.BridaRa.Services.DataQuery
{
    /// <summary>One result of one target in one well, as stored in the sample-result database.</summary>
    public class SampleResultRow
    {
        public string ExperimentName { get; set; }

        public string ExperimentFile { get; set; }

        public DateTime RunDate { get; set; }

        public string Well { get; set; }

        public string SampleId { get; set; }

        public string SampleName { get; set; }

        public string Target { get; set; }

        public string Task { get; set; }

        public double? Ct { get; set; }

        public double? Quantity { get; set; }

        public double? Tm { get; set; }

        public string Call { get; set; }
    }

    /// <summary>
    /// The sample-result database: a SQLite file holding one table of results, created on the
    /// first open.
    /// </summary>
    public class DataAccessor
    {
        /// <summary>
        /// Fixed-width, zero-padded text, so SQL string comparison and ORDER BY RunDate follow time
        /// order. Fractional seconds are dropped, so two runs of one experiment within the same
        /// second share a RunDate.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private const string Columns = "ExperimentName, ExperimentFile, RunDate, Well, SampleId, SampleName, Target, Task, Ct, Quantity, Tm, Call";
        /// <summary>
        /// The most sample ids bound into one IN list; for example, 1200 ids run as batches of 500,
        /// 500 and 200.
        /// </summary>
        private const int BatchSize = 500;

        private readonly string _dbPath;
        private readonly string _password;

        /// <param name="password">Null for a plain file; the bundled SQLite build has no encryption, so a password fails on open.</param>
        public DataAccessor(string dbPath, string password)
        {
            _dbPath = dbPath;
            _password = password;
        }

        public void Insert(IEnumerable<SampleResultRow> rows)
        {
            // A null name skips the DELETE, so rows are only appended and the default date is
            // never used.
            Replace(null, default(DateTime), rows);
        }

        /// <summary>
        /// Removes the rows of the experiment run (name and run date) and inserts the new ones, in
        /// one transaction; a null experiment name removes nothing.
        /// </summary>
        public void Replace(string experimentName, DateTime runDate, IEnumerable<SampleResultRow> rows)
        {
            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                if (experimentName != null)
                {
                    // The date is formatted the same way as at insert, so runs that differ only in
                    // milliseconds match, and runs one second apart do not.
                    using (var command = SqliteDb.Command(connection, "DELETE FROM SampleResult WHERE ExperimentName = @p0 AND RunDate = @p1",
                        experimentName, runDate.ToString(DateFormat, CultureInfo.InvariantCulture)))
                    {
                        // Microsoft.Data.Sqlite requires a command on a connection with an active
                        // transaction to be given that transaction, or execution throws.
                        command.Transaction = transaction;
                        command.ExecuteNonQuery();
                    }
                }
                // One command per row inside the transaction. If any insert throws, Commit is
                // never reached, and disposing the transaction rolls back the delete and the
                // earlier inserts, so the old rows stay.
                foreach (var row in rows)
                {
                    using (var command = SqliteDb.Command(connection,
                        "INSERT INTO SampleResult (" + Columns + ") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
                        row.ExperimentName, row.ExperimentFile, row.RunDate.ToString(DateFormat, CultureInfo.InvariantCulture), row.Well,
                        row.SampleId, row.SampleName, row.Target, row.Task, row.Ct, row.Quantity, row.Tm, row.Call))
                    {
                        command.Transaction = transaction;
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// The rows that match every given filter (null skips one): the sample id and the target
        /// exactly, the sample name as a part, the run date within from..to (both days included).
        /// </summary>
        public List<SampleResultRow> Query(string sampleId, string sampleName, DateTime? from, DateTime? to, string target)
        {
            // Each filter has the form "@pN IS NULL OR ...", so a null parameter switches it off,
            // and Empty turns "" into null for the text filters. The "to" date is moved to the
            // start of the next day and compared with <, so any time on the "to" day keeps that
            // whole day. instr matches a case-sensitive part of the sample name.
            return Select(
                "(@p0 IS NULL OR SampleId = @p0) AND (@p1 IS NULL OR instr(SampleName, @p1) > 0) AND (@p2 IS NULL OR RunDate >= @p2) AND (@p3 IS NULL OR RunDate < @p3) AND (@p4 IS NULL OR Target = @p4)",
                Empty(sampleId), Empty(sampleName),
                from.HasValue ? from.Value.Date.ToString(DateFormat, CultureInfo.InvariantCulture) : null,
                to.HasValue ? to.Value.Date.AddDays(1).ToString(DateFormat, CultureInfo.InvariantCulture) : null,
                Empty(target));
        }

        /// <summary>The rows of every sample id in the list.</summary>
        public List<SampleResultRow> QueryBySampleIds(IEnumerable<string> sampleIds)
        {
            // Blank ids are dropped and duplicates removed before batching; an empty list runs no
            // query and gives an empty list.
            var ids = sampleIds.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
            var rows = new List<SampleResultRow>();
            for (int start = 0; start < ids.Count; start += BatchSize)
            {
                object[] part = ids.Skip(start).Take(BatchSize).Cast<object>().ToArray();
                // Placeholders restart at @p0 in each batch to match the positions in part, so ids
                // are bound and never written into the SQL text.
                string names = string.Join(", ", part.Select((x, i) => "@p" + i));
                // Each batch is sorted separately, so the combined list is ordered within a batch
                // but not across batches.
                rows.AddRange(Select("SampleId IN (" + names + ")", part));
            }
            return rows;
        }

        private List<SampleResultRow> Select(string where, params object[] values)
        {
            var rows = new List<SampleResultRow>();
            using (var connection = Open())
            using (var command = SqliteDb.Command(connection, "SELECT " + Columns + " FROM SampleResult WHERE " + where + " ORDER BY RunDate, ExperimentName, Well, Id", values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // RunDate is read as text and parsed with ParseExact, so one row whose RunDate
                    // is not in DateFormat makes the whole query throw.
                    rows.Add(new SampleResultRow
                    {
                        ExperimentName = Text(reader, 0),
                        ExperimentFile = Text(reader, 1),
                        RunDate = DateTime.ParseExact(reader.GetString(2), DateFormat, CultureInfo.InvariantCulture),
                        Well = Text(reader, 3),
                        SampleId = Text(reader, 4),
                        SampleName = Text(reader, 5),
                        Target = Text(reader, 6),
                        Task = Text(reader, 7),
                        Ct = Number(reader, 8),
                        Quantity = Number(reader, 9),
                        Tm = Number(reader, 10),
                        Call = Text(reader, 11)
                    });
                }
            }
            return rows;
        }

        private SqliteConnection Open()
        {
            // The connection is returned open and the caller disposes it. The CREATE statements
            // run on every open and do nothing once the table and index exist.
            var connection = SqliteDb.Open(_dbPath, _password);
            using (var command = SqliteDb.Command(connection,
                "CREATE TABLE IF NOT EXISTS SampleResult (Id INTEGER PRIMARY KEY AUTOINCREMENT, ExperimentName TEXT, ExperimentFile TEXT, RunDate TEXT NOT NULL, "
                + "Well TEXT, SampleId TEXT, SampleName TEXT, Target TEXT, Task TEXT, Ct REAL, Quantity REAL, Tm REAL, Call TEXT);"
                + "CREATE INDEX IF NOT EXISTS IX_SampleResult_SampleId ON SampleResult (SampleId);"))
            {
                command.ExecuteNonQuery();
            }
            return connection;
        }

        /// <summary>
        /// Maps "" to null so that an empty filter behaves like an absent one.
        /// </summary>
        private static string Empty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static string Text(SqliteDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? null : reader.GetString(i);
        }

        /// <summary>
        /// REAL columns come back as double; NULL becomes null, not 0, so the Mean of the summary
        /// export can skip it.
        /// </summary>
        private static double? Number(SqliteDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? (double?)null : reader.GetDouble(i);
        }
    }
}
