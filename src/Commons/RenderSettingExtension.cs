using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.UI.Commons
{
    public static class RenderSettingExtension
    {
        /// <summary>The assay's curve colour as a WPF colour.</summary>
        public static System.Windows.Media.Color GetBackColor(this RenderSetting setting)
        {
            return setting.BackColor.DrawingColor2MediaColor();
        }
    }
}
