/*
 * Modal dialog that asks for a single name, checks it with ActivationPage.ValidateEmail and sends
 * it through ActivationClient. It closes with a true result only when that request succeeds. The
 * OK button stays enabled only while the trimmed text is non-empty, and ShowConfirm wraps the
 * whole exchange in one call.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Interaction logic for NameDialog.xaml
    /// </summary>
    internal sealed partial class NameDialog : DialogWindowBase
    {
        public NameDialog()
        {
            InitializeComponent();
            WpfHelpers.ReplaceTemplatesExcept<Button>(rootGrid, StringTable.Lookup(1419669679), Array.Empty<string>());
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Switches off automatic sizing after initialization so the window keeps the size it
            // was given.
            this.SizeToContent = SizeToContent.Manual;
        }

        private void NameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.okButton.IsEnabled = !String.IsNullOrEmpty(GetName());
        }

        private async void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (await OnOkClicked())
            {
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Returns false and keeps the dialog open when validation or the request fails; the wait
        /// cursor is cleared on both the success and the error path.
        /// </summary>
        private async Task<bool> OnOkClicked()
        {
            if (!ActivationPage.ValidateEmail(GetName(), rules))
            {
                return false;
            }
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await ActivationClient.SendRequestAsync(GetName());
                Mouse.OverrideCursor = null;
                MessageService.ShowInfo(StringTable.Lookup(1419710795), null);
                return true;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                MessageService.ShowError(StringTable.Lookup(1419710734) + ex.Message, null);
                return false;
            }
        }

        private string GetName()
        {
            // Trimmed, so text made only of spaces counts as empty and keeps OK disabled.
            return nameBox.Text.Trim();
        }

        private void SetName(string name)
        {
            nameBox.Text = name;
        }

        public static bool ShowConfirm()
        {
            var dialog = new NameDialog();
            return dialog.ShowDialog() == true;
        }
    }
}
