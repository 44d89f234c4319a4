/*
 * Edits the local file path, remote folder path and file-exists option of a OneDrive upload
 * command. ShowProperties loads the command's values into the controls, GetPropertyChanges records
 * each one that differs from the command, and Apply writes all three back. The remote folder field
 * gets a browse button that opens the remote folder browser.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    /// <summary>
    /// Interaction logic for OneDriveUploadFileEditor.xaml
    /// </summary>
    internal sealed partial class OneDriveUploadFileEditor : PropertyEditorBase
    {
        public OneDriveUploadFileEditor(OneDriveCommandUploadFile command)
            : base(command)
        {
            this.InitializeComponent();
            this.CmdRemoteFolderPath.Init();
            this.CmdRemoteFolderPath.SetBrowseButton(
                Global.GetImageSource(LocalizedText.Get(-1438940998)),
                LocalizedText.Get(-1438940960),
                (string path) => this.BrowseRemoteFolder(path, false, false));
            this.CmdFileExistsOption.SetEnumItems<FileExistsOption>((FileExistsOption[])null);
        }

        public OneDriveCommandUploadFile GetCommand()
        {
            return (OneDriveCommandUploadFile)this.GetCommandBase();
        }

        public override void ShowProperties()
        {
            // The controls are given Clone() results of the command's paths rather than the
            // command's own objects.
            this.SetCmdLocalFilePath(this.GetCommand().LocalFilePath.Clone());
            this.SetCmdRemoteFolderPath(this.GetCommand().RemoteFolderPath.Clone());
            this.SetCmdFileExistsOption(this.GetCommand().FileExistsOption);
            this.ReloadRemoteFolders();
        }

        public override void GetPropertyChanges(ChangeCollector changes)
        {
            // Each setting is recorded as a change only when the control value differs from the
            // command's value.
            if (!this.GetCmdLocalFilePath().Equals(this.GetCommand().LocalFilePath))
            {
                changes.AddChange((object)this.GetCommand(), "Local file short name", this.GetCommand().LocalFilePath, this.GetCmdLocalFilePath());
            }
            if (!this.GetCmdRemoteFolderPath().Equals(this.GetCommand().RemoteFolderPath))
            {
                changes.AddChange((object)this.GetCommand(), "Remote directory in OneDrive", this.GetCommand().RemoteFolderPath, this.GetCmdRemoteFolderPath());
            }
            if (this.GetCmdFileExistsOption() != this.GetCommand().FileExistsOption)
            {
                changes.AddChange((object)this.GetCommand(), "If file exists", (object)this.GetCommand().FileExistsOption, (object)this.GetCmdFileExistsOption());
            }
        }

        public override void Apply()
        {
            this.GetCommand().LocalFilePath = this.GetCmdLocalFilePath();
            this.GetCommand().RemoteFolderPath = this.GetCmdRemoteFolderPath();
            this.GetCommand().FileExistsOption = this.GetCmdFileExistsOption();
        }

        public override void ReloadRemoteFolders()
        {
            // Refreshes the remote folder control from the editor's data property.
            this.CmdRemoteFolderPath.PropertyTextChanged(this.GetDataProperty());
        }

        private TypifiedPath GetCmdLocalFilePath()
        {
            return this.CmdLocalFilePath.TypifiedPath;
        }

        private void SetCmdLocalFilePath(TypifiedPath value)
        {
            this.CmdLocalFilePath.SetTypifiedPathWithColumnNames(value, this.GetAllColumnNames());
        }

        private TypifiedText GetCmdRemoteFolderPath()
        {
            return CmdRemoteFolderPath.TypifiedText;
        }

        private void SetCmdRemoteFolderPath(TypifiedText value)
        {
            CmdRemoteFolderPath.SetTypifiedTextWithColumnNames(value, this.GetAllColumnNames());
        }

        private FileExistsOption GetCmdFileExistsOption()
        {
            // The combo box index is cast straight to the enum, so item order must match the
            // enum's numeric values; index 2 means value 2.
            return (FileExistsOption)this.CmdFileExistsOption.SelectedIndex;
        }

        private void SetCmdFileExistsOption(FileExistsOption value)
        {
            this.CmdFileExistsOption.SelectedIndex = (int)value;
        }
    }
}
