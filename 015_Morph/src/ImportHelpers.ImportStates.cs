using System.Threading.Tasks;
using Morph.DataDrivers.Excel.Import;

internal static partial class ImportHelpers
{
    internal sealed partial class PlainTextImportState
    {
        internal Task<Morph.DataDrivers.Common.ImportResult> icm(string filePath, Morph.DataDrivers.Common.ImportContext importContext)
        {
            return ImportPlainTextAsync(Context, Options, filePath, importContext);
        }
    }

    internal sealed partial class FixedWidthImportState
    {
        internal Task<Morph.DataDrivers.Common.ImportResult> icu(string filePath, Morph.DataDrivers.Common.ImportContext importContext)
        {
            return ImportFixedWidthTextAsync(Context, Options, filePath, importContext);
        }
    }

    internal sealed partial class JsonImportState
    {
        internal Task<Morph.DataDrivers.Common.ImportResult> idr(string filePath, Morph.DataDrivers.Common.ImportContext importContext)
        {
            return ImportJsonAsync(Context, Action, filePath, importContext);
        }
    }

    internal sealed partial class ParquetImportState
    {
        internal Task<Morph.DataDrivers.Common.ImportResult> idz(string filePath, Morph.DataDrivers.Common.ImportContext importContext)
        {
            return ImportParquetAsync(Context, Action, filePath, importContext);
        }
    }

    internal sealed partial class QlikViewImportState
    {
        /// <summary>
        /// Imports one .qvd file with the step's mode, columns and top rows (evaluated once for the step).
        /// </summary>
        internal Task<Morph.DataDrivers.Common.ImportResult> iei(string filePath, Morph.DataDrivers.Common.ImportContext importContext)
        {
            return ImportQlikViewAsync(Context, Action, Columns, TopRows, filePath, importContext);
        }
    }

    internal sealed partial class ExcelImportState
    {
        /// <summary>
        /// Reads the sheets or ranges the action names from one workbook and appends them into one dataset.
        /// </summary>
        internal Task<Morph.DataDrivers.Common.ImportResult> idf(string filePath, Morph.DataDrivers.Common.ImportContext importContext)
        {
            using var driver = ExcelImportDriverFactory.OpenFile(filePath, Action, Context.Model.Parameters, Context.CancellationToken);
            return Task.FromResult(new Morph.DataDrivers.Common.ImportResult(
                Morph.DataServices.DatasetModule.appendMany(Context.CancellationToken, driver.LoadDatasets(Context.CancellationToken))));
        }
    }
}
