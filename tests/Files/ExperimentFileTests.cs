/*
 * Round-trip checks for experiment, Android, template, study and standard-curve files. Create
 * extends the shared test experiment with parts a save could lose: a sample with a named column, a
 * run record with a temperature, crosstalk and gain calibration, a NaN intensity and a standard
 * result. AssertEqual compares the JSON of both experiments. It also checks that a well's assay
 * task still refers to the detector's own assay object, which JSON equality cannot show.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PellaRa.BridaRa.Algorithms.Misc.PcrArchive;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Models.RealTimePCRModel;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Controllers.DataProvider;
using Program.Tests.Models;
using Xunit;

namespace Program.Tests.Files
{
    public class ExperimentFileTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ExperimentFileTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>ExperimentTests' experiment with samples, a run record, corrections, a gain and a missing value.</summary>
        private static Experiment Create()
        {
            var exp = ExperimentTests.Create();
            var sample = new Sample { SampleId = "S1" };
            sample.Set(KnownColumns.SampleName, "2024-01-02");
            exp.Sample_Collection.Add(sample);
            exp.RunInfo = new RunInfo { SerialNo = "SN1", StartTime = new DateTime(2024, 1, 2, 3, 4, 5), Program = exp.Run_Program.DeepClone() };
            exp.RunInfo.Temps.Add(new TempRecord { Seconds = 1, RealTemp = 950 });
            exp.Calibration.Crosstalk = new CrosstalkParameter { Coefficients = new[] { new[] { 1, 0.1 } } };
            exp.Calibration.Gain.Values = new[] { 3, 4 };
            // The NaN value must come back as NaN after a save and load; the JSON comparison
            // covers this.
            exp.Analysis.CtData.Intensities[0].Values = new[] { 1, double.NaN };
            exp.Analysis.Result.StandardResults.Add(new StandardCurveResult { DetectorName = "T1", AssayName = "T1", NumberOfValidStandard = 2 });
            return exp;
        }

        private static void AssertEqual(Experiment expected, Experiment actual)
        {
            Assert.Equal(JsonConvert.SerializeObject(expected), JsonConvert.SerializeObject(actual));
            // After loading, the well's assay task must share the detector's assay object rather
            // than hold a separate copy.
            Assert.Same(actual.Detector_Collection[0].Assays[0], actual.Plate.Wells[0].Tasks[0].AssayTasks[0].Assay);
        }

        [Fact]
        public void AnExperimentSavedAndReopenedIsEqual()
        {
            var exp = Create();
            string path = Path.Combine(dir, "a.pcr");
            // Saving also stores the path in the experiment's FileName, as the last assertion
            // checks.
            UIServiceDataProvider.SaveExperiment(exp, path);

            AssertEqual(exp, UIServiceDataProvider.OpenExperiment(path));
            // AutoLoad picks the reader from the file itself and must give the same experiment as
            // the explicit open.
            AssertEqual(exp, ExperimentFileHelper.AutoLoad(path));
            Assert.Equal(path, exp.FileName);
        }

        [Fact]
        public void AnAndroidFileHoldsTheWholeExperiment()
        {
            var exp = Create();
            string path = Path.Combine(dir, "a.abfq");
            ExperimentFileHelper.SaveAndroidExperiment(path, exp);

            AssertEqual(exp, UIServiceDataProvider.OpenAndroidExperiment(path).Convert());
            AssertEqual(exp, ExperimentFileHelper.AutoLoad(path));
            // The reader for the plain format refuses an Android file with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => UIServiceDataProvider.OpenExperiment(path));
        }

        [Fact]
        public void AFileOfAnotherKindIsRefused()
        {
            string path = Path.Combine(dir, "a.pcr");
            // A JSON array, an object of the wrong shape and text that is not JSON must each be
            // refused by both readers with InvalidDataException.
            foreach (var text in new[] { "[1]", "{\"Name\":1}", "not json" })
            {
                File.WriteAllText(path, text);
                Assert.Throws<InvalidDataException>(() => ExperimentFileHelper.AutoLoad(path));
                Assert.Throws<InvalidDataException>(() => UIServiceDataProvider.OpenAndroidExperiment(path));
            }
        }

        [Fact]
        public void ATemplateHoldsOnlyTheChosenContentsAndNoRun()
        {
            var exp = Create();
            string path = Path.Combine(dir, "t.abft");
            // Only gain settings are chosen. The loaded template records the chosen contents under
            // TemplateContentsKey, has no result and no per-assay Ct settings, and keeps the gain
            // values.
            ExperimentFileHelper.SaveTemplate(path, exp, ExperTemplateContents.IncludeGainSettings);

            var template = ExperimentFileHelper.AutoLoad(path);
            Assert.Equal("2", template.Experiment_Property.Properties.Get(ExperimentFileHelper.TemplateContentsKey));
            Assert.False(template.HasResult());
            Assert.Empty(template.Analysis.Setting.CtSetting.AssaySettings);
            Assert.Equal(new[] { 3, 4 }, template.Calibration.Gain.Values);
            // The source experiment is left as it was: it keeps its result and gets no contents
            // key.
            Assert.True(exp.HasResult());
            Assert.Null(exp.Experiment_Property.Properties.Get(ExperimentFileHelper.TemplateContentsKey));
        }

        [Fact]
        public void ADocumentSavedToAnAndroidTemplateKeepsTheAndroidFormat()
        {
            string path = Path.Combine(dir, "t.abft");
            // Save with an .abft path writes the Android format, which OpenAndroidExperiment can
            // then read.
            ExperimentFileHelper.Save(Create(), path);

            Assert.NotNull(UIServiceDataProvider.OpenAndroidExperiment(path).Experiment);
        }

        [Fact]
        public void ATemplateOfAnArchivedExperimentIsNotArchived()
        {
            var exp = Create();
            // Archiving marks exp itself, so the template saved afterwards must drop that mark.
            ExperimentArchiveService.Archive(exp, dir);
            string path = Path.Combine(dir, "t.pcr");
            ExperimentFileHelper.SaveTemplate(path, exp, ExperTemplateContents.All);

            Assert.False(ExperimentFileHelper.AutoLoad(path).IsArchivedExperiment());
        }

        [Fact]
        public void AStudyReopensWithItsExperiments()
        {
            var study = GeneStudyHelper.CreateStudy();
            // The second argument is the file name the study keeps for this experiment.
            study.Experiments.Add(new StudyExperiment(Create(), "a.pcr"));
            study.RqSetting = new RqAnalysisSetting { ReferenceSampleId = "S1" };
            string path = Path.Combine(dir, "s.pcrs");
            RecentOpenExperHelper.SaveStudy(study, path);

            var reopened = RecentOpenExperHelper.OpenStudy(path);
            // The reopened study must serialise the same as the saved one, and its experiment must
            // keep the shared assay references.
            Assert.Equal(JsonConvert.SerializeObject(study), JsonConvert.SerializeObject(reopened));
            AssertEqual(study.Experiments[0].Experiment, reopened.Experiments[0].Experiment);
        }

        [Fact]
        public void TheStandardCurveFileHoldsTheStandardWellsOfValidCurves()
        {
            var exp = Create();
            // Well 3 gets its own intensity values, and these are what the single curve read back
            // below must carry.
            exp.Analysis.CtData.Intensities.Add(new PellaRa.BridaRa.Models.Analysis.CtIntensity { ChannelIndex = 0, WellIndex = 3, Values = new double[] { 5, 6 } });
            // A T2 result with one valid standard is added. Only T1, which has two, comes back
            // from the file.
            exp.Analysis.Result.StandardResults.Add(new StandardCurveResult { DetectorName = "T2", NumberOfValidStandard = 1 });
            string path = Path.Combine(dir, "c.std");
            // GetFile picks a handler from the path; for this .std path it saves the standard
            // curves and loads them back as assays, each with its curves.
            ExperimentFileHelper.GetFile(path).Save(exp);

            var assay = ExperimentFileHelper.GetFile(path).Load().Single();
            Assert.Equal("T1", assay.DetectorName);
            var curve = assay.Curves.Single();
            Assert.Equal(100, curve.Concentration);
            Assert.Equal(new double[] { 5, 6 }, curve.Intensities);
        }
    }
}
