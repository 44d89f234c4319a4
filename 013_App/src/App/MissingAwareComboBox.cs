/*
 * Combo box that wraps strings or arbitrary objects in MissableItem values and keeps a two-way
 * bindable string SelectedValue in step with the selection. SetStringItems and SetObjectItems
 * build the item list and the initial selection, then pass them with a comparer to the base
 * Initialize. Selecting an item or losing focus pushes the selected string into SelectedValue, and
 * setting SelectedValue from a binding selects that value.
 */
namespace App
{
    #region

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.Controls;

    #endregion

    internal sealed class MissingAwareComboBox : MultiColumnComboBox<MissableItem>
    {
        #region Fields

        private bool allowEmptyItem;

        /// <summary>
        /// Text shown for the empty item in place of the empty string.
        /// </summary>
        private string emptyDisplayValue = string.Empty;

        #endregion

        #region Constructors and Destructors

        public MissingAwareComboBox()
        {
            // A single headerless column shows each item's display value.
            this.ShowColumnHeaders = false;
            this.DisplayValuePropertyName = ResourceStrings.Get(1453150585);
            this.IsMissingPropertyName = ResourceStrings.Get(1453150472);
            this.SetColumns(new List<ColumnSpec> { new ColumnSpec(string.Empty, ResourceStrings.Get(1453150585)) });
        }

        #endregion

        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(
            ResourceStrings.Get(1453150488),
            typeof(string),
            typeof(MissingAwareComboBox),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnSelectedValueChanged)));

        #region Public Methods and Operators

        public bool IsEmptyItemAllowed()
        {
            return this.allowEmptyItem;
        }

        public void SetEmptyItemAllowed(bool value)
        {
            this.allowEmptyItem = value;
        }

        public string GetEmptyDisplayValue()
        {
            return this.emptyDisplayValue;
        }

        public void SetEmptyDisplayValue(string value)
        {
            this.emptyDisplayValue = value;
        }

        public void SetStringItems(IEnumerable<string> items, string selectedValue, bool ignoreCase)
        {
            var missableItems = new List<MissableItem>();
            if (items != null)
            {
                foreach (string item in items)
                {
                    // Null and empty strings are dropped unless empty items are allowed; when
                    // kept, they show the empty display value.
                    if (this.IsEmptyItemAllowed() || !string.IsNullOrEmpty(item))
                    {
                        var missableItem = new MissableItem(item, false);
                        if (string.IsNullOrEmpty(item))
                        {
                            missableItem.DisplayValue = this.GetEmptyDisplayValue();
                        }

                        missableItems.Add(missableItem);
                    }
                }
            }

            // ignoreCase switches item matching to an invariant-culture, case-insensitive
            // comparison.
            var comparer = ignoreCase ? new MissableItemComparer(StringComparer.InvariantCultureIgnoreCase) : new MissableItemComparer();
            // With empty items allowed, any non-null value is selected, including the empty
            // string; otherwise only a non-empty one is. Example: with empty items not allowed,
            // both "" and null leave nothing selected.
            if ((this.IsEmptyItemAllowed() && selectedValue != null) || !string.IsNullOrEmpty(selectedValue))
            {
                this.Initialize(missableItems, new MissableItem(selectedValue, false), comparer, 0);
                return;
            }

            this.Initialize(missableItems, null, comparer, 0);
        }

        public void SetObjectItems(IEnumerable items, object selectedItem, IEqualityComparer comparer)
        {
            var missableItems = new List<MissableItem>();
            if (items != null)
            {
                foreach (object item in items)
                {
                    // Null objects are skipped, and the selection is not checked against the list
                    // here.
                    if (item != null)
                    {
                        missableItems.Add(new MissableItem(item, false));
                    }
                }
            }

            if (selectedItem != null)
            {
                this.Initialize(missableItems, new MissableItem(selectedItem, false), new MissableItemComparer(comparer), 0);
                return;
            }

            this.Initialize(missableItems, null, new MissableItemComparer(comparer), 0);
        }

        public object GetSelectedObject()
        {
            // Null when nothing is selected.
            return this.SelectedItem?.Value;
        }

        public void SetSelectedObject(object value)
        {
            // A null value clears the selection.
            this.SelectedItem = value == null ? null : new MissableItem(value, false);
        }

        public MissableItem GetSelectedMissableItem()
        {
            return this.SelectedItem;
        }

        public void ClearSelection()
        {
            this.Clear(false);
        }

        public bool ContainsItem(string value)
        {
            // Compares item values with object.Equals, so only a string item equal to value
            // matches.
            return this.Items.Cast<MissableItem>().Any(item => Equals(item.Value, value));
        }

        public string SelectedValue
        {
            get
            {
                // Null is reported as the empty string.
                return this.GetValue(SelectedValueProperty) as string ?? string.Empty;
            }

            set
            {
                this.SetValue(SelectedValueProperty, value);
            }
        }

        public void ApplySelectedValue(string value)
        {
            this.SetSelectedObject(value);
        }

        public string GetSelectedValueAsString()
        {
            return this.GetSelectedObject() as string;
        }

        #endregion

        #region Methods

        private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MissingAwareComboBox)d).ApplySelectedValue(e.NewValue as string);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // A non-string selection yields null here, which the getter reports as empty.
            this.SelectedValue = this.GetSelectedValueAsString();
            base.OnSelectionChanged(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Pushes the value again on focus loss, so the binding sees the current selection.
            this.SelectedValue = this.GetSelectedValueAsString();
            base.OnLostFocus(e);
        }

        #endregion
    }
}
