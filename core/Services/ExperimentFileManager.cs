using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>An experiment, gene-study or template file of a folder, as the management windows list it.</summary>
    public class ExperimentFileEntry
    {
        public string FilePath { get; set; }

        /// <summary>The experiment's or study's name.</summary>
        public string Name { get; set; }

        /// <summary>Null for a gene study.</summary>
        public ExperimentType? ExperimentType { get; set; }

        public RunStatus RunState { get; set; }
        public DateTime Modified { get; set; }
    }

    /// <summary>
    /// The experiment and template files of a folder: experiments are the program's .pcr files
    /// that are no template, Android experiments and gene studies; templates are the .pcr files
    /// that carry TemplateContents and Android templates. Files that cannot be read are left out.
    /// </summary>
    public static class ExperimentFileManager
    {
        public static List<ExperimentFileEntry> List(string directory, bool templates)
        {
            var entries = new List<ExperimentFileEntry>();
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return entries;
            }
            foreach (string path in Directory.GetFiles(directory))
            {
                try
                {
                    var entry = Read(path, templates);
                    if (entry != null)
                    {
                        entry.FilePath = path;
                        entry.Modified = File.GetLastWriteTime(path);
                        entries.Add(entry);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException || ex is InvalidDataException)
                {
                    AppHelper.Logger.Error(ex);
                }
            }
            return entries.OrderByDescending(e => e.Modified).ToList();
        }

        private static ExperimentFileEntry Read(string path, bool templates)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == I18nHelper.GetMessage("StudyFileExt"))
            {
                return templates ? null : new ExperimentFileEntry { Name = RecentOpenExperHelper.OpenStudy(path).Name };
            }
            bool androidTemplate = ext == I18nHelper.GetMessage("PcrFileExt.AndroidTemplate");
            if (ext != ".pcr" && ext != I18nHelper.GetMessage("PcrFileExt.Android") && !androidTemplate)
            {
                return null;
            }
            var exp = ExperimentFileHelper.AutoLoad(path);
            bool isTemplate = androidTemplate || !string.IsNullOrEmpty(exp.Experiment_Property.Properties.Get(ExperimentFileHelper.TemplateContentsKey));
            if (isTemplate != templates)
            {
                return null;
            }
            return new ExperimentFileEntry { Name = exp.Experiment_Property.Name, ExperimentType = exp.Experiment_Property.ExperimentType, RunState = exp.RunState };
        }

        /// <summary>
        /// Renames the file, keeping its folder and extension; the new path. Throws
        /// ArgumentException for an empty or invalid name and IOException when the name is taken.
        /// </summary>
        public static string Rename(string path, string newName)
        {
            newName = (newName ?? "").Trim();
            if (newName.Length == 0 || newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException(I18nHelper.GetMessage("FileManagement.InvalidName"));
            }
            string target = Path.Combine(Path.GetDirectoryName(path), newName + Path.GetExtension(path));
            if (target == path)
            {
                return path;
            }
            if (File.Exists(target))
            {
                throw new IOException(I18nHelper.GetMessage("FileManagement.NameTakenA", Path.GetFileName(target)));
            }
            File.Move(path, target);
            return target;
        }
    }
}
