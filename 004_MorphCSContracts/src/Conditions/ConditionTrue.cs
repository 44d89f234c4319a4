/*
 * Condition that tests a column for true. It carries no values of its own, fits only Boolean and
 * Other columns, and every instance equals every other ConditionTrue.
 */
using System.Text;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;

public class ConditionTrue : ConditionBase
{
    public ConditionTrue()
        : base()
    {
    }

    public override string DisplayName => ConditionStrings.Value1IsTrue;

    public override bool IsAppropriate(DbColumnType type)
    {
	    return type.IsOneOf(DbColumnType.Boolean, DbColumnType.Other);
    }

    public override ConditionBase Clone()
    {
	    return new ConditionTrue();
    }

    public override bool Equals(ConditionBase other)
    {
	    return other is ConditionTrue;
    }

    public override void GenerateDocumentation(StringBuilder sb, bool isNegated)
    {
        // Produces "is true", or "is not true" when the token is negated.
        sb.Append("is ");
        if (isNegated)
            sb.Append("not ");
        sb.Append("true");
    }
}
