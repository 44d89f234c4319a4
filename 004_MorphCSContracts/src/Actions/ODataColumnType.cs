namespace Morph.CSContracts.Actions
{
    public enum ODataColumnType
    {
        /// <summary>
        /// Unknown comes first, so it is the default value (0).
        /// </summary>
        Unknown,
        Boolean,
        Byte,
        Date,
        DateTime,
        DateTimeOffset,
        Decimal,
        Double,
        Guid,
        Int16,
        Int32,
        Int64,
        String,
        // Edm.Single; last, so the values of the others stay as they were.
        Single,
        // Edm.Time and Edm.Binary, which the OData driver's type mapper reads; after Single, for the same reason.
        Time,
        Binary
    }
}
