/*
 * Opens SQLite connections through Microsoft.Data.Sqlite and builds parameterised commands for
 * them. The first Open calls Init. Init preloads the native e_sqlite3 library for the process's OS
 * and architecture, then sets the SQLitePCL provider. The lock and the ready flag make this happen
 * once per process, even when several threads open databases at the same time.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Data.Sqlite;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// Opens SQLite files. The native e_sqlite3 build for this process is loaded first from
    /// runtimes/&lt;rid&gt;/native beside the program (where the lib package puts it), so the
    /// provider's import of "e_sqlite3" by name finds the library already loaded.
    /// </summary>
    internal static class SqliteDb
    {
        private static readonly object Sync = new object();
        /// <summary>
        /// Set only after the provider is in place, and always under Sync.
        /// </summary>
        private static bool _ready;

        public static SqliteConnection Open(string path, string password = null)
        {
            Init();
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            // The folder is made so that opening a path in a new folder can create the database
            // file.
            Directory.CreateDirectory(dir);
            var builder = new SqliteConnectionStringBuilder { DataSource = path };
            if (!string.IsNullOrEmpty(password))
            {
                // A password is set only when one is given; null or empty opens the file without
                // one.
                builder.Password = password;
            }
            var connection = new SqliteConnection(builder.ToString());
            connection.Open();
            return connection;
        }

        public static SqliteCommand Command(SqliteConnection connection, string sql, params object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                // Values bind by position as @p0, @p1 … in order, so the SQL must use those names;
                // a null value is bound as DBNull, giving SQL NULL.
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        private static void Init()
        {
            lock (Sync)
            {
                if (_ready)
                {
                    return;
                }
                PreloadNative();
                SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
                _ready = true;
            }
        }

        private static void PreloadNative()
        {
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            // For example, X64 gives "x64" and the path runtimes/win-x64/native/e_sqlite3.dll on
            // Windows.
            string arch = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runtimes",
                (windows ? "win-" : "linux-") + arch, "native", windows ? "e_sqlite3.dll" : "libe_sqlite3.so");
            // When the file is not there, nothing is preloaded and the provider's own load by name
            // decides.
            if (!File.Exists(file))
            {
                return;
            }
            if (windows)
            {
                LoadLibrary(file);
            }
            else
            {
                dlopen(file, 0x102);
            }
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string path, int flags);
    }
}
