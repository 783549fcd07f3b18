using System;
using System.IO;
using PellaRa.BridaRa.Commons.Log;
using PellaRa.BridaRa.Services.ConfigStorage;
using Xunit;

namespace Program.Tests.Services
{
    public class SettingsTests
    {
        [Fact]
        public void ASettingWrittenIsReadBackByAFreshInstance()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".conf");
            try
            {
                new GenericUserConfig(file).Set("scan_method", "a=b");
                var config = new GenericUserConfig(file);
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
            Assert.Contains("[ERROR] " + typeof(SettingsTests).FullName + " System.InvalidOperationException: " + mark, log);
        }
    }
}
