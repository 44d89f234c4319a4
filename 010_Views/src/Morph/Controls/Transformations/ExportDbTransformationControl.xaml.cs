/*
 * Edits the settings of an ExportDbAction, which writes rows into a database table.
 * ShowPropertiesOverride copies the action's values into the controls, GetPropertyChangesOverride
 * reports the values that differ from the action, Validate checks the input and Apply writes it
 * back. Most settings are kept only in the controls and are read and written through the private
 * properties at the end. The connector resolved from the selector is held in _dataConnector and
 * passed to the table-name and column-mapping controls. Choosing a different connector, table or
 * mapping mode passes the current connector and table to those controls again.
 */
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


using Morph.CSContracts.Transformations;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts;
using Morph.DataDrivers.Database;
using Morph.CSContracts.Actions;
using Views;



namespace Morph.Controls.Transformations
{
	/// <summary>
	/// Interaction logic for ExportDbTransformationControl.xaml
	/// </summary>
	internal partial class ExportDbActionControl : ActionEditorBase
	{
		/// <summary>
		/// Connector resolved by SetDataConnector, or later by GetSqlDialect if it is still null.
		/// It is null when resolution failed.
		/// </summary>
		private DbDataConnectorBase _dataConnector;

		public ExportDbActionControl ()
		{
			InitializeComponent ();
			// The page gives these boxes no options; they take the enums' members in order, as their selected index is cast to the enum.
			rsColumnMappingMode.LoadEnumItems<ExportDbColumnMappingMode> ();
			rsColumnTypeMismatchOption.LoadEnumItems<ExportDbColumnTypeMismatchOption> ();
			rsBatchFailureOption.LoadEnumItems<ExportDbBatchFailureOption> ();
		}

		/// <summary>
		/// The base Action seen as an ExportDbAction; the cast throws if the action is of another
		/// type.
		/// </summary>
		public ExportDbAction CastedTransformation
		{
			get
			{
				return (ExportDbAction) Action;
			}
		}

		/// <summary>
		/// While each value is loaded, its change handler is detached so that setting it does not
		/// start the handler's work early. After every value is set, SetDataConnector and
		/// SetDbTable pass the connector and table to the child controls once, and the visibility
		/// of messages and controls is then refreshed.
		/// </summary>
		public override void ShowPropertiesOverride ()
		{
			lblMessage.Text = string.Empty;
			
			ConnectorSelection.AutoSelectConnector <DbDataConnectorBase> (CastedTransformation.DataConnectorDefinition, true);

			ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
			// The selector receives a clone of the action's definition rather than the action's
			// own object; the action is updated only in Apply.
			ctlDataConnector.Initialize (ResourceStrings.Lookup (1419644558), GetProject (), CastedTransformation.DataConnectorDefinition.Clone ());
			ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;

			ctlTableName.ValueChanged -= ctlTableName_SelectionChanged;
			TableName = CastedTransformation.TableName.Clone ();
			ctlTableName.ValueChanged += ctlTableName_SelectionChanged;

			rsColumnMappingMode.SelectionChanged -= rsColumnMappingMode_SelectionChanged;
			ColumnMappingMode = CastedTransformation.ColumnMappingMode;
			rsColumnMappingMode.SelectionChanged += rsColumnMappingMode_SelectionChanged;

			// In other modes, loading the mappings waits until the user first switches to
			// Explicit.
			if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
			{
				ctlColumnMappings.LoadMappings (CastedTransformation.ColumnMappings, CastedTransformation.FirstInput);
				_areColumnMappingsInitialized = true;
			}
			
			BatchSize						= CastedTransformation.BatchSize;
			ColumnTypeMismatchOption		= CastedTransformation.ColumnTypeMismatchOption;
			BatchFailureOption				= CastedTransformation.BatchFailureOption;
			UseCustomSql 					= CastedTransformation.UseCustomSql;
			CustomSql 						= CastedTransformation.CustomSql;

			SetDataConnector ();
			SetDbTable ();
			SetVisibilityOfInfoMessages ();
			SetVisibilityOfControls ();
		}

		public override void SetInitialFocus ()
		{
			ctlDataConnector.Focus ();
		}

		/// <summary>
		/// Records an old/new pair only for each value that differs from the action. Column
		/// mappings are compared with NamePairComparer, and only in Explicit mode, so in other
		/// modes mapping edits are not reported.
		/// </summary>
		public override void GetPropertyChangesOverride (PropertyChangeList propertyChanges)
		{
			if (!DataConnectorDefinition.Equals (CastedTransformation.DataConnectorDefinition))
			{
				propertyChanges.Add (nameof (ExportDbAction.DataConnectorDefinition), CastedTransformation.DataConnectorDefinition, DataConnectorDefinition);
			}
			if (!TableName.Equals (CastedTransformation.TableName))
			{
				propertyChanges.Add (CastedTransformation, nameof (ExportDbAction.TableName), CastedTransformation.TableName, TableName);
			}

			if (ColumnMappingMode != CastedTransformation.ColumnMappingMode)
			{
				propertyChanges.Add (nameof (ExportDbAction.ColumnMappingMode), CastedTransformation.ColumnMappingMode, ColumnMappingMode);
			}

			if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit) 
			{
				if (!ctlColumnMappings.GetColumnMappings ().SequenceEqual (CastedTransformation.ColumnMappings, new NamePairComparer ()))
				{
					propertyChanges.Add (nameof (ExportDbAction.ColumnMappings), CastedTransformation.ColumnMappings, ctlColumnMappings.GetColumnMappings ());
				}
			}

			if (BatchSize != CastedTransformation.BatchSize)
			{
				propertyChanges.Add (nameof (ExportDbAction.BatchSize), CastedTransformation.BatchSize, BatchSize);
			}

			if (ColumnTypeMismatchOption != CastedTransformation.ColumnTypeMismatchOption)
			{
				propertyChanges.Add (nameof (ExportDbAction.ColumnTypeMismatchOption), CastedTransformation.ColumnTypeMismatchOption, ColumnTypeMismatchOption);
			}

			if (BatchFailureOption != CastedTransformation.BatchFailureOption)
			{
				propertyChanges.Add (nameof (ExportDbAction.BatchFailureOption), CastedTransformation.BatchFailureOption, BatchFailureOption);
			}

			if (UseCustomSql != CastedTransformation.UseCustomSql)
			{
				propertyChanges.Add (nameof (ExportDbAction.UseCustomSql), CastedTransformation.UseCustomSql, UseCustomSql);
			}
			if (CustomSql != CastedTransformation.CustomSql)
			{
				propertyChanges.Add (nameof (ExportDbAction.CustomSql), CastedTransformation.CustomSql, CustomSql);
			}
		}

		/// <summary>
		/// Mappings are written only in Explicit mode, so the mappings already stored on the action
		/// are kept when another mode is saved.
		/// </summary>
		public override void Apply ()
		{
			CastedTransformation.DataConnectorDefinition 	= DataConnectorDefinition;
			CastedTransformation.TableName 					= TableName;
			CastedTransformation.ColumnMappingMode			= ColumnMappingMode;
			if (CastedTransformation.ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
			{
				CastedTransformation.ColumnMappings 		= ctlColumnMappings.GetColumnMappings ();
			}
			CastedTransformation.BatchSize					= BatchSize;
			CastedTransformation.ColumnTypeMismatchOption   = ColumnTypeMismatchOption;
			CastedTransformation.BatchFailureOption		  	= BatchFailureOption;
			CastedTransformation.UseCustomSql     			= UseCustomSql;
			CastedTransformation.CustomSql  				= CustomSql;

			ctlDataConnector.SetLastAndRecent (true, true);
		}

		/// <summary>
		/// Runs the checks in order and stops at the first failure. Connector, then table name,
		/// then mappings (Explicit mode only), then custom SQL.
		/// </summary>
		public override bool Validate ()
		{
			if (!ctlDataConnector.ValidateRequired (null))
			{
				return false;
			}

			if (!ctlTableName.Validate ("Target table", SelectExportTab))
			{
				return false;
			}

			if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit && !ctlColumnMappings.Validate (SelectExportTab))
			{
				return false;
			}

			// Validate that SQL statement is not empty in the custom SQL mode.
			if (UseCustomSql && string.IsNullOrWhiteSpace (CustomSql))
			{
				// Shows the custom SQL tab and focuses its edit button before the error appears.
				SelectCustomSqlTab ();
				btnEditCustomSql.Focus ();
				MessageService.ShowError (ResourceStrings.Lookup (1419642255), null);
				return false;
			}
			
			return true;
		}

		public override bool UsesDataConnectors
		{
			get
			{
				return true;
			}
		}

		public override void Dispose ()
		{
			ctlTableName.Dispose ();
			ctlColumnMappings.Dispose ();
		}

		/// <summary>
		/// Passed as a callback to the table and mapping validators. It selects the export tab and
		/// calls WpfUtil.DoEvents so that pending UI work runs with that tab selected.
		/// </summary>
		private void SelectExportTab ()
		{
			tabControl.SelectedItem = tbiExport;
			WpfUtil.DoEvents ();
		}

		private void SelectCustomSqlTab ()
		{
			tabControl.SelectedItem = tbiCustomSql;
			WpfUtil.DoEvents ();
		}

		/// <summary>
		/// The error label is shown only when it has text. The container is resized because the
		/// control's height changes.
		/// </summary>
		private void SetVisibilityOfErrorMessages ()
		{
			WpfUtil.SetVisibility (!string.IsNullOrEmpty (lblMessage.Text), lblMessage);
			Container?.Resize ();
		}

		/// <summary>
		/// lblMessage3 is shown only when FlagBatches is chosen and the dialect reports that
		/// flagged batches cannot be rolled back. With no dialect the check returns true, so the
		/// label stays hidden.
		/// </summary>
		private void SetVisibilityOfInfoMessages ()
		{
			WpfUtil.SetVisibility ((BatchFailureOption == ExportDbBatchFailureOption.FlagBatches) && !IsKeepFailedBatchesModeCanBeRolledBack, lblMessage3);
			Container?.Resize ();
		}

		/// <summary>
		/// Set once the action's mappings have been loaded into ctlColumnMappings, so switching
		/// modes again does not load them a second time over the user's edits.
		/// </summary>
		private bool _areColumnMappingsInitialized;

		private void SetVisibilityOfControls ()
		{
			WpfUtil.SetVisibility (UseCustomSql, txtCustomSql, btnEditCustomSql);
			WpfUtil.SetVisibility (ColumnMappingMode == ExportDbColumnMappingMode.Explicit, ctlColumnMappings);

			Container?.Resize ();
		}

		/// <summary>
		/// A new connector can mean a different SQL dialect, so the rollback notice is evaluated
		/// again.
		/// </summary>
		private void ctlDataConnector_SelectionChanged (object sender, EventArgs e)
		{
			SetDataConnector ();
			SetVisibilityOfInfoMessages ();
		}

		private void ctlDataConnector_GetSharedDataConnectorsError (object sender, global::ExceptionEventArgs e)
		{
			// The handler name is put before the exception message; with no exception only the
			// prefix is shown.
			lblMessage.Text = "ctlDataConnector_GetSharedDataConnectorsError: " + e.GetException()?.Message;
			SetVisibilityOfErrorMessages ();
		}

		private void ctlDataConnector_LayoutChanged (object sender, System.EventArgs e)
		{
			Container?.Resize ();
		}


		private void ctlTableName_SelectionChanged (object sender, EventArgs e)
		{
			SetDbTable ();
		}

		/// <summary>
		/// A successful table listing clears any earlier error.
		/// </summary>
		private void ctlTableName_ShowTablesSuccess (object sender, EventArgs e)
		{
			lblMessage.Text = string.Empty;
			SetVisibilityOfErrorMessages ();
		}

		private void ctlTableName_ShowTablesException (object sender, global::ExceptionEventArgs e)
		{
			lblMessage.ShowError (e.GetException (), null, null);
			SetVisibilityOfErrorMessages ();
		}

		private void ctlColumnMappings_ShowDbColumnsSuccess (object sender, EventArgs e)
		{
			lblMessage.Text = string.Empty;
			SetVisibilityOfErrorMessages ();
		}

		private void ctlColumnMappings_ShowDbColumnsException (object sender, ExceptionEventArgs2 e)
		{
			lblMessage.ShowError (e.GetException (), null, null);
			SetVisibilityOfErrorMessages ();
		}

		private void chkUseCustomSql_CheckedUnchecked (object sender, RoutedEventArgs e)
		{
			SetVisibilityOfControls ();
		}

		private void btnEditCustomSql_Click (object sender, RoutedEventArgs e)
		{
			// A null result is treated as no edit. The text is replaced, and a property change is
			// raised, only when the new text differs.
			var newText = Morph.Parameters.ParameterizedTextDialog.ShowParameterizedTextDialog (CustomSql, null, null, Window.GetWindow (this));
			if (newText != null)
			{
				if (CustomSql != newText)
				{
					CustomSql = newText;
					RaisePropertyChanged (System.EventArgs.Empty);
				}
			}
		}

		private void rsBatchFailureOption_SelectionChanged (object sender, ConnectorErrorEventArgs e)
		{
			SetVisibilityOfInfoMessages ();
		}

		/// <summary>
		/// In Explicit mode the mapping control gets the current connector and table, and the
		/// action's mappings are loaded on the first switch only. In other modes the mapping
		/// control is disposed. DoEvents runs after the visibility change so that pending UI work
		/// runs before the mapping control is fed.
		/// </summary>
		private void rsColumnMappingMode_SelectionChanged (object sender, ConnectorErrorEventArgs e)
		{
			SetVisibilityOfControls ();
			WpfUtil.DoEvents ();

			if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit) 
			{
				ctlColumnMappings.SetConnectorAsync (_dataConnector, true);
				ctlColumnMappings.SetTableAsync (ctlTableName.Table, true);

				if (!_areColumnMappingsInitialized)
				{
					ctlColumnMappings.LoadMappings (CastedTransformation.ColumnMappings, CastedTransformation.FirstInput);
					_areColumnMappingsInitialized = true;
				}
			}
			else 
			{
				ctlColumnMappings.Dispose ();
			}
		}

		/// <summary>
		/// The selector's current definition, which is compared with the action and copied to it on
		/// Apply.
		/// </summary>
		public DataConnectorDefinition DataConnectorDefinition
		{
			get
			{
				return ctlDataConnector.DataConnectorDefinition;
			}
		}

		/// <summary>
		/// Resolves the connector and starts table-name initialization without awaiting it; the
		/// mapping control gets the connector only in Explicit mode.
		/// </summary>
		private void SetDataConnector ()
		{
			_dataConnector		= GetDataConnector ();
			_ = ctlTableName.InitializeAsync (_dataConnector, null);
			
			if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
			{
				ctlColumnMappings.SetConnectorAsync (_dataConnector, true);
			}
		}

		private void SetDbTable()
		{
			if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
			{
				ctlColumnMappings.SetTableAsync (ctlTableName.Table, true);
			}
		}

		/// <summary>
		/// Returns null when the selector throws and puts the exception message in lblMessage; on
		/// success it clears the message. The finally block updates the label's visibility on both
		/// paths.
		/// </summary>
		private DbDataConnectorBase GetDataConnector ()
		{
			try
			{
				DbDataConnectorBase DataConnector	= ctlDataConnector.GetDataConnector <DbDataConnectorBase> ();
				lblMessage.Text					= string.Empty;

				return DataConnector;
			}
			catch (Exception e)
			{
				lblMessage.Text = e.Message;
				return null;
			}
			finally
			{
				SetVisibilityOfErrorMessages ();
			}
		}

		/// <summary>
		/// Resolves the connector on first use if it is still null. Returns null when there is no
		/// connector or when creating the dialect throws, and shows the error text.
		/// </summary>
		protected SqlDialectBase GetSqlDialect ()
		{
			try
			{
				if (_dataConnector == null)
				{
					_dataConnector = GetDataConnector ();
				}
				if (_dataConnector == null)
				{
					return null;
				}

				return DataAccessorsFactory.CreateSqlDialect (_dataConnector);
			}
			catch (Exception e)
			{
				lblMessage.Text = e.Message;
				return null;
			}
			finally
			{
				SetVisibilityOfErrorMessages ();
			}
		}
		
		/// <summary>
		/// Returns true when no dialect can be obtained, which keeps the FlagBatches notice hidden.
		/// </summary>
		private bool IsKeepFailedBatchesModeCanBeRolledBack
		{
			get
			{
				var sqlDialect = GetSqlDialect ();
				if (sqlDialect == null)
				{
					return true;
				}

				return DatabaseExportDriver.IsFlagFailedBatchesModeCanBeRolledBack (sqlDialect);
			}
		}

		/// <summary>
		/// The table name held by ctlTableName. The setter starts an asynchronous update and does
		/// not wait for it.
		/// </summary>
		private TypifiedText TableName 
		{ 
			get 
			{ 
				return ctlTableName.GetTypifiedText ();
			} 

			set 
			{ 
				_ = ctlTableName.SetTypifiedTextAsync (value);
			}
		}

		private ExportDbColumnMappingMode ColumnMappingMode
		{
			get 
			{ 
				return (ExportDbColumnMappingMode) rsColumnMappingMode.SelectedIndex;
			}
			set 
			{ 
				rsColumnMappingMode.SelectedIndex = (int) value;
			}
		}
	
		/// <summary>
		/// The combo box holds three sizes: index 0, 1 and 2 stand for 10, 100 and 1000. The setter
		/// maps these back, for example 100 selects index 1. Any other value leaves the current
		/// selection unchanged.
		/// </summary>
		private int BatchSize 
		{ 
			get 
			{ 
				return HelperUtil.Choose (cboBatchSize.SelectedIndex, 10, 100, 1000);
			} 

			set 
			{ 
				switch (value)
				{ 
					case 10:
						cboBatchSize.SelectedIndex = 0;
						break;
					case 100:
						cboBatchSize.SelectedIndex = 1;
						break;
					case 1000:
						cboBatchSize.SelectedIndex = 2;
						break;
				}
			}
		}

		private ExportDbColumnTypeMismatchOption ColumnTypeMismatchOption
		{
			get 
			{ 
				return (ExportDbColumnTypeMismatchOption) rsColumnTypeMismatchOption.SelectedIndex;
			}
			set 
			{ 
				rsColumnTypeMismatchOption.SelectedIndex = (int) value;
			}
		}

		private ExportDbBatchFailureOption BatchFailureOption
		{
			get 
			{ 
				return (ExportDbBatchFailureOption) rsBatchFailureOption.SelectedIndex;
			}
			set 
			{ 
				rsBatchFailureOption.SelectedIndex = (int) value;
			}
		}

		private bool UseCustomSql
		{
			get 
			{ 
				return chkUseCustomSql.IsChecked.Value;
			}
			set 
			{ 
				chkUseCustomSql.IsChecked = value;
			}
		}

		private string CustomSql
		{
			get 
			{ 
				return txtCustomSql.Text;
			}
			set 
			{ 
				txtCustomSql.Text = value;
			}
		}
	}
}
