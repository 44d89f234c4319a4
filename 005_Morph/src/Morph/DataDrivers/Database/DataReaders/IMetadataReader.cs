namespace Morph.DataDrivers.Database.DataReaders;

/// <summary>
/// Reads a database's metadata: its schemas, its tables and views, and the columns of a table.
/// DataAccessorsFactory gives the reader that fits a connector.
/// </summary>
public interface IMetadataReader : ISchemasListReader, ITablesListReader, IColumnsListReader
{
}
