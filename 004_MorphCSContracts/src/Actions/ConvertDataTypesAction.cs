using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The action that converts data in the <see cref="DataTable" /> from one data type to another.
    /// </summary>
    [DisplayName("Convert data type")]
    [HelpTopic("convert")]
    [MiniHelp("Convert column values from one data type (e.g. text) to another (e.g. number).")]
    [ActionCategory("Transform", new[] { "Basic" })]
    [ActionCapability(ActionCapability.ConvertDataType)]
    public partial class ConvertDataTypesAction : ActionBase, IActionWithDecimalSeparator
    {
        // Both constructors assign a collection, so ColumnNames is non-null after construction
        // unless a caller sets it to null.
        StringCollection columnNames;

        DataTypeConversion conversion;

        // Format and Value start as plain text. Read and Clone replace or fill these instances
        // rather than creating them on demand.
        TypifiedText format = new TypifiedText(TypifiedTextType.Text);
        FSContracts.ColumnFormat numberFormat;
        DecimalSeparator decimalSeparator;
        ThousandSeparator thousandSeparator;
        TypifiedText value = new TypifiedText(TypifiedTextType.Text);
        DataTypeConversionFailureOption failureOption;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvertDataTypesAction" /> class.
        /// </summary>
        public ConvertDataTypesAction()
            : base(1, 1)
        {
            ColumnNames = new StringCollection();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvertDataTypesAction" /> class.
        /// </summary>
        /// <param name="columnNames">The column names.</param>
        /// <param name="conversion">The conversion.</param>
        public ConvertDataTypesAction(System.Collections.Generic.IEnumerable<string> columnNames,
                                        DataTypeConversion conversion)
            : base(1, 1)
        {
            ColumnNames = new StringCollection(columnNames);
            Conversion = conversion;
        }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        /// <value>The name of the column.</value>
        public StringCollection ColumnNames { get { return columnNames; } set { columnNames = value; } }

        /// <summary>
        /// Gets or sets the conversion.
        /// </summary>
        /// <value>The conversion.</value>
        public DataTypeConversion Conversion { get { return conversion; } set { conversion = value; } }

        /// <summary>
        /// Gets the format.
        /// </summary>
        /// <value>The format.</value>
        public TypifiedText Format { get { return format; } set { format = value; } }

        /// <summary>
        /// Gets or sets the number format.
        /// </summary>
        /// <value>The number format.</value>
        public FSContracts.ColumnFormat NumberFormat { get { return numberFormat; } set { numberFormat = value; } }

        /// <summary>
        /// Gets or sets the decimal separator.
        /// </summary>
        public DecimalSeparator DecimalSeparator { get { return decimalSeparator; } set { decimalSeparator = value; } }

        /// <summary>
        /// Gets or sets the thousand separator.
        /// </summary>
        public ThousandSeparator ThousandSeparator { get { return thousandSeparator; } set { thousandSeparator = value; } }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public TypifiedText Value { get { return value; } set { this.value = value; } }

        /// <summary>
        /// Gets the failure option.
        /// </summary>
        /// <value>The failure option.</value>
        public DataTypeConversionFailureOption FailureOption { get { return failureOption; } set { failureOption = value; } }

        /// <summary>
        /// Allows an action to validate its properties.
        /// Should be overriden if the action has property validation.
        /// The base implementation should NOT be called.
        /// </summary>
        /// <param name="res">The <see cref="ErrorCollection"/> to add errors to.</param>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // An empty column list is rejected here. Description indexes ColumnNames[0] only after
            // ArePropertiesValid, so this check is what keeps that index in range.
            if (!ColumnNames.Any())
            {
                res.Add(ColumnNamesIsEmpty);
            }

            // Each conversion validates only the settings it uses. EverythingToText has no
            // setting-specific checks beyond the column list.
            if (Conversion == DataTypeConversion.TextToDate)
            {
                Format.ValidateProperties(res,
                                            PropertyDisplayNames.DateTimeFormat,
                                            true,
                                            Module.Parameters,
                                            FirstInput);
            }
            else if (Conversion == DataTypeConversion.TextToNumber)
            {
                // Only the text-to-number conversion parses with separators, so the pair is
                // validated only here.
                ValidationUtil.ValidateDecimalAndThousandSeparators(res, DecimalSeparator, ThousandSeparator);
            }
            else if (Conversion == DataTypeConversion.EmptyToTextOrNumber)
            {
                Value.ValidateProperties(res,
                                            PropertyDisplayNames.Value,
                                            false,
                                            Module.Parameters,
                                            FirstInput);
            }

            // Column existence is checked only once the input dataset has been calculated.
            if (IsFirstInputCalculated)
            {
                ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ColumnNames);
            }
        }

        /// <summary>
        /// Gets the description of the action.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // Names at most two columns and summarises the rest. With 5 columns the text
                    // names the first two and reports 5 - 2 = 3 more.
                    string description = convert + ContractsUtil.ColumnName(ColumnNames[0]);

                    if (ColumnNames.Count > 1)
                    {
                        description = description + andColumn + ContractsUtil.ColumnName(ColumnNames[1]);
                    }

                    if (ColumnNames.Count > 2)
                    {
                        description = description + andMore + (ColumnNames.Count - 2) + moreColumns;
                    }

                    return description;
                }

                return null;
            }
        }

        /// <summary>
        /// Collects the column names used in a concrete action (but not in its inputs' calculations!)
        /// </summary>
        public override void CollectColumnNames()
        {
            // Format and Value may reference columns only for the conversion that uses them. The
            // converted columns themselves are always reported.
            if (Conversion == DataTypeConversion.TextToDate)
            {
                Format.CollectColumnNames(RefColumnNames);
            }
            else if (Conversion == DataTypeConversion.EmptyToTextOrNumber)
            {
                Value.CollectColumnNames(RefColumnNames);
            }

            CollectColumnNames(ColumnNames);
        }

        /// <summary>
        /// Collects the parameter names used in the current action.
        /// </summary>
        /// <seealso cref="ParameterUsagePropertyAttribute" />
        public override void CollectParameterNames()
        {
            // Only Format and Value can carry parameter references. The other settings are plain
            // enum values.
            if (Conversion == DataTypeConversion.TextToDate)
            {
                Format.CollectParameterNames(RefParameterNames);
            }
            else if (Conversion == DataTypeConversion.EmptyToTextOrNumber)
            {
                Value.CollectParameterNames(RefParameterNames);
            }
        }

        /// <summary>
        /// Called by <see cref="SerializationBase.Read" />.
        /// Should be overriden to perform actual reading of the serialized items.
        /// The base implementation should NOT be called.
        /// </summary>
        /// <param name="data"></param>
        public override void ReadOverride(XElement data)
        {
            ColumnNames.Read(data.Element(XmlProperties.ColumnNames));
            // A missing attribute means TextToDate. That makes the branch below read a Format
            // element.
            Conversion = Util.XmlUtil.GetXAttributeEnumValue<DataTypeConversion>(data, XmlProperties.Conversion, DataTypeConversion.TextToDate);

            if (Conversion == DataTypeConversion.TextToDate)
            {
                Format.Read(data.Element(SerializationKeys.Format));
            }
            else if (Conversion == DataTypeConversion.EverythingToText)
            {
                // Each branch reads only the settings of its conversion. Properties for the other
                // conversions keep their current values.
                NumberFormat = Util.XmlUtil.GetXAttributeEnumValue<FSContracts.ColumnFormat>(data, XmlProperties.NumberFormat, default(FSContracts.ColumnFormat));
            }
            else if (Conversion == DataTypeConversion.TextToNumber)
            {
                // Missing attributes default to a point as decimal separator and the Default
                // thousand separator.
                DecimalSeparator = Util.XmlUtil.GetXAttributeEnumValue<DecimalSeparator>(data, XmlProperties.DecimalSeparator, DecimalSeparator.Point);
                ThousandSeparator = Util.XmlUtil.GetXAttributeEnumValue<ThousandSeparator>(data, XmlProperties.ThousandSeparator, ThousandSeparator.Default);
            }
            else if (Conversion == DataTypeConversion.EmptyToTextOrNumber)
            {
                // The literal element name must stay identical to the one used in Save. Otherwise
                // a saved Value would not be found on reload.
                Value.Read(data.Element("Value"));
            }

            // FailureOption is not stored for EmptyToTextOrNumber, which only fills empty cells.
            // Read and Save must keep this condition identical.
            if (Conversion != DataTypeConversion.EmptyToTextOrNumber)
            {
                FailureOption = Util.XmlUtil.GetXAttributeEnumValue<DataTypeConversionFailureOption>(data, XmlProperties.FailureOption, DataTypeConversionFailureOption.KeepOriginal);
            }
        }

        /// <summary>
        /// Called by <see cref="SerializationBase.Save" />.
        /// Should be overriden to perform serialization.
        /// The base implementation should be called first.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement data = base.Save(name);

            // Save mirrors Read: only the current conversion's settings are written. Settings of
            // other conversions are lost on a save and reload, though Clone keeps them.
            data.Add(ColumnNames.Save(XmlProperties.ColumnNames),
                       XmlUtil.CreateAttribute(XmlProperties.Conversion, Conversion));

            if (Conversion == DataTypeConversion.TextToDate)
            {
                data.Add(Format.Save(SerializationKeys.Format));
            }
            else if (Conversion == DataTypeConversion.EverythingToText)
            {
                data.Add(XmlUtil.CreateAttribute(XmlProperties.NumberFormat, NumberFormat));
            }
            else if (Conversion == DataTypeConversion.TextToNumber)
            {
                data.Add(XmlUtil.CreateAttribute(XmlProperties.DecimalSeparator, DecimalSeparator));
                data.Add(XmlUtil.CreateAttribute(XmlProperties.ThousandSeparator, ThousandSeparator));
            }
            else if (Conversion == DataTypeConversion.EmptyToTextOrNumber)
            {
                data.Add(Value.Save("Value"));
            }

            if (Conversion != DataTypeConversion.EmptyToTextOrNumber)
            {
                data.Add(XmlUtil.CreateAttribute(XmlProperties.FailureOption, FailureOption));
            }

            return data;
        }

        public override ActionBase Clone()
        {
            var aaToReturn = Clone<ConvertDataTypesAction>();

            // Unlike Save, Clone copies every setting, including those of inactive conversions.
            // The collections and typified texts are cloned so the copy shares no mutable objects
            // with this instance.
            aaToReturn.ColumnNames = ColumnNames.Clone();
            aaToReturn.Conversion = Conversion;
            aaToReturn.Format = Format.Clone();
            aaToReturn.NumberFormat = NumberFormat;
            aaToReturn.DecimalSeparator = DecimalSeparator;
            aaToReturn.ThousandSeparator = ThousandSeparator;
            aaToReturn.Value = Value.Clone();
            aaToReturn.FailureOption = FailureOption;

            return aaToReturn;
        }

        /// <summary>
        /// Gets the documentation of the action.
        /// </summary>
        /// <param name="step"><see cref="Step"/> to add documentation to.</param>
        /// <param name="appendices">Documentation <see cref="Appendices"/>. Used to store additional information, that is not documented directly in <paramref name="step"/></param>.
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            string conversionDescription;

            switch (Conversion)
            {
                case DataTypeConversion.TextToDate:
                    // Literal text formats are described with textFormatPrefix. Any other typified
                    // kind uses a different lead-in without it.
                    if (Format.Type == TypifiedTextType.Text)
                    {
                        conversionDescription = TextBdOfString +
                                                Format.ToString(textFormatPrefix, TypifiedText.FirstValueText, false, String.Empty) + andFormat;
                    }
                    else
                    {
                        conversionDescription = TextBd + Format.ToString(String.Empty, TypifiedText.FirstValueText, false, String.Empty) + AndConvertTo;
                    }
                    break;
                case DataTypeConversion.TextToNumber:
                    // The decimal separator enum name is lower-cased into the sentence, so Point
                    // becomes "point".
                    conversionDescription = ConvertTextToNumber +
                                            DecimalSeparator.ToString().ToLower() + Using +
                                            DocumentationUtil.GetThousandSeparatorDescription(ThousandSeparator, DecimalSeparator, false);
                    break;
                case DataTypeConversion.EverythingToText:
                    conversionDescription = ToTextUsingFormat + FSContracts.Formatter.GetNumberFormatString(NumberFormat) + ofNumbers;
                    break;
                case DataTypeConversion.EmptyToTextOrNumber:
                    // The replacement value is written as the typified text gives it (a first value
                    // as "first value in [column]").
                    conversionDescription = ReplaceEmptyValues + Value.ToString(string.Empty, TypifiedText.FirstValueText, false, String.Empty);
                    break;
                default:
                    // Conversions without a dedicated text fall back to a generic sentence rather
                    // than throwing.
                    conversionDescription = ConvertFromTo;
                    break;
            }

            step.Description.AddText(conversionDescription + forColumns + ContractsUtil.QuantityString(ColumnNames.Count, Column) + pieces);

            step.Items.Add(new Documentation.List(ListType.Unordered,
                                                  ColumnNames.ToColumnNames()));

            string failureOptionDescription;

            // No failure paragraph for EmptyToTextOrNumber, which matches FailureOption not being
            // saved for it.
            if (Conversion != DataTypeConversion.EmptyToTextOrNumber)
            {
                switch (FailureOption)
                {
                    case DataTypeConversionFailureOption.GenerateError:
                        failureOptionDescription = BadParseFailEnum;
                        break;
                    case DataTypeConversionFailureOption.KeepOriginal:
                        failureOptionDescription = BadParseKeepOriginalEnum;
                        break;
                    case DataTypeConversionFailureOption.Halt:
                        failureOptionDescription = BadParseHaltEnum;
                        break;
                    default:
                        // Covers failure option values without a dedicated text, so documentation
                        // never throws on them.
                        failureOptionDescription = NothingBadParseEnum;
                        break;
                }

                step.AddParagraph(ifConversionFails + failureOptionDescription + dot);
            }
        }
    }
}
