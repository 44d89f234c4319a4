/*
 * Edits two settings of an Azure Blob Storage delete-files command: which input column holds the
 * file list, and what to do when a file is not found. ShowProperties copies the command's current
 * values into fileListColumnBox and notFoundOptionBox. GetPropertyChanges records each control
 * value that differs from the command without changing the command. Apply writes both control
 * values back onto it. Each method fetches the command again through GetCommand instead of keeping
 * a copy.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    internal sealed partial class AzureBlobStorageDeleteFilesView : CommandEditorBase
    {
        public AzureBlobStorageDeleteFilesView(AzureBlobStorageCommandDeleteFiles azureCommand)
            : base(azureCommand)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the action that this page is based on.
        /// </summary>
        public AzureBlobStorageCommandDeleteFiles GetCommand()
        {
            // The cast assumes the base holds an AzureBlobStorageCommandDeleteFiles, which the
            // constructor guarantees by passing one; any other type would throw
            // InvalidCastException.
            return (AzureBlobStorageCommandDeleteFiles)jmu();
        }

        /// <summary>
        /// Shows the properties of the action on this page.
        /// </summary>
        public override void ShowProperties()
        {
            // The hint is visible only while the first input is not calculated.
            WpfUtil.SetVisibility(!base.Action.IsFirstInputCalculated, noFilesHint);
            // The stored column name is passed both to GetKnownColumnNames and as the selection,
            // and defaultToFirstValueIfNotFound is false, so a missing name is not silently
            // replaced by the first column.
            fileListColumnBox.wsx(MetaDataset.GetKnownColumnNames(base.Action.FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName, defaultToFirstValueIfNotFound: false);
            SetFileNotFoundOption(GetCommand().FileNotFoundOption);
            __n7084da569289c2616366b182();
        }

        /// <summary>
        /// Gets the new property changes from this page, but does not apply them.
        /// </summary>
        public override void GetPropertyChanges(ChangeCollector propertyChanges)
        {
            // String != compares values, so two nulls count as equal and record no change.
            if (GetFileListColumnName() != GetCommand().FileListColumnName)
            {
                propertyChanges.jeu(GetCommand(), "File List Column", GetCommand().FileListColumnName, GetFileListColumnName());
            }

            if (GetFileNotFoundOption() != GetCommand().FileNotFoundOption)
            {
                propertyChanges.jeu(GetCommand(), "File Not Found Option", GetCommand().FileNotFoundOption, GetFileNotFoundOption());
            }
        }

        /// <summary>
        /// Applies the page properties to the the matching action.
        /// </summary>
        public override void Apply()
        {
            GetCommand().FileListColumnName = GetFileListColumnName();
            GetCommand().FileNotFoundOption = GetFileNotFoundOption();
        }

        private string GetFileListColumnName()
        {
            return fileListColumnBox.SelectedValue;
        }

        private FileNotFoundOption GetFileNotFoundOption()
        {
            // The selected index is cast straight to the enum, so the box's items must be listed
            // in the enum's numeric order; index 0 maps to the value 0.
            return (FileNotFoundOption)notFoundOptionBox.SelectedIndex;
        }

        private void SetFileNotFoundOption(FileNotFoundOption value)
        {
            // This is the reverse of GetFileNotFoundOption, so the same item order applies.
            notFoundOptionBox.SelectedIndex = (int)value;
        }
    }
}
