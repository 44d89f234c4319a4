/*
 * A subscription dialog that sends a trimmed email address to a mailing-list service. Typing
 * enables the Subscribe button only when the trimmed text is non-empty. Clicking it validates the
 * address, which shows or hides an inline message label. It then awaits the service call under a
 * wait cursor and reports success or failure in a message box. The window closes only after the
 * call succeeds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.HomeScreen
{
    /// <summary>
    /// Interaction logic for SubscribeDialog.xaml
    /// </summary>
    internal partial class SubscribeDialog : DialogWindowBase
    {
        public SubscribeDialog()
        {
            InitializeComponent();
            // Passes an empty exclusion list, so no Button under grid is skipped when
            // ButtonTemplateKey is applied.
            WpfHelpers.ReplaceTemplatesExcept<Button>(grid, "ButtonTemplateKey", Array.Empty<string>());
        }

        public static string MsgSubscriptionSucceeded { get; } = Localizer.Localize("Subscription succeeded.");
        public static string MsgSubscriptionFailure { get; } = Localizer.Localize("Subscription failure.");

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Turn off AutoSize
            SizeToContent = SizeToContent.Manual;
        }

        private void txtSubscriptionEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The getter trims, so text made only of spaces keeps the button disabled.
            btnSubscribe.IsEnabled = !string.IsNullOrEmpty(SubscriptionEmail);
        }

        private async void btnSubscribe_Click(object sender, RoutedEventArgs e)
        {
            // On failure the dialog stays open, so the user can correct the address and retry.
            if (await SubmitSubscriptionEmail())
            {
                Close();
            }
        }

        private async Task<bool> SubmitSubscriptionEmail()
        {
            if (ValidateEmail(SubscriptionEmail, lblSubscriptionEmailMessage))
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // ConfigureAwait(true) resumes on the UI thread, which the cursor reset and
                    // the message boxes that follow rely on.
                    await MorphServicesHelper.SubscribeMaillist(SubscriptionEmail).ConfigureAwait(true);
                    Mouse.OverrideCursor = null;
                    MessageDialogs.ShowInformation(MsgSubscriptionSucceeded, this);
                    return true;
                }
                catch (Exception ex)
                {
                    // The cursor is cleared before the error box, so the wait cursor does not stay
                    // over the modal message.
                    Mouse.OverrideCursor = null;
                    string message = MsgSubscriptionFailure + Environment.NewLine + ex.Message;
                    MessageDialogs.ShowError(message, this);
                }
            }

            return false;
        }

        private string SubscriptionEmail
        {
            get => txtSubscriptionEmail.Text.Trim();
            set => txtSubscriptionEmail.Text = value;
        }

        public static void ShowSubscribeDialog()
        {
            SubscribeDialog dlg = new();
            dlg.ShowDialog();
        }


        public static bool ValidateEmail(string email, StyledImageTile lbl)
        {
            bool isValidEmail = false;
            // With empty input (for example "   " trimmed to ""), validation is skipped and
            // isValidEmail stays false. The label is then shown with whatever text it already had.
            email = email.Trim();
            if (!string.IsNullOrEmpty(email))
            {
                isValidEmail = HelperUtil.IsValidEmail(email);
                if (!isValidEmail)
                {
                    lbl.Text = Localizer.Localize("This email is not in the correct format.");
                }
                else
                {
                    lbl.Text = string.Empty;
                }
            }

            // The label is visible exactly when the result is false, and hidden after a valid
            // address.
            WpfUtil.SetVisibility(!isValidEmail, lbl);

            if (!isValidEmail)
            {
                lbl.BringIntoView();
            }
            return isValidEmail;
        }
    }
}
