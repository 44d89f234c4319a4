/*
 * A list editor that connects the base editor's generic get, create, add, remove and replace
 * operations to the Filters collection of the object returned by GetTarget. It creates FieldFilter
 * items and casts incoming items back to FieldFilter. Captions come from localized resource IDs.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Localization;

namespace App
{
    internal sealed class ItemCollectionEditor : ListEditorBase
    {
        protected override IEnumerable<IListItem> GetItems()
        {
            return GetTarget().Filters;
        }

        protected override IListItem CreateItem()
        {
            return new FieldFilter();
        }

        protected override void AddItem(IListItem item)
        {
            // The cast throws InvalidCastException for any item that is not a FieldFilter.
            GetTarget().Filters.Add((FieldFilter)item);
        }

        protected override void RemoveItem(IListItem item)
        {
            GetTarget().Filters.Remove((FieldFilter)item);
        }

        protected override void SetItems(IEnumerable<IListItem> items)
        {
            // Replaces the whole collection with a new ItemList, so anyone holding the old Filters
            // instance no longer sees later changes.
            GetTarget().Filters = new ItemList<FieldFilter>(items.Cast<FieldFilter>());
        }

        protected override string GetAddText()
        {
            return Localizer.Localize(ResourceText.Get(1453159543));
        }

        protected override string GetRemoveText()
        {
            return Localizer.Localize(ResourceText.Get(1453159434));
        }

        protected override string GetHeaderText()
        {
            return Localizer.Localize(ResourceText.Get(1453159460));
        }
    }
}
