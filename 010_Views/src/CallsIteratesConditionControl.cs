using System.Windows;
using Morph.Controls;
using Morph.CSContracts.FindActions;

/// <summary>
/// Search row with two enum pickers: a mode and a calls type, separated by a label.
/// </summary>
internal sealed class CallsIteratesConditionControl : SearchConditionRowBase
{
    private EnumComboBox modeComboBox;
    private EnumComboBox typeComboBox;

    public CallsIteratesConditionControl(ActionSearchConditionBase condition) : base(condition)
    {
    }

    public ActionSearchConditionCallsIterates SearchCondition()
    {
        // Returns null when the base condition is not a calls-iterates condition, and the load and
        // save methods below would then throw.
        return GetCondition() as ActionSearchConditionCallsIterates;
    }

    protected override void BuildContent()
    {
        // The mode picker is fixed at 120 wide and the type picker at 200, each with a 5 margin on
        // every side.
        modeComboBox = ControlFactory.CreateEnumComboBox(120d, new Thickness(5d), HorizontalAlignment.Stretch, VerticalAlignment.Center, null);
        AddElement(modeComboBox);
        AddLabel(ResourceStrings.ResolveString(548449097));
        typeComboBox = ControlFactory.CreateEnumComboBox(200d, new Thickness(5d), HorizontalAlignment.Stretch, VerticalAlignment.Center, null);
        AddElement(typeComboBox);
    }

    public override void LoadFromCondition()
    {
        // Each picker is rebuilt from its enum with the stored value selected.
        SetMode(SearchCondition().Mode);
        SetCallsType(SearchCondition().Type);
    }

    public override void SaveToCondition()
    {
        SearchCondition().Mode = GetMode();
        SearchCondition().Type = GetCallsType();
    }

    private CallsIteratesMode GetMode()
    {
        return modeComboBox.SelectedEnumValue<CallsIteratesMode>();
    }

    private void SetMode(CallsIteratesMode mode)
    {
        modeComboBox.Initialize<CallsIteratesMode>(mode, null);
    }

    private CallsIteratesType GetCallsType()
    {
        return typeComboBox.SelectedEnumValue<CallsIteratesType>();
    }

    private void SetCallsType(CallsIteratesType type)
    {
        typeComboBox.Initialize<CallsIteratesType>(type, null);
    }
}
