/*
 * Keeps the user's settings as a string dictionary read once from a key=value file and written
 * back in full on every Set. One lock covers reads and writes, so a Set's change and its file
 * write happen together. Edits that other processes make to the file afterwards are not seen, and
 * the next Set overwrites them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PellaRa.BridaRa.Commons.Utility;
using PellaRa.BridaRa.Services.Configs;

namespace PellaRa.BridaRa.Services.ConfigStorage
{
    /// <summary>
    /// User settings kept in a key=value file; every Set writes the file at once.
    /// </summary>
    public class GenericUserConfig : IUserConfig
    {
        private readonly object sync = new object();
        private readonly string file;
        private readonly Dictionary<string, string> values;

        public GenericUserConfig(string file)
        {
            this.file = file;
            values = KeyValueFile.Read(file);
        }

        /// <summary>%APPDATA%/PellaRa.BridaRa/user.conf.</summary>
        internal static string DefaultFile
        {
            get { return AppDataPaths.Get("user.conf"); }
        }

        public string ExperimentArchivedDirectory
        {
            get { return GetValue("experiment_archived_directory"); }
            set { Set("experiment_archived_directory", value); }
        }

        public string ScanMethod
        {
            get { return GetValue("scan_method"); }
        }

        public string GetValue(string key)
        {
            lock (sync)
            {
                string value;
                return values.TryGetValue(key, out value) ? value : null;
            }
        }

        public void Set(string key, string value)
        {
            lock (sync)
            {
                // Null is stored as an empty string, so after Set(key, null) GetValue returns ""
                // and not null; only a key that was never set gives null.
                values[key] = value ?? "";
                KeyValueFile.Write(file, values);
            }
        }
    }
}
