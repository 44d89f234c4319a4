/*
 * Shows a check list of names with selection state, built on WpfMorphCheckList, which gets text,
 * icon, tooltip and tick state through index-based callbacks. Two lists are kept: AllItems holds
 * every loaded item, and mvarItemsViewer holds the currently visible, filtered and possibly sorted
 * subset. The view shares the same item objects, so a tick in the view also updates AllItems.
 * LoadItems fills AllItems, adding selected names that are absent from the offered names as
 * missing entries, and ApplyFilter rebuilds the view. Selection changes raise SelectionChanged,
 * and EnsureSelection checks a required selection before callers continue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed class SelectionListControl : WpfMorphCheckList
    {
        private bool requireSelection;
        private int? maximumSelectableNames;
        private Func<object, System.Windows.Media.ImageSource> IconGetter;
        private Func<object, string> TooltipGetter;
        public SelectionListControl()
        {
            // Callbacks are wired only outside the designer; in design mode the list stays
            // unconfigured.
            if (!WpfUtil.IsDesignMode())
            {
                SetHeight(16);
                SetLargeImageHeight(16);
                SetTextGetter(MyTextGetter);
                SetIsSelectedGetter(MyIsSelectedGetter);
                // The index refers to the visible view, not to AllItems; because view items are
                // the same objects as in AllItems, a tick survives a later filter change.
                SetIsSelectedSetter(delegate(int index, bool value)
                                                         {
                                                             if (mvarItemsViewer == null)
                                                             {
                                                                 return;
                                                             }
                                                             mvarItemsViewer[index].IsSelected = value;
                                                             OnSelectionChanged(EventArgs.Empty);
                                                         });
                // Missing items always get the question icon; other items get the icon selector's
                // result for their Tag, or no icon if no selector is set.
                SetIconGetter(delegate(int index)
                {
                    if (mvarItemsViewer == null)
                    {
                        return null;
                    }
                    if (mvarItemsViewer[index].IsMissing == true)
                    {
                        return MorphWpfResources.Question16;
                    }
                    else
                        if (GetIconSelector() != null)
                        {
                            return GetIconSelector()(mvarItemsViewer[index].Tag);
                        }
                    return null;
                });
                // Follows the same pattern as the icon: missing items get the missing tag text,
                // and other items get the text selector's result for their Tag, which is stored in
                // TooltipGetter.
                SetTooltipGetter(delegate(int index)
                {
                    if (mvarItemsViewer == null)
                    {
                        return null;
                    }
                    if (mvarItemsViewer[index].IsMissing == true)
                    {
                        return Strings.LogTag_Missing;
                    }
                    else
                        if (GetTextSelector() != null)
                        {
                            return GetTextSelector()(mvarItemsViewer[index].Tag);
                        }
                    return null;
                });
            }
        }
        
        /// <summary>
        /// Read by EnsureSelection; when true, an empty selection is rejected.
        /// </summary>
        public bool RequireSelection
        {
            get => requireSelection;

            set => requireSelection = value;
        }
        
        public int? GetMaximumSelection()
        {
            return maximumSelectableNames;
        }
        public void SetMaximumSelection(int? value)
        {
            maximumSelectableNames = value;
        }
        public string GetEmptyText()
        {
            return emptyText;
        }
        public void SetEmptyText(string text)
        {
            emptyText = text;
        }
        public System.Func<object, System.Windows.Media.ImageSource> GetIconSelector()
        {
            return IconGetter;
        }
        public void SetIconSelector(System.Func<object, System.Windows.Media.ImageSource> getter)
        {
            IconGetter = getter;
        }
        public System.Func<object, string> GetTextSelector()
        {
            return TooltipGetter;
        }
        public void SetTextSelector(System.Func<object, string> getter)
        {
            TooltipGetter = getter;
        }
        /// <summary>
        /// Returned by ResolveGroup as the group for items whose name is the empty string.
        /// </summary>
        private string emptyText = string.Empty;

        /// <summary>
        /// AllItems is the master list. mvarItemsViewer is what the index callbacks read: either
        /// AllItems itself (no filter, no sort) or a new list of the same items.
        /// </summary>
        private List<SelectionItem> AllItems = new System.Collections.Generic.List<SelectionItem>();
        private List<SelectionItem> mvarItemsViewer = new System.Collections.Generic.List<SelectionItem>();
        
        /// <summary>
        /// Rebuilds from scratch and drops any filter text. For example, names {A, B} with selected
        /// {B, C} give A unticked, B ticked, and C ticked and marked missing. Duplicate names
        /// become duplicate items, and a missing name listed twice in selectedNames is added twice.
        /// </summary>
        public void LoadItems(IEnumerable<string> names, IEnumerable<string> selectedNames, bool sortList)
        {
            Reset();
            List<string> NamesList = names.ToList();
            var SelectedHashSet = new HashSet<string>(selectedNames);
            for (int i = 0; i <= NamesList.Count - 1; i++)
            {
                AllItems.Add(new SelectionItem(NamesList[i], ResolveGroup(NamesList[i]), SelectedHashSet.Contains(NamesList[i]), false, null));
            }
            // Show up missing names.
            var SelectableItemsHashSet = new HashSet<string>(NamesList);
            foreach (string SelectedName in selectedNames)
            {
                if (!SelectableItemsHashSet.Contains(SelectedName))
                {
                    AllItems.Add(new SelectionItem(SelectedName, ResolveGroup(SelectedName), true, true, null));
                }
            }
            SetAreAnyNamesMissing(AllItems.Any(e => e.IsMissing));
            ApplyFilter(string.Empty, sortList);
        }
        /// <summary>
        /// Works like the string overload, but each item keeps the tuple's second value as its Tag;
        /// missing items get a null Tag because only their name is known.
        /// </summary>
        public void LoadItems(IEnumerable<Tuple<string, object>> namesAndInformation, IEnumerable<string> selectedNames, bool sortList)
        {
            Reset();
            List<Tuple<string, object>> NamesList = namesAndInformation.ToList();
            var SelectedHashSet = new HashSet<string>(selectedNames);
            for (int i = 0; i <= NamesList.Count - 1; i++)
            {
                AllItems.Add(new SelectionItem(NamesList[i].Item1, ResolveGroup(NamesList[i].Item1), SelectedHashSet.Contains(NamesList[i].Item1), false, NamesList[i].Item2));
            }
            // Show up missing names.
            var SelectableItemsHashSet = new HashSet<string>(NamesList.Select(e => e.Item1));
            foreach (string SelectedName in selectedNames)
            {
                if (!SelectableItemsHashSet.Contains(SelectedName))
                {
                    AllItems.Add(new SelectionItem(SelectedName, ResolveGroup(SelectedName), true, true, null));
                }
            }
            SetAreAnyNamesMissing(AllItems.Any(e => e.IsMissing));
            ApplyFilter(string.Empty, sortList);
        }
        /// <summary>
        /// Selection and missing detection compare whole tuples, which compare by value, so an
        /// entry counts as selected only when both its name and its object equal those of a
        /// selected tuple. A name that matches with a different object yields one unticked item
        /// plus one ticked missing item that keeps the selected tuple's object as its Tag.
        /// </summary>
        public void LoadItems(IEnumerable<Tuple<string, object>> namesAndInformation, IEnumerable<Tuple<string, object>> selectedNamesAndInformation, bool sortList)
        {
            Reset();
            List<Tuple<string, object>> NamesList = namesAndInformation.ToList();
            var SelectedHashSet = new HashSet<Tuple<string, object>>(selectedNamesAndInformation);
            for (int i = 0; i <= NamesList.Count - 1; i++)
            {
                AllItems.Add(new SelectionItem(NamesList[i].Item1, ResolveGroup(NamesList[i].Item1), SelectedHashSet.Contains(NamesList[i]), false, NamesList[i].Item2));
            }
            // Show up missing names.
            var SelectableItemsHashSet = new HashSet<Tuple<string, object>>(NamesList);
            foreach (Tuple<string, object> SelectedName in selectedNamesAndInformation)
            {
                if (!SelectableItemsHashSet.Contains(SelectedName))
                {
                    AllItems.Add(new SelectionItem(SelectedName.Item1, ResolveGroup(SelectedName.Item1), true, true, SelectedName.Item2));
                }
            }
            SetAreAnyNamesMissing(AllItems.Any(e => e.IsMissing));
            ApplyFilter(string.Empty, sortList);
        }
        
        private string MyTextGetter(int index)
        {
            if (mvarItemsViewer == null)
            {
                return string.Empty;
            }
            // The display text is the item's ToString with mnemonic markers and line breaks
            // removed, then formatted as missing when the item is flagged.
            return ContractsUtil.FormatAsMissing(StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(mvarItemsViewer[index].ToString())), mvarItemsViewer[index].IsMissing);
        }
        private bool MyIsSelectedGetter(int index)
        {
            if (mvarItemsViewer == null)
            {
                return false;
            }
            return mvarItemsViewer[index].IsSelected;
        }
        /// <summary>
        /// Returns the empty-text label only for an empty-string name when the label is non-empty;
        /// every other name, including null, gets an empty group.
        /// </summary>
        public string ResolveGroup(string name)
        {
            if (name != String.Empty || string.IsNullOrEmpty(GetEmptyText()))
            {
                return string.Empty;
            }
            return GetEmptyText();
        }

        public bool HasItems()
        {
            return !(CollectionUtil.IsListNullOrEmpty(AllItems));
        }
        /// <summary>
        /// Reads AllItems rather than the view, so selected items hidden by the current filter are
        /// still returned.
        /// </summary>
        public List<string> GetSelectedNames()
        {
            if (AllItems != null)
                return (from e in AllItems
                        where e.IsSelected
                        select e.Name).ToList();
            return new List<string>();
        }
        /// <summary>
        /// Returns tags in AllItems order; they are null for items loaded by the plain-name
        /// overload.
        /// </summary>
        public List<object> GetSelectedTags()
        {
            if (AllItems != null)
                return (from e in AllItems
                        where e.IsSelected
                        select e.Tag).ToList();
            return new List<object>();
        }
        /// <summary>
        /// When a selection is required and nothing in AllItems is selected, runs the optional
        /// Action, flashes the border, shows a message and returns false; otherwise returns true
        /// with no side effects.
        /// </summary>
        public bool EnsureSelection(string ObjectDescription, Action Action)
        {
            if (RequireSelection == true && CollectionUtil.IsListNullOrEmpty(GetSelectedNames()))
            {
                if (Action != null)
                    Action.Invoke();
                FlashBorder();
                MessageBoxService.ShowInformation(Strings.LogMessage_NoNameSelectedForObject(ObjectDescription), this);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Affects only items in the current view, so an active filter limits SelectAll to the
        /// matching names; SelectionChanged fires only if at least one item actually changed.
        /// </summary>
        public void SelectAll()
        {
            if (mvarItemsViewer == null)
                return;
            var bItemsWereNotAllSelected = mvarItemsViewer.Any(e => e.IsSelected == false);
            mvarItemsViewer.ForEach(e => { e.IsSelected = true; });
            LoadItemList(false);
            if (bItemsWereNotAllSelected == true)
            {
                OnSelectionChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Mirrors SelectAll for clearing ticks; the event fires only if some visible item was
        /// ticked.
        /// </summary>
        public void DeselectAll()
        {
            if (mvarItemsViewer == null)
                return;
            var bItemsWereNotAllSelected = mvarItemsViewer.Any(e => e.IsSelected == true);
            mvarItemsViewer.ForEach(e => { e.IsSelected = false; });
            LoadItemList(false);
            if (bItemsWereNotAllSelected == true)
            {
                OnSelectionChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// The index points into AllItems, not the filtered view, and indices outside 0 to Count−1
        /// are ignored without notice.
        /// </summary>
        public void SelectItem(int i)
        {
            if (AllItems == null)
                return;
            if (!NumberUtil.IsBetween(i, 0, AllItems.Count - 1, true, true))
            {
                return;
            }
            var bItemWasNotSelected = AllItems[i].IsSelected == false;
            AllItems[i].IsSelected = true;
            LoadItemList(false);
            if (bItemWasNotSelected == true)
            {
                OnSelectionChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Replaces AllItems with a new empty list and rebuilds the view, leaving an empty list
        /// with no filter and no missing-name flag.
        /// </summary>
        public void Reset()
        {
            AllItems = new List<SelectionItem>();
            SetAreAnyNamesMissing(false);
            ApplyFilter(string.Empty, false);
        }
        public void ApplyFilter(string filterText, bool sortList)
        {
            // Keeps the items whose Name contains the text, ignoring case; null or empty text
            // shows all items.
            if (!(string.IsNullOrEmpty(filterText)))
            {
                mvarItemsViewer = AllItems.Where(e => StringUtil.StringContainsCaseInsensitive(e.Name, filterText)).ToList();
            }
            else
            {
                mvarItemsViewer = AllItems;
            }
            // OrderBy produces a new list, so sorting never reorders AllItems.
            if (sortList == true)
            {
                mvarItemsViewer = mvarItemsViewer.OrderBy(x => x.Name).ToList();
            }
            // The item count is taken from the new view before the list reloads, because every
            // callback indexes into mvarItemsViewer.
            SetItemCount(mvarItemsViewer.Count);
            LoadItemList(true);
        }

        /// <summary>
        /// Occurs when the user changes the selection in the list.
        /// </summary>
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Raises the event on the calling thread; with no subscribers nothing happens.
        /// </summary>
        protected void OnSelectionChanged(EventArgs e)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, e);
        }
    }
}
