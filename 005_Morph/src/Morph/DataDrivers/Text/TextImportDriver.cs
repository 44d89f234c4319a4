namespace Morph.DataDrivers.Text
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.CSContracts;
    using Morph.CSContracts.Entities;
    using Morph.CSContracts.Actions;
    using Morph.FSContracts;
    using Util = Morph.CSContracts.Util;

    /// <summary>
    /// Driver for importing a delimited text file into a Morph dataset.
    /// </summary>
    public class TextImportDriver
    {
        /// <summary>
        /// Might as well pick the value of Max Declared Text Length used by the SqlCe provider
        /// that we are using.
        /// </summary>
        public const int MaxValueLength = 32767;

        /// <summary>
        /// This is the maximum amount of data that we are going to read in search of the column header
        /// information.
        /// </summary>
        public const int MaxHeaderLineLength = 100000;

        /// <summary>
        /// This is the maximum amount of data to read when loading a text file for preview.
        /// </summary>
        public const int MaxPreviewLineLength = MaxValueLength;

        /// <summary>
        /// Maximum number of preview lines to load.
        /// </summary>
        public const int MaxPreviewLines = 1000;

        /// <summary>
        /// Path of the file to import from.
        /// </summary>
        private string filePath;

        /// <summary>
        /// The record separator.
        /// </summary>
        private TextSeparator textSeparator;

        /// <summary>
        /// If ColumnSeparator is Other, this holds the value of the separator.
        /// </summary>
        private string customTextSeparator;

        /// <summary>
        /// The decimal separator.
        /// </summary>
        private DecimalSeparator textDecimalSeparator;

        /// <summary>
        /// The encoding to use.
        /// </summary>
        private TextEncoding textEncoding;

        /// <summary>
        /// If TextEncoding is set to UsePage then this must be set to a valid code page.
        /// </summary>
        private int? codePage;

        /// <summary>
        /// The number of lines to skip at the beginning of the file.
        /// </summary>
        private int numberOfLinesToSkip;

        /// <summary>
        /// If specificed, the maximum number of rows to read from the file.
        /// </summary>
        private int maxLines;

        /// <summary>
        /// If true, we are loading all columns.
        /// </summary>
        private bool loadingAllColumns;

        /// <summary>
        /// If we are not loading all columns, holds the list of the columns to retain.
        /// </summary>
        private List<string> loadingColumns;

        /// <summary>
        /// If true, the parser will return the parsing errors in the separate field.
        /// </summary>
        private bool showParsingErrors;

        /// <summary>
        /// If true, we pretend that the columns in the file have no headers at all.
        /// </summary>
        private bool columnsDontHaveHeaders;

        /// <summary>
        /// Cancellation token.
        /// </summary>
        private CancellationToken cancellationToken;

        /// <summary>
        /// This array stores the actual information about source columns in the text file.  
        /// </summary>
        private ProtoColumn[] protoColumns;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextImportDriver"/> class.  This constructor
        /// is only intended for use in TryGetEncoding() scenario.  No other scenario will work.
        /// </summary>
        /// <param name="fileName">The path to the file.</param>
        public TextImportDriver(string fileName)
        {
            // Only FileName is set here; separator, encoding, skip count and cancellation token
            // keep their default values.
            this.FileName = fileName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextImportDriver" /> class.
        /// </summary>
        /// <param name="fileName">The path to the data file.</param>
        /// <param name="textSeparator">The text separator to use.</param>
        /// <param name="customTextSeparator">Optional value of the custom text separator.  Only used
        /// if textSeparator is Custom, or null otherwise.</param>
        /// <param name="decimalSeparator">The decimal separator to use.</param>
        /// <param name="textEncoding">The encoding to use.</param>
        /// <param name="codePage">If textEncoding is set to UsePage, then this parameter must have a valid
        /// code page.  Otherwise, it must be null.</param>
        /// <param name="skipLines">The number of lines to skip at the top of the file.</param>
        /// <param name="maxLines">If specified, signifies the maximum number of lines to read.</param>
        /// <param name="showParsingErrors">If true, the parser will return the parsing errors in the visible
        /// field.  If false, the problematic portions of the file will still be read, but parsing errors
        /// will not be shown in a separate column.</param>
        /// <param name="columnsDontHaveHeaders">If true, then the column names will be overridden.<br/>
        /// The column names will be of the form Column*{1,2,3...}*</param>
        /// <param name="loadAllColumns">If true, then we will load all columns.  If false, then
        /// the "columnNames" field hold the names of the columns that we are loading.</param>
        /// <param name="columnNames">The list of the columns to load, if the "loadAllColumns" option is false.</param>
        public TextImportDriver(
            string fileName,
            TextSeparator textSeparator,
            string customTextSeparator,
            DecimalSeparator decimalSeparator,
            TextEncoding textEncoding,
            int? codePage,
            int skipLines,
            int? maxLines,
            bool showParsingErrors = false,
            bool columnsDontHaveHeaders = false,
            bool loadAllColumns = true,
            List<string> columnNames = null)
            : this(fileName)
        {
            this.TextSeparator = textSeparator;
            this.CustomTextSeparator = customTextSeparator;
            this.DecimalSeparator = decimalSeparator;
            this.TextEncoding = textEncoding;
            this.CodePage = codePage;
            this.SkipLines = skipLines;
            // A null maxLines is stored as 0, which the loader treats as no row limit.
            this.MaxLines = maxLines.HasValue ? maxLines.Value : 0;
            this.ShowParsingErrors = showParsingErrors;
            this.ColumnsDontHaveHeaders = columnsDontHaveHeaders;
            this.LoadAllColumns = loadAllColumns;
            this.ColumnNames = columnNames;

            // The default token never signals, so loads run to completion unless a token is
            // assigned afterwards.
            this.CancellationToken = CancellationToken.None;
        }

        /// <summary>
        /// Gets or sets the path of the file to import from.
        /// </summary>
        /// <value>
        /// The path of the file to import from.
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
        /// Gets or sets the decimal separator to use.
        /// </summary>
        public DecimalSeparator DecimalSeparator
        {
            get { return this.textDecimalSeparator; }
            set { this.textDecimalSeparator = value; }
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
        /// Gets or sets the number of lines to skip.
        /// </summary>
        public int SkipLines
        {
            get { return this.numberOfLinesToSkip; }
            set { this.numberOfLinesToSkip = value; }
        }

        /// <summary>
        /// Gets or sets the maximum number of lines to read.
        /// </summary>
        public int MaxLines
        {
            get { return this.maxLines; }
            set { this.maxLines = value; }
        }

        /// <summary>
        /// Gets or sets if true, the parser will return the parsing errors in the separate field.
        /// </summary>
        public bool ShowParsingErrors
        {
            get { return this.showParsingErrors; }
            set { this.showParsingErrors = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether if true, then the column names will be overridden.<br/>
        /// The column names will be of the form Column*{1,2,3...}*.
        /// </summary>
        public bool ColumnsDontHaveHeaders
        {
            get { return this.columnsDontHaveHeaders; }
            set { this.columnsDontHaveHeaders = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether. If true, then we will load all columns.  If false, then
        /// the "columnNames" field hold the names of the columns that we are loading.
        /// </summary>
        public bool LoadAllColumns        
        {
            get { return this.loadingAllColumns; }
            set { this.loadingAllColumns = value; }
        }

        /// <summary>
        /// Gets or sets the list of the columns to load, if the "loadAllColumns" option is false.
        /// </summary>
        public List<string> ColumnNames       
        {
            get { return this.loadingColumns; }
            set { this.loadingColumns = value; }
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
        /// Tries the get encoding from the text file.
        /// </summary>
        /// <returns>TextEncoding.</returns>
        public TextEncoding TryGetEncoding()
        {
            DataDriversUtil.CheckFile(this.FileName, true);

            Encoding e = TextUtil.DetectEncoding(this.FileName);
            // Comparisons are by reference against the static Encoding instances, so this depends
            // on DetectEncoding returning those same instances.
            if (e == Encoding.BigEndianUnicode)
            {
                return TextEncoding.BigEndianUnicode;
            }

            if (e == Encoding.Unicode)
            {
                return TextEncoding.Unicode;
            }

            if (e == Encoding.UTF32)
            {
                return TextEncoding.Utf32;
            }

            if (e == Encoding.UTF8)
            {
                return TextEncoding.Utf8;
            }

            if (e == Encoding.UTF7)
            {
                return TextEncoding.Utf7;
            }
            
            // Any encoding not matched above is reported as UsePage; the caller must then supply a
            // code page.
            return TextEncoding.UsePage;
        }

        /// <summary>
        /// Gets the proposed names of the columns from the text file. 
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        /// 
        /// <exception cref="System.Exception">
        /// Could not read header line from this file.
        ///   
        /// or
        ///         Something is wrong with the column separator choice.
        /// </exception>
        public List<string> GetColumnNames()
        {
            DataDriversUtil.CheckFile(this.FileName, true);

            // An empty or missing header line returns null rather than an empty list; LoadDataset
            // treats both alike and returns an empty dataset.
            string headerLine = GetHeaderLine();
            if (string.IsNullOrEmpty(headerLine))
            {
                return null;
            }

            int colCount;
            // Only the separator is passed; the decimal separator is irrelevant when just
            // splitting header names.
            var tlp = new TextLineParser(
                TextUtil.TextSeparatorToChars(this.TextSeparator, this.CustomTextSeparator));
            tlp.ParseLine(headerLine);

            List<string> columnNames = new List<string>();
            // Numbering of blank names is separate from the column position, so headers a,,b,,c
            // give a, Column1, b, Column2, c.
            int unnamedColumnsSoFar = 1;
            for (colCount = 0; colCount <= tlp.Values.Count - 1; colCount++)
            {
                // If the user wants the column names to be overridden...
                if (this.ColumnsDontHaveHeaders)
                {
                    // With headers overridden, names follow position, so three values give
                    // Column1, Column2, Column3 whatever the first line holds.
                    columnNames.Add("Column" + (colCount + 1).ToString());
                }

                // If there is an actual column name...
                else if (!string.IsNullOrWhiteSpace(tlp.Values[colCount]))
                {
                    columnNames.Add(tlp.Values[colCount]);
                }

                // If the column name is empty...
                else
                {
                    columnNames.Add("Column" + unnamedColumnsSoFar.ToString());
                    unnamedColumnsSoFar++;
                }
            }

            // Names pass through SanitizeNames before use, so the list returned can differ from
            // the raw text of the header line.
            return MorphUtil.SanitizeNames(columnNames);
        }

        /// <summary>
        /// Parses and returns the first line of the data file.
        /// </summary>
        /// 
        /// <returns>The first line of the data file.
        /// or null if the file is empty.</returns>
        /// 
        /// <exception cref="System.Exception">
        /// Could not read the first line.
        /// </exception>
        private string GetHeaderLine()
        {
            int lineNo = 0;
            StreamReader sr;
            string headerLine = null;

            Encoding e = TextUtil.TextEncodingToEncoding(this.TextEncoding, this.CodePage);

            string buffer = this.ReadLeadingPortion(e);
            // Only a leading portion of the file is examined; if it holds no line break the whole
            // portion is treated as one line.
            if (buffer.Contains(TextUtil.UnixNewLineChar) || buffer.Contains(TextUtil.MacNewLineChar))
            {
                using (FileStream fs = System.IO.File.OpenRead(this.FileName))
                {
                    using (sr = new StreamReader(fs, e))
                    {
                        do
                        {
                            string line = sr.ReadLine();
                            // Counts lines from zero, so with SkipLines 2 the third line becomes
                            // the header; if the file has fewer lines the result stays null.
                            if (lineNo++ == this.SkipLines)
                            {
                                headerLine = line;
                                break;
                            }
                        }
                        while (!sr.EndOfStream);
                    }
                }
            }
            else
            {
                // With no line break found, the buffer is the only line, so any nonzero skip count
                // leaves no header.
                if (this.SkipLines == 0)
                {
                    headerLine = buffer;
                }
            }

            return headerLine;
        }

        /// <summary>
        /// Reads the file's first 32K bytes or so, decoding it into a string.
        /// </summary>
        /// <param name="e">The encoding to use when decoding the data.</param>
        /// <returns>The decoded string value.</returns>
        private string ReadLeadingPortion(Encoding e)
        {
            using (FileStream fs = File.OpenRead(this.FileName))
            {
                using (BinaryReader binReader = new BinaryReader(fs))
                {
                    // The buffer is sized to MaxHeaderLineLength, but the read below fills at most
                    // MaxValueLength bytes of it.
                    byte[] buffer = new byte[TextImportDriver.MaxHeaderLineLength];
                    // A single Read may return fewer bytes than requested; the count returned
                    // bounds the decode below.
                    int count = binReader.Read(buffer, 0, TextImportDriver.MaxValueLength);

                    // Decode the bytes in to a string using the encoding
                    return e.GetString(buffer, 0, count);
                }
            }
        }

        /// <summary>
        /// Calculates the column indices for extraction, based on either available columns, or 
        /// only the ones subselected by the user.
        /// </summary>
        /// <param name="headers">The list of available headers.</param>
        /// <returns>Array of column indices for extraction.</returns>
        private int[] CalculateExtractionIndices(List<string> headers)
        {
            int i;
            // Starts empty, so with LoadAllColumns false and no names requested the caller sees no
            // columns to extract.
            int[] colIndices = new int[0];

            // If we are loading all columns, then simply calculate all column indices.
            if (this.LoadAllColumns)
            {
                colIndices = new int[headers.Count];

                for (i = 0; i <= headers.Count - 1; i++)
                {
                    colIndices[i] = i;
                }
            }
            else
            {
                // Otherwise, get the list of the subvalues that the user requested, if there are any.
                if (!Util.IsListNullOrEmpty(this.ColumnNames))
                {
                    List<int> indices = new List<int>();
                    int ordinal;

                    foreach (var value in this.ColumnNames)
                    {
                        // Names not found among the headers are dropped silently, and duplicates
                        // in the request produce duplicate indices in request order.
                        ordinal = headers.IndexOf(value);
                        if (ordinal >= 0)
                        {
                            indices.Add(ordinal);
                        }
                    }

                    colIndices = indices.ToArray();
                }
            }

            return colIndices;
        }

        /// <summary>
        /// Loads the preview of the text file.
        /// </summary>
        /// <returns>The actual preview of the file.</returns>
        public string LoadPreview()
        {
            Encoding e = TextUtil.TextEncodingToEncoding(this.TextEncoding, this.CodePage);
            string peekValue = this.ReadLeadingPortion(e);
            // Only a Unix line feed is tested here, unlike the header search which also accepts
            // the Mac carriage return.
            if (!peekValue.Contains(TextUtil.UnixNewLineChar))
            {
                // A file with no line feed in its leading portion is previewed as that portion cut
                // to MaxPreviewLineLength.
                return ContractsUtil.EnsureValueLength(peekValue, TextImportDriver.MaxPreviewLineLength);
            }

            StringBuilder sb = new StringBuilder();

            // At most MaxPreviewLines lines are read, so large files are never fully loaded for a
            // preview.
            foreach (var line in File.ReadLines(this.FileName, e).Take(MaxPreviewLines))
            {
                sb.AppendLine(line);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Loads a preview of the text file into a Morph dataset.
        /// </summary>
        /// <returns>The actual preview of the file.</returns>
        public Dataset LoadPreviewDataset()
        {
            // The MaxLines is 0 if not set by the user.
            int requestedPreviewLines = this.MaxLines > 0 && this.MaxLines < MaxPreviewLines
                ? this.MaxLines : MaxPreviewLines;

            // Call the generic LoadDataset method with the number of lines to load for preview,
            // which is the smaller value of MaxLines if set or MaxPreviewLines if not.
            return this.LoadDataset(requestedPreviewLines);
        }

        /// <summary>
        /// Loads the data from the text file into a Morph dataset.
        /// </summary>
        /// <returns>The fully loaded Morph dataset.</returns>
        public Dataset LoadDataset()
        {
            return this.LoadDataset(this.MaxLines);
        }

        /// <summary>
        /// Loads the data from the text file into a Morph dataset.
        /// </summary>
        /// <param name="maxLinesToLoad">The maximum number of lines to load.</param>
        /// <returns>The fully loaded Morph dataset.</returns>
        /// 
        /// <exception cref="System.Exception">
        /// Requested maximum of lines to preview was not positive (was {0}).
        /// </exception>
        /// 
        /// <exception cref="System.OperationCanceledException">
        /// Load operation was cancelled by user.</exception>
        private Dataset LoadDataset(int maxLinesToLoad)
        {
            // Zero is accepted and means no limit; only negative values are rejected.
            if (maxLinesToLoad < 0)
            {
                throw new Exception(string.Format("Maximum Lines Loaded value (i.e. the number of lines to preview) must be a positive number - was {0}", maxLinesToLoad));
            }

            Dataset dataset = new Dataset();

            // Header parsing reopens and rereads the file independently of the stream used for
            // rows below.
            List<string> headers = this.GetColumnNames();

            if (!this.LoadAllColumns)
            {
                // When selecting columns, missing names are checked against the headers before any
                // rows are read.
                DataDriversUtil.CheckMissingColumns(this.ColumnNames, headers);
            }

            if (!Util.IsListNullOrEmpty(headers))
            {
                var extractIndices = this.CalculateExtractionIndices(headers);

                if (!Util.IsListNullOrEmpty(extractIndices))
                {
                    int i;
                    int rowsLoaded;
                    bool done;
                    TextLineParser lineParser = new TextLineParser(
                        TextUtil.TextSeparatorToChars(this.TextSeparator, this.CustomTextSeparator),
                        TextUtil.DecimalSeparatorToChar(this.DecimalSeparator));
                    int colCount = extractIndices.Length;

                    List<ProtoColumn> columns = new List<ProtoColumn>();

                    // Set up proto columns
                    for (i = 0; i < extractIndices.Length; i++)
                    {
                        // ProtoColumns follow extractIndices order, so columns appear in the order
                        // requested rather than file order.
                        columns.Add(new ProtoColumn(headers[extractIndices[i]]));
                    }

                    // If we are to show parsing errors in the separate column, create it also.
                    if (this.ShowParsingErrors)
                    {
                        // The error column is always last, which ProcessLine relies on by writing
                        // errors at index extractColCount - 1.
                        columns.Add(new ProtoColumn("MorphText.ParsingErrors"));
                        colCount++;
                    }

                    this.protoColumns = columns.ToArray();

                    // This row counter is to help us honor the MaxLines limit, if any.
                    rowsLoaded = 0;
                    using (FileStream fs = File.OpenRead(this.FileName))
                    {
                        using (StreamReader sr = new StreamReader(fs, TextUtil.TextEncodingToEncoding(this.TextEncoding, this.CodePage)))
                        {
                            // Skip the lines that we are told to, including the headers
                            // unless they are stated to not exist.
                            SkipFileLines(sr, this.SkipLines + (this.ColumnsDontHaveHeaders ? 0 : 1));

                            // We divide this operation in chunks of lines.

                            done = false;
                            while (!sr.EndOfStream && !done)
                            {
                                // Cancellation is checked once per chunk, so up to one chunk of
                                // lines is processed after a request arrives.
                                if (this.CancellationToken.IsCancellationRequested)
                                {
                                    throw new OperationCanceledException();
                                }

                                var lines = this.ReadFileLines(sr, 10000);

                                // We are going to process the lines we have read one by one.
                                foreach (string line in lines)
                                {
                                    // Parse the line into its component parts.
                                    this.ProcessLine(line, lineParser, headers.Count, colCount, extractIndices);

                                    // A limit of 0 means unlimited; with a limit of 5, the fifth
                                    // processed line sets done and ends both loops.
                                    if (maxLinesToLoad > 0)
                                    {
                                        // If we are past the limit that the user wants, we are done...
                                        if (++rowsLoaded >= maxLinesToLoad)
                                        {
                                            done = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Construct the field array.
                    var fields = new Field[this.protoColumns.Length];

                    // Each index writes only its own slot of fields, so the parallel iterations
                    // share no mutable state.
                    Parallel.For(0, this.protoColumns.Length, (index) => {
                            fields[index] = new Field(this.protoColumns[index].HeaderName, this.protoColumns[index].Cells);
                        });

                    dataset.Fields = fields;
                }
            }

            return dataset;
        }

        /// <summary>
        /// Skips the specified number of lines in the file.
        /// </summary>
        /// <param name="sr">StreamReader of the file from which we are reading.</param>
        /// <param name="count">Number of lines to skip.</param>
        public static void SkipFileLines(StreamReader sr, int count)
        {
            // Returns immediately for zero so no line is consumed; a negative count still reads
            // one line.
            if (count == 0)
            {
                return;
            }

            int linesCounter = 0;
            do
            {
                sr.ReadLine();
                // Stops early when the file runs out, so a skip count larger than the file leaves
                // the reader at its end.
                if (sr.EndOfStream)
                {
                    break;
                }
            }
            while (++linesCounter < count);
        }

        /// <summary>
        /// Reads the requested lines from the file, to allow for the subsequent processing,
        /// and returns the lines read.
        /// </summary>
        /// <param name="sr">StreamReader of the file from which we are reading.</param>
        /// <param name="requestedLineCount">Number of lines requested</param>
        /// <returns>The actual lines read from the file.</returns>
        private List<string> ReadFileLines(StreamReader sr, int requestedLineCount)
        {
            List<string> lines = new List<string>();
            // The post-increment test lets the loop add requestedLineCount plus one lines when the
            // file is long enough.
            int linesCounter = 0;
            do
            {
                // ReadLine returns null at end of stream; ProcessLine treats a null line as empty.
                lines.Add(sr.ReadLine());

                if (sr.EndOfStream)
                {
                    break;
                }
            }
            while (linesCounter++ < requestedLineCount);

            return lines;
        }
                        
        /// <summary>
        /// Processes the specified line and adds its cells to the proto columns.
        /// </summary>
        /// <param name="line">The actual text of the line.</param>
        /// <param name="lineParser">An instance of line parser.</param>
        /// <param name="size1">Number of columns in the file.</param>
        /// <param name="extractColCount">Number of columns to extract.</param>
        /// <param name="extractIndices">Indices of columns to extract.</param>
        private void ProcessLine(
            string line,
            TextLineParser lineParser,
            int size1,
            int extractColCount,
            int[] extractIndices)
        {
            // The error column index is the last proto column only when ShowParsingErrors added
            // it.
            int extractedStartIndex = extractColCount - 1;
            if (!string.IsNullOrWhiteSpace(line))
            {
                // Parse the line into its values
                lineParser.ParseLine(line);

                // If we need to show the parsing erros, do that.
                if (this.ShowParsingErrors)
                {
                    Cell c;
                    // A truncation or parser error takes precedence over a value-count mismatch
                    // for the same line.
                    if (!string.IsNullOrEmpty(lineParser.ErrorMessage))
                    {
                        c = Cell.NewError(lineParser.ErrorMessage);
                    }
                    else if (lineParser.Values.Count < size1)
                    {
                        c = Cell.NewError(string.Format("Parsing error - only {0} of {1} values parsed.", lineParser.Values.Count, size1));
                    }
                    else if (lineParser.Values.Count > size1)
                    {
                        c = Cell.NewError(string.Format("Parsing error - more values {0} than expected {1}.", lineParser.Values.Count, size1));
                    }
                    else
                    {
                        c = Cell.Nothing;
                    }

                    this.protoColumns[extractedStartIndex].Add(c);
                }

                // We are going to pick out the cols that we want by doing a lookup into the "extractIndices" array,
                // which holds the actual indices of the columns from the text file that we want to import.
                for (int i = 0; i <= extractIndices.Length - 1; i++)
                {
                    // Lines with fewer values than a requested index get an empty cell, so every
                    // column grows by one cell per line.
                    if (extractIndices[i] > lineParser.Values.Count - 1)
                    {
                        this.protoColumns[i].Add(Cell.Nothing);
                    }
                    else
                    {
                        this.protoColumns[i].Add(Cell.ParseNew(lineParser.Values[extractIndices[i]], lineParser.Culture, lineParser.DecimalSeparator));
                    }
                }
                
                return;
            }
            
            // Blank lines still add one empty cell to every extracted column, keeping all columns
            // the same length.
            for (int i = 0; i <= extractIndices.Length - 1; i++)
            {
                this.protoColumns[i].Add(Cell.Nothing);
            }

            if (this.ShowParsingErrors)
            {
                this.protoColumns[extractedStartIndex].Add(Cell.NewError("Empty cell found"));
            }
        }
    }
}
