/*
 * Binds a dialog to a clean-folder command, with the folder path held by the path input and the
 * subfolder option by the combo box's selected index. LoadFromCommand fills the controls,
 * CollectChanges records each differing value against the unchanged command, and ApplyToCommand
 * then writes both values back, so CollectChanges has to run before ApplyToCommand or it finds
 * nothing to record.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views {
    internal sealed partial class CleanFolderDialog : CommandDialogBase {
        public CleanFolderDialog(FileCommandCleanFolder command) : base(command) {
            InitializeComponent();
        }

        public FileCommandCleanFolder GetCommand() {
            return (FileCommandCleanFolder)GetEditedCommand();
        }

        public override void LoadFromCommand() {
            // The control gets the result of Clone rather than the command's own path object, and
            // CollectChanges later compares the two with Equals.
            TypifiedPath = GetCommand().FolderPath.Clone();
            CleanSubfoldersOption = GetCommand().CleanSubfoldersOption;
        }

        public override void CollectChanges(ChangeRecorder changes) {
            if (!TypifiedPath.Equals(GetCommand().FolderPath)) {
                changes.RecordChange(GetCommand(), "CleanFolderPath", GetCommand().FolderPath, TypifiedPath);
            }

            if (CleanSubfoldersOption != GetCommand().CleanSubfoldersOption) {
                changes.RecordChange(GetCommand(), "CleanSubfoldersOption", GetCommand().CleanSubfoldersOption, CleanSubfoldersOption);
            }
        }

        public override void ApplyToCommand() {
            GetCommand().FolderPath = TypifiedPath;
            GetCommand().CleanSubfoldersOption = CleanSubfoldersOption;
        }

        public override bool Validate() {
            if (!pathInput.Validate("CleanFolder Task", null))
                return false;

            return true;
        }

        private TypifiedPath TypifiedPath {
            get { return pathInput.TypifiedPath; }
            set { pathInput.TypifiedPath = value; }
        }

        private CleanSubfoldersOption CleanSubfoldersOption {
            // The enum value is the combo box index, so the item order must match the enum's
            // numeric values; with nothing selected WPF reports -1.
            get { return (CleanSubfoldersOption)cleanOptionBox.SelectedIndex; }
            set { cleanOptionBox.SelectedIndex = (int)value; }
        }
    }
}
