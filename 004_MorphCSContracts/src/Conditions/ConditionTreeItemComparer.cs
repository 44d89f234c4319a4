/*
 * Equality comparer that delegates to each item's Equals(ConditionTreeItem) and hashes with the
 * item's own GetHashCode.
 */
namespace Morph.CSContracts.Conditions;

public class ConditionTreeItemComparer : IEqualityComparer<ConditionTreeItem>
{
    public ConditionTreeItemComparer()
    {
    }

    public bool Equals(ConditionTreeItem x, ConditionTreeItem y)
    {
        return x.Equals(y);
    }

    public int GetHashCode(ConditionTreeItem obj)
    {
        return obj.GetHashCode();
    }
}
