/*
 * Edits a list-files command's remote folder path and its column selection. ShowProperties loads a
 * clone of the path and the command's columns into the controls, and the user edits those copies.
 * GetPropertyChanges compares the controls against the command and records each difference, and
 * Apply writes both values back. OnFileBrowserSet switches the path input's mode according to
 * HasFileBrowser.
 */
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;

namespace Views
{
    internal sealed partial class OneDriveListFilesControl : OneDriveControlBase
    {
        public OneDriveListFilesControl(OneDriveCommandListFiles command) : base(command)
        {
            this.InitializeComponent();
            remotePathInput.HideListOption();
            // The picker callback browses with both flags false and passes through the picker's
            // argument.
            remotePathInput.ShowInputPicker(Morph.Global.GetImageSource("Files.CloudList.png"), "c51b2d7a-015a-447f-be66-55c72f8b9cc3-Escher_50x37", _ => this.BrowseForPath(_, false, false));
        }
        public new OneDriveCommandListFiles GetCommand()
            => (OneDriveCommandListFiles)base.GetCommand();
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // Each change is recorded against the command with its property name, the old value
            // first and then the new value from the control.
            if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
                changes.AddItem(GetCommand(), nameof(OneDriveCommandListFiles.RemoteFolderPath), GetCommand().RemoteFolderPath, GetRemoteFolderPath());
            // SequenceEqual compares in order, so reordering the same columns also counts as a
            // change.
            if (!GetCommand().Columns.SequenceEqual(GetColumns()))
                changes.AddItem(GetCommand(), nameof(OneDriveCommandListFiles.Columns), GetCommand().Columns, GetColumns());
        }
        public override void Apply()
        {
            // Apply uses the same getters as GetPropertyChanges, so the values written here match
            // the values reported as changes.
            GetCommand().RemoteFolderPath = GetRemoteFolderPath();
            GetCommand().Columns = GetColumns();
        }
        public override void OnFileBrowserSet()
            => remotePathInput.SetInputDateMode(HasFileBrowser());
        private TypifiedText GetRemoteFolderPath()
            => remotePathInput.TypifiedText;
        private void SetRemoteFolderPath(TypifiedText value)
            => remotePathInput.SetValueWithColumns(value, GetFirstInput());
        /// <summary>
        /// Shows the command's path (a clone, so edits stay off the command until Apply) and columns.
        /// </summary>
        public override void ShowProperties()
        {
            SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());
            columnSelector.AddUnselectedEnumValues<FileColumn, FileColumnCollection>(GetCommand().Columns, null);
        }
        private FileColumnCollection GetColumns()
            => columnSelector.LoadEnumCollection<FileColumn, FileColumnCollection>();
    }
}
