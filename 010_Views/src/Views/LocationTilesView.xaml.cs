/*
 * Keeps an ordered list of location items next to a stack of tile controls in itemsPanel, and
 * keeps both in the same order so that one index addresses both. Adding a location hooks the
 * tile's mouse, activation, context-menu, file-drop and drag events to handlers that raise them
 * again as the panel's own events, and removing it unhooks the same handlers. A tile can be
 * dragged onto another: drag-over shows an adorner on the tile under the pointer, and the drop
 * moves the item in both the list and the panel. Margins and scroll buttons are recomputed after
 * each add, remove or scroll. Other public methods find a tile by its location and tell it to
 * refresh or to show a given transfer action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.Wpf.Common.Utils;
namespace Views;

internal sealed partial class LocationsPanel : UserControl
{
#region Instance Data
  
  /// <summary>
  /// The drop adorner now on screen, or null when none is shown; ShowDropIndicator only creates one
  /// while this is null.
  /// </summary>
  private DropIndicatorAdorner dropIndicator;
  /// <summary>
  /// Set by DragEnter on any tile and cleared by DragLeave of an internal tile drag; it is read
  /// later by the deferred HideDropIndicatorIfOutside.
  /// </summary>
  private bool isDragInside;
  private List<LocationItem> items = new List<LocationItem>();

  /// <summary>
  /// Returns the live list, not a copy, so changes made by callers also change what the panel sees.
  /// </summary>
  public List<LocationItem> GetItems()
  {
    return items;
  }

  /// <summary>
  /// Only replaces the list reference; the tiles already in itemsPanel are not touched.
  /// </summary>
  public void SetItems(List<LocationItem> value)
  {
    items = value;
  }

#endregion /////////////////////////////////////////////////////////////////
#region Events & Delegates
  
  public event ObjectEventHandler<LocationItem> ItemSelected;
  public event ObjectEventHandler<LocationItem> ItemRemoved;
  public event ObjectEventHandler<LocationItem> ItemMoved;
  public event FileDropHandler ContentChanged;
  protected void RaiseItemSelected(ObjectEventArgs<LocationItem> e)
  {
    ItemSelected?.Invoke(this, e);
  }

  protected void RaiseItemSelected(LocationItem e)
  {
    RaiseItemSelected(new ObjectEventArgs<LocationItem>(e));
  }

  protected void RaiseItemRemoved(ObjectEventArgs<LocationItem> e)
  {
    ItemRemoved?.Invoke(this, e);
  }

  protected void RaiseItemMoved(ObjectEventArgs<LocationItem> e)
  {
    ItemMoved?.Invoke(this, e);
  }

  protected void RaiseContentChanged(LocationEventArgs e)
  {
    ContentChanged?.Invoke(this, e);
  }
#endregion /////////////////////////////////////////////////////////////////
#region Constructors
  
  public LocationsPanel()
  {
    InitializeComponent();
    // scrollViewer is a named XAML element, so it is only assigned once InitializeComponent has
    // run.
    scrollViewer.Initialize();
  }

#endregion /////////////////////////////////////////////////////////////////
#region Instance Methods: Public
  
#region Instance Methods: Public: Locations
  
  public void AddLocations(ILocation[] locations)
  {
    foreach (var loc in locations)
    {
      AddLocation(loc);
    }
    if (locations.Length > 0)
    {
      // Takes the first tile in the panel, which is the first of the new ones only if the panel
      // was empty before.
      var firstView = GetTiles()[0];
      firstView.IsSelected = true;
      firstView.Focus();
      RaiseItemSelected(firstView.GetEntry());
    }
  }

  public LocationItem AddLocation(ILocation location)
  {
    var view = new LocationItem(location);
    // Appending to the list and to the panel together keeps their indexes in step, which MoveItem
    // relies on.
    GetItems().Add(view);
    itemsPanel.Children.Add(view.GetLocationActions());
    view.GetLocationActions().MouseDown += OnTileMouseDown;
    view.GetLocationActions().AddActivatedHandler(OnTileActivated);
    view.GetLocationActions().AddContextMenuRequestedHandler(OnTileContextMenuRequested);
    view.GetLocationActions().AddDragStartedHandler(OnTileDragStarted);
    view.GetLocationActions().AddFilesDroppedHandler(OnTileFilesDropped);
    view.GetLocationActions().DragEnter += OnTileDragEnter;
    view.GetLocationActions().DragLeave += OnTileDragLeave;
    view.GetLocationActions().DragOver += OnTileDragOver;
    view.GetLocationActions().Drop += OnTileDrop;
    UpdateMargins();
    UpdateScrollButtons();
    return view;
  }

  public void RemoveLocation(ILocation location)
  {
    // Matches by reference, since == on an interface type is reference equality; SingleOrDefault
    // throws if two items share the location.
    var view = GetItems().SingleOrDefault(x => x.Location == location);
    if (view != null)
    {
      RemoveItem(view);
    }
  }

  public void RemoveItem(LocationItem item)
  {
    item.GetLocationActions().MouseDown -= OnTileMouseDown;
    item.GetLocationActions().RemoveActivatedHandler(OnTileActivated);
    item.GetLocationActions().RemoveContextMenuRequestedHandler(OnTileContextMenuRequested);
    item.GetLocationActions().RemoveFilesDroppedHandler(OnTileFilesDropped);
    item.GetLocationActions().RemoveDragStartedHandler(OnTileDragStarted);
    item.GetLocationActions().DragEnter -= OnTileDragEnter;
    item.GetLocationActions().DragLeave -= OnTileDragLeave;
    item.GetLocationActions().DragOver -= OnTileDragOver;
    item.GetLocationActions().Drop -= OnTileDrop;
    // Unhooking every handler that AddLocation attached comes first, so the removed tile can no
    // longer raise panel events.
    itemsPanel.Children.Remove(item.GetLocationActions());
    GetItems().Remove(item);
    UpdateMargins();
    UpdateScrollButtons();
  }

  public void CloseLocation(ILocation location)
  {
    var view = GetTile(location);
    view?.RefreshPath();
  }

  public void OpenLocation(ILocation location)
  {
    var view = GetTile(location);
    view?.RefreshName();
  }

  public void RefreshLocation(ILocation location)
  {
    var view = GetTile(location);
    view?.Refresh();
  }

  /// <summary>
  /// async void: exceptions from ListAsync are not observable by the caller and surface on the
  /// dispatcher.
  /// </summary>
  public async void ProcessLocationAsync(ILocation location)
  {
    var view = GetTile(location);
    if (view != null)
    {
      await view.GetEntry().GetListingState().ListAsync();
    }
  }

  public void SelectLocation(ILocation location)
  {
    var view = GetTile(location);
    // Only an unselected tile is selected here, so calling this again for the same location raises
    // no second event.
    if (view != null && !view.IsSelected)
    {
      view.IsSelected = true;
      view.Focus();
      UpdateScrollButtons();
      RaiseItemSelected(view.GetEntry());
    }
  }

  private void UpdateMargins()
  {
    if (!CollectionUtil.IsListNullOrEmpty(GetItems()))
    {
      for (int x = 0; x <= GetItems().Count - 1; x++)
      {
        if (x == 0)
        {
          // A top margin of -1 pulls each tile up one unit over the one above it; the first tile
          // only gets it while the scrollbar shows.
          GetItems()[x].GetLocationActions().Margin = HasScrollbar() ? new Thickness(0, -1, 0, 0) : new Thickness(0);
        }
        else
        {
          GetItems()[x].GetLocationActions().Margin = new Thickness(0, -1, 0, 0);
        }
      }
    }
  }

  private FileItemView GetTile(ILocation loc)
  {
    // Returns null when no tile has the location and throws when more than one has it.
    return GetTiles().SingleOrDefault(x => x.GetEntry().Location == loc);
  }
  
  private void OnTileMouseDown(object sender, MouseButtonEventArgs x)
  {
    var w = (FileItemView)sender;
    w.Focus();
    // Only raises the event; setting IsSelected is left to whoever handles ItemSelected.
    if (!w.IsSelected)
    {
      RaiseItemSelected(w.GetEntry());
    }
  }

  private void OnTileActivated(object sender, ObjectEventArgs<LocationItem> args)
  {
    // Activating a tile removes it from the panel first, then reports it through ItemRemoved with
    // the same arguments.
    RemoveItem(args.Object);
    RaiseItemRemoved(args);
  }

  private void OnTileContextMenuRequested(object sender, ObjectEventArgs<LocationItem> args)
  {
    RaiseItemMoved(args);
  }

  private void OnTileFilesDropped(object sender, LocationEventArgs args)
  {
    RaiseContentChanged(args);
  }

  private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs x)
  {
    // A scroll can change whether the scrollbar shows, and with it the first tile's margin.
    UpdateMargins();
    UpdateScrollButtons();
  }

  private void ScrollUpButton_Click(object sender, RoutedEventArgs x)
  {
    scrollViewer.LineUp();
  }

  private void ScrollDownButton_Click(object sender, RoutedEventArgs x)
  {
    scrollViewer.LineDown();
  }
#endregion /////////////////////////////////////////////////////////////////
#region Instance Methods: Public: Accessors/Mutators
  
  /// <summary>
  /// A single item never counts as scrolling, however tall it is.
  /// </summary>
  public bool HasScrollbar() => GetItems().Count > 1 && scrollViewer.ViewportHeight < scrollViewer.ExtentHeight;

  private void UpdateScrollButtons()
  {
    WpfUtil.SetVisibility(HasScrollbar(), scrollUpButton, scrollDownButton);
    scrollUpButton.IsEnabled = scrollViewer.VerticalOffset > 0;
    // For example, with an extent of 300 and a viewport of 100, the down button stays enabled
    // until the offset reaches 200.
    scrollDownButton.IsEnabled = scrollViewer.VerticalOffset < scrollViewer.ExtentHeight - scrollViewer.ViewportHeight;
  }

  public List<FileItemView> GetTiles()
  {
    // Builds a new list on each call, so the loops below work on a snapshot of the children.
    return itemsPanel.Children.OfType<FileItemView>().ToList();
  }

  public bool HasItems() => !CollectionUtil.IsListNullOrEmpty(GetItems());
#endregion /////////////////////////////////////////////////////////////////
#endregion /////////////////////////////////////////////////////////////////
#region Instance Methods: Non-Public
  
#region Instance Methods: Non-Public: Outside Drag/Drop
  
  /// <summary>
  /// Drags arriving from outside the tiles only drive the scroll viewer's drag scrolling.
  /// </summary>
  private void ItemsPanel_DragEnter(object sender, DragEventArgs x)
  {
    scrollViewer.BeginDragScroll();
  }

  private void ItemsPanel_DragLeave(object sender, DragEventArgs x)
  {
    scrollViewer.EndDragScroll();
  }

  private void ItemsPanel_PreviewDragOver(object sender, DragEventArgs x)
  {
    scrollViewer.DragScroll(x);
  }
#endregion /////////////////////////////////////////////////////////////////
#region Instance Methods: Non-Public: Inside Drag/Drop
  
  public void RefreshNonDriveTiles()
  {
    foreach (var view in GetTiles())
    {
      if (view.GetEntry().Location.LocationType != LocationType.Drive)
      {
        view.ShowUploadFilesAction();
      }
    }
  }

  public void RefreshOtherTiles()
  {
    foreach (var view in GetTiles())
    {
      // Saved search locations are left out here as well as drives.
      if (view.GetEntry().Location.LocationType != LocationType.Drive && view.GetEntry().Location.LocationType != LocationType.SavedSearches)
      {
        view.ShowUploadFolderAction();
      }
    }
  }

  public void StartDriveTiles()
  {
    foreach (var view in GetTiles())
    {
      if (view.GetEntry().Location.LocationType == LocationType.Drive)
      {
        view.ShowDownloadFilesAction();
      }
    }
  }

  public void StopDriveTiles()
  {
    foreach (var view in GetTiles())
    {
      if (view.GetEntry().Location.LocationType == LocationType.Drive)
      {
        view.ShowDownloadFolderAction();
      }
    }
  }

  /// <summary>
  /// Acts only on tiles of the same location type as the given one, and skips the tile for that
  /// location itself.
  /// </summary>
  public void CollapseOtherTiles(ILocation location)
  {
    foreach (var view in GetTiles())
    {
      if (view.GetEntry().Location.LocationType == location.LocationType && view.GetEntry().Location != location)
      {
        view.ShowCopyFolderAction();
      }
    }
  }

  public void ExpandOtherTiles(ILocation location)
  {
    foreach (var view in GetTiles())
    {
      if (view.GetEntry().Location.LocationType == location.LocationType && view.GetEntry().Location != location)
      {
        view.ShowCopyListAction();
      }
    }
  }

  public void UpdateAllTiles()
  {
    foreach (var view in GetTiles())
    {
      view.HideTransferButton();
    }
  }

  private void OnTileDragStarted(object sender, MouseEventArgs x)
  {
    var plr = (FileItemView)sender;
    // The tile's entry is the drag payload, and the handlers below recognise a drag between tiles
    // by checking for the LocationItem type.
    DragDrop.DoDragDrop(plr, plr.GetEntry(), DragDropEffects.Move);
  }

  private void OnTileDragEnter(object sender, DragEventArgs x)
  {
    // Set for every drag, whether or not it carries a tile.
    isDragInside = true;
  }

  private void OnTileDragLeave(object sender, DragEventArgs x)
  {
    if (x.Data.GetDataPresent(typeof(LocationItem)))
    {
      scrollViewer.EndDragScroll();
      var view = (FileItemView)sender;
      isDragInside = false;
      // execute asynchronously
      view.Dispatcher.BeginInvoke(new Action(HideDropIndicatorIfOutside));

      x.Handled = true;
    }
  }

  private void OnTileDragOver(object sender, DragEventArgs x)
  {
    // Only internal tile drags are handled, as in OnTileDragLeave.
    if (x.Data.GetDataPresent(typeof(LocationItem)))
    {
      var view = (FileItemView)sender;
      // The indicator goes on the upper or lower edge of the tile under the pointer; the dragged
      // tile itself gets none.
      if (view.GetEntry() != x.Data.GetData(typeof(LocationItem)))
      {
        // Because ShowDropIndicator does nothing while an indicator exists, the tile and edge are
        // fixed by the first DragOver after it was hidden.
        ShowDropIndicator(view, x.GetPosition(view).Y < view.ActualHeight / 2);
      }

      x.Effects = DragDropEffects.Move;
      x.Handled = true;
    }
  }

  private void OnTileDrop(object sender, DragEventArgs x)
  {
    if (x.Data.GetDataPresent(typeof(LocationItem)))
    {
      var view = (FileItemView)sender;
      var dragged = (LocationItem)x.Data.GetData(typeof(LocationItem));
      scrollViewer.EndDragScroll();
      HideDropIndicator();
      // The dragged tile takes the place of the tile it was dropped on.
      MoveItem(dragged, GetItems().IndexOf(view.GetEntry()));

      x.Handled = true;
    }
  }

  private bool MoveItem(LocationItem dragged, int targetIndex)
  {
    var index = GetItems().IndexOf(dragged);

    // Fails without changing anything when the dragged item is not in the list or the target lies
    // past its end.
    if (index == -1 || targetIndex > GetItems().Count - 1)
    {
      return false;
    }

    GetItems().RemoveAt(index);
    GetItems().Insert(targetIndex, dragged);

    // The same remove and insert are applied to the panel's children, so the list and the panel
    // stay in the same order.
    var draggedView = GetTile(dragged.Location);
    itemsPanel.Children.Remove(draggedView);
    itemsPanel.Children.Insert(targetIndex, draggedView);

    UpdateMargins();
    return true;
  }

  private void ShowDropIndicator(FileItemView item, bool isAbove)
  {
    if (dropIndicator == null)
    {
      dropIndicator = new DropIndicatorAdorner(item, isAbove);
      item.BringIntoView();
      // The adorner goes on this panel's adorner layer, which is also where HideDropIndicator
      // removes it from.
      AdornerLayer.GetAdornerLayer(this).Add(dropIndicator);
    }
  }

  private void HideDropIndicator()
  {
    if (dropIndicator != null)
    {
      AdornerLayer.GetAdornerLayer(this).Remove(dropIndicator);
      // Clearing the field lets the next DragOver create a new indicator.
      dropIndicator = null;
    }

  }

  private void HideDropIndicatorIfOutside()
  {
    // Runs on the dispatcher after the DragLeave that queued it, so it sees any DragEnter that
    // came in between.
    if (!isDragInside)
    {
      HideDropIndicator();
    }
  }
#endregion /////////////////////////////////////////////////////////////////
#endregion /////////////////////////////////////////////////////////////////
}
