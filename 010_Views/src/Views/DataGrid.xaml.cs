/*
 * A WPF user control that shows a query result Dataset in a grid whose columns mirror the included
 * items of an attached QueryBuilder, and turns grid gestures and menu commands into edits of that
 * builder. AttachQueryDefinition and SetDataset both rebuild the columns through BuildColumns,
 * which only builds them when both a dataset and a builder are present. Each column's Tag holds
 * its QueryBuilderItem, which the handlers read back to map a grid index to an item, while cell
 * text is pulled from the dataset by the grid on demand through GetCellContent. Sorting, moving,
 * including, excluding and removing change the builder or item in place and raise Changed, and
 * most handlers catch exceptions and raise Failed instead of letting them escape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database;
using Morph.DataDrivers.Database.Dispatchers;
using Morph.CSContracts.Database;
using Morph.FSContracts;
using Morph.Queries;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Views
{
    internal sealed partial class QueryGridView : UserControl
    {
        /// <summary>
        /// Column definitions for the grid; null until AttachQueryDefinition, and while null no
        /// columns are built and drag, move and date-format lookups are skipped.
        /// </summary>
        private QueryBuilder queryBuilder;
        /// <summary>
        /// Dataset whose Width is the column count and Length the row count; GetCellContent reads
        /// it for every cell, and assigning it directly does not rebuild columns the way SetDataset
        /// does.
        /// </summary>
        public Dataset ResultData;
        private DbTable sourceTable;
        private DataReaderDispatcher readerDispatcher;
        /// <summary>
        /// Enables the add command in the column menu; false until SetCanAddItems is called.
        /// </summary>
        private bool canAddItems;
        /// <summary>
        /// Enables the select command and makes column activation raise ItemSelected; false until
        /// SetCanRemoveItems is called.
        /// </summary>
        private bool canRemoveItems;
        /// <summary>
        /// Frozen brush handed, together with secondaryCellBrush, to ContractsUtil for every cell
        /// that GetCellContent renders.
        /// </summary>
        private Brush primaryCellBrush;
        private Brush secondaryCellBrush;

        public event EventHandler Changed;
        public event EventHandler Reloaded;
        public event EventHandler Reset;
        public event ObjectEventHandler ItemInserted;
        public event ObjectEventHandler ItemSelected;
        /// <summary>
        /// Both copy events carry the selected item and the cell text; the control itself writes
        /// nothing to the clipboard for a single cell, leaving that to subscribers.
        /// </summary>
        public event ObjectEventHandler<Tuple<QueryBuilderItem, string>> CellCopied;
        public event ObjectEventHandler<Tuple<QueryBuilderItem, string>> CellCopiedFormatted;
        public event ErrorEventHandler2 Failed;

        public QueryGridView()
        {
            InitializeComponent();
            // Brushes are loaded before the cell content provider is registered, because
            // GetCellContent passes them on for every cell; FindResource throws if a key is not
            // found.
            LoadBrushes();
            queryGrid.SetCellContentProvider(GetCellContent);
            // The grid calls this with the indices of the dragged columns; only the first one is
            // used, and the result pairs its item with a ConditionColumn built from it, or is null
            // with no builder and an empty list after a reported error.
            queryGrid.SetDragDataProvider(columns =>
            {
                try
                {
                    if (queryBuilder != null)
                    {
                        QueryBuilderItem item = queryGrid.GetColumns()[columns[0]].Tag as QueryBuilderItem;
                        // Expression items carry their expression into the condition column; other
                        // items carry their missing flag and native column type instead.
                        ConditionColumn conditionColumn = item.Type == SqlSelectItemType.Expression
                            ? new ConditionColumn(item.Name, item.Expression, item.ColumnType, item.Image)
                            : new ConditionColumn(item.Name, item.ColumnType, item.IsMissing, item.ColumnNativeType, item.Image);
                        return new ArrayList { item, conditionColumn };
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    ReportError(ex, null);
                    return new ArrayList();
                }
            });
            queryGrid.SetColumnMovedHandler(OnColumnMoved);
            // Reload and reset requests from the grid are only forwarded as events; this control
            // does not reload anything itself.
            queryGrid.SetReloadAction(() => OnReloaded(EventArgs.Empty));
            queryGrid.SetResetAction(() => OnReset(EventArgs.Empty));
            // A resize writes the new width back onto the item, so the next BuildColumns reuses it
            // instead of auto-sizing; Changed is not raised for this.
            queryGrid.SetColumnResizedHandler((column, width) =>
            {
                try
                {
                    QueryBuilderItem item = queryGrid.GetColumns()[column].Tag as QueryBuilderItem;
                    if (item != null)
                    {
                        item.ColumnWidth = width;
                    }
                }
                catch (Exception ex)
                {
                    ReportError(ex, null);
                }
            });
            queryGrid.SetColumnActivatedHandler(OnColumnActivated);
        }

        public DbTable GetSourceTable()
        {
            return sourceTable;
        }

        public void SetSourceTable(DbTable table)
        {
            sourceTable = table;
        }

        public DataReaderDispatcher GetReaderDispatcher()
        {
            return readerDispatcher;
        }

        public void SetReaderDispatcher(DataReaderDispatcher dispatcher)
        {
            readerDispatcher = dispatcher;
        }

        public bool GetCanAddItems()
        {
            return canAddItems;
        }

        public void SetCanAddItems(bool value)
        {
            canAddItems = value;
        }

        public bool GetCanRemoveItems()
        {
            return canRemoveItems;
        }

        public void SetCanRemoveItems(bool value)
        {
            canRemoveItems = value;
        }

        /// <summary>
        /// Repositions only the first moved column's item in the builder: a negative target moves
        /// it to the top, a target at or past the last index moves it to the bottom, and otherwise
        /// it goes before the item at the target. Example: with 5 columns, target 4 calls
        /// MoveToBottom and target 2 calls MoveBefore with column 2's item.
        /// </summary>
        private void OnColumnMoved(List<DataGridColumn> columns, int targetIndex)
        {
            try
            {
                if (queryBuilder != null)
                {
                    QueryBuilderItem item = columns[0].Tag as QueryBuilderItem;
                    if (item != null)
                    {
                        if (targetIndex < 0)
                        {
                            queryBuilder.MoveToTop(item);
                        }
                        else if (targetIndex >= queryGrid.GetColumns().Count - 1)
                        {
                            queryBuilder.MoveToBottom(item);
                        }
                        else
                        {
                            QueryBuilderItem target = queryGrid.GetColumns()[targetIndex].Tag as QueryBuilderItem;
                            if (target != null)
                            {
                                queryBuilder.MoveBefore(item, target);
                            }
                        }
                        // Changed is raised even when the target column has no item and nothing
                        // moved.
                        OnChanged(EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnColumnActivated(int column)
        {
            try
            {
                // Activating a column selects its item only under the same permission that enables
                // the select menu command.
                if (GetCanRemoveItems() && GetSelectedItem() != null)
                {
                    NotifyItemSelected(GetSelectedItem());
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        /// <summary>
        /// Returns text, alignment and two brushes for a cell, or an empty left-aligned tuple with
        /// null brushes when there is no data or the indices fall outside the dataset. Example:
        /// with Width 3, column 3 fails the inclusive 0..2 check and yields the empty tuple.
        /// </summary>
        private Tuple<string, TextAlignment, Brush, Brush> GetCellContent(int column, int row)
        {
            try
            {
                if (ResultData != null && ResultData.Width > 0 && ResultData.Length > 0
                    && NumberUtil.IsBetween<int>(column, 0, ResultData.Width - 1, true, true)
                    && NumberUtil.IsBetween<int>(row, 0, ResultData.Length - 1, true, true))
                {
                    ColumnFormat format = ColumnFormat.General;
                    if (queryBuilder != null)
                    {
                        // The grid column index is used directly as the dataset column index, so
                        // the dataset's columns must follow the order of queryBuilder.Included
                        // that BuildColumns uses.
                        QueryBuilderItem item = queryGrid.GetColumns()[column].Tag as QueryBuilderItem;
                        if (item != null)
                        {
                            // Only DateTime and Date columns get their own format; every other
                            // type, and any cell without a builder or item, uses General.
                            if (item.ColumnType == DbColumnType.DateTime)
                            {
                                format = ColumnFormat.DateTime;
                            }
                            else if (item.ColumnType == DbColumnType.Date)
                            {
                                format = ColumnFormat.Date;
                            }
                        }
                    }
                    return ContractsUtil.GetCellTextAndAlignmentColorWithFormat(ResultData, format, column, row, primaryCellBrush, secondaryCellBrush);
                }
                return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
                return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
            }
        }

        /// <summary>
        /// Returns the cell's raw Content without the formatting GetCellContent applies, or an
        /// empty string when no cell is found; both copy commands send this raw text.
        /// </summary>
        private string GetCellText(int column, int row)
        {
            try
            {
                Cell cell = ContractsUtil.GetCell(ResultData, column, row);
                if (cell != null)
                {
                    return cell.Content;
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
                return string.Empty;
            }
        }

        public void ScrollToTop()
        {
            queryGrid.ScrollToRow(0);
        }

        /// <summary>
        /// Drops the dataset and all columns and sets a caption from the string table; the attached
        /// builder is kept.
        /// </summary>
        public void Clear()
        {
            ResultData = null;
            queryGrid.Clear(true, true);
            queryGrid.SetCaption(StringTable.Lookup(1419659632));
        }

        public string GetCaption()
        {
            return queryGrid.GetCaption();
        }

        public void SetCaption(string caption)
        {
            queryGrid.SetCaption(caption);
        }

        public Dataset GetDataset()
        {
            return ResultData;
        }

        public void SetDataset(Dataset dataset)
        {
            ResultData = dataset;
            BuildColumns();
        }

        /// <summary>
        /// The dataset is dropped, so the rebuild here only clears the grid; columns appear once
        /// SetDataset supplies data.
        /// </summary>
        public void AttachQueryDefinition(QueryBuilder builder)
        {
            queryBuilder = builder;
            ResultData = null;
            BuildColumns();
        }

        /// <summary>
        /// Always clears the grid first, so with no dataset or no builder it is left empty. Columns
        /// follow queryBuilder.Included, skipping null items, and columns without a stored width
        /// are auto-sized after all are added. Example: items A (width 120), B (0) and C (0) give
        /// autoSizeColumns [1, 2].
        /// </summary>
        private void BuildColumns()
        {
            queryGrid.Clear(true, true);
            List<int> autoSizeColumns = new List<int>();
            if (ResultData != null && queryBuilder != null)
            {
                foreach (QueryBuilderItem item in queryBuilder.Included)
                {
                    if (item != null)
                    {
                        DataGridColumn column = new DataGridColumn(item.Name);
                        column.Tag = item;
                        if (item.SortOrder == SqlSortOrder.Ascending)
                        {
                            column.AdditionalContentType = ColumnSortKind.Ascending;
                        }
                        else if (item.SortOrder == SqlSortOrder.Descending)
                        {
                            column.AdditionalContentType = ColumnSortKind.Descending;
                        }
                        else
                        {
                            column.AdditionalContentType = ColumnSortKind.None;
                        }
                        if (item.ColumnWidth > 0)
                        {
                            column.Width = item.ColumnWidth;
                        }
                        else
                        {
                            // The current count before Add is the index the new column is about to
                            // take.
                            autoSizeColumns.Add(queryGrid.GetColumns().Count);
                        }
                        queryGrid.GetColumns().Add(column);
                    }
                }
                // Row count, layout update, auto-sizing and the final refresh run in this order
                // after every column is in place.
                queryGrid.SetRowCount(ResultData.Length);
                queryGrid.UpdateLayout();
                for (int i = 0; i < autoSizeColumns.Count; i++)
                {
                    queryGrid.AutoSizeColumn(autoSizeColumns[i], 300);
                }
                queryGrid.Refresh(true);
            }
        }

        /// <summary>
        /// Reads the grid's selection each time it is called, returning null when no column is
        /// selected (a negative index) or when the column's Tag is not an item.
        /// </summary>
        private QueryBuilderItem GetSelectedItem()
        {
            if (queryGrid.GetSelectedColumn() < 0)
            {
                return null;
            }
            return queryGrid.GetColumns()[queryGrid.GetSelectedColumn()].Tag as QueryBuilderItem;
        }

        /// <summary>
        /// The overlay is shown and raised to z-index 1 so it sits over the grid while the
        /// indicator animates.
        /// </summary>
        public void ShowBusy()
        {
            WpfUtil.SetVisibility(true, new UIElement[] { overlayBorder });
            Panel.SetZIndex(overlayBorder, 1);
            busyIndicator.StartAnimation();
        }

        /// <summary>
        /// Hides the overlay and stops the animation; the z-index set by ShowBusy is left as is.
        /// </summary>
        public void HideBusy()
        {
            WpfUtil.SetVisibility(false, new UIElement[] { overlayBorder });
            busyIndicator.StopAnimation();
        }

        /// <summary>
        /// Menu headers show the formatted text of the selected cell after a prefix; when that text
        /// is empty, including when nothing is selected and the bounds check fails, plain headers
        /// from the string table are used.
        /// </summary>
        private void OnCellMenuOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                Tuple<string, TextAlignment, Brush, Brush> content = GetCellContent(queryGrid.GetSelectedColumn(), queryGrid.GetSelectedRow());
                if (!string.IsNullOrEmpty(content.Item1))
                {
                    string text = content.Item1;
                    SetMenuHeader(copyMenuItem, StringTable.Lookup(1419685620), text);
                    SetMenuHeader(copyFormattedMenuItem, StringTable.Lookup(1419669537), text);
                }
                else
                {
                    copyMenuItem.Header = StringTable.Lookup(1419685508);
                    copyFormattedMenuItem.Header = StringTable.Lookup(1419685543);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnCopyAllClick(object sender, RoutedEventArgs e)
        {
            // Delegated entirely to GridCommands and, unlike the other handlers, not wrapped in
            // error reporting.
            GridCommands.CopyAll(queryGrid);
        }

        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The item sent with the text is null when no column is selected.
                string text = GetCellText(queryGrid.GetSelectedColumn(), queryGrid.GetSelectedRow());
                NotifyCellCopied(GetSelectedItem(), text);
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnCopyFormattedClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string text = GetCellText(queryGrid.GetSelectedColumn(), queryGrid.GetSelectedRow());
                NotifyCellCopiedFormatted(GetSelectedItem(), text);
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        /// <summary>
        /// The value is run through RemoveMnemonic and RemoveNewLines, then shown in bold after the
        /// prefix and a separator from the string table.
        /// </summary>
        private void SetMenuHeader(MenuItem menuItem, string prefix, string value)
        {
            value = StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(value));
            TextBlock textBlock = new TextBlock();
            textBlock.Inlines.Add(prefix + StringTable.Lookup(1419669261));
            textBlock.Inlines.Add(new Run(value) { FontWeight = FontWeights.Bold });
            menuItem.Header = textBlock;
        }

        /// <summary>
        /// When no column is selected the menu items are not touched and keep their previous
        /// enabled states.
        /// </summary>
        private void OnColumnMenuOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GetSelectedItem() == null)
                {
                    return;
                }
                addMenuItem.IsEnabled = GetCanAddItems();
                selectMenuItem.IsEnabled = GetCanRemoveItems();
                // Sort commands are enabled only for plain column items, not expressions, and only
                // when they would change the current sort order.
                sortAscMenuItem.IsEnabled = GetSelectedItem().Type == SqlSelectItemType.Column && GetSelectedItem().SortOrder != SqlSortOrder.Ascending;
                sortDescMenuItem.IsEnabled = GetSelectedItem().Type == SqlSelectItemType.Column && GetSelectedItem().SortOrder != SqlSortOrder.Descending;
                clearSortMenuItem.IsEnabled = GetSelectedItem().Type == SqlSelectItemType.Column && GetSelectedItem().SortOrder != SqlSortOrder.None;
                // Include, exclude and move states are updated only when a builder is attached.
                if (queryBuilder != null)
                {
                    includeMenuItem.IsEnabled = queryBuilder.CanInclude(GetSelectedItem());
                    excludeMenuItem.IsEnabled = queryBuilder.CanExclude(GetSelectedItem());
                    moveUpMenuItem.IsEnabled = queryBuilder.CanMoveUp(GetSelectedItem());
                    moveDownMenuItem.IsEnabled = queryBuilder.CanMoveDown(GetSelectedItem());
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnSelectClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GetSelectedItem() != null)
                {
                    NotifyItemSelected(GetSelectedItem());
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        /// <summary>
        /// Permission is not checked here; it depends on the menu item having been disabled when
        /// the menu opened.
        /// </summary>
        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GetSelectedItem() != null)
                {
                    NotifyItemInserted(GetSelectedItem());
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnSortAscClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GetSelectedItem() != null)
                {
                    // The item is changed in place; the sort glyph in the header is only updated
                    // when the columns are rebuilt.
                    GetSelectedItem().SortOrder = SqlSortOrder.Ascending;
                    OnChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnSortDescClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GetSelectedItem() != null)
                {
                    GetSelectedItem().SortOrder = SqlSortOrder.Descending;
                    OnChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnClearSortClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GetSelectedItem() != null)
                {
                    GetSelectedItem().SortOrder = SqlSortOrder.None;
                    OnChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnIncludeClick(object sender, RoutedEventArgs e)
        {
            try
            {
                QueryBuilderItem item = GetSelectedItem();
                if (item != null)
                {
                    // Include and exclude go through the builder, which the column menu asked
                    // beforehand whether each is allowed.
                    queryBuilder.Include(item);
                    OnChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnExcludeClick(object sender, RoutedEventArgs e)
        {
            try
            {
                QueryBuilderItem item = GetSelectedItem();
                if (item != null)
                {
                    queryBuilder.Exclude(item);
                    OnChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnMoveUpClick(object sender, RoutedEventArgs e)
        {
            try
            {
                QueryBuilderItem item = GetSelectedItem();
                if (item != null)
                {
                    int index = queryGrid.GetSelectedColumn();
                    // The target is the column to the left; at index 0 there is none, so nothing
                    // moves but Changed is still raised.
                    QueryBuilderItem target = index > 0 ? queryGrid.GetColumns()[index - 1].Tag as QueryBuilderItem : null;
                    if (target != null)
                    {
                        queryBuilder.MoveBefore(item, target);
                    }
                    OnChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnMoveDownClick(object sender, RoutedEventArgs e)
        {
            try
            {
                QueryBuilderItem item = GetSelectedItem();
                if (item != null)
                {
                    int index = queryGrid.GetSelectedColumn();
                    // Moving before the column two places to the right puts the item just after
                    // its right neighbour. Example: with 4 columns and index 1, the target is
                    // column 3 and the item lands between columns 2 and 3; index 2 gives 2 + 2 >=
                    // 4, so it goes to the bottom.
                    if (index + 2 >= queryGrid.GetColumns().Count)
                    {
                        queryBuilder.MoveToBottom(item);
                    }
                    else
                    {
                        QueryBuilderItem target = queryGrid.GetColumns()[index + 2].Tag as QueryBuilderItem;
                        if (target != null)
                        {
                            queryBuilder.MoveBefore(item, target);
                        }
                    }
                    OnChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            try
            {
                QueryBuilderItem item = GetSelectedItem();
                if (item != null)
                {
                    // Clears the flag on the item directly instead of calling
                    // queryBuilder.Exclude, so it works without a builder.
                    item.IsIncluded = false;
                    OnChanged(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void LoadBrushes()
        {
            // Frozen brushes cannot be modified afterwards, so the same instances can be handed to
            // every cell.
            primaryCellBrush = (Brush)FindResource(StringTable.Lookup(1419682224));
            primaryCellBrush.Freeze();
            secondaryCellBrush = (Brush)FindResource(StringTable.Lookup(1419682372));
            secondaryCellBrush.Freeze();
        }

        protected void OnChanged(EventArgs e)
        {
            // The event raisers use null-conditional invocation, so raising with no subscribers
            // does nothing.
            Changed?.Invoke(this, e);
        }

        protected void OnReloaded(EventArgs e)
        {
            Reloaded?.Invoke(this, e);
        }

        protected void OnReset(EventArgs e)
        {
            Reset?.Invoke(this, e);
        }

        protected void OnItemInserted(ObjectEventArgs e)
        {
            ItemInserted?.Invoke(this, e);
        }

        protected void NotifyItemInserted(QueryBuilderItem item)
        {
            OnItemInserted(new ObjectEventArgs(item));
        }

        protected void OnItemSelected(ObjectEventArgs e)
        {
            ItemSelected?.Invoke(this, e);
        }

        protected void NotifyItemSelected(QueryBuilderItem item)
        {
            OnItemSelected(new ObjectEventArgs(item));
        }

        protected void OnCellCopied(ObjectEventArgs<Tuple<QueryBuilderItem, string>> e)
        {
            CellCopied?.Invoke(this, e);
        }

        protected void NotifyCellCopied(QueryBuilderItem item, string text)
        {
            OnCellCopied(new ObjectEventArgs<Tuple<QueryBuilderItem, string>>(new Tuple<QueryBuilderItem, string>(item, text)));
        }

        protected void OnCellCopiedFormatted(ObjectEventArgs<Tuple<QueryBuilderItem, string>> e)
        {
            CellCopiedFormatted?.Invoke(this, e);
        }

        protected void NotifyCellCopiedFormatted(QueryBuilderItem item, string text)
        {
            OnCellCopiedFormatted(new ObjectEventArgs<Tuple<QueryBuilderItem, string>>(new Tuple<QueryBuilderItem, string>(item, text)));
        }

        protected void OnFailed(ErrorEventArgs2 e)
        {
            Failed?.Invoke(this, e);
        }

        /// <summary>
        /// Every call in this class passes a null message, so subscribers get only the exception.
        /// </summary>
        protected void ReportError(Exception exception, string message)
        {
            OnFailed(new ErrorEventArgs2(exception, message));
        }
    }
}
