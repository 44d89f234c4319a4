/*
 * Reads tables and views without taking a token. Instead, callers can ask whether an operation is
 * running and cancel it, optionally along with dependent work.
 */
namespace Morph.DataDrivers.Database.Dispatchers;

using Morph.CSContracts.Database;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface ITablesListReaderDispatcher : IDisposable
{
    Task<List<DbTable>> GetTablesAndViewsAsync();

    bool IsAsyncOperationInProgress();

    void CancelGetTablesAndViews(bool cancelDepending = false);

    void CancelAll();
}
