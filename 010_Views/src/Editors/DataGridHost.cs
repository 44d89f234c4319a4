/*
 * Wraps a GridPanel inside a scroll viewer and presents the pair as one WPF user control. Nearly
 * every public member forwards straight to the panel, so row, column, selection, colour, callback
 * and sort state all live in Grid and the host keeps none of its own. The constructor wires the
 * two together: the viewer is built around the panel and becomes this control's Content, and the
 * panel gets the viewer as its scroll owner. Mouse and scroll events from both are re-raised as
 * the host's own events, with the host as sender. Offsets and extents are read from the panel
 * rather than from the viewer.
 */
namespace Editors
{
    internal class DataGridHost : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Created in the constructor with a reference back to this host; it is the target of
        /// nearly every forwarding member and the child of GridScrollViewer.
        /// </summary>
        private readonly GridPanel Grid;
        /// <summary>
        /// Holds Grid and is this control's Content; its mouse and scroll events are the source of
        /// HostMouseDown, HostMouseUp and GridScrollChanged.
        /// </summary>
        private readonly ActionScroller GridScrollViewer;

        /// <summary>
        /// Backing delegate for DataGridMouseDown; the explicit add and remove accessors only
        /// combine and remove handlers, and only OnDataGridMouseDown invokes it.
        /// </summary>
        private System.Windows.Input.MouseButtonEventHandler _DataGridMouseDown;
        public event System.Windows.Input.MouseButtonEventHandler DataGridMouseDown
        {
            add { _DataGridMouseDown += value; }
            remove { _DataGridMouseDown -= value; }
        }

        /// <summary>
        /// Backing delegate for HostMouseDown, invoked through OnHostMouseDown when the viewer
        /// reports a mouse-down.
        /// </summary>
        private System.Windows.Input.MouseButtonEventHandler _HostMouseDown;
        public event System.Windows.Input.MouseButtonEventHandler HostMouseDown
        {
            add { _HostMouseDown += value; }
            remove { _HostMouseDown -= value; }
        }

        /// <summary>
        /// Backs GridScrollChanged and is invoked for every ScrollChanged of the viewer, which WPF
        /// also raises for extent and viewport changes, not just for wheel scrolling.
        /// </summary>
        private System.Windows.Controls.ScrollChangedEventHandler _GridMouseScrollWheel;
        public event System.Windows.Controls.ScrollChangedEventHandler GridScrollChanged
        {
            add { _GridMouseScrollWheel += value; }
            remove { _GridMouseScrollWheel -= value; }
        }

        /// <summary>
        /// Backing delegate for HostMouseUp, invoked by the lambda registered on the viewer in the
        /// constructor.
        /// </summary>
        private System.Windows.Input.MouseButtonEventHandler _HostMouseUp;
        public event System.Windows.Input.MouseButtonEventHandler HostMouseUp
        {
            add { _HostMouseUp += value; }
            remove { _HostMouseUp -= value; }
        }

        public DataGridHost()
        {
            // The host itself is left out of tab order, so Tab navigation does not stop on the
            // wrapper.
            IsTabStop = false;
            
            // The panel must exist before the viewer, because the viewer is created around it on
            // the next line.
            Grid = new GridPanel(this);

            // Both scroll bar visibilities are Auto, so a bar shows only when the panel's content
            // is larger than the visible area.
            GridScrollViewer = ControlFactory.CreateScrollViewer(Grid, true, null, System.Windows.Controls.ScrollBarVisibility.Auto, System.Windows.Controls.ScrollBarVisibility.Auto);
            GridScrollViewer.AddMouseDownHandler(GridScrollViewer_MouseDown);
            // The viewer's sender is dropped; handlers of HostMouseUp see the host as sender.
            GridScrollViewer.AddMouseUpHandler((sender, e) => OnHostMouseUp(e));
            GridScrollViewer.ScrollChanged += GridScrollViewer_ScrollChanged;

            // Links the panel to the viewer that scrolls it, completing the pairing begun when the
            // viewer was created around Grid.
            Grid.ScrollOwner = GridScrollViewer;
            // A tunnelling handler, so DataGridMouseDown fires for presses inside the panel before
            // bubbling MouseDown handlers there run, even if those later mark the event handled.
            Grid.PreviewMouseDown += Grid_PreviewMouseDown;
            Content = GridScrollViewer;

            // FindResource throws if the key cannot be resolved from this control, so the brush
            // resource must be reachable when the host is constructed.
            Background = (System.Windows.Media.Brush)FindResource(Morph.CSContracts.Util.Constants.TextEditorBackgroundAndTextEditorMarginMarkerBrushKey);
        }

        /// <summary>
        /// Static, so the localized text is produced once when the type is initialized and is
        /// shared by every instance.
        /// </summary>
        public static string LocalizedTitle = Morph.CSContracts.Localization.Localizer.Localize("Auto-Generate _Columns...");

        public void ClearSelection()
        {
            this.Grid.ClearSelection();
        }

        public void ApplyDisplayFlags(
            bool threadSafe
            , bool sameTable)
        {
            Grid.ApplyDisplayFlags(threadSafe, sameTable);
        }

        public bool IsCellSelected(int row, int column)
        {
            return Grid.IsCellSelected(row, column);
        }

        /// <summary>
        /// Splits the point into its X and Y coordinates for the panel.
        /// </summary>
        public void ScrollToPoint(System.Windows.Point point)
        {
            this.Grid.ScrollToPoint(point.X, point.Y);
        }

        public void ScrollToRow(int index)
        {
            this.Grid.ScrollToRow(index);
        }

        public void ScrollToColumn(int index)
        {
            this.Grid.ScrollToColumn(index);
        }

        /// <summary>
        /// Stops scrolling on both axes of the panel and then on the viewer, so neither side of the
        /// scroll pairing moves afterwards.
        /// </summary>
        public void DisableScrolling()
        {
            this.Grid.CanVerticallyScroll = false;
            this.Grid.CanHorizontallyScroll = false;
            this.GridScrollViewer.DisableScrolling();
        }

        public ColumnList GetColumns()
        {
            return this.Grid.GetColumns();
        }

        /// <summary>
        /// The columns get this host as owner before the panel receives them, so they already refer
        /// to the host when Grid first uses them.
        /// </summary>
        public void SetColumns(ColumnList columns)
        {
            columns.SetOwner(this);
            this.Grid.SetColumns(columns);
        }

        public string GetHeaderText()
        {
            return this.Grid.GetHeaderText();
        }

        public void SetHeaderText(string value)
        {
            this.Grid.SetHeaderText(value);
        }

        public int GetStartRow()
        {
            return this.Grid.GetStartRow();
        }

        public void SetStartRow(int value)
        {
            this.Grid.SetStartRow(value);
        }

        public int GetRowCount()
        {
            return this.Grid.GetRowCount();
        }

        public void SetRowCount(int value)
        {
            this.Grid.SetRowCount(value);
        }

        public int GetColumnCount()
        {
            return this.Grid.GetColumnCount();
        }

        public void SetColumnCount(int value)
        {
            this.Grid.SetColumnCount(value);
        }

        public int GetFrozenRowCount()
        {
            return this.Grid.GetFrozenRowCount();
        }

        public void SetFrozenRowCount(int value)
        {
            this.Grid.SetFrozenRowCount(value);
        }

        /// <summary>
        /// Row indices come back in ascending order because the type is a SortedSet.
        /// </summary>
        public System.Collections.Generic.SortedSet<int> GetSelectedRows()
        {
            return this.Grid.GetSelectedRows();
        }

        public void SetSelectedRows(System.Collections.Generic.SortedSet<int> indices)
        {
            this.Grid.SetSelectedRows(indices);
        }

        public bool HasSelection()
        {
            return Grid.HasSelection();
        }

        public bool IsEditing()
        {
            return Grid.IsEditing();
        }

        public void SelectCell(int row, int column)
        {
            this.Grid.SelectCell(row, column);
        }

        public void CancelEdit()
        {
            this.Grid.CancelEdit();
        }

        /// <summary>
        /// True only when there are no columns (a null or empty list) and also zero rows; for
        /// example 3 columns with 0 rows, or 0 columns with 5 rows, both give false.
        /// </summary>
        public bool IsEmptyGrid()
        {
            return Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.GetColumns()) && GetRowCount() == 0;
        }

        /// <summary>
        /// The formatter takes two cell indices and returns display text, alignment and two brushes
        /// for that cell; the host only stores it on the panel.
        /// </summary>
        public System.Func<int, int, System.Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>> GetCellFormatter()
        {
            return this.Grid.GetCellFormatter();
        }

        public void SetCellFormatter(System.Func<int, int, System.Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>> value)
        {
            this.Grid.SetCellFormatter(value);
        }

        /// <summary>
        /// Like the other callback Get/Set pairs below, this stores and returns a delegate on the
        /// panel; the host never invokes these delegates itself, so when they run and with which
        /// indices is decided by Grid.
        /// </summary>
        public System.Func<int, int, bool> GetCellEditable()
        {
            return this.Grid.GetCellEditable();
        }

        public void SetCellEditable(System.Func<int, int, bool> value)
        {
            this.Grid.SetCellEditable(value);
        }

        public System.Func<int, System.Windows.Media.Brush> GetRowBrush()
        {
            return this.Grid.GetRowBrush();
        }

        public void SetRowBrush(System.Func<int, System.Windows.Media.Brush> value)
        {
            this.Grid.SetRowBrush(value);
        }

        public System.Action<int, int> GetCellClickAction()
        {
            return this.Grid.GetCellClickAction();
        }

        public void SetCellClickAction(System.Action<int, int> value)
        {
            this.Grid.SetCellClickAction(value);
        }

        public System.Action<int, int> GetCellDoubleClickAction()
        {
            return this.Grid.GetCellDoubleClickAction();
        }

        public void SetCellDoubleClickAction(System.Action<int, int> value)
        {
            this.Grid.SetCellDoubleClickAction(value);
        }

        public System.Func<int, int, bool> GetCellSelectable()
        {
            return this.Grid.GetCellSelectable();
        }

        public void SetCellSelectable(System.Func<int, int, bool> value)
        {
            this.Grid.SetCellSelectable(value);
        }

        public System.Action GetLoadedAction()
        {
            return this.Grid.GetLoadedAction();
        }

        public void SetLoadedAction(System.Action value)
        {
            this.Grid.SetLoadedAction(value);
        }

        public System.Action GetUnloadedAction()
        {
            return this.Grid.GetUnloadedAction();
        }

        public void SetUnloadedAction(System.Action value)
        {
            this.Grid.SetUnloadedAction(value);
        }

        public System.Action<int> GetRowActivatedAction()
        {
            return this.Grid.GetRowActivatedAction();
        }

        public void SetRowActivatedAction(System.Action<int> value)
        {
            this.Grid.SetRowActivatedAction(value);
        }

        public System.Action<int> GetRowSelectedAction()
        {
            return this.Grid.GetRowSelectedAction();
        }

        public void SetRowSelectedAction(System.Action<int> value)
        {
            this.Grid.SetRowSelectedAction(value);
        }

        public System.Action GetRefreshAction()
        {
            return this.Grid.GetRefreshAction();
        }

        public void SetRefreshAction(System.Action value)
        {
            this.Grid.SetRefreshAction(value);
        }

        public System.Action GetSortAction()
        {
            return this.Grid.GetSortAction();
        }

        public void SetSortAction(System.Action value)
        {
            this.Grid.SetSortAction(value);
        }

        /// <summary>
        /// The rows provider maps a list of row indices to an untyped sequence; the host passes it
        /// through unchanged.
        /// </summary>
        public System.Func<System.Collections.Generic.List<int>, System.Collections.IEnumerable> GetRowsProvider()
        {
            return this.Grid.GetRowsProvider();
        }

        public void SetRowsProvider(System.Func<System.Collections.Generic.List<int>, System.Collections.IEnumerable> value)
        {
            this.Grid.SetRowsProvider(value);
        }

        public System.Action<System.Collections.Generic.List<Morph.Controls.DataGrid.DataGridColumn>, int> GetColumnsReorderAction()
        {
            return this.Grid.GetColumnsReorderAction();
        }

        public void SetColumnsReorderAction(System.Action<System.Collections.Generic.List<Morph.Controls.DataGrid.DataGridColumn>, int> value)
        {
            this.Grid.SetColumnsReorderAction(value);
        }

        public System.Action GetCopyAction()
        {
            return this.Grid.GetCopyAction();
        }

        public void SetCopyAction(System.Action value)
        {
            this.Grid.SetCopyAction(value);
        }

        public System.Action GetPasteAction()
        {
            return this.Grid.GetPasteAction();
        }

        public void SetPasteAction(System.Action value)
        {
            this.Grid.SetPasteAction(value);
        }

        public System.Func<int, bool> GetRowFilter()
        {
            return this.Grid.GetRowFilter();
        }

        public void SetRowFilter(System.Func<int, bool> value)
        {
            this.Grid.SetRowFilter(value);
        }

        public System.Action<int> GetRowDeleteAction()
        {
            return this.Grid.GetRowDeleteAction();
        }

        public void SetRowDeleteAction(System.Action<int> value)
        {
            this.Grid.SetRowDeleteAction(value);
        }

        public System.Action<System.Windows.Media.DrawingContext, int, int, System.Windows.Rect> GetCellRenderer()
        {
            return this.Grid.GetCellRenderer();
        }

        public void SetCellRenderer(System.Action<System.Windows.Media.DrawingContext, int, int, System.Windows.Rect> value)
        {
            this.Grid.SetCellRenderer(value);
        }

        public System.Func<int, int, bool> GetCellValidator()
        {
            return this.Grid.GetCellValidator();
        }

        public void SetCellValidator(System.Func<int, int, bool> value)
        {
            this.Grid.SetCellValidator(value);
        }

        /// <summary>
        /// Each colour pair below reads and writes the value on the panel; setting one here changes
        /// Grid's state directly, with no copy held by the host.
        /// </summary>
        public System.Windows.Media.Color GetGridLineColor()
        {
            return this.Grid.GetGridLineColor();
        }

        public void SetGridLineColor(System.Windows.Media.Color value)
        {
            this.Grid.SetGridLineColor(value);
        }

        public System.Windows.Media.Color GetSelectionColor()
        {
            return this.Grid.GetSelectionColor();
        }

        public void SetSelectionColor(System.Windows.Media.Color value)
        {
            this.Grid.SetSelectionColor(value);
        }

        public System.Windows.Media.Color GetHoverColor()
        {
            return this.Grid.GetHoverColor();
        }

        public void SetHoverColor(System.Windows.Media.Color value)
        {
            this.Grid.SetHoverColor(value);
        }

        public System.Windows.Media.Color GetHeaderColor()
        {
            return this.Grid.GetHeaderColor();
        }

        public void SetHeaderColor(System.Windows.Media.Color value)
        {
            this.Grid.SetHeaderColor(value);
        }

        public System.Windows.Media.Color GetBorderColor()
        {
            return this.Grid.GetBorderColor();
        }

        public void SetBorderColor(System.Windows.Media.Color value)
        {
            this.Grid.SetBorderColor(value);
        }

        public System.Windows.Media.Color GetBackgroundColor()
        {
            return this.Grid.GetBackgroundColor();
        }

        public void SetBackgroundColor(System.Windows.Media.Color value)
        {
            this.Grid.SetBackgroundColor(value);
        }

        public System.Windows.Media.Color GetAlternateRowColor()
        {
            return this.Grid.GetAlternateRowColor();
        }

        public void SetAlternateRowColor(System.Windows.Media.Color value)
        {
            this.Grid.SetAlternateRowColor(value);
        }

        public System.Windows.Media.Color GetFocusColor()
        {
            return this.Grid.GetFocusColor();
        }

        public void SetFocusColor(System.Windows.Media.Color value)
        {
            this.Grid.SetFocusColor(value);
        }

        public System.Windows.Media.Color GetActiveCellColor()
        {
            return this.Grid.GetActiveCellColor();
        }

        public void SetActiveCellColor(System.Windows.Media.Color value)
        {
            this.Grid.SetActiveCellColor(value);
        }

        public System.Windows.Media.Color GetSortIndicatorColor()
        {
            return this.Grid.GetSortIndicatorColor();
        }

        public void SetSortIndicatorColor(System.Windows.Media.Color value)
        {
            this.Grid.SetSortIndicatorColor(value);
        }

        public System.Windows.Media.Color GetFrozenColumnColor()
        {
            return this.Grid.GetFrozenColumnColor();
        }

        public void SetFrozenColumnColor(System.Windows.Media.Color value)
        {
            this.Grid.SetFrozenColumnColor(value);
        }

        public System.Windows.Media.Color GetTotalsColor()
        {
            return this.Grid.GetTotalsColor();
        }

        public void SetTotalsColor(System.Windows.Media.Color value)
        {
            this.Grid.SetTotalsColor(value);
        }

        public System.Windows.Media.Color GetDisabledColor()
        {
            return this.Grid.GetDisabledColor();
        }

        public void SetDisabledColor(System.Windows.Media.Color value)
        {
            this.Grid.SetDisabledColor(value);
        }

        /// <summary>
        /// A few settings are exposed as properties rather than Get/Set pairs; they still read and
        /// write the panel on every access, so there is no cached value to fall out of step.
        /// </summary>
        public bool EnableColumnSorting
        {
            get { return Grid.GetEnableColumnSorting(); }
            set { Grid.SetEnableColumnSorting(value); }
        }

        public bool EnableColumnResizing
        {
            get { return Grid.GetEnableColumnResizing(); }
            set { Grid.SetEnableColumnResizing(value); }
        }

        public bool EnableRowSelection
        {
            get { return Grid.GetEnableRowSelection(); }
            set { Grid.SetEnableRowSelection(value); }
        }

        /// <summary>
        /// Integer default row height kept on the panel, separate from the double-valued RowHeight
        /// property further down.
        /// </summary>
        public int GetDefaultRowHeight()
        {
            return this.Grid.GetDefaultRowHeight();
        }

        public void SetDefaultRowHeight(int value)
        {
            this.Grid.SetDefaultRowHeight(value);
        }

        public bool GetShowGridLines()
        {
            return this.Grid.GetShowGridLines();
        }

        public void SetShowGridLines(bool value)
        {
            this.Grid.SetShowGridLines(value);
        }

        public bool ShowRowHeaders
        {
            get { return Grid.GetShowRowHeaders(); }
            set { Grid.SetShowRowHeaders(value); }
        }

        public bool GetAllowMultiSelect()
        {
            return this.Grid.GetAllowMultiSelect();
        }

        public void SetAllowMultiSelect(bool value)
        {
            this.Grid.SetAllowMultiSelect(value);
        }

        public bool ShowVerticalLines
        {
            get { return Grid.GetShowVerticalLines(); }
            set { Grid.SetShowVerticalLines(value); }
        }

        public bool ShowHeaders
        {
            get { return Grid.GetShowHeaders(); }
            set { Grid.SetShowHeaders(value); }
        }

        public System.Windows.Controls.ContextMenu HeaderContextMenu
        {
            get { return Grid.GetHeaderContextMenu(); }
            set { Grid.SetHeaderContextMenu(value); }
        }

        public System.Windows.Controls.ContextMenu RowContextMenu
        {
            get { return Grid.GetRowContextMenu(); }
            set { Grid.SetRowContextMenu(value); }
        }

        public string GetEmptyMessage()
        {
            return this.Grid.GetEmptyMessage();
        }

        public void SetEmptyMessage(string value)
        {
            this.Grid.SetEmptyMessage(value);
        }

        /// <summary>
        /// Tooltip text, hidden columns and search text can be read through the host but have no
        /// setter here.
        /// </summary>
        public string GetTooltipText()
        {
            return this.Grid.GetTooltipText();
        }

        public string[] GetHiddenColumns()
        {
            return this.Grid.GetHiddenColumns();
        }

        public string GetSearchText()
        {
            return this.Grid.GetSearchText();
        }

        /// <summary>
        /// Focuses the panel itself rather than the host, which is not a tab stop.
        /// </summary>
        public void FocusGrid()
        {
            this.Grid.Focus();
        }

        /// <summary>
        /// Sets every column's sort indicator to None directly on the column objects returned by
        /// GetColumns, without calling the panel's sort setters.
        /// </summary>
        public void ResetSortIndicators()
        {
            foreach (Morph.Controls.DataGrid.DataGridColumn column in GetColumns())
            {
                column.SortIndicatorType = SortIndicatorKind.None;
            }
        }

        public void SetSortColumn(int column)
        {
            this.Grid.SetSortColumn(column);
        }

        /// <summary>
        /// direction is passed through as an int; the host applies no range check of its own.
        /// </summary>
        public void SetSortColumnAndDirection(int column, int direction)
        {
            this.Grid.SetSortColumnAndDirection(column, direction);
        }

        public int GetFirstVisibleRow()
        {
            return this.Grid.GetFirstVisibleRow();
        }

        public int GetLastVisibleRow()
        {
            return this.Grid.GetLastVisibleRow();
        }

        public int GetFirstVisibleColumn()
        {
            return this.Grid.GetFirstVisibleColumn();
        }

        public int GetLastVisibleColumn()
        {
            return this.Grid.GetLastVisibleColumn();
        }

        public int GetHoveredRow()
        {
            return this.Grid.GetHoveredRow();
        }

        public int GetHoveredColumn()
        {
            return this.Grid.GetHoveredColumn();
        }

        public double RowHeight
        {
            get { return Grid.GetRowHeight(); }
            set { Grid.SetRowHeight(value); }
        }

        public double GetHeaderHeight()
        {
            return this.Grid.GetHeaderHeight();
        }

        /// <summary>
        /// ActualWidth and ActualHeight are the panel's rendered size, which WPF reports as 0 until
        /// the first layout pass has run.
        /// </summary>
        public double GetViewportWidth()
        {
            return this.Grid.ActualWidth;
        }

        public double GetViewportHeight()
        {
            return this.Grid.ActualHeight;
        }

        /// <summary>
        /// The extent is the full scrollable size of the panel's content and can exceed the
        /// viewport; in usual WPF scrolling an extent of 800 with a viewport of 300 allows offsets
        /// from 0 to 500.
        /// </summary>
        public double GetContentWidth()
        {
            return this.Grid.ExtentWidth;
        }

        public double GetContentHeight()
        {
            return this.Grid.ExtentHeight;
        }

        /// <summary>
        /// Read-only here; the offset changes through the ScrollTo methods or the viewer, and it is
        /// read from the panel rather than from GridScrollViewer.
        /// </summary>
        public double HorizontalOffset
        {
            get
            {
                return Grid.HorizontalOffset;
            }
        }

        public double VerticalOffset
        {
            get
            {
                return Grid.VerticalOffset;
            }
        }

        public double GetColumnOffset(int index)
        {
            return this.Grid.GetColumnOffset(index);
        }

        public double GetScrollStep()
        {
            return this.Grid.GetScrollStep();
        }

        /// <summary>
        /// Returns the system-wide scroll bar size, not a measurement of this viewer's bar, so the
        /// value is the same whether or not a bar is currently shown.
        /// </summary>
        public double GetVerticalScrollBarWidth()
        {
            return System.Windows.SystemParameters.VerticalScrollBarWidth;
        }

        public double GetHorizontalScrollBarHeight()
        {
            return System.Windows.SystemParameters.HorizontalScrollBarHeight;
        }

        /// <summary>
        /// The protected virtual raisers let a subclass intercept each event; the null-conditional
        /// invoke does nothing when no handler is attached, and the host replaces the original
        /// sender.
        /// </summary>
        protected virtual void OnDataGridMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            this._DataGridMouseDown?.Invoke(this, e);
        }

        protected virtual void OnHostMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            this._HostMouseDown?.Invoke(this, e);
        }

        protected virtual void OnGridMouseScrollWheel(System.Windows.Controls.ScrollChangedEventArgs e)
        {
            this._GridMouseScrollWheel?.Invoke(this, e);
        }

        protected virtual void OnHostMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            this._HostMouseUp?.Invoke(this, e);
        }

        /// <summary>
        /// Re-raises a viewer mouse-down as HostMouseDown, so it covers presses wherever the viewer
        /// receives them, not only those on the panel.
        /// </summary>
        private void GridScrollViewer_MouseDown(
            object sender
            , System.Windows.Input.MouseButtonEventArgs e)
        {
            this.OnHostMouseDown(e);
        }

        /// <summary>
        /// Forwards each viewer ScrollChanged as GridScrollChanged, including those caused by
        /// extent or viewport changes.
        /// </summary>
        private void GridScrollViewer_ScrollChanged(
            object sender
            , System.Windows.Controls.ScrollChangedEventArgs e)
        {
            this.OnGridMouseScrollWheel(e);
        }

        /// <summary>
        /// Forwards the panel's tunnelling mouse-down as DataGridMouseDown, ahead of the panel's
        /// own bubbling handlers.
        /// </summary>
        private void Grid_PreviewMouseDown(
            object sender
            , System.Windows.Input.MouseButtonEventArgs e)
        {
            this.OnDataGridMouseDown(e);
        }
    }
}
