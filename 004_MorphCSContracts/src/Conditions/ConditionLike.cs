using System.ComponentModel;
using System.Text;

using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;

/// <summary>
/// Represents a "like" condition, used when comparing a column against another value
/// using a LIKE operator.
/// </summary>
/// <remarks>
/// The value (to compare against) is represented using the ConditionValue type.  The column
/// is stored as a property on the base class, ConditionBase.
/// </remarks>
public class ConditionLike : ConditionSubstringBase
{
    #region Constructor

    public ConditionLike()
    { }

    #endregion
    #region Base class overrides

    public override ConditionBase Clone()
    {
        // The generic base clone builds a ConditionLike, so the copy keeps this type.
        return base.Clone<ConditionLike>();
    }

    public override string DisplayName => "LIKE " + Value.DisplayValue;

    public override bool Equals(ConditionBase other)
    {
        // This type check stops a ConditionStartsWith with the same value from counting as equal.
        if (!(other is ConditionLike))
            return false;

        return base.Equals(other);
    }

    public override void GenerateDocumentation(StringBuilder sb, bool isNegated)
    {
        // Return the operator
        sb.Append("IS ");

        if (isNegated)
            sb.Append("NOT ");

        sb.Append("LIKE ");

        // Parameters and first values print by name. Anything else prints its raw text quoted,
        // with no number or date branch like ConditionEquals has.
        if (HelperUtil.IsOneOf(Value.Type, ConditionValueType.Parameter, ConditionValueType.FirstValue))
        {
            // A parameter or first value - just use the parameter name
            sb.Append(Value.DisplayValue);
        }
        else
        {
            sb.Append(StringUtil.InDoubleQuotes(Value.Value));
        }
    }
    #endregion
}
