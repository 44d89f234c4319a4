/*
 * Holds a piece of text that is either a literal constant or a formula expression, tagged by Type,
 * and moves it to and from an XML element. For expressions, the formula module's CollectParamNames
 * and CollectFieldNames pull out the parameter and field names the text refers to; constants are
 * never searched. Equality and hashing use only Value and Type, so two instances that differ only
 * in TextMaxLength compare equal.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using static Morph.CSContracts.ContractsLibrary;
using static Morph.DataServices.Expressions.FormulaModule;

namespace Morph.CSContracts
{
    public class TypifiedExpression : IEquatable<TypifiedExpression>
    {
        #region Properties

        private TypifiedExpressionType fType;

        /// <summary>
        /// Limit applied when a Constant's Value is assigned; zero or below means no limit.
        /// Changing it later does not re-cut a Value that is already stored.
        /// </summary>
        private int fTextMaxLength;

        private string fValue = string.Empty;

        public TypifiedExpression()
        {
            Value = string.Empty;
        }

        public TypifiedExpression(TypifiedExpressionType type)
        {
            Value = string.Empty;
            Type = type;
        }

        public TypifiedExpression(string value, TypifiedExpressionType type) : this(type)
        {
            Value = value ?? string.Empty;
        }

        public TypifiedExpressionType Type
        {
            get { return fType; }
            set { fType = value; }
        }

        public int TextMaxLength
        {
            get { return fTextMaxLength; }
            set { fTextMaxLength = value; }
        }

        public string Value
        {
            get { return fValue; }
            set
            {
                // Truncation depends on Type and TextMaxLength at the moment of assignment, which
                // is why Read sets Type before Value. Example: a Constant with TextMaxLength 3
                // passes "abcdef" through Left(3), while an Expression keeps the text whole.
                fValue = Type == TypifiedExpressionType.Constant && TextMaxLength > 0 ? value.Left(TextMaxLength) : value;
            }
        }

        #endregion

        public void ValidateProperties(ErrorCollection res, string propertyName, bool isRequired, int? maxLength = null)
        {
            if (isRequired)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, Value, propertyName); // don't trim, length required
            }
            // Expressions are exempt from the length check, and a null maxLength skips it for
            // every type.
            if (maxLength != null && Type == TypifiedExpressionType.Constant && Value.Length > maxLength)
            {
                res.Add($"{propertyName} must not be longer than {maxLength}.");
            }
        }

        public void CollectParameterNames(List<string> names)
        {
            if (Type == TypifiedExpressionType.Expression)
            {
                names.AddRange(CollectParamNames(Value));
            }
        }

        public void CollectColumnNames(List<string> names)
        {
            if (Type == TypifiedExpressionType.Expression)
            {
                names.AddRange(CollectFieldNames(Value));
            }
        }

        public void Read(XElement data)
        {
            // A missing type attribute falls back to Expression, which is passed as the default.
            Type = data.GetXAttributeEnumValue(Types, TypifiedExpressionType.Expression);
            Value = data.GetXAttributeValue(Value_);
        }

        public XElement Save(string name)
        {
            return new XElement(name, Value.CreateAttribute(Value_), Type.CreateAttribute(Types));
        }

        public TypifiedExpression Clone()
        {
            // MemberwiseClone copies Type, TextMaxLength and Value, so the clone keeps the same
            // limit.
            return (TypifiedExpression)this.MemberwiseClone();
        }

        public bool Equals(TypifiedExpression other)
        {
            if (other == null)
            {
                return false;
            }
            return Value == other.Value && Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TypifiedExpression other))
            {
                return false;
            }
            return Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply by 397 wrap on overflow instead of throwing. The
                // null guard keeps hashing working if Value was set to null.
                return ((Value ?? string.Empty).GetHashCode() * 397) ^ Type.GetHashCode();
            }
        }

        public bool HasValue => !string.IsNullOrEmpty(Value);

        /// <summary>
        /// Constants come back wrapped on both sides, e.g. wrapText "'" and Value abc give 'abc'.
        /// Expressions are returned bare.
        /// </summary>
        public string ToString(string wrapText = "")
        {
            if (Type == TypifiedExpressionType.Expression)
            {
                return Value;
            }
            else
            {
                return wrapText + Value + wrapText;
            }
        }
    }
}
