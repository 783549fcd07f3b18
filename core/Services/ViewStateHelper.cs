using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>The view choices an experiment keeps in its ViewState.</summary>
    public static class ViewStateHelper
    {
        private const string PlateSampleColumnName = "PlateSampleColumnName";

        /// <summary>The sample column the plate shows in its wells; null when none was chosen.</summary>
        public static string GetPlateSampleColumnName(ViewState viewState)
        {
            return viewState.Get(PlateSampleColumnName);
        }

        public static void SetPlateSampleColumnName(ViewState viewState, string columnName)
        {
            viewState.Set(PlateSampleColumnName, columnName);
        }
    }
}
