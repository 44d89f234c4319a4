/*
 * Edits a Google Drive download-files command through two settings: the column that holds the file
 * list and the local target folder. InitializePage copies both from the command into the controls,
 * ValidatePage checks both controls, RecordChanges logs each value that differs, and ApplyChanges
 * writes both back.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed partial class GoogleDriveDownloadFilesPage : ActionEditorBase
    {
        public GoogleDriveDownloadFilesPage(GoogleDriveCommandDownloadFiles action)
            : base(action)
        {
            InitializeComponent();
        }

        public GoogleDriveCommandDownloadFiles GetCommand()
        {
            return (GoogleDriveCommandDownloadFiles)GetActionAsType();
        }

        public override void InitializePage()
        {
            // The notice panel is visible only when the action's first input is not calculated.
            WpfUtil.SetVisibility(!GetAction().IsFirstInputCalculated, NoticePanel);

            FileListComboBox.Initialize(ClipboardHelper.Format(GetAction().FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName);

            // The picker receives the result of Clone, not the command's own path object.
            SetLocalFolderPath(GetCommand().LocalFolderPath.Clone());

            OnWindowLoadedPlus();
        }

        public override void RecordChanges(PropertyChangeList ea)
        {
            // Only settings that differ from the stored values are recorded, so a page with no
            // changes records nothing.
            if (GetSelectedFileListColumn() != GetCommand().FileListColumnName)
            {
                ea.AssignAndRecord(GetCommand(), ResourceStrings.Lookup(1419661029), GetCommand().FileListColumnName, GetSelectedFileListColumn());
            }

            if (!GetLocalFolderPath().Equals(GetCommand().LocalFolderPath))
            {
                ea.AssignAndRecord(GetCommand(), ResourceStrings.Lookup(1419665171), GetCommand().LocalFolderPath, GetLocalFolderPath());
            }
        }

        public override void ApplyChanges()
        {
            GetCommand().FileListColumnName = GetSelectedFileListColumn();
            GetCommand().LocalFolderPath = GetLocalFolderPath();
        }

        public override bool ValidatePage()
        {
            // Validation stops at the first failing control, so the folder picker is checked only
            // after the column selection passes.
            if (!FileListComboBox.ValidateSelection(ResourceStrings.Lookup(1419655547), null)) return false;

            if (!LocalFolderPicker.Validate(ResourceStrings.Lookup(1419665214), null)) return false;

            return true;
        }

        public string GetSelectedFileListColumn()
        {
            return FileListComboBox.SelectedValue;
        }

        private TypifiedPath GetLocalFolderPath()
        {
            return LocalFolderPicker.TypifiedPath;
        }

        private void SetLocalFolderPath(TypifiedPath value)
        {
            LocalFolderPicker.TypifiedPath = value;
        }
    }
}
