/*
 * Edits a form-submission parsing action through a column-name combo box and a keep-other-columns
 * check box from the XAML. ShowPropertiesOverride loads the action's values into these controls,
 * GetPropertyChangesOverride records the values that differ, and Apply writes both back.
 */
using System.Windows.Markup;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions;

internal partial class ParseFormSubmissionActionControl :
	ActionEditorBase,
	IComponentConnector
{
	public ParseFormSubmissionActionControl()
	{
		InitializeComponent();
	}

	public ParseFormSubmissionAction CastedAction => (ParseFormSubmissionAction)Action;

	public override void ShowPropertiesOverride()
	{
		// The warning is appended to any text the label already holds, and the label is shown only
		// when the combined text is non-empty.
		if (!Action.IsFirstInputCalculated)
		{
			lblPrevalidation.Text += Localize(AcSpecialRes.FirstInputNotCalculated);
		}

		WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblPrevalidation.Text), lblPrevalidation);
		cboColumnName.LoadItemsFromStrings(GetKnownColumns(CastedAction.ColumnName), CastedAction.ColumnName, false);
		KeepOtherColumns = CastedAction.KeepOtherColumns;
		Container.Resize();
	}

	public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
	{
		// Each property is compared on its own, so only changed ones are recorded, each as its old
		// value followed by its new one.
		if (ColumnName != CastedAction.ColumnName)
		{
			propertyChanges.AddItem(
				AcSpecialRes.ParseFormSubmission_PropColumnName,
				CastedAction.ColumnName,
				ColumnName);
		}

		if (KeepOtherColumns != CastedAction.KeepOtherColumns)
		{
			propertyChanges.AddItem(
				AcSpecialRes.ParseFormSubmission_PropKeepOtherColumns,
				CastedAction.KeepOtherColumns,
				KeepOtherColumns);
		}
	}

	public override void Apply()
	{
		CastedAction.ColumnName = ColumnName;
		CastedAction.KeepOtherColumns = KeepOtherColumns;
	}

	private string ColumnName => cboColumnName.SelectedValue;
	private bool KeepOtherColumns
	{
		get => chkKeepOtherColumns.IsChecked.Value;
		set => chkKeepOtherColumns.IsChecked = value;
	}
}
