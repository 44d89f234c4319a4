/*
 * Search-condition row that edits the Mode of an ActionSearchConditionCreatedModified with an enum
 * combo box, loading it from the condition and saving it back.
 */
using Morph.Controls;
using Morph.CSContracts.FindActions;
using System.Windows;

internal sealed class ActionSearchConditionCreatedModifiedControl : SearchConditionRowBase
{
	private EnumComboBox _enumComboBox;

	public ActionSearchConditionCreatedModifiedControl(ActionSearchConditionBase condition)
		: base(condition)
	{
	}

	/// <summary>
	/// The as cast yields null for any other condition type, and Load and Save would then fail on
	/// Mode.
	/// </summary>
	public ActionSearchConditionCreatedModified GetCondition5()
	{
		return GetCondition() as ActionSearchConditionCreatedModified;
	}

	protected override void BuildContent()
	{
		AddLabel("Mode");
		_enumComboBox = ControlFactory.CreateEnumComboBox(200d, new Thickness(5d), HorizontalAlignment.Stretch, VerticalAlignment.Center, null);
		AddElement(_enumComboBox);
		AddLabel("CondModeToolTip");
	}

	/// <summary>
	/// Uses the combo box created in BuildContent, so BuildContent must have run first.
	/// </summary>
	public override void LoadFromCondition()
	{
		InitializeMode(GetCondition5().Mode);
	}

	public override void SaveToCondition()
	{
		GetCondition5().Mode = CurrentMode();
	}

	private CreatedModifiedMode CurrentMode()
	{
		return _enumComboBox.SelectedEnumValue<CreatedModifiedMode>();
	}

	private void InitializeMode(CreatedModifiedMode mode)
	{
		_enumComboBox.Initialize(mode);
	}
}
