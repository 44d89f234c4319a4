/*
 * Wraps a VirtualGrid2 inside a scroll host and exposes it through properties and get/set method
 * pairs that forward straight to the grid, often to a grid member with a different name. Apart
 * from the grid and scroller, the host stores only a binding path and an auto-size flag. The
 * binding path, or else the first column's value field, decides which value GetSelectedValue reads
 * from the selected row. When the auto-size flag is on, the first column is resized to fill the
 * control after items are set, added or removed, and whenever the control's size changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Represents a light weight data grid control.
    /// </summary>
    internal class GridHost : UserControl
    {
        #region Public Fields

        /// <summary>
        /// Resolved through the localizer once, when the type is first used; because it is a
        /// writable static field, a change to it is seen by every GridHost.
        /// </summary>
        public static string DefaultLabel = Localizer.Localize("Auto Size Columns");

        #endregion Public Fields

        #region Protected Fields

        /// <summary>
        ///  Scrollviewer supporting scrolling for the inner grid.
        /// </summary>
        protected readonly ScrollHost scrollContainer;

        /// <summary>
        /// The inner grid.
        /// </summary>
        protected readonly VirtualGrid2 grid = new VirtualGrid2();

        #endregion Protected Fields

        #region Private Fields

        /// <summary>
        /// Flag indicating if the first column is automatically sized to fill the control.
        /// </summary>
        private bool _autoSizeColumns;

        /// <summary>
        /// Starts empty, so GetSelectedValue falls back to the first column's value field until
        /// SetBindingPath supplies a non-empty path.
        /// </summary>
        private string _bindingPath = string.Empty;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GridHost"/> class.
        /// </summary>
        public GridHost()
            : base()
        {
            // The wrapper itself is skipped in tab navigation; focus is meant to go to the inner
            // grid, as FocusGrid does.
            IsTabStop = false;

            // The grid becomes the scroller's content, with both scrollbars set to Auto;
            // IsHorizontalScrollVisible later compares against this Auto value.
            scrollContainer = ControlFactory.CreateContentScroller(grid, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);

            // The grid is told its scroller; ScrollUp and ScrollDown in this class move the grid's
            // own vertical offset rather than the scroll host.
            grid.ScrollOwner = scrollContainer;

            Content = scrollContainer;
            // FindResource throws if the key cannot be resolved at construction time, so this
            // resource must be reachable from the control or the application resources.
            Background = (Brush)FindResource("morph_color_textbox_background");

            // The size handler re-applies auto-sizing, because the fill width depends on
            // ActualWidth.
            SizeChanged += GridHost_SizeChanged;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// The scroll step is the grid's row height, so ScrollUp and ScrollDown move by one row:
        /// with a row height of 20 and an offset of 100, ScrollDown sets 120.
        /// </summary>
        public double ScrollStep
        {
            get => grid.GetRowHeight();

            set => grid.SetRowHeight(value);
        }

        /// <summary>
        /// Like the other properties below, this stores nothing itself; each read goes back to the
        /// grid, so the value is whatever the grid currently reports.
        /// </summary>
        public double ItemSpacing
        {
            get => grid.GetHeaderHeight();

            set => grid.SetHeaderHeight(value);
        }

        public bool HasGridLines
        {
            get => grid.GetHeaderVisible();

            set => grid.SetHeaderVisible(value);
        }

        /// <summary>
        /// Get list of columns in this component.
        /// </summary>
        public ListEntryCollection Columns
        {
            // Returns the grid's live collection, so AddColumn, SetColumns and FitLastColumn all
            // act on the same instance the grid renders.
            get
            {
                return grid.Columns;
            }

            // Replaces the grid's collection object, while SetColumns refills the current one in
            // place; code that kept a reference to the old collection sees only the in-place
            // changes.
            set
            {
                grid.Columns = value;
            }
        }

        public string SearchText
        {
            get => grid.GetTypeAheadPath();

            set => grid.SetTypeAheadPath(value);
        }

        public bool AllowSorting
        {
            get => grid.GetAllowColumnResize();

            set => grid.SetAllowColumnResize(value);
        }

        public bool AllowFiltering
        {
            get => grid.GetSortOnHeaderClick();

            set => grid.SetSortOnHeaderClick(value);
        }

        public bool ShowRowNumbers
        {
            get => grid.GetAllowMultiSelect();

            set => grid.SetAllowMultiSelect(value);
        }

        public bool IsReadOnly
        {
            get => grid.GetShowCheckBoxes();

            set => grid.SetShowCheckBoxes(value);
        }

        public int FrozenColumnCount
        {
            get => grid.GetIconCount();

            set => grid.SetIconCount(value);
        }

        public int HeaderRowCount
        {
            get => grid.GetIconSize();

            set => grid.SetIconSize(value);
        }

        public int PageSize
        {
            get => grid.GetSecondaryIconSize();

            set => grid.SetSecondaryIconSize(value);
        }

        public double RowHeight
        {
            get => grid.GetIconLeftPadding();

            set => grid.SetIconLeftPadding(value);
        }

        public double ColumnSpacing
        {
            get => grid.GetIconRightPadding();

            set => grid.SetIconRightPadding(value);
        }

        public ContextMenu HeaderContextMenu
        {
            get => grid.GetContextMenuOverride();

            set => grid.SetContextMenuOverride(value);
        }

        /// <summary>
        /// Flag indicating if the first column is automatically sized to fill the control.
        /// </summary>
        public bool AutoSizeColumn
        {
            // Setting the flag does not resize anything at once; it takes effect at the next
            // SetItemsSource, UpdateRowState, UpdateRowVisibility or size change.
            get => _autoSizeColumns;

            set => _autoSizeColumns = value;
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// The binding path is read only by GetSelectedValue; null and empty are treated alike, as
        /// no path.
        /// </summary>
        public string GetBindingPath()
        {
            return _bindingPath;
        }

        public void SetBindingPath(string path)
        {
            _bindingPath = path;
        }

        public void SetItemType(Type type)
        {
            grid.SetPropertyGetterType(type);
        }

        public string GetFilterText()
        {
            return grid.GetFontFamilyName();
        }

        public void SetFilterText(string s)
        {
            grid.SetFontFamilyName(s);
        }

        public int GetSortIndex()
        {
            return grid.GetFontSize();
        }

        public void SetSortIndex(int value)
        {
            grid.SetFontSize(value);
        }

        /// <summary>
        /// Get item source used to populate the grid.
        /// </summary>
        public IList GetItemsSource()
        {
            return grid.GetItems();
        }

        /// <summary>
        /// Set item source used to populate the grid.
        /// </summary>
        public void SetItemsSource(IList item_source)
        {
            grid.SetItems(item_source);

            // Auto-sizing runs after the items change because FitLastColumn reserves scrollbar
            // width only when the item count exceeds the visible count.
            HandleAutoSizeColumns();
        }

        public int GetRowCount()
        {
            return grid.GetItemCount();
        }

        public double? GetMaxColumnWidth()
        {
            return grid.GetRowHeightOverride();
        }

        public void SetMaxColumnWidth(double? value)
        {
            grid.SetRowHeightOverride(value);
        }

        /// <summary>
        /// Get row index for currently selected item.
        /// </summary>
        public int GetSelectedIndex()
        {
            return grid.GetSelectedRow();
        }

        public void SetSelectedIndex(int row_index)
        {
            grid.SetSelectedRow(row_index);
        }

        /// <summary>
        /// Gets the value of the binding path, or else of the first column, for the selected row.
        /// </summary>
        public object GetSelectedValue()
        {
            // With no items source, or with a selected index of -1, the method returns null
            // without reading any column.
            if (GetItemsSource() == null || GetSelectedIndex() == -1)
                return null;

            string path = GetBindingPath();

            // When there is no binding path and at least one column exists, the first column's
            // value field is used; with no columns either, the empty or null path goes to the grid
            // unchanged.
            if (string.IsNullOrEmpty(path) && !CollectionUtil.IsListNullOrEmpty(Columns))
            {
                path = Columns[0].GetValueField();
            }

            return grid.GetValue(GetSelectedIndex(), path);
        }

        /// <summary>
        /// Get string representation of the selected value.
        /// </summary>
        public string GetSelectedText()
        {
            object obj = GetSelectedValue();

            // A null value becomes an empty string, so callers never get null from this method.
            return obj == null ? string.Empty : obj.ToString();
        }

        public object GetSelectedItem()
        {
            return grid.GetSelectedItem();
        }

        public void SetSelectedItem(object item)
        {
            grid.SetSelectedItem(item);
        }

        public bool IsItemSelected(bool allowMultiple)
        {
            // The selected item must be non-null and also present in the selected set;
            // GetSelectedItem is called twice, so both calls must agree.
            bool is_selected = GetSelectedItem() != null && GetSelectedItems().Contains(GetSelectedItem());

            // With allowMultiple false, the set must hold exactly one item: a set of three that
            // contains the selected item gives false.
            if (is_selected && !allowMultiple)
            {
                is_selected = GetSelectedItems().Count == 1;
            }

            return is_selected;
        }

        public bool IsSingleSelection()
        {
            return grid.IsSelectedRowHovered();
        }

        public HashSet<object> GetSelectedItems()
        {
            return grid.GetSelectedItems();
        }

        public void SetSelectedItems(HashSet<object> items)
        {
            grid.SetSelectedItems(items);
        }

        public bool HasSelectedItems()
        {
            // Both a null set and an empty set count as having no selection.
            return GetSelectedItems() != null && GetSelectedItems().Count != 0;
        }

        public void SetColumns(List<ColumnSpec> columns)
        {
            // Clears and refills the existing collection rather than replacing it; the items are
            // added in list order, and a null list makes the foreach throw after the clear has
            // already run.
            Columns.Clear();

            foreach (ColumnSpec column in columns)
            {
                Columns.Add(column);
            }
        }

        public void ResetLayout()
        {
            grid.UpdateHoverFromMouse();
        }

        public void RefreshRows()
        {
            grid.SelectAll();
        }

        public void SelectAllRows()
        {
            grid.ClearSelection(true);
        }

        public double GetTotalHeight()
        {
            return grid.GetTotalColumnWidth();
        }

        public static double GetScrollBarWidth()
        {
            // Uses the system-wide vertical scrollbar width, not a measured value from this
            // control's scroller.
            return SystemParameters.VerticalScrollBarWidth;
        }

        /// <summary>
        /// Scrolls up by one step.
        /// </summary>
        public void ScrollUp()
        {
            // No bounds check is done here: an offset of 10 with a step of 20 passes -10 to the
            // grid.
            grid.SetVerticalOffset(grid.VerticalOffset - ScrollStep);
        }

        /// <summary>
        /// Scrolls down by one step.
        /// </summary>
        public void ScrollDown()
        {
            grid.SetVerticalOffset(grid.VerticalOffset + ScrollStep);
        }

        public ListSelectionMode GetSortOrder()
        {
            return grid.GetInteraction();
        }

        public void SetSortOrder(ListSelectionMode mode)
        {
            grid.SetInteraction(mode);
        }

        public bool IsGroupingEnabled()
        {
            return grid.GetIsExtendingSelection();
        }

        public void SetGroupingEnabled(bool value)
        {
            grid.SetIsExtendingSelection(value);
        }

        public bool IsFilterBarVisible()
        {
            return grid.GetFocusRectangleEnabled();
        }

        public void SetFilterBarVisible(bool value)
        {
            grid.SetFocusRectangleEnabled(value);
        }

        public bool IsEditable()
        {
            return grid.GetAllowDrag();
        }

        public void SetEditable(bool value)
        {
            grid.SetAllowDrag(value);
        }

        public string GetSearchQuery()
        {
            return grid.GetCollationName();
        }

        public void SetSearchQuery(string value)
        {
            grid.SetCollationName(value);
        }

        public double GetDefaultWidth()
        {
            return grid.GetTextLeftPadding();
        }

        public void SetDefaultWidth(double value)
        {
            grid.SetTextLeftPadding(value);
        }

        public string[] GetHiddenColumns()
        {
            return grid.GetIconPropertyPaths();
        }

        public void SetHiddenColumns(string[] value)
        {
            grid.SetIconPropertyPaths(value);
        }

        public string[] GetPinnedColumns()
        {
            return grid.GetSecondaryIconPropertyPaths();
        }

        public void SetPinnedColumns(string[] value)
        {
            grid.SetSecondaryIconPropertyPaths(value);
        }

        public void SetAutoScrollEnabled(bool value)
        {
            grid.ResetItems(value);
        }

        public void RefreshFocusVisuals()
        {
            // This also runs on every keyboard-focus change inside the control, through
            // OnIsKeyboardFocusWithinChanged.
            grid.RefreshLayout(true);
        }

        public void ResetSelection()
        {
            grid.ApplySort();
        }

        public Func<int, ImageSource[]> GetCellImages()
        {
            return grid.GetIconsProvider();
        }

        public void SetCellImages(Func<int, ImageSource[]> provider)
        {
            grid.SetIconsProvider(provider);
        }

        /// <summary>
        /// The row-image and cell-image accessors reach the same grid provider, so setting either
        /// one replaces the other.
        /// </summary>
        public Func<int, ImageSource[]> GetRowImages()
        {
            return grid.GetIconsProvider();
        }

        public void SetRowImages(Func<int, ImageSource[]> provider)
        {
            grid.SetIconsProvider(provider);
        }

        public Func<int, int, string> GetCellTextFormatter()
        {
            return grid.GetTooltipProvider();
        }

        public void SetCellTextFormatter(Func<int, int, string> provider)
        {
            grid.SetTooltipProvider(provider);
        }

        public Func<int, double> GetCellWidthProvider()
        {
            return grid.GetOpacityProvider();
        }

        public void SetCellWidthProvider(Func<int, double> provider)
        {
            grid.SetOpacityProvider(provider);
        }

        public Func<int, Brush> GetCellBrushProvider()
        {
            return grid.GetCellBrushProvider();
        }

        public void SetCellBrushProvider(Func<int, Brush> provider)
        {
            grid.SetCellBrushProvider(provider);
        }

        public Func<int, FontStyle> GetCellFontStyleProvider()
        {
            return grid.GetFontStyleProvider();
        }

        public void SetCellFontStyleProvider(Func<int, FontStyle> provider)
        {
            grid.SetFontStyleProvider(provider);
        }

        public Action<int, int> GetCellActionHandler()
        {
            return grid.GetCellClicked();
        }

        public void SetCellActionHandler(Action<int, int> handler)
        {
            grid.SetCellClicked(handler);
        }

        public Action<int> GetRowActionHandler()
        {
            return grid.GetRowClicked();
        }

        public void SetRowActionHandler(Action<int> handler)
        {
            grid.SetRowClicked(handler);
        }

        public Action<int> GetRowClickHandler()
        {
            return grid.GetRowDoubleClicked();
        }

        public void SetRowClickHandler(Action<int> handler)
        {
            grid.SetRowDoubleClicked(handler);
        }

        public Func<int, bool> GetRowPredicate()
        {
            return grid.GetSelectionFilter();
        }

        public void SetRowPredicate(Func<int, bool> predicate)
        {
            grid.SetSelectionFilter(predicate);
        }

        public Action GetEmptyAction()
        {
            return grid.GetSelectionChanged();
        }

        public void SetEmptyAction(Action action)
        {
            grid.SetSelectionChanged(action);
        }

        public Func<int, bool> GetRowVisibilityRule()
        {
            return grid.GetRowSeparatorPredicate();
        }

        public void SetRowVisibilityRule(Func<int, bool> rule)
        {
            grid.SetRowSeparatorPredicate(rule);
        }

        public Func<int, bool> GetRowEnabledRule()
        {
            return grid.GetCheckBoxFilter();
        }

        public void SetRowEnabledRule(Func<int, bool> rule)
        {
            grid.SetCheckBoxFilter(rule);
        }

        public Func<int, ContextMenu> GetRowContextMenuProvider()
        {
            return grid.GetContextMenuProvider();
        }

        public void SetRowContextMenuProvider(Func<int, ContextMenu> provider)
        {
            grid.SetContextMenuProvider(provider);
        }

        public Action GetRefreshAction()
        {
            return grid.GetBeforeSort();
        }

        public void SetRefreshAction(Action action)
        {
            grid.SetBeforeSort(action);
        }

        public Action GetLoadedAction()
        {
            return grid.GetAfterSort();
        }

        public void SetLoadedAction(Action action)
        {
            grid.SetAfterSort(action);
        }

        public Action<DataObject> GetCopyHandler()
        {
            return grid.GetDragDataPopulator();
        }

        public void SetCopyHandler(Action<DataObject> handler)
        {
            grid.SetDragDataPopulator(handler);
        }

        public Action GetPasteAction()
        {
            return grid.GetDragCompleted();
        }

        public void SetPasteAction(Action action)
        {
            grid.SetDragCompleted(action);
        }

        public Func<int, int, FrameworkElement> GetCellElementProvider()
        {
            return grid.GetCellContentProvider();
        }

        public void SetCellElementProvider(Func<int, int, FrameworkElement> provider)
        {
            grid.SetCellContentProvider(provider);
        }

        /// <summary>
        /// Adds a column with the given binding path, header and width.
        /// </summary>
        public void AddColumn(string path, string header, int width)
        {
            // The new column is appended at the end of the live collection; its position among
            // existing columns is not chosen.
            var column = new ColumnSpec(path, header, width);
            Columns.Add(column);
        }

        /// <summary>
        /// Adds a column with the given binding paths, header, width and text alignment.
        /// </summary>
        public void AddColumn(string path, string header, string value_path, int width, TextAlignment text_alignment)
        {
            var column = new ColumnSpec(path, header, value_path, width, text_alignment);
            Columns.Add(column);
        }

        public void SetItemSelected(object item, bool scroll_to_top)
        {
            if (GetItemsSource() != null && item != null)
            {
                // IList.IndexOf gives -1 for an item not in the source, and that -1 is still
                // passed on to EnsureRowVisible.
                int index = GetItemsSource().IndexOf(item);

                // This only scrolls the row into view and does not change the selection; when
                // EnsureRowVisible returns false, a grid redraw is requested.
                if (!grid.EnsureRowVisible(index, scroll_to_top))
                {
                    InvalidateLayout();
                }
            }
        }

        public void SelectItem(object item)
        {
            // SelectAllRows calls grid.ClearSelection(true), so the earlier selection is cleared
            // before the new item is set.
            SelectAllRows();
            SetSelectedItem(item);
            // Scrolls to whatever the grid reports as selected after the set, which may differ
            // from the argument if the grid did not accept it.
            SetItemSelected(GetSelectedItem(), false);
        }

        public int GetVisibleColumnCount()
        {
            // This is the grid's visible row count; FitLastColumn compares it with the item count
            // to decide whether a vertical scrollbar takes up width.
            return grid.GetVisibleRowCount();
        }

        public bool IsHorizontalScrollVisible()
        {
            // Reports true only for Auto; the setter writes only Auto or Disabled, but any other
            // value set elsewhere would read as false.
            return scrollContainer.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto;
        }

        public void SetHorizontalScrollVisible(bool is_visible)
        {
            scrollContainer.HorizontalScrollBarVisibility = is_visible ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
        }

        public string GetEmptyText()
        {
            return grid.GetEmptyText();
        }

        public void SetEmptyText(string text)
        {
            grid.SetEmptyText(text);
        }

        /// <summary>
        /// Explicitly focus on the inner grid so that the scroll viewer does not have primary focus.
        /// </summary>
        public void FocusGrid()
        {
            grid.Focus();
        }

        public double GetColumnWidth(ColumnSpec col, double uniformCellPadding)
        {
            int col_index = grid.Columns.IndexOf(col);

            // Returns -1 when the column is not in the grid's collection; the index overload below
            // passes its index through without this check.
            if (col_index == -1) return -1;

            return grid.MeasureColumnWidth(col_index, uniformCellPadding);
        }

        public double GetColumnWidth(int col_index, double uniformCellPadding)
        {
            return grid.MeasureColumnWidth(col_index, uniformCellPadding);
        }

        public void UpdateRowState(object item, bool first, bool second, bool third, bool fourth)
        {
            grid.AddItem(item, first, second, third, fourth);

            // Adding or removing rows can change whether the item count exceeds the visible rows,
            // so the fill width is recomputed afterwards.
            HandleAutoSizeColumns();
        }

        public void UpdateRowVisibility(object item, bool value)
        {
            grid.RemoveItem(item, value);

            HandleAutoSizeColumns();
        }

        public void SetCellValue(object old_item, object new_item, bool value)
        {
            // Replacing an item leaves the count unchanged, and no auto-size step follows.
            grid.ReplaceItem(old_item, new_item, value);
        }

        public object GetCellValue(object row_item, string columnName)
        {
            return grid.GetValue(row_item, columnName);
        }

        public void InvalidateLayout()
        {
            grid.Redraw();
        }

        public void ResetScrollPosition()
        {
            grid.ClearSortDirections();
        }

        public bool HasPendingEdits()
        {
            return grid.CanMoveSelectionUp();
        }

        public bool CanCopy()
        {
            return grid.CanMoveSelectionDown();
        }

        public void CommitEdits()
        {
            grid.MoveSelectionUp();
        }

        public void CancelEdits()
        {
            grid.MoveSelectionDown();
        }

        /// <summary>
        /// Sizes the first column so that it fills the width of the control.
        /// </summary>
        public void FitLastColumn()
        {
            // Scrollbar width is reserved only when there are more items than visible rows; with
            // no items source the offset is 0.
            double horz_scr_visibility_offset = GetItemsSource() != null && GetItemsSource().Count > GetVisibleColumnCount() ? GetScrollBarWidth() : 0;
            // Requires at least one column. Example: ActualWidth 300, 50 items with 20 visible,
            // scrollbar 17 and borders of 1 each give 300 - 17 - 1 - 1 - 1 = 280.
            Columns[0].Width = ActualWidth - horz_scr_visibility_offset - BorderThickness.Left - BorderThickness.Right - 1;
        }

        #endregion Public Methods

        #region Protected Methods

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            // Focus visuals are refreshed before the base handler runs.
            RefreshFocusVisuals();

            base.OnIsKeyboardFocusWithinChanged(e);
        }

        #endregion Protected Methods

        #region Private Methods

        private void HandleAutoSizeColumns()
        {
            // Both the size handler and the item-changing methods pass through this gate, so
            // turning the flag off stops all automatic resizing.
            if (AutoSizeColumn)
            {
                FitLastColumn();
            }
        }

        /// <summary>
        /// Handle end sizing of columns and rendering.
        /// </summary>
        private void GridHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            HandleAutoSizeColumns();
        }

        #endregion Private Methods
    }
}
