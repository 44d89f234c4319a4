using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Morph.Controls.TabControlEx;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

/// <summary>
/// styleable TabControl whose tabs can be reordered by dragging
/// </summary>
internal abstract class ReorderableTabControl : TabControl
{
    #region Fields

    private ScrollViewer viewer;
    private RepeatButton cmdLeft;
    private RepeatButton cmdRight;

    /// <summary>
    /// the "plus" tab used to request a new tab
    /// </summary>
    protected TabItem AddTabItem2;

    private bool allowEmpty;

    // dragdrop related
    private Point? dragStart;
    private OffsetMarkerAdorner dragAdorner;

    private CancelObjectEventHandler tabAdding;
    private CancelObjectEventHandler tabRemoving;
    private NoteChangedEventHandler tabRenaming;
    private ObjectEventHandler tabRenamed;
    private ObjectEventHandler tabMoved;
    private CancelObjectEventHandler tabSelecting;

    private string pluralName = "Tables"; // plural of a tab's name in popup text
    private string singularName = "Table"; // name of a tab in popup text

    #endregion Fields


    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ReorderableTabControl"/> class.
    /// </summary>
    /// <param name="addDefaultTab">if set to <c>true</c> [add default tab].</param>
    public ReorderableTabControl(bool addDefaultTab)
    {
        // Keeps SelectedItem in step with the current item of the bound collection view.
        IsSynchronizedWithCurrentItem = true;

        if (addDefaultTab)
        {
            // The plus tab is the only item at first; later tabs are inserted before it by index.
            InitializePlusTemplateItem();
        }
    }
    #endregion Constructors


    #region Public methods
    /// <summary>
    /// Gets the plural name of a tab.
    /// </summary>
    /// <returns></returns>
    public string GetPluralName()
    {
        return pluralName;
    }

    /// <summary>
    /// Sets the plural name of a tab.
    /// </summary>
    /// <param name="name">The name.</param>
    public void SetPluralName(string name)
    {
        pluralName = name;
    }


    /// <summary>
    /// Gets the singular name of a tab.
    /// </summary>
    /// <returns></returns>
    public string GetSingularName()
    {
        return singularName;
    }

    /// <summary>
    /// Sets the singular name of a tab.
    /// </summary>
    /// <param name="name">The name.</param>
    public void SetSingularName(string name)
    {
        singularName = name;
    }

    /// <summary>
    /// Gets a value indicating whether the last tab can be removed.
    /// </summary>
    /// <value><c>true</c> if can remove last item; otherwise, <c>false</c>.</value>
    public bool GetAllowEmpty()
    {
        return allowEmpty;
    }

    /// <summary>
    /// Sets a value indicating whether the last tab can be removed.
    /// </summary>
    /// <param name="value">if set to <c>true</c> [value].</param>
    public void SetAllowEmpty(bool value)
    {
        allowEmpty = value;
    }

    /// <summary>
    /// When overridden in derived class, implements the template to render the
    /// portion of the tab control visible only when one of the tabs is selected.
    /// </summary>
    public override void OnApplyTemplate()
    {
        // In the designer nothing is wired, and the base template is not applied here either.
        if (WpfUtil.IsDesignMode()) return;

        #region Scroll buttons

        // Each part is looked up and wired only once, so applying the template again does not
        // attach its handlers a second time.
        if (viewer == null)
        {
            viewer = GetTemplateChild("TabHeaderScrollViewer") as ScrollViewer;
            if (viewer != null)
            {
                viewer.ScrollChanged += (sender, e) =>
                {
                    // ReSharper disable AccessToModifiedClosure
                    WpfUtil.SetVisibility(IsScrollable(), new UIElement[] {cmdLeft, cmdRight});
                    // The right button is enabled only while part of the extent is still beyond
                    // the visible viewport.
                    cmdLeft.IsEnabled = viewer.HorizontalOffset > 0;
                    cmdRight.IsEnabled = viewer.HorizontalOffset < viewer.ExtentWidth - viewer.ViewportWidth;
                    // ReSharper restore AccessToModifiedClosure
                };
                viewer.DragOver += OnViewerDragOver;
                viewer.DragLeave += OnViewerDragLeave;
                viewer.Drop += OnViewerDrop;
            }
        }

        if (cmdLeft == null)
        {
            cmdLeft = GetTemplateChild("LeftTabScroll") as RepeatButton;
            if (cmdLeft != null)
            {
                cmdLeft.Click += (sender, e) => { viewer.LineLeft(); };
                cmdLeft.DragOver += OnCmdLeftDragOver;
            }
        }

        if (cmdRight == null)
        {
            cmdRight = GetTemplateChild("RightTabScroll") as RepeatButton;
            if (cmdRight != null)
            {
                cmdRight.Click += OnRightButtonClick;
                cmdRight.DragOver += OnCmdRightDragOver;
            }
        }

        #endregion


        // This needs both scroll buttons; one shared menu is given to both.
        ApplyScrollButtonContextMenu();

        base.OnApplyTemplate();
    }

    /// <summary>
    /// Removes all tabs.
    /// </summary>
    public void ClearTabs()
    {
        // Handlers are detached before Items.Clear so removed tabs no longer call back into this
        // control.
        foreach (TabItemEx tabItem in GetTabItems())
        {
            tabItem.Renaming -= OnTabItemTitleChanging;
            tabItem.HeaderMouseDown -= OnTabItemMouseDown;
            tabItem.Renamed -= OnTabItemTitleChanged;
            tabItem.HeaderMouseLeftButtonDown -= OnTabItemDragMouseDown;
            tabItem.HeaderMouseMove -= OnTabItemDragMouseMove;
            tabItem.HeaderMouseLeftButtonUp -= OnTabItemDragMouseLeftButtonUp;
            tabItem.HeaderDragLeave -= OnDragTabItemLeave;
            tabItem.HeaderDragOver -= OnDragTabItemOver;
            tabItem.HeaderDrop -= OnDragTabItemDrop;
        }

        Items.Clear();

        // Clear removes the plus tab too, so it is added back as the last item.
        if (AddTabItem2 != null)
        {
            Items.Add(AddTabItem2);
        }
    }

    /// <summary>
    /// Adds the tab item (by object reference).
    /// </summary>
    /// <param name="tab">The tab.</param>
    /// <param name="ind">The index position, or -1 to append.</param>
    /// <param name="suppressEvents">if set to <c>true</c>, no events are raised.</param>
    /// <returns></returns>
    public bool AddTab(TabItemEx tab, int ind, bool suppressEvents)
    {
        if (!suppressEvents)
        {
            var e = new CancelObjectEventArgs(tab);
            RaiseTabAdding(e);
            if (e.Cancel)
            {
                return false;
            }
        }

        // The count is taken before the insert, so for -1 it is the position just after the
        // current last real tab.
        int cnt = GetTabItems().Count;
        tab.Renaming += OnTabItemTitleChanging;
        tab.Renamed += OnTabItemTitleChanged;
        tab.HeaderMouseDown += OnTabItemMouseDown;
        tab.HeaderMouseLeftButtonDown += OnTabItemDragMouseDown;
        tab.HeaderMouseMove += OnTabItemDragMouseMove;
        tab.HeaderMouseLeftButtonUp += OnTabItemDragMouseLeftButtonUp;
        tab.HeaderDragLeave += OnDragTabItemLeave;
        tab.HeaderDragOver += OnDragTabItemOver;
        tab.HeaderDrop += OnDragTabItemDrop;

        if (ind == -1)
        {
            ind = cnt;
        }

        // The index counts every item in Items, the plus tab included. When appending with -1 it
        // is the count of real tabs, so a plus tab added first stays after the new tab.
        Items.Insert(ind, tab);
        if (!suppressEvents)
        {
            RaiseTabAdded(tab);
        }

        return true;
    }

    /// <summary>
    /// Closes the tab, even if it is the final tab when that is allowed.
    /// </summary>
    /// <param name="tabItem">The tab.</param>
    /// <param name="suppressEvents">if set to <c>true</c>, no events are raised.</param>
    /// <exception cref="ArgumentNullException">tabItem</exception>
    public void RemoveTab(TabItemEx tabItem, bool suppressEvents)
    {
        if (tabItem == null)
        {
            throw new ArgumentNullException(nameof(tabItem));
        }

        // Checked before the Removing event, so handlers are never asked about a removal that
        // would leave the strip empty when that is not allowed.
        if (GetTabItems().Count == 1 && !GetAllowEmpty())
        {
            throw new Exception("Cannot close the only tab on the control.");
        }

        if (!suppressEvents)
        {
            var e = new CancelObjectEventArgs(tabItem);
            RaiseTabRemoving(e);
            if (e.Cancel)
            {
                return;
            }
        }

        // The index is read before removal because afterwards the tab is no longer in Items.
        int ind = Items.IndexOf(tabItem);

        Items.Remove(tabItem);
        // These unsubscriptions match the ones in AddTab.
        tabItem.Renaming -= OnTabItemTitleChanging;
        tabItem.HeaderMouseDown -= OnTabItemMouseDown;
        tabItem.Renamed -= OnTabItemTitleChanged;
        tabItem.HeaderMouseLeftButtonDown -= OnTabItemDragMouseDown;
        tabItem.HeaderMouseMove -= OnTabItemDragMouseMove;
        tabItem.HeaderMouseLeftButtonUp -= OnTabItemDragMouseLeftButtonUp;
        tabItem.HeaderDragLeave -= OnDragTabItemLeave;
        tabItem.HeaderDragOver -= OnDragTabItemOver;
        tabItem.HeaderDrop -= OnDragTabItemDrop;
        if (!suppressEvents)
        {
            RaiseTabRemoved(tabItem);
        }

        // After removal, Items[ind - 1] is the neighbour that was on the left. With ind 0 the
        // first remaining real tab is chosen instead, so the plus tab is not selected.
        if (ind > 0)
        {
            SelectedItem = Items[ind - 1];
        }
        else if (GetTabItems().Count > 0)
        {
            SelectedItem = GetTabItems()[0];
        }
        else
        {
            SelectedItem = null;
        }
    }

    /// <summary>
    /// Moves the item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="ind">The index.</param>
    public void MoveTab(TabItemEx item, int ind)
    {
        // The index is applied after removal, so it counts positions among the remaining items.
        Items.Remove(item);
        Items.Insert(ind, item);
    }

    public virtual void CloseSelectedTab()
    {
        if (GetSelectedTab() != null)
        {
            RemoveTab(GetSelectedTab(), false);
        }
    }

    public void SelectFirstTab()
    {
        // Items[0] is the first item, which may be the plus tab when there are no real tabs.
        SelectedItem = Items[0];
    }

    public bool CanSelectNext()
    {
        return GetTabItems().Count > 1;
    }

    public bool CanSelectPrevious()
    {
        return GetTabItems().Count > 1;
    }

    public void SelectNextTab()
    {
        if (!CanSelectNext())
        {
            return;
        }

        // Cycles among real tabs only; from the last one it wraps round to index 0.
        if (SelectedIndex < GetTabItems().Count - 1)
        {
            SelectedIndex += 1;
        }
        else
        {
            SelectedIndex = 0;
        }
    }

    public void SelectPreviousTab()
    {
        if (!CanSelectPrevious())
        {
            return;
        }

        if (SelectedIndex > 0)
        {
            SelectedIndex -= 1;
        }
        else
        {
            // From the first tab it wraps round to the last real tab, skipping the plus tab after
            // it.
            SelectedIndex = GetTabItems().Count - 1;
        }
    }

    public bool HasMultipleVisibleTabs()
    {
        return GetTabItems().Count(item => item.IsVisible) > 1;
    }

    /// <summary>
    /// Lets the user pick a tab from a list and selects it.
    /// </summary>
    public void SelectTabFromDialog()
    {
        object selected = GetSelectedTab();
        // selected comes back by ref; when the picker returns false, the selection is left as it
        // was.
        if (!ItemPickerDialog.ShowPicker(GetTabItems(), ref selected, ResourceStrings.ResolveString(548641766), GetPluralName(), Window.GetWindow(this)))
        {
            return;
        }

        SelectedItem = selected;
        var tab = SelectedItem as TabItem;
        if (tab != null)
        {
            // Scrolls the strip so a chosen tab that was off screen becomes visible.
            tab.BringIntoView();
        }
    }

    public virtual bool CanMoveLeft
    {
        get { return SelectedIndex > 0; }
    }

    public virtual bool CanMoveRight
    {
        // This counts real tabs only, so the plus tab at the end is never a move target.
        get { return SelectedIndex < GetTabItems().Count - 1; }
    }

    public virtual bool CanReorder
    {
        get { return GetTabItems().Count > 1; }
    }

    public virtual bool CanRemove
    {
        // A remove is possible only with a selection, and never of the last tab unless empty is
        // allowed.
        get { return GetSelectedTab() != null && (GetAllowEmpty() || GetTabItems().Count > 1); }
    }

    public string GetSelectedTitle()
    {
        if (SelectedItem == null)
        {
            return null;
        }

        return ((TabItemEx) SelectedItem).Title;
    }

    public void SelectTabByTitle(string title)
    {
        // SingleOrDefault throws when two tabs share the title, and selects null when none
        // matches.
        SelectedItem = GetTabItems().SingleOrDefault(item => item.Title == title);
    }

    public TabItemEx GetSelectedTab()
    {
        var candidate = SelectedItem as TabItemEx;
        if (candidate == null) return (null);
        return candidate;
    }

    public List<TabItemEx> GetTabItems()
    {
        return Items.OfType<TabItemEx>().ToList();
    }

    public TabItemEx FindTabByTitle(string findme)
    {
        return GetTabItems().SingleOrDefault(item => item.Title == findme);
    }

    public TabItemEx GetEditingTab()
    {
        // Throws if more than one tab is being edited at the same time.
        return GetTabItems().SingleOrDefault(item => item.IsEditing);
    }

    public void StartEditingSelected()
    {
        GetSelectedTab()?.StartEditing();
    }

    public void CommitEditing()
    {
        TabItemEx tab = GetEditingTab();

        // If the edit is not accepted it is cancelled, so the tab never stays in editing mode.
        if (tab != null && !tab.AcceptEditing())
        {
            tab.CancelEditing();
        }
    }

    public void CancelEditing2()
    {
        GetEditingTab()?.CancelEditing();
    }

    /// <summary>
    /// Ends a tab title edit without renaming (the work area calls it before it changes what the tabs show).
    /// </summary>
    public void CancelEditingTabName() => CancelEditing2();

    /// <summary>
    /// Selects the tab of that title (the module bar reselects the module's last group so).
    /// </summary>
    public void ActivateTab(string title) => SelectTabByTitle(title);

    /// <summary>
    /// Determines whether ScrollBar arrows are needed to scroll the tabs.
    /// </summary>
    /// <returns>
    ///   <c>True</c> if is scrollable; otherwise, <c>false</c>.
    /// </returns>
    public bool IsScrollable()
    {
        // ApplyTemplate makes sure the viewer has been looked up before it is read. The viewer is
        // null when the template has no part with that name.
        ApplyTemplate();
        // With a single item, such as only the plus tab, the arrows stay hidden whatever the
        // widths are.
        return Items.Count > 1 && viewer.ViewportWidth < viewer.ExtentWidth;
    }

    /// <summary>
    /// Hides all tabs.
    /// </summary>
    public void HideTabs()
    {
        foreach (TabItem tabItem in Items)
        {
            WpfUtil.SetVisibility(false, new UIElement[] {tabItem});
        }
    }

    /// <summary>
    /// Shows all tabs.
    /// </summary>
    public void ShowTabs()
    {
        foreach (TabItem tabItem in Items)
        {
            WpfUtil.SetVisibility(true, new UIElement[] {tabItem});
        }
    }

    /// <summary>
    /// Shows the drop position marker beside the tab item.
    /// </summary>
    /// <param name="tabItem">The tab item.</param>
    /// <param name="before">if set to <c>true</c> [before].</param>
    public void ShowDropIndicator(TabItemEx tabItem, bool before)
    {
        if (dragAdorner == null)
        {
            // Only one marker exists at a time; a caller must hide the current one before showing
            // another.
            dragAdorner = new OffsetMarkerAdorner(tabItem, before, 0, null);
            tabItem.BringIntoView();
            AdornerLayer.GetAdornerLayer(this).Add(dragAdorner);
        }
    }

    /// <summary>
    /// Removes the drop position marker.
    /// </summary>
    public void HideDropIndicator()
    {
        if (dragAdorner != null)
        {
            AdornerLayer.GetAdornerLayer(this).Remove(dragAdorner);
            dragAdorner = null;
        }
    }

    /// <summary>
    /// Handles the drag and drop.
    /// </summary>
    /// <param name="droptarget">The droptarget.</param>
    /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
    /// <param name="asPrev">if set to <c>true</c>, the tab is dropped after the target.</param>
    public virtual void HandleDrop(TabItemEx droptarget, DragEventArgs e, bool asPrev)
    {
        HideDropIndicator();

        // Every path marks the event handled so the strip's viewer handler does not run again for
        // the same drop.
        if (!e.Data.GetDataPresent(typeof (TabItemEx)))
        {
            // ignore anything besides a tab
            e.Handled = true;
            return;
        }

        var tabSource = (TabItemEx) e.Data.GetData(typeof (TabItemEx));

        if (droptarget == tabSource)
        {
            // ignore move drops onto self
            e.Handled = true;
            return;
        }

        // When the drop lands on the strip's empty area rather than on a header, the target starts
        // as the last real tab's index, so the plus tab and other non-TabItemEx items are never
        // counted.
        int targetIndex = asPrev ? Items.OfType<TabItemEx>().Count() - 1 : Items.IndexOf(droptarget);
        int sourceIndex = Items.IndexOf(tabSource);

        e.Handled = true;

        Point pt = e.GetPosition(droptarget);
        // The right half of the target header counts as "after"; a drop on the strip's empty area
        // always counts as after the last tab.
        asPrev = (asPrev || pt.X > droptarget.ActualWidth / 2);

        // Removing the source shifts every later index down by one. When the tab moves to a later
        // position and lands before the target, the index is lowered to make up for that shift.
        // Example: source 1, target 4, dropped on the left half gives a final index of 3.
        if (!asPrev && sourceIndex < targetIndex) targetIndex--;
        // When landing after the target and coming from a later position, the tab goes one slot
        // past the target. Example: source 5, target 2, dropped on the right half gives 3.
        if (asPrev && sourceIndex > targetIndex) targetIndex++;

        MoveTab(tabSource, targetIndex);
        // The moved tab becomes selected and focused so it stays the current tab at its new place.
        tabSource.IsSelected = true;
        tabSource.Focus();

        // Subscribers get a Tuple of the tab, its old index and its new index, all counted in
        // Items.
        OnTabItemMoved(tabSource, sourceIndex, targetIndex);
    }

    #endregion


    #region Private methods

    /// <summary>
    /// Applies the scroll button context menu.
    /// </summary>
    private void ApplyScrollButtonContextMenu()
    {
        if (cmdLeft == null || cmdRight == null) return;

        // prepare context menu

        var cm = new ContextMenu();
        var mi = ControlFactory.CreateMenuItem(GetPluralName().AppendIfNotEndsWith("...", false), OnOverflowMenuItemClick, null, null, null);
        cm.Items.Add(mi);

        cmdLeft.ContextMenu = cm;
        cmdRight.ContextMenu = cm;
    }


    /// <summary>
    /// Initializes the plus template item.
    /// </summary>
    private void InitializePlusTemplateItem()
    {
        var item = new TabItem {Focusable = false, Template = (ControlTemplate) FindResource("HeaderPlusTemplate")};
        // The tooltip uses the singular name that is set at construction time, so calling
        // SetSingularName later does not change it.
        item.Header = ControlFactory.CreateImage(ResourceLoader.GetImage("plus_white.png"), 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, "Add new " + GetSingularName().ToLower());
        AddTabItem2 = item;
        AddTabItem2.MouseUp += OnPlusTabMouseUp;
        // Enter on the focused plus tab does the same as clicking it.
        AddTabItem2.KeyUp += (sender, e) =>
        {
            if (e.Key == Key.Enter)
            {
                OnNewTabRequested();
                e.Handled = true;
            }
        };

        Items.Add(AddTabItem2);
    }


    /// <summary>
    /// Handles the OnOverflowMenuItemClick event.
    /// Lets the user pick a tab from a list.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance which contains the data of this event.</param>
    private void OnOverflowMenuItemClick(object sender, RoutedEventArgs e)
    {
        SelectTabFromDialog();
    }


    /// <summary>
    /// Scrolls the tab headers to the right.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
    private void OnRightButtonClick(object sender, RoutedEventArgs e)
    {
        viewer.LineRight();
    }


    private void OnPlusTabMouseUp(object sender, MouseButtonEventArgs e)
    {
        OnNewTabRequested();
        e.Handled = true;
    }


    private void OnTabItemMouseDown(object sender, MouseButtonEventArgs e)
    {
        // The sender is passed as the event object, so selecting handlers can veto the click. A
        // cancel also marks the mouse event handled, which stops any further handling.
        var args = new CancelObjectEventArgs(sender);
        RaiseTabSelecting(args);
        e.Handled = args.Cancel;
        if (!args.Cancel)
        {
            SelectedItem = (TabItem) sender;
            // The layout is updated at once so the newly selected content is measured before the
            // drag-start logic on the same press runs.
            UpdateLayout();
        }
    }


    private void OnTabItemTitleChanging(object sender, ValueChangingEventArgs e)
    {
        OnTabItemRenaming(e);
    }


    private void OnTabItemTitleChanged(object sender, EventArgs e)
    {
        RaiseTabRenamed((TabItemEx) sender);
    }

    #endregion


    /// <summary>
    /// Called when the user asks for a new tab through the plus tab.
    /// </summary>
    protected virtual void OnNewTabRequested()
    {
    }


    #region Drag and drop

    private void OnTabItemDragMouseDown(object sender, MouseButtonEventArgs e)
    {
        var elem = (TabItemEx) sender;

        // if tab title is showing editor (renaming), do not alter editing state

        if (elem.IsEditing)
        {
            return;
        }

        elem.Focus();
        WpfUtil.Refresh(this); // draws focus inside tabcontrol rather than for header

        // With one item or fewer there is nothing to reorder, so no drag start point is recorded.
        if (Items.Count > 1)
        {
            // prepare drag, in case it starts
            dragStart = e.GetPosition(elem);
        }
        else
        {
            dragStart = null;
        }
    }


    private void OnTabItemDragMouseMove(object sender, MouseEventArgs e)
    {
        var elem = (TabItemEx) sender;

        if (elem.IsEditing)
        {
            return;
        }

        if (e.LeftButton == MouseButtonState.Pressed)
        {
            // mouse has been moved while left is still down... begin picking up the tab
            SelectedItem = elem;

            WpfUtil.Refresh(this);

            // dragStart is cleared before DoDragDrop, which blocks until the drop ends, so a
            // single press can start only one drag.
            if (dragStart != null)
            {
                Point mousePos = e.GetPosition(this);

                // Only drag when user moved the mouse by a reasonable amount.
                if (WpfHelpers.IsDragBeyondThreshold(mousePos, dragStart.Value, null, null))
                {
                    // Initialize the drag & drop operation
                    dragStart = null;
                    // The payload is the TabItemEx itself. The drop handlers check for this type
                    // and ignore anything else.
                    var dragData = new DataObject(typeof (TabItemEx), elem);
                    DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);

                    e.Handled = true;
                }
            }
        }
    }


    private void OnTabItemDragMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        HideDropIndicator();
    }


    private void OnDragTabItemLeave(object sender, DragEventArgs e)
    {
        HideDropIndicator();
    }


    private void OnDragTabItemOver(object sender, DragEventArgs e)
    {
        HandleItemDragReorder((TabItemEx) sender, e, false);
    }


    private void OnDragTabItemDrop(object sender, DragEventArgs e)
    {
        HandleDrop((TabItemEx) sender, e, false);
    }


    private void OnViewerDragOver(object sender, DragEventArgs e)
    {
        // Dragging over empty strip space previews a drop after the last real tab.
        TabItemEx last = GetTabItems().LastOrDefault();
        if (last == null)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
            return;
        }

        HandleItemDragReorder(last, e, true);
    }

    private void OnViewerDragLeave(object sender, DragEventArgs e)
    {
        HideDropIndicator();
    }

    private void OnViewerDrop(object sender, DragEventArgs e)
    {
        TabItemEx last = GetTabItems().LastOrDefault();
        if (last == null)
        {
            HideDropIndicator();
            e.Handled = true;
            return;
        }

        HandleDrop(last, e, true);
    }

    private void OnCmdLeftDragOver(object sender, DragEventArgs e)
    {
        // The scroll buttons never accept a drop; they only scroll while a tab is dragged over
        // them.
        e.Effects = DragDropEffects.None;

        if (e.Data.GetDataPresent(typeof (TabItemEx)))
        {
            viewer.LineLeft();
        }

        e.Handled = true;
    }

    private void OnCmdRightDragOver(object sender, DragEventArgs e)
    {
        e.Effects = DragDropEffects.None;

        if (e.Data.GetDataPresent(typeof (TabItemEx)))
        {
            viewer.LineRight();
        }

        e.Handled = true;
    }

    private void HandleItemDragReorder(TabItemEx escTarget, DragEventArgs e, bool asPrev)
    {
        e.Effects = DragDropEffects.None;

        if (e.Data.GetDataPresent(typeof (TabItemEx)))
        {
            // drop preview

            var escSource = (TabItemEx) e.Data.GetData(typeof (TabItemEx));

            if (escTarget != escSource)
            {
                // Uses the same index rule as HandleDrop so the preview marker matches where the
                // drop will really put the tab.
                int targetIndex = asPrev ? GetTabItems().Count() - 1 : Items.IndexOf(escTarget);
                int sourceIndex = Items.IndexOf(escSource);

                // Is the mouse at the right or left of the item
                Point pt = e.GetPosition(escTarget);
                asPrev = (asPrev || pt.X > escTarget.ActualWidth / 2);

                // a drop here would leave the tab where it is

                if (asPrev && targetIndex == sourceIndex - 1)
                {
                    HideDropIndicator();
                }
                else if (!asPrev && targetIndex == sourceIndex + 1)
                {
                    HideDropIndicator();
                }
                else
                {
                    // The adorner is rebuilt only when the target or side changes, so it is not
                    // recreated on every DragOver event.
                    if (dragAdorner == null || !ReferenceEquals(dragAdorner.AdornedElement, escTarget) || dragAdorner.AreMarkersShown() != asPrev)
                    {
                        HideDropIndicator();
                        ShowDropIndicator(escTarget, asPrev);
                    }

                    e.Effects = DragDropEffects.Move;
                }
            }
        }

        e.Handled = true;
    }

    #endregion Drag and Drop


    #region Event handling

    /// <summary>
    /// invoked after a tab has been added
    /// </summary>
    public event ObjectEventHandler TabAdded;

    /// <summary>
    /// invoked after a tab has been removed
    /// </summary>
    public event ObjectEventHandler TabRemoved;

    /// <summary>
    /// invoked when a tab is about to be added
    /// </summary>
    /// <param name="handler"></param>
    public void SubscribeTabAdding(CancelObjectEventHandler handler)
    {
        tabAdding += handler;
    }

    public void UnsubscribeTabAdding(CancelObjectEventHandler handler)
    {
        tabAdding -= handler;
    }

    /// <summary>
    /// invoked when a tab is about to be removed
    /// </summary>
    /// <param name="handler"></param>
    public void SubscribeTabRemoving(CancelObjectEventHandler handler)
    {
        tabRemoving += handler;
    }

    public void UnsubscribeTabRemoving(CancelObjectEventHandler handler)
    {
        tabRemoving -= handler;
    }

    /// <summary>
    /// invoked when a tab is being renamed
    /// </summary>
    /// <param name="handler"></param>
    public void SubscribeTabRenaming(NoteChangedEventHandler handler)
    {
        tabRenaming += handler;
    }

    public void UnsubscribeTabRenaming(NoteChangedEventHandler handler)
    {
        tabRenaming -= handler;
    }

    /// <summary>
    /// invoked when a tab has been renamed
    /// </summary>
    /// <param name="handler"></param>
    public void SubscribeTabRenamed(ObjectEventHandler handler)
    {
        tabRenamed += handler;
    }

    public void UnsubscribeTabRenamed(ObjectEventHandler handler)
    {
        tabRenamed -= handler;
    }

    /// <summary>
    /// invoked when a tab has been moved by drag and drop
    /// </summary>
    /// <param name="handler"></param>
    public void SubscribeTabMoved(ObjectEventHandler handler)
    {
        tabMoved += handler;
    }

    public void UnsubscribeTabMoved(ObjectEventHandler handler)
    {
        tabMoved -= handler;
    }

    /// <summary>
    /// invoked when the user is about to select a tab
    /// </summary>
    /// <param name="handler"></param>
    public void SubscribeTabSelecting(CancelObjectEventHandler handler)
    {
        tabSelecting += handler;
    }

    public void UnsubscribeTabSelecting(CancelObjectEventHandler handler)
    {
        tabSelecting -= handler;
    }

    /// <summary>
    /// The tab selecting event under the name the work area subscribes to (a handler can cancel the change).
    /// </summary>
    public event CancelObjectEventHandler SelectionChanging
    {
        add => SubscribeTabSelecting(value);
        remove => UnsubscribeTabSelecting(value);
    }


    protected virtual void RaiseTabAdding(CancelObjectEventArgs e)
    {
        tabAdding?.Invoke(this, e);
    }

    protected virtual void RaiseTabAdded(TabItemEx o)
    {
        TabAdded?.Invoke(this, new ObjectEventArgs(o));
    }

    protected virtual void RaiseTabRemoving(CancelObjectEventArgs e)
    {
        tabRemoving?.Invoke(this, e);
    }

    protected virtual void RaiseTabRemoved(TabItemEx o)
    {
        TabRemoved?.Invoke(this, new ObjectEventArgs(o));
    }

    /// <summary>
    /// Raises the tab renaming event.
    /// </summary>
    /// <param name="e">The <see cref="ValueChangingEventArgs"/> instance containing the event data.</param>
    protected virtual void OnTabItemRenaming(ValueChangingEventArgs e)
    {
        tabRenaming?.Invoke(this, e);
    }

    protected virtual void RaiseTabRenamed(TabItemEx o)
    {
        tabRenamed?.Invoke(this, new ObjectEventArgs(o));
    }

    /// <summary>
    /// invoked when a tab has been moved
    /// </summary>
    /// <param name="o"></param>
    /// <param name="source"></param>
    /// <param name="target"></param>
    protected virtual void OnTabItemMoved(TabItemEx o, int source, int target)
    {
        // The payload is wrapped in ObjectEventArgs, so a handler has to cast the object to the
        // Tuple to read it.
        tabMoved?.Invoke(this, new ObjectEventArgs(new Tuple<TabItemEx, int, int>(o, source, target)));
    }

    protected virtual void RaiseTabSelecting(CancelObjectEventArgs e)
    {
        tabSelecting?.Invoke(this, e);
    }

    #endregion
}
