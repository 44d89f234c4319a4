/*
 * Holds the two SQL Server bulk-load switches, which are false when the parameterless constructor
 * is used or copied from a BulkExportDbAction.
 */
using Morph.CSContracts.Actions;
using System;

namespace Morph.DataDrivers.Database
{
    /// <summary>
    /// Additional options of loading batches of records for SQL Server
    /// </summary>
    public class BulkExportSqlServerOptions : IBulkExportCustomOptions
    {
        public BulkExportSqlServerOptions()
        {
        }
        /// <summary>
        /// Only CheckConstraints and TableLock are copied from the action; a null action throws
        /// ArgumentNullException.
        /// </summary>
        public BulkExportSqlServerOptions(BulkExportDbAction tran)
        {
            if (tran == null)
            {
                throw new ArgumentNullException(nameof(tran));
            }
            CheckConstraints = tran.CheckConstraints;
            TableLock = tran.TableLock;
        }
        public bool CheckConstraints { get; set; }
        public bool TableLock { get; set; }
    }
}
