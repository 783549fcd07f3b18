using System;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Common
{
    public static class ThemeManager
    {
        /// <summary>The program's theme (only the default one ships).</summary>
        public static ThemeProvider Provider { get; } = new ThemeProvider("Default", "/View.UI;component/Themes/Default.xaml");
    }

    /// <summary>A theme: a named resource dictionary of the application-wide styles and brushes.</summary>
    public class ThemeProvider : IThemeNamable
    {
        private readonly string name;
        private readonly Uri source;

        public ThemeProvider(string name, string source)
        {
            this.name = name;
            this.source = new Uri(source, UriKind.Relative);
        }

        public string GetThemeName()
        {
            return name;
        }

        /// <summary>Merges the theme into the application's resources, once.</summary>
        public void ApplyApplicationThemes()
        {
            var merged = Application.Current.Resources.MergedDictionaries;
            if (!merged.Any(d => d.Source == source))
            {
                merged.Add(new ResourceDictionary { Source = source });
            }
        }
    }

    public static class ThemeHelper
    {
        public static bool IsTelmerex()
        {
            return ThemeManager.Provider.GetThemeName() == "Telmerex";
        }
    }
}
