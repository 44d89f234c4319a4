/*
 * Shows an email's recipient, subject and message in editable fields, each with its own button,
 * for the user to act on by hand. The fields are filled either from a model or from a fixed
 * error-report template. Any text change re-evaluates all three buttons, and each button is
 * enabled only while its trimmed field is not blank. The recipient button opens an email to that
 * address, and the other two copy their text to the clipboard.
 */
namespace App
{
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.BridaRen.Model;
    using Morph.Ui.Cloud;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    internal sealed partial class EmailFallbackControl : UserControl
    {
        public EmailFallbackControl()
        {
            this.InitializeComponent();
            LayoutHelper.ApplyToChildren<ActionButton>(this.formGrid, "", Array.Empty<string>());
            // Sets the starting button states before any text change has occurred.
            this.UpdateLinkButtons();
        }

        public void SetFromModel(FallbackEmailModel fallbackEmailModel)
        {
            this.SetRecipient(fallbackEmailModel.RecipientEmail);
            this.SetSubject(fallbackEmailModel.Subject);
            this.SetMessage(fallbackEmailModel.TextMessage);
        }

        /// <summary>
        /// Fills a fixed recipient and subject, then a message made of the problem text followed by
        /// a description of the current system, so the report carries environment details.
        /// </summary>
        public void SetErrorMessage(string problem)
        {
            this.SetRecipient("problems@alrivo.com");
            this.SetSubject("Morph: Receiving error report");
            this.SetMessage("A problem occured in Morph with the cloud email.\r\n\r\nError details:\r\n\r\n" + problem + "\r\n\r\n" + RuntimeUtil.GetCurrentSystemDescription());
        }

        /// <summary>
        /// Re-checks all three buttons whichever field changed, since each button's state depends
        /// only on its own field.
        /// </summary>
        private void OnFieldTextChanged(object sender, TextChangedEventArgs e) =>
            this.UpdateLinkButtons();

        private void OnRecipientLinkClick(object sender, RoutedEventArgs e)
        {
            // Checked again at click time; whitespace-only text counts as empty.
            if (!string.IsNullOrWhiteSpace(this.GetRecipient()))
            {
                // Only the recipient opens an email; the subject and message buttons copy their
                // field's text.
                MiscTasksUc.GoToEmail(this.GetRecipient());
            }
        }

        private void OnSubjectLinkClick(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(this.GetSubject()))
            {
                Morph.Util.ClipboardHelper.Copy(this.GetSubject(), this);
            }
        }

        private void OnMessageLinkClick(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(this.GetMessage()))
            {
                Morph.Util.ClipboardHelper.Copy(this.GetMessage(), this);
            }
        }

        private void UpdateLinkButtons()
        {
            WpfUtil.EnableControls(!string.IsNullOrWhiteSpace(this.GetRecipient()), new UIElement[] { this.recipientLinkButton });
            WpfUtil.EnableControls(!string.IsNullOrWhiteSpace(this.GetSubject()), new UIElement[] { this.subjectLinkButton });
            WpfUtil.EnableControls(!string.IsNullOrWhiteSpace(this.GetMessage()), new UIElement[] { this.messageLinkButton });
        }

        /// <summary>
        /// Trimmed, so surrounding spaces never reach the email or the clipboard, and
        /// whitespace-only text reads as empty.
        /// </summary>
        private string GetRecipient() =>
            this.recipientField.Text.Trim();

        private void SetRecipient(string email)
        {
            this.recipientField.Text = email;
        }

        private string GetSubject() =>
            this.subjectField.Text.Trim();

        private void SetSubject(string subject)
        {
            this.subjectField.Text = subject;
        }

        private string GetMessage() =>
            this.messageBox.Text.Trim();

        private void SetMessage(string textMessage)
        {
            this.messageBox.Text = textMessage;
        }
    }
}
