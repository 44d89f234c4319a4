namespace Views
{
    /// <summary>
    /// A read-only message shown in place of content (the report host's waiting text): a borderless text the user
    /// can select, that is a <see cref="SelectableTextBlock" />.
    /// </summary>
    internal sealed class MessageTextBox : SelectableTextBlock
    {
    }
}
