/*
 * Reads the columns of a given database table asynchronously, returning them as a list.
 */
namespace Morph.DataDrivers.Database.DataReaders;

using Morph.CSContracts.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public interface IColumnsListReader
{
    Task<List<DbColumn>> GetColumnsAsync(DbTable table, CancellationToken token);
}
