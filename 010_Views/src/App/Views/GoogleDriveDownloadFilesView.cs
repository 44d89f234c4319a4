/*
 * Edits a Google Drive download-files command. RefreshFromAction copies the command's file list
 * column name and local folder path into the two controls, ValidateInput checks both, and
 * ApplyChanges writes the control values back. The change-recording override compares the controls
 * with the command, so it has to run before ApplyChanges; after that both sides match and nothing
 * would be recorded.
 */
using Morph.CSContracts.Commands;
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.CSContracts.Database;
using Morph.CSContracts.Localization;

namespace App.Views
{
    internal sealed partial class GoogleDriveDownloadFilesView : CommandEditorBase3
    {
        public GoogleDriveDownloadFilesView(GoogleDriveCommandDownloadFiles command)
            : base(command)
        {
            InitializeComponent();
        }

        public GoogleDriveCommandDownloadFiles GetCommand()
        {
            return (GoogleDriveCommandDownloadFiles)eil();
        }

        public override void RefreshFromAction()
        {
            // The column image is shown only when the action's first input is not calculated.
            WpfUtil.SetVisibility(!((ActionBase)Action).IsFirstInputCalculated, fileListColumnImage);
            fileListColumnSelector.wqu(GridMath.kju(((ActionBase)Action).FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName, false);
            SetLocalFolderPath(GetCommand().LocalFolderPath.Clone());

            __n51513a51dedc85a613042c51();
        }
        public override void __ndda7b0b1370c4647bce9069a(ChangeRecorder recorder)
        {
            if (GetFileListColumnName() != GetCommand().FileListColumnName)
            {
                // Each recorded change carries the command, a property key, and the old value
                // followed by the new one.
                recorder.cxd(GetCommand(), StringResources.bcp(1620334316), GetCommand().FileListColumnName, GetFileListColumnName());
            }

            if (!GetLocalFolderPath().Equals(GetCommand().LocalFolderPath))
            {
                recorder.cxd(GetCommand(), StringResources.bcp(1620332086), GetCommand().LocalFolderPath, GetLocalFolderPath());
            }
        }

        public override void ApplyChanges()
        {
            GetCommand().FileListColumnName = GetFileListColumnName();
            GetCommand().LocalFolderPath = GetLocalFolderPath();
        }

        public override bool ValidateInput()
        {
            // Validation stops at the first failing control, so the folder path is not checked
            // while the column selection is invalid.
            if (!fileListColumnSelector.kig(StringResources.bcp(1620335747), null))
            {
                return false;
            }

            if (!localFolderPathControl.Validate(StringResources.bcp(1620332504), null))
            {
                return false;
            }

            return true;
        }

        #region Private methods

        /// <summary>
        /// The selector's current value feeds both ApplyChanges and the change comparison.
        /// </summary>
        private string GetFileListColumnName()
        {
            return fileListColumnSelector.SelectedValue;
        }

        private Morph.CSContracts.TypifiedPath GetLocalFolderPath()
        {
            return localFolderPathControl.TypifiedPath;
        }

        private void SetLocalFolderPath(Morph.CSContracts.TypifiedPath path)
        {
            localFolderPathControl.SetTypfiedPathWithColumnNames(path, ein());
        }

        #endregion
    }
}
