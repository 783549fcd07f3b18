/*
 * Queries the operator log between two days for the user typed or picked, and lists time, user,
 * kind and text. The range starts one week back, and the user list comes from UserManager.
 */
using System;
using System.Linq;
using System.Windows;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.Services.OperationLogSystem;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Queries the operator log by days (both included) and, unless the user box is empty, by user.</summary>
    public partial class LogQuery_W : Window
    {
        public LogQuery_W()
        {
            InitializeComponent();
            dpFrom.SelectedDate = DateTime.Today.AddDays(-7);
            dpTo.SelectedDate = DateTime.Today;
            cmbUser.ItemsSource = UserManager.Instance.GetUsers().Select(u => u.UserName).ToList();
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // An empty From date means no lower bound.
            DateTime from = (dpFrom.SelectedDate ?? DateTime.MinValue).Date;
            // The end covers the whole To day: a To day D becomes D at 23:59:59.999.
            DateTime to = (dpTo.SelectedDate ?? DateTime.Today).Date.AddDays(1).AddMilliseconds(-1);
            try
            {
                dgLogs.ItemsSource = OperatorLogManager.Instance.Query(from, to, cmbUser.Text.Trim())
                    .Select(l => new { l.Time, l.UserName, Kind = l.Kind.GetEnumText(), l.Text })
                    .ToList();
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error(ex);
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }
    }
}
