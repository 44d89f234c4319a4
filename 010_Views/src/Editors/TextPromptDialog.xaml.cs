/*
 * Asks the user for a line or block of text in a modal dialog whose settings and result are kept
 * in the view model declared in XAML. The public accessors pass each setting straight to that view
 * model, and Prompt applies them before showing the window. OK closes the dialog only when the
 * view model's Validate succeeds, and Prompt returns the text from the view model on OK or null
 * otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Interaction logic for TextPromptDialog.xaml
    /// </summary>
    internal sealed partial class TextPromptDialog : DialogWindow
    {
        #region Construction

        public TextPromptDialog()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.HandleLoaded);
        }

        #endregion

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Only the height follows the content, so the width stays as set by the window.
            this.SizeToContent = SizeToContent.Height;
        }

        private void HandleLoaded(object sender, EventArgs e)
        {
            // The empty array is passed as the list of names for BindControl here;
            // SqlExpressionDialog passes its clear button's name in the same place.
            this.BindControl<Button>("DialogButtonStyle", new string[0]);
        }

        private void HandleOKClick(object sender, RoutedEventArgs e)
        {
            // A failed validation returns without touching DialogResult, so the window stays open
            // for correction.
            if (!this.viewModel.Validate())
                return;

            this.DialogResult = true;
        }

        #region Public accessors

        public string GetText()
        {
            return this.viewModel.GetNewPassword();
        }

        public bool GetIsMultiline()
        {
            return this.viewModel.HasCurrentPassword;
        }

        public void SetIsMultiline(bool isMultiline)
        {
            this.viewModel.HasCurrentPassword = isMultiline;
        }

        public string GetDefaultValue()
        {
            return this.viewModel.GetExpectedHash();
        }

        public void SetDefaultValue(string defaultValue)
        {
            this.viewModel.SetExpectedHash(defaultValue);
        }

        public bool GetIsRequired()
        {
            return this.viewModel.IsConfirmationShown();
        }

        public void SetIsRequired(bool isRequired)
        {
            this.viewModel.SetConfirmationShown(isRequired);
        }

        public Func<string, bool> GetValidator()
        {
            return this.viewModel.GetValidator();
        }

        public void SetValidator(Func<string, bool> validator)
        {
            this.viewModel.SetValidator(validator);
        }

        #endregion

        #region Public static methods

        public static string Prompt(string title, bool isMultiline, string defaultValue, bool isRequired, Func<string, bool> validator)
        {
            const bool dialogOK = true;

            TextPromptDialog dialog = new TextPromptDialog();
            dialog.SetIsMultiline(isMultiline);
            dialog.SetDefaultValue(defaultValue);
            dialog.SetIsRequired(isRequired);
            dialog.SetValidator(validator);

            // A null or empty title keeps whatever title the window already has.
            if (!string.IsNullOrEmpty(title))
                dialog.Title = title;

            // The dialog result is a nullable bool, so closing the window without OK returns null
            // just like a cancel.
            if (dialog.ShowDialog() == dialogOK)
                return dialog.GetText();
            else
                return null;
        }

        #endregion
    }
}
