/*
 * Edits a has-colour-tag search condition as a label plus an enum combo box, loading the stored
 * tag into the combo and saving the selection back.
 */
using Morph.Controls;
using Morph.CSContracts.FindActions;
using System.Windows;

internal sealed class ColorTagSearchCondition : SearchConditionRowBase
{
    private EnumComboBox _colorTagComboBox = null!;

    public ColorTagSearchCondition(ActionSearchConditionBase condition) : base(condition)
    {
    }

    /// <summary>
    /// Load and Save require the wrapped condition to be an ActionSearchConditionHasColorTag; for
    /// any other type this cast yields null.
    /// </summary>
    public ActionSearchConditionHasColorTag GetColorTagCondition()
    {
        return GetCondition() as ActionSearchConditionHasColorTag;
    }

    protected override void BuildContent()
    {
        AddLabel(ResourceStrings.GetString(548449073));
        // Load and Save use this combo box, so they need BuildContent to have run first.
        _colorTagComboBox = ControlFactory.CreateEnumComboBox(120, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, null);
        AddElement(_colorTagComboBox);
    }

    public override void LoadFromCondition()
    {
        SetSelectedColorTag(GetColorTagCondition().ColorTag);
    }

    public override void SaveToCondition()
    {
        GetColorTagCondition().ColorTag = GetSelectedColorTag();
    }

    private ColorTag GetSelectedColorTag()
    {
        return _colorTagComboBox.SelectedEnumValue<ColorTag>();
    }

    private void SetSelectedColorTag(ColorTag colorTag)
    {
        _colorTagComboBox.Initialize<ColorTag>(colorTag, null);
    }
}
