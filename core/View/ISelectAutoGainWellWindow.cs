using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View
{
    /// <summary>
    /// The dialog that picks the well an auto-gain run sets its gain by (a window registered through
    /// ControlCreator). SelectedWellName is a well name, or the Setup.AutoGain.AutoSelectWell text for the
    /// brightest well of each channel.
    /// </summary>
    public interface ISelectAutoGainWellWindow
    {
        Experiment Exper { get; set; }
        string SelectedWellName { get; set; }
        bool? ShowDialog();
    }
}
