/*
 * Edits a command that lists files in a Google Drive folder. The constructor sets up the remote
 * folder path editor. GetPropertyChanges records where the edited path or columns differ from the
 * command's current values, and Apply copies both onto the command. Validation is handed to
 * _lstGraphTask, and RefreshEditors passes preview-free metadata to the path editor.
 */
using System.Linq;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace App.Dialogs
{
    internal sealed partial class GoogleDriveListFilesView
    {
        public GoogleDriveListFilesView(GoogleDriveCommandListFiles cmd)
            : base(cmd)
        {
            InitializeComponent();
            this._txtRemoteFolderPath.Initialize();
            this._txtRemoteFolderPath.SetImgSrcAndText(Global.GetImageSource("images.service-graph-task-bmp.png"), "Add Microsoft Graph Task", GetDisplayText);
        }

        public GoogleDriveCommandListFiles GetCommand()
        {
            return (GoogleDriveCommandListFiles)GetActionOriginal();
        }        

        public override void GetPropertyChanges(PropertyChangeList h)
        {
            // Compares against the command's current values, so changes show up here only before
            // Apply has copied the edits onto the command.
            if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
            {
                h.RecordMetadataChange(GetCommand(), "RemoteFolderPath", GetCommand().RemoteFolderPath, GetRemoteFolderPath());
            }

            // Columns are compared element by element and in order, so reordering them alone
            // counts as a change.
            if (!GetCommand().Columns.SequenceEqual(GetColumns()))
            {
                h.RecordMetadataChange(GetCommand(), "Columns", GetCommand().Columns, GetColumns());
            }
        }

        public override void Apply()
        {
            GetCommand().RemoteFolderPath = GetRemoteFolderPath();
            GetCommand().Columns = GetColumns();
        }

        public override bool Validate()
        {
            if (!_lstGraphTask.Validate(StringTable.Get(1113250934)))
            {
                return false;
            }

            return true;
        }

        public override void RefreshEditors()
        {
            _txtRemoteFolderPath.SetColumns(GetMetadataWithoutPreview());
        }

        #region accessors
        
        private TypifiedText GetRemoteFolderPath()
        {
            return _txtRemoteFolderPath.TypifiedText;
        }

        private void SetRemoteFolderPath(TypifiedText toReturn)
        {
            _txtRemoteFolderPath.SetTypifiedText(toReturn, GetViolationChecker());
        }
        
        #endregion
    }
}
