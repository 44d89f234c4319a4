/*
 * Shows a modal dialog that collects a name and a path, checks them, and on Save creates a data
 * connector through a new DataConnectorRepository. It then stores the repository through
 * AppContext, clears the shared data connectors in the preferences and closes with a true result.
 * If creation fails, the error is shown and the dialog stays open. PromptForName shows the dialog
 * and returns the entered name only after a successful save, otherwise null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;

namespace Views
{
    /// <summary>
    /// Interaction logic for DataConnectorCreateEditCtr.xaml
    /// </summary>
    internal sealed partial class DataConnectorDialog : LocalizedWindow
    {
        public DataConnectorDialog()
        {
            InitializeComponent();
            // Button localization runs once the window has loaded, after InitializeComponent has
            // built the controls.
            this.Loaded += this.OnLoaded;
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Only the height follows the content, so the width stays as set.
            SizeToContent = SizeToContent.Height;
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            this.LocalizeControls<Button>("DataConnectorDialog", new string[0]);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Invalid input returns before any repository work, leaving the dialog open for
            // correction.
            if (!this.AreEnteredValuesValid())
            {
                return;
            }

            try
            {
                var repository = new DataConnectorRepository();
                repository.Create(this.GetName(), this.GetPath());
                AppContext.SaveDataConnectors(repository);
                AppContext.GetPreferences().SharedDataConnectors.Clear();
                // Setting DialogResult to true closes the modal window and makes ShowDialog in
                // PromptForName return true.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                DialogService.ShowError("Could not create the data connector. " + ex.Message, this);
            }
        }

        private bool AreEnteredValuesValid()
        {
            if (string.IsNullOrEmpty(this.GetName()))
            {
                this.NameBox.Focus();
                DialogService.ShowError("Please enter a name.", this);
                return false;
            }
            // A failed path check stops the save without a message from this method.
            if (!this.PathBox.ValidatePath())
            {
                return false;
            }
            return true;
        }

        public string GetName()
        {
            return this.NameBox.GetPathText();
        }

        public string GetPath()
        {
            return this.PathBox.GetPath();
        }

        public static string PromptForName()
        {
            var dialog = new DataConnectorDialog();
            // ShowDialog returns a nullable bool, so false and null both count as a cancel and
            // yield null.
            if (dialog.ShowDialog() == true)
            {
                return dialog.GetName();
            }
            return null;
        }
    }
}
