/*
 * Builds reports from the sample experiment and checks which sections appear, in what order, and
 * what rows and curves they hold. It also checks how settings stored per report type in a config
 * file change the title and switch sections off. xUnit creates a new instance for each test, so
 * each test gets its own config file named by a new Guid, and Dispose deletes it.
 */
using System;
using System.IO;
using System.Linq;
using PellaRa.BridaRa;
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

            // With no settings stored, each part the experiment has data for is expected, in this
            // order. Sections[2] is the result table, whose first cell in each row is the well
            // name. Sections[3] holds the amplification curve.
            Assert.Equal(new[] { "ExperimentInfo", "SampleInfo", "ResultTable", "AmpCurve", "Signature" }, report.Sections.Select(s => s.Part));
            Assert.Equal(new object[] { "A01", "A02", "A03", "A04" }, report.Sections[2].Rows.Select(r => r[0]));
            Assert.Equal(new double[] { 1, 2, 3 }, report.Sections[3].Curves.Single().X);
            Assert.False(string.IsNullOrEmpty(report.Title));
        }

        [Fact]
        public void PartsTheTemplateSwitchesOffAreLeftOutAndItsTitleIsUsed()
        {
            // Template settings are keyed as the report type's prefix, a dot, and then either
            // "title" or a part name; a part set to "false" is left out of the report.
            string prefix = ReportTemplate.SettingPrefix(ReportType.DefaultRelativeReportA4);
            config.Set(prefix + ".title", "Lab report");
            config.Set(prefix + ".SampleInfo", "false");
            config.Set(prefix + ".AmpCurve", "false");

            var report = ReportTemplate.Build(ExperimentTests.Create(), ReportType.DefaultRelativeReportA4, config);

            Assert.Equal("Lab report", report.Title);
            Assert.Equal(new[] { "ExperimentInfo", "ResultTable", "Signature" }, report.Sections.Select(s => s.Part));
        }

        [Fact]
        public void AnExperimentWithoutARuleOfItsOwnIsJudgedByTheDefaultRule()
        {
            // The judging rule is read from the shared AppHelper.UserConfig, not from the config
            // passed to Build. The old values are saved here and put back in finally, so later
            // tests don't inherit the Ct rule.
            var user = (GenericUserConfig)AppHelper.UserConfig;
            string judgement = user.GetValue("negative_judgement.judgement"), referenceCt = user.GetValue("negative_judgement.reference_ct");
            user.Set("negative_judgement.judgement", "Ct");
            user.Set("negative_judgement.reference_ct", "25");
            try
            {
                var report = ReportTemplate.Build(ExperimentTests.Create(), ReportType.BlankSheet, config);

                string positive = I18nHelper.GetMessage("AqResultConclusion.Positive"), negative = I18nHelper.GetMessage("AqResultConclusion.Negative");
                // With the Ct rule at reference 25, the four wells are expected to read positive,
                // positive, negative, positive in column 3 of the Conclusion section. The expected
                // texts come from I18nHelper, so the check holds in any language.
                Assert.Equal(new object[] { positive, positive, negative, positive }, report.Sections.Single(s => s.Part == "Conclusion").Rows.Select(r => r[3]));
            }
            finally
            {
                user.Set("negative_judgement.judgement", judgement);
                user.Set("negative_judgement.reference_ct", referenceCt);
            }
        }
    }
}
