/*
 * Edits a parameter's date with a validated date picker, which can be wrapped in a labeled row.
 * Picker changes only raise OnChanged. The parameter is read in ShowProperties and written only in
 * Apply.
 */
using Morph.CSContracts.Parameters;
using System;
using System.Windows;
using System.Windows.Controls;
using Views;

/// <summary>
/// Edits a date value.
/// </summary>
internal sealed class DateValueEditor : ParameterEditor2
{
    private readonly ValidatedDatePicker _Content;

    /// <summary>
    /// Initializes a new instance of the <see cref="DateValueEditor" /> class.
    /// </summary>
    public DateValueEditor(bool withLabel = true)
    {
        this.VerticalContentAlignment = VerticalAlignment.Top;

        _Content = new()
        {
            Height = 24
        };
        
        _Content.SelectedDateChanged += OnSelectedDateChanged;

        object content;
        if (!withLabel)
        {
            content = _Content;
        }
        else
        {
            content = CreateLabeledRow(_Content);
        }

        this.Content = content;
    }

    private void OnSelectedDateChanged(object? sender, SelectionChangedEventArgs e) => OnChanged(e);

    /// <summary>
    /// Navigation is allowed only when the picker's selected date passes validation; action is
    /// handed to the validator.
    /// </summary>
    public override bool CanNavigateAway(Action? action = null) => _Content.ValidateSelectedDate(true, action);
    
    public override void ShowProperties() => this.Value = this.GetParameter().Value;
    
    public override void Apply() => this.GetParameter().Value = this.Value;
    
    /// <summary>
    /// Conversion goes through DateParameter's format and parse helpers in both directions.
    /// </summary>
    public override string Value
    {
        get => DateParameter.FormatDateValue(_Content.SelectedDate);
        set => _Content.SelectedDate = DateParameter.GetDateValue(value);
    }
}
