using System.Windows;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>The title and the parts printed on the melt report, kept as "report_print.MeltReport.*" (see ReportPrintSetting_W).</summary>
    public partial class MeltReportPrintSetting_W : Window
    {
        private const string Prefix = "report_print.MeltReport";
        private static readonly string[] Parts = { "ExperimentInfo", "SampleInfo", "MeltCurve", "DerivativeCurve", "MeltResult", "Signature" };

        public MeltReportPrintSetting_W()
        {
            InitializeComponent();
            ReportPrintSetting_W.Load(txtTitle, pnlItems, Prefix, Parts);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ReportPrintSetting_W.Save(txtTitle, pnlItems, Prefix);
            DialogResult = true;
        }
    }
}
