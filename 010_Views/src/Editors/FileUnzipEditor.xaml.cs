/*
 * Moves four values of a FileCommandUnzip (zip file path, output folder, create-folder flag and
 * file-exists action) between the command held by the base class and this editor's controls.
 * LoadFromCommand fills the controls, ReportChanges records each value that differs from the
 * command, and SaveToCommand writes the control values back. The file-exists choice travels as the
 * combo box's SelectedIndex cast to and from the FileExistsAction enum, so the box's items must
 * stay in the enum's order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

namespace Editors
{
    internal sealed partial class FileUnzipEditor: CommandEditorBase
    {
        public FileUnzipEditor()
        {
            InitializeComponent();
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public FileCommandUnzip GetCommand()
        {
            // The direct cast throws InvalidCastException if the base class holds a command of
            // another type.
            return (FileCommandUnzip)base.Command;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public override void LoadFromCommand()
        {
            // The controls receive the results of Clone rather than the command's own path
            // objects, and ReportChanges later compares the two with Equals.
            this.filePathControl.TypifiedPath = this.GetCommand().FilePath.Clone();
            this.folderPathControl.TypifiedPath = this.GetCommand().FolderPath.Clone();
            // IsChecked is a nullable bool; the .Value reads below throw if it is ever null, and
            // assigning a plain bool here sets it to true or false.
            this.createFolderCheckBox.IsChecked = this.GetCommand().CreateFolderIfDoesntExist;
            // Example: an enum value whose integer is 2 selects the third item in the box.
            this.fileExistsActionBox.SelectedIndex = (int)this.GetCommand().FileExistsAction;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public override void ReportChanges(DifferenceSink changes)
        {
            // Each property is compared on its own and recorded as command, property name, old
            // value and new value; an unchanged property records nothing.
            if (!this.filePathControl.TypifiedPath.Equals(this.GetCommand().FilePath))
            {
                changes.RecordChange(this.GetCommand(), nameof(FileCommandUnzip.FilePath), this.GetCommand().FilePath, this.filePathControl.TypifiedPath);
            }
            if (!this.folderPathControl.TypifiedPath.Equals(this.GetCommand().FolderPath))
            {
                changes.RecordChange(this.GetCommand(), nameof(FileCommandUnzip.FolderPath), this.GetCommand().FolderPath, this.folderPathControl.TypifiedPath);
            }
            if (this.createFolderCheckBox.IsChecked.Value != this.GetCommand().CreateFolderIfDoesntExist)
            {
                changes.RecordChange(this.GetCommand(), nameof(FileCommandUnzip.CreateFolderIfDoesntExist), this.GetCommand().CreateFolderIfDoesntExist, this.createFolderCheckBox.IsChecked.Value);
            }
            if ((FileExistsAction)this.fileExistsActionBox.SelectedIndex != this.GetCommand().FileExistsAction)
            {
                changes.RecordChange(this.GetCommand(), nameof(FileCommandUnzip.FileExistsAction), this.GetCommand().FileExistsAction, (FileExistsAction)this.fileExistsActionBox.SelectedIndex);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public override void SaveToCommand()
        {
            // Assigns the controls' current path objects themselves to the command.
            this.GetCommand().FilePath = this.filePathControl.TypifiedPath;
            this.GetCommand().FolderPath = this.folderPathControl.TypifiedPath;
            this.GetCommand().CreateFolderIfDoesntExist = this.createFolderCheckBox.IsChecked.Value;
            this.GetCommand().FileExistsAction = (FileExistsAction)this.fileExistsActionBox.SelectedIndex;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public override bool ValidateAbsolute()
        {
            // Checking stops at the first failing path; each string is the name passed to that
            // control's Validate.
            if (this.filePathControl.Validate("zip file") == false) return false;
            if (this.folderPathControl.Validate("output folder") == false) return false;

            return true;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public override bool ValidateRelative()
        {
            // Only the zip file path is checked here; the output folder is not.
            return this.filePathControl.ValidateRelativePath();
        }
    }
}
