/*
 * Reads a table's columns without taking a token. Instead, callers can ask whether an operation is
 * running and cancel it, optionally along with dependent work.
 */
namespace Morph.DataDrivers.Database.Dispatchers;

using Morph.CSContracts.Database;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface IColumnsListReaderDispatcher : IDisposable
{
    Task<List<DbColumn>> GetColumnsAsync(DbTable table);

    bool IsAsyncOperationInProgress();

    void CancelGetColumns(bool cancelDepending = false);

    void CancelAll();
}
