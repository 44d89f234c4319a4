/*
 * Adds a less-than operator on top of the comparison base class, which provides Value,
 * IsInclusive, the generic Clone and the base Equals. This class only sets the display text,
 * checks the type in Equals, and words the documentation as IS [NOT] LESS THAN [OR EQUAL TO]
 * followed by the value.
 */
using System.ComponentModel;
using System.Text;

namespace Morph.CSContracts.Conditions;

/// <summary>
/// Represents a "less than" comparison condition.
/// </summary>
public class ConditionLess
    : ConditionCompareBase
{
    #region Constructor

    public ConditionLess()
    { }

    #endregion
    #region Base class overrides

    public override ConditionBase Clone()
    {
        return base.Clone<ConditionLess>();
    }

    public override string DisplayName => "< " + Value.DisplayValue;

    public override bool Equals(ConditionBase other)
    {
        // The type check comes first, so a greater-than condition with the same value is never
        // treated as equal.
        if (!(other is ConditionLess))
            return false;

        return base.Equals(other);
    }

    public override void GenerateDocumentation(StringBuilder sb, bool isNegated)
    {
        // Return the operator
        sb.Append("IS ");

        if (isNegated)
            sb.Append("NOT ");

        sb.Append("LESS THAN ");
        if (IsInclusive)
            sb.Append("OR EQUAL TO ");
 
        sb.Append(Value.DisplayValue);
    }
    #endregion
}
