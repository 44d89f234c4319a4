using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Interaction logic for FacetListView.xaml.
/// </summary>
internal sealed class FacetListView : UserControl, System.Windows.Markup.IComponentConnector
{
    private static readonly Brush selectedBrush = new SolidColorBrush(Color.FromArgb(
        byte.Parse(ResourceStrings.ResolveString(548505419)),
        byte.Parse(ResourceStrings.ResolveString(548505404)),
        byte.Parse(ResourceStrings.ResolveString(548505437)),
        byte.Parse(ResourceStrings.ResolveString(548505334))));

    private static readonly Brush emptyBrush = new SolidColorBrush(Color.FromArgb(
        byte.Parse(ResourceStrings.ResolveString(548505423)),
        byte.Parse(ResourceStrings.ResolveString(548505419)),
        byte.Parse(ResourceStrings.ResolveString(548505428)),
        byte.Parse(ResourceStrings.ResolveString(548505418))));

    private static readonly Brush selectedEmptyBrush = new SolidColorBrush(Color.FromArgb(
        byte.Parse(ResourceStrings.ResolveString(548505418)),
        byte.Parse(ResourceStrings.ResolveString(548505419)),
        byte.Parse(ResourceStrings.ResolveString(548505384)),
        byte.Parse(ResourceStrings.ResolveString(548505387))));

    private static readonly Brush barBrush = new SolidColorBrush(Color.FromArgb(
        byte.Parse(ResourceStrings.ResolveString(548505333)),
        byte.Parse(ResourceStrings.ResolveString(548505387)),
        byte.Parse(ResourceStrings.ResolveString(548505351)),
        byte.Parse(ResourceStrings.ResolveString(548505378))));

    private ListBasedFacetView facetView;
    private MetaColumn metaColumn;
    private bool useColumnFormat;
    private Func<bool> selectionPredicate;
    private ContextMenu cellContextMenu;
    private int anchorRow = -1;
    private MenuItem selectAboveMenuItem;
    private MenuItem selectBelowMenuItem;
    private EventHandler selectionChanged;
    private EventHandler sorting;
    private EventHandler sorted;
    private bool contentLoaded;
    internal LinkTextBlock allSelectButton;
    internal LinkTextBlock possibleSelectButton;
    internal LinkTextBlock noneSelectButton;
    internal LinkTextBlock excludedSelectButton;
    internal GridHostControl grid;

    /// <summary>
    /// Initializes a new instance of the <see cref="FacetListView"/> class.
    /// </summary>
    public FacetListView()
    {
        InitializeComponent();
        InitializeGrid();
        InitializeContextMenu();
    }

    /// <summary>
    /// Gets the facet view.
    /// </summary>
    /// <returns>A <see cref="ListBasedFacetView"/> object.</returns>
    public ListBasedFacetView GetFacetView() => facetView;

    private void SetFacetView(ListBasedFacetView view) => facetView = view;

    /// <summary>
    /// Gets the column.
    /// </summary>
    /// <returns>A <see cref="MetaColumn"/> object.</returns>
    public MetaColumn GetMetaColumn() => metaColumn;

    /// <summary>
    /// Sets the column.
    /// </summary>
    public void SetMetaColumn(MetaColumn column) => metaColumn = column;

    /// <summary>
    /// Gets or sets a value indicating whether the value texts use the format of the column.
    /// </summary>
    public bool UseColumnFormat
    {
        get => useColumnFormat;
        set => useColumnFormat = value;
    }

    /// <summary>
    /// Determines whether there is an applied selection.
    /// </summary>
    /// <returns><see langword="true"/> if there is an applied selection, otherwise <see langword="false"/>.</returns>
    public bool HasAppliedSelection()
    {
        if (GetFacetView()?.IsInvalid != false)
            return false;
        var fac = GetFacetView().FetchState();
        var apo = fac.AppliedSelectedCount;
        return apo > 0;
    }

    /// <summary>
    /// Determines whether the selection has been changed.
    /// </summary>
    /// <returns><see langword="true"/> if the selection has been changed, otherwise <see langword="false"/>.</returns>
    public bool HasChanges()
    {
        if (GetFacetView()?.IsInvalid != false)
            return false;
        var fac = GetFacetView().FetchState();
        return fac.Changed;
    }

    /// <summary>
    /// Determines whether the filter is active.
    /// </summary>
    /// <returns><see langword="true"/> if the filter is active; otherwise, <see langword="false"/>.</returns>
    public bool IsFiltered()
        => HasAppliedSelection();

    /// <summary>
    /// Gets the selection predicate.
    /// </summary>
    public Func<bool> GetSelectionPredicate()
        => selectionPredicate;

    /// <summary>
    /// Sets the selection predicate.
    /// </summary>
    public void SetSelectionPredicate(Func<bool> predicate)
        => selectionPredicate = predicate;

    /// <summary>
    /// Binds the control to a facet view and a column.
    /// </summary>
    public void Bind(ListBasedFacetView view, MetaColumn column)
    {
        SetFacetView(view);
        SetMetaColumn(column);
        UpdateSortIndicator();
        RefreshGrid();
    }

    /// <summary>
    /// Updates the grid.
    /// </summary>
    public void RefreshGrid()
    {
        if (GetFacetView() != null)
        {
            grid.SetRowCount(GetFacetView().Length);
            grid.Refresh();
        }
        else
        {
            grid.ApplyOptions(false, true);
        }
    }

    /// <summary>
    /// Clears the grid.
    /// </summary>
    public void ClearGrid()
    {
        grid.SetRowCount(0);
        grid.ApplyOptions(false, true);
    }

    /// <summary>
    /// Redraws the grid.
    /// </summary>
    public void Refresh() => grid.Refresh();

    /// <summary>
    /// Applies selection operation.
    /// </summary>
    public void ApplySelection(SelectOperation operation)
    {
        GetFacetView().Select(operation);
        grid.Refresh();
        OnSelectionChanged(EventArgs.Empty);
    }

    public int GetValueColumnWidth() => grid.Columns[0].Width;

    public void SetValueColumnWidth(int width)
    {
        grid.Columns[0].Width = width;
    }

    public int GetCountColumnWidth() => grid.Columns[1].Width;

    public void SetCountColumnWidth(int width)
    {
        grid.Columns[1].Width = width;
    }

    /// <summary>
    /// Gets or sets the caption of column 1.
    /// </summary>
    public string FirstColumnName
    {
        get => grid.Columns[0].Name;
        set => grid.Columns[0].Name = value;
    }

    /// <summary>
    /// Saves the presentation settings of this control.
    /// </summary>
    public ListFacetPresentationInfo GetPresentationInfo() => new()
    {
        ValueColumnWidth = GetValueColumnWidth(),
        CountColumnWidth = GetCountColumnWidth()
    };

    /// <summary>
    /// Loads the presentation settings in this control.
    /// </summary>
    public void ApplyPresentationInfo(FacetPresentationInfo info)
    {
        var fpiLf = info as ListFacetPresentationInfo;

        if (fpiLf != null)
        {
            SetValueColumnWidth(fpiLf.ValueColumnWidth);
            SetCountColumnWidth(fpiLf.CountColumnWidth);
        }
    }

    /// <summary>
    /// Gets the text for the filter summary.
    /// </summary>
    public string FormatSelectionSummary(string format)
    {
        if (GetFacetView() != null && !GetFacetView().IsInvalid && HasAppliedSelection())
        {
            var asq = GetFacetView().FetchState().AppliedSelectedCount;
            var asr = GetFacetView().UnfilteredLength;

            return string.Format(
                format,
                asq == 0 ? ResourceStrings.ResolveString(548643045) : asq.ToString(ResourceStrings.ResolveString(548645810)),
                asr == 0 ? ResourceStrings.ResolveString(548643045) : asr.ToString(ResourceStrings.ResolveString(548645810)));
        }
        return string.Empty;
    }

    private void InitializeContextMenu()
    {
        cellContextMenu = (ContextMenu)FindResource(ResourceStrings.ResolveString(548503643));
        selectAboveMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(cellContextMenu, ResourceStrings.ResolveString(548503627));
        selectBelowMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(cellContextMenu, ResourceStrings.ResolveString(548503662));
    }

    private void OnContextMenuOpened(object sender, RoutedEventArgs e)
    {
        WpfUtil.EnableControls(CanSelectAbove(), selectAboveMenuItem);
        WpfUtil.EnableControls(CanSelectBelow(), selectBelowMenuItem);
    }

    private void OnCopyClick(object sender, RoutedEventArgs e)
        => ClipboardActions.CopyItem(grid);

    private void OnSelectPossibleAboveClick(object sender, RoutedEventArgs e)
    {
        if (!CanSelectAbove())
            return;
        var sor = new SelectOperation.PossibleAbove { Row = grid.GetHeaderRowCount() };
        ApplySelection(sor);
    }

    private void OnSelectPossibleBelowClick(object sender, RoutedEventArgs e)
    {
        if (!CanSelectBelow())
            return;
        var sor = new SelectOperation.PossibleBelow { Row = grid.GetHeaderRowCount() };
        ApplySelection(sor);
    }

    private bool CanSelectAbove() => grid.GetHeaderRowCount() > 0;

    private bool CanSelectBelow() => grid.GetHeaderRowCount() < grid.GetRowCount() - 1;

    /// <summary>
    /// Determines whether the submenu item copy is available.
    /// </summary>
    /// <returns><see langword="true"/> if the submenu item copy is available, otherwise, <see langword="false"/>.</returns>
    public bool HasSelection()
        => HasAppliedSelection();

    /// <summary>
    /// Copies the contents of the selected cells.
    /// </summary>
    public void ShowSelectedCells()
    {
        if (HasSelection())
            ClipboardExporter.CopyCellsAsync(GetFacetView().GetAllSelectedCells(), Window.GetWindow(this));
    }

    private void OnRowClicked()
    {
        if (GetFacetView() == null || GetFacetView().IsInvalid || GetFacetView().IsUpdating)
            return;

        if (!NumberUtil.IsBetween(grid.GetHeaderRowCount(), 0, GetFacetView().Length - 1))
            return;

        if (Mouse.RightButton == MouseButtonState.Pressed)
            return;

        if (Keyboard.Modifiers == ModifierKeys.Shift && anchorRow >= 0 && grid.GetHeaderRowCount() != anchorRow)
        {
            var i1 = grid.GetHeaderRowCount();
            var i2 = anchorRow;

            if (i1 > i2)
                HelperUtil.Swap(ref i1, ref i2);

            var irs = CollectionUtil.IntList(i1, i2);

            var smr = new SelectOperation.ManyRows { RowNumbers = [.. irs] };
            GetFacetView().Select(smr);
        }
        else
        {
            var flo = GetFacetView().GetLine(grid.GetHeaderRowCount());
            
            var sor = new SelectOperation.SingleRow
            {
                Row = grid.GetHeaderRowCount(),
                Selected = !flo.Selected
            };
            GetFacetView().Select(sor);

            anchorRow = grid.GetHeaderRowCount();
        }
        grid.Refresh();

        OnSelectionChanged(EventArgs.Empty);
    }

    private void UpdateCellContextMenu()
    {
        if (grid.GetFooterRowCount() == 0 && grid.GetHeaderRowCount() > -1)
            grid.CellContextMenu = cellContextMenu;
        else
            grid.CellContextMenu = null;
    }

    private Tuple<string, TextAlignment, Brush, Brush> GetCellStyle(int column, int row)
    {
        if (GetFacetView() == null || GetFacetView().IsInvalid || GetFacetView().IsUpdating || GetFacetView().Length < 1 || !NumberUtil.IsBetween(row, 0, GetFacetView().Length - 1))
            return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);

        var flo = GetFacetView().GetLine(row);

        if (column == 0)
        {
            Brush? bsh = null;
            var isSel = flo.Selected;
            var isEmp = flo.Count == 0;
            var isSem = isSel && isEmp;
            if (isSem)
                bsh = GetSelectedEmptyBrush();
            else if (isSel)
                bsh = GetSelectedBrush();
            else if (isEmp)
                bsh = GetEmptyBrush();

            var cft = GetMetaColumn() != null && UseColumnFormat ? GetMetaColumn().Format : ColumnFormat.NoFormat;
            return new Tuple<string, TextAlignment, Brush, Brush>(ContractsUtil.GetCellText(flo.Value, cft), CellFormatting.GetCellAlignment(flo.Value), bsh, null);
        }

        return new Tuple<string, TextAlignment, Brush, Brush>(flo.Count + string.Empty, TextAlignment.Right, null, null);
    }

    private void RenderCellBackground(DrawingContext context, int column, int row, Rect bounds)
    {
        if (GetFacetView() == null || GetFacetView().IsInvalid || GetFacetView().IsUpdating || GetFacetView().Length < 1 || !NumberUtil.IsBetween(row, 0, GetFacetView().Length - 1))
            return;

        var flo = GetFacetView().GetLine(row);

        if (column == 1 && GetFacetView().UnfilteredColumnLength > 0)
        {
            var width = (double)flo.Count / GetFacetView().UnfilteredColumnLength;
            var wid = bounds.Width * width;
            NumberUtil.MakeBetween(ref wid, 0, bounds.Width);
            context.DrawRectangle(GetBarBrush(), null, new Rect(bounds.Left + bounds.Width - wid, bounds.Top, wid, bounds.Height));
        }
    }

    private void InitializeGrid()
    {
        grid.Columns.AddColumn(ResourceStrings.ResolveString(548617303), 120);
        grid.Columns.AddColumn(ResourceStrings.ResolveString(548628981), 80);

        grid.SetCellStyleProvider(GetCellStyle);
        grid.SetBeginEditHandler(UpdateCellContextMenu);
        grid.SetLoadedHandler(OnRowClicked);
        grid.SetCellRenderer(RenderCellBackground);
        grid.SetRowSelectedHandler(OnColumnClicked);
    }

    /// <summary>
    /// Sets the sort indicator.
    /// </summary>
    public void UpdateSortIndicator()
    {
        grid.ResetSortIndicators();
        if (GetFacetView() == null)
            return;

        var bfs = GetFacetView().FetchState();
        var sod = bfs.SortOrder;
        var smd = bfs.SortMode;

        if (smd == FilterSortColumn.None || sod == SortOrderWithNone.None)
            return;

        var col = smd == FilterSortColumn.Value ? 0 : 1;

        if (sod == SortOrderWithNone.Ascending)
            grid.Columns[col].SortIndicatorType = SortIndicator.Ascending;
        else if (sod == SortOrderWithNone.Descending)
            grid.Columns[col].SortIndicatorType = SortIndicator.Descending;
    }

    private async void OnColumnClicked(int column)
    {
        if (GetFacetView() == null)
            return;

        var bfs = GetFacetView().FetchState();
        var sod = bfs.SortOrder;
        var smd = bfs.SortMode;

        var smd2 = column == 0 ? FilterSortColumn.Value : FilterSortColumn.Count;

        SortOrderWithNone sod2;

        // Reset sort order.
        if (smd != smd2)
            sod2 = SortOrderWithNone.Descending;

        // Sort cyclic.
        else
            sod2 = sod == SortOrderWithNone.Ascending ? SortOrderWithNone.Descending : SortOrderWithNone.Ascending;

        if (smd2 == FilterSortColumn.None || sod2 == SortOrderWithNone.None)
            return;

        OnSorting(EventArgs.Empty);

        await GetFacetView().Sort(smd2, sod2);

        UpdateSortIndicator();
        grid.Refresh();

        OnSorted(EventArgs.Empty);
    }

    private void OnSelectAllClick(object sender, RoutedEventArgs e)
        => ApplySelection(new SelectOperation.All());

    private void OnSelectPossibleClick(object sender, RoutedEventArgs e)
        => ApplySelection(new SelectOperation.Possible());

    private void OnSelectNoneClick(object sender, RoutedEventArgs e)
        => ApplySelection(new SelectOperation.None());

    private void OnSelectExcludedClick(object sender, RoutedEventArgs e)
        => ApplySelection(new SelectOperation.Excluded());

    /// <summary>
    /// Occurs when the selection has changed.
    /// </summary>
    public event EventHandler SelectionChanged
    {
        add
        {
            var _handler = selectionChanged;
            EventHandler _newHandler;
            do
            {
                _newHandler = _handler;
                var _mp = Delegate.Combine(_newHandler, value);
                _handler = Interlocked.CompareExchange(ref selectionChanged, (EventHandler)_mp, _newHandler);
            } while (_handler != _newHandler);
        }
        remove
        {
            var _handler = selectionChanged;
            EventHandler _newHandler;
            do
            {
                _newHandler = _handler;
                var _mp = Delegate.Remove(_newHandler, value);
                _handler = Interlocked.CompareExchange(ref selectionChanged, (EventHandler)_mp, _newHandler);
            } while (_handler != _newHandler);
        }
    }

    /// <summary>
    /// Occurs when the user sorts a column.
    /// </summary>
    public event EventHandler Sorting
    {
        add
        {
            var _handler = sorting;
            EventHandler _newHandler;
            do
            {
                _newHandler = _handler;
                var _mp = Delegate.Combine(_newHandler, value);
                _handler = Interlocked.CompareExchange(ref sorting, (EventHandler)_mp, _newHandler);
            } while (_handler != _newHandler);
        }
        remove
        {
            var _handler = sorting;
            EventHandler _newHandler;
            do
            {
                _newHandler = _handler;
                var _mp = Delegate.Remove(_newHandler, value);
                _handler = Interlocked.CompareExchange(ref sorting, (EventHandler)_mp, _newHandler);
            } while (_handler != _newHandler);
        }
    }

    /// <summary>
    /// Occurs when the user sorted a column.
    /// </summary>
    public event EventHandler Sorted
    {
        add
        {
            var _handler = sorted;
            EventHandler _newHandler;
            do
            {
                _newHandler = _handler;
                var _mp = Delegate.Combine(_newHandler, value);
                _handler = Interlocked.CompareExchange(ref sorted, (EventHandler)_mp, _newHandler);
            } while (_handler != _newHandler);
        }
        remove
        {
            var _handler = sorted;
            EventHandler _newHandler;
            do
            {
                _newHandler = _handler;
                var _mp = Delegate.Remove(_newHandler, value);
                _handler = Interlocked.CompareExchange(ref sorted, (EventHandler)_mp, _newHandler);
            } while (_handler != _newHandler);
        }
    }

    protected void OnSelectionChanged(EventArgs e)
        => selectionChanged?.Invoke(this, e);

    protected void OnSorting(EventArgs e)
        => sorting?.Invoke(this, e);

    protected void OnSorted(EventArgs e)
        => sorted?.Invoke(this, e);

    public static Brush GetSelectedBrush() => selectedBrush;

    public static Brush GetEmptyBrush() => emptyBrush;

    public static Brush GetSelectedEmptyBrush() => selectedEmptyBrush;

    public static Brush GetBarBrush() => barBrush;

    /// <summary>
    /// InitializeComponent
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.Runtime.CompilerServices.CompilerGenerated()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    public void InitializeComponent()
    {
        if (contentLoaded)
            return;

        contentLoaded = true;
        var resourceLocater = new System.Uri(ResourceStrings.ResolveString(548503569), System.UriKind.Relative);

        System.Windows.Application.LoadComponent(this, resourceLocater);
    }

    [System.Diagnostics.DebuggerNonUserCode()]
    [System.Runtime.CompilerServices.CompilerGenerated()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    internal System.Delegate CreateEventHandler(System.Type delegateType, string handler)
    {
        return System.Delegate.CreateDelegate(delegateType, this, handler);
    }

    /// <summary>
    /// Connect
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.Runtime.CompilerServices.CompilerGenerated()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
            case 1:
                ((System.Windows.Controls.ContextMenu)(target)).Opened += new System.Windows.RoutedEventHandler(OnContextMenuOpened);
                return;

            case 2:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(OnCopyClick);
                return;

            case 3:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(OnSelectPossibleAboveClick);
                return;

            case 4:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(OnSelectPossibleBelowClick);
                return;

            case 5:
                this.allSelectButton = ((LinkTextBlock)(target));
                this.allSelectButton.Click += new System.Windows.RoutedEventHandler(OnSelectAllClick);
                return;

            case 6:
                this.possibleSelectButton = ((LinkTextBlock)(target));
                this.possibleSelectButton.Click += new System.Windows.RoutedEventHandler(OnSelectPossibleClick);
                return;

            case 7:
                this.noneSelectButton = ((LinkTextBlock)(target));
                this.noneSelectButton.Click += new System.Windows.RoutedEventHandler(OnSelectNoneClick);
                return;

            case 8:
                this.excludedSelectButton = ((LinkTextBlock)(target));
                this.excludedSelectButton.Click += new System.Windows.RoutedEventHandler(OnSelectExcludedClick);
                return;

            case 9:
                this.grid = ((GridHostControl)(target));
                return;
        }
        this.contentLoaded = true;
    }
}
