/*
 * Exports an in-memory Dataset into a PostgreSQL table through Npgsql's binary COPY import.
 * ExecuteAsync wraps ExportDataset in an optional timeout. ExportDataset builds the COPY command
 * from the mapped DbColumns and resolves each column's NpgsqlDbType through nativeTypeMap before
 * any data is sent. Rows are then written cell by cell via WriteCell, which chooses how to write
 * each value from the column's DbColumnType and returns false when the cell cannot be converted. A
 * false result or any write error is reported as a CellExportException carrying the field name and
 * row index. The export itself yields no warnings, so the result is an empty array.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Npgsql;

using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.Helpers;
using NpgsqlTypes;

namespace Morph.DataDrivers.Database.BulkExport
{
    /// <summary>
    /// A helper class for export Dataset to PostgreSql table using COPY TO binary stream.
    /// </summary>
    public class PostgreSqlBulkExporter : IBulkExporter
    {

        /// <summary>
        /// The COPY import is started on this connection.
        /// </summary>
        private readonly NpgsqlConnection conn;
        private readonly DbTable targetTable;
        /// <summary>
        /// In seconds; -1 is passed on as -1, other values are multiplied by 1000.
        /// </summary>
        private readonly int exportTimeoutInSeconds;

        /// <summary>
        /// Keys are lower-case PostgreSQL type names matched against the lower-cased
        /// DbColumn.NativeType. Any type missing here makes GetNpgsqlColumnType throw, and that
        /// stops the export.
        /// </summary>
        static Dictionary<string, NpgsqlDbType> nativeTypeMap = new Dictionary<string, NpgsqlDbType>
        {
            { "bigint",                                     NpgsqlDbType.Bigint  },
            { "bit",                                        NpgsqlDbType.Bit  },
            { "bit varying",                                NpgsqlDbType.Varbit  },
            { "boolean",                                    NpgsqlDbType.Boolean  },
            { "bytea",                                      NpgsqlDbType.Bytea  },
            { "character",                                  NpgsqlDbType.Char  },
            { "character varying",                          NpgsqlDbType.Varchar   },
            { "cidr",                                       NpgsqlDbType.Cidr  },
            { "date",                                       NpgsqlDbType.Date  },
            { "double precision",                           NpgsqlDbType.Double  },
            { "inet",                                       NpgsqlDbType.Inet  },
            { "integer",                                    NpgsqlDbType.Integer  },
            { "interval",                                   NpgsqlDbType.Interval  },
            { "json",                                       NpgsqlDbType.Json  },
            { "macaddr",                                    NpgsqlDbType.MacAddr  },
            { "money",                                      NpgsqlDbType.Money  },
            { "numeric",                                    NpgsqlDbType.Numeric  },
            { "real",                                       NpgsqlDbType.Real  },
            { "smallint",                                   NpgsqlDbType.Smallint  },
            { "text",                                       NpgsqlDbType.Text  },
            { "time without time zone",                     NpgsqlDbType.Time  },
            { "time with time zone",                        NpgsqlDbType.TimeTz  },
            { "timestamp without time zone",                NpgsqlDbType.Timestamp  },
            { "timestamp with time zone",                   NpgsqlDbType.TimestampTz  },
            { "tsquery",                                    NpgsqlDbType.TsQuery  },
            { "tsvector",                                   NpgsqlDbType.TsVector  },
            { "uuid",                                       NpgsqlDbType.Uuid  },
            { "xml",                                        NpgsqlDbType.Xml  },
        };

        /// <summary>
        /// Constructor for PostgreSqlBulkExporter.
        /// exportTimeoutInSeconds -1 -infinite, 0-default
        /// </summary>
        public PostgreSqlBulkExporter(NpgsqlConnection connection, DbTable targetTable, int exportTimeoutInSeconds = -1)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if (targetTable == null)
                throw new ArgumentNullException("targetTable");

            this.conn = connection;
            this.targetTable = targetTable;
            this.exportTimeoutInSeconds = exportTimeoutInSeconds;

        }

        /// <summary>
        /// Executes an asynchronous bulk export dataset from memory to the database.
        /// </summary>
        public async Task<string[]> ExecuteAsync(Dataset dataset, DbColumnMapping[] columnMappings, CancellationToken cancellationToken)
        {
            // For example, 60 seconds becomes 60000 ms; -1 stays -1 rather than becoming -1000.
            int timeoutInMs = exportTimeoutInSeconds == -1 ? -1 : exportTimeoutInSeconds * 1000;
            await TaskUtil.AddTimeout(ct => ExportDataset(dataset, columnMappings, ct), timeoutInMs, new BulkExportTimeoutException(), true, cancellationToken);
            // On success the result is always an empty warnings array.
            return Array.Empty<string>();
        }



        private async Task ExportDataset(Dataset dataset, DbColumnMapping[] columnMappings, CancellationToken cancellationToken)
        {
            // The dataset may have more fields than mappings but not fewer.
            if (dataset.Width < columnMappings.Length)
                throw new SystemFailureException("Width of dataset is less than columns count");

            var cmd = new PostgreSqlDialect().GenerateCopyFromBinaryStreamCommand(targetTable, Array.ConvertAll(columnMappings, a => a.DbColumn));

            // columnIndices, dbColumns and npgsqlDbTypes are parallel to columnMappings, and index
            // i refers to the same mapping in each.
            int[] columnIndices = Array.ConvertAll(columnMappings, a => a.FieldIndex);
            var dbColumns = Array.ConvertAll(columnMappings, a => a.DbColumn);
            // Types are resolved before the import begins, so an unsupported native type fails
            // before any row is sent.
            NpgsqlDbType[] npgsqlDbTypes = Array.ConvertAll(columnMappings, a => GetNpgsqlColumnType(a.DbColumn));

            NpgsqlBinaryImporter writer = null;
            try
            {
                writer = conn.BeginBinaryImport(cmd);
                for (int rowIndex = 0; rowIndex < dataset.Length; rowIndex++)
                {
                    // Each row is started even when some of its cells will be written as null.
                    await writer.StartRowAsync(cancellationToken);

                    for (var i = 0; i < columnIndices.Length; i++)
                    {
                        try
                        {
                            // Field indices select dataset columns, so a mapping can read any
                            // field in any order.
                            if (!WriteCell(writer, dataset.RefCell(columnIndices[i], rowIndex), dbColumns[i], npgsqlDbTypes[i]))
                                throw new MismatchingDbColumnTypeException(columnMappings[i]);
                        }
                        catch (Exception ex)
                        {
                            // Every cell error, including a type mismatch or an overflow, is
                            // wrapped with the field name and the zero-based row index.
                            throw new CellExportException(columnMappings[i].FieldName, rowIndex, ex);
                        }
                    }
                }

                // In Npgsql, rows are committed only by CompleteAsync; if the importer is disposed
                // without completing, the whole COPY is cancelled.
                await writer.CompleteAsync(cancellationToken);
            }
            finally
            {

                    // The importer may be null when BeginBinaryImport itself threw.
                    writer?.Dispose();


            }
        }

        /// <summary>
        /// Integer column types require a whole value, so 3.0 is written as 3 while 3.5 returns
        /// false. Double and real are written by conversion, and money or numeric get the decimal
        /// as is. Any other type returns false, and the caller treats false as a mismatch.
        /// </summary>
        static bool WriteDecimal(NpgsqlBinaryImporter writer, decimal value, NpgsqlDbType dbType)
        {
            switch (dbType)
            {
                case NpgsqlDbType.Bigint:
                    if (!Helper.isIntegral(value))
                        return false;
                    // decimal.ToInt64 throws OverflowException for values outside the long range;
                    // the caller wraps that as a cell error.
                    writer.Write(decimal.ToInt64(value), dbType);
                    return true;
                case NpgsqlDbType.Integer:
                    if (!Helper.isIntegral(value))
                        return false;
                    writer.Write(decimal.ToInt32(value), dbType);
                    return true;
                case NpgsqlDbType.Smallint:
                    if (!Helper.isIntegral(value))
                        return false;
                    writer.Write(decimal.ToInt16(value), dbType);
                    return true;
                case NpgsqlDbType.Double:
                    writer.Write(decimal.ToDouble(value), dbType);
                    return true;
                case NpgsqlDbType.Real:
                    writer.Write(decimal.ToSingle(value), dbType);
                    return true;
                case NpgsqlDbType.Money:
                case NpgsqlDbType.Numeric:
                    writer.Write(value, dbType);
                    return true;
                default:
                    return false;
            }
        }



        /// <summary>
        /// Inserts the value of Cell into a NpgsqlBinaryImporter
        /// </summary>
        /// <param name="writer">The NpgsqlBinaryImporter to write to</param>
        /// <param name="cell">A cell to write.</param>
        /// <param name="dbColumn">DbColumn information is required to choose how the value is written.</param>
        /// <param name="npgsqlDbType">NpgsqlDbType. Is required for Npgsql<see cref="GetNpgsqlColumnType"/></param>
        public static bool WriteCell(NpgsqlBinaryImporter writer, Cell cell, DbColumn dbColumn, NpgsqlDbType npgsqlDbType)
        {
            // An empty cell is written as SQL NULL whatever the column type.
            if (cell.IsNothing)
            {
                writer.WriteNull();
                return true;
            }

            //Since we already know the information in dbColumn
            //the cell does not need to know the DataType
            if (cell.IsError)
                return false;
            // The write is chosen by the column's DbColumnType, while npgsqlDbType only tells
            // Npgsql the wire type.
            switch (dbColumn.DataType)
            {
                //Numeric
                case DbColumnType.Number:
                    // Number columns accept numeric cells and boolean cells, with true written as
                    // 1 and false as 0.
                    if (cell is Cell.Number)
                        return WriteDecimal(writer, ((Cell.Number)cell).Item, npgsqlDbType);
                    else if (cell is Cell.Boolean)
                        return WriteDecimal(writer, ((Cell.Boolean)cell).Item == true ? 1 : 0, npgsqlDbType);
                    else
                        return false;

                //Date
                case DbColumnType.Date:
                case DbColumnType.DateTime:
                    // A null from CellToDateTime means the cell has no date form, so it is
                    // reported as a mismatch.
                    var dt = ContractsUtil.CellToDateTime(cell);
                    if (dt != null)
                    {
                        writer.Write(dt.Value, npgsqlDbType);
                        return true;
                    }

                    else
                        return false;

                //Bool
                case DbColumnType.Boolean:
                    if (cell.IsBoolean)
                    {
                        writer.Write(((Cell.Boolean)cell).Item, npgsqlDbType);
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                //Guid
                case DbColumnType.UUID:
                    // UUID columns accept only text cells whose content parses as a Guid.
                    if (cell.IsText &&
                        Guid.TryParse(cell.Content, out var guid))
                    {
                        writer.Write(guid, npgsqlDbType);
                        return true;
                    }
                    else
                    {
                        return false;
                    }


                //Text
                case DbColumnType.Text:
                case DbColumnType.NText:
                    // Any non-empty, non-error cell is written as its Content string, including
                    // numbers and booleans.
                    writer.Write(cell.Content, npgsqlDbType);
                    return true;
                default:

                    // Column types not handled above throw here instead of returning false;
                    // ExportDataset wraps the exception as a cell error.
                    throw new UnsupportedEnumValueException(dbColumn.DataType);
            }
        }


        /// <summary>
        /// Returns Npgsql NpgsqlDbType, based on the DbColumn column information
        /// </summary>
        /// <param name="column">DbColumn to read the native SQL type from from</param>
        public static NpgsqlDbType GetNpgsqlColumnType(DbColumn column)
        {
            // For example, "Integer" becomes "integer" and maps to NpgsqlDbType.Integer, while a
            // name such as "varchar" is not a key and triggers the exception below.
            string type = column.NativeType.ToLower();
            if (nativeTypeMap.ContainsKey(type))
            {
                return nativeTypeMap[type];
            }
            else
            {
                throw new Exception($"Column {column.Name} of type {column.NativeType} is not supported for PostgreSQL export. Please, disable export for this column.");
            }
        }

    }
}
