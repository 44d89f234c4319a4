/*
 * A TimeoutException that carries the bulk data copy timeout message.
 */
namespace Morph.DataDrivers.Database.BulkExport;

public class BulkExportTimeoutException : TimeoutException
{
    public BulkExportTimeoutException()
        : base(RS.BulkDataCopyTimeout_Error)
    {
    }
}
