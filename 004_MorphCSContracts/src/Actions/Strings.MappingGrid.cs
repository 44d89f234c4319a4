namespace Morph.CSContracts
{
    /// <summary>
    /// Texts of the column mapping grid's checks (010 Views.MappingGrid: no mapping at all, a row without its first or
    /// its second column, a mapped column that is no longer among the columns), each read off its name.
    /// </summary>
    public static partial class Strings
    {
        public const string MustSupplyAtLeastOneMappingError = "You must supply at least one mapping.";
        public const string MustSupplyInColumnError = "You must supply the input column of each mapping.";
        public const string MustSupplyInColumnError2 = "You must supply the second input column of each mapping.";
        public const string ReferencedColumnCantBeFound = "A referenced column can't be found.";
    }
}
