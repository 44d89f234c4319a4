/*
 * Models a stateless IS FALSE test, offered only for Boolean and Other columns. Cloning returns a
 * fresh instance, and any two instances are equal. Documentation writes IS FALSE, or IS NOT FALSE
 * when the caller passes the negation flag.
 */
using System.ComponentModel;
using System.Text;

using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;

/// <summary>
/// Represents a "false" condition, used when comparing a column against a boolean.
/// </summary>
public class ConditionFalse 
    : ConditionBase 
{
    #region Constructor

    public ConditionFalse()
    { }

    #endregion
    #region Base class overrides

    public override string DisplayName => "IS FALSE";

    public override bool IsAppropriate(DbColumnType type)
    {
        return HelperUtil.IsOneOf(type, DbColumnType.Boolean, DbColumnType.Other);
    }

    public override ConditionBase Clone()
    {
        return new ConditionFalse();
    }

    public override bool Equals(ConditionBase other)
    {
        // With no state to compare, the runtime type alone decides equality.
        return other is ConditionFalse;
    }

    public override void GenerateDocumentation(StringBuilder sb, bool isNegated)
    {
        // Return the operator
        sb.Append("IS ");
        if (isNegated)
            sb.Append("NOT ");
        sb.Append("FALSE");
    }
    #endregion
}
