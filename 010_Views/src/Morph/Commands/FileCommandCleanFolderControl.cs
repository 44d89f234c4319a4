/*
 * Edits a clean-folder command's folder path and subfolder option through a properties panel.
 * ShowProperties loads the command's values into the path control and the option box.
 * GetPropertyChanges compares what those controls now hold with the command and records each
 * differing property with its old and new value. Apply writes the control values onto the command.
 * The controls hold the pending edits and the private properties only read and write them, so
 * nothing on the command changes until Apply runs.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for FileCommandCleanFolderControl.xaml
    /// </summary>
    internal partial class FileCommandCleanFolderControl : PropertiesPanelBase
    {
        public FileCommandCleanFolderControl(FileCommandCleanFolder command) : base(command)
        {
            this.InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            this.rsCleanSubfoldersOption.SetEnumOptionsExcept<CleanSubfoldersOption>(null);
        }

        public FileCommandCleanFolder CastedCommand
        {
            get { return (FileCommandCleanFolder)base.GetCommand(); }
        }

        public override void ShowProperties()
        {
            this.FolderPath = this.CastedCommand.FolderPath.Clone();
            this.CleanSubfoldersOption = this.CastedCommand.CleanSubfoldersOption;
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Paths are compared with Equals and enum options with !=. Only properties that differ
            // get an entry, so an untouched panel adds nothing.
            if (!this.FolderPath.Equals(this.CastedCommand.FolderPath))
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.FolderPath),
                    this.CastedCommand.FolderPath,
                    this.FolderPath);
            }

            if (this.CleanSubfoldersOption != this.CastedCommand.CleanSubfoldersOption)
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.CleanSubfoldersOption),
                    this.CastedCommand.CleanSubfoldersOption,
                    this.CleanSubfoldersOption);
            }
        }

        public override void Apply()
        {
            this.CastedCommand.FolderPath = this.FolderPath;
            this.CastedCommand.CleanSubfoldersOption = this.CleanSubfoldersOption;
        }

        private TypifiedPath FolderPath
        {
            get { return this.ctlFolderPath.TypifiedPath; }
            // The first input is handed to the path control in the same call as the value, every
            // time a value is set.
            set { this.ctlFolderPath.SetTypifiedPathWithColumnNames(value, this.GetFirstInput()); }
        }

        private CleanSubfoldersOption CleanSubfoldersOption
        {
            get { return (CleanSubfoldersOption)this.rsCleanSubfoldersOption.SelectedIndex; }
            set { this.rsCleanSubfoldersOption.SelectedIndex = (int)value; }
        }
    }
}
