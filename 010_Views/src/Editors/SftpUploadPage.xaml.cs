/*
 * Edits an SFTP upload command: the local file, the remote folder, and what to do when the file
 * exists. Loading, change logging, saving and validation follow the same order as the other
 * command pages: DoCopy fills the editors, RecordChanges compares them with the command before
 * SaveToCommand overwrites it, and DoValidate stops at the first invalid path. The remote folder
 * editor can also browse the server. When the step's SSH connector changes, an SFTP browser client
 * is built, and the browse button is enabled only while one exists. GetSftpFolderPath opens a
 * session with that client, shows a folder picker, and returns the chosen path, or null when there
 * is no client, an error occurs, or nothing is picked.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Validators;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Editors
{

    internal sealed partial class SftpUploadPage : CommandEditorBase
    {
        /// <summary>
        /// Null while no connector is set; GetSftpFolderPath then returns null without contacting a
        /// server.
        /// </summary>
        private SftpFilesBrowserClient _filesBrowserClient;

        public SftpUploadPage()
        {
            InitializeComponent();

            RemoteFolderEditor.Initialize();
            // Registers GetSftpFolderPath as the callback the browse button uses to pick a remote
            // folder.
            RemoteFolderEditor.SetFolderPathDialogProvider(CommandContext.LoadIcon(FolderIcons.FileTransferSftp), LanguageManager.Gfc(this, LanguageKeys.TOOLTIP_SELECT_REMOTE_FOLDER_FROM_SFTP_SERVER), GetSftpFolderPath);

            // Enum order gives the combo indices that the FileExistsOption property casts.
            FileExistsSelector.InitItems<FileExistsOption>();
        }

        public FileTransferCommandSftpUpload CurrentCommand()
        {
            return (FileTransferCommandSftpUpload)GetCommand();
        }

        public override void DoCopy()
        {
            LocalFilePath = CurrentCommand().LocalFilePath.Clone();
            RemoteFolderPath = CurrentCommand().RemoteFolderPath.Clone();
            FileExistsOption = CurrentCommand().FileExistsOption;
        }

        public override void RecordChanges(ChangeLog l)
        {
            if (!LocalFilePath.Equals(CurrentCommand().LocalFilePath))
            {
                l.LogUpdatedProperty(CurrentCommand(), LogKeys.KEY_OBJECT_LOCAL_FILE_LOCATION, CurrentCommand().LocalFilePath, LocalFilePath);
            }
            if (!RemoteFolderPath.Equals(CurrentCommand().RemoteFolderPath))
            {
                l.LogUpdatedProperty(CurrentCommand(), LogKeys.KEY_OBJECT_REMOTE_FOLDER_LOCATION, CurrentCommand().RemoteFolderPath, RemoteFolderPath);
            }
            if (FileExistsOption != CurrentCommand().FileExistsOption)
            {
                l.LogUpdatedProperty(CurrentCommand(), LogKeys.KEY_OBJECT_FILE_EXISTS_OPTION, CurrentCommand().FileExistsOption, FileExistsOption);
            }
        }

        public override void SaveToCommand()
        {
            CurrentCommand().LocalFilePath = LocalFilePath;
            CurrentCommand().RemoteFolderPath = RemoteFolderPath;
            CurrentCommand().FileExistsOption = FileExistsOption;
        }

        public override bool DoValidate()
        {
            if (!LocalFilePicker.Validate(LanguageManager.Gfc(this, LanguageKeys.TOOLTIP_LOCAL_FILE_PATH)))
            {
                return false;
            }

            if (!RemoteFolderEditor.Validate(LanguageManager.Gfc(this, LanguageKeys.TITLE_VALIDATE_FOLDER_PATH_BOX_REMOTE_FOLDER)))
            {
                return false;
            }

            return true;
        }

        public override void OnProjectActionStepCommandDataConnectorChanged(SshDataConnector c)
        {
            // The client is cleared and browsing disabled first, so a null connector, or a Build
            // call that throws, leaves no stale client and a disabled browse button.
            _filesBrowserClient = null;

            RemoteFolderEditor.SetBrowseEnabled(false);

            if (c != null)
            {
                _filesBrowserClient = FilesBrowserClientFactory.Build(FileTransferProtocol.SFTP, c);
                RemoteFolderEditor.SetBrowseEnabled(true);
            }

        }

        private TypifiedPath LocalFilePath
        {
            get { return LocalFilePicker.TypifiedPath; }
            set { LocalFilePicker.TypifiedPath = value; }
        }

        private TypifiedText RemoteFolderPath
        {
            get { return RemoteFolderEditor.TypifiedText; }
            set { RemoteFolderEditor.TypifiedText = value; }
        }

        private FileExistsOption FileExistsOption
        {
            get { return (FileExistsOption)FileExistsSelector.SelectedIndex; }
            set { FileExistsSelector.SelectedIndex = (int)value; }
        }

        private String GetSftpFolderPath(String defaultLocation)
        {

            try
            {
                if (_filesBrowserClient != null)
                {
                    // A wait cursor shows while the session opens. It is cleared before the picker
                    // appears and in the catch block, so neither the dialog nor the error message
                    // shows a wait cursor.
                    Mouse.OverrideCursor = Cursors.Wait;

                    // The session is disposed once the picker returns, whether or not a folder was
                    // chosen.
                    using (FileBrowserSession session = _filesBrowserClient.OpenSession(CancellationToken.None))
                    {
                        SftpBrowserContext source = new SftpBrowserContext(_filesBrowserClient, session, true, null);
                        
                        Mouse.OverrideCursor = null;
                        
                        return FilePicker.GetFolderName(source, defaultLocation, null, null, null, false, false, false, String.Empty, Window.GetWindow(this));
                    }
                }
                
                return null;
            }
            catch (Exception exception)
            {
                Mouse.OverrideCursor = null;

                // The exception's message is appended directly to the localized error text.
                MessageService.ShowErrorMessageBox(LanguageManager.Gm(this, LanguageKeys.MESSAGE_ERROR_CANNOT_LIST_REMOTE_FOLDERS) + $@"{exception.Message}", this);

                return null;
            }
        }
    }

}
