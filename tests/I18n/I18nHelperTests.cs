/*
 * Checks I18nHelper against the English text pack: a message fills in its arguments, and an
 * unknown key comes back as itself. An enum value takes its text from the pack, or its member name
 * when the pack has no entry.
 */
using System;
using PellaRa.BridaRa;
using PellaRa.BridaRa.View.UI.ConsolidatedReports;
using Xunit;

namespace Program.Tests.I18n
{
    public class I18nHelperTests
    {
        [Fact]
        public void AMessageTakesItsArgumentsAndAMissingKeyGivesTheKey()
        {
            Assert.Equal("Cannot add a.pcr: bad", I18nHelper.GetMessage("GeneStudySetupPage.AddExperimentFailedB", "a.pcr", "bad"));
            Assert.Equal("No.Such.Key", I18nHelper.GetMessage("No.Such.Key", 1));
            Assert.True(I18nHelper.IsEnglish());
        }

        [Fact]
        public void AnEnumTextComesFromThePackOrElseIsTheMemberName()
        {
            Assert.Equal("Amplification curve", ConsolidatedReportItemType.AmpCurve.GetEnumText());
            Assert.Equal("Monday", I18nHelper.GetEnumText(DayOfWeek.Monday));
        }
    }
}
