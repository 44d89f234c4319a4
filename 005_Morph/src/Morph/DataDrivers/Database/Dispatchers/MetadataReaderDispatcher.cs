/*
 * Funnels metadata reads for one connector through two singleton tasks that share one metadata
 * reader: one lists tables and views, the other lists columns of a given table. Starting a task
 * again cancels its own earlier run. The tables task holds the columns task as a dependent, so
 * cancelling or restarting the table listing with the depending flag also stops a column read in
 * flight.
 */
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database.DataReaders;

namespace Morph.DataDrivers.Database.Dispatchers
{
    /// <inheritdoc cref="IColumnsListReaderDispatcher" />
    public class MetadataReaderDispatcher : ITablesListReaderDispatcher, IColumnsListReaderDispatcher
    {
        /// <summary>
        /// Задача получения списка таблиц и видов.
        /// </summary>
        private readonly SingletonTaskWithCancellation<List<DbTable>> _GetTablesTask;

        /// <summary>
        /// Задача получения списка столбцов от выбранной таблицы. Зависит от задачи получения таблиц.
        /// </summary>
        private readonly SingletonTaskWithCancellation<DbTable, List<DbColumn>> _GetColumnsTask;

        public MetadataReaderDispatcher(DataConnectorBase connector)
        {
            var metadataReader = DataAccessorsFactory.CreateMetadataReader(connector);
            _GetColumnsTask = new SingletonTaskWithCancellation<DbTable, List<DbColumn>>(
                (table, cancellationToken) => metadataReader.GetColumnsAsync(table, cancellationToken));
            // The columns task is built first because it must already exist to be passed to the
            // tables task as its dependent.
            _GetTablesTask = new SingletonTaskWithCancellation<List<DbTable>>(
                cancellationToken => metadataReader.GetFilteredAndOrderedTablesAndViewsAsync(cancellationToken),
                [_GetColumnsTask]);
        }

        public void Dispose()
        {
            _GetTablesTask.Dispose();
            _GetColumnsTask.Dispose();
        }

        public Task<List<DbTable>> GetTablesAndViewsAsync()
        {
            // Passing true cancels the previous table listing and, through the dependency, any
            // running column read.
            return _GetTablesTask.ExecuteAsync(true);
        }

        public Task<List<DbColumn>> GetColumnsAsync(DbTable table)
        {
            // The columns task has no dependents, so true here only replaces the earlier column
            // read.
            return _GetColumnsTask.ExecuteAsync(table, true);
        }

        public bool IsAsyncOperationInProgress()
        {
            // A task counts as in progress while its cancellation source is set; that source is
            // cleared when a run ends or is cancelled.
            return _GetTablesTask.IsTaskInProgress() || _GetColumnsTask.IsTaskInProgress();
        }

        public void CancelGetTablesAndViews(bool cancelDepending)
        {
            _GetTablesTask.Cancel(cancelDepending);
        }

        public void CancelGetColumns(bool cancelDepending)
        {
            _GetColumnsTask.Cancel(cancelDepending);
        }

        public void CancelAll()
        {
            // Cancelling the tables task with the depending flag cascades to the columns task, so
            // this one call stops both.
            _GetTablesTask.Cancel(true);
        }
    }
}
