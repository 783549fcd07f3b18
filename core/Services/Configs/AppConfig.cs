using System;
using System.Collections.Generic;
using System.IO;
using PellaRa.BridaRa.Commons.Utility;

namespace PellaRa.BridaRa.Services.Configs
{
    /// <summary>
    /// The program's settings from app.conf beside the exe (key=value); a missing file or key
    /// gives the default.
    /// </summary>
    public class AppConfig
    {
        private readonly Dictionary<string, string> values;

        public AppConfig(string file)
        {
            values = KeyValueFile.Read(file);
            int channels;
            Setting = new AppSetting
            {
                AppTitle = Get("app_title", "Real-Time PCR"),
                IsMedical = Get("medical", "false") == "true",
                Channel = new ChannelSetting
                {
                    ValidChannelCount = int.TryParse(Get("valid_channel_count", null), out channels) ? channels : 6
                }
            };
        }

        public AppSetting Setting { get; private set; }

        /// <summary>The folder of instrument files (per serial number: basegain.ini, corrections) and the dye table.</summary>
        public string GetConfigDir()
        {
            return FromBase(Get("config_dir", "Config"));
        }

        /// <summary>The default file of the sample-result database.</summary>
        public string GetDataQueryFilePath()
        {
            return FromBase(Get("data_query_file", "DataQuery.db"));
        }

        public int GetValidChannelCount()
        {
            return Setting.Channel.ValidChannelCount;
        }

        /// <summary>The port name that reaches the simulated cycler (stubs/Instrument); empty: none.</summary>
        public string GetSimulatorPortName()
        {
            string value;
            return values.TryGetValue("simulator_port", out value) ? value : "SIM";
        }

        /// <summary>How many times faster than real time the simulated cycler runs.</summary>
        public double GetSimulatorTimeScale()
        {
            double scale;
            return double.TryParse(Get("simulator_time_scale", null), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out scale) ? scale : 60;
        }

        private string Get(string key, string fallback)
        {
            string value;
            return values.TryGetValue(key, out value) && value.Length > 0 ? value : fallback;
        }

        private static string FromBase(string path)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }
    }

    public class AppSetting
    {
        public string AppTitle { get; set; }

        public bool IsMedical { get; set; }

        public ChannelSetting Channel { get; set; }
    }

    public class ChannelSetting
    {
        /// <summary>The fluorescence channels the instrument has.</summary>
        public int ValidChannelCount { get; set; }
    }

    /// <summary>The current user's settings.</summary>
    public interface IUserConfig
    {
        /// <summary>The folder that archived experiments go to; empty until chosen.</summary>
        string ExperimentArchivedDirectory { get; set; }

        /// <summary>The scan method as ScanMethodHelper writes it ("scan_method").</summary>
        string ScanMethod { get; }

        /// <summary>The value of the key, or null.</summary>
        string GetValue(string key);
    }
}
