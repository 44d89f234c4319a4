using System;

public sealed partial class TextEventArgs
   : EventArgs
{
    private bool _isRTL = false;
    private string _text = string.Empty;
    public TextEventArgs() { }
    public TextEventArgs(string Text) => this.Text = Text;
}
