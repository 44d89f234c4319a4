/*
 * Substring condition matching values that end with the given text. It reuses the base's generic
 * clone, and its equality adds an exact-type check. Documentation shows literals in double quotes,
 * but parameters and first-value references by their display value.
 */
using System.Text;

using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;

public class ConditionEndsWith : ConditionSubstringBase
{
    public ConditionEndsWith ()
    {
    }

    public override ConditionBase Clone ()
    {
        return base.Clone<ConditionEndsWith>();
    }

    public override string DisplayName
    {
        get
        {
            return "Ends with " + Value.DisplayValue;
        }
    }

    public override bool Equals (ConditionBase other)
    {
        // Stops another substring condition with the same value and flag from comparing equal to
        // this one.
        if (!(other is ConditionEndsWith))
            return false;

        return base.Equals(other);
    }

    public override void GenerateDocumentation (StringBuilder sb, bool isNegated)
    {
        if (isNegated)
            sb.Append("Doesn't end with ");
        else
            sb.Append("Ends with ");

        // Parameters and first-value references print their display value; a literal prints its
        // raw text, quoted.
        if (HelperUtil.IsOneOf(Value.Type, ConditionValueType.Parameter, ConditionValueType.FirstValue))
        {
            sb.Append(Value.DisplayValue);
        }
        else
        {
            sb.Append(Value.Value.InDoubleQuotes());
        }
    }
}
