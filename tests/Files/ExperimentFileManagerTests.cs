/*
 * Checks ExperimentFileManager, which lists the experiment and template files of a folder and
 * renames files in place. Each test works in a fresh temporary directory; the constructor creates
 * it and Dispose deletes it with its contents.
 */
using System;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using Program.Tests.Models;
using Xunit;

namespace Program.Tests.Files
{
    public class ExperimentFileManagerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ExperimentFileManagerTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string PathOf(string name)
        {
            return Path.Combine(dir, name);
        }

        [Fact]
        public void ExperimentsAndTemplatesOfAFolderAreListedApart()
        {
            var exp = ExperimentTests.Create();
            ExperimentFileHelper.SaveExperiment(exp, PathOf("run.pcr"));
            ExperimentFileHelper.SaveAndroidExperiment(PathOf("phone.abfq"), exp);
            RecentOpenExperHelper.SaveStudy(new GeneStudyInfo { Name = "study" }, PathOf("genes.pcrs"));
            ExperimentFileHelper.SaveTemplate(PathOf("setup.pcr"), exp, ExperTemplateContents.All);
            ExperimentFileHelper.SaveTemplate(PathOf("phone.abft"), exp, ExperTemplateContents.All);
            // A broken .pcr file and a file with another extension sit alongside the others; both
            // must be left out of both lists.
            File.WriteAllText(PathOf("broken.pcr"), "{");
            File.WriteAllText(PathOf("notes.txt"), "x");

            var experiments = ExperimentFileManager.List(dir, false);
            var templates = ExperimentFileManager.List(dir, true);

            // Experiments, Android experiments and studies are listed together. A template saved
            // with the .pcr extension is listed only as a template, so the kind is read from the
            // file's contents and not from the extension alone.
            Assert.Equal(new[] { "genes.pcrs", "phone.abfq", "run.pcr" }, experiments.Select(e => Path.GetFileName(e.FilePath)).OrderBy(n => n));
            // A study has no experiment type, so this field stays null.
            Assert.Null(experiments.Single(e => e.FilePath.EndsWith(".pcrs")).ExperimentType);
            Assert.Equal(new[] { "phone.abft", "setup.pcr" }, templates.Select(e => Path.GetFileName(e.FilePath)).OrderBy(n => n));
        }

        [Fact]
        public void ARenameKeepsTheExtensionAndRefusesATakenOrInvalidName()
        {
            File.WriteAllText(PathOf("a.pcr"), "");
            File.WriteAllText(PathOf("b.pcr"), "");

            // Surrounding spaces are trimmed and the old extension is kept, so " c " renames a.pcr
            // to c.pcr and the new path is returned.
            Assert.Equal(PathOf("c.pcr"), ExperimentFileManager.Rename(PathOf("a.pcr"), " c "));
            Assert.True(File.Exists(PathOf("c.pcr")));
            // A name already taken throws IOException, and a name with a path separator throws
            // ArgumentException. After both failures c.pcr is still in place.
            Assert.Throws<IOException>(() => ExperimentFileManager.Rename(PathOf("c.pcr"), "b"));
            Assert.Throws<ArgumentException>(() => ExperimentFileManager.Rename(PathOf("c.pcr"), "x/y"));
            Assert.True(File.Exists(PathOf("c.pcr")));
        }
    }
}
