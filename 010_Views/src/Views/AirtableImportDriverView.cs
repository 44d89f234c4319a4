/*
 * Supplies the column list for a column-mapping control when the current connector is an Airtable
 * one. A driver is built each time the connector changes and is cleared when the connector is not
 * Airtable or construction throws, so column loading is allowed only while a driver exists. Each
 * column load gets a new cancellation source, which ResetConnection cancels.
 */
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Airtable;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Views
{
    internal sealed class AirtableImportDriverView : ColumnMappingControl
    {
        private AirtableDriver driver;
        private CancellationTokenSource cancellation;

        protected override void OnConnectorChanged(DataConnectorBase connector)
        {
            var airtableConnector = connector as AirtableDataConnector;

            if (airtableConnector == null)
            {
                driver = null;
                return;
            }

            try
            {
                // A construction failure is swallowed here and leaves CanLoadColumns returning
                // false instead of surfacing an error.
                driver = new AirtableDriver(airtableConnector);
            }
            catch (Exception)
            {
                driver = null;
            }
        }

        public override void ResetConnection()
        {
            cancellation?.Cancel();
        }

        public override void Dispose()
        {
            base.Dispose();
            driver?.Dispose();
        }

        protected override bool CanLoadColumns()
        {
            return driver != null;
        }

        protected override async Task<List<DbColumn>> GetColumnsAsync(DbTable table)
        {
            cancellation = new CancellationTokenSource();

            var columns = await driver.GetColumnsForMapping(table.Name, false, cancellation.Token);

            // Each returned tuple becomes a DbColumn from its first and second items; a null
            // result yields an empty list, never null.
            if (columns != null)
            {
                return columns.Select(column => new DbColumn(column.Item1, column.Item2)).ToList();
            }

            return new List<DbColumn>();
        }
    }
}
