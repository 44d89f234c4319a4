using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using App.Controls;

namespace Views
{
    /// <summary>
    /// The limited list of NameSelector (its LimitedMode): no full list of names to check, only the
    /// chosen names, each of which counts as selected; the user removes entries with the remove
    /// button. The list itself is the app's ItemSelectorPanel, which holds the same list under its
    /// own member names.
    /// </summary>
    internal sealed class LimitedSelectionControl : UserControl
    {
        private readonly ItemSelectorPanel panel = new ItemSelectorPanel();

        public LimitedSelectionControl()
        {
            Content = panel;
        }

        /// <summary>
        /// Raised when the user removes entries from the list.
        /// </summary>
        public event EventHandler PropertyChanged
        {
            add => panel.ItemsChanged += value;
            remove => panel.ItemsChanged -= value;
        }

        public Brush Border
        {
            get => panel.HighlightBrush;
            set => panel.HighlightBrush = value;
        }

        public void LoadItems(IEnumerable<string> names, bool sort) => panel.SetStringItems(names, sort);

        public void LoadItems(IEnumerable<Tuple<string, object>> items, bool sort) => panel.SetStringItems(items, sort);

        /// <summary>
        /// Empties the list.
        /// </summary>
        public void ResetItems() => panel.SetStringItems(Array.Empty<string>(), false);

        public bool HasItems() => panel.HasItems();

        /// <summary>
        /// Every listed name, hidden by the filter or not: in this mode all of them are selected.
        /// </summary>
        public List<string> GetItems() => panel.GetItemNames();

        public List<object> GetSelectedTags() => panel.GetItemObjects();

        public List<int> GetSelectedOrdinals() => panel.GetItemIndexes();

        /// <summary>
        /// The entries highlighted in the list (those the remove button and Copy selected act on).
        /// </summary>
        public bool HasSelectedItems() => panel.HasSelection();

        public List<string> GetSelectedItems() => panel.GetSelectedNames();

        public void SelectAll() => panel.SelectAllItems();

        public void DeselectAll() => panel.ClearSelection();

        public void InvertSelection() => panel.ResetItems();

        public void ApplyFilter(string filter, bool sort) => panel.FilterItems(filter, sort);

        public void SetSort(bool sort) => panel.SortItems(sort);

        /// <summary>
        /// False, after a message naming the field, when the list is empty.
        /// </summary>
        public bool EnsureSelectionMade(string fieldName, Action beforeMessageCallback) => panel.TryRequireItems(fieldName, beforeMessageCallback);

        public void FocusInput() => panel.FocusList();

        public string GetRemoveButtonText() => panel.GetText();

        public void SetRemoveButtonText(string text) => panel.SetText(text);

        /// <summary>
        /// The text an empty name is shown with; set it before the items are loaded.
        /// </summary>
        public void SetMissingText(string text) => panel.SetDefaultText(text);
    }
}
