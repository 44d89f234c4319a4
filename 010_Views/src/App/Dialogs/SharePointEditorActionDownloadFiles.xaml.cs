/*
 * Edits a SharePoint download-files command: which input column lists the files, and the local
 * folder to save them to. ShowProperties fills the controls from the command, GetPropertyChanges
 * records each differing value with its old and new value, and Apply writes both values straight
 * to the command.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

#nullable enable
namespace App.Dialogs
{
    internal sealed partial class SharePointEditorActionDownloadFiles : ActionEditorBase2
    {
        public SharePointEditorActionDownloadFiles(SharePointCommandDownloadFiles action)
                : base(action)
            {
                this.InitializeComponent();
            }

            public SharePointCommandDownloadFiles GetCommand()
            {
                return (SharePointCommandDownloadFiles) this.GetActionCommand();
            }

            public override void ShowProperties()
            {
                // The parent-document-name control is shown only when the first input is not
                // calculated.
                WpfUtil.SetVisibility(!this.Action.IsFirstInputCalculated, (UIElement) this.ParentDocumentName);
                // Column choices come from the first input's known names, given the current column
                // name, which is also passed as the selected value.
                this.FileListColumnName.SetColumnNames(MetaDataset.GetKnownColumnNames((MetaDataset) this.Action.FirstInput, this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName, false);
                this.SetLocalTypifiedPath(this.GetCommand().LocalFolderPath.Clone());
                this.ShowCommonProperties();
            }

            public override void GetPropertyChanges(PropertyChangeList changeList)
            {
                // The column name is compared as a string; an unchanged selection records nothing.
                if (this.GetFileListColumnName() != this.GetCommand().FileListColumnName)
                    changeList.SetProperty((object) this.GetCommand(), "FileListColumnName", (object) this.GetCommand().FileListColumnName, (object) this.GetFileListColumnName());

                // Paths are compared with Equals, so only a differing path adds a LocalFolderPath
                // entry.
                if (!this.GetLocalTypifiedPath().Equals(this.GetCommand().LocalFolderPath))
                {
                    changeList.SetProperty((object) this.GetCommand(), "LocalFolderPath", (object) this.GetCommand().LocalFolderPath, (object) this.GetLocalTypifiedPath());
                }
            }

        public override void Apply()
            {
                this.GetCommand().FileListColumnName = this.GetFileListColumnName();
                this.GetCommand().LocalFolderPath = this.GetLocalTypifiedPath();
            }

            public override bool Validate()
            {
                // Checks run in order and stop at the first failure, so the folder is validated
                // only once a column is chosen.
                if (!this.FileListColumnName.ValidateRequired("Select the column you want to copy the files from."))
                    return false;
                if (!this.FolderPathPicker.Validate("Enter the local folder you want to save the file to.", null))
                    return false;
                return true;
            }

            private string GetFileListColumnName()
            {
                return this.FileListColumnName.SelectedValue;
            }

            private TypifiedPath GetLocalTypifiedPath()
            {
                return this.FolderPathPicker.TypifiedPath;
            }

            private void SetLocalTypifiedPath(TypifiedPath value)
            {
                this.FolderPathPicker.SetTypfiedPathWithColumnNames(value, this.GetTextColumnNames());
            }
    }
}
