/*
 * Edits the settings of an unzip command: the zip file path, the destination folder, whether to
 * create that folder, and what to do when a file already exists. SetProperties copies the
 * command's values into the input controls. ValidateInputs checks the two path inputs.
 * RecordChanges compares each control with the command and logs every difference with its old and
 * new value, and SaveToCommand writes the controls back. RecordChanges must run before
 * SaveToCommand, because once the command is overwritten there are no differences left to log.
 */
using System;
using System.Windows;

using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace AnalysisViews
{
    internal sealed partial class UnzipProperties : CommandEditorBase
    {
        public UnzipProperties(FileCommandUnzip command)
                    : base (command)
        {
            this.InitializeComponent();
        }

        public FileCommandUnzip GetCommand()
        {
            // The constructor accepts only a FileCommandUnzip, so the command kept by the base
            // class is cast back to that type.
            return (FileCommandUnzip) GetBaseCommand();
        }
        public override void SetProperties()
        {
            // The path setters also pass the column collection to the path inputs, so column names
            // are available when editing a path.
            SetFilePath(        GetCommand().FilePath.Clone());
            SetFolderPath(      GetCommand().FolderPath.Clone());
            SetCreateFolder(    GetCommand().CreateFolderIfDoesntExist);
            SetFileExistsOption(GetCommand().FileExistsOption);
        }
        public override void RecordChanges(ChangeRecorder logger)
        {
            // Each field is logged under its property name with the command's current value as the
            // old value and the control's value as the new one.
            if (GetFilePath().Equals(GetCommand().FilePath) == false)
            {
                logger.LogVariableChange(GetCommand(), "FilePath",
                    GetCommand().FilePath, GetFilePath());
            }
            if (GetFolderPath().Equals(GetCommand().FolderPath) == false)
            {
                logger.LogVariableChange(GetCommand(), "FolderPath",
                    GetCommand().FolderPath, GetFolderPath());
            }
            if (GetCreateFolder() != GetCommand().CreateFolderIfDoesntExist)
            {
                logger.LogVariableChange(GetCommand(), "CreateFolderIfDoesntExist",
                    GetCommand().CreateFolderIfDoesntExist, GetCreateFolder());
            }
            if (GetFileExistsOption() != GetCommand().FileExistsOption)
            {
                logger.LogVariableChange(GetCommand(), "FileExistsOption",
                    GetCommand().FileExistsOption, GetFileExistsOption());
            }
        }
        public override void SaveToCommand()
        {
            GetCommand().FilePath = GetFilePath();
            GetCommand().FolderPath = GetFolderPath();
            GetCommand().CreateFolderIfDoesntExist = GetCreateFolder();
            GetCommand().FileExistsOption = GetFileExistsOption();
        }
        public override bool ValidateInputs()
        {
            // Stops at the first failing path input, so a bad zip path is reported before the
            // folder path is checked.
            if (FilePathInput.Validate ("Zip File Path", null) == false)
            {
                return false;
            }
            if (FolderPathInput.Validate ("Folder Path To Create", null) == false)
            {
                return false;
            }
            return true;
        }
        public override bool IsRelativePathValid()
        {
            // Only the zip file path is checked as a relative path; the folder path is not.
            return FilePathInput.ValidateRelativePath();
        }
        private TypifiedPath GetFilePath()
        {
            return FilePathInput.TypifiedPath;
        }
        private void SetFilePath(TypifiedPath value)
        {
            FilePathInput.SetTypfiedPathWithColumnNames (value, GetColumnsCollection());
        }
        private TypifiedPath GetFolderPath()
        {
            return FolderPathInput.TypifiedPath;
        }
        private void SetFolderPath(TypifiedPath value)
        {
            FolderPathInput.SetTypfiedPathWithColumnNames(value, GetColumnsCollection());
        }
        private bool GetCreateFolder()
        {
            return CreateFolderToggle.IsChecked.Value;
        }
        private void SetCreateFolder (bool value)
        {
            CreateFolderToggle.IsChecked = value;
        }
        private FileExistsOptionWithRename GetFileExistsOption()
        {
            // The selector's item order has to match the enum's numeric values, since index 0 maps
            // to value 0, index 1 to value 1, and so on.
            return (FileExistsOptionWithRename)FileExistsSelector.SelectedIndex;
        }
        private void SetFileExistsOption (FileExistsOptionWithRename value)
        {
            // This is the reverse of the cast above, so an enum value selects the item at the same
            // position.
            FileExistsSelector.SelectedIndex = (int)value;
        }
        // ===================================
    }
}
