/*
 * Changes the password of AppUser. The new password must be non-empty and typed the same way
 * twice, and UserManager must accept the old one. Only then is success shown and the window closed
 * with a true result.
 */
using System.Windows;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Changes the password of a user (the logged-in one) after checking the old one.</summary>
    public partial class UserManager_Edit_W : Window
    {
        public UserManager_Edit_W()
        {
            InitializeComponent();
        }

        public AppUser AppUser { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // AppUser must be set before loading; without it the name stays empty and OK does
            // nothing.
            txtUserName.Text = AppUser == null ? "" : AppUser.UserName;
            pwdOld.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (AppUser == null)
            {
                return;
            }
            // The checks stop at the first failure, so the old password is tried only once the new
            // one is valid. After each warning the window stays open.
            if (pwdNew.Password.Length == 0)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("UserManager.PasswordEmpty"));
                return;
            }
            if (pwdNew.Password != pwdConfirm.Password)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("UserManager.PasswordsDiffer"));
                return;
            }
            if (!UserManager.Instance.ChangePassword(AppUser.UserName, pwdOld.Password, pwdNew.Password))
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("UserManager.OldPasswordWrong"));
                return;
            }
            MsgBoxHelper.MsgBox.ShowInformation(I18nHelper.GetMessage("UserManager.PasswordChanged"));
            DialogResult = true;
        }
    }
}
