/*
 * Adds a greater-than operator on top of the comparison base class, which provides Value,
 * IsInclusive, the generic Clone and the base Equals. This class only sets the display text,
 * checks the type in Equals, and words the documentation as IS [NOT] GREATER THAN [OR EQUAL TO]
 * followed by the value.
 */
using System.Text;

namespace Morph.CSContracts.Conditions;

/// <summary>
/// Represents a "greater than" comparison condition
/// </summary>
public class ConditionGreater
    : ConditionCompareBase
{
    #region Constructor

    public ConditionGreater()
    { }

    #endregion
    #region Base class overrides

    public override ConditionBase Clone()
    {
        return base.Clone<ConditionGreater>();
    }

    public override string DisplayName => "> " + Value.DisplayValue;

    public override bool Equals(ConditionBase other)
    {
        // The type check comes first, so a less-than condition with the same value is never
        // treated as equal.
        if (!(other is ConditionGreater))
            return false;

        return base.Equals(other);
    }

    public override void GenerateDocumentation(StringBuilder sb, bool isNegated)
    {
        // Return the operator
        sb.Append("IS ");

        if (isNegated)
            sb.Append("NOT ");

        sb.Append("GREATER THAN ");
        if (IsInclusive)
            sb.Append("OR EQUAL TO ");

        sb.Append(Value.DisplayValue);
    }
    #endregion
}
