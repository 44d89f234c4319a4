namespace Editors
{
    using System;
    using System.Windows;
    using Morph.CSContracts.Util;

    /// <summary>License key window.</summary>
    internal sealed partial class LicenseKeyWindow : DialogWindow
    {
        /// <summary>Initializes a new instance of the <see cref="LicenseKeyWindow"/> class.</summary>
        public LicenseKeyWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized" /> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized" /> is set to true internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs" /> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            // The base handler runs first so the dialog is fully initialized before its fields are
            // filled.
            base.OnInitialized(e);

            // Manual sizing keeps the width and height set for the dialog instead of resizing to
            // its content.
            this.SizeToContent = SizeToContent.Manual;
            this.LicenseKeyTextBox.Text = StartupService.GetLastKey();
            this.LicenseKeyField.SetText(AppActions.GetOptions().LicenseKeyFilePath);
        }

        /// <summary>Called when [closing].</summary>
        /// <param name="e">The <see cref="T:System.ComponentModel.CancelEventArgs" /> instance containing the event data.</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            // The key file path is stored on every close, trimmed, whether or not a key was
            // validated.
            StartupService.SetLicenseKeyFilePath(this.LicenseKeyField.GetTrimmedText());
        }

        /// <summary>
        /// Validates the license key.
        /// </summary>
        private void ValidateButton_Click(object sender, RoutedEventArgs e)
        {
            // The success message is shown only if LogOn returns without throwing.
            ConversionHelper.LogOn(this.LicenseKeyTextBox.Text);
            MessageBoxUtil.InformationMessageBox("Product key SUCCESSFULLY validated!", null);
        }

        /// <summary>Handles the Click event of the CloseButton control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Shows the license dialog.
        /// </summary>
        public static void ShowLicenseDialog()
        {
            var form = new LicenseKeyWindow { Icon = AppActions.GetMainIcon() };
            form.ShowDialog();
        }
    }
}
