using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using System.Linq;

namespace Views
{
    /// <summary>
    /// Interaction logic for GoogleDriveListFilesEditor.xaml
    /// </summary>
    internal sealed partial class GoogleDriveListFilesEditor : GoogleDriveCommandEditor
    {
        public GoogleDriveListFilesEditor(GoogleDriveCommandListFiles command)
            : base(command)
        {
            InitializeComponent();

            // set controls to initial state...
            remotePathBox.HideListOption();
            remotePathBox.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)),
                ResourceStrings.ResolveString(548614936), ShowFolderDialog);
        }

        /// <summary>
        /// Get the associated command.
        /// </summary>
        public new GoogleDriveCommandListFiles GetCommand() => (GoogleDriveCommandListFiles)base.GetCommand();

        /// <summary>
        /// Show the command's properties in the controls; the path is a clone, so edits stay off
        /// the command until Apply.
        /// </summary>
        public override void ShowProperties()
        {
            SetRemotePath(GetCommand().RemoteFolderPath.Clone());
            SetColumns(GetCommand().Columns);
        }

        /// <summary>
        /// Get the command's dirty state comparing the command 
        /// properties with the UI controls.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // Both properties are compared against the controls, and each difference is recorded
            // as an old/new pair under its own label.
            if (!GetRemotePath().Equals(GetCommand().RemoteFolderPath))
            {
                changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548542528),
                    GetCommand().RemoteFolderPath, GetRemotePath());
            }

            // Column order matters: the same columns in a different order count as a change.
            if (!GetCommand().Columns.SequenceEqual(GetColumns()))
            {
                changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548613955),
                    GetCommand().Columns, GetColumns());
            }
        }

        /// <summary>
        /// Apply all dirty changes back to the command.
        /// </summary>
        public override void Apply()
        {
            GetCommand().RemoteFolderPath = GetRemotePath();
            GetCommand().Columns = GetColumns();
        }

        public override void OnFileBrowserSet()
        {
            // The input mode of the path box follows whether a file browser is attached.
            remotePathBox.SetInputDateMode(HasFileBrowser());
        }

        private TypifiedText GetRemotePath() => remotePathBox.TypifiedText;

        private void SetRemotePath(TypifiedText path) => remotePathBox.SetValueWithColumns(path, GetFirstInput());

        private FileColumnCollection GetColumns() => columnsEditor.LoadEnumCollection<FileColumn, FileColumnCollection>();

        private void SetColumns(FileColumnCollection columns) => columnsEditor.AddUnselectedEnumValues<FileColumn, FileColumnCollection>(columns, null);
    }
}
