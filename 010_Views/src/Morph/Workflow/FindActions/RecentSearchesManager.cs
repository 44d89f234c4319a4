using Morph.CSContracts.FindActions;
using Morph.CSContracts.Util;

namespace Morph.Workflow.FindActions;

internal class RecentSearchesManager
{
    private const int MaxCount = 5;

    private static RecentSearchesManager _instance;

    public ActionSearchCollection Items { get; private set; } = new ActionSearchCollection();

    public RecentSearchesManager()
    {
        ReadItems();
    }

    public void Add(ActionSearch item)
    {
        // If there's an equal item, then:
        // 1. If it's first in the list, do nothing.
        // 2. If it's not in the list or not first, perform the actions below.
        var equalItem = Items.FindEqual(item);
        if (equalItem != null)
        {
            var index = Items.IndexOf(equalItem);
            switch (index) {
                case 0:
                    return;
                case > 0:
                    Items.RemoveAt(index);
                    break;
            }
        }

        // Newest search goes first; an equal item found at index above 0 was removed above, so the
        // list holds no duplicates.
        Items.Insert(0, item);

        // One insert adds at most one item, so removing the last once keeps the list at MaxCount
        // (5); a sixth search drops the oldest.
        if (Items.Count > MaxCount)
        {
            Items.RemoveAt(Items.Count - 1);
        }

        SaveItems();
    }

    public bool HasItems => !Items.IsListNullOrEmpty();

    private void ReadItems()
    {
        // Replaces the initializer's empty collection with the stored list, or a new empty one
        // when none is stored.
        Items = Global.Configuration.RecentActionSearches ?? new ActionSearchCollection();
    }

    private void SaveItems()
    {
        Global.Configuration.RecentActionSearches = Items;
        Global.SaveConfiguration();
    }

    // Singleton:
    public static RecentSearchesManager Instance
    {
        // Built on first access; the ??= check has no locking.
        get { return _instance ??= new RecentSearchesManager(); }
    }
}
