internal sealed class CreatesUsesColumnEditor : SearchConditionRowBase {
    private Views.ActionTextBox columnTextBox;
    public CreatesUsesColumnEditor(Morph.CSContracts.FindActions.ActionSearchConditionBase condition) : base(condition) {
    }
    public Morph.CSContracts.FindActions.ActionSearchConditionCreatesUsesColumn GetColumnCondition() {
        return GetCondition() as Morph.CSContracts.FindActions.ActionSearchConditionCreatesUsesColumn;
    }
    protected override void BuildContent() {
        AddLabel(GetCondition().Name);
        columnTextBox = ControlFactory.CreateActionTextBox(null, 200d, 24d, new System.Windows.Thickness(5d), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, null, false);
        AddElement(columnTextBox);
    }
    public override void LoadFromCondition() {
        SetColumnName(GetColumnCondition().ColumnName);
    }
    public override bool Validate() {
        return columnTextBox.ValidateInput(ResourceStrings.ResolveString(548617553), false, null, false);
    }
    public override void SaveToCondition() {
        GetColumnCondition().ColumnName = GetColumnName();
    }
    private string GetColumnName() {
        // The column name is trimmed before saving, so surrounding spaces are never stored.
        return columnTextBox.Text.Trim();
    }
    private void SetColumnName(string value) {
        columnTextBox.Text = value;
    }
}
