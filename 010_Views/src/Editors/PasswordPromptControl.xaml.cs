/*
 * User control for entering a password, optionally checking a current password against a stored
 * hash and asking for the new password twice. Callers configure it through HasCurrentPassword,
 * SetConfirmationShown, RequireConfirmation, SetExpectedHash and SetValidator, then call Validate
 * before reading GetNewPassword. Several settings keep no field of their own but live in the
 * visibility of the XAML elements, so they read back whatever was last applied to those elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Interaction logic for PasswordPromptControl.xaml
    /// </summary>
    internal sealed partial class PasswordPromptControl : UserControl
    {
        public PasswordPromptControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Optional extra check on the new password, run as the last step of Validate; null means
        /// no extra check.
        /// </summary>
        private Func<string, bool> passwordValidationHandler;

        public Func<string, bool> GetValidator()
        {
            return this.passwordValidationHandler;
        }

        public void SetValidator(Func<string, bool> value)
        {
            this.passwordValidationHandler = value;
        }

        /// <summary>
        /// Backs RequireConfirmation, which only changes the prompt text; whether the confirm box
        /// is compared is decided by IsConfirmationShown.
        /// </summary>
        private bool includePattern;
        /// <summary>
        /// Holds the expected hash of the current password, not the password itself; empty or null
        /// means the current password box must be left blank.
        /// </summary>
        private string currentPassword;

        private void enterPasswordPasswordChanged(object sender, RoutedEventArgs e)
        {
            this.setConfirmVisibility();
        }

        private void confirmPasswordPasswordChanged(object sender, RoutedEventArgs e)
        {
            this.setConfirmVisibility();
        }

        private void setConfirmVisibility()
        {
            // The indicator is only updated while the confirm box is shown; it appears when both
            // boxes hold the same non-empty text.
            if (this.IsConfirmationShown())
            {
                WpfUtil.SetVisibility(
                    this.newPasswordBox.Password == this.confirmBox.Password &&
                    this.newPasswordBox.Password.Length > 0,
                    this.statusIndicator);
            }
        }

        public bool HasCurrentPassword
        {
            get
            {
                // The state lives in the label's Visibility, so the getter reports what the setter
                // last applied.
                return this.currentPasswordLabel.Visibility == Visibility.Visible;
            }

            set
            {
                WpfUtil.SetVisibility(
                    value,
                    this.currentPasswordLabel,
                    this.currentPasswordBox);

                this.setEnterPasswordLabelContent();
            }
        }

        public bool IsConfirmationShown()
        {
            // IsVisible, unlike Visibility, is also false while the control itself is not
            // displayed, so this reads false before the control is shown.
            return this.confirmLabel.IsVisible;
        }

        public void SetConfirmationShown(bool value)
        {
            WpfUtil.SetVisibility(
                value,
                this.confirmLabel,
                this.confirmBox);
        }

        public bool RequireConfirmation
        {
            get
            {
                return this.includePattern;
            }

            set
            {
                this.includePattern = value;
                this.setEnterPasswordLabelContent();
            }
        }

        public string GetNewPassword()
        {
            return this.newPasswordBox.Password;
        }

        public string GetExpectedHash()
        {
            return this.currentPassword;
        }

        public void SetExpectedHash(string value)
        {
            this.currentPassword = value;
        }

        private void setEnterPasswordLabelContent()
        {
            // The prompt text is rebuilt from both flags, so either setter can call this and the
            // result does not depend on the order they are set in.
            string s = this.HasCurrentPassword ?
                       ResourceKeys.PasswordCitePW :
                       ResourceKeys.PasswordCiteNoPW;

            if (this.RequireConfirmation)
            {
                s += ResourceKeys.PasswordAndPattern;
            }

            this.statusText.Text = s;
        }

        public bool Validate()
        {
            // Checks run in order: current password, then confirmation, then the validator; the
            // first failure focuses its box, shows a message and returns false.
            if (this.HasCurrentPassword)
            {
                bool isHashMatch = true;
                if (!string.IsNullOrEmpty(this.GetExpectedHash()))
                {
                    // The typed current password is hashed with StringUtil.GetPasswordHash and
                    // compared as a string with the stored hash.
                    isHashMatch = StringUtil.GetPasswordHash(this.currentPasswordBox.Password) == this.GetExpectedHash();
                }
                else
                {
                    isHashMatch = string.IsNullOrEmpty(this.currentPasswordBox.Password);
                }

                if (!isHashMatch)
                {
                    this.currentPasswordBox.Focus();
                    Morph.Wpf.Common.Utils.MessageBoxUtil.ErrorMessageBox(ResourceKeys.PasswordPasswordDoesNotMatchHash);
                    return false;
                }
            }

            if (this.IsConfirmationShown() &&
                this.newPasswordBox.Password != this.confirmBox.Password)
            {
                this.newPasswordBox.Focus();
                Morph.Wpf.Common.Utils.MessageBoxUtil.ErrorMessageBox(ResourceKeys.PasswordEqualPasswords);
                return false;
            }

            // With no validator set, passing the first two checks is enough.
            return this.GetValidator() == null ?
                   true :
                   this.GetValidator()(this.GetNewPassword());
        }
    }
}
