/*
 * A combo box with filtering switched on, whose items pair a string key with display text. They
 * are sorted by display text, then by key, ignoring case, and can be led by an empty item.
 * LoadFromItems rebuilds the list from the current items through LoadItems. While LoadItems runs,
 * the isLoading flag blocks base selection handling, so only SelectedValue is kept in step.
 */
namespace Views
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;

    using Morph.Controls;

    internal class FilteredItemComboBox : MissableItemComboBox
    {
        #region fields

        /// <summary>
        /// True only inside LoadItems' try block; OnSelectionChanged reads it.
        /// </summary>
        private bool isLoading;

        #endregion

        /// <summary>
        /// Whether LoadItems puts an empty item first.
        /// </summary>
        public bool IncludeEmptyItem { get; set; }

        #region constructors

        public FilteredItemComboBox()
        {
            this.AllowFilter = true;
        }

        #endregion

        #region methods

        public void LoadFromItems(string selectedValue)
        {
            // Items whose Value is not a non-empty string are dropped, which also makes the string
            // cast below safe.
            List<KeyValuePair<string, string>> items = this.Items
                .Where(item => !string.IsNullOrEmpty(item.Value as string))
                .Select(item => new KeyValuePair<string, string>((string)item.Value, item.DisplayValue))
                .ToList();
            this.LoadItems(items, selectedValue);
        }

        public void LoadItems(IEnumerable<KeyValuePair<string, string>> items, string selectedValue)
        {
            // For example, display texts "b" and "A" come out as "A" then "b", and equal display
            // texts fall back to the key order.
            List<MissableItem> missableItems = items
                .Select(pair => new MissableItem(pair.Key, false) { DisplayValue = pair.Value })
                .OrderBy(item => item.DisplayValue, StringComparer.OrdinalIgnoreCase)
                .ThenBy(item => (string)item.Value, StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (this.IncludeEmptyItem)
            {
                // Inserted after sorting so the empty item stays first.
                missableItems.Insert(0, new MissableItem(string.Empty, false));
            }

            this.isLoading = true;
            try
            {
                // A null or empty selectedValue is passed as no selection at all.
                this.Initialize(
                    missableItems,
                    string.IsNullOrEmpty(selectedValue) ? null : new MissableItem(selectedValue, false),
                    new MissableItemComparer(StringComparer.OrdinalIgnoreCase),
                    0);
                this.SelectedValue = this.GetSelectedText();
            }
            finally
            {
                // Reset in finally so a throwing Initialize does not leave selection events
                // blocked.
                this.isLoading = false;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // During a load the base handler is skipped and only SelectedValue is updated from the
            // selected text.
            if (this.isLoading)
            {
                this.SelectedValue = this.GetSelectedText();
                return;
            }
            base.OnSelectionChanged(e);
        }

        #endregion
    }
}
