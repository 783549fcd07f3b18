using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Models.WellFactors;

namespace PellaRa.BridaRa.Services.ConfigStorage
{
    /// <summary>The config files that hold model types: an instrument's corrections, per serial number, and the dye table.</summary>
    public partial class ConfigFiles
    {
        public ConfigFile<CrosstalkParameter> GetCrosstalkFile(string serialNo)
        {
            return GetFile<CrosstalkParameter>(FileHelper.AsFileName(serialNo), CalibrationParameterHelper.CrosstalkFileName);
        }

        public ConfigFile<FlrProportionParameter> GetFlrProportionFile(string serialNo)
        {
            return GetFile<FlrProportionParameter>(FileHelper.AsFileName(serialNo), CalibrationParameterHelper.ProportionFileName);
        }

        /// <summary>The user's customised dye table, read at start into DyeHelper.UsedDyes.</summary>
        public ConfigFile<DyeCollection> GetDyeFile()
        {
            return GetFile<DyeCollection>("dyes.json");
        }
    }
}
