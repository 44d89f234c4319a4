/*
 * Database helpers for temporary tables, batching and dialect checks. CreateAndFillTempTable
 * creates a uniquely named table in the related table's schema through CreateTempTable, then
 * exports a dataset into it with DatabaseExportDriver. If the export fails, it drops the table
 * again. Temporary table names come from a random GUID, and creation retries with up to 25 fresh
 * names when the first name already exists. GenerateBatches splits an inclusive index range into
 * consecutive inclusive batches, and ForbidDialects rejects an operation for listed dialect types.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.DataReaders;
using Morph.CSContracts.DataConnectors.SqlDialects;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Morph.DataDrivers.Database
{
    public static partial class DatabaseUtil
    {
        /// <summary>
        /// On success the new table is returned and is no longer dropped here; the caller owns it.
        /// </summary>
        public static DbTable CreateAndFillTempTable(
            DataReaderBase dataReader, DbTable relatedTable, (string, string)[] columns, Dataset dataset, int timeout, CancellationToken token)
        {
            var tempTable = CreateTempTable(dataReader, relatedTable, columns, timeout, token);
            try
            {
                var options = new DatabaseExportDriverOptions(
                    dataReader, tempTable.FullName, 100, false, ExportDbBatchFailureOption.FailBatch);
                var driver = new DatabaseExportDriver(dataset, options, token);
                driver.RunExport();
            }
            catch (Exception ex)
            {
                // If the drop succeeds, the original exception is rethrown unchanged. Otherwise a
                // new exception keeps its message, with a trailing period removed, and appends the
                // undropped table's full name.
                if (dataReader.TryDropTable(tempTable, timeout))
                {
                    throw;
                }

                throw new Exception(ex.Message.RemoveIfEndsWith(".") + ". " +
                    Catalog.DbImportDriver_CouldNotDropTempTable + tempTable.FullName);
            }

            return tempTable;
        }

        /// <summary>
        /// The first create fails if the name exists. In that case the table list decides whether
        /// the failure was a name clash (compared case-insensitively); any other failure is
        /// rethrown.
        /// </summary>
        public static DbTable CreateTempTable(DataReaderBase dataReader,
            DbTable relatedTable, (string, string)[] columns, int timeout, CancellationToken token)
        {
            var tempTable = createTempTableObject(relatedTable);
            try
            {
                var tableDef = new DbTableDefinition(tempTable, columns);
                dataReader.CreateTable(tableDef, SqlCreateTableExistsAction.Error, timeout);
            }
            catch (Exception _)
            {
                var destTableExists = new Func<DbTable, List<DbTable>, bool>((tableLocal, tables) =>
                    tables.Any(t => ContractsUtil.EqualsIgnoreCase(t.FullName, tableLocal.FullName)));

                var allTablesAndViews = dataReader.GetAllTablesAndViews(token);
                if (!destTableExists(tempTable, allTablesAndViews))
                {
                    throw;
                }

                // num is checked before it is decremented, so up to 25 new names are tried before
                // SystemFailureException. Names are only checked against the list fetched once
                // above.
                var num = 25;
                do
                {
                    token.ThrowIfCancellationRequested();
                    if (num == 0)
                    {
                        throw new SystemFailureException(Catalog
                            .DbImportDriver_StrategyForCreatingUniqueTableNameWasFailing);
                    }
                    num--;

                    tempTable = createTempTableObject(relatedTable);
                } while (destTableExists(tempTable, allTablesAndViews));

                // This second create is not retried; a failure here propagates to the caller.
                var tableDef = new DbTableDefinition(tempTable, columns);
                dataReader.CreateTable(tableDef, SqlCreateTableExistsAction.Error, timeout);
            }

            return tempTable;
        }

        private static DbTable createTempTableObject(DbTable relatedTable)
        {
            if (relatedTable == null)
            {
                throw new ArgumentNullException(nameof(relatedTable));
            }

            // The GUID without hyphens has 32 hex characters; its first 10 and last 10 form a
            // 20-character suffix after the catalog prefix.
            var id = Guid.NewGuid().ToString().Replace("-", string.Empty);
            var tableName = id.Substring(0, 10) + id.Substring(id.Length - 10);
            var tempName = Catalog.DbImportDriver_MorphTempTablePrefix + tableName.ToLower();

            return new DbTable(relatedTable.Schema, tempName);
        }

        /// <summary>
        /// A negative length throws, and zero gives no batches. Otherwise the range is 0 to
        /// length−1: length 250 with batch size 100 gives (0,99), (100,199), (200,249).
        /// </summary>
        public static IEnumerable<Tuple<int, int>> GenerateBatches(
            int collectionLength , int batchSize)
        {
            if (collectionLength < 0)
            {
                throw new ArgumentException(
                    string.Format(Catalog.Common_Value0CantBeNegative, "collectionLength"), nameof(collectionLength));
            }
            if (collectionLength == 0)
            {
                return Enumerable.Empty<Tuple<int, int>>();
            }

            return GenerateBatches(
                new Tuple<int, int>(0, collectionLength - 1), batchSize);
        }

        /// <summary>
        /// Bounds are inclusive, and batches are produced lazily as the result is enumerated. The
        /// loop ends once a batch reaches range.Item2, so a one-element range (5,5) yields (5,5)
        /// once.
        /// </summary>
        public static IEnumerable<Tuple<int, int>> GenerateBatches(Tuple<int, int> range, int batchSize)
        {
            int rangeBatchCounter = 0;
            int rangeBatchStart = range.Item1;
            while (true)
            {
                int rangeBatchEnd = Math.Min((rangeBatchStart + batchSize) - 1, range.Item2);
                yield return new Tuple<int, int>(rangeBatchStart, rangeBatchEnd);
                if (rangeBatchEnd >= range.Item2)
                {
                    break;
                }
                rangeBatchCounter++;
                rangeBatchStart = Math.Min(rangeBatchStart + batchSize, range.Item2);
            }
        }

        /// <summary>
        /// Matches only the exact runtime type; a subclass of a listed dialect type is not
        /// rejected.
        /// </summary>
        public static void ForbidDialects(SqlDialectBase currentDialect, params Type[] forbiddenDialectTypes)
        {
            if (Array.Exists(forbiddenDialectTypes, t => t == currentDialect.GetType()))
            {
                string sqlDialect = ContractsUtil.GetDisplayName(currentDialect.GetType());
                throw new NotImplementedException("This operation is not supported by the SQL dialect " + sqlDialect + ".");
            }
        }
    }
}
