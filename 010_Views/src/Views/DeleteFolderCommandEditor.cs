/*
 * Binds an Azure blob "delete folder" command to an editor with a folder path input and a
 * not-found option box. ShowProperties copies the command's two values into the controls,
 * GetPropertyChanges records each control value that differs from the command, and Apply writes
 * the control values back. GetPropertyChanges has to run before Apply, because after Apply the
 * command and the controls hold equal values and nothing would be recorded.
 */
using System;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    /// <summary>
    /// Interaction logic for DeleteFolderCommandEditor.xaml
    /// </summary>
    internal sealed partial class DeleteFolderCommandEditor : BlobCommandEditorBase
    {
        //CONSTRUCTOR

        public DeleteFolderCommandEditor(AzureBlobStorageCommandDeleteFolder azureBlobStorageCommandDeleteFolder) : base(azureBlobStorageCommandDeleteFolder)
        {
            InitializeComponent();

            this.FolderPathEditor.HideListOption();
            this.FolderPathEditor.ShowAsyncInputPicker(Global.GetImageSource("Category"), "DialogBrowseFolder", this.PickFolderAsync);

            // Fills the box with every FolderNotFoundOption value, since nothing is excluded. The
            // index casts in the option accessors depend on this list order matching the enum's
            // integer values.
            this.NotFoundOptionBox.SetEnumOptionsExcept<FolderNotFoundOption>(null);
        }
        //PROPERTIES
        public new AzureBlobStorageCommandDeleteFolder GetCommand()
        {
            return (AzureBlobStorageCommandDeleteFolder)base.GetCommand();
        }
        //METHODS

        public override void ShowProperties()
        {
            // Passes the result of Clone() rather than the command's own path object.
            this.SetFolderPath(this.GetCommand().FolderPath.Clone());
            this.SetFolderNotFoundOption(this.GetCommand().FolderNotFoundOption);

            // Brings the path input's mode in line with the current file browser state once the
            // values are loaded.
            this.OnFileBrowserChanged();
        }

        public override void GetPropertyChanges(NamedItemCollection savedProperties)
        {
            if (!this.GetFolderPath().Equals(this.GetCommand().FolderPath)) { savedProperties.AddItem(this.GetCommand(), "FolderPath", this.GetCommand().FolderPath, this.GetFolderPath()); }
            if (this.GetFolderNotFoundOption() != this.GetCommand().FolderNotFoundOption) { savedProperties.AddItem(this.GetCommand(), "FolderNotFoundOption", this.GetCommand().FolderNotFoundOption, this.GetFolderNotFoundOption()); }
        }

        public override void Apply()
        {
            this.GetCommand().FolderPath = this.GetFolderPath();
            this.GetCommand().FolderNotFoundOption = this.GetFolderNotFoundOption();
        }

        public override void OnFileBrowserChanged()
        {
            this.FolderPathEditor.SetInputDateMode(this.HasFileBrowser());
        }
        //ACCESSORS

        private TypifiedText GetFolderPath()
        {
            return this.FolderPathEditor.TypifiedText;
        }

        private void SetFolderPath(TypifiedText folderPath)
        {
            this.FolderPathEditor.SetValueWithColumns(folderPath, this.GetFirstInput());
        }

        private FolderNotFoundOption GetFolderNotFoundOption()
        {
            // Maps list position straight to the enum. For example, index 1 becomes the member
            // whose value is 1, so the box must not be reordered or filtered.
            return (FolderNotFoundOption)this.NotFoundOptionBox.SelectedIndex;
        }

        private void SetFolderNotFoundOption(FolderNotFoundOption folderNotFoundOption)
        {
            this.NotFoundOptionBox.SelectedIndex = (int)folderNotFoundOption;
        }
    }
}
