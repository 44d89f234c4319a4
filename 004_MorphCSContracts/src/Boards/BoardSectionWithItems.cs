/*
 * Abstract board section keeping a list of items and checking each item's runtime type against a
 * set that each subclass supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Boards;

public abstract class BoardSectionWithItems : BoardSection
{
    private List<BoardSectionItem> items = new();



    public const int ItemsInRow = 3;

    protected BoardSectionWithItems()
    {
    }

    public List<BoardSectionItem> Items
    {
        get => items;
        set => items = value;
    }

    public abstract HashSet<Type> AllowedItemTypes { get; }

    public bool ValidateItemTypes()
    {
        var items = Items;
        if (items == null)
        {
            return true;
        }

        // Exact type match, so a subclass of an allowed type fails; an empty or null list passes.
        return items.All(item => AllowedItemTypes.Contains(item.GetType()));
    }
}
