/*
 * Shows an SFTP upload command's settings in WPF controls and writes them back. The local file
 * path, remote folder path, file-exists option and temp-file check box are each read and written
 * through a private property over one child control. ShowProperties fills the controls from the
 * command, GetPropertyChanges lists the values that differ without touching the command, and Apply
 * copies all four back. Path fields resolve column names against the source dataset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Serilog;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.DataServices;

namespace Morph.Commands
{
    /// <summary>
    /// A control for the Upload File Sftp command
    /// </summary>
    internal partial class FileTransferCommandSftpUploadControl : FileTransferPanelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferCommandSftpUploadControl"/> class.
        /// </summary>
        public FileTransferCommandSftpUploadControl()
        {
            InitializeComponent();
            ctlRemoteFolderPath.HideListOption();
            // The remote folder picker runs BrowseTargetAsync asynchronously when clicked, and the
            // list option is hidden.
            ctlRemoteFolderPath.ShowAsyncInputPicker(Global.GetImageSource("Media/p.png"), "Click to open Windows File Browser", BrowseTargetAsync);
            // The FileExistsOption property casts SelectedIndex straight to the enum, so the
            // options must be listed in the enum's numeric order.
            rsFileExistsOption.SetEnumOptionsExcept<FileExistsOption>(null);
        }

        #region ICommandControl Members

        /// <summary>
        /// Gets the casted command.
        /// </summary>
        /// <value>The casted command.</value>
        public FileTransferCommandSftpUpload CastedCommand => (FileTransferCommandSftpUpload)GetTransferCommand();

        /// <summary>
        /// Sets the properties on the control.
        /// </summary>
        public override void ShowProperties()
        {
            // The controls get the results of Clone, not the command's own objects, and
            // GetPropertyChanges later compares them with Equals.
            LocalFilePath = CastedCommand.LocalFilePath.Clone();
            RemoteFolderPath = CastedCommand.RemoteFolderPath.Clone();
            FileExistsOption = CastedCommand.FileExistsOption;
            DontUseTempFiles = CastedCommand.DontUseTempFiles;
        }

        /// <summary>
        /// Get the property changes in this control. The command is NOT updated.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Each differing value is recorded with its old and new value under the property's
            // name, and unchanged values add nothing.
            if (!LocalFilePath.Equals(CastedCommand.LocalFilePath))
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.LocalFilePath), CastedCommand.LocalFilePath, LocalFilePath);
            }

            if (!RemoteFolderPath.Equals(CastedCommand.RemoteFolderPath))
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.RemoteFolderPath), CastedCommand.RemoteFolderPath, RemoteFolderPath);
            }

            if (FileExistsOption != CastedCommand.FileExistsOption)
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.FileExistsOption), CastedCommand.FileExistsOption, FileExistsOption);
            }

            if (DontUseTempFiles != CastedCommand.DontUseTempFiles)
            {
                propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.DontUseTempFiles), CastedCommand.DontUseTempFiles, DontUseTempFiles);
            }
        }

        /// <summary>
        /// Applies the property changes to the command.
        /// </summary>
        public override void Apply()
        {
            // All four values are written whether or not they changed.
            CastedCommand.LocalFilePath = LocalFilePath;
            CastedCommand.RemoteFolderPath = RemoteFolderPath;
            CastedCommand.FileExistsOption = FileExistsOption;
            CastedCommand.DontUseTempFiles = DontUseTempFiles;
        }

        /// <summary>
        /// Applies the datasource to the control
        /// </summary>
        /// <param name="dataConnector">The datasource to apply</param>
        public override void SetDataConnector(SshDataConnector dataConnector)
        {
            base.SetDataConnector(dataConnector);
            // A null connector switches the remote path control's input date mode off, and any
            // other connector switches it on.
            ctlRemoteFolderPath.SetInputDateMode(dataConnector != null);
        }

        #endregion

        #region properties

        private TypifiedPath LocalFilePath
        {
            get => ctlLocalFilePath.TypifiedPath;
            set => ctlLocalFilePath.SetTypifiedPathWithColumnNames(value, GetSourceDataset());
        }

        private TypifiedText RemoteFolderPath
        {
            get => ctlRemoteFolderPath.TypifiedText;
            set => ctlRemoteFolderPath.SetValueWithColumns(value, GetSourceDataset());
        }

        private FileExistsOption FileExistsOption
        {
            get => (FileExistsOption)rsFileExistsOption.SelectedIndex;
            set => rsFileExistsOption.SelectedIndex = (int)value;
        }

        private bool DontUseTempFiles
        {
            // Reading .Value throws if IsChecked is null, so this needs the check box never to be
            // indeterminate.
            get => chkDontUseTempFiles.IsChecked.Value;
            set => chkDontUseTempFiles.IsChecked = value;
        }

        #endregion
    }
}
