/*
 * Checks three things: that startup loads a customised dye table, that a config file keeps its
 * values across instances, and the format of the logger's error line. The class is in the DyeTable
 * collection, so xUnit doesn't run it in parallel with other tests of that collection, which share
 * the static DyeHelper.UsedDyes.
 */
using System;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Commons.Log;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.ConfigStorage;
using Xunit;

namespace Program.Tests.Services
{
    [Collection("DyeTable")]
    public class SettingsTests
    {
        [Fact]
        public void CustomisedDyesAreReadBackAtStart()
        {
            var dyeFile = AppHelper.ConfigFile.GetDyeFile();
            try
            {
                dyeFile.Save(new DyeCollection { new Dye("SYBR", 1, false) });
                // Clearing the list first means the assertion can only pass if startup reloads the
                // dyes from the file just saved.
                DyeHelper.UsedDyes = null;
                new AppStartupService().Startup("Default");
                Assert.Equal("SYBR", DyeHelper.UsedDyes.Single().Name);
            }
            finally
            {
                File.Delete(dyeFile.Path);
                // Deleting the file and clearing the static list again keeps the custom dye out of
                // later tests.
                DyeHelper.UsedDyes = null;
            }
        }

        [Fact]
        public void ASettingWrittenIsReadBackByAFreshInstance()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".conf");
            try
            {
                new GenericUserConfig(file).Set("scan_method", "a=b");
                var config = new GenericUserConfig(file);
                // ScanMethod returns the text stored under the scan_method key unchanged, and a
                // key never written reads as null.
                Assert.Equal("a=b", config.ScanMethod);
                Assert.Null(config.GetValue("missing"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TheLoggerWritesAnErrorLineWithTheException()
        {
            string mark = Guid.NewGuid().ToString();
            LogManager.GetCurrentClassLogger().Error(new InvalidOperationException(mark));
            string log = File.ReadAllText(LogManager.CurrentFile);
            // The expected line holds the level tag, the full name of the logging class, and the
            // exception's type and message.
            Assert.Contains("[ERROR] " + typeof(SettingsTests).FullName + " System.InvalidOperationException: " + mark, log);
        }
    }
}
