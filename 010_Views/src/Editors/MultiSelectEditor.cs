/*
 * A form control wrapping a ListSelectorControl that is built in CreateContent with reordering
 * turned off. Filter supplies the items as one semicolon-separated string, selected indices pass
 * straight through, and the list's selection changes are re-raised as SelectionChanged.
 * CreateContent must run before Filter or the index methods, since they use _listSelector.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Editors
{
    internal sealed class MultiSelectEditor : FormControlBase
    {
        private ListSelectorControl _listSelector;

        public event EventHandler SelectionChanged;

        public MultiSelectEditor()
        {
        }

        protected override UIElement CreateContent()
        {
            var listSelector = new ListSelectorControl { Focusable = false };
            listSelector.SetAllowReorder(false);
            listSelector.Margin = new Thickness(5d);
            _listSelector = listSelector;
            _listSelector.SetSelectionChangedHandler((sender, e) => OnSelectionChanged(EventArgs.Empty));
            return _listSelector;
        }

        public string Filter
        {
            set
            {
                // For example, "a;b;c" gives three items, and an empty part such as in "a;;b"
                // becomes an empty item. A null or empty value clears the list.
                if (!string.IsNullOrEmpty(value))
                {
                    _listSelector.SetItems(value.Split(';'));
                    return;
                }

                _listSelector.ClearItems();
            }
        }

        public List<int> GetSelectedIndices()
        {
            return _listSelector.GetSelectedIndices();
        }

        public void SetSelectedIndices(List<int> indices)
        {
            _listSelector.SetSelectedIndices(indices);
        }

        protected void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }
    }
}
