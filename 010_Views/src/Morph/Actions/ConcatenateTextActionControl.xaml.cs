/*
 * Edits a ConcatenateTextAction through a mode selector (tsMode) that switches between a rows
 * settings control and a columns settings control. ShowPropertiesOverride loads the action into
 * both child controls. Only the child that matches the selected mode is visible, reports its
 * changes and applies them. Each mode switch toggles the children's visibility and then resizes
 * the container.
 */
using System;
using System.Windows;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;

namespace Morph.Actions;

/// <summary>
/// Логика взаимодействия для ConcatenateTextActionControl.xaml
/// </summary>
internal partial class ConcatenateTextActionControl : Views.ActionEditorBase
{
	#region Constructor

	public ConcatenateTextActionControl()
	{
		InitializeComponent();
	}

	#endregion

	#region Properties

	public ConcatenateTextAction CastedAction => (ConcatenateTextAction)Action;

	#endregion

	#region Methods

	public override void ShowPropertiesOverride()
	{
		// The prevalidation label is shown only when the action's first input has not been
		// calculated.
		WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, lblPrevalidation);

		Mode = CastedAction.Mode;

		ctlRowsSettings.Action = CastedAction;
		ctlRowsSettings.RefreshFromAction();
		ctlColumnsSettings.Action = CastedAction;
		ctlColumnsSettings.LoadSettings();

		SetAvailabilityOfControls();
	}

	public override void SetInitialFocus()
	{
		if (Mode == ConcatenateTextMode.Rows)
		{
			ctlRowsSettings.FocusNextEditor();
		}
		else
		{
			ctlColumnsSettings.ResetSeparatorEditor();
		}
	}

	public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
	{
		// A mode change is recorded with the action's old value and the newly selected value.
		// Edits in the hidden child are not collected.
		if (Mode != CastedAction.Mode)
		{
			propertyChanges.AddItem(nameof(ConcatenateTextDataDescription.Mode), CastedAction.Mode, Mode);
		}

		if (Mode == ConcatenateTextMode.Rows)
		{
			ctlRowsSettings.CollectPropertyChanges(propertyChanges);
		}
		else
		{
			ctlColumnsSettings.CollectPropertyChanges(propertyChanges);
		}
	}

	public override void Apply()
	{
		// Only the child for the selected mode applies its settings, so edits left in the other
		// child are not applied.
		CastedAction.Mode = Mode;

		if (Mode == ConcatenateTextMode.Rows)
		{
			ctlRowsSettings.ApplyChanges();
		}
		else
		{
			ctlColumnsSettings.ApplySettings();
		}
	}

	#endregion

	#region Properties

	public override ActionContainer? Container
	{
		get => base.Container;
		set
		{
			base.Container = value;
			ctlRowsSettings.SetActionContainer(Container);
			ctlColumnsSettings.SetActionContainer(Container);
		}
	}

	#endregion
	#region EventHandlers

	private void tsMode_SelectedIndexChanged(object sender, EventArgs e)
	{
		SetAvailabilityOfControls();
	}

	#endregion

	#region Private methods

	private void SetAvailabilityOfControls()
	{
		WpfUtil.SetVisibility(Mode == ConcatenateTextMode.Rows, ctlRowsSettings);
		WpfUtil.SetVisibility(Mode == ConcatenateTextMode.Columns, ctlColumnsSettings);
		// Resizing lets the container fit whichever child has just become visible.
		Container?.Resize();
	}

	#endregion

	#region Private properties

	private ConcatenateTextMode Mode
	{
		// The selector's index is cast straight to the enum, so the order of the tabs must match
		// the enum's numeric values: index 0 maps to the member whose value is 0.
		get => (ConcatenateTextMode)tsMode.SelectedIndex;
		set => tsMode.SelectedIndex = (int)value;
	}

	#endregion

}
