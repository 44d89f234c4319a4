/*
 * Edits an Airtable update command by keeping its settings in controls while the editor is open.
 * ShowProperties copies the command's values into the controls, GetPropertyChanges records each
 * control value that differs from the command, and Apply writes the values back. Column mappings
 * are loaded on request from ctlColumnMappings, and only in the Existing mapping mode.
 * SetDataConnector or SetTable must be called before ShowColumns can load columns for the current
 * connector and table, and each of them clears the mappings-loaded flag. Error text from column
 * loading goes into lblColumnsMessage, which is shown only in Existing mode.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts.Actions;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Database;
using Morph.Wpf.Common.Utils;

namespace Morph.Commands {
	/// <summary>
	/// Interaction logic for AirtableCommandUpdateControl.xaml
	/// </summary>
	internal partial class AirtableCommandUpdateControl : UserControl, IDisposable {
		/// <summary>
		/// Set while ShowProperties pushes command values into the controls, so the mode-change
		/// handler and GetPropertyChanges ignore the changes that loading causes.
		/// </summary>
		private bool _isShowingProperties;
		/// <summary>
		/// True once the command's mappings have been loaded into the mappings control over a live
		/// connection; until then GetPropertyChanges does not compare mappings.
		/// </summary>
		private bool _areColumnMappingsInitialized;

		public AirtableCommandUpdateControl() {
			this.InitializeComponent();
		}

		#region Command control members
		public AirtableCommandAction Action { get; set; }
		public AirtableCommandUpdate Command { get; set; }
		public ActionContainer Container { get; set; }

		/// <summary>
		/// Nothing is shown until both Command and Action are set. Control availability is updated
		/// after the flag is cleared, because the mode handler skipped it during loading.
		/// </summary>
		public void ShowProperties() {
			if (this.Command == null || this.Action == null) {
				return;
			}
			_isShowingProperties = true;
			this.RemoveNotUpdatedRowValues = this.Command.RemoveNotUpdatedRowValues;
			this.DisableAutomaticTypecast = this.Command.DisableAutomaticTypecast;
			this.ColumnMappingMode = this.Command.ColumnMappingMode;
			// Columns are loaded here, since the mode handler returned early while the flag was
			// set.
			if (this.ColumnMappingMode == ExportDbColumnMappingMode.Existing) {
				this.ShowColumns();
			}
			_isShowingProperties = false;
			this.SetAvailabilityOfControls();
		}

		public void GetPropertyChanges(NamedItemCollection propertyChanges) {
			if (_isShowingProperties) {
				return;
			}
			if (this.RemoveNotUpdatedRowValues != this.Command.RemoveNotUpdatedRowValues) {
				propertyChanges.AddItem(this.Command, "RemoveNotUpdatedRowValues", this.Command.RemoveNotUpdatedRowValues, this.RemoveNotUpdatedRowValues);
			}
			if (this.DisableAutomaticTypecast != this.Command.DisableAutomaticTypecast) {
				propertyChanges.AddItem(this.Command, "DisableAutomaticTypecast", this.Command.DisableAutomaticTypecast, this.DisableAutomaticTypecast);
			}
			if (this.ColumnMappingMode != this.Command.ColumnMappingMode) {
				propertyChanges.AddItem(this.Command, "ColumnMappingMode", this.Command.ColumnMappingMode, this.ColumnMappingMode);
			}
			// Mappings are compared only after they have been loaded from the command; otherwise a
			// grid that has not finished loading would be reported as a change.
			if (this.ColumnMappingMode == ExportDbColumnMappingMode.Existing && _areColumnMappingsInitialized && !this.ColumnMappings.SequenceEqual(this.Command.ColumnMappings, new NamePairComparer())) {
				propertyChanges.AddItem(this.Command, "ColumnMappings", this.Command.ColumnMappings, this.ColumnMappings);
			}
		}

		public void Apply() {
			this.Command.RemoveNotUpdatedRowValues = this.RemoveNotUpdatedRowValues;
			this.Command.DisableAutomaticTypecast = this.DisableAutomaticTypecast;
			this.Command.ColumnMappingMode = this.ColumnMappingMode;
			// In other modes the command keeps its previous mappings unchanged.
			if (this.Command.ColumnMappingMode == ExportDbColumnMappingMode.Existing) {
				this.Command.ColumnMappings = this.ColumnMappings;
			}
		}

		public void Dispose() {
			this.ctlColumnMappings.Dispose();
		}
		#endregion

		private void SetVisibilityOfErrorMessages() {
			// The label appears only when it has text and the mode is Existing, so a stale error
			// stays hidden after switching to another mode.
			WpfUtil.SetVisibility(this.ColumnMappingMode == ExportDbColumnMappingMode.Existing && !string.IsNullOrEmpty(this.lblColumnsMessage.Text), this.lblColumnsMessage);
			this.Container.Resize();
		}

		private void SetAvailabilityOfControls() {
			// Showing or hiding controls changes the editor's height, so the container is resized
			// after each change.
			WpfUtil.SetVisibility(this.ColumnMappingMode == ExportDbColumnMappingMode.Existing, new UIElement[] { btnLoadColumns, ctlColumnMappings });
			this.Container.Resize();
		}

		private void ctlColumnMappings_ShowDbColumnsSuccess(object sender, EventArgs e) {
			this.lblColumnsMessage.Text = string.Empty;
			this.SetVisibilityOfErrorMessages();
		}

		private void ctlColumnMappings_ShowDbColumnsException(object sender, ExceptionEventArgs e) {
			this.lblColumnsMessage.SetException(e.GetException(), null, string.Empty);
			this.SetVisibilityOfErrorMessages();
		}

		private void ctlColumnMappings_ShowDbColumnsError(object sender, StringEventArgs e) {
			this.lblColumnsMessage.Text = e.Value;
			this.SetVisibilityOfErrorMessages();
		}

		private void rsColumnMappingMode_SelectionChanged(object sender, StringEventArgs e) {
			if (_isShowingProperties) {
				return;
			}
			this.SetAvailabilityOfControls();
			this.SetVisibilityOfErrorMessages();
			if (this.ColumnMappingMode == ExportDbColumnMappingMode.Existing) {
				this.ShowColumns();
			} else {
				// Leaving Existing mode drops the mappings control's connection; returning to it
				// loads the columns again.
				this.ctlColumnMappings.ResetConnection();
			}
		}

		private void btnLoadColumns_Click(object sender, RoutedEventArgs e) {
			this.ShowColumns();
		}

		public void SetDataConnector(AirtableDataConnector dataConnector) {
			_areColumnMappingsInitialized = false;
			// A new connector invalidates the loaded mappings, so the next ShowColumns reloads
			// them from the command.
			this.ctlColumnMappings.SetConnectorAsync(dataConnector, false);
		}

		public void SetTable(TypifiedText table, Morph.CSContracts.Parameters.ParameterCollection parameters) {
			try {
				_areColumnMappingsInitialized = false;
				// The table name is resolved from parameters and the first input; an empty result
				// clears the table instead of creating a table with no name.
				string tableName = (table.HasValue ? table.GetTextValue(parameters, (MetaDataset)this.Action?.FirstInput, false) : string.Empty);
				if (!string.IsNullOrEmpty(tableName)) {
					this.ctlColumnMappings.SetTableAsync(new DbTable(tableName), false);
				} else {
					this.ctlColumnMappings.SetTableAsync(null, false);
				}
				lblColumnsMessage.Text = string.Empty;
			} catch (Exception ex) {
				// A failure while resolving the name is shown as the columns message instead of
				// being thrown to the caller.
				lblColumnsMessage.Text = ex.Message;
			} finally {
				this.SetVisibilityOfErrorMessages();
			}
		}

		public async void ShowColumns() {
			if (this.ColumnMappingMode != ExportDbColumnMappingMode.Existing) {
				return;
			}
			bool isConnected = await this.ctlColumnMappings.LoadColumnsAsync();
			if (!_areColumnMappingsInitialized) {
				this.ctlColumnMappings.LoadMappings(this.Command.ColumnMappings, this.Action.FirstInput);
				// The flag is set only when connected, so the column mappings of the command are loaded again
				// until the connection is established.
				if (isConnected) {
					_areColumnMappingsInitialized = true;
				}
			}
		}

		#region Control properties

		private bool RemoveNotUpdatedRowValues {
			get { return this.rsNotUpdatedRowValues.SelectedIndex == 1; }
			set { this.rsNotUpdatedRowValues.SelectedIndex = (value ? 1 : 0); }
		}

		private bool DisableAutomaticTypecast {
			get { return this.chkDisableAutomaticTypecast.IsChecked.Value; }
			set { this.chkDisableAutomaticTypecast.IsChecked = value; }
		}

		private ExportDbColumnMappingMode ColumnMappingMode {
			// The radio option order must match the enum values, because the index is cast
			// directly to the mode.
			get { return (ExportDbColumnMappingMode)this.rsColumnMappingMode.SelectedIndex; }
			set { this.rsColumnMappingMode.SelectedIndex = (int)value; }
		}

		private ColumnMappingCollection ColumnMappings {
			get { return this.ctlColumnMappings.GetColumnMappings(); }
		}

		#endregion
	}
}
