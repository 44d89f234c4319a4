using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Controls.DataGrid;
using Morph.CSContracts.EditableDataset;
using Morph.CSContracts.Util;
using Morph.DatasetEditor;
using Morph.FSContracts;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace ActionViews
{
    /// <summary>
    /// EditableDatasetView hosts the control used
    /// to view and edit data in <see cref="EditableDataset"/> instances.
    /// </summary>
    internal sealed class EditableDatasetView : UserControl
    {
        /// <summary>
        /// The custom DataGrid object that hosts the dataset's data.
        /// </summary>
        private DatasetGrid grid;

        /// <summary>
        /// An array of MetaColumn objects that describes the metadata of
        /// the columns being displayed in the DataGrid.
        /// </summary>
        private MetaColumn[] columnMetadata;

        /// <summary>
        /// Holds all of the cells retreived from the backing dataset during
        /// the last fetch.
        /// </summary>
        private Cell[,] cellCache;

        /// <summary>
        /// A cancellation token source that is used during edit operations
        /// against the backing dataset.
        /// </summary>
        private CancellationTokenSource cancellationSource;

        /// <summary>
        /// Abstracts the dataset being edited.
        /// </summary>
        private EditableDataset dataset;

        /// <summary>
        /// The paste options chosen the last time rows or columns were pasted.
        /// </summary>
        private PasteMode pasteMode = new PasteMode();

        private Action refreshHandler;

        private Action saveHandler;

        private Action finishHandler;

        private static readonly Brush errorCellBrush;

        private static readonly Color focusedBackground;

        private static readonly Color focusedForeground;

        private static readonly Color focusedBorder;

        private static readonly Color focusedSelection;

        private static readonly Color unfocusedBackground;

        private static readonly Color unfocusedForeground;

        private static readonly Color unfocusedBorder;

        private static readonly Color unfocusedSelection;

        private static Action<Exception, String, String> errorHandler;

        /// <summary>
        /// Creates a new instance of the EditableDatasetView object.
        /// </summary>
        public EditableDatasetView()
        {
            DatasetGrid newGrid = new DatasetGrid()
            {
                dje_zH4SZYR5YRC84A5Z_ejd = false,
            };

            newGrid.abma(true);
            newGrid.AllowDrop = true;
            newGrid.IsEditable = true;
            newGrid.dje_z2TKAVJD3YZZTZCA_ejd = true;
            newGrid.dje_zWZ8ASVNCU3HNZX2_ejd = true;
            newGrid.dje_zRLQ4ULKMDFZS822_ejd = true;
            newGrid.abls(true);
            newGrid.ablu(true);
            newGrid.ablw(true);

            newGrid.abim((Int32 column, Int32 row) =>
            {
                // This is the default result when no cell is available: empty text, left
                // alignment, and no null or error brush.
                Tuple<String, TextAlignment, Brush, Brush> result = new Tuple<String, TextAlignment, Brush, Brush>(
                    String.Empty,
                    TextAlignment.Left,
                    null,
                    null);

                if (cellCache != null)
                {
                    // The cache holds only a window of the dataset. Its indices are relative to
                    // the abnh()/abnf() offsets, the same offsets LoadCellCache adds when filling
                    // it. For example, with abnh() = 10, grid column 12 reads cache column 2.
                    Int32 cacheColumn = column - GetGrid().abnh();
                    Int32 cacheRow = row - GetGrid().abnf();

                    // Cells outside the loaded window, or any cell while the cache is null, render
                    // as empty left-aligned text with no brushes. This keeps drawing from failing
                    // between loads.
                    if (IsInRange(cacheColumn, cacheRow, cellCache.GetLength(0), cellCache.GetLength(1)))
                    {
                        // Metadata is indexed by the absolute grid column, while the cache uses
                        // the relative column.
                        ColumnFormat format = columnMetadata[column].Format;
                        Cell cell = cellCache[cacheColumn, cacheRow];

                        if (cell != null)
                        {
                            String text = ContractsUtil.GetCellText(cell, format);
                            TextAlignment alignment = Morph.Wpf.Common.Utils.CellFormatting.GetCellAlignment(cell);

                            // A 'nothing' cell gets the null-cell brush and an error cell gets the
                            // error brush. Ordinary cells get null for both.
                            result = new Tuple<String, TextAlignment, Brush, Brush>(
                                text,
                                alignment,
                                cell.IsNothing ? GetNullCellBrush() : null,
                                cell.IsError ? GetErrorCellBrush() : null);
                        }
                    }
                }

                return result;
            });

            newGrid.abkg(SetCellValue);

            // Moves the dragged columns to the drop position.
            newGrid.abjo((List<DataGridColumn> columns, Int32 target) =>
            {
                try
                {
                    List<Int32> indices = new List<Int32>();
                    indices.AddRange(columns.Select(column => GetGrid().Columns.IndexOf(column)));

                    // The drop position is measured from the leftmost dragged column, whatever
                    // order the columns were dragged in.
                    Int32 first = indices.ToArray().Min();

                    // The offset is counted differently depending on direction. Moving left, first
                    // = 5 and target = 2 give (2 - 5) + 1 = -2. Moving right, first = 1 and target
                    // = 4 give 3.
                    MoveColumnRangeArgs args = new MoveColumnRangeArgs()
                    {
                        Count = columns.Count,
                        Offset = first > target ? (target - first) + 1 : target - first,
                        Position = first
                    };

                    GetDataset().MoveColumns(args);
                    RefreshGrid();
                }
                catch (EditValidationException validationException)
                {
                    DialogService.hlx(validationException.Message, this);
                }
                catch (Exception ex)
                {
                    GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693259), String.Empty);
                }
            });

            // Moves the dragged rows to the drop position.
            newGrid.abjq((GridSelection selection, Int32 target) =>
            {
                try
                {
                    // Row moves use the grid selection rather than the dragged objects. The start
                    // is the smallest selected row. For example, rows {3, 4} dropped at 7 give
                    // Position 3, Count 2 and Offset 4.
                    Int32[] rows = selection.hob().ToArray();

                    // Min throws on an empty selection. That exception is reported through the
                    // error handler.
                    Int32 first = rows.Min();

                    MoveRowRangeArgs args = new MoveRowRangeArgs()
                    {
                        Count = rows.Length,
                        Offset = target - first,
                        Position = first,
                    };

                    GetDataset().MoveRows(args);
                    RefreshGrid();
                }
                catch (EditValidationException validationException)
                {
                    DialogService.hlx(validationException.Message, this);
                }
                catch (Exception ex)
                {
                    GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693231), String.Empty);
                }
            });

            newGrid.abki(LoadCellCache);

            newGrid.abkk(ClearCellCache);

            SetGrid(newGrid);

            GetGrid().GotFocus += (sender, e) =>
            {
                // Colors switch between the focused and unfocused sets as the grid gains and loses
                // focus. The grid starts out with the unfocused set.
                ApplyFocusedColors(GetGrid());
            };

            GetGrid().LostFocus += OnGridLostFocus;

            ApplyUnfocusedColors(GetGrid());

            Content = GetGrid();
        }

        /// <summary>
        /// Returns a reference to the DataGrid element used by
        /// this control to display data.
        /// </summary>
        /// <returns>The DataGrid instance.</returns>
        public DatasetGrid GetGrid()
        {
            return grid;
        }

        /// <summary>
        /// Private, internal setter for the grid.
        /// </summary>
        /// <param name="value">The new grid.</param>
        private void SetGrid(DatasetGrid value)
        {
            grid = value;
        }

        /// <summary>
        /// Updates column metadata stored locally by this instance from the
        /// backing dataset model.
        /// </summary>
        public void RefreshColumnMetadata()
        {
            // Metadata is reloaded without rebuilding the columns. abhe() is then called, as it is
            // after colors change.
            columnMetadata = GetDataset().GetColumnMetadata();

            GetGrid().abhe();
        }

        /// <summary>
        /// Detaches the backing dataset and clears the grid.
        /// </summary>
        public void DetachDataset()
        {
            SetDataset(null);

            // The dataset reference is dropped before the grid is cleared, so the cell callback
            // finds no dataset while the grid clears.
            GetGrid().abhf(true, true);
        }

        /// <summary>
        /// Handles special events that happen when the user presses certain
        /// key patterns on the keyboard.
        /// </summary>
        /// <param name="e">Describes the event.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Ctrl+Delete copies rather than deletes. It is handled only when a copy is possible,
            // and otherwise passes through to the base handler.
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control && CanCopy() == true)
            {
                Copy();
                e.Handled = true;
            }

            // Space clears the selection and is marked handled, so it never reaches the grid as
            // typed text.
            if (e.Key == Key.Space)
            {
                ClearSelection();
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Applies the unfocused colors when the control's grid's focus
        /// is lost.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnGridLostFocus(Object sender, RoutedEventArgs e)
        {
            ApplyUnfocusedColors(GetGrid());
        }

        /// <summary>
        /// Prepare to load data from the backing dataset.
        /// </summary>
        private void LoadCellCache()
        {
            // The old cache is dropped first, so if the dataset is missing or busy with an edit,
            // the grid draws empty cells instead of stale values.
            cellCache = null;

            if (GetDataset() != null)
            {
                // No read lock is taken while an edit is in progress. The cache simply stays null
                // until the next load.
                if (GetDataset().IsProcessingEdit == false)
                {
                    GetDataset().LockModelForReading((eds) =>
                    {
                        // The row dimension is abnd() + 1 and the row loop uses <=, so abnd() is
                        // treated as an inclusive last index. The column dimension is abne() and
                        // its loop stops at abne() - 1, so abne() is used as a count.
                        cellCache = new Cell[GetGrid().abne(), GetGrid().abnd() + 1];

                        for (Int32 i = 0; i <= GetGrid().abne() - 1; i++)
                        {
                            for (Int32 j = 0; j <= GetGrid().abnd(); j++)
                            {
                                // Each cache slot is filled from the dataset at the absolute
                                // position, i + abnh() and j + abnf(), inside the read lock, so
                                // the window is read from one consistent state.
                                cellCache[i, j] = eds.GetCell(i + GetGrid().abnh(), j + GetGrid().abnf());
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Clean up post-load.
        /// </summary>
        private void ClearCellCache()
        {
            cellCache = null;
        }

        /// <summary>
        /// Gets the DataGrid's collection of columns.
        /// </summary>
        public ColumnCollection Columns
        {
            get => GetGrid().Columns;
        }

        /// <summary>
        /// Returns the current number of rows displayed by the control.
        /// </summary>
        /// <returns>The number of rows.</returns>
        public Int32 GetRowCount()
        {
            return GetGrid().abhr();
        }

        /// <summary>
        /// Gets the current edit text of the grid.
        /// </summary>
        /// <returns>The edit text.</returns>
        public String GetEditText()
        {
            return GetGrid().abmt();
        }

        /// <summary>
        /// Sets the edit text of the grid.
        /// </summary>
        /// <param name="value">The new edit text.</param>
        public void SetEditText(String value)
        {
            GetGrid().abmu(value);
        }

        /// <summary>
        /// Returns a boolean value describing whether the grid is in row
        /// selection mode.
        /// </summary>
        /// <returns>True if it is; otherwise, false.</returns>
        public Boolean IsRowSelectionMode()
        {
            return GetGrid().abik() == false;
        }

        /// <summary>
        /// Resets the row selection of the grid.
        /// </summary>
        /// <param name="row">The row index.</param>
        public void ResetRowSelection(Int32 row)
        {
            GetGrid().abnb(row);
        }

        /// <summary>
        /// Returns the cell row index of the selected cell.
        /// </summary>
        /// <returns>The cell row index of the selected cell.</returns>
        public Int32 GetCurrentRow()
        {
            return GetGrid().abht();
        }

        /// <summary>
        /// Sets the cell row index of the selected cell to value.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void SetCurrentRow(Int32 value)
        {
            GetGrid().abhu(value);
        }

        /// <summary>
        /// Returns the current cell column index.
        /// </summary>
        /// <returns>The cell column index.</returns>
        public Int32 GetCurrentColumn()
        {
            return GetGrid().abhv();
        }

        /// <summary>
        /// Sets the value of the cell column index to value.
        /// </summary>
        /// <param name="value">The new cell column index.</param>
        public void SetCurrentColumn(Int32 value)
        {
            GetGrid().abhw(value);
        }

        /// <summary>
        /// Returns the name of the current column.
        /// </summary>
        /// <returns>The column name.</returns>
        public String GetCurrentColumnName()
        {
            return GetGrid().abmy();
        }

        /// <summary>
        /// Returns the current Cell object that represents the selected cell.
        /// </summary>
        /// <returns>The selected cell, or null if not available.</returns>
        public Cell GetCurrentCell()
        {
            Cell cell = null;

            // Both indices must be non-negative and inside the shown column and row counts before
            // the dataset is read. Otherwise the result is null.
            if (GetDataset() != null && GetCurrentColumn() > -1 && GetCurrentRow() > -1 &&
                IsInRange(GetCurrentColumn(), GetCurrentRow(), Columns.Count, GetRowCount()))
            {
                cell = GetDataset().GetCell(GetCurrentColumn(), GetCurrentRow());
            }

            return cell;
        }

        /// <summary>
        /// Gets the MetaColumn instance of the selected column.
        /// </summary>
        /// <returns>The MetaColumn instance.</returns>
        public MetaColumn GetCurrentColumnMetadata()
        {
            MetaColumn metadata = null;

            // An index is looked up only when it is a valid column and metadata has been loaded.
            // Otherwise the result is null.
            if (NumberUtil.IsBetween(GetCurrentColumn(), 0, Columns.Count - 1) == true &&
                CollectionUtil.IsListNullOrEmpty(columnMetadata) == false)
            {
                metadata = columnMetadata[GetCurrentColumn()];
            }

            return metadata;
        }

        /// <summary>
        /// Returns a boolean value indicating whether the control has any
        /// columns selected.
        /// </summary>
        /// <returns>A boolean indicating whether at least one column is
        /// selected.</returns>
        public Boolean HasSelectedColumns()
        {
            return GetGrid().abhz();
        }

        /// <summary>
        /// Retrieves the current set of columns that are selected by the
        /// control.
        /// </summary>
        /// <returns>A set of Int32 objects that reference selected column
        /// indices.</returns>
        public SortedSet<Int32> GetSelectedColumnIndices()
        {
            return GetGrid().abhx();
        }

        /// <summary>
        /// Returns a collection of String objects that represent column names
        /// for the columns currently selected in the control, if any.
        /// </summary>
        /// <returns>A collection of column names.</returns>
        public List<String> GetSelectedColumnNames()
        {
            List<String> names;

            if (GetGrid().abhz() == true)
            {
                names = new List<String>();

                foreach (Int32 index in GetGrid().abhx())
                {
                    names.Add(GetGrid().Columns[index].Name);
                }
            }
            else
            {
                names = new List<String>();
            }

            return names;
        }

        /// <summary>
        /// Returns a collection of MetaColumn instances that represent
        /// attributes of the columns currently selected in the control, if
        /// any.
        /// </summary>
        /// <returns>A collection of MetaColumn instances.</returns>
        public List<MetaColumn> GetSelectedColumnMetadata()
        {
            // The result is null, not empty, when nothing is selected or no metadata is loaded.
            // GetSelectedColumnNames returns an empty list in that case.
            List<MetaColumn> metadata = null;

            if (GetGrid().abhz() == true && CollectionUtil.IsListNullOrEmpty(columnMetadata) == false)
            {
                metadata = new List<MetaColumn>();

                foreach (Int32 index in GetGrid().abhx())
                {
                    metadata.Add(columnMetadata[index]);
                }
            }

            return metadata;
        }

        /// <summary>
        /// Returns a boolean value indicating whether the control has any
        /// rows selected.
        /// </summary>
        /// <returns>A boolean indicating whether at least one row is
        /// selected.</returns>
        public Boolean HasSelectedRows()
        {
            return GetGrid().abif();
        }

        /// <summary>
        /// Retrieves the current set of rows that are selected by the control.
        /// </summary>
        /// <returns>A set of Int32 objects that reference selected row
        /// indices.</returns>
        public SortedSet<Int32> GetSelectedRowIndices()
        {
            return GetGrid().abid();
        }

        /// <summary>
        /// Gets or sets the Context Menu to display for columns.
        /// </summary>
        public ContextMenu ColumnContextMenu
        {
            get => GetGrid().dje_zF2YJMGG6WT5EGDZ_ejd;
            set => GetGrid().dje_zF2YJMGG6WT5EGDZ_ejd = value;
        }

        /// <summary>
        /// Gets or sets the Context Menu to display for rows.
        /// </summary>
        public ContextMenu RowContextMenu
        {
            get => GetGrid().dje_z5TAX4JKDGJUS2X2_ejd;
            set => GetGrid().dje_z5TAX4JKDGJUS2X2_ejd = value;
        }

        /// <summary>
        /// Gets or sets the Context Menu to display for cells.
        /// </summary>
        public ContextMenu CellContextMenu
        {
            get => GetGrid().dje_zX9DN5LSEVG3MQ4Q_ejd;
            set => GetGrid().dje_zX9DN5LSEVG3MQ4Q_ejd = value;
        }

        /// <summary>
        /// Cancels the edit operation that is currently running against the
        /// backing dataset, if any.
        /// </summary>
        public void CancelPendingEdit()
        {
            cancellationSource?.Cancel();
        }

        /// <summary>
        /// Indicates whether an undo operation can be performed.
        /// </summary>
        /// <returns>True if it can; otherwise, false.</returns>
        public Boolean CanUndoEdit()
        {
            return GetDataset()?.CanUndo ?? false;
        }

        /// <summary>
        /// Indicates whether a redo operation can be performed.
        /// </summary>
        /// <returns>True if it can; otherwise, false.</returns>
        public Boolean CanRedoEdit()
        {
            return GetDataset()?.CanRedo ?? false;
        }

        /// <summary>
        /// Attempts to undo the most recent edit.
        /// </summary>
        /// <returns>The running operation.</returns>
        public async Task UndoAsync()
        {
            try
            {
                GetSaveHandler()?.Invoke();

                // The save handler runs before the undo. No token is passed, so an undo cannot be
                // cancelled from this view.
                Boolean undone = await GetDataset().Undo(CancellationToken.None);

                if (undone == true)
                {
                    // The grid is rebuilt only when the dataset reports that something was undone.
                    RefreshGrid();
                }
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238854015), String.Empty);
            }
            finally
            {
                // The finish handler always runs, including after failures.
                GetFinishHandler()?.Invoke();
            }
        }

        /// <summary>
        /// Attempts to redo the last undone edit.
        /// </summary>
        /// <returns>The running operation.</returns>
        public async Task RedoAsync()
        {
            try
            {
                GetSaveHandler()?.Invoke();

                // The grid is rebuilt only when the dataset reports that something was redone.
                Boolean redone = await GetDataset().Redo(CancellationToken.None);

                if (redone == true)
                {
                    RefreshGrid();
                }
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238854004), String.Empty);
            }
            finally
            {
                GetFinishHandler()?.Invoke();
            }
        }

        /// <summary>
        /// Modifies the current cell.
        /// </summary>
        /// <param name="cell">The new cell value.</param>
        public Boolean SetCellValue(Cell cell)
        {
            try
            {
                ModifyCellArgs args = new ModifyCellArgs()
                {
                    Col = GetCurrentColumn(),
                    Row = GetCurrentRow(),
                    Value = cell,
                };

                GetDataset().ModifyCell(args);
                // Metadata is refreshed after each cell edit, because changing a value may change
                // the column's metadata or format.
                RefreshColumnMetadata();

                return true;
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
                return false;
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693305), String.Empty);
                return false;
            }
        }

        /// <summary>
        /// Modifies the Cell at the specified col and row index to the
        /// specified value.
        /// </summary>
        /// <param name="column">The column index.</param>
        /// <param name="row">The row index.</param>
        /// <param name="text">The new value.</param>
        private Boolean SetCellValue(Int32 column, Int32 row, String text)
        {
            Boolean result;

            try
            {
                // A cell that currently holds an error is replaced by an error cell with the new
                // text. Any other cell becomes a plain cell.
                Cell cell = GetDataset().GetCell(column, row).IsError ? Cell.NewError(text) : Cell.New(text);

                ModifyCellArgs args = new ModifyCellArgs()
                {
                    Col = column,
                    Row = row,
                    Value = cell,
                };

                GetDataset().ModifyCell(args);
                RefreshColumnMetadata();

                result = true;
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
                result = false;
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693305), String.Empty);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns a boolean value indicating whether the current selection
        /// can be edited.
        /// </summary>
        /// <returns>True if it can; otherwise, false.</returns>
        public Boolean CanEditSelection()
        {
            return GetGrid().abnu() == false || GetGrid().abnx() == true;
        }

        /// <summary>
        /// Returns a boolean value indicating whether the MoveColumnLeft
        /// operation can be performed.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        public Boolean CanMoveColumnLeft()
        {
            if (GetGrid().abic() == false)
            {
                return false;
            }

            // The first entry of the sorted selection is the leftmost column. A block starting at
            // column 0 cannot move left.
            if (GetGrid().abhx().First() == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a boolean value indicating whether the MoveColumnRight
        /// operation can be performed.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        public Boolean CanMoveColumnRight()
        {
            if (GetGrid().abic() == false)
            {
                return false;
            }

            // The last entry of the sorted selection is the rightmost column. A block ending at
            // the last column cannot move right.
            if (GetGrid().abhx().Last() == Columns.Count - 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves the range of columns selected to the left.
        /// </summary>
        public void MoveColumnLeft()
        {
            if (CanMoveColumnLeft() == false)
            {
                return;
            }

            try
            {
                MoveColumnRangeArgs args = new MoveColumnRangeArgs()
                {
                    Position = GetGrid().abhx().First(),
                    Count = GetGrid().abhx().Count,
                    Offset = -1,
                };

                GetDataset().MoveColumns(args);
                RefreshGrid();
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693234), String.Empty);
            }
        }

        /// <summary>
        /// Moves the range of columns selected to the right.
        /// </summary>
        public void MoveColumnRight()
        {
            if (CanMoveColumnRight() == false)
            {
                return;
            }

            try
            {
                MoveColumnRangeArgs args = new MoveColumnRangeArgs()
                {
                    Position = GetGrid().abhx().Last(),
                    Count = GetGrid().abhx().Count,
                    Offset = 1
                };

                GetDataset().MoveColumns(args);
                RefreshGrid();
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693210), String.Empty);
            }
        }

        /// <summary>
        /// Returns a boolean value indicating whether the MoveRowUp operation
        /// can be performed.
        /// </summary>
        /// <returns>True if it can; otherwise, false.</returns>
        public Boolean CanMoveRowUp()
        {
            if (GetGrid().abig() == false)
            {
                return false;
            }

            // A block starting at row 0 cannot move up.
            if (GetSelectedRowIndices().First() == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a boolean value indicating whether the MoveRowDown
        /// operation can be performed.
        /// </summary>
        /// <returns>True if it can; otherwise, false.</returns>
        public Boolean CanMoveRowDown()
        {
            if (GetGrid().abig() == false)
            {
                return false;
            }

            // A block ending at the last row cannot move down.
            if (GetSelectedRowIndices().Last() == GetRowCount() - 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves the range of rows selected up.
        /// </summary>
        public void MoveRowUp()
        {
            if (CanMoveRowUp() == false)
            {
                return;
            }

            try
            {
                MoveRowRangeArgs args = new MoveRowRangeArgs()
                {
                    Position = GetSelectedRowIndices().First(),
                    Count = GetSelectedRowIndices().Count,
                    Offset = -1,
                };

                GetDataset().MoveRows(args);
                RefreshGrid();
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693153), String.Empty);
            }
        }

        /// <summary>
        /// Moves the range of rows selected down.
        /// </summary>
        public void MoveRowDown()
        {
            if (CanMoveRowDown() == false)
            {
                return;
            }

            try
            {
                MoveRowRangeArgs args = new MoveRowRangeArgs()
                {
                    Position = GetSelectedRowIndices().Last(),
                    Count = GetSelectedRowIndices().Count,
                    Offset = 1,
                };

                GetDataset().MoveRows(args);
                RefreshGrid();
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693134), String.Empty);
            }
        }

        /// <summary>
        /// Determines whether the selected columns can be removed.
        /// </summary>
        /// <returns>True if they can; otherwise, false.</returns>
        public Boolean CanRemoveColumns()
        {
            return GetGrid().abhz();
        }

        /// <summary>
        /// Removes all currently selected columns from the dataset.
        /// </summary>
        public void RemoveSelectedColumns2()
        {
            try
            {
                var columnIndices = new HashSet<Int32>();

                foreach (Int32 column in GetGrid().abhx())
                {
                    columnIndices.Add(column);
                }

                RemoveSelectedColumnsArgs args = new RemoveSelectedColumnsArgs()
                {
                    ColumnIndices = columnIndices
                };

                GetDataset().RemoveSelectedColumns(args);
                // The selected column indices are cleared after removal so they do not point at
                // columns that have shifted or no longer exist.
                GetGrid().abhx().Clear();
                RefreshGrid();
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693145), String.Empty);
            }
        }

        /// <summary>
        /// Determines whether rows can be deleted.
        /// </summary>
        /// <returns>True if they can; otherwise, false.</returns>
        public Boolean CanRemoveSelectedRows()
        {
            return GetGrid().abif() == true;
        }

        /// <summary>
        /// Deletes all rows selected.
        /// </summary>
        public async void RemoveSelectedRowsAsync()
        {
            if (CanRemoveSelectedRows() == false)
            {
                return;
            }

            try
            {
                // Any earlier edit still running is cancelled before a new token source is
                // created. Only the newest operation can then be cancelled through
                // CancelPendingEdit.
                cancellationSource?.Cancel();

                GetSaveHandler()?.Invoke();

                // The source is replaced only after the save handler has run, so CancelPendingEdit
                // during that call still targets the old source.
                cancellationSource = new CancellationTokenSource();

                var rowIndices = new HashSet<Int32>();
                foreach (Int32 row in GetSelectedRowIndices())
                {
                    rowIndices.Add(row);
                }

                RemoveSelectedRowsArgs args = new RemoveSelectedRowsArgs()
                {
                    RowIndices = rowIndices
                };

                await GetDataset().RemoveSelectedRows(args, cancellationSource.Token);

                // The selection is cleared only after removal succeeds, because the old indices no
                // longer point at the same rows.
                GetSelectedRowIndices().Clear();

                RefreshGrid();
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693619), String.Empty);
            }
            finally
            {
                GetFinishHandler()?.Invoke();
            }
        }

        /// <summary>
        /// Determines whether columns can be inserted at the selection.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        public Boolean CanInsertColumnAtSelection()
        {
            // With abij() false, a dataset is enough. Otherwise a current column is required.
            return (GetDataset() != null && GetGrid().abij() == false) || GetCurrentColumn() > -1;
        }

        /// <summary>
        /// Determines whether an insert column left function can be performed.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        public Boolean CanInsertColumnBefore()
        {
            return GetDataset() != null && GetGrid().abij() == true && GetCurrentColumn() >= 0;
        }

        /// <summary>
        /// Determines whether an insert columns right function can be performed.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        public Boolean CanInsertColumnAfter()
        {
            return GetDataset() != null && GetGrid().abij() == true && GetCurrentColumn() < Columns.Count - 1;
        }

        /// <summary>
        /// Inserts the specified number of columns after the selected
        /// column(s).
        /// </summary>
        /// <param name="count">The number of columns to insert.</param>
        public void InsertColumns2(Int32 count)
        {
            if (CanInsertColumnAtSelection() == false)
            {
                return;
            }

            try
            {
                // Position 0 is used when abij() is false, so columns are then inserted at the
                // start.
                Int32 position = 0;
                if (GetGrid().abij() == true)
                {
                    // With several columns selected, new columns go after the rightmost one. For
                    // example, selection {2, 5} gives position 6. Otherwise they go after the
                    // current column.
                    if (GetSelectedColumnIndices().Count > 1)
                    {
                        position = GetSelectedColumnIndices().Max() + 1;
                    }
                    else
                    {
                        position = GetCurrentColumn() + 1;
                    }
                }

                InsertColumnsArgs args = new InsertColumnsArgs()
                {
                    Count = count,
                    Position = position,
                };

                // The current row is saved before the insert because the refresh that follows
                // clears and rebuilds the grid.
                Int32 row = GetCurrentRow();

                GetDataset().InsertColumns(args);

                RefreshGrid();

                // After the refresh, the cursor is placed on the first inserted column in the row
                // that was current before.
                GetGrid().abih(args.Position, row);
                // Metadata is refreshed again after the cursor moves, so the new columns' formats
                // are shown.
                RefreshColumnMetadata();
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238692017), String.Empty);
            }
        }

        /// <summary>
        /// Inserts a new column immediately before the selected column.
        /// </summary>
        public void InsertColumnBefore()
        {
            if (CanInsertColumnBefore() == false)
            {
                return;
            }

            try
            {
                InsertColumnsArgs args = new InsertColumnsArgs()
                {
                    Count = 1,
                    Position = GetCurrentColumn()
                };

                Int32 row = GetCurrentRow();

                GetDataset().InsertColumns(args);
                RefreshGrid();

                GetGrid().abih(args.Position, row);
                RefreshColumnMetadata();
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693096), String.Empty);
            }
        }

        /// <summary>
        /// Inserts a new column immediately after the selected column.
        /// </summary>
        public void InsertColumnAfter()
        {
            if (CanInsertColumnAfter() == false)
            {
                return;
            }

            // The after-insert shares the general insert path with a count of 1, placed after the
            // current or rightmost selected column.
            InsertColumns2(1);
        }

        /// <summary>
        /// Determines whether rows can be added to the dataset.
        /// </summary>
        /// <returns>True if they can; otherwise, false.</returns>
        public Boolean CanInsertRow()
        {
            // Inserting into an empty dataset is allowed as long as it has columns. Otherwise a
            // current row is required.
            return (GetRowCount() == 0 && CollectionUtil.IsListNullOrEmpty(Columns) == false)
                || GetCurrentRow() > -1;
        }

        /// <summary>
        /// Determines whether a row can be inserted above the selected row.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        public Boolean CanInsertRowAbove()
        {
            return GetRowCount() > 0 && GetCurrentRow() >= 0;
        }

        /// <summary>
        /// Determines whether a row can be inserted below the selected row.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        public Boolean CanInsertRowBelow()
        {
            return GetRowCount() > 0 && GetCurrentRow() <= GetRowCount() - 1;
        }

        /// <summary>
        /// Adds one new row immediately after the selected row.
        /// </summary>
        public async Task InsertRowBelowAsync()
        {
            if (CanInsertRow() == false)
            {
                return;
            }

            try
            {
                cancellationSource?.Cancel();

                GetSaveHandler()?.Invoke();

                cancellationSource = new CancellationTokenSource();

                InsertRowsArgs args = new InsertRowsArgs()
                {
                    Count = 1,
                    Position = GetRowCount() == 0 ? 0 : GetCurrentRow() + 1
                };

                await GetDataset().InsertRows(args, cancellationSource.Token);

                // The column is read after the await and before the refresh, and the cursor then
                // moves to the new row in that column.
                Int32 column = GetCurrentColumn();
                RefreshGrid();
                GetGrid().abih(column, args.Position);
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693711), String.Empty);
            }
            finally
            {
                GetFinishHandler()?.Invoke();
            }
        }

        /// <summary>
        /// Adds one new row immediately before the selected row.
        /// </summary>
        public async void InsertRowAbove()
        {
            if (CanInsertRowAbove() == false)
            {
                return;
            }

            try
            {
                cancellationSource?.Cancel();

                GetSaveHandler()?.Invoke();

                cancellationSource = new CancellationTokenSource();

                InsertRowsArgs args = new InsertRowsArgs()
                {
                    Count = 1,
                    Position = GetCurrentRow()
                };

                await GetDataset().InsertRows(args, cancellationSource.Token);

                Int32 column = GetCurrentColumn();

                RefreshGrid();

                GetGrid().abih(column, args.Position);
                RefreshColumnMetadata();
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693722), String.Empty);
            }
            finally
            {
                GetFinishHandler()?.Invoke();
            }
        }

        /// <summary>
        /// Adds one new row immediately after the selected row.
        /// </summary>
        public async void InsertRowBelow()
        {
            if (CanInsertRowBelow() == false)
            {
                return;
            }

            // This overload checks the narrower below condition first, then delegates to the
            // general path.
            await InsertRowBelowAsync();
        }

        /// <summary>
        /// Determines whether rows or columns can be pasted.
        /// </summary>
        /// <returns>True if they can; otherwise, false.</returns>
        public Boolean CanPasteRowsOrColumns()
        {
            // Pasting is allowed either with a dataset when abik() is true, or when there is a
            // current cell.
            return (GetDataset() != null && GetGrid().abik() == true) || (GetCurrentRow() > -1 && GetCurrentColumn() > -1);
        }

        /// <summary>
        /// Appends row(s) or column(s) to the dataset, as chosen by the user.
        /// </summary>
        public async void PasteRowsOrColumns()
        {
            if (CanPasteRowsOrColumns() == false)
            {
                return;
            }

            PasteMode mode = PasteDialogService.zbb(pasteMode, Window.GetWindow(this));

            // A null mode means the dialog was dismissed. Nothing is cancelled or saved in that
            // case, and the finish handler is not called.
            if (mode == null)
            {
                return;
            }

            try
            {
                cancellationSource?.Cancel();

                GetSaveHandler()?.Invoke();

                // Only the row branch creates a new token source. The column branch calls a
                // synchronous insert, which takes no token.
                if (mode.amnt() == PasteMode.bhs.Rows)
                {
                    Int32 rowPosition = 0;
                    // Positions relative to the current cell are used only when abik() is false.
                    // Otherwise the insert goes at index 0.
                    if ((GetGrid().abik() == false))
                    {
                        // Before inserts at the current index, and After inserts at index + 1. For
                        // example, with current row 4, After gives 5.
                        rowPosition = mode.Position == InsertPosition.Before ? GetCurrentRow() : GetCurrentRow() + 1;
                    }

                    cancellationSource = new CancellationTokenSource();

                    InsertRowsArgs rowArgs = new InsertRowsArgs()
                    {
                        Count = mode.amnv(),
                        Position = rowPosition,
                    };

                    await GetDataset().InsertRows(rowArgs, cancellationSource.Token);
                }
                else if (mode.amnt() == PasteMode.bhs.Columns)
                {
                    Int32 columnPosition = 0;
                    if ((GetGrid().abik() == false))
                    {
                        columnPosition = mode.Position == InsertPosition.Before ? GetCurrentColumn() : GetCurrentColumn() + 1;
                    }

                    InsertColumnsArgs columnArgs = new InsertColumnsArgs()
                    {
                        Count = mode.amnv(),
                        Position = columnPosition,
                    };

                    GetDataset().InsertColumns(columnArgs);
                }

                RefreshGrid();

                // The chosen mode is stored only after the insert succeeds, so a failed paste does
                // not change the dialog's next defaults.
                pasteMode = mode;
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693741), String.Empty);
            }
            finally
            {
                GetFinishHandler()?.Invoke();
            }
        }

        /// <summary>
        /// Indicates whether text can be pasted from the clipboard.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        public Boolean CanPasteText()
        {
            return GetDataset() != null && Clipboard.ContainsText();
        }

        /// <summary>
        /// Pastes one or more columns and/or rows to the current cell.
        /// </summary>
        /// <param name="cells">The cells, column by column.</param>
        public async void PasteCellsAsync(Cell[][] cells)
        {
            try
            {
                cancellationSource?.Cancel();

                GetSaveHandler()?.Invoke();

                cancellationSource = new CancellationTokenSource();

                InsertCellsArgs args = new InsertCellsArgs()
                {
                    Col = GetCurrentColumn() == -1 ? Columns.Count - 1 : GetCurrentColumn(),
                    Row = GetCurrentRow() == -1 ? GetRowCount() - 1 : GetCurrentRow(),
                    Columns = cells
                };

                await GetDataset().InsertCellRange(args, cancellationSource.Token);

                RefreshGrid();

                GetGrid().abih(args.Col, args.Row);
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238776371), String.Empty);
            }
            finally
            {
                GetFinishHandler()?.Invoke();
            }
        }

        /// <summary>
        /// Indicates whether copied column data can be pasted from the
        /// clipboard.
        /// </summary>
        /// <returns>True if it can; otherwise, false.</returns>
        public Boolean CanPasteColumnData()
        {
            return CanInsertColumnAtSelection() && Clipboard.ContainsData(StringResources.cyz(-1238693671));
        }

        /// <summary>
        /// Pastes the columns held by the clipboard after the current column.
        /// </summary>
        public async void PasteColumnsAsync()
        {
            if (CanPasteColumnData() == false)
            {
                return;
            }

            try
            {
                cancellationSource?.Cancel();

                GetSaveHandler()?.Invoke();

                cancellationSource = new CancellationTokenSource();

                Object data = Clipboard.GetData(StringResources.cyz(-1238693671));

                // Clipboard data of any other shape leaves the dataset unchanged. The finish
                // handler still runs.
                List<DatasetColumnData> columnData = data as List<DatasetColumnData>;

                if (columnData != null)
                {
                    Int32 i, j;
                    (String, Cell[])[] columns = new (String, Cell[])[columnData.Count];

                    for (i = 0; i <= columnData.Count - 1; i++)
                    {
                        // Each column's cells are copied into a new array, so the dataset receives
                        // arrays separate from the deserialized clipboard object.
                        Cell[] cells = new Cell[columnData[i].aspd().Length];
                        for (j = 0; j <= columnData[i].aspd().Length - 1; j++)
                        {
                            cells[j] = columnData[i].aspd()[j];
                        }

                        columns[i].Item1 = columnData[i].ColumnName;
                        columns[i].Item2 = cells;
                    }

                    InsertColumnsWithCellsArgs args = new InsertColumnsWithCellsArgs()
                    {
                        Columns = columns,
                        Position = GetGrid().abij() == false ? 0 : GetCurrentColumn() + 1
                    };

                    await GetDataset().InsertColumnsWithCells(args, cancellationSource.Token);

                    RefreshGrid();

                    // A row of -1 is passed when placing the cursor on the first pasted column.
                    GetGrid().abih(args.Position, -1);

                    RefreshColumnMetadata();
                }
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693639), String.Empty);
            }
            finally
            {
                GetFinishHandler()?.Invoke();
            }
        }

        /// <summary>
        /// Indicates whether copied row data can be pasted from the clipboard.
        /// </summary>
        /// <returns>True if it can; otherwise, false.</returns>
        public Boolean CanPasteRowData()
        {
            return CanInsertRow() && Clipboard.ContainsData(StringResources.cyz(-1238693613));
        }

        /// <summary>
        /// Pastes the rows held by the clipboard below the current row.
        /// </summary>
        public async void PasteRowsAsync()
        {
            try
            {
                cancellationSource?.Cancel();

                GetSaveHandler()?.Invoke();

                cancellationSource = new CancellationTokenSource();

                Object data = Clipboard.GetData(StringResources.cyz(-1238693613));

                List<Cell[]> rows = data as List<Cell[]>;

                if (rows != null)
                {
                    // Rows are inserted one at a time, each below the previous one. The counter
                    // advances per row, so for a current row of 4 and three rows, positions are 5,
                    // 6 and 7.
                    Int32 position = GetRowCount() == 0 ? 0 : GetCurrentRow() + 1;

                    for (Int32 i = 0; i <= rows.Count - 1; i++)
                    {
                        InsertRowsArgs rowArgs = new InsertRowsArgs()
                        {
                            Count = 1,
                            Position = position
                        };
                        await GetDataset().InsertRows(rowArgs, cancellationSource.Token);

                        Cell[] row = rows[i];
                        // Each row is reshaped into single-cell columns, because the range insert
                        // takes cells column by column. A row of n cells becomes n columns of
                        // height 1 starting at column 0.
                        Cell[][] columns = new Cell[row.Length][];

                        for (Int32 j = 0; j <= rows[i].Length - 1; j++)
                        {
                            columns[j] = new Cell[1];
                            columns[j][0] = row[j];
                        }

                        InsertCellsArgs cellArgs = new InsertCellsArgs()
                        {
                            Col = 0,
                            Row = rowArgs.Position,
                            Columns = columns
                        };

                        await GetDataset().InsertCellRange(cellArgs, cancellationSource.Token);

                        position++;
                    }

                    RefreshGrid();

                    // The cursor goes to the last pasted row, position - 1, with a column of -1.
                    GetGrid().abih(-1, position - 1);

                    RefreshColumnMetadata();
                }
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693639), String.Empty);
            }
            finally
            {
                GetFinishHandler()?.Invoke();
            }
        }

        /// <summary>
        /// Indicates whether the grid has a current column.
        /// </summary>
        /// <returns>True if it has; otherwise, false.</returns>
        public Boolean HasCurrentColumn()
        {
            return GetGrid().abhv() > -1;
        }

        /// <summary>
        /// Renames the selected column to value.
        /// </summary>
        /// <param name="value">The new name for the selected column.</param>
        public void RenameColumn2(String value)
        {
            if (HasCurrentColumn() == false)
            {
                return;
            }

            try
            {
                RenameColumnArgs args = new RenameColumnArgs()
                {
                    OldName = GetGrid().abmy(),
                    NewName = value,
                };

                GetDataset().RenameColumn(args);
                RefreshGrid();
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693071), String.Empty);
            }
        }

        /// <summary>
        /// Gets a reference to the currently assigned backing dataset.
        /// </summary>
        /// <returns>The reference.</returns>
        public EditableDataset GetDataset()
        {
            return dataset;
        }

        /// <summary>
        /// Private setter for the backing dataset.
        /// </summary>
        private void SetDataset(EditableDataset value)
        {
            dataset = value;
        }

        /// <summary>
        /// Sets the backing dataset for this control and populates it.
        /// </summary>
        /// <param name="value">The dataset.</param>
        public void AttachDataset(EditableDataset value)
        {
            SetDataset(value);

            RefreshGrid();
        }

        /// <summary>
        /// Populates the control with data.
        /// </summary>
        public void RefreshGrid()
        {
            // Scroll position and column widths are captured before the grid is cleared, because
            // clearing and rebuilding the columns loses both. They are restored at the end so a
            // refresh does not move the user's view.
            Point scrollOffset = new Point(GetGrid().HorizontalOffset, GetGrid().VerticalOffset);

            // Widths are keyed by column name rather than position, so a column keeps its width
            // after moves, inserts or removals shift its index. ToDictionary throws if two shown
            // columns share a name.
            Dictionary<String, Int32> columnWidths = Columns.ToDictionary(column =>
            {
                return column.Name;
            },
            column =>
            {
                return column.Width;
            });

            // The grid is cleared before the dataset is checked, so a detached view ends with no
            // columns and zero rows.
            GetGrid().abhf(true, true);

            if (GetDataset() != null)
            {
                // The metadata is reloaded here before the columns are rebuilt, so the cell
                // callback indexes the same column set the grid shows.
                columnMetadata = GetDataset().GetColumnMetadata();

                String[] names = GetDataset().GetColumnNames();
                for (Int32 i = 0; i <= names.Length - 1; i++)
                {
                    // This assumes the metadata array lines up one-to-one with the names array.
                    // The index i addresses both.
                    DataGridColumn newColumn = new DataGridColumn(names[i], columnMetadata[i].Width);
                    GetGrid().Columns.Add(newColumn);
                }

                GetGrid().abhs(GetDataset().Length);
            }
            else
            {
                GetGrid().abhs(0);

                columnMetadata = Array.Empty<MetaColumn>();
            }

            // Restores the widths of the columns that were already shown.
            for (Int32 i = 0; i <= Columns.Count - 1; i++)
            {
                DataGridColumn column = Columns[i];
                if (columnWidths.ContainsKey(column.Name))
                {
                    column.Width = columnWidths[column.Name];
                }
            }

            GetGrid().abhh(scrollOffset);

            // The refresh handler runs last, after rows, widths and scroll offset are in place, so
            // listeners see the finished state.
            GetRefreshHandler()?.Invoke();
        }

        /// <summary>
        /// Clears the current cell if there is one; otherwise the selected
        /// columns, or else the selected rows.
        /// </summary>
        private void ClearSelection()
        {
            // The order is fixed: a current cell is cleared first, then selected columns, then
            // selected rows. Only one of these runs per call.
            if (CanClearCell() == true)
            {
                ClearCell();
            }
            else if (CanClearColumns() == true)
            {
                ClearSelectedColumns();
            }
            else if (CanClearRows() == true)
            {
                ClearSelectedRows();
            }
        }

        /// <summary>
        /// Indicates whether a clear cell command can be performed.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        private Boolean CanClearCell()
        {
            return GetCurrentCell() != null;
        }

        /// <summary>
        /// Clears the selected cell by replacing it with an empty Cell object.
        /// </summary>
        private void ClearCell()
        {
            if (GetCurrentCell() != null)
            {
                // Clearing writes Cell.Nothing through the normal edit path, so validation and
                // undo apply as for any other edit.
                SetCellValue(Cell.Nothing);
            }
        }

        /// <summary>
        /// Indicates whether a clear column is enable.
        /// </summary>
        /// <returns>True if it's enabled; otherwise, false.</returns>
        private Boolean CanClearColumns()
        {
            return HasSelectedColumns() == true && GetRowCount() > 0;
        }

        /// <summary>
        /// Clears the currently selected columns.
        /// </summary>
        private void ClearSelectedColumns()
        {
            if (CanClearColumns() == false)
            {
                return;
            }

            try
            {
                var columnIndices = new HashSet<Int32>();
                foreach (Int32 column in GetSelectedColumnIndices())
                {
                    columnIndices.Add(column);
                }

                ClearSelectedColumnsArgs args = new ClearSelectedColumnsArgs()
                {
                    ColumnIndices = columnIndices
                };
                GetDataset().ClearSelectedColumns(args);
                RefreshGrid();
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693083), String.Empty);
            }
        }

        /// <summary>
        /// Indicates whether a clear row is enabled.
        /// </summary>
        /// <returns>True if it's enabled; otherwise, false.</returns>
        private Boolean CanClearRows()
        {
            return HasSelectedRows() == true && CollectionUtil.IsListNullOrEmpty(Columns) == false;
        }

        /// <summary>
        /// Clears the selected rows.
        /// </summary>
        private void ClearSelectedRows()
        {
            if (CanClearRows() == false)
            {
                return;
            }

            try
            {
                var rowIndices = new HashSet<Int32>();
                foreach (Int32 row in GetSelectedRowIndices())
                {
                    rowIndices.Add(row);
                }

                ClearSelectedRowsArgs args = new ClearSelectedRowsArgs()
                {
                    RowIndices = rowIndices
                };

                GetDataset().ClearSelectedRows(args);
                RefreshGrid();
            }
            catch (EditValidationException validationException)
            {
                DialogService.hlx(validationException.Message, this);
            }
            catch (Exception ex)
            {
                GetErrorHandler()?.Invoke(ex, StringResources.cyz(-1238693031), String.Empty);
            }
        }

        /// <summary>
        /// Determines whether a copy command can be performed.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        public Boolean CanCopy()
        {
            return GridCommands.qrr(GetGrid());
        }

        /// <summary>
        /// Copies the current selection, if possible.
        /// </summary>
        public void Copy()
        {
            GridCommands.qrs(GetGrid());
        }

        /// <summary>
        /// Determines whether the selected rows can be copied.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        public Boolean CanCopyRows()
        {
            return GridCommands.qrx(GetGrid());
        }

        /// <summary>
        /// Determines whether the table can be copied.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        public Boolean CanCopyTable()
        {
            return GridCommands.qry(GetGrid());
        }

        /// <summary>
        /// Copies the current row selection to the clipboard.
        /// </summary>
        /// <param name="includeRowIndex">True to include a row index; otherwise,
        /// false.</param>
        public void CopyRows(Boolean includeRowIndex)
        {
            if (CanCopyRows() == false)
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                DataObject dataObject = new DataObject();

                // Row numbers are 1-based in the copied text.
                List<Int32> rowNumbers = new List<Int32>();
                rowNumbers.AddRange(GetSelectedRowIndices().Select(row =>
                {
                    return row + 1;
                }));

                dataObject.SetText(GetRowsText(rowNumbers, includeRowIndex));
                // The clipboard carries both plain text and the row cells, so the paste can
                // restore typed cells rather than parsing the text.
                dataObject.SetData(StringResources.cyz(-1238693613), GetRowCells());

                // Passing false means the data is not kept on the clipboard after the application
                // exits.
                Clipboard.SetDataObject(dataObject, false);

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                // The wait cursor is reset on failure too, so an error does not leave it stuck.
                Mouse.OverrideCursor = null;
                DialogService.hlx(String.Format(StringResources.cyz(-1238855756), ex.Message), this);
            }
        }

        /// <summary>
        /// Cuts the current selection.
        /// </summary>
        public void CutSelection()
        {
            GridCommands.valdelio(GetGrid());
        }

        /// <summary>
        /// Determines whether the selected columns can be copied.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        public Boolean CanCopyColumns()
        {
            return GridCommands.qrt(GetGrid());
        }

        /// <summary>
        /// Determines whether a paste from the clipboard can be performed.
        /// </summary>
        /// <returns>True if it can be performed; otherwise, false.</returns>
        public Boolean CanPasteFromClipboard()
        {
            return GridCommands.qrv(GetGrid());
        }

        /// <summary>
        /// Copies the current column selection to the clipboard.
        /// </summary>
        /// <param name="includeHeading">True to include a heading of column
        /// names; otherwise, false.</param>
        public void CopyColumns(Boolean includeHeading)
        {
            if (CanCopyColumns() == false)
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                DataObject dataObject = new DataObject();

                dataObject.SetData(StringResources.cyz(-1238693671), GetColumnData());

                List<Int32> columnIndices = new List<Int32>(GetSelectedColumnIndices());

                dataObject.SetText(GetColumnsText(columnIndices, includeHeading));

                Clipboard.SetDataObject(dataObject, false);

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                DialogService.hlx(String.Format(StringResources.cyz(-1238855756), ex.Message), this);
            }
        }

        /// <summary>
        /// Pastes from the clipboard, if possible.
        /// </summary>
        public void PasteFromClipboard()
        {
            if (CanPasteFromClipboard())
            {
                GridCommands.qrw(GetGrid());
            }
        }

        /// <summary>
        /// Copies the selected columns to a collection of DatasetColumnData
        /// objects.
        /// </summary>
        /// <returns>A collection of DatasetColumnData objects.</returns>
        public List<DatasetColumnData> GetColumnData()
        {
            List<DatasetColumnData> columnData = null;

            if (CanCopyColumns() == false)
            {
                return columnData;
            }

            columnData = new List<DatasetColumnData>();

            GetDataset().LockModelForReading((eds) =>
            {
                String[] names = eds.GetColumnNames();

                foreach (Int32 column in GetGrid().abhx())
                {
                    // Whole columns are read under the read lock, so each copied column has
                    // exactly the dataset's current length.
                    Cell[] cells = new Cell[eds.Length];

                    for (Int32 i = 0; i <= eds.Length - 1; i++)
                    {
                        cells[i] = eds.GetCell(column, i);
                    }

                    columnData.Add(new DatasetColumnData(names[column], cells));
                }
            });

            return columnData;
        }

        /// <summary>
        /// Copies the cells data for the currently selected rows into a
        /// collection of Cells.
        /// </summary>
        /// <returns>A collection of Cells.</returns>
        public List<Cell[]> GetRowCells()
        {
            List<Cell[]> rows = null;

            if (CanCopyRows() == false)
            {
                return rows;
            }

            rows = new List<Cell[]>();

            GetDataset().LockModelForReading((eds) =>
            {
                // Each row is copied across all dataset columns, not just the shown ones. The
                // count comes from the model under the lock.
                Int32 columnCount = eds.GetColumnNames().Length;

                foreach (Int32 row in GetSelectedRowIndices())
                {
                    Cell[] cells = new Cell[columnCount];

                    for (Int32 i = 0; i <= columnCount - 1; i++)
                    {
                        cells[i] = eds.GetCell(i, row);
                    }

                    rows.Add(cells);
                }
            });

            return rows;
        }

        /// <summary>
        /// Concatenates the selected columns into a string object, optionally
        /// including a TAB delimited heading of column names.
        /// </summary>
        /// <param name="indexes">The columns selected.</param>
        /// <param name="includeHeading">True to include a heading; otherwise,
        /// false.</param>
        /// <returns>The string containing the columns.</returns>
        private String GetColumnsText(List<Int32> indexes, Boolean includeHeading)
        {
            List<Int32> columns = indexes;

            StringBuilder text = new StringBuilder();

            if (includeHeading == true)
            {
                for (Int32 i = 0; i <= columns.Count - 1; i++)
                {
                    Int32 column = columns[i];

                    text.Append(Columns[column].Name);

                    if (i < columns.Count - 1)
                    {
                        text.Append('\t');
                    }
                }
            }

            GetDataset().LockModelForReading((eds) =>
            {
                // Every row is emitted, one line per row. Only the selected columns are included,
                // with tabs between them.
                for (Int32 row = 0; row <= GetRowCount() - 1; row++)
                {
                    // The separator goes before each row except when the text is still empty. With
                    // a heading, the first row therefore also starts on a new line.
                    if (text.Length > 0)
                    {
                        text.Append(StringResources.cyz(-1238812836));
                    }

                    for (Int32 i = 0; i <= columns.Count - 1; i++)
                    {
                        Int32 column = columns[i];

                        ColumnFormat format = columnMetadata[column].Format;

                        String cellText = ContractsUtil.GetCellText(
                            eds.GetCell(column, row),
                            format);

                        // Each cell's text is rewritten before it is appended, so the cell
                        // contents do not break the row and column layout.
                        cellText = cellText.Replace(StringResources.cyz(-1238813349), StringResources.cyz(-1238889714));

                        text.Append(cellText);

                        if (i < columns.Count - 1)
                        {
                            text.Append('\t');
                        }
                    }
                }
            });

            return text.ToString();
        }

        /// <summary>
        /// Concatenates the selected rows into a string object, optionally
        /// starting each row with its row number.
        /// </summary>
        /// <param name="rowNumbers">The 1-based numbers of the rows selected.</param>
        /// <param name="includeRowIndex">True to include the row number;
        /// otherwise, false.</param>
        /// <returns>The string containing the rows.</returns>
        private String GetRowsText(List<Int32> rowNumbers, Boolean includeRowIndex)
        {
            List<Int32> rows = rowNumbers;
            Boolean withIndex = includeRowIndex;

            StringBuilder text = new StringBuilder();

            GetDataset().LockModelForReading((eds) =>
            {
                for (Int32 i = 0; i <= rows.Count - 1; i++)
                {
                    if (text.Length > 0)
                    {
                        text.Append(StringResources.cyz(-1238812836));
                    }

                    String cellText;

                    Int32 rowNumber = rows[i];
                    if (withIndex == true)
                    {
                        text.Append(rowNumber.ToString());

                        // No tab follows the row number when there are no columns, so the line
                        // does not end with a separator.
                        if (Columns.Count > 0)
                        {
                            text.Append('\t');
                        }
                    }

                    Int32 row = rowNumber - 1;
                    for (Int32 column = 0; column <= Columns.Count - 1; column++)
                    {
                        ColumnFormat format = columnMetadata[column].Format;

                        cellText = ContractsUtil.GetCellText(
                            eds.GetCell(column, row),
                            format);

                        cellText = cellText.Replace(StringResources.cyz(-1238813349), StringResources.cyz(-1238889714));

                        text.Append(cellText);

                        if (column < Columns.Count - 1)
                        {
                            text.Append('\t');
                        }
                    }
                }
            });

            return text.ToString();
        }

        /// <summary>
        /// Returns the Action delegate the grid calls when a cell has been
        /// edited.
        /// </summary>
        /// <returns>The Action delegate.</returns>
        public Action GetCellEditedHandler()
        {
            return GetGrid().abix();
        }

        /// <summary>
        /// Sets the Action delegate the grid calls when a cell has been
        /// edited.
        /// </summary>
        /// <param name="value">The new delegate.</param>
        public void SetCellEditedHandler(Action value)
        {
            GetGrid().abiy(value);
        }

        /// <summary>
        /// Returns the Action delegate the grid calls when a row has been
        /// edited.
        /// </summary>
        /// <returns>The Action delegate.</returns>
        public Action GetRowEditedHandler()
        {
            return GetGrid().abiz();
        }

        /// <summary>
        /// Sets the Action delegate the grid calls when a row has been
        /// edited.
        /// </summary>
        /// <param name="value">The new delegate.</param>
        public void SetRowEditedHandler(Action value)
        {
            GetGrid().abja(value);
        }

        /// <summary>
        /// Gets a reference to an Action that is called when the control has
        /// finished loading data from its backing dataset.
        /// </summary>
        /// <returns>The delegate.</returns>
        public Action GetRefreshHandler()
        {
            return refreshHandler;
        }

        /// <summary>
        /// Sets the Action to call when the control has finished loading
        /// data from its backing dataset.
        /// </summary>
        /// <param name="action">The new value.</param>
        public void SetRefreshHandler(Action action)
        {
            refreshHandler = action;
        }

        /// <summary>
        /// Gets a reference to an Action that is called before an edit
        /// operation against the backing dataset begins.
        /// </summary>
        /// <returns>The delegate.</returns>
        public Action GetSaveHandler()
        {
            return saveHandler;
        }

        /// <summary>
        /// Sets the Action to call before an edit operation against the
        /// backing dataset begins.
        /// </summary>
        /// <param name="action">The new value.</param>
        public void SetSaveHandler(Action action)
        {
            saveHandler = action;
        }

        /// <summary>
        /// Gets a reference to an Action that is called when an edit
        /// operation against the backing dataset has finished.
        /// </summary>
        /// <returns>The delegate.</returns>
        public Action GetFinishHandler()
        {
            return finishHandler;
        }

        /// <summary>
        /// Sets the Action to call when an edit operation against the backing
        /// dataset has finished.
        /// </summary>
        /// <param name="action">The new value.</param>
        public void SetFinishHandler(Action action)
        {
            finishHandler = action;
        }

        /// <summary>
        /// Gets the Brush used to paint 'nothing' cells.
        /// </summary>
        /// <returns>The Brush object.</returns>
        public static Brush GetNullCellBrush()
        {
            return Theme.doj();
        }

        /// <summary>
        /// Gets a static reference to the Brush used to paint errant cells.
        /// </summary>
        /// <returns>The Brush object.</returns>
        public static Brush GetErrorCellBrush()
        {
            return errorCellBrush;
        }

        /// <summary>
        /// Gets the background color used while the grid has focus.
        /// </summary>
        /// <returns>The color.</returns>
        public static Color GetFocusedBackground()
        {
            return focusedBackground;
        }

        /// <summary>
        /// Gets the foreground color used while the grid has focus.
        /// </summary>
        /// <returns>The color.</returns>
        public static Color GetFocusedForeground()
        {
            return focusedForeground;
        }

        /// <summary>
        /// Gets the border color used while the grid has focus.
        /// </summary>
        /// <returns>The color.</returns>
        public static Color GetFocusedBorder()
        {
            return focusedBorder;
        }

        /// <summary>
        /// Gets the selection color used while the grid has focus.
        /// </summary>
        /// <returns>The color.</returns>
        public static Color GetFocusedSelection()
        {
            return focusedSelection;
        }

        /// <summary>
        /// Gets the background color used while the grid does not have focus.
        /// </summary>
        /// <returns>The color.</returns>
        public static Color GetUnfocusedBackground()
        {
            return unfocusedBackground;
        }

        /// <summary>
        /// Gets the foreground color used while the grid does not have focus.
        /// </summary>
        /// <returns>The color.</returns>
        public static Color GetUnfocusedForeground()
        {
            return unfocusedForeground;
        }

        /// <summary>
        /// Gets the border color used while the grid does not have focus.
        /// </summary>
        /// <returns>The color.</returns>
        public static Color GetUnfocusedBorder()
        {
            return unfocusedBorder;
        }

        /// <summary>
        /// Gets the selection color used while the grid does not have focus.
        /// </summary>
        /// <returns>The color.</returns>
        public static Color GetUnfocusedSelection()
        {
            return unfocusedSelection;
        }

        /// <summary>
        /// Assigns the focused colors to the grid.
        /// </summary>
        /// <param name="target">The grid.</param>
        public static void ApplyFocusedColors(DatasetGrid target)
        {
            target.abla(GetFocusedBackground());
            target.ablc(GetFocusedForeground());
            target.able(GetFocusedBorder());
            target.ablg(GetFocusedSelection());

            // Each color change ends with abhe() so the new colors are applied right away.
            target.abhe();
        }

        /// <summary>
        /// Assigns the unfocused colors to the grid.
        /// </summary>
        /// <param name="target">The grid.</param>
        public static void ApplyUnfocusedColors(DatasetGrid target)
        {
            target.abla(GetUnfocusedBackground());
            target.ablc(GetUnfocusedForeground());
            target.able(GetUnfocusedBorder());
            target.ablg(GetUnfocusedSelection());

            target.abhe();
        }

        /// <summary>
        /// Determines whether the specified column and row indices fall within
        /// a range of the given number of columns and rows.
        /// </summary>
        /// <param name="column">The column index.</param>
        /// <param name="row">The row index.</param>
        /// <param name="columnCount">The number of columns.</param>
        /// <param name="rowCount">The number of rows.</param>
        private static Boolean IsInRange(Int32 column, Int32 row, Int32 columnCount, Int32 rowCount)
        {
            // An empty range on either axis makes every index out of range. The bounds are
            // inclusive: valid indices run from 0 to count - 1.
            return columnCount > 0 && rowCount > 0 &&
                NumberUtil.IsBetween(column, 0, columnCount - 1) &&
                NumberUtil.IsBetween(row, 0, rowCount - 1);
        }

        /// <summary>
        /// Gets a static reference to the delegate that handles unknown
        /// exceptions.
        /// </summary>
        /// <returns>The delegate.</returns>
        public static Action<Exception, String, String> GetErrorHandler()
        {
            return errorHandler;
        }

        /// <summary>
        /// Assigns the static reference to the delegate that handles unknown exceptions that
        /// occur.
        /// </summary>
        /// <param name="handler">The delegate.</param>
        public static void SetErrorHandler(Action<Exception, String, String> handler)
        {
            // The handler is static, so one handler is shared by every instance of this view.
            errorHandler = handler;
        }
    }
}
