/*
 * Provides the editor panel for an ODBC import transformation, moving its data source type, data
 * source name, statement, user name and password between the stored transformation and the form's
 * controls. ShowPropertiesOverride loads the stored values into the controls.
 * GetPropertyChangesOverride lists each value that differs, Validate checks the form, and Apply
 * writes the values back. The data source name list depends on the selected type and is rebuilt
 * whenever the type changes.
 */
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using System.Windows.Controls;
using Views;

namespace Morph.Controls.Transformations
{
	/// <summary>
	/// Interaction logic for ImportOdbcTransformationControl.xaml
	/// </summary>
	internal partial class ImportOdbcTransformationControl : ActionEditorBase
	{
		// ********************************************************************************

		/// <summary>
		/// Constructor.
		/// </summary>
		public ImportOdbcTransformationControl()
		{
			// InitializeComponent must run first, because the combo boxes it creates are used on
			// the next line.
			InitializeComponent();

			// Fills the type combo box with the OdbcDataSourceType values.
			cboDataSourceType.Initialize<OdbcDataSourceType>();
		}

		// ********************************************************************************

		/// <summary>
		/// The casted transformation.
		/// </summary>
		public ImportOdbcTransformation CastedTransformation
		{
			get
			{
				// The action is fetched and cast again on every access, so this throws
				// InvalidCastException if the action is not an ImportOdbcTransformation.
				return (ImportOdbcTransformation)GetAction();
			}
		}

		// ********************************************************************************

		/// <summary>
		/// Show the properties of the transformation.
		/// </summary>
		public override void ShowPropertiesOverride()
		{
			// The type is restored before ShowDataSource runs, so the name list is built for the
			// stored type with the stored name preselected; the name is never assigned directly.
			DataSourceType = CastedTransformation.DataSourceType;
			ShowDataSource();
			Statement      = CastedTransformation.Statement;
			UserName       = CastedTransformation.UserName;
			Password       = CastedTransformation.Password;
		}

		/// <summary>
		/// Set the initial focus.
		/// </summary>
		public override void SetInitialFocus()
		{
			cboDataSourceType.Focus();
		}

		/// <summary>
		/// GetPropertyChangesOverride.
		/// </summary>
		public override void GetPropertyChangesOverride( PropertyChangeList propertyChanges )
		{
			// Only values that differ from the stored ones are recorded, each with a looked-up
			// label, the old value and the new value; strings compare by content.
			if( DataSourceType != CastedTransformation.DataSourceType ) propertyChanges.Add( ResourceStrings.Lookup( 1419702147 ), CastedTransformation.DataSourceType, DataSourceType );
			if( DataSourceName != CastedTransformation.DataSourceName ) propertyChanges.Add( ResourceStrings.Lookup( 1419702166 ), CastedTransformation.DataSourceName, DataSourceName );
			if( Statement      != CastedTransformation.Statement      ) propertyChanges.Add( ResourceStrings.Lookup( 1419647466 ), CastedTransformation.Statement     , Statement      );
			if( UserName       != CastedTransformation.UserName       ) propertyChanges.Add( ResourceStrings.Lookup( 1419641093 ), CastedTransformation.UserName      , UserName      );
			if( Password       != CastedTransformation.Password       ) propertyChanges.Add( ResourceStrings.Lookup( 1419651872 ), CastedTransformation.Password      , Password      );
		}
		
		/// <summary>
		/// Apply the properties to the transformation.
		/// </summary>
		public override void Apply()
		{
			CastedTransformation.DataSourceType = DataSourceType;
			CastedTransformation.DataSourceName = DataSourceName;
			CastedTransformation.Statement      = Statement;
			CastedTransformation.UserName       = UserName;
			CastedTransformation.Password       = Password;
		}

		/// <summary>
		/// Validate the current properties.
		/// </summary>
		public override bool Validate()
		{
			// Checks stop at the first failure, so a missing data source selection is reported
			// before a blank statement.
			if( !cboDataSourceName.ValidateSelection( ResourceStrings.Lookup( 1419702185 ), null ) ) { return false; }
			if( !txtStatement     .CheckNotBlank( ResourceStrings.Lookup( 1419647466 ) ) ) { return false; }

			return true;
		}

		// ********************************************************************************

		private void ShowDataSource()
		{
			// The available names are read again for the currently selected type each time this
			// runs.
			var dataSourceList = new CSContracts.DataConnectors.ODBC.OdbcDataSourceList( DataSourceType );

			// The stored name is passed as the preselection, including after a type change, rather
			// than the name selected before the change.
			cboDataSourceName.Initialize( dataSourceList.Names, CastedTransformation.DataSourceName );
		}

		// ********************************************************************************

		private OdbcDataSourceType DataSourceType
		{
			get { return cboDataSourceType.SelectedEnumValue<OdbcDataSourceType>(); }
			set { cboDataSourceType.SelectedValue = value; }
		}

		private string DataSourceName
		{
			get
			{
				// An empty selection gives null rather than an empty string, and that null is what
				// Apply stores.
				if( cboDataSourceName.SelectedValue == null ) return null;

				return cboDataSourceName.SelectedValue.ToString();
			}
			set { cboDataSourceName.SelectedValue = value; }
		}

		private string Statement
		{
			get { return txtStatement.Text; }
			set { txtStatement.Text = value; }
		}

		private string UserName
		{
			// Only the user name is trimmed, so "  sa " is compared and stored as "sa"; the
			// statement and password are kept exactly as typed.
			get { return txtUserName.Text.Trim(); }
			set { txtUserName.Text = value; }
		}

		private string Password
		{
			get { return pwdPassword.Password; }
			set { pwdPassword.Password = value; }
		}

		// ********************************************************************************

		private void cboDataSourceType_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// Changing the type rebuilds the name list so it only offers data sources of that
			// type.
			ShowDataSource();
		}

		// ********************************************************************************
	}

	// ************************************************************************************
}
