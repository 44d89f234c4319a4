using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.DataReaders;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Database.Helpers {
    public static partial class DatabaseUtil {
        /// <summary>
        /// Creates a uniquely named table beside relatedTable and exports the dataset into it. The
        /// caller owns the returned table and must drop it.
        /// </summary>
        public static async Task<DbTable> CreateAndFillTempTableAsync(DataReaderBase dataReader, DbTable relatedTable, (string name, string templateName)[] columns, Dataset dataset, int timeout, int exportBatchSize, CancellationToken token) {
            var tempTable = CreateTempTable(dataReader, relatedTable, columns, timeout, token);
            try {
                // The export is set to fail on the first failing batch, so the table is never
                // returned half filled.
                var options = new DatabaseExportDriverOptions(dataReader, tempTable.FullName, exportBatchSize, false, ExportDbBatchFailureOption.Halt);
                var exporter = new DatabaseExportDriver(dataset, options);
                await exporter.RunExportAsync(token);
            } catch (Exception ex) {
                // When the partly filled temporary table is dropped, the original error is
                // rethrown. When the drop fails, the message is extended with the table's full
                // name so it can be removed by hand.
                if (dataReader.TryDropTable(tempTable, timeout)) throw;
                throw new Exception(ex.Message.RemoveIfEndsWith(StringResolver.Lookup(-1523345965))+StringResolver.Lookup(-1523324948)+tempTable.FullName);
            }
            return tempTable;
        }
    }
}
