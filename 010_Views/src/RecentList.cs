using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts.Util;

/// <summary>
/// List of recently used file references.
/// </summary>
internal sealed class RecentList
{
  /// <summary>
  /// Most recent item comes first; the list is capped at 40 entries by MoveToFront.
  /// </summary>
  public RecentList()
  {
  }

  private List<ExternalFileReference> iItems = [];

  /// <summary>
  /// Gets the item list.
  /// </summary>
  public List<ExternalFileReference> GetItems() => iItems;

  private void SetItems(List<ExternalFileReference> value)
  {
    iItems = value;
  }

  /// <summary>
  /// Check if given item is in the list.
  /// </summary>
  public bool ContainsItem(ExternalFileReference item)
  {
    // Matching uses ExternalFileReferenceComparer, while IndexOfItem and RemoveItem use IsSameAs.
    return !CollectionUtil.IsListNullOrEmpty(GetItems()) &&
           GetItems().Contains(item, new ExternalFileReferenceComparer());
  }

  /// <summary>
  /// Finds the index of the given item, or -1 if it is not in the list.
  /// </summary>
  public int IndexOfItem(ExternalFileReference oldItem)
  {
    if (!CollectionUtil.IsListNullOrEmpty(GetItems()))
    {
      // SingleOrDefault throws if two entries match, so the list must never hold duplicates by
      // IsSameAs.
      ExternalFileReference? existingItem = GetItems().SingleOrDefault(_ => _.IsSameAs(oldItem));
      if (existingItem is not null)
      {
        return GetItems().IndexOf(existingItem);
      }
    }

    return -1;
  }

  /// <summary>
  /// Moves the item to the top of the list, adding it if necessary.
  /// </summary>
  public void MoveToFront(ExternalFileReference item)
  {
    // An item already at the front changes nothing and raises no event.
    int i = IndexOfItem(item);
    if (i == 0)
    {
      return;
    }

    if (i > 0)
    {
      GetItems().RemoveAt(i);
    }

    GetItems().Insert(0, item);
    // Only one item is added per call, so removing one from the end keeps the count at or under
    // 40.
    if (GetCount() > 40)
    {
      GetItems().RemoveAt(GetCount() - 1);
    }

    // send event
    OnChanged(EventArgs.Empty);
  }

  /// <summary>
  /// Removes the item.
  /// </summary>
  public bool RemoveItem(ExternalFileReference aItem)
  {
    ExternalFileReference? iExistingItem = GetItems().SingleOrDefault(_ => _.IsSameAs(aItem));
    if (iExistingItem != null)
    {
      GetItems().Remove(iExistingItem);

      // send event
      OnChanged(EventArgs.Empty);
      return true;
    }

    return false;
  }

  /// <summary>
  /// Removes the items whose path is no longer valid.
  /// </summary>
  public void RemoveInvalid()
  {
    // Goes backwards so RemoveAt does not shift entries that have not been checked yet. No change
    // event is raised.
    for (int i = GetItems().Count - 1; i >= 0; i--)
    {
      if (!PathRecentItems.IsValidPath(GetItems()[i].GetPath()))
      {
        GetItems().RemoveAt(i);
      }
    }
  }

  /// <summary>
  /// Gets the total item count.
  /// </summary>
  public int GetCount() => GetItems().Count;

  /// <summary>
  /// Loads the list.
  /// </summary>
  public void LoadFrom(XElement xml)
  {
    // Loading replaces the list without raising a change event.
    GetItems().Clear();

    var itemsXml = xml.Element(ResourceStrings.ResolveString(548581648));
    if (itemsXml != null)
    {
      foreach (var itemXml in itemsXml.Elements(ResourceStrings.ResolveString(548540455)))
      {
        var reference = new ExternalFileReference();
        reference.ReadXml(itemXml);
        GetItems().Add(reference);
      }
    }
  }

  /// <summary>
  /// Saves the list.
  /// </summary>
  /// <param name="xml"></param>
  public void SaveTo(XElement xml)
  {
    // An empty list writes no element at all, and LoadFrom then reads it back as empty.
    if (CollectionUtil.IsListNullOrEmpty(GetItems()))
    {
      return;
    }

    // add list element
    var listXml = new XElement(ResourceStrings.ResolveString(548581648));
    xml.Add(listXml);

    foreach (ExternalFileReference item in GetItems())
    {
      var itemXml = new XElement(ResourceStrings.ResolveString(548540455));
      item.WriteXml(itemXml);
      listXml.Add(itemXml);
    }
  }

  /// <summary>
  /// This event is raised when the list is changed.
  /// </summary>
  public void AddChangedHandler(EventHandler value)
  {
    // Lock-free add: it retries the compare-exchange until no other thread has changed the handler
    // between the read and the swap.
    EventHandler? _onChanged = this._onChanged;
    EventHandler? _onChanged2;
    do
    {
      _onChanged2 = _onChanged;
      var _onChanged3 = (EventHandler)Delegate.Combine(_onChanged2, value);
      _onChanged = Interlocked.CompareExchange(ref this._onChanged,
        _onChanged3, _onChanged2);
    } while (_onChanged != _onChanged2);
  }

  /// <summary>
  /// This event is raised when the list is changed.
  /// </summary>
  public void RemoveChangedHandler(EventHandler value)
  {
    EventHandler? _onChanged = this._onChanged;
    EventHandler? _onChanged2;
    do
    {
      _onChanged2 = _onChanged;
      var _onChanged3 = (EventHandler)Delegate.Remove(_onChanged2, value);
      _onChanged = Interlocked.CompareExchange(ref this._onChanged,
        _onChanged3, _onChanged2);
    } while (_onChanged != _onChanged2);
  }

  /// <summary>
  /// This event is raised when the list is changed.
  /// </summary>
  protected void OnChanged(EventArgs e)
  {
    // The field is read once, so a handler removed at the same time on another thread cannot cause
    // a null call.
    this._onChanged?.Invoke(this, e);
  }

  private EventHandler? _onChanged;
}
