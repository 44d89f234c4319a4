/*
 * Static helpers for the database data drivers: they reject unsupported SQL dialects, check
 * selected column names against a table's columns, create uniquely named temporary tables and fill
 * them from a dataset, size and split batches, and prepare query-builder models before they run.
 * CreateAndFillTempTableAsync calls CreateTempTable, which calls GenerateTempTableName for each
 * candidate name. CalculateBatchSize and GenerateBatches stand apart from the rest.
 * PreprocessQueryModel uses the data reader to load column and expression types into the query
 * model, then validates the model, throwing on the first group of errors.
 */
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
        /// The test uses the dialect's runtime type, so a subclass of a listed type is also
        /// rejected; an empty list never throws.
        /// </summary>
        public static void ForbidDialects(SqlDialectBase currentDialect, params Type[] forbiddenDialectTypes) {
            var d = currentDialect;
            if (Array.Exists(forbiddenDialectTypes, a => a.IsInstanceOfType(d))) throw new UnsupportedSqlDialectException(d);
        }
        public static void CheckForMissingColumns(List<DbColumn> targetTableColumns, IList<string> selectedColumns, bool caseSensitive) {
            IEqualityComparer<string> c;
            if (!caseSensitive) c = StringComparer.InvariantCultureIgnoreCase; else c = EqualityComparer<string>.Default;
            // With caseSensitive false, "ID" in the selection matches a table column "Id"; all
            // unmatched names are reported together in one exception.
            var expectedSet = new HashSet<string>(targetTableColumns.Select(a => a.Name), c);
            var missingColumns = selectedColumns.Where(a => !expectedSet.Contains(a)).ToList();
            if (missingColumns.Count > 0) throw new Exception(ContractsUtil.ColumnNames(missingColumns)+StringResolver.Lookup(-1523325183));
        }
        /// <summary>
        /// Returns the matched names in table order, not selection order, and matching depends on
        /// how selectedColumns.Contains compares strings.
        /// </summary>
        public static List<string> FilterDbColumns(List<DbColumn> targetTableColumns, ICollection<string> selectedColumns) {
            var tableColumns = targetTableColumns.Where(a => selectedColumns.Contains(a.Name)).Select(a => a.Name).ToList();
            // The counts are compared: three selected names matching only two table columns
            // throws, and the exception names the unmatched selected names.
            if (tableColumns.Count < selectedColumns.Count) {
                throw new Exception(ContractsUtil.ColumnNames(selectedColumns.Where(a => !tableColumns.Contains(a)).ToList())+StringResolver.Lookup(-1523325183));
            }
            return tableColumns;
        }
        /// <summary>
        /// The temporary table is created before the export, which writes the dataset into it in
        /// batches of exportBatchSize and halts on the first failed batch.
        /// </summary>
        public static async Task<DbTable> CreateAndFillTempTableAsync(DataReaderBase dataReader, DbTable relatedTable, (string name, string templateName)[] columns, Dataset dataset, int timeout, int exportBatchSize, CancellationToken token) {
            var tempTable = CreateTempTable(dataReader, relatedTable, columns, timeout, token);
            try {
                var options = new DatabaseExportDriverOptions(dataReader, tempTable.FullName, exportBatchSize, false, ExportDbBatchFailureOption.Halt);
                var exporter = new DatabaseExportDriver(dataset, options);
                await exporter.RunExportAsync(token);
            } catch (Exception ex) {
                // If the table can be dropped, the original exception is rethrown unchanged;
                // otherwise the message gets the table's full name appended so the leftover table
                // can be found.
                if (dataReader.TryDropTable(tempTable, timeout)) throw;
                throw new Exception(ex.Message.RemoveIfEndsWith(StringResolver.Lookup(-1523345965))+StringResolver.Lookup(-1523324948)+tempTable.FullName);
            }
            return tempTable;
        }
        public static DbTable CreateTempTable(DataReaderBase dataReader, DbTable relatedTable, (string name, string templateName)[] columns, int timeout, CancellationToken token) {
            // With a schema, a table matches only by schema-qualified equality; without one, any
            // table of the same name matches whatever its schema.
            Func<DbTable, List<DbTable>, bool> tempTableExists = (a, c) => {
                if (!string.IsNullOrEmpty(a.Schema)) return c.Any(a1 => DbTable.Equals(a1, a));
                return c.Any(a1 => a1.Name == a.Name);
            };
            var createdTable = GenerateTempTableName(relatedTable);
            try {
                var tableDefinition = new DbTableDefinition(createdTable, columns);
                // Fail makes creation throw when the name is taken instead of reusing an existing
                // table.
                dataReader.CreateTable(tableDefinition, SqlCreateTableExistsAction.Fail, timeout);
            } catch (Exception) {
                var allTables = dataReader.GetAllTablesAndViews(token);
                // A failure not caused by the generated name already existing is rethrown as is.
                if (!tempTableExists(createdTable, allTables)) throw;
                // Up to 25 fresh names are tried, each checked against the table list fetched
                // before the loop; the 26th pass throws, and cancellation is checked on every
                // pass.
                var tryCount = 25;
                do {
                    token.ThrowIfCancellationRequested();
                    if (tryCount == 0) throw new SystemFailureException(StringResolver.Lookup(-1523325223));
                    tryCount--;
                    createdTable = GenerateTempTableName(relatedTable);
                } while (tempTableExists(createdTable, allTables));
                var tableDefinition = new DbTableDefinition(createdTable, columns);
                // Creation is retried only once; a second failure propagates.
                dataReader.CreateTable(tableDefinition, SqlCreateTableExistsAction.Fail, timeout);
            }
            return createdTable;
        }
        public static DbTable GenerateTempTableName(DbTable relatedTable) {
            if (relatedTable == null) throw new ArgumentNullException(StringResolver.Lookup(-1523325286));
            var guid = Guid.NewGuid().ToString().Replace(StringResolver.Lookup(-1523322392), string.Empty);
            // Keeps the first and last ten characters of the GUID text, twenty in all; the name is
            // lowercased, prefixed and placed in the related table's schema.
            var guidName = guid.Substring(0, 10) + guid.Substring(guid.Length - 10);
            var randomSuffix = StringResolver.Lookup(-1523325295) + guidName.ToLower();
            return new DbTable(relatedTable.Schema, randomSuffix);
        }
        public static int CalculateBatchSize(SqlDialectBase sqlDialect, int numberOfColumns) {
            if (sqlDialect == null) throw new ArgumentNullException(StringResolver.Lookup(-1523325314));
            // Caps on values per batch: Access 50, Athena 100, Redshift 500, any other dialect
            // 1000.
            var maxBatchSizeByColumns = sqlDialect is AccessDialect ? 50 : 
                                        sqlDialect is AthenaDialect ? 100 : 
                                        sqlDialect is RedshiftDialect ? 500 : 1000;
            // With one column, Redshift gets 1000 here rather than its cap of 500.
            if (numberOfColumns == 1) return sqlDialect is AccessDialect ? 50 : sqlDialect is AthenaDialect ? 100 : 1000;
            // Rows per batch are the cap divided by the column count: 1000 with 7 columns gives
            // 142; when columns exceed the cap, as Access with 60 columns, one row per batch.
            if (maxBatchSizeByColumns >= numberOfColumns) return maxBatchSizeByColumns / numberOfColumns;
            return 1;
        }
        public static IEnumerable<Tuple<int, int>> GenerateBatches(int collectionLength, int batchSize) {
            if (collectionLength < 0) throw new ArgumentException(StringResolver.Lookup(-1523325323), StringResolver.Lookup(-1523325373));
            // Zero items yield no batches; otherwise the whole range 0..collectionLength-1 is
            // split.
            if (collectionLength == 0) return Enumerable.Empty<Tuple<int, int>>();
            return GenerateBatches(new Tuple<int, int>(0, collectionLength - 1), batchSize);
        }
        /// <summary>
        /// Because this is an iterator, its argument checks run only when enumeration starts, not
        /// at the call.
        /// </summary>
        public static IEnumerable<Tuple<int, int>> GenerateBatches(Tuple<int, int> range, int batchSize) {
            if (range.Item1 < 0) throw new ArgumentException(StringResolver.Lookup(-1523324993));
            if (range.Item2 < range.Item1) throw new ArgumentException(StringResolver.Lookup(-1523325060));
            if (batchSize <= 0) throw new ArgumentException(StringResolver.Lookup(-1523325126), StringResolver.Lookup(-1523325167));
            var lowerRange = range.Item1;
            var upperRange = range.Item2;
            var recordCount = upperRange - lowerRange + 1;
            // Example: range (0,9) with batch size 4 gives 10 records and 3 batches, (0,3), (4,7)
            // and (8,9); all bounds are inclusive.
            var batchCount = (int)Math.Ceiling((decimal)recordCount / (decimal)batchSize);
            for (var i = 0; i < batchCount; i++) {
                var l = lowerRange + (i * batchSize);
                // The last batch always ends at upperRange, so it may be shorter than batchSize.
                var u = i == batchCount - 1 ? upperRange : lowerRange + ((i + 1) * batchSize) - 1;
                yield return new Tuple<int, int>(l, u);
            }
        }
        public static void PreprocessQueryModel(DataReaderBase dataReader, Query query, ParameterCollection parameters, MetaDataset metadataset, CancellationToken token) {
            // Queries of any other type are left unchanged.
            if (query.QueryType == SqlQueryType.QueryBuilder) {
                var qm = query.Model;
                var w = new SqlQueryModelWrapper(query.Model, parameters, metadataset);
                var tableName = w.GetFullTableName();
                // Missing types are filled in order: table column types and expression types
                // first, then aggregated types, which are derived from the model once those are
                // set.
                if (!qm.AreColumnAndExpressionTypesValid) {
                    var dbColumns = dataReader.GetColumns(tableName, token);
                    // An empty column list is treated as an error naming the table.
                    if (dbColumns.Count == 0) throw new Exception(string.Format(StringResolver.Lookup(-1523325386), tableName));
                    var exprTypes = dataReader.GetExpressionTypes(w, token);
                    qm.SetColumnAndExpressionTypes(dbColumns, exprTypes);
                    var aggrTypes = DataReaderBase.GetAggregatedColumnTypes(qm);
                    qm.SetAggregatedTypes(aggrTypes);
                } else if (dataReader is SQLiteDataReader) {
                    checkIfTableDefinitionChanged(dataReader, tableName, qm.SelectedColumnNames, false, token);
                }
                // An IN condition on a parameter takes the values selected in it for this run.
                foreach (var t in new[] { qm.WhereConditionTree, qm.HavingConditionTree }.Where(c => c != null).SelectMany(c => c.GetAllTokens())) (t.Condition as ConditionIn)?.EvaluateList(parameters);
                var ee = new ErrorCollection();
                // Dialects that forbid an alias equal to a column name reject every aggregated
                // plain-column select item, and each offending name is listed in the message.
                if (!dataReader.SqlDialect.IsColumnAliasMayBeEqualToColumnName) {
                    var conflicting = qm.SelectItems.Where(a => a.Aggregation != SqlAggregationType.None && a.Type == SqlSelectItemType.Column)
                        .Select(a => a.Name).ToArray();
                    if (conflicting.Length > 0) {
                        throw new Exception(MessagesUtil.ItemNamesWithHave(conflicting, StringResolver.Lookup(-1523325460), StringResolver.Lookup(-1523325471), ContractsUtil.ColumnName)+StringResolver.Lookup(-1523325485)+dataReader.SqlDialect.GetDisplayName()+StringResolver.Lookup(-1523325533));
                    }
                }
                // HAVING aggregations are validated only when HAVING uses the condition builder;
                // all resulting messages are joined into one exception.
                if (qm.HavingConditionType == QueryConditionType.ConditionBuilder) qm.ValidateAggregationsForHaving(null, ee);
                if (ee.Count > 0) throw new Exception(ee.ConcatMessages(StringResolver.Lookup(-1523324490)));
                qm.ValidateCompatibility(ee);
                // Only the first compatibility error is reported.
                if (ee.Count > 0) throw new Exception(ee[0].Message);
            }
            void checkIfTableDefinitionChanged(DataReaderBase a, DbTable c, List<string> d, bool e, CancellationToken f) {
                f.ThrowIfCancellationRequested();
                var df = a.GetColumns(c, f);
                CheckForMissingColumns(df, d, e);
            }
        }
    }
}
