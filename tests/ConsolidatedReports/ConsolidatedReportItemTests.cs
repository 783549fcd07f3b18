/*
 * Checks that a ConsolidatedReportItem built with false as its second argument ignores an attempt
 * to clear IsSelected, while one built with true accepts it.
 */
using PellaRa.BridaRa.View.UI.ConsolidatedReports;
using Xunit;

namespace Program.Tests.ConsolidatedReports
{
    public class ConsolidatedReportItemTests
    {
        [Fact]
        public void ANonSelectableItemKeepsItsSelection()
        {
            var baseInfo = new ConsolidatedReportItem(true, false) { ItemType = ConsolidatedReportItemType.ExperimentBaseInfo };
            baseInfo.IsSelected = false;
            Assert.True(baseInfo.IsSelected);

            var sample = new ConsolidatedReportItem(true, true);
            sample.IsSelected = false;
            Assert.False(sample.IsSelected);
        }
    }
}
