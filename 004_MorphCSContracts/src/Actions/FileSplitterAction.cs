/*
 * Defines an action that splits a delimited text file into smaller files, either by a row count
 * per chunk or by the values of one column. The typed settings hold the configuration, and
 * validation, column and parameter collection, XML read/save and documentation all branch on Mode,
 * so only the settings that the active mode uses are checked, persisted and described. The
 * separator is guarded by one condition everywhere: it applies when splitting by column value, or
 * when quoting is not ignored. The action reports side effects and declares its input file as a
 * path dependency.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// These attributes file the action under the Import/File category and associate it with text
    /// and CSV file systems.
    /// </summary>
    [DisplayName("Split delimited file")]
    [HelpTopic("filesplitter")]
    [MiniHelp("Split a delimited text file into smaller files based on row count, or column values.")]
    [ActionCategory("Import", "File")]
    [ActionCapability(ActionCapability.SplitBigFileIntoSmallerFiles)]
    [SystemAttribute(KnownSystem.TextFile)]
    [SystemAttribute(KnownSystem.CsvFile)]
    public class FileSplitterAction : ActionBase, IActionWithPathDependencies
    {
        private TypifiedPath _fileName = new TypifiedPath();
        private TypifiedPath _outputFolderPath = new TypifiedPath(true);
        private TextEncoding _encoding = new TextEncoding();
        private TextSeparator _separator = new TextSeparator();

        private bool _ignoreQuoting = false;
        /// <summary>
        /// Starts at 0, so no lines are skipped unless configured.
        /// </summary>
        private TypifiedNumber _skipLines = new TypifiedNumber(0);
        /// <summary>
        /// Not initialised here, so it holds the enum's default until set; ReadOverride falls back
        /// to SplitByRowCount when the stored attribute is missing.
        /// </summary>
        private FileSplitterMode _mode;
        /// <summary>
        /// Default of 10000 rows per chunk; row-count mode validates it against the limits in
        /// ValidatePropertiesOverride.
        /// </summary>
        private TypifiedNumber _chunkSize = new TypifiedNumber(10000);
        /// <summary>
        /// Only meaningful in column-value mode, where validation requires it to be non-empty.
        /// </summary>
        private string _columnName = string.Empty;

        public FileSplitterAction()
            : base(1, 1)
        {
        }

        public TypifiedPath FileName
        {
            get => _fileName;
            set => _fileName = value;
        }

        public TypifiedPath OutputFolderPath
        {
            get => _outputFolderPath;
            set => _outputFolderPath = value;
        }

        public TextEncoding Encoding
        {
            get => _encoding;
            set => _encoding = value;
        }

        public TextSeparator Separator
        {
            get => _separator;
            set => _separator = value;
        }

        public bool IgnoreQuoting
        {
            get => _ignoreQuoting;
            set => _ignoreQuoting = value;
        }

        public TypifiedNumber SkipLines
        {
            get => _skipLines;
            set => _skipLines = value;
        }

        public FileSplitterMode Mode
        {
            get => _mode;
            set => _mode = value;
        }

        public TypifiedNumber ChunkSize
        {
            get => _chunkSize;
            set => _chunkSize = value;
        }

        public string ColumnName
        {
            get => _columnName;
            set => _columnName = value;
        }

        /// <summary>
        /// Errors are added to res rather than thrown. Each typed setting validates itself against
        /// the project, the module parameters and FirstInput, and the mode-specific settings are
        /// checked only for the active mode.
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            int minChunkSize = 1;
            // Allowed chunk sizes run from 1 up to one billion rows.
            int maxChunkSize = 1000000000;

            FileName.ValidateProperties(res, "File to split", true, this.Project, this.Module.Parameters, FirstInput);
            OutputFolderPath.ValidateProperties(res, "Output folder", true, this.Project, this.Module.Parameters, FirstInput, false);
            // The trailing 0 sits in the same position where the chunk size passes its minimum.
            SkipLines.ValidateProperties(res, "Skip lines", true, this.Module.Parameters, FirstInput, 0);
            if (this.Mode == FileSplitterMode.SplitByRowCount)
            {
                ChunkSize.ValidateProperties(res, "Chunk size", true, this.Module.Parameters, FirstInput, minChunkSize, maxChunkSize);
            }
            else if (this.Mode == FileSplitterMode.SplitByColumnValue)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Column name", false);
            }

            // In row-count mode with IgnoreQuoting set, the separator is not validated, so a bad
            // separator raises no error there.
            if (Mode == FileSplitterMode.SplitByColumnValue || !IgnoreQuoting)
            {
                Separator.ValidateProperties(res, string.Empty);
            }
        }

        /// <summary>
        /// Returns null while the settings are invalid; otherwise it returns one sentence naming
        /// the file to split.
        /// </summary>
        public override string Description
        {
            get
            {
                if (! ArePropertiesValid)
                {
                    return null;
                }

                return "Split file " + FileName.ToString(true, "File name") + ".";
            }
        }

        /// <summary>
        /// Always true, whatever the mode.
        /// </summary>
        public override bool CausesSideEffects => true;

        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // Only the input file is reported, as a Command dependency; the output folder is not
            // listed.
            return new[] { PathInfo.FromTypifiedPath(FileName, this.Project, parameters, FirstInput, false, DependencyKind.Command) };
        }

        /// <summary>
        /// Adds every column referenced by the settings to RefColumnNames; the plain-string column
        /// name goes through the base overload that takes a name.
        /// </summary>
        public override void CollectColumnNames()
        {
            FileName.CollectColumnNames(RefColumnNames);
            OutputFolderPath.CollectColumnNames(RefColumnNames);
            SkipLines.CollectColumnNames(RefColumnNames);

            if (Mode == FileSplitterMode.SplitByColumnValue)
            {
                this.CollectColumnNames(ColumnName);
            }
            else if (Mode == FileSplitterMode.SplitByRowCount)
            {
                ChunkSize.CollectColumnNames(RefColumnNames);
            }
        }

        /// <summary>
        /// ColumnName adds no parameter names, so only the chunk size is mode-dependent here.
        /// </summary>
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
        /// IgnoreQuoting and Mode are read before the conditional fields because they decide which
        /// elements were written; the conditions mirror Save so that a round trip restores the same
        /// settings.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            FileName.Read(data.Element("fileName"));
            OutputFolderPath.Read(data.Element("outputFolderPath"));
            Encoding.Read(data.Element("encoding"));
            SkipLines.Read(data.Element("skipLines"));

            IgnoreQuoting = data.GetXAttributeBoolValue("ignoreQuoting");
            // A missing mode attribute means SplitByRowCount.
            Mode = data.GetXAttributeEnumValue("mode", FileSplitterMode.SplitByRowCount);

            if (Mode == FileSplitterMode.SplitByRowCount)
            {
                ChunkSize.Read(data.Element("chunkSize"));
            }
            else
            {
                // Any mode other than row count reads the column name.
                ColumnName = data.GetXAttributeValue("columnName");
            }

            if (Mode == FileSplitterMode.SplitByColumnValue || !IgnoreQuoting)
            {
                // If the separator element is absent, Separator keeps its current value.
                if (data.Element("separator") != null)
                {
                    Separator.Read(data.Element("separator"));
                }
            }
        }

        /// <summary>
        /// Appends the settings to the base element; the mode and separator conditions match
        /// ReadOverride exactly.
        /// </summary>
        public override XElement Save(string name)
        {
            var res = base.Save(name);

            res.Add(
                FileName.Save("fileName"),
                OutputFolderPath.Save("outputFolderPath"),
                Encoding.Save("encoding"),
                SkipLines.Save("skipLines"),
                XmlUtil.CreateAttribute("ignoreQuoting", IgnoreQuoting),
                XmlUtil.CreateAttribute("mode", Mode));

            if (Mode == FileSplitterMode.SplitByRowCount)
            {
                res.Add(ChunkSize.Save("chunkSize"));
            }
            else
            {
                // An empty column name writes no attribute at all.
                res.AddStringAttributeIfNotEmpty("columnName", ColumnName);
            }

            if (Mode == FileSplitterMode.SplitByColumnValue || !IgnoreQuoting)
            {
                res.Add(Separator.Save("separator"));
            }

            return res;
        }

        /// <summary>
        /// Each typed setting is cloned, so the copy and the source don't share mutable objects;
        /// the flag, mode and name are copied by value.
        /// </summary>
        public override ActionBase Clone()
        {
            var res = base.Clone<FileSplitterAction>();

            res.FileName = FileName.Clone();
            res.OutputFolderPath = OutputFolderPath.Clone();
            res.Encoding = Encoding.Clone();
            res.Separator = Separator.Clone();
            res.IgnoreQuoting = IgnoreQuoting;
            res.SkipLines = SkipLines.Clone();
            res.Mode = Mode;
            res.ChunkSize = ChunkSize.Clone();
            res.ColumnName = ColumnName;
            res.Separator = Separator.Clone();

            return res;
        }

        /// <summary>
        /// Builds the mode sentence first, then collects encoding, quoting, separator and skip-line
        /// clauses into one string that is added after it, and ends with a paragraph about the
        /// output folder.
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText("Use a data file as input and split it into several smaller files while preserving the header. ", null);
            FileName.AddToDocumentation(step.Description, "Input File", string.Empty);

            step.Description.AddText("Split the input file into smaller parts by ", null);

            string modeText = string.Empty;
            string beginning = " The input file should be ";

            switch (Mode)
            {
                case FileSplitterMode.SplitByRowCount:
                    // With the FirstValue type, ChunkSize.Value is shown as a column name, e.g.
                    // "row count from column 'Size'.".
                    if (ChunkSize.Type == TypifiedNumberType.FirstValue)
                    {
                        modeText = "row count from column '" + ContractsUtil.ColumnName(ChunkSize.Value) + "'.";
                    }
                    else
                    {
                        modeText = "row count" + ChunkSize.ToString("in words") + ".";
                    }

                    break;
                case FileSplitterMode.SplitByColumnValue:
                    modeText = "column value from column '" + ContractsUtil.ColumnName(ColumnName) + "'.";
                    break;
            }

            // The encoding clause follows " The input file should be ".
            beginning += Encoding.GenerateDocumentation("encoded");

            step.Description.AddText(modeText);

            if (IgnoreQuoting)
            {
                beginning += " (quoting is ignored).";
            }

            if (Mode == FileSplitterMode.SplitByColumnValue || !IgnoreQuoting)
            {
                beginning += " Columns are " + Separator.GenerateDocumentation(false);
            }

            // A FirstValue setting names a column; a parameter is always mentioned; a literal
            // appears only when it is above 0, with null counted as 0, so a literal 0 adds no
            // clause.
            if (SkipLines.HasValue)
            {
                if (SkipLines.Type == TypifiedNumberType.FirstValue)
                {
                    beginning += " and the first line is " + ContractsUtil.ColumnName(SkipLines.Value);
                }
                else if (SkipLines.Type == TypifiedNumberType.Parameter || (SkipLines.IntNumberValue ?? 0) > 0)
                {
                    beginning += " and we skip the first " + SkipLines.ToQuantityString(string.Empty, "line") + " of input";
                }
            }

            beginning += ".";

            step.Description.AddText(beginning);

            // The output folder text goes into a new paragraph of its own, separate from the
            // description sentences.
            var png = step.AddParagraph("The output files are ");

            OutputFolderPath.AddToDocumentation(png, "Output Files", string.Empty);
            png.AddText(".");
        }
    }
}
