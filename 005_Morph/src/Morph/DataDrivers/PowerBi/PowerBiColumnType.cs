namespace Morph.DataDrivers.PowerBi
{
    /// <summary>
    /// Column data types a Power BI table can be given.
    /// </summary>
    public enum PowerBiColumnType
    {
        Boolean,
        String,
        Datetime,
        Double,
        Int64,
        Decimal,
        Date,
        Unknown,
        DateTime = Datetime // the spelling most readers use
    }
}
