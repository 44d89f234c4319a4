using Morph.Ai;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Controls.DataGrid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Views;

/// <summary>
///     A grid meant to show a list of objects.
/// </summary>
internal class SortableObjectGrid : GridHostControl
{
    #region Constructors

    /// <summary>
    ///     A grid meant to show a list of objects.
    /// </summary>
    public SortableObjectGrid()
    {
        // Every cell's text, alignment and background is asked for through ObjectAtRowFiltered, so
        // rendering reads ItemsSource live and shows a sort or selection change on the next
        // Refresh.
        SetCellStyleProvider(ObjectAtRowFiltered);

        // sort by the clicked column
        SetRowSelectedHandler(columnIndex =>
        {
            // The index comes from the base grid and may be outside the column range, so it is
            // checked before the cast to ObjectGridColumn.
            if (SortEnabled && NumberUtil.IsBetween(columnIndex, 0, Columns.Count - 1))
            {
                var column = (ObjectGridColumn)Columns[columnIndex];
                var sortedColumn = GetSortedColumn();
                // Only one column may carry a sort direction, because GetSortedColumn uses
                // SingleOrDefault and would throw if two columns were sorted at once.
                if (sortedColumn != null && !ReferenceEquals(sortedColumn, column))
                {
                    sortedColumn.SortDirection = null;
                }

                // Clicking an unsorted column starts it ascending; each further click on the same
                // column flips between ascending and descending and never clears it.
                if (!column.SortDirection.HasValue)
                {
                    column.SortDirection = ListSortDirection.Ascending;
                }
                else
                {
                    column.SortDirection = column.SortDirection == ListSortDirection.Ascending
                        ? ListSortDirection.Descending
                        : ListSortDirection.Ascending;
                }

                // All indicators are cleared first so that only the clicked column shows an arrow.
                ResetSortIndicators();
                if (column.SortDirection == ListSortDirection.Ascending)
                {
                    column.SortIndicatorType = SortIndicator.Ascending;
                }
                else if (column.SortDirection == ListSortDirection.Descending)
                {
                    column.SortIndicatorType = SortIndicator.Descending;
                }

                SortGrid(column);
            }
        });
        // The visible-row filter is answered by RowValueProcessor, which uses the row filter when
        // one is set and otherwise the set of selected objects.
        SetRowVisibleFilter(RowValueProcessor);
        SetRowResizedHandler(SelectRow);

        // listen to text input for the incremental search
        TextCompositionManager.AddTextInputHandler(this, ThisGrid_PreviewTextInput);
    }

    #endregion Constructors

    #region Brushes
    private static Brush _FocusedSelection;
    private static Brush _FocusedSelectionSecondary;
    private static Brush _UnFocusedSelection;
    private static Brush _UnFocusedSelectionSecondary;
    #endregion Brushes

    #region Methods

    /// <see cref="FrameworkElement.OnPreviewKeyDown" />
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // did we get a toggle key and a valid row index?
        if (NumberUtil.IsBetween(GetHeaderRowCount(), 0, GetRowCount() - 1) && e.Key == Key.Space)
        {
            // The object is read before the selection action runs, because the callback or Refresh
            // may change which row GetHeaderRowCount points at.
            var source = ItemsSource[GetHeaderRowCount()]; // needs to be grabbed BEFORE it potentially changes
            // Space toggles the object in the selection set only in multi mode, meaning no row
            // filter is set; in either mode the activated callback still gets the object.
            if (IsMulti())
            {
                // did re-clicked an already selected object? remove it
                if (SelectedEntities.Contains(ItemsSource[GetHeaderRowCount()]))
                {
                    SelectedEntities.Remove(ItemsSource[GetHeaderRowCount()]);
                }
                // otherwise, simply add the newly selected object
                else
                {
                    SelectedEntities.Add(ItemsSource[GetHeaderRowCount()]);
                }
            }

            // invoke the delegate
            RowSelectedAction?.Invoke(source);

            Refresh();

            // The key is marked handled so Space is not also processed as a key for the row, but
            // the base handler is still called afterwards.
            e.Handled = true;
        }

        base.OnPreviewKeyDown(e);
    }

    /// <see cref="FrameworkElement.OnIsKeyboardFocusWithinChanged" />
    protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
    {
        // Focus changes swap between the focused and unfocused selection brushes, so cells are
        // redrawn.
        Refresh();
        base.OnIsKeyboardFocusWithinChanged(e);
    }

    /// <summary>
    ///     Prepares the grid for the passed type of object.
    /// </summary>
    /// <param name="type"></param>
    public void SetItemType(Type type)
    {
        // With a typed getter in place, cell values and sorting go through FastProperties instead
        // of the reflection lookup in GetCellValue.
        FastProperties = new FastPropertyGetter(type);
    }

    /// <summary>
    ///     Adds a column to the grid.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="propertyName"></param>
    /// <param name="size"></param>
    public ObjectGridColumn AddColumn(string name, string propertyName, int size,
        TextAlignment alignProperty, string sortPropertyName)
    {
        var gridColumn = new ObjectGridColumn(name, propertyName, size, alignProperty, sortPropertyName);
        Columns.Add(gridColumn);

        return gridColumn;
    }

    /// <summary>
    ///     Obtains the wrapped list of objects.
    /// </summary>
    public IList GetItems()
    {
        return ItemsSource;
    }

    /// <summary>
    ///     Sets the list of objects to display.
    /// </summary>
    /// <param name="ls"></param>
    public void SetItems(IList ls)
    {
        // Only a different list instance clears the multi-selection; passing the same list again,
        // for example after its contents changed, keeps the selected objects.
        var resetSeleciton = !ReferenceEquals(ItemsSource, ls);

        ItemsSource = ls;
        // A null list is shown as zero rows.
        SetRowCount(ItemsSource != null ? ItemsSource.Count : 0);

        // null the selected cells if this is a new list
        if (resetSeleciton && IsMulti())
        {
            SelectedEntities.Clear();
        }

        // The selected cell is cleared for every new assignment, including the same list.
        SelectRange(-1, -1);
    }

    /// <summary>
    ///     Gets the row-object, as determined by the selected row number.
    /// </summary>
    public object GetSelectedItem()
    {
        // Returns null when there are no items or the current row index is outside 0..rowCount-1,
        // including the -1 "no row" state.
        if (CollectionUtil.IsListNullOrEmpty(GetItems()) || !NumberUtil.IsBetween(GetHeaderRowCount(), 0, GetRowCount() - 1))
        {
            return null;
        }

        return GetItems()[GetHeaderRowCount()];
    }

    /// <summary>
    ///     Sets the object from which to gather the row index and then perform a select. If null then resets the selcted
    ///     row index.
    /// </summary>
    public void SelectItem(object objectToSelect)
    {
        if (objectToSelect != null)
        {
            // IndexOf returns -1 for an object not in the list, which leaves no row selected, the
            // same as passing null.
            SelectRange(GetFooterRowCount(), GetItems().IndexOf(objectToSelect));
        }
        else
        {
            SelectRange(GetFooterRowCount(), -1);
        }
    }

    /// <summary>
    ///     The list of objects to display.
    /// </summary>
    private IList ItemsSource;

    /// <summary>
    ///     Reads the property values of the displayed objects.
    /// </summary>
    private FastPropertyGetter FastProperties;

    /// <summary>
    ///     Obtains the value to be rendered by evaluating the propert name on the object at the passed row.
    /// </summary>
    public object GetCellValue(int rowIndex, string propertyName)
    {
        // Out-of-range rows give null so callers can scan past the last row; ItemsSource must not
        // be null here.
        if (rowIndex < 0 || rowIndex > ItemsSource.Count - 1)
        {
            return null;
        }

        var o = ItemsSource[rowIndex];
        return GetCellValue(o, propertyName);
    }

    /// <summary>
    ///     Obtains the value to be rendered by evaluating the propert name on the passed object.
    /// </summary>
    public object GetCellValue(object o, string propertyName)
    {
        if (string.IsNullOrEmpty(propertyName))
        {
            // An empty property name makes the cell show the row object itself, through its
            // ToString.
            return o;
        }

        if (FastProperties == null)
        {
            return ReflectionUtil.GetPropertyValue(o, propertyName);
        }
        else
        {
            return FastProperties.Get(o, propertyName);
        }
    }

    /// <summary>
    ///     Callback to obtain the text, alignment and background of the cell at the passed position.
    /// </summary>
    private Tuple<string, TextAlignment, Brush, Brush> ObjectAtRowFiltered(int cellRenderColumnNumber,
        int cellRenderRowNumber)
    {
        if (NumberUtil.IsBetween(cellRenderRowNumber, 0, GetRowCount() - 1) &&
            NumberUtil.IsBetween(cellRenderColumnNumber, 0, Columns.Count - 1))
        {
            var column = (ObjectGridColumn)Columns[cellRenderColumnNumber];
            var textToRender = string.Empty;

            var value = GetCellValue(cellRenderRowNumber, column.PropertyName);
            if (value != null)
            {
                textToRender = value.ToString();
            }

            Brush backgroundBrush = null;
            // SELECTION always trumps so take care of it first
            if (cellRenderColumnNumber == GetFooterRowCount() && cellRenderRowNumber == GetHeaderRowCount())
            {
                backgroundBrush = IsKeyboardFocusWithin ? GetSelectedFocusBrush() : GetSelectedBrush();
            }
            else if (cellRenderRowNumber == GetHeaderRowCount())
            {
                backgroundBrush = IsKeyboardFocusWithin ?
                    GetSortedFocusBrush() : GetSortedBrush();
            }
            else if (value == null)
            {
                // there is no value at this location so cover the cell with another color
                backgroundBrush = GetDefaultBrush();
            }
            return new Tuple<string, TextAlignment, Brush, Brush>(textToRender, column.Alignment, backgroundBrush, null);
        }

        return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
    }

    private bool RowValueProcessor(int rowIndex)
    {
        if (ItemsSource.Count > 0 && NumberUtil.IsBetween(rowIndex, 0, ItemsSource.Count - 1))
        {
            // with a row filter the filter decides, otherwise the row must be among the selected objects
            if (!IsMulti())
            {
                // In filter mode the filter callback decides for each object; in multi mode the
                // row counts only when its object is in SelectedEntities.
                return RowSelectedFilterFunction(ItemsSource[rowIndex]);
            }

            return SelectedEntities.Contains(ItemsSource[rowIndex]);
        }
        return false;
    }

    private void SelectRow(int rowIndex)
    {
        // An empty list or an out-of-range index is ignored, so no callback fires for a click
        // outside the data.
        if (ItemsSource.Count > 0 && NumberUtil.IsBetween(rowIndex, 0, ItemsSource.Count - 1))
        {
            var source = ItemsSource[rowIndex];
            if (IsMulti())
            {
                // did re-clicked an already selected object? remove it
                if (SelectedEntities.Contains(source))
                {
                    SelectedEntities.Remove(source);
                }
                // otherwise, simply add the newly selected object
                else
                {
                    SelectedEntities.Add(source);
                }
            }

            // invoke the delegate
            RowSelectedAction?.Invoke(source);

            Refresh();
        }
    }

    /// <summary>
    ///     Queries the sorted state of the columns and returns the one of them that is sorted.
    ///     If there is no single column sorted it returns null.
    /// </summary>
    public ObjectGridColumn GetSortedColumn()
    {
        // SingleOrDefault throws if more than one column has a direction, so the click handler
        // clears the previous column before setting a new one.
        return Columns.Cast<ObjectGridColumn>().SingleOrDefault(c => c.SortDirection != null);
    }

    /// <summary>
    ///     Sorts the grid based on the currently sorted column.
    /// </summary>
    public void SortCurrentColumn()
    {
        SortGrid(GetSortedColumn());
    }

    /// <summary>
    ///     Sorts the grid using the given sort column.
    /// </summary>
    private void SortGrid(ObjectGridColumn sortColumn)
    {
        // With no list or no sorted column nothing happens; a column whose direction is null is
        // not sorted either.
        if (GetItems() == null)
        {
            return;
        }

        if (sortColumn != null)
        {
            if (sortColumn.SortDirection.HasValue)
            {
                var selectedRowObject = GetSelectedItem();

                // The sort uses SortPropertyName when given, else the displayed property, so a
                // column can show formatted text yet sort by a raw value.
                var comparer = new FastObjectComparer(
                        !string.IsNullOrEmpty(sortColumn.SortPropertyName)
                            ? sortColumn.SortPropertyName
                            : sortColumn.PropertyName,
                        FastProperties, sortColumn.SortDirection.GetValueOrDefault() == ListSortDirection.Descending,
                        string.Empty);

                // ArrayList.Adapter sorts the caller's list in place, so GetItems afterwards
                // returns the same list in the new order.
                var arrayList = System.Collections.ArrayList.Adapter(GetItems());
                arrayList.Sort(comparer);

                // restore selection
                if (selectedRowObject != null)
                {
                    SetHeaderRowCount(GetItems().IndexOf(selectedRowObject));
                    SelectRange(GetFooterRowCount(), GetHeaderRowCount());
                    return;
                }

                Refresh();
            }
        }
    }
    #endregion Methods

    #region Properties

    /// <summary>
    ///     If set, clicking a column sorts the grid by that column.
    /// </summary>
    public bool SortEnabled { get; set; } = true;

    #endregion Properties

    #region Incremental_search

    /// <summary>
    ///     The property on which to run incremental search. (Stores the property.)
    /// </summary>
    private string _IncrementalSearchPropertyName = string.Empty;

    /// <summary>
    ///     The property on which to run incremental search. (Grabs the property.)
    /// </summary>
    public string GetSearchText()
    {
        return _IncrementalSearchPropertyName;
    }

    /// <summary>
    ///     The property on which to run incremental search. (Sets the property.)
    /// </summary>
    public void SetSearchText(string value)
    {
        _IncrementalSearchPropertyName = value;
    }

    /// <summary>
    ///     Runs the incremental search with the typed text.
    /// </summary>
    private void ThisGrid_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        IncrementalSearchText(e.Text);
        e.Handled = true;
    }

    private void IncrementalSearchText(string letters)
    {
        if (string.IsNullOrEmpty(GetSearchText()))
        {
            return;
        }

        // The search starts on the row after the current one, or at row 0 when none is selected,
        // so typing the same letter again moves to the next match.
        var startRow = GetHeaderRowCount() == -1 ? 0 : GetHeaderRowCount() + 1;
        var selectPropertyPropertyName = 0;
        // When the searched property is also a shown column, a hit selects that column's cell;
        // otherwise column 0 is selected.
        var selecetedProperty = Columns.Cast<ObjectGridColumn>()
            .SingleOrDefault(c => c.PropertyName == GetSearchText());
        if (selecetedProperty != null)
        {
            selectPropertyPropertyName = Columns.IndexOf(selecetedProperty);
        }
        if (ScanForIncremetalSearchHit(letters, startRow, GetRowCount() - 1, selectPropertyPropertyName))
        {
            return;
        }

        // The second pass wraps round from the top up to the row before the current one, so every
        // row is tried once; with no current row its end is -1 and the loop does not run.
        if (ScanForIncremetalSearchHit(letters, 0, GetHeaderRowCount() - 1, selectPropertyPropertyName))
        {
            return;
        }
    }

    /// <summary>
    ///     Scan the item to see if there is a hit or not.
    /// </summary>
    private bool ScanForIncremetalSearchHit(string letters, int startRow, int endRow, int selectPropertyPropertyName)
    {
        for (var o = startRow; o <= endRow; o++)
        {
            var v = GetCellValue(o, GetSearchText());

            // The match is a case-insensitive prefix test on the ToString of the value; null
            // values never match.
            if (v != null && StringUtil.StringStartsWithCaseInsensitive(v.ToString(), letters))
            {
                SelectRange(selectPropertyPropertyName, o);
                return true;
            }
        }

        return false;
    }
    #endregion Incremental_search

    #region Feed_the_filter

    /// <summary>
    ///     Callback deciding whether the object of a row is shown as selected.
    /// </summary>
    private Func<object, bool> RowSelectedFilterFunction { get; set; }

    /// <summary>
    ///     Callback deciding whether the object of a row is shown as selected. (Getter)
    /// </summary>
    public Func<object, bool> GetRowFilter()
    {
        return RowSelectedFilterFunction;
    }

    /// <summary>
    ///     Callback deciding whether the object of a row is shown as selected. (Setter)
    /// </summary>
    public void SetRowFilter(Func<object, bool> value)
    {
        RowSelectedFilterFunction = value;
    }

    /// <summary>
    ///     Callback invoked with the object of an activated row.
    /// </summary>
    private Action<object> RowSelectedAction { get; set; }

    /// <summary>
    ///     Callback invoked with the object of an activated row. (Getter)
    /// </summary>
    public Action<object> GetItemActivated()
    {
        return RowSelectedAction;
    }

    /// <summary>
    ///     Callback invoked with the object of an activated row. (Setter)
    /// </summary>
    public void SetItemActivated(Action<object> value)
    {
        RowSelectedAction = value;
    }

    #endregion Feed_the_filter

    #region Multi_selection
    /// <summary>
    ///     The selected objects. (Stores the value.)
    /// </summary>
    private HashSet<object> SelectedEntities { get; set; } = new();

    /// <summary>
    ///     The selected objects. (Grabs the value.)
    /// </summary>
    public HashSet<object> GetSelectedItems()
    {
        return SelectedEntities;
    }

    /// <summary>
    ///     The selected objects. (Sets the value.)
    /// </summary>
    public void SetSelectedItems(HashSet<object> value)
    {
        SelectedEntities = value;
    }

    /// <summary>
    ///     Selects (checks) all (visible) items.
    /// </summary>
    public void SelectAll()
    {
        if (IsMulti())
        {
            SelectedEntities.Clear();
            foreach (var o in GetItems() ?? new object[0])
            {
                SelectedEntities.Add(o);
            }

            // if we got here and the current row index is -1 we want to set it to 0
            if (GetHeaderRowCount() == -1 && SelectedEntities.Count > 0)
            {
                SelectRange(GetFooterRowCount(), 0);
            }
            else
            {
                Refresh();
            }
        }
    }

    /// <summary>
    ///     Removes selection from all (visible) items.
    /// </summary>
    public void ClearSelection2()
    {
        if (IsMulti())
        {
            SelectedEntities.Clear();
            Refresh();
        }
    }

    /// <summary>
    ///     Whether the list has items or not.
    /// </summary>
    public bool HasSelection()
    {
        return SelectedEntities != null && SelectedEntities.Count > 0;
    }

    /// <summary>
    ///     Indicates the list is meant for just toggling action.
    /// </summary>
    private bool IsMulti()
    {
        // Multi-selection is on exactly when no row filter is set, so calling SetRowFilter
        // switches the grid out of toggling mode.
        return RowSelectedFilterFunction == null;
    }

    #endregion Multi_selection

    #region Brushes_methods

    /// <summary>
    ///     The brush used for drawing the background color of cells without a value.
    /// </summary>
    public static Brush GetDefaultBrush()
    {
        return ThemeBrushes.GetBrush();
    }

    /// <summary>
    ///     The brush used for drawing the background color of the focused selection.
    /// </summary>
    public static Brush GetSelectedFocusBrush()
    {
        return _FocusedSelection;
    }

    /// <inheritdoc cref="GetSelectedFocusBrush()" />
    private static void SetSelectedFocusBrush(Brush value)
    {
        _FocusedSelection = value;
    }

    /// <summary>
    ///     The brush used for drawing the background color of the focused selected row.
    /// </summary>
    public static Brush GetSortedFocusBrush()
    {
        return _FocusedSelectionSecondary;
    }

    /// <inheritdoc cref="GetSortedFocusBrush()" />
    private static void SetSortedFocusBrush(Brush value)
    {
        _FocusedSelectionSecondary = value;
    }

    /// <summary>
    ///     The brush used for drawing the background color of the unfocused selection.
    /// </summary>
    public static Brush GetSelectedBrush()
    {
        return _UnFocusedSelection;
    }

    /// <inheritdoc cref="GetSelectedBrush()" />
    private static void SetSelectedBrush(Brush value)
    {
        _UnFocusedSelection = value;
    }

    /// <summary>
    ///     The brush used for drawing the background color of the unfocused selected row.
    /// </summary>
    public static Brush GetSortedBrush()
    {
        return _UnFocusedSelectionSecondary;
    }

    /// <inheritdoc cref="GetSortedBrush()" />
    private static void SetSortedBrush(Brush value)
    {
        _UnFocusedSelectionSecondary = value;
    }

    #endregion Brushes_methods
}
