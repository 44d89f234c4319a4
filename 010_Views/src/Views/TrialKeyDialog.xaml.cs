/*
 * Collects an email address, first name and last name for a trial key request. The submit button
 * is enabled only while all three trimmed fields are non-empty. On submit, the email is validated
 * first, and then the request is sent asynchronously under a wait cursor. On success an
 * information message is shown and the dialog closes. On failure an error message with the
 * exception's text is shown and the dialog stays open so the user can retry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph;
using Morph.HomeScreen;

namespace Views
{
    internal sealed partial class TrialKeyDialog
    {
        public TrialKeyDialog()
        {
            InitializeComponent();
            WpfHelpers.ReplaceTemplatesExcept<Button>(RootGrid, ResourceStrings.ResolveString(548643164), Array.Empty<string>());
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Setting sizing to manual after base initialization makes the window keep its set
            // size instead of fitting its content.
            SizeToContent = SizeToContent.Manual;
        }

        private void OnEmailChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButtonState();
        }

        private void OnFirstNameChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButtonState();
        }

        private void OnLastNameChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButtonState();
        }

        private void UpdateButtonState()
        {
            // Because the getters trim, fields that hold only spaces count as empty.
            SubmitButton.IsEnabled = !string.IsNullOrEmpty(GetEmail())
                                      && !string.IsNullOrEmpty(GetFirstName())
                                      && !string.IsNullOrEmpty(GetLastName());
        }

        private async void OnSubscribeClicked(object sender, RoutedEventArgs e)
        {
            // The dialog closes only when Subscribe reports success.
            if (await Subscribe())
                Close();
        }

        /// <summary>
        /// Try to subscribe to MorphServices for a TrialKey, return if host can continue
        /// </summary>
        private async Task<bool> Subscribe()
        {
            // An invalid email stops here with false and no request is sent. Validation feedback
            // goes to EmailValidationPanelField.
            var okToContinue = SubscribeDialog.ValidateEmail(GetEmail(), EmailValidationPanelField);
            if (okToContinue)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    await MorphServicesHelper.RequestTrialKey(GetEmail(), GetFirstName(), GetLastName());
                    // The cursor is reset on both the success path and the exception path, so it
                    // does not stay as a wait cursor.
                    Mouse.OverrideCursor = null;
                    MessageDialogs.ShowInformation(Morph.HomeScreen.FirstScreenControl.MsgTrialKeyRequested, this);
                    return true;
                }
                catch (Exception ex)
                {
                    Mouse.OverrideCursor = null;
                    // The exception message is appended after "; " to the fixed failure text.
                    MessageDialogs.ShowError(Morph.HomeScreen.FirstScreenControl.MsgTrialKeyRequestFailure + "; " + ex.Message, this);
                }
            }

            return false;
        }

        private string GetEmail()
        {
            return EmailTextBox.Text.Trim();
        }

        private void SetEmail(string text)
        {
            EmailTextBox.Text = text;
        }

        private string GetFirstName()
        {
            return FirstNameTextBox.Text.Trim();
        }

        private void SetFirstName(string text)
        {
            FirstNameTextBox.Text = text;
        }

        private string GetLastName()
        {
            return LastNameTextBox.Text.Trim();
        }

        private void SetLastName(string text)
        {
            LastNameTextBox.Text = text;
        }

        public static void ShowTrialKeyDialog()
        {
            var dialog = new TrialKeyDialog();
            // Blocks until the dialog closes, and the dialog result is ignored.
            dialog.ShowDialog();
        }
    }
}
