/*
 * Edits a OneDrive upload-files command: the column of the first input that lists the files, and a
 * remote folder path entered through a picker that evaluates text against the editor's parameters.
 * RefreshView loads the command's values into the controls, CollectChanges records only the values
 * that differ, and ApplyChanges writes both back.
 */
#pragma warning disable CS1591
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace App.Views
{
    internal sealed partial class OneDriveUploadFilesControl : ActionEditorBase
    {
        public OneDriveUploadFilesControl(OneDriveCommandUploadFiles e) : base(e)
        {
            InitializeComponent();
            remotePathPicker.Reset();
            // The picker resolves path text through EvaluatePath, which calls EvaluateText with
            // both flags off.
            remotePathPicker.Configure(AppContext.GetString("RemoteFolder"), "OneDrive", EvaluatePath);
        }

        public OneDriveCommandUploadFiles GetAction()
        {
            return (OneDriveCommandUploadFiles)GetCommand();
        }

        public override void RefreshView()
        {
            // The browse button is hidden when the first input is calculated.
            WpfUtil.SetVisibility(!((ActionBase)Action).IsFirstInputCalculated, browseButton);
            columnComboBox.SetComboBox(ActionValueFormatter.GetColumnList(((ActionBase)Action).FirstInput, GetAction().FileListColumnName), GetAction().FileListColumnName, false);
            // The picker gets a clone rather than the command's own path object, and
            // CollectChanges later compares the two with Equals.
            SetRemoteFolderPath(GetAction().RemoteFolderPath.Clone());
            RefreshPreview();
        }

        public override void CollectChanges(ChangeRecorder e)
        {
            // Each property is recorded with its old and new values only when it differs, so an
            // unchanged editor records nothing.
            if (GetColumnName() != GetAction().FileListColumnName)
            {
                e.RecordChange(GetAction(), nameof(OneDriveCommandUploadFiles.FileListColumnName), GetAction().FileListColumnName, GetColumnName());
            }
            if (!GetRemoteFolderPath().Equals(GetAction().RemoteFolderPath))
            {
                e.RecordChange(GetAction(), nameof(OneDriveCommandUploadFiles.RemoteFolderPath), GetAction().RemoteFolderPath, GetRemoteFolderPath());
            }
        }

        public override void ApplyChanges()
        {
            GetAction().FileListColumnName = GetColumnName();
            GetAction().RemoteFolderPath = GetRemoteFolderPath();
        }

        public override bool ValidateInput()
        {
            // Fails when the column selection does not pass its check; the remote path is not
            // checked here.
            if (!columnComboBox.ValidateSelection("FileListColumn", null))
            {
                return false;
            }
            return true;
        }

        public override void RefreshPreview()
        {
            // Pushes the current parameters into the picker so its preview evaluates with them.
            remotePathPicker.SetParameters(GetParameters());
        }

        private string EvaluatePath(string e)
        {
            return EvaluateText(e, false, false);
        }

        private string GetColumnName()
        {
            return columnComboBox.SelectedValue;
        }

        private TypifiedText GetRemoteFolderPath()
        {
            return remotePathPicker.TypifiedText;
        }

        private void SetRemoteFolderPath(TypifiedText e)
        {
            remotePathPicker.SetTypifiedText(e, GetTextContext());
        }
    }
}
