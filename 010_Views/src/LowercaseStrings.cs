namespace LowercaseStrings
{
    /// <summary>
    /// The texts the App.Views editors read as S.&lt;name&gt; after importing LowercaseStrings (the data catalog editor's
    /// status texts, the JSON parse editor's change labels, the compact icon button's tool tip): each is the language
    /// text of its name, read through the desktop's language resources (Res), where an unknown name gives the name.
    /// </summary>
    internal static class S
    {
        public static string Preview => Res.Get(nameof(Preview));

        public static string Empty => Res.Get(nameof(Empty));

        public static string MorphOutputsUnavailable => Res.Get(nameof(MorphOutputsUnavailable));

        public static string NotConfigured => Res.Get(nameof(NotConfigured));

        public static string Value => Res.Get(nameof(Value));

        public static string Mode => Res.Get(nameof(Mode));

        public static string Maximize => Res.Get(nameof(Maximize));

        public static string SlashDown => Res.Get(nameof(SlashDown));
    }
}
