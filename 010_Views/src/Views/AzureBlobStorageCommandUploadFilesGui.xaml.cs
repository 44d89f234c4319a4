/*
 * Edits an Azure blob upload command: ShowProperties fills a column selector and a remote folder
 * box from the command, GetPropertyChanges records where the controls differ from the command
 * without changing it, and Apply writes the control values back. Apply makes the command equal the
 * controls, so changes must be collected before Apply or none are recorded. The remote folder box
 * is bound to the column names of the action's first input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Commands;


namespace Views
{
    /// <summary>
    /// Interaction logic for AzureBlobUploadEditor2.xaml
    /// </summary>
    internal sealed partial class AzureBlobUploadEditor2 : BlobCommandEditorBase
    {
        #region FIELDS
        // none
        #endregion

        #region CONSTRUCTORS

        public AzureBlobUploadEditor2(AzureBlobStorageCommandUploadFiles command): base(command)
        {
            InitializeComponent();
            this.RemoteClientFolderPathControl.HideListOption();
            // The picker's browse button runs the base editor's PickFolderAsync instead of
            // offering a list of options.
            this.RemoteClientFolderPathControl.ShowAsyncInputPicker(Global.GetImageSource("Open_16x.png"), Res.FileCommandOpenFieldHelper, this.PickFolderAsync);
        }

        #endregion

        #region FUNCTIONS

        public new AzureBlobStorageCommandUploadFiles GetCommand()
        {
            return (AzureBlobStorageCommandUploadFiles)base.GetCommand();
        }

        #endregion

        #region ICommandGui

        // Change propertes of the command as in the dialog.
        public override void ShowProperties() // Initialize the GUI from the CommandBase we are working with
        {
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, NoticePanel);                                              // First, display the notice if the input is not calculated
            // Column names come from the first input, and the command's current column name is
            // passed both to that lookup and as the initial selection.
            ColumnSelector.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(Action.FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName, false);
            // The box gets the result of Clone rather than the object the command holds.
            this.SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());
            OnFileBrowserChanged();
        }

        // Collect changes.
        public override void GetPropertyChanges(NamedItemCollection changes) // Commit CommandBase property changes
        {
            if (GetSelectedFileListColumnName() != GetCommand().FileListColumnName) {
                changes.AddItem(GetCommand(), "FileListColumnName", GetCommand().FileListColumnName, this.GetSelectedFileListColumnName());
            }
            if (!this.GetRemoteFolderPath().Equals(this.GetCommand().RemoteFolderPath)) {
                changes.AddItem(GetCommand(), "RemoteFolderPath", GetCommand().RemoteFolderPath, this.GetRemoteFolderPath());
            }
        }

        // Apply changes as in dialog
        public override void Apply() // Apply ctrl values to the command
        {
            GetCommand().FileListColumnName = GetSelectedFileListColumnName();
            GetCommand().RemoteFolderPath = GetRemoteFolderPath();
        }

        // Synchronize the GUI with the object(s) it is editing.
        public override void OnFileBrowserChanged()
        {
            // Date input mode in the folder box is on only when a file browser is present, and
            // ShowProperties calls this so the mode also matches on first display.
            this.RemoteClientFolderPathControl.SetInputDateMode(this.HasFileBrowser());
        }
        #endregion

        #region PRIVATE

        private string GetSelectedFileListColumnName()
        {
            return ColumnSelector.SelectedValue;
        }

        private TypifiedText GetRemoteFolderPath()
        {
            return RemoteClientFolderPathControl.TypifiedText;
        }

        private void SetRemoteFolderPath(TypifiedText folderPath)
        {
            this.RemoteClientFolderPathControl.SetValueWithColumns(folderPath, GetFirstInput());
        }

        #endregion
    }
}
