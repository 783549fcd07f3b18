/*
 * Manages users through UserManager.Instance. The grid lists all users, and selecting one copies
 * its name and type into the edit fields. Add, Update, Reset password and Delete act on whatever
 * name is in the name box, not on the selected row. Each action runs inside Do, which clears the
 * password box and reloads the grid on success, and shows argument or operation errors as
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>Lists the users; adds one, changes a user's type, resets a password, deletes a user.</summary>
    public partial class UserManager_W : Window
    {
        /// <summary>
        /// The types in the order the type list offers them.
        /// </summary>
        private static readonly int[] UserTypes = { AppUser.Administrator, AppUser.Engineer, AppUser.Operator };

        public UserManager_W()
        {
            InitializeComponent();
            cmbUserType.ItemsSource = UserTypes.Select(t => new KeyValuePair<int, string>(t, TypeText(t))).ToList();
            // New entries start as Operator.
            cmbUserType.SelectedValue = AppUser.Operator;
            Reload();
        }

        /// <summary>The text of a user type, also for other windows.</summary>
        internal static string TypeText(int userType)
        {
            // The message key ends in the type number, so type 2 reads "AppUser.UserType.2".
            return I18nHelper.GetMessage("AppUser.UserType." + userType);
        }

        private void Reload()
        {
            dgUsers.ItemsSource = UserManager.Instance.GetUsers()
                .Select(u => new UserRow { UserName = u.UserName, UserType = u.UserType, TypeText = TypeText(u.UserType) }).ToList();
        }

        private void dgUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var user = dgUsers.SelectedItem as UserRow;
            // Clearing the selection leaves the name and type fields as they were.
            if (user != null)
            {
                txtUserName.Text = user.UserName;
                cmbUserType.SelectedValue = user.UserType;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (pwdPassword.Password.Length == 0)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("UserManager.PasswordEmpty"));
                return;
            }
            Do(() => UserManager.Instance.AddUser(txtUserName.Text, pwdPassword.Password, (int)cmbUserType.SelectedValue));
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // No password is passed here (null); a new password is passed only by Reset password.
            Do(() => UserManager.Instance.UpdateUser(txtUserName.Text, (int)cmbUserType.SelectedValue, null));
        }

        private void btnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            if (pwdPassword.Password.Length == 0)
            {
                MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("UserManager.PasswordEmpty"));
                return;
            }
            // The name is matched after trimming and ignoring case, so a reset keeps an existing
            // user's stored type rather than the one shown in the combo. An unknown name falls
            // back to the combo's type.
            var user = UserManager.Instance.GetUsers().FirstOrDefault(u => string.Equals(u.UserName, txtUserName.Text.Trim(), StringComparison.OrdinalIgnoreCase));
            Do(() => UserManager.Instance.UpdateUser(txtUserName.Text, user?.UserType ?? (int)cmbUserType.SelectedValue, pwdPassword.Password));
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MsgBoxHelper.MsgBox.ShowYesNo(I18nHelper.GetMessage("SureToDelete")) == MsgBoxResult.Yes)
            {
                Do(() => UserManager.Instance.RemoveUser(txtUserName.Text));
            }
        }

        /// <summary>Runs a change; its error is shown, and the list, name and password are reset after it.</summary>
        private void Do(Action change)
        {
            try
            {
                change();
                pwdPassword.Clear();
                // Only a successful change clears the password and reloads; after an error, the
                // fields keep what was typed.
                Reload();
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException)
            {
                // Exceptions of other types are not caught here and pass on to the caller.
                MsgBoxHelper.MsgBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// A flat copy of one user for the grid, with the type's text ready to display.
        /// </summary>
        internal class UserRow
        {
            public string UserName { get; set; }

            public int UserType { get; set; }

            public string TypeText { get; set; }
        }
    }
}
