namespace Morph.CSContracts
{
    /// <summary>
    /// Texts of the merge action, and the XML names it writes and reads back (those of the merge
    /// transformation: "columns", "column_matching", "merge_mode").
    /// </summary>
    public static partial class Strings
    {
        public const string COL = "columns";
        public const string MATCH_COLUMNS = "column_matching";
        public const string MODE = "merge_mode";

        public const string MergeAction_ValidateProperties_COLUMN_LIST_CONTAINS_EMPTY_NAME = "Column to merge";
        public const string MergeAction_ValidateProperties_COLUMN_LIST_CONTAINS_DUPLICATED_COLUMN_NAMES = "Columns to merge";
        public const string MergeAction_MatchingColumns_CANT_FIND_A_MINIMAL_SET_OF_COLUMNS_THAT_UNIQUELY_IDENTIFIES_ROWS_IN_THE_SECOND_TABLE = "Matching columns";

        public const string MergeAction_Description_ = ": no columns selected";
        public const string Merge = "Merge ";
        public const string from = "from";

        public const string MergeAction_GenerateDocumentation_Merge = "Merge columns from table ";
        public const string MergeAction_GenerateDocumentation_using_columns = " using the matching columns below.";
        public const string MergeAction_GenerateDocumentation_Current_table = "Current table";
        public const string MergeAction_GenerateDocumentation_1_st_table_ = "Table ";
        public const string MergeAction_GenerateDocumentation_This_operation_was_performed_using_the__ = "The merge with table ";
        public const string MergeAction_GenerateDocumentation_a__s1_s_table_to_obtain_values_in_new_columns = " is a lookup: each row of the current table takes the values of its first matching row in table ";
        public const string MergeAction_GenerateDocumentation__s2_s_table = "; rows without a match get empty values.";
        public const string MergeAction_GenerateDocumentation_a_left_join_Rows_from_1_st_table_are_kept_no_matter_if_they_find_matche = " is a left join: all rows of the current table are kept, whether they find a match or not; a row with several matches is repeated.";
        public const string MergeAction_GenerateDocumentation_a_full_join_All_rows_from_both_tables_are_kept_no_matter_if_they_find_m = " is a full join: all rows of both tables are kept, whether they find a match or not.";
        public const string MergeAction_GenerateDocumentation_an_inner_join_Only_rows_from_1_st_tables_that_find_a_match_in_2_nd_tab = " is an inner join: only the rows that find a match";
        public const string MergeAction_GenerateDocumentation__sd_tables = " in the other table are kept.";
        public const string MergeAction_GenerateDocumentation_an_unknown_mode_that_may_cause_problems_in_data_production = " uses an unknown mode.";
        public const string MergeAction_GenerateDocumentation_Columns_obtained_from_ = "Columns obtained from table ";
        public const string MergeAction_GenerateDocumentation__were = ":";
    }
}
