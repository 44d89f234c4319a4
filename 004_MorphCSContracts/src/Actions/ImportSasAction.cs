/*
 * Imports SAS .sas7bdat files, either all columns or a chosen subset, optionally using labels as
 * column names. InputFileDefinition holds the source file(s) and handles validation, path
 * dependencies, parameter and column collection, persistence and documentation before the column
 * settings are applied. With no mode switch, Save always writes use_labels and load_all_columns,
 * and adds selected_column_names only when a subset is chosen. ReadOverride reads them back the
 * same way.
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
    [DisplayName("Import SAS file")]
    [HelpTopic("importsas")]
    [MiniHelp("Import a SAS file (.sas7bdat).")]
    [ActionCategory("Import", "File")]
    [ActionCapability(ActionCapability.ImportData)]
    [System(KnownSystem.Sas)]
    public class ImportSasAction : ActionBase, IActionWithInputFile, IActionWithPathDependencies
    {
        #region Constructors

        /// <summary>
        /// Each constructor binds a new InputFileDefinition to this action, from nothing, one file
        /// name, or a folder with file names.
        /// </summary>
        public ImportSasAction()
            : base(1, 1)
        {
            InputFileDefinition = new InputFileDefinition(this);
        }

        public ImportSasAction(string fileName)
            : base(1, 1)
        {
            InputFileDefinition = new InputFileDefinition(this, fileName);
        }

        public ImportSasAction(string folderPath, IEnumerable<string> fileNames)
            : base(1, 1)
        {
            InputFileDefinition = new InputFileDefinition(this, folderPath, fileNames);
        }

        #endregion

        #region Instance properties

        InputFileDefinition _inputFileDefinition;
        public InputFileDefinition InputFileDefinition
        {
            get { return _inputFileDefinition; }
            set { _inputFileDefinition = value; }
        }

        /// <summary>
        /// Only persisted, cloned and documented here; neither validation nor Description looks at
        /// it.
        /// </summary>
        bool _useLabels;
        public bool UseLabels
        {
            get { return _useLabels; }
            set { _useLabels = value; }
        }

        /// <summary>
        /// True means every column; false makes ColumnNames required and saved.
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

        #endregion

        #region Overridden methods

        /// <summary>
        /// A null or empty ColumnNames fails only when LoadAllColumns is false.
        /// </summary>
        protected override void ValidatePropertiesOverride(Errors.ErrorCollection res)
        {
            InputFileDefinition.ValidateProperties(res, Project, Module.Parameters, FirstInput);
            if (!LoadAllColumns && CollectionUtil.IsListNullOrEmpty(ColumnNames))
            {
                res.Add("At least one column must be specified");
            }
        }

        public override string Description
        {
            get
            {
                // Returns null while invalid; otherwise the column wording is "all columns" or a
                // QuantityString count, as in "Import <count> from <source>".
                if (ArePropertiesValid)
                {
                    string columns = LoadAllColumns ? "all columns" : ContractsUtil.QuantityString(ColumnNames.Count, "column");
                    return "Import " + columns + " from " + InputFileDefinition.ToString(true);
                }
                return null;
            }
        }

        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // Only the file definition's validity is checked before describing the files.
                if (!InputFileDefinition.ArePropertiesValid(Project, Module.Parameters, FirstInput))
                {
                    return new InputOutputDescription("SAS files", string.Empty, false);
                }
                return InputFileDefinition.ToInputOutputDescription("SAS files");
            }
        }

        #region IActionWithPathDependencies Members

        public PathInfo[] CollectPathDependencies(Morph.CSContracts.Parameters.ParameterCollection parameters)
        {
            // The source files are reported as inbound dependencies resolved against the given
            // parameters.
            return PathInfo.FromInputFileDefinition(InputFileDefinition, Project, parameters, FirstInput, DependencyKind.Inbound);
        }

        #endregion

        public override void CollectColumnNames()
        {
            InputFileDefinition.CollectColumnNames(RefColumnNames);
            // Selected names are added only when a subset is chosen, after the file definition's
            // own names.
            if (!LoadAllColumns)
            {
                CollectColumnNames(ColumnNames);
            }
        }

        public override void CollectParameterNames()
        {
            // Only the file definition can carry parameter references.
            InputFileDefinition.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            InputFileDefinition.Read(data.Element("file"));
            UseLabels = XmlUtil.GetXAttributeBoolValue(data, "use_labels", false);
            // Missing attributes give UseLabels false and LoadAllColumns true; the column list is
            // read only when the subset flag is off.
            LoadAllColumns = XmlUtil.GetXAttributeBoolValue(data, "load_all_columns", true);
            if (!LoadAllColumns)
            {
                ColumnNames.Read(data.Element("selected_column_names"));
            }
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            // Both flag attributes are written every time, so ReadOverride's defaults apply only
            // to XML without them.
            res.Add(InputFileDefinition.Save("file"), XmlUtil.CreateAttribute("use_labels", UseLabels), XmlUtil.CreateAttribute("load_all_columns", LoadAllColumns));
            if (!LoadAllColumns)
            {
                res.Add(ColumnNames.Save("selected_column_names"));
            }
            return res;
        }

        public override ActionBase Clone()
        {
            ImportSasAction action = Clone<ImportSasAction>();
            // The file definition is cloned against the new action, and ColumnNames takes its own
            // Clone() result instead of the same reference.
            action.InputFileDefinition = InputFileDefinition.Clone(action);
            action.UseLabels = UseLabels;
            action.LoadAllColumns = LoadAllColumns;
            action.ColumnNames = ColumnNames.Clone();
            return action;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // The verb agrees with the file definition: MultipleSelect mode (folder and file list) is worded as several steps,
            // every other mode as one.
            step.Description.AddText(string.Format("This action reads in {0}. The following {1} used to specify the source data file(s).", LoadAllColumns ? "all columns" : ContractsUtil.QuantityString(ColumnNames.Count, "column") + " (listed below)", InputFileDefinition.Mode == InputFileDefinitionMode.MultipleSelect ? "steps are" : "step is"));
            // This list is the one promised by "(listed below)" above.
            if (!LoadAllColumns)
            {
                step.Items.Add(new List(ListType.Unordered, ColumnNames.ToColumnNames()));
            }
            InputFileDefinition.GenerateDocumentation(step, "source data file");
            // The labels note comes after the file steps.
            if (UseLabels)
            {
                step.AddParagraph("Labels (where available) are used for column names instead of the actual column names specified in the source data files.");
            }
        }
        #endregion
        #region IActionWithInputFile members

        /// <summary>
        /// Filter, default extension and search extension are all the SAS data file extension.
        /// </summary>
        const string DefaultFileFilter = "*.sas7bdat";
        public string Filter
        {
            get { return DefaultFileFilter; }
        }

        const string DefaultFileCreationExtension = ".sas7bdat";
        public string DefaultExtension
        {
            get { return DefaultFileCreationExtension; }
        }

        const string DefaultSearchExtensions = ".sas7bdat";
        public string SearchExtensions
        {
            get { return DefaultSearchExtensions; }
        }

        #endregion
    }
}
