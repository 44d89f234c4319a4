/*
 * Edits a delete-files command with a field picker and a not-found option selector.
 * LoadFromCommand fills the picker from the first input's column names and shows the stored
 * values. CollectChanges records each property whose selection differs from the command, and
 * ApplyToCommand writes both selections back. ValidateInput checks only the field picker.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Editors
{
    /// <summary>
    /// Editor that configures a delete files command.
    /// </summary>
    internal sealed partial class FileDeleteFilesEditor : CommandEditorBase
    {
        public FileDeleteFilesEditor(FileCommandDeleteFiles command) : base(command)
        {
            InitializeComponent();
        }

        public override void LoadFromCommand()
        {
            this.FileListSelector.SetColumn(ColumnValues.GetDatasetColumnNames(Action.FirstInput, this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName, false);
            this.FileNotFoundOptionGroupBox_SetOption(this.GetCommand().FileNotFoundOption);
        }

        public override void CollectChanges(ButtonState inspection)
        {
            // Changes are reported only when a value differs, old value first, so an unchanged
            // editor records nothing.
            if (this.GetSelectedFileColumn() != this.GetCommand().FileListColumnName)
            {
                inspection.AddBoundPropertyModified(this.GetCommand(), nameof(FileCommandDeleteFiles.FileListColumnName), this.GetCommand().FileListColumnName, this.GetSelectedFileColumn());
            }

            if (this.GetSelectedNotFoundOption() != this.GetCommand().FileNotFoundOption)
            {
                inspection.AddBoundPropertyModified(this.GetCommand(), nameof(FileCommandDeleteFiles.FileNotFoundOption), this.GetCommand().FileNotFoundOption, this.GetSelectedNotFoundOption());
            }
        }

        public override void ApplyToCommand()
        {
            this.GetCommand().FileListColumnName = this.GetSelectedFileColumn();
            this.GetCommand().FileNotFoundOption = this.GetSelectedNotFoundOption();
        }

        public override bool ValidateInput()
        {
            if (!this.FileListSelector.Validate("File List Field", null))
            {
                return false;
            }

            return true;
        }

        public string GetSelectedFileColumn() => this.FileListSelector.SelectedValue;

        /// <summary>
        /// The selector's index is cast straight to the enum, so the item order must match the
        /// enum's numeric values, as the setter below also assumes.
        /// </summary>
        private FileNotFoundOption GetSelectedNotFoundOption() => (FileNotFoundOption)this.NotFoundSelector.SelectedIndex;

        private void FileNotFoundOptionGroupBox_SetOption(FileNotFoundOption option)
        {
            this.NotFoundSelector.SelectedIndex = (int)option;
        }

        /// <summary>
        /// The constructor only accepts this command type, so the cast holds.
        /// </summary>
        public FileCommandDeleteFiles GetCommand() => (FileCommandDeleteFiles)base.CommandInternal();
    }
}
