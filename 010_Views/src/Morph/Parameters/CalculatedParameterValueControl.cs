using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;
using Morph.Expressions;
using Views;

namespace Morph.Parameters;
/// <summary>
/// Represents control, which provides UI interface for editing <see cref="CalculatedParameter"/>.
/// </summary>
class CalculatedParameterValueControl : ParameterEditorBase2
{
    ActionTextBox _txtValue;
    /// <summary>
    /// Holds text assigned to Value before the control is loaded; control_Loaded moves it into the
    /// textbox.
    /// </summary>
    string? _text;

    /// <summary>
    /// Create new instance.
    /// </summary>
    public CalculatedParameterValueControl()
    {
        _txtValue = new ActionTextBox() { Height = 24, IsReadOnly = true };
        _txtValue.ConfigureSyncAction(ResourceLoader.GetImage("P:"), Localize("Edit ~ expression")!, ShowEditor);
        BuildLayout(true, _txtValue);
        base.Loaded += control_Loaded;
    }


    /// <summary>
    /// Gets or sets enumeration of parameter names, to which editing parameter can possibly refer.
    /// </summary>
    /// <value>
    /// The parameter names.
    /// </value>
    public IEnumerable<string>? ParameterNames { get; set; }

    private void control_Loaded(object? sender, System.Windows.RoutedEventArgs e)
    {
        // A null or empty buffered value is never applied, so the textbox keeps its current text.
        if (!string.IsNullOrEmpty(_text))
        {
            Value = _text;
            _text = null;
        }
    }

    private CalculatedParameter? CastedParameter => Parameter as CalculatedParameter;

    /// <summary>
    /// Gets or sets instance of <see cref="ParameterBase"/> being edited within this control.
    /// </summary>
    /// <value>
    /// Instance of <see cref="ParameterBase"/>.
    /// </value>
    public override ParameterBase? Parameter
    {
        get
        {
            return base.Parameter;
        }

        set
        {
            base.Parameter = value;
            // Replacing the parameter always refreshes the displayed evaluated value.
            ShowEvaluatedValue();
        }
    }

    private string? ShowEditor(string s)
    {
        // ParametersExceptCurrent keeps the parameter being edited out of the scope its own
        // expression can use.
        var value = ExpressionDialog.ShowExpressionDialog(Parameter!.Value, null, ParameterNames, ExportScope.ParametersExceptCurrent,
            Parameter!.Name, Parameter!.Name, string.Empty, null, false);

        // A null result or an unchanged expression leaves the parameter untouched and raises no
        // Changed event.
        if (value != null && value != Parameter!.Value)
        {
            Parameter!.Value = value;
            // Clears Result so the outcome of the old expression is not kept with the new one.
            Parameter!.Result = null;
            ShowEvaluatedValue();
            OnChanged(EventArgs.Empty);
        }

        return null;
    }

    /// <summary>
    /// Displays evaluated value of the underlying <see cref="Parameter" />.
    /// </summary>
    public void ShowEvaluatedValue()
    {
        ApplyTemplate();
        // Shows the localized Auto text when the parameter is not calculated or not yet evaluated.
        Value = CastedParameter != null && CastedParameter.IsEvaluated ? CastedParameter.EvaluatedValueToString() : Localize(Properties.Resources.Auto);
    }

    /// <summary>
    /// Gets or sets value displayed in textbox.
    /// </summary>
    /// <value>
    /// The string value.
    /// </value>
    public override string Value
    {
        get
        {
            return _txtValue.Text;
        }

        set
        {
            // Before loading, the value is buffered in _text instead of written to the textbox.
            if (IsLoaded)
            {
                _txtValue.Text = value;
            }
            else
            {
                _text = value;
            }
        }
    }
}
