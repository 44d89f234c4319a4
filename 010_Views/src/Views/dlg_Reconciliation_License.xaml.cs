/*
 * A modal WPF dialog shows this machine's id so it can be copied, and lets the user choose a
 * license key file path that is written back and saved when the dialog closes.
 */
using System.Windows;

namespace Views
{
    internal sealed partial class LicenseDialog : DialogWindow
    {
        public LicenseDialog()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Keeps the window at its current size instead of resizing with its content.
            SizeToContent = SizeToContent.Manual;
            this.KeyTextBox.Text = LicenseService.GetMachineId();
            this.KeyEditor.SetFilePath(AppServices.GetSettings().LicenseKeyFilePath);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // OnClosing runs on every close, so the edited path is stored and saved even when OK
            // was not pressed.
            LicenseService.SetLicenseKeyFilePath(this.KeyEditor.GetFilePath());
            AppServices.GetSettingsStore().Save();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the displayed machine id rather than writing a file.
            ClipboardHelper.SetText(this.KeyTextBox.Text);
            MessageService.ShowInfo(ResourceStrings.Lookup(1419682535), null);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal dialog, which runs OnClosing.
            this.DialogResult = true;
        }

        public static void ShowModal(Window owner)
        {
            LicenseDialog dlg = new LicenseDialog();
            if (owner != null) dlg.Owner = owner;
            dlg.ShowDialog();
        }
    }
}
