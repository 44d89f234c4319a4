/*
 * Edits an equals condition through a two-column grid holding a value editor and a Select button.
 * Events from the value editor are passed on as this editor's own condition-changed, validated,
 * reset and error events. Select opens a dialog that fetches column values through the context's
 * builder, and writes the chosen cell back into the condition's value. ShowProperties binds the
 * condition's value to the view and sets the button's state, so it is needed before the view shows
 * anything.
 */
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

internal sealed class ConditionEqualsEditor : ConditionEditorBase
{
    #region Instance Variables

    private readonly Grid contentGrid;
    private readonly ConditionValueEditor currentParameterView;
    private readonly Button selectValuesBtn;

    #endregion Instance Variables

    #region Constructors

    public ConditionEqualsEditor(ConditionItemControl item) : base(item)
    {
        contentGrid = new Grid();
        // Both columns size to their content, so the grid is only as wide as the editor plus the
        // button.
        WpfUtil.AddGridColumns(contentGrid, new GridLength(0, GridUnitType.Auto), new GridLength(0, GridUnitType.Auto));

        // line 1
        currentParameterView = ConditionValueEditor.CreateEditor(item, true, false, cpv_ConditionChanged, cpv_ValueChanged,
        cpv_Reset, cpv_ValueTypeChanged, cpv_Error);
        // The value editor takes column 0 and the Select button takes column 1 of the single row.
        WpfUtil.AddToGrid(currentParameterView, contentGrid, 0, 0, 1, 1);

        // select button
        selectValuesBtn = ControlFactory.CreateTextButton(
            Localizer.Localize("Select"), 
            Localizer.LocalizeDouble("ConditionEqualsViewSelectButtonWidth", 45.0), 24,
            new Thickness(0, 5, 5, 5), null, HorizontalAlignment.Left, VerticalAlignment.Center,
            SelectBtn_Click);
        WpfUtil.AddToGrid(selectValuesBtn, contentGrid, 1, 0, 1, 1);

        Content = contentGrid;
    }

    #endregion Constructors


    #region Event Handling

    /// <summary>
    /// These handlers are the only link from the value editor to this editor's events; each passes
    /// its event arguments on unchanged.
    /// </summary>
    private void cpv_ConditionChanged(object sender, EventArgs e)
    {
        OnConditionChanged(e);
    }

    private void cpv_ValueChanged(object sender, EventArgs e)
    {
        OnValidated(e);
    }

    private void cpv_Reset(object sender, EventArgs e)
    {
        OnReset(e);
    }

    private void cpv_ValueTypeChanged(object sender, EventArgs e)
    {
        // Only a change of value type updates the Select button; plain value edits leave it as it
        // is.
        EnableSelectButton();
    }

    private void cpv_Error(object sender, ExceptionEventArgs2 e)
    {
        OnErrorRaised(e);
    }

    private void SelectBtn_Click(object sender, RoutedEventArgs e)
    {
        // Errors from the dialog or the builder are sent out through OnErrorRaised instead of
        // leaving the click handler.
        try
        {
            SelectBtn_ClickOverride();
        }
        catch (Exception ex)
        {
            OnErrorRaised(ex, null);
        }
    }

    #endregion Event Handling


    //---------------------------------------------------------------------
    private void EnableSelectButton()
    {
        // The button is enabled only for Constant or Null values; any other ConditionValueType
        // disables it.
        selectValuesBtn.IsEnabled = HelperUtil.IsOneOf(currentParameterView.ConditionValue.Type, 
                    ConditionValueType.Constant, ConditionValueType.Null);
    }

    //---------------------------------------------------------------------
    public override void ShowProperties()
    {
        // The view is given the condition's own ConditionValue object, so edits made in the view
        // go straight into the condition.
        currentParameterView.ConditionValue = GetEqualsCondition().Value;
        // A value is required only for date-with-time columns (DbColumnType.DateTime, which here
        // also holds SQL Server's smalldatetime and datetime2); a missing column means not required.
        currentParameterView.SetRequired(GetEqualsCondition().Column != null && 
            HelperUtil.IsOneOf(GetEqualsCondition().Column.Type,
                DbColumnType.DateTime));

        EnableSelectButton();
    }

    //---------------------------------------------------------------------
    public ConditionEquals GetEqualsCondition()
    {
        // Throws InvalidCastException if the base editor holds a condition that is not a
        // ConditionEquals.
        return (ConditionEquals)GetCondition();
    }

    //---------------------------------------------------------------------
    private Task<Dataset> GetValues(ConditionToken ct, bool makeRequest)
    {
        // The dialog uses this as its value source; without a context, condition or column it
        // returns a Task whose function yields null and does not ask the builder.
        if (GetContext() != null && GetCondition() != null && GetCondition().Column != null)
        {
            return GetContext().GetBuilder()?.GetValuesCallback(ct, makeRequest);
        }

        return new Task<Dataset>(() => null);
    }

    //---------------------------------------------------------------------
    private void GetValuesCancelled()
    {
        // Cancel callback for the dialog, using the same guard as the value fetch.
        if (GetContext() != null && GetCondition() != null && GetCondition().Column != null)
        {
            GetContext().GetBuilder()?.CancelGetValuesCallback();
        }
    }

    //---------------------------------------------------------------------
    public override void MakeReadOnly(bool readOnly)
    {
        currentParameterView.SetEditing(readOnly);
    }

    //---------------------------------------------------------------------
    public override void ValidateOverride(StringListEx errors)
    {
        // The label given to the view is the localized "{0} condition" filled with "Equals", for
        // example "Equals condition".
        errors.AddIfNotNullOrEmpty(currentParameterView.GetValidationError(string.Format(Localizer.Localize("{0} condition"), Localizer.Localize("Equals"))));
    }

    //---------------------------------------------------------------------
    public override ConditionValue[] GetValues()
    {
        // Always returns one element, the object the view edits.
        return new ConditionValue[] { currentParameterView.ConditionValue };
    }

    //---------------------------------------------------------------------
    public override void SetValues(ConditionValue[] input)
    {
        // Null or empty input leaves the current value as it is; only input[0] is used and any
        // further elements are ignored.
        if (CollectionUtil.IsListNullOrEmpty(input))
            return;

        // Copies into the existing ConditionValue object so the view and the condition keep
        // sharing it, then ReloadValue refreshes what the view shows.
        input[0].CopyTo(currentParameterView.ConditionValue);
        currentParameterView.ReloadValue();
    }

    //---------------------------------------------------------------------
    public override void ReloadValues()
    {
        currentParameterView.SetOptionValues(GetContextItems());
    }

    //---------------------------------------------------------------------
    private string GetValueAsString(Cell v)
    {
        // Empty and Nothing cells both become null, which the caller reads as a Null value.
        if (v.IsEmpty || v.IsNothing)
            return null;

        return v.ToString();
    }

    //---------------------------------------------------------------------
    private Cell GetValueAsCell(ConditionValue cv)
    {
        // Only the Null type maps to Cell.Nothing; every other type is wrapped from its Value
        // text.
        if (cv.Type == ConditionValueType.Null)
            return Cell.Nothing;

        // default
        return Cell.New(cv.Value);
    }

    //---------------------------------------------------------------------
    private void SelectBtn_ClickOverride()
    {
        // Without a context or a token column the click does nothing at all.
        if (GetContext() == null || GetConditionToken() == null || GetConditionToken().Column == null)
            return;

        Cell v = GetValueAsCell(GetEqualsCondition().Value);

        // Only date-with-time columns get date formatting in the dialog (the format
        // TypeConverter.DbColumnTypeToFormat gives them); every other column is shown unformatted.
        var tmp = (HelperUtil.IsOneOf(GetEqualsCondition().Column.Type, 
                    DbColumnType.DateTime) ?
                        ColumnFormat.DateDDMMMYYYYHHMMSS : ColumnFormat.NoFormat);

        // Passed by ref and written back to the builder only when the dialog returns true.
        bool preFilterValues = GetContext().GetBuilder().PreFilterValues;

        if (Morph.Conditions.ConditionEqualsDialog.ShowConditionEqualsDialog(
            GetConditionToken(), tmp, ref v, GetValues, GetValuesCancelled, GetContext().GetBuilder().GetValuesErrorDescription, Window.GetWindow(GetContext()), ref preFilterValues))
        {
            GetContext().GetBuilder().PreFilterValues = preFilterValues;

            // Two early returns stop change events when the choice matches the current state: a
            // Null value with an empty cell, or a Constant "5" with a chosen cell "5".
            string z = GetValueAsString(v);
            if (z == null && GetEqualsCondition().Value.Type == ConditionValueType.Null)
                return;

            if (GetEqualsCondition().Value.Value == z && GetEqualsCondition().Value.Type == ConditionValueType.Constant)
                return;

            // The change event is raised before the value is written; OnValidated follows once the
            // view has reloaded.
            OnConditionChanged(EventArgs.Empty);

            // construct
            if (z == null)
            {
                // A cleared choice turns the value into Null rather than an empty Constant.
                GetEqualsCondition().Value.Type = ConditionValueType.Null;
            }
            else
            {
                GetEqualsCondition().Value.Type = ConditionValueType.Constant;
                GetEqualsCondition().Value.Value = z;
            }
            // end construct

            currentParameterView.ReloadValue();
            OnValidated(EventArgs.Empty);
        }
    }
}
