/*
 * Shows a checkable list of named entries in a scrolling grid host. Entries that were selected but
 * are absent from the source list are kept as "missing" rows. Each LoadItems overload builds the
 * full item list, and ApplyFilter derives the shown rows from it by name filter, view mode and
 * optional sort, then gives the host a row count. The host calls back through the providers set in
 * the constructor, passing shown-row indices. Both lists hold the same item objects, so a check
 * made on a shown row also updates the full list. Pasting rebuilds everything through LoadItems
 * with a merged selection and raises ItemsPasted; selection edits raise SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Keeps all list state itself: the host only knows a row count and asks, per row index, for
    /// text, image, enabled state and check changes.
    /// </summary>
    internal sealed class SelectionListControl : ScrollGridHostControl
    {
        #region Auto Properties

        public bool IsRequired
        {
            get => isRequired;
            set => isRequired = value;
        }
        /// <summary>
        /// Read only by EnsureSelectionMade; while false, an empty selection passes that check.
        /// </summary>
        private bool isRequired;

        public int? GetSelectionLimit()
        {
            return selectionLimit;
        }

        public void SetSelectionLimit(int? value)
        {
            selectionLimit = value;
        }
        private int? selectionLimit;

        public string GetMissingText()
        {
            return missingText;
        }

        public void SetMissingText(string value)
        {
            missingText = value;
        }
        /// <summary>
        /// Text given to an item whose name is empty; see ResolveMissingText.
        /// </summary>
        private string missingText = string.Empty;

        /// <summary>
        /// Every loaded item in load order: source entries first, then missing selections.
        /// GetSelectedNames and similar queries read this list, so they include items hidden by the
        /// current filter.
        /// </summary>
        private List<SelectableItem> allItems = new List<SelectableItem>();

        /// <summary>
        /// The rows the host draws, in row order. With no filter, view mode or sort, this is the
        /// allItems list object itself.
        /// </summary>
        private List<SelectableItem> visibleItems = new List<SelectableItem>();

        public Func<object, ImageSource> GetIconSelector()
        {
            return iconSelector;
        }

        public void SetIconSelector(Func<object, ImageSource> value)
        {
            iconSelector = value;
        }
        /// <summary>
        /// Gives a row image from an item's tag; asked only for rows that are not missing.
        /// </summary>
        private Func<object, ImageSource> iconSelector;

        public Func<object, string> GetLabelSelector()
        {
            return labelSelector;
        }

        public void SetLabelSelector(Func<object, string> value)
        {
            labelSelector = value;
        }
        /// <summary>
        /// Gives row text from an item's tag; asked only for rows that are not missing.
        /// </summary>
        private Func<object, string> labelSelector;
        #endregion

        public SelectionListControl()
        {
            if (WpfUtil.IsDesignMode() == false)
            {
                // The providers below take indices into visibleItems; these stay in range because
                // ApplyFilter resets the row count whenever it replaces that list.
                SetColumnWidth(16.0);
                SetRowHeight(16.0);
                SetCellTextProvider((int index) => GetCellText(index));
                // A row reports enabled exactly when its item is selected.
                SetRowEnabledProvider((int index) => visibleItems != null && visibleItems[index].IsSelected);
                SetRowCheckedHandler((index, isChecked) => OnRowChecked(index, isChecked));
                SetRowImageProvider((int index) => GetRowImage(index));
                SetRowTextProvider((int index) => GetRowText(index));
            }
        }

        /// <summary>
        /// Every load starts from an empty list. The sort flag is kept so that a paste can rebuild
        /// the list the same way.
        /// </summary>
        public void LoadItems(IEnumerable<string> names, IEnumerable<string> selectedNames, bool sort)
        {
            ResetItems();
            sortItems = sort;

            // Selection is matched by exact, case-sensitive name, and a name listed twice in names
            // gives two rows sharing the same selection state.
            var selectedSet = selectedNames.ToHashSet();
            var nameList = names.ToList();
            for (int i = 0; i < nameList.Count; i++)
            {
                allItems.Add(new SelectableItem(nameList[i], ResolveMissingText(nameList[i]), selectedSet.Contains(nameList[i]), false, null));
            }

            // Selected names not among names are appended as selected missing rows with no tag.
            // The loop walks selectedNames rather than a set, so a missing name given twice yields
            // two rows.
            var knownNames = nameList.ToHashSet();
            foreach (var name in selectedNames)
            {
                if (knownNames.Contains(name) == false)
                {
                    allItems.Add(new SelectableItem(name, ResolveMissingText(name), true, true, null));
                }
            }

            // Missing rows switch on the host flag that GetHasImages reports, so their image can
            // be drawn.
            SetAllowsSorting(allItems.Any(item => item.IsMissing));
            ApplyFilter(string.Empty, sortItems, CellViewMode.All);
        }

        public void LoadItems(IEnumerable<Tuple<string, object>> items, IEnumerable<string> selectedNames, bool sort, bool allowSorting)
        {
            ResetItems();
            sortItems = sort;

            var selectedSet = selectedNames.ToHashSet();
            var itemList = items.ToList();
            for (int i = 0; i < itemList.Count; i++)
            {
                allItems.Add(new SelectableItem(itemList[i].Item1, ResolveMissingText(itemList[i].Item1), selectedSet.Contains(itemList[i].Item1), false, itemList[i].Item2));
            }

            // Same scheme as the name-only overload, but tags come from the tuples and missing
            // rows get no tag.
            var knownNames = (from item in itemList select item.Item1).ToHashSet();
            foreach (var name in selectedNames)
            {
                if (knownNames.Contains(name) == false)
                {
                    allItems.Add(new SelectableItem(name, ResolveMissingText(name), true, true, null));
                }
            }

            // allowSorting can force the flag on without missing rows; the paste rebuild passes
            // false here.
            SetAllowsSorting(allowSorting || allItems.Any(item => item.IsMissing));
            ApplyFilter(string.Empty, sortItems, CellViewMode.All);
        }

        public void LoadItems(IEnumerable<Tuple<string, object>> items, IEnumerable<Tuple<string, object>> selectedItems, bool sort)
        {
            ResetItems();
            sortItems = sort;

            // Matching uses whole tuples, and Tuple equality compares both name and tag, so an
            // entry whose name matches but whose tag is not Equal stays unselected while the
            // selected tuple is appended as a missing row with its own tag.
            var selectedSet = selectedItems.ToHashSet();
            var itemList = items.ToList();
            for (int i = 0; i < itemList.Count; i++)
            {
                allItems.Add(new SelectableItem(itemList[i].Item1, ResolveMissingText(itemList[i].Item1), selectedSet.Contains(itemList[i]), false, itemList[i].Item2));
            }

            var knownItems = itemList.ToHashSet();
            foreach (var selected in selectedItems)
            {
                if (knownItems.Contains(selected) == false)
                {
                    allItems.Add(new SelectableItem(selected.Item1, ResolveMissingText(selected.Item1), true, true, selected.Item2));
                }
            }

            SetAllowsSorting(allItems.Any(item => item.IsMissing));
            ApplyFilter(string.Empty, sortItems, CellViewMode.All);
        }

        private string GetCellText(int index)
        {
            if (visibleItems == null) return string.Empty;

            // Row text is the item's string form passed through RemoveMnemonic, RemoveNewLines and
            // then FormatAsMissing, which is told whether the item is missing.
            return visibleItems[index].ToString().RemoveMnemonic().RemoveNewLines().FormatAsMissing(visibleItems[index].IsMissing);
        }

        private void OnRowChecked(int index, bool isChecked)
        {
            if (visibleItems == null) return;

            // The item is shared with allItems, so this one assignment updates the full list; the
            // event is raised without comparing with the old state.
            visibleItems[index].IsSelected = isChecked;

            OnSelectionChanged(EventArgs.Empty);
        }

        private ImageSource GetRowImage(int index)
        {
            if (visibleItems == null) return null!;
            // Missing rows get the fixed resource image and skip the icon selector; with no
            // selector, other rows get null.
            if (visibleItems[index].IsMissing)
            {
                return ResourceLoader.GetImage(ResourceStrings.ResolveString(548664447));
            }

            if (GetIconSelector() != null)
            {
                return GetIconSelector()(visibleItems[index].Tag);
            }

            return null!;
        }

        private string GetRowText(int index)
        {
            if (visibleItems == null) return null!;
            // Missing rows get the fixed resource text; with no label selector, other rows get
            // null.
            if (visibleItems[index].IsMissing)
            {
                return ResourceStrings.ResolveString(548547850);
            }

            if (GetLabelSelector() != null)
            {
                return GetLabelSelector()(visibleItems[index].Tag);
            }

            return null!;
        }

        public string ResolveMissingText(string name)
        {
            // An empty name is replaced by the missing text when one is set; any nonempty name, or
            // any name while no missing text is set, yields an empty string.
            if (name != string.Empty || string.IsNullOrEmpty(GetMissingText())) return string.Empty;
            return GetMissingText();
        }

        /// <summary>
        /// The host's first-row focus (its ClearRows), as the required-selection check uses it.
        /// </summary>
        public void FocusList() => ClearRows();

        /// <summary>
        /// Whether rows show their image: the host's flag that missing rows also switch on.
        /// </summary>
        public bool GetHasImages() => GetAllowsSorting();

        /// <summary>
        /// LoadItems and ResetItems set this same flag themselves, so a value set here lasts only
        /// until the next load or paste.
        /// </summary>
        public void SetHasImages(bool value) => SetAllowsSorting(value);

        public bool HasItems()
        {
            return allItems.IsListNullOrEmpty() == false;
        }

        public bool HasMissingItems()
        {
            var items = allItems;
            if (items == null) return false;
            return items.Any(item => item.IsMissing);
        }

        public bool HasVisibleItems()
        {
            return visibleItems.IsListNullOrEmpty() == false;
        }

        public bool HasSelectedVisible()
        {
            var items = visibleItems;
            if (items == null) return false;
            return items.Any(item => item.IsSelected);
        }

        public List<string> GetItemNames()
        {
            if (allItems == null) return [];
            return (from item in allItems select item.Name).ToList();
        }

        /// <summary>
        /// Reads allItems, so selections hidden by the filter count; GetSelectedVisibleNames covers
        /// shown rows only.
        /// </summary>
        public List<string> GetSelectedNames()
        {
            if (allItems == null) return [];
            return (from item in allItems where item.IsSelected select item.Name).ToList();
        }

        public List<object> GetSelectedTags()
        {
            if (allItems == null) return new List<object>();
            return (from item in allItems where item.IsSelected select item.Tag).ToList();
        }

        public List<string> GetVisibleNames()
        {
            if (visibleItems == null) return [];
            return (from item in visibleItems select item.Name).ToList();
        }

        public List<string> GetSelectedVisibleNames()
        {
            if (visibleItems == null) return [];
            return (from item in visibleItems where item.IsSelected select item.Name).ToList();
        }

        public bool EnsureSelectionMade(string caption, Action onMissingSelection)
        {
            // The check counts every selected item, visible or not, so a selection hidden by the
            // filter still passes.
            if (IsRequired && GetSelectedNames().IsListNullOrEmpty())
            {
                // The callback runs before the first-row focus and the error, and false is
                // returned so the caller can stop; the caption sits between two resource strings.
                onMissingSelection?.Invoke();
                ClearRows();
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548572679) + caption + ResourceStrings.ResolveString(548572723), this);
                return false;
            }

            return true;
        }

        public void SelectAll()
        {
            if (visibleItems == null) return;
            // Measured before the loop, so SelectionChanged fires only if some shown row actually
            // changes; rows hidden by the filter keep their state.
            var changed = visibleItems.Any(item => item.IsSelected == false);
            visibleItems.ForEach(item => item.IsSelected = true);
            // Bulk changes disable the headers; only ApplyFilter turns them back on.
            SetHeadersEnabled(false);

            if (changed) OnSelectionChanged(EventArgs.Empty);
        }

        public void DeselectAll()
        {
            if (visibleItems == null) return;
            var changed = visibleItems.Any(item => item.IsSelected);
            visibleItems.ForEach(item => item.IsSelected = false);
            SetHeadersEnabled(false);

            if (changed) OnSelectionChanged(EventArgs.Empty);
        }

        private bool sortItems;

        public void SelectItem(int index)
        {
            if (allItems == null) return;
            // Unlike the other selection methods, this index is into allItems, not the shown rows;
            // an index failing the range check changes nothing and raises no event.
            if (index.IsBetween(0, allItems.Count - 1) == false) return;

            var changed = allItems[index].IsSelected == false;
            allItems[index].IsSelected = true;

            SetHeadersEnabled(false);

            if (changed) OnSelectionChanged(EventArgs.Empty);
        }

        public void InvertSelection()
        {
            if (visibleItems == null) return;
            // Raises SelectionChanged unconditionally, even when no rows are shown.
            visibleItems.ForEach(item => item.IsSelected = !item.IsSelected);
            SetHeadersEnabled(false);
            OnSelectionChanged(EventArgs.Empty);
        }

        public void ResetItems()
        {
            // A fresh empty list, which ApplyFilter then also makes the visible list, giving zero
            // rows.
            allItems = [];
            SetAllowsSorting(false);
            ApplyFilter(string.Empty, false, CellViewMode.All);
        }

        public void ApplyFilter(string filter, bool sort, CellViewMode viewMode)
        {
            // Keeps items whose name contains the filter ignoring case; an empty filter reuses
            // allItems itself until a view mode or sort copies it.
            if (string.IsNullOrEmpty(filter) == false)
            {
                visibleItems = allItems.Where(item => StringUtil.StringContainsCaseInsensitive(item.Name, filter)).ToList();
            }
            else
            {
                visibleItems = allItems;
            }

            // View modes narrow the text-filtered result; any other mode, such as All, keeps it
            // whole.
            if (viewMode == CellViewMode.Selected)
            {
                visibleItems = visibleItems.Where(item => item.IsSelected).ToList();
            }
            else if (viewMode == CellViewMode.Unselected)
            {
                visibleItems = visibleItems.Where(item => item.IsSelected == false).ToList();
            }
            else if (viewMode == CellViewMode.Missing)
            {
                visibleItems = visibleItems.Where(item => item.IsMissing).ToList();
            }

            if (sort)
            {
                // OrderBy is stable, so items with equal names keep their load order.
                visibleItems = visibleItems.OrderBy(item => item.Name).ToList();
            }

            SetRowCount(visibleItems.Count);
            SetHeadersEnabled(true);
        }

        public string GetDialogTitle()
        {
            return dialogTitle;
        }

        public void SetDialogTitle(string value)
        {
            dialogTitle = value;
        }
        private string dialogTitle = string.Empty;

        public string GetDialogMessage()
        {
            return dialogMessage;
        }

        public void SetDialogMessage(string value)
        {
            dialogMessage = value;
        }
        private string dialogMessage = string.Empty;

        public static bool CanPasteFromClipboard()
        {
            return WpfUtil.ClipboardContainsText();
        }

        public Func<string, bool> GetPasteFilter()
        {
            return pasteFilter;
        }

        public void SetPasteFilter(Func<string, bool> value)
        {
            pasteFilter = value;
        }
        /// <summary>
        /// Returns false for a pasted part that is not allowed; a single such part aborts the whole
        /// paste.
        /// </summary>
        private Func<string, bool> pasteFilter;

        public void PasteFromClipboard()
        {
            if (CanPasteFromClipboard() == false) return;

            try
            {
                // The dialog supplies the separator and whether the paste replaces or extends the
                // selection; cancelling leaves everything unchanged.
                if (App.Controls.TextSeparatorDialog.PromptSeparator(out var separator, out var replaceSelection, GetDialogTitle(), GetDialogMessage(),
                    Window.GetWindow(this)) == false) return;

                var text = Clipboard.GetText();
                if (string.IsNullOrEmpty(text) == false)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Empty pieces between adjacent separators are dropped, so text made only of
                    // separators yields no parts and the information message.
                    var parts = text.Split(TextSeparator.TextSeparatorToString(separator), StringSplitOptions.RemoveEmptyEntries);
                    Mouse.OverrideCursor = null;

                    if (parts.IsListNullOrEmpty())
                    {
                        MessageDialogs.ShowInformation(ResourceStrings.ResolveString(548571144), this);
                        return;
                    }

                    // Read before any change, so a rejected paste keeps the old selection. Missing
                    // rows survive only while selected, because the rebuild keeps non-missing
                    // items and recreates missing ones from this list.
                    var selectedNames = GetSelectedNames();
                    GetItemNames();
                    if (GetPasteFilter() != null)
                    {
                        int invalidCount = 0;
                        for (int i = 0; i < parts.Length; i++)
                        {
                            if (GetPasteFilter()(parts[i]) == false)
                            {
                                invalidCount++;
                            }
                        }

                        // Every part is tested first; any failures show one error with their
                        // count, and nothing is selected.
                        if (invalidCount > 0)
                        {
                            MessageDialogs.ShowError($"{ResourceStrings.ResolveString(548573217)}{invalidCount.QuantityString(ResourceStrings.ResolveString(548604265))}{ResourceStrings.ResolveString(548575216)}{invalidCount.IsAreString()}{ResourceStrings.ResolveString(548575132)}",
                                this);
                            return;
                        }
                    }

                    if (replaceSelection)
                    {
                        // Replace mode drops the old selection, including missing rows absent from
                        // the paste; parts are later matched to items case-sensitively.
                        selectedNames = parts.ToList();
                    }
                    else
                    {
                        for (int index = 0; index < parts.Length; index++)
                        {
                            // Parts already selected are skipped when equal ignoring case, and
                            // each added part joins the list, so repeats in the paste are added
                            // once. Example: selection [Alpha] with parts [alpha, Beta, Beta]
                            // becomes [Alpha, Beta].
                            if (selectedNames.Any(name => name.AreStringsEqualCaseInsensitive(parts[index])) == false)
                            {
                                selectedNames.Add(parts[index]);
                            }
                        }
                    }

                    // This rebuilds every item from the names and tags of the loaded items.
                    // Pasted names that are not among them come back as missing rows at the
                    // end of the list.
                    LoadItems((from item in allItems where !item.IsMissing select new Tuple<string, object>(item.Name, item.Tag)).ToList(), selectedNames, sortItems, false);
                    // The reload has applied an empty filter in view mode All, so every row is
                    // shown; the event carries the merged list, including names that became
                    // missing rows.
                    OnItemsPasted(selectedNames);
                }
            }
            catch (Exception ex)
            {
                // The wait cursor is cleared here too, since an exception during the split would
                // otherwise leave it on.
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548604150) + ex.Message, this);
            }
        }

        /// <summary>
        /// Raised by row checks and the bulk selection methods; SelectItem, SelectAll and
        /// DeselectAll raise it only on an actual change, and loads never raise it.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Raised after a paste with the selected name list that the rebuild used.
        /// </summary>
        public event ObjectEventHandler<List<string>> ItemsPasted;

        protected void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        protected void OnItemsPasted(ObjectEventArgs<List<string>> e)
        {
            ItemsPasted?.Invoke(this, e);
        }

        protected void OnItemsPasted(List<string> names)
        {
            OnItemsPasted(new ObjectEventArgs<List<string>>(names));
        }
    }
}
