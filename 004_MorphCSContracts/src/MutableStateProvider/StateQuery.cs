namespace Morph.CSContracts.MutableStateProvider
{
    /// <summary>
    /// SQL statements of the mutable state store (the MutableStates table); values are passed as parameters.
    /// </summary>
    internal static class StateQuery
    {
        /// <summary>
        /// Brings a soft-deleted state (@ConnectorId, @DynamicId) back into reads; the number of rows changed says
        /// whether there was one.
        /// </summary>
        public const string UndeleteState = @"
            UPDATE MutableStates SET MarkedForDelete = NULL
            WHERE ConnectorId = @ConnectorId
              AND DynamicId = @DynamicId
              AND MarkedForDelete IS NOT NULL";
    }

    /// <summary>
    /// SQL statements of the mutable state table the connector migration writes to (mutable_state); values are
    /// passed as parameters.
    /// </summary>
    internal static class MutableStateQueryResources
    {
        /// <summary>
        /// Stores a new state row (id, connectorId, value, timestamp), not deleted, at row version 0.
        /// </summary>
        public const string InsertMutableState = @"
            INSERT INTO mutable_state (id, connector_id, value, timestamp, row_version, is_deleted)
            VALUES (@id, @connectorId, @value, @timestamp, 0, 0)";
    }
}
