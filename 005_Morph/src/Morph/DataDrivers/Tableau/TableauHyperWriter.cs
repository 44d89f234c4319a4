/*
 * Builds a Tableau Hyper extract file from a Dataset. WriteToFile starts a Hyper process from the
 * directory found at class initialization and connects with CreateMode.Create. It then creates
 * schema "extract" and table "extract" through createTableDef, and streams every cell through
 * writeHyper into an Inserter. Only after all rows are added does Execute run. If any step throws,
 * a file that did not exist before the call is deleted and the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

using Tableau.HyperAPI;
using Morph.DataDrivers.Util;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Tableau
{
    /// <summary>
    /// Implements Writing functionality for Tableau Hyper files. <br />
    /// This static class contains side effect including unprotected work with the filesystem. <br />
    /// Unsafe methods must be used only from safe facades.
    /// </summary>
    public static class TableauHyperWriter
    {
        /// <summary>
        /// This is evaluated once when the class is first used, so if hyper.exe is missing, every
        /// use of the class fails with a TypeInitializationException that wraps the thrown
        /// exception.
        /// </summary>
        private static string dataDriversAssemblyInstalledDir = getDataDriversAssemblyInstalledDir();

        private static string getDataDriversAssemblyInstalledDir()
        {
            var dataDriversDir = DataDriversUtil.GetAssemblyDirectory();
            var root = Path.Combine(dataDriversDir, "TableauServer");
            // The "TableauServer" subdirectory takes precedence when both it and the assembly
            // directory contain hyper.exe.
            if (File.Exists(Path.Combine(root, "hyper.exe"))) return root;
            if (File.Exists(Path.Combine(dataDriversDir, "hyper.exe"))) return dataDriversDir;
            throw new Exception("C# Driver not found. Please provide path to C# Driver assemblies via environment variable EASYMORPH_FSDRIVERS");
        }

        /// <summary>
        /// Writes the specified <see cref="Dataset" /> into a Tableau Hyper file.
        /// </summary>
        public static void WriteToFile(string hyperFilePath, Dataset dataset, SqlType[] columnTypes, string hyperLogsDir, CancellationToken cancellationToken)
        {
            // Each dataset column needs exactly one SqlType, because createTableDef and writeHyper
            // both index columnTypes by column position.
            if (dataset.Width != columnTypes.Length)
                throw new ArgumentException("dataset.Width != columnTypes.Length");

            var hyperDir = dataDriversAssemblyInstalledDir;
            // A null log directory sends Hyper logs to the same directory as hyper.exe.
            var logsDir = hyperLogsDir == null ? hyperDir : hyperLogsDir;

            using var hyperProcess = new HyperProcess(hyperDir, Telemetry.DoNotSendUsageDataToTableau, "morph_hyper_file_gen",
              new Dictionary<string, string> {
                { "log_dir", logsDir },
                { "log_config", "hyper.config" },
                { "default_database_version", "2" }
              });

            // This is checked before the connection creates the file, so the cleanup below removes
            // only a file that this call brought into existence.
            var fileExistedBefore = File.Exists(hyperFilePath);
            try
            {
                using var connection = new Connection(hyperProcess.Endpoint, hyperFilePath, CreateMode.Create, null);
                cancellationToken.ThrowIfCancellationRequested();
                connection.Catalog.CreateSchema(new SchemaName("extract"));
                var tableDef = createTableDef(dataset, columnTypes);
                connection.Catalog.CreateTable(tableDef);
                using var inserter = new Inserter(connection, tableDef, null);
                writeHyper(inserter, dataset, columnTypes, cancellationToken);
                // Execute completes the insertion, so rows added to the inserter are written only
                // if every row succeeded.
                inserter.Execute();
            }
            catch (Exception)
            {
                if (!fileExistedBefore && File.Exists(hyperFilePath))
                    File.Delete(hyperFilePath);
                throw;
            }
        }

        /// <summary>
        /// Create ResultSchema based on Morph Dataset and output table definition.
        /// </summary>
        private static TableDefinition createTableDef(Dataset dataset, SqlType[] columnTypes)
        {
            var tableDef =
              new TableDefinition(
                new TableName(new SchemaName("extract"), new Name("extract")),
                Persistence.Permanent);

            for (var i = 0; i < dataset.Width; i++)
            {
                // Every column is nullable because empty cells, and non-number cells in non-text
                // columns, are written as nulls.
                tableDef.AddColumn(dataset.Fields[i].Name, columnTypes[i], Nullability.Nullable);
            }
            return tableDef;
        }

        /// <summary>
        /// Writes all lines from the loader to the inserter.
        /// </summary>
        private static void writeHyper(Inserter inserter, Dataset dataset, SqlType[] columnTypes, CancellationToken cancellationToken)
        {
            // These are reused across all cells as the ref targets of TryConvertOADate, which
            // avoids declaring a new variable per cell.
            DateTime dt = default;
            DateTime dttm = default;
            for (var rowIndex = 0; rowIndex < dataset.Length; rowIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                for (var colIndex = 0; colIndex < dataset.Width; colIndex++)
                {
                    var cell = dataset.RefCell(colIndex, rowIndex);
                    var typeTag = columnTypes[colIndex].Tag;
                    try
                    {
                        // Number cells are converted according to the column tag. Convert.ToInt32
                        // rounds to even, so 2.5 becomes 2 and 3.5 becomes 4, and it throws on
                        // overflow; that exception is wrapped by the catch below.
                        if (cell is Cell.Number n && typeTag != TypeTag.Text)
                        {
                            switch (typeTag)
                            {
                                case TypeTag.Int: inserter.Add(Convert.ToInt32(n.Item)); break;
                                case TypeTag.Double: inserter.Add(Convert.ToDouble(n.Item)); break;
                                case TypeTag.Numeric: inserter.Add(n.Item); break;
                                case TypeTag.Date:
                                    // Only the year, month and day of the converted value are
                                    // kept, so any fractional (time) part of the number is
                                    // dropped.
                                    if (DateTimeUtil.TryConvertOADate(n.Item, ref dt))
                                        inserter.Add(new Date(dt.Year, dt.Month, dt.Day));
                                    else throw new Exception($"Can't convert {n.Item} to DateTime");
                                    break;
                                case TypeTag.Timestamp:
                                    if (DateTimeUtil.TryConvertOADate(n.Item, ref dttm))
                                        inserter.Add(dttm);
                                    else throw new Exception($"Can't convert {n.Item} to DateTime");
                                    break;
                            }
                        }
                        else
                        {
                            // Text columns accept every listed cell kind. Numbers use the
                            // invariant culture, so 1.5 is written as "1.5" regardless of the
                            // machine locale.
                            if (typeTag == TypeTag.Text)
                            {
                                switch (cell)
                                {
                                    case Cell.Text t: inserter.Add(t.Item); break;
                                    case Cell.Number num: inserter.Add(Convert.ToString(num.Item, CultureInfo.InvariantCulture)); break;
                                    case Cell.Boolean b: inserter.Add(b.Item.ToString()); break;
                                    case Cell.Error e: inserter.Add(e.Item); break;
                                    default:
                                        // An empty cell becomes a null; any other unlisted cell
                                        // kind raises UnsupportedCellTypeException.
                                        if (cell.IsNothing) inserter.AddNull();
                                        else throw new UnsupportedCellTypeException(cell);
                                        break;
                                }
                            }
                            else
                            {
                                // Text, boolean, error and empty cells in a non-text column are
                                // written as nulls instead of raising an error.
                                inserter.AddNull();
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // Any conversion or insert failure is rethrown with the column name and
                        // row number attached, and the original exception is kept as the inner
                        // exception.
                        throw new Exception(
                            "Error writing Tableau file. "
                            + "Column: '" + ContractsUtil.ColumnName(dataset.Fields[colIndex].Name) + "', "
                            + "row: '" + ContractsUtil.RowNumberFromIndex(rowIndex).ToLower() + "'.", ex);
                    }
                }
                // The row is closed only after one value has been added for each of the
                // dataset.Width columns.
                inserter.EndRow();
            }
        }
    }
}
