/*
 * Edits a delete-file command, with the text editor holding the remote file path and a combo box
 * holding the action to take when the file is missing. LoadFromCommand fills both controls,
 * CollectChanges records each value that differs from the command, and ApplyToCommand writes both
 * values back. Validate checks only the path.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
	/// <summary>
	/// Interaction logic for CDDeleteFile.xaml
	/// </summary>
	internal sealed partial class SharePointDeleteFileEditor : CommandEditorBase
	{
		public SharePointDeleteFileEditor( SharePointCommandDeleteFile command ) : base ( command )
		{
			InitializeComponent( );

			TextEditor.SelectParameterLabel( );
			// Unlike the list-files editor, this adornment passes true for both flags of
			// GetGuiText.
			TextEditor.SetAdornment( AppServices.GetImage( ResourceStrings.Lookup( 1419665111 ) ), ResourceStrings.Lookup( 1419665126 ), v => GetGuiText( v, true, true ) );
			// The combo is filled from the enum here, before any load, because the
			// FileNotFoundAction property maps the selected index straight to an enum value.
			FileNotFoundCombo.LoadEnumItems<FileNotFoundAction>( );
		}

		public SharePointCommandDeleteFile GetCommand( ) => (SharePointCommandDeleteFile)GetEditorCommand( );

		public override void LoadFromCommand( )
		{
            RemoteFilePath		    = GetCommand( ).RemoteFilePath.Clone( ) ;
			FileNotFoundAction      = GetCommand( ).FileNotFoundAction;

			RefreshTextPreview( );
		}
		public override void CollectChanges( ChangeRecorder modCmdProps )
		{
			if ( !RemoteFilePath.Equals( GetCommand( ).RemoteFilePath ) )
				modCmdProps.Add(GetCommand( ), "RemoteFilePath", GetCommand( ).RemoteFilePath, RemoteFilePath);
			
			// Enums compare by value, so choosing the same option again records no change.
			if ( FileNotFoundAction != GetCommand( ).FileNotFoundAction )
				modCmdProps.Add(GetCommand( ), "FileNotFoundAction", GetCommand( ).FileNotFoundAction, FileNotFoundAction );
		}
		public override void ApplyToCommand( )
		{
			// Both values are written unconditionally, whether or not they were edited.
			GetCommand( ).RemoteFilePath = RemoteFilePath;
			GetCommand( ).FileNotFoundAction = FileNotFoundAction;
		}
		public override bool Validate( )
		{
			if ( !TextEditor.Validate( "SharePoint file path", null ) )
				return false;

			return true;
		}
		public override void RefreshTextPreview( )
		{
			TextEditor.SetTextBoxState( IsPreviewEnabled( ) );
		}

        private TypifiedText RemoteFilePath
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

        private FileNotFoundAction FileNotFoundAction
        {
            get
            {
                // The selected index is cast straight to the enum, so the combo's item order must
                // match the enum's numeric values.
                return (FileNotFoundAction)FileNotFoundCombo.SelectedIndex;
            }

            set
            {
                // This is the inverse mapping, so the enum value selects the combo item at the
                // same position.
                FileNotFoundCombo.SelectedIndex = (int)value;
            }
        }
    }
}
