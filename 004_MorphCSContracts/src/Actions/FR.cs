namespace Morph.CSContracts.Emit.ActionEmitters
{
    /// <summary>
    /// Description and documentation texts of the derive-table action, worded as its
    /// transformation version words them.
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

        public const string DeriveTableAction_Description = "Derive from table ";
        public const string DeriveTableAction_ConditionTableEmpty = ". If it is empty,";
        public const string DeriveTableAction_ConditionTableNotEmpty = ". If it is not empty,";
        public const string DeriveTableAction_ConditionAnyAllRows = ". If the specified condition is true for ";
        public const string DeriveTableAction_ConditionIsTrue = ".";
        public const string DeriveTableAction_ConditionIsFalse = " Empty output tables are also derived.";
        public const string DeriveTableAction_ConditionIsFalseNotEmpty = " Empty output tables are skipped.";
    }
}
