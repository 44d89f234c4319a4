using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Controls
{
    // A combobox that lets you display an item in the list even if it's been removed from the backing data source.
    internal class MissableComboBox : GroupedComboBox
    {
        public MissableComboBox()
        {
            // Label and icon come from looked-up resources, so every instance starts with the same
            // caption and icon before any items are loaded.
            SetLabelText(ResourceStrings.Lookup(1419654605));
            SetIconSource(ResourceStrings.Lookup(1419654622));
            // Selection by value reads MissableListItem.Value, so the real value is matched rather
            // than the displayed FullText with its "not found" suffix.
            SelectedValuePath = "Value";
        }

        /// <summary>
        /// Rebuilds the list from scratch. If selectedValue is not among values, it is still
        /// listed, marked as not found, so an existing choice stays visible instead of being
        /// silently dropped.
        /// </summary>
        public virtual void Initialize(IEnumerable<string> values, string selectedValue = null)
        {
            Clear();
            List<MissableListItem<string>> items = GetItemList(values, selectedValue);
            foreach (MissableListItem<string> item in items)
            {
                Items.Add(item);
            }

            // Goes through the SelectedValue property below, which passes the raw string to the
            // base selection by the "Value" path.
            SelectedValue = selectedValue;
        }

        /// <summary>
        /// Reference-type overload. Without a comparer, matching falls back to default equality
        /// both when building the list and when selecting.
        /// </summary>
        public void Initialize<T>(IEnumerable<T> values, T selectedValue = null, IEqualityComparer<T> comparer = null) 
            where T : class
        {
            Clear();
            List<MissableListItem<T>> items = GetItemList(values, selectedValue, comparer);
            foreach (MissableListItem<T> item in items)
            {
                Items.Add(item);
            }

            // Must run after the items are added, because selection searches Items for a matching
            // MissableListItem.
            SetSelectedValue(selectedValue, comparer);
        }

        // Clear the current contents.
        public void Clear()
        {
            // Selection is cleared before the items so no stale SelectedItem points at an item
            // that is no longer in the list.
            SelectedItem = null;
            Items.Clear();
            Text = null;
        }

        // Get the items to display in a list.
        // Need an item corresponding to "mustExistValue" if it's not null, to show that it will be no longer valid.
        protected List<MissableListItem<string>> GetItemList(IEnumerable<string> values, string mustExistValue = null)
        {
            List<MissableListItem< string>> items = new List<MissableListItem<string>>();

            // Add all values (that apply to this combobox) to the item list.
            if (values != null)
            {
                foreach (string value in values)
                {
                    items.Add(new MissableListItem<string>(value));
                }
            }

            // If mustExistValue is specified, it must exist in the list.
            if (!String.IsNullOrEmpty(mustExistValue))
            {
                // The missing-value entry is added only when the string is non-empty and not
                // already present, so an existing value is never listed twice.
                if (!ContractsUtil.StringValueExists(mustExistValue, values, false))
                {
                    items.Add(new MissableListItem<string>(mustExistValue, StringsEnUs.NotFound, _warningImage));
                }
            }

            // Sorting by FullText places the "not found" entry in alphabetical order among the
            // others rather than always last.
            return items.OrderBy(e => e.FullText).ToList();
        }

        private List<MissableListItem<T>> GetItemList<T>(IEnumerable<T> values, T mustExistValue = null,
            IEqualityComparer<T> comparer = null)
            where T : class
        {
            List<MissableListItem<T>> items = new List<MissableListItem<T>>();

            // Add all values (that apply to this combobox) to the item list.
            if (values != null)
            {
                foreach (T value in values)
                {
                    items.Add(new MissableListItem<T>(value));
                }
            }

            // If mustExistValue is specified, it must exist in the list.
            if (!(mustExistValue == null))
            {
                // When values is null, any non-null mustExistValue counts as missing and is added.
                if (values == null || !values.Contains(mustExistValue, comparer))
                {
                    items.Add(new MissableListItem<T>(mustExistValue, StringsEnUs.NotFound, _warningImage));
                }
            }

            return items.OrderBy(e => e.FullText).ToList();
        }

        public string SelectedValue
        {
            get
            {
                // Returns an empty string, never null, when nothing is selected. The cast assumes
                // the items were built by the string overload of Initialize.
                return SelectedItem != null ? ((MissableListItem<string>) SelectedItem).Value : String.Empty;
            }

            set
            {
                base.SelectedValue = value;
            }
        }

        public T GetSelectedValue<T>() where T: class
        {
            // Returns null when nothing is selected. T must match the type used in Initialize, or
            // the cast throws.
            return SelectedItem != null ? ((MissableListItem<T>)SelectedItem).Value : null;
        }

        public void SetSelectedValue<T>(T value, IEqualityComparer<T> comparer = null) where T: class
        {
            if (comparer != null)
            {
                // SingleOrDefault throws if the comparer matches more than one item; with no match
                // the selection becomes null.
                SelectedItem = Items.OfType<MissableListItem<T>>().SingleOrDefault(e => comparer.Equals(e.Value, value));
            }
            else
            {
                // With no comparer this is default equality, matching how the list was built.
                SelectedItem = Items.OfType<MissableListItem<T>>().SingleOrDefault(e => EqualityComparer<T>.Default.Equals(e.Value, value));
            }
        }

        // ***************************************************************************************

        private ImageSource _warningImage = ImageLoader.LoadJpg("missable-combobox/warning.16.jpg");
    }
}
