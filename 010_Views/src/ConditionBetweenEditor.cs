#nullable enable

using Microsoft.FSharp.Core;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


/// <summary>
/// Editor for a between condition: two value editors with an inclusive check box each, laid out in
/// a single row of five columns.
/// </summary>
internal sealed class ConditionBetweenEditor : ConditionEditorBase
{
    private readonly Grid grid;
    private readonly ConditionValueEditor minInputDateTime;
    private readonly ConditionValueEditor maxInputDateTime;
    private readonly CheckBox includeMinInputCheckBox;
    private readonly CheckBox includeMaxInputCheckBox;

    public ConditionBetweenEditor(ConditionItemControl cond) : base(cond)
    {
        grid = new Grid();
        // Five auto-sized columns: min value, min check box, a text block between, max value, max
        // check box.
        WpfUtil.AddGridColumns(grid, new[] { GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto });
        Content = grid;

        minInputDateTime = ConditionValueEditor.CreateEditor(
            cond, false, true,
            MinValue_OnChanged,
            (s, e) => OnValidated(e),
            MinValue_OnReset,
            null,
            MinValue_OnError);
        WpfUtil.AddToGrid(minInputDateTime, grid, 0, 0, 1, 1);

        includeMinInputCheckBox = ControlFactory.CreateCheckBox(
            ResourceStrings.ResolveString(548578203),
            false,
            new Thickness(5, 10, 10, 10),
            null,
            HorizontalAlignment.Left,
            VerticalAlignment.Center,
            IncludeMinInputCheckBox_Toggled,
            IncludeMinInputCheckBox_Toggled);
        WpfUtil.AddToGrid(includeMinInputCheckBox, grid, 1, 0, 1, 1);

        WpfUtil.AddToGrid(
            ControlFactory.CreateTextBlock(ResourceStrings.ResolveString(548578187), new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null),
            grid, 2, 0, 1, 1);

        maxInputDateTime = ConditionValueEditor.CreateEditor(
            cond, false, true,
            MaxVal_OnChanged,
            MaxVal_OnValidated,
            MaxVal_OnReset,
            null,
            (s, e) => OnErrorRaised(e));
        WpfUtil.AddToGrid(maxInputDateTime, grid, 3, 0, 1, 1);

        includeMaxInputCheckBox = ControlFactory.CreateCheckBox(
            ResourceStrings.ResolveString(548578203), false, new Thickness(5, 10, 10, 10), null,
            HorizontalAlignment.Left,
            VerticalAlignment.Center,
            IncludeMaxInputCheckBox_Toggled,
            IncludeMaxInputCheckBox_Toggled);
        WpfUtil.AddToGrid(includeMaxInputCheckBox, grid, 4, 0, 1, 1);
    }

    public ConditionBetween GetCondition3() => (ConditionBetween)GetCondition();

    public override void ShowProperties()
    {
        minInputDateTime.ConditionValue = GetCondition3().Min;
        maxInputDateTime.ConditionValue = GetCondition3().Max;

        includeMinInputCheckBox.IsChecked = GetCondition3().IsMinInclusive;
        includeMaxInputCheckBox.IsChecked = GetCondition3().IsMaxInclusive;
    }

    public override void MakeReadOnly(Boolean readOnly)
    {
        minInputDateTime.SetEditing(readOnly);
        maxInputDateTime.SetEditing(readOnly);

        includeMinInputCheckBox.IsEnabled = !readOnly;
        includeMaxInputCheckBox.IsEnabled = !readOnly;
    }

    public override void ValidateOverride(StringListEx errors)
    {
        errors.AddIfNotNullOrEmpty(minInputDateTime.GetValidationError(ResourceStrings.ResolveString(548578177)));
        errors.AddIfNotNullOrEmpty(maxInputDateTime.GetValidationError(ResourceStrings.ResolveString(548578221)));
    }

    public override ConditionValue[] GetValues() =>
        [
            minInputDateTime.ConditionValue,
            maxInputDateTime.ConditionValue
        ];

    /// <summary>
    /// An empty or null array leaves both values unchanged; with one element only the minimum is
    /// set.
    /// </summary>
    public override void SetValues(ConditionValue[] conditionValues)
    {
        if (!CollectionUtil.IsListNullOrEmpty(conditionValues))
        {
            // Values are copied into the editors' existing objects rather than replacing them,
            // then each editor reloads to show them.
            conditionValues[0].CopyTo(minInputDateTime.ConditionValue);
            minInputDateTime.ReloadValue();

            if (conditionValues.Length > 1)
            {
                conditionValues[1].CopyTo(maxInputDateTime.ConditionValue);
                maxInputDateTime.ReloadValue();
            }
        }
    }

    public override void ReloadValues()
    {
        minInputDateTime.SetOptionValues(GetContextItems());
        maxInputDateTime.SetOptionValues(GetContextItems());
    }

    private void MinValue_OnChanged(Object? sender, EventArgs e)
    {
        OnConditionChanged(e);
    }

    private void MinValue_OnReset(Object? sender, EventArgs e)
    {
        OnReset(e);
    }

    private void MinValue_OnError(Object? sender, ExceptionEventArgs2 e)
    {
        OnErrorRaised(e);
    }

    private void MaxVal_OnChanged(Object? sender, EventArgs e)
    {
        OnConditionChanged(e);
    }

    private void MaxVal_OnValidated(Object? sender, EventArgs e)
    {
        OnValidated(e);
    }

    private void MaxVal_OnReset(Object? sender, EventArgs e)
    {
        OnReset(e);
    }

    /// <summary>
    /// Changed is raised before the flag is written and Validated after, so listeners see the new
    /// flag only at validation.
    /// </summary>
    private void IncludeMinInputCheckBox_Toggled(Object sender, RoutedEventArgs e)
    {
        OnConditionChanged(EventArgs.Empty);
        // IsChecked is assumed non-null, which holds as long as the check box is not set to allow
        // a third state.
        GetCondition3().IsMinInclusive = includeMinInputCheckBox.IsChecked!.Value;
        OnValidated(EventArgs.Empty);
    }

    private void IncludeMaxInputCheckBox_Toggled(Object sender, RoutedEventArgs e)
    {
        OnConditionChanged(EventArgs.Empty);
        GetCondition3().IsMaxInclusive = includeMaxInputCheckBox.IsChecked!.Value;
        OnValidated(EventArgs.Empty);
    }
}
#nullable restore
