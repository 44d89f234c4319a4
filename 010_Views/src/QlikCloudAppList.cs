/*
 * A multi-select filterable drop-down of QlikCloudApp items with item and group columns.
 * InsertSorted orders the items and hands them to SetItems along with a comparer and the current
 * selection.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Commands;

/// <summary>
/// 
/// </summary>
internal sealed class QlikCloudAppList : FilterableDropDown<QlikCloudApp>
{
  /// <summary>
  /// 
  /// </summary>
  private readonly QlikCloudAppComparer iQlikCloudAppComparer = new();

  /// <summary>
  /// 
  /// </summary>
  public QlikCloudAppList()
  {
    // Headers and property names come from ResourceStrings; the group header is reused as the
    // header text.
    SetItemHeader(ResourceStrings.ResolveString(548554160));
    SetItemProperty(ResourceStrings.ResolveString(548613903));
    SetGroupHeader(ResourceStrings.ResolveString(548554145));
    SetGroupProperty(ResourceStrings.ResolveString(548554069));
    SetHeaderText(ResourceStrings.ResolveString(548554145));
    SetIsMultiSelect(true);
  }

  /// <summary>
  /// 
  /// </summary>
  public void InsertSorted(IEnumerable<QlikCloudApp> items, QlikCloudApp? selectedApp)
  {
    // Items are sorted by space and then by name, so apps in the same space stay together, ordered
    // by name.
    var source = items.OrderBy(_ => _.SpaceName).ThenBy(_ => _.Name).ToList();

    SetItems(source, selectedApp, iQlikCloudAppComparer, false, 0);
  }
}
