/*
 * Edits a delete-folder command: the folder path and what to do when the folder does not exist.
 * ShowProperties puts both values into their controls. GetPropertyChanges adds an old/new entry
 * for each one whose control value differs from the command's, and Apply copies both onto the
 * command. The controls hold the pending edits, and the private properties read and write them
 * directly.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for FileCommandDeleteFolderControl.xaml
    /// </summary>
    internal partial class FileCommandDeleteFolderControl : PropertiesPanelBase
    {
        public FileCommandDeleteFolderControl(FileCommandDeleteFolder command) : base(command)
        {
            this.InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            this.rsFolderNotExistsOption.SetEnumOptionsExcept<FailDoNothingOption>(null);
        }

        public FileCommandDeleteFolder CastedCommand
        {
            get { return (FileCommandDeleteFolder)base.GetCommand(); }
        }

        public override void ShowProperties()
        {
            this.FolderPath = this.CastedCommand.FolderPath.Clone();
            this.FolderNotExistsOption = this.CastedCommand.FolderNotExistsOption;
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Each check compares the control's current value with the command's live value, so a
            // property is reported only if the two differ at the time of the call.
            if (!this.FolderPath.Equals(this.CastedCommand.FolderPath))
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.FolderPath),
                    this.CastedCommand.FolderPath,
                    this.FolderPath);
            }

            if (this.FolderNotExistsOption != this.CastedCommand.FolderNotExistsOption)
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.FolderNotExistsOption),
                    this.CastedCommand.FolderNotExistsOption,
                    this.FolderNotExistsOption);
            }
        }

        public override void Apply()
        {
            this.CastedCommand.FolderPath = this.FolderPath;
            this.CastedCommand.FolderNotExistsOption = this.FolderNotExistsOption;
        }

        private TypifiedPath FolderPath
        {
            get { return this.ctlFolderPath.TypifiedPath; }
            set { this.ctlFolderPath.SetTypifiedPathWithColumnNames(value, this.GetFirstInput()); }
        }

        /// <summary>
        /// The box index stands for the enum value itself, both when shown and when read back; for
        /// example, index 0 reads as the member valued 0.
        /// </summary>
        private FailDoNothingOption FolderNotExistsOption
        {
            get { return (FailDoNothingOption)this.rsFolderNotExistsOption.SelectedIndex; }
            set { this.rsFolderNotExistsOption.SelectedIndex = (int)value; }
        }
    }
}
