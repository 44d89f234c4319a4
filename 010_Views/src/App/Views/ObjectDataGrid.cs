/*
 * Shows a list of plain objects as a grid, with each cell's text read from a named property of the
 * row's object through a FastPropertyGetter or reflection. The constructor registers four
 * callbacks with the base grid and a text-input handler, so painting, header clicks, row
 * selectability, row clicks and typed text all come back into this class. Selection works in one
 * of two modes: with no selection filter, a set of items toggled by clicks and the space key; with
 * a filter, the filter decides each row. Header clicks cycle a column's sort direction and sort
 * the source list in place, then put the previous current item back. Typed text moves to the next
 * row whose type-ahead property starts with it.
 */
using Morph.Controls.DataGrid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace App.Views
{
    //The ObjectDataGrid provides a grid control for viewing poco lists.
    internal sealed class ObjectDataGrid : ObjectGridBase
    {
        /// <summary>
        /// The source list as given; it is not copied, so sorting reorders the caller's list.
        /// </summary>
        private IList items;
        /// <summary>
        /// Stays null until SetItemType is called; while null, values are read through
        /// ReflectionUtil instead.
        /// </summary>
        private FastPropertyGetter propertyGetter;
        /// <summary>
        /// A null filter is what switches the grid into multi-selection mode.
        /// </summary>
        private Func<object, bool> selectionFilter;
        private Action<object> itemActivated;
        private Brush arrowDisabledBackground;
        private Brush focusedSelectedBackground;
        private Brush focusedRowBackground;
        private Brush unfocusedSelectedBackground;
        private Brush unfocusedRowBackground;
        private bool sortingEnabled = true;
        /// <summary>
        /// An empty name turns type-ahead off, because OnTextCompositionLookup returns at once.
        /// </summary>
        private string typeAheadPropertyName = string.Empty;
        /// <summary>
        /// Items are kept by object equality, not row index, so a selection follows its items when
        /// the list is sorted.
        /// </summary>
        private HashSet<object> selectedItems = new HashSet<object>();

        public ObjectDataGrid()
        {
            // GetTextDelegate reads these brushes, so they are loaded before the callbacks are
            // registered.
            SetupBrushes();

            sxq(GetTextDelegate);
            syg(OnTextClicked);
            syw(RowIsSelectable);
            syy(OnRowClicked);

            // Typed characters arrive here rather than as key presses and go to the type-ahead
            // search.
            TextCompositionManager.AddTextInputHandler(this, OnTextComposition);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            //If the user presses space on a valid current row toggle its selection.
            if (NumberUtil.IsBetween(sxe(), 0, sxc() - 1, true, true) && e.Key == Key.Space)
            {
                // The range check above keeps this index inside 0 to sxc() - 1.
                var item = items[sxe()];
                //If multi-selection is enabled add / remove it from the selection set.
                if (MultiSelectionIsEnabled)
                {
                    //If already selected remove it.
                    if (GetSelectedItems().Contains(items[sxe()]))
                    {
                        GetSelectedItems().Remove(items[sxe()]);
                    }
                    else
                    {
                        GetSelectedItems().Add(items[sxe()]);
                    }
                }

                // The activation callback runs in both selection modes, after any toggle, so it
                // sees the updated set.
                GetItemActivated()?.Invoke(item);

                swp();
                // Marking the preview event handled keeps the space from being processed further
                // as an ordinary key press.
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            // GetTextDelegate picks focused or unfocused brushes from IsKeyboardFocusWithin, so
            // swp() is called whenever that flag changes.
            swp();
            base.OnIsKeyboardFocusWithinChanged(e);
        }

        //This forces a property getter for the given type to be used for this table.
        //The objects being drawn must always have that type.
        public void SetItemType(Type itemType)
        {
            propertyGetter = new FastPropertyGetter(itemType);
        }

        public ObjectGridColumn AddColumn(string header, string propertyName, int width, TextAlignment alignment, string sortPropertyName)
        {
            // An empty or null sortPropertyName is allowed; SortBy then sorts by propertyName.
            ObjectGridColumn column = new ObjectGridColumn(header, propertyName, width, alignment, sortPropertyName);
            // The column's position in sww() is the col index the callbacks receive.
            sww().Add(column);
            return column;
        }

        //The source list
        public IList GetItems()
        {
            return this.items;
        }

        public void SetItems(IList itemsSource)
        {
            //If the list is different than the existing list then deselect all of the
            //items that might be currently selected.
            bool listHasChanged = Object.ReferenceEquals(this.items, itemsSource) == false;
            // Null is accepted and gives a count of zero.
            this.items = itemsSource;
            sxd(items != null ? items.Count : 0);

            // Passing the same list again after changing its contents keeps the selection; passing
            // a different list empties it.
            if (listHasChanged)
            {
                GetSelectedItems().Clear();
            }
            // Called on every call, so the current cell is reset even when the list is unchanged.
            sxm(-1, -1);
        }

        public object GetCurrentItem()
        {
            // Returns null rather than throwing when there is no list or sxe() is outside the row
            // range, for example -1.
            if (CollectionUtil.IsListNullOrEmpty(GetItems()) || !NumberUtil.IsBetween(sxe(), 0, sxc() - 1, true, true))
            {
                return null;
            }

            return GetItems()[sxe()];
        }

        public void SetCurrentItem(object o)
        {
            if (o != null)
            {
                // IndexOf gives -1 for an object not in the list, which has the same effect as
                // passing null; the column from sxg() is kept.
                sxm(sxg(), GetItems().IndexOf(o));
            }
            else
            {
                sxm(sxg(), -1);
            }
        }

        public object GetCellValue(int row, string pn)
        {
            // No bounds check here; callers validate the row first.
            object obj = items[row];
            return GetCellValue(obj, pn);
        }

        //This is the standard use PropertyGetter abstraction to get a value from
        //an object using a property name AND a FastPropertyGetter
        public object GetCellValue(object obj, string pn)
        {
            if (!string.IsNullOrEmpty(pn))
            {
                if (propertyGetter != null)
                {
                    return propertyGetter.Get(obj, pn);
                }

                return ReflectionUtil.GetPropertyValue(obj, pn);
            }

            // With no property name the row object itself is the value, so its ToString() becomes
            // the cell text.
            return obj;
        }

        private Tuple<string, TextAlignment, Brush, Brush> GetTextDelegate(int col, int row)
        {
            //Validate rows and column indices.
            if (NumberUtil.IsBetween(row, 0, sxc() - 1, true, true) && NumberUtil.IsBetween(col, 0, sww().Count - 1, true, true))
            {
                // The columns are always created as ObjectGridColumn by AddColumn, which this cast
                // relies on.
                ObjectGridColumn objectColumn = (ObjectGridColumn)sww()[col];

                //Set some defaults.
                string text = string.Empty;

                //Get the cell object and render it as text using the cell property getter.
                object cellObject = GetCellValue(row, objectColumn.PropertyName);

                if (cellObject != null)
                {
                    text = cellObject.ToString();
                }

                //Pick the background for the current cell, the current row or an empty cell
                //depending on whether the grid currently has focus.
                Brush background = null;
                // Priority is current cell, then the rest of the current row, then a null value.
                // Example: with column 1 of row 2 current, cell (1,2) gets a selected brush and
                // cell (0,2) a row brush.
                if (col == sxg() && row == sxe())
                {
                    background = IsKeyboardFocusWithin ? this.focusedSelectedBackground : this.unfocusedSelectedBackground;
                }
                else if (row == sxe())
                {
                    background = IsKeyboardFocusWithin ? this.focusedRowBackground : this.unfocusedRowBackground;
                }
                else if (cellObject == null)
                {
                    background = this.arrowDisabledBackground;
                }

                // The last brush in the tuple is always null here.
                return new Tuple<string, TextAlignment, Brush, Brush>(text, objectColumn.Alignment, background, null);
            }

            //Otherwise just return a blank string.
            return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
        }

        private void OnTextClicked(int col)
        {
            if (IsSortingEnabled() && NumberUtil.IsBetween(col, 0, sww().Count - 1, true, true))
            {
                ObjectGridColumn objectColumn = (ObjectGridColumn)sww()[col];
                ObjectGridColumn sortedColumn = GetSortedColumn();
                // Clearing the previously sorted column keeps at most one column with a direction,
                // which GetSortedColumn needs because SingleOrDefault throws on more than one.
                if (sortedColumn != null && !Object.ReferenceEquals(sortedColumn, objectColumn))
                {
                    sortedColumn.SortDirection = null;
                }

                //If the columns sort state is null toggle it to ascending.
                if (objectColumn.SortDirection == null)
                {
                    objectColumn.SortDirection = ListSortDirection.Ascending;
                }
                else
                {
                    // Clicks cycle null, Ascending, Descending, Ascending; a click never returns a
                    // column to null.
                    objectColumn.SortDirection = objectColumn.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                }

                tbe();

                if (objectColumn.SortDirection == ListSortDirection.Ascending)
                {
                    objectColumn.AdditionalContentType = ColumnContentKind.ArrowUp;
                }
                else if (objectColumn.SortDirection == ListSortDirection.Descending)
                {
                    objectColumn.AdditionalContentType = ColumnContentKind.ArrowDown;
                }

                SortBy(objectColumn);
            }
        }

        private bool RowIsSelectable(int row)
        {
            if (NumberUtil.IsBetween(row, 0, sxc() - 1, true, true))
            {
                //If multi-select is enabled check to see if the current item is selected
                //and return the state. Otherwise call the delegate to see if the row is
                //selectable.
                if (MultiSelectionIsEnabled)
                {
                    // In multi-selection mode a row counts as selectable only when its item is
                    // already in the set.
                    return GetSelectedItems().Contains(this.items[row]);
                }

                // Reached only when the filter is non-null, since MultiSelectionIsEnabled is false
                // exactly then.
                return GetSelectionFilter().Invoke(this.items[row]);
            }

            return false;
        }

        private void OnRowClicked(int row)
        {
            if (NumberUtil.IsBetween(row, 0, sxc() - 1, true, true))
            {
                object obj = this.items[row];

                //If multi-selection is enabled add / remove it from the selection set.
                if (MultiSelectionIsEnabled)
                {
                    //If already selected remove it.
                    if (GetSelectedItems().Contains(obj))
                    {
                        GetSelectedItems().Remove(obj);
                    }
                    else
                    {
                        GetSelectedItems().Add(obj);
                    }
                }

                // Runs after the toggle, the same order as the space-key handler.
                GetItemActivated()?.Invoke(obj);

                swp();
            }
        }

        public bool IsSortingEnabled()
        {
            return this.sortingEnabled;
        }

        public void SetSortingEnabled(bool isActive)
        {
            this.sortingEnabled = isActive;
        }

        public void ReapplySort()
        {
            // Useful after the list contents change; with no sorted column SortBy does nothing.
            SortBy(GetSortedColumn());
        }

        private void SortBy(ObjectGridColumn column)
        {
            if (GetItems() == null)
            {
                return;
            }

            if (column != null && column.SortDirection != null)
            {
                // Taken before sorting, because the sort moves the item to another row.
                object selectedObject = GetCurrentItem();
                var propertyName = !String.IsNullOrEmpty(column.SortPropertyName) ? column.SortPropertyName : column.PropertyName;
                // The last argument is true only for a descending sort.
                var comparer = new FastObjectComparer(propertyName, this.propertyGetter, column.SortDirection == ListSortDirection.Descending);
                // ArrayList.Adapter wraps the IList without copying, so Sort reorders the source
                // list itself.
                ArrayList.Adapter(GetItems()).Sort(comparer);

                if (selectedObject != null)
                {
                    //Try to select the object afterwards.
                    sxf(GetItems().IndexOf(selectedObject));
                    sxm(sxg(), sxe());
                }
                else
                {
                    swp();
                }
            }
        }

        //Method to get the sort column.
        public ObjectGridColumn GetSortedColumn()
        {
            return sww().Cast<ObjectGridColumn>().SingleOrDefault(gridColumn => gridColumn.SortDirection != null);
        }

        public string GetTypeAheadPropertyName()
        {
            return this.typeAheadPropertyName;
        }

        public void SetTypeAheadPropertyName(string lpn)
        {
            this.typeAheadPropertyName = lpn;
        }

        private void OnTextComposition(object sender, TextCompositionEventArgs args)
        {
            OnTextCompositionLookup(args.Text);
            args.Handled = true;
        }

        private void OnTextCompositionLookup(String textComposition)
        {
            if (String.IsNullOrEmpty(GetTypeAheadPropertyName()))
            {
                return;
            }

            // The search starts after the current row and wraps to the top. Example: with 5 rows
            // and row 3 current, rows 4 to 4 are checked, then rows 0 to 2; row 3 itself is never
            // checked.
            int startRow = sxe() == -1 ? 0 : sxe() + 1;
            int offset = 0;

            // SingleOrDefault throws if more than one column is bound to the type-ahead property.
            ObjectGridColumn column = sww().Cast<ObjectGridColumn>().SingleOrDefault(ColumnHasPropertyName);
            if (column != null)
            {
                // With no such column the offset stays 0, so a match moves to the first column.
                offset = sww().IndexOf(column);
            }

            // The wrap-around pass runs only when a current row exists; with none, the first pass
            // already covered every row.
            if (!ContinueLookup(textComposition, startRow, sxc() - 1, offset) && sxe() > -1)
            {
                ContinueLookup(textComposition, 0, sxe() - 1, offset);
            }
        }

        private bool ContinueLookup(string textComposition, int startRow, int endRow, int offset)
        {
            // endRow is inclusive; when startRow is past endRow the loop does not run and the
            // result is false.
            for (int ix = startRow; ix <= endRow; ix++)
            {
                object obj = GetCellValue(ix, this.GetTypeAheadPropertyName());
                // A case-insensitive prefix match; the first matching row wins.
                if (obj != null && StringUtil.StringStartsWithCaseInsensitive(obj.ToString(), textComposition))
                {
                    sxm(offset, ix);
                    return true;
                }
            }

            return false;
        }

        public Func<object, bool> GetSelectionFilter()
        {
            return selectionFilter;
        }

        public void SetSelectionFilter(Func<object, bool> sel)
        {
            selectionFilter = sel;
        }

        public Action<object> GetItemActivated()
        {
            return itemActivated;
        }

        public void SetItemActivated(Action<object> sel)
        {
            itemActivated = sel;
        }

        public HashSet<object> GetSelectedItems()
        {
            return this.selectedItems;
        }

        /// <summary>
        /// A null set leaves HasSelection false, but the toggle paths and SelectAll call it without
        /// a null check.
        /// </summary>
        public void SetSelectedItems(HashSet<object> msl)
        {
            this.selectedItems = msl;
        }

        public void SelectAll()
        {
            if (MultiSelectionIsEnabled)
            {
                GetSelectedItems().Clear();
                // A null list gives an empty loop, leaving the selection empty.
                foreach (var obj in GetItems() ?? new object[0])
                {
                    GetSelectedItems().Add(obj);
                }

                // When nothing is current, row 0 is made current so the grid has a current row
                // alongside the selection.
                if (sxe() == -1 && GetSelectedItems().Any())
                {
                    sxm(sxg(), 0);
                }
                else
                {
                    swp();
                }
            }
        }

        public void ClearSelection()
        {
            // With a filter set, both SelectAll and ClearSelection do nothing.
            if (MultiSelectionIsEnabled)
            {
                GetSelectedItems().Clear();
                swp();
            }
        }

        public bool HasSelection()
        {
            // Counts selected items whatever the mode, so a set filled earlier still reports a
            // selection after a filter is set.
            return GetSelectedItems() != null && GetSelectedItems().Any();
        }

        private bool MultiSelectionIsEnabled
        {
            get
            {
                // The mode depends only on whether a filter is set; setting one switches
                // multi-selection off.
                return GetSelectionFilter() == null;
            }
        }

        private void SetupBrushes()
        {
            arrowDisabledBackground = (Brush)FindResource(StringResources.bcp(1620415983));
            // Freeze makes each brush unmodifiable; FindResource throws if a key is not found.
            arrowDisabledBackground.Freeze();

            focusedSelectedBackground = (Brush)FindResource(StringResources.bcp(1620415891));
            focusedSelectedBackground.Freeze();

            focusedRowBackground = (Brush)FindResource(StringResources.bcp(1620415923));
            focusedRowBackground.Freeze();

            unfocusedSelectedBackground = (Brush)FindResource(StringResources.bcp(1620415825));
            unfocusedSelectedBackground.Freeze();

            unfocusedRowBackground = (Brush)FindResource(StringResources.bcp(1620415863));
            unfocusedRowBackground.Freeze();
        }

        private bool ColumnHasPropertyName(ObjectGridColumn column)
        {
            // An exact, case-sensitive comparison of the names.
            return column.PropertyName == GetTypeAheadPropertyName();
        }
    }
}
