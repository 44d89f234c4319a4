/*
 * A parameter editor built around a single text box. Value and IsReadOnly pass straight through to
 * the box. Assigning Parameter copies the parameter's value into the box and refreshes the
 * additional data.
 */
using App.Controls;
using Morph.CSContracts.Parameters;

internal sealed partial class MultilineTextEditor
    : ParameterEditorBase2
{
    private readonly ActionTextBox _textBox;

    public MultilineTextEditor()
    {
        _textBox = new ActionTextBox { Height = 24 };
        _textBox.TextChanged += TextBox_TextChanged;
        BuildLayout(true, _textBox);
    }

    public override ParameterBase Parameter
    {
        get => base.Parameter;
        set
        {
            base.Parameter = value;
            if (base.Parameter != null)
            {
                // A null parameter leaves the current text as it is.
                Value = base.Parameter.Value;
            }
            // The additional data is updated with the assigned value even when it is null, unlike
            // the text.
            UpdateAdditionalData(value);
        }
    }

    /// <summary>
    /// Lets a caller refresh the additional data from a parameter without changing Parameter or the
    /// text.
    /// </summary>
    public override void SetParameterForAdditionalData(ParameterBase Parameter)
        => UpdateAdditionalData(Parameter);

    public override string Value
    {
        get => _textBox.Text;
        set => _textBox.Text = value;
    }

    public override bool IsReadOnly
    {
        get => _textBox.IsReadOnly;
        set => _textBox.IsReadOnly = value;
    }
}
