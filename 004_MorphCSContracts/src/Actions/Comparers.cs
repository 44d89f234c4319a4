/*
 * Equality comparers for four parameter and name-pair types; each counts two instances as equal
 * when both are non-null and their name fields and value, expression or text match. Only the task
 * parameter comparer derives its hash from those fields, while the other three defer to the
 * object's own GetHashCode.
 */
using System.Collections.Generic;

namespace Morph.CSContracts.Actions;

public class MorphServerTaskParameterComparer : IEqualityComparer<MorphServerTaskParameter>
{
    public MorphServerTaskParameterComparer() { }

    public bool Equals(MorphServerTaskParameter x, MorphServerTaskParameter y)
    {
        // A null on either side yields false, even when both sides are null.
        return x != null && y != null && x.Name == y.Name && x.Value.Equals(y.Value);
    }

    public int GetHashCode(MorphServerTaskParameter obj)
    {
        // Hashes Name and Value, so equal parameters land in the same hash bucket.
        int nameHash = obj.Name == null ? 0 : obj.Name.GetHashCode();
        int valueHash = obj.Value == null ? 0 : obj.Value.GetHashCode();
        // Multiplying by 397 before the XOR keeps swapped name and value hashes from cancelling
        // out, and unchecked lets the product wrap instead of throwing on overflow.
        return unchecked(nameHash * 397 ^ valueHash);
    }
}


public class NameExpressionPairComparer : IEqualityComparer<NameExpressionPair>
{
    public NameExpressionPairComparer() { }
    public bool Equals(NameExpressionPair x, NameExpressionPair y)
    {
        return x != null && y != null && x.Name == y.Name && x.Expression.Equals(y.Expression);
    }

   public int GetHashCode(NameExpressionPair obj)
    {
        return obj.GetHashCode();
    }
}


public class NamePairComparer : IEqualityComparer<NamePair>
{
    public NamePairComparer() { }

    public bool Equals(NamePair x, NamePair y)
    {
        return x != null && y != null && x.Name1 == y.Name1 && x.Name2 == y.Name2;
    }

    public int GetHashCode(NamePair obj)
    {
        return obj.GetHashCode();
    }
}

public class NameTextPairComparer : IEqualityComparer<NameTextPair>
{
    public NameTextPairComparer() { }


    public bool Equals(NameTextPair x, NameTextPair y)
    {
        if(x == null || y == null)
        {
            return false;
        }
        if(x.Name != y.Name)
        {
            return false;
        }
        // A null Text matches only a null Text, so Equals is never called on a null x.Text.
        if(x.Text == null)
        {
            return y.Text == null;
        }
        return x.Text.Equals(y.Text);
    }

    public int GetHashCode(NameTextPair obj)
    {
        return obj.GetHashCode();
    }
}
