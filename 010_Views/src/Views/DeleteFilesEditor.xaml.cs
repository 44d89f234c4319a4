/*
 * Edits a delete-files command through a column combo box and a file-not-found action list.
 * __nc0cc4973de629e864400a400 copies the command's values into the controls, and
 * __nb6a455e7cfebe2944e034514 checks the column selection. __n990fd7df470cafb3b8d26ecc reports
 * each field whose control value differs from the command's, and __nbbcabfe3e87421160183bca0
 * writes both control values back. All of them reach the command through DeleteFilesCommand, which
 * casts the object returned by bkn, so that object must be a FileCommandDeleteFiles.
 */
namespace Views {
    internal sealed partial class DeleteFilesEditor : CommandEditorBase {
        
        public DeleteFilesEditor(Morph.CSContracts.Commands.FileCommandDeleteFiles e) : 
                base(e) {
            this.InitializeComponent();
        }
        
        public Morph.CSContracts.Commands.FileCommandDeleteFiles DeleteFilesCommand() {
            return ((Morph.CSContracts.Commands.FileCommandDeleteFiles)(this.bkn()));
        }
        
        public override void __nc0cc4973de629e864400a400() {
            // The combo box is built from the first input of the action returned by bkr, formatted
            // by ClipboardHelper with the stored column name, and the stored name is passed again
            // as the value to start from.
            this.fileListColumnComboBox.Initialize(ClipboardHelper.Format(((Morph.CSContracts.Transformations.ActionBase)(this.bkr())).FirstInput, this.DeleteFilesCommand().FileListColumnName), this.DeleteFilesCommand().FileListColumnName);
            this.SetFileNotFoundAction(this.DeleteFilesCommand().FileNotFoundAction);
        }
        
        public override void __n990fd7df470cafb3b8d26ecc(PropertyChangeList e) {
            // Each field is compared on its own, so changing only the action adds one entry, and
            // nothing is added when both match.
            if ((this.SelectedFileListColumn() != this.DeleteFilesCommand().FileListColumnName)) {
                e.agk(this.DeleteFilesCommand(), ResourceStrings.Lookup(1419661029), this.DeleteFilesCommand().FileListColumnName, this.SelectedFileListColumn());
            }
            if ((this.SelectedFileNotFoundAction() != this.DeleteFilesCommand().FileNotFoundAction)) {
                e.agk(this.DeleteFilesCommand(), ResourceStrings.Lookup(1419665040), ((object)(this.DeleteFilesCommand().FileNotFoundAction)), ((object)(this.SelectedFileNotFoundAction())));
            }
        }
        
        public override void __nbbcabfe3e87421160183bca0() {
            this.DeleteFilesCommand().FileListColumnName = this.SelectedFileListColumn();
            this.DeleteFilesCommand().FileNotFoundAction = this.SelectedFileNotFoundAction();
        }
        
        public override bool __nb6a455e7cfebe2944e034514() {
            if ((this.fileListColumnComboBox.ValidateSelection(ResourceStrings.Lookup(1419661052), null) == false)) {
                return false;
            }
            return true;
        }
        
        public string SelectedFileListColumn() {
            return this.fileListColumnComboBox.SelectedValue;
        }
        
        private Morph.CSContracts.FileNotFoundAction SelectedFileNotFoundAction() {
            // The action comes from the list's position, so the list items must stay in the same
            // order as the enum's numeric values.
            return ((Morph.CSContracts.FileNotFoundAction)(this.fileNotFoundActionList.SelectedIndex));
        }
        
        private void SetFileNotFoundAction(Morph.CSContracts.FileNotFoundAction e) {
            this.fileNotFoundActionList.SelectedIndex = ((int)(e));
        }
    }
}
