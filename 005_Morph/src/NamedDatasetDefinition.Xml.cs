/// <summary>
/// The text of the Table element: the table name and, after a dot, the range of its schema.
/// </summary>
internal sealed partial class NamedDatasetDefinition
{
    private string SchemaToXml()
    {
        return SheetHelper.QuoteIfSpecial(GetTableName()) + "." + GetSchema().ToAbsoluteString();
    }
}
