/*
 * An editor for a Dropbox download-files command that edits two of its settings: the file-list
 * column name and the local folder path. ShowProperties fills the controls from the command,
 * GetPropertyChanges records each setting whose control value differs from the command, and Apply
 * writes both control values back.
 */
namespace Views {
    
    
    internal sealed partial class DropboxDownloadFilesEditor : DropboxCommandControlBase {
        
        public DropboxDownloadFilesEditor(global::Morph.CSContracts.Commands.DropboxCommandDownloadFiles b) : 
                base(b) {
            this.InitializeComponent();
        }
        
        public new global::Morph.CSContracts.Commands.DropboxCommandDownloadFiles GetCommand() {
            return ((global::Morph.CSContracts.Commands.DropboxCommandDownloadFiles)(base.GetCommand()));
        }
        
        public override void ShowProperties() {
            // The notice is visible only while the action's first input is not calculated.
            global::Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!this.Action.IsFirstInputCalculated, new global::System.Windows.UIElement[] {
                        this.firstInputNotice});
            // The offered column names come from the first input together with the command's
            // current column name, which starts as the selection.
            this.fileListColumnSelector.LoadItemsFromStrings(global::Morph.CSContracts.MetaDataset.GetKnownColumnNames(this.Action.FirstInput, this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName, false);
            this.SetLocalFolderPath(this.GetCommand().LocalFolderPath.Clone());
            OnFileBrowserSet();
        }
        
        public override void GetPropertyChanges(NamedItemCollection b) {
            // In C#, != on strings compares their text, so a reselected identical name records no
            // change.
            if ((this.GetFileListColumnName() != this.GetCommand().FileListColumnName)) {
                b.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548541275), this.GetCommand().FileListColumnName, this.GetFileListColumnName());
            }
            if ((this.GetLocalFolderPath().Equals(this.GetCommand().LocalFolderPath) == false)) {
                b.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548544456), this.GetCommand().LocalFolderPath, this.GetLocalFolderPath());
            }
        }
        
        /// <summary>
        /// Both values are written back even when unchanged, with no comparison against the
        /// command.
        /// </summary>
        public override void Apply() {
            this.GetCommand().FileListColumnName = this.GetFileListColumnName();
            this.GetCommand().LocalFolderPath = this.GetLocalFolderPath();
        }
        
        private string GetFileListColumnName() {
            return this.fileListColumnSelector.SelectedValue;
        }
        
        private global::Morph.CSContracts.TypifiedPath GetLocalFolderPath() {
            return this.localFolderPathControl.TypifiedPath;
        }
        
        private void SetLocalFolderPath(global::Morph.CSContracts.TypifiedPath b) {
            // Passes the first input so the path control can work with its column names.
            this.localFolderPathControl.SetTypifiedPathWithColumnNames(b, this.GetFirstInput());
        }
    }
}
