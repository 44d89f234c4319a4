/*
 * Edits a delete-file command through a path control and a selector for the not-found option.
 * LoadFromCommand copies the command's values into the controls, RecordChanges logs the
 * differences against the command, and SaveToCommand writes the control values back. RecordChanges
 * must run before SaveToCommand, because after saving, the command and controls are equal and
 * nothing would be logged.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace App.Views
{
    internal sealed partial class DeleteFileCommandEditor : FileCommandEditorBase
    {
        public DeleteFileCommandEditor(FileCommandDeleteFile command) : base(command)
        {
            InitializeComponent();
            notFoundOptionSelector.mrc<FileNotFoundOption>();
        }

        public FileCommandDeleteFile GetCommand()
        {
            return (FileCommandDeleteFile)bpk();
        }

        public override void LoadFromCommand()
        {
            // Hands the control the result of FilePath.Clone() rather than the command's own path
            // object.
            SetFilePath(GetCommand().FilePath.Clone());
            SetNotFoundOption(GetCommand().FileNotFoundOption);
        }

        public override void RecordChanges(ChangeLog changes)
        {
            // For each edited value, passes the command, a looked-up key, the old command value
            // and the new control value to the change log.
            if (!GetFilePath().Equals(GetCommand().FilePath))
                changes.jvq(GetCommand(), StringLookup.ehv(1634187302), GetCommand().FilePath, GetFilePath());

            if (GetNotFoundOption() != GetCommand().FileNotFoundOption)
                changes.jvq(GetCommand(), StringLookup.ehv(1634152210), GetCommand().FileNotFoundOption, GetNotFoundOption());
        }

        public override void SaveToCommand()
        {
            GetCommand().FilePath = GetFilePath();
            GetCommand().FileNotFoundOption = GetNotFoundOption();
        }

        public override bool ValidateFilePath()
        {
            // Returns the control's own validation result.
            if (!filePathControl.Validate(StringLookup.ehv(1634143165), null))
                return false;
            return true;
        }

        public override bool __ndefa6683168e85401b3e9854()
        {
            return filePathControl.ValidateRelativePath();
        }

        private TypifiedPath GetFilePath()
        {
            return filePathControl.TypifiedPath;
        }

        private void SetFilePath(TypifiedPath path)
        {
            filePathControl.SetTypfiedPathWithColumnNames(path, bpm());
        }

        private FileNotFoundOption GetNotFoundOption()
        {
            // The selector's item order must match the enum's values: index 0 maps to enum value
            // 0, index 1 to value 1, and so on.
            return (FileNotFoundOption)notFoundOptionSelector.SelectedIndex;
        }

        private void SetNotFoundOption(FileNotFoundOption option)
        {
            notFoundOptionSelector.SelectedIndex = (int)option;
        }
    }
}
