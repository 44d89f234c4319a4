/*
 * Compares MissableItem objects by their Value alone, using an optional non-generic comparer and
 * otherwise object.Equals. Hashes follow the same rule, so items that compare equal also hash
 * alike.
 */
using System.Collections;
using System.Collections.Generic;
using Morph.Controls;

internal sealed class MissableItemComparer : IEqualityComparer<MissableItem>
{
    private readonly IEqualityComparer valueComparer;

    public MissableItemComparer()
    {
    }

    public MissableItemComparer(IEqualityComparer valueComparer)
    {
        this.valueComparer = valueComparer;
    }

    public bool Equals(MissableItem x, MissableItem y)
    {
        // A null item never equals anything, not even another null item.
        if (x == null || y == null)
        {
            return false;
        }

        if (valueComparer != null)
        {
            return valueComparer.Equals(x.Value, y.Value);
        }

        return object.Equals(x.Value, y.Value);
    }

    public int GetHashCode(MissableItem obj)
    {
        // A null item and an item whose Value is null both hash to 0.
        if (obj == null)
        {
            return 0;
        }

        object value = obj.Value;
        if (value == null)
        {
            return 0;
        }

        return valueComparer != null ? valueComparer.GetHashCode(value) : value.GetHashCode();
    }
}
