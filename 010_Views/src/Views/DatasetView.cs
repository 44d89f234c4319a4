/*
 * Shows an EditableDataset in a GridHostControl and sends every user edit through the dataset.
 * Each edit builds an args object from the grid's current selection and calls the matching dataset
 * method. It then calls RefreshGrid, which rebuilds the grid's columns and row count from the
 * dataset, keeps the column widths and scroll position, and raises the data-changed callback. Cell
 * text is not stored in the grid: when scrolling starts, the visible block is read once under the
 * dataset's read lock into visibleCells, and GetCellStyle draws from that cache. Asynchronous
 * edits cancel any earlier pending edit, share one cancellation source and are wrapped by the
 * edit-starting and edit-finished callbacks, while validation failures show a dialog and other
 * exceptions go to the static error logger when one is set.
 */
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
using Morph.CSContracts.EditableDataset;
using Morph.CSContracts.Util;
using Morph.FSContracts;
#nullable enable
namespace Views;

/// <summary>
/// Colors, the error brush and the error logger are static and shared by every instance. Each
/// instance holds its own grid, metadata cache, visible-cell cache and attached dataset.
/// </summary>
internal sealed class DatasetView : global::System.Windows.Controls.UserControl
{
	/// <summary>
	/// Returned by GetErrorBrush and placed as the fourth element of GetCellStyle's tuple for cells
	/// whose IsError is set.
	/// </summary>
	private static readonly global::System.Windows.Media.Brush errorBrush;

	/// <summary>
	/// The four focused colors are passed by ApplyFocusedTheme, in order, to the grid's hover,
	/// active, inactive and disabled color setters when the grid gains focus.
	/// </summary>
	private static readonly global::System.Windows.Media.Color focusedFillColor;

	private static readonly global::System.Windows.Media.Color focusedBorderColor;

	private static readonly global::System.Windows.Media.Color focusedHighlightColor;

	private static readonly global::System.Windows.Media.Color focusedTextColor;

	/// <summary>
	/// The four unfocused colors are passed the same way by ApplyUnfocusedTheme, on construction
	/// and whenever the grid loses focus.
	/// </summary>
	private static readonly global::System.Windows.Media.Color unfocusedFillColor;

	private static readonly global::System.Windows.Media.Color unfocusedBorderColor;

	private static readonly global::System.Windows.Media.Color unfocusedHighlightColor;

	private static readonly global::System.Windows.Media.Color unfocusedTextColor;

	/// <summary>
	/// Receives the exception, a resolved resource message and an empty string. While it is null,
	/// unexpected exceptions caught by the edit handlers are dropped without any report.
	/// </summary>
	private static global::System.Action<global::System.Exception, string, string>? errorLogger;

	private GridHostControl gridView;

	/// <summary>
	/// Holds one entry per dataset column, indexed like the grid columns. RefreshGrid and
	/// RefreshColumnMetadata reload it, and it becomes an empty array when no dataset is attached.
	/// GetCellStyle and the text builders read Format from it by column index, so it has to match
	/// the current column set.
	/// </summary>
	private global::Morph.FSContracts.MetaColumn[] columnMetadata;

	/// <summary>
	/// Indexed [column minus first visible column, row minus first visible row], with one extra
	/// row. It is filled only between OnScrollStarted and OnScrollEnded; while it is null,
	/// GetCellStyle returns empty text.
	/// </summary>
	private global::Morph.FSContracts.Cell[,]? visibleCells;

	/// <summary>
	/// Token source of the most recent asynchronous edit. Each such edit calls CancelPendingEdit
	/// before replacing it, so starting a new edit cancels the previous one.
	/// </summary>
	private global::System.Threading.CancellationTokenSource? cancellationSource;

	/// <summary>
	/// Passed to the settings dialog as its starting values. It is replaced only after an insert
	/// from PasteWithOptionsAsync completes without an exception.
	/// </summary>
	private InsertionPoint insertSettings = new InsertionPoint();

	/// <summary>
	/// Null until AttachDataset is called, and null again after ResetView.
	/// </summary>
	private global::Morph.CSContracts.EditableDataset.EditableDataset? dataset;

	/// <summary>
	/// Invoked at the end of every RefreshGrid.
	/// </summary>
	private global::System.Action? onDataChanged;

	/// <summary>
	/// Invoked before undo, redo and the asynchronous insert, remove and paste operations start.
	/// </summary>
	private global::System.Action? onEditStarting;

	/// <summary>
	/// Invoked from a finally block, so it runs after every start callback, even when the edit
	/// fails or is cancelled.
	/// </summary>
	private global::System.Action? onEditFinished;

	/// <summary>
	/// Configures the grid and wires its callbacks. Cell styles and typed text go through the
	/// dataset, dragged columns and rows become dataset moves, and scroll start and end build and
	/// drop the visible-cell cache. The grid starts with the unfocused theme and becomes this
	/// control's content.
	/// </summary>
	public DatasetView()
	{
		GridHostControl AutoFitColumns = new GridHostControl
		{
			AutoGenerateColumns = false
		};
		AutoFitColumns.SetIsReadOnly(true);
		AutoFitColumns.AllowDrop = true;
		AutoFitColumns.IsEditable = true;
		AutoFitColumns.AllowFiltering = true;
		AutoFitColumns.AllowResizing = true;
		AutoFitColumns.AllowSorting = true;
		AutoFitColumns.SetShowRowHeaders(true);
		AutoFitColumns.SetShowColumnHeaders(true);
		AutoFitColumns.SetShowGridLines(true);
		AutoFitColumns.SetCellStyleProvider(GetCellStyle);
		AutoFitColumns.SetCellTextValidator(TrySetCellValue);
		AutoFitColumns.SetColumnsSortHandler(MoveDraggedColumns);
		// Runs when selected rows are dropped at pos. The move starts at the lowest selected row,
		// covers as many rows as are selected, and its offset is the distance to pos. For example,
		// rows 3, 4 and 5 dropped at 8 give Position 3, Count 3 and Offset 5.
		AutoFitColumns.SetRowBindHandler(delegate(TableSelection _, int pos)
		{
			try
			{
				int[] array = _.GetSelectedRows().ToArray();
				// Min throws on an empty selection; that exception reaches the general catch below
				// and is logged.
				int num = array.Min();
				MoveRowRangeArgs moveRows = new MoveRowRangeArgs
				{
					Offset = pos - num,
					Count = array.Length,
					Position = num
				};
				GetDataset().MoveRows(moveRows);
				RefreshGrid();
			}
			catch (EditValidationException ex)
			{
				MessageDialogs.ShowError(ex.Message, this);
			}
			catch (Exception ex2)
			{
				GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548471000), string.Empty);
			}
		});
		AutoFitColumns.SetScrollStartedHandler(OnScrollStarted);
		AutoFitColumns.SetScrollEndedHandler(OnScrollEnded);
		// The grid is stored first because the focus subscriptions and the theme call below read
		// it through GetGridView.
		SetGridView(AutoFitColumns);
		GetGridView().GotFocus += OnGridGotFocus;
		GetGridView().LostFocus += OnGridLostFocus;
		ApplyUnfocusedTheme(GetGridView());
		base.Content = GetGridView();
	}

	public GridHostControl GetGridView()
	{
		return gridView;
	}

	private void SetGridView(GridHostControl View)
	{
		gridView = View;
	}

	public void RefreshColumnMetadata()
	{
		columnMetadata = GetDataset().GetColumnMetadata();
		GetGridView().Refresh();
	}

	public void ResetView()
	{
		SetDataset(null);
		GetGridView().ApplyOptions(true, true);
	}

	/// <summary>
	/// Ctrl+C runs DeleteSelection when CanDeleteSelection allows it, and Delete clears the
	/// selected contents. Setting Handled stops handlers further along the route from acting on the
	/// key again.
	/// </summary>
	protected override void OnPreviewKeyDown(KeyEventArgs e)
	{
		if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control && CanDeleteSelection())
		{
			DeleteSelection();
			e.Handled = true;
		}
		else if (e.Key == Key.Delete)
		{
			ClearSelectedContents();
			e.Handled = true;
		}
		base.OnPreviewKeyDown(e);
	}

	private void OnGridGotFocus(object? sender, RoutedEventArgs e)
	{
		ApplyFocusedTheme(GetGridView());
	}

	private void OnGridLostFocus(object? sender, RoutedEventArgs e)
	{
		ApplyUnfocusedTheme(GetGridView());
	}

	/// <summary>
	/// Copies the visible area's cells under the dataset's read lock, so GetCellStyle can draw
	/// while scrolling without locking once per cell. Nothing is cached while no dataset is
	/// attached or while an edit is being processed; GetCellStyle then returns empty styles.
	/// </summary>
	private void OnScrollStarted()
	{
		visibleCells = null;
		if (GetDataset() != null && !GetDataset().IsProcessingEdit)
		{
			GetDataset().LockModelForReading(delegate(global::Morph.CSContracts.EditableDataset.IEditableDatasetModelView x)
			{
				// The row dimension is the visible row count plus one, and the inner loop runs up
				// to the visible row count inclusive to fill that extra row. For example, 10
				// visible rows starting at row 40 cache rows 40 through 50.
				visibleCells = new global::Morph.FSContracts.Cell[GetGridView().GetVisibleColumnCount(), GetGridView().GetVisibleRowCount() + 1];
				for (int i = 0; i <= GetGridView().GetVisibleColumnCount() - 1; i++)
				{
					for (int j = 0; j <= GetGridView().GetVisibleRowCount(); j++)
					{
						// Slot [i, j] holds dataset column first-visible-column + i and row
						// first-visible-row + j.
						visibleCells[i, j] = x.GetCell(i + GetGridView().GetFirstVisibleColumn(), j + GetGridView().GetFirstVisibleRow());
					}
				}
			});
		}
	}

	private void OnScrollEnded()
	{
		visibleCells = null;
	}

	/// <summary>
	/// Returns the text, the alignment, a brush for Nothing cells and a brush for error cells for
	/// one absolute cell position. Absolute indices become cache indices by subtracting the first
	/// visible column and row; for example, cell (5, 42) with first visible (3, 40) reads
	/// visibleCells[2, 2]. A null cache, a position outside it, or a null cell gives empty text,
	/// left alignment and no brushes.
	/// </summary>
	private Tuple<string, TextAlignment, Brush, Brush> GetCellStyle(int columnIndex, int rowIndex)
	{
		Tuple<string, TextAlignment, global::System.Windows.Media.Brush, global::System.Windows.Media.Brush> result = new Tuple<string, TextAlignment, global::System.Windows.Media.Brush, global::System.Windows.Media.Brush>(string.Empty, TextAlignment.Left, null, null);
		if (visibleCells != null)
		{
			int localColumnIndex = columnIndex - GetGridView().GetFirstVisibleColumn();
			int localRowIndex = rowIndex - GetGridView().GetFirstVisibleRow();
			if (IsInRange(localColumnIndex, localRowIndex, visibleCells.GetLength(0), visibleCells.GetLength(1)))
			{
				// Metadata is indexed by the absolute column, not by the cache offset.
				global::Morph.FSContracts.ColumnFormat columnFormat = columnMetadata[columnIndex].Format;
				global::Morph.FSContracts.Cell cell = visibleCells[localColumnIndex, localRowIndex];
				if (cell != null)
				{
					string text = ContractsUtil.GetCellText(cell, columnFormat, null);
					TextAlignment cellAlignment = Morph.Wpf.Common.Utils.CellFormatting.GetCellAlignment(cell);
					result = new Tuple<string, global::System.Windows.TextAlignment, global::System.Windows.Media.Brush, global::System.Windows.Media.Brush>(text, cellAlignment, cell.IsNothing ? GetNothingBrush() : null, cell.IsError ? GetErrorBrush() : null);
				}
			}
		}
		return result;
	}

	public DataGridColumnCollection Columns => GetGridView().Columns;

	public int GetRowCount()
	{
		return GetGridView().GetRowCount();
	}

	public string GetEditText()
	{
		return GetGridView().GetPlaceholderText();
	}

	public void SetEditText(string message)
	{
		GetGridView().SetPlaceholderText(message);
	}

	/// <summary>
	/// True while the grid reports that it is not idle.
	/// </summary>
	public bool IsRowSelectionDisabled()
	{
		return !GetGridView().IsIdle();
	}

	public void SelectRow(int rowIndex)
	{
		GetGridView().SetCurrentRow(rowIndex, null);
	}

	/// <summary>
	/// The selected row index is read from the grid's GetHeaderRowCount, and SetSelectedRow writes
	/// it back through SetHeaderRowCount. Callers treat -1 as no selected row.
	/// </summary>
	public int GetSelectedRow()
	{
		return GetGridView().GetHeaderRowCount();
	}

	public void SetSelectedRow(int value)
	{
		GetGridView().SetHeaderRowCount(value);
	}

	/// <summary>
	/// The selected column index is read from the grid's GetFooterRowCount; -1 means no column is
	/// selected.
	/// </summary>
	public int GetSelectedColumn()
	{
		return GetGridView().GetFooterRowCount();
	}

	public void SetSelectedColumn(int value)
	{
		GetGridView().SetFooterRowCount(value);
	}

	/// <summary>
	/// Reads the grid's status text. RenameColumn uses the same value as the column's old name.
	/// </summary>
	public string GetSelectedColumnName()
	{
		return GetGridView().GetStatusText();
	}

	public global::Morph.FSContracts.Cell? GetSelectedCell()
	{
		// Returns null with no dataset, with a negative column or row, or when the position falls
		// outside the grid's column and row counts.
		if (GetDataset() == null || GetSelectedColumn() <= -1 || GetSelectedRow() <= -1 || !IsInRange(GetSelectedColumn(), GetSelectedRow(), Columns.Count, GetRowCount()))
		{
			return null;
		}
		return GetDataset().GetCell(GetSelectedColumn(), GetSelectedRow());
	}

	public global::Morph.FSContracts.MetaColumn? GetSelectedMetaColumn()
	{
		// Returns null when the selected column is outside 0 through Columns.Count - 1, or when no
		// metadata is loaded.
		if (!NumberUtil.IsBetween(GetSelectedColumn(), 0, Columns.Count - 1, true, true) || CollectionUtil.IsListNullOrEmpty(columnMetadata))
		{
			return null;
		}
		return columnMetadata[GetSelectedColumn()];
	}

	public bool HasColumnSelection()
	{
		// In this class, column selection is reported by the grid's CanSelectRows and the selected
		// column indices come from GetSelectedRows. Row selection uses CanReorderColumns and
		// GetSelectedColumns.
		return GetGridView().CanSelectRows();
	}

	public SortedSet<int> GetSelectedColumnIndices()
	{
		// RemoveSelectedColumns and ClearColumns read this set; it is sorted in ascending order.
		return GetGridView().GetSelectedRows();
	}

	public List<string> GetSelectedColumnNames()
	{
		// Names come back in ascending column order. An empty list means there is no column
		// selection.
		if (GetGridView().CanSelectRows())
		{
			List<string> list = new List<string>();
			foreach (int index in GetGridView().GetSelectedRows())
			{
				global::Morph.Controls.DataGrid.DataGridColumn item = GetGridView().Columns[index];
				list.Add(item.Name);
			}
			return list;
		}
		return new List<string>();
	}

	public List<MetaColumn>? GetSelectedMetaColumns()
	{
		// Returns null rather than an empty list when there is no column selection or no metadata.
		if (GetGridView().CanSelectRows() && !CollectionUtil.IsListNullOrEmpty(columnMetadata))
		{
			List<MetaColumn> list = new List<MetaColumn>();
			foreach (int index in GetGridView().GetSelectedRows())
			{
				MetaColumn item = columnMetadata[index];
				list.Add(item);
			}
			return list;
		}
		return null;
	}

	public bool HasRowSelection()
	{
		return GetGridView().CanReorderColumns();
	}

	public SortedSet<int> GetSelectedRowIndices()
	{
		return GetGridView().GetSelectedColumns();
	}

	public global::System.Windows.Controls.ContextMenu? CellContextMenu
	{
		get
		{
			// These three menu properties pass straight through to the grid's cell, column-header
			// and row menus.
			return GetGridView().CellContextMenu;
		}
		set
		{
			GetGridView().CellContextMenu = value;
		}
	}

	public global::System.Windows.Controls.ContextMenu? ColumnHeaderContextMenu
	{
		get
		{
			return GetGridView().ColumnHeaderContextMenu;
		}
		set
		{
			GetGridView().ColumnHeaderContextMenu = value;
		}
	}

	public global::System.Windows.Controls.ContextMenu? RowHeaderContextMenu
	{
		get
		{
			return GetGridView().RowContextMenu;
		}
		set
		{
			GetGridView().RowContextMenu = value;
		}
	}

	/// <summary>
	/// Cancels any pending operations
	/// </summary>
	public void CancelPendingEdit()
	{
		// Does nothing before the first asynchronous edit. Cancelling a source that is already
		// cancelled has no further effect, so repeated calls are harmless.
		cancellationSource?.Cancel();
	}

	public bool CanUndoEdit()
	{
		// False when no dataset is attached.
		return GetDataset()?.CanUndo ?? false;
	}

	public bool CanRedoEdit()
	{
		return GetDataset()?.CanRedo ?? false;
	}

	public async global::System.Threading.Tasks.Task UndoAsync()
	{
		// Undo runs with CancellationToken.None and leaves cancellationSource untouched, so
		// CancelPendingEdit cannot stop it. The grid is rebuilt only when the dataset reports that
		// an undo took place.
		try
		{
			GetOnEditStarting()?.Invoke();
			if (await GetDataset().Undo(CancellationToken.None))
			{
				RefreshGrid();
			}
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548577985), string.Empty);
		}
		finally
		{
			GetOnEditFinished()?.Invoke();
		}
	}

	public async global::System.Threading.Tasks.Task RedoAsync()
	{
		// Mirrors UndoAsync: the edit cannot be cancelled, and the grid is rebuilt only when the
		// dataset reports that a redo took place.
		try
		{
			GetOnEditStarting()?.Invoke();
			if (await GetDataset().Redo(CancellationToken.None))
			{
				RefreshGrid();
			}
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548578038), string.Empty);
		}
		finally
		{
			GetOnEditFinished()?.Invoke();
		}
	}

	/// <summary>
	/// Modifies a cell, is used for editing
	/// </summary>
	public bool TrySetCellValue(global::Morph.FSContracts.Cell cell)
	{
		// Writes at the current selected column and row; ClearCell uses this with Cell.Nothing. On
		// failure it returns false after showing the validation message or logging the exception.
		try
		{
			ModifyCellArgs changeArgs = new ModifyCellArgs
			{
				Col = GetSelectedColumn(),
				Row = GetSelectedRow(),
				Value = cell
			};
			GetDataset().ModifyCell(changeArgs);
			// After a single-cell change only the metadata is reloaded and the grid redrawn. The
			// columns and row count stay as they are.
			RefreshColumnMetadata();
			return true;
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
			return false;
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548471046), string.Empty);
			return false;
		}
	}

	/// <summary>
	/// Modifies a cell, is used for editing. Called from the datagrid.
	/// </summary>
	private bool TrySetCellValue(int column, int row, string text)
	{
		// Validator the grid calls with the typed text. The new cell keeps the error kind of the
		// cell it replaces, and the bool result goes back to the grid.
		try
		{
			// An existing error cell is replaced by Cell.NewError(text); any other cell by
			// Cell.New(text).
			global::Morph.FSContracts.Cell cell = GetDataset().GetCell(column, row).IsError ? global::Morph.FSContracts.Cell.NewError(text) : global::Morph.FSContracts.Cell.New(text);
			ModifyCellArgs changeArgs = new ModifyCellArgs
			{
				Col = column,
				Row = row,
				Value = cell
			};
			GetDataset().ModifyCell(changeArgs);
			RefreshColumnMetadata();
			return true;
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
			return false;
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548471046), string.Empty);
			return false;
		}
	}

	/// <summary>
	/// Determines if it's ok to reorder the columns
	/// </summary>
	public bool CanMoveColumns()
	{
		// True when the grid is not sorted, or when a filter is active.
		return !GetGridView().IsSorted() || GetGridView().IsFilterActive();
	}

	/// <summary>
	/// Turns a column drag into a dataset move. Position is the lowest current index among the
	/// dragged columns. When moving left, the offset gets one added; for example, columns 5 and 6
	/// dragged to 2 give Offset -2, while column 2 dragged to 5 gives Offset 3.
	/// </summary>
	private void MoveDraggedColumns(List<global::Morph.Controls.DataGrid.DataGridColumn> column, int destIndex)
	{
		try
		{
			int sourceIndex = column.Select(GetGridView().Columns.IndexOf).ToArray().Min();
			MoveColumnRangeArgs moveArgs = new MoveColumnRangeArgs
			{
				Count = column.Count,
				Offset = ((sourceIndex > destIndex) ? (destIndex - sourceIndex + 1) : (destIndex - sourceIndex)),
				Position = sourceIndex
			};
			GetDataset().MoveColumns(moveArgs);
			RefreshGrid();
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548471092), string.Empty);
		}
	}

	public bool CanMoveColumnLeft()
	{
		// Moving requires the grid's CanResizeColumns to be true. It is also refused when the
		// lowest selected column is already column 0.
		if (!GetGridView().CanResizeColumns())
		{
			return false;
		}
		if (GetSelectedColumnIndices().First() == 0)
		{
			return false;
		}
		return true;
	}

	public bool CanMoveColumnRight()
	{
		// Refused when the highest selected column is already the last column.
		if (!GetGridView().CanResizeColumns())
		{
			return false;
		}
		if (GetSelectedColumnIndices().Last() == Columns.Count - 1)
		{
			return false;
		}
		return true;
	}

	public void MoveColumnLeft()
	{
		if (!CanMoveColumnLeft())
		{
			return;
		}
		try
		{
			// The block starts at the lowest selected column and moves one place left. For
			// example, columns 2 and 3 selected give Position 2, Count 2 and Offset -1.
			MoveColumnRangeArgs moveArgs = new MoveColumnRangeArgs
			{
				Position = GetSelectedColumnIndices().First(),
				Count = GetGridView().GetSelectedRows().Count,
				Offset = -1
			};
			GetDataset().MoveColumns(moveArgs);
			RefreshGrid();
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548471039), string.Empty);
		}
	}

	public void MoveColumnRight()
	{
		if (!CanMoveColumnRight())
		{
			return;
		}
		try
		{
			// Position here is the highest selected column, with Count equal to the selection size
			// and Offset +1. For example, columns 2 and 3 selected give Position 3, Count 2 and
			// Offset 1.
			MoveColumnRangeArgs moveArgs = new MoveColumnRangeArgs
			{
				Position = GetSelectedColumnIndices().Last(),
				Count = GetGridView().GetSelectedRows().Count,
				Offset = 1
			};
			GetDataset().MoveColumns(moveArgs);
			RefreshGrid();
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548471015), string.Empty);
		}
	}

	public bool CanMoveRowUp()
	{
		// Row moves require the grid's CanReorderRows. Moving up is refused when the lowest
		// selected row is row 0.
		if (!GetGridView().CanReorderRows())
		{
			return false;
		}
		if (GetSelectedRowIndices().First() == 0)
		{
			return false;
		}
		return true;
	}

	public bool CanMoveRowDown()
	{
		if (!GetGridView().CanReorderRows())
		{
			return false;
		}
		// Refused when the highest selected row is already the last row.
		if (GetSelectedRowIndices().Last() == GetRowCount() - 1)
		{
			return false;
		}
		return true;
	}

	public void MoveRowUp()
	{
		if (!CanMoveRowUp())
		{
			return;
		}
		try
		{
			// For example, rows 4 and 5 selected give Position 4, Count 2 and Offset -1.
			MoveRowRangeArgs moveArgs = new MoveRowRangeArgs
			{
				Position = GetSelectedRowIndices().First(),
				Count = GetSelectedRowIndices().Count,
				Offset = -1
			};
			GetDataset().MoveRows(moveArgs);
			RefreshGrid();
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548470926), string.Empty);
		}
	}

	public void MoveRowDown()
	{
		if (!CanMoveRowDown())
		{
			return;
		}
		try
		{
			// Like MoveColumnRight, this uses the highest selected index as Position with Offset
			// +1.
			MoveRowRangeArgs moveArgs = new MoveRowRangeArgs
			{
				Position = GetSelectedRowIndices().Last(),
				Count = GetSelectedRowIndices().Count,
				Offset = 1
			};
			GetDataset().MoveRows(moveArgs);
			RefreshGrid();
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548470971), string.Empty);
		}
	}

	public bool HasSelectedColumns()
	{
		return GetGridView().CanSelectRows();
	}

	public void RemoveSelectedColumns()
	{
		// The indices are copied into a HashSet for the args object.
		try
		{
			IEnumerable<int> enumerable = GetSelectedColumnIndices();
			HashSet<int> hashSet = new HashSet<int>();
			foreach (int item in enumerable)
			{
				hashSet.Add(item);
			}
			RemoveSelectedColumnsArgs cmdArgs = new RemoveSelectedColumnsArgs
			{
				ColumnIndices = hashSet
			};
			GetDataset().RemoveSelectedColumns(cmdArgs);
			// The selection set is emptied after removal because the old indices no longer refer
			// to the same columns.
			GetGridView().GetSelectedRows().Clear();
			RefreshGrid();
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548470950), string.Empty);
		}
	}

	public bool HasSelectedRows()
	{
		return GetGridView().CanReorderColumns();
	}

	/// <summary>
	/// Runs as async void, so callers cannot await it. Failures are handled inside: cancellation is
	/// ignored, validation errors are shown and anything else is logged.
	/// </summary>
	public async void RemoveSelectedRows()
	{
		if (!HasSelectedRows())
		{
			return;
		}
		try
		{
			// An earlier pending edit is cancelled before its source is replaced by the one
			// created below.
			CancelPendingEdit();
			GetOnEditStarting()?.Invoke();
			cancellationSource = new CancellationTokenSource();
			HashSet<int> rowIndices = new HashSet<int>();
			foreach (int item in GetSelectedRowIndices())
			{
				rowIndices.Add(item);
			}
			RemoveSelectedRowsArgs cmdArgs = new RemoveSelectedRowsArgs
			{
				RowIndices = rowIndices
			};
			await GetDataset().RemoveSelectedRows(cmdArgs, cancellationSource.Token);
			// Clears the selected row set returned by GetSelectedRowIndices, since the removed
			// indices are stale.
			GetSelectedRowIndices().Clear();
			RefreshGrid();
		}
		catch (OperationCanceledException)
		{
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548471420), string.Empty);
		}
		finally
		{
			GetOnEditFinished()?.Invoke();
		}
	}

	public bool CanInsertColumn()
	{
		// True with a dataset while the grid is not busy, or whenever a column is selected.
		return (GetDataset() != null && !GetGridView().IsBusy()) || GetSelectedColumn() > -1;
	}

	public bool CanInsertColumnLeft()
	{
		// Requires a dataset, a busy grid and a selected column.
		return GetDataset() != null && GetGridView().IsBusy() && GetSelectedColumn() >= 0;
	}

	public bool CanInsertColumnRight()
	{
		// Requires a dataset, a busy grid and a selected column that is not the last one.
		return GetDataset() != null && GetGridView().IsBusy() && GetSelectedColumn() < Columns.Count - 1;
	}

	/// <summary>
	/// Inserts columns as the neighbors to the right of the current column. The row
	/// index doesn't change as a result of this operation.
	/// </summary>
	public void InsertColumns(int cols)
	{
		if (!CanInsertColumn())
		{
			return;
		}
		try
		{
			// Columns go at position 0 unless the grid reports busy. In that case they go after
			// the highest selected column when several are selected, or after the selected column
			// otherwise; for example, columns 2 and 4 selected give position 5.
			int position = 0;
			if (GetGridView().IsBusy())
			{
				if (GetSelectedColumnIndices().Count > 1)
				{
					position = GetSelectedColumnIndices().Max() + 1;
				}
				else
				{
					position = GetSelectedColumn() + 1;
				}
			}
			InsertColumnsArgs insertCols = new InsertColumnsArgs
			{
				Count = cols,
				Position = position
			};
			// The row is read before the rebuild. The first inserted column is then selected at
			// that same row.
			int rowIndex = GetSelectedRow();
			GetDataset().InsertColumns(insertCols);
			RefreshGrid();
			GetGridView().SelectRange(insertCols.Position, rowIndex);
			RefreshColumnMetadata();
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548473918), string.Empty);
		}
	}

	/// <summary>
	/// Inserts a single column as the neighbor of the column to the left of the current column. The row
	/// index doesn't change as a result of this operation.
	/// </summary>
	public void InsertColumnLeft()
	{
		if (!CanInsertColumnLeft())
		{
			return;
		}
		try
		{
			// Inserting at the selected column's own index puts the new column in its place and
			// shifts the selected column one to the right.
			InsertColumnsArgs insertCols = new InsertColumnsArgs
			{
				Count = 1,
				Position = GetSelectedColumn()
			};
			int rowIndex = GetSelectedRow();
			GetDataset().InsertColumns(insertCols);
			RefreshGrid();
			GetGridView().SelectRange(insertCols.Position, rowIndex);
			RefreshColumnMetadata();
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548470865), string.Empty);
		}
	}

	/// <summary>
	/// Inserts a single column as the neighbor of the column to the right of the current column. The row
	/// index doesn't change as a result of this operation.
	/// </summary>
	public void InsertColumnRight()
	{
		if (!CanInsertColumnRight())
		{
			return;
		}
		// A single column to the right is the same as InsertColumns with a count of one.
		InsertColumns(1);
	}

	public bool CanInsertRow()
	{
		// True for an empty dataset that has columns, or whenever a row is selected.
		return (GetRowCount() == 0 && !CollectionUtil.IsListNullOrEmpty(Columns)) || GetSelectedRow() > -1;
	}

	public bool CanInsertRowAbove()
	{
		return GetRowCount() > 0 && GetSelectedRow() >= 0;
	}

	public bool CanInsertRowBelow()
	{
		// True whenever the dataset has rows and the selected row is not past the last one; -1
		// also passes.
		return GetRowCount() > 0 && GetSelectedRow() <= GetRowCount() - 1;
	}

	/// <summary>
	/// Inserts a single row right below the current row.
	/// </summary>
	public async global::System.Threading.Tasks.Task InsertRowBelowAsync()
	{
		if (!CanInsertRow())
		{
			return;
		}
		try
		{
			// Cancels the earlier edit, announces the start, then creates a fresh token source for
			// this insert.
			CancelPendingEdit();
			GetOnEditStarting()?.Invoke();
			cancellationSource = new CancellationTokenSource();
			// On an empty dataset the row goes at 0; otherwise it goes just below the selection.
			// For example, with row 4 selected the new row is inserted at 5 and then selected in
			// the current column.
			InsertRowsArgs insertRows = new InsertRowsArgs
			{
				Count = 1,
				Position = ((GetRowCount() == 0) ? 0 : (GetSelectedRow() + 1))
			};
			await GetDataset().InsertRows(insertRows, cancellationSource.Token);
			int columnIndex = GetSelectedColumn();
			RefreshGrid();
			GetGridView().SelectRange(columnIndex, insertRows.Position);
		}
		catch (OperationCanceledException)
		{
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548471544), string.Empty);
		}
		finally
		{
			GetOnEditFinished()?.Invoke();
		}
	}

	/// <summary>
	/// Inserts a single row right above the current row.
	/// </summary>
	public async void InsertRowAboveAsync()
	{
		if (!CanInsertRowAbove())
		{
			return;
		}
		try
		{
			CancelPendingEdit();
			GetOnEditStarting()?.Invoke();
			cancellationSource = new CancellationTokenSource();
			// The new row takes the selected row's index, which pushes the selected row down one.
			// The selection then moves to the new row.
			InsertRowsArgs insertRows = new InsertRowsArgs
			{
				Count = 1,
				Position = GetSelectedRow()
			};
			await GetDataset().InsertRows(insertRows, cancellationSource.Token);
			int columnIndex = GetSelectedColumn();
			RefreshGrid();
			GetGridView().SelectRange(columnIndex, insertRows.Position);
			RefreshColumnMetadata();
		}
		catch (OperationCanceledException)
		{
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548471527), string.Empty);
		}
		finally
		{
			GetOnEditFinished()?.Invoke();
		}
	}

	public async void InsertRowBelow()
	{
		// Adds the CanInsertRowBelow check on top of the CanInsertRow check made inside
		// InsertRowBelowAsync.
		if (CanInsertRowBelow())
		{
			await InsertRowBelowAsync();
		}
	}

	public bool CanInsertCells()
	{
		// True with a dataset while the grid is idle, or whenever both a row and a column are
		// selected.
		return (GetDataset() != null && GetGridView().IsIdle()) || (GetSelectedRow() > -1 && GetSelectedColumn() > -1);
	}

	public async void PasteWithOptionsAsync()
	{
		if (!CanInsertCells())
		{
			return;
		}
		// A null result means the dialog was dismissed. In that case nothing changes and no edit
		// callbacks run.
		InsertionPoint? settings = ConfigDialog.ShowSettings(insertSettings, global::System.Windows.Window.GetWindow(this));
		if (settings == null)
		{
			return;
		}
		try
		{
			CancelPendingEdit();
			GetOnEditStarting()?.Invoke();
			if (settings.GetTarget() == InsertionPoint.InsertionTarget.Rows)
			{
				// The insert goes at 0 while the grid is idle. Otherwise a settings Position of 0
				// inserts at the selected row and any other value inserts just after it; for
				// example, with row 3 selected the rows go at 3 or at 4.
				int num = 0;
				if (!GetGridView().IsIdle())
				{
					num = ((settings.Position == 0) ? GetSelectedRow() : (GetSelectedRow() + 1));
				}
				// Only the row insert is asynchronous and cancellable. The column branch below
				// calls the dataset synchronously, without a token.
				cancellationSource = new CancellationTokenSource();
				await GetDataset().InsertRows(new InsertRowsArgs
				{
					Count = settings.GetIndex(),
					Position = num
				}, cancellationSource.Token);
			}
			else if (settings.GetTarget() == InsertionPoint.InsertionTarget.Columns)
			{
				int position = 0;
				if (!GetGridView().IsIdle())
				{
					position = ((settings.Position == 0) ? GetSelectedColumn() : (GetSelectedColumn() + 1));
				}
				GetDataset().InsertColumns(new InsertColumnsArgs
				{
					Count = settings.GetIndex(),
					Position = position
				});
			}
			RefreshGrid();
			insertSettings = settings;
		}
		catch (OperationCanceledException)
		{
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548471514), string.Empty);
		}
		finally
		{
			GetOnEditFinished()?.Invoke();
		}
	}

	public bool CanPasteText()
	{
		// Requires an attached dataset and text on the clipboard.
		return GetDataset() != null && Clipboard.ContainsText();
	}

	/// <summary>
	/// Paste any single cell or multiple cells that have been copied from this or any other
	/// datagrid.
	/// </summary>
	public async void PasteCellRangeAsync(global::Morph.FSContracts.Cell[][] data)
	{
		// Runs without its own Can check; callers are expected to check before calling.
		try
		{
			CancelPendingEdit();
			GetOnEditStarting()?.Invoke();
			cancellationSource = new CancellationTokenSource();
			// With no selection, the anchor is the last column and the last row; for example, 5
			// columns and 10 rows give Col 4 and Row 9. The data is passed as an array of columns.
			InsertCellsArgs insertCellData = new InsertCellsArgs
			{
				Col = ((GetSelectedColumn() == -1) ? (Columns.Count - 1) : GetSelectedColumn()),
				Row = ((GetSelectedRow() == -1) ? (GetRowCount() - 1) : GetSelectedRow()),
				Columns = data
			};
			await GetDataset().InsertCellRange(insertCellData, cancellationSource.Token);
			RefreshGrid();
			// After the paste, the anchor cell is selected.
			GetGridView().SelectRange(insertCellData.Col, insertCellData.Row);
		}
		catch (OperationCanceledException)
		{
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548667011), string.Empty);
		}
		finally
		{
			GetOnEditFinished()?.Invoke();
		}
	}

	public bool CanPasteCells()
	{
		if (!CanInsertColumn())
		{
			return false;
		}
		// Uses the same clipboard format key that CopyColumns writes.
		if (!Clipboard.ContainsData(ResourceStrings.ResolveString(548471440)))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Paste any single column or multiple columns that have been copied from this or any other
	/// datagrid.
	/// </summary>
	public async void PasteColumnsAsync()
	{
		if (!CanPasteCells())
		{
			return;
		}
		try
		{
			CancelPendingEdit();
			GetOnEditStarting()?.Invoke();
			cancellationSource = new CancellationTokenSource();
			// If the clipboard holds anything other than this list type, nothing is inserted, but
			// the start and finish callbacks still run.
			List<global::Morph.DatasetEditor.DatasetColumnData>? list = Clipboard.GetData(ResourceStrings.ResolveString(548471440)) as List<global::Morph.DatasetEditor.DatasetColumnData>;
			if (list != null)
			{
				(string ColumnName, global::Morph.FSContracts.Cell[] Cells)[] array = new (string, global::Morph.FSContracts.Cell[])[list.Count];
				for (int i = 0; i <= list.Count - 1; i++)
				{
					// Each column's cells are copied into a new array and paired with the column
					// name.
					global::Morph.FSContracts.Cell[] array2 = new global::Morph.FSContracts.Cell[list[i].GetCells().Length];
					for (int j = 0; j <= list[i].GetCells().Length - 1; j++)
					{
						array2[j] = list[i].GetCells()[j];
					}
					array[i].Item1 = list[i].ColumnName;
					array[i].Item2 = array2;
				}
				// The columns go just after the selected column while the grid reports busy, and
				// at 0 otherwise.
				InsertColumnsWithCellsArgs insertMetaData = new InsertColumnsWithCellsArgs
				{
					Columns = array,
					Position = (GetGridView().IsBusy() ? (GetSelectedColumn() + 1) : 0)
				};
				await GetDataset().InsertColumnsWithCells(insertMetaData, cancellationSource.Token);
				RefreshGrid();
				GetGridView().SelectRange(insertMetaData.Position, -1);
				RefreshColumnMetadata();
			}
		}
		catch (OperationCanceledException)
		{
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548471472), string.Empty);
		}
		finally
		{
			GetOnEditFinished()?.Invoke();
		}
	}

	public bool CanPasteRows()
	{
		if (!CanInsertRow())
		{
			return false;
		}
		// Uses the same clipboard format key that CopyRows writes.
		if (!Clipboard.ContainsData(ResourceStrings.ResolveString(548471386)))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Paste any single row or multiple rows that have been copied from this or any other
	/// datagrid, below the current row.
	/// </summary>
	public async void PasteRowsAsync()
	{
		try
		{
			CancelPendingEdit();
			GetOnEditStarting()?.Invoke();
			cancellationSource = new CancellationTokenSource();
			// Each clipboard row is inserted on its own. An empty row is created at num, and its
			// cells are then written as a range starting at column 0. Each row therefore takes two
			// dataset edits.
			if (Clipboard.GetData(ResourceStrings.ResolveString(548471386)) is List<global::Morph.FSContracts.Cell[]> list)
			{
				// Rows go just below the selection, or at 0 when the dataset is empty. For
				// example, with row 2 selected, two rows land at 3 and 4 and row 4 ends up
				// selected.
				int num = ((GetRowCount() == 0) ? 0 : (GetSelectedRow() + 1));
				for (int i = 0; i <= list.Count - 1; i++)
				{
					InsertRowsArgs rowData = new InsertRowsArgs
					{
						Count = 1,
						Position = num
					};
					await GetDataset().InsertRows(rowData, cancellationSource.Token);
					global::Morph.FSContracts.Cell[] array = list[i];
					// InsertCellRange takes data by column, so a row of N cells becomes N columns
					// of one cell each.
					global::Morph.FSContracts.Cell[][] array2 = new global::Morph.FSContracts.Cell[array.Length][];
					for (int j = 0; j <= list[i].Length - 1; j++)
					{
						array2[j] = new global::Morph.FSContracts.Cell[1];
						array2[j][0] = array[j];
					}
					InsertCellsArgs insertCellData = new InsertCellsArgs
					{
						Col = 0,
						Row = rowData.Position,
						Columns = array2
					};
					await GetDataset().InsertCellRange(insertCellData, cancellationSource.Token);
					// Moving the position forward keeps the pasted rows in clipboard order.
					num++;
				}
				RefreshGrid();
				GetGridView().SelectRange(-1, num - 1);
				RefreshColumnMetadata();
			}
		}
		catch (OperationCanceledException)
		{
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548471472), string.Empty);
		}
		finally
		{
			GetOnEditFinished()?.Invoke();
		}
	}

	public bool HasSelectedColumn()
	{
		// Reads the same grid value as GetSelectedColumn.
		return GetGridView().GetFooterRowCount() > -1;
	}

	public void RenameColumn(string newName)
	{
		if (!HasSelectedColumn())
		{
			return;
		}
		try
		{
			// The old name is the grid's status text, the same value GetSelectedColumnName
			// returns.
			RenameColumnArgs renameArgs = new RenameColumnArgs
			{
				OldName = GetGridView().GetStatusText(),
				NewName = newName
			};
			GetDataset().RenameColumn(renameArgs);
			RefreshGrid();
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548470904), string.Empty);
		}
	}

	public EditableDataset? GetDataset()
	{
		return dataset;
	}

	private void SetDataset(EditableDataset? value)
	{
		dataset = value;
	}

	public void AttachDataset(EditableDataset dataset)
	{
		// RefreshGrid loads the columns, metadata and row count for the new dataset.
		SetDataset(dataset);
		RefreshGrid();
	}

	/// <summary>
	/// Rebuilds the grid from the dataset and keeps what the user can see: the scroll offsets and
	/// column widths are saved first, and after the rebuild the saved widths are applied back to
	/// columns whose names match. A column whose name has no saved width keeps the width from its
	/// metadata.
	/// </summary>
	public void RefreshGrid()
	{
		Point viewOrigin = new Point(GetGridView().HorizontalOffset, GetGridView().VerticalOffset);
		Dictionary<string, int> dictionary = Columns.ToDictionary((column) => column.Name, (column) => column.Width);
		// ResetView makes the same call; here it comes before the columns are added from the
		// dataset.
		GetGridView().ApplyOptions(true, true);
		if (GetDataset() != null)
		{
			columnMetadata = GetDataset().GetColumnMetadata();
			string[] columnNames = GetDataset().GetColumnNames();
			for (int i = 0; i <= columnNames.Length - 1; i++)
			{
				global::Morph.Controls.DataGrid.DataGridColumn column = new global::Morph.Controls.DataGrid.DataGridColumn(columnNames[i], columnMetadata[i].Width);
				GetGridView().Columns.Add(column);
			}
			// The row count comes from the dataset's Length, since the grid does not hold the rows
			// itself.
			GetGridView().SetRowCount(GetDataset().Length);
		}
		else
		{
			GetGridView().SetRowCount(0);
			columnMetadata = global::System.Array.Empty<global::Morph.FSContracts.MetaColumn>();
		}
		for (int j = 0; j <= Columns.Count - 1; j++)
		{
			global::Morph.Controls.DataGrid.DataGridColumn dataGridColumn = Columns[j];
			if (dictionary.ContainsKey(dataGridColumn.Name))
			{
				dataGridColumn.Width = dictionary[dataGridColumn.Name];
			}
		}
		// Passes the saved offsets back to the grid after the rebuild.
		GetGridView().HandlePointClick(viewOrigin);
		GetOnDataChanged()?.Invoke();
	}

	/// <summary>
	/// Handles the Delete key. Only one action runs, in priority order: a single selected cell,
	/// then selected columns, then selected rows.
	/// </summary>
	private void ClearSelectedContents()
	{
		if (CanClearCell())
		{
			ClearCell();
		}
		else if (CanClearColumns())
		{
			ClearColumns();
		}
		else if (CanClearRows())
		{
			ClearRows();
		}
	}

	private bool CanClearCell()
	{
		return GetSelectedCell() != null;
	}

	private void ClearCell()
	{
		if (GetSelectedCell() != null)
		{
			// Writes Cell.Nothing at the current selection, so the cell counts as empty rather
			// than being removed.
			TrySetCellValue(global::Morph.FSContracts.Cell.Nothing);
		}
	}

	private bool CanClearColumns()
	{
		if (HasColumnSelection())
		{
			// Clearing columns needs at least one row.
			return GetRowCount() > 0;
		}
		return false;
	}

	private void ClearColumns()
	{
		if (!CanClearColumns())
		{
			return;
		}
		try
		{
			IEnumerable<int> enumerable = GetSelectedColumnIndices();
			HashSet<int> hashSet = new HashSet<int>();
			foreach (int item in enumerable)
			{
				hashSet.Add(item);
			}
			ClearSelectedColumnsArgs cmdArgs = new ClearSelectedColumnsArgs
			{
				ColumnIndices = hashSet
			};
			GetDataset().ClearSelectedColumns(cmdArgs);
			RefreshGrid();
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548470884), string.Empty);
		}
	}

	private bool CanClearRows()
	{
		if (HasRowSelection())
		{
			// Clearing rows needs at least one column.
			return !CollectionUtil.IsListNullOrEmpty(Columns);
		}
		return false;
	}

	private void ClearRows()
	{
		if (!CanClearRows())
		{
			return;
		}
		try
		{
			IEnumerable<int> enumerable = GetSelectedRowIndices();
			HashSet<int> hashSet = new HashSet<int>();
			foreach (int item in enumerable)
			{
				hashSet.Add(item);
			}
			ClearSelectedRowsArgs cmdArgs = new ClearSelectedRowsArgs
			{
				RowIndices = hashSet
			};
			GetDataset().ClearSelectedRows(cmdArgs);
			RefreshGrid();
		}
		catch (EditValidationException ex)
		{
			MessageDialogs.ShowError(ex.Message, this);
		}
		catch (Exception ex2)
		{
			GetErrorLogger()?.Invoke(ex2, ResourceStrings.ResolveString(548470800), string.Empty);
		}
	}

	public bool CanDeleteSelection()
	{
		// Both members delegate to ClipboardActions. The Ctrl+C handling in OnPreviewKeyDown goes
		// through this pair.
		return ClipboardActions.CanCopyItem(GetGridView());
	}

	public void DeleteSelection()
	{
		ClipboardActions.CopyItem(GetGridView());
	}

	public bool CanCopyRows()
	{
		return ClipboardActions.CanCopyFocused(GetGridView());
	}

	public bool CanCutRows()
	{
		return ClipboardActions.CanCopyWithHeader(GetGridView());
	}

	/// <summary>
	/// Puts tab-separated text and the raw cell arrays on the clipboard. The cell arrays use the
	/// format key that PasteRowsAsync reads.
	/// </summary>
	public void CopyRows(bool copyColumnNames)
	{
		if (!CanCopyRows())
		{
			return;
		}
		try
		{
			Mouse.OverrideCursor = Cursors.Wait;
			DataObject dataObject = new DataObject();
			// Row indices are turned into 1-based numbers here; BuildRowsText prints them and
			// subtracts one to reach the dataset row.
			dataObject.SetText(BuildRowsText((from r in GetSelectedRowIndices()
				select r + 1).ToList(), copyColumnNames));
			dataObject.SetData(ResourceStrings.ResolveString(548471386), GetSelectedRowCells());
			// Passing false means the clipboard content is not kept after the application exits.
			Clipboard.SetDataObject(dataObject, false);
			Mouse.OverrideCursor = null;
		}
		catch (Exception ex)
		{
			// The wait cursor is reset on both the success path and the failure path.
			Mouse.OverrideCursor = null;
			MessageDialogs.ShowError(string.Format(ResourceStrings.ResolveString(548571470), ex.Message), this);
		}
	}

	public void SelectAll()
	{
		ClipboardActions.CopyRowNumbers(GetGridView());
	}

	public bool CanCopyColumns()
	{
		return ClipboardActions.CanCopySelection(GetGridView());
	}

	public bool CanCutColumns()
	{
		return ClipboardActions.HasCurrentSelection(GetGridView());
	}

	public void CopyColumns(bool copyColumnNames)
	{
		if (!CanCopyColumns())
		{
			return;
		}
		try
		{
			Mouse.OverrideCursor = Cursors.Wait;
			DataObject dataObject = new DataObject();
			// Stores the column data under the format key that PasteColumnsAsync reads, next to
			// the plain-text form.
			dataObject.SetData(ResourceStrings.ResolveString(548471440), GetSelectedColumnData());
			dataObject.SetText(BuildColumnsText(GetSelectedColumnIndices().ToList(), copyColumnNames));
			Clipboard.SetDataObject(dataObject, false);
			Mouse.OverrideCursor = null;
		}
		catch (Exception ex)
		{
			Mouse.OverrideCursor = null;
			MessageDialogs.ShowError(string.Format(ResourceStrings.ResolveString(548571470), ex.Message), this);
		}
	}

	public void ResetSelection()
	{
		if (CanCutColumns())
		{
			ClipboardActions.CopySelectedRows(GetGridView());
		}
	}

	public List<global::Morph.DatasetEditor.DatasetColumnData>? GetSelectedColumnData()
	{
		// Returns null when CanCopyColumns is false. Otherwise, under the read lock, it collects
		// every row's cell for each selected column.
		if (!CanCopyColumns())
		{
			return null;
		}
		List<global::Morph.DatasetEditor.DatasetColumnData> data = new List<global::Morph.DatasetEditor.DatasetColumnData>();
		GetDataset().LockModelForReading(delegate(global::Morph.CSContracts.EditableDataset.IEditableDatasetModelView x)
		{
			string[] columnNames = x.GetColumnNames();
			foreach (int item in GetGridView().GetSelectedRows())
			{
				global::Morph.FSContracts.Cell[] array = new global::Morph.FSContracts.Cell[x.Length];
				for (int i = 0; i <= x.Length - 1; i++)
				{
					array[i] = x.GetCell(item, i);
				}
				data.Add(new global::Morph.DatasetEditor.DatasetColumnData(columnNames[item], array));
			}
		});
		return data;
	}

	public List<global::Morph.FSContracts.Cell[]>? GetSelectedRowCells()
	{
		// Returns null when CanCopyRows is false. Otherwise, under the read lock, it collects one
		// array of all column cells for each selected row.
		if (!CanCopyRows())
		{
			return null;
		}
		List<global::Morph.FSContracts.Cell[]> list = new List<global::Morph.FSContracts.Cell[]>();
		GetDataset().LockModelForReading(delegate(global::Morph.CSContracts.EditableDataset.IEditableDatasetModelView x)
		{
			int num = x.GetColumnNames().Length;
			foreach (int item in GetSelectedRowIndices())
			{
				global::Morph.FSContracts.Cell[] array = new global::Morph.FSContracts.Cell[num];
				for (int i = 0; i <= num - 1; i++)
				{
					array[i] = x.GetCell(i, item);
				}
				list.Add(array);
			}
		});
		return list;
	}

	/// <summary>
	/// Builds an optional header line of column names, then one line per grid row containing the
	/// chosen columns. Values are tab-separated, and each cell is formatted with its column's
	/// Format. For example, 2 columns and 3 rows with names give 4 lines.
	/// </summary>
	private string BuildColumnsText(List<int> columnIndexes, bool copyColumnNames)
	{
		StringBuilder text = new StringBuilder();
		if (copyColumnNames)
		{
			for (int i = 0; i <= columnIndexes.Count - 1; i++)
			{
				int num = columnIndexes[i];
				text.Append(Columns[num].Name);
				if (i < columnIndexes.Count - 1)
				{
					text.Append('\t');
				}
			}
		}
		GetDataset().LockModelForReading(delegate(global::Morph.CSContracts.EditableDataset.IEditableDatasetModelView model)
		{
			for (int j = 0; j <= GetRowCount() - 1; j++)
			{
				// A line separator goes before every row that follows a header or an earlier row,
				// so the output never starts with an empty line, whether or not there is a header.
				if (copyColumnNames || j > 0)
				{
					text.Append(ResourceStrings.ResolveString(548604065));
				}
				for (int k = 0; k <= columnIndexes.Count - 1; k++)
				{
					int num = columnIndexes[k];
					global::Morph.FSContracts.ColumnFormat columnFormat = columnMetadata[num].Format;
					string text2 = ContractsUtil.GetCellText(model.GetCell(num, j), columnFormat, null);
					// A resource-defined substring in each cell's text is replaced with another
					// resource-defined string before the text is appended.
					text2 = text2.Replace(ResourceStrings.ResolveString(548604582), ResourceStrings.ResolveString(548538600));
					text.Append(text2);
					if (k < columnIndexes.Count - 1)
					{
						text.Append('\t');
					}
				}
			}
		});
		return text.ToString();
	}

	/// <summary>
	/// Expects 1-based row numbers. With copyColumnNames set, each line starts with its row number
	/// and a tab; for example, number 1 reads dataset row 0 and starts its line with "1" followed
	/// by a tab.
	/// </summary>
	private string BuildRowsText(List<int> rowNumbers, bool copyColumnNames)
	{
		StringBuilder text = new StringBuilder();
		GetDataset().LockModelForReading(delegate(global::Morph.CSContracts.EditableDataset.IEditableDatasetModelView model)
		{
			for (int i = 0; i <= rowNumbers.Count - 1; i++)
			{
				// The separator comes only between lines, so the text has no leading or trailing
				// line break.
				if (i > 0)
				{
					text.Append(ResourceStrings.ResolveString(548604065));
				}
				int rowNumber = rowNumbers[i];
				if (copyColumnNames)
				{
					text.Append(rowNumber.ToString());
					if (Columns.Count > 0)
					{
						text.Append('\t');
					}
				}
				int rowIndex = rowNumber - 1;
				for (int j = 0; j <= Columns.Count - 1; j++)
				{
					global::Morph.FSContracts.ColumnFormat columnFormat = columnMetadata[j].Format;
					string text2 = ContractsUtil.GetCellText(model.GetCell(j, rowIndex), columnFormat, null);
					text2 = text2.Replace(ResourceStrings.ResolveString(548604582), ResourceStrings.ResolveString(548538600));
					text.Append(text2);
					if (j < Columns.Count - 1)
					{
						text.Append('\t');
					}
				}
			}
		});
		return text.ToString();
	}

	public global::System.Action? GetOnCellChanged()
	{
		// The cell-changed callback is stored as the grid's begin-edit handler, and the
		// selection-changed callback as its end-edit handler.
		return GetGridView().GetBeginEditHandler();
	}

	public void SetOnCellChanged(global::System.Action? value)
	{
		GetGridView().SetBeginEditHandler(value);
	}

	public global::System.Action? GetOnSelectionChanged()
	{
		return GetGridView().GetEndEditHandler();
	}

	public void SetOnSelectionChanged(global::System.Action? value)
	{
		GetGridView().SetEndEditHandler(value);
	}

	public global::System.Action? GetOnDataChanged()
	{
		return onDataChanged;
	}

	public void SetOnDataChanged(global::System.Action? value)
	{
		onDataChanged = value;
	}

	public global::System.Action? GetOnEditStarting()
	{
		return onEditStarting;
	}

	public void SetOnEditStarting(global::System.Action? value)
	{
		onEditStarting = value;
	}

	public global::System.Action? GetOnEditFinished()
	{
		return onEditFinished;
	}

	public void SetOnEditFinished(global::System.Action? value)
	{
		onEditFinished = value;
	}

	public static global::System.Windows.Media.Brush GetNothingBrush()
	{
		// Asks ThemeBrushes for the brush on every call rather than caching it.
		return ThemeBrushes.GetBrush();
	}

	public static global::System.Windows.Media.Brush GetErrorBrush()
	{
		return errorBrush;
	}

	public static global::System.Windows.Media.Color FocusedFillColor()
	{
		return focusedFillColor;
	}

	public static global::System.Windows.Media.Color FocusedBorderColor()
	{
		return focusedBorderColor;
	}

	public static global::System.Windows.Media.Color FocusedHighlightColor()
	{
		return focusedHighlightColor;
	}

	public static global::System.Windows.Media.Color FocusedTextColor()
	{
		return focusedTextColor;
	}

	public static global::System.Windows.Media.Color UnfocusedFillColor()
	{
		return unfocusedFillColor;
	}

	public static global::System.Windows.Media.Color UnfocusedBorderColor()
	{
		return unfocusedBorderColor;
	}

	public static global::System.Windows.Media.Color UnfocusedHighlightColor()
	{
		return unfocusedHighlightColor;
	}

	public static global::System.Windows.Media.Color UnfocusedTextColor()
	{
		return unfocusedTextColor;
	}

	public static void ApplyFocusedTheme(GridHostControl View)
	{
		// After the four colors are set, Refresh redraws the grid with them.
		View.SetHoverColor(FocusedFillColor());
		View.SetActiveColor(FocusedBorderColor());
		View.SetInactiveColor(FocusedHighlightColor());
		View.SetDisabledColor(FocusedTextColor());
		View.Refresh();
	}

	public static void ApplyUnfocusedTheme(GridHostControl View)
	{
		View.SetHoverColor(UnfocusedFillColor());
		View.SetActiveColor(UnfocusedBorderColor());
		View.SetInactiveColor(UnfocusedHighlightColor());
		View.SetDisabledColor(UnfocusedTextColor());
		View.Refresh();
	}

	/// <param name="columnIndex">where in the display array the location is</param>
	/// <param name="rowIndex">where in the display array the location is</param>
	private static bool IsInRange(int columnIndex, int rowIndex, int columnCount, int rowCount)
	{
		// Both bounds are inclusive, and the result is false whenever either count is 0 or less.
		// For example, (2, 10) with 3 columns and 10 rows is false, because the highest valid row
		// is 9.
		if (columnCount > 0 && rowCount > 0 && NumberUtil.IsBetween(columnIndex, 0, columnCount - 1, true, true) && NumberUtil.IsBetween(rowIndex, 0, rowCount - 1, true, true))
		{
			return true;
		}
		return false;
	}

	public static global::System.Action<global::System.Exception, string, string>? GetErrorLogger()
	{
		return errorLogger;
	}

	public static void SetErrorLogger(global::System.Action<global::System.Exception, string, string>? value)
	{
		// This setting is shared by every DatasetView instance.
		errorLogger = value;
	}
}
