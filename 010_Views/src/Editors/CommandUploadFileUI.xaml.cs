/*
 * An editor panel for a command that uploads a local file to an Azure Blob Storage folder.
 * LoadFromCommand copies the command's values into the controls, then fills folder autocomplete
 * through InitializeDocument. CollectChanges records each control value that differs from the
 * command. SaveToCommand writes the control values back into the command. CollectChanges compares
 * against the command's current values, so it only finds differences when it runs before
 * SaveToCommand.
 */
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System.Windows;

namespace Editors {
    /// <summary>
    /// Interaction logic for CommandUploadFileUI.xaml
    /// </summary>
    internal sealed partial class CommandUploadFileUI : CommandEditorBase2 {
        public CommandUploadFileUI(AzureBlobStorageCommandUploadFile command) : base(command) {
            InitializeComponent();
            this.folderTextBox.RemoveAutocompleteItems();
            // The list is cleared first, so this EnterNewPath entry comes before the items that
            // InitializeDocument adds later.
            this.folderTextBox.AddAutocompleteItem(Global.GetImageSource("FolderOpen_Azure"), "Enter New Path", this.EnterNewPath);
            // GetFileExistsOption and SetFileExistsOption cast between SelectedIndex and the enum,
            // so they rely on item i matching enum value i.
            ComboBox_FileExists.PopulateWithEnum<FileExistsOption>();
        }

        public AzureBlobStorageCommandUploadFile GetCommand() {
            return (AzureBlobStorageCommandUploadFile)this.GetExportCommand();
        }

        public override void LoadFromCommand() {
            // The controls receive Clone() results rather than the command's own path objects.
            SetLocalFilePath(this.GetCommand().LocalFilePath.Clone());
            SetRemoteFolderPath(this.GetCommand().RemoteFolderPath.Clone());
            SetFileExistsOption(this.GetCommand().FileExistsOption);
            this.InitializeDocument();
        }

        /// <summary>
        /// Each record keeps the property name with its old and new values; properties that are
        /// equal produce no record.
        /// </summary>
        public override void CollectChanges(ChangeTracker changes) {
            if (!this.GetLocalFilePath().Equals(this.GetCommand().LocalFilePath))
                changes.Change(this.GetCommand(), "LocalFilePath", this.GetCommand().LocalFilePath, this.GetLocalFilePath());

            if (!this.GetRemoteFolderPath().Equals(this.GetCommand().RemoteFolderPath))
                changes.Change(this.GetCommand(), "RemoteFolderPath", this.GetCommand().RemoteFolderPath, this.GetRemoteFolderPath());

            if (this.GetFileExistsOption() != this.GetCommand().FileExistsOption)
                changes.Change(this.GetCommand(), "FileExistsOption", this.GetCommand().FileExistsOption, this.GetFileExistsOption());
        }

        public override void SaveToCommand() {
            this.GetCommand().LocalFilePath = this.GetLocalFilePath();
            this.GetCommand().RemoteFolderPath = this.GetRemoteFolderPath();
            this.GetCommand().FileExistsOption = this.GetFileExistsOption();
        }

        public override bool ValidateInput() {
            // Only the local file path is checked; the remote folder and the file-exists option
            // are accepted as they are.
            if (!TypifiedFilePathControl_LocalPath.Validate("Local file path", null)) return false;
            return true;
        }

        public override void InitializeDocument() {
            this.folderTextBox.AddAutocompleteItems(this.GetAutocompleteItems());
        }

        private TypifiedPath GetLocalFilePath() {
            return this.TypifiedFilePathControl_LocalPath.TypifiedPath;
        }

        private void SetLocalFilePath(TypifiedPath value) {
            this.TypifiedFilePathControl_LocalPath.SetTypfiedPathWithColumnNames(value, this.GetColumns());
        }

        private TypifiedText GetRemoteFolderPath() {
            return this.folderTextBox.TypifiedText;
        }

        private void SetRemoteFolderPath(TypifiedText value) {
            this.folderTextBox.SetTypfiedText(value, this.GetColumns());
        }

        private FileExistsOption GetFileExistsOption() {
            // If nothing is selected, SelectedIndex is -1 and the cast yields
            // (FileExistsOption)-1.
            return (FileExistsOption)this.ComboBox_FileExists.SelectedIndex;
        }

        private void SetFileExistsOption(FileExistsOption value) {
            this.ComboBox_FileExists.SelectedIndex = (int)value;
        }
    }
}
