using System.Windows.Controls;

/// <summary>
/// The push button the pages place under this name (the fixed width column editor's first input, the
/// apply and revert links, the mapping grid's remove button): they set its content, hook its Click,
/// enable and focus it, all of which a Button does as it is.
/// </summary>
internal class ButtonControl : Button
{
}
