using System.ComponentModel;
using System.Text;

namespace Morph.CSContracts.Conditions;

/// <summary>
/// Represents a "null" condition, used when comparing a column to check for NULL values.
/// </summary>
/// <remarks>
/// The column is stored as a property on the base class, ConditionBase.
/// </remarks>
public class ConditionNull 
    : ConditionBase 
{
    #region Constructor

    /// <summary>
    /// Holds no state, so any two instances are equal and Clone just makes a new one.
    /// </summary>
    public ConditionNull()
    { }

    #endregion
    #region Base class overrides

    public override string DisplayName => "IS NULL";

    public override ConditionBase Clone()
    {
        return new ConditionNull();
    }

    public override bool Equals(ConditionBase other)
    {
        if (!(other is ConditionNull))
            return false;

        return true;
    }

    public override void GenerateDocumentation(StringBuilder sb, bool isNegated)
    {
        // Return the operator
        sb.Append("IS ");

        // Gives "IS NULL", or "IS NOT NULL" when negated.
        if (isNegated)
            sb.Append("NOT ");

        sb.Append("NULL");
    }
    #endregion
}
