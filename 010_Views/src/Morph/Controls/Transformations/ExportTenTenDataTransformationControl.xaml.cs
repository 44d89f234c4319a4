/*
 * Edits the settings of an export transformation: the data connector chosen in ctlDataConnector,
 * an export mode held as the rsMode selector's index, and a table definition edited through a
 * dialog. ShowPropertiesOverride loads the stored values into the controls and into a cloned table
 * definition. GetPropertyChangesOverride compares the edited values with the stored ones, and
 * Apply writes them back. GetDataConnector resolves the connector and puts any failure text in
 * lblMessage2, after which SetAvailabilityOfControls shows or hides the message labels and the
 * preview link. The preview works on a temporary transformation built from the current edits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.DataDrivers.TenTenData;
using Views;

namespace Morph.Controls.Transformations
{
	internal partial class ExportTenTenDataTransformationControl : ActionEditorBase
	{
		/// <summary>
		/// Working copy of the table definition, cloned on show so that dialog edits can be
		/// compared against the stored definition before Apply.
		/// </summary>
		private TenTenDataTableDefinition _tableDefinition;

		public ExportTenTenDataTransformationControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Throws InvalidCastException if the edited action is not an
		/// ExportTenTenDataTransformation.
		/// </summary>
		public ExportTenTenDataTransformation CastedTransformation => (ExportTenTenDataTransformation)(object)GetAction();

		public override void ShowPropertiesOverride()
		{
			lblMessage.Text = string.Empty;
			ConnectorSelection.AutoSelectConnector<TenTenDataConnector>(CastedTransformation.DataConnectorDefinition, false);
			// The handler is detached while Initialize runs, so loading does not trigger
			// GetDataConnector; it is called once explicitly below instead.
			ctlDataConnector.SelectionChanged -= ctlDataConnector_SelectionChanged;
			// Passing a clone keeps the control's edits apart from the stored definition, which
			// GetPropertyChangesOverride relies on for its comparison.
			ctlDataConnector.Initialize(ResourceStrings.Lookup(1419704996), GetProject(), CastedTransformation.DataConnectorDefinition.Clone());
			ctlDataConnector.SelectionChanged += ctlDataConnector_SelectionChanged;
			Mode = CastedTransformation.Mode;
			// Resolves the connector now, so the error label and the preview link reflect the
			// loaded selection.
			GetDataConnector();
			_tableDefinition = CastedTransformation.TableDefinition.Clone();
		}

		public override void SetInitialFocus()
		{
			ctlDataConnector.Focus();
		}

		public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
		{
			// Each property is reported only when it differs from the stored value, with its old
			// and new values.
			if (!DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition))
			{
				propertyChanges.Add(ResourceStrings.Lookup(1419661836), CastedTransformation.DataConnectorDefinition, DataConnectorDefinition);
			}
			if (Mode != CastedTransformation.Mode)
			{
				propertyChanges.Add(ResourceStrings.Lookup(1419642881), CastedTransformation.Mode, Mode);
			}
			if (!_tableDefinition.Equals(CastedTransformation.TableDefinition))
			{
				propertyChanges.Add(ResourceStrings.Lookup(1419705013), CastedTransformation.TableDefinition, _tableDefinition);
			}
		}

		public override void Apply()
		{
			Apply(CastedTransformation);
		}

		private void Apply(ExportTenTenDataTransformation transformation)
		{
			// The connector definition is cloned, while the working table definition is assigned
			// as is.
			transformation.DataConnectorDefinition = DataConnectorDefinition.Clone();
			transformation.Mode = Mode;
			transformation.TableDefinition = _tableDefinition;
		}

		public override bool Validate()
		{
			// The connector check runs first; if it fails, the table check is skipped.
			if (!ctlDataConnector.ValidateRequired(null))
			{
				return false;
			}
			// A table definition without a TablePath counts as not set up. Focus moves to the
			// setup button before the error is shown.
			if (!_tableDefinition.TablePath.HasValue)
			{
				btnSetupTable.Focus();
				MessageService.ShowError(ResourceStrings.Lookup(1419705167), null);
				return false;
			}
			return true;
		}

		public override bool UsesDataConnectors => true;

		private void SetAvailabilityOfControls()
		{
			// Each label is shown only when it has text. The preview link is shown exactly when
			// lblMessage2 is empty, that is, when the last connector lookup succeeded.
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);
			WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage2.Text), lblMessage2);
			WpfUtil.SetVisibility(string.IsNullOrEmpty(lblMessage2.Text), lnkPreview);
			GetContext().SetAvailability();
		}

		private void ctlDataConnector_SelectionChanged(object sender, EventArgs e)
		{
			GetDataConnector();
		}

		private void ctlDataConnector_GetSharedDataConnectorsError(object sender, global::ExceptionEventArgs e)
		{
			// The null-conditional leaves only the prefix text when the event carries no
			// exception.
			lblMessage.Text = ResourceStrings.Lookup(1419661881) + e.GetException()?.Message;
			SetAvailabilityOfControls();
		}

		private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
		{
			GetContext().SetAvailability();
		}

		public DataConnectorDefinition DataConnectorDefinition => ctlDataConnector.DataConnectorDefinition;

		private TenTenDataConnector GetDataConnector()
		{
			try
			{
				// On success the error label is cleared. On any exception its message goes to
				// lblMessage2 and null is returned. Either way, the finally block refreshes
				// visibility.
				TenTenDataConnector result = ctlDataConnector.GetDataConnector<TenTenDataConnector>();
				lblMessage2.Text = string.Empty;
				return result;
			}
			catch (Exception ex)
			{
				lblMessage2.Text = ex.Message;
				return null;
			}
			finally
			{
				SetAvailabilityOfControls();
			}
		}

		private void SetupTable()
		{
			// ChildChanged is raised only when the dialog returns true and _tableDefinition then
			// differs from the stored definition. The action's first input is passed to the
			// dialog.
			if (TableDefinitionDialog.EditDefinition(_tableDefinition, ((ActionBase)CastedTransformation).FirstInput) && !_tableDefinition.Equals(CastedTransformation.TableDefinition))
			{
				OnChildChanged(EventArgs.Empty);
			}
		}

		private void btnSetupTable_Click(object sender, RoutedEventArgs e)
		{
			SetupTable();
		}

		private void lnkPreview_Click(object sender, RoutedEventArgs e)
		{
			if (!Validate())
			{
				return;
			}
			// Previewing fills a fresh transformation through Apply, so the edited action itself
			// is not changed.
			ExportTenTenDataTransformation exportTenTenDataTransformation = new ExportTenTenDataTransformation();
			Apply(exportTenTenDataTransformation);
			TenTenDataConnector dataConnector = GetDataConnector();
			// On a null connector the reason is already in lblMessage2, and no preview opens.
			if (dataConnector != null)
			{
				try
				{
					TextDisplayDialog.ShowTextDialog(TenTenDataExportDriver.PreviewTenUpCommand(dataConnector, exportTenTenDataTransformation, GetProject()), ResourceStrings.Lookup(1419705211), true, WpfUtil.FindParentByType<Window>(this));
				}
				catch (Exception ex)
				{
					// Errors from building the preview are shown to the user instead of escaping
					// the click handler.
					AppServices.ShowException(ex, ResourceStrings.Lookup(1419705103));
				}
			}
		}

		private TenTenDataExportMode Mode
		{
			get
			{
				// The enum value is the selector's index, so the rsMode items must appear in the
				// same order as the TenTenDataExportMode values.
				return (TenTenDataExportMode)rsMode.SelectedIndex;
			}
			set
			{
				rsMode.SelectedIndex = (int)value;
			}
		}
	}
}
