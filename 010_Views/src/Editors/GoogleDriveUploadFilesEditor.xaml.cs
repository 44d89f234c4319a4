/*
 * Edits a Google Drive upload command: which input column lists the files to upload and which
 * remote folder receives them. The constructor sets up the folder box with validation and variable
 * typing. Initialize loads the command's values into the controls. ReportChanges logs the
 * differences, IsValid checks the column choice, and ApplyChanges writes both values back to the
 * command.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Interaction logic for GoogleDriveUploadFilesEditor.xaml
    /// </summary>
    internal sealed partial class GoogleDriveUploadFilesEditor : ActionViewBase
    {
        public GoogleDriveUploadFilesEditor(GoogleDriveCommandUploadFiles e) : base(e)
        {
            InitializeComponent();
            remoteFolderBox.EnablePathValidation();

            // The folder box offers the output variable names of actions registered under
            // "GoogleDrive" and uses TypifyText to type the entered text.
            remoteFolderBox.Initialize(AppContext.GetActionOutputVariableNames("GoogleDrive"), Res.ActionEditorGoogleDriveRemoteFolderPath, TypifyText);
        }

        public GoogleDriveCommandUploadFiles GetCommand() => (GoogleDriveCommandUploadFiles)GetActionCommand();

        public override void Initialize()
        {
            // The notice is shown only while the action's first input is not yet calculated, which
            // can leave its field list incomplete.
            WpfUtil.SetVisibility(!((ActionBase)GetAction()).IsFirstInputCalculated, firstInputNotice);

            // The field list comes from the first input and includes the current column name, so a
            // stored name stays selectable.
            fileColumnSelector.Initialize(CollectionEvents.GetFieldNames(((ActionBase)GetAction()).FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName, false);

            // The box receives the result of Clone() rather than the command's own path, and the
            // two are later compared with Equals.
            SetRemoteFolder(GetCommand().RemoteFolderPath.Clone());

            RefreshRemoteFolder();
        }

        public override void ReportChanges(ChangeLog vcc)
        {
            if (GetFileListColumn() != GetCommand().FileListColumnName)
            {
                vcc.Change(GetCommand(), Res.ActionEditorGoogleDriveUploadFilesFileListColumnNameMsg, GetCommand().FileListColumnName, GetFileListColumn());
            }

            if (!GetRemoteFolder().Equals(GetCommand().RemoteFolderPath))
            {
                vcc.Change(GetCommand(), Res.ActionEditorGoogleDriveRemoteFolderPathMsg, GetCommand().RemoteFolderPath, GetRemoteFolder());
            }
        }

        public override void ApplyChanges()
        {
            GetCommand().FileListColumnName = GetFileListColumn();
            GetCommand().RemoteFolderPath = GetRemoteFolder();
        }

        public override bool IsValid()
        {
            // Fails when no valid column alias is selected, passing the resource error message to
            // TestSelectedAlias.
            if (!fileColumnSelector.TestSelectedAlias(Res.ActionEditorGoogleDriveUploadFilesRequiresFileListError, null))
            {
                return false;
            }

            return
                true;
        }

        public override void RefreshRemoteFolder()
        {
            remoteFolderBox.Typecheck(GetVariables());
        }

        /// <summary>
        /// Calls Typify with both flags false.
        /// </summary>
        string TypifyText(string e) => Typify(e, false, false);

        private string GetFileListColumn() => fileColumnSelector.SelectedValue;

        private TypifiedText GetRemoteFolder() => remoteFolderBox.TypifiedText;

        private void SetRemoteFolder(TypifiedText s)
        {
            remoteFolderBox.TypifiedText = s;
        }
    }
}
