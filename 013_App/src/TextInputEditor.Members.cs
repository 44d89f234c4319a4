using System.Windows.Controls;

/// <summary>
/// The path handler of the path editor (as the multi-line editor's text handler): an edit is written to the parameter
/// and reported.
/// </summary>
internal sealed partial class TextInputEditor
{
    private void PathTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (Parameter != null)
        {
            Parameter.Value = Value;
        }

        OnChanged(e);
    }
}
