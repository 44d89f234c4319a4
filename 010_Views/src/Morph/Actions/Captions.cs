namespace Morph.Actions
{
    /// <summary>
    /// The texts the action editors read as Captions.&lt;name&gt; (the ntfy message editor's button list, the name
    /// its reorder dialog is opened with): each is the language text of its name, read through the desktop's
    /// language resources (Res), where an unknown name gives the name.
    /// </summary>
    internal static class Captions
    {
        public static string Items => Res.Get(nameof(Items));
    }
}
