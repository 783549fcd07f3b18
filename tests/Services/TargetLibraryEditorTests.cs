/*
 * Tests a target library editor backed by a JSON file named by a new Guid. Targets saved by one
 * editor are listed by a new editor on the same file, and target names must stay unique when
 * targets are added or renamed.
 */
using System;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using Xunit;

namespace Program.Tests.Services
{
    public class TargetLibraryEditorTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        public void Dispose()
        {
            File.Delete(_file);
        }

        private static Detector Target(string name)
        {
            var target = new Detector { Name = name };
            target.Assays.Add(new Assay { Name = name, TubeName = "1", Dye = new Dye("VIC", 2, false) });
            return target;
        }

        [Fact]
        public void ASavedTargetIsListedByANewEditor()
        {
            var editor = new TargetLibraryEditor(ExperimentType.RELATIVE, PlateType.Pt96, _file);
            editor.Add(Target("GAPDH"));
            editor.Save();

            var listed = new TargetLibraryEditor(ExperimentType.RELATIVE, PlateType.Pt96, _file).Targets.Single();
            Assert.Equal("GAPDH", listed.Name);
            // After reloading, the assay's ChannelIndex is expected to be 1, and each assay points
            // back to the same reloaded target object.
            Assert.Equal(1, listed.Assays.Single().ChannelIndex);
            Assert.Same(listed, listed.Assays[0].Detector);
        }

        [Fact]
        public void ATargetNameIsTakenOnlyOnce()
        {
            var editor = new TargetLibraryEditor(ExperimentType.STANDARD, PlateType.Pt96, _file);
            editor.Add(Target("A"));
            editor.Add(Target("B"));

            Assert.Throws<InvalidOperationException>(() => editor.Add(Target("A")));
            // Renaming B to the taken name A is refused. Renaming it to the free name C succeeds
            // and keeps B's place in the list.
            Assert.Throws<InvalidOperationException>(() => editor.Update("B", Target("A")));
            editor.Update("B", Target("C"));
            Assert.Equal(new[] { "A", "C" }, editor.Targets.Select(t => t.Name));
        }
    }
}
