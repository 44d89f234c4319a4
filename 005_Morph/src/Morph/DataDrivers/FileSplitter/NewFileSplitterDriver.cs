/*
 * Splits a delimited text file into several output files in a chosen folder, and returns the
 * created paths as a one-column dataset. It splits either into blocks of a fixed number of records
 * or by the distinct values of one named column. The constructor resolves and checks every setting
 * up front, and Split then picks a path by Mode. Both paths copy the raw header line into every
 * output file, and both fall back to a single header-only or empty file when no record is written.
 * Splitting by column may re-read the source several times, sharing one dictionary of known
 * values, file names and writers across those passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.DataServices;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Field = Morph.FSContracts.Field;

namespace Morph.DataDrivers.FileSplitter
{
    public class NewFileSplitterDriver
    {
        /// <summary>
        /// Line-length cap passed to every reader call in this class.
        /// </summary>
        private const int MaxLineLength = 1073741823;

        /// <summary>
        /// Builds every output path from the resolved source file and output folder, so it is
        /// created last in the constructor.
        /// </summary>
        private readonly TempFileNamer fileNamesProvider;

        /// <summary>
        /// Resolves and validates all settings once, so a bad path, an over-long folder or a
        /// non-numeric chunk size fails here rather than part way through writing output files.
        /// </summary>
        public NewFileSplitterDriver(FileSplitterAction tran, Project project, ParameterCollection parameters, CancellationToken token)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (tran == null) throw new ArgumentNullException(nameof(tran));
            // The source path is resolved and checked before the output folder, so a bad source
            // file is reported first.
            SourceFile = MorphUtil.GetTypifiedPathValue(tran.FileName, project, parameters, true, tran.FirstInput);
            FileSystemUtil.CheckFile(SourceFile, true);
            
            try
            {
                OutputFolder = MorphUtil.GetTypifiedPathValue(tran.OutputFolderPath, project, parameters, true, tran.FirstInput);
                // Folder paths over 200 characters are rejected with the same message that a
                // PathTooLongException from resolving or checking produces, so both cases reach
                // the caller alike.
                if (OutputFolder.Length > 200) throw new Exception(MorphUtil.PathIsTooLong);
                FileSystemUtil.CheckFolder(OutputFolder, true);
            }
            catch (PathTooLongException)
            {
                throw new Exception(MorphUtil.PathIsTooLong);
            }
            Encoding = tran.Encoding.ToEncoding(false);
            TextSeparator = tran.Separator.ToChars();
            // The decimal separator is always comma; it is not taken from the action.
            DecimalSeparator = TextUtil.DecimalSeparatorToChar(Morph.CSContracts.DecimalSeparator.Comma);
            // Falls back to skipping 0 lines when the value cannot be evaluated as a number.
            SkipLines = tran.SkipLines.GetIntValue(parameters, tran.FirstInput) ?? 0;
            IgnoreQuoting = tran.IgnoreQuoting;
            Mode = tran.Mode;
            // Chunk size is evaluated only in row-count mode, where a non-numeric value stops
            // construction; in other modes ChunkSize stays null.
            if (Mode == FileSplitterMode.SplitByRowCount)
            {
                var size = tran.ChunkSize.GetIntValue(parameters, tran.FirstInput);
                if (size.HasValue) ChunkSize = size.Value;
                else throw new Exception(MorphUtil.CannotEvaluateChunkSizeAsNumber);
            }
            ColumnName = tran.ColumnName;
            CancellationToken = token;
            fileNamesProvider = new TempFileNamer(SourceFile, OutputFolder);

        }

        public string SourceFile { get; }
        public string OutputFolder { get; }
        public Encoding Encoding { get; }
        public char[] TextSeparator { get; }
        public char DecimalSeparator { get; }
        public int SkipLines { get; }
        public bool IgnoreQuoting { get; }
        public FileSplitterMode Mode { get; set; }
        public int? ChunkSize { get; set; }
        /// <summary>
        /// Will be not empty, if split by column values has been required.
        /// </summary>
        public string? ColumnName { get; set; }
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Gets column names of a given source file.
        /// </summary>
        /// <param name="filePath">File name</param>
        /// <param name="separator">Field separator</param>
        /// <param name="encoding">File encoding</param>
        /// <param name="skipLines">Number of text lines to skip</param>
        /// <param name="ignoreQuoting">Ignore double quotes while reading the file</param>
        /// <param name="cancellationToken">Cancellation token provider</param>
        /// <returns>Returns column names of a given source file</returns>
        public static List<string> GetColumnNames(string filePath, TextSeparator separator, TextEncoding encoding, int skipLines, bool ignoreQuoting, CancellationToken cancellationToken)
        {
            // Lists the columns with the delimited text import driver, using comma decimals and no
            // thousand separator, so callers can read a file's column names without constructing a
            // splitter.
            var options = DelimitedTextImportDriverOptions
                .CreateForColumnsList(
                    separator,
                    Morph.CSContracts.DecimalSeparator.Comma,
                    ThousandSeparator.None,
                    encoding,
                    skipLines,
                    ignoreQuoting,
                    false
                );
            var driver = new NewDelimitedTextFileImportDriver(filePath, options, cancellationToken);
            return driver.GetColumnNames();
        }

        /// <summary>
        /// Splits file and returns dataset containing paths of newly created files.
        /// </summary>
        /// <returns>Newly created files</returns>
        public Dataset Split()
        {
            // Any mode other than SplitByColumnValue is handled as a row-count split.
            List<string> fileNames;
            if (Mode == FileSplitterMode.SplitByColumnValue) fileNames = SplitByColumnValues();
            else fileNames = SplitByChunks();
            return ReturnResult(fileNames);
        }

        /// <summary>
        /// Splits file by column values.
        /// </summary>
        /// <returns>A list of file names</returns>
        private List<string> SplitByColumnValues()
        {
            const int cacheThreshold = 250000; // this is a number of distinct values handled within one pass over the file
            // Counts down the new values still allowed in the current group; at zero, the next new
            // value opens the next group. Example: values 1 to 250000 fall in group 1 and value
            // 250001 starts group 2. A value that would start group 5 (more than 1000000 / 250000
            // = 4 groups) throws.
            var cacheDistance = cacheThreshold;
            // Maps each distinct column value to its group number, its escaped file-name part and
            // its writer. The writer is null until that group's pass opens it and again after the
            // pass closes it.
            var index = new Dictionary<string, Tuple<int, string, StreamWriter?>>();
            // Current group number; after the first pass it equals the number of passes the split
            // needs.
            int stackIndex = 1;
            uint pass = 1;
            var fileNamer = new UniqueFileNamer(CancellationToken);
            var result = new List<string>();
            var arrayPipeReader = DelimitedTextFileReader.OpenFile(SourceFile, Encoding, TextSeparator, IgnoreQuoting);
            string headLine;
            int colNo;
            
            try
            {
                // An empty source yields one zero-byte output file.
                if (arrayPipeReader.IsAtEnd())
                    return ProcessEmptyFile();

                var currentLineIndex = SkipLines + 1;
                // Reads the header after the skipped lines, keeps its raw text for copying into
                // every output, and locates the split column among its names.
                colNo = GetColumnIndex(arrayPipeReader.ReadLinesWithContent(CancellationToken, out headLine,
                    SkipLines, MaxLineLength), ColumnName, currentLineIndex);

                try
                {
                    // First pass: only group-1 values are written. Values of later groups are
                    // registered here, but their rows are skipped until their own pass.
                    while (!arrayPipeReader.IsAtEnd())
                    {
                        CancellationToken.ThrowIfCancellationRequested();
                        if (ReadRow(arrayPipeReader, colNo, ref currentLineIndex, out var key, out var line))
                        {
                            if (index.TryGetValue(key, out var indexItem))
                            {
                                // A known value is written only when its group is the one this
                                // pass handles.
                                if (indexItem.Item1 == pass)
                                    indexItem.Item3.WriteLine(line);
                                continue;
                            }

                            // The group switch is checked only when a new value arrives, so both
                            // the reset and the limit are evaluated once per distinct value.
                            if (cacheDistance == 0)
                            {
                                stackIndex++;
                                cacheDistance = cacheThreshold;
                                if (stackIndex > 1000000 / cacheThreshold) throw new Exception(MorphUtil.ExceededMaxValuesForSplittingByColumn);
                            }
                            cacheDistance--;
                            var escapedKey = fileNamer.MakeUniqueFileName(key);
                            // Group-1 values get a file at once, holding the header and then the
                            // current row. Later groups record only the escaped name, and their
                            // file is opened in a later pass.
                            if (stackIndex == 1)
                            {
                                var outputFilePath = fileNamesProvider.BuildPath(escapedKey);
                                var outputStreamWriter = new StreamWriter(outputFilePath, false, Encoding);
                                outputStreamWriter.WriteLine(headLine);
                                outputStreamWriter.WriteLine(line);
                                index[key] = new Tuple<int, string, StreamWriter?>(stackIndex, escapedKey, outputStreamWriter);
                                result.Add(outputFilePath);
                            }
                            else
                            {
                                index[key] = new Tuple<int, string, StreamWriter?>(stackIndex, escapedKey, null);
                            }
                        }
                    }
                }
                finally
                {
                    // Closes the group-1 writers even when reading throws or cancellation is
                    // requested.
                    FlushAndDisposeCachedWriters(index, 1);
                }
            }
            finally
            {
                arrayPipeReader.Dispose();
            }

            int numFiles = stackIndex;
            // Each further group needs a full re-read of the source; the 4-group limit allows at
            // most three extra passes.
            if (numFiles > 1)
            {
                for (var i = 2; i <= numFiles; i++)
                {
                    using (var arrayReader2 = DelimitedTextFileReader.OpenFile(SourceFile, Encoding, TextSeparator, IgnoreQuoting))
                    {
                        // Skips the ignored lines plus the header line, so the pass starts at the
                        // first record.
                        arrayReader2.TryReadLines(CancellationToken, SkipLines + 1, MaxLineLength);
                        var rowNumber = SkipLines + 1;

                        try
                        {
                            while (!arrayReader2.IsAtEnd())
                            {
                                CancellationToken.ThrowIfCancellationRequested();
                                if (ReadRow(arrayReader2, colNo, ref rowNumber, out var key, out var line))
                                {
                                    // Every value is expected to be registered already by the
                                    // first pass; a value missing from the index stops the split
                                    // with an error naming the row.
                                    if (index.TryGetValue(key, out var indexItem))
                                    {
                                        if (indexItem.Item1 == i)
                                        {
                                            // A group's writer is opened on the first row of its
                                            // value in this pass, and the header is written first.
                                            // The whole tuple is replaced because tuples are
                                            // immutable.
                                            if (indexItem.Item3 == null)
                                            {
                                                var value = fileNamesProvider.BuildPath(indexItem.Item2);
                                                var subsetStreamWriter = new StreamWriter(value, false, Encoding);
                                                subsetStreamWriter.WriteLine(headLine);
                                                index[key] = new Tuple<int, string, StreamWriter?>(indexItem.Item1, indexItem.Item2, subsetStreamWriter);
                                                result.Add(value);
                                                subsetStreamWriter.WriteLine(line);
                                            }
                                            else indexItem.Item3.WriteLine(line);
                                        }
                                        continue;
                                    }
                                    throw new Exception(string.Format(MorphUtil.CannotResolveValueFromColumnInRow, rowNumber, ColumnName.ColumnName()));
                                }
                            }
                        }
                        finally
                        {
                            // Closes only the writers of this pass's group before the next re-read
                            // starts.
                            FlushAndDisposeCachedWriters(index, i);
                        }
                    }
                }
            }
            // A source with a header but no records produces one file that holds only the header.
            if (result.Count == 0) return ProcessSingleEmptyFile(headLine);
            return result;
        }

        /// <summary>
        /// Reads a row.
        /// </summary>
        /// <param name="arrayPipeReader">It reads a row.</param>
        /// <param name="colNo">Colum index</param>
        /// <param name="rowNumber">Row number</param>
        /// <param name="value">Column value</param>
        /// <param name="newLine">Record read from the file</param>
        /// <returns>If false, the end of the file has been reached.</returns>
        private bool ReadRow(DelimitedTextFileReader arrayPipeReader, int colNo, ref int rowNumber, out string value, out string newLine)
        {
            // Reads records until one has non-blank text, adding one to rowNumber for every record
            // read, blank ones included. arr receives the record's fields, and the split column's
            // value is taken from it. At end of file, value is set to null.
            var arr = new List<string>(32);
            do
            {
                newLine = arrayPipeReader.ReadLinesInto(CancellationToken, arr, MaxLineLength);
                if (newLine == null) // EOF
                {
                    value = null!;
                    return false;
                }

                rowNumber ++;
            } while (string.IsNullOrWhiteSpace(newLine));
            
            // A record with fewer than colNo + 1 fields is an error, reported with its row number.
            if (arr.Count <= colNo)
                throw new Exception(string.Format(MorphUtil.CannotResolveValueFromColumnInRow, rowNumber, ColumnName.ColumnName()));

            value = arr[colNo];
            return true;
        }

        /// <summary>
        /// Closes and disposes cached StreamWriters.
        /// </summary>
        /// <param name="index">Cache</param>
        /// <param name="pass">Current pass</param>
        private void FlushAndDisposeCachedWriters(Dictionary<string, Tuple<int, string, StreamWriter?>> index, int pass)
        {
            // The keys are collected into a list first, so entries are replaced only after the
            // query over the dictionary has finished.
            var keys = index
                .Where(t => t.Value.Item1 == pass && t.Value.Item3 != null)
                .Select(k => k.Key)
                .ToList();
            foreach (var key in keys)
            {
                var indexValue = index[key];
                indexValue.Item3.Dispose(); // Dispose flushes the buffer, so Flush is not necessary
                // The entry keeps its group and file name but no longer refers to the disposed
                // writer.
                index[key] = new Tuple<int, string, StreamWriter?>(indexValue.Item1, indexValue.Item2, null);
            }
        }

        /// <summary>
        /// Splits file into chunks of specified size.
        /// </summary>
        /// <returns>A list of file names</returns>
        private List<string> SplitByChunks()
        {
            // ChunkSize has a public setter, so it is checked again here before any file is
            // opened.
            if (ChunkSize == null) throw new Exception(MorphUtil.CannotEvaluateChunkSizeAsNumber);
            using var reader = DelimitedTextFileReader.OpenFile(SourceFile, Encoding, TextSeparator, IgnoreQuoting);
            if (reader.IsAtEnd()) return ProcessEmptyFile();

            // 1. Skipping header lines, no parsing
            reader.ReadLinesWithContent(CancellationToken, out var head, SkipLines, MaxLineLength);
            var result = new List<string>();
            long recordIndex = 0;
            string title = null;
            StreamWriter currentStreamWriter = null;

            try
            {
                // 2. Copying records into chunk files
                while (!reader.IsAtEnd())
                {
                    CancellationToken.ThrowIfCancellationRequested();

                    // Passes no field list, since chunks copy each record's text unchanged.
                    var newLine = reader.ReadLinesInto(CancellationToken, null, MaxLineLength);

                    // The chunk number is one-based and zero-padded to eight digits for use in the
                    // file name. Example: with ChunkSize 1000, records 0 to 999 give 00000001 and
                    // record 1000 gives 00000002.
                    var currentChunk = (recordIndex / ChunkSize + 1).ToString().PadLeft(8, '0');
                    // A new writer is opened whenever the chunk number changes. The previous one
                    // is disposed first, so only one output file is open at a time.
                    if (title == null || currentChunk != title) // a new file/stream
                    {
                        if (currentStreamWriter != null)
                            currentStreamWriter.Dispose(); // the previous one

                        title = currentChunk;
                        var fileName = fileNamesProvider.BuildPath(currentChunk);
                        currentStreamWriter = new StreamWriter(fileName, false, Encoding);

                        currentStreamWriter.WriteLine(head);
                        result.Add(fileName);
                    }

                    currentStreamWriter.WriteLine(newLine);
                    recordIndex++;
                }
            }
            finally
            {
                // Closes the last chunk even if the loop throws or is cancelled.
                currentStreamWriter?.Dispose();
            }

            // A header with no records still produces one output file, holding just the header.
            if (result.Count == 0)
                return ProcessSingleEmptyFile(head);

            return result;
        }

        /// <summary>
        /// Finds column index.
        /// </summary>
        /// <param name="header">A list of column names of the source file</param>
        /// <param name="columnName">Column name</param>
        /// <param name="row">Line number to output in case of error</param>
        /// <returns>Returns column index</returns>
        private static int GetColumnIndex(List<string> header, string columnName, int row)
        {
            // Column names are sanitized before matching, so columnName must equal the sanitized
            // form, with case significant. A miss throws a message that states how many lines were
            // searched.
            var arr = new List<string>(Sanitizer.sanitizeColumnNames(header));
            // case sensitive matching
            int colIdx = arr.IndexOf(columnName);
            if (colIdx < 0)
            {
                var message = "Cannot find column '" + columnName.ColumnName() + "' in first " + row + " lines of the source text file. Please restart the correction procedure with a lower value of 'Skip' if there were some empty lines in the initial file.";
                throw new Exception(message);
            }
            return colIdx;
        }
        
        // Processes situation when the source file is empty.
        private List<string> ProcessEmptyFile()
        {
            // Uses an empty name part for the path and creates a zero-length file, which is
            // returned as the only result.
            string filePath = fileNamesProvider.BuildPath(string.Empty);
            File.Create(filePath).Dispose();
            return new List<string> {filePath};
        }

        // Processes situations when no records got to the output files even though the header is not empty.
        private List<string> ProcessSingleEmptyFile(string? header)
        {
            // Writes only the header text to one output file; a blank header is rejected with
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(header)) throw new ArgumentException(nameof(header));
            string filePath = fileNamesProvider.BuildPath(string.Empty);
            File.WriteAllText(filePath, header, Encoding);
            return new List<string> {filePath};
        }

        /// <summary>
        /// Makes Dataset containing list of file names.
        /// </summary>
        /// <param name="fileNames">A list of file names</param>
        /// <returns>Returns dataset containing list of file names</returns>
        private Dataset ReturnResult(List<string> fileNames)
        {
            // Builds one text column named FilePath, with one cell per output path in the order
            // the files were created.
            var dsColb = new ColumnBuilder("FilePath");
            fileNames.ForEach(s => dsColb.Add(FSContracts.Cell.NewText(s)));
            return new Dataset(new Field[]{ dsColb.ToField()});
        }
    }
}
