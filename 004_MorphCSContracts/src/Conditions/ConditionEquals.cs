/*
 * Models a test of a column against one value. The constructor creates a ConditionValue, and
 * reading, saving, validation, compatibility and parameter collection are all passed on to it.
 * Save lets the base class build the outer element and then appends the value as a child named
 * "Value", which is the name Read looks for. When the column changes to a known type, the value's
 * data type is derived again from it. Cloning, equality and the wording in GenerateDocumentation
 * all depend only on the value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;

/// <summary>
/// Represents an "equals" condition, used when comparing a column against a single value.
/// </summary>
/// <remarks>
/// The value (to compare against) is represented using the ConditionValue type.  The column
/// is stored as a property on the base class, ConditionBase.
/// </remarks>
public class ConditionEquals 
    : ConditionBase 
{
    #region Constructor

    public ConditionEquals()
    {
        // Creates the value up front so that every delegating member below has an object to call
        // into.
        Value = new ConditionValue();
    }

    public ConditionEquals(string value)
        : this()
    {
        // Sets only the raw text of the value; its value type and data type keep whatever the new
        // ConditionValue started with.
        this.Value.Value = value;
    }

    #endregion
    #region Properties

    private ConditionValue theValue;

    /// <summary>
    /// The value that the column is to be compared to.
    /// </summary>
    public ConditionValue Value
    {
        get { return theValue; }
        set { theValue = value; }
    }

    #endregion
    #region Base class overrides

    public override void Read(System.Xml.Linq.XElement data)
    {
        // Expects the child element named "Value", the same name Save writes, so saved output
        // reads back symmetrically.
        Value.Read(data.Element("Value"));
    }

    public override System.Xml.Linq.XElement Save(string name)
    {
        System.Xml.Linq.XElement element = base.Save(name);

        element.Add(Value.Save("Value"));

        return element;
    }

    public override void CollectParameterNames(List<string> names)
    {
        Value.CollectParameterNames(names);
    }

    public override void Validate(
        ErrorCollection res,
        ParameterCollection parameters,
        MetaDataset metaDataset)
    {
        // Marks the value as required and passes the column-qualified display name, which any
        // errors it adds can use to identify this condition.
        Value.Validate(
            res,
            string.Empty,
            this.DisplayNameWithColumn,
            parameters,
            metaDataset,
            isRequired: true
        );
    }

    public override void HandleColumnChange()
    {
        // Nothing changes when no column is set or the column type is Other, so the previous data
        // type is kept.
        if (Column != null
            && Column.Type != DbColumnType.Other)
        {
            Value.DataType = GetValueDataTypeForColumn();
        }
    }

    public override bool IsAppropriate(DbColumnType type)
    {
        // Every column type except Boolean can use an equality test.
        return type != DbColumnType.Boolean;
    }

    public override bool IsCompatible(DbColumnType type)
    {
        return Value.IsCompatible(type);
    }

    public override ConditionValueDataType ValueDataType => Value.DataType;

    public override string DisplayName => "IS " + Value.DisplayValue;

    public override string Warning
    {
        get
        {
            if (this.ValueDataType == ConditionValueDataType.DateTime)
                return "A diagram run-time engine may round a timestamp to just date";
            return string.Empty;
        }
    }

    public override ConditionBase Clone()
    {
        // Copies only the value, through Value.Clone, into a fresh condition.
        return new ConditionEquals
        {
            Value = Value.Clone()
        };
    }

    public override bool Equals(ConditionBase other)
    {
        // Null or any other condition type compares unequal; two equals conditions match when
        // their values are equal.
        ConditionEquals? eq = other as ConditionEquals;
        if (eq == null)
            return false;

        return this.Value.Equals(eq.Value);
    }

    public override void GenerateDocumentation(StringBuilder sb, bool isNegated)
    {
        sb.Append("IS ");
        if (isNegated)
            sb.Append("NOT ");

        // A value that is a parameter or a first value is rendered by its display text. A literal
        // is rendered by its display text when it is numeric, a date or empty, and otherwise as
        // quoted text. For example, a negated literal abc gives IS NOT "abc". Any other value type
        // gives "[unknown]".
        if (HelperUtil.IsOneOf(Value.Type, ConditionValueType.Parameter, ConditionValueType.FirstValue))
        {
            // A parameter or first value - just use the parameter name
            sb.Append(Value.DisplayValue);
        }
        else if (Value.Type == ConditionValueType.Value)
        {
            if (Value.NumericValue.HasValue || Value.DateValue.HasValue)
            {
                // A date or a number
                sb.Append(Value.DisplayValue);
            }
            else if (string.IsNullOrEmpty(Value.Value))
            {
                sb.Append(Value.DisplayValue);
            }
            else
            {
                // Only non-empty, non-numeric, non-date literal text reaches this branch and is
                // wrapped in double quotes.
                sb.Append(StringUtil.InDoubleQuotes(Value.Value));
            }
        }
        else
        {
            sb.Append("[unknown]");
        }
    }
    #endregion
}
