/*
 * Records audit entries in a SQLite table and reads them back by time range and user. Each public
 * Add method stamps the local time and the logged-in user's name, then inserts one row under a
 * shared lock. Query selects rows under the same lock. The first call to Open on an instance
 * creates the table and raises ManagerInitialized, so the first insert or query makes the schema.
 * Times are stored as invariant text in one fixed format, which lets SQL compare them as strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PellaRa.BridaRa.Services.OperationLogSystem
{
    public enum OperatorLogKind
    {
        CreateExperiment,
        SaveExperiment,
        ExportExperiment,
        System
    }

    public class OperatorLog
    {
        public DateTime Time { get; set; }

        public string UserName { get; set; }

        public OperatorLogKind Kind { get; set; }

        public string Text { get; set; }
    }

    /// <summary>
    /// The audit log: what was done, when and by which logged-in user, kept in a SQLite table.
    /// </summary>
    public class OperatorLogManager
    {
        /// <summary>
        /// Fields run from largest to smallest and are zero-padded, so text order equals time
        /// order. Query's range test and ORDER BY rely on this.
        /// </summary>
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// The singleton is built on the first access to Instance. The internal constructor allows
        /// a manager with another database path and user source.
        /// </summary>
        private static readonly Lazy<OperatorLogManager> _instance = new Lazy<OperatorLogManager>(
            () => new OperatorLogManager(AppDataPaths.Get("operator_log.db"), UserManager.Instance));

        private readonly string _dbPath;
        private readonly UserManager _users;
        /// <summary>
        /// Serializes every connection use and guards _initialized, so the table is created only
        /// once per instance.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Set only after CREATE TABLE succeeds, so if creation throws, the next Open tries again.
        /// </summary>
        private bool _initialized;

        internal OperatorLogManager(string dbPath, UserManager users)
        {
            _dbPath = dbPath;
            _users = users;
        }

        public static OperatorLogManager Instance
        {
            get { return _instance.Value; }
        }

        /// <summary>Raised once, when the log table is first opened.</summary>
        public event EventHandler ManagerInitialized;

        public void AddPrcCreateLog(string title)
        {
            Add(OperatorLogKind.CreateExperiment, title);
        }

        public void AddPrcSaveLog(string title)
        {
            Add(OperatorLogKind.SaveExperiment, title);
        }

        public void AddPrcExportLog(string title)
        {
            Add(OperatorLogKind.ExportExperiment, title);
        }

        public void AddSystemLog(string text)
        {
            Add(OperatorLogKind.System, text);
        }

        /// <summary>The entries from <paramref name="from"/> to <paramref name="to"/> (both included), of one user unless userName is null or empty, oldest first.</summary>
        public List<OperatorLog> Query(DateTime from, DateTime to, string userName)
        {
            var logs = new List<OperatorLog>();
            // An empty userName is passed as null, which makes "@p2 IS NULL" match every user.
            // Rows with the same Time come back by Id, which is insertion order.
            lock (_sync)
            {
                using (var connection = Open())
                using (var command = SqliteDb.Command(connection,
                    "SELECT Time, UserName, Kind, Text FROM OperatorLog WHERE Time >= @p0 AND Time <= @p1 AND (@p2 IS NULL OR UserName = @p2) ORDER BY Time, Id",
                    from.ToString(TimeFormat, CultureInfo.InvariantCulture), to.ToString(TimeFormat, CultureInfo.InvariantCulture),
                    string.IsNullOrEmpty(userName) ? null : userName))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Kind is cast from the stored integer without a range check.
                        logs.Add(new OperatorLog
                        {
                            Time = DateTime.ParseExact(reader.GetString(0), TimeFormat, CultureInfo.InvariantCulture),
                            UserName = reader.GetString(1),
                            Kind = (OperatorLogKind)reader.GetInt32(2),
                            Text = reader.GetString(3)
                        });
                    }
                }
            }
            return logs;
        }

        private void Add(OperatorLogKind kind, string text)
        {
            // With no logged-in user the name stored is "", and null text is stored as "", because
            // both columns are NOT NULL.
            AppUser user = _users.LoginUser;
            lock (_sync)
            {
                using (var connection = Open())
                using (var command = SqliteDb.Command(connection, "INSERT INTO OperatorLog (Time, UserName, Kind, Text) VALUES (@p0, @p1, @p2, @p3)",
                    DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture), user == null ? "" : user.UserName, (int)kind, text ?? ""))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        private Microsoft.Data.Sqlite.SqliteConnection Open()
        {
            var connection = SqliteDb.Open(_dbPath);
            if (!_initialized)
            {
                using (var command = SqliteDb.Command(connection,
                    "CREATE TABLE IF NOT EXISTS OperatorLog (Id INTEGER PRIMARY KEY AUTOINCREMENT, Time TEXT NOT NULL, UserName TEXT NOT NULL, Kind INTEGER NOT NULL, Text TEXT NOT NULL)"))
                {
                    command.ExecuteNonQuery();
                }
                _initialized = true;
                // The event fires inside the lock with the connection open. Because the lock is
                // reentrant and _initialized is already true, a handler on this thread may call
                // Add or Query without recreating the table.
                ManagerInitialized?.Invoke(this, EventArgs.Empty);
            }
            return connection;
        }
    }
}
