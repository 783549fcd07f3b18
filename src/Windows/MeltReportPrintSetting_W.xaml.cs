/*
 * Edits the melt report's title and printed parts by handing the title box and item panel to
 * ReportPrintSetting_W's shared Load and Save, under the settings prefix of DefaultMeltReportA4.
 */
using System.Windows;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>The title and the parts printed on the melt report (template DefaultMeltReportA4, see ReportTemplate).</summary>
    public partial class MeltReportPrintSetting_W : Window
    {
        private static readonly string Prefix = ReportTemplate.SettingPrefix(ReportType.DefaultMeltReportA4);

        public MeltReportPrintSetting_W()
        {
            InitializeComponent();
            ReportPrintSetting_W.Load(txtTitle, pnlItems, Prefix, ReportTemplate.Parts(ReportType.DefaultMeltReportA4));
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Save is called only on OK, so Cancel leaves the stored settings as they were.
            ReportPrintSetting_W.Save(txtTitle, pnlItems, Prefix);
            DialogResult = true;
        }
    }
}
