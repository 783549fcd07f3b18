using System;
using System.IO;
using PellaRa.BridaRa.Commons.Log;
using PellaRa.BridaRa.Services.Configs;
using PellaRa.BridaRa.Services.ConfigStorage;

namespace PellaRa.BridaRa.Services
{
    /// <summary>The program-wide state: logger, theme, settings and analysis flags.</summary>
    public static class AppHelper
    {
        static AppHelper()
        {
            Logger = LogManager.GetCurrentClassLogger();
            Config = new AppConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.conf"));
            UserConfig = new GenericUserConfig(GenericUserConfig.DefaultFile);
            ConfigFile = new ConfigFiles(Config.GetConfigDir());
        }

        public static ILogger Logger { get; set; }

        public static IThemeNamable CurrentTheme { get; set; }

        /// <summary>The medical edition (from app.conf "medical").</summary>
        public static bool IsMedical
        {
            get { return Config.Setting.IsMedical; }
        }

        /// <summary>Set when the program was started by a command file (*.fqx).</summary>
        public static bool IsStartupFromMetroUI { get; set; }

        /// <summary>Set when an analysis page has finished its analysis; cleared by a plate change.</summary>
        public static bool IsAnalysisFinsh { get; set; }

        /// <summary>Set when an analysis page has been entered once.</summary>
        public static bool IsFirstEnterAnalysis { get; set; }

        public static AppConfig Config { get; private set; }

        public static IUserConfig UserConfig { get; private set; }

        public static ConfigFiles ConfigFile { get; private set; }
    }

    /// <summary>A theme that tells its name.</summary>
    public interface IThemeNamable
    {
        string GetThemeName();
    }
}
