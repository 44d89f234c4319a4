namespace Morph.CSContracts
{
    /// <summary>
    /// The type a column is published under in an OData feed; ODataTypeDetector picks it from the column's values,
    /// and it is stored by name (ODataValueConverter.ParseType).
    /// </summary>
    public enum ODataExportType
    {
        String,
        Boolean,
        Int64,
        Decimal,
        Date,
        DateTimeOffset,
        Guid,

        /// <summary>The names the OData server (its writer, key strategy and endpoint DTOs) gives the same types.</summary>
        Text = String,
        Logical = Boolean,
        Integer = Int64,
        DateTime = DateTimeOffset
    }
}
