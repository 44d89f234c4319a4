/*
 * Dialog that asks for a name and settings, then creates a data connector. OkButton_Click
 * validates the input and passes the new repository to AppActions.alg. It then clears
 * SharedDataConnectors and closes the dialog with a true result. PromptForConnectionName shows the
 * dialog modally and returns the entered name, or null when the dialog is cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Editors {
    /// <summary>
    /// Interaction logic for NewConnectorDialog.xaml
    /// </summary>

    internal sealed partial class NewConnectorDialog : DialogWindow {
        public NewConnectorDialog() {
            InitializeComponent();

            Loaded += this.NewConnectorDialog_Loaded;
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);

            // The height follows the content while the width keeps its set value.
            this.SizeToContent = SizeToContent.Height;
        }

        private void NewConnectorDialog_Loaded(object sender, EventArgs e) {
            // Runs on Loaded, once the XAML elements exist, rather than in the constructor.
            BindControl<Button>(ResourceStrings.ade(-272419773), new string[0]);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) {
            if (!this.ValidateInput()) {
                return;
            }

            // A failure while creating the connector shows an error and leaves the dialog open;
            // DialogResult is set only when every step succeeds.
            try {
                DataConnectorRepository l_connectors = new DataConnectorRepository();

                l_connectors.Create(this.GetConnectionName(), this.GetConnectionSettings());

                AppActions.alg(l_connectors);

                AppActions.iij().SharedDataConnectors.Clear();

                this.DialogResult = true;
            } catch (Exception l_e) {
                MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272394012) + l_e.Message);
            }
        }

        private bool ValidateInput() {
            // The trimmed name is checked, so a name of only spaces is rejected and focus moves to
            // the name box.
            if (string.IsNullOrEmpty(this.GetConnectionName())) {
                NameInput.Focus();

                MessageBoxUtil.ErrorMessageBox(ResourceStrings.ade(-272394052));

                return false;
            }

            if (!SettingsEditor.Validate()) {
                return false;
            }

            return true;
        }

        public string GetConnectionName() {
            return NameInput.GetTrimmedText();
        }

        public string GetConnectionSettings() {
            return SettingsEditor.GetNewPassword();
        }

        public static string PromptForConnectionName() {
            NewConnectorDialog l_dialog = new NewConnectorDialog();

            bool? l_result = l_dialog.ShowDialog();

            // ShowDialog returns null or false when the dialog is closed without OK, and both give
            // null here.
            if (l_result == true) {
                return l_dialog.GetConnectionName();
            }

            return null;
        }
    }
}
