/*
 * Edits a file rename or clone command through five controls: action, file path, new name, and the
 * not-found and exists choices. LoadControls copies the command into them, and RecordChanges adds
 * a notice for each control that differs from the command. SaveControls writes all five back, and
 * ValidateInput checks the path and the new name. Every combo index is cast straight to its enum,
 * so item order must match the enum values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.CSContracts;

namespace Views
{   
    internal sealed partial class FileRenameEditor : CommandEditorBase
    {
        public FileCommandRename GetCommand()
        {
            return (FileCommandRename)GetCommandBase();
        }

        /// <summary>
        /// The command goes to the base class, which GetCommand reads back through GetCommandBase
        /// and casts.
        /// </summary>
        public FileRenameEditor(FileCommandRename command) : 
            base(command)
        {
            InitializeComponent();

            this.NewNameBox.SelectParameterLabel();
        }

        public override void LoadControls()
        {
            // The action box is read and written through GetSelectedIndex and SetSelectedIndex
            // rather than SelectedIndex.
            this.CloneActionBox.SetSelectedIndex((int)GetCommand().Action);
            this.FilePathBox.TypifiedPath = GetCommand().FilePath.Clone();
            this.NewNameBox.TypifiedText = GetCommand().NewName.Clone();
            this.NotFoundActionBox.SelectedIndex = (int)GetCommand().FileNotFoundAction;
            this.ExistsActionBox.SelectedIndex = (int)GetCommand().FileExistsAction;
        }

        public override void RecordChanges(PropertyChangeList changeNotices)
        {
            // For example, action box index 1 with a stored action of 0 adds "CmdActionType" from
            // 0 to (FileRenameCloneAction)1, while matching fields add nothing.
            if (this.CloneActionBox.GetSelectedIndex() != (int)GetCommand().Action)
            {
                changeNotices.Add(GetCommand(), "CmdActionType", GetCommand().Action, (FileRenameCloneAction)this.CloneActionBox.GetSelectedIndex());
            }

            if (!this.FilePathBox.TypifiedPath.Equals(GetCommand().FilePath))
            {
                changeNotices.Add(GetCommand(), "CmdFilePath", GetCommand().FilePath,this.FilePathBox.TypifiedPath);
            }

            if (!this.NewNameBox.TypifiedText.Equals(GetCommand().NewName))
            {
                changeNotices.Add(GetCommand(), "CmdNewNameFile", GetCommand().NewName,this.NewNameBox.TypifiedText);
            }

            if (this.NotFoundActionBox.SelectedIndex != (int)GetCommand().FileNotFoundAction)
            {
                changeNotices.Add(GetCommand(), "CmdFileNotExists", GetCommand().FileNotFoundAction, (FileNotFoundAction)this.NotFoundActionBox.SelectedIndex);
            }

            if (this.ExistsActionBox.SelectedIndex != (int)GetCommand().FileExistsAction)
            {
                // The exists box maps to FileExistsActionWithRename, not the FileExistsAction used
                // by the other editors.
                changeNotices.Add(GetCommand(), "CmdFileExists", GetCommand().FileExistsAction, (FileExistsActionWithRename)this.ExistsActionBox.SelectedIndex);
            }
        }

        public override void SaveControls()
        {
            GetCommand().Action = (FileRenameCloneAction)this.CloneActionBox.GetSelectedIndex();
            GetCommand().FilePath = this.FilePathBox.TypifiedPath;
            GetCommand().NewName = this.NewNameBox.TypifiedText;
            GetCommand().FileNotFoundAction = (FileNotFoundAction)this.NotFoundActionBox.SelectedIndex;
            GetCommand().FileExistsAction = (FileExistsActionWithRename)this.ExistsActionBox.SelectedIndex;
        }

        public override bool ValidateInput()
        {
                // The path is checked before the name, and the first failure ends validation.
                if (!this.FilePathBox.Validate("NoFilePathSelected", null))
                {
                    return false;
                }

                if (!this.NewNameBox.Validate("NoNewNameSpecified", null))
                {
                    return false;
                }

                return true;

        }

        /// <summary>
        /// The relative-path check is left entirely to the path box.
        /// </summary>
        public override bool ValidateFilePathRelative()
        {
            return this.FilePathBox.ValidateRelativePath();
        }
    }
}
