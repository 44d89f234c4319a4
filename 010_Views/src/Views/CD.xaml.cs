/*
 * Edits a list-files command through a text editor that holds the remote folder path and a column
 * selector that holds the file columns. LoadFromCommand fills both controls from the command,
 * CollectChanges records each value that differs from the command, and ApplyToCommand writes both
 * values back. Validate checks only the column selector.
 */
using System;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Transformations;

namespace Views
{
	/// <summary>
	/// Interaction logic for CD.xaml
	/// </summary>
	internal sealed partial class GoogleDriveListFilesEditor : ActionDialogBase
    {
		public GoogleDriveListFilesEditor( GoogleDriveCommandListFiles command ) : base( command )
		{
			InitializeComponent( );

			TextEditor.SelectParameterLabel( );
			// The adornment's text comes from the one-argument GetGuiText below, which passes
			// false for both flags of the base overload.
			TextEditor.SetAdornment( AppServices.GetImage( ResourceStrings.Lookup( 1419665111 ) ), ResourceStrings.Lookup( 1419665319 ), GetGuiText );
		}

		public GoogleDriveCommandListFiles GetCommand( ) => (GoogleDriveCommandListFiles)GetEditorCommand( );

		public override void LoadFromCommand( )
		{
            FolderPath      = GetCommand( ).RemoteFolderPath.Clone( );
            ColumnSelector.SetCheckedItems<FileColumn, FileColumnCollection>( GetCommand( ).Columns, new FileColumn[] { FileColumn.FileName } );

			RefreshTextPreview( );
		}

		public override void CollectChanges( ChangeRecorder modCmdProps )
		{
            // Each differing property is recorded under its property name with its old and new
            // value, so a dialog closed with no edits records nothing.
            if (!FolderPath.Equals(GetCommand( ).RemoteFolderPath))
                modCmdProps.Add(GetCommand( ), "RemoteFolderPath", GetCommand( ).RemoteFolderPath, FolderPath);
			
			// SequenceEqual compares in order, so the same columns in a different order count as a
			// change.
			if ( !GetCommand( ).Columns.SequenceEqual( FileColumns ) )
				modCmdProps.Add(GetCommand( ), "Columns", GetCommand( ).Columns, FileColumns );
		}

		public override void ApplyToCommand( )
		{
			// Values are assigned directly, without the comparisons that CollectChanges makes.
			GetCommand( ).RemoteFolderPath = FolderPath;
			GetCommand( ).Columns = FileColumns;
		}

		public override bool Validate( )
		{
			if ( !ColumnSelector.Validate( ResourceStrings.Lookup( 1419661540 ) ) )
				return false;

			return true;
		}

		public override void RefreshTextPreview( )
		{
			TextEditor.SetTextBoxState( IsPreviewEnabled( ) );
		}

		private string GetGuiText( string filterStr )
		{
            return GetGuiText( filterStr, false, false );
		}

        private TypifiedText FolderPath
        {
            get
            {
                return this.TextEditor.TypifiedText;
            }

            set
            {
                this.TextEditor.TypifiedText = value;
            }
        }

        private FileColumnCollection FileColumns
        {
            get
            {
                // Rebuilt from the selector on every read, so each access reflects the items
                // checked at that moment.
                return ColumnSelector.FromDescriptions<FileColumn, FileColumnCollection>( );
            }
        }
    }
}
