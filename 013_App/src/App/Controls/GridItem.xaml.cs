/*
 * A WPF user control presents an IDataset in a ScrollingGridControl named Grid. LoadDataset clears
 * the grid, builds one column per field and sets the row count. Each column's width comes from an
 * index callback, a name callback or the field metadata. The grid then fetches each cell's text,
 * alignment and brushes through CellPresentationExtractor, which reads the stored dataset and the
 * optional format and colour callbacks. Most other members forward getters and setters to the grid
 * or store callbacks in fields, so callbacks that shape columns must be set before LoadDataset
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Cell = Morph.FSContracts.Cell;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

// ReSharper disable InconsistentNaming

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for GridItem.xaml
    /// </summary>
    internal sealed partial class DataGridControl : UserControl
    {
        /// <summary>
        /// Holds the last theme passed to SetGridTheme; GetGridTheme returns this stored value
        /// rather than reading it back from the grid.
        /// </summary>
        private GridTheme _gridTheme;
        /// <summary>
        /// Width callbacks read only inside LoadDataset, one keyed by field name and the next by
        /// column index; when both are set, the index form wins.
        /// </summary>
        private Func<string, int>? _getColumnWidth;
        private Func<int, int>? _getDefaultColumnWidth;
        /// <summary>
        /// Per-cell brush and format overrides read on every CellPresentationExtractor call, so
        /// replacing one affects the next cells the grid asks for.
        /// </summary>
        private Func<int, int, Brush?>? _getCellOverridingBackgroundColour;
        private Func<int, int, Brush?>? _getCellOverridingForegroundColour;
        private Func<int, int, ColumnFormat>? _getCellFormat;
        /// <summary>
        /// Decides per column index whether LoadDataset gives the column a corner indicator; when
        /// null, no column gets one.
        /// </summary>
        private Func<int, bool>? _getColumnNameHasCornerIndicator;
        /// <summary>
        /// The dataset currently shown; it is null after ClearDataset or when LoadDataset is given
        /// null.
        /// </summary>
        private IDataset? _dataset;
        /// <summary>
        /// Multicast delegates built up by the Add and Remove handler methods; each is null while
        /// no handler is registered.
        /// </summary>
        private MouseButtonEventHandler? _mouseButtonHandler;
        private RoutedEventHandler? _routedHandler;

        private static readonly Brush ErrorBrush;
        private static readonly Color PrimaryColor;
        private static readonly Color SecondaryColor;
        private static readonly Color TertiaryColor;
        private static readonly Color QuaternaryColor;
        private static readonly Color AltPrimaryColor;
        private static readonly Color AltSecondaryColor;
        private static readonly Color AltTertiaryColor;
        private static readonly Color AltQuaternaryColor;

        public DataGridControl()
        {
            // The dark palette is applied and CellPresentationExtractor is installed as the grid's
            // per-cell callback, so a new control draws cells from the stored dataset from the
            // start.
            InitializeComponent();

            ApplyDarkTheme(Grid);
            Grid.SetCellEnabledTest( CellPresentationExtractor );
        }

        public void RefreshGrid()
        {
            Grid.ResetScroll();
        }

        /// <summary>
        /// Clears the grid back to blank.
        /// </summary>
        public void ClearDataset()
        {
            // The dataset reference is dropped, and SetScrollFlags(true, true) removes the columns
            // already on the grid.
            SetDataset(null);
            Grid.SetScrollFlags(true, true);
        }

        public void ResetView()
        {
            ClipboardOperations.dkh(Grid);
        }

        public void ToggleLock()
        {
            ClipboardOperations.azc(Grid, true);
        }

        public void ApplyCurrentSelection()
        {
            // The one-element list holds the grid's GetVisibleRowCount result, the same value
            // GetCurrentColumn returns.
            ClipboardOperations.azc(Grid, new List<int> { Grid.GetVisibleRowCount() });
        }

        public async void RefreshAsync()
        {
            // Being async void, this returns to its caller at the first await that has not yet
            // completed, and the caller cannot await it.
            await ClipboardOperations.azc(Grid, true, new List<int> { Grid.GetVisibleRowCount() });
        }

        protected override void OnPreviewKeyDown(KeyEventArgs ev)
        {
            // Modifiers is compared for equality, so Ctrl+C alone matches and Ctrl+Shift+C does
            // not. The event is marked handled only when the copy runs, and the base handler runs
            // either way.
            if (ev.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control && ClipboardOperations.azc(Grid))
            {
                ClipboardOperations.dkg(Grid);
                ev.Handled = true;
            }
            base.OnPreviewKeyDown(ev);
        }

        private void HeaderContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            // Each of the three context menus forwards its Opened event to the handlers added
            // through AddRoutedHandler.
            RaiseRoutedEvent(e);
        }

        private void CornerContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            RaiseRoutedEvent(e);
        }

        private void DataGridContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            RaiseRoutedEvent(e);
        }

        /// <summary>
        /// Builds the (text, alignment, background, foreground) tuple the grid draws for one cell.
        /// </summary>
        private Tuple<string, TextAlignment, Brush?, Brush?> CellPresentationExtractor(int col, int row)
        {
            var dataset = GetDataset();
            if (ContractsUtil.IsCellLocationValid(dataset, col, row))
            {
                // A format callback takes precedence over the format in the field's metadata.
                var format = _getCellFormat != null ? _getCellFormat(col, row) : dataset!.Fields[col].MetaColumn.Format;
                var background = _getCellOverridingBackgroundColour?.Invoke(col, row);
                var foreground = _getCellOverridingForegroundColour?.Invoke(col, row);
                // With neither override set, the whole result comes from CellFormatting, using the
                // default and error brushes.
                if (background == null && foreground == null)
                {
                    return CellFormatting.GetCellTextAndAlignmentColorWithFormat(dataset, format, col, row, GetDefaultBrush(), GetErrorBrush());
                }

                // Once either override is set, text and alignment are worked out here instead. An
                // error cell always gets the error brush as foreground, while the background
                // override is kept. For example, a background override with a null foreground on a
                // non-error cell yields (text, alignment, background, null).
                Cell? cell = ContractsUtil.GetCell(dataset, col, row);
                if (cell != null)
                {
                    var text = ContractsUtil.GetCellText(cell, format, null);
                    var alignment = CellFormatting.GetCellAlignment(cell);
                    return new Tuple<string, TextAlignment, Brush?, Brush?>(text, alignment, background, cell.IsError ? GetErrorBrush() : foreground);
                }
            }
            // Invalid locations, and valid ones whose cell lookup returns null, show as empty
            // left-aligned text with no brushes.
            return new Tuple<string, TextAlignment, Brush?, Brush?>(string.Empty, TextAlignment.Left, null, null);
        }

        public bool HasData()
        {
            // This returns the negation of the grid's IsEmpty result.
            return !Grid.IsEmpty();
        }

        public DataGridColumnCollection Columns => Grid.Columns;

        public int GetRowCount()
        {
            return Grid.GetRowCount();
        }

        public string GetTitle()
        {
            return Grid.GetSearchText();
        }

        public void SetCaption(string name)
        {
            Grid.SetSearchText(name);
        }

        public void SetCurrentRow(int row)
        {
            Grid.SetCellValue(row, null);
        }

        public void SetCurrentCell(int row, int col)
        {
            Grid.SetCellValueRange(row, col, null);
        }

        public int GetCurrentRow()
        {
            // GetCurrentRow reads the grid's GetSelectedCount and GetCurrentColumn reads
            // GetVisibleRowCount; GetCurrentCell and GetCurrentColumnFormat use this same pair.
            return Grid.GetSelectedCount();
        }

        public int GetCurrentColumn()
        {
            return Grid.GetVisibleRowCount();
        }

        public string GetStatusText()
        {
            return Grid.GetStatusText();
        }

        public Cell? GetCurrentCell()
        {
            if (GetDataset() != null)
            {
                // ContractsUtil.GetCell takes (dataset, column, row), as in
                // CellPresentationExtractor, so the column query is passed first.
                return ContractsUtil.GetCell(GetDataset(), Grid.GetVisibleRowCount(), Grid.GetSelectedCount());
            }
            return null;
        }

        public ColumnFormat GetCurrentColumnFormat()
        {
            var dataset = GetDataset();
            var col = Grid.GetVisibleRowCount();
            // The inclusive range check keeps col within 0..Length-1. With three fields, a col of
            // 3 or -1 falls through to default, as does a field whose MetaColumn is null.
            if (dataset != null && dataset.Fields.Length != 0 && NumberUtil.IsBetween(col, 0, dataset.Fields.Length - 1, true, true) && dataset.Fields[col].MetaColumn != null)
            {
                return dataset.Fields[col].MetaColumn.Format;
            }
            return default;
        }

        public SortedSet<int> GetSelectedColumns()
        {
            // The grid's selected-row set is returned as the set of selected column indices.
            return Grid.GetSelectedRows();
        }

        public List<string> GetSelectedColumnNames()
        {
            var retVal = new List<string>();
            // When the grid reports CanSelectAll as false, an empty list comes back instead of the
            // selection.
            if ( !Grid.CanSelectAll() )
                return retVal;
            foreach (var column in Grid.GetSelectedRows())
            {
                retVal.Add( Grid.Columns[ column ].Name );
            }
            return retVal;
        }

        public List<IField> GetSelectedFields()
        {
            var retVal = new List<IField>();
            if ( !Grid.CanSelectAll() )
                return retVal;
            foreach (var column in Grid.GetSelectedRows())
            {
                // Each selected index is used directly on the loaded dataset's Fields, so a
                // dataset must be loaded and the indices must fall within its fields.
                retVal.Add( GetDataset()!.Fields[ column ] );
            }
            return retVal;
        }

        public void MoveColumn(int row, int col)
        {
            Grid.SetCellRange(row, col);
        }

        public bool IsReadOnly()
        {
            return Grid.GetFlagA();
        }

        public void SetSortable(bool value)
        {
            Grid.SetFlagA(value);
        }

        public bool IsSortable()
        {
            return Grid.GetFlagD();
        }

        public void SetMultiSelect(bool value)
        {
            Grid.SetFlagD(value);
        }

        public bool IsMultiSelect()
        {
            return Grid.GetFlagB();
        }

        public void SetAutoSize(bool value)
        {
            Grid.SetFlagB(value);
        }

        public bool HasBorder
        {
            // Only the left edge is read, so a thickness of (0,1,0,1) reports no border. Setting
            // writes 1 or 0 to all four sides.
            get => HostBorder.BorderThickness.Left > 0d;
            set => HostBorder.BorderThickness = new Thickness(value ? 1 : 0);
        }

        public Thickness GetBorderThickness()
        {
            return HostBorder.BorderThickness;
        }

        public void SetBorderThickness(Thickness thickness)
        {
            HostBorder.BorderThickness = thickness;
        }

        public ContextMenu GetCellMenu()
        {
            return Grid.LeftContextMenu;
        }

        public ContextMenu GetHeaderMenu()
        {
            return Grid.RightContextMenu;
        }

        public void SetHeaderMenu(ContextMenu value)
        {
            Grid.RightContextMenu = value;
        }

        public bool HasFrozenColumns()
        {
            return Grid.GetFlagG();
        }

        public void SetFrozenColumns(bool value)
        {
            Grid.SetFlagG(value);
        }

        public bool IsGroupingEnabled()
        {
            return Grid.IsFilterActive();
        }

        public void SetGroupingEnabled(bool value)
        {
            Grid.SetFilterActive(value);
        }

        public GridTheme GetGridTheme()
        {
            return _gridTheme;
        }

        public void SetGridTheme(GridTheme theme)
        {
            _gridTheme = theme;
            GridBinder.acu(Grid, _gridTheme);
        }

        public void SetSortIndicatorByName(string columnName, SortDirection arrowType)
        {
            // When the name lookup returns null, the call does nothing.
            var column = Grid.Columns.ajp(columnName);
            if (column != null)
            {
                column.SortIndicatorType = arrowType;
            }
        }

        public void SetSortIndicator(int column, SortDirection arrowType)
        {
            // Indices outside the current columns are ignored rather than causing an exception.
            if (NumberUtil.IsBetween(column, 0, Grid.Columns.Count - 1, true, true))
            {
                Grid.Columns[column].SortIndicatorType = arrowType;
            }
        }

        public void SetHighlight(int col, HighlightKind highlighting, Color? color)
        {
            // An empty column collection skips the update. Otherwise both the highlight kind and
            // the colour are replaced, and a null colour is stored as given.
            if ( Grid.Columns.Count > 0 && NumberUtil.IsBetween( col, 0, Grid.Columns.Count - 1, true, true ) )
            {
                Grid.Columns[ col ].HighlightType = highlighting;
                Grid.Columns[ col ].HighlightColor = color;
            }
        }

        public MenuItem AddColumnMenuItem(int index, string menuItemHeader, System.Action onClick )
        {
            // The local function adapts the parameterless action to a RoutedEventHandler,
            // discarding the sender and the event arguments. The header and cell variants below
            // use the same pattern on the grid's right and left menus.
            return AddMenuItemPrim(Grid.HeaderContextMenu, index, menuItemHeader, Generate );

            void Generate(object _, RoutedEventArgs __)
            {
                onClick();
            }
        }

        public MenuItem AddHeaderMenuItem(int index, string menuItemHeader, System.Action onClick )
        {
            return AddMenuItemPrim(Grid.RightContextMenu, index, menuItemHeader, Generate );

            void Generate(object _, RoutedEventArgs __)
            {
                onClick();
            }
        }

        public MenuItem AddCellMenuItem(int index, string menuItemHeader, System.Action onClick )
        {
            return AddMenuItemPrim(Grid.LeftContextMenu, index, menuItemHeader, Generate );

            void Generate(object _, RoutedEventArgs __)
            {
                onClick();
            }
        }

        private static MenuItem AddMenuItemPrim( ContextMenu menu, int index, string menuItemHeader, RoutedEventHandler onClick  )
        {
            // The item goes in at index among the menu's current items, so 0 puts it first. It is
            // returned so the caller can change or remove it later.
            var newMenuItem = ControlFactory.acn( menuItemHeader, onClick, null, null, null );

            menu.Items.Insert(index, newMenuItem);

            return newMenuItem;
        }

        public void InsertColumnSeparator(int index)
        {
            // Separators go into the same menus, at the same kind of index, as the matching
            // Add...MenuItem methods.
            Grid.HeaderContextMenu.Items.Insert(index, new Separator());
        }

        public void InsertHeaderSeparator(int index)
        {
            Grid.RightContextMenu.Items.Insert(index, new Separator());
        }

        public void InsertCellSeparator(int index)
        {
            Grid.LeftContextMenu.Items.Insert(index, new Separator());
        }

        private void CopyCellToClipboard(Object sender, RoutedEventArgs rea)
        {
            // Routed-event handlers that hand the grid to ClipboardOperations.
            ClipboardOperations.dkg(Grid);
        }

        private void ExportToExcel(Object sender, RoutedEventArgs rea)
        {
            ClipboardOperations.dki(Grid);
        }

        public Func<string, int>? GetColumnWidthByName()
        {
            return _getColumnWidth;
        }

        /// <summary>
        /// SetCellBackground overloads are chosen by delegate type. This one stores the by-name
        /// width callback that LoadDataset reads, so columns that already exist keep their widths.
        /// </summary>
        public void SetCellBackground(Func<string, int>? value)
        {
            _getColumnWidth = value;
        }

        public Func<int, int>? GetColumnWidthByIndex()
        {
            return _getDefaultColumnWidth;
        }

        /// <summary>
        /// Stores the by-index width callback, which LoadDataset prefers over the by-name one.
        /// </summary>
        public void SetCellBackground(Func<int, int>? value)
        {
            _getDefaultColumnWidth = value;
        }

        public Func<int, int, Brush?>? GetCellBackground()
        {
            return _getCellOverridingBackgroundColour;
        }

        public void SetCellBackground(Func<int, int, Brush?>? value)
        {
            // Stores the background override read by CellPresentationExtractor.
            _getCellOverridingBackgroundColour = value;
        }

        public Func<int, int, Brush?>? GetCellForeground()
        {
            return _getCellOverridingForegroundColour;
        }

        public void SetCanEditValidator(Func<int, int, Brush?>? value)
        {
            // Stores the foreground override; CellPresentationExtractor still uses the error brush
            // for error cells.
            _getCellOverridingForegroundColour = value;
        }

        public Func<int, int, ColumnFormat>? GetFormatProvider()
        {
            return _getCellFormat;
        }

        public void SetCellBackground(Func<int, int, ColumnFormat>? value)
        {
            // Stores the per-cell format callback, which CellPresentationExtractor uses instead of
            // the field metadata format.
            _getCellFormat = value;
        }

        public Func<int, bool>? GetCornerIndicator()
        {
            return _getColumnNameHasCornerIndicator;
        }

        public void SetCellBackground(Func<int, bool>? value)
        {
            // Stores the corner-indicator callback used when LoadDataset builds columns.
            _getColumnNameHasCornerIndicator = value;
        }

        public Func<int, int, Tuple<string, TextAlignment, Brush?, Brush?>>? GetCellContentProvider()
        {
            return Grid.GetCellFormatter();
        }

        public void SetCellBackground(Func<int, int, Tuple<string, TextAlignment, Brush?, Brush?>>? getter)
        {
            // Passes the provider to the same grid setter the constructor used to install
            // CellPresentationExtractor.
            Grid.SetCellEnabledTest(getter);
        }

        public Action<int, int>? GetCellEditedCallback()
        {
            return Grid.GetCellEditAction();
        }

        public void SetCellEditedCallback(Action<int, int>? value)
        {
            Grid.SetCellEditAction(value);
        }

        public Action? GetRefreshCallback()
        {
            return Grid.GetRefreshAction();
        }

        public void SetCellEditedCallback(Action? value)
        {
            // This overload is picked for a parameterless action and hands it to the grid's
            // cell-click action.
            Grid.SetCellClickAction(value);
        }

        public Action? GetSelectionCallback()
        {
            return Grid.GetSortAction();
        }

        public void SetSelectionCallback(Action? value)
        {
            Grid.SetSortAction(value);
        }

        public Action<int>? GetRowCallback()
        {
            return Grid.GetRowIndexAction();
        }

        public void SetCellEditedCallback(Action<int>? value )
        {
            // The single-argument action is handed to the grid's SetCellEditAction.
            Grid.SetCellEditAction(value);
        }

        public Action? GetSortCallback()
        {
            return Grid.GetCopyAction();
        }

        public void SetSortCallback(Action? value)
        {
            Grid.SetCopyAction(value);
        }

        public Action? GetFilterCallback()
        {
            return Grid.GetPasteAction();
        }

        public void SetFilterCallback(Action? value)
        {
            Grid.SetPasteAction(value);
        }

        public Func<int, int, bool>? GetEditValidator()
        {
            return Grid.GetCellCommitTest();
        }

        public void SetCellBackground(Func<int, int, bool>? value)
        {
            Grid.SetCellCommitTest(value);
        }

        public Action? GetResetCallback()
        {
            return Grid.GetReloadAction();
        }

        public void SetResetCallback(Action? value)
        {
            // The reset action is handed to the grid's SetCellEditAction.
            Grid.SetCellEditAction(value);
        }

        public Func<int, int, bool>? GetCanEditValidator()
        {
            return Grid.GetCellEnabledTest();
        }

        public void SetCanEditValidator(Func<int, int, bool>? value)
        {
            // The per-cell bool test goes to the grid's SetCellEnabledTest, the setter name the
            // constructor also calls.
            Grid.SetCellEnabledTest(value);
        }

        public Func<int, int, bool>? GetCanSortValidator()
        {
            return Grid.GetCellHitTest();
        }

        public void SetCanSortValidator(Func<int, int, bool>? value)
        {
            Grid.SetCellHitTest(value);
        }

        public IDataset? GetDataset()
        {
            return _dataset;
        }

        /// <summary>
        /// Kept private so the stored dataset changes only through LoadDataset and ClearDataset.
        /// </summary>
        private void SetDataset(IDataset? dataset)
        {
            _dataset = dataset;
        }

        public void LoadDataset(IDataset? dataset)
        {
            // Clearing first removes the old columns, so the loop below does not append to them.
            this.ClearDataset();
            this.SetDataset(dataset);

            if ( GetDataset() != null )
            {
                var fields = GetDataset()!.Fields;
                for (var col = 0; col <= fields.Length - 1; col++)
                {
                    var field = fields[ col ];
                    int width;
                    // Width order: index callback first, then name callback, then the field's
                    // metadata width. For example, with only a name callback set, the field at
                    // column 2 gets the width the callback returns for that field's name.
                    if (GetColumnWidthByIndex() != null)
                    {
                        width = GetColumnWidthByIndex()!(col);
                    }
                    else if (GetColumnWidthByName() != null)
                    {
                        width = GetColumnWidthByName()!(field.Name);
                    }
                    else
                    {
                        width = field.MetaColumn.Width;
                    }
                    // A missing callback means the column gets no corner indicator.
                    var hasCornerIndicator = GetCornerIndicator()?.Invoke(col) ?? false;
                    var column = new DataGridColumn(field.Name, width) { HasCornerIndicator = hasCornerIndicator };
                    Grid.Columns.Add(column);
                }
                // The row count comes from the dataset's Length; with no dataset it is set to 0,
                // leaving an empty grid.
                Grid.SetRowCount(GetDataset()!.Length);
            }
            else
            {
                Grid.SetRowCount(0);
            }
        }

        public static Brush GetDefaultBrush()
        {
            // The brushes and colours here are static, so every instance draws with the same
            // values.
            return ThemeBrushes.kk();
        }

        public static Brush GetErrorBrush()
        {
            return ErrorBrush;
        }

        public static Color GetPrimaryColor()
        {
            return PrimaryColor;
        }

        public static Color GetSecondaryColor()
        {
            return SecondaryColor;
        }

        public static Color GetTertiaryColor()
        {
            return TertiaryColor;
        }

        public static Color GetQuaternaryColor()
        {
            return QuaternaryColor;
        }

        public static Color GetAltPrimaryColor()
        {
            return AltPrimaryColor;
        }

        public static Color GetAltSecondaryColor()
        {
            return AltSecondaryColor;
        }

        public static Color GetAltTertiaryColor()
        {
            return AltTertiaryColor;
        }

        public static Color GetAltQuaternaryColor()
        {
            return AltQuaternaryColor;
        }

        public static void ApplyLightTheme(ScrollingGridControl grid)
        {
            // The light and dark palettes differ only in which four colours go to the disabled,
            // text, background and sort setters. ResetScroll runs after all four are set.
            grid.SetDisabledColor(GetPrimaryColor());
            grid.SetTextColor(GetSecondaryColor());
            grid.SetBackgroundColor(GetTertiaryColor());
            grid.SetSortColor(GetQuaternaryColor());
            grid.ResetScroll();
        }

        public static void ApplyDarkTheme(ScrollingGridControl grid)
        {
            grid.SetDisabledColor(GetAltPrimaryColor());
            grid.SetTextColor(GetAltSecondaryColor());
            grid.SetBackgroundColor(GetAltTertiaryColor());
            grid.SetSortColor(GetAltQuaternaryColor());
            grid.ResetScroll();
        }

        public void AddMouseButtonHandler( MouseButtonEventHandler handler )
        {
            // Delegate.Combine appends to the invocation list, so adding the same handler twice
            // makes it run twice.
            _mouseButtonHandler = (MouseButtonEventHandler?)Delegate.Combine( _mouseButtonHandler, handler );
        }

        public void RemoveMouseButtonHandler( MouseButtonEventHandler handler )
        {
            // Delegate.Remove drops the last matching registration. Removing a handler that was
            // never added leaves the list unchanged, and removing the only one leaves null.
            _mouseButtonHandler = (MouseButtonEventHandler?)Delegate.Remove( _mouseButtonHandler, handler );
        }

        public void AddRoutedHandler( RoutedEventHandler handler )
        {
            _routedHandler = (RoutedEventHandler?)Delegate.Combine( _routedHandler, handler );
        }

        public void RemoveRoutedHandler( RoutedEventHandler handler )
        {
            _routedHandler = (RoutedEventHandler?)Delegate.Remove( _routedHandler, handler );
        }

        private void RaiseMouseButtonEvent( MouseButtonEventArgs e )
        {
            // Handlers receive this control as the sender, not the inner grid.
            _mouseButtonHandler?.Invoke(this, e);
        }

        private void RaiseRoutedEvent( RoutedEventArgs e )
        {
            _routedHandler?.Invoke(this, e);
        }
    }
}
