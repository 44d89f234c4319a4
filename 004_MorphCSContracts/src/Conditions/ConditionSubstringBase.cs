/*
 * Shared base for text-matching conditions. It holds one ConditionValue and passes persistence,
 * validation, parameter collection and compatibility to it, and it offers itself only for Text and
 * Other columns. Subclasses call the generic Clone<T>, which creates a T and copies just the
 * value. Its Equals accepts any substring condition with an equal value, so subclasses check their
 * own type before calling it.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;

/// <summary>
/// Represents a condition type that works with a substring - such as LIKE or STARTSWITH.
/// </summary>
/// <remarks>
/// The value (to compare against) is represented using the ConditionValue type.  The column
/// is stored as a property on the base class, ConditionBase.
/// </remarks>
public abstract class ConditionSubstringBase 
    : ConditionBase 
{
    #region Constructor

    public ConditionSubstringBase()
    {
        this.Value = new ConditionValue();
    }

    #endregion
    #region Base class overrides

    public ConditionValue Value { get; set; }

    public override void Read(XElement data)
    {
        // Reads the "Value" child that Save writes; the null-forgiving operator assumes that child
        // exists.
        Value.Read(data.Element("Value")!);
    }

    public override XElement Save(string name)
    {
        XElement element = base.Save(name);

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
        // Marks the value as required and passes the column-qualified display name for use in any
        // errors it adds.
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
        // The data type is left alone when no column is set or the column type is Other.
        if (Column != null
            && Column.Type != DbColumnType.Other)
        {
            Value.DataType = GetValueDataTypeForColumn();
        }
    }

    public override bool IsAppropriate(DbColumnType type)
    {
        return HelperUtil.IsOneOf(type, DbColumnType.Text, DbColumnType.Other);
    }

    public override bool IsCompatible(DbColumnType type)
    {
        return Value.IsCompatible(type);
    }

    public override ConditionValueDataType ValueDataType => Value.DataType;

    /// <summary>
    /// The new() constraint lets each subclass clone itself with a single call; only the value is
    /// copied.
    /// </summary>
    public T Clone<T>() where T : ConditionSubstringBase, new()
    {
        T clone = new T();
        clone.Value = Value.Clone();
        return clone;
    }

    public override bool Equals(ConditionBase other)
    {
        // Does not check the concrete subclass, so callers rely on each subclass's own type check.
        ConditionSubstringBase? cond = other as ConditionSubstringBase;
        if (cond == null)
            return false;

        return Value.Equals(cond.Value);
    }
    #endregion
}
