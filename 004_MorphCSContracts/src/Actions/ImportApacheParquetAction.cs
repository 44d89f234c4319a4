/*
 * Describes a pipeline step that reads one Apache Parquet file or a folder of files, either as
 * table columns or as key-value metadata, depending on Mode. In Columns mode it also carries the
 * object-path naming flag, INT96 handling, optional top-row and skip-row counts and an optional
 * column list. Each of these is validated, referenced, saved, read and documented only in that
 * mode. Every constructor creates the input file definition with this action passed in, and Clone
 * creates it again with the copy passed in. The file dialog properties return fixed strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Implements the ImportApacheParquetAction class.
    /// </summary>
    [DisplayName("Import from Apache Parquet")]
    [HelpTopic("importapacheparquet")]
    [MiniHelp("Import columns or metadata from an Apache Parquet file (.parquet)")]
    [ActionCategory("Import", new string[] { "File" })]
    [ActionCapability(ActionCapability.ImportData)]
    [System(KnownSystem.ApacheParquet)]
    public class ImportApacheParquetAction : ActionBase, IActionWithInputFile, IActionWithPathDependencies
    {
        #region Instance Members

        // Not initialised here; each constructor assigns it.
        private InputFileDefinition _inputFile;
        // Columns imports table data and KeyValueMetadata imports file information. The field
        // starts at the enum's default value, while ReadOverride falls back to Columns when the
        // attribute is absent.
        private ImportApacheParquetMode _mode;
        private bool _useObjectPathsAsColumnNames;
        // How INT96 values are handled; ReadOverride falls back to Timestamps, and the
        // documentation prints the enum's description in lower case.
        private ApacheParquetInt96Handling _int96Handling;
        private bool _useTopRows;
        // Row limit, 100 until changed; it is used only while _useTopRows is set in Columns mode.
        private TypifiedNumber _topRows = new TypifiedNumber(100);
        private bool _useSkipRows;
        // Rows to skip, 0 until changed; it is used only while _useSkipRows is set in Columns
        // mode.
        private TypifiedNumber _skipRows = new TypifiedNumber(0);
        // True both on a new action and when the attribute is absent on read.
        private bool _loadAllColumns = true;
        private StringCollection _columnNames = new StringCollection();

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ImportApacheParquetAction()
            : base(1, 1)
        {
            // Leaves the file or folder to be set later through the definition.
            this.InputFileDefinition = new InputFileDefinition(this);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ImportApacheParquetAction(string fileName)
            : base(1, 1)
        {
            // Builds the definition from a single file name.
            this.InputFileDefinition = new InputFileDefinition(this, fileName);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ImportApacheParquetAction(string folderPath, IEnumerable<string> fileNames)
            : base(1, 1)
        {
            // Builds the definition from a folder path and a sequence of file names.
            this.InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
        }

        #endregion

        #region IActionWithInputFile Members

        /// <summary>
        /// Gets or sets the InputFileDefinition
        /// </summary>
        public InputFileDefinition InputFileDefinition
        {
            get
            {
                return _inputFile;
            }
            set
            {
                _inputFile = value;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Mode property.
        /// </summary>
        public ImportApacheParquetMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
            }
        }

        /// <summary>
        /// Gets or sets the UseObjectPathsAsColumnNames property.
        /// </summary>
        public bool UseObjectPathsAsColumnNames
        {
            get
            {
                return _useObjectPathsAsColumnNames;
            }
            set
            {
                _useObjectPathsAsColumnNames = value;
            }
        }

        /// <summary>
        /// Gets or sets the Int96Handling property.
        /// </summary>
        public ApacheParquetInt96Handling Int96Handling
        {
            get
            {
                return _int96Handling;
            }
            set
            {
                _int96Handling = value;
            }
        }

        /// <summary>
        /// Gets or sets the UseTopRows property.
        /// </summary>
        public bool UseTopRows
        {
            get
            {
                return _useTopRows;
            }
            set
            {
                _useTopRows = value;
            }
        }

        /// <summary>
        /// Gets or sets the TopRows property.
        /// </summary>
        public TypifiedNumber TopRows
        {
            get
            {
                return _topRows;
            }
            set
            {
                _topRows = value;
            }
        }

        /// <summary>
        /// Gets or sets the UseSkipRows property.
        /// </summary>
        public bool UseSkipRows
        {
            get
            {
                return _useSkipRows;
            }
            set
            {
                _useSkipRows = value;
            }
        }

        /// <summary>
        /// Gets or sets the SkipRows property.
        /// </summary>
        public TypifiedNumber SkipRows
        {
            get
            {
                return _skipRows;
            }
            set
            {
                _skipRows = value;
            }
        }

        /// <summary>
        /// Gets or sets the LoadAllColumns property.
        /// </summary>
        public bool LoadAllColumns
        {
            get
            {
                return _loadAllColumns;
            }
            set
            {
                _loadAllColumns = value;
            }
        }

        /// <summary>
        /// Gets or sets the ColumnNames property.
        /// </summary>
        public StringCollection ColumnNames
        {
            get
            {
                return _columnNames;
            }
            set
            {
                _columnNames = value;
            }
        }

        #endregion

        #region Method implementations

        /// <inheritdoc/>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The input file is validated in every mode.
            this.InputFileDefinition.ValidateProperties(res, this.Project, this.Module.Parameters, this.FirstInput);
            // KeyValueMetadata mode skips every row and column check, so leftover values there
            // never produce errors.
            if (this.Mode == ImportApacheParquetMode.Columns)
            {
                if (this.UseTopRows)
                {
                    // Top and skip counts are validated with identical arguments and differ only
                    // in caption.
                    this.TopRows.ValidateProperties(res, StringConstants.LoadTopRowsCaption, true, this.Module.Parameters, this.FirstInput, 0m, null, false, StringConstants.RowCountCaption, null, null);
                }
                if (this.UseSkipRows)
                {
                    this.SkipRows.ValidateProperties(res, StringConstants.SkipRowsCaption, true, this.Module.Parameters, this.FirstInput, 0m, null, false, StringConstants.RowCountCaption, null, null);
                }
                // A null or empty column list is an error only when specific columns are chosen.
                if (!this.LoadAllColumns && CollectionUtil.IsListNullOrEmpty(this.ColumnNames))
                {
                    res.Add(StringConstants.ColumnNamesCannotBeEmpty);
                }
            }
        }

        /// <inheritdoc/>
        public override string Description
        {
            get
            {
                // Null while invalid, and also null for any Mode other than the two handled below,
                // so callers must accept a missing description.
                if (this.ArePropertiesValid)
                {
                    if (this.Mode == ImportApacheParquetMode.Columns)
                    {
                        string columnsStr = this.LoadAllColumns ? StringConstants.AllColumns : ContractsUtil.QuantityString(this.ColumnNames.Count, StringConstants.Column);
                        // Example: with LoadAllColumns cleared and two names, this yields a
                        // quantity phrase for 2 columns followed by the text from
                        // InputFileDefinition.ToString(true).
                        return $"Import {columnsStr} from {this.InputFileDefinition.ToString(true)}";
                    }
                    else if (this.Mode == ImportApacheParquetMode.KeyValueMetadata)
                    {
                        return $"Import file information from {this.InputFileDefinition.ToString(true)}";
                    }
                    else { return null; }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <inheritdoc/>
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // Only the input file's validity decides the result; row and column settings do
                // not affect it.
                if (!this.InputFileDefinition.ArePropertiesValid(this.Project, this.Module.Parameters, this.FirstInput))
                {
                    return new InputOutputDescription(StringConstants.Parquet, string.Empty, false);
                }
                else
                {
                    // The file definition builds the description, tagged with the Parquet kind.
                    return this.InputFileDefinition.ToInputOutputDescription(StringConstants.Parquet);
                }
            }
        }

        /// <inheritdoc/>
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // Reports the input file's paths as inbound dependencies, resolved with the given
            // parameters rather than the module's.
            return PathInfo.FromInputFileDefinition(this.InputFileDefinition, this.Project, parameters, this.FirstInput, DependencyKind.Inbound);
        }

        /// <inheritdoc/>
        public override void CollectColumnNames()
        {
            // The input file's column references are gathered in every mode; the rest are gathered
            // only in Columns mode.
            this.InputFileDefinition.CollectColumnNames(this.RefColumnNames);
            if (this.Mode == ImportApacheParquetMode.Columns)
            {
                if (this.UseTopRows)
                {
                    this.TopRows.CollectColumnNames(this.RefColumnNames);
                }
                if (this.UseSkipRows)
                {
                    this.SkipRows.CollectColumnNames(this.RefColumnNames);
                }
                if (!this.LoadAllColumns)
                {
                    // Calls the StringCollection overload to add the chosen names, not this method
                    // again.
                    this.CollectColumnNames(this.ColumnNames);
                }
            }
        }

        /// <inheritdoc/>
        public override void CollectParameterNames()
        {
            // Mirrors CollectColumnNames, except that the column list is not scanned for parameter
            // names.
            this.InputFileDefinition.CollectParameterNames(this.RefParameterNames);
            if (this.Mode == ImportApacheParquetMode.Columns)
            {
                if (this.UseTopRows)
                {
                    this.TopRows.CollectParameterNames(this.RefParameterNames);
                }
                if (this.UseSkipRows)
                {
                    this.SkipRows.CollectParameterNames(this.RefParameterNames);
                }
            }
        }

        /// <inheritdoc/>
        public override void ReadOverride(XElement data)
        {
            this.InputFileDefinition.Read(data.Element(StringConstants.InputFileDefinitionId));
            // Mode is read first because it decides whether any of the remaining attributes and
            // elements are read.
            this.Mode = XmlUtil.GetXAttributeEnumValue<ImportApacheParquetMode>(data, StringConstants.ModeId, ImportApacheParquetMode.Columns);
            if (this.Mode == ImportApacheParquetMode.Columns)
            {
                // In KeyValueMetadata mode none of these are read, so the properties keep their
                // current values.
                this.UseObjectPathsAsColumnNames = XmlUtil.GetXAttributeBoolValue(data, StringConstants.UseObjectPathsAsColumnNamesId, false);
                this.Int96Handling = XmlUtil.GetXAttributeEnumValue<ApacheParquetInt96Handling>(data, StringConstants.Int96HandlingId, ApacheParquetInt96Handling.Timestamps);
                this.UseTopRows = XmlUtil.GetXAttributeBoolValue(data, StringConstants.UseTopRowsId, false);
                if (this.UseTopRows)
                {
                    // The TopRows, SkipRows and ColumnNames child elements are read only when
                    // their flags are set, matching Save.
                    this.TopRows.Read(data.Element(StringConstants.TopRowsId));
                }
                this.UseSkipRows = XmlUtil.GetXAttributeBoolValue(data, StringConstants.UseSkipRowsId, false);
                if (this.UseSkipRows)
                {
                    this.SkipRows.Read(data.Element(StringConstants.SkipRowsId));
                }
                // An absent attribute means all columns, matching the field's initial value.
                this.LoadAllColumns = XmlUtil.GetXAttributeBoolValue(data, StringConstants.LoadAllColumnsId, true);
                if (!this.LoadAllColumns)
                {
                    this.ColumnNames.Read(data.Element(StringConstants.ColumnNamesId));
                }
            }
        }

        /// <inheritdoc/>
        public override XElement Save(string name)
        {
            // The input file element and the Mode attribute are always written. The Columns-mode
            // settings are written only in that mode, so saving in KeyValueMetadata mode leaves
            // them out of the output.
            var res = base.Save(name);
            res.Add(
                this.InputFileDefinition.Save(StringConstants.InputFileDefinitionId),
                XmlUtil.CreateAttribute(StringConstants.ModeId, this.Mode));
            if (this.Mode == ImportApacheParquetMode.Columns)
            {
                res.Add(
                    XmlUtil.CreateAttribute(StringConstants.UseObjectPathsAsColumnNamesId, this.UseObjectPathsAsColumnNames),
                    XmlUtil.CreateAttribute(StringConstants.Int96HandlingId, this.Int96Handling),
                    XmlUtil.CreateAttribute(StringConstants.UseTopRowsId, this.UseTopRows),
                    XmlUtil.CreateAttribute(StringConstants.UseSkipRowsId, this.UseSkipRows),
                    XmlUtil.CreateAttribute(StringConstants.LoadAllColumnsId, this.LoadAllColumns));
                // Optional elements follow the same flag conditions that ReadOverride checks, so a
                // save-and-read round trip restores them.
                if (this.UseTopRows)
                {
                    res.Add(this.TopRows.Save(StringConstants.TopRowsId));
                }
                if (this.UseSkipRows)
                {
                    res.Add(this.SkipRows.Save(StringConstants.SkipRowsId));
                }
                if (!this.LoadAllColumns)
                {
                    res.Add(this.ColumnNames.Save(StringConstants.ColumnNamesId));
                }
            }
            return res;
        }

        /// <inheritdoc/>
        public override ActionBase Clone()
        {
            var res = this.Clone<ImportApacheParquetAction>();
            // The input file definition is cloned with the new action passed in, just as the
            // constructors pass this.
            res.InputFileDefinition = this.InputFileDefinition.Clone(res);
            res.Mode = this.Mode;
            res.UseObjectPathsAsColumnNames = this.UseObjectPathsAsColumnNames;
            res.Int96Handling = this.Int96Handling;
            res.UseTopRows = this.UseTopRows;
            // Row counts and the column list are cloned rather than shared, so the copy can be
            // edited alone; enums and booleans are copied by value.
            res.TopRows = this.TopRows.Clone();
            res.UseSkipRows = this.UseSkipRows;
            res.SkipRows = this.SkipRows.Clone();
            res.LoadAllColumns = this.LoadAllColumns;
            res.ColumnNames = this.ColumnNames.Clone();
            return res;
        }

        /// <inheritdoc/>
        public override void GenerateDocumentation(Step step, Appendices appendices, Morph.CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            if (this.Mode == ImportApacheParquetMode.Columns)
            {
                // The source word is the file text for a Single input file definition and the
                // folder text for any other mode.
                step.Description.AddText(string.Format(StringConstants.ImportColumnsFromFormat, this.LoadAllColumns ? StringConstants.AllColumns : ContractsUtil.QuantityString(this.ColumnNames, StringConstants.Column) + StringConstants.TheColumnNames, this.InputFileDefinition.Mode == InputFileDefinitionMode.Single ? StringConstants.File : StringConstants.Folder));
                if (this.UseTopRows)
                {
                    // For FirstValue, Value is shown as a column name; otherwise the count is
                    // phrased with the singular or plural row word.
                    if (this.TopRows.Type == TypifiedNumberType.FirstValue)
                    {
                        step.Description.AddText(StringConstants.LoadTopRowsUsingValueFrom + ContractsUtil.ColumnName(this.TopRows.Value) + StringConstants.Point);
                    }
                    else
                    {
                        step.Description.AddText(StringConstants.LoadTopRows + this.TopRows.ToQuantityString(StringConstants.Row, StringConstants.Rows) + StringConstants.Point);
                    }
                }
                if (this.UseSkipRows)
                {
                    if (this.SkipRows.Type == TypifiedNumberType.FirstValue)
                    {
                        step.Description.AddText(StringConstants.SkipTopRowsUsingValueFrom + ContractsUtil.ColumnName(this.SkipRows.Value) + StringConstants.Point);
                    }
                    else
                    {
                        step.Description.AddText(StringConstants.SkipTopRows + this.SkipRows.ToQuantityString(StringConstants.Row, StringConstants.Rows) + StringConstants.Point);
                    }
                }
                if (!this.LoadAllColumns)
                {
                    // The column list becomes an unordered list item, while the sentences after it
                    // continue the same description.
                    step.Items.Add(new List(ListType.Unordered, this.ColumnNames.ToColumnNames()));
                }
                if (this.UseObjectPathsAsColumnNames)
                {
                    step.Description.AddText(StringConstants.UseObjectPathsAsColumnNames);
                }
                // In Columns mode the INT96 sentence is always written, using the enum's
                // description in lower case.
                step.Description.AddText(StringConstants.Int96Handling + EnumUtil.GetEnumDescription(this.Int96Handling).ToLowerInvariant() + StringConstants.Point);
            }
            else
            {
                // Metadata mode gets a single sentence that names a file or a folder by the same
                // rule.
                step.Description.AddText(string.Format(StringConstants.ImportFileInformationFromFormat, this.InputFileDefinition.Mode == InputFileDefinitionMode.Single ? StringConstants.File : StringConstants.Folder));
            }
            // The file definition's own details are appended after the mode-specific text in both
            // modes.
            this.InputFileDefinition.GenerateDocumentation(step, StringConstants.ApacheParquet);
        }

        #endregion

        #region File dialog properties

        /// <inheritdoc/>
        public string Filter
        {
            get
            {
                // These three dialog properties return fixed constants and do not depend on the
                // action's settings.
                return StringConstants.ApacheParquetFilter;
            }
        }

        /// <inheritdoc/>
        public string DefaultExtension
        {
            get
            {
                return StringConstants.ParquetDefaultExtension;
            }
        }

        /// <inheritdoc/>
        public string SearchExtensions
        {
            get
            {
                return StringConstants.ParquetSearchExtensions;
            }
        }

        #endregion
    }
}
