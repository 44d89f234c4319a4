using Morph.CSContracts.Localization;

namespace Morph.Queries
{
    /// <summary>
    /// The validation messages of the query builder, localized by their names as the query window's other
    /// messages are.
    /// </summary>
    internal static class MorphGlobals
    {
        /// <summary>
        /// Shown when a query is to be run or saved with no column selected.
        /// </summary>
        public static string ValidationNoSelectedColumns => Localizer.Localize(nameof(ValidationNoSelectedColumns));
    }
}
