/*
 * Modal password prompt whose fields and validation live in PasswordBox. The dialog only forwards
 * option flags, the validation callback and the results. ShowPasswordDialog configures a new
 * dialog, shows it modally over the owner, and hands back the new and old passwords when OK passes
 * validation.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace Views
{
    /// <summary>
    /// Interaction logic for PasswordDialog.xaml
    /// </summary>
    internal sealed partial class PasswordDialog : DialogWindowBase
    {
        public PasswordDialog()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Only the height follows the content; the width keeps the value the window already
            // has.
            SizeToContent = SizeToContent.Height;
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            // Applies the styles keyed "tutorial-password" to the window's buttons, then puts
            // focus back in the password box.
            this.ApplyStyles<Button>("tutorial-password");
            PasswordBox.SetIntitalFocus();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // A failed validation leaves the dialog open. Setting DialogResult to true closes it
            // and makes ShowDialog return true.
            if (!PasswordBox.Validate())
                return;
            DialogResult = true;
        }

        public string GetPassword() => PasswordBox.Password;

        public string GetOldPassword() => PasswordBox.OldPassword;

        public bool GetShowOldPassword() => PasswordBox.ShowOldPassword;

        public void SetShowOldPassword(bool value) => PasswordBox.ShowOldPassword = value;

        public bool GetShowConfirmationPassword() => PasswordBox.ShowConfirmationPassword;

        public void SetShowConfirmationPassword(bool value) => PasswordBox.ShowConfirmationPassword = value;

        public bool GetIsOptional() => PasswordBox.IsOptional;

        public void SetIsOptional(bool value) => PasswordBox.IsOptional = value;

        public System.Func<string, System.Windows.Window, bool> GetValidationCallback() => PasswordBox.ValidationCallback;

        public void SetValidationCallback(System.Func<string, System.Windows.Window, bool> value) => PasswordBox.ValidationCallback = value;

        public static bool ShowPasswordDialog(string prompt, out string newPassword, out string oldPassword, bool showOldPassword, bool showConfirmationPassword, bool isOptional, Func<string, Window, bool> validationCallback
            , Window owner)
        {
            var dialog = new PasswordDialog();
            dialog.SetShowOldPassword(showOldPassword);
            dialog.SetShowConfirmationPassword(showConfirmationPassword);
            dialog.SetIsOptional(isOptional);
            dialog.SetValidationCallback(validationCallback);
            dialog.Owner = owner;

            // A null or empty prompt keeps the window's existing title.
            if (!string.IsNullOrEmpty(prompt))
                dialog.Title = prompt;

            // Both out values are set to empty first, so a cancelled dialog still returns defined
            // strings.
            newPassword = string.Empty;
            oldPassword = string.Empty;

            // Closing the window without OK makes ShowDialog return false or null, and both lead
            // to the false result below.
            if (dialog.ShowDialog() == true)
            {
                newPassword = dialog.GetPassword();
                oldPassword = dialog.GetOldPassword();
                return true;
            }
            return false;
        }
    }
}
