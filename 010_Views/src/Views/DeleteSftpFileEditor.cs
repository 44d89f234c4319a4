using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

namespace Views
{
    internal sealed partial class DeleteSftpFileEditor : FileTransferPanelBase
    {
        public DeleteSftpFileEditor()
        {
            InitializeComponent();
            // Only a single remote path is entered here, so the list option of the picker is
            // hidden.
            this.remotePathPicker.HideListOption();
            this.remotePathPicker.ShowAsyncInputPicker(Morph.Global.GetImageSource("Sftp"), "Sftp Directory", this.BrowseSourceAsync);
            // Passing null excludes no values, so every FileNotFoundOption is offered.
            this.notFoundSelector.SetEnumOptionsExcept<FileNotFoundOption>(null);
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public FileTransferCommandSftpDeleteFile GetCommand() => (FileTransferCommandSftpDeleteFile)GetTransferCommand();

        /// <summary>
        /// Shows the properties of the command to edit.
        /// </summary>
        public override void ShowProperties()
        {
            // The path is cloned so edits in the picker do not change the command until Apply
            // runs.
            SetFileLocationTextBox(this.GetCommand().RemoteFilePath.Clone());
            SetFileNotFoundOptions(this.GetCommand().FileNotFoundOption);
        }
        
        /// <summary>
        /// Collects all property changes of the command.
        /// </summary>
        /// <param name="propertyChanges">the list to add found changes</param>
        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Changes are recorded only for values that differ from the command, each with its old
            // and new value.
            if (!GetSelectedFile().Equals(this.GetCommand().RemoteFilePath))
            {
                propertyChanges.AddItem(this.GetCommand(), "RemoteFilePath", this.GetCommand().RemoteFilePath, GetSelectedFile());
            }

            if (this.GetFileNotFoundOption() != this.GetCommand().FileNotFoundOption)
            {
                propertyChanges.AddItem(this.GetCommand(), "FileNotFoundOption", this.GetCommand().FileNotFoundOption, GetFileNotFoundOption());
            }
        }

        /// <summary>
        /// Applies all changes to the command.
        /// </summary>
        public override void Apply()
        {
            // Apply writes the picker values straight to the command without comparing them first.
            this.GetCommand().RemoteFilePath = GetSelectedFile();
            this.GetCommand().FileNotFoundOption = this.GetFileNotFoundOption();
        }

        /// <summary>
        /// Sets the data connector to use.
        /// </summary>
        /// <param name="dataConnector">the data connector.</param>
        public override void SetDataConnector(SshDataConnector dataConnector)
        {
            base.SetDataConnector(dataConnector);
            // The input mode is switched on only when a connector is present.
            this.remotePathPicker.SetInputDateMode(dataConnector != null);
        }

        #region utility

        /// <summary>
        /// Gets the selected file.
        /// </summary>
        /// <returns></returns>
        private TypifiedText GetSelectedFile()
        {
            return this.remotePathPicker.TypifiedText;
        }

        /// <summary>
        /// Sets the location text to pick a file.
        /// </summary>
        /// <param name="value"></param>
        private void SetFileLocationTextBox(TypifiedText value)
        {
            this.remotePathPicker.SetValueWithColumns(value, GetSourceDataset());
        }

        /// <summary>
        /// Gets the file not found option.
        /// </summary>
        /// <returns>the option.</returns>
        private FileNotFoundOption GetFileNotFoundOption()
        {
            // The selected index is cast straight to the enum, so the selector's order must match
            // the enum's declared values.
            return (FileNotFoundOption)this.notFoundSelector.SelectedIndex;
        }

        /// <summary>
        /// Sets the not found option.
        /// </summary>
        /// <param name="option">the option to set.</param>
        private void SetFileNotFoundOptions(FileNotFoundOption option)
        {
            // This is the inverse of GetFileNotFoundOption and relies on the same index-to-value
            // mapping.
            this.notFoundSelector.SelectedIndex = (int)option;
        }
        #endregion
    }
}
