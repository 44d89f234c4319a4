namespace Morph.CSContracts.Emit.ActionEmitters
{
    /// <summary>
    /// Description, validation and documentation texts of the derive-table and delete-rows
    /// actions (the derive-table ones worded as its transformation version words them).
    /// </summary>
    public static class FR
    {
        public const string Common_FromTable = "From table";
        public const string Common_Else = " if ";
        public const string Common_ifNot = " the table is derived";
        public const string Common_And = "and";
        public const string Common_create = "create a new table.";
        public const string Common_All = "all";
        public const string Common_Any = "any";
        public const string Common_OfTheRows = " of the rows,";

        public const string Common_Using = "Using";
        public const string Common_TableName = "Table name";
        public const string Common_KeyColumns = "Key columns";
        public const string Common_DatabaseTableField = "Database table field";
        public const string Common_EasyMorphField = "Morph field";

        public const string Query_Where = "where";
        public const string Query_ConditionIsRequired = "A condition is required: without one, all rows of the table would be deleted.";

        public const string DataConnectionDefinition_SrcDst = "Database connection";
        public const string DbDataConnectorBase_AdditionalParameters = "Delete rows from the database table";

        public const string DeleteDbRowsAction_Description = "Delete rows from table ";
        public const string DeleteDbRowsAction_CustomSqlNotSupported = "A custom SQL query can't be used to delete rows.";
        public const string DeleteDbRowsAction_GeneratedDocumentationStepTitle = "Delete database rows";

        public const string DeleteDbRowsByKeysAction_DeleteNotMatching = "that have no matching keys in the input table";
        public const string DeleteDbRowsByKeysAction_Description = "(the rows are matched by the key columns).";

        public const string DeriveTableAction_Description = "Derive from table ";
        public const string DeriveTableAction_ConditionTableEmpty = ". If it is empty,";
        public const string DeriveTableAction_ConditionTableNotEmpty = ". If it is not empty,";
        public const string DeriveTableAction_ConditionAnyAllRows = ". If the specified condition is true for ";
        public const string DeriveTableAction_ConditionIsTrue = ".";
        public const string DeriveTableAction_ConditionIsFalse = " Empty output tables are also derived.";
        public const string DeriveTableAction_ConditionIsFalseNotEmpty = " Empty output tables are skipped.";

        // Texts of the distribute-total action: stand-ins, each the marker made from its key alone
        // ("_" + key); no text is decoded.
        public const string Common_WeightsTable = "_Common_WeightsTable";
        public const string Common_TotalsColumnName = "_Common_TotalsColumnName";
        public const string Common_MatchingColumns = "_Common_MatchingColumns";
        public const string Common_In = "_Common_In";
        public const string Common_ApplyingGroupingBy = "_Common_ApplyingGroupingBy";
        public const string Common_EasyMorphTable = "_Common_EasyMorphTable";
        public const string DistributeTotalAction_WeightsColumnName = "_DistributeTotalAction_WeightsColumnName";
        public const string DistributeTotalAction_Description = "_DistributeTotalAction_Description";
        public const string DistributeTotalAction_DescriptionUsingWeights = "_DistributeTotalAction_DescriptionUsingWeights";
        public const string DistributeTotalAction_DescriptionProportionally = "_DistributeTotalAction_DescriptionProportionally";
    }
}
