/*
 * Splits the pasted text into sample IDs and hands them to DataQuery_W's shared Query. That method
 * checks the database file, runs QueryBySampleIds, and shows the rows. Browsing also goes through
 * DataQuery_W's helper.
 */
using System;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Queries the sample-result database for a list of sample IDs (lines, commas or semicolons apart).</summary>
    public partial class DataQueryBatch_W : Window
    {
        public DataQueryBatch_W()
        {
            InitializeComponent();
            txtDbPath.Text = AppHelper.Config.GetDataQueryFilePath();
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            DataQuery_W.Browse(txtDbPath);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Splitting on CR and LF separately leaves empty entries at Windows line ends.
            // RemoveEmptyEntries drops those and the Where drops entries made only of spaces: "A1,
            // A2\r\n\r\nA3" gives A1, A2, A3. Repeated IDs are kept.
            var ids = txtSampleIds.Text.Split(new[] { '\r', '\n', ',', ';', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => id.Trim()).Where(id => id.Length > 0).ToList();
            DataQuery_W.Query(txtDbPath, dgResults, txtCount, db => db.QueryBySampleIds(ids));
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
