/*
 * Edits a SharePoint upload-files command by binding two of its fields, the file list column and
 * the remote folder path, to a column selector and a folder box. RefreshView copies the model's
 * values into the controls and reloads the folder box's dictionary. RecordChanges reports to the
 * recorder only the values that differ from the model, and ApplyChanges writes both control values
 * back. Validate requires a file column.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using System;

namespace Editors
{
    internal sealed partial class SharePointUploadFilesEditor : ActionEditorBase
    {

        public SharePointUploadFilesEditor(SharePointCommandUploadFiles e)
          : base(e)
        {
            // The folder box is initialized before Configure, which receives ResolveText as its
            // text-expansion callback.
            this.InitializeComponent();
            this.RemoteFolderBox.Initialize();
            this.RemoteFolderBox.Configure(AppHost.GetValue(StringTable.Get(1647308473)), StringTable.Get(1647253236), new Func<string, string>(ResolveText));
        }


        public SharePointCommandUploadFiles GetCommand()
        {
            return (SharePointCommandUploadFiles)GetModel();
        }

        public override void RefreshView()
        {
            // The loading panel stays visible until the first input has been calculated.
            WpfUtil.SetVisibility(!this.Action.IsFirstInputCalculated, this.LoadingPanel);
            // The flag tells the selector whether the stored column name is among the first
            // input's columns.
            this.FileListSelector.SetSelectedColumn(ColumnValues.Contains(Action.FirstInput, this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName, false);


            // A clone keeps the model's path separate from the control, so edits reach the model
            // only through ApplyChanges.
            SetRemotePath(this.GetCommand().RemoteFolderPath.Clone());

            ReloadRemoteFolders();

        }


        public override void RecordChanges(ChangeRecorder dirtyChecker)
        {
            if (GetFileListColumnName() != this.GetCommand().FileListColumnName)
            {
                dirtyChecker.CheckProperty(this.GetCommand(), nameof(SharePointCommandUploadFiles.FileListColumnName), this.GetCommand().FileListColumnName, GetFileListColumnName());
            }

            // The path is an object, so it is compared with Equals rather than by reference.
            if (!GetRemotePath().Equals(this.GetCommand().RemoteFolderPath))
            {
                dirtyChecker.CheckProperty(this.GetCommand(), nameof(SharePointCommandUploadFiles.RemoteFolderPath), this.GetCommand().RemoteFolderPath, GetRemotePath());
            }
        }

        public override void ApplyChanges()
        {
            this.GetCommand().FileListColumnName = GetFileListColumnName();
            this.GetCommand().RemoteFolderPath = GetRemotePath();
        }

        public override bool Validate()
        {
            // Only the file column is checked, so an empty remote folder passes.
            if (!FileListSelector.ValidateNotEmpty("File Column", null))
            {
                return false;
            }
            return true;
        }

        public override void ReloadRemoteFolders()
        {
            // The dictionary is rebuilt from the current configuration values on each call.
            this.RemoteFolderBox.SetDictionary(this.GetConfigurationValuesDictionary());
        }

        private string ResolveText(string text)
        {
            return ExpandParameters(text, false, false);
        }

        private string GetFileListColumnName()
        {
            return this.FileListSelector.SelectedValue;
        }

        private TypifiedText GetRemotePath()
        {
            return this.RemoteFolderBox.TypifiedText;
        }

        private void SetRemotePath(TypifiedText remotePath)
        {
            this.RemoteFolderBox.SetValue(remotePath, this.GetContextObject());
        }
    }
}
