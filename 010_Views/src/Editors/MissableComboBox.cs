using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using Morph.Controls;

namespace Editors
{
    /// <summary>
    /// A combo box whose selection may be missing; blank entries are kept only when allowEmpty is
    /// set, and are shown with the empty-display text.
    /// </summary>
    internal class MissableComboBox : ItemSelectorBase<MissableItem>
    {
        private bool allowEmpty = false;
        ///
        /// <summary>
        /// NOTE: Adding a blank item to the existing (bindable) collection will cause serious issues, so we have to manage
        /// state internally.
        /// </summary>
        ///
        private string emptyDisplay = string.Empty;

        public MissableComboBox()
        {
            bqb(false);
            bow(StringTable.bgw(1647217402));
            boy(StringTable.bgw(1647246730));
            bpa(new List<ChoiceItem>
            {
                new ChoiceItem(string.Empty, StringTable.bgw(1647217402))
            });
        }
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(StringTable.bgw(1647217419), typeof(string), typeof(MissableComboBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MissableComboBox.OnSelectedValueChanged));
        ///
        /// <summary>
        /// Indicate whether or not this dropdown list has a blank item.
        /// </summary>
        ///
        public bool GetAllowEmpty()
        {
            return this.allowEmpty;
        }

        public void SetAllowEmpty(bool value)
        {
            this.allowEmpty = value;
        }

        ///
        /// <summary>
        /// When user-selectable blank is enabled, this is how
        /// the blank value appears in the UI.
        /// </summary>
        ///
        public string GetEmptyDisplay()
        {
            return this.emptyDisplay;
        }

        public void SetEmptyDisplay(string value)
        {
            this.emptyDisplay = value;
        }

        ///
        /// <summary>
        /// NOTE: This method will ignore extra blanks following the first blank -- so make sure the collection
        /// is distilled before passing it in.
        /// </summary>
        ///
        public void SetItems(IEnumerable<string> collection, string selectedValue, bool ignoreCase)
        {
            var ilist = new List<MissableItem>();
            if (collection != null)
            {
                foreach (var s in collection)
                {
                    // Null or empty strings are dropped unless blanks are allowed.
                    if (this.GetAllowEmpty() == true || !string.IsNullOrEmpty(s))
                    {
                        var item = new MissableItem(s, false);
                        if (string.IsNullOrEmpty(s))
                        {
                            item.DisplayValue = this.GetEmptyDisplay();
                        }

                        ilist.Add(item);
                    }
                }
            }

            var comparer = ignoreCase ? new ItemEqualityComparer(StringComparer.InvariantCultureIgnoreCase) : new ItemEqualityComparer();
            // When blanks are allowed, an empty selected value is still selected as the blank
            // item; only null means no selection.
            if ((this.GetAllowEmpty() == true && selectedValue != null) || !string.IsNullOrEmpty(selectedValue))
            {
                this.boz(ilist, new MissableItem(selectedValue, false), comparer, 0);
            }
            else
            {
                this.boz(ilist, null, comparer, 0);
            }
        }

        ///
        /// <summary>
        /// NOTE: This method will ignore extra blanks following the first blank -- so make sure the collection
        /// is distilled before passing it in.
        /// </summary>
        ///
        public void SetItems(IEnumerable collection, object selectedValue, IEqualityComparer comparer)
        {
            var ilist = new List<MissableItem>();
            if (collection != null)
            {
                foreach (var o in collection)
                {
                    // Null items are always skipped in this overload, whatever allowEmpty says.
                    if (o != null)
                    {
                        ilist.Add(new MissableItem(o, false));
                    }
                }
            }

            if (selectedValue != null)
            {
                this.boz(ilist, new MissableItem(selectedValue, false), new ItemEqualityComparer(comparer), 0);
            }
            else
            {
                this.boz(ilist, null, new ItemEqualityComparer(comparer), 0);
            }
        }

        public object GetSelectedItemValue()
        {
            if (this.bqf() == null)
            {
                return null;
            }

            return this.bqf().Value;
        }

        public void SetSelectedItemValue(object selectedValue)
        {
            if (selectedValue == null)
            {
                this.bqg(null);
            }
            else
            {
                this.bqg(new MissableItem(selectedValue, false));
            }
        }

        public void ClearSelection()
        {
            this.bpq(false);
        }

        ///
        /// <summary>
        /// Call this method to see whether there are any items in the list whose value
        /// is the given string.
        /// </summary>
        ///
        public bool ContainsValue(string name)
        {
            // Compares with ToString and an ordinal, case-sensitive equality, whatever comparer
            // the items were set with.
            return this.bor().Any(mi => mi.Value != null && mi.Value.ToString() == name);
        }

        /// <summary>
        /// Non-string values become null through the cast, which clears the selection.
        /// </summary>
        private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MissableComboBox)d).ApplySelectedValue(e.NewValue as string);
        }

        public string SelectedValue
        {
            // Never returns null, so bindings see an empty string when nothing is selected.
            get { return (string)this.GetValue(SelectedValueProperty) ?? string.Empty; }
            set { this.SetValue(SelectedValueProperty, value); }
        }

        ///
        /// <summary>
        /// This method sets this control's selection to the item that has the given value.
        /// </summary>
        ///
        public void ApplySelectedValue(string value)
        {
            this.SetSelectedItemValue(value);
        }

        ///
        /// <summary>
        /// This method returns the value of the selected item.
        /// NOTE: If there is some selected item that has a key == null, the returned value
        /// will be AS IF this control has no selection, even though it might!
        /// </summary>
        ///
        public string GetSelectedValueText()
        {
            return this.GetSelectedItemValue() as string;
        }

        /// <summary>
        /// Pushes the selection back into the two-way bound property before the base raises its
        /// event, so handlers see the new value.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectedValue = GetSelectedValueText();
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Syncs again on focus loss so the bound value matches whatever is showing even if no
        /// selection-change event fired.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            SelectedValue = GetSelectedValueText();
            base.OnLostFocus(e);
        }
    }
}
