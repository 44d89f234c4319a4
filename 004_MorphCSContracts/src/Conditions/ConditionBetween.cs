/*
 * Range condition with a lower and an upper bound, each a ConditionValue with its own inclusive
 * flag. The bounds are read from and saved to Min and Max child elements, with the flags stored as
 * attributes. Validation, parameter collection and compatibility checks go to each bound in turn.
 * When the column changes, both bounds take the type derived from it, so ValueDataType can report
 * the lower bound's type alone.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;

public class ConditionBetween : ConditionBase
{
    /// <summary>
    /// Both bounds start as non-null values, so Read, Save and Validate can call them before any
    /// assignment.
    /// </summary>
    private ConditionValue min = new ConditionValue();

    private ConditionValue max = new ConditionValue();

    /// <summary>
    /// Both flags default to false, meaning exclusive, unless Read or a setter changes them.
    /// </summary>
    private bool isMinInclusive;

    private bool isMaxInclusive;

    public ConditionBetween ()
    {
    }

    public ConditionValue Min
    {
        get
        {
            return this.min;
        }
        set
        {
            this.min = value;
        }
    }

    public ConditionValue Max
    {
        get
        {
            return this.max;
        }
        set
        {
            this.max = value;
        }
    }

    public bool IsMinInclusive
    {
        get
        {
            return this.isMinInclusive;
        }
        set
        {
            this.isMinInclusive = value;
        }
    }

    public bool IsMaxInclusive
    {
        get
        {
            return this.isMaxInclusive;
        }
        set
        {
            this.isMaxInclusive = value;
        }
    }

    public override void Read (XElement data)
    {
        this.min.Read(data.Element("Min"));
        this.max.Read(data.Element("Max"));
        // A missing attribute reads as false, which matches the field defaults.
        IsMinInclusive = data.GetXAttributeBoolValue("IsMinInclusive", false);
        IsMaxInclusive = data.GetXAttributeBoolValue("IsMaxInclusive", false);
    }

    public override XElement Save (string name)
    {
        XElement e = base.Save(name);
        // Each bound is saved as its own child element, and both flags are always written, even
        // when false.
        e.Add (this.min.Save("Min"), this.max.Save("Max"), XmlUtil.CreateAttribute("IsMinInclusive", IsMinInclusive), XmlUtil.CreateAttribute("IsMaxInclusive", IsMaxInclusive));
        return e;
    }

    public override void CollectParameterNames (List<string> names)
    {
        this.min.CollectParameterNames(names);
        this.max.CollectParameterNames(names);
    }

    public override void Validate (ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
    {
        // Each bound is reported under its own property name, Min or Max, so errors show which
        // bound failed.
        this.min.Validate(res, "Min", DisplayNameWithColumn, parameters, metaDataset, true);
        this.max.Validate(res, "Max", DisplayNameWithColumn, parameters, metaDataset, true);
    }

    public override void HandleColumnChange ()
    {
        if (Column != null)
        {
            // A column of type Other leaves the current value types as they are. Both bounds
            // always get the same column-derived type.
            if (Column.Type != DbColumnType.Other)
            {
                this.min.DataType = GetValueDataTypeForColumn();
                this.max.DataType = this.min.DataType;
            }
        }
    }

    public override bool IsAppropriate (DbColumnType type)
    {
        // Only ordered types qualify: Number, Date, DateTime, or Other. Text, Boolean and UUID
        // columns are not offered this condition.
        return HelperUtil.IsOneOf(type, DbColumnType.Number, DbColumnType.Date, DbColumnType.DateTime, DbColumnType.Other);
    }

    public override bool IsCompatible (DbColumnType type)
    {
        // Both bounds must accept the type; one incompatible bound makes the whole range
        // incompatible.
        return this.min.IsCompatible(type) && this.max.IsCompatible(type);
    }

    public override ConditionValueDataType ValueDataType
    {
        get
        {
            // Reads only the lower bound, relying on HandleColumnChange to give both bounds the
            // same type.
            return this.min.DataType;
        }
    }

    public override string DisplayName
    {
        get
        {
            return "Between " + this.min.DisplayValue + " and " + this.max.DisplayValue;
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

    public override ConditionBase Clone ()
    {
        // The bounds are cloned rather than shared, so editing the copy leaves this condition
        // alone. The column is not copied.
        ConditionBetween c = new ConditionBetween();
        c.Min = this.min.Clone();
        c.Max = this.max.Clone();
        c.IsMinInclusive = IsMinInclusive;
        c.IsMaxInclusive = IsMaxInclusive;
        return c;
    }

    public override bool Equals (ConditionBase other)
    {
        // Any ConditionBetween or subclass can match. The column is not part of the comparison.
        var o = other as ConditionBetween;
        if (o == null)
            return false;
        return this.max.Equals(o.Max) && this.min.Equals(o.Min) && o.IsMinInclusive == IsMinInclusive && o.IsMaxInclusive == IsMaxInclusive;
    }

    public override void GenerateDocumentation (StringBuilder sb, bool isNegated)
    {
        sb.Append("Between");
        // A negated range reads "Between not …". Each bound is followed by its formatted inclusive
        // flag, wrapped by InParentheses.
        if (isNegated)
            sb.Append(" not");

        sb.Append(" ");
        sb.Append(Min.DisplayValue);
        sb.Append($" {BoolFormatter.Format(IsMinInclusive).InParentheses()}");
        sb.Append(" and ");
        sb.Append(Max.DisplayValue);
        sb.Append($" {BoolFormatter.Format(IsMaxInclusive).InParentheses()}");
    }
}
