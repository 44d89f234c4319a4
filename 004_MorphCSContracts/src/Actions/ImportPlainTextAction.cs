/*
 * Configures an import step that reads a text file without parsing and puts its content into one
 * column. The settings are the input file definition, text encoding, target column name and row
 * mode. Validation, XML reading and saving, cloning and documentation all work through these
 * settings. The input file definition is owned by the action: the constructor creates it with this
 * instance, and Clone rebuilds it for the new copy. CollectPathDependencies reports the file as an
 * inbound path dependency.
 */
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using static Morph.CSContracts.Constants;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Interfaces;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// This action imports a text file as plain text.
    /// </summary>
    [DisplayName("Import plain text")]
    [HelpTopic("importplaintext")]
    [MiniHelp("Import a text file as is without parsing.")]
    [ActionCategory(CoreConstants.ACTION_CATEGORY_IMPORT, CoreConstants.ACTION_CATEGORY_IMPORT_FILE)]
    [ActionCapability(ActionCapability.ImportData)]
    [System(KnownSystem.TextFile)]
    public class ImportPlainTextAction : ActionBase, IActionWithInputFile, IActionWithPathDependencies
    {
        #region data members

        /// <summary>
        /// Not initialized inline. The constructor creates it because it needs a reference to this
        /// action.
        /// </summary>
        InputFileDefinition inputFileDefinition;
        TextEncoding encoding = new TextEncoding();
        /// <summary>
        /// The name of the column that the plain text content is put to.
        /// </summary>
        private string columnName = string.Empty;
        private ImportPlainTextMode mode;

        #endregion

        /// <summary>
        /// The constructor.
        /// </summary>
        public ImportPlainTextAction() : base(1, 1)
        {
            // Passes this action as the owner of the file definition.
            InputFileDefinition = new InputFileDefinition(this);
        }

        public InputFileDefinition InputFileDefinition
        {
            get { return inputFileDefinition; }
            set { inputFileDefinition = value; }
        }

        public TextEncoding Encoding
        {
            get { return encoding; }
            set { encoding = value; }
        }

        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }

        public ImportPlainTextMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            this.InputFileDefinition.ValidateProperties(res, Project, Module.Parameters, FirstInput);
            // An empty column name is accepted without any column-name check.
            if (!string.IsNullOrEmpty(ColumnName))
            {
                ValidationUtil.ValidateColumnName(res, ColumnName, "Column name");
            }
        }

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    return "Import " + InputFileDefinition.ToString(true) + ".";
                }
                else
                {
                    return null;
                }
            }
        }

        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // When the file definition is valid, it supplies its own input/output description.
                // Otherwise a placeholder with empty text and a false flag is returned.
                if (InputFileDefinition.ArePropertiesValid(Project, Module.Parameters, FirstInput))
                {
                    return InputFileDefinition.ToInputOutputDescription("Plain text");
                }
                else
                {
                    return new InputOutputDescription("Plain text", string.Empty, false);
                }
            }
        }

        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // Resolves the file definition against the given parameters and marks every resulting
            // path as Inbound.
            return PathInfo.FromInputFileDefinition(InputFileDefinition, Project, parameters, FirstInput, DependencyKind.Inbound);
        }
        
        public override void CollectParameterNames()
        {
            InputFileDefinition.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            InputFileDefinition.CollectColumnNames(RefColumnNames);
            // The target column is added unconditionally, after any columns the file definition
            // references.
            RefColumnNames.Add(ColumnName);
        }

        public override void ReadOverride(XElement data)
        {
            this.InputFileDefinition.Read(data.Element(CoreConstants.TAG_INPUT_FILE_DEFINITION));
            this.Encoding.Read(data.Element(CoreConstants.TAG_TEXT_ENCODING));
            this.ColumnName = XmlUtil.GetXAttributeValue(data, CoreConstants.ATTRIBUTE_COLUMN_NAME, true, false);
            // Rows is the fallback mode when the attribute is absent.
            this.Mode = XmlUtil.GetXAttributeEnumValue<ImportPlainTextMode>(data, CoreConstants.ATTRIBUTE_MODE, ImportPlainTextMode.Rows);
        }

        public override XElement Save(string name)
        {
            XElement data = base.Save(name);
            data.Add(this.InputFileDefinition.Save(CoreConstants.TAG_INPUT_FILE_DEFINITION),
                this.Encoding.Save(CoreConstants.TAG_TEXT_ENCODING),
                XmlUtil.CreateAttribute(CoreConstants.ATTRIBUTE_COLUMN_NAME, this.ColumnName),
                XmlUtil.CreateAttribute(CoreConstants.ATTRIBUTE_MODE, this.Mode));

            return data;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<ImportPlainTextAction>();
            // Passes the new action so the cloned file definition belongs to the copy, not to this
            // instance.
            res.InputFileDefinition = this.InputFileDefinition.Clone(res);
            res.Encoding = this.Encoding.Clone();
            res.ColumnName = this.ColumnName;
            res.Mode = Mode;

            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // In Single mode this yields "Create one with one cell for each row in a column that".
            // In any other mode it yields "Create one row with a column that".
            string modeText = string.Format("Create {0} a column that", InputFileDefinition.Mode == InputFileDefinitionMode.Single ? "one with one cell for each row in" : "one row with");
            if (!string.IsNullOrEmpty(ColumnName))
            {
                step.Description.AddText(modeText + " contains the plain text content of the file is " + ContractsUtil.ColumnName(ColumnName) + ".");
            }
            else
            {
                step.Description.AddText(modeText + ".");
            }

            // The file definition appends its own description of the file, using "imported" as the
            // verb.
            InputFileDefinition.GenerateDocumentation(step, "imported");

            // Adds a separate paragraph naming the encoding and the description of the row mode.
            step.AddParagraph("Read the text file with type of encoding " + Encoding.GenerateDocumentation("text file") + " and row mode " + EnumUtil.GetEnumDescription(Mode) + ".");
        }

        #region IActionWithInputFile Members

        /// <summary>
        /// Uses the file-dialog filter format of a description and a wildcard pattern separated by
        /// a vertical bar.
        /// </summary>
        public string Filter => @"Text Files (*.txt)|*.txt";

        public string DefaultExtension => @"txt";

        public string SearchExtensions => @"txt";
        #endregion
    }
}
