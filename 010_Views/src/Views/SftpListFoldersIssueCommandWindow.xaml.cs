/*
 * Property panel for an SFTP list-folders command that edits the remote folder path, through a
 * text selector with an async SFTP connection picker, and the set of folder columns to keep.
 * ShowProperties copies the command's values into the controls, GetPropertyChanges records each
 * difference as a named change with old and new values, and Apply writes the control values back
 * onto the command. SetDataConnector turns the selector's input mode on only when a connector is
 * given.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using System;
using System.Linq;
using C = Morph.CSContracts.Constants;

namespace Views
{
    internal sealed partial class SftpFolderPropertiesDialog : FileTransferPanelBase
    {
        public SftpFolderPropertiesDialog()
        {
            this.InitializeComponent();
            this._textFileSelector.HideListOption();
            this._textFileSelector.ShowAsyncInputPicker(Global.GetImageSource(
                C.ImageKeys.SftpConn), "SFTP Connections", this.BrowseTargetAsync);
        }

        public FileTransferCommandSftpListFolders GetCommand() { return (FileTransferCommandSftpListFolders)this.GetTransferCommand(); }

        #region  [ Methods ] 

        public override void ShowProperties()
        {
            this.SetTextFileOfConnection(this.GetCommand().RemoteFolderPath.Clone());
            this.SetTextRetainAs(this.GetCommand().Columns);
        }

        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // The path is compared with Equals, but the columns with SequenceEqual, so order
            // counts: [A, B] against [B, A] is recorded as a change.
            if (!this.GetTextFileOfConnection().Equals(this.GetCommand().RemoteFolderPath)) { changes.AddItem(this.GetCommand(), nameof(FileTransferCommandSftpListFolders.RemoteFolderPath), this.GetCommand().RemoteFolderPath, this.GetTextFileOfConnection()); }

            if (!this.GetCommand().Columns.SequenceEqual(this.GetTextRetainAs()))
            {
                changes.AddItem(this.GetCommand(), nameof(FileTransferCommandSftpListFolders.Columns), this.GetCommand().Columns, this.GetTextRetainAs());
            }
        }

        public override void Apply()
        {
            this.GetCommand().RemoteFolderPath = this.GetTextFileOfConnection();
            this.GetCommand().Columns = this.GetTextRetainAs();
        }

        public override void SetDataConnector(SshDataConnector  dataConnector)
        {
            base.SetDataConnector(dataConnector);
            // A null connector turns the selector's input mode off; any connector turns it on.
            this._textFileSelector.SetInputDateMode(dataConnector != null);
        }

        #endregion

        #region  [ Private methods ] 

        private TypifiedText GetTextFileOfConnection() { return this._textFileSelector.TypifiedText; }
        private void SetTextFileOfConnection(TypifiedText value) { this._textFileSelector.SetValueWithColumns(value, this.GetSourceDataset()); }
        /// <summary>
        /// Reads the chosen enum values from the selector into a FolderColumnCollection.
        /// </summary>
        private FolderColumnCollection GetTextRetainAs() { return this._retainAsSelector.LoadEnumCollection<FolderColumn, FolderColumnCollection>(); }
        private void SetTextRetainAs(FolderColumnCollection value) { this._retainAsSelector.AddUnselectedEnumValues<FolderColumn, FolderColumnCollection>(value, null); }


        #endregion
    }
}
