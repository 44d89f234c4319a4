/*
 * Edits an export-to-Google-Sheets action by loading its connector definition, batch size and mode
 * into the dialog and writing them back. It hands the chosen Google Drive connector to one of two
 * child views, for a new or an existing spreadsheet, depending on the mode. ShowPropertiesOverride
 * fills the controls with the change handlers detached, gives both child views their definitions,
 * then connects. GetPropertyChangesOverride and Apply compare or copy the editor's values against
 * the action and delegate only to the child view of the active mode. Connection errors appear in a
 * message label that is visible only while it has text.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.DataConnectors;
using Views;

namespace Morph.Actions
{
	/// <summary>
	/// Interaction logic for ExportGoogleSheetsTransformationControl.xaml: the editor of the built ExportGoogleSheetsAction
	/// </summary>
	internal partial class ExportGoogleSheetsActionControl : ActionEditorBase
	{
		public ExportGoogleSheetsActionControl()
		{
			InitializeComponent();

			// Give the "Existing" and "New" views a reference to this control
			ctlExisting.ActionControl = this;
			ctlNew.ActionControl = this;
		}

		/// <summary>
		/// The cast throws InvalidCastException if the edited action is not an
		/// ExportGoogleSheetsAction.
		/// </summary>
		public ExportGoogleSheetsAction CastedTransformation
		{
			get { return (ExportGoogleSheetsAction)Action; }
		}

		public async override void ShowPropertiesOverride()
		{
			// Handlers are detached while the controls are loaded so that setting the connector
			// and mode does not fire Connect early; they are reattached once loading is done.
			ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
			tsMode.SelectionChanged -= tsMode_SelectedIndexChanged;

			ConnectorSelection.AutoSelectConnector<GoogleDriveDataConnector>(CastedTransformation.DataConnectorDefinition, false);
			// A clone is passed so that edits in the selector leave the action's definition
			// untouched until Apply copies a clone back.
			ctlDataConnector.Initialize(ResourceStrings.Lookup(1419704370), GetProject(), CastedTransformation.DataConnectorDefinition.Clone());
			this.BatchSize = CastedTransformation.BatchSize;
			this.Mode = CastedTransformation.Mode;
			SetVisibilityOfControls();
			ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;
			tsMode.SelectionChanged += tsMode_SelectedIndexChanged;

			// Give the two modes their settings
			ctlNew.NewGoogleSpreadsheetDefinition = CastedTransformation.NewSpreadsheetDefinition;
			ctlExisting.ExistingGoogleSpreadsheetDefinition = CastedTransformation.ExistingSpreadsheetDefinition;
			ctlNew.ShowProperties();
			ctlExisting.ShowProperties();

			// Connect runs last, after both child views have received their spreadsheet
			// definitions.
			await Connect();
		}

		public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
		{
			// While isRefreshing is set, no changes are reported at all.
			if (isRefreshing)
				return;

			// Data connector definition
			if (!DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition))
				propertyChanges.AddItem(nameof(CastedTransformation.DataConnectorDefinition), CastedTransformation.DataConnectorDefinition, DataConnectorDefinition);

			// Batch
			if (BatchSize != CastedTransformation.BatchSize)
				propertyChanges.AddItem(nameof(CastedTransformation.BatchSize), CastedTransformation.BatchSize, BatchSize);

			// Mode
			if (Mode != CastedTransformation.Mode)
				propertyChanges.AddItem(nameof(CastedTransformation.Mode), CastedTransformation.Mode, Mode);

			// Pass property change operation to the children
			if (this.Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet)
				ctlNew.GetPropertyChanges(propertyChanges);
			else if (this.Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
				ctlExisting.GetPropertyChanges(propertyChanges);
		}

		/// <summary>
		/// Copies the values onto the action, cloning the connector definition so the action and
		/// the selector never share one instance. Only the child view of the active mode applies
		/// its settings; the other view's settings are not written.
		/// </summary>
		public override void Apply()
		{
			// Data connector definition
			CastedTransformation.DataConnectorDefinition = DataConnectorDefinition.Clone();

			// Batch
			CastedTransformation.BatchSize = BatchSize;

			// Mode
			CastedTransformation.Mode = Mode;

			// Pass to the mode that's active
			if (this.Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet)
				ctlNew.Apply();
			else if (this.Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
				ctlExisting.Apply();
		}

		public override bool Validate()
		{
			// Only the connector selection is validated here; the child views' settings are not
			// checked.
			if (!ctlDataConnector.ValidateRequired(null))
				return false;

			return true;
		}

		public override void Dispose()
		{
			// Cancels the pending work of the existing-spreadsheet view only.
			this.ctlExisting.CancelAsync();
		}

		void SetVisibilityOfControls()
		{
			WpfUtil.SetVisibility(!String.IsNullOrEmpty(lblMessage.Text), lblMessage);
			WpfUtil.SetVisibility(Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet, this.ctlNew);
			WpfUtil.SetVisibility(Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet, this.ctlExisting);
			Container?.Resize();
		}

		async void tsMode_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Entering existing mode lists that view's sheets, and leaving it cancels that view's
			// work. Connect then runs so the view now active receives the connector.
			if (Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
				await ctlExisting.ShowSheets();
			else
				ctlExisting.CancelAsync();

			await Connect();
			SetVisibilityOfControls();
		}

		async void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
		{
			await Connect();
		}

		void ctlDataConnector_GetSharedDataConnectorsError(object sender, global::ExceptionEventArgs e)
		{
			lblMessage.Text = "Error getting shared data connectors: " + e.GetException()?.Message;
			SetVisibilityOfControls();
		}

		void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
		{
			Container?.Resize();
		}

		/// <summary>
		/// Returns false without touching the child views when the selection is not a
		/// GoogleDriveDataConnector. Otherwise only the active mode's view gets the connector. On
		/// any exception the error is shown, both views are given null, and false is returned.
		/// </summary>
		async Task<bool> Connect()
		{
			try
			{
				ClearError();
				GoogleDriveDataConnector dc = ctlDataConnector.GetDataConnector() as GoogleDriveDataConnector;
				if (dc == null)
					return false;

				if (Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet)
					await ctlExisting.SetDataConnector(dc);
				else
					await ctlNew.SetDataConnector(dc);

				return true;
			}
			catch (Exception ex)
			{
				SetError(ex);

				// Clear the data connectors
				await ctlExisting.SetDataConnector(null);
				await ctlNew.SetDataConnector(null);

				return false;
			}
		}

		public void SetError(Exception ex)
		{
			lblMessage.ShowError(ex, null, null);
			SetVisibilityOfControls();
		}

		public void SetError(string text)
		{
			lblMessage.Text = text;
			SetVisibilityOfControls();
		}

		public void ClearError()
		{
			lblMessage.Text = String.Empty;
			SetVisibilityOfControls();
		}

		/// <summary>
		/// The selector's current, possibly edited definition, which GetPropertyChangesOverride
		/// compares with the action's.
		/// </summary>
		public DataConnectorDefinition DataConnectorDefinition
		{
			get { return ctlDataConnector.DataConnectorDefinition; }
		}

		int BatchSize
		{
			// Index 0, 1, 2 and 3 map to 100, 1000, 10000 and 100000 in the same order as the combo box items
			// in the XAML.
			get { return HelperUtil.Choose(cboBatchSize.SelectedIndex, new int[] { 100, 1000, 10000, 100000 }); }
			set
			{
				// A batch size other than 100, 1000, 10000 or 100000 leaves the current selection
				// unchanged.
				switch (value)
				{
					case 100:
						cboBatchSize.SelectedIndex = 0;
						break;
					case 1000:
						cboBatchSize.SelectedIndex = 1;
						break;
					case 10000:
						cboBatchSize.SelectedIndex = 2;
						break;
					case 100000:
						cboBatchSize.SelectedIndex = 3;
						break;
				}
			}
		}

		public Morph.CSContracts.ExportGoogleSheetsMode Mode
		{
			// The tab index is cast straight to the enum, so the tab order must match the enum's
			// numeric values, with index 0 being the value 0.
			get { return (Morph.CSContracts.ExportGoogleSheetsMode)tsMode.SelectedIndex; }
			set { tsMode.SelectedIndex = (int)value; }
		}
	}
}
