using System;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.Commands;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.CSContracts;

using Morph.FSContracts;

namespace Views
{
	/// <summary>
	/// Interaction logic for GoogleDriveUploadFilesDialog.
	/// </summary>
	internal sealed partial class GoogleDriveUploadFilesDialog : ActionEditorBase
	{
		#region (InterfaceImplementations)
		#endregion

		#region (ExceptionMessages)
		#endregion

		#region (Identities)
		#endregion

		#region (InternalDefinitions)
		#endregion

		#region (Fields)
		#endregion

		#region (InitializationMethods)        
		public GoogleDriveUploadFilesDialog( GoogleDriveCommandUploadFiles obj )
			: base( obj )
		{
			InitializeComponent();
			folderPathBox.SelectParameterLabel();
			folderPathBox.SetAdornment( AppServices.LoadImage( ResourceStrings.Lookup( 1419665111 ) ), ResourceStrings.Lookup( 1419665319 ), v => ResolveParameters( v, false, false ) );
		}
		#endregion

		#region (PublicAndProtectedMethods)
		/// <summary>
		/// Gets the typified user control context.
		/// </summary>
		/// <returns>The typified user control context.</returns>
		public GoogleDriveCommandUploadFiles GetUploadCommand()
		{
			return (GoogleDriveCommandUploadFiles)this.GetUserControlContext();
		}

		/// <summary>
		/// Initializes the UI (UserInterface) of the user control. Typically called when the inputs are calculated.
		/// </summary>
		public override void InitializeUI()
		{
			// The warning panel is shown only while the first input has not been calculated,
			// because column choices may then be incomplete.
			WpfUtil.SetVisibility( !this.GetUserControlInteractionContext().IsFirstInputCalculated, this.calcWarningPanel );

			columnComboBox.Initialize( ClipboardHelper.Format( this.GetUserControlInteractionContext().FirstInput, GetUploadCommand().FileListColumnName ), GetUploadCommand().FileListColumnName );
			// A clone is passed in so edits in the box do not change the command until
			// UpdateContext. Otherwise UpdateUI would never see a difference.
			SetFolderPath( GetUploadCommand().RemoteFolderPath.Clone() );

			UpdateDynamicUI();
		}

		/// <summary>
		/// Provided it is needed, updates the UI (UserInterface) accordingly.
		/// </summary>
		/// <param name="changes">The list that collects the changed properties.</param>
		public override void UpdateUI( PropertyChangeList changes )
		{
			// Each changed property is recorded with its old and new value, and only properties
			// that differ from the command are recorded.
			if ( GetSelectedColumn() != GetUploadCommand().FileListColumnName )
			{
				changes.Add( GetUploadCommand(), Dsrp.MustChangeItemText, GetUploadCommand().FileListColumnName, GetSelectedColumn() );
			}

			if ( !GetFolderPath().Equals( GetUploadCommand().RemoteFolderPath ) )
			{
				changes.Add( GetUploadCommand(), Dsrp.MustChangeFilePath, GetUploadCommand().RemoteFolderPath, GetFolderPath() );
			}
		}

		/// <summary>
		/// Updates the user control context in the DialogController typified context.
		/// </summary>
		public override void UpdateContext()
		{
			GetUploadCommand().FileListColumnName = GetSelectedColumn();
			GetUploadCommand().RemoteFolderPath = GetFolderPath();
		}

		/// <summary>
		/// Checks if the control is ok.
		/// </summary>
		/// <returns>Returns boolean depending on whether the control is all right.</returns>
		public override bool IsControlOk()
		{
			{
				// Only the column selection is validated here. The folder path is not checked.
				if ( !this.columnComboBox.ValidateSelection( "Check", null ) )
					return false;
			}

			return true;
		}
		#endregion

		#region (PrivateMethods)
		/// <summary>
		/// Updates the UI dynamically.
		/// </summary>
		public override void UpdateDynamicUI()
		{
			// The folder box is enabled only when input is available, since resolving its
			// parameters depends on that input.
			folderPathBox.SetTextBoxState( IsInputAvailable() );
		}

		public string GetSelectedColumn()
		{
			return columnComboBox.SelectedValue;
		}

		private TypifiedText GetFolderPath()
		{
			return folderPathBox.TypifiedText;
		}

		private void SetFolderPath( TypifiedText remoteFolderPath )
		{
			folderPathBox.TypifiedText = remoteFolderPath;
		}
		#endregion

	}
}
