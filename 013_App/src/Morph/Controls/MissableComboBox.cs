/*
 * Shows a list of string or arbitrary values as MissableItem rows in a single headerless column
 * and keeps a string SelectedValue dependency property in step with the selection. Both Initialize
 * overloads wrap each input value in a MissableItem and hand the list to the base control with a
 * MissableItemComparer, so items are matched by their wrapped Value. SelectedItem hides the base
 * property and deals in raw values. A SelectedValue change selects the matching value, and a
 * selection change or focus loss writes the selected string back for two-way binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Morph.Controls
{
    // A ComboBox for choosing field names.
    // Items flagged as missing are marked as such.

    internal class MissableComboBox : MultiColumnComboBox<MissableItem>
    {
        public bool AllowEmptyValues { get; set; }

        public string EmptyDisplayValue { get; set; } = String.Empty;

        public MissableComboBox()
        {
            this.ShowColumnHeaders = false;
            this.DisplayValuePropertyName = "FullText";
            this.IsMissingPropertyName = "IsMissing";
            var columns = new List<Controls.ListViewControl.ListViewColumn> {new Controls.ListViewControl.ListViewColumn(String.Empty, "FullText")};
            this.SetColumns(columns);
        }

        public void Initialize(IEnumerable<string> values, string selectedValue = null)
        {
            List<MissableItem> vals = new List<MissableItem>();
            if (values != null)
            {
                foreach (var value in values)
                {
                    // Null and empty strings are both dropped unless AllowEmptyValues is set; when
                    // they are kept, their label is replaced by EmptyDisplayValue.
                    if (AllowEmptyValues || !String.IsNullOrEmpty(value))
                    {
                        MissableItem item = new MissableItem(value);

                        // if the value is empty, the empty display value will be shown. Otherwise, the value itself

                        if (String.IsNullOrEmpty(value))
                            item.DisplayValue = EmptyDisplayValue;

                        vals.Add(item);
                    }
                }
            }
            // An empty selectedValue is selected only when AllowEmptyValues is set, and a null one
            // never is. For example, with AllowEmptyValues false and selectedValue "", the base
            // control gets a null selection.
            if ((AllowEmptyValues && (selectedValue != null)) || !String.IsNullOrEmpty(selectedValue))
                base.Initialize(vals, new MissableItem(selectedValue), new MissableItemComparer(), 0);
            else
                base.Initialize(vals, null, new MissableItemComparer(), 0);
        }

        /// <summary>
        /// Only null entries are skipped here, with no empty-value handling. The optional comparer
        /// decides Value equality, and when it is null, Value.Equals is used.
        /// </summary>
        public void Initialize(System.Collections.IEnumerable values, object selectedValue = null, System.Collections.IEqualityComparer comparer = null)
        {
            List<MissableItem> vals = new List<MissableItem>();
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (value != null)
                    {
                        MissableItem item = new MissableItem(value);
                        vals.Add(item);
                    }
                }
            }
            if (selectedValue != null)
                base.Initialize(vals, new MissableItem(selectedValue), new MissableItemComparer(comparer), 0);
            else
                base.Initialize(vals, null, new MissableItemComparer(comparer), 0);
        }

        /// <summary>
        /// Hides the base SelectedItem so callers get and set the wrapped Value. The setter wraps
        /// the value in a new MissableItem rather than looking up the listed one.
        /// </summary>
        public new object SelectedItem
        {
            get
            {
                if (base.SelectedItem == null)
                    return null;
                else
                    return base.SelectedItem.Value;
            }
            set
            {
                if (value == null)
                    base.SelectedItem = null;
                else
                    base.SelectedItem = new MissableItem(value);
            }
        }

        public void Clear()
        {
            Clear(false);
        }

        // SelectedValue dependency property

        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(string), typeof(MissableComboBox),
                                                                                                    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedValueChangedCallback));

        private static void SelectedValueChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MissableComboBox control = (MissableComboBox)obj;
            string newValue = args.NewValue as string;
            control.SetSelectedValue(newValue);
        }

        public string SelectedValue
        {
            // A null or non-string property value reads as an empty string.
            get { return GetValue(SelectedValueProperty) as string ?? String.Empty; }

            set { SetValue(SelectedValueProperty, value); }
        }

        public void SetSelectedValue(string value)
        {
            this.SelectedItem = value;
        }

        /// <summary>
        /// Returns null when nothing is selected or when the selected Value is not a string.
        /// </summary>
        public string GetSelectedValue()
        {
            return this.SelectedItem as string;
        }

        // Events

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Writing the selection back here lets two-way bindings on SelectedValue see user
            // changes.
            this.SelectedValue = GetSelectedValue();
            base.OnSelectionChanged(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            this.SelectedValue = GetSelectedValue();
            base.OnLostFocus(e);
        }
    }

    /// <summary>
    /// Compares MissableItems by their Value alone, so a freshly wrapped value matches a listed
    /// item holding an equal Value.
    /// </summary>
    class MissableItemComparer : IEqualityComparer<MissableItem>
    {
        IEqualityComparer _valueComparer;

        public MissableItemComparer() { }

        public MissableItemComparer(IEqualityComparer valueComparer)
        {
            _valueComparer = valueComparer;
        }

        public bool Equals(MissableItem x, MissableItem y)
        {
            // A null on either side is unequal, even when both sides are null.
            if (x == null || y == null)
                return false;

            if (_valueComparer == null)
                return x.Value.Equals(y.Value);
            else
                return _valueComparer.Equals(x.Value, y.Value);
        }

        /// <summary>
        /// Hashes the item's value, through the value comparer when given, so equal values hash
        /// alike; a null value hashes to 0.
        /// </summary>
        public int GetHashCode(MissableItem obj)
        {
            if (obj.Value == null)
                return 0;
            return _valueComparer == null ? obj.Value.GetHashCode() : _valueComparer.GetHashCode(obj.Value);
        }
    }
}
