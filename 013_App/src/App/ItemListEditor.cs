/*
 * Binds the list-editing hooks of ListEditorBase to the Items collection of the model returned by
 * GetModel(), creating ListItem entries and supplying localized captions.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Morph.CSContracts.Localization;

namespace App
{
    internal sealed class ItemListEditor : ListEditorBase
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public ItemListEditor()
        {
        }

        protected override IEnumerable<IListItem> GetItems()
        {
            return GetModel().Items;
        }

        protected override IListItem CreateItem()
        {
            return new ListItem();
        }

        /// <summary>
        /// The cast assumes Items is a Collection&lt;ListItem&gt; at runtime; any other collection
        /// type or item type throws InvalidCastException.
        /// </summary>
        protected override void AddItem(IListItem item)
        {
            ((Collection<ListItem>) GetModel().Items).Add((ListItem) item);
        }

        protected override void RemoveItem(IListItem item)
        {
            ((Collection<ListItem>) GetModel().Items).Remove((ListItem) item);
        }

        /// <summary>
        /// Replaces the model's list with a new ItemList instead of editing it in place; every
        /// element must be a ListItem.
        /// </summary>
        protected override void SetItems(IEnumerable<IListItem> items)
        {
            GetModel().Items = new ItemList<ListItem>(items.Cast<ListItem>());
        }

        protected override string AddCaption =>
            Localizer.Localize("SerialInformation/DialogTitle.Text");

        protected override string RemoveCaption => Localizer.Localize("SerialInformation/Title.Text");

        protected override string EditCaption => Localizer.Localize("SerialInformationView/NestedSerialItem.Text");
    }
}
