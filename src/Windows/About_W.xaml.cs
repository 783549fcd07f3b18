/*
 * Fills the About box once, in the constructor: the title comes from the app configuration, the
 * version from the entry assembly's file version info, the algorithm version from
 * AlgorithmManager, and the channel count from the caller.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using PellaRa.BridaRa.Algorithms;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>The program's name and version, the algorithm version and the instrument's channel count.</summary>
    public partial class About_W : Window
    {
        public About_W(int validChannelCount)
        {
            InitializeComponent();
            // GetEntryAssembly can return null, for example when the code is hosted by another
            // process, so the executing assembly is used in that case.
            Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            FileVersionInfo version = FileVersionInfo.GetVersionInfo(program.Location);
            txtProductName.Text = AppHelper.Config.Setting.AppTitle;
            // ProductVersion is null when the file carries no version resource; the assembly
            // version is shown instead.
            txtVersion.Text = version.ProductVersion ?? program.GetName().Version.ToString();
            txtAlgVersion.Text = AlgorithmManager.GetAlgVersion();
            txtChannels.Text = validChannelCount.ToString();
        }
    }
}
