using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ActionViews
{
    /// <summary>
    /// Control that shows names with checkboxes associated with them.
    /// Selected names that are not among the loaded names are shown as missing.
    /// </summary>
    internal sealed class NamesSelectionControl : UserControlView
    {
        #region Fields

        /// <summary>
        /// The hint shown in the separator dialog when pasting.
        /// </summary>
        private string _separatorHint = String.Empty;

        /// <summary>
        /// All loaded items.
        /// </summary>
        private List<SelectableItem> _allOddMeasuresOrInScopeMeasures = new List<SelectableItem>();

        /// <summary>
        /// The currently displayed items.
        /// </summary>
        private List<SelectableItem> _displayedOddMeasuresOrInScopeMeasures = new List<SelectableItem>();

        /// <summary>
        /// The anchor index.
        /// </summary>
        private int? _anchorIndex;

        /// <summary>
        /// The text shown for an empty name.
        /// </summary>
        private string _placeholderText = String.Empty;

        /// <summary>
        /// Returns the image for an item tag.
        /// </summary>
        private Func<object, ImageSource> _imageSelector;

        /// <summary>
        /// Returns the tooltip text for an item tag.
        /// </summary>
        private Func<object, string> _textSelector;

        /// <summary>
        /// True if the displayed items are sorted by name, false if not.
        /// </summary>
        private bool _sortByName;

        /// <summary>
        /// The title of the separator dialog when pasting.
        /// </summary>
        private string _separatorTitle = string.Empty;

        /// <summary>
        /// Checks whether a pasted name is valid.
        /// </summary>
        private Func<string, bool> _validator;

        #endregion Fields
        #region Constructors

        /// <summary>
        /// Basic constructor.
        /// </summary>
        public NamesSelectionControl() : base()
        {
            // In the designer no row methods are set, so the control shows no items there.
            if (WpfUtil.IsDesignMode())
                return;

            // Equal minimum and maximum fix the checkbox column at 16 units.
            SetMinCheckboxColumnWidth(16D);
            SetMaxCheckboxColumnWidth(16D);

            #region FillCheckboxContent

            SetFillCheckboxContentMethod(DataContextRow =>
            {
                // Rows are indexed into the displayed list, so the row number must be within the
                // currently displayed items.
                if (_displayedOddMeasuresOrInScopeMeasures == null)
                    return string.Empty;

                // Mnemonic markers and line breaks are removed so that every name shows as plain
                // single-line text, and missing names are formatted as such.
                return ContractsUtil.FormatAsMissing(StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(_displayedOddMeasuresOrInScopeMeasures[DataContextRow].ToString())),
                                                  _displayedOddMeasuresOrInScopeMeasures[DataContextRow].IsMissing);
            });

            #endregion FillCheckboxContent

            #region ItemIsChecked

            SetItemIsCheckedMethod(DataContextRow =>
            {
                if (_displayedOddMeasuresOrInScopeMeasures == null)
                    return false;

                return _displayedOddMeasuresOrInScopeMeasures[DataContextRow].IsSelected;
            });

            #endregion ItemIsChecked

            #region SetItemAsChecked

            SetItemIsCheckedControlMethod((DataContextRow, IsChecked) =>
            {
                if (_displayedOddMeasuresOrInScopeMeasures == null)
                    return;

                // Changing one checkbox raises SelectionChanged every time, without comparing with
                // the old value.
                _displayedOddMeasuresOrInScopeMeasures[DataContextRow].IsSelected = IsChecked;
                OnSelectionChanged(EventArgs.Empty);
            });

            #endregion SetItemAsChecked

            #region ImageOfBlankProperty

            SetFillImageOfBlank(DataContextRow =>
            {
                if (_displayedOddMeasuresOrInScopeMeasures == null)
                    return null;
                // Missing items are checked first, so they always get the warning image and the
                // image selector is never asked for them.
                if (_displayedOddMeasuresOrInScopeMeasures[DataContextRow].IsMissing)
                    return IconLibrary.GetEmbeddedPNG("Red Exclamation Mark");
                // Without an image selector, items that are not missing show no image.
                if (GetImageSelector() != null)
                    return GetImageSelector()(_displayedOddMeasuresOrInScopeMeasures[DataContextRow].Tag);

                return null;
            });

            #endregion ImageOfBlankProperty

            #region TooltipProperty

            SetFillTooltipMethod(DataContextRow =>
            {
                if (_displayedOddMeasuresOrInScopeMeasures == null)
                    return null;
                // Missing items always get the missing tooltip; the text selector only covers
                // items that are loaded.
                if (_displayedOddMeasuresOrInScopeMeasures[DataContextRow].IsMissing)
                    return StringResources.Missing();
                if (GetTextSelector() != null)
                    return GetTextSelector()(_displayedOddMeasuresOrInScopeMeasures[DataContextRow].Tag);

                return null;
            });

            #endregion TooltipProperty
        }

        #endregion Constructors
        #region Events

        /// <summary>
        /// Raised when the selection changes.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Raised when names were pasted from the Clipboard.
        /// </summary>
        public event ObjectEventHandler<List<string>> ItemsPasted;

        #endregion Events
        #region Properties

        public bool FilterActive { get; set; }

        public int? GetAnchorIndex()
        {
            return _anchorIndex;
        }

        public void SetAnchorIndex(int? value)
        {
            _anchorIndex = value;
        }

        public string GetPlaceholderText()
        {
            return _placeholderText;
        }

        public void SetPlaceholderText(string value)
        {
            _placeholderText = value;
        }

        public Func<object, ImageSource> GetImageSelector()
        {
            return _imageSelector;
        }

        public void SetImageSelector(Func<object, ImageSource> value)
        {
            _imageSelector = value;
        }

        public Func<object, string> GetTextSelector()
        {
            return _textSelector;
        }

        public void SetTextSelector(Func<object, string> value)
        {
            _textSelector = value;
        }

        #endregion Properties
        #region Methods

        /// <summary>
        /// Loads the specified names. Note, existing names will be deleted. Selected names that are
        /// not among the names will be added as missing names.
        /// </summary>
        /// <param name="names">the names</param>
        /// <param name="selectedNames">the selected names from within names</param>
        /// <param name="sortByName">true if the items are sorted by name, false if not</param>
        public void LoadItems(IEnumerable<string> names, IEnumerable<string> selectedNames, bool sortByName)
        {
            // Clearing first resets the missing flag and the displayed items, so nothing from the
            // previous load survives.
            ClearItems();

            _sortByName = sortByName;

            // A set makes the selected check a hash lookup per loaded name instead of a scan of
            // all selected names.
            var stackStackContainer = new HashSet<string>();
            foreach (var item in selectedNames)
                stackStackContainer.Add(item);
            var cacheCacheCache = new List<string>();
            cacheCacheCache.AddRange(names);
            for (var tween = 0; tween <= cacheCacheCache.Count - 1; tween++)
            {
                // Loaded items keep the order of names, and none of them are ever marked missing.
                _allOddMeasuresOrInScopeMeasures.Add(new SelectableItem(cacheCacheCache[tween], ResolveDisplayText(cacheCacheCache[tween]), stackStackContainer.Contains(cacheCacheCache[tween]), false, null));
            }

            var innerInnerBilateral = new HashSet<string>();
            foreach (var item in cacheCacheCache)
                innerInnerBilateral.Add(item);
            var billBillInverse = innerInnerBilateral;
            // Selected names that are not among the loaded names are appended after all loaded
            // items and marked selected and missing.
            foreach (var name in selectedNames)
            {
                if (!billBillInverse.Contains(name))
                    _allOddMeasuresOrInScopeMeasures.Add(new SelectableItem(name, ResolveDisplayText(name), true, true, null));
            }

            // if we did have selected names we check to see if any names are not in the names collection.
            SetHasMissingItems((from cat in _allOddMeasuresOrInScopeMeasures
                                where cat.IsMissing
                                select cat).Any());

            // A load always starts unfiltered, showing all items in the chosen order.
            ApplyFilter(string.Empty, _sortByName, ListFilterMode.All);
        }

        /// <summary>
        /// Loads the specified names.
        /// </summary>
        /// <param name="valueNamesAndSupplementalInfo">Item1 = name, Item2 = tag</param>
        /// <param name="selectedNames">the selected names from within names</param>
        /// <param name="sortByName">true if the items are sorted by name, false if not</param>
        /// <param name="hasMissingItems">true to flag missing items regardless of the names</param>
        public void LoadItems(IEnumerable<Tuple<string, object>> valueNamesAndSupplementalInfo, IEnumerable<string> selectedNames, bool sortByName, bool hasMissingItems)
        {
            ClearItems();

            _sortByName = sortByName;

            var stackStackContainer = new HashSet<string>();
            foreach (var item in selectedNames)
                stackStackContainer.Add(item);

            var cacheCacheCache = valueNamesAndSupplementalInfo.ToList();
            for (var tween = 0; tween <= cacheCacheCache.Count - 1; tween++)
            {
                _allOddMeasuresOrInScopeMeasures.Add(new SelectableItem(cacheCacheCache[tween].Item1, ResolveDisplayText(cacheCacheCache[tween].Item1), stackStackContainer.Contains(cacheCacheCache[tween].Item1), false, cacheCacheCache[tween].Item2));
            }

            var innerInnerBilateral = new HashSet<string>();
            foreach (var item in (from olderSlopeWisdom in cacheCacheCache
                                 select olderSlopeWisdom.Item1))
                innerInnerBilateral.Add(item);
            var billBillInverse = innerInnerBilateral;
            foreach (var name in selectedNames)
            {
                if (!billBillInverse.Contains(name))
                    _allOddMeasuresOrInScopeMeasures.Add(new SelectableItem(name, ResolveDisplayText(name), true, true, null));
            }

            // if we did have selected names, we check to see if any names are not in the names collection.
            SetHasMissingItems(hasMissingItems || (from cat in _allOddMeasuresOrInScopeMeasures
                                   where cat.IsMissing
                                   select cat).Any());

            ApplyFilter(string.Empty, _sortByName, ListFilterMode.All);
        }

        /// <summary>
        /// Loads the specified names.
        /// </summary>
        /// <param name="valueNamesAndSupplementalInfo">Item1 = name, Item2 = tag</param>
        /// <param name="valueNamesAndSupplementalInfoSelectedAlready">Item1 = name, Item2 = tag</param>
        /// <param name="sortByName">true if the items are sorted by name, false if not</param>
        public void LoadItems(IEnumerable<Tuple<string, object>> valueNamesAndSupplementalInfo, IEnumerable<Tuple<string, object>> valueNamesAndSupplementalInfoSelectedAlready,
                                    bool sortByName)
        {
            ClearItems();

            _sortByName = sortByName;

            // Selection is matched on the whole tuple, so a loaded item counts as selected only if
            // both its name and its tag equal those of a selected entry.
            var stackStackContainer = new HashSet<Tuple<string, object>>();
            foreach (var item in valueNamesAndSupplementalInfoSelectedAlready)
                stackStackContainer.Add(item);
            var cacheCacheCache = new List<Tuple<string, object>>();
            cacheCacheCache.AddRange(valueNamesAndSupplementalInfo);
            for (var tween = 0; tween <= cacheCacheCache.Count - 1; tween++)
            {
                _allOddMeasuresOrInScopeMeasures.Add(new SelectableItem(cacheCacheCache[tween].Item1, ResolveDisplayText(cacheCacheCache[tween].Item1), stackStackContainer.Contains(cacheCacheCache[tween]), false, cacheCacheCache[tween].Item2));
            }

            var innerInnerBilateral = new HashSet<Tuple<string, object>>();
            foreach (var item in cacheCacheCache)
                innerInnerBilateral.Add(item);
            var billBillInverse = innerInnerBilateral;
            foreach (var name in valueNamesAndSupplementalInfoSelectedAlready)
            {
                // An entry whose name is loaded but whose tag differs is not found here either, so
                // it is appended as a missing item next to the loaded item of the same name.
                if (!billBillInverse.Contains(name))
                    _allOddMeasuresOrInScopeMeasures.Add(new SelectableItem(name.Item1, ResolveDisplayText(name.Item1), true, true, name.Item2));
            }

            // if we did have selected names, we check to see if any names are not in the names collection.
            SetHasMissingItems((from cat in _allOddMeasuresOrInScopeMeasures
                                where cat.IsMissing
                                select cat).Any());

            ApplyFilter(string.Empty, _sortByName, ListFilterMode.All);
        }

        /// <summary>
        /// Returns the text shown for an item name.
        /// </summary>
        /// <param name="itemName">the item name</param>
        /// <returns>the placeholder text for an empty name, otherwise an empty string</returns>
        public string ResolveDisplayText(string itemName)
        {
            // Only the empty name maps to the placeholder text; every other name gets an empty
            // display text.
            if (itemName != String.Empty)
                return string.Empty;
            if (String.IsNullOrEmpty(GetPlaceholderText()))
                return string.Empty;

            return GetPlaceholderText();
        }

        /// <summary>
        /// Returns true if any items have been loaded, false if not.
        /// </summary>
        /// <returns>true if any items have been loaded, false if not</returns>
        public bool HasItems()
        {
            return !CollectionUtil.IsListNullOrEmpty(_allOddMeasuresOrInScopeMeasures);
        }

        /// <summary>
        /// True if any of all items are selected, false if not.
        /// </summary>
        /// <returns>
        /// True if any of all items are selected, false if not.
        /// </returns>
        public bool HasSelectedItems()
        {
            var listOfShakers = _allOddMeasuresOrInScopeMeasures;
            if (listOfShakers == null)
                return false;
            // Counts missing items too, since they are part of all items.
            return listOfShakers.Any(follyFlourBeing => follyFlourBeing.IsSelected);
        }

        /// <summary>
        /// Returns true if any items are displayed, false if not.
        /// </summary>
        /// <returns>true if any items are displayed, false if not</returns>
        public bool HasVisibleItems()
        {
            return !CollectionUtil.IsListNullOrEmpty(_displayedOddMeasuresOrInScopeMeasures);
        }

        /// <summary>
        /// True if any displayed items are selected, false if not.
        /// </summary>
        /// <returns>True if any displayed items are selected, false if not.</returns>
        public bool HasVisibleSelection()
        {
            var listOfShakers = _displayedOddMeasuresOrInScopeMeasures;
            if (listOfShakers == null)
                return false;
            return listOfShakers.Any(follyFlourBeing => follyFlourBeing.IsSelected);
        }

        /// <summary>
        /// Gets a list of the names.
        /// </summary>
        /// <returns>a list of the names or an empty list (not null)</returns>
        public List<string> GetAllNames()
        {
            if (_allOddMeasuresOrInScopeMeasures == null)
                return new List<string>();
            var _selectedNames = new List<string>();
            // Includes missing names, in the order of all items rather than the displayed order.
            _selectedNames.AddRange(from borderXenon in _allOddMeasuresOrInScopeMeasures
                                    select borderXenon.Name);
            return _selectedNames;
        }

        /// <summary>
        /// Gets a list of the selected names.
        /// </summary>
        /// <returns>a list of the names or an empty list (not null)</returns>
        public List<string> GetSelectedNames()
        {
            if (_allOddMeasuresOrInScopeMeasures == null)
                return new List<string>();
            var _selectedNames = new List<string>();
            // Includes selected missing names, which is what lets a paste keep them selected
            // across a reload.
            _selectedNames.AddRange(from borderXenon in _allOddMeasuresOrInScopeMeasures
                                    where borderXenon.IsSelected
                                    select borderXenon.Name);
            return _selectedNames;
        }

        /// <summary>
        /// Gets a list of the tags of the selected items.
        /// </summary>
        /// <returns>a list of the tags or an empty list (not null)</returns>
        public List<object> GetSelectedTags()
        {
            if (_allOddMeasuresOrInScopeMeasures == null)
                return new List<object>();
            var billBill = new List<object>();
            billBill.AddRange(from borderXenon in _allOddMeasuresOrInScopeMeasures
                              where borderXenon.IsSelected
                              select borderXenon.Tag);
            return billBill;
        }

        /// <summary>
        /// Gets a list of the names of the displayed items.
        /// </summary>
        /// <returns>a list of the names or an empty list (not null)</returns>
        public List<string> GetVisibleNames()
        {
            if (_displayedOddMeasuresOrInScopeMeasures == null)
                return new List<string>();
            var _visibleNames = new List<string>();
            // Follows the displayed order, so it is sorted by name when sorting is on.
            _visibleNames.AddRange(from borderXenon in _displayedOddMeasuresOrInScopeMeasures
                                    select borderXenon.Name);
            return _visibleNames;
        }

        /// <summary>
        /// Gets a list of the names of the displayed items that are selected.
        /// </summary>
        /// <returns>a list of the names or an empty list (not null)</returns>
        public List<string> GetVisibleSelectedNames()
        {
            if (_displayedOddMeasuresOrInScopeMeasures == null)
                return new List<string>();
            var listOfOperates = new List<string>();
            listOfOperates.AddRange(from beetleBrother in _displayedOddMeasuresOrInScopeMeasures
                                    where beetleBrother.IsSelected
                                    select beetleBrother.Name);
            return listOfOperates;
        }

        /// <summary>
        /// Returns false and notifies the user if the filter is active and no names are selected, true otherwise.
        /// </summary>
        /// <param name="itemType">the kind of items shown in the message</param>
        /// <param name="beforeNotify">optional action run before the user is notified</param>
        /// <returns>false if no names are selected while the filter is active, true otherwise</returns>
        public bool RequireItemsOrNotify(string itemType, Action beforeNotify)
        {
            // The check applies only while FilterActive is set; then an empty selection across all
            // items, not only displayed ones, fails.
            if (FilterActive && CollectionUtil.IsListNullOrEmpty(GetSelectedNames()))
            {
                // The caller's action runs before the view is reset and the message is shown.
                beforeNotify?.Invoke();
                ResetView();
                DialogService.ErrorMessageBox(StringResources.RequireItemsPrefix() + itemType + StringResources.RequireItemsSuffix(), this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Selects all of the displayed items. The selection changed event fires only if the selection changed.
        /// </summary>
        public void SelectAllVisible()
        {
            if (_displayedOddMeasuresOrInScopeMeasures == null)
                return;

            // only fire off change event if selection is changed
            var originalAnyNotSelected = _displayedOddMeasuresOrInScopeMeasures.Any(itemWine => !itemWine.IsSelected);

            _displayedOddMeasuresOrInScopeMeasures.ForEach(item => item.IsSelected = true);

            // Passing false refreshes the rows without the reset done after filtering.
            RefreshList(false);

            if (originalAnyNotSelected)
                OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Deselects all of the displayed items. The selection changed event fires only if the selection changed.
        /// </summary>
        public void ClearVisibleSelection()
        {
            if (_displayedOddMeasuresOrInScopeMeasures == null)
                return;

            // only fire off change event if selection is changed
            var originalAnySelected = _displayedOddMeasuresOrInScopeMeasures.Any(ability => ability.IsSelected);

            _displayedOddMeasuresOrInScopeMeasures.ForEach(item => item.IsSelected = false);

            RefreshList(false);

            if (originalAnySelected)
                OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Selects the item at the specified index of all items. The selection changed event fires only if the selection changed.
        /// </summary>
        /// <param name="EscapeEye">The item index.</param>
        public void SelectItemAt(int EscapeEye)
        {
            if (_allOddMeasuresOrInScopeMeasures == null)
                return;

            // The index refers to all items, not the displayed ones, and both bounds are
            // inclusive: with 3 items only 0, 1 and 2 pass, and anything else returns silently
            // without raising SelectionChanged.
            if (!NumberUtil.IsBetween(EscapeEye, 0, _allOddMeasuresOrInScopeMeasures.Count - 1, true, true))
                return;

            // only fire off change event if selection is changed
            var interweverEitherInter = !_allOddMeasuresOrInScopeMeasures[EscapeEye].IsSelected;
            _allOddMeasuresOrInScopeMeasures[EscapeEye].IsSelected = true;

            RefreshList(false);

            if (interweverEitherInter)
                OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Toggles the selection of all of the displayed items. The selection changed event always fires.
        /// </summary>
        public void InvertVisibleSelection()
        {
            if (_displayedOddMeasuresOrInScopeMeasures == null)
                return;

            // Every displayed item flips, so the event fires whenever any item is displayed, even
            // if the count of selected items stays the same.
            _displayedOddMeasuresOrInScopeMeasures.ForEach(item => item.IsSelected = !item.IsSelected);

            RefreshList(false);

            // Raised even when no items are displayed.
            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Clears all items.
        /// </summary>
        public void ClearItems()
        {
            // A new list is assigned rather than cleared, so a list handed out earlier is not
            // emptied.
            _allOddMeasuresOrInScopeMeasures = new List<SelectableItem>();
            SetHasMissingItems(false);
            // Clearing also resets sorting to off for the now empty view.
            ApplyFilter(string.Empty, false, ListFilterMode.All);
        }

        /// <summary>
        /// Fills the displayed items from all items by the filter text and the filter mode.
        /// </summary>
        /// <param name="filterText">the filter text</param>
        /// <param name="sortByName">true if the displayed items are sorted by name, false if not</param>
        /// <param name="hasMoreThanDefaultLimit">which items are shown</param>
        public void ApplyFilter(string filterText, bool sortByName, ListFilterMode hasMoreThanDefaultLimit)
        {
            var cachedFilterText = filterText;
            if (!string.IsNullOrEmpty(cachedFilterText))
            {
                _displayedOddMeasuresOrInScopeMeasures = new List<SelectableItem>(from hasty in _allOddMeasuresOrInScopeMeasures
                                                                                  where StringUtil.StringContainsCaseInsensitive(hasty.Name, cachedFilterText)
                                                                                  select hasty);
            }
            else
            {
                // With no filter text the displayed list is the very same instance as the list of
                // all items, so until a later step below replaces it, changes to one show in the
                // other.
                _displayedOddMeasuresOrInScopeMeasures = _allOddMeasuresOrInScopeMeasures;
            }

            // Mode filters run on the result of the text filter, so a text filter and a mode
            // combine; ListFilterMode.All keeps every item the text filter left.
            if (hasMoreThanDefaultLimit == ListFilterMode.Selected)
            {
                _displayedOddMeasuresOrInScopeMeasures = new List<SelectableItem>(from hasty in _displayedOddMeasuresOrInScopeMeasures
                                                                                  where hasty.IsSelected
                                                                                  select hasty);
            }
            else if (hasMoreThanDefaultLimit == ListFilterMode.NotSelected)
            {
                _displayedOddMeasuresOrInScopeMeasures = new List<SelectableItem>(from hasty in _displayedOddMeasuresOrInScopeMeasures
                                                                                  where !hasty.IsSelected
                                                                                  select hasty);
            }
            else if (hasMoreThanDefaultLimit == ListFilterMode.Missing)
            {
                _displayedOddMeasuresOrInScopeMeasures = new List<SelectableItem>(from hasty in _displayedOddMeasuresOrInScopeMeasures
                                                                                  where hasty.IsMissing == true
                                                                                  select hasty);
            }

            // sort by name
            if (sortByName)
            {
                // Sorting is applied last and builds a new list, so the order of all items stays
                // the load order.
                _displayedOddMeasuresOrInScopeMeasures = new List<SelectableItem>((from item in _displayedOddMeasuresOrInScopeMeasures
                                                                                  orderby item.Name
                                                                                  select item));
            }

            // Column widths are reset for the new row count before the rows are refreshed.
            InitialSetAllCheckboxColumnWidths(_displayedOddMeasuresOrInScopeMeasures.Count);

            RefreshList(true);
        }

        /// <summary>
        /// Separator dialog hint.
        /// </summary>
        /// <returns>text</returns>
        public string GetSeparatorHint()
        {
            return _separatorHint;
        }

        /// <summary>
        /// Separator dialog hint.
        /// </summary>
        /// <param name="value">the text</param>
        public void SetSeparatorHint(string value)
        {
            _separatorHint = value;
        }

        /// <summary>
        /// Separator dialog title.
        /// </summary>
        /// <returns>text</returns>
        public string GetSeparatorTitle()
        {
            return _separatorTitle;
        }

        /// <summary>
        /// Separator dialog title.
        /// </summary>
        /// <param name="value">the text</param>
        public void SetSeparatorTitle(string value)
        {
            _separatorTitle = value;
        }

        /// <summary>
        /// Returns true if the Clipboard contains text, false if not.
        /// </summary>
        /// <returns>true if the Clipboard contains text, false if not</returns>
        public static bool ClipboardHasText()
        {
            return WpfUtil.ClipboardContainsText();
        }

        /// <summary>
        /// Is name valid method.
        /// </summary>
        /// <returns>fetched method</returns>
        public Func<string, bool> GetValidator()
        {
            return _validator;
        }

        /// <summary>
        /// Is name valid method.
        /// </summary>
        /// <param name="value">the method</param>
        public void SetValidator(Func<string, bool> value)
        {
            _validator = value;
        }

        /// <summary>
        /// Pastes names from the Clipboard, either replacing the selected names or adding to them.
        /// </summary>
        public void PasteFromClipboard()
        {
            // Without text in the Clipboard nothing happens and no dialog is shown.
            if (!ClipboardHasText())
                return;

            try
            {
                TextSeparatorType separator;
                bool replaceSelection;
                // Cancelling the separator dialog leaves the selection unchanged.
                if (!SeparatorDialog.TryGetSeparator(out separator, out replaceSelection, GetSeparatorHint(), GetSeparatorTitle(), Window.GetWindow(this)))
                    return;

                var originalClipboardText = Clipboard.GetText();
                if (!string.IsNullOrEmpty(originalClipboardText))
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Empty pieces are dropped, so text made only of separators gives no items and
                    // an info message.
                    var items = originalClipboardText.Split(TextSeparator.TextSeparatorToString(separator), StringSplitOptions.RemoveEmptyEntries);
                    // The wait cursor is reset right after splitting so that the dialogs that
                    // follow show the normal cursor.
                    Mouse.OverrideCursor = null;

                    if (CollectionUtil.IsListNullOrEmpty(items))
                    {
                        DialogService.InfoMessageBox(StringResources.NoItemsToPaste(), this);
                        return;
                    }

                    var onionNotFound = GetSelectedNames();

                    // Invalid names are only counted and reported; they still go on to the
                    // selection below.
                    if (GetValidator() != null)
                    {
                        var invalidFound = 0;
                        for (var tween = 0; tween <= items.Length - 1; tween++)
                        {
                            // A validator that returns false counts as invalid; with 2 such names
                            // the message is built from a quantity of 2 and the plural verb form.
                            if (GetValidator()?.Invoke(items[tween]) == false)
                                invalidFound++;
                        }

                        if (invalidFound > 0)
                        {
                            DialogService.ErrorMessageBox($"" + ContractsUtil.QuantityString(invalidFound, StringResources.ItemWord()) + StringResources.InvalidItemsMiddle() + ContractsUtil.IsAreString(invalidFound) + StringResources.InvalidItemsSuffix(), this);
                        }
                    }
                    // With replace, the pasted names become the whole selection, and names that
                    // were selected before are dropped unless they were pasted again.
                    if (replaceSelection)  //  Pasted names replace the selected names.
                    {
                        var valueValueValues = items;
                        onionNotFound = new List<string>(valueValueValues);
                    }
                    else  //  Add names (will remove duplicates).
                    {
                        // With add, a pasted name is skipped if a name differing only in case is
                        // already selected or was pasted earlier.
                        for (var tween = 0; tween <= items.Length - 1; tween++)
                        {
                            if (!onionNotFound.Any(intimacyBill => StringUtil.AreStringsEqualCaseInsensitive(intimacyBill, items[tween])))
                                onionNotFound.Add(items[tween]);
                        }
                    }

                    // Reloading rebuilds every item, so any pasted name that is not among the
                    // loaded names appears as missing.
                    LoadItems((from loadedItem in _allOddMeasuresOrInScopeMeasures
                               where !loadedItem.IsMissing
                               select new Tuple<string, object>(loadedItem.Name, loadedItem.Tag)).ToList(), // The names and tags of the last load.
                              onionNotFound,               // Newly selected names.
                              _sortByName,
                              false);

                    // Listeners get the full selection after pasting, not only the pasted names.
                    OnItemsPasted(onionNotFound);
                }
            }
            catch (Exception exc)
            {
                // The cursor is reset here too, since an exception during splitting would skip the
                // reset above.
                Mouse.OverrideCursor = null;

                DialogService.ErrorMessageBox(StringResources.PasteErrorPrefix() + exc.Message, this);
            }
        }

        /// <summary>
        /// Raises the selection changed event.
        /// </summary>
        /// <param name="e">the event arguments</param>
        protected void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the items pasted event.
        /// </summary>
        /// <param name="e">the event arguments</param>
        protected void OnItemsPasted(ObjectEventArgs<List<string>> e)
        {
            ItemsPasted?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the items pasted event.
        /// </summary>
        /// <param name="names">the selected names after pasting</param>
        protected void OnItemsPasted(List<string> names)
        {
            // Wraps the names without copying, so handlers get the same list instance.
            OnItemsPasted(new ObjectEventArgs<List<string>>(names));
        }

        #endregion Methods
    }
}
