using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace App.Controls
{
    /// <summary>
    /// Represents a modal popup in which an item can be picked from a filterable list.
    /// </summary>
    internal sealed partial class ItemPickerDialog : BaseWindow
    {
        #region Fields
        /// <summary>
        /// Holds the caller's collection itself; a null value still shows an empty list, but typing
        /// any search text then throws once Filter enumerates it.
        /// </summary>
        private IEnumerable _itemsSource;
        private object _preselectedItem;
        /// <summary>
        /// Defaults to 0, so with no preselected item the first entry is selected; only -1
        /// suppresses index-based preselection.
        /// </summary>
        private int _preselectedIndex;
        private string _filterProperty = string.Empty;
        #endregion

        #region Constructors
        public ItemPickerDialog()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the collection of items which are listed and filtered.
        /// </summary>
        public IEnumerable GetItemsSource()
        {
            return _itemsSource;
        }

        /// <summary>
        /// Sets the collection of items which are listed and filtered.
        /// </summary>
        public void SetItemsSource(IEnumerable value)
        {
            _itemsSource = value;
        }

        /// <summary>
        /// Gets the item selected in the list.
        /// </summary>
        public object GetPreselectedItem()
        {
            return _preselectedItem;
        }

        /// <summary>
        /// Sets the item selected in the list.
        /// </summary>
        public void SetPreselectedItem(object value)
        {
            _preselectedItem = value;
        }

        /// <summary>
        /// Gets the index of the item selected in the list.
        /// </summary>
        public int GetPreselectedIndex()
        {
            return _preselectedIndex;
        }

        /// <summary>
        /// Sets the index of the item selected in the list.
        /// </summary>
        public void SetPreselectedIndex(int value)
        {
            _preselectedIndex = value;
        }

        /// <summary>
        /// Gets the property from the given object to which to apply the filtering. 
        /// Filtering is applied directly on the value the items in the collection if 
        /// no property is specified.
        /// </summary>
        public string GetFilterProperty()
        {
            return _filterProperty;
        }

        /// <summary>
        /// Sets the property from the given object to which to apply the filtering.
        /// </summary>
        public void SetFilterProperty(string value)
        {
            _filterProperty = value;
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Turns off SizeToContent so the 400x450 size from the markup holds and the grip can
        /// resize the window.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /// <summary>
        /// Focus goes to the selected entry each time the window is activated, so keyboard
        /// navigation starts from the selection, not from the search box.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            WpfUtil.FocusListBoxItem(ItemList, ItemList.SelectedItem);
        }

        /// <summary>
        /// Nothing is listed before Loaded; this first Filter call binds the source and applies the
        /// preselection.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Filter();
        }

        /// <summary>
        /// A double-click on an entry confirms it just as OK does.
        /// </summary>
        private void AutocompleteTextBox_AutoCompleteSuggestionsChanged(object sender, ObjectEventArgs e)
        {
            Select();
        }

        private void Control_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableControls();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Select();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Filters source items.
        /// </summary>
        private void Filter()
        {
            // Runs on every keystroke, so the user's pick, else the preselection, is applied again
            // to each new filtered list; an item that the filter removes ends up not selected.
            object selected = ItemList.SelectedItem ?? GetPreselectedItem();
            ItemList.ItemsSource = Filter(GetItemsSource(), SearchBox.Text);
            if (selected != null)
            {
                ItemList.SelectedItem = selected;
            }
            else if (GetPreselectedIndex() != -1)
            {
                ItemList.SelectedIndex = GetPreselectedIndex();
            }
            EnableControls();
        }

        /// <summary>
        /// Filters the specified collection of items using the specified filter.
        /// </summary>
        /// <param name="items">Items to filter.</param>
        /// <param name="filter">Filter.</param>
        /// <returns>Filtered list of items</returns>
        private IEnumerable Filter(IEnumerable items, string filter)
        {
            // With an empty filter the caller's collection is bound as it is, nulls included;
            // nulls are dropped only when a filter is applied.
            if (string.IsNullOrEmpty(filter))
            {
                return items;
            }
            else
            {
                // A filtered result is a new list, so the caller's collection is never changed by
                // filtering.
                var result = new ArrayList();
                foreach (var item in items)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(GetFilterProperty()))
                    {
                        // An item whose filter property is null never matches a non-empty filter.
                        var propertyValue = ReflectionUtil.GetPropertyValue(item, GetFilterProperty());
                        if (propertyValue != null && StringUtil.StringContainsCaseInsensitive(propertyValue.ToString(), filter))
                        {
                            result.Add(item);
                        }
                    }
                    else
                    {
                        if (StringUtil.StringContainsCaseInsensitive(item.ToString(), filter))
                        {
                            result.Add(item);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Every text change rebuilds the list from the full source, not from the previous result,
        /// so deleting characters brings items back.
        /// </summary>
        private void Input_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            Filter();
        }

        private void EnableControls()
        {
            WpfUtil.EnableControls(ItemList.SelectedItem != null, OkButton);
        }

        /// <summary>
        /// Selected index and item are stored together; the index refers to the filtered list, not
        /// the source.
        /// </summary>
        private void Select()
        {
            // Without a selection the dialog stays open, even though OK is normally disabled in
            // that case.
            if (ItemList.SelectedItem != null)
            {
                SetPreselectedItem(ItemList.SelectedItem);
                SetPreselectedIndex(ItemList.SelectedIndex);
                DialogResult = true;
            }
        }

        /// <summary>
        /// Sets the property used for filtering and displays the items by that property.
        /// </summary>
        /// <param name="filterProperty">Name of the property.</param>
        public void InitializeFilter(string filterProperty)
        {
            SetFilterProperty(filterProperty);
            // The same property drives both display and filtering, so what the user reads is what
            // is searched.
            ItemList.SetItemBindings(false, filterProperty, null, null, null, null);
        }

        /// <summary>
        /// Configures and displays a modal <see cref="ItemPickerDialog"/>.
        /// </summary>
        /// <param name="itemSource">Collection of items to search through.</param>
        /// <param name="selection">Item selected in the <see cref="ItemPickerDialog"/> returned.</param>
        /// <param name="filterProperty">Property of the items used for display and filtering.</param>
        /// <param name="windowTitle">Title to use when displaying the <see cref="ItemPickerDialog"/>.</param>
        /// <param name="owner">Window owning the <see cref="ItemPickerDialog"/>.</param>
        /// <returns>True if an item was selected in the <see cref="ItemPickerDialog"/>, false otherwise.</returns>
        public static bool Show(IEnumerable itemSource, ref object selection, string filterProperty, string windowTitle, Window owner)
        {
            var selectionWindow = new ItemPickerDialog();
            selectionWindow.SetItemsSource(itemSource);
            selectionWindow.SetPreselectedItem(selection);
            // Falls back to the product name when no title is given.
            selectionWindow.Title = !string.IsNullOrEmpty(windowTitle) ? windowTitle : AppUtil.GetApplicationProductName();
            var autoCompleteDialog = selectionWindow;
            if (owner != null)
            {
                autoCompleteDialog.Owner = owner;
            }
            if (!string.IsNullOrEmpty(filterProperty))
            {
                autoCompleteDialog.InitializeFilter(filterProperty);
            }
            // ShowDialog always returns a value once the window closes, so .Value does not throw
            // here; Cancel or closing the window gives false.
            var result = autoCompleteDialog.ShowDialog().Value;
            // The ref argument is left unchanged unless an item was confirmed.
            if (result)
            {
                selection = autoCompleteDialog.GetPreselectedItem();
            }
            return result;
        }

        /// <summary>
        /// <see cref="Show"/> under the name the 010 views call it by.
        /// </summary>
        public static bool ShowPicker(IEnumerable itemSource, ref object selection, string filterProperty, string windowTitle, Window owner)
        {
            return Show(itemSource, ref selection, filterProperty, windowTitle, owner);
        }
        #endregion
    }
}
