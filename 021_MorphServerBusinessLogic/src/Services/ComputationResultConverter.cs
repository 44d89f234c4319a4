/*
 * Turns a computation result into a readable file stream in the requested output format, using one
 * random temp file owned by the instance. With AsIs and no filter, the raw result bytes are copied
 * unchanged. Otherwise the result is decoded as an HIBC dataset, optionally projected through a
 * base64 selection filter, and exported by the format's driver to the same temp file. Both paths
 * check the result HMAC when an expected value is present. The caller disposes the returned
 * stream, and disposing the converter deletes the temp file.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel.Export;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.Qvd;
using Morph.DataDrivers.Tableau;
using Morph.DataDrivers.Text;
using Morph.FSContracts;
using Morph.DataServices;
using File = System.IO.File;

namespace Morph.Server.BusinessLogic.Services
{
    public class ComputationResultConverter : IDisposable
    {
        private readonly IResultContainer _result;
        private readonly OutputFormat _outputFormat;
        private readonly string _filterBase64;
        private string _tempFileName;

        public ComputationResultConverter(IResultContainer result, OutputFormat outputFormat, string filterBase64 = null)
        {
            _result = result;
            _outputFormat = outputFormat;
            _filterBase64 = filterBase64;
            _tempFileName = FileSystemUtil.GetRandomFileName("", true);
            // Only Tableau output gets a .hyper extension on the temp file; the other formats keep
            // the bare random name.
            if (outputFormat == OutputFormat.Tableau)
                _tempFileName += ".hyper";
        }

        private async Task<DatasetImportResult> ConsumeResultDataset(CancellationToken token)
        {
            string cleartextFile = FileSystemUtil.GetRandomFileName("", true);

            try
            {
                using (var tempStream = File.Create(_tempFileName))
                {
                    // The result is first spooled to the temp file, then rewound and read from the
                    // start by the deserializer.
                    await _result.ResultStream.CopyToAsync(tempStream, 8102, token);
                    tempStream.Position = 0;
                    var hibcDeserializer = HIBCDeserializer.CreateForNotEncodedDataset();
                    var reader = hibcDeserializer.ReadFromStream(tempStream, token);
                    return reader.ToImportResult(true);
                }
            }
            finally
            {
                if (File.Exists(cleartextFile)) File.Delete(cleartextFile);

                // Runs in finally, after the dataset has been read or reading has failed; a
                // mismatch exception raised here replaces any earlier exception.
                VerifyResultHmac();
            }
        }

        /// <summary>
        /// An empty expected HMAC skips the check. Otherwise the recalculated value must match byte
        /// for byte, and FixedTimeEquals also returns false when the lengths differ.
        /// </summary>
        private void VerifyResultHmac()
        {
            // Check HMAC to detect result tampering
            if (_result.ExpectedHmac.Length > 0)
            {
                byte[] calculatedHmac = _result.CalculateHmac();
                bool match = CryptographicOperations.FixedTimeEquals(calculatedHmac, _result.ExpectedHmac);
                if (!match)
                    throw new CryptographicException(
                        "Result has been tampered with (HMAC mismatch)");
            }
        }

        public async Task<Stream> ConvertGetResultStream(CancellationToken token)
        {
            // Fast path with no conversion and no filter: bytes are copied as they are, and the
            // HMAC is checked before the file is reopened for the caller.
            if (_outputFormat == OutputFormat.AsIs && string.IsNullOrWhiteSpace(_filterBase64))
            {
                //Вывод без изменений: Normal result stream
                using (var tempStream = File.Create(_tempFileName))
                    await _result.ResultStream.CopyToAsync(tempStream, 8102, token);
                VerifyResultHmac();
                return File.OpenRead(_tempFileName);
            }
            // real transformation of the result
            var importResult = await ConsumeResultDataset(token);
            var exportFields = importResult.Fields;

            if (!string.IsNullOrWhiteSpace(_filterBase64))
            {
                // The selection is applied to the fields before export, so every format writes
                // only the projected fields.
                var selection = SelectionFiltering.ReadSelectionFromBase64(_filterBase64);
                exportFields = SelectionFiltering.ProjectSelection(token, new Dataset(exportFields), selection);
            }

            DatasetExportDriver exportDatasetDriver;
            switch (_outputFormat)
            {
                case OutputFormat.AsIs:
                    // AsIs with a filter re-encodes the projected fields with encryption disabled,
                    // using an empty AnalysisView when the source had none.
                    exportDatasetDriver = new DatasetExportDriver(
                        new Dataset(exportFields),
                        importResult.AnalysisView ?? new Morph.CSContracts.Analysis.AnalysisView(),
                        DatasetEncryptionSetting.Disabled,
                        importResult.FileMetadata);
                    // File.Create truncates the temp file left from decoding before the export
                    // writes into it.
                    using (FileStream tempStream = File.Create(_tempFileName))
                        exportDatasetDriver.ExportToStream(tempStream, token);
                    break;
                case OutputFormat.Excel:
                    ExcelExportDriver.RunQuickExport(_tempFileName, exportFields, token);
                    break;
                case OutputFormat.CSV:
                    DelimitedTextExportDriver.RunQuickExport(_tempFileName, exportFields, token);
                    break;
                case OutputFormat.Tableau:
                    //Выводим в Hyper-файл
                    TableauExportDriver.RunQuickExport(_tempFileName, exportFields, token);
                    break;
                case OutputFormat.Qvd:
                    //Выводим в qvd-файл
                    QvdExportDriver.RunQuickExport(_tempFileName, exportFields, "Table", "dummy", token);
                    break;
                default:
                    // Reached only for a value outside the five declared formats, such as the
                    // integer 7 cast to OutputFormat.
                    throw new ArgumentOutOfRangeException("_outputFormat", _outputFormat, null);
            }

            // The temp file stays on disk while this stream is open; disposing the converter
            // removes it.
            return File.OpenRead(_tempFileName);
        }

        /// <summary>
        /// Each conversion hands out a new read stream over the converter's temp file, so the caller owns it.
        /// </summary>
        public bool CallerMustDisposeStream => true;

        public void Dispose()
        {
            // Returns early if the file was never created or is already gone. After a delete the
            // name is cleared, so a second Dispose returns early too.
            if (string.IsNullOrWhiteSpace(_tempFileName) || !File.Exists(_tempFileName))
                return;

            File.Delete(_tempFileName);
            _tempFileName = null;
        }

        /// <summary>
        /// Swaps the extension to match the format and also drops any directory part:
        /// "out/report.dat" becomes "report.csv" for CSV, while AsIs returns the name untouched.
        /// </summary>
        public string ConformOutputFilename(string defaultFileName)
        {
            switch (_outputFormat)
            {
                case OutputFormat.AsIs:
                    return defaultFileName;
                case OutputFormat.Excel:
                    return Path.GetFileNameWithoutExtension(defaultFileName) + ".xlsx";
                case OutputFormat.CSV:
                    return Path.GetFileNameWithoutExtension(defaultFileName) + ".csv";
                case OutputFormat.Tableau:
                    return Path.GetFileNameWithoutExtension(defaultFileName) + ".hyper";
                case OutputFormat.Qvd:
                    return Path.GetFileNameWithoutExtension(defaultFileName) + ".qvd";
                default:
                    return defaultFileName;
            }
        }

        /// <summary>
        /// The values are explicit, so callers passing the format as a number use 0 for AsIs
        /// through 4 for Qvd.
        /// </summary>
        public enum OutputFormat
        {
            AsIs = 0, //Вывод без изменений
            Excel = 1, //Вывод в Excel-файл
            CSV = 2, //Вывод в CSV-файл
            Tableau = 3, //Вывод в Tableau-файл
            Qvd = 4, //Вывод в qvd-файл
        }
    }
}
