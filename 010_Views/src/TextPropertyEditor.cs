/*
 * Edits a parameter's text through a PathTextBox: ShowProperties copies the parameter value in,
 * Apply writes the box's text back, and every edit raises OnChanged.
 */
using System;
using System.Windows;
using Views;

// ************************************
//             TEXT CONNECTOR
// ************************************
internal sealed class TextPropertyEditor : ParameterEditor2
{
    private readonly PathTextBox _staticText;
    public TextPropertyEditor( bool showDelete = true )
    {
        VerticalContentAlignment = VerticalAlignment.Top;
        _staticText = new PathTextBox { Height = 24 };
        _staticText.TextChanged += _staticText_TextChanged;
        // With showDelete false the text box is the whole content; otherwise it is wrapped in the
        // row built by CreateLabeledRow.
        object _defaultContent = (!showDelete) ? _staticText : ParameterEditor2.CreateLabeledRow(_staticText);
        Content = _defaultContent;
    }

    private void _staticText_TextChanged(object sender, EventArgs e)
    {
        OnChanged(e);
    }

    public override void OnParameterNameChanged( string name )
    {
        // The parameter name is handed to the box as its document path.
        _staticText.SetDocumentPath( name );
    }

    public override string Value
    {
        get
        {
            return _staticText.GetPathText();
        }
        set
        {
            _staticText.SetPathText( value );
        }
    }

    public override void ShowProperties()
    {
        Value = GetParameter().Value;
    }
    public override void Apply()
    {
        GetParameter().Value = Value;
    }
}
