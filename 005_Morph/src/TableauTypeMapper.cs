/*
 * Chooses a Hyper SQL type for each dataset column. A first pass maps the column kinds coarsely,
 * and a parallel pass then scans each column's cells to narrow them further. Whole numbers that
 * fit in int become Integer, and Date columns with any fractional value become DateTime. The
 * resulting extract types are then turned into SqlType values through a fixed table of five
 * entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Tableau.HyperAPI;
using Morph.DataServices;
#pragma warning disable CA1416 // Validate platform compatibility
#pragma warning disable CS8600, CS8602, CS8604, CS8618, CS0219, CS8625

internal static class TableauTypeMapper
{
    /// <summary>
    /// Static and only read, so the parallel callers can share it; any type missing from it makes
    /// ToSqlType throw.
    /// </summary>
    private static Dictionary<Morph.DataDrivers.Tableau.ExtractApi.Type, SqlType> sourceTypesToTableauTypes
        = new Dictionary<Morph.DataDrivers.Tableau.ExtractApi.Type, SqlType>()
    {
        { Morph.DataDrivers.Tableau.ExtractApi.Type.Type_Integer, SqlType.Int() },
        { Morph.DataDrivers.Tableau.ExtractApi.Type.Type_Double, SqlType.Double() },
        { Morph.DataDrivers.Tableau.ExtractApi.Type.Type_Date, SqlType.Date() },
        { Morph.DataDrivers.Tableau.ExtractApi.Type.Type_DateTime, SqlType.Timestamp() },
        { Morph.DataDrivers.Tableau.ExtractApi.Type.Type_UnicodeString, SqlType.Text() }
    };

    public static Morph.DataDrivers.Tableau.ExtractApi.Type[] ConvertColumnTypes(Morph.FSContracts.Dataset dataset, Morph.DataServices.ColumnType[] eTypes, CancellationToken cancellationToken) {
        // Number maps to Double and Date to Date; every other kind, Integer included, starts out
        // as UnicodeString and can be changed only by the pass below.
        var tableauTypes = Array.ConvertAll(eTypes, x => x == ColumnType.Number ? Morph.DataDrivers.Tableau.ExtractApi.Type.Type_Double
            : x == ColumnType.Date ? Morph.DataDrivers.Tableau.ExtractApi.Type.Type_Date : Morph.DataDrivers.Tableau.ExtractApi.Type.Type_UnicodeString);
        var parallelOptions = new ParallelOptions() { CancellationToken = cancellationToken };
        // Each iteration writes only its own slot of tableauTypes, so the iterations share no
        // element; a cancelled token stops the loop with an OperationCanceledException.
        Parallel.For(0, tableauTypes.Length, parallelOptions,
            columnIndex => {
                if (IsInteger(dataset, eTypes, columnIndex))
                    tableauTypes[columnIndex] = Morph.DataDrivers.Tableau.ExtractApi.Type.Type_Integer;
                else if (IsDateTime(dataset, eTypes, columnIndex))
                    tableauTypes[columnIndex] = Morph.DataDrivers.Tableau.ExtractApi.Type.Type_DateTime;
            });
        return tableauTypes;
    }

    public static SqlType[] MapToSqlTypes(Morph.FSContracts.Dataset dataset, Morph.DataServices.ColumnType[] eTypes, CancellationToken cancellationToken)
    {
        return Array.ConvertAll(ConvertColumnTypes(dataset, eTypes, cancellationToken), ToSqlType);
    }

    static bool IsInteger(Morph.FSContracts.Dataset dataset, Morph.DataServices.ColumnType[] eTypes, int columnIndex) {
        // Only Number and Integer columns are candidates; any other kind keeps its first-pass
        // type.
        if (eTypes[columnIndex] != ColumnType.Number && eTypes[columnIndex] != ColumnType.Integer)
            return false;
        for (var rowIndex = 0; rowIndex < dataset.Length; rowIndex++)
        {
            var cell = dataset.RefCell(columnIndex, rowIndex);
            // Non-numeric cells are skipped, so a column with no numeric cells, or a dataset with
            // zero rows, counts as integer; values 3, 4.0 and -7 pass, while 2.5 or 3e9 fails.
            if (cell.IsNumber)
            {
                var number = ((Morph.FSContracts.Cell.Number)cell).Item;
                if (!Morph.CSContracts.Util.NumberUtil.IsWholeNumber(number) || number > int.MaxValue || number < int.MinValue)
                    return false;
            }
        }
        return true;
    }

    static bool IsDateTime(Morph.FSContracts.Dataset dataset, Morph.DataServices.ColumnType[] eTypes, int columnIndex) {
        if (eTypes[columnIndex] != ColumnType.Date)
            return false;
        for (int rowIndex = 0; rowIndex < dataset.Length; rowIndex++) {
            var cell = dataset.RefCell(columnIndex, rowIndex);
            // A single numeric cell with a fraction, such as 45000.5, is enough; if every value is
            // whole, the column stays Date.
            if (cell.IsNumber && !Morph.CSContracts.Util.NumberUtil.IsWholeNumber(((Morph.FSContracts.Cell.Number)cell).Item))
                return true;
        }
        return false;
    }

    internal static SqlType ToSqlType(Morph.DataDrivers.Tableau.ExtractApi.Type type)
    {
        // An unmapped type throws an Exception whose message includes the type name.
        if (sourceTypesToTableauTypes.ContainsKey(type))
            return sourceTypesToTableauTypes[type];
        throw new Exception($"{StringResolver.Lookup(-1523502615)}{type}{StringResolver.Lookup(-1523502644)}");
    }
}
