using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Controls;
using Morph.Wpf.Common.Themes;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

#nullable disable
namespace Views
{
  /// <summary>
  /// Keeps two lists. allItems holds every loaded item, and visibleItems is the filtered and sorted
  /// view of it. Every row index the grid passes to the callbacks below is an index into
  /// visibleItems, not allItems.
  /// </summary>
  internal sealed class SelectionListBox : 
    ScrollingGridHost
  {
    private bool requireSelection;
    private int? selectionLimit;
    private string missingText = string.Empty;
    private List<SelectableItem> allItems = new List<SelectableItem>();
    private List<SelectableItem> visibleItems = new List<SelectableItem>();
    private Func<object, ImageSource> iconSelector;
    private Func<object, string> textSelector;
    private bool sortItems;
    private IEnumerable<string> sourceNames;
    private string pasteTitle = string.Empty;
    private string pastePrompt = string.Empty;
    private Func<string, bool> itemValidator;
    private EventHandler selectionChangedHandler;
    private ObjectEventHandler<List<string>> itemsPastedHandler;

    public SelectionListBox()
    {
      // The designer gets no callbacks or sizing, which keeps design-time rendering away from item
      // data.
      if (WpfUtil.IsDesignMode())
        return;
      this.SetRowHeight(16.0);
      this.SetColumnWidth(16.0);
      this.SetTextFormatter(new Func<int, string>(this.GetItemText));
      this.SetEnabledPredicate(new Func<int, bool>(this.IsItemSelected));
      // Both lists hold the same item objects, so setting IsSelected through the visible row also
      // changes the entry in allItems. Selection survives a later change of filter.
      this.SetRowAction((Action<int, bool>) ((b, d) =>
      {
        if (this.visibleItems == null)
          return;
        this.visibleItems[b].IsSelected = d;
        this.OnSelectionChanged(EventArgs.Empty);
      }));
      this.SetImageProvider((Func<int, ImageSource>) (b =>
      {
        if (this.visibleItems == null)
          return (ImageSource) null;
        // A missing item always shows the warning image, and the icon selector is not called for
        // it.
        return this.visibleItems[b].IsMissing ? ResourceImages.iss("WarningError") : (this.GetIconSelector() == null ? (ImageSource) null : this.GetIconSelector()(this.visibleItems[b].Tag));
      }));
      this.SetTooltipProvider(new Func<int, string>(this.GetItemTooltip));
    }

    public bool RequireSelection
    {
      get => this.requireSelection;
      set => this.requireSelection = value;
    }

    public int? GetSelectionLimit() => this.selectionLimit;

    public void SetSelectionLimit(int? b) => this.selectionLimit = b;

    /// <summary>Gets the text shown for an item with an empty name.</summary>
    public string GetMissingText() => this.missingText;

    /// <summary>Sets the text shown for an item with an empty name.</summary>
    public void SetMissingText(string b) => this.missingText = b;

    /// <summary>Gets the function to be used to get the icon of an item,
    /// or null if there is none.</summary>
    public Func<object, ImageSource> GetIconSelector() => this.iconSelector;

    /// <summary>Sets the function to be used to get the icon of an item,
    /// or null if there is none.</summary>
    public void SetIconSelector(Func<object, ImageSource> b) => this.iconSelector = b;

    /// <summary>Gets the function to be used to get the tooltip of an item.</summary>
    public Func<object, string> GetTextSelector() => this.textSelector;

    /// <summary>Sets the function to be used to get the tooltip of an item.</summary>
    public void SetTextSelector(Func<object, string> b) => this.textSelector = b;

    /// <summary>
    /// Loads the items. Names in the second list are selected;
    /// those not found in the first list are added as missing.
    /// </summary>
    public void LoadItems(IEnumerable<string> b, IEnumerable<string> d, bool e)
    {
      this.ClearItems();
      this.sortItems = e;
      this.sourceNames = b;
      HashSet<string> stringSet = new HashSet<string>();
      // Duplicate selected names collapse into the set. Duplicate source names still produce one
      // row each.
      foreach (string x in d)
      {
        string str = x;
        stringSet.Add(str);
      }
      // The names are read into a list once here. sourceNames keeps the original sequence, and
      // that sequence is enumerated again when a paste reloads the list.
      List<string> list1 = ((IEnumerable<string>) b).ToList<string>();
      HashSet<string> existing = stringSet;
      for (int index = 0; index <= list1.Count - 1; ++index)
        this.allItems.Add(new SelectableItem(list1[index], this.GetMissingValue(list1[index]), existing.Contains(list1[index]), false, null));
      stringSet = new HashSet<string>();
      foreach (string ds in list1)
      {
        string str = ds;
        stringSet.Add(str);
      }
      HashSet<string> hashSet = stringSet;
      // Selected names that are not among the source names are appended after all source items,
      // marked both selected and missing.
      foreach (string y in d)
      {
        if (!hashSet.Contains(y))
          this.allItems.Add(new SelectableItem(y, this.GetMissingValue(y), true, true, null));
      }
      this.SetShowGridlines(this.allItems.Any<SelectableItem>((Func<SelectableItem, bool>) (c => c.IsMissing)));
      this.ApplyFilter(string.Empty, this.sortItems, FilterMode.All);
    }

    /// <summary>
    /// Loads tagged items. Names in the second list are selected;
    /// those not found in the first list are added as missing.
    /// </summary>
    public void LoadTaggedItemsByName(IEnumerable<Tuple<string, object>> b, IEnumerable<string> d, bool e, bool r)
    {
      this.ClearItems();
      this.sortItems = e;
      // This Select is deferred, so sourceNames re-reads the tuples each time it is enumerated,
      // such as during a paste reload.
      this.sourceNames = b.Select<Tuple<string, object>, string>((Func<Tuple<string, object>, string>) (c => c.Item1));
      HashSet<string> stringSet = new HashSet<string>();
      foreach (string on in d)
      {
        string str = on;
        stringSet.Add(str);
      }
      List<Tuple<string, object>> list = b.ToList<Tuple<string, object>>();
      HashSet<string> existing = stringSet;
      for (int index = 0; index <= list.Count - 1; ++index)
        this.allItems.Add(new SelectableItem(list[index].Item1, this.GetMissingValue(list[index].Item1), existing.Contains(list[index].Item1), false, list[index].Item2));
      stringSet = new HashSet<string>();
      foreach (string str in list.Select<Tuple<string, object>, string>((Func<Tuple<string, object>, string>) (c => c.Item1)))
      {
        string on = str;
        stringSet.Add(on);
      }
      HashSet<string> hashSet = stringSet;
      foreach (string y in d)
      {
        if (!hashSet.Contains(y))
          this.allItems.Add(new SelectableItem(y, this.GetMissingValue(y), true, true, null));
      }
      // Passing true for the last argument shows gridlines even when no item is missing.
      this.SetShowGridlines(r || this.allItems.Any<SelectableItem>((Func<SelectableItem, bool>) (c => c.IsMissing)));
      this.ApplyFilter(string.Empty, this.sortItems, FilterMode.All);
    }

    /// <summary>
    /// Loads tagged items. Items in the second list are selected;
    /// those not found in the first list are added as missing.
    /// </summary>
    public void LoadItems(IEnumerable<Tuple<string, object>> b, IEnumerable<Tuple<string, object>> d, bool e)
    {
      this.ClearItems();
      this.sortItems = e;
      this.sourceNames = b.Select<Tuple<string, object>, string>((Func<Tuple<string, object>, string>) (c => c.Item1));
      HashSet<Tuple<string, object>> tupleSet = new HashSet<Tuple<string, object>>();
      foreach (Tuple<string, object> x in d)
      {
        Tuple<string, object> tuple = x;
        tupleSet.Add(tuple);
      }
      List<Tuple<string, object>> list = b.ToList<Tuple<string, object>>();
      HashSet<Tuple<string, object>> existing = tupleSet;
      // Tuple equality compares both Item1 and Item2. For example, ("a", tag1) counts as selected
      // only if the second list holds a tuple with "a" and a tag equal to tag1. A matching name
      // with a different tag is added again as a missing item.
      for (int index = 0; index <= list.Count - 1; ++index)
        this.allItems.Add(new SelectableItem(list[index].Item1, this.GetMissingValue(list[index].Item1), existing.Contains(list[index]), false, list[index].Item2));
      tupleSet = new HashSet<Tuple<string, object>>();
      foreach (Tuple<string, object> id in list)
      {
        Tuple<string, object> tuple = id;
        tupleSet.Add(tuple);
      }
      HashSet<Tuple<string, object>> hashSet = tupleSet;
      foreach (Tuple<string, object> x in d)
      {
        if (!hashSet.Contains(x))
          this.allItems.Add(new SelectableItem(x.Item1, this.GetMissingValue(x.Item1), true, true, x.Item2));
      }
      this.SetShowGridlines(this.allItems.Any<SelectableItem>((Func<SelectableItem, bool>) (c => c.IsMissing)));
      this.ApplyFilter(string.Empty, this.sortItems, FilterMode.All);
    }

    private string GetItemText(int b)
    {
      // Mnemonic markers and line breaks are removed so each name renders as a single plain line,
      // formatted differently when the item is missing.
      return this.visibleItems == null ? string.Empty : this.visibleItems[b].ToString().RemoveMnemonic().RemoveNewLines().FormatAsMissing(this.visibleItems[b].IsMissing);
    }

    private bool IsItemSelected(int b) => this.visibleItems != null && this.visibleItems[b].IsSelected;

    private string GetItemTooltip(int b)
    {
      if (this.visibleItems == null)
        return (string) null;
      return this.visibleItems[b].IsMissing ? "Not found!" : this.GetTextSelector()?.Invoke(this.visibleItems[b].Tag);
    }

    /// <summary>
    /// Substitutes the missing text only for an empty name, and only when that text is set. For
    /// example, with missing text "(none)", the name "" gives "(none)", while "abc" or an unset
    /// missing text gives "".
    /// </summary>
    public string GetMissingValue(string b) => !(b == string.Empty) || string.IsNullOrEmpty(this.GetMissingText()) ? string.Empty : this.GetMissingText();

    /// <summary>
    /// Gets whether the suggestions source is not empty or not.
    /// </summary>
    public bool HasItems() => !CollectionUtil.IsListNullOrEmpty((IList) this.allItems);

    /// <summary>
    /// Gets whether the suggestions list is not empty and contains any missing items.
    /// </summary>
    public bool HasMissingItems()
    {
      List<SelectableItem> sourceList = this.allItems;
      return sourceList != null && sourceList.Any<SelectableItem>((Func<SelectableItem, bool>) (b => b.IsMissing));
    }

    /// <summary>Gets whether the list is not empty or not.</summary>
    public bool HasVisibleItems() => !CollectionUtil.IsListNullOrEmpty((IList) this.visibleItems);

    /// <summary>Returns true when any items are selected.</summary>
    public bool HasVisibleSelection()
    {
      List<SelectableItem> sourceList = this.visibleItems;
      return sourceList != null && sourceList.Any<SelectableItem>((Func<SelectableItem, bool>) (b => b.IsSelected));
    }

    /// <summary>
    /// Gets a list of all of the available suggetions.
    /// </summary>
    public List<string> GetAllNames()
    {
      return this.allItems == null ? new List<string>() : this.allItems.Select<SelectableItem, string>((Func<SelectableItem, string>) (b => b.Name)).ToList<string>();
    }

    /// <summary>
    /// Gets the names of all of the selected items.
    /// </summary>
    public List<string> GetSelectedNames()
    {
      return this.allItems == null ? new List<string>() : this.allItems.Where<SelectableItem>((Func<SelectableItem, bool>) (b => b.IsSelected)).Select<SelectableItem, string>((Func<SelectableItem, string>) (b => b.Name)).ToList<string>();
    }

    /// <summary>
    /// Gets the tags of all of the selected items.
    /// </summary>
    public List<object> GetSelectedTags()
    {
      return this.allItems == null ? new List<object>() : this.allItems.Where<SelectableItem>((Func<SelectableItem, bool>) (b => b.IsSelected)).Select<SelectableItem, object>((Func<SelectableItem, object>) (b => b.Tag)).ToList<object>();
    }

    public List<string> GetVisibleNames()
    {
      return this.visibleItems == null ? new List<string>() : ((IEnumerable<SelectableItem>) this.visibleItems).Select<SelectableItem, string>((Func<SelectableItem, string>) (b => b.Name)).ToList<string>();
    }

    /// <summary>Gets all the data's selected items.</summary>
    public List<string> GetVisibleSelectedNames()
    {
      return this.visibleItems == null ? new List<string>() : this.visibleItems.Where<SelectableItem>((Func<SelectableItem, bool>) (b => b.IsSelected)).Select<SelectableItem, string>((Func<SelectableItem, string>) (b => b.Name)).ToList<string>();
    }

    public bool ValidateSelection(string b, Action d)
    {
      // Passes when no selection is required, or when any item in allItems is selected, including
      // items hidden by the current filter.
      if (!this.RequireSelection || !CollectionUtil.IsListNullOrEmpty((IList) this.GetSelectedNames()))
        return true;
      // The optional callback runs before the list scrolls and the error is reported.
      if (d != null)
        d();
      this.ScrollToEnd();
      ErrorReporter.een("sourceHasNoItems1" + b + "sourceHasNoItems2", (DependencyObject) this);
      return false;
    }

    /// <summary>
    /// Selects all visible items.
    /// </summary>
    public void SelectAllVisible()
    {
      if (this.visibleItems == null)
        return;
      // The flag is taken before the items change, so SelectionChanged fires only if at least one
      // visible item was actually unselected.
      bool flag = this.visibleItems.Any<SelectableItem>((Func<SelectableItem, bool>) (c => !c.IsSelected));
      this.visibleItems.ForEach((Action<SelectableItem>) (c => c.IsSelected = true));
      // Turning off auto scroll keeps the view where the user is after a selection change.
      // ApplyFilter turns it back on.
      this.SetAutoScroll(false);
      if (!flag)
        return;
      this.OnSelectionChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Deselects all visible items.
    /// </summary>
    public void DeselectAllVisible()
    {
      if (this.visibleItems == null)
        return;
      bool flag = this.visibleItems.Any<SelectableItem>((Func<SelectableItem, bool>) (c => c.IsSelected));
      this.visibleItems.ForEach((Action<SelectableItem>) (c => c.IsSelected = false));
      this.SetAutoScroll(false);
      if (!flag)
        return;
      this.OnSelectionChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Selects an item on the list if it was not selected already.
    /// </summary>
    public void SelectItem(int b)
    {
      // The index here refers to allItems, not the visible rows. An index outside 0..Count-1 is
      // ignored without raising an event.
      if (this.allItems == null || !b.IsBetween<int>(0, this.allItems.Count - 1, true, true))
        return;
      bool flag = !this.allItems[b].IsSelected;
      this.allItems[b].IsSelected = true;
      this.SetAutoScroll(false);
      if (!flag)
        return;
      this.OnSelectionChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Toggles the selection of the visible items.
    /// </summary>
    public void InvertVisibleSelection()
    {
      if (this.visibleItems == null)
        return;
      this.visibleItems.ForEach((Action<SelectableItem>) (b => b.IsSelected = !b.IsSelected));
      this.SetAutoScroll(false);
      // Unlike select and deselect, inverting always raises SelectionChanged, even when no items
      // are visible.
      this.OnSelectionChanged(EventArgs.Empty);
    }

    /// <summary>Clears the list of suggestions.</summary>
    public void ClearItems()
    {
      // The visible view is rebuilt unsorted and unfiltered right away, so the grid never points
      // into the old list.
      this.allItems = new List<SelectableItem>();
      this.SetShowGridlines(false);
      this.ApplyFilter(string.Empty, false, FilterMode.All);
    }

    /// <summary>Filters the drop-down list by the string specified.</summary>
    public void ApplyFilter(string b, bool d, FilterMode e)
    {
      if (!string.IsNullOrEmpty(b))
        this.visibleItems = this.allItems.Where<SelectableItem>((Func<SelectableItem, bool>) (r => r.Name.StringContainsCaseInsensitive(b))).ToList<SelectableItem>();
      else
        this.visibleItems = this.allItems;
      if (e == FilterMode.Selected)
        this.visibleItems = this.visibleItems.Where<SelectableItem>((Func<SelectableItem, bool>) (s => s.IsSelected)).ToList<SelectableItem>();
      else if (e == FilterMode.Unselected)
        this.visibleItems = this.visibleItems.Where<SelectableItem>((Func<SelectableItem, bool>) (t => !t.IsSelected)).ToList<SelectableItem>();
      else if (e == FilterMode.Missing)
        this.visibleItems = this.visibleItems.Where<SelectableItem>((Func<SelectableItem, bool>) (u => u.IsMissing)).ToList<SelectableItem>();
      // OrderBy on a string key uses the current culture's comparer. Missing items sort among the
      // others by name rather than being grouped together.
      if (d)
        this.visibleItems = this.visibleItems.OrderBy<SelectableItem, string>((Func<SelectableItem, string>) (v => v.Name)).ToList<SelectableItem>();
      // One grid entry per visible item, so the grid must be resized every time the view is
      // rebuilt.
      this.SetColumnCount(this.visibleItems.Count);
      this.SetAutoScroll(true);
    }

    /// <summary>
    /// Gets the title of the paste dialog.
    /// </summary>
    public string GetPasteTitle() => this.pasteTitle;

    /// <summary>
    /// Sets the title of the paste dialog.
    /// </summary>
    public void SetPasteTitle(string b) => this.pasteTitle = b;

    /// <summary>
    /// Gets the prompt of the paste dialog.
    /// </summary>
    public string GetPastePrompt() => this.pastePrompt;

    /// <summary>
    /// Sets the prompt of the paste dialog.
    /// </summary>
    public void SetPastePrompt(string b) => this.pastePrompt = b;

    /// <summary>
    /// Returns true when the clipboard contains text, false otherwise.
    /// </summary>
    public static bool CanPasteFromClipboard() => WpfUtil.ClipboardContainsText();

    /// <summary>
    /// Gets the function required to confirm that items on the clipboard,
    /// as they are being pasted, are valid items for the host control.
    /// </summary>
    public Func<string, bool> GetItemValidator() => this.itemValidator;

    /// <summary>
    /// Sets the function required to confirm that items on the clipboard,
    /// as they are being pasted, are valid items for the host control.
    /// </summary>
    public void SetItemValidator(Func<string, bool> b) => this.itemValidator = b;

    /// <summary>
    /// Pastes names from the clipboard, selects them and reloads the list.
    /// </summary>
    public void PasteFromClipboard()
    {
      if (!SelectionListBox.CanPasteFromClipboard())
        return;
      try
      {
        List<string> stringList;
        // Returns when the separator dialog is not confirmed. The dialog also decides whether the
        // pasted names replace the current selection or are added to it.
        if (!SeparatorDialog.aloc(out TextSeparatorType separator, out bool replaceSelection, this.GetPasteTitle(), this.GetPastePrompt(), Window.GetWindow((DependencyObject) this)))
          return;
        string text = System.Windows.Clipboard.GetText();
        if (string.IsNullOrEmpty(text))
          return;
        Mouse.OverrideCursor = Cursors.Wait;
        // Empty entries are dropped, but entries are not trimmed. With a comma separator, "a,,b "
        // gives "a" and "b ".
        string[] array = text.Split(TextSeparator.TextSeparatorToString(separator), StringSplitOptions.RemoveEmptyEntries);
        Mouse.OverrideCursor = (Cursor) null;
        if (CollectionUtil.IsListNullOrEmpty((IList) array))
        {
          ErrorReporter.eem("nothingToPaste", (DependencyObject) this);
        }
        else
        {
          stringList = this.GetSelectedNames();
          this.GetAllNames();
          if (this.GetItemValidator() != null)
          {
            int num = 0;
            for (int index = 0; index <= array.Length - 1; ++index)
            {
              // The validator counts the entries it rejects; any rejected entry stops the paste.
              if (!this.GetItemValidator()(array[index]))
                ++num;
            }
            if (num > 0)
            {
              ErrorReporter.een($"There {num.QuantityString("entry")} that {num.IsAreString()} not applicable for this selling entity.", (DependencyObject) this);
              return;
            }
          }
          if (replaceSelection)
          {
            stringList = ((IEnumerable<string>) array).ToList<string>();
          }
          else
          {
            for (int e = 0; e <= array.Length - 1; ++e)
            {
              // Merging compares names without regard to case. For example, pasting "ABC" when
              // "abc" is already selected adds nothing. Duplicates already in the selection are
              // kept.
              if (!stringList.Any<string>((Func<string, bool>) (b => StringUtil.AreStringsEqualCaseInsensitive(b, array[e]))))
                stringList.Add(array[e]);
            }
          }
          // Reloading rebuilds every item from sourceNames. Pasted names that are not in it appear
          // as missing items, and the filter resets to show all items.
          this.LoadItems(this.sourceNames, (IEnumerable<string>) stringList, this.sortItems);
          // Handlers receive the full resulting selection, not only the newly pasted entries.
          this.OnItemsPastedList(stringList);
        }
      }
      catch (Exception ex)
      {
        // The wait cursor may still be set if splitting threw, so it is cleared here before the
        // error is reported.
        Mouse.OverrideCursor = (Cursor) null;
        ErrorReporter.een("There was a problem pasting these items: " + ex.Message, (DependencyObject) this);
      }
    }

    /// <summary>Occurs whenever the selection changes.</summary>
    public event EventHandler SelectionChanged
    {
      // Lock-free subscribe. The combined delegate is stored only if the field still holds the
      // value it was built from; otherwise the loop retries with the newer value.
      add
      {
        EventHandler eventHandler1 = this.selectionChangedHandler;
        EventHandler comparand;
        do
        {
          comparand = eventHandler1;
          EventHandler eventHandler2 = (EventHandler) Delegate.Combine((Delegate) comparand, (Delegate) value);
          eventHandler1 = Interlocked.CompareExchange<EventHandler>(ref this.selectionChangedHandler, eventHandler2, comparand);
        }
        while (eventHandler1 != comparand);
      }
      remove
      {
        EventHandler eventHandler1 = this.selectionChangedHandler;
        EventHandler comparand;
        do
        {
          comparand = eventHandler1;
          EventHandler eventHandler2 = (EventHandler) Delegate.Remove((Delegate) comparand, (Delegate) value);
          eventHandler1 = Interlocked.CompareExchange<EventHandler>(ref this.selectionChangedHandler, eventHandler2, comparand);
        }
        while (eventHandler1 != comparand);
      }
    }

    /// <summary>Called when the selection changes.</summary>
    protected void OnSelectionChanged(EventArgs b)
    {
      // Reading the field into a local first means a concurrent unsubscribe cannot null it between
      // the check and the call.
      EventHandler eventHandler = this.selectionChangedHandler;
      if (eventHandler == null)
        return;
      eventHandler((object) this, b);
    }

    /// <summary>Occurs when items have been pasted.</summary>
    public event ObjectEventHandler<List<string>> ItemsPasted
    {
      add
      {
        ObjectEventHandler<List<string>> objectEventHandler1 = this.itemsPastedHandler;
        ObjectEventHandler<List<string>> comparand;
        do
        {
          comparand = objectEventHandler1;
          ObjectEventHandler<List<string>> objectEventHandler2 = (ObjectEventHandler<List<string>>) Delegate.Combine((Delegate) comparand, (Delegate) value);
          objectEventHandler1 = Interlocked.CompareExchange<ObjectEventHandler<List<string>>>(ref this.itemsPastedHandler, objectEventHandler2, comparand);
        }
        while (objectEventHandler1 != comparand);
      }
      remove
      {
        ObjectEventHandler<List<string>> objectEventHandler1 = this.itemsPastedHandler;
        ObjectEventHandler<List<string>> comparand;
        do
        {
          comparand = objectEventHandler1;
          ObjectEventHandler<List<string>> objectEventHandler2 = (ObjectEventHandler<List<string>>) Delegate.Remove((Delegate) comparand, (Delegate) value);
          objectEventHandler1 = Interlocked.CompareExchange<ObjectEventHandler<List<string>>>(ref this.itemsPastedHandler, objectEventHandler2, comparand);
        }
        while (objectEventHandler1 != comparand);
      }
    }

    /// <summary>Called when items have been pasted.</summary>
    protected void OnItemsPasted(ObjectEventArgs<List<string>> b)
    {
      ObjectEventHandler<List<string>> objectEventHandler = this.itemsPastedHandler;
      if (objectEventHandler == null)
        return;
      objectEventHandler((object) this, b);
    }

    /// <summary>Called when items have been pasted.</summary>
    protected void OnItemsPastedList(List<string> b)
    {
      this.OnItemsPasted(new ObjectEventArgs<List<string>>(b));
    }
  }
}
