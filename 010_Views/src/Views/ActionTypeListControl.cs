/*
 * Shows a list of action types, each an ActionInfo wrapped in an ActionTypeListItem that carries
 * its display name and image, and reports a double-click on an item or a change of selection
 * through its own two events. Callers fill it with SetActionTypes or SetItemsSource and read the
 * choice back with GetSelectedActionType or GetSelectedType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.AddData;

namespace Views;

/// <summary>
/// Interaction logic for CtlSelectActionForAutomation.xaml
/// </summary>
internal sealed partial class ActionTypeListControl : UserControl
{
    #region constructors and destructors

    public ActionTypeListControl()
    {
        InitializeComponent();

        // The item container style is built in code so that every ListBoxItem keeps the look of
        // the LbiSelectionBorder resource and also gets a double-click handler; FindResource
        // throws if that key cannot be found.
        var sty = new Style(typeof(ListBoxItem));
        sty.BasedOn = (Style)FindResource("LbiSelectionBorder");
        sty.Setters.Add(new EventSetter(Control.MouseDoubleClickEvent, new MouseButtonEventHandler((s, e) =>
        {
            RaiseItemDoubleClick(EventArgs.Empty);
            // Marking the click handled keeps it from bubbling further once ItemDoubleClick has
            // been raised.
            e.Handled = true;
        })));
        ActionTypeList.ItemContainerStyle = sty;
    }

    #endregion

    #region events

    public event EventHandler ItemDoubleClick;

    protected void RaiseItemDoubleClick(EventArgs e)
    {
        ItemDoubleClick?.Invoke(this, e);
    }

    public event EventHandler SelectionChanged;

    protected void RaiseSelectionChanged(EventArgs e)
    {
        SelectionChanged?.Invoke(this, e);
    }
    #endregion

    #region methods

    /// <summary>
    /// Forwards the list's selection change as a plain EventArgs, so listeners do not see which
    /// items were added or removed.
    /// </summary>
    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        RaiseSelectionChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Replaces the whole items source; each entry shows the ActionInfo's DisplayName and Image and
    /// keeps the ActionInfo itself as its Mapping.
    /// </summary>
    public void SetActionTypes(List<ActionInfo> value)
    {
        List<ActionTypeListItem> mappingItems = new List<ActionTypeListItem>();
        foreach (var m in value)
        {
            mappingItems.Add(new ActionTypeListItem(m.DisplayName, m.Image, m));
        }
        SetItemsSource(mappingItems);
    }

    public Style GetListStyle()
    {
        return ActionTypeList.Style;
    }

    public void SetListStyle(Style style)
    {
        ActionTypeList.Style = style;
    }

    public IEnumerable GetItemsSource()
    {
        return ActionTypeList.ItemsSource;
    }

    public void SetItemsSource(IEnumerable items)
    {
        ActionTypeList.ItemsSource = items;
    }

    /// <summary>
    /// Returns null when nothing is selected, when the selected item is not an ActionTypeListItem,
    /// or when it has no Mapping.
    /// </summary>
    public Type GetSelectedType()
    {
        return (ActionTypeList.SelectedItem as ActionTypeListItem)?.Mapping?.GetItemType();
    }

    public ActionInfo GetSelectedActionType()
    {
        return (ActionTypeList.SelectedItem as ActionTypeListItem)?.Mapping;
    }
    #endregion
}
