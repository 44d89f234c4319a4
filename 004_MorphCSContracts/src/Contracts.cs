namespace Morph.CSContracts
{
    /// <summary>
    /// specifies the trigger for conditionally deriving the Pipeline.SchemaMappings array parameter at runtime
    /// </summary>
    public enum ConditionalDeriveMode
    {
        /// <summary>
        /// if the referenced Table exists and is not empty or has one or more records
        /// </summary>
        TableNotEmpty,

        /// <summary>
        /// if the referenced Table exists and is empty with zero records
        /// </summary>
        TableEmpty,

        /// <summary>
        /// if all the records of the table match the given condition expression
        /// </summary>
        ConditionAllRows,

        /// <summary>
        /// if one record of the table match the given condition expression
        /// </summary>
        ConditionAnyRow
    }

    /// <summary>
    /// specifies the trigger for halting a run
    /// </summary>
    public enum HaltMode
    {
        /// <summary>
        /// if the referenced Table exists and is empty with zero records
        /// </summary>
        TableEmpty,

        /// <summary>
        /// if the referenced Table exists and is not empty or has one or more records
        /// </summary>
        TableNotEmpty,

        /// <summary>
        /// if all the records of the table match the given condition expression
        /// </summary>
        ConditionAllRows,

        /// <summary>
        /// if one record of the table match the given condition expression
        /// </summary>
        ConditionAnyRow
    }
}
