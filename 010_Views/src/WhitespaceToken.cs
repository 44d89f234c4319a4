/// <summary>
/// A text buffer item that can be created empty or with an initial text.
/// </summary>
internal sealed class WhitespaceToken : TextBuffer
{
    /// <summary>
    /// Creates an item with no initial text.
    /// </summary>
    public WhitespaceToken()
    {
    }

    /// <summary>
    /// Creates an item holding the given text.
    /// </summary>
    public WhitespaceToken(string text) : base(text)
    {
    }
}
