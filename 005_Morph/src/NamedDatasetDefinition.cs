/*
 * Holds a schema name, a table name and the CellRange describing the table, all required non-null,
 * and writes them as a Table element named after the schema. CreateFromDataset builds one from a
 * schema-qualified source name and a Dataset.
 */
using System;
using System.Xml.Linq;
using Morph.FSContracts;
 
internal sealed partial class NamedDatasetDefinition
{
    private string _schemaName;
    private string _tableName;
    private CellRange _tableDefinition;
    public NamedDatasetDefinition(string schemaName, string tableName, CellRange tableDef)
    {
        // All three arguments are checked before any field is assigned, so a failed construction
        // leaves nothing half set.
        if (schemaName == null)
        {
            throw new ArgumentNullException(nameof(schemaName));
        }
        if (tableName == null)
        {
            throw new ArgumentNullException(nameof(tableName));
        }
        if (tableDef == null)
        {
            throw new ArgumentNullException(nameof(tableDef));
        }
        SetName(schemaName);
        SetTableName(tableName);
        SetSchema(tableDef);
    }
    public string GetName()
    {
        return _schemaName;
    }
    void SetName(string value)
    {
        _schemaName = value;
    }
    public string GetTableName()
    {
        return _tableName;
    }
    void SetTableName(string value)
    {
        _tableName = value;
    }
    public CellRange GetSchema()
    {
        return _tableDefinition;
    }
    void SetSchema(CellRange value)
    {
        _tableDefinition = value;
    }
    public static NamedDatasetDefinition CreateFromDataset(string sourceTableName, string tableName, Dataset dt)
    {
        return new NamedDatasetDefinition(ParseQualifiedName(sourceTableName), tableName, CellRange.FromDataset(dt));
    }
    public static string ParseQualifiedName(string sourceTableName)
    {
        // Only the first dot splits, so "a.b.c" yields "a" before unquoting; a name without a dot
        // is rejected.
        var splitterIdx = sourceTableName.IndexOf('.');
        if (splitterIdx == -1)
        {
            throw new Exception("Invalid Table name in Hyper File, missing Source/Schema " + sourceTableName + " in hyper file.");
        }
        return SheetHelper.UnquoteValue(sourceTableName.Substring(0, splitterIdx));
    }
    public XElement ToXml(XNamespace ns)
    {
        // The name attribute carries the schema name from GetName, not the table name.
        return new XElement(ns + "Table", SchemaToXml(), new XAttribute("name", GetName()));
    }
}
