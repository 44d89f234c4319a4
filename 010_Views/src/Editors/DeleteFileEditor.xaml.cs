/*
 * Editor for a delete-file server command. ResetFromCommand loads the command's path and not-found
 * action into the path box and the action selector. ReportChanges records each field that differs
 * from the command, CheckValidity checks the path box, and CopyToCommand writes both values back.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Transformations;

namespace Editors
{
	internal sealed partial class DeleteFileEditor : CommandEditorBase
	{
		public DeleteFileEditor()
		{
			InitializeComponent();
			PathBox.SelectListMode();
		}

		public MorphServerCommandDeleteFile GetCommand()
		{
			return (MorphServerCommandDeleteFile) TypedElement;
		}

		#region DeleteFileEditor Members

		public override void ResetFromCommand( bool reload )
		{
			ServerFilePath = GetCommand().ServerFilePath.Clone();
			FileNotFoundAction = GetCommand().FileNotFoundAction;
		}

		public override void ReportChanges ( ChangeRecorder c )
		{
			if ( ! ServerFilePath.Equals( GetCommand().ServerFilePath ) )
			{
				c.RecordChange( GetCommand() , "Server file path" , GetCommand().ServerFilePath , ServerFilePath );
			}
			if ( ! ( FileNotFoundAction == GetCommand().FileNotFoundAction ) )
			{
				c.RecordChange( GetCommand() , "File not found action" , GetCommand().FileNotFoundAction , FileNotFoundAction );
			}
		}

		public override void CopyToCommand()
		{
			GetCommand().ServerFilePath = ServerFilePath;
			GetCommand().FileNotFoundAction = FileNotFoundAction;
		}

	    public override bool CheckValidity()
	    {
	        // Only the path is validated; the action selector has no check of its own.
	        if ( !this.PathBox.ValidateInput( "Server file path" ) )
	        {
	            return false;
	        }
	        return true;
	    }

	    #endregion

		#region Interface

		private TypifiedText ServerFilePath
		{
		    get
		    {
		        return this.PathBox.TypifiedText;
		    }
			set
			{
			    this.PathBox.TypifiedText = value;
			}
		}

	    /// <summary>
	    /// Stored as the selector's SelectedIndex, so the order of the selector's items must follow
	    /// the enum's numeric values; with nothing selected the index -1 is cast through unchanged.
	    /// </summary>
	    private FileNotFoundAction FileNotFoundAction
		{
			get
			{
				return (FileNotFoundAction) ActionSelector.SelectedIndex;
			}
			set
			{
				ActionSelector.SelectedIndex = (int) value;
			}
		}

		#endregion
	}
}
