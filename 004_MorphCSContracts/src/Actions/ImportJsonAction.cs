/*
 * Imports one or more JSON files as a workflow action. Its settings are an input file definition,
 * a text encoding, a parsing mode, a JSON path, a column-naming mode and an optional whitelist of
 * property names. Every setting passes through validation, name collection, XML read and save,
 * cloning and documentation, so a new setting has to be handled in each of those methods. The
 * whitelist only matters, and is only persisted, while ImportAllProperties is false.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataServices;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Import JSON file")]
    [HelpTopic("importjson")]
    [MiniHelp("Import one or multiple JSON files.")]
    [ActionCategory("Import", "File")]
    [ActionCapabilityAttribute(ActionCapability.ImportData)]
    [Capabilities.SystemAttribute(KnownSystem.JsonFile)]
    [LogicOwner(CodeOwners.BelriRo)]
    public partial class ImportJsonAction : ActionBase, IActionWithInputFile, IActionWithPathDependencies
    {
        #region Private fields

        /// <summary>
        /// Holds the enum's default value until the setter or ReadOverride assigns it. ReadOverride
        /// falls back to Sparse when the attribute is missing.
        /// </summary>
        private JsonParsingMode _mode;

        /// <summary>
        /// CollectColumnNames passes true to the field-name helper only for PropertyName, which is
        /// also the fallback in ReadOverride.
        /// </summary>
        private ParseJsonColumnNamesMode _columnNamesMode;

        /// <summary>
        /// Serialized as its own child element; GenerateDocumentation prefixes the parsing-mode
        /// text with its output.
        /// </summary>
        private TextEncoding _encoding = new TextEncoding();

        /// <summary>
        /// Starts as a List-typed value. GenerateDocumentation describes a List path with no value
        /// as the whole JSON document.
        /// </summary>
        private TypifiedText _jsonPath = new TypifiedText(TypifiedTextType.List);

        /// <summary>
        /// True by default, matching the ReadOverride fallback. While true, JsonProperties is
        /// ignored by validation, column collection, persistence and documentation.
        /// </summary>
        private bool _importAllProperties = true;

        /// <summary>
        /// The property names to import when ImportAllProperties is false. Validation requires at
        /// least one entry in that case.
        /// </summary>
        private StringCollection _jsonProperties = new StringCollection();

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets input file definition.
        /// </summary>
        public InputFileDefinition InputFileDefinition { get; set; }

        /// <summary>
        /// Gets or sets encoding.
        /// </summary>
        public TextEncoding Encoding { get => _encoding; set => _encoding = value; }

        /// <summary>
        /// Gets or sets parsing mode.
        /// </summary>
        public JsonParsingMode ParsingMode { get => _mode; set => _mode = value; }

        /// <summary>
        /// Gets or sets JSON path for importing only the selected hierarchy.
        /// </summary>
        public TypifiedText JsonPath { get => _jsonPath; set => _jsonPath = value; }

        /// <summary>
        /// Gets or sets the names definition mode.
        /// </summary>
        public ParseJsonColumnNamesMode ColumnNamesMode { get => _columnNamesMode; set => _columnNamesMode = value; }

        /// <summary>
        /// Gets or sets the flag indicating that all JSON properties should be imported.
        /// </summary>
        public bool ImportAllProperties { get => _importAllProperties; set => _importAllProperties = value; }

        /// <summary>
        /// Gets or sets the list of JSON properties to be imported if ImportAllProperties flag is turned off.
        /// </summary>
        public StringCollection JsonProperties { get => _jsonProperties; set => _jsonProperties = value; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportJsonAction"/> class.
        /// </summary>
        public ImportJsonAction() : base(1, 1)
        {
            // The file definition gets this action as its owner. Clone builds a new definition
            // owned by the copy instead of reusing this one.
            this.InputFileDefinition = new InputFileDefinition(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportJsonAction"/> class.
        /// </summary>
        public ImportJsonAction(string fileName) : base(1, 1)
        {
            // Same as the parameterless constructor, but the file definition is seeded with the
            // given file name.
            this.InputFileDefinition = new InputFileDefinition(this, fileName);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Validates properties and adds found errors to the collection
        /// </summary>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The file settings are checked against the project, the module parameters and the
            // first input before the JSON path is checked.
            InputFileDefinition.ValidateProperties(res, Project, Module.Parameters, this.FirstInput);
            JsonPath.ValidateProperties(res, LB_ImportJson_JsonPath, false, Module.Parameters, this.FirstInput);
            // Whitelist mode with an empty list is invalid. For example, ImportAllProperties =
            // false with zero names adds ER_ImportJson_NoPropertyToImport.
            if (!ImportAllProperties && !JsonProperties.Any())
            {
                res.Add(ER_ImportJson_NoPropertyToImport);
            }
        }

        /// <inheritdoc/>
        public override string? Description
        {
            // Returns null while any property is invalid. Otherwise it joins the import resource
            // text with the file definition's string form.
            get { return ArePropertiesValid ? SR_ImportJson_Import + InputFileDefinition.ToString(true) : null; }
        }

        /// <inheritdoc/>
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // Dependencies come only from the input file definition, resolved with the given
            // parameters. They are marked Inbound because the file is read, not written.
            return PathInfo.FromInputFileDefinition(InputFileDefinition, Project, parameters, this.FirstInput, DependencyKind.Inbound);
        }

        /// <summary>
        /// Adds list of column names
        /// </summary>
        public override void CollectColumnNames()
        {
            // Names from the file definition are always added first.
            InputFileDefinition.CollectColumnNames(RefColumnNames);
            // Extra names are predicted only in whitelist mode with a List or Text path. Any other
            // path type, or importing all properties, adds nothing beyond the file definition's
            // names.
            if (!ImportAllProperties && (JsonPath.Type == TypifiedTextType.List || JsonPath.Type == TypifiedTextType.Text))
            {
                // The PropertyName mode becomes the true flag for the helper; every other mode
                // passes false.
                bool useDataColumnName = ColumnNamesMode == ParseJsonColumnNamesMode.PropertyName;
                string[] columnNames = JsonHelper.getParsedFieldNames(JsonProperties, JsonPath.Value, useDataColumnName);
                // The helper's names are sanitized before being added.
                CollectColumnNames(Sanitizer.sanitizeColumnNames(columnNames));
            }
        }

        /// <summary>
        /// Adds names of parameters used in the JSON path
        /// </summary>
        public override void CollectParameterNames()
        {
            // Collects parameters referenced by both the file definition and the JSON path, so
            // parameter lookups see both.
            InputFileDefinition.CollectParameterNames(RefParameterNames);
            JsonPath.CollectParameterNames(RefParameterNames);
        }

        /// <inheritdoc/>
        public override void ReadOverride(XElement data)
        {
            // Each setting is read from the same element or attribute name that Save writes. A
            // rename has to change both methods.
            InputFileDefinition.Read(data.Element(XE_InputFile));
            Encoding.Read(data.Element(XE_Encoding));
            // A missing attribute yields Sparse. Likewise PropertyName and true are the fallbacks
            // for the two attributes below.
            ParsingMode = XmlUtil.GetXAttributeEnumValue(data, XA_JsonParsingMode, JsonParsingMode.Sparse);
            JsonPath.Read(data.Element(XE_JsonPath));
            ColumnNamesMode = XmlUtil.GetXAttributeEnumValue(data, XA_ColumnNamesMode, ParseJsonColumnNamesMode.PropertyName);
            ImportAllProperties = XmlUtil.GetXAttributeBoolValue(data, XA_ImportAllProperties, true);
            
            // The whitelist element is read only in whitelist mode. Otherwise JsonProperties keeps
            // whatever it already held.
            if(!ImportAllProperties)
            {
                JsonProperties.Read(data.Element(XE_JsonProperties));
            }
        }

        /// <inheritdoc/>
        public override XElement Save(string name)
        {
            // The base element comes first, then the settings are appended as child elements and
            // attributes.
            XElement data = base.Save(name);
            data.Add(InputFileDefinition.Save(XE_InputFile), Encoding.Save(XE_Encoding), XmlUtil.CreateAttribute(XA_JsonParsingMode, ParsingMode), JsonPath.Save(XE_JsonPath),
                XmlUtil.CreateAttribute(XA_ColumnNamesMode, ColumnNamesMode), XmlUtil.CreateAttribute(XA_ImportAllProperties, ImportAllProperties));
            // Mirrors ReadOverride: the list is saved only while it is in use. A list kept with
            // ImportAllProperties true is therefore dropped on a save-and-reload.
            if (!ImportAllProperties)
            {
                data.Add(JsonProperties.Save(XE_JsonProperties));
            }
            return data;
        }

        /// <inheritdoc/>
        public override ActionBase Clone()
        {
            // The base clone is followed by reassigning every setting. The file definition is
            // cloned with the copy as its owner.
            ImportJsonAction res = base.Clone<ImportJsonAction>();
            res.InputFileDefinition = InputFileDefinition.Clone(res);
            res.JsonPath = JsonPath.Clone();
            res.Encoding = Encoding.Clone();
            res.ParsingMode = ParsingMode;
            res.ColumnNamesMode = ColumnNamesMode;
            res.ImportAllProperties = ImportAllProperties;
            // Each reference-typed setting is reassigned through its own Clone call rather than
            // assigned the original object.
            res.JsonProperties = JsonProperties.Clone();
            return res;
        }

        /// <inheritdoc/>
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection? sharedDataConnectors)
        {
            // Chooses single-file or multiple-file wording from the file definition's mode.
            step.Description.AddText(string.Format(DC_Import2, InputFileDefinition.Mode == InputFileDefinitionMode.Single ? DC_Import_Single : DC_Import_Multiple));
            // An empty List path is described as the whole JSON. Any other path is formatted with
            // the JSON path label.
            string jsonPath = JsonPath.Type == TypifiedTextType.List && !JsonPath.HasValue ? DC_WholeJSON : 
                JsonPath.ToString(string.Empty, DC_Val_JsonPath, false, string.Empty);
            step.Description.AddText(DC_JsonPath + jsonPath + DC_Dot);
            // Reports Yes only for the PropertyName column-naming mode.
            step.Description.AddText(DC_UseDataColumnNamesIsEnabled + (ColumnNamesMode == ParseJsonColumnNamesMode.PropertyName ? DC_Yes : DC_No) + DC_Dot);
            InputFileDefinition.GenerateDocumentation(step, DC_Section_InputFile);
            // The property names are listed as an unordered list only in whitelist mode.
            if (!ImportAllProperties)
            {
                step.AddParagraph(DC_FollowingProperiesWillBeImported);
                step.Items.Add(new List(ListType.Unordered, JsonProperties.Select(x => x)));
            }
            // Encoding and parsing mode come last; the mode is shown through its enum description.
            step.Description.AddText(Encoding.GenerateDocumentation(DC_JsonSource) + DC_JsonParsingModeIsEnabled + ParsingMode.GetEnumDescription() + DC_Dot);
        }

        #endregion

        #region IActionWithInputFile implementation

        /// <inheritdoc/>
        public string Filter => "JSON Files (*.json)|*.json";

        /// <inheritdoc/>
        public string DefaultExtension => ".json";

        /// <inheritdoc/>
        public string SearchExtensions => "*.json";
        #endregion
    }
}
