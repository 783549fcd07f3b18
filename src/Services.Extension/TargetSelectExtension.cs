/*
 * Exposes a target row's channel as an extension method.
 */
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.Services.Extension
{
    public static class TargetSelectExtension
    {
        /// <summary>The target's 1-based channel.</summary>
        public static int GetChannel(this TargetSelectViewModel target)
        {
            // Returns the row's Channel as stored, with no conversion.
            return target.Channel;
        }
    }
}
