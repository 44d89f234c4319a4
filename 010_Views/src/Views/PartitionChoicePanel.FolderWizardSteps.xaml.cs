/*
 * Maps the folder page's state onto its controls and keeps their visibility in step with the
 * chosen source. The properties read and write the radios, the connector combo box and the path
 * box. OnSourceChanged shows the connector controls only for the connector source, and
 * OnMarkChanged routes link errors through it so the error line's visibility follows its text.
 */
namespace Views
{
    using System;

    using Morph.CSContracts.Catalog;
    using Morph.Wpf.Common.Utils;

    internal sealed partial class FolderSourcePage
    {
        /// <summary>Returns the selected Source radio button</summary>
        private StaticFolderResultSource RadioResultSource
        {
            get
            {
                if (radioChosenAConnector.IsChecked.Value)
                {
                    return StaticFolderResultSource.Connector;
                }
                return StaticFolderResultSource.Server;
            }
            set
            {
                // Any value other than Connector checks the folder entry radio.
                if (value == StaticFolderResultSource.Connector)
                {
                    radioChosenAConnector.IsChecked = true;
                }
                else
                {
                    radioWillEnterFolderFile.IsChecked = true;
                }
            }
        }

        private string SelectedConnectorName
        {
            get
            {
                return this.comboPartitions.GetSelectedItem()?.Name;
            }
            set
            {
                // Setting a name reinitializes the combo box with that name as its selection, not
                // just a selected index.
                this.comboPartitions.Initialize(string.Empty, null, value, true, false);
            }
        }

        private string FolderPath
        {
            get
            {
                // Surrounding whitespace is dropped, so "  /data/in  " reads as "/data/in".
                return this.txtFolderPath.Text.Trim();
            }
            set
            {
                this.txtFolderPath.Text = value;
            }
        }

        private void OnSourceChanged()
        {
            WpfUtil.SetVisibility(this.RadioResultSource == StaticFolderResultSource.Connector, this.comboPartitions);
            // For the server source both the description and the error line are hidden whatever
            // they contain.
            if (this.RadioResultSource != StaticFolderResultSource.Connector)
            {
                WpfUtil.SetVisibility(false, this.Description, this.ServerLinkErrorLine);
            }
            else
            {
                this.UpdateDescription();
                // The error line shows only while it holds text, which OnMarkChanged sets or
                // clears.
                WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.ServerLinkErrorLine.Text), this.ServerLinkErrorLine);
            }
        }

        private void UpdateDescription()
        {
            var connector = this.comboPartitions.GetDataConnector();
            this.Description.Note = connector != null ? connector.Note : string.Empty;
            this.Description.SetLink(connector?.DocumentationLink);
            // The description is shown when either the note or the link is present, so a connector
            // with neither hides it.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.Description.Note) || !string.IsNullOrEmpty(this.Description.GetUrl()), this.Description);
        }

        private void OnMarkChanged(Exception ex)
        {
            // Receives the exception from ErrorOccurred or null from ErrorCleared, then re-runs
            // OnSourceChanged so visibility matches the new text.
            this.ServerLinkErrorLine.ShowError(ex, null, string.Empty);

            this.OnSourceChanged();
        }
    }
}
