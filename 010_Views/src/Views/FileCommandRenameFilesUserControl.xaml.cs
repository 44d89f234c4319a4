/*
 * Edits a rename-files command by binding its file-list column, new-names column and file-exists
 * action to two column boxes and an action combo box. InitializeInputs fills the controls from the
 * command and its first input. ValidateControl checks the selections. RecordChanges logs each
 * changed property with its old and new value, and ApplyChanges copies the control values onto the
 * command. RecordChanges has to run before ApplyChanges, because afterwards the command already
 * matches the controls and no differences would be recorded.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

#nullable enable
namespace Views
{
    /// <summary>
    /// Interaction logic for FileCommandRenameFilesUserControl.xaml
    /// </summary>
    internal sealed partial class RenameFilesEditor : CommandEditorBase
    {
        public RenameFilesEditor(FileCommandRenameFiles actionBase) : base(actionBase)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Narrows the base class's ActionBase to the rename command type that the constructor
        /// takes.
        /// </summary>
        public FileCommandRenameFiles GetCommand()
        {
            return (FileCommandRenameFiles)this.ActionBase;
        }

        public override void InitializeInputs()
        {
            WpfUtil.SetVisibility(!this.ActionBase.IsFirstInputCalculated, calculationWarning);  // mode where table must be connected to the command

            // Each box receives text built by ClipboardHelper from the first input and the
            // command's stored column name, plus that column name itself.
            fileListBox.Initialize(ClipboardHelper.Format(this.ActionBase.FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName);
            newNamesBox.Initialize(ClipboardHelper.Format(this.ActionBase.FirstInput, GetCommand().NewNamesColumnName), GetCommand().NewNamesColumnName);
            
            SetFileExistsAction(GetCommand().FileExistsAction);
        }

        public override void RecordChanges(PropertyChangeList evaluator)
        {
            if (GetFileListColumn() != GetCommand().FileListColumnName)
            {
                evaluator.AddCommandProperty(GetCommand(), "FileListColumnName", GetCommand().FileListColumnName, GetFileListColumn());
            }

            if (GetNewNamesColumn() != GetCommand().NewNamesColumnName)
            {
                evaluator.AddCommandProperty(GetCommand(), "NewNamesColumnName", GetCommand().NewNamesColumnName, GetNewNamesColumn());
            }

            if (GetFileExistsAction() != GetCommand().FileExistsAction)
            {
                evaluator.AddCommandProperty(GetCommand(), "FileExistsAction", GetCommand().FileExistsAction, GetFileExistsAction());
            }
        }

        // transfers GUI to object
        public override void ApplyChanges()
        {
            GetCommand().FileListColumnName = GetFileListColumn();
            GetCommand().NewNamesColumnName = GetNewNamesColumn();
            GetCommand().FileExistsAction = GetFileExistsAction();
        }

        public override bool ValidateControl()
        {
            if (!fileListBox.ValidateSelection("Select the file list column", null))
            {
                return false;
            }
            if (!newNamesBox.ValidateSelection("Select the new file name column", null))
            {
                return false;
            }
            // Both boxes have already passed their selection checks, so this comparison runs on
            // two real selections. Using one column for both the old and the new names is
            // rejected.
            if (GetFileListColumn() == GetNewNamesColumn())
            {
                fileListBox.Focus();
                MessageService.ShowError("The file list and the new names column cannot both be the same.", null);
                return false;
            }

            return true;
        }

        public string GetFileListColumn()
        {
            return fileListBox.SelectedValue;
        }

        public string GetNewNamesColumn()
        {
            return newNamesBox.SelectedValue;
        }

        private FileExistsActionWithRename GetFileExistsAction()
        {
            // Relies on the combo items being in the same order as the enum values, so index 0
            // maps to the enum's zero value, index 1 to the next value, and so on.
            return (FileExistsActionWithRename)existsActionBox.SelectedIndex;
        }

        private void SetFileExistsAction(FileExistsActionWithRename e)
        {
            existsActionBox.SelectedIndex = (int)e;
        }
    }
}
