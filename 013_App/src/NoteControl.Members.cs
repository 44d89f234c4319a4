using System.Windows;

/// <summary>
/// The note change and link click of the note panel (written from its page code: the Note property calls
/// OnNoteChanged, the link label calls LinkLabel_Click): the note is shown, with its whole text as tooltip; the
/// link, when one is set, opens its address.
/// </summary>
internal sealed partial class NoteControl
{
    private static void OnNoteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (NoteControl)d;
        control._note = e.NewValue as string ?? string.Empty;
        control._textBlockNote.Text = control._note;
        control._toolTipTextBlock.Text = control._note;
        control._textBlockNote.ToolTip = string.IsNullOrEmpty(control._note) ? null : control._toolTip;
    }

    private void LinkLabel_Click(object sender, RoutedEventArgs e)
    {
        if (_link != null && _link.HasValue)
        {
            PathHelper.OpenFile(_link.Url);
        }
    }
}
