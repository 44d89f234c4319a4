using System;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace App.Views
{
	/// <summary>
	/// This is the user interface to manage the interaction with a command widget.
	/// </summary>
	sealed partial class AmazonListFilesEditor : FolderCommandPageBase
	{
		#region Construction
		/// <summary>
		/// Create an instance of the indicated type.
		/// </summary>
		public AmazonListFilesEditor()
		{
			InitializeComponent();

			remoteFolderEditor.HideChoiceMode();
			remoteFolderEditor.ConfigureTextSuggestions( AppContext2.GetImage( StringResources.Get( 1620353622 ) ), StringResources.Get( 1620332417 ), GetSelectedBucketByName );
			remoteFolderEditor.SetTextCaption( StringResources.Get( 1620332460 ) );
		}

		#endregion
		#region Properties
		/// <summary>
		/// Get the command that is represented within this widget.
		/// </summary>
		public AmazonCommandListFiles GetCommand()
		{
			return (AmazonCommandListFiles) GetCurrentCommand();
		}

		#endregion
		#region Methods - Overrides
		/// <summary>
		/// Start up this control.
		/// </summary>
		/// <param name="cmd"> The command that is represented within this widget. </param>
		/// <param name="progNew"> The program from which this command is executed. </param>
		/// <param name="runtimeAppData"> The runtime to use to upload a file. </param>
		public override void LoadFromCommand( AmazonCommandBase cmd, Project progNew, RuntimeAppData runtimeAppData )
		{
			base.LoadFromCommand( cmd, progNew, runtimeAppData );

			columnsPanel.SetValue( (AmazonS3CommandBase) cmd, progNew, runtimeAppData );
		}

		/// <summary>
		/// Record the changes between the control and the current command.
		/// </summary>
		public override void RecordChanges( ChangeRecorder recorder )
		{
			columnsPanel.RecordChanges( recorder );

			// The remote path is compared with Equals and the columns element by element, so a
			// change is recorded only when a value actually differs.
			if ( !GetRemoteFile().Equals( GetCommand().RemoteFolderPath ) )
			{
				recorder.RecordChange( GetCommand(), "Changed remote path", GetCommand().RemoteFolderPath, GetRemoteFile() );
			}

			if ( !GetCommand().Columns.SequenceEqual( GetColumns() ) )
			{
				recorder.RecordChange( GetCommand(), "Changed columns", GetCommand().Columns, GetColumns() );
			}
		}

		/// <summary>
		/// Update the internal state of the command, according to the current state of the widget.
		/// </summary>
		public override void ApplyChanges()
		{
			// The connection panel stores its contents before the path and columns are written to
			// the command.
			columnsPanel.StoreWidgetContents();
			GetCommand().RemoteFolderPath = GetRemoteFile();
			GetCommand().Columns = GetColumns();
		}

		/// <summary>
		/// Whether the widget's contents can be committed.
		/// </summary>
		public override bool Validate()
		{
			// The checks run in display order: connection, remote folder, then columns. The first
			// failure stops validation, so only one problem is reported at a time.
			if ( !columnsPanel.CanStoreWidgetContents() )
			{
				return false;
			}

			if ( !remoteFolderEditor.ValidateInput( "Bucket name", null ) )
			{
				return false;
			}

			if ( !statusValidator.Validate( "Columns" ) )
			{
				return false;
			}

			return true;
		}

		#endregion
		#region Methods - Event Handlers

		/// <summary>
		/// Cleanup this control.
		/// </summary>
		public override void Dispose()
		{
			// Only the connection panel is disposed here, and the base Dispose is not called.
			columnsPanel.Dispose();
		}

		void Event_RefreshOptions( object sender, EventArgs e )
		{
			UpdateRemoteOptions();
		}

		void UpdateRemoteOptions()
		{
			// Suggestions for the remote folder follow the server options the connection panel
			// currently offers.
			remoteFolderEditor.SetTextSuggestionsEnabled( columnsPanel.GetServerFileOptions() );
		}

		string GetSelectedBucketByName( string str )
		{
			return columnsPanel.CreateSelectedBucketByName( str, false );
		}

		TypifiedText GetRemoteFile()
		{
			return remoteFolderEditor.TypifiedText;
		}

		void SetRemoteFile( TypifiedText value )
		{
			remoteFolderEditor.BindWithMetaData( value, GetMetaDataset() );
		}

		#endregion
	}
}
