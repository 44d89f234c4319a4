namespace Morph.DataDrivers.Text
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Morph.CSContracts;
    using Morph.CSContracts.Entities;
    using Morph.CSContracts.Actions;
    using Morph.FSContracts;
    using Util = Morph.CSContracts.Util;

    /// <summary>
    /// Driver for exporting a dataset to a delimited text file.
    /// </summary>
    public class TextExportDriver
    {
        /// <summary>
        /// Path of the file to export to.
        /// </summary>
        private string filePath;

        /// <summary>
        /// The text separator to use.
        /// </summary>
        private TextSeparator textSeparator;

        /// <summary>
        /// If ColumnSeparator is Other, this holds the value of the separator.
        /// </summary>
        private string customTextSeparator;

        /// <summary>
        /// The encoding to use.
        /// </summary>
        private TextEncoding textEncoding;

        /// <summary>
        /// If TextEncoding is set to UsePage then this must be set to a valid code page.
        /// </summary>
        private int? codePage;

        /// <summary>
        /// Specifies how to wrap the text in the output.
        /// </summary>
        private WrapTextMode wrapTextMode;

        /// <summary>
        /// If true, we will not write the column headers.
        /// </summary>
        private bool dontWriteFieldHeaders;

        /// <summary>
        /// If true, preserve the column formatting when writing out the files.
        /// </summary>
        private bool preserveFormatting;

        /// <summary>
        /// The formats of the columns, if there are any.  Might be null.
        /// </summary>
        private Dictionary<string, ColumnFormat> columnFormats;

        /// <summary>
        /// The dataset to be exported.
        /// </summary>
        private Dataset dataset;

        /// <summary>
        /// Cancellation token.
        /// </summary>
        private CancellationToken cancellationToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextExportDriver"/> class.
        /// </summary>
        /// <param name="fileName">The path to the data file.</param>
        /// <param name="dataset">The Dataset to use when writing the data.</param>
        public TextExportDriver(string fileName, Dataset dataset)
        {
            // The two-argument constructor leaves separator, encoding and wrap mode at their enum
            // defaults; callers using it must set those properties before Export.
            this.FileName = fileName;
            this.Dataset = dataset;
            // CancellationToken.None never signals, so exports built without a token run to
            // completion unless the property is replaced.
            this.CancellationToken = CancellationToken.None;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextExportDriver"/> class.
        /// </summary>
        /// <param name="fileName">The path to the data file.</param>
        /// <param name="dataset">The Dataset to use when writing the data.</param>
        /// <param name="textSeparator">The text separator to use.</param>
        /// <param name="customTextSeparator">Optional value of the custom text separator.  Only used
        /// if textSeparator is Custom, or null otherwise.</param>
        /// <param name="textEncoding">The encoding to use.</param>
        /// <param name="codePage">If textEncoding is set to UsePage, then this parameter must have a valid
        /// code page.  Otherwise, it must be null.</param>
        /// <param name="wrapTextMode">Specifies how to wrap the text in the output.</param>
        /// <param name="dontWriteColumnHeaders">If true, we do not write the column headers.</param>
        /// <param name="preserveFormatting">If true, preserve the column formatting when writing out the files.</param>
        /// <param name="columnFormats">Formats of the columns.</param>
        public TextExportDriver(
            string fileName,
            Dataset dataset,
            TextSeparator textSeparator,
            string customTextSeparator,
            TextEncoding textEncoding,
            int? codePage,
            WrapTextMode wrapTextMode,
            bool dontWriteColumnHeaders,
            bool preserveFormatting,
            Dictionary<string,ColumnFormat> columnFormats)
            : this(fileName, dataset)
        {
            // Property setters perform no validation; a mismatched separator or code page surfaces
            // only when Export resolves them.
            this.TextSeparator = textSeparator;
            this.CustomTextSeparator = customTextSeparator;
            this.TextEncoding = textEncoding;
            this.CodePage = codePage;
            this.WrapTextMode = wrapTextMode;
            this.DontWriteColumnHeaders = dontWriteColumnHeaders;
            this.PreserveFormatting = preserveFormatting;
            this.ColumnFormats = columnFormats;
        }

        /// <summary>
        /// Gets or sets the path of the file to export to.
        /// </summary>
        /// <value>
        /// The path of the file to export to.
        /// </value>
        public string FileName
        {
            get { return this.filePath; }
            set { this.filePath = value; }
        }

        /// <summary>
        /// Gets or sets the text separator to use.
        /// </summary>
        public TextSeparator TextSeparator
        {
            get { return this.textSeparator; }
            set { this.textSeparator = value; }
        }

        /// <summary>
        /// Gets or sets optional value of the custom text separator.  Only used
        /// if textSeparator is Custom, or null otherwise.
        /// </summary>
        public string CustomTextSeparator
        {
            get { return this.customTextSeparator; }
            set { this.customTextSeparator = value; }
        }

        /// <summary>
        /// Gets or sets the encoding to use.
        /// </summary>
        public TextEncoding TextEncoding
        {
            get { return this.textEncoding; }
            set { this.textEncoding = value; }
        }

        /// <summary>
        /// Gets or sets if textEncoding is set to UsePage, then this parameter must have a valid
        /// code page.  Otherwise, it must be null.
        /// </summary>
        public int? CodePage
        {
            get { return this.codePage; }
            set { this.codePage = value; }
        }

        /// <summary>
        /// Gets or sets specifies how to wrap the text in the output.
        /// </summary>
        public WrapTextMode WrapTextMode
        {
            get { return this.wrapTextMode; }
            set { this.wrapTextMode = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether If true, we do not write the column headers.
        /// </summary>
        public bool DontWriteColumnHeaders
        {
            get { return this.dontWriteFieldHeaders; }
            set { this.dontWriteFieldHeaders = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether If true, preserve the column formatting when writing out the files.
        /// </summary>
        public bool PreserveFormatting
        {
            get { return this.preserveFormatting; }
            set { this.preserveFormatting = value; }
        }

        /// <summary>
        /// Gets or sets the formats of the columns, if there are any.  Might be null.
        /// </summary>
        public Dictionary<string,ColumnFormat> ColumnFormats            
        {
            get { return this.columnFormats; }
            set { this.columnFormats = value; }
        }

        /// <summary>
        /// Gets or sets hold reference to Morph dataset we are working on.
        /// </summary>
        public Dataset Dataset
        {
            get { return this.dataset; }
            set { this.dataset = value; }
        }

        /// <summary>
        /// Gets or sets hold reference to object for checking for
        /// request to cancel operations at regular intervals.
        /// </summary>
        public CancellationToken CancellationToken
        {
            get { return this.cancellationToken; }
            set { this.cancellationToken = value; }
        }

        /// <summary>
        /// Exports the current Morph dataset to a delimited text file.
        /// </summary>
        /// 
        /// <exception cref="System.Exception">
        /// File name is nothing.
        ///   
        /// or
        ///         Something is wrong with the column separator choice.
        /// </exception>
        public void Export()
        {
            // Validation runs before any file is touched, so a blank path or bad separator leaves
            // the target and temp file untouched.
            if (String.IsNullOrWhiteSpace(this.FileName))
            {
                throw new Exception("File name is not specified");
            }

            // A null result means the separator choice cannot be turned into text, for example
            // Custom with no custom value; this is reported before writing.
            string separator = TextUtil.TextSeparatorToString(this.TextSeparator, this.CustomTextSeparator);
            if (separator == null)
            {
                throw new Exception("Invalid Text Separator");
            }

            // Checked before the temp file is created so a cancelled request costs no disk work.
            this.CancellationToken.ThrowIfCancellationRequested();

            // Output goes to a temp file first and only replaces the target after a complete
            // write, so a failure or cancellation never leaves a half-written target.
            string tempFileName = DataDriversUtil.GetTempFileName(this.FileName);
            // Clears any temp file left behind by an earlier interrupted export, since the writer
            // below would otherwise overwrite it with append set to false anyway but replacement
            // logic may depend on a fresh file.
            DataDriversUtil.DeleteTempFileIfExists(tempFileName);

            try
            {
                // The writer must be disposed, flushing and closing the temp file, before the
                // replace step below can move it.
                using (StreamWriter sw = new StreamWriter(tempFileName, false, TextUtil.TextEncodingToEncoding(this.TextEncoding, this.CodePage)))
                {
                    WriteDatasetToFile(sw, separator);
                }

                // A cancellation arriving during the final flush still prevents the target from
                // being replaced.
                this.CancellationToken.ThrowIfCancellationRequested();

                // Runs only when writing and the cancellation check both succeed; any exception
                // skips it and the target keeps its previous content.
                DataDriversUtil.ReplaceTargetFileWithTempFile(this.FileName, tempFileName);
            }
            finally
            {
                // Always runs, so the temp file is removed both after a successful replace and
                // after a failure or cancellation.
                DataDriversUtil.DeleteTempFileIfExists(tempFileName, true);
            }
        }

        /// <summary>
        /// Writes the contents of the dataset to file.
        /// </summary>
        /// <param name="sw">The handle to the file to write to.</param>
        /// <param name="separator">The value of the separator value to use.</param>
        /// <exception cref="System.OperationCanceledException">
        /// Export operation was cancelled by user.</exception>
        private void WriteDatasetToFile(StreamWriter sw, string separator)
        {
            this.CancellationToken.ThrowIfCancellationRequested();

            // Length is the row count and Width the column count; the row loop below relies on
            // every column having at least rowCount cells.
            int rowCount = this.Dataset.Length;
            int colCount = this.Dataset.Width;
            string[] headers = this.Dataset.FieldNames.ToArray();

            // With PreserveFormatting on, ColumnFormats must be non-null and hold an entry for
            // every field name, otherwise the dictionary lookup throws before anything is written.
            ColumnFormat[] formats =
                this.PreserveFormatting ? headers
                .Select(h => this.ColumnFormats[h])
                .ToArray() : null;

            // In AlwaysWrap mode every header and cell is quoted; otherwise quoting is decided per
            // value.
            bool wrapAlways = this.WrapTextMode == WrapTextMode.AlwaysWrap;

            StringBuilder sb = new StringBuilder();

            // Write out the column headers if specified
            if (!this.DontWriteColumnHeaders)
            {
                // Note we only end the header line if there is one or more rows in the dataset.
                for (int i = 0; i < colCount; i++)
                {
                    // Separators go between values only, so a row of three columns yields a,b,c
                    // with no trailing separator.
                    if (i > 0)
                    {
                        sb.Append(separator);
                    }

                    AppendCellValue(sb, headers[i], separator, wrapAlways);
                }

                // No line break follows the header when there are no rows, so a header-only file
                // has no trailing newline.
                if (rowCount > 0)
                {
                    sb.Append("\r\n");
                }

                // Each line is flushed to the writer and the builder reused, keeping memory
                // bounded to one line regardless of dataset size.
                sw.Write(sb.ToString());
                sb.Clear();
            }

            // Headers are already in the temp file at this point; cancelling here still discards
            // them because Export never replaces the target.
            this.CancellationToken.ThrowIfCancellationRequested();

            // Write out the main portion of the file.
            for (int row = 0; row < rowCount; row++)
            {
                for (int col = 0; col < colCount; col++)
                {
                    // Checked per cell rather than per row so very wide rows can still be
                    // cancelled promptly.
                    this.CancellationToken.ThrowIfCancellationRequested();

                    if (col > 0)
                    {
                        sb.Append(separator);
                    }

                    Cell c = this.Dataset.RefCell(col, row);

                    // A default ColumnFormat means the column has no format, so its raw content is
                    // written unchanged.
                    string value = formats != null && formats[col] != default(ColumnFormat)
                        ? ContractsUtil.GetCellText(c, formats[col]) : c.Content;

                    // Text cells that look numeric are quoted so that a reader can keep them as
                    // text, for example a code such as 00123.
                    bool wrapThisCell = c.IsText && Util.IsTextNumeric(value);
                    bool wrapFlag = wrapAlways || wrapThisCell;
                    AppendCellValue(sb, value, separator, wrapFlag);
                }

                // Line breaks go between rows only; the last row ends without a trailing newline,
                // matching the header rule above.
                if (row < rowCount - 1)
                {
                    sb.Append("\r\n");
                }

                sw.Write(sb.ToString());
                sb.Clear();
            }
        }

        /// <summary>
        /// Appends the cell value.
        /// </summary>
        /// <param name="sb">String builder on which to append a cell value.</param>
        /// <param name="value">The actual value, which might require quoting or escaping.</param>
        /// <param name="separator">The separator value to use.</param>
        /// <param name="wrap">Specifies whether'wrap' mode is enabled, in which case values should
        /// always be wrapped in quotes.</param>
        private static void AppendCellValue(StringBuilder sb, string value, string separator, bool wrap)
        {
            // If we are not lready wrapping it, check to see whether we need to, because
            // the value contains the separator, a newline character or a quote.
            if (!wrap)
            {
                // A null or empty separator is never searched for, since Contains would treat an
                // empty string as always present and quote everything.
                wrap = (!string.IsNullOrEmpty(separator) && value.Contains(separator)) ||
                     value.Contains("\r") || value.Contains("\n") ||
                     value.Contains("\"");
            }

            if (wrap)
            {
                // Opening quote precedes the escaped value; embedded quotes are doubled, so ab"c
                // is written as "ab""c".
                sb.Append('\"');

                // Check for the innner quotes, and if we find any, append two sets of inner quotes ("abc""xyz")
                value = value.Replace("\"", "\"\"");
            }

            sb.Append(value);

            if (wrap)
            {
                sb.Append('\"');
            }
        }
    }
}
