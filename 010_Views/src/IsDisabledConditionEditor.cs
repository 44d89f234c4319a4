/*
 * Edits the mode of an is-disabled search condition with one enum combo box. BuildContent adds a
 * label and the box, LoadFromCondition copies the condition's mode into it, and SaveToCondition
 * writes the selection back. BuildContent has to run before load or save, because both use the box
 * it creates.
 */
using Morph.CSContracts.FindActions;
using Morph.Controls;
using System.Windows;

internal sealed class IsDisabledConditionEditor : SearchConditionRowBase
{
    private EnumComboBox modeComboBox;

    public IsDisabledConditionEditor(ActionSearchConditionBase condition)
      : base(condition)
    {
    }

    public ActionSearchConditionIsDisabled GetDisabledCondition()
    {
        // Returns null if the condition passed to the constructor is of another type, and load and
        // save both depend on it being this type.
        return GetCondition() as ActionSearchConditionIsDisabled;
    }

    protected override void BuildContent()
    {
        AddLabel(GetCondition().Name);
        modeComboBox = ControlFactory.CreateEnumComboBox(200.0, new Thickness(5.0), HorizontalAlignment.Stretch, VerticalAlignment.Center, null);
        AddElement(modeComboBox);
    }

    public override void LoadFromCondition()
    {
        SetSelectedMode(GetDisabledCondition().Mode);
    }

    public override void SaveToCondition()
    {
        GetDisabledCondition().Mode = GetSelectedMode();
    }

    private IsDisabledMode GetSelectedMode()
    {
        return modeComboBox.SelectedEnumValue<IsDisabledMode>();
    }

    private void SetSelectedMode(IsDisabledMode mode)
    {
        modeComboBox.Initialize(mode, null);
    }
}
