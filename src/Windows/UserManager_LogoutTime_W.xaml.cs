/*
 * Shows the current logout time in minutes and, on OK, saves a new one through UserManager.
 */
using System.Windows;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Sets the idle minutes after which the user is logged out (0: never).</summary>
    public partial class UserManager_LogoutTime_W : Window
    {
        public UserManager_LogoutTime_W()
        {
            InitializeComponent();
            txtMinutes.Text = UserManager.Instance.LogoutTime().ToString();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            int minutes;
            // Only whole, non-negative minutes are accepted: "15" and "0" pass, while "-5", "1.5"
            // or empty text are refused and nothing is saved.
            if (!int.TryParse(txtMinutes.Text.Trim(), out minutes) || minutes < 0)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("UserManager.InvalidLogoutTime"));
                return;
            }
            UserManager.Instance.SetLogoutTime(minutes);
            DialogResult = true;
        }
    }
}
