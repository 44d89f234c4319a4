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

        // InputFileDefinition: XML names (as its transformation version saves them), validation
        // property names and file search values.
        public const string ModeAttribute = "mode";
        public const string FileNameNode = "file_name";
        public const string InputFolderNode = "folder";
        public const string IncludeFilePathsAttribute = "include_paths";
        public const string FileNamesNode = "file_names";
        public const string SearchStringAttribute = "include_string";
        public const string SearchExtensionAttribute = "exclude_extension";
        public const string SearchModeAttribute = "search_mode";
        public const string ColumnNameAttribute = "dataset_column_name";
        public const string InputFileOrDirectoryNode = "File name";
        public const string ColumnNameEncodingNode = "Column name";
        public const string FileQuantityUnit = "file";

        /// <summary>
        /// The extension filter that lets every file through (the desktop shows extensions as
        /// "*.ext").
        /// </summary>
        public const string SearchExtensionAll = "*.*";

        /// <summary>
        /// The pattern that enumerates every file of a folder.
        /// </summary>
        public const string Star = "*";

        /// <summary>
        /// Put before a parameter name when a path is written out; none.
        /// </summary>
        public const string Separator = "";
    }
}
