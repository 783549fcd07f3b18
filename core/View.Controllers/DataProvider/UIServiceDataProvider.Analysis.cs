/*
 * Passes an experiment straight to the analysis service that ServiceHelper returns; nothing else
 * happens here.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.Controllers.DataProvider
{
    public static partial class UIServiceDataProvider
    {
        /// <summary>The experiment's analysis (ServiceHelper.GetAnalysisService().Analyze).</summary>
        public static void Analyze(Experiment experiment)
        {
            ServiceHelper.GetAnalysisService().Analyze(experiment);
        }
    }
}
