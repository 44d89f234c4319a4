namespace Morph.CSContracts
{
    // XML names and icon suffixes of the derive-table and delete-database-rows actions; the names
    // are the ones their transformation versions save under.
    public static partial class Constants
    {
        public const string DERIVE_TABLE_ATTR = "SourceTableName";
        public const string IS_CONDITIONAL = "IsConditional";
        public const string CONDITION = "Condition";

        /// <summary>
        /// Icon suffix of a conditional derive whose condition failed (the table is skipped).
        /// </summary>
        public const string SUFFIX_SKIPPED_IF_IF_CLAUSE = "SkipIf";

        /// <summary>
        /// Icon suffix of a conditional derive whose condition held.
        /// </summary>
        public const string SUFFIX_SKIPPED_IF_IF_CLAUSE_INVERTED = "DeriveIf";

        public const string MATCHING_COLUMNS = "MatchingColumns";
        public const string DELETE_NOT_MATCHING_NAME = "DeleteNotMatching";
        public const string DELETE_DISABLE_WHEN_NOTHING_MATCHED_NAME = "DisableWhenNothingMatched";
    }
}
