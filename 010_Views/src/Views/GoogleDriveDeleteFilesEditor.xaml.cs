using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Morph.Actions;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Google Drive command to delete files
    /// </summary>
    sealed internal partial class GoogleDriveDeleteFilesEditor : GoogleDriveCommandEditor, IComponentConnector
    {
        /// <summary>
        /// Constructs a new instance of the class.
        /// </summary>
        public GoogleDriveDeleteFilesEditor(GoogleDriveCommandDeleteFiles command)
            : base(command)
        {
            this.InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            this.FileNotFoundSelector.SetEnumOptionsExcept<FileNotFoundOption>(null);
        }

        /// <summary>
        /// Gets the command to edit.
        /// </summary>
        public new GoogleDriveCommandDeleteFiles GetCommand()
        {
            return (GoogleDriveCommandDeleteFiles)base.GetCommand();
        }

        /// <summary>
        /// Shows the properties of the command.
        /// </summary>
        public override void ShowProperties()
        {
            // The warning is shown only when the first input is not calculated, since the column
            // list may then be incomplete.
            WpfUtil.SetVisibility(!this.Action.IsFirstInputCalculated, this.FileListWarning);
            // The current column name is passed in so that it stays listed even if the input does
            // not report it; the false argument is passed through unchanged.
            this.FileColumnSelector.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(this.Action.FirstInput, this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName, false);
            this.SetFileNotFoundOption(this.GetCommand().FileNotFoundOption);
            this.OnFileBrowserSet();
        }

        /// <summary>
        /// Gets changes made to properties by the user.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            // Strings are compared by value, so the same name typed again does not count as a
            // change.
            if (this.GetFileListColumnName() != this.GetCommand().FileListColumnName)
                changes.AddItem(this.GetCommand(), "FileListColumnName", this.GetCommand().FileListColumnName, this.GetFileListColumnName());
            if (this.GetFileNotFoundOption() != this.GetCommand().FileNotFoundOption)
                changes.AddItem(this.GetCommand(), "FileNotFoundOption", this.GetCommand().FileNotFoundOption, this.GetFileNotFoundOption());
        }

        /// <summary>
        /// Applies the changes specified by the user.
        /// </summary>
        public override void Apply()
        {
            this.GetCommand().FileListColumnName = this.GetFileListColumnName();
            this.GetCommand().FileNotFoundOption = this.GetFileNotFoundOption();
        }

        /// <summary>
        /// FileListColumnName
        /// </summary>
        string GetFileListColumnName()
        {
            return this.FileColumnSelector.SelectedValue;
        }

        /// <summary>
        /// FileNotFoundOption
        /// </summary>
        Morph.CSContracts.FileNotFoundOption GetFileNotFoundOption()
        {
            // The selected index is cast straight to the enum; the radio options must keep enum
            // order.
            return (FileNotFoundOption)this.FileNotFoundSelector.SelectedIndex;
        }

        /// <summary>
        /// FileNotFoundOption
        /// </summary>
        void SetFileNotFoundOption(Morph.CSContracts.FileNotFoundOption value)
        {
            this.FileNotFoundSelector.SelectedIndex = (int)value;
        }
    }
}
