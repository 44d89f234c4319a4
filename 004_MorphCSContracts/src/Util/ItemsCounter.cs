/*
 * Counts calls to Increment and keeps the item from the first one; TryGetCount returns false, with
 * both outputs zero, while nothing has been counted.
 */
namespace Morph.CSContracts.Util;

public class ItemsCounter
{
    private int firstItem;
    private int count;

    public void Increment(int item)
    {
        if (count == 0)
        {
            firstItem = item;
        }

        ++count;
    }

    public bool TryGetCount(out int count, out int firstItem)
    {
        count = 0;
        firstItem = 0;

        if (this.count == 0)
        {
            return false;
        }

        count = this.count;
        firstItem = this.firstItem;

        return true;
    }
}
