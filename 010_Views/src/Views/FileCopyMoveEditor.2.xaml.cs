/*
 * An editor for a copy/move file command that moves its five settings between the command and the
 * dialog controls. PushToControls fills the controls from the command. CollectChanges logs each
 * setting whose control value differs from the command, with the old and new values.
 * ApplyToCommand then writes all five values back. CollectChanges has to run before
 * ApplyToCommand: afterwards the enum settings match the command, so nothing would be logged for
 * them. Validate and IsRelativePathValid hand the path checks to the path controls.
 */
using System;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.CSContracts.Util.Compat;
using Application = System.Windows.Application;

namespace Views
{
    internal sealed partial class FileCopyMoveEditor : CommandEditorBase
    {
        public FileCopyMoveEditor(FileCommandCopyMove command)
            : base(command)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts whatever base command the editor was built with, so the editor works only with a
        /// FileCommandCopyMove.
        /// </summary>
        public FileCommandCopyMove GetCommand() => (FileCommandCopyMove)GetEditedCommand();

        public override void PushToControls()
        {
            SetAction(GetCommand().Action);
            // The control gets the result of Clone rather than the command's own path object.
            SetSourcePath(GetCommand().FilePath.Clone());
            SetDestinationPath(GetCommand().DestinationPath.Clone());
            SetFileNotFoundAction(GetCommand().FileNotFoundAction);
            SetFileExistsAction(GetCommand().FileExistsAction);
        }

        public override void CollectChanges(PropertyChangeList logger)
        {
            // Enum settings are compared with !=, while the path objects are compared with Equals.
            if (GetAction() != GetCommand().Action)
                logger.CommandChanged(GetCommand(), "Action", GetCommand().Action, GetAction());

            if (!GetSourcePath().Equals(GetCommand().FilePath))
                logger.CommandChanged(GetCommand(), "FilePath", GetCommand().FilePath, GetSourcePath());

            if (!GetDestinationPath().Equals(GetCommand().DestinationPath))
                logger.CommandChanged(GetCommand(), "DestinationPath", GetCommand().DestinationPath, GetDestinationPath());

            if (GetFileNotFoundAction() != GetCommand().FileNotFoundAction)
                logger.CommandChanged(GetCommand(), "FileNotFoundAction", GetCommand().FileNotFoundAction, GetFileNotFoundAction());
            
            if (GetFileExistsAction() != GetCommand().FileExistsAction)
                logger.CommandChanged(GetCommand(), "FileExistsAction", GetCommand().FileExistsAction, GetFileExistsAction());
        }

        public override void ApplyToCommand()
        {
            GetCommand().Action = GetAction();
            GetCommand().FilePath = GetSourcePath();
            GetCommand().DestinationPath = GetDestinationPath();
            GetCommand().FileNotFoundAction = GetFileNotFoundAction();
            GetCommand().FileExistsAction = GetFileExistsAction();
        }

        public override bool Validate()
        {
            // Checks stop at the first failure, so the destination is not validated while the
            // source path is invalid. Each control gets its own error-caption key.
            if (!FilePathControl.Validate("ValidateSourcePath.ErrorCaption", null))
                return false;

            if (!DestinationPathControl.Validate("ValidateDestinationPath.ErrorCaption", null))
                return false;

            return true;
        }

        /// <summary>
        /// Only the source path control takes part in the relative-path check.
        /// </summary>
        public override bool IsRelativePathValid()
        {
            return FilePathControl.ValidateRelativePath();
        }

        private FileCopyMoveAction GetAction()
        {
            // The list position is cast straight to the enum, so the list order must match the
            // enum's numeric values. For example, index 1 maps to the member whose value is 1.
            return (FileCopyMoveAction)ActionBox.GetSelectedIndex();
        }

        private void SetAction(FileCopyMoveAction action)
        {
            ActionBox.SetSelectedIndex((int)action);
        }

        private TypifiedPath GetSourcePath()
        {
            return FilePathControl.TypifiedPath;
        }

        private void SetSourcePath(TypifiedPath value)
        {
            FilePathControl.TypifiedPath = value;
        }

        private TypifiedPath GetDestinationPath()
        {
            return DestinationPathControl.TypifiedPath;
        }

        private void SetDestinationPath(TypifiedPath value)
        {
            DestinationPathControl.TypifiedPath = value;
        }

        private FileNotFoundAction GetFileNotFoundAction()
        {
            // The same index-to-enum mapping as the action box applies here and in the
            // exists-action box below.
            return (FileNotFoundAction)NotFoundActionBox.SelectedIndex;
        }

        private void SetFileNotFoundAction(FileNotFoundAction value)
        {
            NotFoundActionBox.SelectedIndex = (int)value;
        }

        private FileExistsActionWithRename GetFileExistsAction()
        {
            return (FileExistsActionWithRename)ExistsActionBox.SelectedIndex;
        }

        private void SetFileExistsAction(FileExistsActionWithRename value)
        {
            ExistsActionBox.SelectedIndex = (int)value;
        }
    }
}
