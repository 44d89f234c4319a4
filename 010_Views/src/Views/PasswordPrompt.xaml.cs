/*
 * A modal text-input dialog around an input box, where every getter and setter forwards directly
 * to that box. Prompt configures password visibility, description, mandatory flag and validator
 * through the setters before showing the dialog. It returns the entered text only on OK. OK closes
 * the dialog only after the input box's validation passes.
 */
namespace Views {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    
    internal sealed partial class PasswordPrompt : LocalizedWindow {
        public PasswordPrompt() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
        }
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            // Height follows the content while the width stays fixed.
            this.SizeToContent = System.Windows.SizeToContent.Height;
        }
        private void OnLoaded(object sender, System.EventArgs e) {
            // Buttons are localized only once the window has loaded, using an empty argument
            // array.
            this.LocalizeControls<System.Windows.Controls.Button>("Hez*B<H,K%W9", new string[0]);
        }
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e) {
            // When validation fails, the dialog stays open so the user can correct the input.
            if ((this.inputBox.Validate() == false)) {
                return;
            }
            this.DialogResult = new System.Nullable<bool>(true);
        }
        public string GetText() {
            return this.inputBox.GetText();
        }
        public bool GetPasswordVisible() {
            return this.inputBox.PasswordVisible;
        }
        public void SetPasswordVisible(bool visible) {
            this.inputBox.PasswordVisible = visible;
        }
        public string GetDescription() {
            return this.inputBox.GetDescription();
        }
        public void SetDescription(string description) {
            this.inputBox.SetDescription(description);
        }
        public bool GetMandatory() {
            return this.inputBox.IsMandatory();
        }
        public void SetMandatory(bool value) {
            this.inputBox.SetMandatory(value);
        }
        public System.Func<string, bool> GetValidator() {
            return this.inputBox.GetValidator();
        }
        public void SetValidator(System.Func<string, bool> value) {
            this.inputBox.SetValidator(value);
        }

        /// <summary>
        /// Launch window as a modal dialog with the given title and return inputed string or null,
        /// if user didn't clicked OK
        /// </summary>
        /// <param name="title">Title</param><param name="passwordVisible">password visible</param><param name="description">description</param><param name="mandatory">Mandatory field</param><param name="isValid">Valid function</param>
        public static string Prompt(string title, bool passwordVisible, string description, bool mandatory, System.Func<string, bool> isValid) {
            bool ok = true;
            Views.PasswordPrompt dialog = new Views.PasswordPrompt();
            dialog.SetPasswordVisible(passwordVisible);
            dialog.SetDescription(description);
            dialog.SetMandatory(mandatory);
            dialog.SetValidator(isValid);
            Views.PasswordPrompt window = dialog;
            // A null or empty title keeps the window's default title.
            if ((string.IsNullOrEmpty(title) == false)) {
                window.Title = title;
            }
            System.Nullable<bool> done = window.ShowDialog();
            // Only a true result returns the text, and a cancelled or closed dialog returns null.
            // This lets callers tell a cancel apart from an empty entry accepted when the field is
            // not mandatory.
            if (((done.GetValueOrDefault() == ok) 
                        && done.HasValue)) {
                return window.GetText();
            }
            return null;
        }
    }
}
