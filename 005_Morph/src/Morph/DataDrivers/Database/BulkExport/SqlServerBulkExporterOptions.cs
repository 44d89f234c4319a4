/*
 * Plain struct of SQL Server bulk export settings. Fields left unset stay zero or false.
 */
namespace Morph.DataDrivers.Database.BulkExport;

public struct SqlServerBulkExporterOptions
{
    public int BatchSize;
    public int Timeout;
    public bool CheckConstraints;
    public bool TableLock;
}
