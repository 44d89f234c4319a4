using System.ComponentModel;
using System.Text;

using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;

/// <summary>
/// Represents a "startswith" condition, used when comparing a column against a value,
/// with the intent of checking the start of the string in the column (rather than anywhere
/// in the string).
/// </summary>
/// <remarks>
/// The value (to compare against) is represented using the ConditionValue type.  The column
/// is stored as a property on the base class, ConditionBase.
/// </remarks>
public class ConditionStartsWith 
    : ConditionSubstringBase 
{
    #region Constructor

    public ConditionStartsWith()
    { }

    #endregion
    #region Base class overrides

    public override ConditionBase Clone()
    {
        // The generic base clone builds a ConditionStartsWith, so the copy keeps this type.
        return base.Clone<ConditionStartsWith>();
    }

    public override string DisplayName => "STARTS WITH " + Value.DisplayValue;

    public override bool Equals(ConditionBase other)
    {
        // This type check stops a ConditionLike with the same value from counting as equal.
        if (!(other is ConditionStartsWith))
            return false;

        return base.Equals(other);
    }

    public override void GenerateDocumentation(StringBuilder sb, bool isNegated)
    {
        // Return the operator
        if (isNegated)
            sb.Append("NOT STARTS WITH ");
        else
            sb.Append("STARTS WITH ");

        // Parameters and first values print by name; any other value prints its text quoted.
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
