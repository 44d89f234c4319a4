/*
 * Edits a FileCommandRename through a dialog that shows the command's action, existing file path,
 * new name and the two fallback actions for a missing source or an existing target.
 * LoadFromCommand fills the controls from the command, SaveToCommand writes the control values
 * back, and CompareWithCommand passes each field whose control value differs from the command to a
 * DifferenceSink. The enum fields are stored as selected indices, so each selector's item order
 * must match its enum's numeric order. ValidateForm checks the path first and then the name.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Editors
{
    /// <summary>
    /// Interaction logic for FileRenameDialog.xaml
    /// </summary>
    internal sealed partial class FileRenameDialog : CommandEditorBase
    {
        #region Fields and Constructors

        public FileRenameDialog()
        {
            InitializeComponent();
            this.newNameControl.SelectListMode();
        }


        #endregion

        #region Public members

        public FileCommandRename GetCommand()
        {
            // The cast throws InvalidCastException if the editor was given a command of another
            // type, so this editor only works with rename commands.
            return (FileCommandRename)GetFileCommand();
        }

        #region Set and get control values

        public override void LoadFromCommand()
        {
            SetAction(GetCommand().Action);
            // The path and name are passed to the controls through Clone(), while SaveToCommand
            // later assigns the controls' current objects straight back.
            SetFilePath(GetCommand().FilePath.Clone());
            SetNewName(GetCommand().NewName.Clone());
            SetFileNotFoundAction(GetCommand().FileNotFoundAction);
            SetFileExistsAction(GetCommand().FileExistsAction);
        }

        public override void CompareWithCommand(DifferenceSink d)
        {
            if (GetAction() != GetCommand().Action)
                d.AddDiff(GetCommand(), "Action", GetCommand().Action, GetAction());
            // Path and name are objects compared with Equals, while the three enum fields are
            // compared with != as plain values.
            if (!GetFilePath().Equals(GetCommand().FilePath))
                d.AddDiff(GetCommand(), "FilePath", GetCommand().FilePath, GetFilePath());
            if (!GetNewName().Equals(GetCommand().NewName))
                d.AddDiff(GetCommand(), "NewName", GetCommand().NewName, GetNewName());
            if (GetFileNotFoundAction() != GetCommand().FileNotFoundAction)
                d.AddDiff(GetCommand(), "FileNotFoundAction", GetCommand().FileNotFoundAction, GetFileNotFoundAction());
            if (GetFileExistsAction() != GetCommand().FileExistsAction)
                d.AddDiff(GetCommand(), "FileExistsAction", GetCommand().FileExistsAction, GetFileExistsAction());
        }

        public override void SaveToCommand()
        {
            GetCommand().Action = GetAction();
            GetCommand().FilePath = GetFilePath();
            GetCommand().NewName = GetNewName();
            GetCommand().FileNotFoundAction = GetFileNotFoundAction();
            GetCommand().FileExistsAction = GetFileExistsAction();
        }

        #endregion

        #endregion

        #region Validation

        public override bool ValidateForm()
        {
            // Stops at the first failing control, so a bad path means the new name is not checked
            // at all.
            if (!this.filePathControl.Validate("Existing file (path)"))
                return false;
            if (!this.newNameControl.ValidateInput("New name"))
                return false;

            return true;
        }

        public override bool ValidateRelativePathValues()
        {
            return this.filePathControl.ValidateRelativePath();
        }

        #endregion

        #region Private helper methods

        private FileRenameCloneAction GetAction()
        {
            // The selected index is cast straight to the enum, so index 2 becomes the enum member
            // with value 2, and no range check is made.
            return (FileRenameCloneAction)this.actionSelector.GetSelectedIndex();
        }

        private void SetAction(FileRenameCloneAction action)
        {
            this.actionSelector.SetSelectedIndex((int)action);
        }

        private TypifiedPath GetFilePath()
        {
            return this.filePathControl.TypifiedPath;
        }

        private void SetFilePath(TypifiedPath filePath)
        {
            this.filePathControl.TypifiedPath = filePath;
        }

        private TypifiedText GetNewName()
        {
            return this.newNameControl.TypifiedText;
        }

        private void SetNewName(TypifiedText newNameDefinition)
        {
            this.newNameControl.TypifiedText = newNameDefinition;
        }

        private FileNotFoundAction GetFileNotFoundAction()
        {
            // A WPF ComboBox reports -1 when nothing is selected, and that casts to an undefined
            // FileNotFoundAction without an exception.
            return (FileNotFoundAction)this.notFoundActionCombo.SelectedIndex;
        }

        private void SetFileNotFoundAction(FileNotFoundAction action)
        {
            this.notFoundActionCombo.SelectedIndex = (int)action;
        }

        private FileExistsAction GetFileExistsAction()
        {
            return (FileExistsAction)this.existsActionCombo.SelectedIndex;
        }

        private void SetFileExistsAction(FileExistsAction action)
        {
            this.existsActionCombo.SelectedIndex = (int)action;
        }

        #endregion
    }
}
