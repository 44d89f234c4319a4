/*
 * Holds a string together with a tag saying how to read it: as literal text, a number, a date, the
 * name of a parameter or the name of a column whose first value is used. Typed accessors parse and
 * format the string only when the tag matches, and validation, type resolution and text resolution
 * branch on the same tag. Parameter and column names are resolved against a ParameterCollection or
 * MetaDataset that the caller passes in. The string and the tag round-trip through XML attributes
 * and together define equality and hashing. An attribute class that records a CodeOwners value for
 * a class is also declared here.
 */
namespace Morph.CSContracts
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml.Linq;
    using Morph.FSContracts;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Actions;

    /// <summary>
    /// Value and Type are independent fields: changing Type never converts or clears Value, so the
    /// same string is simply read under the new tag.
    /// </summary>
    public class TypifiedTextNumberDate : IXmlPersistable, IEquatable<TypifiedTextNumberDate>
    {
        public const string FirstValueText = "first value in ";
        public const string FirstValueSpecifiedByText = "specified by the first value in ";
        public const string DateFormat = "yyyy-MM-dd";

        /// <summary>
        /// Starts empty; the constructors turn a null argument into an empty string, but the Value
        /// setter stores whatever it is given, including null.
        /// </summary>
        private string text = string.Empty;
        private TypifiedTextNumberDateType type = TypifiedTextNumberDateType.Text;

        public TypifiedTextNumberDate()
        {
        }

        public TypifiedTextNumberDate(TypifiedTextNumberDateType type)
        {
            this.Type = type;
        }

        public TypifiedTextNumberDate(string value)
        {
            this.Value = value ?? string.Empty;
        }

        /// <summary>
        /// Chains to the type constructor first, so Type is already set when Value is assigned.
        /// </summary>
        public TypifiedTextNumberDate(string value, TypifiedTextNumberDateType type)
            : this(type)
        {
            this.Value = value ?? string.Empty;
        }

        public string Value
        {
            get { return text; }
            set { text = value; }
        }

        public TypifiedTextNumberDateType Type
        {
            get { return type; }
            set { type = value; }
        }

        public DateTime? DateValue
        {
            get
            {
                // Returns null when Type is not Date or when Value does not match the exact format
                // under the invariant culture; no lenient parsing is tried.
                DateTime parsedDate;
                if (Type == TypifiedTextNumberDateType.Date)
                {
                    if (DateTime.TryParseExact(
                        s: Value,
                        format: dw.alr(14789776),
                        provider: CultureInfo.InvariantCulture,
                        style: DateTimeStyles.None,
                        result: out parsedDate))

                        return parsedDate;
                }

                return null;
            }

            set
            {
                // Writes are ignored unless Type is Date, so set Type before assigning a date;
                // assigning null stores an empty string.
                if (Type == TypifiedTextNumberDateType.Date)
                {
                    Value = value != null
                        ? value.Value.ToString(dw.alr(14789776), CultureInfo.InvariantCulture)
                        : string.Empty;
                }
            }
        }

        public double? NumberValue
        {
            get
            {
                double parsedValue;
                // Parsing goes through TryParseNumber, so both invariant and current-culture
                // spellings are accepted when reading.
                if (Type == TypifiedTextNumberDateType.Number && TryParseNumber(Value, out parsedValue))
                    return parsedValue;

                return null;
            }

            set
            {
                // Like DateValue, writes are ignored unless Type is Number; values are written in
                // invariant form, so 1234.5 becomes "1234.5" whatever the current culture is.
                if (Type == TypifiedTextNumberDateType.Number)
                {
                    Value = value != null
                        ? value.Value.ToString(CultureInfo.InvariantCulture)
                        : string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns false only on the early required-string failures; the parameter check's own
        /// result is returned, and any column-existence error is only added to res, so callers who
        /// need the full outcome read res.IsSuccess, as ArePropertiesValid does.
        /// </summary>
        public bool ValidateProperties(
            ErrorCollection res,
            string propertyName,
            bool isRequired,
            ParameterCollection parameters,
            MetaDataset metaDataset = null)
        {
            // When the value is not required, an empty Value passes this step and still goes
            // through the type-specific checks below.
            if (isRequired && !ValidationUtil.ValidateRequiredStringProperty(
                    res: res,
                    value: Value,
                    propertyName: propertyName,
                    allowWhiteSpace: false))
            {
                return false;
            }

            // For Parameter, the required-parameter check runs whatever isRequired is.
            if (Type == TypifiedTextNumberDateType.Parameter)
            {
                return ValidationUtil.ValidateRequiredParameterProperty(
                    res: res,
                    value: Value,
                    propertyName: propertyName,
                    parameters: parameters);
            }
            else if (Type == TypifiedTextNumberDateType.FirstValue)
            {
                // For FirstValue, a column name is always needed, so emptiness is checked again
                // under a property name built from a prefix and propertyName with its first letter
                // lowercased.
                if (!ValidationUtil.ValidateRequiredStringProperty(
                    res: res,
                    value: Value,
                    propertyName: dw.alr(14822258) + StringUtil.LowercaseFirst(propertyName),
                    allowWhiteSpace: false))
                {
                    return false;
                }

                // The column is checked only when MetaDataset.IsCalculated accepts the dataset;
                // otherwise any column name passes.
                if (MetaDataset.IsCalculated(metaDataset))
                {
                    ValidationUtil.ValidateColumnExistence(res, metaDataset.Dataset, Value, null);
                }
            }

            return true;
        }

        public bool ArePropertiesValid(
            bool isRequired,
            ParameterCollection parameters,
            MetaDataset metaDataset = null)
        {
            // A throwaway collection with an empty property name is used because only the success
            // flag is kept and the messages are discarded.
            var res = new ErrorCollection();
            ValidateProperties(res, string.Empty, isRequired, parameters, metaDataset);
            return res.IsSuccess;
        }

        public TypifiedTextNumberDateType GetSelectedType()
        {
            return Type;
        }

        /// <summary>
        /// Unlike GetSelectedType, this follows a Parameter tag to the kind of the named parameter.
        /// </summary>
        public TypifiedTextNumberDateType GetResolvedType(ParameterCollection parameters)
        {
            if (Type != TypifiedTextNumberDateType.Parameter)
                return Type;

            // A null collection or an unknown name reaches GetTypeFromParameter as null, which
            // yields Text.
            return GetTypeFromParameter(parameters?.FindByName(Value));
        }

        /// <summary>
        /// Checks run in order: a DateParameter, then a description containing the date marker,
        /// then either of two number markers, then Text; a description that matches both date and
        /// number markers therefore gives Date.
        /// </summary>
        public static TypifiedTextNumberDateType GetTypeFromParameter(ParameterBase parameter)
        {
            if (parameter == null)
                return TypifiedTextNumberDateType.Text;

            if (parameter is DateParameter)
                return TypifiedTextNumberDateType.Date;

            var description = parameter.Description ?? string.Empty;
            if (description.IndexOf(dw.alr(14681052), StringComparison.OrdinalIgnoreCase) >= 0)
                return TypifiedTextNumberDateType.Date;

            if (description.IndexOf(dw.alr(14822513), StringComparison.OrdinalIgnoreCase) >= 0 ||
                description.IndexOf(dw.alr(14822470), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return TypifiedTextNumberDateType.Number;
            }

            return TypifiedTextNumberDateType.Text;
        }

        public string GetTextValue(ActionBase action)
        {
            // The action's first input, a ModelMetaDataset, passes as the MetaDataset as it is.
            return GetTextValue(action.Module.Parameters, action.FirstInput);
        }

        /// <summary>
        /// Parameter throws when the name is not found; FirstValue yields an empty string when the
        /// column has no first value; Text, Number and Date return the raw Value unchanged.
        /// </summary>
        public string GetTextValue(ParameterCollection parameters, MetaDataset metaDataset = null, bool dateAsNumber = false)
        {
            string value = null;
            if (Type == TypifiedTextNumberDateType.Parameter)
            {
                var parameter = parameters.FindByName(Value)
                    ?? throw new Exception(dw.alr(14769789) + Value);

                // With dateAsNumber, a DateParameter that evaluates successfully returns its
                // result's ToString(); if evaluation fails it falls through to the general
                // handling below.
                if (dateAsNumber && parameter is DateParameter dp)
                {
                    var evalResult = dp.Evaluate();
                    if (evalResult.IsOk)
                    {
                        return evalResult.ResultValue.ToString();
                    }
                }

                // Evaluated text takes priority over the evaluated value; a parameter that is
                // neither leaves the result null.
                if (parameter.IsEvaluatedText)
                {
                    value = parameter.EvaluatedTextValue;
                }
                else if (parameter.IsEvaluated)
                {
                    value = parameter.EvaluatedValueToString();
                }
            }
            else if (Type == TypifiedTextNumberDateType.FirstValue)
            {
                var firstValue = MetaDataset.GetFirstValue(metaDataset, this.Value);

                value = firstValue.IsNothing
                    ? string.Empty
                    : firstValue.ToString();
            }
            else
            {
                value = Value;
            }

            return value;
        }

        /// <summary>
        /// Any exception is swallowed and turned into null, which is also what GetTextValue returns
        /// for a parameter that is not evaluated, so callers cannot tell the two cases apart.
        /// </summary>
        public string SafeGetTextValue(ParameterCollection parameters, MetaDataset metaDataset = null, bool dateAsNumber = false)
        {
            try
            {
                return GetTextValue(parameters, metaDataset, dateAsNumber);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Appends without checking for duplicates, so collecting across several instances can list
        /// the same column more than once.
        /// </summary>
        public void CollectColumnNames(List<string> names)
        {
            if (Type == TypifiedTextNumberDateType.FirstValue)
            {
                names.Add(this.Value);
            }
        }

        /// <summary>
        /// Appends only for Parameter; like CollectColumnNames, it does not remove duplicates.
        /// </summary>
        public void CollectParameterNames(List<string> names)
        {
            if (Type == TypifiedTextNumberDateType.Parameter)
            {
                names.Add(this.Value);
            }
        }

        #region XML persistence

        /// <summary>
        /// Reads the data from a definition XML snippet.
        /// </summary>
        /// <param name="data">The XML element that contains the information.</param>
        public virtual void Read(XElement data)
        {
            this.Value = XmlUtil.GetXAttributeValue(data, dw.alr(14769767), true, false);
            // A missing type attribute falls back to Text, matching the field default.
            this.Type = XmlUtil.GetXAttributeEnumValue<TypifiedTextNumberDateType>(data, dw.alr(14769692), TypifiedTextNumberDateType.Text);
        }

        /// <summary>
        /// Saves the properties of this instance an a definition XML element.
        /// </summary>
        /// <param name="name">The name of the XML element to create</param>
        /// <returns>The created XML element.</returns>
        public virtual XElement Save(string name)
        {
            // Writes the same two attribute names that Read uses, so Save followed by Read
            // restores both Value and Type.
            var res = new XElement(name,
                XmlUtil.CreateAttribute(dw.alr(14769767), this.Value),
                XmlUtil.CreateAttribute(dw.alr(14769692), this.Type));
            return res;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a new instance by making a memberwise clone of the current instance.
        /// </summary>
        /// <returns>A newly created clone</returns>
        public TypifiedTextNumberDate Clone()
        {
            // Both fields are an immutable string and an enum, so this shallow copy shares nothing
            // that can change under the original.
            return (TypifiedTextNumberDate)this.MemberwiseClone();
        }

        /// <summary>
        /// Clears the text and sets the type.
        /// </summary>
        public void Clear(TypifiedTextNumberDateType type = TypifiedTextNumberDateType.Text)
        {
            this.Type = type;
            this.Value = string.Empty;
        }

        /// <summary>
        /// Specifies if this instance equals the other provided instance
        /// </summary>
        /// <param name="other">The other instance to test</param>
        /// <returns>Returns true if the instances are deemed equal</returns>
        public bool Equals(TypifiedTextNumberDate other)
        {
            if (other == null)
                return false;

            // Uses ordinal, case-sensitive string equality, so "A" and "a" differ; GetHashCode
            // combines the same two fields to stay consistent.
            return this.Value == other.Value
                && this.Type == other.Type;
        }

        /// <summary>
        /// Compares the instance with an object.
        /// </summary>
        /// <param name="obj">The other object</param>
        /// <returns>True if the other object is "equal" to this instance</returns>
        public override bool Equals(object obj)
        {
            // The as cast gives null for other types, so any object that is not a
            // TypifiedTextNumberDate compares unequal.
            var other = obj as TypifiedTextNumberDate;
            return other != null
                && this.Equals(other);
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>The hash code value of this instance</returns>
        public override int GetHashCode()
        {
            return HashCode.Combine(Value, Type);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>Returns a string that represents the current object.</returns>
        public string ToString(string wrap = "", string firstValueText = FirstValueSpecifiedByText)
        {
            // Only Text and Number are surrounded by wrap, so with wrap "'" and Value abc the
            // result is 'abc'; Date is shown as a short date in the current culture, or as empty
            // text if it does not parse.
            if (Type == TypifiedTextNumberDateType.Parameter)
            {
                return ContractsUtil.ParameterName(this.Value);
            }
            else if (Type == TypifiedTextNumberDateType.FirstValue)
            {
                return firstValueText + dw.alr(14774246) + ContractsUtil.ColumnName(this.Value);
            }
            else if (Type == TypifiedTextNumberDateType.Date)
            {
                return DateValue.HasValue
                    ? DateValue.Value.ToShortDateString()
                    : string.Empty;
            }
            else
            {
                return wrap + this.Value + wrap;
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>Returns a string that represents the current object.</returns>
        public override string ToString()
        {
            // Uses an empty wrap and a different prefix for FirstValue than the optional-argument
            // overload's default.
            return ToString(string.Empty, dw.alr(14764031));
        }

        /// <summary>
        /// Gets a flag value indicating that this instance has a non-empty text value.
        /// </summary>
        public bool HasValue
        {
            get
            {
                // Null or empty gives false, but whitespace-only text counts as a value.
                return !string.IsNullOrEmpty(this.Value);
            }
        }

        /// <summary>
        /// Invariant rules are tried first, so "1,234.5" parses as 1234.5 in any culture; only
        /// strings those rules reject reach the current-culture attempt. A null string fails both
        /// attempts and returns false.
        /// </summary>
        public static bool TryParseNumber(string value, out double number)
        {
            return
                double.TryParse(value,
                    NumberStyles.AllowLeadingWhite
                    | NumberStyles.AllowTrailingWhite
                    | NumberStyles.AllowLeadingSign
                    | NumberStyles.AllowDecimalPoint
                    | NumberStyles.AllowThousands
                    | NumberStyles.AllowExponent,
                    CultureInfo.InvariantCulture,
                    out number)
                ||
                double.TryParse(value,
                    NumberStyles.AllowLeadingWhite
                    | NumberStyles.AllowTrailingWhite
                    | NumberStyles.AllowLeadingSign
                    | NumberStyles.AllowDecimalPoint
                    | NumberStyles.AllowThousands
                    | NumberStyles.AllowExponent,
                    CultureInfo.CurrentCulture,
                    out number);
        }

        /// <summary>
        /// Literal tags map directly; FirstValue is Other because the column's type is not known
        /// here; Parameter is resolved through the named parameter, and a missing one gives Other
        /// rather than Text.
        /// </summary>
        public TypifiedTextNumberDateValueType GetValueType(ParameterCollection parameters = null)
        {
            if (Type == TypifiedTextNumberDateType.Text)
                return TypifiedTextNumberDateValueType.Text;

            if (Type == TypifiedTextNumberDateType.Number)
                return TypifiedTextNumberDateValueType.Number;

            if (Type == TypifiedTextNumberDateType.Date)
                return TypifiedTextNumberDateValueType.DateTime;

            if (Type == TypifiedTextNumberDateType.FirstValue)
                return TypifiedTextNumberDateValueType.Other;

            return GetValueTypeFromParameter(parameters?.FindByName(Value));
        }

        /// <summary>
        /// This differs from GetTypeFromParameter: the number marker is checked before the date
        /// marker, only one of the two number markers is used, and a number-marked parameter counts
        /// as Number only when its evaluated value parses.
        /// </summary>
        public static TypifiedTextNumberDateValueType GetValueTypeFromParameter(ParameterBase parameter)
        {
            if (parameter == null)
                return TypifiedTextNumberDateValueType.Other;

            if (parameter is DateParameter)
                return TypifiedTextNumberDateValueType.DateTime;

            var description = parameter.Description ?? string.Empty;

            if (description.IndexOf(dw.alr(14822513), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                string rawValue = null;
                // Evaluation errors are swallowed and leave rawValue null, which TryParseNumber
                // rejects, so such a parameter is reported as Text.
                try
                {
                    if (parameter.IsEvaluatedText)
                        rawValue = parameter.EvaluatedTextValue;
                    else if (parameter.IsEvaluated)
                        rawValue = parameter.EvaluatedValueToString();
                }
                catch
                {
                }

                if (TryParseNumber(rawValue, out _))
                    return TypifiedTextNumberDateValueType.Number;
                else
                    return TypifiedTextNumberDateValueType.Text;
            }

            if (description.IndexOf(dw.alr(14681052), StringComparison.OrdinalIgnoreCase) >= 0)
                return TypifiedTextNumberDateValueType.DateTime;

            return TypifiedTextNumberDateValueType.Text;
        }

        #endregion
    }

    /// <summary>
    /// Allowed once per class and inherited by subclasses, so a derived class reports its base's
    /// owner unless it declares its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class UiOwnerAttribute : Attribute
    {
        /// <summary>
        /// Set only in the constructor and exposed read-only through Owner.
        /// </summary>
        private readonly CodeOwners owner;

        public UiOwnerAttribute(CodeOwners owner)
        {
            this.owner = owner;
        }

        public CodeOwners Owner => this.owner;
    }
}
