using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// Which curves a graph shows: those of the chosen target (all for no choice or "all
    /// targets"; by detector name for a target; the assay itself for an assay) in the chosen
    /// wells (all for a null list, none for an empty one).
    /// </summary>
    public static class FlrGraphFilterHelper
    {
        public static Func<FlrGraphModel, bool> getGraphFilter(TargetSelectItem item, IList<WellViewModel> wells)
        {
            return model => MatchesTarget(item, model.Assay) && InWells(model.WellInfo, wells);
        }

        /// <summary>
        /// As getGraphFilter, except that an imported standard (a well index from the experiment's
        /// well count on) shows when its index is in importedWellIndexes (all for a null list).
        /// </summary>
        public static Func<FlrGraphModel, bool> getGraphFilterForStdCurve(TargetSelectItem item, IList<WellViewModel> wells, IList<int> importedWellIndexes)
        {
            return model => MatchesTarget(item, model.Assay) && (IsImported(model.WellInfo)
                ? importedWellIndexes == null || importedWellIndexes.Contains(model.WellInfo.WellIndex)
                : InWells(model.WellInfo, wells));
        }

        private static bool MatchesTarget(TargetSelectItem item, Assay assay)
        {
            if (item == null || item.IsAll || (!item.IsAssay && !item.IsDetector))
            {
                return true;
            }
            if (assay == null)
            {
                return false;
            }
            return item.IsAssay ? assay == item.Assay || assay.AreEqual(item.Assay) : assay.Detector?.Name == item.Detector.Name;
        }

        private static bool InWells(WellViewModel well, IList<WellViewModel> wells)
        {
            return wells == null || (well != null && wells.Any(w => w.WellIndex == well.WellIndex));
        }

        private static bool IsImported(WellViewModel well)
        {
            var experiment = well?.ExperimentViewModel?.Experiment;
            return experiment != null && well.WellIndex >= experiment.GetWellCount();
        }
    }
}
