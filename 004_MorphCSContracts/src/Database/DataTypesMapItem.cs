/*
 * Holds one entry of a type map: for a database type and driver name, the column type strings to
 * use for text, number and date values. It is a plain settable record with no checks.
 */
using Morph.CSContracts.Database;
using Serilog;

namespace Morph.CSContracts.Database;

public class DataTypesMapItem
{
    /// <summary>
    /// Every backing field starts as an empty string, so a property that is never set reads as
    /// empty rather than null.
    /// </summary>
    private string _databaseType = string.Empty;
    private string _driverName = string.Empty;
    private string _typeText = string.Empty;
    private string _typeNumber = string.Empty;
    private string _typeDate = string.Empty;

    public DataTypesMapItem() {}

    public string DatabaseType
    {
        get { return _databaseType; }
        set { _databaseType = value; }
    }
    public string DriverName
    {
        get { return _driverName; }
        set { _driverName = value; }
    }
    public string TypeText
    {
        get { return _typeText; }
        set { _typeText = value; }
    }
    public string TypeNumber
    {
        get { return _typeNumber; }
        set { _typeNumber = value; }
    }
    public string TypeDate
    {
        get { return _typeDate; }
        set { _typeDate = value; }
    }
}
