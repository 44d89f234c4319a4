/*
 * Modal dialog that creates or edits a data connector. The constructor stores the connector type,
 * the connector (null when creating) and a flag. OnInitialized then builds an editor panel
 * specific to the connector type, creates a fresh connector when none was given, and fills the
 * name and note boxes. On confirm, Validate and ApplyChanges write the form into the connector.
 * Depending on the flag, the connector is stored either in the shared connector repository or in
 * the current project's connector list. EditConnector and CreateConnector wrap the
 * show-and-read-result sequence.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

namespace Editors
{
	internal sealed partial class DataConnectorEditor : DialogWindow
	{
		/// <summary>
		/// Connector being edited; null until InitializeDataProviderUi creates one when the dialog
		/// was opened by CreateConnector.
		/// </summary>
		DataConnectorBase connector;
		/// <summary>
		/// Holds the isSharedRepositoryView argument; true routes saves to the shared connector
		/// repository, false to the current project's list.
		/// </summary>
		bool isNew;
		ConnectorInfo connectorType;
		ConnectorEditorPanel DataConnectorBuffer { get; set; }
		/// <summary>
		/// Set only when an existing connector was passed in, and then to that same instance; it
		/// stays null for a newly created one, and that null is what selects automatic naming and
		/// the insert path in ApplyChanges.
		/// </summary>
		DataConnectorBase ResultSettingBase { get; set; }

		public DataConnectorEditor ( ConnectorInfo formElement , DataConnectorBase baseSettings , bool isSharedRepositoryView )
		{
			// These setters run before InitializeComponent because OnInitialized, raised as the
			// XAML loads, already reads the connector type and the connector.
			SetConnectorType( formElement );
			SetConnector( baseSettings );
			SetIsNew( isSharedRepositoryView );

			InitializeComponent();

			Loaded += UiStart;
		}

		public DataConnectorBase GetConnector()
		{
			return connector;
		}

		public void SetConnector( DataConnectorBase value )
		{
			connector = value;
		}

		public bool IsNew()
		{
			return isNew;
		}

		public void SetIsNew( bool value )
		{
			isNew = value;
		}

		public ConnectorInfo GetConnectorType()
		{
			return connectorType;
		}

		public void SetConnectorType( ConnectorInfo value )
		{
			connectorType = value;
		}

		protected override void OnInitialized ( EventArgs e )
		{
			base.OnInitialized( e );

			ResizeMode = ResizeMode.CanResizeWithGrip;
			SizeToContent = SizeToContent.Height;

			Background =
				(Brush) FindResource( "TransformationUiBackgroundBrush" );

			// Must run before InitializeFormElements, which dereferences GetConnector(); for a new
			// connector the object is only created inside InitializeDataProviderUi.
			InitializeDataProviderUi();
			InitializeFormElements();

			NameBox.IsReadOnly = !GetConnector().IsEditable;
			NoteBox.IsReadOnly = !GetConnector().IsEditable;
			WpfUtil.SetVisibility( ( GetConnector().IsEditable ) , EditableButton );
			// A read-only connector hides the editable controls and turns OK into a plain close;
			// BaseDialogWindowLoad then returns false without applying anything.
			if ( !GetConnector().IsEditable )
			{
				OkButton.Content = "Close";
			}
		}

		void UiStart ( object sender , EventArgs e )
		{
			this.BindControl<Button>( "OkButton" , new string[0] );

			WpfUtil.RemoveWindowMinimizeButton( this );
			WpfUtil.RemoveWindowMaximizeButton( this );

			NameBox.Focus();

			// Pinning both limits to the measured height after layout leaves only the width
			// resizable by the grip.
			MinHeight = ActualHeight;
			MaxHeight = ActualHeight;
		}

		void InitializeDataProviderUi ()
		{
			// The panel type comes from the connector info and is built with its parameterless
			// constructor; a type that is not a ConnectorEditorPanel fails at this cast.
			DataConnectorBuffer = 
				(ConnectorEditorPanel) Activator.CreateInstance( GetConnectorType().SettingBaseType );

			DataConnectorBuffer.UseAsSharedRepository( IsNew() );
			DataConnectorBuffer.SetChangedHandler( new CommandCallback( UiStateChangedHandler ) );
			WpfUtil.SetVisibility( DataConnectorBuffer.CanTest , TestPanel );

			WpfUtil.AddToGrid(
				DataConnectorBuffer ,
				ContentGrid ,
				0 ,
				3 ,
				2 ,
				1
				);
			DataConnectorBuffer.TabIndex = 3;
			
			if ( GetConnector() == null )
			{
				SetConnector(
					DataConnectorBase.Create( GetConnectorType().DataConnectorType ) );
			}
			else
			{
				ResultSettingBase = GetConnector();
			}

			this.DataConnectorBuffer.Initialize( GetConnector() );

			// Only a brand-new connector gets an automatically provided name; an existing one
			// keeps its own.
			if ( ResultSettingBase == null )
			{
				DataConnectorBuffer.AutoProvideName( );
			}
		}

		void UiStateChangedHandler ( object sender , SelectionEventArgs e )
		{
			// Text reported by the panel's change callback is shown in the label that otherwise
			// holds the connector's display name.
			ExceptionText = e.Value;
		}

		void BaseDialogWindowLoad ( object sender , RoutedEventArgs e )
		{
			if ( !GetConnector().IsEditable )
			{
				DialogResult = false;
				return;
			}

			// When validation or saving fails, DialogResult is left unset, so the dialog stays
			// open for correction.
			if ( !this.ApplyChanges() )
			{
				return;
			}

			DialogResult = true;
		}

		void TestButtonOnClick ( object sender , RoutedEventArgs e )
		{
			TestConnection();
		}

		string Name
		{
			get
			{
				return NameBox.Text.Trim();
			}
			set
			{
				NameBox.Text = value;
			}
		}

		string Note
		{
			get
			{
				return NoteBox.Text.Trim();
			}
			set
			{
				NoteBox.Text = value;
			}
		}

		string ExceptionText
		{
			get
			{
				return DisplayNameLabel.Text;
			}
			set
			{
				DisplayNameLabel.Text = value;
			}
		}

		void InitializeFormElements()
		{
			Name = GetConnector().Name;
			Note = GetConnector().Note;
			ExceptionText = GetConnector().DisplayName;

			DataConnectorBuffer.ShowProperties();
		}

		public bool Validate()
		{
			if ( !ValidationHelper.CheckDefined( NameBox , "Name" , false , null ) )
			{
				return false;
			}

			// Duplicate names are only checked here for project connectors. Finding the very
			// instance being edited is not a conflict, so keeping an existing connector's name
			// passes. Duplicates in the shared repository surface instead as a constraint
			// violation in ApplyChanges.
			if ( ! IsNew() )
			{
				var dbDataConnector = AppContext.CurrentProject().FindDbDataConnector( Name , false );
				if ( dbDataConnector != null && ! ReferenceEquals( dbDataConnector , ResultSettingBase ) )
				{
					NameBox.Focus();
					MessageBoxUtil.ErrorMessageBox( "The specified name is already in use please supply another one." , null );
					return false;	
				}
			}

			return DataConnectorBuffer.Validate();
		}

		void ApplyFormElements()
		{
			GetConnector().Name = Name;
			GetConnector().Note = Note;

			DataConnectorBuffer.Apply( );
		}

		bool ApplyChanges()
		{
			if ( !Validate() )
			{
				return false;
			}

			// The existing project connector is taken out first; after the form is applied, the
			// same instance is added back in the project branches below.
			if ( !IsNew() && ResultSettingBase != null )
			{
				AppContext.CurrentProject().DataConnectors.Remove( ResultSettingBase );
			}

			ApplyFormElements();

			try
			{
				if ( ResultSettingBase == null )
				{
					// There are four cases. A new shared connector is inserted into the
					// repository, and a new project connector is added to the project and the
					// stage notified. An existing shared connector is updated in the repository,
					// and an existing project connector is re-added. After a repository write the
					// project's shared list is reloaded from the repository.
					if ( IsNew() )
					{
						AppContext.SharedConnectorRepository().Insert(
							GetConnector() ,
							saveChangesToPersistenceStore:
								true
							);
						AppContext.CurrentProject().SharedDataConnectors =
							AppContext.SharedConnectorRepository().GetDataConnectorCollection();
					}
					else
					{
						AppContext.CurrentProject().DataConnectors.Add( GetConnector() );
						AppContext.CurrentStage().NotifyChanged(  );
					}

					ActivityLog.ConnectorCreated( GetConnector().Name , IsNew() );
				}
				else
				{
					if ( IsNew() )
					{
						AppContext.SharedConnectorRepository().Update(
							GetConnector() ,
							saveChangesToPersistenceStore:
								true
							);
						AppContext.CurrentProject().SharedDataConnectors
							= AppContext.SharedConnectorRepository().GetDataConnectorCollection();
					}
					else
					{
						AppContext.CurrentProject().DataConnectors.Add( GetConnector() );
						AppContext.CurrentStage().NotifyChanged(  );
					}
					ActivityLog.ConnectorUpdated( GetConnector().Name , IsNew() );
				}

				return true;
			}
			catch ( Exception exception )
			{
				// A uniqueness violation from the store is reported as a name clash, with focus on
				// the name box; any other exception shows its own message. Either way, returning
				// false keeps the dialog open.
				if ( DataConnectorRepository.IsConstraintViolationException( exception ) )
				{
					NameBox.Focus();
					MessageBoxUtil.ErrorMessageBox( "The specified name is already in use please supply another one." , null );
				}
				else
				{
					MessageBoxUtil.ErrorMessageBox( exception.Message , null );
				}
				return false;
			}
		}

		async void TestConnection ()
		{
			// The whole window is disabled while the panel's test runs, so no edits or second test
			// can start meanwhile.
			IsEnabled = false;
			await DataConnectorBuffer.Test();
			IsEnabled = true;
		}

		public static bool EditConnector ( DataConnectorBase baseSetting , bool isSharedRepositoryView )
		{
			bool dialogValue = true;
			// The connector info is looked up from the runtime type of the given connector.
			var baseDialogWindow = new DataConnectorEditor( ConnectorRegistry.Find( baseSetting.GetType() ) , baseSetting , isSharedRepositoryView );
			bool? dialogResult = baseDialogWindow.ShowDialog();
			// Only a dialog closed with DialogResult true yields true; false or null (closed
			// without a result) both give false.
			if ( dialogResult.GetValueOrDefault() != dialogValue )
			{
				return false;
			}
			return dialogResult.HasValue;
		}

		public static DataConnectorBase CreateConnector ( ConnectorInfo formElement , bool isSharedRepositoryView )
		{
			bool dialogValue = true;
			// Passing null makes the dialog create a new connector of the given type; it is
			// returned only when the dialog ends with true, otherwise null.
			var baseDialogWindow = new DataConnectorEditor( formElement , null , isSharedRepositoryView );
			bool? dialogResult = baseDialogWindow.ShowDialog();
			if ( dialogResult == dialogValue )
			{
				return baseDialogWindow.GetConnector();
			}
			return null;
		}
	}
}
