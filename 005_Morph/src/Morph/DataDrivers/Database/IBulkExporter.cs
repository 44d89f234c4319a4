using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Database;
using Morph.FSContracts;

namespace Morph.DataDrivers.Database;

/// <summary>
/// Copies a dataset into a database table in one bulk operation, along the given column mappings.
/// Returns the messages the database gave back.
/// </summary>
public interface IBulkExporter
{
    Task<string[]> ExecuteAsync(Dataset dataset, DbColumnMapping[] columnMappings, CancellationToken cancellationToken);
}
