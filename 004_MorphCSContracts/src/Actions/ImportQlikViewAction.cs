/*
 * Imports Qlik QVD files in one of two modes. ImportData reads rows, optionally capped by TopRows
 * and optionally limited to ColumnNames; ImportMetadata reads file-level and/or column-level
 * metadata. InputFileDefinition holds the source file(s), and validation, path dependencies,
 * column and parameter collection, persistence and documentation are handed to it before the
 * mode-specific work. ReadOverride and Save handle only the properties of the current Mode, so the
 * other mode's settings are not written and are not read back. Clone, by contrast, copies every
 * property whatever the mode.
 */
using Morph.DataServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Import Qlik QVD file")]
    [HelpTopic("importqlikview")]
    [MiniHelp("Import a Qlik data file (.qvd).")]
    [ActionCategory("Import", "File")]
    [ActionCapability(ActionCapability.ImportData)]
    [System(KnownSystem.QlikSense, KnownSystem.QlikCloud, KnownSystem.QlikView, KnownSystem.QvdFile)]
    public class ImportQlikViewAction : ActionBase, IActionWithInputFile, IActionWithPathDependencies
    {
        #region Constructors

        /// <summary>
        /// Each constructor builds an InputFileDefinition bound to this action, so the property is
        /// set as soon as construction ends; the overloads differ only in how the source is first
        /// given (none, one file name, or a folder with a list of file names).
        /// </summary>
        public ImportQlikViewAction()
            : base(1, 1)
        {
            InputFileDefinition = new InputFileDefinition(this);
        }

        public ImportQlikViewAction(string fileName)
            : base(1, 1)
        {
            InputFileDefinition = new InputFileDefinition(this, fileName);
        }

        public ImportQlikViewAction(string folderPath, IEnumerable<string> fileNames)
            : base(1, 1)
        {
            InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
        }

        #endregion

        #region Instance properties

        /// <summary>
        /// Backing field for the source file definition; the constructors assign it, and Clone
        /// replaces it with a copy bound to the new action.
        /// </summary>
        InputFileDefinition _inputFileDefinition;
        public InputFileDefinition InputFileDefinition
        {
            get { return _inputFileDefinition; }
            set { _inputFileDefinition = value; }
        }

        /// <summary>
        /// Until ReadOverride runs, this holds the enum's zero value; ReadOverride uses ImportData
        /// when the "mode" attribute is absent.
        /// </summary>
        ImportQvdMode _mode;
        public ImportQvdMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Consulted only in ImportData mode; when false, TopRows is not validated, collected,
        /// saved or read.
        /// </summary>
        bool _useTopRows;
        public bool UseTopRows
        {
            get { return _useTopRows; }
            set { _useTopRows = value; }
        }

        /// <summary>
        /// Starts at 100. When Type is FirstValue, Value names a column whose value supplies the
        /// row count, as GenerateDocumentation shows; otherwise it is a count.
        /// </summary>
        TypifiedNumber _topRows = new TypifiedNumber(100);
        public TypifiedNumber TopRows
        {
            get { return _topRows; }
            set { _topRows = value; }
        }

        /// <summary>
        /// True means every column is read and ColumnNames is ignored; false makes ColumnNames
        /// required and persisted.
        /// </summary>
        bool _loadAllColumns = true;
        public bool LoadAllColumns
        {
            get { return _loadAllColumns; }
            set { _loadAllColumns = value; }
        }

        StringCollection _columnNames = new StringCollection();
        public StringCollection ColumnNames
        {
            get { return _columnNames; }
            set { _columnNames = value; }
        }

        /// <summary>
        /// The two metadata flags apply only in ImportMetadata mode and both start false.
        /// </summary>
        bool _importFileMetadata;
        public bool ImportFileMetadata
        {
            get { return _importFileMetadata; }
            set { _importFileMetadata = value; }
        }

        bool _importColumnMetadata;
        public bool ImportColumnMetadata
        {
            get { return _importColumnMetadata; }
            set { _importColumnMetadata = value; }
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// The file definition is validated in every mode; the top-rows and column checks run only
        /// in ImportData mode, so metadata mode never rejects an empty column list.
        /// </summary>
        protected override void ValidatePropertiesOverride(Errors.ErrorCollection res)
        {
            InputFileDefinition.ValidateProperties(res, Project, Module.Parameters, FirstInput);

            if (Mode == ImportQvdMode.ImportData)
            {
                if (UseTopRows)
                {
                    TopRows.ValidateProperties(res, "Top rows", true, Module.Parameters, FirstInput, 0, null, false, "number of rows to read in from each file", null, null);
                }

                // A null list and an empty list both fail here; for example, LoadAllColumns false
                // with zero names adds the error.
                if (!LoadAllColumns && CollectionUtil.IsListNullOrEmpty(ColumnNames))
                {
                    res.Add("At least one column must be specified");
                }
            }
        }

        /// <summary>
        /// Returns null while the action is invalid; otherwise it builds "Import &lt;what&gt; from
        /// &lt;source&gt;", taking &lt;source&gt; from InputFileDefinition.ToString(true).
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    if (Mode == ImportQvdMode.ImportData)
                    {
                        // With LoadAllColumns false and three names, the phrase comes from
                        // QuantityString(3, "column") rather than "all columns".
                        string columns = LoadAllColumns ? "all columns" : ContractsUtil.QuantityString(ColumnNames.Count, "column");
                        return "Import " + columns + " from " + InputFileDefinition.ToString(true);
                    }
                    else
                    {
                        // If both metadata flags are set, the combined wording is used; otherwise
                        // whichever single flag is set picks the text.
                        string text = string.Empty;
                        if (ImportFileMetadata && ImportColumnMetadata)
                        {
                            text = "file and column metadata";
                        }
                        else if (ImportFileMetadata)
                        {
                            text = "file metadata";
                        }
                        else if (ImportColumnMetadata)
                        {
                            text = "column metadata";
                        }
                        return "Import " + text + " from " + InputFileDefinition.ToString(true);
                    }
                }
                return null;
            }
        }

        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // Only the file definition's validity is checked here, so the action's other
                // settings can be invalid while this still reports the files.
                if (!InputFileDefinition.ArePropertiesValid(Project, Module.Parameters, FirstInput))
                {
                    return new InputOutputDescription("Qlik data files", string.Empty, false);
                }
                return InputFileDefinition.ToInputOutputDescription("Qlik data files");
            }
        }

        #region IActionWithPathDependencies Members

        public PathInfo[] CollectPathDependencies(Morph.CSContracts.Parameters.ParameterCollection parameters)
        {
            // Reports the source files as inbound dependencies, resolved against the parameters
            // passed in rather than Module.Parameters.
            return PathInfo.FromInputFileDefinition(InputFileDefinition, Project, parameters, FirstInput, DependencyKind.Inbound);
        }

        #endregion

        /// <summary>
        /// Adds to RefColumnNames the names this action refers to. These are the file definition's,
        /// plus the TopRows column and the selected columns in ImportData mode. In ImportMetadata
        /// mode it adds fixed lists instead: seven names for file metadata and thirteen for column
        /// metadata, twenty when both flags are set.
        /// </summary>
        public override void CollectColumnNames()
        {
            InputFileDefinition.CollectColumnNames(RefColumnNames);
            if (Mode == ImportQvdMode.ImportData)
            {
                if (UseTopRows)
                {
                    TopRows.CollectColumnNames(this.RefColumnNames);
                }
                if (!LoadAllColumns)
                {
                    CollectColumnNames(ColumnNames);
                }
            }
            else if (Mode == ImportQvdMode.ImportMetadata)
            {
                if (ImportFileMetadata)
                {
                    RefColumnNames.AddRange("DocumentName", "DocumentGuid", "DocumentGuidMD5", "DocText", "UserName", "CreateUtcTime", "ModifyUtcTime");
                }
                if (ImportColumnMetadata)
                {
                    RefColumnNames.AddRange("FieldName", "FieldTags", "Comment", "InternalType", "InternalFlags", "Counter", "NoOfSymbols",
                        "NumberFormat_Type", "NumberFormat_nDec", "NumberFormat_UseThou", "NumberFormat_Fmt", "NumberFormat_Dec", "NumberFormat_Thou");
                }
            }
        }

        /// <summary>
        /// Only the file definition and, when the row cap is on, TopRows can carry parameter
        /// references; ColumnNames is not scanned.
        /// </summary>
        public override void CollectParameterNames()
        {
            InputFileDefinition.CollectParameterNames(RefParameterNames);
            if (Mode == ImportQvdMode.ImportData)
            {
                if (UseTopRows)
                {
                    TopRows.CollectParameterNames(this.RefParameterNames);
                }
            }
        }

        /// <summary>
        /// Mode is read before anything that depends on it, because it decides which attributes and
        /// elements are looked for. The names used must match those written by Save.
        /// </summary>
        public override void ReadOverride(XElement data)
        {
            InputFileDefinition.Read(data.Element("file"));
            Mode = XmlUtil.GetXAttributeEnumValue<ImportQvdMode>(data, "mode", ImportQvdMode.ImportData);
            if (Mode == ImportQvdMode.ImportData)
            {
                // use_top_rows defaults to false, so the top_rows element is read only when the
                // attribute is present and true.
                UseTopRows = XmlUtil.GetXAttributeBoolValue(data, "use_top_rows", false);
                if (UseTopRows)
                {
                    TopRows.Read(data.Element("top_rows"));
                }
                // load_all_columns defaults to true, so selected_column_names is read only when
                // the attribute says false.
                LoadAllColumns = XmlUtil.GetXAttributeBoolValue(data, "load_all_columns", true);
                if (!LoadAllColumns)
                {
                    ColumnNames.Read(data.Element("selected_column_names"));
                }
            }
            else if (Mode == ImportQvdMode.ImportMetadata)
            {
                ImportFileMetadata = XmlUtil.GetXAttributeBoolValue(data, "import_file_metadata", false);
                ImportColumnMetadata = XmlUtil.GetXAttributeBoolValue(data, "import_column_metadata", false);
            }
        }

        /// <summary>
        /// The base element comes first, then file and mode. After that only the current Mode's
        /// settings are added, mirroring ReadOverride.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            res.Add(InputFileDefinition.Save("file"), XmlUtil.CreateAttribute("mode", Mode));
            if (Mode == ImportQvdMode.ImportData)
            {
                res.Add(XmlUtil.CreateAttribute("use_top_rows", UseTopRows), XmlUtil.CreateAttribute("load_all_columns", LoadAllColumns));
                if (UseTopRows)
                {
                    res.Add(TopRows.Save("top_rows"));
                }
                if (!LoadAllColumns)
                {
                    res.Add(ColumnNames.Save("selected_column_names"));
                }
            }
            else if (Mode == ImportQvdMode.ImportMetadata)
            {
                res.Add(XmlUtil.CreateAttribute("import_file_metadata", ImportFileMetadata), XmlUtil.CreateAttribute("import_column_metadata", ImportColumnMetadata));
            }
            return res;
        }

        /// <summary>
        /// The file definition is cloned against the new action so that the copy is bound to it
        /// rather than to this one. TopRows and ColumnNames take their own Clone() results instead
        /// of sharing references, and the remaining values are plain copies.
        /// </summary>
        public override ActionBase Clone()
        {
            ImportQlikViewAction action = Clone<ImportQlikViewAction>();
            action.InputFileDefinition = InputFileDefinition.Clone(action);
            action.Mode = Mode;
            action.UseTopRows = UseTopRows;
            action.TopRows = TopRows.Clone();
            action.LoadAllColumns = LoadAllColumns;
            action.ColumnNames = ColumnNames.Clone();
            action.ImportColumnMetadata = ImportColumnMetadata;
            action.ImportFileMetadata = ImportFileMetadata;
            return action;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            if (Mode == ImportQvdMode.ImportData)
            {
                // The verb agrees with the file definition: MultipleSelect mode (folder and file list) is worded as several
                // steps, every other mode as one.
                step.Description.AddText(string.Format("This action reads in {0}. The following {1} used to specify the source data file(s).", LoadAllColumns ? "all columns" : ContractsUtil.QuantityString(ColumnNames.Count, "column") + " (listed below)", InputFileDefinition.Mode == InputFileDefinitionMode.MultipleSelect ? "steps are" : "step is"));
                // A FirstValue cap is described by naming its source column; any other cap is
                // worded by ToQuantityString, which falls back to "all rows".
                if (UseTopRows)
                {
                    if (TopRows.Type == TypifiedNumberType.FirstValue)
                    {
                        step.Description.AddText(" The number of rows to read in from each file is based on the value in the " + ContractsUtil.ColumnName(TopRows.Value) + " column (typically maintained by another action).");
                    }
                    else
                    {
                        step.Description.AddText(" The number of rows to read in from each file is " + TopRows.ToQuantityString("row", "all rows") + ".");
                    }
                }
                // This list is the one promised by "(listed below)" in the sentence above.
                if (!LoadAllColumns)
                {
                    step.Items.Add(new List(ListType.Unordered, ColumnNames.ToColumnNames()));
                }
            }
            else if (Mode == ImportQvdMode.ImportMetadata)
            {
                // Builds the same metadata wording as Description.
                string text = string.Empty;
                if (ImportFileMetadata && ImportColumnMetadata)
                {
                    text = "file and column metadata";
                }
                else if (ImportFileMetadata)
                {
                    text = "file metadata";
                }
                else if (ImportColumnMetadata)
                {
                    text = "column metadata";
                }
                step.Description.AddText(string.Format("This action reads in {0}. The following {1} used to specify the source data file(s).", text, InputFileDefinition.Mode == InputFileDefinitionMode.MultipleSelect ? "steps are" : "step is"));
            }
            // The file definition's own steps follow the mode-specific text in both modes.
            InputFileDefinition.GenerateDocumentation(step, "source data file");
        }
        #endregion
        #region IActionWithInputFile members

        /// <summary>
        /// Constants for IActionWithInputFile: every file filter, default extension and search
        /// extension here is the QVD one.
        /// </summary>
        const string DefaultFileFilter = "*.qvd";
        public string Filter
        {
            get { return DefaultFileFilter; }
        }

        const string DefaultFileCreationExtension = ".qvd";
        public string DefaultExtension
        {
            get { return DefaultFileCreationExtension; }
        }

        const string DefaultSearchExtensions = ".qvd";
        public string SearchExtensions
        {
            get { return DefaultSearchExtensions; }
        }

        #endregion
    }
}
