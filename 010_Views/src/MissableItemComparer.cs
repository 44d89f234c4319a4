using System.Collections;
using System.Collections.Generic;
using Morph.Controls;

internal sealed class MissableItemComparer : IEqualityComparer<MissableItem>
{
    private readonly IEqualityComparer? ValueComparer;

    public MissableItemComparer()
    {
    }

    public MissableItemComparer(IEqualityComparer valueComparer)
    {
        ValueComparer = valueComparer;
    }

    /// <summary>
    /// Two items are never equal when either is null, even if both are null. The value comparer,
    /// when given, replaces the values' own Equals.
    /// </summary>
    public bool Equals(MissableItem? x, MissableItem? y)
    {
        if (x == null || y == null)
        {
            return false;
        }
        if (ValueComparer != null)
        {
            return ValueComparer.Equals(x.Value, y.Value);
        }
        return object.Equals(x.Value, y.Value);
    }

    /// <summary>
    /// The hash comes from the item's value, using the value comparer when given, so items with
    /// equal values hash alike; a null value hashes to 0.
    /// </summary>
    public int GetHashCode(MissableItem obj)
    {
        if (obj.Value == null)
        {
            return 0;
        }
        if (ValueComparer != null)
        {
            return ValueComparer.GetHashCode(obj.Value);
        }
        return obj.Value.GetHashCode();
    }
}
