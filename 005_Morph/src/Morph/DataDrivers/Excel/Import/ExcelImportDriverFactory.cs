using System;
using System.IO;
using System.Threading;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;

namespace Morph.DataDrivers.Excel.Import
{
    /// <summary>
    /// Factory for the Excel import driver.
    /// </summary>
    public static class ExcelImportDriverFactory
    {
        #region Methods

        /// <summary>
        /// Opens an Excel file for reading.
        /// </summary>
        /// <param name="fileName">The excel file to open.</param>
        /// <param name="options">Excel import options.</param>
        /// <param name="token">A cancellation token for the operation.</param>
        public static ExcelImportDriver OpenFile(string fileName, ExcelImportDriverOptions options, CancellationToken token)
        {
            // The extension is lowercased, so ".XLSX" is accepted. A name without an extension
            // falls through to the unsupported-file error.
            var ext = GetFileExtension(fileName);
            
            WorkbookReaderBase wb;
            // The binary and legacy formats share one reader and the open XML format uses the
            // other. Any other extension is rejected before a file is opened.
            if (ext == ".xls" || ext == ".xlsb")
            {
                wb = ExcelFileSource.OpenFile(fileName, token);
            }
            else if (ext == ".xlsx")
            {
                wb = ExcelDataSource.OpenFile(fileName, token);
            }
            else
            {
                throw new Exception("Data can be only imported from xls, xlsx or xlsb files");
            }
            
            // The driver takes ownership of wb. If the constructor throws, wb is not disposed
            // here.
            return new ExcelImportDriver(fileName, wb, options);
        }
        
        /// <summary>
        /// Opens an Excel file for reading (without import options).
        /// </summary>
        /// <param name="fileName">The excel file to open.</param>
        /// <param name="token">A cancellation token for the operation.</param>
        public static ExcelImportDriver OpenFile(string fileName, CancellationToken token)
        {
            var defaultOptions = ExcelImportDriverOptions.CreateDefault();
            return OpenFile(fileName, defaultOptions, token);
        }
        
        public static ExcelImportDriver OpenFile(string fileName, ImportExcelAction tran, ParameterCollection parameters, CancellationToken token)
        {
            var options = new ExcelImportDriverOptions(tran, parameters);
            return OpenFile(fileName, options, token);
        }
        
        private static string GetFileExtension(string fileName)
        {
            var ext = Path.GetExtension(fileName);
            ext = ext?.ToLowerInvariant();
            return ext;
        }
        
        #endregion //Methods
    }

}
