using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using System.Threading;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using System;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Interaction logic for SftpDownloadEditor.xaml
    /// </summary>
    internal sealed partial class SftpDownloadEditor : CommandControl2
    {
        private SftpFilesBrowserClient sftpFilesBrowserClient;

        /// <summary>
        /// Initializes a new instance of the SftpDownloadEditor class.
        /// </summary>
        public SftpDownloadEditor()
        {
            InitializeComponent();

            RemotePathBox.SelectParameterLabel();
            RemotePathBox.SetAdornment(AppServices.GetImage(ResourceStrings.Lookup(1419665111)), ResourceStrings.Lookup(1419665126), expression =>
            {
                try
                {
                    if (sftpFilesBrowserClient != null)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        // The session lasts only while the browser dialog is open and is disposed
                        // when it returns; the token is None, so opening the session cannot be
                        // cancelled.
                        using (FileBrowserSession session = sftpFilesBrowserClient.OpenSession(CancellationToken.None))
                        {
                            var fileExplorer = new FileExplorer(sftpFilesBrowserClient, session, true, null);
                            // The wait cursor is cleared before the modal dialog so the user gets
                            // a normal cursor while browsing.
                            Mouse.OverrideCursor = null;
                            return FileBrowserDialog.ShowFileBrowser(fileExplorer,
                                expression,
                                null, null, null, false, true, false, string.Empty, null);
                        }
                    }
                    // With no connector selected there is no client, so the adornment returns null
                    // and nothing is chosen.
                    return null;
                }
                catch (Exception ex)
                {
                    // The cursor is reset here as well, because an exception may be thrown before
                    // the reset above is reached.
                    Mouse.OverrideCursor = null;
                    MessageService.ShowError("Error starting FileExplorer: " + ex.Message, null);
                    return null;
                }
            });
            FileExistsBox.LoadEnumItems<FileExistsAction>();
        }

        /// <summary>
        /// Gets the FileTranferCommandSftpDownload being edited
        /// </summary>
        /// <returns>FileTranferCommandSftpDownload Downloader, being edited</returns>
        public FileTransferCommandSftpDownload GetCommand()
        {
            return (FileTransferCommandSftpDownload) GetAction();
        }

        /// <summary>
        /// Shows the settings of the downloader being edited on the controls
        /// </summary>
        public override void LoadFromCommand() {
            // Copies are put on screen so edits in the controls do not change the command until
            // SaveToCommand assigns them back.
            _screenRemoteFilePath = GetCommand().RemoteFilePath.Clone();
            _screenLocalFolderPath = GetCommand().LocalFolderPath.Clone();
            _screenFileExistsAction = GetCommand().FileExistsAction;
        }

        /// <summary>
        /// This function will be thrown when anything in the properties is altered
        /// and the changed set of properties would be sent through the event handler
        /// ActionChangedHandler
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList delta) {
            // Each entry records the property name together with the command's value and the
            // on-screen value.
            if (!_screenRemoteFilePath.Equals(GetCommand().RemoteFilePath)) {
                delta.AddUpdatedItem(GetCommand(), Message.Transformations_Remote_File, GetCommand().RemoteFilePath, _screenRemoteFilePath);
            }

            if (!_screenLocalFolderPath.Equals(GetCommand().LocalFolderPath)) {
                delta.AddUpdatedItem(GetCommand(), Message.Transformations_Local_Folder, GetCommand().LocalFolderPath, _screenLocalFolderPath);
            }

            if (_screenFileExistsAction != GetCommand().FileExistsAction)
            {
                delta.AddUpdatedItem(GetCommand(), Message.Transformations_FileExistsAction, GetCommand().FileExistsAction, _screenFileExistsAction);
            }
        }
        
        /// <summary>
        /// This function is thrown to take the values from the input filds and 
        /// re-apply them to the downloader object being edited
        /// </summary>
        public override void SaveToCommand() {
            GetCommand().RemoteFilePath = _screenRemoteFilePath;
            GetCommand().LocalFolderPath = _screenLocalFolderPath;
            GetCommand().FileExistsAction = _screenFileExistsAction;
        }

        /// <summary>
        /// This validation checks that all the required fields have been 
        /// entered in before the value is returned to the user
        /// </summary>
        /// <returns>True if the required fields are not empty, false otherwise</returns>
        public override bool Validate() {
            if (!RemotePathBox.Validate(Message.Transformations_Remote_File, null))
                return false;

            if (!LocalFolderBox.Validate(Message.Transformations_Local_Folder, null))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Flip our "UI" between sensitive / insensitive
        /// </summary>
        /// <param name="dataConnector">selected query IDataConnector</param>
        public override void ChangeDatasourceOverride(SshDataConnector dataConnector) {
            // A null connector clears the browsing client and switches the remote path text box
            // state off; a selected connector builds an SSH client and switches it back on.
            if (dataConnector != null)
            {
                this.sftpFilesBrowserClient = FilesBrowserClientFactory.Build(FileTransferProtocol.SSH, dataConnector);
                RemotePathBox.SetTextBoxState(true);
            }
            else
            {
                this.sftpFilesBrowserClient = null;
                RemotePathBox.SetTextBoxState(false);
            }
        }

        private TypifiedText _screenRemoteFilePath
        {
            get { return RemotePathBox.TypifiedText; }
            set { RemotePathBox.TypifiedText = value; }
        }

        private TypifiedPath _screenLocalFolderPath
        {
            get { return LocalFolderBox.TypifiedPath; }
            set { LocalFolderBox.TypifiedPath = value; }
        }
        private FileExistsAction _screenFileExistsAction
        {
            // The radio list index is cast directly to FileExistsAction, relying on LoadEnumItems
            // having listed the items in enum order.
            get { return (FileExistsAction)FileExistsBox.SelectedIndex; }
            set { FileExistsBox.SelectedIndex = (int)value; }
        }
    }
}
