/*
 * A login panel shown on a JLayer. It fills the user-name list, logs in through UserManager on
 * Enter or the button, and hides itself on the layer under its own Name when the login succeeds. A
 * failed login keeps the panel up with an error message, an empty password box and the focus back
 * in that box.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Common;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>The login form on the main window's layer (named "Login"); a successful login hides it.</summary>
    public partial class UserLoginWindow_W : UserControl
    {
        /// <summary>
        /// The layer that hosts this panel; it is used only to hide the panel after a successful
        /// login.
        /// </summary>
        private readonly JLayer _layer;

        public UserLoginWindow_W(JLayer layer)
        {
            InitializeComponent();
            _layer = layer;
        }

        /// <summary>Reloads the user names and clears the password and the last error.</summary>
        public void InitDataSource()
        {
            // The typed name survives the reload of the list; with no name typed, the default
            // administrator name is filled in.
            string name = cmbUserName.Text;
            cmbUserName.ItemsSource = UserManager.Instance.GetUsers().Select(u => u.UserName).ToList();
            cmbUserName.Text = string.IsNullOrEmpty(name) ? UserManager.DefaultAdminName : name;
            pwdPassword.Clear();
            txtError.Text = "";
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // The focus is set later through the dispatcher, not inside the visibility change
                // itself.
                Dispatcher.BeginInvoke(new System.Action(() => pwdPassword.Focus()));
            }
        }

        private void pwdPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marked handled so that Enter does nothing further in this box after the attempt.
                e.Handled = true;
                TryLogin();
            }
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            TryLogin();
        }

        private void TryLogin()
        {
            if (!UserManager.Instance.Login(cmbUserName.Text, pwdPassword.Password))
            {
                txtError.Text = I18nHelper.GetMessage("UserLogin.Failed");
                pwdPassword.Clear();
                pwdPassword.Focus();
                return;
            }
            pwdPassword.Clear();
            txtError.Text = "";
            // The panel is hidden by its Name, which must match the name it was given on the
            // layer.
            _layer.Hide(Name);
        }
    }
}
