using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Controls.Transformations
{
	/// <summary>
	/// Interaction logic for ExportGoogleSheetsTransformationControl.xaml
	/// </summary>
	internal partial class ExportGoogleSheetsTransformationControl : ActionEditorBase
	{
		public ExportGoogleSheetsTransformationControl()
		{
			InitializeComponent();

			// Give the "Existing" and "New" views a reference to this control
			ctlExisting.SetTransformationControl(this);
			ctlNew.SetExportControl(this);
		}

		public ExportGoogleSheetsTransformation CastedTransformation
		{
			get { return (ExportGoogleSheetsTransformation)GetAction(); }
		}

		public async override void ShowPropertiesOverride()
		{
			// Handlers are detached while the saved values are pushed into the controls, so
			// setting the mode and connector here does not fire the change handlers or start an
			// early Connect.
			ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
			tsMode.SelectionChanged -= tsMode_SelectedIndexChanged;

			ConnectorSelection.AutoSelectConnector<GoogleDriveDataConnector>(CastedTransformation.DataConnectorDefinition, false);
			// The connector selector gets a clone, so edits in the panel stay off the step until
			// Apply copies DataConnectorDefinition back.
			ctlDataConnector.Initialize(ResourceStrings.Lookup(1419704370), GetProject(), CastedTransformation.DataConnectorDefinition.Clone());
			this.BatchSize = CastedTransformation.BatchSize;
			this.Mode = CastedTransformation.Mode;
			SetVisibilityOfControls();
			ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;
			tsMode.SelectionChanged += tsMode_SelectedIndexChanged;

			// Give the two modes their settings
			ctlNew.SetDefinition(CastedTransformation.NewSpreadsheetDefinition);
			ctlExisting.SetDefinition(CastedTransformation.ExistingSpreadsheetDefinition);
			ctlNew.LoadFromDefinition();
			ctlExisting.ApplyDefinition();

			// Connect runs last, after both mode views have their definitions loaded, because it
			// loads the drive file or file browser for whichever mode is active.
			await Connect();
		}

		public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
		{
			// Apply and this method compare against the step's stored values, so while changes are
			// suppressed no entries are reported.
			if (SuppressChanges)
				return;

			// Data connector definition
			if (!DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition))
				propertyChanges.Add("DataConnectorDefinition", CastedTransformation.DataConnectorDefinition, DataConnectorDefinition);

			// Batch
			if (BatchSize != CastedTransformation.BatchSize)
				propertyChanges.Add("BatchSize", CastedTransformation.BatchSize, BatchSize);

			// Mode
			if (Mode != CastedTransformation.Mode)
				propertyChanges.Add("Mode", CastedTransformation.Mode, Mode);

			// Pass property change operation to the children
			if (this.Mode == ExportGoogleSheetsMode.New)
				ctlNew.CollectChanges(propertyChanges);
			else if (this.Mode == ExportGoogleSheetsMode.Existing)
				ctlExisting.RecordChanges(propertyChanges);
		}

		public override void Apply()
		{
			// Data connector definition
			CastedTransformation.DataConnectorDefinition = DataConnectorDefinition;

			// Batch
			CastedTransformation.BatchSize = BatchSize;

			// Mode
			CastedTransformation.Mode = Mode;

			// Pass to the mode that's active
			if (this.Mode == ExportGoogleSheetsMode.New)
				ctlNew.SaveToDefinition();
			else if (this.Mode == ExportGoogleSheetsMode.Existing)
				ctlExisting.SaveDefinition();
		}

		public override bool Validate()
		{
			if (!ctlDataConnector.ValidateRequired(null))
				return false;

			if ((Mode == ExportGoogleSheetsMode.New) && !ctlNew.IsValid())
				return false;

			if ((Mode == ExportGoogleSheetsMode.Existing) && !ctlExisting.IsReadyToExport())
				return false;

			return true;
		}

		public override void Dispose()
		{
			this.ctlExisting.ResetExistingSheet();
		}

		void SetVisibilityOfControls()
		{
			// The message panel is visible only while it has text, so ClearError also hides it.
			WpfUtil.SetVisibility(!String.IsNullOrEmpty(lblMessage.Text), lblMessage);
			WpfUtil.SetVisibility(Mode == ExportGoogleSheetsMode.New, this.ctlNew);
			WpfUtil.SetVisibility(Mode == ExportGoogleSheetsMode.Existing, this.ctlExisting);
			GetContext().RaisePropertyChangesForCodeOnly();
		}

		async void tsMode_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Leaving Existing mode resets that view's sheet before reconnecting, so only the
			// newly active mode loads drive content.
			if (Mode == ExportGoogleSheetsMode.Existing)
				await ctlExisting.ApplySheetModeAsync();
			else
				ctlExisting.ResetExistingSheet();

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
			GetContext().RaisePropertyChangesForCodeOnly();
		}

		async Task<bool> Connect()
		{
			try
			{
				ClearError();
				GoogleDriveDataConnector dc = ctlDataConnector.GetDataConnector() as GoogleDriveDataConnector;
				// When no Google Drive connector is selected, the views are left as they are and
				// no error is shown.
				if (dc == null)
					return false;

				if (Mode == ExportGoogleSheetsMode.Existing)
					await ctlExisting.LoadDriveFileAsync(dc);
				else
					await ctlNew.LoadFileBrowserAsync(dc);

				return true;
			}
			catch (Exception ex)
			{
				// On any failure both mode views are reset with a null connector, so neither keeps
				// showing files from the connector that failed.
				SetError(ex);

				// Clear the data connectors
				await ctlExisting.LoadDriveFileAsync(null);
				await ctlNew.LoadFileBrowserAsync(null);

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

		public DataConnectorDefinition DataConnectorDefinition
		{
			get { return ctlDataConnector.DataConnectorDefinition; }
		}

		int BatchSize
		{
			// Index 0, 1 and 2 map to 100, 1000 and 10000 in the same order as the combo box items
			// in the XAML.
			get { return HelperUtil.Choose(cboBatchSize.SelectedIndex, new int[] { 100, 1000, 10000 }); }
			set
			{
				// A batch size other than 100, 1000 or 10000 leaves the current selection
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
				}
			}
		}

		public Morph.CSContracts.ExportGoogleSheetsMode Mode
		{
			// The mode is the tab index cast to the enum, so the tab order must match the enum's
			// numeric values.
			get { return (Morph.CSContracts.ExportGoogleSheetsMode)tsMode.GetSelectedIndex(); }
			set { tsMode.SetSelectedIndex((int)value); }
		}
	}
}
