using System;

public sealed partial class TextEventArgs
   : EventArgs
{
    private bool _isRTL = false;
    private string _name = string.Empty;
    public TextEventArgs() { }
    public TextEventArgs(string Text) => this.Text = Text;
}
