namespace Morph.Actions
{
    /// <summary>
    /// The texts the action editors read as Captions.&lt;name&gt; (the ntfy message editor's button list, the name
    /// its reorder dialog is opened with; the calendar editor's column list): each is the language text of its name, read through the desktop's
    /// language resources (Res), where an unknown name gives the name.
    /// </summary>
    internal static class Captions
    {
        public static string Items => Res.Get(nameof(Items));

        /// <summary>
        /// The calendar editor's name for its column list in the required-selection message (at least one calendar
        /// column must be checked, as the built CalendarAction's validation also asks).
        /// </summary>
        public static string CastedTransformationMustSpecifyAtLeastOneColumn => Res.Get(nameof(CastedTransformationMustSpecifyAtLeastOneColumn));
    }
}
