/*
 * Checks which sections ConsolidatedReportHelper offers for an experiment's consolidated report.
 * The builders make a 48-well experiment of a chosen type. They can add a quantification result,
 * made of one intensity row plus a standard result with a given count of valid standards, or a
 * melt result. Extra drops the five setup sections, so each test compares only the sections that
 * depend on samples, results and experiment type.
 */
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Models.Analysis;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.ConsolidatedReports;
using Xunit;
using T = PellaRa.BridaRa.View.UI.ConsolidatedReports.ConsolidatedReportItemType;

namespace Program.Tests.ConsolidatedReports
{
    public class ConsolidatedReportHelperTests
    {
        private static Experiment Create(ExperimentType type)
        {
            var exp = new Experiment { Plate = new Plate(PlateType.Pt48) };
            exp.Experiment_Property.ExperimentType = type;
            return exp;
        }

        private static Experiment WithQuanResult(Experiment exp, int validStandards)
        {
            // Well 0 on channel 0 gets one row of 40 values, and a standard result is added
            // alongside it; together these make the quantification result these tests rely on.
            exp.Analysis.CtData.Intensities.Add(new CtIntensity { WellIndex = 0, ChannelIndex = 0, Values = new double[40] });
            exp.Analysis.Result.StandardResults.Add(new StandardCurveResult { NumberOfValidStandard = validStandards });
            return exp;
        }

        private static Experiment WithMeltResult(Experiment exp)
        {
            exp.Analysis.Result.MeltResult.AssayResults.Add(new MeltAssayResult());
            return exp;
        }

        /// <summary>The sections offered after the five that every experiment gets.</summary>
        private static T[] Extra(Experiment exp)
        {
            var helper = new ConsolidatedReportHelper { ExperModel = new ExperimentViewModel(exp) };
            // Skip(5) depends on the five setup sections always coming first, in the order the
            // first test asserts.
            return helper.GetReportItems().Select(i => i.ItemType).Skip(5).ToArray();
        }

        [Fact]
        public void AnExperimentWithoutSamplesOrResultsIsOfferedTheSetupSectionsWithBaseInfoFixed()
        {
            var helper = new ConsolidatedReportHelper { ExperModel = new ExperimentViewModel(Create(ExperimentType.SNP)) };
            var items = helper.GetReportItems().ToList();

            // With no samples and no results, only base info, run program, detector and the two
            // plate sections are offered, in this order. All of them start selected, and base info
            // cannot be deselected.
            Assert.Equal(new[] { T.ExperimentBaseInfo, T.RunProgram, T.Detector, T.PlotPlate, T.TablePlate }, items.Select(i => i.ItemType).ToArray());
            Assert.True(items.All(i => i.IsSelected));
            Assert.False(items[0].IsSelectable);
        }

        [Fact]
        public void QuantificationSectionsFollowTheResultTheStandardsAndTheExperimentType()
        {
            // An SNP experiment with one valid standard and no samples gets the amplification and
            // quantification sections plus its SNP sections, with no sample or standard-curve
            // section.
            var snp = Extra(WithQuanResult(Create(ExperimentType.SNP), 1));
            Assert.Equal(new[] { T.AmpCurve, T.TableQuanResult, T.PlotSnpResult, T.TableSnpResult }, snp);

            // This relative experiment has one sample and two valid standards. It gets a Sample
            // section ahead of the curves and a StandardCurve section ahead of the relative-result
            // sections.
            var relative = Create(ExperimentType.RELATIVE);
            relative.Sample_Collection.Add(new Sample { SampleId = "S1" });
            Assert.Equal(new[] { T.Sample, T.AmpCurve, T.TableQuanResult, T.StandardCurve, T.PlotRelativeResult, T.TableRelativeResult },
                Extra(WithQuanResult(relative, 2)));
        }

        [Fact]
        public void MeltSectionsNeedAMeltResultAndHrmSectionsAnHrmExperiment()
        {
            // An HRM experiment with a melt result gets the three melt sections plus the aligned
            // and difference HRM sections. A standard experiment gets only the melt sections, and
            // an HRM experiment without a melt result gets nothing beyond the setup five.
            Assert.Equal(new[] { T.MeltingCurve, T.DerivativeMeltingCurve, T.MeltResult, T.HRMAlignedResult, T.HRMDifferenceResult },
                Extra(WithMeltResult(Create(ExperimentType.HRM))));
            Assert.Equal(new[] { T.MeltingCurve, T.DerivativeMeltingCurve, T.MeltResult }, Extra(WithMeltResult(Create(ExperimentType.STANDARD))));
            Assert.Empty(Extra(Create(ExperimentType.HRM)));
        }
    }
}
