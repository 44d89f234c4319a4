/*
 * Wraps a canvas-drawn data grid in a drag-capable scroll viewer and exposes the canvas's settings
 * as a flat set of Get/Set methods and properties. Almost every member forwards straight to the
 * private DataGridCanvas, so rows, selection, colours, flags and callbacks are stored there, not
 * here. The control keeps only its own multicast lists for mouse down, mouse up and scroll
 * changes, which the constructor wires to the scroll viewer. It also raises a RowClicked event
 * from the canvas's preview mouse down. Several setter overloads share a name but call different
 * canvas setters, so the delegate type of the argument decides which callback is replaced.
 */
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace App.Controls
{ 
    /// <summary>
    /// A sealed UserControl whose Content is the scroll viewer holding the canvas.
    /// </summary>
    internal sealed class ScrollingGridControl : UserControl
    {
        public ScrollingGridControl()
        {
            // The wrapper itself never takes tab focus. Keyboard focus is meant for the canvas,
            // for example through FocusGrid.
            IsTabStop = false;

            // The canvas is given a reference back to this control before the scroll viewer
            // exists.
            _DataGrid = new DataGridCanvas(this);

            // The canvas becomes the viewer's content, and both scroll bars use Auto visibility.
            _ScrollViewer = ControlFactory.Create(_DataGrid, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);
            _ScrollViewer.AddMouseDownHandler(ScrollViewer_MouseDown);
            _ScrollViewer.AddMouseUpHandler(ScrollViewer_MouseUp);
            _ScrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;

            // Assigned only after the viewer has been built around the canvas, since the viewer
            // must exist first.
            _DataGrid.ScrollOwner = _ScrollViewer;

            // Preview is the tunnelling phase, so RowClicked fires for any button press on the
            // canvas before the canvas's own bubbling mouse handlers run.
            _DataGrid.PreviewMouseDown += new MouseButtonEventHandler(DataGrid_PreviewMouseDown);

            Content = _ScrollViewer;

            // The background brush comes from application resources. FindResource throws if the
            // key is not found.
            Background = (Brush) FindResource(KnownResources.TextBox_SolidBackgroundBrushKey);
        }

        /// <summary>
        /// Static, so it is localized once when the type is first used and is shared by every
        /// instance. It is a public field that any caller can reassign.
        /// </summary>
        public static string Title = Localizer.Localize("Localized");

        public void ResetScroll()
        {
            _DataGrid.InvalidateVisuals();
        }

        /// <summary>
        /// Three ScrollToVerticalOffset overloads are reached from here: this one with two flags,
        /// TryScrollTo with two ints (returning the canvas's bool), and ScrollToPoint with two
        /// doubles.
        /// </summary>
        public void SetScrollFlags(bool down, bool pageFrequency)
        {
            _DataGrid.ScrollToVerticalOffset(down, pageFrequency);
        }

        public bool TryScrollTo(int minOffset, int maxOffset)
        {
            return _DataGrid.ScrollToVerticalOffset(minOffset, maxOffset);
        }

        public void ScrollToPoint(Point newOffset)
        {
            // The point's X and Y are passed, in that order, as the two double arguments.
            _DataGrid.ScrollToVerticalOffset(newOffset.X, newOffset.Y);
        }

        public void ScrollToRow(int rowIndex)
        {
            _DataGrid.ScrollToRow(rowIndex);
        }

        public void ScrollToColumn(int columnIndex)
        {
            _DataGrid.ScrollToColumn(columnIndex);
        }

        public void DisableScrollbars()
        {
            // Clears both canvas scroll flags before asking the viewer to disable its bars.
            _DataGrid.CanVerticallyScroll = false;
            _DataGrid.CanHorizontallyScroll = false;
            _ScrollViewer.DisableScrollBars();
        }

        public DataGridColumnCollection Columns
        {
            get { return _DataGrid.Columns; }
            // SetOwner is called on the value before the canvas receives it, so assigning null
            // throws a NullReferenceException here.
            set { value.SetOwner(this); _DataGrid.Columns = value; }
        }

        public string GetCellText()
        {
            return _DataGrid.GetTextSelection();
        }

        public void SetCellText(string value)
        {
            _DataGrid.SetTextSelection(value);
        }

        public int GetFocusedRow()
        {
            return _DataGrid.GetFocusedRow();
        }

        /// <summary>
        /// Row and column focus are separate indexes held by the canvas, read and written
        /// independently.
        /// </summary>
        public void FocusRow(int value)
        {
            _DataGrid.FocusRow(value);
        }

        public int GetFocusedColumn()
        {
            return _DataGrid.GetFocusedColumn();
        }

        public void FocusColumn(int value)
        {
            _DataGrid.FocusColumn(value);
        }

        public int GetRowCount()
        {
            return _DataGrid.GetRowCount();
        }

        public void SetRowCount(int value)
        {
            _DataGrid.SetRowCount(value);
        }

        public int GetSelectedCount()
        {
            return _DataGrid.GetSelectedCount();
        }

        public void SetSelectedCount(int value)
        {
            _DataGrid.SetSelectedCount(value);
        }

        public int GetVisibleRowCount()
        {
            return _DataGrid.GetVisibleRowCount();
        }

        public void SetVisibleRowCount(int value)
        {
            _DataGrid.SetVisibleRowCount(value);
        }

        public SortedSet<int> GetSelectedRows()
        {
            return _DataGrid.GetSelectedIndexes();
        }

        public void SetSelectedRows(SortedSet<int> value)
        {
            _DataGrid.SetSelectedIndexes(value);
        }

        public bool CanSelectAll()
        {
            return _DataGrid.CanSelectAll();
        }

        public bool CanCopy()
        {
            return _DataGrid.CanCopy();
        }

        public bool CanPaste()
        {
            return _DataGrid.CanPaste();
        }

        public bool CanDelete()
        {
            return _DataGrid.CanDelete();
        }

        public SortedSet<int> GetHiddenRows()
        {
            return _DataGrid.GetHiddenRows();
        }

        public void SetHiddenRows(SortedSet<int> value)
        {
            _DataGrid.SetHiddenRows(value);
        }

        public bool CanEdit()
        {
            return _DataGrid.CanEdit();
        }

        public bool IsReadOnly()
        {
            return _DataGrid.IsReadOnly();
        }

        public void SetCellRange(int rowIndex, int colIndex)
        {
            _DataGrid.SetCellRange(rowIndex, colIndex);
        }

        public void RefreshRows()
        {
            _DataGrid.RefreshRows();
        }

        public bool IsBusy()
        {
            return _DataGrid.IsBusy();
        }

        public bool IsEmpty()
        {
            // A busy grid never counts as empty, even with zero rows. For example, busy with 0
            // rows returns false, and idle with 0 rows returns true.
            return !IsBusy() && GetRowCount() == 0;
        }

        public Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> GetCellFormatter()
        {
            return _DataGrid.GetCellFormatter();
        }

        /// <summary>
        /// The Func&lt;int,int,Tuple&lt;...&gt;&gt; overload of SetCellEnabledTest forwards to the
        /// canvas's SetCellFormatter, and GetCellFormatter reads it back.
        /// </summary>
        public void SetCellEnabledTest(Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> value)
        {
            _DataGrid.SetCellFormatter(value);
        }

        public Func<int, int, bool> GetCellEnabledTest()
        {
            return _DataGrid.GetCellEnabledTest();
        }

        /// <summary>
        /// The Func&lt;int,int,bool&gt; overload is the one that sets the canvas's cell enabled
        /// test.
        /// </summary>
        public void SetCellEnabledTest(Func<int, int, bool> value)
        {
            _DataGrid.SetCellEnabledTest(value);
        }

        public Func<int, Brush> GetRowBrushSelector()
        {
            return _DataGrid.GetRowBrushSelector();
        }

        /// <summary>
        /// The Func&lt;int,Brush&gt; overload sets the row brush selector returned by
        /// GetRowBrushSelector.
        /// </summary>
        public void SetCellEnabledTest(Func<int, Brush> value)
        {
            _DataGrid.SetRowBrushSelector(value);
        }

        public Action<int, int> GetCellClickAction()
        {
            return _DataGrid.GetCellClickAction();
        }

        /// <summary>
        /// The Action&lt;int,int&gt; overload sets the cell click action. Other SetCellClickAction
        /// overloads below set the refresh, row, columns, grid row and cell draw actions, chosen by
        /// parameter type.
        /// </summary>
        public void SetCellClickAction(Action<int, int> value)
        {
            _DataGrid.SetCellClickAction(value);
        }

        public Action<int, int> GetCellEditAction()
        {
            return _DataGrid.GetCellEditAction();
        }

        /// <summary>
        /// The Action&lt;int,int&gt; overload sets the edit action. The Action and
        /// Action&lt;int&gt; overloads further down set the reload and row index actions.
        /// </summary>
        public void SetCellEditAction(Action<int, int> value)
        {
            _DataGrid.SetCellEditAction(value);
        }

        public Func<int, int, bool> GetCellCommitTest()
        {
            return _DataGrid.GetCellCommitTest();
        }

        public void SetCellCommitTest(Func<int, int, bool> value)
        {
            _DataGrid.SetCellCommitTest(value);
        }

        public Action GetRefreshAction()
        {
            return _DataGrid.GetRefreshAction();
        }

        /// <summary>
        /// The parameterless Action overload replaces the refresh action read by GetRefreshAction.
        /// </summary>
        public void SetCellClickAction(Action value)
        {
            _DataGrid.SetRefreshAction(value);
        }

        public Action GetReloadAction()
        {
            return _DataGrid.GetReloadAction();
        }

        /// <summary>
        /// The parameterless Action overload replaces the reload action read by GetReloadAction.
        /// </summary>
        public void SetCellEditAction(Action value)
        {
            _DataGrid.SetReloadAction(value);
        }

        public Action GetResetAction()
        {
            return _DataGrid.GetResetAction();
        }

        public void SetResetAction(Action value)
        {
            _DataGrid.SetResetAction(value);
        }

        public Action<int> GetRowAction()
        {
            return _DataGrid.GetRowAction();
        }

        /// <summary>
        /// The Action&lt;int&gt; overload sets the row action read by GetRowAction.
        /// </summary>
        public void SetCellClickAction(Action<int> value)
        {
            _DataGrid.SetRowAction(value);
        }

        public Action<int> GetRowIndexAction()
        {
            return _DataGrid.GetRowIndexAction();
        }

        /// <summary>
        /// The Action&lt;int&gt; overload sets the row index action read by GetRowIndexAction.
        /// </summary>
        public void SetCellEditAction(Action<int> value)
        {
            _DataGrid.SetRowIndexAction(value);
        }

        public Action GetSelectionAction()
        {
            return _DataGrid.GetSelectionAction();
        }

        public void SetSelectionAction(Action value)
        {
            _DataGrid.SetSelectionAction(value);
        }

        public Action GetSortAction()
        {
            return _DataGrid.GetSortAction();
        }

        public void SetSortAction(Action value)
        {
            _DataGrid.SetSortAction(value);
        }

        public Func<List<int>, IEnumerable> GetRowsProvider()
        {
            return _DataGrid.GetRowsProvider();
        }

        /// <summary>
        /// The Func&lt;List&lt;int&gt;,IEnumerable&gt; overload sets the rows provider read by
        /// GetRowsProvider.
        /// </summary>
        public void SetCellEnabledTest(Func<List<int>, IEnumerable> value)
        {
            _DataGrid.SetRowsProvider(value);
        }

        public Action<List<DataGridColumn>, int> GetColumnsAction()
        {
            return _DataGrid.GetColumnsAction();
        }

        /// <summary>
        /// The Action&lt;List&lt;DataGridColumn&gt;,int&gt; overload sets the columns action.
        /// </summary>
        public void SetCellClickAction(Action<List<DataGridColumn>, int> value)
        {
            _DataGrid.SetColumnsAction(value);
        }

        public Action<ItemIndexSet, int> GetGridRowAction()
        {
            return _DataGrid.GetGridRowAction();
        }

        /// <summary>
        /// The Action&lt;ItemIndexSet,int&gt; overload sets the grid row action.
        /// </summary>
        public void SetCellClickAction(Action<ItemIndexSet, int> value)
        {
            _DataGrid.SetGridRowAction(value);
        }

        public Action GetCopyAction()
        {
            return _DataGrid.GetCopyAction();
        }

        public void SetCopyAction(Action value)
        {
            _DataGrid.SetCopyAction(value);
        }

        public Action GetPasteAction()
        {
            return _DataGrid.GetPasteAction();
        }

        public void SetPasteAction(Action value)
        {
            _DataGrid.SetPasteAction(value);
        }

        public Func<int, bool> GetRowEnabledTest()
        {
            return _DataGrid.GetRowEnabledTest();
        }

        /// <summary>
        /// The Func&lt;int,bool&gt; overload sets the row enabled test read by GetRowEnabledTest.
        /// </summary>
        public void SetCellEnabledTest(Func<int, bool> value)
        {
            _DataGrid.SetRowEnabledTest(value);
        }

        public Action<int> GetRowDrawAction()
        {
            return _DataGrid.GetRowDrawAction();
        }

        /// <summary>
        /// The Action&lt;int&gt; overload of SetResetAction forwards to SetRowDrawAction, and
        /// GetRowDrawAction reads it back.
        /// </summary>
        public void SetResetAction(Action<int> value)
        {
            _DataGrid.SetRowDrawAction(value);
        }

        public Action<DrawingContext, int, int, Rect> GetCellDrawAction()
        {
            return _DataGrid.GetCellDrawAction();
        }

        /// <summary>
        /// The Action&lt;DrawingContext,int,int,Rect&gt; overload sets the cell draw action.
        /// </summary>
        public void SetCellClickAction(Action<DrawingContext, int, int, Rect> value)
        {
            _DataGrid.SetCellDrawAction(value);
        }

        public Func<int, int, bool> GetCellHitTest()
        {
            return _DataGrid.GetCellHitTest();
        }

        public void SetCellHitTest(Func<int, int, bool> value)
        {
            _DataGrid.SetCellHitTest(value);
        }

        public Func<int, ImageSource> GetImageProvider()
        {
            return _DataGrid.GetImageProvider();
        }

        /// <summary>
        /// The Func&lt;int,ImageSource&gt; overload sets the image provider.
        /// </summary>
        public void SetCellEnabledTest(Func<int, ImageSource> value)
        {
            _DataGrid.SetImageProvider(value);
        }

        public Func<int, int, string, bool> GetTextValidator()
        {
            return _DataGrid.GetTextValidator();
        }

        /// <summary>
        /// The Func&lt;int,int,string,bool&gt; overload sets the text validator read by
        /// GetTextValidator.
        /// </summary>
        public void SetCellEnabledTest(Func<int, int, string, bool> value)
        {
            _DataGrid.SetTextValidator(value);
        }

        public Action GetEditCompleteAction()
        {
            return _DataGrid.GetEditCompleteAction();
        }

        public void SetEditCompleteAction(Action value)
        {
            _DataGrid.SetEditCompleteAction(value);
        }

        public Action GetDoubleClickAction()
        {
            return _DataGrid.GetDoubleClickAction();
        }

        public void SetDoubleClickAction(Action value)
        {
            _DataGrid.SetDoubleClickAction(value);
        }

        /// <summary>
        /// The colour accessors from here through the separator colour pass Color values, which are
        /// structs copied by value, straight to the canvas. No brush is kept in this control.
        /// </summary>
        public Color GetHeaderColor()
        {
            return _DataGrid.GetHeaderColor();
        }

        public void SetHeaderColor(Color value)
        {
            _DataGrid.SetHeaderColor(value);
        }

        public Color GetSelectionColor()
        {
            return _DataGrid.GetSelectionColor();
        }

        public void SetSelectionColor(Color value)
        {
            _DataGrid.SetSelectionColor(value);
        }

        public Color GetHoverColor()
        {
            return _DataGrid.GetHoverColor();
        }

        public void SetHoverColor(Color value)
        {
            _DataGrid.SetHoverColor(value);
        }

        public Color GetFocusColor()
        {
            return _DataGrid.GetFocusColor();
        }

        public void SetFocusColor(Color value)
        {
            _DataGrid.SetFocusColor(value);
        }

        public Color GetGridLineColor()
        {
            return _DataGrid.GetGridLineColor();
        }

        public void SetGridLineColor(Color value)
        {
            _DataGrid.SetGridLineColor(value);
        }

        public Color GetBorderColor()
        {
            return _DataGrid.GetBorderColor();
        }

        public void SetBorderColor(Color value)
        {
            _DataGrid.SetBorderColor(value);
        }

        public Color GetAlternateRowColor()
        {
            return _DataGrid.GetAlternateRowColor();
        }

        public void SetAlternateRowColor(Color value)
        {
            _DataGrid.SetAlternateRowColor(value);
        }

        public Color GetDisabledColor()
        {
            return _DataGrid.GetDisabledColor();
        }

        public void SetDisabledColor(Color value)
        {
            _DataGrid.SetDisabledColor(value);
        }

        public Color GetTextColor()
        {
            return _DataGrid.GetTextColor();
        }

        public void SetTextColor(Color value)
        {
            _DataGrid.SetTextColor(value);
        }

        public Color GetBackgroundColor()
        {
            return _DataGrid.GetBackgroundColor();
        }

        public void SetBackgroundColor(Color value)
        {
            _DataGrid.SetBackgroundColor(value);
        }

        public Color GetSortColor()
        {
            return _DataGrid.GetSortColor();
        }

        public void SetSortColor(Color value)
        {
            _DataGrid.SetSortColor(value);
        }

        public Color GetIndicatorColor()
        {
            return _DataGrid.GetIndicatorColor();
        }

        public void SetIndicatorColor(Color value)
        {
            _DataGrid.SetIndicatorColor(value);
        }

        public Color GetSeparatorColor()
        {
            return _DataGrid.GetSeparatorColor();
        }

        public void SetSeparatorColor(Color value)
        {
            _DataGrid.SetSeparatorColor(value);
        }

        /// <summary>
        /// The lettered flags, the level and the count limit are plain pass-throughs, so their
        /// effect is whatever the canvas does with them.
        /// </summary>
        public bool GetFlagA()
        {
            return _DataGrid.GetFlagA();
        }

        public void SetFlagA(bool value)
        {
            _DataGrid.SetFlagA(value);
        }

        public bool GetFlagB()
        {
            return _DataGrid.GetFlagB();
        }

        public void SetFlagB(bool value)
        {
            _DataGrid.SetFlagB(value);
        }

        public bool GetFlagC()
        {
            return _DataGrid.GetFlagC();
        }

        public void SetFlagC(bool value)
        {
            _DataGrid.SetFlagC(value);
        }

        public bool GetFlagD()
        {
            return _DataGrid.GetFlagD();
        }

        public void SetFlagD(bool value)
        {
            _DataGrid.SetFlagD(value);
        }

        public bool GetFlagE()
        {
            return _DataGrid.GetFlagE();
        }

        public void SetFlagE(bool value)
        {
            _DataGrid.SetFlagE(value);
        }

        public bool GetFlagF()
        {
            return _DataGrid.GetFlagF();
        }

        public void SetFlagF(bool value)
        {
            _DataGrid.SetFlagF(value);
        }

        public int GetLevel()
        {
            return _DataGrid.GetLevel();
        }

        public void SetLevel(int value)
        {
            _DataGrid.SetLevel(value);
        }

        public bool GetFlagG()
        {
            return _DataGrid.GetFlagG();
        }

        public void SetFlagG(bool value)
        {
            _DataGrid.SetFlagG(value);
        }

        /// <summary>
        /// Flag H is exposed as a property rather than a Get/Set pair, and both accessors forward
        /// to the canvas.
        /// </summary>
        public bool IsFlagH
        {
            get { return _DataGrid.GetFlagH(); }
            set { _DataGrid.SetFlagH(value); }
        }

        public bool GetFlagI()
        {
            return _DataGrid.GetFlagI();
        }

        public void SetFlagI(bool value)
        {
            _DataGrid.SetFlagI(value);
        }

        public bool GetFlagJ()
        {
            return _DataGrid.GetFlagJ();
        }

        public void SetFlagJ(bool value)
        {
            _DataGrid.SetFlagJ(value);
        }

        public bool GetFlagK()
        {
            return _DataGrid.GetFlagK();
        }

        public void SetFlagK(bool value)
        {
            _DataGrid.SetFlagK(value);
        }

        public bool GetFlagL()
        {
            return _DataGrid.GetFlagL();
        }

        public void SetFlagL(bool value)
        {
            _DataGrid.SetFlagL(value);
        }

        public int GetCountLimit()
        {
            return _DataGrid.GetCountLimit();
        }

        public void SetCountLimit(int value)
        {
            _DataGrid.SetCountLimit(value);
        }

        /// <summary>
        /// The left, right and header menus are stored on the canvas through its setters, not in
        /// the UserControl's own ContextMenu property.
        /// </summary>
        public ContextMenu LeftContextMenu
        {
            get { return _DataGrid.GetLeftContextMenu(); }
            set { _DataGrid.SetLeftContextMenu(value); }
        }

        public ContextMenu RightContextMenu
        {
            get { return _DataGrid.GetRightContextMenu(); }
            set { _DataGrid.SetRightContextMenu(value); }
        }

        public ContextMenu HeaderContextMenu
        {
            get { return _DataGrid.GetHeaderContextMenu(); }
            set { _DataGrid.SetHeaderContextMenu(value); }
        }

        public string GetSearchText()
        {
            return _DataGrid.GetSearchText();
        }

        public void SetSearchText(string value)
        {
            _DataGrid.SetSearchText(value);
        }

        public bool IsFilterActive()
        {
            return _DataGrid.IsFilterActive();
        }

        public void SetFilterActive(bool value)
        {
            _DataGrid.SetFilterActive(value);
        }

        public bool IsSortActive()
        {
            return _DataGrid.IsSortActive();
        }

        public string GetStatusText()
        {
            return _DataGrid.GetStatusText();
        }

        public void FocusGrid()
        {
            // Focuses the canvas rather than this wrapper, which has IsTabStop false. The bool
            // result of Focus is discarded.
            _DataGrid.Focus();
        }

        public void ClearSortIndicators()
        {
            // Resets the sort indicator of every column in the current collection to
            // SortDirection.None.
            foreach (DataGridColumn c in Columns)
            {
                c.SortIndicatorType = SortDirection.None;
            }
        }

        public void SetCellValue(int index, int? value)
        {
            _DataGrid.SetCellValue(index, value);
        }

        public void SetCellValueRange(int min, int max, int? value)
        {
            // One value, which may be null since it is an int?, is applied to the whole min..max
            // range in a single call to the canvas.
            _DataGrid.SetCellValueRange(min, max, value);
        }

        public int GetFirstRow()
        {
            return _DataGrid.GetFirstRow();
        }

        public int GetLastRow()
        {
            return _DataGrid.GetLastRow();
        }

        public int GetFirstColumn()
        {
            return _DataGrid.GetFirstColumn();
        }

        public int GetLastColumn()
        {
            return _DataGrid.GetLastColumn();
        }

        public int GetPageSize()
        {
            return _DataGrid.GetPageSize();
        }

        public int GetRowHeightCount()
        {
            return _DataGrid.GetRowHeightCount();
        }

        public double GetRowHeight()
        {
            return _DataGrid.GetRowHeight();
        }

        public void SetRowHeight(double value)
        {
            _DataGrid.SetRowHeight(value);
        }

        public double GetColumnWidth()
        {
            return _DataGrid.GetColumnWidth();
        }

        public double GetActualWidth()
        {
            // These are the canvas's WPF ActualWidth and ActualHeight, which read 0 until the
            // canvas has been through a layout pass.
            return _DataGrid.ActualWidth;
        }

        public double GetActualHeight()
        {
            return _DataGrid.ActualHeight;
        }

        public double GetExtentWidth()
        {
            return _DataGrid.ExtentWidth;
        }

        public double GetExtentHeight()
        {
            return _DataGrid.ExtentHeight;
        }

        /// <summary>
        /// Read-only here, because offsets change only through the scroll and focus methods above.
        /// </summary>
        public double HorizontalOffset
        {
            get { return _DataGrid.HorizontalOffset; }
        }

        public double VerticalOffset
        {
            get { return _DataGrid.VerticalOffset; }
        }

        public double GetColumnOffset(int columnIndex)
        {
            return _DataGrid.GetColumnOffset(columnIndex);
        }

        public double GetCellSpacing()
        {
            return _DataGrid.GetCellSpacing();
        }

        public double GetVerticalScrollBarWidth()
        {
            // Returns the system-wide scroll bar metric, whether or not the bars are currently
            // shown or disabled.
            return SystemParameters.VerticalScrollBarWidth;
        }

        public double GetHorizontalScrollBarHeight()
        {
            return SystemParameters.HorizontalScrollBarHeight;
        }

        public bool IsScrollEnabled()
        {
            return _DataGrid.IsScrollEnabled();
        }

        public void SetScrollEnabled(bool value)
        {
            _DataGrid.SetScrollEnabled(value);
        }

        public bool IsHeaderVisible()
        {
            return _DataGrid.IsHeaderVisible();
        }

        public bool IsColumnResizable()
        {
            return _DataGrid.IsColumnResizable();
        }

        public void SetColumnResizable(bool value)
        {
            _DataGrid.SetColumnResizable(value);
        }

        public bool IsRowSelectable()
        {
            return _DataGrid.IsRowSelectable();
        }

        public void AddMouseDownHandler(MouseButtonEventHandler handler)
        {
            // Handlers are kept in private multicast fields rather than events. Adding one twice
            // makes it run twice, and Remove drops the last matching entry.
            _onMouseDown = (MouseButtonEventHandler)Delegate.Combine(_onMouseDown, handler);
        }

        public void RemoveMouseDownHandler(MouseButtonEventHandler handler)
        {
            _onMouseDown = (MouseButtonEventHandler)Delegate.Remove(_onMouseDown, handler);
        }

        public void AddMouseUpHandler(MouseButtonEventHandler handler)
        {
            _onMouseUp = (MouseButtonEventHandler)Delegate.Combine(_onMouseUp, handler);
        }

        public void RemoveMouseUpHandler(MouseButtonEventHandler handler)
        {
            _onMouseUp = (MouseButtonEventHandler)Delegate.Remove(_onMouseUp, handler);
        }

        public void AddScrollChangedHandler(ScrollChangedEventHandler handler)
        {
            _onScrollChanged = (ScrollChangedEventHandler)Delegate.Combine(_onScrollChanged, handler);
        }

        public void RemoveScrollChangedHandler(ScrollChangedEventHandler handler)
        {
            _onScrollChanged = (ScrollChangedEventHandler)Delegate.Remove(_onScrollChanged, handler);
        }

        /// <summary>
        /// Raised from the canvas's preview mouse down for any mouse button, passing the original
        /// event args with this control as sender.
        /// </summary>
        public event MouseButtonEventHandler RowClicked;

        /// <summary>
        /// The new keyword hides UIElement.OnMouseDown. WPF keeps calling the base virtual, and
        /// this method runs only through ScrollViewer_MouseDown.
        /// </summary>
        protected new void OnMouseDown(MouseButtonEventArgs args)
        {
            // The null-conditional call means nothing runs when no handler has been added.
            _onMouseDown?.Invoke(this, args);
        }

        protected new void OnMouseUp(MouseButtonEventArgs args)
        {
            _onMouseUp?.Invoke(this, args);
        }

        /// <summary>
        /// Forwards with this control as sender, so subscribers never see the inner scroll viewer.
        /// </summary>
        protected void OnScrollChanged(ScrollChangedEventArgs args)
        {
            _onScrollChanged?.Invoke(this, args);
        }

        protected void OnRowClicked(MouseButtonEventArgs args)
        {
            RowClicked?.Invoke(this, args);
        }

        /// <summary>
        /// The handlers from here down re-raise viewer and canvas events through the On* methods
        /// above.
        /// </summary>
        private void ScrollViewer_MouseDown(object sender, MouseButtonEventArgs args)
        {
            OnMouseDown(args);
        }

        private void ScrollViewer_MouseUp(object sender, MouseButtonEventArgs args)
        {
            OnMouseUp(args);
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs args)
        {
            OnScrollChanged(args);
        }

        private void DataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs args)
        {
            OnRowClicked(args);
        }

        /// <summary>
        /// Set in the constructor and never replaced, and every forwarding member relies on it.
        /// </summary>
        private readonly DataGridCanvas _DataGrid;
        private readonly DragScrollViewer _ScrollViewer;
        private MouseButtonEventHandler _onMouseDown;
        private MouseButtonEventHandler _onMouseUp;
        private ScrollChangedEventHandler _onScrollChanged;
    }
}
