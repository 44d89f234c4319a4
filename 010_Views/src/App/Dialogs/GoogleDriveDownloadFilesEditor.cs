/*
 * Edits a Google Drive download-files command through two controls: a column selector for the
 * file-list column name and a path control for the local folder path. ShowProperties loads both
 * from the command, GetPropertyChanges records an old/new modification for each one whose control
 * value differs, and Apply writes both back. Validate gates the dialog on the two controls. The
 * command is always taken by casting the base editor's action, so the editor must be built with a
 * GoogleDriveCommandDownloadFiles.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace App.Dialogs
{
    internal sealed partial class GoogleDriveDownloadFilesEditor : ActionEditorBase
    {
        public GoogleDriveDownloadFilesEditor( GoogleDriveCommandDownloadFiles action )
            : base( action )
        {
            InitializeComponent();
        }

        public GoogleDriveCommandDownloadFiles GetDownloadCommand()
        {
            return (GoogleDriveCommandDownloadFiles)GetAction();
        }

        public override void ShowProperties()
        {
            // The hint shows only while the action's first input is not calculated.
            WpfUtil.SetVisibility( !( (ActionBase)Action ).IsFirstInputCalculated, firstInputHint );

            // Fills the selector from the column names known for the first input's dataset,
            // passing the command's current column name both to that lookup and as the value to
            // show.
            columnSelector.UpdateFromColumns( 
                MetaDataset.GetKnownColumnNames( (MetaDataset)( (ActionBase)Action ).FirstInput, GetDownloadCommand().FileListColumnName ), GetDownloadCommand().FileListColumnName, false
                );

            // A clone is handed over, so the control works on its own path object;
            // GetPropertyChanges later compares the control's path to the command's with Equals.
            SetPath( GetDownloadCommand().LocalFolderPath.Clone() );

            RefreshVisibility();
        }
        public override void GetPropertyChanges( PropertyChangeList changes )
        {
            // String inequality compares by value, so an unchanged name records no change.
            if ( _GetFileListColumnName() != GetDownloadCommand().FileListColumnName )
            {
                changes.Modify(
                    GetDownloadCommand(),
                    nameof(GoogleDriveCommandDownloadFiles.FileListColumnName),
                    GetDownloadCommand().FileListColumnName,
                    _GetFileListColumnName()
                    );
            }
            if ( !_GetPath().Equals( GetDownloadCommand().LocalFolderPath ) )
            {
                changes.Modify( 
                    GetDownloadCommand(),
                    nameof(GoogleDriveCommandDownloadFiles.LocalFolderPath),
                    GetDownloadCommand().LocalFolderPath,
                    _GetPath()
                    );
            }
        }

        /// <summary>
        /// Writes both values unconditionally, unlike GetPropertyChanges, which only reports the
        /// ones that differ.
        /// </summary>
        public override void Apply()
        {
            GetDownloadCommand().FileListColumnName = _GetFileListColumnName();
            GetDownloadCommand().LocalFolderPath = _GetPath();
        }

        public override bool Validate()
        {
            // Checks stop at the first failure, so the folder path is only validated once a column
            // has been chosen.
            if ( !columnSelector.ValidateRequired( StringTable.Get( 1113307301 ), null ) ) return false;
            if ( !outFolderPath.Validate( StringTable.Get( 1113307167 ), null ) ) return false;

            return true;
        }

        private string _GetFileListColumnName()
        {
            return columnSelector.SelectedValue;
        }
        private TypifiedPath _GetPath()
        {
            return outFolderPath.TypifiedPath;
        }
        private void SetPath( TypifiedPath path )
        {
            outFolderPath.SetTypfiedPathWithColumnNames( path, GetCommandInputPropertyColumnNamesAndTypes() );
        }

    }
}
