/*
 * Describes a number that is written literally, taken from a module parameter, or taken from the
 * first value of a dataset column. Value holds the literal text, the parameter name or the column
 * name according to Type. DecimalNumberValue and IntNumberValue parse that text only for literal
 * numbers. GetIntValue and GetDecimalValue resolve all three kinds against a ParameterCollection
 * and MetaDataset and throw on bad references, while their Safe variants return null instead.
 * ValidateProperties resolves the number the same way but records problems in an ErrorCollection,
 * stopping at the first one. The remaining members persist to XML, compare, copy and render the
 * value as display text, using the string constants at the top as default prefixes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using static Morph.CSContracts.ContractsLibrary;

namespace Morph.CSContracts
{ 
    public partial class TypifiedNumber : IEquatable<TypifiedNumber>
    {
        /// <summary>
        /// Default prefixes for the display methods here and in TypifiedNamedValue. The quantity
        /// form keeps a {0} slot that ToQuantityString fills with the item text.
        /// </summary>
        public const string FirstValueText = "first value in ";
        public const string FirstValueSpecifiedByText = "specified by the first value in ";
        public const string FirstValueNumberSpecifiedByText = "a number specified by the first value in ";
        public const string FirstValueQuantitySpecifiedByText = "a number of {0} specified by the first value in ";


        #region Properties

        /// <summary>
        /// Not initialized, so it stays null until a constructor, a setter or Read assigns it.
        /// </summary>
        private string fValue;

        private TypifiedNumberType fType;

        public TypifiedNumber()
        {
            Value = string.Empty;
        }

        public TypifiedNumber(TypifiedNumberType type)
        {
            Value = string.Empty;
            Type = type;
        }

        /// <summary>
        /// Type is left at its enum default here.
        /// </summary>
        public TypifiedNumber(string value)
        {
            Value = value ?? string.Empty;
        }

        public TypifiedNumber(string value, TypifiedNumberType type) : this(type)
        {
            Value = value ?? string.Empty;
        }

        /// <summary>
        /// Type keeps its enum default, and IntNumberValue's setter stores the text only when Type
        /// is Number. Value is therefore written only if that default is Number.
        /// </summary>
        public TypifiedNumber(int value)
        {
            IntNumberValue = value;
        }

        /// <summary>
        /// cuvamo tekstualnu vrednost 
        /// </summary>
        public string Value
        {
            get { return fValue; }
            set { fValue = value; }
        }

        public TypifiedNumberType Type
        {
            get { return fType; }
            set { fType = value; }
        }

        /// <summary>
        /// U slucaju da je tip broj dohvatamo ga u formatu necega sto pripada C# decimal, tj. setujemo tekstualnu reprezentaciju broja 
        /// </summary>
        public decimal? DecimalNumberValue
        {
            get
            {
                if (Type == TypifiedNumberType.Number)
                {
                    // Parsing is delegated to NumberUtil.ParseTextToNumber. For Parameter and
                    // FirstValue the property is null, because Value holds a name rather than
                    // digits.
                    return NumberUtil.ParseTextToNumber(Value);
                }
                return null;
            }
            set
            {
                // Assignments are ignored unless Type is Number. Null clears Value; other values
                // are written in invariant culture, e.g. 1.5m becomes "1.5".
                if (this.Type == TypifiedNumberType.Number)
                {
                    Value = value != null ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
                }
            }
        }

        public int? IntNumberValue
        {
            get
            {
                if (Type == TypifiedNumberType.Number)
                {
                    // Only a leading sign is allowed, so "-12" gives -12, while "1.5", " 12" and
                    // "1,000" give null.
                    if (int.TryParse(Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int outInt))
                    {
                        return outInt;
                    }
                }
                return null;
            }
            set
            {
                if (Type == TypifiedNumberType.Number)
                {
                    Value = value != null ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
                }
            }
        }

        #endregion

        /// <summary>
        /// Uses the action's module parameters and its first input as the dataset.
        /// </summary>
        public int? GetIntValue(Morph.CSContracts.Actions.ActionBase action)
        {
            return GetIntValue(action.Module.Parameters, action.FirstInput);
        }


        #region Get Methods

        public int? GetIntValue(ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            int? num = null;
            // Parameter: the name in Value must exist and hold an evaluated number; otherwise an
            // exception naming the parameter is thrown.
            if (Type == TypifiedNumberType.Parameter)
            {
                ParameterBase param = parameters.FindByName(Value);
                if (param == null)
                {
                    throw new Exception(AuxContractsLib.Parameter + ": " + Value + " " + AuxContractsLib.IsntDefinedForModuleText);
                }
                else
                {
                    if (param.IsEvaluatedNumber)
                    {
                        num = param.EvaluatedIntNumberValue;
                    }
                    else
                    {
                        throw new Exception(AuxContractsLib.Parameter + ": " + Value + " " + AuxContractsLib.IsntDefinedAsNumberParameterInModuleText);
                    }
                }
            }
            else if (Type == TypifiedNumberType.FirstValue)
            {
                // The first cell must be a Cell.Number. Any other cell, or no cell at all, makes
                // the cast yield null, and the method throws.
                Cell.Number n = MetaDataset.GetFirstValue(metaDataset, Value) as Cell.Number;
                if (n != null)
                {
                    decimal item = n.Item;
                    // Truncation decides both range and wholeness. 7.0 gives 7. 7.5 truncates to
                    // 7, which differs from 7.5, so num stays null. 3000000000 exceeds
                    // int.MaxValue and throws.
                    decimal truncated = Math.Truncate(item);
                    if (truncated > int.MaxValue || truncated < int.MinValue)
                    {
                        throw new Exception(AuxContractsLib.Column + ": " + Value + " " + AuxContractsLib.IsTooLargeForWholeNumberText);
                    }
                    if (truncated == item)
                    {
                        num = (int)truncated;
                    }
                }
                else
                {
                    throw new Exception(AuxContractsLib.Column + ": " + Value + " " + AuxContractsLib.IsntNumberColumnInDatasetText);
                }
            }
            else
            {
                // Number: a literal that is not a plain integer, such as "2.5", yields null.
                num = IntNumberValue;
            }
            if (num != null)
            {
                return num;
            }
            return null;
        }

        public decimal? GetDecimalValue(ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            decimal? num = null;
            if (Type == TypifiedNumberType.Parameter)
            {
                ParameterBase param = parameters.FindByName(Value);
                if (param == null)
                {
                    throw new Exception(AuxContractsLib.Parameter + ": " + Value + " " + AuxContractsLib.IsntDefinedForModuleText);
                }
                else
                {
                    if (param.IsEvaluatedNumber)
                    {
                        num = param.EvaluatedDecimalNumberValue;
                    }
                    else
                    {
                        throw new Exception(AuxContractsLib.Parameter + ": " + Value + " " + AuxContractsLib.IsntDefinedAsNumberParameterInModuleText);
                    }
                }
            }
            else if (Type == TypifiedNumberType.FirstValue)
            {
                // Unlike GetIntValue, the cell is not required to be a Cell.Number: its text is
                // parsed, and the ?. passes null on when there is no cell.
                num = NumberUtil.ParseTextToNumber(MetaDataset.GetFirstValue(metaDataset, Value)?.ToString());
            }
            else
            {
                num = DecimalNumberValue;
            }
            if (num != null)
            {
                return num;
            }
            return null;
        }


        /// <summary>
        /// Catches every exception, so a missing parameter, a non-number column or an out-of-range
        /// value all return null.
        /// </summary>
        public int? SafeGetIntValue(ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            try
            {
                return GetIntValue(parameters, metaDataset);
            }
            catch
            {
                return null;
            }
        }

        public decimal? SafeGetDecimalValue(ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            try
            {
                return GetDecimalValue(parameters, metaDataset);
            }
            catch
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Checks run in a fixed order and each failure returns at once, so at most one error is
        /// added per call: blank Value, unresolved reference, missing number when required, then
        /// whole-number, minimum and maximum. Example: Value "0.5" with allowDecimal false and
        /// minValue 1 reports only the whole-number error. A null allowDecimal permits fractions.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, string propertyName, bool isRequired, ParameterCollection parameters, MetaDataset metaDataset = null, decimal? minValue = null, decimal? max = null, bool? allowDecimal = true, string msgMin = null, string msgMax = null, string msgWholeNumber = null)
        {
            if (string.IsNullOrWhiteSpace(Value))
            {
                if (isRequired)
                {
                    res.AddError(new MissingPropertyValueError(propertyName));
                    return;
                }
                // A blank reference is an error even when the property is optional. A blank
                // literal Number falls through to the checks below.
                if (Type == TypifiedNumberType.Parameter)
                {
                    res.AddError(new MissingPropertyValueError(AuxContractsLib.ParameterVariablePrefix + propertyName));
                    return;
                }
                else if (Type == TypifiedNumberType.FirstValue)
                {
                    res.AddError(new MissingPropertyValueError(AuxContractsLib.FirstValueOfColumnPrefix + propertyName));
                    return;
                }
            }
            decimal? num = null;
            if (Type == TypifiedNumberType.Parameter)
            {
                // A missing parameter is reported even when isRequired is false. A parameter that
                // exists but is not an evaluated number leaves num null.
                ParameterBase param = parameters.FindByName(Value);
                if (param == null)
                {
                    res.AddError(new MissingParameterError(Value, propertyName));
                    return;
                }
                else
                {
                    if (param.IsEvaluatedNumber)
                    {
                        num = param.EvaluatedDecimalNumberValue;
                    }
                }
            }
            else if (Type == TypifiedNumberType.FirstValue)
            {
                // Column existence is checked only for a calculated dataset. The value itself is
                // read through SafeGetDecimalValue, so lookup failures become null instead of
                // exceptions.
                if (MetaDataset.IsCalculated(metaDataset))
                {
                    ValidationUtil.ValidateColumnExistence(res, metaDataset.Dataset, Value);
                }
                num = SafeGetDecimalValue(parameters, metaDataset);
            }
            else
            {
                num = DecimalNumberValue;
            }
            // The error type follows Type: literal numbers report the property, parameters report
            // the parameter name, and first values report the column.
            if (isRequired && !num.HasValue)
            {
                if (Type == TypifiedNumberType.Number)
                {
                    res.AddError(new InvalidPropertyValueError(propertyName));
                    return;
                }
                else if (Type == TypifiedNumberType.Parameter)
                {
                    res.AddError(new InvalidParameterValueError(Value, propertyName));
                    return;
                }
                else
                {
                    res.AddError(new InvalidFirstColumnValueError(Value, propertyName));
                    return;
                }
            }
            if (num.HasValue)
            {
                // IsWholeNumber is applied to the resolved value, so a parameter or column holding
                // 2.5 fails just like a literal does.
                if (allowDecimal.HasValue && !allowDecimal.Value && !num.Value.IsWholeNumber())
                {
                    if (string.IsNullOrEmpty(msgWholeNumber))
                    {
                        msgWholeNumber = AuxContractsLib.NumberMostBeWholeErrorMessage;
                    }
                    if (Type == TypifiedNumberType.Number)
                    {
                        res.AddError(new InvalidPropertyValueError(propertyName, msgWholeNumber));
                        return;
                    }
                    else if (Type == TypifiedNumberType.Parameter)
                    {
                        res.AddError(new InvalidParameterValueError(Value, propertyName, msgWholeNumber));
                        return;
                    }
                    else
                    {
                        res.AddError(new InvalidFirstColumnValueError(Value, propertyName, msgWholeNumber));
                        return;
                    }
                }
                // Default messages append the bound to the library text. Example: minValue 1 and
                // num 0 give MustBeGreaterThanOrEqualErrorMessage followed by 1.
                if (minValue != null && num < minValue)
                {
                    if (string.IsNullOrEmpty(msgMin))
                    {
                        msgMin = AuxContractsLib.MustBeGreaterThanOrEqualErrorMessage + minValue;
                    }
                    if (Type == TypifiedNumberType.Number)
                    {
                        res.AddError(new InvalidPropertyValueError(propertyName, msgMin));
                        return;
                    }
                    else if (Type == TypifiedNumberType.Parameter)
                    {
                        res.AddError(new InvalidParameterValueError(Value, propertyName, msgMin));
                        return;
                    }
                    else
                    {
                        res.AddError(new InvalidFirstColumnValueError(Value, propertyName, msgMin));
                        return;
                    }
                }
                // The maximum is tested only after the minimum passes, and both bounds are
                // inclusive.
                if (max != null && num > max)
                {
                    if (string.IsNullOrEmpty(msgMax))
                    {
                        msgMax = AuxContractsLib.MustBeLessThanOrEqualErrorMessage + max;
                    }
                    if (Type == TypifiedNumberType.Number)
                    {
                        res.AddError(new InvalidPropertyValueError(propertyName, msgMax));
                        return;
                    }
                    else if (Type == TypifiedNumberType.Parameter)
                    {
                        res.AddError(new InvalidParameterValueError(Value, propertyName, msgMax));
                        return;
                    }
                    else
                    {
                        res.AddError(new InvalidFirstColumnValueError(Value, propertyName, msgMax));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Should be specified for Type=Parameter
        /// </summary>
        public void CollectParameterNames(List<string> names)
        {
            // Value is the parameter name for this Type, and it is appended without
            // de-duplication.
            if (Type == TypifiedNumberType.Parameter)
            {
                names.Add(Value);
            }
        }

        public void CollectColumnNames(List<string> names)
        {
            if (Type == TypifiedNumberType.FirstValue)
            {
                names.Add(Value);
            }
        }

        public void Read(XElement data)
        {
            // A null element leaves the current Value and Type unchanged. A missing type attribute
            // gives Number.
            if (data != null)
            {
                Value = data.GetXAttributeValue(Value_);
                Type = data.GetXAttributeEnumValue(Types, TypifiedNumberType.Number);
            }
        }

        public XElement Save(string name)
        {
            return new XElement(name, Value.CreateAttribute(Value_), Type.CreateAttribute(Types));
        }

        /// <summary>
        /// Returns non-deep copy (clone)
        /// </summary>
        public TypifiedNumber Clone()
        {
            return (TypifiedNumber)this.MemberwiseClone();
        }

        #region Equals
        public bool Equals(TypifiedNumber other)
        {
            if (other == null)
                return false;

            // Compares the raw text, so "1" and "1.0" are unequal even though they describe the
            // same number.
            return this.Value == other.Value && this.Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var typifiedNumOther = obj as TypifiedNumber;
            if (typifiedNumOther == null)
                return false;

            return Equals(typifiedNumOther);
        }

        public override int GetHashCode()
        {
            // A null Value hashes as 0. The hash uses the same two fields that Equals compares.
            return ((Value?.GetHashCode() ?? 0) * 397) ^ Type.GetHashCode();
        }
        #endregion


        public bool HasValue => !string.IsNullOrEmpty(Value);

        #region ToString

        /// <summary>
        /// Number shows the raw text, FirstValue shows the prefix followed by the formatted column
        /// name, and Parameter (the default branch) shows the name in curly braces.
        /// </summary>
        public string ToString(string firstValueText = FirstValueText)
        {
            switch (Type)
            {
                case TypifiedNumberType.Number:
                    return Value;
                case TypifiedNumberType.FirstValue:
                    return firstValueText + Value.ColumnName();
                default:
                    return Value.InCurlyBraces();
            }
        }

        public override string ToString()
        {
            return ToString(FirstValueText);
        }

        /// <summary>
        /// Builds phrases that state a count of items. For Number the literal must parse as an int,
        /// otherwise the result is empty. With no item the int is formatted using
        /// AuxContractsLib.SecondOrThirdPluralLowerCaseN; with an item it goes through
        /// QuantityString.
        /// </summary>
        public string ToQuantityString(string item = null, string firstValueText = FirstValueQuantitySpecifiedByText)
        {
            switch (Type)
            {
                case TypifiedNumberType.Number:
                    if(string.IsNullOrWhiteSpace(item))
                    {
                       if(IntNumberValue.HasValue)
                        {
                            return IntNumberValue.Value.ToString(AuxContractsLib.SecondOrThirdPluralLowerCaseN);
                        }
                       else 
                        {
                            return string.Empty;
                        }
                    }
                    else
                    {
                        return IntNumberValue.HasValue ? IntNumberValue.Value.QuantityString(item) : string.Empty;
                    }
                case TypifiedNumberType.Parameter:
                    // A non-blank item becomes Space + item + FormParenth. A blank item is kept as
                    // is and appended unchanged.
                    item = string.IsNullOrWhiteSpace(item) ? item : AuxContractsLib.Space + item + AuxContractsLib.FormParenth; 
                    return Value.InCurlyBraces() + item;
                default:
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        // The item text fills the {0} slot of firstValueText. Example: item "rows"
                        // with the default template places Space + "rows" + FormParenth after "a
                        // number of ", then a Space and the formatted column name follow.
                        return string.Format(firstValueText, AuxContractsLib.Space + item + AuxContractsLib.FormParenth) + AuxContractsLib.Space + Value.ColumnName();
                    }
                    else
                    {
                        // Without an item, the fixed library prefix is used and firstValueText is
                        // ignored.
                        return AuxContractsLib.FirstValueFromTheColumnTextLowerCaseN + Value.ColumnName();
                    }
            }
        }
        #endregion
    }
}
