using System;
using System.IO;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.ConfigStorage;
using Program.Tests.Models;
using Xunit;

namespace Program.Tests.Services
{
    public class ReportTemplateTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".conf");
        private readonly GenericUserConfig config;

        public ReportTemplateTests()
        {
            config = new GenericUserConfig(file);
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void TheReportHoldsThePartsTheExperimentHasDataFor()
        {
            var report = ReportTemplate.Build(ExperimentTests.Create(), ReportType.BlankSheet, config);

            Assert.Equal(new[] { "ExperimentInfo", "SampleInfo", "ResultTable", "AmpCurve", "Signature" }, report.Sections.Select(s => s.Part));
            Assert.Equal(new object[] { "A01", "A02", "A03", "A04" }, report.Sections[2].Rows.Select(r => r[0]));
            Assert.Equal(new double[] { 1, 2, 3 }, report.Sections[3].Curves.Single().X);
            Assert.False(string.IsNullOrEmpty(report.Title));
        }

        [Fact]
        public void PartsTheTemplateSwitchesOffAreLeftOutAndItsTitleIsUsed()
        {
            string prefix = ReportTemplate.SettingPrefix(ReportType.DefaultRelativeReportA4);
            config.Set(prefix + ".title", "Lab report");
            config.Set(prefix + ".SampleInfo", "false");
            config.Set(prefix + ".AmpCurve", "false");

            var report = ReportTemplate.Build(ExperimentTests.Create(), ReportType.DefaultRelativeReportA4, config);

            Assert.Equal("Lab report", report.Title);
            Assert.Equal(new[] { "ExperimentInfo", "ResultTable", "Signature" }, report.Sections.Select(s => s.Part));
        }
    }
}
