/*
 * Holds the settings of a one-input, one-output step that turns JSON into a tabular dataset: which
 * column holds the JSON, the path values in JsonPath, how output columns are named, and whether
 * every property or only a listed subset is parsed. ValidatePropertiesOverride checks these
 * settings. Save and ReadOverride write and read them as XML, and Clone copies them. Description
 * and GenerateDocumentation turn them into readable text. JsonProperties is written and read only
 * while ParseAllProperties is false, so the flag and the JsonProperties element must stay in step
 * between Save and ReadOverride.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataServices;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Represents an <see cref="ActionBase"/> used for parsing json data into another dataset
    /// </summary>
    [DisplayName("Parse JSON")]
    [HelpTopic("parsejson")]
    [MiniHelp("Parse one or more JSONs into a tabular dataset.")]
    [ActionCategory("Transform", "Web")]
    [ActionCapability(ActionCapability.ParseJson)]
    [LogicOwner(CodeOwners.Andrew_Wellazo)]
    public class ParseJsonAction : ActionBase, IActionWithInitializableColumn
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ParseJsonAction"/> class
        /// </summary>
        public ParseJsonAction() : base(1, 1)
        {

        }


        #endregion // Constructor


        #region Properties

        /// <summary>
        /// The name of the column containing the JSON to parse
        /// </summary>
        public string ColumnName
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// The path to the JSON files to process
        /// </summary>
        public TypifiedText JsonPath
        {
            get;
            set;
        } = new TypifiedText(TypifiedTextType.List);

        /// <summary>
        /// Determines names of columns containing the parsed values
        /// </summary>
        public ParseJsonColumnNamesMode ColumnNamesMode
        {
            get;
            set;
        } = ParseJsonColumnNamesMode.PropertyName;

        /// <summary>
        /// True to avoid deletion of the column containing the JSON data
        /// </summary>
        public bool DontDeleteOriginalColumn
        {
            get;
            set;
        }

        /// <summary>
        /// Determines how JSON values will be parsed into the output 
        /// </summary>
        public JsonParsingMode ParsingMode
        {
            // There is no initializer here, so a new instance holds the enum's default value;
            // ReadOverride instead falls back to Sparse when the attribute is missing.
            get;
            set;
        }

        /// <summary>
        /// True parse all paths; false - only paths in <see cref="JsonProperties"/>
        /// </summary>
        public bool ParseAllProperties
        {
            get;
            set;
        } = true;

        /// <summary>
        /// The properties to parse from the JSON values
        /// </summary>
        public StringCollection JsonProperties
        {
            get;
            set;
        } = new StringCollection();

        #endregion // Properties


        #region Overrides

        /// <inheritdoc />
        public void InitializeColumnName(string columnName)
        {
            // Only an empty or null name is replaced, so a column that is already set, for example
            // one restored by ReadOverride, is kept.
            if (string.IsNullOrEmpty(ColumnName))
            {
                ColumnName = columnName;
            }
        }

        /// <inheritdoc />
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, TextUtil.ColumnName);

            // The third argument is false here, while ParseXmlAction passes true for its Path.
            JsonPath.ValidateProperties(res, TextUtil.JsonPath, false, Module.Parameters, FirstInput);

            // Parsing only listed properties with an empty list would select nothing, so this is
            // an error. When ParseAllProperties is true the list is ignored.
            if (!ParseAllProperties && !JsonProperties.Any())
            {
                res.Add(ErrorDescriptions.At_least_one_property_is_required_when_parse_all_properties_option_is_false);
            }

            // Column existence can be checked only once the first input's dataset has been
            // calculated. Before that, an unknown column name is not reported by this method.
            if (IsFirstInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, ColumnName);
            }
        }

        /// <inheritdoc />
        public override string Description
        {
            get
            {
                // Returns null, not a partial text, while any property is invalid.
                if (ArePropertiesValid)
                {
                    return TextUtil.ParseFrom + ContractsUtil.ColumnName(ColumnName);
                }

                return null;
            }
        }

        /// <inheritdoc />
        public override void CollectColumnNames()
        {
            // Columns referenced by JsonPath are collected first, then the JSON source column
            // itself.
            JsonPath.CollectColumnNames(RefColumnNames);

            CollectColumnNames(ColumnName);

            // When every property is parsed, the output columns depend on the data, so no names
            // are predicted.
            if (!ParseAllProperties)
            {
                // Avoid collecting column names in case of File connector or Folder as they are irrelevant
                bool isRelevantConnectorType = JsonPath.Type == TypifiedTextType.List || JsonPath.Type == TypifiedTextType.Text;

                // Only List and Text paths carry their values in JsonPath.Value, which is what the
                // name helper receives.
                if (isRelevantConnectorType)
                {
                    // The helper receives true only in PropertyName mode; every other mode passes
                    // false.
                    bool useParsedFieldName = ColumnNamesMode == ParseJsonColumnNamesMode.PropertyName;

                    string[] parsedColumns = JsonHelper.getParsedFieldNames(JsonProperties, JsonPath.Value, useParsedFieldName);

                    // The predicted names are sanitized before they are collected.
                    CollectColumnNames(Sanitizer.sanitizeColumnNames(parsedColumns));
                }
            }
        }

        /// <inheritdoc />
        public override void CollectParameterNames()
        {
            // Parameters are referenced only through JsonPath.
            JsonPath.CollectParameterNames(RefParameterNames);
        }

        /// <inheritdoc />
        public override void ReadOverride(XElement data)
        {
            ColumnName = data.GetXAttributeValue(XmlAttributes.ColumnName);

            JsonPath.Read(data.Element(XmlElements.JsonPath));

            // The defaults used here (PropertyName, false, Sparse, true) match the property
            // initializers, except ParsingMode, which has no initializer.
            ColumnNamesMode = data.GetXAttributeEnumValue(XmlAttributes.ColumnNames, ParseJsonColumnNamesMode.PropertyName);

            DontDeleteOriginalColumn = data.GetXAttributeBoolValue(XmlAttributes.DontDeleteOriginalColumn, false);

            ParsingMode = data.GetXAttributeEnumValue(XmlAttributes.ParsingMode, JsonParsingMode.Sparse);

            ParseAllProperties = data.GetXAttributeBoolValue(XmlAttributes.ParseAllProperties, true);

            // When all properties are parsed, the saved XML holds no property list, so
            // JsonProperties keeps whatever it already contained.
            if (!ParseAllProperties)
            {
                JsonProperties.Read(data.Element(XmlElements.JsonProperties));
            }
        }


        /// <inheritdoc />
        public override XElement Save(string name)
        {
            // The base element comes first, and this action's attributes and child elements are
            // added to it.
            XElement el = base.Save(name);

            // A blank column name leaves no attribute at all.
            el.AddStringAttributeIfNotEmpty(XmlAttributes.ColumnName, ColumnName);

            // Enum and bool attributes are always written, even when they hold their default
            // values.
            el.Add(JsonPath.Save(XmlElements.JsonPath),
                XmlUtil.CreateAttribute(XmlAttributes.ColumnNames, ColumnNamesMode),
                XmlUtil.CreateAttribute(XmlAttributes.DontDeleteOriginalColumn, DontDeleteOriginalColumn),
                XmlUtil.CreateAttribute(XmlAttributes.ParsingMode, ParsingMode),
                XmlUtil.CreateAttribute(XmlAttributes.ParseAllProperties, ParseAllProperties));

            // Mirrors ReadOverride: the property list is saved only under the same condition in
            // which it is read.
            if (!ParseAllProperties)
            {
                el.Add(JsonProperties.Save(XmlElements.JsonProperties));
            }

            return el;
        }

        /// <inheritdoc />
        public override ActionBase Clone()
        {
            // The base clone comes first, then every setting of this class is copied onto it.
            ParseJsonAction clone = base.Clone<ParseJsonAction>();

            clone.ColumnName = ColumnName;
            // JsonPath and JsonProperties go through their own Clone methods; the other values are
            // assigned directly.
            clone.JsonPath = JsonPath.Clone();
            clone.ColumnNamesMode = ColumnNamesMode;
            clone.DontDeleteOriginalColumn = DontDeleteOriginalColumn;
            clone.ParsingMode = ParsingMode;
            clone.ParseAllProperties = ParseAllProperties;
            clone.JsonProperties = JsonProperties.Clone();

            return clone;
        }

        /// <inheritdoc />
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            step.Description.AddText(TextUtil.ParseFrom + ContractsUtil.ColumnName(ColumnName));

            // An empty List-type path is shown as undefined. Any other path, including an empty
            // Text one, is rendered by ToString with the values separator.
            string path = JsonPath.Type == TypifiedTextType.List && !JsonPath.HasValue ? TextUtil.Undefined : JsonPath.ToString(string.Empty, TextUtil.ValuesSeparator, false, string.Empty);

            step.Description.AddText(TextUtil.From + path + ".");

            // Only DotSeparatedPath gets its own wording; every other mode is described as
            // property name.
            step.Description.AddText(TextUtil.Preserve1s_ValuesInColumn2
                .FormatWith(ColumnNamesMode == ParseJsonColumnNamesMode.DotSeparatedPath ? TextUtil.DotSeparatedPath : TextUtil.PropertyName));

            if (DontDeleteOriginalColumn)
            {
                step.Description.AddText(TextUtil.Option_s_sFollowing1s
                    .FormatWith(ContractsUtil.ColumnName(ColumnName)));
            }

            // The parsing mode is described by its enum description text.
            step.Description.AddText(TextUtil.SparseOrDenseParsing1s.FormatWith(ParsingMode.GetEnumDescription()) + ".");

            // The property list is shown only when a subset is parsed, matching what Save writes.
            if (!ParseAllProperties)
            {
                step.AddParagraph(TextUtil.Following_json_properties_should_be_parsed);

                step.Items.Add(
                    new List(
                        ListType.Unordered,
                        JsonProperties.Select(s => s)));
            }
        }
        #endregion // Overrides
    }
}
