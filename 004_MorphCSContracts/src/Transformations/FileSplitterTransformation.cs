namespace Morph.CSContracts.Transformations
{
    using System.Xml.Linq;
    using Morph.Converters;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.DataReaders;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Parameters;
    using System.IO;

    /// <summary>
    /// This type represents an action that splits a flat file into smaller files. There are two ways to do it:
    /// splitting by row count (equal size files) or by distinct values of one of the columns.
    /// </summary>    
    [MiniHelp("Split a delimited text file into smaller files based on row count, or column values.")]
    [HelpTopic("filesplitter")]
    [ActionCategory("Import", new string[] { "File" })]
    [DisplayName("Split delimited file")]
    public class FileSplitterTransformation : ActionBase
    {
        #region private fields

        private FileSplitterMode _fileSplitterMode;
        private TypifiedPath _fileName = new TypifiedPath();
        private TypifiedPath _outputFolderPath = new TypifiedPath(true);
        private TextEncoding _textEncoding = new TextEncoding();
        // Zero lines are skipped by default; validation allows zero or more with no upper limit.
        private TypifiedNumber _skipLines = new TypifiedNumber(0);
        // Each output file gets 10000 rows by default; validation allows 1 to 1,000,000,000.
        private TypifiedNumber _chunkSize = new TypifiedNumber(10000);
        private string _columnName = string.Empty;
        private TextSeparator _textSeparator = new TextSeparator();

        #endregion
        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSplitterTransformation"/> class.
        /// </summary>
        public FileSplitterTransformation() : base(0, 1)
        {
        }
        #endregion
        #region public properties

        /// <summary>
        /// Gets or sets the full path of the source file to be split.
        /// </summary>
        /// <value>The full path of the source file.</value>
        public TypifiedPath FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// Gets or sets the output folder path, where the resulting source files 
        /// should be created.
        /// </summary>
        /// <value>The output folder path.</value>
        public TypifiedPath OutputFolderPath
        {
            get { return _outputFolderPath; }
            set { _outputFolderPath = value; }
        }

        /// <summary>
        /// Gets or sets the source file text encoding.
        /// </summary>
        /// <value>The source file's text encoding.</value>
        public TextEncoding Encoding
        {
            get { return _textEncoding; }
            set { _textEncoding = value; }
        }

        /// <summary>
        /// Gets or sets the lines to skip from the original source file, at its beginning.
        /// </summary>
        /// <value>The lines to skip.</value>
        /// <remarks>
        /// This is a typified number because it can be parametrized.        
        /// </remarks>
        public TypifiedNumber SkipLines
        {
            get { return _skipLines; }
            set { _skipLines = value; }
        }

        /// <summary>
        /// Gets or sets the mode of splitting the source file.
        /// </summary>
        /// <value>The source file splitter mode.</value>
        public FileSplitterMode Mode
        {
            get { return _fileSplitterMode; }
            set { _fileSplitterMode = value; }
        }

        /// <summary>
        /// Gets or sets the number of rows per output file.
        /// </summary>
        /// <value>The size.</value>
        public TypifiedNumber ChunkSize
        {
            get { return _chunkSize; }
            set { _chunkSize = value; }
        }

        /// <summary>
        /// Gets or sets the name of the column whose distinct values will be used to 
        /// determine destination file names.
        /// </summary>
        /// <value>The name of the column.</value>
        public string ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }

        /// <summary>
        /// Gets or sets the text separation options.
        /// </summary>
        /// <value>The text separation options.</value>
        public TextSeparator Separator
        {
            get { return _textSeparator; }
            set { _textSeparator = value; }
        }
        #endregion
        /// <summary>
        /// Actual implementation of ValidateProperties method.
        /// </summary>
        /// <param name="proj">The parent project.</param>
        /// <param name="res">Errors are registered here.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            const int MIN_CHUNK_SIZE = 1;
            // One billion rows is the highest chunk size allowed.
            const int MAX_CHUNK_SIZE = 1000000000;
            FileName.ValidateProperties(res, SOURCE_FILE_NAME, true, proj.Parameters);
            OutputFolderPath.ValidateProperties(res, OUTPUT_FOLDER, true, proj.Parameters);
            SkipLines.ValidateProperties(res, SKIP_LINES, true, proj.Parameters, 0, null, false, NAT, null);
            if (Mode == FileSplitterMode.SplitByRowCount)
            {
                // Chunk size is validated only in row-count mode; in column mode the column name
                // and separator are checked instead.
                ChunkSize.ValidateProperties(res, SPLITTER_CHUNK_SIZE, false, proj.Parameters,
                    MIN_CHUNK_SIZE, MAX_CHUNK_SIZE, false);
            }
            else
            {
                ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, SPLITTER_COLUMN_NAME,
                    false);
                Separator.ValidateProperties(res);
            }
        }

        /// <summary>
        /// Gets a generic description for this object instance.
        /// </summary>
        /// <value></value>
        public override string Description
        {
            get
            {
                if (!ArePropertiesValid)
                {
                    return null;
                }
                return SPLITTER_FROM_FILE + FileName.ToString(true) + FRM_USING_SPLITTER_OPTIONS;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance causes side-effects.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance [causes side-effects]; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// A side-effect is a change in the application environment, external to the application,
        /// such as network activity, file modifications, database table updates, etc.
        /// An action that performs calculations locally in memory does not cause side-effects.
        /// </remarks>
        public override bool CausesSideEffects
        {
            // Always true, even when skipped, unlike the file command and file transfer actions,
            // which check IsSkipped.
            get { return true; }
        }

        /// <summary>
        /// Collects the parameter names used by this action.
        /// </summary>
        /// <remarks>Implementations should check for <c>Parametrizable</c> flag on controls.</remarks>
        public override void CollectParameterNames()
        {
            FileName.CollectParameterNames(RefParameterNames);
            OutputFolderPath.CollectParameterNames(RefParameterNames);
            SkipLines.CollectParameterNames(RefParameterNames);
            if (Mode == FileSplitterMode.SplitByRowCount)
            {
                ChunkSize.CollectParameterNames(RefParameterNames);
            }
        }

        /// <summary>
        /// Collect the column names this action reads from or generates.
        /// Implementations should check for <c>ColumnNameProvider</c> flag on controls.
        /// </summary>
        public override void CollectColumnNames()
        {
            if (Mode == FileSplitterMode.SplitByColumnValue)
            {
                CollectColumnNames(ColumnName);
            }
        }

        /// <summary>
        /// Actual implementation of target object reading.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void ReadOverride(XElement data)
        {
            FileName.Read(data.Element(SOURCE_FILE_NAME));
            OutputFolderPath.Read(data.Element(OUTPUT_FOLDER));
            // Skip lines are read from SKIP_INITIAL_LINES but validated under the SKIP_LINES name;
            // Save uses SKIP_INITIAL_LINES too, so loading and saving agree.
            SkipLines.Read(data.Element(SKIP_INITIAL_LINES));
            Encoding.Read(data.Element(TEXT_ENCODING));
            // Mode must be read before the branch below, which decides whether chunk size or
            // column data is in the XML. A missing attribute means row-count mode.
            Mode = XmlUtil.GetXAttributeEnumValue(data, SPLITTER_FILE_SPLITTER_MODE, FileSplitterMode.SplitByRowCount);
            if (Mode == FileSplitterMode.SplitByRowCount)
            {
                ChunkSize.Read(data.Element(SPLITTER_CHUNK_SIZE));
            }
            else
            {                
                // In column mode the chunk size keeps its current value, as only the column name
                // and separator are stored.
                ColumnName = XmlUtil.GetXAttributeValue(data, SPLITTER_COLUMN_NAME, true, false);
                Separator.Read(data.Element(SPLITTER_TEXT_SEPARATOR));
            }
        }

        /// <summary>
        /// Write this instance to an XML element.
        /// </summary>
        /// <param name="name">The name.</param>
        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            result.Add(new object[]
            {
                FileName.Save(SOURCE_FILE_NAME),
                OutputFolderPath.Save(OUTPUT_FOLDER),
                SkipLines.Save(SKIP_INITIAL_LINES),
                Encoding.Save(TEXT_ENCODING),
                new XAttribute(SPLITTER_FILE_SPLITTER_MODE, Mode)               
            });
            if (Mode == FileSplitterMode.SplitByRowCount)
            {
                result.Add(ChunkSize.Save(SPLITTER_CHUNK_SIZE));
            }
            else
            {
                // An empty column name is left out of the XML, so it reads back as missing and
                // validation reports it as required.
                XmlUtil.AddStringAttributeIfNotEmpty(result, SPLITTER_COLUMN_NAME, ColumnName, 
                    false);
                result.Add(Separator.Save(SPLITTER_TEXT_SEPARATOR));
            }
            return result;
        }

        /// <summary>
        /// Generate automatic documentation details for this action.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="appendices">The appendices.</param>
        /// <remarks>
        /// Any descendant that has properties that affect actual run-time behavior
        /// must override this method.
        /// </remarks>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            step.Description.AddText(SPLITTER_FROM_FILE);
            step.Description.AddFileName(FileName.ToString());
            step.Description.AddText(FRM_USING_SPLITTER_OPTIONS);
            string mode = string.Empty;
            string fileOptions = TEXT_ENCODING_XREF;
            // If Mode matches no case, the mode text stays empty and only the encoding and
            // skip-line options are documented.
            switch (Mode)
            {
                case FileSplitterMode.SplitByRowCount:
                    mode = string.Format(SPLITTER_FIXED_ROW_COUNT, ChunkSize.ToString());
                    break;
                case FileSplitterMode.SplitByColumnValue:
                    mode = string.Format(SPLITTER_USING_DISTINCT_VALUES,
                        ContractsUtil.ColumnName(ColumnName));
                    fileOptions = fileOptions + Separator.GenerateDocumentation() + XREF_COLUMN_OPTIONS;
                    break;
            }
            step.Description.AddText(mode);
            fileOptions = fileOptions + Encoding.GenerateDocumentation();
            // The skip-lines note is left out when the value is empty or zero; an empty Value is
            // checked first so a missing number is never read.
            if (string.IsNullOrEmpty(SkipLines.Value) == false
                && SkipLines.IntNumberValue > 0)
            {
                fileOptions = fileOptions + ASTERISK_SPLITTER_SKIP_LINES + SkipLines.ToQuantityString(INT_LINE);
            }
            fileOptions = fileOptions + END_WITH_DOT;
            step.Description.AddText(fileOptions);
            Paragraph output = step.AddParagraph(SPLITTER_OUTPUT_FOLDER);
            output.AddFileName(OutputFolderPath.ToString());
            output.AddText(END_WITH_DOT);
        }
    }
}
