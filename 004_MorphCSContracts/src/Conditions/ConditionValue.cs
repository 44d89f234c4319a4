/*
 * Holds one condition operand whose Type decides what Value means: literal text, a parameter name,
 * or a column name checked against dataset metadata, plus a Null kind that reads and writes no
 * text. DataType says how that text is interpreted. NumericValue and DateValue parse literals each
 * time they are read, and date literals are kept as number text that DisplayValue turns into a
 * formatted date. Read and Save map Type, DataType and Value to XML attributes. Validate reports
 * problems into an ErrorCollection using the parameters and metadata it is given, and DisplayValue
 * builds the text shown for the operand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
namespace Morph.CSContracts.Conditions {
    public class ConditionValue : IEquatable<ConditionValue> {
        /// <summary>
        /// Starts as an empty string so an instance from the parameterless constructor has a
        /// non-null Value; the Value setter itself still accepts null.
        /// </summary>
        private string valueText = string.Empty;
        private ConditionValueType valueType;
        private ConditionValueDataType valueDataType;
        public const string EmptyValueLiteral = "<empty value>";
        public const string UnspecifiedParameterLiteral = "<unspecified parameter>";
        public const string UnspecifiedValueLiteral = "<unspecified value>";
        public const string NullLiteral = "NULL";
        public const string DateFormatForDocs = "yyyy-MM-dd";
        public const string DateTimeFormatForDocs = "yyyy-MM-dd HH:mm:ss.fff";
        public ConditionValue() {
        }
        public ConditionValue(ConditionValueType type) {
            Type = type;
        }
        /// <summary>
        /// A null value is stored as an empty string; Type is assigned first by the chained
        /// constructor.
        /// </summary>
        public ConditionValue(string value, ConditionValueType type, ConditionValueDataType dataType) : this(type) {
            Value = value != null ? value : string.Empty;
            DataType = dataType;
        }
        /// <summary>
        /// Virtual, so a derived class can return another format string.
        /// </summary>
        public virtual string DateTimeLiteralFromat => dw.alr(14716254);
        public string Value {
            get {
                return valueText;
            }
            set {
                valueText = value;
            }
        }
        public ConditionValueType Type {
            get {
                return valueType;
            }
            set {
                valueType = value;
            }
        }
        public ConditionValueDataType DataType {
            get {
                return valueDataType;
            }
            set {
                valueDataType = value;
            }
        }
        /// <summary>
        /// Parsed again on every read. It is null when Type is not Value or when ParseTextToNumber
        /// yields null, and Validate and Save both treat null as "not a usable number".
        /// </summary>
        public decimal? NumericValue {
            get {
                if (Type == ConditionValueType.Value) {
                    return Morph.CSContracts.Util.NumberUtil.ParseTextToNumber(Value, true);
                }
                return null;
            }
        }
        /// <summary>
        /// Like NumericValue, this is computed on each read and is null unless Type is Value and
        /// the text parses through ParseOADateNullable. Validate uses it to check Date and DateTime
        /// literals.
        /// </summary>
        public DateTime? DateValue {
            get {
                if (Type == ConditionValueType.Value) {
                    return Morph.CSContracts.Util.DateTimeUtil.ParseOADateNullable(Value);
                }
                return null;
            }
        }
        /// <summary>
        /// Appends the name only for a non-empty parameter reference. Names already in the list are
        /// not checked, so a caller gathering from several values may get duplicates.
        /// </summary>
        public void CollectParameterNames(List<string> names) {
            if (Type == ConditionValueType.Parameter && !string.IsNullOrEmpty(Value)) {
                names.Add(Value);
            }
        }
        /// <summary>
        /// Each known column type accepts only the matching DataType, an Unknown column accepts
        /// every DataType, and any other column type accepts none. For example, a value with
        /// DataType Unknown is incompatible with a Number column.
        /// </summary>
        public bool IsCompatible(DbColumnType columnType) {
            if (columnType == DbColumnType.Number) {
                return DataType == ConditionValueDataType.Number;
            }
            if (columnType == DbColumnType.Text) {
                return DataType == ConditionValueDataType.Text;
            }
            if (columnType == DbColumnType.Date) {
                return DataType == ConditionValueDataType.Date;
            }
            if (columnType == DbColumnType.DateTime) {
                return DataType == ConditionValueDataType.DateTime;
            }
            if (columnType == DbColumnType.UUID) {
                return DataType == ConditionValueDataType.UUID;
            }
            if (columnType == DbColumnType.Unknown) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Type falls back to Value and DataType to Unknown when their attributes are absent. For a
        /// Null type the value attribute is not read, so Value keeps whatever this instance held
        /// before.
        /// </summary>
        public void Read(XElement data) {
            Type = XmlUtil.GetXAttributeEnumValue<ConditionValueType>(data, dw.alr(14769692), ConditionValueType.Value);
            DataType = XmlUtil.GetXAttributeEnumValue<ConditionValueDataType>(data, dw.alr(14798130), ConditionValueDataType.Unknown);
            if (Type != ConditionValueType.Null) {
                Value = XmlUtil.GetXAttributeValue(data, dw.alr(14769767), true, false);
            }
        }
        /// <summary>
        /// Writes an element with the given name carrying the type and data type attributes. It
        /// then adds the value attribute unless Type is Null, which matches what Read expects.
        /// </summary>
        public XElement Save(string name) {
            XElement xelement = new XElement((XName)name, new object[]
            {
                Morph.CSContracts.Util.XmlUtil.CreateAttribute(dw.alr(14769692), Type),
                Morph.CSContracts.Util.XmlUtil.CreateAttribute(dw.alr(14798130), DataType)
            });
            string value = Value;
            // Numeric literals that parse are rewritten in invariant culture: a value parsed as
            // 1234.5 is saved as 1234.5 with a dot, whatever the current culture. Text that does
            // not parse is saved unchanged.
            if (Type == ConditionValueType.Value && DataType == ConditionValueDataType.Number && NumericValue != null) {
                value = NumericValue.Value.ToString(CultureInfo.InvariantCulture);
            }
            if (Type != ConditionValueType.Null) {
                xelement.Add(Morph.CSContracts.Util.XmlUtil.CreateAttribute(dw.alr(14769767), value));
            }
            return xelement;
        }
        /// <summary>
        /// Combines only Value and Type, matching Equals. Both are mutable, so an instance whose
        /// Value or Type changes while it is a hash set entry or dictionary key may no longer be
        /// found.
        /// </summary>
        public override int GetHashCode() {
            return ((Value == null ? 0 : Value.GetHashCode()) * 397) ^ Type.GetHashCode();
        }
        /// <summary>
        /// DataType is not compared: two operands with the same Value and Type are equal even if
        /// one is Number and the other Text.
        /// </summary>
        public bool Equals(ConditionValue other) {
            return other != null && Value == other.Value && Type == other.Type;
        }
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }
            ConditionValue conditionValue = obj as ConditionValue;
            return conditionValue != null && Equals(conditionValue);
        }
        /// <summary>
        /// Builds a new instance through the three-argument constructor, so a null Value becomes an
        /// empty string in the copy.
        /// </summary>
        public ConditionValue Clone() {
            return new ConditionValue(Value, Type, DataType);
        }
        /// <summary>
        /// Overwrites all three properties of the target and copies Value as is, null included. A
        /// null target is ignored.
        /// </summary>
        public void CopyTo(ConditionValue value) {
            if (value != null) {
                value.Value = Value;
                value.Type = Type;
                value.DataType = DataType;
            }
        }
        /// <summary>
        /// The checks depend on Type and DataType and mostly stop at the first error found. Errors
        /// name propertyName and a label built from conditionName. The exception is the FirstValue
        /// dataset errors, which go through res.Add without propertyName.
        /// </summary>
        public void Validate(ErrorCollection res, string propertyName, string conditionName, ParameterCollection parameters, MetaDataset metaDataset, bool isRequired) {
            string text = dw.alr(14715933) + conditionName;
            // A blank or whitespace-only Value on any non-Null type ends validation here. It is an
            // error only when isRequired, and no type checks run in either case.
            if (Type != ConditionValueType.Null && string.IsNullOrWhiteSpace(Value)) {
                if (isRequired) {
                    res.AddError(new MissingPropertyValueError(propertyName, text));
                }
                return;
            }
            // For literal values, Number must parse, and Date and DateTime must parse and pass
            // IsDateTimeOADate. Text, UUID and other data types get no further check.
            if (Type == ConditionValueType.Value) {
                if (DataType == ConditionValueDataType.Number && NumericValue == null) {
                    res.AddError(new InvalidPropertyValueError(propertyName, text));
                    return;
                }
                if (HelperUtil.IsOneOf(DataType, new object[]
                {
                    ConditionValueDataType.Date,
                    ConditionValueDataType.DateTime
                })) {
                    if (DateValue == null) {
                        res.AddError(new InvalidPropertyValueError(propertyName, text));
                        return;
                    }
                    DateTime? dateValue = DateValue;
                    // A date that parses can still fail this range check; that case gets its own
                    // message prefix.
                    if (!ContractsUtil.IsDateTimeOADate(dateValue.Value)) {
                        res.AddError(new InvalidPropertyValueError(propertyName, dw.alr(14716835) + text));
                        return;
                    }
                }
            } else if (Type == ConditionValueType.Parameter) {
                // A parameter reference must name an existing parameter. The parameter's evaluated
                // kind, not Value itself, is then checked against DataType.
                ParameterBase parameterBase = parameters.FindByName(Value);
                if (parameterBase == null) {
                    res.AddError(new MissingParameterError(Value, propertyName, text));
                    return;
                }
                // A parameter that evaluates to nothing is rejected only when isRequired.
                // Otherwise the checks below accept nothing for every data type.
                if (parameterBase.IsEvaluatedNothing && isRequired) {
                    res.AddError(new InvalidParameterValueError(parameterBase.Name, propertyName, dw.alr(14716821) + text));
                    return;
                }
                if (DataType == ConditionValueDataType.Number) {
                    if (!parameterBase.IsEvaluatedNumber && !parameterBase.IsEvaluatedNothing) {
                        res.AddError(new InvalidParameterValueError(Value, propertyName, text));
                        return;
                    }
                } else if (DataType == ConditionValueDataType.UUID) {
                    if (!parameterBase.IsEvaluatedText && !parameterBase.IsEvaluatedNothing) {
                        res.AddError(new InvalidParameterValueError(Value, propertyName, text));
                        return;
                    }
                } else if (HelperUtil.IsOneOf(DataType, new object[]
                {
                    ConditionValueDataType.Date,
                    ConditionValueDataType.DateTime
                })) {
                    // There is no return after this error, but the range check below needs
                    // IsEvaluatedDate, so only one of the two errors can be added.
                    if (!parameterBase.IsEvaluatedDate && !parameterBase.IsEvaluatedNothing) {
                        res.AddError(new InvalidParameterValueError(Value, propertyName, text));
                    }
                    if (parameterBase.IsEvaluatedDate && !ContractsUtil.IsDateTimeOADate(parameterBase.EvaluatedDateValue)) {
                        res.AddError(new InvalidParameterValueError(Value, propertyName, dw.alr(14716835) + text));
                        return;
                    }
                }
            } else if (Type == ConditionValueType.FirstValue) {
                // For FirstValue, Value is a column name, and the dataset metadata must already be
                // calculated before any cell is inspected.
                if (!MetaDataset.IsCalculated(metaDataset)) {
                    res.Add(new InvalidPropertyValueError($"{dw.alr(14716927)}{Value}{dw.alr(14712865)}", null));
                    return;
                }
                Morph.CSContracts.Util.ValidationUtil.ValidateColumnExistence(res, metaDataset.Dataset, Value, null);
                // An empty dataset has no cell to check, so it is reported and validation stops.
                if (metaDataset.Dataset.IsEmpty) {
                    res.Add(new InvalidPropertyValueError($"{dw.alr(14807535)}{Value}{dw.alr(14712836)}", null));
                    return;
                }
                // FindFieldIndex returns an F# option. A null option and None both lead to
                // MissingColumnError; otherwise the cell at that field index and position 0 is the
                // one checked.
                FSharpOption<int> fsharpOption = metaDataset.Dataset.FindFieldIndex(Value);
                Cell cell;
                if (fsharpOption != null && OptionExt.IsSome<int>(fsharpOption)) {
                    cell = metaDataset.Dataset.RefCell(fsharpOption.Value, 0);
                } else {
                    res.Add(new MissingColumnError(dw.alr(14712858) + Value, null));
                    return;
                }
                if (DataType == ConditionValueDataType.Number) {
                    // The cell's text must parse as a number; a null cell passes null to the
                    // parser.
                    decimal? num = Morph.CSContracts.Util.NumberUtil.ParseTextToNumber((cell == null) ? null : cell.ToString(), true);
                    if (num == null) {
                        res.AddError(new InvalidPropertyValueError(propertyName, text));
                        return;
                    }
                } else {
                    // UUID needs only a text cell, and a null cell passes. Validation ends here
                    // either way.
                    if (DataType == ConditionValueDataType.UUID) {
                        if (cell != null && !cell.IsText) {
                            res.AddError(new InvalidParameterValueError(Value, propertyName, text));
                        }
                        return;
                    }
                    if (HelperUtil.IsOneOf(DataType, new object[]
                    {
                        ConditionValueDataType.Date,
                        ConditionValueDataType.DateTime
                    })) {
                        // An empty cell is accepted for dates. Otherwise the cell must convert to
                        // a DateTime and pass IsDateTimeOADate.
                        if (cell.IsNothing) {
                            return;
                        }
                        DateTime firstValue;
                        if (!Morph.CSContracts.Util.DateTimeUtil.TryConvertCellToDateTime(cell, out firstValue)) {
                            res.AddError(new InvalidPropertyValueError(propertyName, text));
                            return;
                        }
                        if (!ContractsUtil.IsDateTimeOADate(firstValue)) {
                            res.AddError(new InvalidPropertyValueError(propertyName, dw.alr(14716835) + text));
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Chooses the text by Type, then by DataType. Parameter names appear in curly braces, and
        /// text and other literals appear as written. Date literals are formatted from their
        /// numeric form, and column references become a prefix plus ContractsUtil.ColumnName. A
        /// dw.alr fallback string is used whenever the value is empty or cannot be parsed.
        /// </summary>
        public string DisplayValue {
            get {
                if (Type == ConditionValueType.Parameter) {
                    if (!string.IsNullOrEmpty(Value)) {
                        return Morph.CSContracts.Util.StringUtil.InCurlyBraces(Value);
                    }
                    return dw.alr(14712947);
                } else if (Type == ConditionValueType.Value) {
                    if (DataType == ConditionValueDataType.Text) {
                        if (!string.IsNullOrEmpty(Value)) {
                            return Value;
                        }
                        return dw.alr(14716234);
                    } else if (HelperUtil.IsOneOf(DataType, new object[]
                    {
                        ConditionValueDataType.Date,
                        ConditionValueDataType.DateTime
                    })) {
                        // Date literals are read through NumericValue, so Value must hold number
                        // text. Date and DateTime values are passed to FormatNumberAsDate with
                        // different format strings.
                        decimal? numericValue = NumericValue;
                        if (numericValue == null) {
                            return dw.alr(14716234);
                        }
                        if (DataType == ConditionValueDataType.Date) {
                            return ContractsUtil.FormatNumberAsDate(numericValue.Value, dw.alr(14789776), null);
                        }
                        return ContractsUtil.FormatNumberAsDate(numericValue.Value, dw.alr(14716254), null);
                    } else {
                        if (!string.IsNullOrEmpty(Value)) {
                            return Value;
                        }
                        return dw.alr(14712913);
                    }
                } else if (Type == ConditionValueType.FirstValue) {
                    if (!string.IsNullOrEmpty(Value)) {
                        return dw.alr(14767654) + ContractsUtil.ColumnName(Value);
                    }
                    return dw.alr(14712913);
                } else {
                    // Null and any other Type get the same dw.alr string.
                    return dw.alr(14716348);
                }
            }
        }
    }
}
