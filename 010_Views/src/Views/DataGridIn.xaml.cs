/*
 * Shows a query's result rows in a virtual grid whose columns mirror the query model's included
 * items, and turns grid gestures and context-menu choices into changes on that model plus events
 * for the host. SetQueryBuilder and SetDataset both call InstantiateTable, which builds columns
 * only once both a model and a dataset are present. Each grid column's Tag holds its
 * QueryBuilderItem, which links the grid back to the model. The grid pulls cell text through
 * callbacks registered in the constructor. Sort, move and remove actions change the model and
 * raise ContentChanged without rebuilding the grid, and every handler reports exceptions through
 * ErrorRaised instead of letting them escape.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.Queries;
using System.Collections;
using Morph.CSContracts.Util;
using System.Windows;
using Morph.DataDrivers.Database;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.DataConnectors;
using System.Windows.Media;
using System.Windows.Documents;

namespace Views
{
    internal sealed partial class QueryBuilderView : UserControl
    {
        /// <summary>
        /// Result rows on display; while null, every cell renders blank and InstantiateTable builds
        /// no columns.
        /// </summary>
        public Dataset Data;
        /// <summary>
        /// Only stored and returned by its accessors; nothing else in this class reads it.
        /// </summary>
        DbTable _table;
        /// <summary>
        /// Only stored and returned by its accessors; nothing else in this class reads it.
        /// </summary>
        DataReaderDispatcher _dispatcher;
        /// <summary>
        /// Enables the Insert context-menu item when the menu opens.
        /// </summary>
        bool _canAdd = false;
        /// <summary>
        /// Enables the Edit context-menu item and double-click editing; the Properties menu click
        /// does not check it.
        /// </summary>
        bool _canRemove = false;
        /// <summary>
        /// Model whose Included items become the grid columns; while null, dragging, column moves
        /// and numeric/date formatting are off.
        /// </summary>
        QueryBuilderModel _query;
        /// <summary>
        /// Resource brushes handed to CellFormatter for highlighting cells; both are frozen in the
        /// constructor.
        /// </summary>
        Brush _isNullBackground;
        Brush _trimsToBlankBackground;

        /// <summary>
        /// Raised after this view changes the model: column moves, sort changes and column removal.
        /// </summary>
        public event EventHandler ContentChanged;
        public event EventHandler ViewRefreshed;
        public event EventHandler DataRefreshed;
        public event ItemEventHandler ItemInserting;
        public event ItemEventHandler ItemEditing;
        /// <summary>
        /// Both expression events carry the selected item paired with the raw text of the selected
        /// cell.
        /// </summary>
        public event ItemEventHandler2<Tuple<QueryBuilderItem, string>> ExpressionEdited;
        public event ItemEventHandler2<Tuple<QueryBuilderItem, string>> ExpressionCopied;
        public event ErrorEventHandler ErrorRaised;

        public DbTable GetTable()
        {
            return _table;
        }

        public void SetTable(DbTable table)
        {
            _table = table;
        }

        public DataReaderDispatcher GetReaderDispatcher()
        {
            return _dispatcher;
        }

        public void SetReaderDispatcher(DataReaderDispatcher dr)
        {
            _dispatcher = dr;
        }

        public bool GetCanAdd()
        {
            return _canAdd;
        }

        public void SetCanAdd(bool value)
        {
            _canAdd = value;
        }

        public bool GetCanRemove()
        {
            return _canRemove;
        }

        public void SetCanRemove(bool value)
        {
            _canRemove = value;
        }

        /// <summary>
        /// Loads and freezes the highlight brushes, then registers all the grid callbacks; the grid
        /// calls back into this view for cell text, drag data and user gestures.
        /// </summary>
        public QueryBuilderView()
        {
            InitializeComponent();

            // FindResource throws if the key is missing; Freeze makes each brush read-only so it
            // can be shared across every cell.
            _isNullBackground = (Brush)FindResource("isNullBackground");
            _isNullBackground.Freeze();
            _trimsToBlankBackground = (Brush)FindResource("trimsToBlankBackground");
            _trimsToBlankBackground.Freeze();

            Grid.SetCellValueProvider(GetCellValueAndAlignment);

            // Supplies drag data for the first selected column as a two-element list: its
            // QueryBuilderItem followed by a ConditionColumn built from it. Returns null with no
            // model, and an empty list after an error.
            Grid.SetDragItemsProvider((selectedIndexes) => {
                try
                {
                    if (_query != null)
                    {
                        var selectQueryItem = (Grid.Columns()[selectedIndexes[0]].Tag as QueryBuilderItem);

                        // Expression items carry their expression into the ConditionColumn; other
                        // items carry the missing flag and native type instead.
                        var column = (selectQueryItem.Type == Morph.CSContracts.SqlSelectItemType.Expression)
                             ? new ConditionColumn(selectQueryItem.Name, selectQueryItem.Expression, selectQueryItem.ColumnType, selectQueryItem.Image)
                             : new ConditionColumn(selectQueryItem.Name, selectQueryItem.ColumnType, selectQueryItem.IsMissing, selectQueryItem.ColumnNativeType, selectQueryItem.Image);

                        return new ArrayList() { selectQueryItem, column };
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    NotifyError(ex, null);
                    return new ArrayList();
                }

            });
            // Maps a grid drop position onto the model. A negative index moves the column to the
            // start, an index at or past the last column moves it to the end, and any other index
            // moves it before that column's item. With 5 columns, index 4 goes to the end and
            // index 2 goes before column 2's item.
            Grid.SetColumnMovedHandler((columnsMoving, insertBeforeIndex)  =>
            {
                try
                {
                    if (_query == null) return;
                    var columnMoving = columnsMoving[0].Tag as QueryBuilderItem;
                    // Returns without raising ContentChanged when the dragged column has no item.
                    if (columnMoving == null) return;

                    if (insertBeforeIndex < 0)
                    {
                        _query.MoveColumnToBeginning(columnMoving);
                    }
                    else if (insertBeforeIndex >= Grid.Columns().Count - 1)
                    {
                        _query.MoveColumnToEnd(columnMoving);
                    }
                    else
                    {
                        var before = Grid.Columns()[insertBeforeIndex].Tag as QueryBuilderItem;
                        // If the target column has no item, nothing moves, but ContentChanged
                        // below is still raised.
                        if (before != null)
                        {
                            _query.MoveColumnBefore(columnMoving, before);
                        }
                    }
                    RaiseContentChanged(System.EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    NotifyError(ex, null);
                }
            });

            Grid.SetRefreshHandler(() =>
            {
                RaiseViewRefreshed(EventArgs.Empty);
            });

            Grid.SetDataRefreshHandler(() =>
            {
                RaiseDataRefreshed(EventArgs.Empty);
            });

            // Stores the new width on the item, so the next InstantiateTable reuses it instead of
            // applying the 300 default.
            Grid.SetColumnWidthChangedHandler((col, newWidth) =>
            {
                try
                {

                    var item = Grid.Columns()[col].Tag as QueryBuilderItem;
                    if (item != null)
                    {
                        item.ColumnWidth = newWidth;
                    }
                }
                catch (Exception ex)
                {
                    NotifyError(ex, null);
                }
            });

            // Double-click opens the editor only when removing is allowed and a column with an
            // item is selected.
            Grid.SetCellDoubleClickHandler((col) =>
            {
                try
                {
                    if (GetCanRemove() && GetSelectedQueryItem() != null)
                    {
                        RaiseItemEditing(GetSelectedQueryItem());
                    }
                }
                catch (Exception ex)
                {
                    NotifyError(ex, null);
                }
            });
        }

        /// <summary>
        /// Returns the cell's text, alignment and two brushes. Out-of-range coordinates produce a
        /// blank, left-aligned cell with no brushes; with Width 3 and Length 10, column 3 or row 10
        /// gives that blank cell. Numeric items format as Number and DateTime items as DateTime.
        /// Any other case keeps the default format.
        /// </summary>
        private Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush> GetCellValueAndAlignment(int col, int row)
        {
            try
            {
                if (Data != null && Data.Width > 0 && Data.Length > 0 && NumberUtil.IsBetween<int>(col, 0, Data.Width -1, true, true) && NumberUtil.IsBetween<int>(row, 0, Data.Length-1, true, true))
                {
                    var cf = default(ColumnFormat);
                    if (_query != null)
                    {
                        // Indexes grid columns with the data column number, relying on both being
                        // in the same order.
                        var colInfo = Grid.Columns()[col];
                        var item = colInfo.Tag as QueryBuilderItem;
                        // The else-if belongs to the inner if, so a column without an item keeps
                        // the default format.
                        if (item != null)
                        if (item.ColumnType == DbColumnType.Numeric)
                        {
                            cf = ColumnFormat.Number;
                        }
                        else if (item.ColumnType == DbColumnType.DateTime)
                        {
                            cf = ColumnFormat.DateTime;
                        }
                    }
                    return CellFormatter.GetCellValueAndAlignment(Data, cf, col, row, _isNullBackground, _trimsToBlankBackground);
                }
                else
                {
                    return new Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>(string.Empty, System.Windows.TextAlignment.Left, null, null);
                }
            }
            catch (Exception ex)
            {
                // An error still yields a blank cell, so the grid always receives a value to draw.
                NotifyError(ex, null);
                return new Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>(string.Empty, System.Windows.TextAlignment.Left, null, null);
            }
        }

        /// <summary>
        /// Gives the raw cell content for copying. GetCell gets no ColumnFormat here, unlike the
        /// display path. A missing cell or an error yields an empty string.
        /// </summary>
        private string GetStringToCopy(int col, int row)
        {
            try
            {
                var c = CellFormatter.GetCell(Data, col, row);
                if (c != null)
                {
                    return c.Content;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
                return string.Empty;
            }
        }

        public void SelectFirstColumn()
        {
            Grid.SelectColumn(0);
        }

        /// <summary>
        /// Drops the dataset, empties the grid, and sets the search box to a fixed string-table
        /// entry.
        /// </summary>
        public void ResetDataset()
        {
            Data = null;
            Grid.Clear(true, true);
            Grid.SetSearchText(StringTable.Get(-891084841));
        }

        public string GetSearchText()
        {
            return Grid.GetSearchText();
        }

        public void SetSearchText(string where)
        {
            Grid.SetSearchText(where);
        }

        public Dataset GetDataset()
        {
            return Data;
        }

        public void SetDataset(Dataset ds)
        {
            Data = ds;
            InstantiateTable();
        }
        /// <summary>
        /// Clears Data so the grid stays empty until SetDataset supplies rows for the new model.
        /// </summary>
        public void SetQueryBuilder(QueryBuilderModel newQuery)
        {
            _query = newQuery;
            Data = null;
            InstantiateTable();
        }

        /// <summary>
        /// Rebuilds the grid from scratch. Each included item becomes a column tagged with the
        /// item, showing the item's sort direction and its saved width. Items without a positive
        /// width get 300 after a layout pass. For items A (120), B (0) and C (0), unsizedColumns
        /// becomes [1, 2], and B and C end up 300 wide.
        /// </summary>
        private void InstantiateTable()
        {
            Grid.Clear(true, true);

            var unsizedColumns = new List<int>();
            // Without both a dataset and a model the grid is left cleared and empty.
            if (Data != null && _query != null)
            {
                foreach (QueryBuilderItem item in _query.Included)
                {
                    if (item != null)
                    {

                        var column = new Morph.Controls.DataGridColumn(item.Name);
                        column.Tag = item;

                        if (item.SortOrder == SqlSortOrder.Ascending)
                        {
                            column.AdditionalContentType = SortIndicator.Ascending;
                        }
                        else if (item.SortOrder == SqlSortOrder.Descending)
                        {
                            column.AdditionalContentType = SortIndicator.Descending;
                        }
                        else
                        {
                            column.AdditionalContentType = SortIndicator.None;
                        }

                        if (item.ColumnWidth > 0)
                        {
                            column.Width = item.ColumnWidth;
                        }
                        else
                        {
                            // Recorded before Add, so Count is the index the new column will take.
                            unsizedColumns.Add(Grid.Columns().Count);
                        }
                        Grid.Columns().Add(column);
                    }
                }


                Grid.TotalRows(Data.Length);
                // Forces a layout pass before the default widths are applied to the recorded
                // columns.
                Grid.UpdateLayout();
                for (int i = 0; i < unsizedColumns.Count; i++)
                {
                    Grid.SetColumnWidth(unsizedColumns[i], 300);
                }
                Grid.Refresh(false);
            }
        }

        /// <summary>
        /// Returns null when no column is selected or the selected column has no item. Each call
        /// re-reads the grid selection.
        /// </summary>
        private QueryBuilderItem GetSelectedQueryItem()
        {
            if (Grid.GetSelectedColumn() < 0)
            {
                return null;
            }
            return Grid.Columns()[Grid.GetSelectedColumn()].Tag as QueryBuilderItem;
        }

        public void ShowOverlay()
        {
            WpfUtil.SetVisibility(true, new UIElement[] { OverlayBorder });
            // Z-index 1 lifts the overlay above siblings left at the default 0; HideOverlay does
            // not reset it.
            Panel.SetZIndex(OverlayBorder, 1);
            Overlay.Start();
        }

        public void HideOverlay()
        {
            WpfUtil.SetVisibility(false, new UIElement[] { OverlayBorder });
            Overlay.Stop();
        }

        #region Menu Event Handlers

        private void CopyCellContextMenuClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Grid.CopySelectedCells();
        }

        /// <summary>
        /// Sets the two copy-item headers from the displayed text of the selected cell. Non-empty
        /// text becomes a label plus the bold text; an empty cell, or no selection, gets plain
        /// string-table headers instead.
        /// </summary>
        private void columnMenu_Opening(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var tuple = GetCellValueAndAlignment(Grid.GetSelectedColumn(), Grid.GetSelectedRow());
                if (!string.IsNullOrEmpty(tuple.Item1))
                {
                    var caption = tuple.Item1;
                    ApplyHeaders(CopyExpressionMenuItem, StringTable.Get(-891058924), caption);
                    ApplyHeaders(CopyTextMenuItem, StringTable.Get(-891080422), caption);
                }
                else
                {
                    CopyExpressionMenuItem.Header = StringTable.Get(-891058716);
                    CopyTextMenuItem.Header = StringTable.Get(-891058743);
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }
        }
        /// <summary>
        /// Raises ExpressionCopied with the raw cell text. No selection check is made, so the item
        /// may be null.
        /// </summary>
        private void miCopyColumn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                string value = GetStringToCopy(Grid.GetSelectedColumn(), Grid.GetSelectedRow());
                RaiseExpressionCopied(GetSelectedQueryItem(), value);
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }
        }


        /// <summary>
        /// Builds a TextBlock header: the mask, a space, a left double quotation mark (U+201C),
        /// then the caption in bold. Mnemonics and line breaks are first stripped from the caption
        /// so it stays on one line.
        /// </summary>
        private void ApplyHeaders(MenuItem mi, string mask, string caption)
        {
            caption = StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(caption));

            var tb = new TextBlock();
            tb.Inlines.Add(mask + " " + '\u201C');

            tb.Inlines.Add(new Run(caption) { FontWeight = System.Windows.FontWeights.Bold });
            mi.Header = tb;
        }

        /// <summary>
        /// Raises ItemEditing for any selected item, without the removal check used by
        /// double-click.
        /// </summary>
        private void menuItemColumnProperties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GetSelectedQueryItem() != null)
                {
                    RaiseItemEditing(GetSelectedQueryItem());
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }
        }


        /// <summary>
        /// Sets the enabled state of the menu items for the selected column. With no selection it
        /// returns at once, so items keep their earlier state. Sort items apply only to Column-type
        /// items and are disabled for the order already set. An ascending column therefore gets
        /// Descending and Clear but not Ascending, and expression items get none of the three.
        /// </summary>
        private void columnMenu_ContextMenuOpening(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (GetSelectedQueryItem() == null) return;

                InsertMenuItem.IsEnabled = GetCanAdd();
                EditMenuItem.IsEnabled = GetCanRemove();
                SortAscendingMenuItem.IsEnabled = GetSelectedQueryItem().Type == SqlSelectItemType.Column && GetSelectedQueryItem().SortOrder != SqlSortOrder.Ascending;
                SortDescendingMenuItem.IsEnabled = GetSelectedQueryItem().Type == SqlSelectItemType.Column && GetSelectedQueryItem().SortOrder != SqlSortOrder.Descending;
                ClearSortMenuItem.IsEnabled = GetSelectedQueryItem().Type == SqlSelectItemType.Column && GetSelectedQueryItem().SortOrder != SqlSortOrder.None;
                // The move and remove items take their state from the model's Can checks for the
                // selected item.
                if (_query != null)
                {
                    MoveUpMenuItem.IsEnabled = _query.CanMoveColumnBackward(GetSelectedQueryItem());
                    MoveDownMenuItem.IsEnabled = _query.CanMoveColumnForward(GetSelectedQueryItem());
                    RemoveMenuItem.IsEnabled = _query.CanMoveColumnToBeginning(GetSelectedQueryItem());
                    AddToEndMenuItem.IsEnabled = _query.CanMoveColumnToEnd(GetSelectedQueryItem());
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }
        }

        /// <summary>
        /// Only raises ItemInserting; the model is not changed here.
        /// </summary>
        private void miInsertColumn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (GetSelectedQueryItem() != null)
                RaiseItemInserting(GetSelectedQueryItem());
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }
        }

        /// <summary>
        /// Same as the copy-column handler, but raises ExpressionEdited.
        /// </summary>
        private void miCopyExpression_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                string value = GetStringToCopy(Grid.GetSelectedColumn(), Grid.GetSelectedRow());
                RaiseExpressionEdited(GetSelectedQueryItem(), value);
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }
        }

        /// <summary>
        /// Sets the item's sort order and raises ContentChanged; the header's sort indicator
        /// changes only on the next rebuild.
        /// </summary>
        private void ascendToolStripMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (GetSelectedQueryItem() != null)
                {
                    GetSelectedQueryItem().SortOrder = SqlSortOrder.Ascending;
                    RaiseContentChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }
            
        }

        private void descToolStripMenuItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (GetSelectedQueryItem() != null)
                {
                    GetSelectedQueryItem().SortOrder = SqlSortOrder.Descending;
                    RaiseContentChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }
        }

        private void noSortToolStripMenuItem_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (GetSelectedQueryItem() != null)
                {
                    GetSelectedQueryItem().SortOrder = SqlSortOrder.None;
                    RaiseContentChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }
        }

        /// <summary>
        /// The four move handlers pass the selected item to the matching model move, then raise
        /// ContentChanged. The grid columns are not rearranged here.
        /// </summary>
        private void moveToBeginningToolStripMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var query = GetSelectedQueryItem();
                if (query != null)
                {
                    _query.MoveColumnToBeginning(query);
                    RaiseContentChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }
        }

        private void moveLeftBackwardToolStripMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var query = GetSelectedQueryItem();
                if (query != null)
                {
                    _query.MoveColumnBackward(query);
                    RaiseContentChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }

        }

        private void moveForwardToolStripMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var query = GetSelectedQueryItem();
                if (query != null)
                {
                    _query.MoveColumnForward(query);
                    RaiseContentChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }
        }

        private void moveToEndToolStripMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var query = GetSelectedQueryItem();
                if (query != null)
                {
                    _query.MoveColumnToEnd(query);
                    RaiseContentChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }
        }

        /// <summary>
        /// Marks the item as not included and raises ContentChanged; this method does not remove
        /// the grid column itself.
        /// </summary>
        private void MenuItemRemoveColumnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var query = GetSelectedQueryItem();
                if (query != null)
                {
                    query.IsIncluded = false;
                    RaiseContentChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex, null);
            }

        }
        

        #endregion

        #region Events

        /// <summary>
        /// Each Raise method copies the delegate to a local first, so a handler removed between the
        /// null check and the call cannot cause a NullReferenceException.
        /// </summary>
        protected void RaiseContentChanged(EventArgs e)
        {
            var h = ContentChanged;
            if (h != null)
            {
                h(this, e);
            }
        }

        protected void RaiseViewRefreshed(EventArgs e)
        {
            var h = ViewRefreshed;
            if (h != null)
            {
                h(this, e);
            }
        }

        protected void RaiseDataRefreshed(EventArgs e)
        {
            var h = DataRefreshed;
            if (h != null)
            {
                h(this, e);
            }
        }

        protected void RaiseItemInserting(ConnectorSelectedEventArgs e)
        {
            var h = ItemInserting;
            if (h != null)
            {
                h(this, e);
            }
        }

        /// <summary>
        /// Wraps the item in ConnectorSelectedEventArgs; the ItemEditing overload does the same.
        /// </summary>
        protected void RaiseItemInserting(QueryBuilderItem queryItem)
        {
            RaiseItemInserting(new ConnectorSelectedEventArgs(queryItem));
        }

        protected void RaiseItemEditing(ConnectorSelectedEventArgs e)
        {
            var h = ItemEditing;
            if (h != null)
            {
                h(this, e);
            }
        }

        protected void RaiseItemEditing(QueryBuilderItem queryItem)
        {
            RaiseItemEditing(new ConnectorSelectedEventArgs(queryItem));
        }

        protected void RaiseExpressionEdited(ItemEventArgs<Tuple<QueryBuilderItem, string>> e)
        {
            var h = ExpressionEdited;
            if (h != null)
            {
                h(this, e);
            }
        }

        /// <summary>
        /// Pairs the item and cell text in a Tuple; RaiseExpressionCopied packs its arguments the
        /// same way.
        /// </summary>
        protected void RaiseExpressionEdited(QueryBuilderItem queryItem, string text)
        {
            RaiseExpressionEdited(new ItemEventArgs<Tuple<QueryBuilderItem, string>>(new Tuple<QueryBuilderItem, string>(queryItem, text)));
        }

        protected void RaiseExpressionCopied(ItemEventArgs<Tuple<QueryBuilderItem, string>> e)
        {
            var h = ExpressionCopied;
            if (h != null)
            {
                h(this, e);
            }
        }

        protected void RaiseExpressionCopied(QueryBuilderItem queryItem, string text)
        {
            RaiseExpressionCopied(new ItemEventArgs<Tuple<QueryBuilderItem, string>>(new Tuple<QueryBuilderItem, string>(queryItem, text)));
        }

        protected void RaiseErrorRaised(ErrorEventArgs e)
        {
            var h = ErrorRaised;
            if (h != null)
            {
                h(this, e);
            }
        }

        /// <summary>
        /// Every catch block in this class reports here with a null message; if nothing subscribes
        /// to ErrorRaised, the exception goes nowhere.
        /// </summary>
        protected void NotifyError(Exception ex, string message)
        {
            RaiseErrorRaised(new ErrorEventArgs(ex, message));
        }
        #endregion
    }
}
