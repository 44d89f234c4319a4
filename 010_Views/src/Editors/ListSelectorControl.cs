using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// A list of names of which the user picks several (the condition group dialog: the conditions to
    /// group). Items are given unselected, a selection is set and read as item indices in list order.
    /// </summary>
    internal sealed class ListSelectorControl : ListBox
    {
        public ListSelectorControl()
        {
            SelectionMode = SelectionMode.Multiple;
        }

        /// <summary>Shows the names as the items of the list, none of them selected.</summary>
        public void SetUnselectedItems(IEnumerable<string> names)
        {
            // One ListBoxItem per name, so that two conditions of the same name stay two items.
            Items.Clear();
            foreach (string name in names)
            {
                Items.Add(new ListBoxItem { Content = name });
            }
        }

        /// <summary>Selects the items at the indices (and only those).</summary>
        public void SetSelectedIndeces(List<int> indices)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                ((ListBoxItem)Items[i]).IsSelected = indices.Contains(i);
            }
        }

        /// <summary>The indices of the selected items, in list order.</summary>
        public List<int> GetSelected()
        {
            return Enumerable.Range(0, Items.Count).Where(i => ((ListBoxItem)Items[i]).IsSelected).ToList();
        }

        public void FocusList()
        {
            Focus();
        }
    }
}
