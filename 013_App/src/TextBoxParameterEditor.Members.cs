using System.Windows.Controls;

/// <summary>
/// The text handler of the text parameter editor (written from its constructor, which wires it; the same work as
/// the 010 TextParameterEditor2 handler): an edit is written to the parameter and reported.
/// </summary>
internal sealed partial class TextBoxParameterEditor
{
	private void HandleTextChanged(object sender, TextChangedEventArgs e)
	{
		if(null != Parameter)
		{
			Parameter.Value = Value;
		}
		OnChanged(e);
	}
}
