/*
 * Reads a database table's columns through a dispatcher created from the current data connector.
 * OnConnectorChanged replaces the dispatcher on every connector change. It leaves the dispatcher
 * null for a null connector or when construction throws, and HasReader reports that state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.DataDrivers.Database.Dispatchers;

namespace Views
{
    internal sealed class ColumnsListReader : ColumnsReaderBase
    {
        #region Instance fields
        private IColumnsListReaderDispatcher dispatcher;
        #endregion

        #region Non-public members
        protected override void OnConnectorChanged(DataConnectorBase connector)
        {
            bool flag = connector == null;
            if (flag)
            {
                this.dispatcher = null;
            }
            else
            {
                try 
                {
                    this.dispatcher = new MetadataReaderDispatcher(connector);
                }
                catch (Exception)
                {
                    this.dispatcher = null;
                }
            }
        }

        public override void CancelPendingReads()
        {
            bool flag = this.dispatcher != null && this.dispatcher.IsAsyncOperationInProgress();
            if (flag)
            {
                this.dispatcher.CancelAll();
            }
        }

        protected override bool HasReader()
        {
            return this.dispatcher != null;
        }

        /// <summary>
        /// Dereferences the dispatcher without a null check, so callers must first see HasReader
        /// return true.
        /// </summary>
        protected override async Task<List<DbColumn>> ReadColumnsAsync(DbTable table)
        {
            return await this.dispatcher.GetColumnsAsync(table);
        }
        #endregion
    }
}
