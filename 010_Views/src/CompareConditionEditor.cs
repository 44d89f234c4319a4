/*
 * Edits a compare condition with one value editor and an "inclusive" checkbox placed side by side
 * in a two-column grid. ShowProperties copies the condition's value and inclusive flag into the
 * controls. Ticking the checkbox writes straight back into the condition, while the value editor's
 * callbacks are forwarded to the base class's changed, validated, reset and error notifications.
 * The condition is reached by casting GetCondition to ConditionCompareBase, so this editor only
 * works for conditions of that kind.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Conditions;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;

internal sealed class CompareConditionEditor : ConditionEditorBase
{
    private readonly Grid _grid;
    private readonly ConditionValueEditor _conditionValueControl;
    private readonly CheckBox _checkboxInclusive;

    public CompareConditionEditor(ConditionItemControl extensionParent) : base(extensionParent)
    {
        _grid = new Grid();

        WpfUtil.AddGridColumns(_grid, GridLength.Auto, GridLength.Auto);

        // The callbacks in order map to condition changed, validated, reset and error raised; the
        // null slot is left unhandled.
        _conditionValueControl = ConditionValueEditor.CreateEditor(
            extensionParent, false, true, ConditionValueControlRtn, ConditionValueControlLtr, ConditionValueControlDrop, null, ConditionValueControlNew);
        WpfUtil.AddToGrid(_conditionValueControl, _grid, 0, 0, 1, 1);

        // CheckboxInclusive_Checked is passed for both handler slots, so both handlers run the
        // same write-back.
        _checkboxInclusive = ControlFactory.CreateCheckBox(
            Loc._Inclusive, false, new Thickness(5, 10, 10, 10),
            null, HorizontalAlignment.Left, VerticalAlignment.Center,
            CheckboxInclusive_Checked, CheckboxInclusive_Checked);
        WpfUtil.AddToGrid(_checkboxInclusive, _grid, 1, 0, 1, 1);

        Content = _grid;
    }

    public override void ShowProperties()
    {
        _conditionValueControl.ConditionValue = GetCompareCondition().Value;
        _checkboxInclusive.IsChecked = GetCompareCondition().IsInclusive;
    }

    private void ConditionValueControlRtn(object sender, System.EventArgs e)
    {
        base.OnConditionChanged(e);
    }
    private void ConditionValueControlLtr(object sender, System.EventArgs e)
    {
        base.OnValidated(e);
    }
    private void ConditionValueControlDrop(object sender, System.EventArgs e)
    {
        base.OnReset(e);
    }
    private void ConditionValueControlNew(object sender, ExceptionEventArgs2 e)
    {
        this.OnErrorRaised(e);
    }

    private void CheckboxInclusive_Checked(object sender, RoutedEventArgs e)
    {
        // The flag is written into the condition before Validated is raised, so listeners already
        // see the new value.
        GetCompareCondition().IsInclusive = (bool)_checkboxInclusive.IsChecked;
        base.OnValidated(EventArgs.Empty);
    }

    public ConditionCompareBase GetCompareCondition()
    {
        return (ConditionCompareBase)GetCondition();
    }

    public override void MakeReadOnly(bool b)
    {
        _conditionValueControl.SetEditing(b);
        // The checkbox gets the inverse of the flag, so it is disabled while the editor is
        // read-only.
        _checkboxInclusive.IsEnabled = !b;
    }

    public override void ValidateOverride(StringListEx sl)
    {
        // Only a non-empty error from the value editor is added to the list.
        sl.AddIfNotNullOrEmpty(_conditionValueControl.GetValidationError(Loc._ReferenceData));
    }

    public override ConditionValue[] GetValues()
    {
        return new[] { _conditionValueControl.ConditionValue };
    }

    public override void SetValues(ConditionValue[] values)
    {
        // A null or empty array leaves the editor unchanged. Otherwise only the first value is
        // used.
        if (CollectionUtil.IsListNullOrEmpty(values)) return;
        // The value is copied into the editor's existing value object rather than replacing it,
        // and ReloadValue then refreshes the display.
        values[0].CopyTo(_conditionValueControl.ConditionValue);
        _conditionValueControl.ReloadValue();
    }

    public override void ReloadValues()
    {
        _conditionValueControl.SetOptionValues(GetContextItems());
    }
}
