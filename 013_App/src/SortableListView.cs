/*
 * A ListView that rebuilds its item container style each time its template is applied. The new
 * style is based on a resource style and attaches mouse, key and selection handlers to every item
 * through event setters. For a GridView view, it also builds a column header style whose click is
 * handled the same way. A mouse press on the empty scroll area clears the selection before normal
 * handling runs. Fields hold the sort direction, the last header clicked, the sort property name,
 * filter text and handler delegates.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts;


internal partial class SortableListView : ListView
{
    private ListSortDirection sortDirection;
    private GridViewColumnHeader lastHeaderClicked;
    private ObjectEventHandler itemActivatedHandler;
    private ObjectEventHandler<GridViewColumnHeader> columnHeaderClickedHandler;
    private EventHandler itemsGeneratedHandler;
    private bool isSortingEnabled = true;
    /// <summary>
    /// Sorting starts enabled and keyed on a property named "Name".
    /// </summary>
    private string sortPropertyName = "Name";
    private string filterText = string.Empty;

    public SortableListView()
    {
        // Subscribed in the constructor so changes in item container generation are seen from the
        // start.
        ItemContainerGenerator.StatusChanged += OnItemContainerStatusChanged;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // A new style is built on every template application and replaces any item container style
        // assigned earlier.
        ItemContainerStyle = new Style(typeof(ListViewItem));
        ItemContainerStyle.BasedOn = (Style)FindResource(GetItemContainerStyleKey());

        var setters = ItemContainerStyle.Setters;
        // Event setters attach these handlers to every generated ListViewItem, so each handler
        // receives the item container as its sender.
        setters.Add(new EventSetter(MouseDoubleClickEvent, new MouseButtonEventHandler(OnItemMouseDoubleClick)));
        setters.Add(new EventSetter(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnItemPreviewMouseLeftButtonDown)));
        setters.Add(new EventSetter(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnItemMouseLeftButtonUp)));
        setters.Add(new EventSetter(KeyDownEvent, new KeyEventHandler(OnItemKeyDown)));
        setters.Add(new EventSetter(MouseEnterEvent, new MouseEventHandler(OnItemMouseEnter)));
        setters.Add(new EventSetter(MouseLeaveEvent, new MouseEventHandler(OnItemMouseLeave)));
        setters.Add(new EventSetter(ListBoxItem.SelectedEvent, new RoutedEventHandler(OnItemSelected)));
        setters.Add(new EventSetter(ListBoxItem.UnselectedEvent, new RoutedEventHandler(OnItemUnselected)));

        // Only GridView views get header click handling; other views keep their default headers.
        if (View is GridView gridView)
        {
            gridView.ColumnHeaderContainerStyle = new Style(typeof(GridViewColumnHeader));
            gridView.ColumnHeaderContainerStyle.BasedOn = (Style)FindResource("gridViewColumnHeaderStyle");
            // GridViewColumnHeader derives from ButtonBase, so its Click event reports header
            // clicks.
            gridView.ColumnHeaderContainerStyle.Setters.Add(new EventSetter(ButtonBase.ClickEvent, new RoutedEventHandler(OnColumnHeaderClick)));
        }
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        // A hit on the ScrollViewer itself means the press landed on empty list space rather than
        // on an item, so the selection is cleared.
        if (InputHitTest(e.GetPosition(this)) is ScrollViewer)
        {
            UnselectAll();
        }

        base.OnMouseDown(e);
    }
}
