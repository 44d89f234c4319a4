/*
 * Splits one column of an existing Dataset into new fixed-width columns, treating the text of each
 * cell as one line for FixedWidthTextParser. The source column index is found once, when the
 * driver is built. Each row's text is taken either raw or formatted through the column's format.
 * LoadPreviewDataset returns only the new fields for the first rows, while LoadDataset parses
 * every row and passes the new fields to DatasetModule.InsertFields together with the existing
 * ones.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text
{
    public class FixedWidthTextSplitDriver
    {
        public const int MaxPreviewLines = 100;

        /// <summary>
        /// A null dataset is rejected. The source column is looked up by name here, so the name in
        /// the options must match a field of this dataset.
        /// </summary>
        public FixedWidthTextSplitDriver(FixedWidthTextSplitDriverOptions options, Dataset dataset, CancellationToken token)
        {
            if (dataset == null)
            {
                throw new ArgumentNullException("dataset");
            }
            Options = options;
            Dataset = dataset;
            SourceColumnIndex = dataset.GetFieldIndex(Options.SourceColumnName);
            CancellationToken = token;
        }

        public FixedWidthTextSplitDriverOptions Options { get; private set; }
        public Dataset Dataset { get; private set; }
        public int SourceColumnIndex { get; private set; }
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Shows at most 100 source cells, one per line, as the parser would see them, with tabs
        /// expanded and control characters shown as a box symbol.
        /// </summary>
        public string LoadPreview()
        {
            string cellText;
            int totalRowsToParse = (Dataset.Length > MaxPreviewLines ? MaxPreviewLines : Dataset.Length);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < totalRowsToParse; i++)
            {
                Cell sourceCell = Dataset.RefCell(SourceColumnIndex, i);
                // When a format is set, the cell is rendered with it, so the split works on the
                // formatted text instead of the stored content.
                cellText = (Options.SourceColumnFormat != ColumnFormat.NoFormat
                    ? ContractsUtil.GetCellText(sourceCell, Options.SourceColumnFormat)
                    : sourceCell.Content);

                cellText = FixedWidthTextParser.PreprocessLine(cellText, Options.TabSize, true);
                sb.AppendLine(cellText);
            }
            return sb.ToString();
        }

        public Dataset LoadPreviewDataset()
        {
            return new Dataset(LoadDataset(MaxPreviewLines));
        }

        /// <summary>
        /// Parses every row, then passes the new fields to DatasetModule.InsertFields with the
        /// source column position, the KeepOriginalColumn flag and the dataset's current fields.
        /// </summary>
        public Dataset LoadDataset()
        {
            var dataset = LoadDataset(0);
            return new Dataset(InsertDataset(dataset));
        }

        /// <summary>
        /// A maxRowsToParse of 0 parses every row. A positive value stops at that count or at the
        /// dataset's length, whichever is smaller, so 100 over 40 rows parses 40.
        /// </summary>
        private Field[] LoadDataset(int maxRowsToParse)
        {
            if (maxRowsToParse < 0)
            {
                throw new Morph.CSContracts.Exceptions.SystemFailureException($"The specified maximum number of rows to parse {maxRowsToParse} cannot be a negative number.");
            }

            CancellationToken.ThrowIfCancellationRequested();

            int i;

            // Column names come only from the options, because a cell has no header row. The
            // remainder column is named last, which matches the order ParseLine fills.
            var columnNames = Options.Columns.Select(a => a.Name).ToList();
            if (Options.PutRemainingSymbolsIntoColumn)
            {
                columnNames.Add(Options.RemainingSymbolsColumnName);
            }

            string cellText;
            var cultureInfo = Options.CultureInfo;
            var decimalSeparator = Options.DecimalSeparator;
            int totalRowsToParse = (maxRowsToParse > 0 && maxRowsToParse < Dataset.Length ? maxRowsToParse : Dataset.Length);
            var protoColumnFactory = (Options.TreatNumericAsText ? Common.ProtoDataset.BufferedProtoColumnsFactory.CreateWithDefaultProcessor() : Common.ProtoDataset.BufferedProtoColumnsFactory.CreateWithParseTextProcessor(cultureInfo, decimalSeparator));
            using (var protoColumnsFactory = protoColumnFactory)
            {
                var protoColumns = protoColumnsFactory.CreateProtoColumns(columnNames);
                for (i = 0; i < totalRowsToParse; i++)
                {
                    CancellationToken.ThrowIfCancellationRequested();
                    var sourceCell = Dataset.RefCell(SourceColumnIndex, i);
                    cellText = (Options.SourceColumnFormat != ColumnFormat.NoFormat
                        ? ContractsUtil.GetCellText(sourceCell, Options.SourceColumnFormat)
                        : sourceCell.Content);

                    // Each source row adds one entry to every new column, even when its text is
                    // null or blank, so the new columns line up with the source rows.
                    FixedWidthTextParser.ParseLine(
                        cellText,
                        protoColumns,
                        Options.Columns,
                        Options.PutRemainingSymbolsIntoColumn,
                        Options.TreatNumericAsText,
                        Options.CultureInfo,
                        Options.DecimalSeparator,
                        Options.TabSize);
                }
                return protoColumnsFactory.ToDataset(protoColumns, CancellationToken);
            }
        }

        private Field[] InsertDataset(Field[] importedFields)
        {
            return DatasetModule.InsertFields(importedFields, SourceColumnIndex,
                Options.KeepOriginalColumn,
                Dataset.Fields);
        }
    }
}
