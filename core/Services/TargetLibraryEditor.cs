using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>
    /// The stored target library of one experiment type: targets (with their assays and dyes)
    /// that can be picked into an experiment. Kept as JSON in the AppData folder; Add, Update and
    /// Remove change the list, Save writes it.
    /// </summary>
    public class TargetLibraryEditor
    {
        private readonly string _file;
        private readonly List<Detector> _targets;

        public TargetLibraryEditor(ExperimentType experimentType, PlateType plateType)
            : this(experimentType, plateType, AppDataPaths.Get("target_library_" + (int)experimentType + ".json"))
        {
        }

        internal TargetLibraryEditor(ExperimentType experimentType, PlateType plateType, string file)
        {
            ExperimentType = experimentType;
            PlateType = plateType;
            _file = file;
            _targets = File.Exists(file) ? JsonConvert.DeserializeObject<List<Detector>>(File.ReadAllText(file)) ?? new List<Detector>() : new List<Detector>();
            foreach (var target in _targets)
            {
                foreach (var assay in target.Assays)
                {
                    assay.Detector = target;
                }
            }
        }

        public ExperimentType ExperimentType { get; private set; }

        public PlateType PlateType { get; private set; }

        public IReadOnlyList<Detector> Targets
        {
            get { return _targets; }
        }

        /// <summary>Adds a target; its name must be given and not yet in the library.</summary>
        public void Add(Detector target)
        {
            CheckName(target, null);
            _targets.Add(target);
        }

        /// <summary>Puts the target in the place of the one named oldName.</summary>
        public void Update(string oldName, Detector target)
        {
            int index = _targets.FindIndex(t => t.Name == oldName);
            if (index < 0)
            {
                throw new InvalidOperationException("No target named " + oldName + " in the library.");
            }
            CheckName(target, _targets[index]);
            _targets[index] = target;
        }

        public bool Remove(string name)
        {
            return _targets.RemoveAll(t => t.Name == name) > 0;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_file)));
            File.WriteAllText(_file, JsonConvert.SerializeObject(_targets, Formatting.Indented));
        }

        private void CheckName(Detector target, Detector replaced)
        {
            if (string.IsNullOrWhiteSpace(target.Name))
            {
                throw new InvalidOperationException(I18nHelper.GetMessage("SetupView.Message.DetecotrNameCannotBeEmpty"));
            }
            if (_targets.Any(t => t != replaced && t.Name == target.Name))
            {
                throw new InvalidOperationException(I18nHelper.GetMessage("SetupView.Message.DuplicatedDetectorName"));
            }
            foreach (var assay in target.Assays)
            {
                assay.Detector = target;
            }
        }
    }
}
