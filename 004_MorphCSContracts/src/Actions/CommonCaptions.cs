namespace Morph.CSContracts.Actions;

/// <summary>
/// Captions that several actions give their properties in validation errors.
/// </summary>
public static class CommonCaptions
{
    public const string Connection = "Connection";
    public const string TableName = "Table name";
    public const string CustomSqlStatement = "Custom SQL statement";
}
