using System;

namespace Editors
{
    /// <summary>
    /// The event data of the editors' item events (an item double-clicked, added, removed, saved or drawn on):
    /// the item the event is about, read back through <see cref="GetItem"/>.
    /// </summary>
    internal class ItemEventArgs : EventArgs
    {
        private readonly object item;

        public ItemEventArgs(object item)
        {
            this.item = item;
        }

        public object GetItem()
        {
            return item;
        }
    }

    internal delegate void ItemEventHandler(object sender, ItemEventArgs e);
}
