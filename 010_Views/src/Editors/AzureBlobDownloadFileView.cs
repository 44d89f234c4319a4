namespace Editors
{
    using Morph;
    using Morph.CSContracts.Commands;
    using Morph.Resources;
    using System;
    using Morph.CSContracts.Util;
    using Morph.CSContracts;

    /// <summary>
    /// Interaction logic for AzureBlobDownloadFileView.xaml
    /// </summary>
    internal sealed partial class AzureBlobDownloadFileView : CommandEditorBase2
    {
        public AzureBlobDownloadFileView(AzureBlobStorageCommandDownloadFile command)
            : base(command)
        {
            InitializeComponent();

            // Set the controls.
            RemoteFilePathBox.Configure();
            // The pick button lists blobs through FetchBlobNames, which comes from the base
            // editor.
            RemoteFilePathBox.InitializeFileFolderPickButton(Global.GetImageSource(MC_ContextMenu.Images16.Cloud_Storage_16x16), LibraryResources.Common_Choose, FetchBlobNames);

            FileExistsComboBox.SetItemsSource<FileExistsOption>();
        }

        public AzureBlobStorageCommandDownloadFile GetCommand()
        {
            return (AzureBlobStorageCommandDownloadFile)GetCommandObject();
        }

        public override void LoadFromCommand()
        {
            // Display the properties from the Command property onto the controls.
            RemoteFilePath = GetCommand().RemoteFilePath.Clone();
            // Both paths are cloned so the controls can be edited without changing the command
            // until SaveToCommand.
            LocalFolderPath = GetCommand().LocalFolderPath.Clone();
            FileExistsOption = GetCommand().FileExistsOption;

            // Other initialization
            RefreshDisplay();
        }

        public override void CollectChanges(ChangeTracker collector)
        {
            // Upon clicking OK in the property pane the given user controls
            // set their properties on the Command.
            if (!RemoteFilePath.Equals(GetCommand().RemoteFilePath))
            {
                collector.AddPropertyChange(GetCommand(), "RemoteFilePath", GetCommand().RemoteFilePath, RemoteFilePath);
            }

            if (!LocalFolderPath.Equals(GetCommand().LocalFolderPath))
            {
                collector.AddPropertyChange(GetCommand(), "LocalFolderPath", GetCommand().LocalFolderPath, LocalFolderPath);
            }

            if (FileExistsOption != GetCommand().FileExistsOption)
            {
                collector.AddPropertyChange(GetCommand(), "FileExistsOption", GetCommand().FileExistsOption, FileExistsOption);
            }
        }

        public override void SaveToCommand()
        {
            // Upon user clicking OK, we set property values.
            GetCommand().RemoteFilePath = RemoteFilePath;
            GetCommand().LocalFolderPath = LocalFolderPath;
            GetCommand().FileExistsOption = FileExistsOption;
        }

        public override bool IsValid()
        {
            if (!RemoteFilePathBox.Validate(LibraryResources.AzureBlobStorage_X_AzureBlobStorageRemoteFilePath, null))
            {
                return false;
            }

            // The remote path is checked first; at most one validation message shows, and the
            // local folder is checked only once the remote path passes.
            if (!LocalFolderPathControl.Validate(LibraryResources.AzureBlobStorage_X_LocalFolderPathToDownloadTo, null))
            {
                return false;
            }

            // Otherwise the control is valid.
            return true;
        }

        public override void RefreshDisplay()
        {
            // Whenever our data columns are updated, the remote file path box must be updated
            // with the set of data columns so that it may look up its column names.
            RemoteFilePathBox.UpdateTypifiedColumnNames(dataColumnNames: GetResponseColumnNames());
        }

        private TypifiedText RemoteFilePath
        {
            get
            {
                return RemoteFilePathBox.TypifiedText;
            }
            set
            {
                RemoteFilePathBox.SetTypifiedTextWithColumnNames(value, GetColumnNames());
            }
        }

        private TypifiedPath LocalFolderPath
        {
            get
            {
                return LocalFolderPathControl.TypifiedPath;
            }
            set
            {
                LocalFolderPathControl.SetTypfiedPathWithColumnNames(value, GetColumnNames());
            }
        }

        private FileExistsOption FileExistsOption
        {
            get
            {
                // The combo index is cast straight to FileExistsOption, so the items must stay in
                // enum declaration order starting at 0.
                return (FileExistsOption)FileExistsComboBox.SelectedIndex;
            }
            set
            {
                FileExistsComboBox.SelectedIndex = (int)value;
            }
        }
    }
}
