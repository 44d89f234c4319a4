/*
 * Edits a delete-files command: which input column holds the file names, and what to do when a
 * file is not found. LoadFromModel fills the controls from the command. RecordChanges compares the
 * controls with the command's stored values, so it must run before SaveToModel overwrites those
 * values, or no differences are found.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    internal sealed partial class GoogleDriveDeleteFilesEditor : CommandEditorControl
    {

        public GoogleDriveDeleteFilesEditor(GoogleDriveCommandDeleteFiles e)
            : base(e)
        {
            InitializeComponent();
        }

        #region Properties

        public GoogleDriveCommandDeleteFiles GetCommand()
        {
            return (GoogleDriveCommandDeleteFiles)eti();
        }

        #endregion

        public override void LoadFromModel()
        {
            // The warning panel shows only while the action's first input has not been calculated.
            WpfUtil.SetVisibility(!((ActionBase)Action).IsFirstInputCalculated, new UIElement[]
            {
                inputWarningPanel
            });
            // The list of choices comes from cfr over the first input, and the stored column name
            // is passed in as the current selection.
            fileListComboBox.ahxd(ActionValueFormatter.cfr(((ActionBase)Action).FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName, false);
            SetFileNotFoundOption(GetCommand().FileNotFoundOption);
            __n8e6ebf980b0a23994745656c();
        }

        public override void RecordChanges(ChangeRecorder e)
        {
            if (GetFileListColumnName() != GetCommand().FileListColumnName)
            {
                // Each record carries the label key plus the old and the new value.
                e.bzm(GetCommand(), "c_ColumnWithFileNames", GetCommand().FileListColumnName, GetFileListColumnName());
            }
            if (GetFileNotFoundOption() != GetCommand().FileNotFoundOption)
            {
                e.bzm(GetCommand(), "c_File_not_found", GetCommand().FileNotFoundOption, GetFileNotFoundOption());
            }
        }

        public override void SaveToModel()
        {
            GetCommand().FileListColumnName = GetFileListColumnName();
            GetCommand().FileNotFoundOption = GetFileNotFoundOption();
        }

        public override bool Validate()
        {
            // Validation rests entirely on byo for the column combo, keyed by the same label used
            // in the change record.
            if (!fileListComboBox.byo("c_ColumnWithFileNames", null))
            {
                return false;
            }
            return true;
        }

        private string GetFileListColumnName()
        {
            return fileListComboBox.SelectedValue;
        }

        private FileNotFoundOption GetFileNotFoundOption()
        {
            // Relies on the combo's items being in the same order as the enum's numeric values; a
            // selected index becomes the enum value with that number.
            return (FileNotFoundOption)fileNotFoundComboBox.SelectedIndex;
        }

        private void SetFileNotFoundOption(FileNotFoundOption e)
        {
            fileNotFoundComboBox.SelectedIndex = (int)e;
        }
    }
}
