using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;

/// <summary>
/// The text handler and the text options of the multi-line editor (the same work as 010 TextParameterEditor2): an
/// edit is written to the parameter and reported; a multi-line text parameter lets the box take returns and tabs,
/// wrap and grow to three lines.
/// </summary>
internal sealed partial class MultilineTextEditor
{
    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (Parameter != null)
        {
            Parameter.Value = Value;
        }

        OnChanged(e);
    }

    private void UpdateAdditionalData(ParameterBase parameter)
    {
        if (parameter is TextParameter textParameter)
        {
            bool multiLine = textParameter.MultiLine;
            _textBox.AcceptsReturn = multiLine;
            _textBox.AcceptsTab = multiLine;
            _textBox.TextWrapping = multiLine ? TextWrapping.Wrap : TextWrapping.NoWrap;
            _textBox.Height = multiLine ? 72d : 24d;
            _textBox.VerticalScrollBarVisibility = multiLine ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden;
        }
    }
}
