/*
 * Edits a Dropbox upload command's local file path, remote folder and file-exists option.
 * ShowProperties fills the controls from the command and then calls LoadProperties.
 * GetPropertyChanges compares each control value with the command and records every difference,
 * and Apply writes all three values back. Until Apply runs, the edited values live only in the
 * controls.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Morph.Interop
{
    internal sealed partial class DropboxUploadEditor : CommandEditorBase
    {
        public DropboxUploadEditor(DropboxCommandUploadFile dropboxCommand)
            : base(dropboxCommand)
        {
            this.InitializeComponent();

            // Typified text boxes
            this.RemoteFolderBox.Reset();
            this.RemoteFolderBox.InitializeWithFolderPickerDialog(Global.GetImageSource("folder16x16"), "Specify the Dropbox folder to upload the file to", this.GetCommandDisplayNameForTag);
            // The combo box is filled from FileExistsOption. The get and set helpers below treat
            // its SelectedIndex as the enum's integer value.
            this.FileExistsBox.SetEnumType<FileExistsOption>();
        }

        public DropboxCommandUploadFile GetCommand()
        {
            return (DropboxCommandUploadFile)this.GetWorkflowCommand();
        }

        public override void ShowProperties()
        {
            // The paths are passed through Clone() before they go into the controls.
            // LoadProperties then refreshes the folder box's workflow state.
            this.SetLocalFilePath(this.GetCommand().LocalFilePath.Clone());
            this.SetRemoteFolder(this.GetCommand().RemoteFolderPath.Clone());
            this.SetFileExistsOption(this.GetCommand().FileExistsOption);

            this.LoadProperties();
        }

        public override void GetPropertyChanges(PropertyChangeSink changeList)
        {
            // Each changed property is recorded with the old value before the new one.
            if (!this.GetLocalFilePath().Equals(this.GetCommand().LocalFilePath))
            {
                changeList.AddPropertyChange(this.GetCommand(), "LocalFilePath", this.GetCommand().LocalFilePath, this.GetLocalFilePath());
            }

            if (!this.GetRemoteFolder().Equals(this.GetCommand().RemoteFolderPath))
            {
                changeList.AddPropertyChange(this.GetCommand(), "RemoteFolderPath", this.GetCommand().RemoteFolderPath, this.GetRemoteFolder());
            }

            // The enum is compared with !=, while the path values use Equals.
            if (this.GetFileExistsOption() != this.GetCommand().FileExistsOption)
            {
                changeList.AddPropertyChange(this.GetCommand(), "FileExistsOption", this.GetCommand().FileExistsOption, this.GetFileExistsOption());
            }
        }

        public override void Apply()
        {
            // Apply assigns all three values unconditionally.
            this.GetCommand().LocalFilePath = this.GetLocalFilePath();
            this.GetCommand().RemoteFolderPath = this.GetRemoteFolder();
            this.GetCommand().FileExistsOption = this.GetFileExistsOption();
        }

        public override void LoadProperties()
        {
            this.RemoteFolderBox.UpdateWorkflowStatus(this.HasOpenedWorkflow());
        }

        private string GetCommandDisplayNameForTag(string outputTagName)
        {
            return this.GetCommandDisplayName(outputTagName, includeStepNumber: false, includeCommandName: false);
        }

        #region Properties

        private TypifiedPath GetLocalFilePath()
        {
            return this.localFilePathControl.TypifiedPath;
        }

        private void SetLocalFilePath(TypifiedPath localFilePath)
        {
            // The path control also receives the base's display-name list.
            this.localFilePathControl.SetTypifiedPathWithColumnNames(localFilePath, this.GetDisplayNamesSemicolon());
        }

        private TypifiedText GetRemoteFolder()
        {
            return this.RemoteFolderBox.TypifiedText;
        }

        private void SetRemoteFolder(TypifiedText remoteFolder)
        {
            this.RemoteFolderBox.SetTypifiedText(remoteFolder, this.GetDisplayNamesSemicolon());
        }

        private FileExistsOption GetFileExistsOption()
        {
            // A selected index of 1 maps to the FileExistsOption member whose value is 1, so the
            // list order must follow the enum values.
            return (FileExistsOption)this.FileExistsBox.SelectedIndex;
        }

        private void SetFileExistsOption(FileExistsOption existsOption)
        {
            this.FileExistsBox.SelectedIndex= (int)existsOption;
        }

        #endregion Properties
    }
}
