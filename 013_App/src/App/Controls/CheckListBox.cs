using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

internal sealed class CheckListBox : ScrollableHost
{
    public CheckListBox()
    {
        // The host callbacks are wired only at run time, so the designer never calls into item
        // data.
        if (!WpfUtil.IsDesignMode())
        {
            aeg(16d);
            aeh(16d);
            aeg(new Func<int, string>(GetItemText));
            aeg(new Func<int, bool>(IsItemChecked));
            aeg(new Action<int, bool>(SetItemChecked));
            aeg(new Func<int, ImageSource>(GetItemImage));
            aej(new Func<int, string>(GetItemToolTip));
        }
    }

    /// <summary>
    /// Gets or sets whether at least one item must be checked.
    /// </summary>
    public bool IsRequired { get; set; }

    private Nullable<int> anchorIndex;

    public Nullable<int> GetAnchorIndex()
    {
        return anchorIndex;
    }


    public void SetAnchorIndex(Nullable<int> index)
    {
        anchorIndex = index;
    }

    private string placeholder = string.Empty;

    public string GetPlaceholder()
    {
        return placeholder;
    }


    public void SetPlaceholder(string text)
    {
        placeholder = text;
    }

    /// <summary>
    /// Gets or sets the function to invoke to set the image for each list box item.
    /// <para>The object that is passed to the function is the Tag property of each list box item.</para>
    /// </summary>
    public Func<object, ImageSource> GetImageSelector()
    {
        return imageSelector;
    }


    public void SetImageSelector(Func<object, ImageSource> selector)
    {
        imageSelector = selector;
    }

    private System.Func<object, ImageSource> imageSelector;

    private List<NamedOption> allItems = [];

    private List<NamedOption> visibleItems = [];

    /// <summary>
    /// Gets or sets the function to invoke to set the text for each list box item.
    /// <para>The object that is passed to the function is the Tag property of each list box item.</para>
    /// </summary>
    public Func<object, string> GetTextSelector()
    {
        return textSelector;
    }


    public void SetTextSelector(Func<object, string> selector)
    {
        textSelector = selector;
    }

    private Func<object, string> textSelector;

    private bool sortItems;

    private IEnumerable<string> sourceItemTexts;

    private IEnumerable<Tuple<string, object>>? sourceTaggedItems;

    /// <summary>
    /// Replaces all content. The checked names may be enumerated twice, so they should not be a
    /// one-shot sequence. Duplicate texts in items each become their own entry.
    /// </summary>
    public void SetItems(IEnumerable<string> items, IEnumerable<string> checkedItems, bool sort)
    {
        ClearItems();

        sortItems = sort;

        sourceItemTexts = items;

        sourceTaggedItems = null;

        List<string> itemList = items.ToList();

        HashSet<string> names = new();
        
        foreach (string name in checkedItems)
        {
            names.Add(name);
        }

        HashSet<string> checkedNames = names;

        for (int index = 0; index < itemList.Count; index++)
        {
            // Source items come first and keep their input order. An item is checked when its text
            // is among the checked names, compared exactly and case-sensitively.
            allItems.Add(new(itemList[index], GetItemDisplay(itemList[index]), checkedNames.Contains(itemList[index]), false, null));
        }

        names = [];

        foreach (string name in itemList)
        {
            names.Add(name);
        }

        HashSet<string> knownNames = names;

        // Checked names absent from the source list are appended after it, checked and flagged.
        // These are the entries the list marks as no longer available.
        foreach (string name in checkedItems)
        {
            if (!knownNames.Contains(name))
            {
                allItems.Add(new(name, GetItemDisplay(name), true, true, null));
            }
        }

        aei(allItems.Any(item => item.acb()));

        ApplyFilter(string.Empty, sortItems, FilterMode.All);

    }

    public void SetTaggedItems(IEnumerable<Tuple<string, object>> items, IEnumerable<string> checkedItems, bool sort, bool forceFlag)
    {
        ClearItems();

        sortItems = sort;

        // The projection is deferred and keeps a reference to the caller's sequence, so a later
        // paste rebuilds from that sequence's contents as they are then. The tagged source is kept
        // as well, so a paste after this overload rebuilds with the same tags.
        sourceItemTexts = items.Select(item => item.Item1);

        sourceTaggedItems = items;

        List<Tuple<string, object>> itemList = items.ToList();

        HashSet<string> names = [];

        foreach (string name in checkedItems)
        {
            names.Add(name);
        }

        HashSet<string> checkedNames = names;

        for (int index = 0; index < itemList.Count; index++)
        {
            allItems.Add(new(itemList[index].Item1, GetItemDisplay(itemList[index].Item1), checkedNames.Contains(itemList[index].Item1), false, itemList[index].Item2));
        }

        names = [];
        
        foreach (string name in itemList.Select(item => item.Item1))
        {
            names.Add(name);
        }

        HashSet<string> knownNames = names;

        foreach (string name in checkedItems)
        {
            if (!knownNames.Contains(name))
            {
                allItems.Add(new(name, GetItemDisplay(name), true, true, null));
            }
        }

        // forceFlag sets this state even when no item is flagged.
        aei(forceFlag || allItems.Any(item => item.acb()));

        ApplyFilter(string.Empty, sortItems, FilterMode.All);
    }

    public void SetItems(IEnumerable<Tuple<string, object>> items, IEnumerable<Tuple<string, object>> checkedItems, bool sort)
    {
        ClearItems();

        sortItems = sort;

        sourceItemTexts = items.Select(item => item.Item1);

        sourceTaggedItems = items;

        List<Tuple<string, object>> itemList = items.ToList();

        // Tuples compare by value on both parts, so a checked entry matches a source item only
        // when its text and its tag are both equal.
        HashSet<Tuple<string, object>> entries = [];

        foreach (Tuple<string, object> entry in checkedItems)
        {
            entries.Add(entry);
        }

        HashSet<Tuple<string, object>> checkedEntries = entries;

        for (int index = 0; index < itemList.Count; index++)
        {
            allItems.Add(new(itemList[index].Item1, GetItemDisplay(itemList[index].Item1), checkedEntries.Contains(itemList[index]), false, itemList[index].Item2));
        }

        entries = [];

        foreach (Tuple<string, object> entry in itemList)
        {
            entries.Add(entry);
        }

        HashSet<Tuple<string, object>> knownEntries = entries;

        foreach (Tuple<string, object> entry in checkedItems)
        {
            if (!knownEntries.Contains(entry))
            {
                // Unlike the other overloads, an unknown checked entry keeps its tag here, so
                // GetCheckedItemTags can still return it.
                allItems.Add(new(entry.Item1, GetItemDisplay(entry.Item1), true, true, entry.Item2));
            }
        }

        aei(allItems.Any(item => item.acb()));

        ApplyFilter(string.Empty, sortItems, FilterMode.All);
    }

    private string GetItemText(int index)
    {
        if (visibleItems == null)
        {
            return string.Empty;
        }

        // The text is stripped of newlines and mnemonic markers to fit a single row. Flagged items
        // are formatted as missing.
        return ContractsUtil.FormatAsMissing(
            StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(visibleItems[index].ToString())),
            visibleItems[index].acb());
    }

    private bool IsItemChecked(int index)
    {
        if (visibleItems == null)
        {
            return false;
        }

        return visibleItems[index].aca();
    }

    private void SetItemChecked(int index, bool isChecked)
    {
        if (visibleItems == null)
        {
            return;
        }

        // This writes through the shared NamedOption, so the checked state also shows in allItems
        // and in the Get…Item results.
        visibleItems[index].aca(isChecked);

        OnChanged(EventArgs.Empty);
    }

    private ImageSource? GetItemImage(int index)
    {
        if (visibleItems == null)
        {
            return null;
        }

        // A flagged item always shows the fixed icon and tooltip, so the image and text selectors
        // never run for it.
        if (visibleItems[index].acb())
        {
            return IconLoader.Load(ResourceStrings.aau(-1182738598));
        }

        if (GetImageSelector() != null)
        {
            return GetImageSelector()(visibleItems[index].Tag);
        }

        return null;
    }

    private string? GetItemToolTip(int index)
    {
        if (visibleItems == null)
        {
            return null;
        }

        if (visibleItems[index].acb())
        {
            return ResourceStrings.aau(-1182738520);
        }

        if (GetTextSelector() != null)
        {
            return GetTextSelector()(visibleItems[index].Tag);
        }

        return null;
    }


    /// <returns>A blank string if <paramref name="name" /> is not the empty string. <br />Or the value of
    /// <see cref="GetPlaceholder" />.</returns>
    public string GetItemDisplay(string name)
    {
        // Only the empty name gets the placeholder as display text. Every other name gets an empty
        // display, and so does everything when no placeholder is set.
        if (name != string.Empty || string.IsNullOrEmpty(GetPlaceholder()))
        {
            return string.Empty;
        }

        return GetPlaceholder();
    }


    /// <summary>
    /// <para>Returns whether the list holds any items.</para>
    /// </summary>
    public bool HasAllItems()
    {
        return CollectionUtil.IsListNullOrEmpty(allItems) == false;
    }


    public bool HasNewItems()
    {
        List<NamedOption> items = allItems;
        if (items == null)
        {
            return false;
        }

        return items.Any(item => item.acb());
    }


    /// <summary>
    /// Returns whether any item is displayed.
    /// </summary>
    public bool HasVisibleItems()
    {
        return CollectionUtil.IsListNullOrEmpty(visibleItems) == false;
    }


    /// <summary>
    /// Returns whether any displayed item is checked.
    /// </summary>
    public bool HasVisibleMarkedItems()
    {
        List<NamedOption> items = visibleItems;
        if (items == null)
        {
            return false;
        }

        return items.Any(item => item.aca());
    }


    /// <summary>
    /// Returns all items.
    /// </summary>
    public List<string> GetAllItemTexts()
    {
        if (allItems == null)
        {
            return [];
        }

        return allItems.Select(item => item.ToString()).ToList();
    }


    /// <summary>
    /// Returns the checked items.
    /// </summary>
    public List<string> GetCheckedItemTexts()
    {
        if (allItems == null)
        {
            return [];
        }

        return allItems.Where(item => item.aca()).Select(item => item.ToString()).ToList();
    }


    /// <summary>
    /// Returns the checked items.
    /// </summary>
    public List<object> GetCheckedItemTags()
    {
        if (allItems == null)
        {
            return [];
        }

        return allItems.Where(item => item.aca()).Select(item => item.Tag).ToList();
    }


    /// <summary>
    /// Returns the currently displayed items.
    /// </summary>
    public List<string> GetVisibleItemTexts()
    {
        if (visibleItems == null)
        {
            return [];
        }

        return visibleItems.Select(item => item.ToString()).ToList();
    }


    /// <summary>
    /// Returns the currently checked items.
    /// </summary>
    public List<string> GetVisibleCheckedTexts()
    {
        if (visibleItems == null)
        {
            return [];
        }

        return visibleItems.Where(item => item.aca()).Select(item => item.ToString()).ToList();
    }


    public bool TryRequireSelection(string caption, Action onMissing)
    {
        // Only the checked state across all items counts, including hidden and flagged ones, not
        // just the displayed items.
        if (IsRequired && CollectionUtil.IsListNullOrEmpty(GetCheckedItemTexts()))
        {
            if (onMissing != null)
            {
                // The callback runs before the focus call and the message, so the caller can first
                // bring this control into view.
                onMissing();
            }

            aeh();

            MessageDialogs.ShowError(ResourceStrings.aau(-1182743280) + caption + ResourceStrings.aau(-1182743196), this);

            return false;
        }

        return true;
    }


    /// <summary>
    /// Checks all items.
    /// </summary>
    public void CheckAllVisible()
    {
        if (visibleItems == null)
        {
            return;
        }

        // First check, detect changes
        bool changed = visibleItems.Any(item => !item.aca());

        visibleItems.ForEach(item => item.aca(true));

        aeg(false);

        // Second check, fire event if changes
        if (changed)
        {
            OnChanged(EventArgs.Empty);
        }
    }


    /// <summary>
    /// Unchecks all items.
    /// </summary>
    public void UncheckAllVisible()
    {
        if (visibleItems == null)
        {
            return;
        }

        // First check, detect changes
        bool changed = visibleItems.Any(item => item.aca());

        visibleItems.ForEach(item => item.aca(false));

        aeg(false);

        // Second check, fire event if changes
        if (changed)
        {
            OnChanged(EventArgs.Empty);
        }
    }


    /// <summary>
    /// Checks the specified <paramref name="index" />.
    /// </summary>
    public void MarkItemChecked(int index)
    {
        if (allItems == null)
        {
            return;
        }

        // An out-of-range index is ignored without an error. The index refers to allItems, not to
        // the filtered visible list.
        if (NumberUtil.IsBetween(index, 0, allItems.Count - 1) == false)
        {
            return;
        }

        // First check, detect changes
        bool changed = allItems[index].aca() == false;

        allItems[index].aca(true);

        aeg(false);

        // Second check, fire event if changes
        if (changed)
        {
            OnChanged(EventArgs.Empty);
        }
    }


    /// <summary>
    /// Checks all the displayed items. Does not raise the <see cref="ItemsPasted" /> event.
    /// </summary>
    public void ResetVisibleItems()
    {
        if (visibleItems == null)
        {
            return;
        }

        // Unlike CheckAllVisible, this raises Changed even when every visible item was already
        // checked.
        visibleItems.ForEach(item => item.aca(true));

        aeg(false);

        OnChanged(EventArgs.Empty);
    }


    public void ClearItems()
    {
        allItems = [];

        aei(false);

        // Sorting is off here because the list is empty. It also makes visibleItems the new empty
        // list, so the old items cannot stay visible.
        ApplyFilter(string.Empty, false, FilterMode.All);
    }

    /// <summary>
    /// Filters the displayed items.
    /// </summary>
    /// <param name="filter">Filter to apply | Empty = All.</param>
    /// <param name="sort">Sort by names of items.</param>
    /// <param name="mode">Which items to keep by their state.</param>
    public void ApplyFilter(string filter, bool sort, FilterMode mode)
    {
        if (string.IsNullOrEmpty(filter) == false)
        {
            // The match is case-insensitive and against the item text. The result is a new list,
            // but the NamedOption objects are shared, so toggling a visible item also changes it
            // in allItems.
            visibleItems = allItems.Where(item => item.ToString().Contains(filter, StringComparison.OrdinalIgnoreCase)).ToList();
        }
        else
        {
            // With no text filter, visibleItems is the same list instance as allItems until a
            // later step copies it.
            visibleItems = allItems;
        }

        if (mode == FilterMode.Checked)
        {
            visibleItems = visibleItems.Where(item => item.aca()).ToList();
        }
        else if (mode == FilterMode.Unchecked)
        {
            visibleItems = visibleItems.Where(item => !item.aca()).ToList();
        }
        else if (mode == FilterMode.New)
        {
            visibleItems = visibleItems.Where(item => item.acb()).ToList();
        }

        if (sort)
        {
            // OrderBy is stable and uses the current culture's string comparison, so equal texts
            // keep their prior relative order.
            visibleItems = visibleItems.OrderBy(item => item.ToString()).ToList();
        }

        // The host gets the new row count before the refresh, and the item callbacks index
        // visibleItems with it. Any change to visibleItems must be followed by this call, or the
        // host can read indexes past the end.
        aeg(visibleItems.Count);
        aeg(true);
    }


    private string pasteTitle = string.Empty;

    public string GetPasteTitle()
    {
        return pasteTitle;
    }


    public void SetPasteTitle(string title)
    {
        pasteTitle = title;
    }

    private string pasteMessage = string.Empty;

    public string GetPasteMessage()
    {
        return pasteMessage;
    }


    public void SetPasteMessage(string message)
    {
        pasteMessage = message;
    }

    /// <summary>
    /// Gets whether the clipboard contains text.
    /// </summary>
    public static bool ClipboardHasText()
    {
        return WpfUtil.ClipboardContainsText();
    }


    private Func<string, bool>? itemFilter;

    /// <summary>
    /// Gets or sets the Func to invoke to check clipboard items.
    /// </summary>
    public Func<string, bool>? GetItemFilter()
    {
        return itemFilter;
    }


    public void SetItemFilter(Func<string, bool>? filter)
    {
        itemFilter = filter;
    }


    /// <summary>
    /// Checks the items read from the text clipboard.
    /// </summary>
    public void PasteFromClipboard()
    {
        if (ClipboardHasText() == false)
        {
            return;
        }

        try
        {
            if (TextSeparatorDialog.PromptSeparator(out Morph.CSContracts.TextSeparatorType separatorType, out bool replace, GetPasteTitle(), GetPasteMessage(), Window.GetWindow(this)) == false)
            {
                return;
            }

            string text = Clipboard.GetText();

            if (string.IsNullOrEmpty(text) == false)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // RemoveEmptyEntries drops blank pieces from doubled separators or a trailing
                // separator. For example, "a\n\nb\n" split on a newline gives two lines, "a" and
                // "b".
                string[] lines = text.Split(TextSeparator.TextSeparatorToString(separatorType), StringSplitOptions.RemoveEmptyEntries);

                Mouse.OverrideCursor = null;

                // Reached when the text held only separators, so every piece was empty.
                if (CollectionUtil.IsListNullOrEmpty(lines))
                {
                    MessageDialogs.ShowError(ResourceStrings.aau(-1182738890), this);
                    
                    return;
                }

                List<string> checkedTexts = GetCheckedItemTexts();

                GetAllItemTexts();

                if (GetItemFilter() != null)
                {
                    int invalidCount = 0;

                    // Lines the filter rejects are counted and reported, and stop the paste, so
                    // no rejected line ends up checked.
                    for (int index = 0; index <= lines.Length - 1; index++)
                    {
                        if (GetItemFilter()?.Invoke(lines[index]) == false)
                        {
                            invalidCount++;
                        }
                    }

                    if (invalidCount > 0)
                    {
                        MessageDialogs.ShowError($"{ResourceStrings.aau(-1182738930)}{ContractsUtil.QuantityString(invalidCount, ResourceStrings.aau(-1182738879))}{ResourceStrings.aau(-1182738867)}{ContractsUtil.IsAreString(invalidCount)}{ResourceStrings.aau(-1182738783)}", this);
                        return;
                    }
                }

                // Replace keeps only the pasted lines as the checked set. The union keeps the
                // current checked texts and appends each pasted line not already present, so a
                // line pasted twice is added once.
                if (replace)
                {
                    checkedTexts =
                    [
                        ..lines
                    ];
                }
                else
                {
                    // union
                    for (int index = 0; index <= lines.Length - 1; index++)
                    {
                        if (checkedTexts.Any(line => line == lines[index]) == false)
                        {
                            checkedTexts.Add(lines[index]);
                        }
                    }
                }

                // Rebuilds every item from the stored source texts with the merged names checked.
                // Pasted lines that match no source item come back flagged and checked, so the
                // clipboard can add entries as well as check them.
                if (sourceTaggedItems != null)
                {
                    SetTaggedItems(sourceTaggedItems, checkedTexts, sortItems, false);
                }
                else
                {
                    SetItems(sourceItemTexts, checkedTexts, sortItems);
                }

                RaiseItemsChanged(checkedTexts);
            }
        }
        catch (Exception exception)
        {
            Mouse.OverrideCursor = null;

            MessageDialogs.ShowError(ResourceStrings.aau(-1182741954) + exception.Message, this);
        }
    }

    /// <summary>
    /// Raised when one or more check boxes are toggled.
    /// </summary>
    public event EventHandler? Changed;


    /// <summary>
    /// Raised when the content is checked from clipboard.
    /// </summary>
    public event ObjectEventHandler<List<string>>? ItemsPasted;


    protected void OnChanged(EventArgs e)
    {
        Changed?.Invoke(this, e);
    }

    protected void OnItemsChanged(ObjectEventArgs<List<string>> e)
    {
        ItemsPasted?.Invoke(this, e);
    }

    protected void RaiseItemsChanged(List<string> items)
    {
        OnItemsChanged(new ObjectEventArgs<List<string>>(items));
    }
}
