/*
 * Static helpers shared by the data drivers. They run an external process with cancellation and
 * optional output capture, and they build and sanitize column names. They also map selected column
 * names to indexes or report the missing ones, and detect a text file's encoding from its leading
 * byte-order mark. Others write an export through a temporary file and allocate cell or
 * proto-column storage. No method keeps state between calls. Blank column names are filled with
 * the catalog's default name plus a 1-based counter that advances only on blanks, and the list is
 * then passed to Sanitizer; encoding flows from DetectEncoding to GetEncoding to the Try forms.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors.DataReaders;
using Morph.CSContracts.DataConnectors.SqlDialects;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Progress;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Interfaces;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers
{
    public static class DataDriversUtil
    {
        /// <summary>
        /// Returns the directory of the file this assembly was loaded from.
        /// </summary>
        internal static string GetAssemblyDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        /// <summary>
        /// Runs the program without redirecting its output, discards the empty output strings and
        /// returns the exit code.
        /// </summary>
        public static int RunExternalProgram(string fileName, string arguments, CancellationToken token)
        {
            return run(fileName, arguments, token, false, out _, out _);
        }

        /// <summary>
        /// Also captures standard output and standard error as text, with each received line
        /// followed by a line break.
        /// </summary>
        public static int RunExternalProgram(string fileName, string arguments, CancellationToken token, out string standartOutput, out string standartError)
        {
            return run(fileName, arguments, token, true, out standartOutput, out standartError);
        }

        /// <summary>
        /// Starts the program with no shell and no window, waits for it on a pool task, and returns
        /// its exit code. A nonzero code is returned, not thrown. When the token is cancelled, the
        /// process is killed if it is still running and OperationCanceledException is thrown.
        /// </summary>
        private static int run(string fileName, string arguments, CancellationToken token, bool redirectStandartIo, out string standartOutput, out string standartError)
        {
            token.ThrowIfCancellationRequested();

            StringBuilder outputBuilder = null;
            StringBuilder errorBuilder = null;

            Process process = new Process
            {
                StartInfo =
                    {
                        FileName = fileName,
                        Arguments = arguments,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
            };

            // The redirect flags and event handlers have to be set before Start for the output
            // events to be raised.
            if (redirectStandartIo)
            {
                outputBuilder = new StringBuilder();
                errorBuilder = new StringBuilder();
                
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;

                // Each stream's last event carries null Data, which appends just a line break, so
                // captured text ends with one extra empty line.
                process.OutputDataReceived += (sender, e) => outputBuilder.AppendLine(e.Data);
                process.ErrorDataReceived += (sender, e) => errorBuilder.AppendLine(e.Data);
            }

            process.Start();

            if (redirectStandartIo)
            {
                // Asynchronous reading can only begin after Start; calling it earlier throws
                // InvalidOperationException.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            // The loop wakes every 500 ms or as soon as the token's wait handle is signalled. For
            // example, a process that exits at 1.2 s is seen as exited at the check after about
            // 1.5 s.
            Task.Run(() =>
            {
                while (!process.HasExited && !token.IsCancellationRequested)
                {
                    token.WaitHandle.WaitOne(500);
                }

                if (token.IsCancellationRequested)
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }

                    // The caller's Wait(token) also throws OperationCanceledException as soon as
                    // the token is cancelled, while the kill itself runs on the pool task.
                    token.ThrowIfCancellationRequested();
                }
            }).Wait(token);

            if (redirectStandartIo)
            {
                // The process has exited; the parameterless wait also waits until both redirected
                // streams are read to their end, so the last lines are in the builders. It runs on
                // a pool thread so the token can still end it.
                Task.Run(() => process.WaitForExit()).Wait(token);
                standartOutput = outputBuilder.ToString();
                standartError = errorBuilder.ToString();
            }
            else
            {
                standartOutput = string.Empty;
                standartError = string.Empty;
            }

            // ExitCode is read only after the waits above have seen the process exit.
            return process.ExitCode;
        }
        
        /// <summary>
        /// The buffer is the smaller of the stream length and count, so a 3-byte stream with count
        /// 5 gives a 3-byte buffer. One Read call fills it from the stream's current position, and
        /// any bytes that call does not deliver stay zero.
        /// </summary>
        public static byte[] ReadStreamBytes(Stream stream, int count)
        {
            var buffer = new byte[Math.Min((int)stream.Length, count)];

            stream.Read(buffer, 0, buffer.Length);

            return buffer;
        }

        /// <summary>
        /// Produces the default name followed by 1, 2, … up to numberOfColumns; zero gives an empty
        /// list.
        /// </summary>
        public static List<string> GenerateDefaultColumnNames(int numberOfColumns)
        {
            List<string> fileColumnNames = new List<string>(numberOfColumns);

            for (int i = 0; i < numberOfColumns; i++)
            {
                fileColumnNames.Add(Catalog.DataDrivers_DefaultColumnName + (i + 1));
            }

            return fileColumnNames;
        }

        /// <summary>
        /// The cells are column-first (cells[column][row], as AllocateCellsArray builds them), and
        /// each column's row 0 is taken as its header, so every column needs at least one row. A
        /// null or empty array returns null, and the no-headers case returns generated names.
        /// Otherwise blank headers are numbered only among themselves: headers "A", "", "C", ""
        /// become A, default1, C, default2 before sanitizing.
        /// </summary>
        public static List<string> GetColumnNamesFromCells(Cell[][] cells, bool columnsDontHaveHeaders, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            List<string> fileColumnNames = new List<string>();
            if (CollectionUtil.IsListNullOrEmpty(cells))
            {
                return null;
            }

            if (columnsDontHaveHeaders)
            {
                return GenerateDefaultColumnNames(cells.Length);
            }

            int newColumnNamesIndex = 1;
            for (int i = 0; i <= cells.Length - 1; i++)
            {
                string headerCellValue = cells[i][0].Content;
                if (!String.IsNullOrWhiteSpace(headerCellValue))
                {
                    fileColumnNames.Add(headerCellValue);
                }
                else
                {
                    fileColumnNames.Add(Catalog.DataDrivers_DefaultColumnName + newColumnNamesIndex);
                    newColumnNamesIndex++;
                }
            }
            token.ThrowIfCancellationRequested();

            fileColumnNames = new List<string>(Sanitizer.sanitizeColumnNames(fileColumnNames));

            return fileColumnNames;
        }

        /// <summary>
        /// Fills blank names the same way as GetColumnNamesFromCells but works on a plain list,
        /// never returns null, and returns Sanitizer's result directly. Cancellation is checked
        /// once, after the fill.
        /// </summary>
        public static IEnumerable<string> FillAndSanitizeColumnNames(IList<string> columnNames, CancellationToken cancellationToken)
        {
            var sanitizedColumnNames = new string[columnNames.Count];

            int newColumnNamesIndex = 1;
            for (int i = 0; i < columnNames.Count; i++)
            {
                if (!String.IsNullOrWhiteSpace(columnNames[i]))
                {
                    sanitizedColumnNames[i] = columnNames[i];
                }
                else
                {
                    sanitizedColumnNames[i] = Catalog.DataDrivers_DefaultColumnName + newColumnNamesIndex;
                    newColumnNamesIndex++;
                }
            }
            cancellationToken.ThrowIfCancellationRequested();

            return Sanitizer.sanitizeColumnNames(sanitizedColumnNames);
        }

        /// <summary>
        /// A HashSet argument is used as it is, keeping its comparer; any other sequence is copied
        /// into a set with the default case-sensitive ordinal comparer. Missing names keep their
        /// selection order and appear once per time they are selected.
        /// </summary>
        public static List<string> FindMissingColumns(IEnumerable<string> selectedColumns, IEnumerable<string> actualColumns)
        {
            var missingColumns = new List<string>();

            if (!(actualColumns is HashSet<string> actualColumnsHashSet))
            {
                actualColumnsHashSet = new HashSet<string>(actualColumns);
            }

            foreach (var column in selectedColumns)
            {
                if (!actualColumnsHashSet.Contains(column))
                {
                    missingColumns.Add(column);
                }
            }
            return missingColumns;
        }

        /// <summary>
        /// Throws only when at least one selected name is missing. The default message picks the
        /// singular or plural catalog word by count, and any message receives the joined missing
        /// names through string.Format as {0}.
        /// </summary>
        public static void CheckMissingColumns(IEnumerable<string> selectedColumns, IEnumerable<string> actualColumns, string exceptionMessage = null)
        {
            var missingColumns = FindMissingColumns(selectedColumns, actualColumns);

            if (missingColumns.Count > 0)
            {
                if (exceptionMessage == null)
                {
                    exceptionMessage =
                        (missingColumns.Count == 1 ? Catalog.DataDrivers_Column : Catalog.DataDrivers_Columns)
                        + Catalog.DataDrivers_CouldNotBeFoundInTheFileSourceIs0;
                }

                throw new Exception(string.Format(exceptionMessage, ContractsUtil.ColumnNames(missingColumns)));
            }
        }

        /// <summary>
        /// Checks the selection against the dataset's field names.
        /// </summary>
        public static void CheckMissingColumns(IEnumerable<string> selectedColumns, Dataset dataset, string exceptionMessage = null)
        {
            CheckMissingColumns(selectedColumns, dataset.FieldNames, exceptionMessage);
        }

        /// <summary>
        /// With processAllFields the names are ignored and 0 to Width−1 is returned. Otherwise
        /// indexes follow fieldNames order and unknown names are skipped, so the result can be
        /// shorter than the name list: ["b", "x", "a"] over fields a, b gives [1, 0].
        /// </summary>
        public static List<int> GetFieldIndexes(Dataset dataset, IList<string> fieldNames, bool processAllFields)
        {
            if (processAllFields)
            {
                var indexes = new List<int>(dataset.Width);
                for (int j = 0; j < dataset.Width; j++)
                {
                    indexes.Add(j);
                }
                return indexes;
            }
            var indexValues = new List<int>(fieldNames.Count);
            for (int i = 0; i < fieldNames.Count; i++)
            {
                var index = dataset.FindFieldIndex(fieldNames[i]);
                if (index.IsSome())
                {
                    indexValues.Add(index.Value);
                }
            }
            return indexValues;
        }

        /// <summary>
        /// With loadAllColumns the selection is ignored and every file column index, 0 to Count−1,
        /// is returned.
        /// </summary>
        public static List<int> GetColumnIndexesToLoad(List<string> fileColumnNames, List<string> selectedColumnNames, bool loadAllColumns)
        {
            if (loadAllColumns)
            {
                List<int> resultList = new List<int>(fileColumnNames.Count);
                for (int i = 0; i <= fileColumnNames.Count - 1; i++)
                {
                    resultList.Add(i);
                }
                return resultList;
            }
            else
            {
                return GetColumnIndexesToLoad(fileColumnNames, selectedColumnNames);
            }
        }

        /// <summary>
        /// A null or empty selection gives an empty list. Each selected name maps to its first
        /// position by case-sensitive IndexOf, and unknown names are skipped: file columns [A, B,
        /// C] with selection [C, X, A] give [2, 0].
        /// </summary>
        public static List<int> GetColumnIndexesToLoad(List<string> fileColumnNames, List<string> selectedColumnNames)
        {
            if (CollectionUtil.IsListNullOrEmpty(selectedColumnNames))
            {
                return new List<int>();
            }
            List<int> resultList = new List<int>(selectedColumnNames.Count);
            foreach (var item in selectedColumnNames)
            {
                int index = fileColumnNames.IndexOf(item);
                if (index >= 0)
                {
                    resultList.Add(index);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Any exception, such as a failed path resolution or file check, yields Ansi and false;
        /// this and the overload below are the only places Ansi is produced.
        /// </summary>
        public static bool TryGetEncoding(TypifiedPath fileName, Project project, ParameterCollection parameters, out TextEncodingType textEncoding)
        {
            try
            {
                textEncoding = GetEncoding(fileName, project, parameters);
                return true;
            }
            catch (Exception)
            {
                textEncoding = TextEncodingType.Ansi;
                return false;
            }
        }

        public static bool TryGetEncoding(string fileName, out TextEncodingType textEncoding)
        {
            try
            {
                textEncoding = GetEncoding(fileName);
                return true;
            }
            catch (Exception)
            {
                textEncoding = TextEncodingType.Ansi;
                return false;
            }
        }

        /// <summary>
        /// Resolves the typified path to a plain file name using the project and parameters, then
        /// detects the encoding from it.
        /// </summary>
        public static TextEncodingType GetEncoding(TypifiedPath fileName, Project project, ParameterCollection parameters)
        {
            var fileNameValue = MorphUtil.GetTypifiedPathValue(fileName, project, parameters, true);
            return GetEncoding(fileNameValue);
        }

        /// <summary>
        /// Any other detected encoding, including the Encoding.Default returned for short files or
        /// files without a recognized mark, maps to UTF8, so this method never returns Ansi. The
        /// comparisons work because Encoding's static properties return shared instances.
        /// </summary>
        public static TextEncodingType GetEncoding(string fileName)
        {
            FileSystemUtil.CheckFile(fileName, true);

            Encoding encoding = DetectEncoding(fileName);
            if (encoding == Encoding.BigEndianUnicode)
            {
                return TextEncodingType.UTF16BE;
            }
            if (encoding == Encoding.Unicode)
            {
                return TextEncodingType.UTF16LE;
            }
            if (encoding == Encoding.UTF32)
            {
                return TextEncodingType.UTF32;
            }
            if (encoding == Encoding.UTF8)
            {
                return TextEncodingType.UTF8;
            }
            if (encoding == Encoding.UTF7)
            {
                return TextEncodingType.UTF7;
            }
            return TextEncodingType.UTF8;
        }

        /// <summary>
        /// Files shorter than 5 bytes return Encoding.Default without being read. The marks are
        /// tested in a fixed order: FF FE 41 00 fails the UTF-32 test on its third byte and is
        /// reported as Unicode (UTF-16 little-endian).
        /// </summary>
        public static Encoding DetectEncoding(string fileName)
        {
            var info = new FileInfo(fileName);
            if (info.Length < 5)
            {
                return Encoding.Default;
            }

            byte[] bom = new byte[5];

            using (FileStream file = FileSystemUtil.OpenFileForImport(fileName))
            {
                file.Read(bom, 0, 5);
            }
            if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf)
            {
                return Encoding.UTF8;
            }
            else if (bom[0] == 0xfe && bom[1] == 0xff)
            {
                return Encoding.BigEndianUnicode;
            }
            // The little-endian UTF-32 mark (the UTF-32 export's) starts as the Unicode mark FF FE.
            else if (bom[0] == 0xff && bom[1] == 0xfe && bom[2] == 0 && bom[3] == 0)
            {
                return Encoding.UTF32;
            }
            else if (bom[0] == 0xff && bom[1] == 0xfe)
            {
                return Encoding.Unicode;
            }
            else if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff)
            {
                return Encoding.UTF32;
            }
            else if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76)
            {
                return Encoding.UTF7;
            }
            else
            {
                return Encoding.Default;
            }
        }

        /// <summary>
        /// Keys are field names under the default case-sensitive comparer; duplicate names make
        /// ToDictionary throw ArgumentException.
        /// </summary>
        public static Dictionary<string, ColumnFormat> GetColumnsFormats(Dataset dataset)
        {
            return dataset.Fields.ToDictionary(f => f.Name, f => f.ColumnFormat);
        }

        /// <summary>
        /// The export is written to a temporary file derived from the target name, and the target
        /// is only replaced after exportAction returns. If the action throws or cancellation is
        /// requested first, the replace step never runs. The finally block removes the temporary
        /// file whether the export succeeded or failed.
        /// </summary>
        public static void ExportThroughTempFile(string targetFile, FileExistsOptionWithRename fileExistsOption,
            CancellationToken token, Action<string> exportAction)
        {
            token.ThrowIfCancellationRequested();


            var tempFileName = FileSystemUtil.GetTempFileName(targetFile);

            // Removes any temporary file left by an earlier run before the export writes to that
            // name.
            FileSystemUtil.DeleteTempFileIfExists(tempFileName, false);

            try
            {
                token.ThrowIfCancellationRequested();

                exportAction(tempFileName);

                FileSystemUtil.ReplaceTargetFileWithTempFile(targetFile, tempFileName, fileExistsOption, token);
            }
            finally
            {
                FileSystemUtil.DeleteTempFileIfExists(tempFileName, true);
            }
        }

        /// <summary>
        /// Builds a column-first jagged array: cols arrays, each holding rows default values.
        /// Cancellation is checked before each column is allocated.
        /// </summary>
        public static Cell[][] AllocateCellsArray(int cols, int rows, CancellationToken token)
        {
            var cells = new Cell[cols][];
            for (int col = 0; col < cols; col++)
            {
                token.ThrowIfCancellationRequested();

                cells[col] = new Cell[rows];
            }
            return cells;
        }

        /// <summary>
        /// Appends numberOfEmptyRows empty values to every column, so all columns grow by the same
        /// count. A null array or a negative count throws before any column is changed, and zero
        /// leaves every column unchanged.
        /// </summary>
        public static void AddEmptyRows(ProtoColumn[] protoColumns, int numberOfEmptyRows)
        {
            if (protoColumns == null)
            {
                throw new ArgumentNullException("protoColumns");
            }
            if (numberOfEmptyRows < 0)
            {
                throw new ArgumentException("Can not be negative.", "numberOfEmptyRows");
            }
            for (int i = 0; i < protoColumns.Length; i++)
            {
                ProtoColumn protoColumn = protoColumns[i];
                for (int nEmptyRow = 0; nEmptyRow < numberOfEmptyRows; nEmptyRow++)
                {
                    protoColumn.AddNothing();
                }
            }
        }

        /// <summary>
        /// Runs the cleanup under a timeout with no outside cancellation. Every exception,
        /// including one from the timeout, is swallowed, so cleanup never fails the caller.
        /// </summary>
        public static async Task RunCleanupWithTimeout(Func<CancellationToken, Task> cleanupFunc, int cleanupTimeoutInMilliseconds)
        {
            try
            {
                await Morph.CSContracts.Util.TaskUtil.RunWithTimeout(
                    cleanupFunc,
                    cleanupTimeoutInMilliseconds,
                    null,
                    CancellationToken.None);
            }
            catch (Exception)
            {
            }
        }
    }
}
