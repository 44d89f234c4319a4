/// <summary>
/// The text the constructor sets, kept in its one string field.
/// </summary>
public sealed partial class TextEventArgs
{
    public string Text
    {
        get => _text;
        set => _text = value;
    }
}
