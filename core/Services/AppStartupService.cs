using System;
using System.IO;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    /// <summary>What the program does before its first window: the config folder and the user's dye table.</summary>
    public class AppStartupService
    {
        public void Startup(string themeName)
        {
            AppHelper.Logger.Info("Theme: {0}", themeName);
            Directory.CreateDirectory(AppHelper.Config.GetConfigDir());
            InstrumentAddress.SimulatorPortName = AppHelper.Config.GetSimulatorPortName();
            Instrument.SimCycler.Instance.TimeScale = AppHelper.Config.GetSimulatorTimeScale();
            var dyeFile = AppHelper.ConfigFile.GetDyeFile();
            if (!dyeFile.Exists())
            {
                return;
            }
            try
            {
                var dyes = dyeFile.Load().Model;
                if (dyes != null && dyes.Count > 0)
                {
                    DyeHelper.UsedDyes = dyes;
                }
            }
            catch (Exception ex)
            {
                // A damaged dye file leaves the default table in use; the program still starts.
                AppHelper.Logger.Error(ex);
            }
        }
    }
}
