/*
 * A modal dialog around a password input control. Its getters and setters pass straight through to
 * that control. ShowPasswordPrompt sets up the options, shows the dialog modally and hands back
 * the entered passwords only when OK passes validation.
 */
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using Views;

namespace ActionViews
{
    internal sealed partial class PasswordDialog : DialogWindowBase
    {
        public PasswordDialog()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // sizing is now content size
            this.SizeToContent = SizeToContent.WidthAndHeight;
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            // A failed validation keeps the dialog open.
            if (!PasswordInput.Validate())
            {
                return;
            }

            // close
            this.DialogResult = true;
        }

        public string GetPassword()
        {
            return PasswordInput.Password;
        }

        public string GetOldPassword()
        {
            return PasswordInput.OldPassword;
        }

        public bool GetShowOldPassword()
        {
            return PasswordInput.ShowOldPassword;
        }

        public void SetShowOldPassword(bool showOldPassword)
        {
            PasswordInput.ShowOldPassword = showOldPassword;
        }

        public bool GetShowConfirmationPassword()
        {
            return PasswordInput.ShowConfirmationPassword;
        }

        public void SetShowConfirmationPassword(bool showConfirmationPassword)
        {
            PasswordInput.ShowConfirmationPassword = showConfirmationPassword;
        }

        public bool GetIsOptional()
        {
            return PasswordInput.IsOptional;
        }

        public void SetIsOptional(bool isOptional)
        {
            PasswordInput.IsOptional = isOptional;
        }

        public Func<string, Window, bool> GetValidationCallback()
        {
            return PasswordInput.ValidationCallback;
        }

        public void SetValidationCallback(Func<string, Window, bool> validationCallback)
        {
            PasswordInput.ValidationCallback = validationCallback;
        }

        public static bool ShowPasswordPrompt(
            string title,
            out string newPassword,
            out string oldPassword,
            bool showOldPassword,
            bool showConfirmationPassword,
            bool isOptional,
            Func<string, Window, bool> validationCallback,
            Window owner
        )
        {
            // Owner is set before ShowDialog so the dialog is tied to the calling window.
            var dialog = new PasswordDialog { Owner = owner };
            dialog.SetShowOldPassword(showOldPassword);
            dialog.SetShowConfirmationPassword(showConfirmationPassword);
            dialog.SetIsOptional(isOptional);
            dialog.SetValidationCallback(validationCallback);

            // A null or empty title keeps the title the dialog already has.
            if (!string.IsNullOrEmpty(title))
            {
                dialog.Title = title;
            }

            // Both out values start empty, so a cancelled prompt gives "" rather than null.
            newPassword = string.Empty;
            oldPassword = string.Empty;

            var dialogResult = dialog.ShowDialog();
            // ShowDialog returns a nullable bool; false or null (window closed) both return false
            // with the empty outputs.
            if (WpfUtil.IsDialogResultTrue(dialogResult))
            {
                newPassword = dialog.GetPassword();
                oldPassword = dialog.GetOldPassword();
                return true;
            }
            return false;
        }
    }
}
