/*
 * Edits an SFTP download command: remote file path, local folder path and file-exists option. It
 * follows a cycle: ShowProperties fills the controls, GetPropertyChanges records each control
 * value that differs from the command, and Apply writes every value back. The remote path field
 * hides its list option and gets an async picker that runs BrowseSourceAsync. Setting a data
 * connector switches the remote field's input mode on or off.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

namespace Views
{

    internal sealed partial class FileTransferCommandSftpDownloadControl : FileTransferPanelBase
    {
        public FileTransferCommandSftpDownloadControl()
        {
            InitializeComponent();
            RemoteFilePath.HideListOption();
            // Image and text come from resource strings resolved by numeric id. The picker calls
            // BrowseSourceAsync.
            RemoteFilePath.ShowAsyncInputPicker(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)),
                ResourceStrings.ResolveString(548615025), BrowseSourceAsync);
            // Filled from FileExistsOption, so each index maps to the member that
            // GetFileExistsOption casts it to.
            FileExistsOptionSelector.SetEnumOptionsExcept<FileExistsOption>(null);
        }

        public FileTransferCommandSftpDownload FileTransferCommandSftpDownload()
        {
            return (FileTransferCommandSftpDownload)GetTransferCommand();
        }

        public override void ShowProperties()
        {
            // Clones are shown, and the source dataset supplies column names for both path fields.
            SetRemoteFilePath(FileTransferCommandSftpDownload().RemoteFilePath.Clone());
            SetLocalFolderPath(FileTransferCommandSftpDownload().LocalFolderPath.Clone());
            SetFileExistsOption(FileTransferCommandSftpDownload().FileExistsOption);
        }

        public override void GetPropertyChanges(NamedItemCollection recorder)
        {
            // The text and path values are compared with Equals, and the enum with !=.
            if (!GetRemoteFilePath().Equals(FileTransferCommandSftpDownload().RemoteFilePath))
            {
                recorder.AddItem(FileTransferCommandSftpDownload(), nameof(Morph.CSContracts.Commands.FileTransferCommandSftpDownload.RemoteFilePath), FileTransferCommandSftpDownload().RemoteFilePath,
                    GetRemoteFilePath());
            }
            if (!GetLocalFolderPath().Equals(FileTransferCommandSftpDownload().LocalFolderPath))
            {
                recorder.AddItem(FileTransferCommandSftpDownload(), nameof(Morph.CSContracts.Commands.FileTransferCommandSftpDownload.LocalFolderPath), FileTransferCommandSftpDownload().LocalFolderPath,
                    GetLocalFolderPath());
            }
            if (GetFileExistsOption() != FileTransferCommandSftpDownload().FileExistsOption)
            {
                recorder.AddItem(FileTransferCommandSftpDownload(), nameof(Morph.CSContracts.Commands.FileTransferCommandSftpDownload.FileExistsOption), FileTransferCommandSftpDownload().FileExistsOption,
                    GetFileExistsOption());
            }
        }

        public override void Apply()
        {
            FileTransferCommandSftpDownload().RemoteFilePath = GetRemoteFilePath();
            FileTransferCommandSftpDownload().LocalFolderPath = GetLocalFolderPath();
            FileTransferCommandSftpDownload().FileExistsOption = GetFileExistsOption();
        }

        public override void SetDataConnector(SshDataConnector connector)
        {
            // The base stores the connector first. The input mode is then on only for a non-null
            // connector.
            base.SetDataConnector(connector);
            RemoteFilePath.SetInputDateMode(connector != null);
        }

        private TypifiedText GetRemoteFilePath()
        {
            return RemoteFilePath.TypifiedText;
        }

        private void SetRemoteFilePath(TypifiedText path)
        {
            RemoteFilePath.SetValueWithColumns(path, GetSourceDataset());
        }

        private TypifiedPath GetLocalFolderPath()
        {
            return PathChooser.TypifiedPath;
        }

        private void SetLocalFolderPath(TypifiedPath path)
        {
            PathChooser.SetTypifiedPathWithColumnNames(path, GetSourceDataset());
        }

        private FileExistsOption GetFileExistsOption()
        {
            // Casts the selected index straight to the enum, so the list order must match the enum
            // values.
            return (FileExistsOption)FileExistsOptionSelector.SelectedIndex;
        }

        private void SetFileExistsOption(FileExistsOption option)
        {
            FileExistsOptionSelector.SelectedIndex = (int)option;
        }
    }
}
