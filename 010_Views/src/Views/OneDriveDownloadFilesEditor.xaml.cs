/*
 * Edits a download-files command's input column for the file list and its local folder path, with
 * the same show, compare and apply cycle. ShowProperties fills the column box and the path control
 * from the command. GetPropertyChanges records an old/new pair in the collection for each value
 * that differs. Apply copies both control values onto the command.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;
using System.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for OneDriveDownloadFilesEditor.xaml
    /// </summary>
    internal sealed partial class OneDriveDownloadFilesEditor : OneDriveControlBase
    {
        public OneDriveDownloadFilesEditor(OneDriveCommandDownloadFiles action) : base(action)
        {
            InitializeComponent();
        }

        public OneDriveCommandDownloadFiles GetDownloadCommand()
        {
            return (OneDriveCommandDownloadFiles)GetCommand();
        }

        public override void ShowProperties()
        {
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, FirstInputHintPanel);
            ColumnNameSelector.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(Action.FirstInput, GetDownloadCommand().FileListColumnName), GetDownloadCommand().FileListColumnName, false);
            // The control gets the result of Clone() rather than the command's own path instance,
            // and GetPropertyChanges later compares the two.
            SetLocalFolderPath(GetDownloadCommand().LocalFolderPath.Clone());
            OnFileBrowserSet();
        }

        public override void GetPropertyChanges(NamedItemCollection pvmap)
        {
            if (GetFileListColumnName() != GetDownloadCommand().FileListColumnName)
            {
                pvmap.AddItem(GetDownloadCommand(), nameof(OneDriveCommandDownloadFiles.FileListColumnName), GetDownloadCommand().FileListColumnName, GetFileListColumnName());
            }

            // Paths are compared with Equals, unlike the column name, which uses the string
            // operator.
            if (!GetLocalFolderPath().Equals(GetDownloadCommand().LocalFolderPath))
            {
                pvmap.AddItem(GetDownloadCommand(), nameof(OneDriveCommandDownloadFiles.LocalFolderPath), GetDownloadCommand().LocalFolderPath, GetLocalFolderPath());
            }
        }

        public override void Apply()
        {
            GetDownloadCommand().FileListColumnName = GetFileListColumnName();
            // The command receives the path object the control currently holds.
            GetDownloadCommand().LocalFolderPath = GetLocalFolderPath();
        }

        private string GetFileListColumnName()
        {
            return ColumnNameSelector.SelectedValue;
        }

        private TypifiedPath GetLocalFolderPath()
        {
            return LocalFolderPathControl.TypifiedPath;
        }

        private void SetLocalFolderPath(TypifiedPath fp)
        {
            // The first input is handed over together with the path.
            LocalFolderPathControl.SetTypifiedPathWithColumnNames(fp, GetFirstInput());
        }
    }
}
