namespace Morph.CSContracts
{
    /// <summary>
    /// The data type of a column of a Power BI dataset table (saved by name with the export settings).
    /// </summary>
    public enum PowerBiColumnType
    {
        Int64,
        Double,
        Decimal,
        Boolean,
        DateTime,
        String,
        Datetime = DateTime // the spelling the Power BI filter code reads for DateTime
    }
}
