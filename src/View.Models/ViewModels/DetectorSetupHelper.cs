using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.Models.ViewModels
{
    /// <summary>
    /// Adds and removes the targets and assays of the target table. Each assay is a row of
    /// DetectorViewModels (which keeps the experiment's Detector_Collection in step); the rows of
    /// one target stay together, those of one tube too. A new assay takes the first dye whose
    /// channel its target does not use yet in that tube, leaving out the passive reference channel.
    /// New targets are named "Target n" with the lowest free n, new assays after their target,
    /// made unique with "_n"; new tubes hold one assay (two alleles for SNP).
    /// </summary>
    public class DetectorSetupHelper
    {
        public DetectorSetupHelper(DetectorViewModels detectorViewModels)
        {
            DetectorViewModels = detectorViewModels;
        }

        public DetectorViewModels DetectorViewModels { get; private set; }

        public ObservableCollection<DetectorDisplayViewModels> GetDataSource()
        {
            return DetectorViewModels;
        }

        /// <summary>A new target in tube 1: two assays (the alleles) for SNP, one otherwise.</summary>
        public List<DetectorDisplayViewModels> AddTarget(Experiment exp)
        {
            var detector = new Detector { Name = NewTargetName() };
            var tube = TubeName(1);
            int count = exp.Experiment_Property.ExperimentType == ExperimentType.SNP ? 2 : 1;
            var assays = Enumerable.Range(0, count).Select(i => NewAssay(exp, detector, tube)).Where(a => a != null).ToList();
            return Insert(exp, detector, assays, DetectorViewModels.Count);
        }

        /// <summary>A copy of a target (from the library) with its assays, dyes and tubes.</summary>
        public List<DetectorDisplayViewModels> AddTarget(Detector libraryDetector)
        {
            var detector = new Detector { Name = libraryDetector.Name, Remark = libraryDetector.Remark, TubeArrangement = libraryDetector.TubeArrangement };
            var assays = libraryDetector.Assays.Select(a => new Assay
            {
                Name = UniqueAssayName(a.Name),
                TubeName = a.TubeName ?? TubeName(1),
                Dye = a.Dye,
                RenderSetting = new RenderSetting { BackColor = a.RenderSetting.BackColor },
                Judgement = a.Judgement,
                ReferenceCt = a.ReferenceCt,
                ReferenceConcentration = a.ReferenceConcentration
            }).ToList();
            detector.Assays.AddRange(assays);
            return Insert(DetectorViewModels.Experiment, detector, assays, DetectorViewModels.Count);
        }

        /// <summary>Relative quantification and HRM: a new target of one assay, named alike; the list holds its row.</summary>
        public List<DetectorDisplayViewModels> AddRelativeOrHrmTarget(Experiment exp, List<DetectorDisplayViewModels> rows)
        {
            var detector = new Detector { Name = NewTargetName() };
            var assay = NewAssay(exp, detector, TubeName(1));
            return Insert(exp, detector, new List<Assay> { assay }, DetectorViewModels.Count);
        }

        /// <summary>
        /// Another assay for the row's target in the row's tube, after that tube's rows (at the
        /// end when afterTube is false); null without a row or a free channel.
        /// </summary>
        public DetectorDisplayViewModels AddAssay(Experiment exp, DetectorDisplayViewModels row, List<DetectorDisplayViewModels> rows, bool afterTube, bool isSnp)
        {
            if (row == null)
            {
                return null;
            }
            var assay = NewAssay(exp, row.Detector, row.TubeName);
            if (assay == null)
            {
                return null;
            }
            int index = afterTube ? DetectorViewModels.IndexOf(DetectorViewModels.Last(r => r.Detector == row.Detector && r.TubeName == row.TubeName)) + 1 : DetectorViewModels.Count;
            return Insert(exp, row.Detector, new List<Assay> { assay }, index)[0];
        }

        /// <summary>
        /// An assay of the row's target in the tube tubeName (a new tube), after the target's rows
        /// (at the end when afterTarget is false). For SNP alleleIdx (1 or 2) names the allele
        /// shown. Null without a row or a free channel.
        /// </summary>
        public DetectorDisplayViewModels addTubeAssay(Experiment exp, string tubeName, DetectorDisplayViewModels row, List<DetectorDisplayViewModels> rows, bool afterTarget, bool isSnp, int alleleIdx)
        {
            if (row == null)
            {
                return null;
            }
            var assay = NewAssay(exp, row.Detector, tubeName);
            if (assay == null)
            {
                return null;
            }
            int index = afterTarget ? DetectorViewModels.IndexOf(DetectorViewModels.Last(r => r.Detector == row.Detector)) + 1 : DetectorViewModels.Count;
            var added = Insert(exp, row.Detector, new List<Assay> { assay }, index)[0];
            if (isSnp && alleleIdx > 0)
            {
                added.AlleleDspName = I18nHelper.GetMessage("SetupView.Target.Allele" + alleleIdx);
            }
            return added;
        }

        /// <summary>Removes every row of the row's target (none left: nothing happens).</summary>
        public void DeleteTarget(DetectorDisplayViewModels row)
        {
            foreach (var r in DetectorViewModels.Where(r => r.Detector == row.Detector).ToList())
            {
                DetectorViewModels.Remove(r);
            }
        }

        /// <summary>Removes the row; a target left without rows leaves the experiment.</summary>
        public void DeleteAssay(DetectorDisplayViewModels row)
        {
            DetectorViewModels.Remove(row);
        }

        private List<DetectorDisplayViewModels> Insert(Experiment exp, Detector detector, List<Assay> assays, int index)
        {
            var detectorViewModel = DetectorViewModels.FirstOrDefault(r => r.Detector == detector)?.DetectorViewModel ?? new DetectorViewModel(detector, exp);
            var added = new List<DetectorDisplayViewModels>();
            foreach (var assay in assays)
            {
                var row = new DetectorDisplayViewModels(detectorViewModel, assay);
                DetectorViewModels.Insert(index + added.Count, row);
                added.Add(row);
            }
            return added;
        }

        /// <summary>An assay on the first free dye of the detector's tube, added to the detector; null when no dye is free.</summary>
        private Assay NewAssay(Experiment exp, Detector detector, string tubeName)
        {
            var used = detector.Assays.Where(a => a.TubeName == tubeName && a.Dye != null).Select(a => a.Dye.Channel).ToList();
            var reference = exp.Experiment_Property.PassiveReferenceDyeName;
            if (!string.IsNullOrEmpty(reference) && reference != "None")
            {
                used.Add(exp.Dye_Collection.GetChannelByDye(reference));
            }
            var dye = exp.Dye_Collection.OrderBy(d => d.Channel).FirstOrDefault(d => !d.IsEmpty && !used.Contains(d.Channel));
            if (dye == null)
            {
                return null;
            }
            var colors = ColorTables.DetectorColors;
            var assay = new Assay
            {
                Detector = detector,
                Name = UniqueAssayName(detector.Name, detector.Assays),
                TubeName = tubeName,
                Dye = dye,
                RenderSetting = new RenderSetting { BackColor = colors[(DetectorViewModels.Count + detector.Assays.Count) % colors.Length] }
            };
            detector.Assays.Add(assay);
            return assay;
        }

        private string NewTargetName()
        {
            var names = new HashSet<string>(DetectorViewModels.Select(r => r.TargetName));
            int n = 1;
            while (names.Contains(I18nHelper.GetMessage("SetupView.Target.DefaultNameA", n)))
            {
                n++;
            }
            return I18nHelper.GetMessage("SetupView.Target.DefaultNameA", n);
        }

        /// <summary>The name, or the name with "_2", "_3"... when a row (or one of the pending assays) has it.</summary>
        private string UniqueAssayName(string name, IEnumerable<Assay> pending = null)
        {
            var names = new HashSet<string>(DetectorViewModels.Select(r => r.AssayName).Concat((pending ?? new Assay[0]).Select(a => a.Name)));
            string unique = name;
            for (int n = 2; names.Contains(unique); n++)
            {
                unique = name + "_" + n;
            }
            return unique;
        }

        private static string TubeName(int n)
        {
            return I18nHelper.GetMessage("SetupView.Target.TubeName") + n;
        }
    }
}
