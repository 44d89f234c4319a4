/*
 * Lists database schema names, either all or filtered. The filtering criteria are not passed as a
 * parameter.
 */
namespace Morph.DataDrivers.Database.DataReaders;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public interface ISchemasListReader
{
    Task<List<string>> GetAllSchemasAsync(CancellationToken token);

    Task<List<string>> GetFilteredSchemasAsync(CancellationToken token);
}
