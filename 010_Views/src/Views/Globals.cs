namespace Views
{
    /// <summary>
    /// Constants of the desktop controls in Views.
    /// </summary>
    internal static class Globals
    {
        /// <summary>The separator RadioButtonGroup.ItemsText joins its options with (its setter splits on ';').</summary>
        public const string RadioButtonGroupItemsSeparator = ";";
    }
}
