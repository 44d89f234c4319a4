/*
 * Edits a create-folder command: the new folder's name, its parent folder path, and what to do
 * when the folder already exists. ShowProperties fills the name, path and option controls from the
 * command. GetPropertyChanges then checks each of the three against the command and adds an
 * old/new entry for every one that differs. Apply copies all three back, so until it runs the
 * edits live only in the controls.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for FileCommandCreateFolderControl.xaml
    /// </summary>
    internal partial class FileCommandCreateFolderControl : PropertiesPanelBase
    {
        public FileCommandCreateFolderControl(FileCommandCreateFolder command) : base(command)
        {
            this.InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            this.rsFolderExistsOption.SetEnumOptionsExcept<FailDoNothingOption>(null);
            // Runs once at construction, before ShowProperties puts any value into the name
            // control.
            this.ctlFolderName.HideListOption();
        }

        public FileCommandCreateFolder CastedCommand
        {
            get { return (FileCommandCreateFolder)base.GetCommand(); }
        }

        public override void ShowProperties()
        {
            this.FolderName = this.CastedCommand.FolderName.Clone();
            this.ParentFolderPath = this.CastedCommand.ParentFolderPath.Clone();
            this.FolderExistsOption = this.CastedCommand.FolderExistsOption;
        }

        /// <summary>
        /// Must run before Apply. Once Apply has copied the values onto the command, the option
        /// comparison finds them equal and records nothing.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (!this.FolderName.Equals(this.CastedCommand.FolderName))
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.FolderName),
                    this.CastedCommand.FolderName,
                    this.FolderName);
            }

            if (!this.ParentFolderPath.Equals(this.CastedCommand.ParentFolderPath))
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.ParentFolderPath),
                    this.CastedCommand.ParentFolderPath,
                    this.ParentFolderPath);
            }

            if (this.FolderExistsOption != this.CastedCommand.FolderExistsOption)
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.FolderExistsOption),
                    this.CastedCommand.FolderExistsOption,
                    this.FolderExistsOption);
            }
        }

        public override void Apply()
        {
            this.CastedCommand.FolderName = this.FolderName;
            this.CastedCommand.ParentFolderPath = this.ParentFolderPath;
            this.CastedCommand.FolderExistsOption = this.FolderExistsOption;
        }

        private TypifiedText FolderName
        {
            get { return this.ctlFolderName.TypifiedText; }
            // Sets the name text and hands over the first input in the same call, as the path
            // setter below does.
            set { this.ctlFolderName.SetValueWithColumns(value, this.GetFirstInput()); }
        }

        private TypifiedPath ParentFolderPath
        {
            get { return this.ctlParentFolderPath.TypifiedPath; }
            set { this.ctlParentFolderPath.SetTypifiedPathWithColumnNames(value, this.GetFirstInput()); }
        }

        private FailDoNothingOption FolderExistsOption
        {
            get { return (FailDoNothingOption)this.rsFolderExistsOption.SelectedIndex; }
            // Index and enum value are used interchangeably, so this holds only while the enum's
            // members run 0, 1, 2 … in the box's order. For example, a member valued 1 selects the
            // second entry.
            set { this.rsFolderExistsOption.SelectedIndex = (int)value; }
        }
    }
}
