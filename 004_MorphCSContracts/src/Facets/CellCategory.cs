/*
 * Classifies cells for facets into null, error, bool, text and number subgroups.
 */
namespace Morph.CSContracts.Facets
{
    public enum CellCategory
    {
        Null = 0,

        Error,

        Bool,

        Text_All,
        Text_Empty,
        Text_NonEmpty,

        Number_All,
        Number_Integer,
        Number_Fractional,
        Number_PositiveOrZero,
        Number_Negative,
        Number_DateWithoutTime,
        Number_DateWithTime,

        /// <summary>
        /// Equals 13, the number of categories above; keep it last so it stays the count.
        /// </summary>
        CategoryCount
    }
}
