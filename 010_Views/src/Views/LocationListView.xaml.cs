/*
 * Shows location entries stacked in a scroll viewer, tracking them both as a List<LocationItem>
 * and as ItemsPanel children; AddLocation, RemoveLocation and MoveItem keep the two in the same
 * order. Adding an entry subscribes this view to its control's mouse, request and drag events, and
 * removing it unsubscribes the same set. Close, open and action requests are passed on as
 * ItemRemoved, ItemActivated and ItemCommand, and selection raises ItemSelected. Item drags carry
 * the LocationItem as data, and a flag set on item drag enter and cleared on leave decides whether
 * a deferred check hides the drop indicator adorner.
 */
using Morph.CSContracts;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static Morph.CSContracts.Util.CollectionUtil;

namespace Views
{
    /// <remarks>
    /// Interaction logic for LocationListView.xaml.
    /// </remarks>
    internal sealed partial class LocationListView : UserControl
    {
        /// <summary>
        /// At most one adorner exists: ShowDropIndicator creates it only while this is null, and
        /// HideDropIndicator removes it and resets this to null.
        /// </summary>
        private DropIndicatorAdorner dropIndicator;
        /// <summary>
        /// Set on any item DragEnter and cleared on a LocationItem DragLeave;
        /// HideDropIndicatorIfIdle reads it later, so an enter handled before that queued check
        /// keeps the indicator.
        /// </summary>
        private bool isDragOverItem;

        /// <summary>
        /// Holds the same order as ItemsPanel's item controls, as long as only AddLocation,
        /// RemoveLocation and MoveItem change it.
        /// </summary>
        private List<LocationItem> items = new List<LocationItem>();

        public LocationListView()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent, because the named scroller only exists once the XAML
            // has loaded.
            this.LocationScroller.Initialize();
        }

        public List<LocationItem> GetItems()
        {
            return this.items;
        }

        /// <summary>
        /// Replaces only the list reference; the panel's controls and their subscriptions stay, so
        /// GetItems and GetItemControls can then disagree.
        /// </summary>
        public void SetItems(List<LocationItem> value)
        {
            this.items = value;
        }

        /// <summary>
        /// Appends in array order without clearing existing entries; a null array throws at the
        /// foreach.
        /// </summary>
        public void LoadLocations(ILocation[] locations)
        {
            foreach (var location in locations)
            {
                this.AddLocation(location);
            }
            if (locations.Length > 0)
            {
                // Takes the panel's first control, which is an earlier entry if the view already
                // held items, not necessarily the first location loaded.
                var firstControl = GetItemControls().First();
                firstControl.IsSelected = true;
                firstControl.Focus();
                this.OnItemSelected(firstControl.GetLocationItem());
            }
        }

        /// <summary>
        /// Every handler attached here has a matching detach in RemoveLocation(LocationItem);
        /// adding one here needs its removal there too.
        /// </summary>
        public LocationItem AddLocation(ILocation location)
        {
            var item = new LocationItem(location);
            this.GetItems().Add(item);
            this.ItemsPanel.Children.Add(item.GetControl());
            item.GetControl().MouseDown += this.OnItemMouseDown;
            item.GetControl().SubscribeCloseRequested(this.OnItemCloseRequested);
            item.GetControl().SubscribeOpenRequested(this.OnItemOpenRequested);
            item.GetControl().SubscribeDragStart(this.OnItemDragStart);
            item.GetControl().SubscribeAction(this.OnItemAction);
            item.GetControl().DragEnter += this.OnItemDragEnter;
            item.GetControl().DragLeave += this.OnItemDragLeave;
            item.GetControl().DragOver += this.OnItemDragOver;
            item.GetControl().Drop += this.OnItemDrop;
            // The scroller's sizes may still reflect the previous layout here; OnScrollChanged
            // repeats both updates when the scroller reports a change.
            this.UpdateItemMargins();
            this.UpdateScrollButtons();
            return item;
        }

        public void RemoveLocation(ILocation location)
        {
            // Matches by reference equality on the interface; no match does nothing, and two
            // entries with the same location make SingleOrDefault throw.
            var item = this.GetItems().SingleOrDefault(candidate => candidate.Location == location);
            if (item != null)
            {
                this.RemoveLocation(item);
            }
        }

        /// <summary>
        /// Does not raise ItemRemoved; only OnItemCloseRequested raises it, after calling this.
        /// </summary>
        public void RemoveLocation(LocationItem item)
        {
            item.GetControl().MouseDown -= this.OnItemMouseDown;
            item.GetControl().UnsubscribeCloseRequested(this.OnItemCloseRequested);
            item.GetControl().UnsubscribeOpenRequested(this.OnItemOpenRequested);
            item.GetControl().UnsubscribeAction(this.OnItemAction);
            item.GetControl().UnsubscribeDragStart(this.OnItemDragStart);
            item.GetControl().DragEnter -= this.OnItemDragEnter;
            item.GetControl().DragLeave -= this.OnItemDragLeave;
            item.GetControl().DragOver -= this.OnItemDragOver;
            item.GetControl().Drop -= this.OnItemDrop;
            this.ItemsPanel.Children.Remove(item.GetControl());
            this.GetItems().Remove(item);
            this.UpdateItemMargins();
            this.UpdateScrollButtons();
        }

        /// <summary>
        /// An unknown location is ignored through the null-conditional call, and EndItemAction and
        /// CompleteItemAction below behave the same way.
        /// </summary>
        public void BeginItemAction(ILocation location)
        {
            var control = this.FindItemControl(location);
            control?.BeginAction();
        }

        public void EndItemAction(ILocation location)
        {
            var control = this.FindItemControl(location);
            control?.EndAction();
        }

        public void CompleteItemAction(ILocation location)
        {
            var control = this.FindItemControl(location);
            control?.CompleteAction();
        }

        /// <summary>
        /// Callers cannot await this; an exception from ConfirmAsync is rethrown on the captured
        /// synchronization context rather than to the caller.
        /// </summary>
        public async void ConfirmLocationAsync(ILocation location)
        {
            var control = this.FindItemControl(location);
            if (control != null)
            {
                await control.GetLocationItem().GetBrowser().ConfirmAsync();
            }
        }

        /// <summary>
        /// Skips controls that are already selected, so repeated calls raise ItemSelected only
        /// once.
        /// </summary>
        public void SelectLocation(ILocation location)
        {
            var control = this.FindItemControl(location);
            if (control != null && !control.IsSelected)
            {
                control.IsSelected = true;
                control.Focus();
                this.UpdateScrollButtons();
                this.OnItemSelected(control.GetLocationItem());
            }
        }

        /// <summary>
        /// Pulls every entry after the first up by one unit so neighbours overlap, and gives the
        /// first the same offset only when scrolling is possible; three entries without scrolling
        /// get top margins 0, -1, -1.
        /// </summary>
        private void UpdateItemMargins()
        {
            if (!IsListNullOrEmpty(this.GetItems()))
            {
                for (var index = 0; index <= this.GetItems().Count - 1; index++)
                {
                    if (index == 0)
                    {
                        this.GetItems()[index].GetControl().
                            Margin = this.CanScroll() ? new Thickness(0, -1, 0, 0) : new Thickness(0);
                    }
                    else
                    {
                        this.GetItems()[index].GetControl().
                            Margin = new Thickness(0, -1, 0, 0);
                    }
                }
            }
        }

        private LocationItemControl FindItemControl(ILocation location)
        {
            // Throws if two controls hold the same location, like RemoveLocation.
            return this.GetItemControls().SingleOrDefault(control => control.GetLocationItem().Location == location);
        }

        /// <summary>
        /// Focus always moves to the clicked control, but ItemSelected is raised only when that
        /// control was not already selected.
        /// </summary>
        private void OnItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            var control = (LocationItemControl)sender;
            control.Focus();
            if (!control.IsSelected)
            {
                this.OnItemSelected(control.GetLocationItem());
            }
        }

        public event ObjectEventHandler<LocationItem> ItemSelected;
        public event ObjectEventHandler<LocationItem> ItemRemoved;
        public event ObjectEventHandler<LocationItem> ItemActivated;
        public event LocationActionHandler ItemCommand;

        protected void OnItemSelected(ObjectEventArgs<LocationItem> e)
        {
            this.ItemSelected?.Invoke(this, e);
        }

        protected void OnItemSelected(LocationItem item)
        {
            this.OnItemSelected(new ObjectEventArgs<LocationItem>(item));
        }

        protected void RaiseItemRemoved(ObjectEventArgs<LocationItem> e)
        {
            this.ItemRemoved?.Invoke(this, e);
        }

        protected void RaiseItemActivated(ObjectEventArgs<LocationItem> e)
        {
            this.ItemActivated?.Invoke(this, e);
        }

        protected void RaiseItemCommand(LocationActionArgs e)
        {
            this.ItemCommand?.Invoke(this, e);
        }

        /// <summary>
        /// Removes before raising, so ItemRemoved subscribers find the entry already gone from both
        /// the list and the panel.
        /// </summary>
        private void OnItemCloseRequested(object sender, ObjectEventArgs<LocationItem> e)
        {
            this.RemoveLocation(e.Object);
            this.RaiseItemRemoved(e);
        }

        private void OnItemOpenRequested(object sender, ObjectEventArgs<LocationItem> e)
        {
            this.RaiseItemActivated(e);
        }

        private void OnItemAction(object sender, LocationActionArgs e)
        {
            this.RaiseItemCommand(e);
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.UpdateItemMargins();
            this.UpdateScrollButtons();
        }

        private void OnScrollUpClick(object sender, RoutedEventArgs e)
        {
            this.LocationScroller.LineUp();
        }

        private void OnScrollDownClick(object sender, RoutedEventArgs e)
        {
            this.LocationScroller.LineDown();
        }

        /// <summary>
        /// Needs at least two entries and content taller than the viewport, so a single entry never
        /// counts as scrollable.
        /// </summary>
        public bool CanScroll()
        {
            return this.GetItems().Count > 1 && this.LocationScroller.ViewportHeight < this.LocationScroller.ExtentHeight;
        }

        /// <summary>
        /// Down stays enabled until the offset reaches the maximum, extent minus viewport: with
        /// extent 300 and viewport 100, offset 200 disables it.
        /// </summary>
        private void UpdateScrollButtons()
        {
            WpfUtil.SetVisibility(this.CanScroll(), this.ScrollUpButton, this.ScrollDownButton);
            this.ScrollUpButton.IsEnabled = this.LocationScroller.VerticalOffset > 0;
            this.ScrollDownButton.IsEnabled = this.LocationScroller.VerticalOffset < this.LocationScroller.ExtentHeight - this.LocationScroller.ViewportHeight;
        }

        /// <summary>
        /// Builds a new list on every call, so loops over the result are not disturbed by changes
        /// to the panel.
        /// </summary>
        public List<LocationItemControl> GetItemControls()
        {
            return this.ItemsPanel.Children.OfType<LocationItemControl>().ToList();
        }

        public bool HasItems()
        {
            return !IsListNullOrEmpty(this.GetItems());
        }

        /// <summary>
        /// These three panel handlers pass drag auto-scrolling to the scroller: start on enter,
        /// stop on leave, update on every preview drag-over.
        /// </summary>
        private void OnPanelDragEnter(object sender, DragEventArgs e)
        {
            this.LocationScroller.BeginDragScroll();
        }

        private void OnPanelDragLeave(object sender, DragEventArgs e)
        {
            this.LocationScroller.EndDragScroll();
        }

        private void OnPanelPreviewDragOver(object sender, DragEventArgs e)
        {
            this.LocationScroller.UpdateDragScroll(e);
        }

        /// <summary>
        /// Covers every type other than Local, Remote included; UpdateOtherItems below leaves out
        /// both Local and Remote.
        /// </summary>
        public void UpdateRemoteItems()
        {
            foreach (var control in this.GetItemControls())
            {
                if (control.GetLocationItem().Location.LocationType !=
                    LocationType.Local)
                {
                    control.UpdateRemoteState();
                }
            }
        }

        public void UpdateOtherItems()
        {
            foreach (var control in this.GetItemControls())
            {
                if (control.GetLocationItem().Location.
                        LocationType != LocationType.Local
                && control.GetLocationItem().Location.
                        LocationType != LocationType.Remote)
                {
                    control.UpdateOtherState();
                }
            }
        }

        public void UpdateLocalItems()
        {
            foreach (var control in this.GetItemControls())
            {
                if (control.GetLocationItem().Location.
                        LocationType == LocationType.Local)
                {
                    control.UpdateLocalState();
                }
            }
        }

        public void RefreshLocalItems()
        {
            foreach (var control in this.GetItemControls())
            {
                if (control.GetLocationItem().Location.
                        LocationType == LocationType.Local)
                {
                    control.RefreshLocalState();
                }
            }
        }

        /// <summary>
        /// The control for the given location is left alone; EnableSameTypeItems undoes this with
        /// the same filter.
        /// </summary>
        public void DisableSameTypeItems(ILocation location)
        {
            foreach (var control in this.GetItemControls())
            {
                if (control.GetLocationItem().Location.LocationType == location.LocationType &&
                    control.GetLocationItem().Location != location)
                {
                    control.DisableItem();
                }
            }
        }

        public void EnableSameTypeItems(ILocation location)
        {
            foreach (var control in this.GetItemControls())
            {
                if (control.GetLocationItem().Location.
                        LocationType == location.LocationType
                && control.GetLocationItem().Location != location)
                {
                    control.EnableItem();
                }
            }
        }

        public void ResetAllItems()
        {
            foreach (var control in this.GetItemControls())
            {
                control.ResetItem();
            }
        }

        private void OnItemDragStart(object sender, MouseEventArgs e)
        {
            var control = (LocationItemControl)sender;
            // DoDragDrop blocks until the drop finishes; passing the LocationItem lets
            // OnItemDragLeave spot internal drags through GetDataPresent.
            DragDrop.DoDragDrop(control, control.GetLocationItem(), DragDropEffects.Move);
        }

        private void OnItemDragEnter(object sender, DragEventArgs e)
        {
            this.isDragOverItem = true;
        }

        /// <summary>
        /// Only drags carrying a LocationItem stop scrolling, clear the flag and are marked
        /// handled; other data passes through.
        /// </summary>
        private void OnItemDragLeave(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(LocationItem)))
            {
                this.LocationScroller.EndDragScroll();

                var control = (LocationItemControl)sender;
                this.isDragOverItem = false;
                // Hiding is queued on the dispatcher so a DragEnter on a neighbouring item,
                // handled first, can set the flag again and keep the indicator.
                control.Dispatcher.BeginInvoke(new Action(this.HideDropIndicatorIfIdle));

                e.Handled = true;
            }
        }

        /// <summary>
        /// newIndex counts positions after the item is taken out: moving A to 2 in A,B,C gives B,C
        /// after removal, then B,C,A. Fails for an item not in the list or an index past the last
        /// one.
        /// </summary>
        private bool MoveItem(LocationItem item, int newIndex)
        {
            var oldIndex = this.GetItems().IndexOf(item);

            if (oldIndex == -1 || newIndex > this.GetItems().Count - 1)
            {
                return false;
            }

            this.GetItems().RemoveAt(oldIndex);
            this.GetItems().Insert(newIndex, item);

            var control = this.FindItemControl(item.Location);
            this.ItemsPanel.Children.Remove(control);
            // The panel is reordered the same way so its controls stay in list order; margins
            // follow because the first entry may change.
            this.ItemsPanel.Children.Insert(newIndex, control);

            this.UpdateItemMargins();

            return true;
        }

        /// <summary>
        /// A second call while an indicator exists is ignored, even for a different control or
        /// side, until HideDropIndicator runs.
        /// </summary>
        private void ShowDropIndicator(LocationItemControl control, bool insertBefore)
        {
            if (this.dropIndicator == null)
            {
                this.dropIndicator = new DropIndicatorAdorner(control, insertBefore, 0, 0, null);
                control.BringIntoView();

                var adornerLayer = AdornerLayer.GetAdornerLayer(this);
                adornerLayer.Add(this.dropIndicator);
            }
        }

        private void HideDropIndicator()
        {
            if (this.dropIndicator != null)
            {
                var adornerLayer = AdornerLayer.GetAdornerLayer(this);
                adornerLayer.Remove(this.dropIndicator);
                this.dropIndicator = null;
            }
        }

        private void HideDropIndicatorIfIdle()
        {
            if (!this.isDragOverItem)
            {
                this.HideDropIndicator();
            }
        }
    }
}
