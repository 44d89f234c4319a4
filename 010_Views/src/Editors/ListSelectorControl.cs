using System.Collections.Generic;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// A list of text items of which any number may be selected (MultiSelectEditor's list).
    /// </summary>
    internal sealed class ListSelectorControl : ListBox
    {
        public ListSelectorControl()
        {
            SelectionMode = SelectionMode.Multiple;
        }

        /// <summary>
        /// Whether the user may reorder the items (the one caller turns it off; the list offers no
        /// reordering of its own).
        /// </summary>
        public bool AllowReorder { get; private set; } = true;

        public void SetAllowReorder(bool value)
        {
            AllowReorder = value;
        }

        public void SetSelectionChangedHandler(SelectionChangedEventHandler handler)
        {
            SelectionChanged += handler;
        }

        public void SetItems(IEnumerable<string> items)
        {
            Items.Clear();
            foreach (var item in items)
            {
                Items.Add(item);
            }
        }

        public void ClearItems()
        {
            Items.Clear();
        }

        /// <summary>
        /// The indexes of the selected items, in list order.
        /// </summary>
        public List<int> GetSelectedIndices()
        {
            var indices = new List<int>();
            for (int i = 0; i < Items.Count; i++)
            {
                if (SelectedItems.Contains(Items[i]))
                {
                    indices.Add(i);
                }
            }
            return indices;
        }

        /// <summary>
        /// Selects exactly the items at the given indexes; indexes outside the list are skipped.
        /// </summary>
        public void SetSelectedIndices(List<int> indices)
        {
            UnselectAll();
            if (indices == null) return;
            foreach (int i in indices)
            {
                if (i >= 0 && i < Items.Count)
                {
                    SelectedItems.Add(Items[i]);
                }
            }
        }
    }
}
