/// <summary>
/// A ShortcutGroup subclass that adds nothing beyond an empty constructor.
/// </summary>
internal sealed class DefaultImplementation : ShortcutGroup
{
    public DefaultImplementation()
    {
    }
}
