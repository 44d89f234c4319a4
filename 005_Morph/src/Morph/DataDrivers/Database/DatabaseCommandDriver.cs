/*
 * Runs one SQL command action against a database reader. RunCommandAsync switches on the command
 * type. Create, custom, drop and truncate commands act through the reader and return null. The two
 * listing commands resolve an optional name from the action's text, run under the action's timeout
 * and the caller's token, and return their rows as a dataset of fields. CreateTable checks that
 * the chosen columns exist in the first input before it builds the table definition, and unknown
 * command types throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataDrivers.Util;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;

namespace Morph.DataDrivers.Database
{
    public class DatabaseCommandDriver
    {
        public static async Task<Field[]> RunCommandAsync(SqlCommandAction tran, DataReaderBase reader, ParameterCollection parameters, CancellationToken cancellationToken)
        {
            var type = tran.CommandType;

            string schemaFilterName = null;
            string columnsTableName = null;

            switch (type)
            {
                case SqlCommandType.Create:
                {
                    CreateTable(tran, tran.Command as SqlCommandCreate, reader, parameters);
                    break;
                }
                case SqlCommandType.ListTables:
                {
                    // Without command text the schema name stays null, and LoadTables falls back
                    // to the connector's own schema filter.
                    if (tran.CommandText != null)
                    {
                        schemaFilterName = tran.CommandText.GetTextValue(parameters, null, false);
                    }

                    var task = RunWithTimeout((token) => LoadTables(reader, schemaFilterName, token), tran.Timeout, true, cancellationToken);

                    return await task;
                }
                case SqlCommandType.ListFields:
                {
                    if (tran.CommandText != null)
                    {
                        // The command text names the table whose columns are listed;
                        // LoadTableFields has the dialect parse it into a table.
                        columnsTableName = tran.CommandText.GetTextValue(parameters, null, false);
                    }

                    var task = RunWithTimeout((token) => LoadTableFields(reader, columnsTableName, token), tran.Timeout, true, cancellationToken);

                    return await task;
                }
                // The custom statement (its parameters inserted) and the drop and truncate of the named table run
                // on the reader's own steps and return no data.
                case SqlCommandType.Custom:
                {
                    reader.RunCommand(reader.SqlDialect.InsertParameters(parameters, tran.CommandCustom.Statement), tran.Timeout, false, cancellationToken);
                    break;
                }
                case SqlCommandType.Drop:
                {
                    reader.DropTable(tran.CommandDrop.TableName.GetTextValue(parameters, tran.FirstInput), tran.CommandDrop.NoTableAction, tran.Timeout);
                    break;
                }
                case SqlCommandType.Truncate:
                {
                    reader.TruncateTable(tran.CommandTruncate.TableName.GetTextValue(parameters, tran.FirstInput), tran.CommandTruncate.NoTableAction, tran.Timeout);
                    break;
                }
                default:
                {
                    throw new Exception($"Unexpected SQL command type {type}.");
                }
            }

            // Every command type that produces no data ends here with null; only ListTables and
            // ListFields return fields.
            return null;
        }

        /// <summary>
        /// Converts the action timeout from seconds to milliseconds for TaskUtil, so 30 becomes
        /// 30000. It also supplies the "Action timed out" exception for TaskUtil to use.
        /// </summary>
        private static Task<TResult> RunWithTimeout<TResult>(Func<CancellationToken, TResult> action, int timeoutSecs, bool enableTimeout, CancellationToken token)
        {
            return TaskUtil.RunWithTimeout(action, timeoutSecs * 1000, new Exception("Action timed out"), enableTimeout, token);
        }

        private static void CreateTable(SqlCommandAction tran, SqlCommandCreate comm, DataReaderBase reader, ParameterCollection parameters)
        {
            var name = comm.TableName.GetTextValue(parameters, tran.FirstInput);
            DbTableDefinition tableDef = null;

            IEnumerable<string> columnNames = null;
            // Simple mode reads SimpleColumns and Advanced mode reads AdvancedColumns; the same
            // pairing is repeated below, so both branches must change together.
            if (comm.DataTypesMode == CreateTableDataTypesMode.Simple)
            {
                columnNames = comm.SimpleColumns.Names;
            }
            else if(comm.DataTypesMode == CreateTableDataTypesMode.Advanced)
            {
                columnNames = comm.AdvancedColumns.Names;
            }
            else
            {
                throw new Exception($"Unsupported column types mode {comm.DataTypesMode}");
            }

            // The chosen column names are checked against the first input's dataset before any
            // table definition is built.
            DataDriversUtil.CheckMissingColumns(columnNames, tran.FirstInput.Dataset);

            if (comm.DataTypesMode == CreateTableDataTypesMode.Simple)
            {
                // Simple columns get their database types from the stored type map for this
                // connector; if no map is stored, the null-conditional passes a null mapping on.
                var mapping = DataTypesMapStorage.GetDataTypesMap()?.GetTypes(reader.Connector);
                tableDef = DbTableDefinition.Create(name, comm.SimpleColumns, reader.SqlDialect, mapping);
            }
            else if (comm.DataTypesMode == CreateTableDataTypesMode.Advanced)
            {
                // Advanced columns carry their own types, so no type map is looked up.
                tableDef = DbTableDefinition.Create(name, comm.AdvancedColumns, reader.SqlDialect);
            }
            else
            {
                throw new Exception($"Unsupported column types mode {comm.DataTypesMode}");
            }

            // TableExistsAction tells the reader what to do when a table with this name already
            // exists.
            reader.CreateTable(tableDef, comm.TableExistsAction, tran.Timeout);
        }

        private static Field[] LoadTables(DataReaderBase reader, string schemaName, CancellationToken token)
        {
            // A given schema name becomes a whitelist holding only that schema; otherwise the
            // connector's configured filter applies.
            var filter = schemaName != null
                ? SchemasFilter.WhiteListWithASingleSchema(schemaName)
                : SchemasFilter.FromConnector(reader.Connector);

            var resultTables = reader.GetFilteredAndOrderedTablesAndViews(filter, token);

            // Builds a two-column result with one row per table or view, in the order the reader
            // returns them. For example, a table Orders in schema dbo adds "dbo" under schema and
            // "Orders" under name.
            ProtoColumn[] result =
            {
                new ProtoColumn("schema"),
                new ProtoColumn("name"),
            };
            for (int i = 0; i < resultTables.Count; i++)
            {
                DbTable curTable = resultTables[i];
                result[0].Add(curTable.Schema);
                result[1].Add(curTable.Name);
            }

            return DatasetModule.FromProtoColumns(result);
        }

        private static Field[] LoadTableFields(DataReaderBase reader, string tableName, CancellationToken token)
        {
            DbTable table = reader.SqlDialect.ParseTableName(tableName);
            var colLst = reader.GetColumns(table, token);
            // Comments are keyed by column name, and ToDictionary throws if two comments share a
            // name.
            var colComments = reader.GetColumnCommentsSafe(table, token).ToDictionary(x => x.ColumnName, x => x);
            ProtoColumn[] result =
            {
                new ProtoColumn("name"),
                new ProtoColumn("type"),
                new ProtoColumn("description"),
            };
            for (int i = 0; i < colLst.Count; i++)
            {
                DbColumn curColumn = colLst[i];

                result[0].Add(curColumn.Name);
                result[1].Add(curColumn.NativeType);

                // A column with no matching comment gets an empty description instead of failing.
                if (colComments.ContainsKey(curColumn.Name))
                {
                    result[2].Add(colComments[curColumn.Name].Comment);
                }
                else
                {
                    // AddNothing keeps the description column the same length as name and type, so
                    // the three values for each column stay on one row.
                    result[2].AddNothing();
                }
            }

            return DatasetModule.FromProtoColumns(result);
        }
    }
}
