/*
 * Imports a fixed-width text file into a Dataset, one row per line, cutting each line into cells
 * at the widths set in the options. Column names come either from the options or from the first
 * line after the skipped lines. When names come from that line, the row loader reads it in its own
 * pass over the file and then opens the file again for data. Every read goes through
 * OpenCurrentFile, so each load starts at the top of the file. Cells are written by
 * FixedWidthTextParser.ParseLine into buffered proto columns, which a factory turns into fields
 * once reading stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.Common;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Text;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text
{
    public class FixedWidthTextImportDriver
    {
        public const int MaxPreviewLines = 100;
        /// <summary>
        /// FileSystemUtil.CheckFile runs before any property is set. The options struct is copied
        /// in, so later changes to the caller's copy do not reach this driver.
        /// </summary>
        public FixedWidthTextImportDriver(string fileName, FixedWidthTextImportDriverOptions options, CancellationToken token)
        {
            FileSystemUtil.CheckFile(fileName, true);
            FileName = fileName;
            Options = options;
            CancellationToken = token;
        }

        public string FileName { get; private set; }
        public FixedWidthTextImportDriverOptions Options { get; private set; }
        public CancellationToken CancellationToken { get; private set; }

        /// <summary>
        /// Opens a new LineReader at the start of the file with the configured encoding and the
        /// driver's token. The caller owns the reader and must dispose it.
        /// </summary>
        private LineReader OpenCurrentFile()
        {
            return LineReader.OpenFile(FileName, Options.Encoding, CancellationToken);
        }

        public List<string> GetColumnNames()
        {
            if (!Options.FirstLineContainsHeaders)
            {
                return GetColumnNamesFromSchema();
            }
            return GetColumnNamesFromFirstLine();

        }

        /// <summary>
        /// Reads the first line after SkipLines and parses it with the same widths as data rows, so
        /// header text is split exactly like the cells beneath it. A blank header cell is named by
        /// its position: the third fixed column becomes Column3, and the extra column for remaining
        /// symbols becomes Remaining Symbols.
        /// </summary>
        private List<string> GetColumnNamesFromFirstLine()
        {
            List<string> columnNames = new List<string>();
            // One slot per configured column, plus one when the rest of each line goes into its
            // own column. For three columns with remaining symbols on, this is 4.
            var maxNumberOfColumns = Options.Columns.Count +
                                     (Options.PutRemainingSymbolsIntoColumn ? 1 : 0);

            using (var protoColumnsFactory = Common.ProtoDataset.BufferedProtoColumnsFactory.CreateWithParseTextProcessor(Options.Culture, Options.DecimalSeparator))
            {
                using (var reader = OpenCurrentFile())
                {
                    string line = reader.SkipAndReadLine(Options.SkipLines, 200000);
                    // With no first line there is nothing to take names from, so the call fails
                    // instead of returning an empty list.
                    if (string.IsNullOrEmpty(line))
                    {
                        throw new System.Exception(Localize("Can't read the first line because the file is empty."));
                    }
                    // These proto columns hold a single row, so after conversion the first cell of
                    // each field is the header text for that position.
                    var protoColumns = Enumerable.Range(1, maxNumberOfColumns).Select(a => protoColumnsFactory.CreateProtoColumn(string.Empty)).ToArray();
                    FixedWidthTextParser.ParseLine(line, protoColumns, Options.Columns, Options.PutRemainingSymbolsIntoColumn, Options.TreatNumericAsText, Options.Culture, Options.DecimalSeparator, Options.TabSize);
                    var cells = protoColumnsFactory.ToDataset(protoColumns, CancellationToken).Select(a => a[0]).ToArray();
                    for (var i = 0; i < protoColumns.Length; i++)
                    {
                        string name = cells[i].Content;
                        if (string.IsNullOrWhiteSpace(name))
                        {
                            if (i < Options.Columns.Count)
                            {
                                name = "Column" + (i + 1);
                            }
                            else
                            {
                                name = "Remaining Symbols";
                            }
                        }
                        columnNames.Add(name);
                    }
                }
            }
            return new List<string>(Sanitizer.sanitizeColumnNames(columnNames));
        }

        /// <summary>
        /// Builds names from the configured columns in order and appends RemainingSymbolsColumnName
        /// last, which matches the column order ParseLine fills.
        /// </summary>
        private List<string> GetColumnNamesFromSchema()
        {
            List<string> columnNames = Options.Columns.Select(a => a.Name).ToList();
            if (Options.PutRemainingSymbolsIntoColumn)
            {
                columnNames.Add(Options.RemainingSymbolsColumnName);
            }

            return new List<string>(Sanitizer.sanitizeColumnNames(columnNames));
        }


        public string LoadPreview()
        {
            string line;
            int lineNumber = 1;
            StringBuilder sb = new StringBuilder();
            string newLine;
            bool lastLineEndsWithNewLineSymbol;

            using (LineReader streamReader = OpenCurrentFile())
            {
                while ((line = streamReader.ReadLine(200000, out newLine, out lastLineEndsWithNewLineSymbol)) != null &&
                       lineNumber++ < MaxPreviewLines)
                {
                    line = FixedWidthTextParser.PreprocessLine(line, Options.TabSize, true);
                    sb.Append(line);
                    sb.Append(newLine);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The preview is capped at MaxLines when that is set and below MaxPreviewLines. MaxLines
        /// 30 gives 30, while 0 or 500 gives 100.
        /// </summary>
        public Dataset LoadPreviewDataset()
        {
            int maxPreviewNumber = (Options.MaxLines > 0 &&
                                    Options.MaxLines < MaxPreviewLines
                ? Options.MaxLines
                : MaxPreviewLines);

            return new Dataset(LoadDataset(200000, maxPreviewNumber, true).SingleDataset());
        }

        /// <summary>
        /// Loads the whole file, or at most MaxLines rows when that value is positive.
        /// </summary>
        public ImportResult LoadDataset()
        {
            return LoadDataset(0, Options.MaxLines, false);
        }

        public ImportResult LoadDataset(int rowsAlreadyImported)
        {
            // The limit is lowered by rows already imported, for example MaxLines 500 after 300
            // rows gives 200. If the result is negative, the private overload throws; a MaxLines
            // of zero means no limit, and a used-up limit gives an empty result.
            int maxLines = (Options.MaxLines > 0 ?
                Options.MaxLines - rowsAlreadyImported : 0);
            // This early return still builds one empty field for each name from GetColumnNames, so
            // the result has the same columns as a normal load, and it marks the limit as reached.
            if (Options.MaxLines > 0 && maxLines == 0)
            {
                List<string> columnNames = GetColumnNames();
                using (var protoColumnsFactory = Common.ProtoDataset.BufferedProtoColumnsFactory.CreateWithDefaultProcessor())
                {
                    var protoColumns = protoColumnsFactory.CreateProtoColumns(columnNames);
                    return new ImportResult(protoColumnsFactory.ToDataset(protoColumns, CancellationToken), true);
                }
            }

            return LoadDataset(0, maxLines, false);
        }

        /// <summary>
        /// Shared loader. A maxLines of 0 reads to the end of the file, and a positive value stops
        /// after that many parsed rows. The returned flag tells whether the limit caused the stop.
        /// </summary>
        private ImportResult LoadDataset(int blockSize, int maxLines, bool readPreviewDataset)
        {
            if (maxLines < 0)
            {
                throw new System.Exception(string.Format(Localize("The specified maximum number of lines cannot be a negative number {0}."), maxLines));
            }
            CancellationToken.ThrowIfCancellationRequested();
            // With headers on, this reads the header line in a separate pass over the file, before
            // the data pass below opens it again.
            List<string> resultingColumnNames = Options.FirstLineContainsHeaders ? GetColumnNamesFromFirstLine() : GetColumnNamesFromSchema();
            bool maxLinesReached = false;
            // With TreatNumericAsText set the default processor is used; otherwise cell text is
            // parsed with the configured culture and decimal separator.
            var protoColumnFactory = (Options.TreatNumericAsText ? Common.ProtoDataset.BufferedProtoColumnsFactory.CreateWithDefaultProcessor() : Common.ProtoDataset.BufferedProtoColumnsFactory.CreateWithParseTextProcessor(Options.Culture, Options.DecimalSeparator));
            using (var protoColumnsFactory = protoColumnFactory)
            {
                using (var reader = OpenCurrentFile())
                {

                    var protoColumns = protoColumnsFactory.CreateProtoColumns(resultingColumnNames);
                    // Passes over the configured lines and, when present, the header line, so the
                    // header never becomes a data row. For SkipLines 2 with headers, three lines
                    // are passed over.
                    reader.SkipRecords(Options.SkipLines + (Options.FirstLineContainsHeaders ? 1 : 0), blockSize);
                    int rowsCount = 0;
                    while (!reader.IsAtEnd() && !maxLinesReached)
                    {
                        CancellationToken.ThrowIfCancellationRequested();
                        string line;
                        bool lastLineEndsWithNewLineSymbol;
                        // The string that ReadLine returns is the line that gets parsed. ParseLine
                        // adds one entry to every proto column on each call, blank lines included,
                        // so the columns stay the same length.
                        FixedWidthTextParser.ParseLine(
                            reader.ReadLine(blockSize, out line, out lastLineEndsWithNewLineSymbol),
                            protoColumns,
                            Options.Columns,
                            Options.PutRemainingSymbolsIntoColumn,
                            Options.TreatNumericAsText,
                            Options.Culture,
                            Options.DecimalSeparator,
                            Options.TabSize);
                        // Rows are counted only when a limit is set. With maxLines 3 the flag is
                        // set right after the third row, even if the file holds exactly three
                        // rows.
                        if (maxLines > 0 && ++rowsCount >= maxLines)
                        {
                            maxLinesReached = true;
                            break;
                        }
                    }
                    return new ImportResult(protoColumnsFactory.ToDataset(protoColumns, CancellationToken), maxLinesReached);
                }
            }
        }

        private string Localize(string source)
        {
            return Localizer.Localize(this, source);
        }
    }
}
