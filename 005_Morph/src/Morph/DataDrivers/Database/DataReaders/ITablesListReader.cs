/*
 * Lists database tables and views, either all, or filtered and ordered. Neither criterion is
 * passed as a parameter; only a cancellation token is.
 */
namespace Morph.DataDrivers.Database.DataReaders;

using Morph.CSContracts.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public interface ITablesListReader
{
    Task<List<DbTable>> GetAllTablesAndViewsAsync(CancellationToken token);

    Task<List<DbTable>> GetFilteredAndOrderedTablesAndViewsAsync(CancellationToken token);
}
