/*
 * Checks PcrPageNavigator: the page groups it builds for each experiment type and for a gene
 * study, and how it finds the current group. The navigator learns which page is shown from a
 * delegate that returns that page's URI. Visible reduces a group to the short names of its visible
 * pages, so each expected string lists exactly those pages in order.
 */
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.Common;
using Xunit;

namespace Program.Tests.Documents
{
    public class PcrPageNavigatorTests
    {
        /// <summary>
        /// Each row gives the experiment type, the visible Analysis pages in order, and whether the
        /// Report group also shows a QC summary page; here only standard and relative experiments
        /// do.
        /// </summary>
        [Theory]
        [InlineData(ExperimentType.STANDARD, "AnalysisCtCurve_P AnalysisStandardCurve_P AnalysisMeltCurve_P", true)]
        [InlineData(ExperimentType.RELATIVE, "AnalysisCtCurve_P AnalysisRelative_P AnalysisMeltCurve_P", true)]
        [InlineData(ExperimentType.SNP, "AnalysisCtCurve_P AnalysisSnp_P AnalysisMeltCurve_P", false)]
        [InlineData(ExperimentType.HRM, "AnalysisCtCurve_P AnalysisHighMeltCurve_P", false)]
        public void AnExperimentHasTheSevenStepsWithTheResultPagesOfItsType(ExperimentType type, string analysisPages, bool qcSummary)
        {
            var groups = PcrPageNavigator.CreateExperimentPageGroups(type);

            Assert.Equal(new[] { "ProjectInfo", "Program", "Sample", "Plate", "ProgramRunning", "Analysis", "Report" }, groups.Select(g => g.GroupName));
            // Each of the first four groups holds a single page, bound through its DataContextKey
            // to the named view model.
            Assert.Equal(new[] { "BaseInfoViewModel", "RunMethodViewModel", "SampleInfoViewModel", "PlateSettingViewModel" },
                groups.Take(4).Select(g => g.Pages.Single().DataContextKey));
            Assert.Equal(analysisPages, Visible(groups[5]));
            Assert.Equal(qcSummary ? "Inspection_P QcSummaryReport_P" : "Inspection_P", Visible(groups[6]));
            // In every group exactly one page starts checked, and it is the first page; every page
            // also points back to the group that holds it.
            Assert.All(groups, g => Assert.Same(g.Pages.First(), g.Pages.Single(p => p.IsChecked)));
            Assert.All(groups, g => Assert.All(g.Pages, p => Assert.Same(g, p.OwnerPageGroup)));
        }

        [Fact]
        public void AStudyHasItsOneGroupOfSetupAndAnalysis()
        {
            var group = PcrPageNavigator.CreateStudyPageGroups().Single();

            Assert.Equal(UIConsts.GroupName_GeneStudySteup, group.GroupName);
            Assert.Equal(new[] { UIConsts.Uri_GeneStudy_SetupPage, "GeneStudyAnalysis_P.xaml" }, group.Pages.Select(p => p.PageUri));
            Assert.True(group.Pages[0].IsChecked);
            // Study pages carry no data-context key.
            Assert.All(group.Pages, p => Assert.Null(p.DataContextKey));
        }

        [Fact]
        public void TheCurrentGroupIsTheOneHoldingTheShownPage()
        {
            string shown = null;
            // The navigator asks the lambda for the shown page on each query, so assigning shown
            // below changes the answer with no other call.
            var navigator = new PcrPageNavigator(PcrPageNavigator.CreateExperimentPageGroups(ExperimentType.STANDARD), () => shown);
            var analysis = navigator.GetPageGroup(UIConsts.GroupName_Analysis);

            // With no page shown there is no current group, and the Analysis group is hidden.
            Assert.Null(navigator.GetCurrentPageGroupName());
            Assert.False(analysis.GroupVisibility);

            shown = UIConsts.Uri_Analysis_MeltCurvePage;
            Assert.Equal(UIConsts.GroupName_Analysis, navigator.GetCurrentPageGroupName());
            Assert.True(analysis.GroupVisibility);

            // A report URI with a dotted prefix still maps to the Report group. Analysis is hidden
            // again, so GroupVisibility follows the current group.
            shown = "ReportTemplates.Inspection_P.xaml";
            Assert.Equal(UIConsts.GroupName_Report, navigator.GetCurrentPageGroupName());
            Assert.False(analysis.GroupVisibility);
        }

        private static string Visible(PageGroup group)
        {
            // Example: "ReportTemplates.Inspection_P.xaml" loses ".xaml" and keeps the part after
            // the last dot, giving "Inspection_P".
            return string.Join(" ", group.Pages.Where(p => p.Visibility).Select(p => p.PageUri.Replace(".xaml", "").Split('.').Last()));
        }
    }
}
