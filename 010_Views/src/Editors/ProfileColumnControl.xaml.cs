/*
 * Shows one dataset field as a profile grid of distinct values with their counts and count bars,
 * lets the user search, toggle value selection, sort and resize, and reports these actions to a
 * host through events. Bind looks the field up in the dataset and takes its ProfileFieldView from
 * the dataset view, creating one if none exists, and then ApplyFilter narrows the lines by the
 * search text and sizes the grid. Selection, filtering and sorting state lives in the field view;
 * after each change the control redraws its borders and count text from that view. SetState picks
 * which child elements are visible, and most operations return early unless the state is Normal.
 * Hosts subscribe through the Add and Remove handler methods, and the protected On methods raise
 * the events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.FSContracts.Profiling.Views;
using SelectionMode = Morph.FSContracts.Profiling.Views.SelectionMode;
using SortOrder = Morph.FSContracts.Profiling.Domain.SortOrder;
using MetaColumn = Morph.FSContracts.MetaColumn;

namespace Editors
{
    internal sealed partial class ProfileColumnControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Holds the value lines, search filter, selection and sort order; it stays null until Bind
        /// finds or creates it, and several methods such as RevertChanges, SelectMode and
        /// GetCellContent use it without a null check.
        /// </summary>
        private ProfileFieldView fieldView;
        private bool isSelected;
        private ProfileDatasetView datasetView;
        private MetaColumn metaColumn;
        private SortOrder sortOrder;
        private SortField sortField;
        /// <summary>
        /// Replaced on every search text change and cancelled by HideBusyIndicator, which stops the
        /// delayed busy indicator from showing once filtering has finished.
        /// </summary>
        private CancellationTokenSource busyCancellation;
        private ViewState viewState;
        /// <summary>
        /// Last pointer position in control coordinates during a grip resize; it holds a value only
        /// between grip MouseDown and MouseUp and is reset after each move, so each delta counts
        /// only the movement since the previous event.
        /// </summary>
        private Point? dragStart;
        /// <summary>
        /// Anchor row for shift-click range selection; only a plain, non-shift toggle moves it, so
        /// repeated shift-clicks all extend from the same anchor.
        /// </summary>
        private int lastClickedRow;

        /// <summary>
        /// Cell background and bar brushes, read through their private getters by GetCellContent
        /// and DrawCell.
        /// </summary>
        private readonly Brush selectedBrush;
        private readonly Brush zeroCountBrush;
        private readonly Brush selectedZeroCountBrush;
        private readonly Brush barBrush;

        /// <summary>
        /// Private events that outside code can reach only through the Add and Remove methods
        /// below, and that are raised only by the matching On methods.
        /// </summary>
        private event EventHandler contentChanged;
        private event EventHandler selectionRequested;
        private event EventHandler dragMoved;
        private event EventHandler filterChanged;
        private event EventHandler sortChanged;
        private event EventHandler widthChanged;

        #endregion Fields

        #region Properties

        public string ColumnName { get; private set; }

        /// <summary>
        /// Setting this also sets the frame's IsSelected, so the frame's look follows the control's
        /// selection state.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                frame.IsSelected = value;
            }
        }

        public ProfileFieldView GetFieldView()
        {
            return fieldView;
        }

        private void SetFieldView(ProfileFieldView value)
        {
            fieldView = value;
        }

        public ViewState GetState()
        {
            return viewState;
        }

        /// <summary>
        /// Normal shows the editing parts but leaves the three borders to UpdateBorders, while
        /// Message and Busy hide them. UpdateBorders then hides all borders, including
        /// appliedBorder, whenever the state is not Normal.
        /// </summary>
        public void SetState(ViewState state)
        {
            viewState = state;
            switch (viewState)
            {
                case ViewState.Normal:
                    WpfUtil.SetVisibility(true, new UIElement[] { searchBox, headerPanel, valueGrid });
                    WpfUtil.SetVisibility(false, new UIElement[] { messageView, busyIndicator });
                    break;
                case ViewState.Message:
                    WpfUtil.SetVisibility(false, new UIElement[] { searchBox, headerPanel, valueGrid, changedBorder, normalBorder });
                    WpfUtil.SetVisibility(true, new UIElement[] { messageView });
                    break;
                case ViewState.Busy:
                    WpfUtil.SetVisibility(false, new UIElement[] { searchBox, headerPanel, valueGrid, messageView, changedBorder, normalBorder });
                    WpfUtil.SetVisibility(true, new UIElement[] { busyIndicator });
                    break;
            }
            UpdateBorders();
        }

        /// <summary>
        /// Grid column 0 holds the values and column 1 holds the counts, and the getters and
        /// setters below assume that layout.
        /// </summary>
        public int GetValueColumnWidth()
        {
            return valueGrid.GetColumns()[0].Width;
        }

        public void SetValueColumnWidth(int width)
        {
            valueGrid.GetColumns()[0].Width = width;
        }

        public int GetCountColumnWidth()
        {
            return valueGrid.GetColumns()[1].Width;
        }

        public void SetCountColumnWidth(int width)
        {
            valueGrid.GetColumns()[1].Width = width;
        }

        public ContextMenu GetContextMenu()
        {
            return frame.ContextMenu;
        }

        public void SetContextMenu(ContextMenu menu)
        {
            frame.ContextMenu = menu;
        }

        private Brush GetSelectedBrush()
        {
            return selectedBrush;
        }

        private Brush GetZeroCountBrush()
        {
            return zeroCountBrush;
        }

        private Brush GetSelectedZeroCountBrush()
        {
            return selectedZeroCountBrush;
        }

        private Brush GetBarBrush()
        {
            return barBrush;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Asks the host for selection before the base mouse handling runs, so the host can mark
        /// this column selected before the click is processed.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (!IsSelected)
            {
                OnSelectionRequested(EventArgs.Empty);
            }
            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// A null dataset or an empty name only clears the selection and keeps the earlier binding.
        /// An unknown field returns with nothing changed. A missing index returns after metaColumn
        /// and datasetView have already been replaced. SingleOrDefault throws if two field views
        /// share the name.
        /// </summary>
        public void Bind(string fieldName, Dataset dataset, ProfileDatasetView view)
        {
            if (dataset == null || string.IsNullOrEmpty(fieldName))
            {
                ClearSelection();
                return;
            }

            FSharpOption<Field> field = dataset.FindField(fieldName);
            if (OptionExt.IsNone(field))
            {
                return;
            }

            metaColumn = field.Value.MetaColumn;
            datasetView = view;

            FSharpOption<int> fieldIndex = dataset.FindFieldIndex(fieldName);
            if (OptionExt.IsNone(fieldIndex))
            {
                return;
            }

            SetFieldView(datasetView.GetProfileFieldViews().SingleOrDefault(f => f.Field.Name == fieldName));
            if (GetFieldView() == null)
            {
                SetFieldView(datasetView.CreateProfileFieldView(fieldIndex.Value, CancellationToken.None));
            }

            // Only clears the arrows; sorting the field view happens in UpdateSortIndicators.
            valueGrid.ResetSortIndicators();
            ApplyFilter();
            UpdateBorders();
        }

        /// <summary>
        /// The changed and applied borders can show together. For example, with pending changes and
        /// an applied selection both appear and normalBorder is hidden, while normalBorder shows
        /// only when neither is true.
        /// </summary>
        private void UpdateBorders()
        {
            if (GetState() == ViewState.Normal && GetFieldView() != null)
            {
                bool hasApplied = GetFieldView().HasAppliedSelection;
                bool hasChanges = GetFieldView().HasChanges();
                WpfUtil.SetVisibility(hasChanges, new UIElement[] { changedBorder });
                WpfUtil.SetVisibility(hasApplied, new UIElement[] { appliedBorder });
                WpfUtil.SetVisibility(!hasChanges && !hasApplied, new UIElement[] { normalBorder });
                return;
            }
            WpfUtil.SetVisibility(false, new UIElement[] { changedBorder, appliedBorder, normalBorder });
        }

        /// <summary>
        /// Filters the field view's lines by the search text, then sets the grid's row count to the
        /// filtered Length. The grid's own row selection is cleared because row indices shift after
        /// filtering. Without a field view, only the grid's display flags are reset.
        /// </summary>
        public void ApplyFilter()
        {
            if (GetState() != ViewState.Normal)
            {
                return;
            }

            if (GetFieldView() != null)
            {
                GetFieldView().Filter(searchBox.Text, CancellationToken.None);
                valueGrid.SetRowCount(GetFieldView().Length);
                valueGrid.ClearSelection();
            }
            else
            {
                valueGrid.ApplyDisplayFlags(false, true);
            }
            UpdateCountText();
        }

        /// <summary>
        /// An applied selection writes the summary text and tooltip and then returns, so
        /// valueCountText and the unique marker are left as they were. Otherwise the line count and
        /// unique marker are refreshed. Both number formats come from the same string table entry.
        /// </summary>
        private void UpdateCountText()
        {
            if (GetState() == ViewState.Normal && GetFieldView() != null)
            {
                if (GetFieldView().HasAppliedSelection)
                {
                    string summary = GetFieldView().AppliedSelectionCount.ToString(StringTable.bgw(1647239960))
                        + StringTable.bgw(1647276651)
                        + GetFieldView().Length.ToString(StringTable.bgw(1647239960));
                    summaryTextBox.Text = summary;
                    infoImage.ToolTip = StringTable.bgw(1647294031) + summary;
                    return;
                }
                valueCountText.Text = StringTable.bgw(1647197929) + GetFieldView().Length.ToString(StringTable.bgw(1647239960));
                WpfUtil.SetVisibility(GetFieldView().IsUnique, new UIElement[] { uniqueText });
            }
        }

        /// <summary>
        /// Records the column name, the control and column widths, and the sort setting; sort
        /// values other than Value/Count or Asc/Desc leave the filter's defaults. With
        /// includeValues, the value of each selected line among the filtered lines is added. For
        /// example, with five lines and rows 1 and 3 selected, Values gets two entries.
        /// </summary>
        public Filter BuildFilter(bool includeValues)
        {
            Filter filter = new Filter
            {
                ColumnName = ColumnName,
                Width = (int)this.Width,
                ValueColumnWidth = GetValueColumnWidth(),
                CountColumnWidth = GetCountColumnWidth()
            };

            if (sortField == SortField.Value)
            {
                filter.SortColumn = FilterSortColumn.Value;
            }
            else if (sortField == SortField.Count)
            {
                filter.SortColumn = FilterSortColumn.Count;
            }

            if (sortOrder == SortOrder.Asc)
            {
                filter.SortOrder = SortOrderWithNone.Asc;
            }
            else if (sortOrder == SortOrder.Desc)
            {
                filter.SortOrder = SortOrderWithNone.Desc;
            }

            if (includeValues && GetState() == ViewState.Normal && GetFieldView() != null)
            {
                for (int row = 0; row < GetFieldView().Length; row++)
                {
                    if (GetFieldView().IsSelected(row))
                    {
                        filter.Values.Add(GetFieldView().GetLine(row).Value);
                    }
                }
            }
            return filter;
        }

        public void SelectCells(CellSet cells)
        {
            // A null or empty cell set, a non-Normal state or a missing field view does nothing;
            // borders and count text are not refreshed here.
            if (GetState() == ViewState.Normal && GetFieldView() != null && cells != null && cells.Count > 0)
            {
                // Linear scan of all filtered lines; every row whose value is in the cell set is
                // passed as one NewRows selection.
                List<int> rows = new List<int>();
                for (int row = 0; row < GetFieldView().Length; row++)
                {
                    if (cells.Contains(GetFieldView().GetLine(row).Value))
                    {
                        rows.Add(row);
                    }
                }
                GetFieldView().Select(SelectionMode.NewRows(rows.ToArray()), CancellationToken.None);
            }
        }

        public bool ApplyChanges()
        {
            // Short-circuit evaluation means Apply is called only in Normal state with a dataset
            // view bound, and the result is whatever Apply returns.
            return GetState() == ViewState.Normal && datasetView != null && datasetView.Apply(GetFieldView(), CancellationToken.None);
        }

        /// <summary>
        /// Clears the grid's own selection so the display is redrawn from the field view's
        /// selection, then refreshes borders and count text.
        /// </summary>
        public void Refresh()
        {
            valueGrid.ClearSelection();
            UpdateBorders();
            UpdateCountText();
        }

        /// <summary>
        /// Has no state or null check, unlike ClearSelection, so it needs a bound field view.
        /// </summary>
        public void RevertChanges()
        {
            GetFieldView().Revert();
            valueGrid.ClearSelection();
            UpdateBorders();
        }

        public void ClearSelection()
        {
            if (GetState() != ViewState.Normal)
            {
                return;
            }

            if (GetFieldView() != null)
            {
                GetFieldView().Select(SelectionMode.UnselectAll, CancellationToken.None);
            }
            valueGrid.ApplyDisplayFlags(false, true);
        }

        /// <summary>
        /// Returns text, alignment, background and a fourth brush that is always null. Rows outside
        /// the filtered range give empty left-aligned text. Column 0 formats the value with the
        /// column's format and a null culture. Any other column shows the count right-aligned.
        /// </summary>
        private Tuple<string, TextAlignment, Brush, Brush> GetCellContent(int column, int row)
        {
            if (NumberUtil.IsBetween(row, 0, GetFieldView().Length - 1, true, true))
            {
                ProfileLine line = GetFieldView().GetLine(row);
                if (column == 0)
                {
                    Brush background = null;
                    bool selected = GetFieldView().IsSelected(row);
                    bool zeroCount = line.Count == 0;
                    bool selectedZeroCount = selected & zeroCount;
                    // Priority is selected-with-zero-count, then selected, then zero count; an
                    // unselected line with a nonzero count gets no background.
                    if (selectedZeroCount)
                    {
                        background = GetSelectedZeroCountBrush();
                    }
                    else if (selected)
                    {
                        background = GetSelectedBrush();
                    }
                    else if (zeroCount)
                    {
                        background = GetZeroCountBrush();
                    }
                    return new Tuple<string, TextAlignment, Brush, Brush>(
                        ContractsUtil.GetCellText(line.Value, metaColumn.Format, (CultureInfo)null),
                        ContractsUtil.GetCellAlignment(line.Value),
                        background,
                        null);
                }
                return new Tuple<string, TextAlignment, Brush, Brush>(line.Count.ToString(), TextAlignment.Right, null, null);
            }
            return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
        }

        /// <summary>
        /// Acts on the hovered row and ignores hovers outside the filtered range. The modifiers
        /// must be exactly Shift, so Ctrl+Shift toggles a single row.
        /// </summary>
        private void ToggleCurrentRow()
        {
            if (!NumberUtil.IsBetween(valueGrid.GetHoveredRow(), 0, GetFieldView().Length - 1, true, true))
            {
                return;
            }

            if (Keyboard.Modifiers == ModifierKeys.Shift && valueGrid.GetHoveredRow() != lastClickedRow)
            {
                // Orders the range ends. For example, anchor 7 and hovered row 2 swap to first 2,
                // last 7 before the list is built with step 1.
                int first = valueGrid.GetHoveredRow();
                int last = lastClickedRow;
                if (first > last)
                {
                    HelperUtil.Swap(ref first, ref last);
                }
                SelectionMode rangeMode = SelectionMode.NewRows(CollectionUtil.IntList(first, last, 1).ToArray());
                GetFieldView().Select(rangeMode, CancellationToken.None);
            }
            else
            {
                // Flips the hovered row's current selection and makes it the new anchor for later
                // shift-clicks.
                SelectionMode rowMode = SelectionMode.NewRow(valueGrid.GetHoveredRow(), !GetFieldView().IsSelected(valueGrid.GetHoveredRow()));
                GetFieldView().Select(rowMode, CancellationToken.None);
                lastClickedRow = valueGrid.GetHoveredRow();
            }
            valueGrid.ClearSelection();
            UpdateBorders();
        }

        /// <summary>
        /// Draws only the count bar, in column 1; rows out of range or an unbound dataset view draw
        /// nothing.
        /// </summary>
        private void DrawCell(DrawingContext context, int column, int row, Rect rectangle)
        {
            if (!NumberUtil.IsBetween(row, 0, GetFieldView().Length - 1, true, true) || datasetView == null)
            {
                return;
            }

            ProfileLine line = GetFieldView().GetLine(row);
            // A TotalCount of zero skips the bar, which avoids dividing by zero.
            if (column == 1 && datasetView.TotalCount > 0)
            {
                // The bar is the line's share of the total, anchored at the right edge. For
                // example, count 25 of 100 in an 80-wide cell gives a 20-wide bar starting at Left
                // + 60.
                double ratio = (double)line.Count / (double)datasetView.TotalCount;
                double width = rectangle.Width * ratio;
                // Clamps so a count above the total cannot draw past the cell.
                NumberUtil.MakeBetween(ref width, 0d, rectangle.Width);
                context.DrawRectangle(GetBarBrush(), null,
                    new Rect(rectangle.Left + rectangle.Width - width, rectangle.Top, width, rectangle.Height));
            }
        }

        /// <summary>
        /// Like RevertChanges, this has no state or null check and relies on a bound field view.
        /// </summary>
        public void SelectMode(SelectionMode mode)
        {
            GetFieldView().Select(mode, CancellationToken.None);
            valueGrid.ClearSelection();
            UpdateBorders();
        }

        /// <summary>
        /// Column 0 sorts by value and any other column by count. A newly chosen field starts
        /// descending, and the same field flips order. For example, count Desc clicked again gives
        /// count Asc, and clicking value then gives value Desc.
        /// </summary>
        private void SortByColumn(int column)
        {
            SortField field = column == 0 ? SortField.Value : SortField.Count;
            if (sortField != field)
            {
                sortOrder = SortOrder.Desc;
            }
            else
            {
                sortOrder = sortOrder == SortOrder.Asc ? SortOrder.Desc : SortOrder.Asc;
            }
            sortField = field;
            // UpdateSortIndicators both sets the arrow and sorts the field view; this method only
            // picks the setting.
            UpdateSortIndicators();
            valueGrid.ClearSelection();
            OnSortChanged(EventArgs.Empty);
        }

        /// <summary>
        /// If either argument is None, the current sort is kept. Nothing is redrawn or sorted here,
        /// so callers follow up with UpdateSortIndicators.
        /// </summary>
        public void ApplySortSetting(FilterSortColumn column, SortOrderWithNone order)
        {
            if (column != FilterSortColumn.None && order != SortOrderWithNone.None)
            {
                sortField = column == FilterSortColumn.Value ? SortField.Value : SortField.Count;
                sortOrder = order == SortOrderWithNone.Asc ? SortOrder.Asc : SortOrder.Desc;
            }
        }

        /// <summary>
        /// Always clears the arrows. It sets one arrow and sorts the field view only when a sort
        /// field and order are set, a field view exists and the state is not Message.
        /// </summary>
        public void UpdateSortIndicators()
        {
            valueGrid.ResetSortIndicators();
            if (sortField != null && sortOrder != null && GetFieldView() != null && GetState() != ViewState.Message)
            {
                int column = sortField == SortField.Value ? 0 : 1;
                if (sortOrder == SortOrder.Asc)
                {
                    valueGrid.GetColumns()[column].SortIndicatorType = SortIndicatorKind.Ascending;
                }
                else if (sortOrder == SortOrder.Desc)
                {
                    valueGrid.GetColumns()[column].SortIndicatorType = SortIndicatorKind.Descending;
                }
                GetFieldView().Sort(new SortSetting(sortField, sortOrder), CancellationToken.None);
            }
        }

        /// <summary>
        /// Shows the indicator only if filtering runs longer than 50 ms. The continuation runs on
        /// the UI thread after the synchronous ApplyFilter has returned and HideBusyIndicator has
        /// cancelled, so the IsCancellationRequested check stops a late show. Cancellation during
        /// the delay throws and is caught.
        /// </summary>
        private async void ShowBusyIndicatorDelayed(CancellationToken token)
        {
            try
            {
                await Task.Delay(50, token);
                if (!token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, new UIElement[] { busyIndicator });
                    WpfUtil.SetVisibility(false, new UIElement[] { headerPanel, valueGrid });
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cancels the pending delayed show and restores the header and grid, whatever state was
        /// set before.
        /// </summary>
        private void HideBusyIndicator()
        {
            busyCancellation.Cancel();
            WpfUtil.SetVisibility(false, new UIElement[] { busyIndicator });
            WpfUtil.SetVisibility(true, new UIElement[] { headerPanel, valueGrid });
        }

        #endregion Methods

        #region User events

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            RevertChanges();
        }

        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            OnFilterChanged(EventArgs.Empty);
        }

        /// <summary>
        /// A new token source is made on each change, and the finally block hides the indicator
        /// even when filtering is cancelled.
        /// </summary>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                busyCancellation = new CancellationTokenSource();
                ShowBusyIndicatorDelayed(busyCancellation.Token);
                ApplyFilter();
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                HideBusyIndicator();
            }
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// Forwards the mouse arguments as the event arguments, so a handler can cast them to read
        /// the pointer position.
        /// </summary>
        private void Header_MouseMove(object sender, MouseEventArgs e)
        {
            OnDragMoved(e);
        }

        /// <summary>
        /// Unselects every value, then tells the host that the filter changed so it can rebuild
        /// filtering from the empty selection.
        /// </summary>
        private void ClearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            SelectMode(SelectionMode.UnselectAll);
            OnFilterChanged(EventArgs.Empty);
        }

        private void SelectAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SelectMode(SelectionMode.All);
        }

        private void SelectPossibleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SelectMode(SelectionMode.Possible);
        }

        private void UnselectAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SelectMode(SelectionMode.UnselectAll);
        }

        private void SelectExcludedMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SelectMode(SelectionMode.Excluded);
        }

        /// <summary>
        /// Capturing the mouse keeps MouseMove events arriving while the pointer is outside the
        /// narrow grip.
        /// </summary>
        private void ResizeGrip_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(this);
            resizeGrip.CaptureMouse();
        }

        private void ResizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragStart.HasValue)
            {
                Point gripPosition = e.GetPosition(resizeGrip);
                // Pinned at minimum or maximum width, moves more than 10 pixels beyond the grip
                // are ignored and dragStart is not advanced, so the width stays pinned until the
                // pointer comes back near the grip.
                if (this.Width == this.MinWidth && gripPosition.X < -10d)
                {
                    return;
                }
                if (this.Width == this.MaxWidth && gripPosition.X > resizeGrip.Width + 10d)
                {
                    return;
                }

                Point position = e.GetPosition(this);
                // For example, width 200 with dragStart.X 190 and the pointer now at 205 gives
                // delta 15 and a new width of 215, which is then clamped to MinWidth..MaxWidth.
                double delta = position.X - dragStart.Value.X;
                double newWidth = this.Width + delta;
                NumberUtil.MakeBetween(ref newWidth, this.MinWidth, this.MaxWidth);
                this.Width = newWidth;
                dragStart = e.GetPosition(this);
            }
        }

        /// <summary>
        /// WidthChanged is raised once at the end of a drag, not on each move.
        /// </summary>
        private void ResizeGrip_MouseUp(object sender, MouseButtonEventArgs e)
        {
            resizeGrip.ReleaseMouseCapture();
            dragStart = null;
            OnWidthChanged(EventArgs.Empty);
        }

        /// <summary>
        /// A grid column resize is reported as the same WidthChanged event as a grip resize, so
        /// hosts handle both width changes in one place.
        /// </summary>
        private void Column_WidthChanged(int column, int width)
        {
            OnWidthChanged(EventArgs.Empty);
        }

        private void Content_Changed(object sender, EventArgs e)
        {
            OnContentChanged(e);
        }

        #endregion User events

        #region Events

        /// <summary>
        /// Each Add method has a matching Remove method; hosts should remove their handlers when
        /// done with the control.
        /// </summary>
        public void AddContentChangedHandler(EventHandler handler)
        {
            contentChanged += handler;
        }

        public void RemoveContentChangedHandler(EventHandler handler)
        {
            contentChanged -= handler;
        }

        public void AddSelectionRequestedHandler(EventHandler handler)
        {
            selectionRequested += handler;
        }

        public void RemoveSelectionRequestedHandler(EventHandler handler)
        {
            selectionRequested -= handler;
        }

        public void AddDragMovedHandler(EventHandler handler)
        {
            dragMoved += handler;
        }

        public void RemoveDragMovedHandler(EventHandler handler)
        {
            dragMoved -= handler;
        }

        public void AddFilterChangedHandler(EventHandler handler)
        {
            filterChanged += handler;
        }

        public void RemoveFilterChangedHandler(EventHandler handler)
        {
            filterChanged -= handler;
        }

        public void AddSortChangedHandler(EventHandler handler)
        {
            sortChanged += handler;
        }

        public void RemoveSortChangedHandler(EventHandler handler)
        {
            sortChanged -= handler;
        }

        public void AddWidthChangedHandler(EventHandler handler)
        {
            widthChanged += handler;
        }

        public void RemoveWidthChangedHandler(EventHandler handler)
        {
            widthChanged -= handler;
        }

        /// <summary>
        /// Each On method uses a null-conditional invoke, so raising with no subscribers does
        /// nothing. The sender is always this control.
        /// </summary>
        protected void OnContentChanged(EventArgs e)
        {
            contentChanged?.Invoke(this, e);
        }

        protected void OnSelectionRequested(EventArgs e)
        {
            selectionRequested?.Invoke(this, e);
        }

        protected void OnDragMoved(EventArgs e)
        {
            dragMoved?.Invoke(this, e);
        }

        protected void OnFilterChanged(EventArgs e)
        {
            filterChanged?.Invoke(this, e);
        }

        protected void OnSortChanged(EventArgs e)
        {
            sortChanged?.Invoke(this, e);
        }

        protected void OnWidthChanged(EventArgs e)
        {
            widthChanged?.Invoke(this, e);
        }

        #endregion Events
    }
}
