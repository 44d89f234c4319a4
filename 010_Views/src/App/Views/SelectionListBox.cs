using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace App.Views
{
    /// <summary>
    /// A multi-selection listbox.
    /// </summary>
    internal sealed class SelectionListBox : SelectableListBase
    {       
        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectionListBox()
        {
            //a. In design mode, leave this control as it is
            if(!WpfUtil.IsDesignMode())
            {
                //b. Set UI properties
                SetItemHorizontalMargin(16d);
                SetItemVerticalMargin(16d);
                // These getters and the setter all read _selectorItems. The index they receive is
                // a position in the filtered, possibly sorted view, not in _items.
                SetItemTextGetter(GetItemMnemonicText);
                SetItemCheckedGetter(GetItemIsChecked);
                SetItemCheckedSetter(SetItemIsChecked);
                SetItemIconGetter(GetItemImageSource);
                SetItemDescriptionGetter(GetItemMnemonic);
            }
        }

        /// <summary>
        /// Whether validation is required.
        /// </summary>
        public bool IsRequired
        {
            get { return _validationRequired; }
            set { _validationRequired = value; }
        }

        /// <summary>
        /// Gets the stored item index.
        /// </summary>
        /// <returns>The stored item index.</returns>
        public Int32? GetSelectedIndex()
        {
            return _selectedIndex;
        }

        /// <summary>
        /// Sets the stored item index.
        /// </summary>
        /// <param name="selectedIndex">The item index.</param>
        public void SetSelectedIndex(int? selectedIndex)
        {
            _selectedIndex = selectedIndex;
        }

        /// <summary>
        /// Gets the text used for items without a name.
        /// </summary>
        /// <returns>Text for items without a name.</returns>
        public string GetEmptyText()
        {
            return _emptyText;
        }

        /// <summary>
        /// Sets the text used for items without a name.
        /// </summary>
        /// <param name="emptyText">Text for items without a name.</param>
        public void SetEmptyText(string emptyText)
        {
            _emptyText = emptyText;
        }

        /// <summary>
        /// Gets the function that gives the icon of an item from its tagged data.
        /// </summary>
        /// <returns>Icon function</returns>
        public Func<object, System.Windows.Media.ImageSource> GetImageSelector()
        {
            return _itemCorrespondingDataSourceIcon;
        }

        /// <summary>
        /// Sets the function that gives the icon of an item from its tagged data.
        /// </summary>
        /// <param name="itemCorrespondingDataSourceIcon">Icon function</param>
        public void SetImageSelector(Func<object, System.Windows.Media.ImageSource> itemCorrespondingDataSourceIcon)
        {
            _itemCorrespondingDataSourceIcon = itemCorrespondingDataSourceIcon;
        }

        /// <summary>
        /// Gets the function that gives the description of an item from its tagged data.
        /// </summary>
        /// <returns>Description function</returns>
        public Func<object, string> GetTextSelector()
        {
            return _itemCorrespondingDataSourceMnemonic;
        }

        /// <summary>
        /// Sets the function that gives the description of an item from its tagged data.
        /// </summary>
        /// <param name="itemCorrespondingDataSourceMnemonic">Description function</param>
        public void SetTextSelector(Func<object, string> itemCorrespondingDataSourceMnemonic)
        {
            _itemCorrespondingDataSourceMnemonic = itemCorrespondingDataSourceMnemonic;
        }

        /// <summary>
        /// Updates the selector.
        /// </summary>
        /// <param name="itemsToPresent">Items present</param>
        /// <param name="selectedItems">Items that are in selected state</param>
        /// <param name="sort">Whether to sort the items</param>
        public void SetItems(IEnumerable<string> itemsToPresent, IEnumerable<string> selectedItems, bool sort)
        {
            // ClearItems resets the missing flag and the shown list before the new rows are built.
            ClearItems();

            //selectedItems might be from an older version of the same data. Convert it to a set to easily get items removed/updated.
            HashSet<string> selectedItemsHashSet = new HashSet<string>(selectedItems);

            //Insert items that are currently present.
            List<string> itemsToPresentList = itemsToPresent.ToList();
            for(int itemsToPresentListIndex = 0; itemsToPresentListIndex <= itemsToPresentList.Count - 1; itemsToPresentListIndex++)
            {
                // A present item is selected when its exact name is in selectedItems. The default
                // string set compares case-sensitively.
                _items.Add(new ListItem(itemsToPresentList[itemsToPresentListIndex], GetPlaceholder(itemsToPresentList[itemsToPresentListIndex]),
                    selectedItemsHashSet.Contains(itemsToPresentList[itemsToPresentListIndex]),
                    false, //not missing
                    null));
            }

            //Account for selected items that aren't present
            HashSet<string> allExistingItemsSet = new HashSet<string>(itemsToPresentList);
            // This iterates selectedItems rather than the set, so a missing name listed twice
            // becomes two rows. Example: present {A} and selected {A, B, B} give rows A, B, B,
            // with both B rows selected and missing.
            foreach(string selectedItemPath in selectedItems)
            {
                if(!allExistingItemsSet.Contains(selectedItemPath))
                {
                    _items.Add(new ListItem(selectedItemPath, GetPlaceholder(selectedItemPath),
                        true, //selected
                        true, //missing   
                        null));
                }
            }

            // Passes true when at least one selected name is absent from itemsToPresent.
            UpdateIfItemsHaveMissingElements(_items.Any(item => item.IsMissing));

            //No selections means we show a blank filter (we don't have a selection, so nothing to show or filter)
            ApplyFilter(string.Empty, sort);
        }

        /// <summary>
        /// Updates the selector.
        /// </summary>
        /// <param name="itemsToPresent">Items present</param>
        /// <param name="selectedItems">Items that are in selected state</param>
        /// <param name="sort">Whether to sort the items</param>
        public void SetItems(IEnumerable<Tuple<string, object>> itemsToPresent, IEnumerable<string> selectedItems, bool sort)
        {
            ClearItems();

            //selectedItems might be from an older version of the same data. Convert it to a set to easily get items removed/updated.
            HashSet<string> selectedItemsHashSet = new HashSet<string>(selectedItems);

            //Insert items that are currently present.
            List<Tuple<string, object>> itemsToPresentList = itemsToPresent.ToList();
            for (int itemsToPresentListIndex = 0; itemsToPresentListIndex <= itemsToPresentList.Count - 1; itemsToPresentListIndex++)
            {
                // Matching here is by name only. The tags of present items are kept but not
                // compared.
                _items.Add(new ListItem(itemsToPresentList[itemsToPresentListIndex].Item1, GetPlaceholder(itemsToPresentList[itemsToPresentListIndex].Item1),
                    selectedItemsHashSet.Contains(itemsToPresentList[itemsToPresentListIndex].Item1),
                    false, //not missing
                    itemsToPresentList[itemsToPresentListIndex].Item2));
            }

            //Account for selected items that aren't present
            HashSet<string> allExistingItemsSet = new HashSet<string>(itemsToPresentList.Select(item => item.Item1));
            foreach (string selectedItemPath in selectedItems)
            {
                if (!allExistingItemsSet.Contains(selectedItemPath))
                {
                    // A missing row carries a null tag. The icon and description getters return
                    // fixed missing values before any delegate would see it.
                    _items.Add(new ListItem(selectedItemPath, GetPlaceholder(selectedItemPath),
                        true, //selected
                        true, //missing   
                        null));
                }
            }

            UpdateIfItemsHaveMissingElements(_items.Any(item => item.IsMissing));

            //No selections means we show a blank filter (we don't have a selection, so nothing to show or filter)
            ApplyFilter(string.Empty, sort);
        }

        /// <summary>
        /// Updates the selector.
        /// </summary>
        /// <param name="itemsToPresent">Items present</param>
        /// <param name="selectedItems">Items that are in selected state</param>
        /// <param name="sort">Whether to sort the items</param>
        public void SetItems(IEnumerable<Tuple<string, object>> itemsToPresent, IEnumerable<Tuple<string, object>> selectedItems, bool sort)
        {
            ClearItems();

            //selectedItems might be from an older version of the same data. Convert it to a set to easily get items removed/updated.
            HashSet<Tuple<string, object>> selectedItemsHashSet = new HashSet<Tuple<string, object>>(selectedItems);

            //Insert items that are currently present.
            List<Tuple<string, object>> itemsToPresentList = itemsToPresent.ToList();
            for (int itemsToPresentListIndex = 0; itemsToPresentListIndex <= itemsToPresentList.Count - 1; itemsToPresentListIndex++)
            {
                // Tuple equality is structural, so an item counts as selected only when both name
                // and tag are equal by Equals.
                _items.Add(new ListItem(itemsToPresentList[itemsToPresentListIndex].Item1, GetPlaceholder(itemsToPresentList[itemsToPresentListIndex].Item1),
                    selectedItemsHashSet.Contains(itemsToPresentList[itemsToPresentListIndex]),
                    false, //not missing,
                    itemsToPresentList[itemsToPresentListIndex].Item2));
            }

            //Account for selected items that aren't present
            HashSet<Tuple<string, object>> allExistingItemsSet = new HashSet<Tuple<string, object>>(itemsToPresentList);
            foreach (Tuple<string, object> selectedItem in selectedItems)
            {
                // This uses the same structural match, so a selected entry whose name is present
                // but whose tag differs is added again. Example: present ("A", t1) and selected
                // ("A", t2) give two A rows, the second selected and missing.
                if (!allExistingItemsSet.Contains(selectedItem))
                {
                    _items.Add(new ListItem(selectedItem.Item1, GetPlaceholder(selectedItem.Item1),
                        true, //selected
                        true, //missing  
                        selectedItem.Item2));
                }
            }

            UpdateIfItemsHaveMissingElements(_items.Any(item => item.IsMissing));

            //No selections means we show a blank filter (we don't have a selection, so nothing to show or filter)
            ApplyFilter(string.Empty, sort);
        }

        /// <summary>
        /// Gets the text to display for an item.
        /// </summary>
        /// <param name="text">Text to display</param>
        /// <returns>Text to display</returns>
        public string GetPlaceholder(string text)
        {
            // Returns _emptyText only for an exactly empty name with a non-empty _emptyText. A
            // null name counts as non-empty and gets an empty string.
            if (text != string.Empty || string.IsNullOrEmpty(_emptyText))
            {
                return string.Empty;
            }
            else
            {
                return _emptyText;
            }
        }

        /// <summary>
        /// Contains any item(s) been created in the past?
        /// </summary>
        /// <returns>If true, items been created before</returns>
        public bool HasItems()
        {
            // _items is replaced by a new list rather than set to null, so this is false right
            // after ClearItems.
            return !CollectionUtil.IsListNullOrEmpty(_items);
        }

        /// <summary>
        /// The selected items only.
        /// </summary>
        /// <returns>Collection of selected items</returns>
        public List<string> GetSelectedNames()
        {
            if(_items != null)
            {
                // Reads _items, not the filtered view, so selected rows hidden by the filter and
                // missing rows are included.
                return _items.Where(item => item.IsSelected).Select(item => item.Name).ToList();
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// The selected items only.
        /// </summary>
        /// <returns>Collection of selected items</returns>
        public List<object> GetSelectedTags()
        {
            if (_items != null)
            {
                // Tags follow the same order as GetSelectedNames. Missing rows give their stored
                // tag, which is null in the first two SetItems overloads.
                return _items.Where(item => item.IsSelected).Select(item => item.Tag).ToList();
            }
            else
            {
                return new List<object>();
            }
        }

        /// <summary>
        /// Validates the text box
        /// </summary>
        /// <param name="itemDescription">The description to use when validation fails. Example : "item".</param>
        /// <param name="focusAction">Optional : an action to run before focusing the selector const if the path/text is invalid.</param>
        /// <returns>True if validation passes.</returns>
        public bool ValidateSelection(string itemDescription, Action focusAction)
        {
            // Counts every selected row in _items, including missing rows and rows hidden by the
            // filter.
            if (IsRequired && CollectionUtil.IsListNullOrEmpty(GetSelectedNames()))
            {
                if(focusAction != null) { focusAction(); }
                FocusSelector();
                MessageDialogs.ShowError(StringResources.Get(1620411190) + itemDescription + StringResources.Get(1620413658), (DependencyObject)this);
                return false;
            }
           
            return true;
        }

        /// <summary>
        /// Selects all shown items
        /// </summary>
        public void SelectAll()
        {
            // Acts on _selectorItems only, so rows hidden by the current filter keep their
            // selection.
            if (_selectorItems == null) { return; }

            //If all the items are selected, we won't need to send an event.
            //If even a single item is not selected, send an event.
            bool sendEvent = _selectorItems.Any(item => !item.IsSelected);

            //Select
            _selectorItems.ForEach(item => item.IsSelected = true);
            RefreshItems(false);

            //Event-send
            if (sendEvent) { OnSelectionChanged(EventArgs.Empty); }
        }

        /// <summary>
        /// Un-selects all shown items
        /// </summary>
        public void DeselectAll()
        {
            // Acts on _selectorItems only, so rows hidden by the current filter stay selected.
            if (_selectorItems == null) { return; }

            //If all items are already unselected, we don't need to send an event.
            //If at least one item is selected, send an event.
            bool sendEvent = _selectorItems.Any(item => item.IsSelected);
            
            //Un-select
            _selectorItems.ForEach(item => { item.IsSelected = false; });
            RefreshItems(false);

            //Event-send
            if (sendEvent) { OnSelectionChanged(EventArgs.Empty); }
        }

        /// <summary>
        /// Selects the item
        /// </summary>
        /// <param name="itemIndex">Index of the item to select.</param>
        public void SelectItem(int itemIndex)
        {
            // itemIndex counts over _items, not the filtered view, so it can select a row that is
            // currently hidden. An out-of-range index is ignored.
            if (_items == null) { return; }

            //Bail-out if the index is not between the range
            if (!NumberUtil.IsBetween(itemIndex, 0, _items.Count - 1, true, true)) { return; }

            // SelectionChanged is raised only if the row was not already selected.
            bool sendEvent = !_items[itemIndex].IsSelected;
            _items[itemIndex].IsSelected = true;
            RefreshItems(false);

            //Event-send
            if (sendEvent) { OnSelectionChanged(EventArgs.Empty); }
        }

        /// <summary>
        /// Clears the list of items in the selector
        ///</summary>
        public void ClearItems()
        {
            // The list is replaced, not cleared in place. The ApplyFilter call below then points
            // _selectorItems at the new empty list.
            _items = new List<ListItem>();
            UpdateIfItemsHaveMissingElements(false);
            ApplyFilter(string.Empty, preSort: false);
        }

        /// <summary>
        /// Sets the filter that narrows the items shown in the selector.
        ///</summary>
        public void ApplyFilter(string narrowingFilter, bool preSort)
        {
            if (!string.IsNullOrEmpty(narrowingFilter)) //if a filter is active ...
            {
                // Uses a case-insensitive substring match on the name. Rows that do not match are
                // hidden but keep their selection.
                _selectorItems = _items.Where(item => StringUtil.StringContainsCaseInsensitive(item.Name, narrowingFilter)).ToList();                
            }
            else //if filter isn't active ...
            {
                // With no filter and no sort, _selectorItems is the same list object as _items, so
                // positions in both agree.
                _selectorItems = _items;
            }

            //Sort if requested
            if(preSort)
            {
                // OrderBy is stable and builds a new list. _items stays in insertion order, so
                // view positions and _items positions then differ.
                _selectorItems = _selectorItems.OrderBy(item => item.Name).ToList();
            }

            SetSelectorItemCount(_selectorItems.Count);
            RefreshItems(true);
        }

        public event EventHandler SelectionChanged;

        #endregion

        #region Non-public methods

        private void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        private string GetItemMnemonicText(int itemIndex)
        {
            if(_selectorItems == null) { return string.Empty; }
            // Access-key marks and line breaks are removed so the row shows on one line. Missing
            // rows get the missing formatting.
            return ContractsUtil.FormatAsMissing(StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(_selectorItems[itemIndex].ToString())), _selectorItems[itemIndex].IsMissing);
        }

        private bool GetItemIsChecked(int itemIndex)
        {
            if(_selectorItems == null) { return false; }
            return _selectorItems[itemIndex].IsSelected;
        }

        private System.Windows.Media.ImageSource GetItemImageSource(int itemIndex)
        {
            if (_selectorItems == null) { return null; }

            // Missing rows always show the fixed missing icon, and the icon delegate is not called
            // for them.
            if(_selectorItems[itemIndex].IsMissing)
            {
                return ImageResources.GetImage(StringResources.Get(1620323143));
            }

            //No icon available.
            if (_itemCorrespondingDataSourceIcon == null) { return null; } 

            return _itemCorrespondingDataSourceIcon(_selectorItems[itemIndex].Tag);
        }

        private string GetItemMnemonic(int itemIndex)
        {
            if (_selectorItems == null) { return null; }

            if (_selectorItems[itemIndex].IsMissing)
            {
                // Missing rows get a fixed description, and the description delegate is not called
                // for them.
                return StringResources.Get(1620420490);
            }

            //No description available.
            if (_itemCorrespondingDataSourceMnemonic == null) { return null; }

            return _itemCorrespondingDataSourceMnemonic(_selectorItems[itemIndex].Tag);
        }

        private void SetItemIsChecked(int itemIndex, bool isChecked)
        {
            // Raises SelectionChanged on every call, even when the state is unchanged, unlike
            // SelectAll and DeselectAll.
            if(_selectorItems == null) { return; }

            //a. Update selection state
            _selectorItems[itemIndex].IsSelected = isChecked;
           
            //b. OnSelectionChanged
            OnSelectionChanged(EventArgs.Empty);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Whether to validate that the user made at least one selection
        /// </summary>
        private bool _validationRequired;

        /// <summary>
        /// The stored item index.
        /// </summary>
        private Int32? _selectedIndex;

        /// <summary>
        /// Functions giving the description and the icon of an item from its tagged data.
        /// </summary>
        private Func<object, string> _itemCorrespondingDataSourceMnemonic;
        private Func<object, System.Windows.Media.ImageSource> _itemCorrespondingDataSourceIcon;

        private string _emptyText = string.Empty;

        private List<ListItem> _items = new List<ListItem>();

        /// <summary>
        /// Filtered items based on the filter string
        /// </summary>
        private List<ListItem> _selectorItems = new List<ListItem>();

        #endregion
    }
}
