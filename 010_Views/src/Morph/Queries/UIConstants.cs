using Morph.CSContracts.Localization;
using Morph.Queries.Helpers;

namespace Morph.Queries
{
    /// <summary>
    /// The names the query grid shares with the other query builder controls, and its texts, localized by their
    /// names as the query window's other texts are.
    /// </summary>
    internal static class UIConstants
    {
        /// <summary>
        /// The drag data format of a dragged result column's QueryBuilderItem: the one the columns list and the
        /// expressions use, which the condition builders read.
        /// </summary>
        public const string ItemFormat = BuilderConstants.QueryBuilderItemFormat;

        /// <summary>The header of the cell menu's keep-value item; the cell value follows it.</summary>
        public static string KeepCellMenu => Localizer.Localize(nameof(KeepCellMenu));

        /// <summary>The header of the cell menu's remove-value item; the cell value follows it.</summary>
        public static string RemoveCellMenu => Localizer.Localize(nameof(RemoveCellMenu));

        /// <summary>The generic header of the cell menu's keep-value item, for an empty cell.</summary>
        public static string KeepValueMenu => Localizer.Localize(nameof(KeepValueMenu));

        /// <summary>The generic header of the cell menu's remove-value item, for an empty cell.</summary>
        public static string RemoveValueMenu => Localizer.Localize(nameof(RemoveValueMenu));

        /// <summary>Shown when an aggregation is asked for on a connector whose dialect cannot aggregate the selection.</summary>
        public static string WarningUnsupportedAggregationInSelection => Localizer.Localize(nameof(WarningUnsupportedAggregationInSelection));
    }
}
