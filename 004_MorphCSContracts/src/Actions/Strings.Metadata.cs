namespace Morph.CSContracts
{
    /// <summary>
    /// Texts of the metadata action, and the XML attribute names of its options: Save writes and ReadOverride
    /// reads each under the same constant (the names the metadata transformation uses where it has the option).
    /// </summary>
    public static partial class Strings
    {
        public const string TABLE_NAME = "tableName";
        public const string TOTAL_ROWS = "totalRows";
        public const string TOTAL_COLUMNS = "totalColumns";
        public const string COLUMN_NAMES = "columnNames";
        public const string DISTINCT_COUNT = "distinctCount";
        public const string ALL_UNIQUE = "allUnique";
        public const string EMPTY_COUNT = "emptyCount";
        public const string ERROR_COUNT = "errorCount";
        public const string TEXT_COUNT = "textCount";
        public const string NUMBER_COUNT = "numberCount";
        public const string INTEGER_COUNT = "integerCount";
        public const string NON_INTEGER_COUNT = "nonIntegerCount";
        public const string MIN_NUMBER = "minNumber";
        public const string MAX_NUMBER = "maxNumber";
        public const string MIN_TEXT_LENGTH = "minTextLength";
        public const string MAX_TEXT_LENGTH = "maxTextLength";
        public const string ORIGINAL_NAME = "originalName";
        public const string FORMAT_NUMBER = "numberFormat";
        public const string ANNOTATION = "annotation";
        public const string VOCABULARY_SYMBOL_COUNT = "uniqueSymbolCount";
        public const string IS_VOCABULARY_EXACT = "uniqueSymbolCountIsExact";
        public const string HAS_NOTHING = "hasNothing";

        public const string MetadataAction_Description_this_action_produces_some_table_metadata_outputs = "Get the metadata of the current table";
        public const string MetadataAction_GenerateDocumentation_The_following_metadata_was_obtained_from_the_current_table_ = "The following metadata is obtained from the current table:";
        public const string MetadataAction_ActiveMetadata_TABLE_NAME = "Table name";
        public const string MetadataAction_ActiveMetadata_TOTAL_ROWS = "Total number of rows";
        public const string MetadataAction_ActiveMetadata_TOTAL_COLUMNS = "Total number of columns";
        public const string MetadataAction_ActiveMetadata_COLUMN_NAMES = "Column names";
        public const string MetadataAction_ActiveMetadata_DISTINCT_COUNT = "Number of distinct values in each column";
        public const string MetadataAction_ActiveMetadata_ALL_UNIQUE = "Whether all values of each column are unique";
        public const string MetadataAction_ActiveMetadata_EMPTY_COUNT = "Number of empty values in each column";
        public const string MetadataAction_ActiveMetadata_ERROR_COUNT = "Number of errors in each column";
        public const string MetadataAction_ActiveMetadata_TEXT_COUNT = "Number of text values in each column";
        public const string MetadataAction_ActiveMetadata_NUMBERS_COUNT = "Number of numbers in each column";
        public const string MetadataAction_ActiveMetadata_INTEGER_COUNT = "Number of integers in each column";
        public const string MetadataAction_ActiveMetadata_NON_INTEGER_COUNT = "Number of non-integer numbers in each column";
        public const string MetadataAction_ActiveMetadata_MIN_NUMBER = "Minimum number of each column";
        public const string MetadataAction_ActiveMetadata_MAX_NUMBER = "Maximum number of each column";
        public const string MetadataAction_ActiveMetadata_MIN_TEXT_LENGTH = "Minimum text length of each column";
        public const string MetadataAction_ActiveMetadata_MAX_TEXT_LENGTH = "Maximum text length of each column";
        public const string MetadataAction_ActiveMetadata_ORIGINAL_NAME = "Original name of each column";
        public const string MetadataAction_ActiveMetadata_NUMBER_FORMAT = "Number format of each column";
        public const string MetadataAction_ActiveMetadata_ANNOTATION = "Annotation of each column";
        public const string MetadataAction_ActiveMetadata_VOCABULARY_SYMBOL_COUNT = "Number of unique symbols in each column";
        public const string MetadataAction_ActiveMetadata_IS_VOCABULARY_EXACT = "Whether the number of unique symbols is exact";
        public const string MetadataAction_ActiveMetadata_HAS_NOTHING = "Whether each column has only empty values";
    }
}
