/*
 * Edits a date parameter through a validated date picker and keeps the bound parameter's value in
 * step with it. Assigning Parameter loads its stored text into the picker. Each later date change
 * writes the formatted date back to the parameter before raising the change event.
 */
using Morph.CSContracts.Parameters;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Views;

/// <summary>
/// Edits the value of a date parameter.
/// </summary>
internal sealed class DateParameterEditor : ParameterEditorBase2
{
    private readonly ValidatedDatePicker _DatePicker;

    public DateParameterEditor()
    {
        _DatePicker = new ValidatedDatePicker { Height = 24 };
        _DatePicker.SelectedDateChanged += OnSelectedDateChanged;
        BuildLayout(true, _DatePicker);
    }

    private void OnSelectedDateChanged(object? sender, SelectionChangedEventArgs e)
    {
        // With no parameter bound, the change is still reported but nothing is stored.
        if (Parameter is not null)
        {
            Parameter.Value = Value;
        }
        
        OnChanged(e);
    }

    public override ParameterBase Parameter
    {
        get => base.Parameter;
        set
        {
            base.Parameter = value;
            if (base.Parameter is not null)
            {
                this.Value = base.Parameter.Value;
            }
        }
    }

    public override bool Validate(Action? action = null) => _DatePicker.ValidateSelectedDate(true, action);

    /// <summary>
    /// Dates pass as text through DateParameter's format and parse helpers, so the parameter
    /// receives the formatted text.
    /// </summary>
    public override string Value
    {
        get => DateParameter.FormatDateValue(_DatePicker.SelectedDate);
        set => _DatePicker.SelectedDate = DateParameter.GetDateValue(value);
    }

    /// <summary>
    /// Read-only is expressed by suppressing the picker's drop-down.
    /// </summary>
    public override bool IsReadOnly
    {
        get => _DatePicker.GetDropDownSuppressed();
        set => _DatePicker.SetDropDownSuppressed(value);
    }
    
    public override void OnBrushChanged(Brush brush) => _DatePicker.SetTextBoxBackground(brush);
}
