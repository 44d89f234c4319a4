namespace Morph.DataDrivers.Database
{
    /// <summary>
    /// Marks the per-DBMS options of a bulk export (BulkExportSqlServerOptions for SQL Server);
    /// the exporter for the destination casts it to the type it needs.
    /// </summary>
    public interface IBulkExportCustomOptions
    {
    }
}
