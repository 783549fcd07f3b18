/*
 * Marks an experiment archived and writes it, serialized as JSON, to a timestamped .pcr file. The
 * public overload reads the folder from the user settings, and the internal overload does the
 * work. The archived flag lives in the experiment's own properties, so it is set before
 * serializing so that the copy carries it. If the write fails, the flag is put back as it was.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.Algorithms.Misc.PcrArchive
{
    /// <summary>
    /// Archives an experiment: marks it archived (read-only) and writes a copy, as experiment
    /// JSON, into the archive folder of the user settings.
    /// </summary>
    public static class ExperimentArchiveService
    {
        /// <summary>The path of the archived copy.</summary>
        public static string Archive(Experiment exp)
        {
            return Archive(exp, AppHelper.UserConfig.ExperimentArchivedDirectory);
        }

        /// <summary>
        /// Throws before touching the experiment when no folder is given, so a missing setting
        /// leaves the experiment unmarked.
        /// </summary>
        internal static string Archive(Experiment exp, string directory)
        {
            if (string.IsNullOrEmpty(directory))
            {
                throw new InvalidOperationException("No archive folder is set.");
            }
            Directory.CreateDirectory(directory);
            // The file name is the experiment name made file-safe, or "Experiment" when the name
            // is null, followed by "_", the local time to the second, and ".pcr".
            string path = Path.Combine(directory, FileHelper.AsFileName(exp.Experiment_Property.Name ?? "Experiment")
                + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pcr");
            var properties = exp.Experiment_Property.Properties;
            string old = properties.Get(Experiment.ArchivedPropertyKey);
            // The flag stays set on the live experiment after a successful write.
            properties.Set(Experiment.ArchivedPropertyKey, "true");
            try
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(exp));
            }
            catch
            {
                // Rolls back to the earlier state: the key is removed if it was absent, or its old
                // value is restored. The original exception is then rethrown.
                if (old == null)
                {
                    properties.Remove(Experiment.ArchivedPropertyKey);
                }
                else
                {
                    properties.Set(Experiment.ArchivedPropertyKey, old);
                }
                throw;
            }
            return path;
        }
    }
}
