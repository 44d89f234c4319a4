namespace Views
{
    /// <summary>
    /// Hidden strings read as S.&lt;key&gt; (the upload conflict window's header texts): each is the marker made from its key
    /// alone ("_" + key); no text is decoded. It stands in the namespace Views, where its reader is, since several files
    /// name an alias S of their own at the top (a global S would clash with them).
    /// </summary>
    internal static class S
    {
        public const string _Files_selected = "__Files_selected";

        public const string _Path_next_to_Binoculars_selected = "__Path_next_to_Binoculars_selected";

        // The date editor's option tooltip and field names (Views/TypifiedDateEditor.cs).
        public const string _Substitution_Parameter = "__Substitution_Parameter";

        public const string _Date = "__Date";

        public const string _Parameter = "__Parameter";
    }

    /// <summary>
    /// Hidden strings read as S2.&lt;key&gt;: each is the marker made from its key alone ("_" + key); no text is decoded.
    /// </summary>
    internal static class S2
    {
        public const string CIW = "_CIW";
    }

    /// <summary>
    /// Hidden strings read as RB.&lt;key&gt; (the date editor's option list): each is the marker made from its key alone
    /// ("_" + key); no text is decoded.
    /// </summary>
    internal static class RB
    {
        public const string DateEditor_Placeholder = "_DateEditor_Placeholder";
    }
}
