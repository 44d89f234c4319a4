/*
 * Edits a delete-files command: which column of the action's first input lists the files, and what
 * happens when a file is not found. ShowProperties fills the column box from the first input's
 * known column names, selects the command's current column, and then sets the not-found option.
 * GetPropertyChanges records each of the two values that differs from the command, and Apply
 * writes both back.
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
    /// Interaction logic for FileCommandDeleteFilesControl.xaml
    /// </summary>
    internal partial class FileCommandDeleteFilesControl : PropertiesPanelBase
    {
        public FileCommandDeleteFilesControl(FileCommandDeleteFiles command) : base(command)
        {
            this.InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            this.rsFileNotFoundOption.SetEnumOptionsExcept<FileNotFoundOption>(null);
        }

        public FileCommandDeleteFiles CastedCommand
        {
            get { return (FileCommandDeleteFiles)base.GetCommand(); }
        }

        public override void ShowProperties()
        {
            // The command's current column name is given both to the known-name lookup and as the
            // item to select.
            this.cboFileListColumnName.LoadItemsFromStrings(
                MetaDataset.GetKnownColumnNames(this.Action.FirstInput, this.CastedCommand.FileListColumnName),
                this.CastedCommand.FileListColumnName,
                false);
            this.FileNotFoundOption = this.CastedCommand.FileNotFoundOption;
        }

        public override void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            // Plain string comparison, which is ordinal and case-sensitive: a column picked as
            // "Path" against a stored "path" counts as a change.
            if (this.FileListColumnName != this.CastedCommand.FileListColumnName)
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.FileListColumnName),
                    this.CastedCommand.FileListColumnName,
                    this.FileListColumnName);
            }

            if (this.FileNotFoundOption != this.CastedCommand.FileNotFoundOption)
            {
                propertyChanges.AddItem(
                    this.CastedCommand,
                    nameof(this.CastedCommand.FileNotFoundOption),
                    this.CastedCommand.FileNotFoundOption,
                    this.FileNotFoundOption);
            }
        }

        public override void Apply()
        {
            this.CastedCommand.FileListColumnName = this.FileListColumnName;
            this.CastedCommand.FileNotFoundOption = this.FileNotFoundOption;
        }

        /// <summary>
        /// Read-only: the selection is set only through LoadItemsFromStrings in ShowProperties.
        /// </summary>
        public string FileListColumnName
        {
            get { return this.cboFileListColumnName.SelectedValue; }
        }

        private FileNotFoundOption FileNotFoundOption
        {
            get { return (FileNotFoundOption)this.rsFileNotFoundOption.SelectedIndex; }
            set { this.rsFileNotFoundOption.SelectedIndex = (int)value; }
        }
    }
}
