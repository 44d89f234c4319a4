/*
 * Shared base for conditions that compare a column with a single ConditionValue and an inclusive
 * flag. It reads and saves the value as a Value child element and the flag as an attribute.
 * Parameter collection, validation and compatibility are handed to the value, and the value is
 * retyped when the column changes. The generic Clone lets a subclass copy this shared state into a
 * fresh instance of its own type.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;

public abstract class ConditionCompareBase : ConditionBase
{
    private ConditionValue valueField;

    private bool isInclusive;

    public ConditionCompareBase ()
    {
        // The value is created here so Read, Save and Validate never meet a null value on a new
        // instance.
        Value = new ConditionValue();
    }

    public ConditionValue Value
    {
        get
        {
            return this.valueField;
        }
        set
        {
            this.valueField = value;
        }
    }

    public bool IsInclusive
    {
        get
        {
            return this.isInclusive;
        }
        set
        {
            this.isInclusive = value;
        }
    }
        
    public override void Read (XElement data)
    {
        this.Value.Read(data.Element("Value"));
        // A missing IsInclusive attribute reads as false.
        IsInclusive = data.GetXAttributeBoolValue("IsInclusive", false);
    }

    public override XElement Save (string name)
    {
        XElement e = base.Save(name);
        e.Add (this.Value.Save("Value"), XmlUtil.CreateAttribute("IsInclusive", IsInclusive));
        return e;
    }

    public override void CollectParameterNames (List<string> names)
    {
        this.Value.CollectParameterNames(names);
    }

    public override void Validate (ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
    {
        // The property name is empty because there is only one value, unlike the Min and Max names
        // used by ConditionBetween.
        this.Value.Validate(res, string.Empty, DisplayNameWithColumn, parameters, metaDataset, true);
    }

    public override void HandleColumnChange ()
    {
        if (Column != null)
        {
            // A column of type Other leaves the value's type unchanged.
            if (Column.Type != DbColumnType.Other)
                this.Value.DataType = GetValueDataTypeForColumn();
        }
    }

    public override bool IsAppropriate (DbColumnType type)
    {
        // Limited to ordered types: Number, Date, DateTime, or Other.
        return HelperUtil.IsOneOf(type, DbColumnType.Number, DbColumnType.Date, DbColumnType.DateTime, DbColumnType.Other);
    }

    public override bool IsCompatible (DbColumnType type)
    {
        return this.Value.IsCompatible(type);
    }

    public override ConditionValueDataType ValueDataType
    {
        get
        {
            return this.Value.DataType;
        }
    }

    public override string Warning
    {
        get
        {
            if (ValueDataType == ConditionValueDataType.DateTime)
                return DateTimeRoundingWarning;

            return string.Empty;
        }
    }

    public T Clone <T> () where T: ConditionCompareBase, new()
    {
        // Copies the flag and a clone of the value into a new T. The column is not copied, so the
        // clone starts without one.
        T c = new T();
        c.IsInclusive = IsInclusive;
        c.Value = this.Value.Clone();
        return c;
    }

    public override bool Equals (ConditionBase other)
    {
        // Accepts any ConditionCompareBase with an equal value and flag. Subclasses that must not
        // match one another check their own type before calling this.
        var o = other as ConditionCompareBase;
        if (o == null)
            return false;
        return this.Value.Equals(o.Value) && this.IsInclusive == o.IsInclusive;
    }
}
