/// <summary>
/// Provides back/forward navigation over DragOperation entries and a sortable list view.
/// NavigationHistory keeps two stacks: Visit pushes onto the back stack and empties the forward
/// stack. GoBack and GoForward move the top entry to the other stack and send that operation to its
/// start or its end. SortableListView builds its item container and GridView header styles in
/// OnApplyTemplate, hooking item and header events through EventSetters. A header click sorts by
/// the header's Tag, flipping direction on repeated clicks and swapping header templates. It raises
/// ItemActivated, HeaderSorted and ContentLoaded through add/remove methods that update the
/// delegate fields with a compare-and-swap loop.
/// </summary>
internal sealed class NavigationHistory {
  public TextEditorView Host;
  private System.Collections.Generic.Stack<DragOperation> backStack;
  private System.Collections.Generic.Stack<DragOperation> forwardStack;
  public NavigationHistory(TextEditorView host) {
    Host = host;
    SetBackStack(new System.Collections.Generic.Stack<DragOperation>());
    SetForwardStack(new System.Collections.Generic.Stack<DragOperation>());
  }
  public System.Collections.Generic.Stack<DragOperation> BackStack() {
    return backStack;
  }
  private void SetBackStack(System.Collections.Generic.Stack<DragOperation> stack) {
    backStack = stack;
  }
  public System.Collections.Generic.Stack<DragOperation> ForwardStack() {
    return forwardStack;
  }
  private void SetForwardStack(System.Collections.Generic.Stack<DragOperation> stack) {
    forwardStack = stack;
  }
  /// <summary>
  /// A new visit drops all forward entries; for example, back [A,B] and forward [C], then Visit(D),
  /// gives back [A,B,D] and an empty forward stack.
  /// </summary>
  public void Visit(DragOperation operation) {
    BackStack().Push(operation);
    ForwardStack().Clear();
  }
  /// <summary>
  /// Does nothing on an empty back stack; otherwise, for example, back [A,B] becomes [A] with B
  /// pushed on the forward stack, and B is sent to its start.
  /// </summary>
  public void GoBack() {
    if (!CanGoBack()) {
      return;
    }
    DragOperation operation = BackStack().Pop();
    ForwardStack().Push(operation);
    operation.GoToStart();
  }
  /// <summary>
  /// The mirror of GoBack: the top forward entry returns to the back stack and is sent to its end,
  /// so GoBack followed by GoForward restores both stacks.
  /// </summary>
  public void GoForward() {
    if (!CanGoForward()) {
      return;
    }
    DragOperation operation = ForwardStack().Pop();
    BackStack().Push(operation);
    operation.GoToEnd();
  }
  public bool CanGoBack() {
    return BackStack().Count > 0;
  }
  public bool CanGoForward() {
    return ForwardStack().Count > 0;
  }
  public void ClearHistory() {
    BackStack().Clear();
    ForwardStack().Clear();
  }
}

internal sealed class SortableListView : System.Windows.Controls.ListView {
  /// <summary>
  /// When false, a header click still raises HeaderSorted, but SortByHeader returns before sorting
  /// or changing templates.
  /// </summary>
  private bool sortingEnabled = true;

  /// <summary>
  /// Read together with lastSortedHeader: a repeat click on that header flips the direction, and a
  /// click on any other header resets it to Ascending.
  /// </summary>
  private System.ComponentModel.ListSortDirection sortDirection;

  /// <summary>
  /// The header that currently shows a direction template; null before the first sort and after
  /// ResetSort.
  /// </summary>
  private System.Windows.Controls.GridViewColumnHeader lastSortedHeader;
  /// <summary>
  /// Resource key of the style that item containers are based on. It must be set before
  /// OnApplyTemplate looks it up, and FindResource throws if the key cannot be found.
  /// </summary>
  private string itemStyleKey = ResourceStrings.ResolveString(548573584);
  private Morph.CSContracts.ObjectEventHandler itemActivated;
  private Morph.CSContracts.ObjectEventHandler<System.Windows.Controls.GridViewColumnHeader> headerSorted;
  private System.EventHandler contentLoaded;
  /// <summary>
  /// The header Tag used for the last sort; empty until a sort happens and again after ResetSort.
  /// </summary>
  private string sortPropertyName = string.Empty;

  public SortableListView() {
    // ContentLoaded is raised from the generator's status changes, each time the status becomes
    // ContainersGenerated.
    base.ItemContainerGenerator.StatusChanged += new System.EventHandler(OnContainerStatusChanged);
  }

  public bool SortingEnabled() {
    return sortingEnabled;
  }
  public void SetSortingEnabled(bool enabled) {
    sortingEnabled = enabled;
  }
  public string ItemStyleKey() {
    return itemStyleKey;
  }
  public void SetItemStyleKey(string key) {
    itemStyleKey = key;
  }

  private void OnContainerStatusChanged(object sender, System.EventArgs e) {
    if (base.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
      RaiseContentLoaded(e);
    }
  }

  public override void OnApplyTemplate() {
    base.OnApplyTemplate();
    // A new style replaces any ItemContainerStyle set earlier; the resource style survives only as
    // its BasedOn.
    base.ItemContainerStyle = new System.Windows.Style(typeof(System.Windows.Controls.ListViewItem));

    base.ItemContainerStyle.BasedOn = (System.Windows.Style)base.FindResource(ItemStyleKey());

    // EventSetters attach these handlers to every generated ListViewItem, so each handler's sender
    // is the item container.
    base.ItemContainerStyle.Setters.Add(new System.Windows.EventSetter(System.Windows.Controls.Control.MouseDoubleClickEvent, new System.Windows.Input.MouseButtonEventHandler(OnItemDoubleClick)));

    base.ItemContainerStyle.Setters.Add(new System.Windows.EventSetter(System.Windows.UIElement.PreviewMouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(OnItemPreviewMouseLeftButtonDown)));

    base.ItemContainerStyle.Setters.Add(new System.Windows.EventSetter(System.Windows.UIElement.MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(OnItemMouseLeftButtonUp)));

    base.ItemContainerStyle.Setters.Add(new System.Windows.EventSetter(System.Windows.UIElement.KeyDownEvent, new System.Windows.Input.KeyEventHandler(OnItemKeyDown)));

    base.ItemContainerStyle.Setters.Add(new System.Windows.EventSetter(System.Windows.UIElement.MouseEnterEvent, new System.Windows.Input.MouseEventHandler(OnItemMouseEnter)));

    base.ItemContainerStyle.Setters.Add(new System.Windows.EventSetter(System.Windows.UIElement.MouseLeaveEvent, new System.Windows.Input.MouseEventHandler(OnItemMouseLeave)));

    base.ItemContainerStyle.Setters.Add(new System.Windows.EventSetter(System.Windows.Controls.ListBoxItem.SelectedEvent, new System.Windows.RoutedEventHandler(OnItemSelected)));

    base.ItemContainerStyle.Setters.Add(new System.Windows.EventSetter(System.Windows.Controls.ListBoxItem.UnselectedEvent, new System.Windows.RoutedEventHandler(OnItemUnselected)));

    // Header styling and the click hook apply only when View is a GridView; with any other view,
    // OnHeaderClick is never reached.
    var gridView = base.View as System.Windows.Controls.GridView;
    if (gridView != null) {
      gridView.ColumnHeaderContainerStyle = new System.Windows.Style(typeof(System.Windows.Controls.GridViewColumnHeader));

      gridView.ColumnHeaderContainerStyle.BasedOn = (System.Windows.Style)base.FindResource(ResourceStrings.ResolveString(548573624));

      gridView.ColumnHeaderContainerStyle.Setters.Add(new System.Windows.EventSetter(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new System.Windows.RoutedEventHandler(OnHeaderClick)));
    }
  }

  public void OnItemDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
    // The value passed on is the container's Content, which is the data item and not the
    // ListViewItem.
    RaiseItemActivated(((System.Windows.Controls.ContentControl)sender).Content);
  }
  public void OnItemPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
  }

  public void OnItemMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
  }

  private void OnItemKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
  }

  public void OnItemMouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
  }

  public void OnItemMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
  }

  public void OnItemSelected(object sender, System.Windows.RoutedEventArgs e) {
  }

  public void OnItemUnselected(object sender, System.Windows.RoutedEventArgs e) {
  }

  public void OnHeaderClick(object sender, System.Windows.RoutedEventArgs e) {
    // The click source is taken as the header. The sort runs before HeaderSorted is raised, so
    // handlers see the new order.
    System.Windows.Controls.GridViewColumnHeader gridViewColumnHeader = (System.Windows.Controls.GridViewColumnHeader)e.OriginalSource;
    if (gridViewColumnHeader == null) {
      return;
    }

    SortByHeader(gridViewColumnHeader);
    RaiseHeaderSorted(gridViewColumnHeader);
  }

  protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e) {
    // A press whose hit test lands on the ScrollViewer, not on an item, clears the selection
    // before the normal mouse handling runs.
    if (base.InputHitTest(e.GetPosition(this)) is System.Windows.Controls.ScrollViewer) {
      base.UnselectAll();
    }
    base.OnMouseDown(e);
  }

  public void SetItemHeight(double height) {
    // Adds a setter to the style built in OnApplyTemplate; before that runs, no style exists and
    // the call has no effect.
    if (base.ItemContainerStyle != null) {
      base.ItemContainerStyle.Setters.Add(new System.Windows.Setter(System.Windows.FrameworkElement.HeightProperty, height));
    }
  }
  public void SetItemContextMenu(System.Windows.Controls.ContextMenu contextMenu) {
    if (base.ItemContainerStyle != null) {
      base.ItemContainerStyle.Setters.Add(new System.Windows.Setter(System.Windows.FrameworkElement.ContextMenuProperty, contextMenu));
    }
  }
  /// <summary>
  /// Acts only after containers are generated, and skips an item that has no container, as
  /// ContainerFromItem then returns null.
  /// </summary>
  public void RefreshItemBindings(object item) {
    if (base.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
      System.Windows.Controls.ListViewItem listViewItem = (System.Windows.Controls.ListViewItem)base.ItemContainerGenerator.ContainerFromItem(item);
      if (listViewItem != null) {
        RefreshTextBindings(listViewItem);
      }
    }
  }
  /// <summary>
  /// Walks the whole visual subtree depth first and makes each TextBlock's Text binding re-read its
  /// source value.
  /// </summary>
  protected void RefreshTextBindings(System.Windows.FrameworkElement element) {
    for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++) {
      System.Windows.FrameworkElement frameworkElement = (System.Windows.FrameworkElement)System.Windows.Media.VisualTreeHelper.GetChild(element, i);

      if (frameworkElement is System.Windows.Controls.TextBlock) {
        System.Windows.Data.BindingExpression bindingExpression = frameworkElement.GetBindingExpression(System.Windows.Controls.TextBlock.TextProperty);
        if (bindingExpression != null) {
          bindingExpression.UpdateTarget();
        }
      }
      // The recursion also enters the TextBlocks themselves, so elements nested inside them are
      // reached too.
      RefreshTextBindings(frameworkElement);
    }
  }

  public void ScrollToSelected() {
    if (base.SelectedItem != null) {
      base.ScrollIntoView(base.SelectedItem);
    }
  }

  private string SortPropertyName() {
    return sortPropertyName;
  }
  private void SetSortPropertyName(string propertyName) {
    sortPropertyName = propertyName;
  }

  private System.ComponentModel.ListSortDirection SortDirection() {
    return sortDirection;
  }
  private void SetSortDirection(System.ComponentModel.ListSortDirection direction) {
    sortDirection = direction;
  }

  private void SortByHeader(System.Windows.Controls.GridViewColumnHeader header) {
    if (!SortingEnabled()) {
      return;
    }
    // The padding header and a header with no Tag are ignored; the Tag holds the name of the
    // property to sort by.
    if (header == null || header.Role == System.Windows.Controls.GridViewColumnHeaderRole.Padding) {
      return;
    }
    if (header.Tag == null) {
      return;
    }
    // For example, the first click on header A sorts Ascending, the second Descending and the
    // third Ascending again; a click on B then sorts Ascending, and A's template returns to the
    // unsorted one.
    if (header != lastSortedHeader) {
      SetSortDirection(System.ComponentModel.ListSortDirection.Ascending);
    } else {
      System.ComponentModel.ListSortDirection listSortDirection;
      if (SortDirection() != System.ComponentModel.ListSortDirection.Ascending) {
        listSortDirection = System.ComponentModel.ListSortDirection.Ascending;
      } else {
        listSortDirection = System.ComponentModel.ListSortDirection.Descending;
      }
      SetSortDirection(listSortDirection);
    }
    SetSortPropertyName((string)header.Tag);
    Morph.Wpf.Common.Utils.WpfUtil.SortItemsControl(this, SortPropertyName(), SortDirection());
    // The clicked header gets the template for the new direction, looked up by resource key.
    header.Column.HeaderTemplate = (SortDirection() == System.ComponentModel.ListSortDirection.Ascending) ? (System.Windows.DataTemplate)base.FindResource(ResourceStrings.ResolveString(548573560)) : (System.Windows.DataTemplate)base.FindResource(ResourceStrings.ResolveString(548573534));
    if (lastSortedHeader != null && lastSortedHeader != header) {
      lastSortedHeader.Column.HeaderTemplate = (System.Windows.DataTemplate)base.FindResource(ResourceStrings.ResolveString(548573460));
    }
    lastSortedHeader = header;
  }

  /// <summary>
  /// Clears only the remembered sort state and the header template; the items keep their current
  /// order.
  /// </summary>
  public void ResetSort() {
    SetSortPropertyName(string.Empty);
    SetSortDirection(System.ComponentModel.ListSortDirection.Ascending);
    if (lastSortedHeader != null) {
      lastSortedHeader.Column.HeaderTemplate = (System.Windows.DataTemplate)base.FindResource(ResourceStrings.ResolveString(548573460));
    }
    lastSortedHeader = null;
  }

  /// <summary>
  /// Lock-free subscribe: combine the handler with the current list and store the result only if
  /// the field is still unchanged, otherwise retry with the newer value. The other add and remove
  /// methods follow the same pattern.
  /// </summary>
  public void AddItemActivated(Morph.CSContracts.ObjectEventHandler handler) {
    Morph.CSContracts.ObjectEventHandler objectEventHandler = itemActivated;
    Morph.CSContracts.ObjectEventHandler objectEventHandler2;
    do {
      objectEventHandler2 = objectEventHandler;
      Morph.CSContracts.ObjectEventHandler value = (Morph.CSContracts.ObjectEventHandler)System.Delegate.Combine(objectEventHandler2, handler);
      objectEventHandler = System.Threading.Interlocked.CompareExchange(ref itemActivated, value, objectEventHandler2);
    } while ((object)objectEventHandler != objectEventHandler2);
  }
  public void RemoveItemActivated(Morph.CSContracts.ObjectEventHandler handler) {
    Morph.CSContracts.ObjectEventHandler objectEventHandler = itemActivated;
    Morph.CSContracts.ObjectEventHandler objectEventHandler2;
    do {
      objectEventHandler2 = objectEventHandler;
      Morph.CSContracts.ObjectEventHandler value = (Morph.CSContracts.ObjectEventHandler)System.Delegate.Remove(objectEventHandler2, handler);
      objectEventHandler = System.Threading.Interlocked.CompareExchange(ref itemActivated, value, objectEventHandler2);
    } while ((object)objectEventHandler != objectEventHandler2);
  }
  public void AddHeaderSorted(Morph.CSContracts.ObjectEventHandler<System.Windows.Controls.GridViewColumnHeader> handler) {
    Morph.CSContracts.ObjectEventHandler<System.Windows.Controls.GridViewColumnHeader> objectEventHandler = headerSorted;
    Morph.CSContracts.ObjectEventHandler<System.Windows.Controls.GridViewColumnHeader> objectEventHandler2;
    do {
      objectEventHandler2 = objectEventHandler;
      Morph.CSContracts.ObjectEventHandler<System.Windows.Controls.GridViewColumnHeader> value = (Morph.CSContracts.ObjectEventHandler<System.Windows.Controls.GridViewColumnHeader>)System.Delegate.Combine(objectEventHandler2, handler);
      objectEventHandler = System.Threading.Interlocked.CompareExchange(ref headerSorted, value, objectEventHandler2);
    } while ((object)objectEventHandler != objectEventHandler2);
  }
  public void RemoveHeaderSorted(Morph.CSContracts.ObjectEventHandler<System.Windows.Controls.GridViewColumnHeader> handler) {
    Morph.CSContracts.ObjectEventHandler<System.Windows.Controls.GridViewColumnHeader> objectEventHandler = headerSorted;
    Morph.CSContracts.ObjectEventHandler<System.Windows.Controls.GridViewColumnHeader> objectEventHandler2;
    do {
      objectEventHandler2 = objectEventHandler;
      Morph.CSContracts.ObjectEventHandler<System.Windows.Controls.GridViewColumnHeader> value = (Morph.CSContracts.ObjectEventHandler<System.Windows.Controls.GridViewColumnHeader>)System.Delegate.Remove(objectEventHandler2, handler);
      objectEventHandler = System.Threading.Interlocked.CompareExchange(ref headerSorted, value, objectEventHandler2);
    } while ((object)objectEventHandler != objectEventHandler2);
  }
  public void AddContentLoaded(System.EventHandler handler) {
    System.EventHandler eventHandler = contentLoaded;
    System.EventHandler eventHandler2;
    do {
      eventHandler2 = eventHandler;
      System.EventHandler value = (System.EventHandler)System.Delegate.Combine(eventHandler2, handler);
      eventHandler = System.Threading.Interlocked.CompareExchange(ref contentLoaded, value, eventHandler2);
    } while ((object)eventHandler != eventHandler2);
  }
  public void RemoveContentLoaded(System.EventHandler handler) {
    System.EventHandler eventHandler = contentLoaded;
    System.EventHandler eventHandler2;
    do {
      eventHandler2 = eventHandler;
      System.EventHandler value = (System.EventHandler)System.Delegate.Remove(eventHandler2, handler);
      eventHandler = System.Threading.Interlocked.CompareExchange(ref contentLoaded, value, eventHandler2);
    } while ((object)eventHandler != eventHandler2);
  }

  /// <summary>
  /// The null-conditional call makes raising with no subscribers do nothing.
  /// </summary>
  protected void RaiseItemActivated(Morph.CSContracts.ObjectEventArgs e) {
    itemActivated?.Invoke(this, e);
  }
  protected void RaiseItemActivated(object item) {
    RaiseItemActivated(new Morph.CSContracts.ObjectEventArgs(item));
  }

  protected void RaiseHeaderSorted(Morph.CSContracts.ObjectEventArgs<System.Windows.Controls.GridViewColumnHeader> e) {
    headerSorted?.Invoke(this, e);
  }
  protected void RaiseHeaderSorted(System.Windows.Controls.GridViewColumnHeader header) {
    RaiseHeaderSorted(new Morph.CSContracts.ObjectEventArgs<System.Windows.Controls.GridViewColumnHeader>(header));
  }

  protected void RaiseContentLoaded(System.EventArgs e) {
    contentLoaded?.Invoke(this, e);
  }
}
