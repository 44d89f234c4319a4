/*
 * Edits a rename-files command that takes two columns from the action's first input, one listing
 * the files and one holding the new names, plus an option for files that already exist.
 * ShowProperties shows or hides the lblPrevalidation label, fills both column boxes from the first
 * input's known column names with the command's current choices selected, and sets the option.
 * GetPropertyChanges records each of the three values that differs from the command, and Apply
 * writes them back.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Morph.Commands
{
    /// <summary>
    /// Interaction logic for FileCommandRenameFilesControl.xaml
    /// </summary>
    internal partial class FileCommandRenameFilesControl : PropertiesPanelBase
    {
        public FileCommandRenameFilesControl(FileCommandRenameFiles command) : base(command)
        {
            this.InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            this.rsFileExistsOption.SetEnumOptionsExcept<FileExistsOptionWithRename>(null);
        }

        public FileCommandRenameFiles CastedCommand
        {
            get { return (FileCommandRenameFiles)base.GetCommand(); }
        }

        public override void ShowProperties()
        {
            // The label is driven by the negated flag, so it tracks whether the first input is
            // calculated and is refreshed every time the properties are shown.
            WpfUtil.SetVisibility(!this.Action.IsFirstInputCalculated, this.lblPrevalidation);

            this.cboFileListColumnName.LoadItemsFromStrings(
                MetaDataset.GetKnownColumnNames(this.Action.FirstInput, this.CastedCommand.FileListColumnName),
                this.CastedCommand.FileListColumnName,
                false);

            // Loaded the same way as the file list box but from its own current value; nothing
            // here stops both boxes from selecting the same column.
            this.cboNewNamesColumnName.LoadItemsFromStrings(
                MetaDataset.GetKnownColumnNames(this.Action.FirstInput, this.CastedCommand.NewNamesColumnName),
                this.CastedCommand.NewNamesColumnName,
                false);

            this.FileExistsOption = this.CastedCommand.FileExistsOption;
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (this.FileListColumnName != this.CastedCommand.FileListColumnName)
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.FileListColumnName),
                    this.CastedCommand.FileListColumnName,
                    this.FileListColumnName);
            }

            // This string comparison is case-sensitive too, and a null selection counts as
            // different from a non-null stored name.
            if (this.NewNamesColumnName != this.CastedCommand.NewNamesColumnName)
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.NewNamesColumnName),
                    this.CastedCommand.NewNamesColumnName,
                    this.NewNamesColumnName);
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
            this.CastedCommand.FileListColumnName = this.FileListColumnName;
            this.CastedCommand.NewNamesColumnName = this.NewNamesColumnName;
            this.CastedCommand.FileExistsOption = this.FileExistsOption;
        }

        /// <summary>
        /// No setter: both column names are set only through LoadItemsFromStrings in
        /// ShowProperties, and Apply reads them straight from the boxes.
        /// </summary>
        public string FileListColumnName
        {
            get { return this.cboFileListColumnName.SelectedValue; }
        }

        public string NewNamesColumnName
        {
            get { return this.cboNewNamesColumnName.SelectedValue; }
        }

        private FileExistsOptionWithRename FileExistsOption
        {
            get { return (FileExistsOptionWithRename)this.rsFileExistsOption.SelectedIndex; }
            set { this.rsFileExistsOption.SelectedIndex = (int)value; }
        }
    }
}
