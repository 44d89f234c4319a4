/*
 * Holds the settings of a one-input, one-output step that parses XML from a column into a tabular
 * dataset. It has the same column, naming and subset options as the JSON parser, and adds DTD
 * handling, decimal and thousand separators, and a value-type mode. ValidatePropertiesOverride
 * checks these settings, including that the two separators work together. Save and ReadOverride
 * write and read them as XML attributes plus a Path element, and a Paths element only while
 * ParseAllPaths is false. Clone copies them, and Description and GenerateDocumentation turn them
 * into text. In that text, the column-name mode is chosen by its integer value.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Morph.DataServices;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Represents an <see cref="ActionBase"/> used for parsing xml data into another dataset
    /// </summary>
    [DisplayName("Parse XML")]
    [HelpTopic("parsexml")]
    [MiniHelp("Parse XML data into a tabular dataset.")]
    [ActionCategory("Transform", "Web")]
    [ActionCapability(ActionCapability.ParseXml)]
    [LogicOwner(CodeOwners.Andrew_Wellazo)]
    public class ParseXmlAction : ActionBase, IActionWithInitializableColumn, IActionWithDecimalSeparator
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ParseXmlAction"/> class
        /// </summary>
        public ParseXmlAction() : base(1, 1)
        {
        }

        #endregion // Constructor


        #region Properties

        /// <summary>
        /// Name of the column containing the XML to parse
        /// </summary>
        public string ColumnName
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Determines the behavior of DOCTYPE processing. 
        /// </summary>
        public DtdProcessing DtdProcessing
        {
            // DtdProcessing.Prohibit is this enum's zero value, so both a new instance and a read
            // without the attribute prohibit DTD processing.
            get;
            set;
        }

        /// <inheritdoc />
        public DecimalSeparator DecimalSeparator
        {
            // The decimal and thousand separators are validated as a pair in
            // ValidatePropertiesOverride, and the documentation text describes the thousand
            // separator relative to the decimal one.
            get;
            set;
        }

        /// <inheritdoc />
        public ThousandSeparator ThousandSeparator
        {
            get;
            set;
        }

        /// <summary>
        /// Defines data types of values
        /// </summary>
        public XmlValueTypes ValueTypes
        {
            // GenerateDocumentation adds text only for Auto and AllText; any other value adds
            // nothing.
            get;
            set;
        }

        /// <summary>
        /// Defines the path to extract from the XML element 
        /// </summary>
        public TypifiedText Path
        {
            get;
            set;
        } = new TypifiedText(TypifiedTextType.List);

        /// <summary>
        /// Determines the source of column names
        /// </summary>
        public ParseXmlColumnNamesMode ColumnNamesMode
        {
            get;
            set;
        } = ParseXmlColumnNamesMode.ElementName;

        /// <summary>
        /// True to avoid deletion of the column containing the XML
        /// </summary>
        public bool DontDeleteOriginalColumn
        {
            get;
            set;
        }

        /// <summary>
        /// True to parse all paths in the given XML element; False to parse only paths in the ParsePaths
        /// </summary>
        public bool ParseAllPaths
        {
            get;
            set;
        } = true;

        /// <summary>
        /// A collection of paths to parse from the given XML element
        /// </summary>
        public StringCollection ParsePaths
        {
            get;
            set;
        } = new StringCollection();

        #endregion // Properties


        #region Overrides

        /// <inheritdoc />
        public void InitializeColumnName(string columnName)
        {
            // Only an empty or null name is replaced, so a column that is already set is kept.
            if (string.IsNullOrEmpty(ColumnName))
            {
                ColumnName = columnName;
            }
        }

        /// <inheritdoc />
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, TextUtil.ColumnName);

            // The third argument is true here, while ParseJsonAction passes false for its
            // JsonPath.
            Path.ValidateProperties(res, TextUtil.Path, true, Module.Parameters, FirstInput);

            // Parsing only listed paths with an empty list would select nothing, so this is an
            // error. When ParseAllPaths is true the list is ignored.
            if (!ParseAllPaths && !ParsePaths.Any())
            {
                res.Add(ErrorDescriptions.At_least_one_path_is_required_when_parse_all_paths_option_is_false);
            }

            // The separators are checked together, since a valid decimal separator can clash with
            // the chosen thousand separator.
            ValidationUtil.ValidateDecimalAndThousandSeparators(res, DecimalSeparator, ThousandSeparator);

            // Column existence can be checked only after the first input's dataset has been
            // calculated.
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
                // Returns null while any property is invalid.
                if (ArePropertiesValid)
                {
                    return TextUtil.ParseXmlFrom + ContractsUtil.ColumnName(ColumnName);
                }

                return null;
            }
        }

        /// <inheritdoc />
        public override void CollectColumnNames()
        {
            // Columns referenced by Path are collected first, then the XML source column.
            Path.CollectColumnNames(RefColumnNames);
            CollectColumnNames(ColumnName);

            // When every path is parsed, the output columns depend on the data, so nothing is
            // predicted.
            if (!ParseAllPaths)
            {
                // Only List and Text paths provide usable values through Path.Value.
                if ((Path.Type == TypifiedTextType.List ||
                     Path.Type == TypifiedTextType.Text))
                {
                    // Unlike the JSON parser, which reduces the mode to a bool, the whole
                    // ColumnNamesMode goes to the helper together with each listed path and
                    // Path.Value.
                    var columnNameSource = ParsePaths.Select(x => XmlUtil.GetParsedFieldName(x, Path.Value, ColumnNamesMode));
                    // The predicted names are sanitized before they are collected.
                    CollectColumnNames(Sanitizer.sanitizeColumnNames(columnNameSource));
                }
            }
        }

        /// <inheritdoc />
        public override void CollectParameterNames()
        {
            // Parameters are referenced only through Path.
            Path.CollectParameterNames(RefParameterNames);
        }

        /// <inheritdoc />
        public override void ReadOverride(XElement data)
        {
            ColumnName = data.GetXAttributeValue(XmlAttributes.ColumnName);
            // Defaults used when an attribute is absent: Prohibit, Point, Default and Auto.
            DtdProcessing = data.GetXAttributeEnumValue(XmlAttributes.DtdProcessing, DtdProcessing.Prohibit);
            DecimalSeparator = data.GetXAttributeEnumValue(XmlAttributes.DecimalSeparator, DecimalSeparator.Point);
            ThousandSeparator = data.GetXAttributeEnumValue(XmlAttributes.ThousandSeparator, ThousandSeparator.Default);
            ValueTypes = data.GetXAttributeEnumValue(XmlAttributes.ValueTypes, XmlValueTypes.Auto);

            // Path is read from its own child element, not from an attribute.
            Path.Read(data.Element(XmlElements.Path));

            // ElementName is both the initializer and the fallback for a missing attribute.
            ColumnNamesMode = data.GetXAttributeEnumValue(XmlAttributes.ColumnNames, ParseXmlColumnNamesMode.ElementName);

            DontDeleteOriginalColumn = data.GetXAttributeBoolValue(XmlAttributes.DontDeleteOriginalColumn, false);

            // ParseAllPaths defaults to true, so XML without the attribute parses every path.
            ParseAllPaths = data.GetXAttributeBoolValue(XmlAttributes.ParseAllPaths, true);

            // The Paths element is read only when a subset is parsed; otherwise ParsePaths keeps
            // its current contents.
            if (!ParseAllPaths)
            {
                ParsePaths.Read(data.Element(XmlElements.Paths));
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

            // Every enum and bool setting is written, even at its default value.
            el.Add(Path.Save(XmlElements.Path),
                XmlUtil.CreateAttribute(XmlAttributes.DtdProcessing, DtdProcessing),
                XmlUtil.CreateAttribute(XmlAttributes.DecimalSeparator, DecimalSeparator),
                XmlUtil.CreateAttribute(XmlAttributes.ThousandSeparator, ThousandSeparator),
                XmlUtil.CreateAttribute(XmlAttributes.ValueTypes, ValueTypes),
                XmlUtil.CreateAttribute(XmlAttributes.ColumnNames, ColumnNamesMode),
                XmlUtil.CreateAttribute(XmlAttributes.DontDeleteOriginalColumn, DontDeleteOriginalColumn),
                XmlUtil.CreateAttribute(XmlAttributes.ParseAllPaths, ParseAllPaths));

            // Mirrors ReadOverride: Paths is saved only under the same condition in which it is
            // read.
            if (!ParseAllPaths)
            {
                el.Add(ParsePaths.Save(XmlElements.Paths));
            }

            return el;
        }

        /// <inheritdoc />
        public override ActionBase Clone()
        {
            // The base clone comes first, then every setting of this class is copied onto it.
            ParseXmlAction clone = base.Clone<ParseXmlAction>();

            clone.ColumnName = ColumnName;
            clone.DtdProcessing = DtdProcessing;
            clone.DecimalSeparator = DecimalSeparator;
            clone.ThousandSeparator = ThousandSeparator;
            clone.ValueTypes = ValueTypes;
            // Path and ParsePaths go through their own Clone methods; the other values are
            // assigned directly.
            clone.Path = Path.Clone();
            clone.ColumnNamesMode = ColumnNamesMode;
            clone.DontDeleteOriginalColumn = DontDeleteOriginalColumn;
            clone.ParseAllPaths = ParseAllPaths;
            clone.ParsePaths = ParsePaths.Clone();

            return clone;
        }

        /// <inheritdoc />
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // Unlike ParseJsonAction, an empty List path is not replaced by an undefined marker.
            // ToString renders it with the values prefix and separator.
            step.Description.AddText(TextUtil.ParseXmlFrom + ContractsUtil.ColumnName(ColumnName)
                                                                      + TextUtil.Applying + Path.ToString(TextUtil.ValuesPrefix, TextUtil.ValuesSeparator, false, string.Empty) + ".");

            // Choose picks one of three texts by the mode's integer value, so the order of these
            // texts must follow the order of the enum's values.
            step.Description.AddText(TextUtil.Preserve1s_XmlValuesInColumn2.FormatWith(
                HelperUtil.Choose((int) ColumnNamesMode,
                    TextUtil.ElementName, TextUtil.ParentAndElementNameWithDot, TextUtil.XPath)));

            step.Description.AddText(TextUtil.ParseTagsOfColumn1s.FormatWith(
                ContractsUtil.ColumnName(ColumnName)));

            // The path list is shown only when a subset is parsed.
            if (!ParseAllPaths)
            {
                step.AddParagraph(TextUtil.Following_paths_should_be_parsed);

                step.Items.Add(
                    new List(
                        ListType.Unordered,
                        ParsePaths));
            }

            // The options sentence is built in a fixed order: DTD handling, decimal separator,
            // thousand separator, value types, then a closing period.
            string description = TextUtil.ProhibitedDefault;
            // Enum descriptions are lowercased so they read inside the running sentence.
            description += DtdProcessing.GetEnumDescription().ToLower();
            description += TextUtil._DecimalSeparator + DecimalSeparator.GetEnumDescription().ToLower();
            // The thousand separator's display name is derived with the decimal separator in mind.
            description += TextUtil._ThousandSeparator + ThousandSeparator.ToDisplayName(DecimalSeparator, false);

            // Only Auto and AllText add text; any other value goes straight to the closing period.
            if (ValueTypes == XmlValueTypes.Auto)
            {
                description += TextUtil._ValueTypesAutoText;
            }
            else if (ValueTypes == XmlValueTypes.AllText)
            {
                description += TextUtil._ValueTypesAllText;
            }

            description += ".";

            // The options sentence is added as its own paragraph after any path list.
            step.Items.Add(new Paragraph(description));
        }

        #endregion // Overrides
    }
}
