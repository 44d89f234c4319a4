/*
 * Edits an Azure Blob Storage list-folders command: the remote folder path and the folder columns
 * to return. The command is passed to the base constructor. GetPropertyChanges records each field
 * that differs from the command into the tracker as old and new value, and Apply copies both
 * fields onto the command. RefreshEditors enables browsing only when CanConnect returns true.
 */
using System;
using System.Linq;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    /// <summary>
    /// editor for the Azure Blob Storage command that lists the folders under a remote folder path.
    /// </summary>
    internal sealed partial class AzureBlobListFoldersPage
    {
        public AzureBlobListFoldersPage(AzureBlobStorageCommandListFolders command) : base(command)
        {
            InitializeComponent();

            //Register events
            PathEditor.InitializeAutoComplete();
            PathEditor
                .AddAutoCompleteMenuItem(Global.GetImageSource("IconAdd_16x16.png"), "FileBrowserMenuItem", GetColonsFromFileBrowser);
        }

        public AzureBlobStorageCommandListFolders GetCommand() => (AzureBlobStorageCommandListFolders) Command;

        public override void GetPropertyChanges(ChangeCollector tracker)
        {
            if (!GetRemoteFilePath().Equals(GetCommand().RemoteFolderPath))
            {
                tracker.Add(GetCommand(), nameof(AzureBlobStorageCommandListFolders.RemoteFolderPath), GetCommand().RemoteFolderPath, GetRemoteFilePath());
            }

            // SequenceEqual compares element by element in order, so the same columns in a
            // different order still count as a change.
            if (!GetCommand().Columns.SequenceEqual<FolderColumn>(GetColumns()))
            {
                tracker.Add(GetCommand(), nameof(AzureBlobStorageCommandListFolders.Columns), GetCommand().Columns, GetColumns());
            }
        }

        public override void Apply()
        {
            GetCommand().RemoteFolderPath = GetRemoteFilePath();
            GetCommand().Columns = GetColumns();
        }

        public override void RefreshEditors()
        {
            // Browsing needs a connection, so the browse item follows CanConnect on every refresh.
            PathEditor.SetBrowseEnabled(CanConnect());
        }

        #region Get & Set Values
        private TypifiedText GetRemoteFilePath()
        {
            return PathEditor.TypifiedText;
        }

        private void SetRemoteFilePath(TypifiedText textObject)
        {
            PathEditor.UpdateValue(textObject, GetContainerForm());
        }
        #endregion
    }
}
