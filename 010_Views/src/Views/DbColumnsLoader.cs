/*
 * Supplies database column lists to the base column-mapping control through a metadata reader
 * built for the current connector. OnConnectorChanged rebuilds or clears the reader, and
 * CanLoadColumns reports whether one exists. GetColumnsAsync delegates to the reader, and
 * ResetConnection cancels any async work it has in progress.
 */
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Database.Dispatchers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Views
{
    internal sealed class DbColumnsLoader : ColumnMappingControl
    {
        private IColumnsListReaderDispatcher columnsReader;

        public DbColumnsLoader()
        {
        }

protected override void OnConnectorChanged(Morph.CSContracts.DataConnectors.DataConnectorBase connector)
{
    if (connector == null)
    {
        columnsReader = null;
    }
    else
    {
        // If constructing the reader throws for this connector, the reader is left null.
        // CanLoadColumns then returns false, and the exception does not escape.
        try
        {
            columnsReader = new Morph.DataDrivers.Database.Dispatchers.MetadataReaderDispatcher(connector);
        }
        catch (System.Exception)
        {
            columnsReader = null;
        }
    }
}


        public override void ResetConnection()
        {
            if (columnsReader != null && columnsReader.IsAsyncOperationInProgress())
            {
                columnsReader.CancelAll();
            }
        }

        protected override bool CanLoadColumns()
        {
            return columnsReader != null;
        }

        /// <summary>
        /// Expects CanLoadColumns to be true; with a null reader this throws NullReferenceException.
        /// </summary>
        protected override async Task<List<DbColumn>> GetColumnsAsync(DbTable table)
        {
            return await columnsReader.GetColumnsAsync(table);
        }
    }
}
