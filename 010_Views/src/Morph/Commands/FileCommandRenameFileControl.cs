/*
 * Edits a rename-file command across five settings: the mode, the file path, the new name, and the
 * options for a file not found and for a file that exists. ShowProperties loads each setting into
 * its control. GetPropertyChanges compares all five with the command and records old and new
 * values for each one that differs, and Apply writes all five back. The enum settings live in
 * index-based boxes whose selected index is cast directly to and from the enum.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for FileCommandRenameFileControl.xaml
    /// </summary>
    internal partial class FileCommandRenameFileControl : PropertiesPanelBase
    {
        public FileCommandRenameFileControl(FileCommandRenameFile command) : base(command)
        {
            this.InitializeComponent();
            // Called once in the constructor, before ShowProperties sets the new name.
            this.ctlNewName.HideListOption();
            // Filled from the enum like the boxes below. Its index is read back as a
            // FileNotFoundOption, so the box's order must match the enum's values.
            this.rsFileNotFoundOption.SetEnumOptionsExcept<FileNotFoundOption>(null);
            // The page gives the mode and file-exists boxes no options; they take their enums' members in order, as their
            // selected indexes are cast to the enums.
            this.tsMode.AddItems(System.Enum.GetNames(typeof(FileRenameCloneMode)));
            this.rsFileExistsOption.SetEnumOptionsExcept<FileExistsOptionWithRename>(null);
        }

        public FileCommandRenameFile CastedCommand
        {
            get { return (FileCommandRenameFile)base.GetCommand(); }
        }

        public override void ShowProperties()
        {
            this.Mode = this.CastedCommand.Mode;
            this.FilePath = this.CastedCommand.FilePath.Clone();
            this.NewName = this.CastedCommand.NewName.Clone();
            this.FileNotFoundOption = this.CastedCommand.FileNotFoundOption;
            this.FileExistsOption = this.CastedCommand.FileExistsOption;
        }

        /// <summary>
        /// Makes one AddItem call per differing setting, in the order shown, and none if nothing
        /// changed.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (this.Mode != this.CastedCommand.Mode)
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.Mode),
                    this.CastedCommand.Mode,
                    this.Mode);
            }

            if (!this.FilePath.Equals(this.CastedCommand.FilePath))
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.FilePath),
                    this.CastedCommand.FilePath,
                    this.FilePath);
            }

            if (!this.NewName.Equals(this.CastedCommand.NewName))
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.NewName),
                    this.CastedCommand.NewName,
                    this.NewName);
            }

            if (this.FileNotFoundOption != this.CastedCommand.FileNotFoundOption)
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.FileNotFoundOption),
                    this.CastedCommand.FileNotFoundOption,
                    this.FileNotFoundOption);
            }

            if (this.FileExistsOption != this.CastedCommand.FileExistsOption)
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.FileExistsOption),
                    this.CastedCommand.FileExistsOption,
                    this.FileExistsOption);
            }
        }

        public override void Apply()
        {
            this.CastedCommand.Mode = this.Mode;
            this.CastedCommand.FilePath = this.FilePath;
            this.CastedCommand.NewName = this.NewName;
            this.CastedCommand.FileNotFoundOption = this.FileNotFoundOption;
            this.CastedCommand.FileExistsOption = this.FileExistsOption;
        }

        /// <summary>
        /// Example: a mode member with value 2 selects the third item and reads back as the same
        /// member.
        /// </summary>
        private FileRenameCloneMode Mode
        {
            get { return (FileRenameCloneMode)this.tsMode.SelectedIndex; }
            set { this.tsMode.SelectedIndex = (int)value; }
        }

        private TypifiedPath FilePath
        {
            get { return this.ctlFilePath.TypifiedPath; }
            set { this.ctlFilePath.SetTypifiedPathWithColumnNames(value, this.GetFirstInput()); }
        }

        private TypifiedText NewName
        {
            get { return this.ctlNewName.TypifiedText; }
            // The first input is passed along with the text every time a value is set, as with the
            // file path.
            set { this.ctlNewName.SetValueWithColumns(value, this.GetFirstInput()); }
        }

        private FileNotFoundOption FileNotFoundOption
        {
            get { return (FileNotFoundOption)this.rsFileNotFoundOption.SelectedIndex; }
            set { this.rsFileNotFoundOption.SelectedIndex = (int)value; }
        }

        private FileExistsOptionWithRename FileExistsOption
        {
            get { return (FileExistsOptionWithRename)this.rsFileExistsOption.SelectedIndex; }
            set { this.rsFileExistsOption.SelectedIndex = (int)value; }
        }
    }
}
