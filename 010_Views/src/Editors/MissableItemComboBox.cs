/*
 * A single-column combo box, without headers, that holds MissableItem entries and shows each one's
 * DisplayValue, with IsMissing marking an item whose value is missing. SetItems builds the list
 * either from strings, where empty strings can be kept under a substitute display text, or from
 * arbitrary objects. It then passes that list to Initialize with an optional missing-value item
 * and a comparer. The SelectedValue dependency property keeps the selected value as text in both
 * directions: bound changes come in through OnSelectedValueChanged, and selection changes or loss
 * of focus write the current value back out.
 */
namespace Editors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections;
    using System.Windows.Controls;
    using System.Windows;
    using Morph.Controls;

    internal class MissableItemComboBox : MultiColumnComboBox<MissableItem>
    {
        /// <summary>
        /// When true, SetItems keeps null or empty strings as items and accepts an empty
        /// missingValue; while false, both are dropped.
        /// </summary>
        private bool _allowMissing = false;
        /// <summary>
        /// Display text for items whose value is null or empty; it only appears when _allowMissing
        /// lets such values through.
        /// </summary>
        private string _emptyDisplayValue = string.Empty;

        public MissableItemComboBox()
            : base()
        {
            this.ShowColumnHeaders = false;
            this.DisplayValuePropertyName = "DisplayValue";
            this.IsMissingPropertyName = "IsMissing";
            // The only column reads DisplayValue, so an empty item can show substitute text while
            // its Value stays empty.
            this.SetColumns(new List<ColumnDefinition2> { new ColumnDefinition2(String.Empty, "DisplayValue") });
        }

        /// <summary>
        /// This property binds two-way by default, so a binding both sets the selection and
        /// receives the changes pushed back by OnSelectionChanged and OnLostFocus.
        /// </summary>
        public static readonly DependencyProperty SelectedValueProperty =
            DependencyProperty.Register("SelectedValue", typeof(string), typeof(MissableItemComboBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnSelectedValueChanged)));

        public bool GetAllowMissing()
        {
            return _allowMissing;
        }

        public void SetAllowMissing(bool displayEmptyStrings)
        {
            _allowMissing = displayEmptyStrings;
        }

        public string GetEmptyDisplayValue()
        {
            return _emptyDisplayValue;
        }

        public void SetEmptyDisplayValue(string emptyStringItemText)
        {
            _emptyDisplayValue = emptyStringItemText;
        }

        public void SetItems(IEnumerable<string> values, string missingValue, bool isCaseInsensitive)
        {
            // Create new collection out of these values and set the data source.
            List<MissableItem> list = new List<MissableItem>();
            if (values != null)
            {
                foreach (string value in values)
                {
                    // Example: values {"a", "", null} give just "a" while missing is disallowed;
                    // once allowed they give three items, and the last two show the empty display
                    // value.
                    if (GetAllowMissing() || !String.IsNullOrEmpty(value))
                    {
                        MissableItem item = new MissableItem(value, false);

                        // Wherever there is an empty string, put a temporarily readable "<None>" to indicate to user that they may select this empty string, if present.
                        // This displayed string is kept out of the value.
                        if (String.IsNullOrEmpty(value))
                        {
                            item.DisplayValue = GetEmptyDisplayValue();
                        }

                        list.Add(item);
                    }
                }
            }

            // Case-insensitive matching uses the invariant culture; otherwise ItemComparer is
            // built without an explicit comparer.
            ItemComparer comparer = isCaseInsensitive ? new ItemComparer(StringComparer.InvariantCultureIgnoreCase) : new ItemComparer();

            // If missing values are allowed, an empty missingValue still becomes an item;
            // otherwise only a non-empty one does, and a null missingValue never does.
            if ((GetAllowMissing() && missingValue != null) || !string.IsNullOrEmpty(missingValue))
            {
                Initialize(list, new MissableItem(missingValue, false), comparer, 0);
            }
            else
            {
                Initialize(list, null, comparer, 0);
            }
        }

        public void SetItems(IEnumerable values, object missingValue, IEqualityComparer comparer)
        {
            // Create new collection out of these values and set the data source.
            List<MissableItem> list = new List<MissableItem>();
            if (values != null)
            {
                foreach (object value in values)
                {
                    // Null values are always skipped here, whatever GetAllowMissing returns,
                    // because this overload never checks that setting.
                    if (value != null)
                    {
                        list.Add(new MissableItem(value, false));
                    }
                }
            }

            if (missingValue != null)
            {
                Initialize(list, new MissableItem(missingValue, false), new ItemComparer(comparer), 0);
            }
            else
            {
                Initialize(list, null, new ItemComparer(comparer), 0);
            }
        }

        public object GetSelectedItemValue()
        {
            return SelectedItem?.Value;
        }

        public void SetSelectedItemValue(object value)
        {
            // A new item is built around the value rather than found among Items.
            SelectedItem = value == null ? null : new MissableItem(value, false);
        }

        public void ClearSelection()
        {
            Clear(false);
        }

        public bool ContainsValue(string str)
        {
            string _str = str;
            // Items are compared by the ToString text of their values using ordinal equality, not
            // the comparer given to SetItems.
            return this.Items.Any(s => s.Value != null && s.Value.ToString() == _str);
        }

        /// <summary>
        /// Called whenever the SelectedValue property changes. This function ensures the bindings get propogated to the control itself.
        /// </summary>
        private static void OnSelectedValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((MissableItemComboBox)dependencyObject).SyncSelectedValue(e.NewValue as string);
        }

        public string SelectedValue
        {
            get
            {
                // A property that is unset or null reads as an empty string.
                return GetValue(SelectedValueProperty) as string ?? string.Empty;
            }
            set
            {
                SetValue(SelectedValueProperty, value);
            }
        }

        //Called when this property has been changed.
        public void SyncSelectedValue(string s)
        {
            SetSelectedItemValue(s);
        }

        public string GetSelectedValueText()
        {
            // A value that is not a string gives null here, so SelectedValue reads as empty for
            // object items.
            return GetSelectedItemValue() as string;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Writing SelectedValue lets a two-way binding see the new choice; if the text
            // changed, the property callback also calls SyncSelectedValue again.
            this.SelectedValue = GetSelectedValueText();
            base.OnSelectionChanged(e);
        }
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // This write repeats on focus loss, so the bound value matches the selection the
            // control holds when the user leaves it.
            this.SelectedValue = GetSelectedValueText();
            base.OnLostFocus(e);
        }
    }
}
