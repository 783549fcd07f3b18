using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.Common
{
    public static class AppCommon
    {
        /// <summary>The plate new experiments get; the App sets it at start.</summary>
        public static PlateType PlateType { get; set; }

        public static PcrDocumentCollection PcrDocuments { get; } = new PcrDocumentCollection();
    }
}
