/// <summary>
/// A text buffer item that can be created empty or with an initial text.
/// </summary>
internal sealed class NamedItem2 : TextBuffer
{
    /// <summary>
    /// Creates an item with no initial text.
    /// </summary>
    public NamedItem2()
    {
    }

    /// <summary>
    /// Creates an item holding the given text.
    /// </summary>
    public NamedItem2(string text) : base(text)
    {
    }
}
