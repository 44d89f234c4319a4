/*
 * Writes an in-memory dataset to a Tableau data extract file through the extract SDK. One of the
 * InitializeAPI overloads must run first: it points the SDK at its folders under a given or
 * default directory and sets the static flag that WriteToFile checks. WriteToFile builds a table
 * definition from the dataset's field names and the caller's column types, then fills one table
 * row by row, converting each cell according to its column type.
 */
using System;
using System.IO;
using System.Threading;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.ExtractApi;
using Morph.DataDrivers.Tableau.ExtractApi.Exceptions;
using Morph.DataDrivers.Util;
using Morph.FSContracts;
using Type = Morph.DataDrivers.Tableau.ExtractApi.Type;

namespace Morph.DataDrivers.Tableau;

public static class TableauDataExtractWriter
{
    /// <summary>
    /// This flag is process-wide, and the code here only ever sets it to true, so it stays set once
    /// either overload has run.
    /// </summary>
    private static bool _isApiInitialized;

    public static bool IsApiInitialized => _isApiInitialized;

    private static void SetApiIsInitialized(bool value) => _isApiInitialized = value;

    public static void InitializeAPI(string logsFolder = null)
    {
        if (!string.IsNullOrEmpty(logsFolder))
        {
            // The variable is set only when a folder is given; a null or empty argument leaves it
            // as it was.
            Environment.SetEnvironmentVariable("TABLEAU_SDK_LOG_LOCATION", logsFolder);
        }

        InitializeApiLocation(DataDriversUtil.GetAssemblyDirectory());
        SetApiIsInitialized(true);
    }
    
    public static void InitializeAPI(string pathToDataDriversAssembly, string logsFolder = null)
    {
        if (!string.IsNullOrEmpty(logsFolder))
        {
            Environment.SetEnvironmentVariable("TABLEAU_SDK_LOG_LOCATION", logsFolder);
        }

        InitializeApiLocation(pathToDataDriversAssembly);
        SetApiIsInitialized(true);
    }

    private static void InitializeApiLocation(string pathToDataDriversAssembly)
    {
        // Both SDK folders are resolved against the same base directory that was passed in.
        DataExtractAPILocation.TDE64Folder = Path.Combine(pathToDataDriversAssembly, "tdeapi/bin9");
        DataExtractAPILocation.TDE32Folder = Path.Combine(pathToDataDriversAssembly, "tdeapi/bin/win32");
    }

    /// <summary>
    /// Looks only under this assembly's own directory, whatever path was given to InitializeAPI.
    /// </summary>
    public static bool IsTdeAddonInstalled() => File.Exists(GetDefaultPathToTableauSdkAssembly());

    private static string GetDefaultPathToTableauSdkAssembly()
    {
        return Path.Combine(DataDriversUtil.GetAssemblyDirectory(), "tdeapi/bin9/tableausdk.dll");
    }

    public static void WriteToFile(string filePath, Dataset dataset, Type[] columnTypes,
        CancellationToken cancellationToken)
    {
        // Runs before the initialization check, so a width mismatch raises ArgumentException even
        // when the API is not ready.
        if (dataset.Width != columnTypes.Length)
        {
            throw new ArgumentException("Width of the dataset and column types array must be equal.");
        }

        if (!_isApiInitialized)
        {
            throw new InvalidOperationException(
                "Tableau API not initialized for the current domain. " +
                "Please call TableauDataExtractWriter.InitializeAPI() and try again.");
        }

        cancellationToken.ThrowIfCancellationRequested();

        // Names follow field order, so column c of the extract is fed from field c.
        string[] columnNames = Array.ConvertAll(dataset.Fields, field => field.Name);

        using (Extract extract = new Extract(filePath))
        {
            using (TableDefinition tableDef = CreateTableDefinition(columnNames, columnTypes))
            {
                WriteToTable(extract.AddTable("Extract", tableDef), tableDef, dataset, columnTypes,
                    cancellationToken);
            }
        }
    }

    private static TableDefinition CreateTableDefinition(string[] columnNames, Type[] columnTypes)
    {
        if (columnNames.Length != columnTypes.Length)
        {
            throw new ArgumentException("Length of column names and column type arrays must be equal.");
        }

        TableDefinition tableDef = new TableDefinition();
        try
        {
            for (int i = 0; i < columnNames.Length; i++)
            {
                tableDef.AddColumn(columnNames[i], columnTypes[i]);
            }
        }
        catch (Exception)
        {
            // Disposes the partly built definition before rethrowing, because the caller never
            // receives it.
            tableDef.Dispose();
            throw;
        }

        return tableDef;
    }

    private static void WriteToTable(Table table, TableDefinition tableDef, Dataset dataset, Type[] columnTypes,
        CancellationToken cancellationToken)
    {
        Field[] fields = dataset.Fields;
        for (int r = 0; r < dataset.Length; r++)
        {
            using Row row = new Row(tableDef);
            for (int c = 0; c < dataset.Width; c++)
            {
                // Checked for every cell, so cancellation can stop partway through a row; rows
                // already inserted remain in the table.
                cancellationToken.ThrowIfCancellationRequested();

                // The dataset is indexed field first: fields[c][r] is the cell in column c of row
                // r.
                var cell = fields[c][r];
                try
                {
                    // Numeric cells go only to integer, double, date and datetime columns, and
                    // non-empty cells only to string columns; any other combination leaves that
                    // column unset in the row.
                    if (columnTypes[c] == Type.Type_Integer && cell.Tag == Cell.Tags.NUMBER)
                    {
                        row.SetInteger(c, Convert.ToInt32((cell as Cell.Number).Item));
                    }
                    else if (columnTypes[c] == Type.Type_Double && cell.Tag == Cell.Tags.NUMBER)
                    {
                        row.SetDouble(c, Convert.ToDouble((cell as Cell.Number).Item));
                    }
                    else if ((columnTypes[c] == Type.Type_Date || columnTypes[c] == Type.Type_DateTime) &&
                             cell.Tag == Cell.Tags.NUMBER)
                    {
                        // Date or DateTime value passed as Floating Point
                        var num = Convert.ToDouble((cell as Cell.Number).Item);
                        // When ContractsUtil.IsDoubleOADate rejects the number, the cell is left
                        // unset instead of raising an error.
                        if (ContractsUtil.IsDoubleOADate(num))
                        {
                            var dateTime = DateTime.FromOADate(num);
                            // The fractional part carries the time of day: 0.5 gives 12:00:00.000
                            // in a DateTime column, while a Date column keeps only year, month and
                            // day.
                            if (columnTypes[c] == Type.Type_Date)
                            {
                                row.SetDate(c, dateTime.Year, dateTime.Month, dateTime.Day);
                            }
                            else
                            {
                                row.SetDateTime(c, dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour,
                                    dateTime.Minute, dateTime.Second, dateTime.Millisecond);
                            }
                        }
                    }
                    else if (columnTypes[c] == Type.Type_UnicodeString && cell.Tag != Cell.Tags.EMPTY)
                    {
                        row.SetString(c, cell.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // Wraps any conversion or SDK failure with the cell content, the column name
                    // and a 1-based row number (r = 0 is reported as row 1), and keeps the
                    // original error as the inner exception.
                    throw new Exception(
                        $"Error writing value {StringUtil.InQuotes(cell.Content)} to column '{dataset.Fields[c].Name}' in row {r + 1}",
                        ex);
                }
            }

            table.Insert(row);
        }
    }
}
