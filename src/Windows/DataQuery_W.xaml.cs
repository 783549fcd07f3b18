/*
 * Queries the sample-result database whose path is in the text box. Browse and Query are static so
 * that DataQueryBatch_W can use them with its own controls; each window supplies only the query to
 * run against a DataAccessor. Query checks that the file exists, runs the query, and shows the
 * rows and their count. Failures are reported in a message box rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.DataQuery;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Queries the sample-result database by sample, target and run days (empty filters are skipped).</summary>
    public partial class DataQuery_W : Window
    {
        public DataQuery_W()
        {
            InitializeComponent();
            txtDbPath.Text = AppHelper.Config.GetDataQueryFilePath();
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            Browse(txtDbPath);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Text filters are trimmed, and an unset date picker passes null.
            Query(txtDbPath, dgResults, txtCount, db => db.Query(txtSampleId.Text.Trim(), txtSampleName.Text.Trim(),
                dpFrom.SelectedDate, dpTo.SelectedDate, txtTarget.Text.Trim()));
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>Lets the user pick another database file into the box.</summary>
        internal static void Browse(TextBox dbPath)
        {
            // A null file name leaves the box unchanged.
            string file = FileDlgHelper.Open(I18nHelper.GetMessage("DataQueryFileFilter")).GetFilenames().FirstOrDefault();
            if (file != null)
            {
                dbPath.Text = file;
            }
        }

        /// <summary>Runs a query on the database named in the box and shows its rows and their count.</summary>
        internal static void Query(TextBox dbPath, DataGrid grid, TextBlock count, Func<DataAccessor, List<SampleResultRow>> query)
        {
            string file = dbPath.Text.Trim();
            // File.Exists is false for an empty path, so an empty box is reported here too, before
            // any DataAccessor is made.
            if (!File.Exists(file))
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("DataQuery.NoDatabaseA", file));
                return;
            }
            try
            {
                // A new DataAccessor on the file is made for each query and handed to the caller's
                // delegate.
                List<SampleResultRow> rows = query(new DataAccessor(file, null));
                grid.ItemsSource = rows;
                count.Text = I18nHelper.GetMessage("DataQuery.RowCountA", rows.Count);
            }
            catch (Exception ex)
            {
                // Any exception from opening or querying is logged and shown; the grid keeps its
                // previous rows.
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
    }
}
