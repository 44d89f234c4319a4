/*
 * Keeps a checkbox state as text in Value and converts it to a boolean, then into a text, number
 * or boolean Cell according to ValueType. Input text is upper-cased and matched by
 * SafeGetBooleanValue, and Evaluate, AssignCell, Deconstruct and DisplayValue all rely on that
 * parse. Evaluate and AssignCell return unparseable input as an Error value, while Deconstruct and
 * GetBooleanValue throw. Read and Save round-trip ValueType as an XML attribute, and both can
 * rewrite Value.
 */
using System;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts.Util;
using static Morph.CSContracts.Constants;
using Error = Morph.CSContracts.Errors.Error;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// Parameters of this type have a text value from among a set of fixed values and an accompanying checkbox that greys out the text control when checked
    /// </summary>
    public class CheckBoxParameter : ConstantParameter
    {
        private CheckBoxParameterValueType _valueType;

        /// <summary>
        /// Only the parameterless constructor seeds Value with DefaultValue; the named constructors
        /// keep whatever value they are given.
        /// </summary>
        public CheckBoxParameter()
        {
            Value = DefaultValue;
        }

        public CheckBoxParameter(string name, string value) : base(name, value)
        {
        }

        public CheckBoxParameter(string name, string value, CheckBoxParameterValueType valueType) : base(name, value)
        {
            ValueType = valueType;
        }

        /// <summary>
        /// Parses the stored text, not a cell. For example, "enabled" upper-cases to ENABLED and
        /// yields true, which becomes 1.0 under Number, a true Boolean cell under Boolean, or the
        /// True_OnText constant under Text.
        /// </summary>
        public override FSharpResult<Cell, Error> Evaluate()
        {
            bool? value = SafeGetBooleanValue();
            if (!value.HasValue)
            {
                return FSharpResult<Cell, Error>.NewError(new Error(CheckBoxParameter_ErrorMessage(Value)));
            }

            return FSharpResult<Cell, Error>.NewOk(CheckBoxParameter_Convert(value.Value, ValueType));
        }

        /// <summary>
        /// Uses the same conversion as AssignCell, but an unconvertible cell throws instead of
        /// returning an error. The base receives the cell already recast to the shape ValueType
        /// asks for.
        /// </summary>
        public override void Deconstruct(Cell value)
        {
            bool? astemp = CheckBoxParameter_Convert(value);
            if (astemp.HasValue)
            {
                base.Deconstruct(CheckBoxParameter_Convert(astemp.Value, ValueType));
                return;
            }

            throw new Exception(CheckBoxParameter_ErrorMessage(value.Content));
        }

        /// <summary>
        /// Any nonzero number counts as checked, so 2.5 and -1 give true and only 0 gives false.
        /// Text is parsed by SafeGetBooleanValue, and any other cell kind yields null, which
        /// callers turn into an error.
        /// </summary>
        private bool? CheckBoxParameter_Convert(Cell value)
        {
            if (value is Cell.Number number)
            {
                return number.Item != decimal.Zero;
            }

            if (value is Cell.Text text)
            {
                return SafeGetBooleanValue(text.Item);
            }

            if (value is Cell.Boolean boolean)
            {
                return boolean.Item;
            }

            return null;
        }

        /// <summary>
        /// Normalizes the incoming cell to the shape ValueType asks for before the base stores it.
        /// For example, a Number cell of 0 assigned under Text arrives as the False_OnText text.
        /// </summary>
        public override FSharpOption<Error> AssignCell(Cell value)
        {
            bool? converted = CheckBoxParameter_Convert(value);
            if (!converted.HasValue)
            {
                return FSharpOption<Error>.Some(new Error(CheckBoxParameter_ErrorMessage(value.Content)));
            }

            Cell cellResult = CheckBoxParameter_Convert(converted.Value, ValueType);
            return base.AssignCell(cellResult);
        }

        public override string Description
        {
            get { return "Checkbox with associated text for its values. Enabled is considered true when the checkbox is unchecked.  Users cannot edit the text values. Use this parameter to control functionality via the text values in Evaluate Script."; }
        }

        public override string DefaultValue
        {
            get { return "Disabled"; }
        }

        /// <summary>
        /// An unparseable Value makes GetBooleanValue throw, and in that case the raw text is shown
        /// instead of a blank.
        /// </summary>
        public override string DisplayValue
        {
            get
            {
                try
                {
                    return GetStringValue(GetBooleanValue(), ValueType);
                }
                catch
                {
                    return Value;
                }
            }
        }

        /// <summary>
        /// Setting/getting the value type
        /// </summary>
        public CheckBoxParameterValueType ValueType
        {
            get { return _valueType; }
            set { _valueType = value; }
        }

        /// <summary>
        /// Get the value as nullable boolean
        /// </summary>
        public bool? SafeGetBooleanValue()
        {
            return SafeGetBooleanValue(Value);
        }

        /// <summary>
        /// Throwing counterpart of SafeGetBooleanValue; DisplayValue relies on the throw to fall
        /// back to the raw text.
        /// </summary>
        public bool GetBooleanValue()
        {
            bool? value = SafeGetBooleanValue();
            if (!value.HasValue)
            {
                throw new Exception(CheckBoxParameter_ErrorMessage(Value));
            }

            return value.Value;
        }

        public override void Read(XElement data)
        {
            base.Read(data);

            // A missing ValueType attribute reads as Text. An empty value is replaced by
            // "Disabled", which upper-cases to DISABLED and so parses as false.
            ValueType = XmlUtil.GetXAttributeEnumValue<CheckBoxParameterValueType>(data, "ValueType", CheckBoxParameterValueType.Text);

            if (string.IsNullOrEmpty(Value))
            {
                Value = "Disabled";
            }
        }

        public override XElement Save(string name)
        {
            // Save rewrites Value before writing it. A true state becomes True_OnText, and
            // anything else, including an empty or unparseable value, becomes "Disabled", so the
            // text form is stored whatever ValueType is.
            Value = SafeGetBooleanValue().GetValueOrDefault() ? CheckBoxParameter_True_OnText : "Disabled";

            XElement element = base.Save(name);
            element.Add(XmlUtil.CreateAttribute("ValueType", ValueType));

            return element;
        }

        public override bool Equals(ParameterBase other, bool compareResults)
        {
            if (!base.Equals(other, compareResults))
            {
                return false;
            }

            CheckBoxParameter p = other as CheckBoxParameter;
            return p != null && ValueType == p.ValueType;
        }

        public override ParameterBase Clone()
        {
            CheckBoxParameter p = base.Clone<CheckBoxParameter>();
            p.ValueType = ValueType;

            return p;
        }

        // Private Functions
        private Cell CheckBoxParameter_Convert(bool value, CheckBoxParameterValueType valueType)
        {
            // Throws for an enum value outside the three handled members, whereas GetStringValue
            // falls back to the text pair for the same input.
            switch (valueType)
            {
                case CheckBoxParameterValueType.Text:
                    return Cell.NewText(value ? CheckBoxParameter_True_OnText : CheckBoxParameter_False_OnText);

                case CheckBoxParameterValueType.Number:
                    return Cell.NewNumber(value ? 1.0m : 0.0m);

                case CheckBoxParameterValueType.Boolean:
                    return Cell.NewBoolean(value);

                default:
                    throw new ArgumentOutOfRangeException("valueType", valueType, "Value must be a member of the enum type CheckBoxParameterValueType");
            }
        }

        private string CheckBoxParameter_ErrorMessage(string value)
        {
            // The offending value passes through StringUtil.Left with a limit of 20 and is then
            // wrapped by StringUtil.InDoubleQuotes, with the parameter Name identifying the
            // source.
            return "CheckBoxParameter " + Name + " has a value that cannot be converted to an expected CheckBox value: " + StringUtil.InDoubleQuotes(StringUtil.Left(value, 20));
        }
        // End Private Functions

        public static bool? SafeGetBooleanValue(string value)
        {
            // Null or empty input returns null without calling ToUpper. The true list is checked
            // first, so a string that is in both lists yields true. For example, "selected"
            // matches SELECTED and gives true, and "Unselected" matches UNSELECTED and gives
            // false.
            if (!string.IsNullOrEmpty(value))
            {
                if (HelperUtil.IsOneOf(value.ToUpper(), new object[] { CheckBoxParameter_True_OnText, CheckBoxParameter_True_OnNumber, CheckBoxParameter_True_OnBoolean, "ENABLED", "SELECTED" }))
                {
                    return true;
                }

                if (HelperUtil.IsOneOf(value.ToUpper(), new object[] { CheckBoxParameter_False_OnText, CheckBoxParameter_False_OnNumber, CheckBoxParameter_False_OnBoolean, "DISABLED", "UNSELECTED" }))
                {
                    return false;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a state to the On/Off constant pair of the chosen ValueType; Text and any
        /// unrecognized enum value share the text pair.
        /// </summary>
        public static string GetStringValue(bool isChecked, CheckBoxParameterValueType valueType)
        {
            switch (valueType)
            {
                case CheckBoxParameterValueType.Number:
                    if (!isChecked)
                    {
                        return CheckBoxParameter_False_OnNumber;
                    }
                    return CheckBoxParameter_True_OnNumber;

                case CheckBoxParameterValueType.Boolean:
                    if (!isChecked)
                    {
                        return CheckBoxParameter_False_OnBoolean;
                    }
                    return CheckBoxParameter_True_OnBoolean;

                case CheckBoxParameterValueType.Text:
                default:
                    if (!isChecked)
                    {
                        return CheckBoxParameter_False_OnText;
                    }
                    return CheckBoxParameter_True_OnText;
            }
        }
    }
}
