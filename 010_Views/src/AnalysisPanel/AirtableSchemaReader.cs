/*
 * Reads the column list of an Airtable table for the base class's schema reading, using a driver
 * built from a data connector. CreateDriver must run before any read. If the connector is not an
 * AirtableDataConnector, or building the driver throws, the driver is left null and
 * IsDriverAvailable reports false. Each GetColumnsAsync call makes a new cancellation source,
 * which CancelRequest cancels. Each returned tuple's Item1 and Item2 become one DbColumn.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace AnalysisPanel
{
    using Serilog;
    using Morph.CSContracts.ObjectSpecific;
    using Morph.CSContracts.Logging;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Database;

    internal sealed class AirtableSchemaReader : dje_zF2W432D5ENWA5DZ2QEAW3RXRJ6HR6BQMFX_ejd
    {
        private Morph.DataDrivers.Airtable.AirtableDriver driver;
        /// <summary>
        /// Replaced on every GetColumnsAsync call, so CancelRequest reaches only the latest read.
        /// It is null before the first read, hence the null-conditional call.
        /// </summary>
        private CancellationTokenSource cts;

        #region DataDriver instantiators

        protected override void CreateDriver(DataConnectorBase dataConnector)
        {
            // The `as` cast yields null for any other connector type. The driver is then cleared
            // rather than kept from an earlier connector.
            var airtableDataConnector = dataConnector as AirtableDataConnector;
            if (airtableDataConnector == null)
            {
                this.driver = null;
                return;
            }

            try
            {
                // create a driver
                this.driver = new Morph.DataDrivers.Airtable.AirtableDriver(airtableDataConnector);
            }
            catch (Exception )
            {
                // The construction exception is swallowed, so failure shows only through
                // IsDriverAvailable.
                this.driver = null;
                return;
            }
        }
        #endregion DataDriver instantiators

        #region cancellation

        public override void CancelRequest()
        {
            this.cts?.Cancel();
        }

        #endregion 

        #region IDisposable
        public override void Dispose()
        {
            // The base is disposed first, then the driver if one exists.
            base.Dispose();

            this.driver?.Dispose();
        }
        #endregion

        #region Properties

        protected override bool IsDriverAvailable => this.driver != null;

        #endregion // Properties

        #region Reading

        protected override async Task<List<DbColumn>> GetColumnsAsync(DbTable sourceTable)
        {
            this.cts = new CancellationTokenSource();

            // The driver is dereferenced without a null check, so this works only after
            // CreateDriver produced a driver.
            var orderedColumns = await this.driver.GetColumnsForMapping(sourceTable.Name, false, this.cts.Token);
            // A null result is turned into an empty list, so callers never receive null.
            if (orderedColumns != null)
            {
                return orderedColumns.Select(c => new DbColumn(c.Item1, c.Item2)).ToList();
            }
            return new List<DbColumn>();
        }
        #endregion Reading


    }
}
