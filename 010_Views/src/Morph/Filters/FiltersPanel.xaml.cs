using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Morph.Controls.DataGrid;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.DataServices.Profiling;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Views;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;
using TableMetadataSelectionMode = Morph.FSContracts.Profiling.Views.TableMetadataSelectionMode;

namespace Morph.Filters;

/// <summary>
/// Interaction logic for FiltersPanel.xaml
/// </summary>
internal partial class FiltersPanel : UserControl
{
    #region Private Fields

    /// <summary>
    /// The apply delegates.
    /// </summary>
    private readonly FacetApplyDelegates _applyDelegates;

    /// <summary>
    /// The command "CopySelectedCells".
    /// </summary>
    public const string CopySelectedCellsCommandName = "CopySelectedCells";

    /// <summary>
    /// The command "AddFilter".
    /// </summary>
    public const string AddFilterCommandName = "AddFilter";

    /// <summary>
    /// The command "RemoveFilter".
    /// </summary>
    public const string RemoveFilterCommandName = "RemoveFilter";

    /// <summary>
    /// The command "RemoveAllFilters".
    /// </summary>
    public const string RemoveAllFiltersCommandName = "RemoveAllFilters";

    /// <summary>
    /// The command "TableMetadata".
    /// </summary>
    public const string TableMetadataCommandName = "TableMetadata";

    protected System.Windows.Controls.ContextMenu? _cmnuFilter;
    protected System.Windows.Controls.ContextMenu? _cmnuFilters;
    private MenuItem? _mnuCopySelectedCells;
    private MenuItem? _mnuFilterAdd;
    private MenuItem? _mnuFilterRemove;
    private MenuItem? _mnuFilterRemoveAll;
    private MenuItem? _mnuAdd;
    private MenuItem? _mnuRemove;
    private MenuItem? _mnuRemoveAll;
    private MenuItem? _mnuTableMetadata;
    private Dataset? _ds;
    private OffsetMarkerAdorner? _insertionAdorner;
    private DropZone? _dzRemove;

    /// <summary>
    /// The manager of the commands of this panel.
    /// </summary>
    public ShortcutManager CommandManager = new();

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="FiltersPanel" /> class.
    /// </summary>
    public FiltersPanel()
    {
        InitializeComponent();
        InitializeContextMenus();

        scrollViewer.EnableDragScrolling();
        _applyDelegates = new()
        {
            OnFacetPresentationUpdated = HandlePresentationUpdated,
            OnAllUpdatesFinished = HandleUpdatesFinished
        };
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the service that manages the filter facets that provide the data for the data grid.
    /// </summary>
    public DatasetFacetService? FacetService { get; private set; }

    /// <summary>
    /// Returns the dataset with the filters applied to it.
    /// </summary>
    public IDataset? FilteredDataset => FacetService?.FilteredDataset;

    /// <summary>
    /// Whether filtering is reordering or re-shaping the raw columns into a different
    /// set of columns ("Transpose" adds a facet that does this).
    ///
    /// If this is true, select and filter on raw columns
    /// </summary>
    public bool HasProjection => FacetService?.HasProjection ?? false;

    /// <summary>
    /// Gets whether the filters control is unavailable/not visible (no data has been loaded).
    /// </summary>
    public bool IsUnavailable => (_ds == null);

    /// <summary>
    /// Gets or sets a callback function that checks whether filters can be added
    /// (the callback function is provided by the Owner of this control).
    /// </summary>
    public Func<bool>? CanAddFiltersCallback { get; set; }

    /// <summary>
    /// Gets or sets a callback function that checks whether filters can be removed
    /// (the callback function is provided by the Owner of this control).
    /// </summary>
    public Func<bool>? CanRemoveFiltersCallback { get; set; }

    /// <summary>
    /// Gets or sets a callback function that handles the add filters command
    /// (the callback function is provided by the Owner of this control).
    /// </summary>
    public Func<Task>? AddFiltersCallback { get; set; }

    /// <summary>
    /// Gets or sets a callback function that handles the remove filters command
    /// (the callback function is provided by the Owner of this control).
    /// </summary>
    public Action? RemoveFiltersCallback { get; set; }

    /// <summary>
    /// Gets or sets a callback function that checks whether the metadata window command can execute.
    /// </summary>
    public Func<bool>? CanShowTableMetadataCallback { get; set; }

    /// <summary>
    /// Gets or sets a callback function that handles the metadata window command.
    /// </summary>
    public Action? ShowTableMetadataCallback { get; set; }

    #endregion

    #region Event handlers

    /// <summary>
    /// Handles the Load event of the filters panel.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void control_Loaded(object sender, RoutedEventArgs e)
    {
        InitializeCommands();
    }

    /// <summary>
    /// Handles the Unload event of the filters panel.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void control_Unloaded(object sender, RoutedEventArgs e)
    {
        CommandManager.Clear3();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Adds a new <see cref="FilterControl"/> to the panel, using the specified column as filter.
    /// </summary>
    /// <param name="columnName">Column to filter on with the new <see cref="FilterControl"/>.</param>
    /// <param name="facetType">Filter type which must be supported by the specified column.</param>
    /// <returns>The added <see cref="FilterControl"/> containing the facet type view.</returns>
    public async Task<FilterControl> AddFilterControl(string columnName, FilterFacetType facetType = FilterFacetType.None)
    {
        Filter filter = new() { ColumnName = columnName };
        return await AddFilterControl(filter, new FacetTypeProvider.FixedFacetTypeProvider(facetType));
    }

    /// <summary>
    /// Adds a new <see cref="FilterControl"/> to the panel, using the specified <see cref="Filter"/>.
    /// </summary>
    /// <param name="filter"><see cref="Filter"/> to use to create the new <see cref="FilterControl"/>.</param>
    /// <param name="args">Optional filter settings which are used to block "auto" filter settings.</param>
    /// <returns>The added <see cref="FilterControl"/> containing the facet type view.</returns>
    public async Task<FilterControl> AddFilterControl(Filter filter, FacetTypeProvider? args)
    {
        FilterControl ctlFilter = AddFilterControl(filter);

        // Initialization uses the current dataset and facet service, either of which may still be
        // null if no data has been loaded.
        await ctlFilter.Initialize(filter, args, _ds, FacetService);
        SetAvailabilityOfControls();

        return ctlFilter;
    }

    /// <summary>
    /// Adds a new <see cref="FilterControl"/> to the panel.
    /// </summary>
    /// <param name="filter"><see cref="Filter"/> to use to create the new <see cref="FilterControl"/>.</param>
    /// <returns></returns>
    public FilterControl AddFilterControl(Filter filter)
    {
        FilterControl ctlFilter = new()
        {
            Width = filter.Width < 225 ? 225 : filter.Width,
            TitleContextMenu = FilterControlContextMenu,
            State = FilterControlState.Calculating
        };
        ctlFilter.RemoveRequest += ctlFilter_RemoveRequest;
        ctlFilter.SelectRequest += ctlFilter_SelectRequest;
        ctlFilter.ApplyRequest += ctlFilter_ApplyRequest;
        ctlFilter.RevertRequest += ctlFilter_RevertRequest;
        ctlFilter.ResetRequest += ctlFilter_ResetRequest;
        ctlFilter.PropertyChanged += ctlFilter_PropertyChanged;
        ctlFilter.Resized += ctlFilter_Resized;
        ctlFilter.FacetRemoved += ctlFilter_FacetRemoved;
        ctlFilter.DragRequest += ctlFilter_DragRequest;
        ctlFilter.DragLeave += ctlFilter_DragLeave;
        ctlFilter.DragOver += ctlFilter_DragOver;
        ctlFilter.Drop += ctlFilter_Drop;

        // The control becomes visible in the panel before it is initialized, so callers can
        // batch-add controls and initialize them afterwards.
        pnlFilters.Children.Add(ctlFilter);
        SetAvailabilityOfControls();

        return ctlFilter;
    }

    /// <summary>
    /// Initializes an existing <see cref="FilterControl"/>.
    /// </summary>
    /// <param name="filter"><see cref="Filter"/> to use to create the new <see cref="FilterControl"/>.</param>
    /// <param name="args">Filter settings which are used to block "auto" filter settings.</param>
    public async Task InitializeFilterControl(FilterControl ctlFilter, Filter filter, FacetTypeProvider args)
    {
        // The saved presentation info is passed to the provider before initialization so the facet
        // is created with the saved layout.
        args.SetPresentationInfo(filter.PresentationInfo);

        await ctlFilter.Initialize(filter, args, _ds, FacetService);
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Removes filters from the filters panel, using their column names.
    /// </summary>
    /// <param name="columnNames">Names of columns whose filters must be removed.</param>
    public void RemoveFilters(List<string> columnNames)
    {
        List<FilterControl> filterControls = [];
        foreach (string columnName in columnNames)
        {
            List<FilterControl> controls = FindByColumnName(columnName);
            if (!controls.IsListNullOrEmpty())
            {
                filterControls.AddRange(controls);
            }
        }

        RemoveFilters(filterControls);
    }

    /// <summary>
    /// Removes the filter with the specified identifier from the filters panel.
    /// </summary>
    /// <param name="id">Filter identifier to use.</param>
    public bool RemoveFilter(Guid id)
    {
        if (FacetService != null)
        {
            FilterControl? ctlFilter = FindById(id);
            if (ctlFilter != null)
            {
                RemoveFilter(ctlFilter);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Removes the filter with the specified control from the filters panel.
    /// </summary>
    /// <param name="ctlFilter">Filter to remove.</param>
    protected void RemoveFilter(FilterControl ctlFilter)
    {
        if (FacetService != null && ctlFilter.FacetView != null)
        {
            // The control is detached first, but AffectsFilteredDataset is read before the view is
            // disposed because disposal may invalidate the view.
            RemoveFilterControl(ctlFilter);

            bool affectsFilteredDataset = ctlFilter.FacetView.AffectsFilteredDataset;
            FacetService.RemoveAndDisposeOfView(ctlFilter.FacetView);
            IDataset ds = FacetService.ApplyAll(_applyDelegates);

            // DataChanged is raised only when the removed facet actually filtered rows; removing
            // an inactive facet changes nothing downstream.
            if (affectsFilteredDataset)
            {
                OnDataChanged(ds);
            }

            UpdateFiltersAfterCalculation();
            OnFiltersChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Removes the filters with the specified information from the filters panel.
    /// </summary>
    /// <param name="filters">Filter information to use.</param>
    public void RemoveFilters(List<FilterColumn> filters)
    {
        List<FilterControl> filterControls = [];
        foreach (FilterColumn info in filters)
        {
            FilterControl? ctlFilter = FindById(info.Id);
            if (ctlFilter != null)
            {
                filterControls.Add(ctlFilter);
            }
        }

        RemoveFilters(filterControls);
    }

    /// <summary>
    /// Removes the filters with the specified controls from the filters panel.
    /// </summary>
    /// <param name="filterControls">Filter controls to use.</param>
    protected void RemoveFilters(List<FilterControl> filterControls)
    {
        if (FacetService != null)
        {
            IEnumerable<FacetViewBase> views = filterControls.
                Select(b => b.FacetView).
                Where(b => b != null)!;  // Check above is not detected by C#
            // Views are removed from the service in one batch before the controls are detached, so
            // the facets are recalculated only once for the whole set.
            bool datasetChanged = FacetService.RemoveAndDisposeOfManyViews(views);
            // Controls whose FacetView is null are left in the panel, since they had no view to
            // remove from the service.
            foreach (FilterControl ctlFilter in filterControls)
            {
                if (ctlFilter.FacetView != null)
                {
                    RemoveFilterControl(ctlFilter);
                }
            }

            IDataset ds = FacetService.ApplyAll(_applyDelegates);
            if (datasetChanged)
            {
                OnDataChanged(ds);
            }

            UpdateFiltersAfterCalculation();
            OnFiltersChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Removes all filters from the filters panel.
    /// </summary>
    /// <remarks>Call to this method might take some time, since many controls need to be removed.</remarks>
    public virtual bool RemoveAllFilters()
    {
        // Controls are removed before the facets, and DataChanged is raised only when the service
        // reports that removing facets changed the filtered dataset.
        bool result = RemoveAllFilterControls();
        if (FacetService != null && FacetService.RemoveAllFacets())
        {
            OnDataChanged(FacetService.FilteredDataset);
        }

        SetAvailabilityOfControls();
        OnFiltersChanged(EventArgs.Empty);

        return result;
    }

    /// <summary>
    /// Removes all filter controls from the filters panel.
    /// </summary>
    /// <remarks>Concerns only the filter controls, not the filter facet view objects.</remarks>
    private bool RemoveAllFilterControls()
    {
        // ToList takes a snapshot, since FilterControls enumerates pnlFilters.Children, which
        // RemoveFilterControl modifies.
        List<FilterControl> controls = FilterControls.ToList();
        if (!controls.IsListNullOrEmpty())
        {
            // Iterating backwards over a snapshot keeps removal independent of the live Children
            // collection being modified.
            for (int index = controls.Count - 1; index >= 0; index--)
            {
                RemoveFilterControl(controls[index]);
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Removes the specified control from the filters panel.
    /// </summary>
    /// <param name="ctlFilter">Filter control to remove.</param>
    private void RemoveFilterControl(FilterControl ctlFilter)
    {
        // Every handler attached in AddFilterControl is detached here so a removed control no
        // longer routes requests to this panel; both lists must be kept in step.
        pnlFilters.Children.Remove(ctlFilter);
        ctlFilter.RemoveRequest -= ctlFilter_RemoveRequest;
        ctlFilter.SelectRequest -= ctlFilter_SelectRequest;
        ctlFilter.ApplyRequest -= ctlFilter_ApplyRequest;
        ctlFilter.RevertRequest -= ctlFilter_RevertRequest;
        ctlFilter.ResetRequest -= ctlFilter_ResetRequest;
        ctlFilter.PropertyChanged -= ctlFilter_PropertyChanged;
        ctlFilter.Resized -= ctlFilter_Resized;
        ctlFilter.FacetRemoved -= ctlFilter_FacetRemoved;
        ctlFilter.DragRequest -= ctlFilter_DragRequest;
        ctlFilter.DragLeave -= ctlFilter_DragLeave;
        ctlFilter.DragOver -= ctlFilter_DragOver;
        ctlFilter.Drop -= ctlFilter_Drop;
    }

    /// <summary>
    /// Selects the filter with the specified column name if it exists.<br />
    /// Adds a new filter if a filter with the specified column name did not exist.<br />
    /// Depending on the specified type of filter the corresponding type of filter facet is created and selected.
    /// Unselects all other filters.
    /// </summary>
    /// <param name="columnName">Column name to use.</param>
    /// <returns>Whether the requested action was successful.</returns>
    public async Task<bool> AddOrSelect(string columnName)
    {
        bool result = false;
        if (FacetService != null)
        {
            bool modified = false;
            // Only a filter of type None counts as a match, so a column that has only other filter
            // types still gets a new basic filter.
            FilterControl? ctlFilter = FindFirstBasicByColumnName(columnName);
            if (ctlFilter == null)
            {
                ctlFilter = await AddFilterControl(columnName);
                modified = true;
            }

            SelectFilterControl(ctlFilter);
            OnFiltersChanged(EventArgs.Empty);

            // The return value says whether a new filter was added, not whether selection
            // succeeded.
            result = modified;
        }

        return result;
    }

    /// <summary>
    /// Selects the filter with the specified selection info if it exists.<br />
    /// Adds a new filter if a filter with the specified selection info did not exist.<br />
    /// Depending on the specified type of filter the corresponding type of filter facet is created and selected.
    /// Unselects all other filters.
    /// </summary>
    /// <param name="metadataFilter">Selection info to use.</param>
    /// <returns>Whether the requested action was successful.</returns>
    public async Task<bool> AddOrSelect(ColumnSelectionOption metadataFilter)
    {
        bool result = false;
        if (FacetService != null)
        {
            bool modified = false;
            FilterControl? ctlFilter = FindFirstBasicByColumnName(metadataFilter.ColumnName);
            if (ctlFilter == null)
            {
                ctlFilter = await AddFilterControl(metadataFilter.ColumnName);
                modified = true;
            }

            SelectFilterControl(ctlFilter);
            // The profile selection is applied only when the filter supports selection; otherwise
            // the filter is just selected.
            if (ctlFilter.CanSelect)
            {
                SelectOperation so = new SelectOperation.ProfileSelection
                {
                    Kind = metadataFilter.GetSelection(),
                    Inverted = metadataFilter.GetSelectionMode() == TableMetadataSelectionMode.Inverted,
                };

                ctlFilter.Select(so);
                Apply(ctlFilter);
            }

            result = modified;
        }

        return result;
    }

    /// <summary>
    /// Handles the specified event for selecting a value from a column that was double clicked, 
    /// for a column identified by their order indexes (zero-based).<br />
    /// Depending on whether the specified column has a filter or not, the filter is selected or a new 
    /// filter is added (of type 'Basic') and selected.<br />
    /// Optionally inverts the selected cells (if CTRL has been pressed together with double click).
    /// </summary>
    /// <param name="columnName">Column name of clicked column.</param>
    /// <param name="column">Column order index of clicked column (zero-based).</param>
    /// <param name="row">Row order index of clicked row (zero-based).</param>
    /// <param name="invertSelection">Set to <c>true</c> to invert the selected cells.</param>
    /// <returns>Whether the requested action was successful.</returns>
    public virtual async Task<bool> AddOrSelectValue(string columnName, int column, int row, bool invertSelection)
    {
        bool result = false;

        // Negative indexes, which come from clicks outside the data area, are ignored.
        if (FacetService != null && column >= 0 && row >= 0)
        {
            bool modified = false;
            FilterControl? ctlFilter = FindFirstBasicByColumnName(columnName);
            if (ctlFilter == null)
            {
                ctlFilter = await AddFilterControl(columnName);
                modified = true;
            }

            SelectFilterControl(ctlFilter);
            // The third argument is the inverse of invertSelection, so a CTRL double click
            // deselects the value instead of selecting it.
            FacetService.SelectInBasicViews(column, row, !invertSelection);
            IDataset ds = FacetService.ApplyAll(_applyDelegates);

            OnDataChanged(ds);
            UpdateFiltersAfterCalculation();

            result = modified;
        }

        return result;
    }

    /// <summary>
    /// Checks whether the specified column name has a basic filter that is currently selected
    /// and whether the specified cell is included in the selected cells of the filter.
    /// </summary>
    /// <param name="columnName">Column name.</param>
    /// <param name="cell">Cell.</param>
    public bool CanUnselectValue(string columnName, Cell cell)
    {
        if (FacetService == null || cell == null)
        {
            return false;
        }
        else
        {
            FilterControl? ctlFilter = FindFirstBasicByColumnName(columnName);
            // Filters that are still calculating or invalid never allow unselecting.
            if (ctlFilter == null || ctlFilter.State != FilterControlState.Normal)
            {
                return false;
            }
            else if (ctlFilter.FacetView is BasicFacetView view)
            {
                Cell[] cells = view.GetAppliedSelectedCells();
                // Only cells already applied to the dataset count; pending, unapplied selections
                // do not.
                return !cells.IsListNullOrEmpty() && cells.Contains(cell);
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Selects the filter with the specified identifier.
    /// </summary>
    /// <param name="id">Filter identifer to use.</param>
    public bool SelectFilter(Guid id)
    {
        if (FacetService != null)
        {
            FilterControl? ctlFilter = FindById(id);
            if (ctlFilter != null)
            {
                SelectFilterControl(ctlFilter);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Selects the filter with the specified control.
    /// </summary>
    /// <param name="ctlFilter">Filter to select.</param>
    private void SelectFilterControl(FilterControl ctlFilter)
    {
        FilterControl? ctlCurrentFilter = SelectedFilterControl;
        // Every other control is deselected explicitly so that at most one control is selected;
        // SelectedFilterControl uses SingleOrDefault and would throw if two were.
        IEnumerable<FilterControl> ctlFilters = FilterControls.Except(new[] { ctlFilter });
        foreach (FilterControl ctlOne in ctlFilters)
        {
            ctlOne.IsSelected = false;
        }

        ctlFilter.IsSelected = true;
        ctlFilter.BringIntoView();
        // The event is only raised when selection actually moved to a different control.
        if (ctlCurrentFilter != ctlFilter)
        {
            OnSelectedFilterChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Unselects all filters.
    /// </summary>
    public void UnselectAllFilters()
    {
        FilterControl? ctlCurrentFilter = SelectedFilterControl;
        foreach (FilterControl ctlFilter in FilterControls)
        {
            ctlFilter.IsSelected = false;
        }

        if (ctlCurrentFilter != null)
        {
            OnSelectedFilterChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Adds new filter controls for the specified columns, with the specified column facet type.
    /// </summary>
    /// <param name="columnNames">Column names to use.</param>
    /// <param name="facetType">Type of filter to use (basic, terms or histogram).</param>
    /// <returns>Identifier of added filter, or <c>null</c> if no filter was added.</returns>
    public async Task<Guid?> AddFilters(List<string> columnNames, FilterFacetType facetType)
    {
        // All controls are added first and initialized afterwards, so the panel shows every new
        // filter as Calculating while facets are created one by one.
        Dictionary<Filter, FilterControl> dicFilters = [];
        FilterControl? ctlFirstFilter = null;
        foreach (string colName in columnNames)
        {
            Filter filter = new() { ColumnName = colName };
            FilterControl ctlFilter = AddFilterControl(filter);
            dicFilters.Add(filter, ctlFilter);
            ctlFirstFilter ??= ctlFilter;
        }

        foreach (Filter filter in dicFilters.Keys)
        {
            FilterControl ctlFilter = dicFilters[filter];
            await InitializeFilterControl(ctlFilter, filter, new FacetTypeProvider.FixedFacetTypeProvider(facetType));
        }

        SetAvailabilityOfControls();
        OnFiltersChanged(EventArgs.Empty);

        // Only the first added filter's id is returned; an empty name list returns null.
        return ctlFirstFilter?.Id;
    }

    /// <summary>
    /// Adds new filter controls for the specified columns.
    /// </summary>
    /// <param name="columnNames">Column names to use.</param>
    public async Task SetFilters(List<string> columnNames)
    {
        // The list is computed once up front, so names added below are not compared against
        // themselves.
        List<string> currentColumnNames = ColumnNamesDistinct;

        // Remove controls that are not part of the new filter set
        List<string> namesToRemove = new();
        foreach (string currentColumnName in currentColumnNames)
        {
            if (!columnNames.Contains(currentColumnName))
            {
                namesToRemove.Add(currentColumnName);
            }
        }

        // Every control on a removed column is dropped, including non-basic filters on that
        // column.
        RemoveFilters(namesToRemove);

        // Add controls for columns that are not yet in the filter set
        List<string> namesToAdd = new();
        foreach (string columnName in columnNames)
        {
            if (!currentColumnNames.Contains(columnName))
            {
                namesToAdd.Add(columnName);
            }
        }

        // Columns already filtered are kept unchanged; only missing columns get a filter of the
        // default type.
        await AddFilters(namesToAdd, FilterFacetType.None);
    }

    /// <summary>
    /// Sorts the dataset by the specified field using the specified order.
    /// </summary>
    /// <param name="fieldIndex">Zero-based index of field to sort on.</param>
    /// <param name="sortOrder">Sort order to use.</param>
    /// <param name="token">Cancellation token that can be used to cancel sorting.</param>
    public async Task Sort(int fieldIndex, SortOrderWithNone sortOrder, CancellationToken token = default)
    {
        await (FacetService?.SortDatasetByField(fieldIndex, sortOrder, token) ?? Task.CompletedTask);
    }

    /// <summary>
    /// Moves the keyboard focus to the first text box of the filters (the first filter's search or value box), as
    /// the workflow editor does when it shows the filters panel beside the analysis objects. The panel has just been
    /// made visible, so its layout is awaited first: a box that is not laid out yet takes no focus. Without filters,
    /// or without a visible and enabled text box among them, the focus stays where it is.
    /// </summary>
    public async Task FocusFirstAnalysisTextBoxAsync()
    {
        await Dispatcher.InvokeAsync(UpdateLayout, System.Windows.Threading.DispatcherPriority.Loaded);
        FindFirstTextBox(pnlFilters)?.Focus();
    }

    private static TextBox? FindFirstTextBox(DependencyObject parent)
    {
        for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is TextBox textBox && textBox.IsVisible && textBox.IsEnabled)
            {
                return textBox;
            }
            TextBox? found = FindFirstTextBox(child);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    ///////////////////////////////////////////////////
    #region Event handlers for the actual filter panel
    ///////////////////////////////////////////////////

    /// <summary>
    /// Handles the mouse button down event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
        SelectedFilterControl?.Focus();
    }

    /// <summary>
    /// Handles the mouse button up event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void grid_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Right)
        {
            // Show context menu
            if (Mouse.DirectlyOver == scrollViewer ||
                Mouse.DirectlyOver == grid ||
                Mouse.DirectlyOver == tbNoFilters)
            {
                _cmnuFilters!.IsOpen = true;
            }
        }
    }

    #endregion

    ///////////////////////////////////////////////////
    #region Event handlers for the filter controls 
    ///////////////////////////////////////////////////

    /// <summary>
    /// Handles the FacetRemoved event on a filter control of the filters panel.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ctlFilter_FacetRemoved(object sender, ObjectEventArgs<FacetViewBase> e)
    {
        if (FacetService != null && e.Object != null)
        {
            // The flag is read before disposal, for the same reason as in RemoveFilter.
            bool affectsFilteredDataset = e.Object.AffectsFilteredDataset;
            FacetService.RemoveAndDisposeOfView(e.Object);
            // All remaining facets are recalculated after the view has been removed and disposed.
            IDataset ds = FacetService.ApplyAll(_applyDelegates);

            if (affectsFilteredDataset)
            {
                OnDataChanged(ds);
            }

            UpdateFiltersAfterCalculation();
            OnFiltersChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Handles the RemoveRequest event on a filter control of the filters panel.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ctlFilter_RemoveRequest(object? sender, EventArgs e)
    {
        RemoveFilter((FilterControl)sender!);
        SetAvailabilityOfControls();
        OnFiltersChanged(e);
    }

    /// <summary>
    /// Handles the SelectRequest event on a filter control of the filters panel.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ctlFilter_SelectRequest(object? sender, EventArgs e)
    {
        SelectFilterControl((FilterControl)sender!);
    }

    /// <summary>
    /// Handles the ApplyRequest event on a filter control of the filters panel.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ctlFilter_ApplyRequest(object? sender, EventArgs e)
    {
        FilterControl ctlFilter = (FilterControl)sender!;
        Apply(ctlFilter);
    }

    /// <summary>
    /// Handles the RevertRequest event on a filter control of the filters panel.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ctlFilter_RevertRequest(object? sender, EventArgs e)
    {
        FilterControl ctlFilter = (FilterControl)sender!;
        Revert(ctlFilter);
    }

    /// <summary>
    /// Handles the ResetRequest event on a filter control of the filters panel.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ctlFilter_ResetRequest(object? sender, EventArgs e)
    {
        FilterControl ctlFilter = (FilterControl)sender!;
        ResetFilter(ctlFilter);
    }

    /// <summary>
    /// Handles the PropertyChanged event on a filter control of the filters panel.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ctlFilter_PropertyChanged(object? sender, EventArgs e)
    {
        OnFilterPropertiesChanged(e);
    }

    /// <summary>
    /// Handles the Resized event on a filter control of the filters panel.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ctlFilter_Resized(object? sender, EventArgs e)
    {
        OnFilterPropertiesChanged(e);
    }

    #endregion

    ///////////////////////////////////////////////////
    #region Methods to manage state of the filter controls
    ///////////////////////////////////////////////////

    /// <summary>
    /// Updates the information on the filter control with the specified filter facet view when the
    /// attached filter facet view is updated (its presentation has changed).
    /// </summary>
    /// <param name="facet">Filter facet view to use.</param>
    private void HandlePresentationUpdated(FacetViewBase facet)
    {
        // The service may invoke this callback off the UI thread, so control updates are
        // marshalled to the dispatcher.
        Dispatcher.BeginInvoke(() =>
        {
            foreach (FilterControl ctlFilter in FilterControls)
            {
                // Invalid controls stay in the Invalid state instead of being shown as Normal.
                if (ctlFilter.FacetView == facet && !ctlFilter.IsInvalid)
                {
                    ctlFilter.State = FilterControlState.Normal;
                    ctlFilter.Update();
                }
            }
        });
    }

    /// <summary>
    /// Handles the UpdatesFinished event on a filter facet view.
    /// </summary>
    /// <param name="code">Code for whether update was successful.</param>
    private void HandleUpdatesFinished(UpdateEndedCode code)
    {
    }

    /// <summary>
    /// Shows all filters as "currently calculating".
    /// </summary>
    private void ShowAllFiltersAsCalculating()
    {
        foreach (FilterControl ctlFilter in FilterControls)
        {
            ctlFilter.State = FilterControlState.Calculating;
        }
    }

    /// <summary>
    /// Updates the invalidated filters.
    /// </summary>
    /// <remarks>
    /// Filter controls might become invalid when filter facets are not applied successfully to the
    /// currently set source dataset (e.g. an operation on the dataset that transposes columns and rows).
    /// </remarks>
    private void UpdateFiltersAfterCalculation()
    {
        foreach (FilterControl ctlFilter in FilterControls)
        {
            // Invalid is set after every calculation, but a control that becomes valid again keeps
            // its previous state until a presentation update sets it to Normal.
            if (ctlFilter.IsInvalid)
            {
                ctlFilter.State = FilterControlState.Invalid;
            }

            ctlFilter.Update();
        }
    }

    #endregion

    ///////////////////////////////////////////////////
    #region Properties of filter controls
    ///////////////////////////////////////////////////

    /// <summary>
    /// Gets the filter controls currently in the filters panel.
    /// </summary>
    protected IEnumerable<FilterControl> FilterControls => pnlFilters.Children.OfType<FilterControl>();

    /// <summary>
    /// Gets the filter control that is currently selected (or <c>null</c> if no filter is currently selected).
    /// </summary>
    protected FilterControl? SelectedFilterControl => FilterControls.SingleOrDefault(b => b.IsSelected);

    /// <summary>
    /// Gets a filter control with the specified column name and type <see cref="FilterFacetType.None"/>.
    /// </summary>
    /// <param name="columnName"></param>
    private FilterControl? FindFirstBasicByColumnName(string columnName)
    {
        return FilterControls.FirstOrDefault(b =>
            b.ColumnName == columnName && b.FacetType == FilterFacetType.None);
    }

    /// <summary>
    /// Gets all filter controls with the specified column name.
    /// </summary>
    /// <param name="columnName"></param>
    private List<FilterControl> FindByColumnName(string columnName)
    {
        return FilterControls.Where(b => b.ColumnName == columnName).ToList();
    }

    /// <summary>
    /// Gets the filter control with the specified identifier.
    /// </summary>
    /// <param name="id"></param>
    private FilterControl? FindById(Guid id)
    {
        // SingleOrDefault assumes filter ids are unique; a duplicate id would throw.
        return FilterControls.SingleOrDefault(b => b.Id == id);
    }

    /// <summary>
    /// Gets whether a filter exists for the specified column.
    /// </summary>
    /// <param name="columnName">Column name.</param>
    public bool FilterExists(string columnName)
    {
        return FilterControls.Any(b => b.ColumnName == columnName);
    }

    /// <summary>
    /// Gets the filtered columns' names, without duplicates.
    /// </summary>
    public List<string> ColumnNamesDistinct =>
        FilterControls.Select(b => b.ColumnName).Distinct().ToList();

    /// <summary>
    /// Gets the column name of the selected filter control.
    /// </summary>
    public string? SelectedColumnName => SelectedFilterControl?.ColumnName;

    /// <summary>
    /// Gets whether any filters are present.
    /// </summary>
    public bool HasFilters => FilterControls.Any();

    /// <summary>
    /// Gets whether any filters are present with values currently applied.
    /// </summary>
    public bool HasFiltersApplied => FilterControls.Any(b => b.HasSelection);

    /// <summary>
    /// Gets whether there are at least 2 filters with values currently applied.
    /// </summary>
    public bool HasMultipleFilters => FilterControls.Count(b => b.HasSelection) > 1;

    /// <summary>
    /// Retrieves all filter information items from the filter controls in the panel.
    /// </summary>
    public List<FilterColumn> GetFilterInfos()
    {
        return FilterControls.Select(b => b.GetFilterInfo()).ToList();
    }

    /// <summary>
    /// Retrieves all filters with their current settings from the filter controls in the panel.
    /// </summary>
    /// <param name="withValues">
    /// Optional parameter that specifies whether filter texts and selected items need to be retrieved.
    /// Used to clear memory when saving is only called to persist filter layout system.
    /// </param>
    public FilterCollection? GetFilters(bool withValues)
    {
        // Null is returned when no dataset is loaded, so callers can tell "no data" apart from an
        // empty filter set.
        return !IsUnavailable ? new FilterCollection(FilterControls.Select(b => b.GetFilter(withValues)).ToArray()) : null;
    }

    /// <summary>
    /// Applies the specified filters.
    /// </summary>
    public async Task SetFilters(FilterCollection? filters)
    {
        // Restoring always starts from an empty panel, even when the collection is null.
        RemoveAllFilters();
        if (filters != null)
        {
            // First add controls, so facets can work/initialize together on FacetService instead of doing so for
            // each single facet after each single filter control has been added
            Dictionary<Filter, FilterControl> dicFilters = new();
            foreach (Filter filter in filters)
            {
                FilterControl ctlFilter = AddFilterControl(filter);
                dicFilters.Add(filter, ctlFilter);
            }

            // Restore facet states all at once
            if (FacetService != null)
            {
                List<FacetSavedStateBase> savedFacetStates = filters.Select(b =>
                {
                    // A filter without saved facet data is restored as a basic filter on its own
                    // column, so every filter contributes exactly one state and the positional
                    // pairing below stays aligned.
                    object data = b.FacetData ?? new BasicFilterSavedState { FieldName = b.ColumnName };
                    return (FacetSavedStateBase)data;
                }).ToList();

                // Restoring is only attempted when at least one saved state exists, because the
                // facet service fails on an empty state collection; an empty FilterCollection
                // still ends with all controls removed and FiltersChanged raised.
                if (savedFacetStates.Count > 0) // Zero crashes facetservice
                {
                    FacetViewBase[] facets = await FacetService.RestorePersistentSelectionState(
                        new FacetCollectionState(savedFacetStates));

                    // Facets are paired with filters by position, so the service must return
                    // facets in the same order as the saved states it was given; if fewer facets
                    // come back, Zip stops at the shorter sequence and the remaining controls stay
                    // uninitialized in the Calculating state.
                    IEnumerable<(FacetViewBase Facet, Filter filter)> facetsAndFilters = facets.Zip(
                        filters, (b, d) => (b, d));
                    foreach ((FacetViewBase facet, Filter filter) in facetsAndFilters)
                    {
                        FilterControl ctlFilter = dicFilters[filter!];
                        await InitializeFilterControl(ctlFilter, filter, new FacetTypeProvider.ViewFacetTypeProvider(facet));
                    }
                }
            }

            // Controls are marked Calculating before the full apply; the presentation callback
            // switches each back to Normal as its facet finishes.
            ShowAllFiltersAsCalculating();
            if (FacetService != null)
            {
                FacetService.ApplyAll(_applyDelegates);
                UpdateFiltersAfterCalculation();
            }

            OnFiltersChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// Applies the filter in the specified filter control.
    /// </summary>
    /// <param name="ctlCurrentFilter">Currently selected filter.</param>
    private void Apply(FilterControl ctlCurrentFilter)
    {
        if (FacetService != null)
        {
            // Invalid filters are excluded even when they have changes, so they never reach the
            // facet service.
            List<FilterControl> ctlFilters = FilterControls.Where(b => b.State != FilterControlState.Invalid && b.HasChanges).ToList();
            if (!ctlFilters.IsListNullOrEmpty())
            {
                // The dialog is only shown when more than one filter has unapplied changes; Cancel
                // reverts the filter that raised the request and applies nothing, CurrentOnly
                // narrows the set to that filter.
                if (ctlFilters.Count > 1)
                {
                    // Ask if all facets need to be applied
                    ApplyFiltersDialogResult result = ApplyFiltersDialog.ShowApplyFiltersDialog(Window.GetWindow(this));
                    if (result == ApplyFiltersDialogResult.Cancel)
                    {
                        Revert(ctlCurrentFilter);
                        return;
                    }
                    else if (result == ApplyFiltersDialogResult.CurrentOnly)
                    {
                        ctlFilters = new() { ctlCurrentFilter };
                    }
                }

                ShowAllFiltersAsCalculating();
                // A single changed filter is applied on its own; two or more changed filters (the
                // "all" dialog answer) reapply every facet.
                IDataset ds = ctlFilters.Count == 1 ?
                    FacetService.ApplyOne(ctlFilters[0].FacetView!, _applyDelegates) :
                    FacetService.ApplyAll(_applyDelegates);

                OnDataChanged(ds);
                UpdateFiltersAfterCalculation();
            }
        }
    }

    /// <summary>
    /// Reverts the filter in the specified filter control.
    /// </summary>
    /// <param name="ctlFilter">Selected filter control.</param>
    /// <remarks>Will not set filters in modified state, so they can be applied to the dataset again.</remarks>
    private void Revert(FilterControl ctlFilter)
    {
        if (FacetService != null && ctlFilter.FacetView != null)
        {
            ctlFilter.FacetView.Revert();
            IDataset ds = FacetService.ApplyAll(_applyDelegates);

            OnDataChanged(ds);
            UpdateFiltersAfterCalculation();
        }
    }

    /// <summary>
    /// Resets the filter in the filter control with the specified identifier.
    /// </summary>
    /// <param name="id">Identifier of filter control to use.</param>
    public bool ResetFilter(Guid id)
    {
        if (FacetService != null)
        {
            FilterControl? ctlFilter = FindById(id);
            if (ctlFilter != null)
            {
                ResetFilter(ctlFilter);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Resets the filter in the specified filter control.
    /// </summary>
    /// <param name="ctlFilter">Selected filter control.</param>
    private void ResetFilter(FilterControl ctlFilter)
    {
        if (FacetService != null && ctlFilter.FacetView != null)
        {
            // All filters are shown as calculating because applying one facet can change the data
            // every other filter is computed from.
            ShowAllFiltersAsCalculating();
            ctlFilter.FacetView.Reset();

            IDataset ds = FacetService.ApplyOne(ctlFilter.FacetView, _applyDelegates);

            OnDataChanged(ds);
            UpdateFiltersAfterCalculation();
        }
    }

    /// <summary>
    /// Resets all filters.
    /// </summary>
    public void ResetAll()
    {
        if (FacetService != null)
        {
            // The flag is captured before resetting, since a reset facet may no longer report that
            // it affects the dataset.
            bool datasetChanged = FilterControls.Any(b => b.FacetView?.AffectsFilteredDataset ?? false);
            foreach (FilterControl ctlFilter in FilterControls)
            {
                ctlFilter.FacetView?.Reset();
            }

            IDataset ds = FacetService.ApplyAll(_applyDelegates);
            if (datasetChanged)
            {
                OnDataChanged(ds);
            }

            UpdateFiltersAfterCalculation();
        }
    }

    /// <summary>
    /// Sets the dataset for this filters panel to the specified dataset.
    /// </summary>
    /// <param name="ds">Dataset to apply.</param>
    public async Task SetDataset(Dataset ds)
    {
        DialogLauncher.OnDialogClosed();
        // Setting the same dataset again is a no-op apart from closing any open dialog, so filters
        // are not reset needlessly.
        if (!ContractsUtil.IsSameDataset(ds, _ds))
        {
            _ds = ds;
            if (FacetService == null)
            {
                // The first dataset creates the facet service; later datasets reuse it and reset
                // every facet against the new data instead.
                FacetService = new DatasetFacetService(_ds);
            }
            else
            {
                // Filter controls are in "Calculating" mode until facet service finishes reset calculation.
                DialogLauncher.ShowBlockingDialog(Localize("Resetting filters for new data set..."), null, null, 200);
                ShowAllFiltersAsCalculating();

                // Resetting filters/service may take longer, so reset current selection for all filters and then 
                // refresh the views after all filters have been reset.
                foreach (FilterControl ctlFilter in FilterControls)
                {
                    // Only valid filters with pending changes are reset before the service is
                    // rebound; FacetView is assumed non-null for any control that reports changes.
                    if (ctlFilter.State != FilterControlState.Invalid && ctlFilter.HasChanges)
                    {
                        ctlFilter.FacetView!.Reset();
                        ctlFilter.Update();
                    }
                }

                // The dataset passed to DataChanged is the projection returned by the reset, which
                // may differ from the raw dataset when a facet reshapes columns.
                ResetWithDatasetResult resetResult = await FacetService.ResetWithDataset(_ds, _applyDelegates);
                // The blocking dialog opened above is closed only after the reset completes; an
                // exception from ResetWithDataset would leave it open.
                DialogLauncher.OnDialogClosed();

                UpdateFiltersAfterCalculation();
                OnDataChanged(resetResult.DatasetProjection);
            }

            SetAvailabilityOfControls();
            // IsUnavailable is false here because _ds was just assigned; this branch only matters
            // if a null dataset is passed.
            if (IsUnavailable)
            {
                lblWarning.Text = NoDataMessage;
            }
            else
            {
                foreach (FilterControl ctlFilter in FilterControls)
                {
                    ctlFilter.SetDataset(_ds);
                }
            }
        }
    }

    /// <summary>
    /// Closes the filters panel and all its controls and facets.
    /// </summary>
    public virtual void Close()
    {
        // The service is disposed before the controls are detached, and _ds is cleared so
        // IsUnavailable becomes true.
        FacetService?.Dispose();
        FacetService = null;
        _ds = null;
        RemoveAllFilterControls();
    }

    /// <summary>
    /// Sets the availability (visibility) of controls.
    /// </summary>
    private void SetAvailabilityOfControls()
    {
        WpfUtil.SetVisibility(IsUnavailable, lblWarning);
        if (!IsUnavailable)
        {
            // Without data, both the filter list and the "No filters" text are hidden and only the
            // warning is shown.
            bool hasFilters = !FilterControls.IsEnumerableNullOrEmpty();
            WpfUtil.SetVisibility(hasFilters, scrollViewer);
            WpfUtil.SetVisibility(!hasFilters, tbNoFilters);
        }
        else
        {
            WpfUtil.SetVisibility(false, scrollViewer, tbNoFilters);
        }
    }

    #endregion

    #endregion

    #region Text Properties

    /// <summary>
    /// Gets or sets the text for the 'No Data' message.
    /// </summary>
    public string NoDataMessage { get; set; } = "No data loaded";

    /// <summary>
    /// Gets or sets the text for the 'No Filters' message.
    /// </summary>
    public string NoFiltersText
    {
        get { return tbNoFilters.Text; }
        set { tbNoFilters.Text = value; }
    }

    #endregion

    /// <summary>
    /// Gets or sets the context menu for the filter controls.
    /// </summary>
    public System.Windows.Controls.ContextMenu? FilterControlContextMenu { get; set; }

    /// <summary>
    /// Handles the specified columns' (meta) column changes.
    /// </summary>
    public void HandleColumnFormatChanged(IEnumerable<MetaColumn> metaColumns)
    {
        foreach (FilterControl ctlFilter in FilterControls)
        {
            foreach (MetaColumn metaColumn in metaColumns)
            {
                if (!ctlFilter.IsInvalid && ctlFilter.MetaColumn == metaColumn)
                {
                    ctlFilter.Update();
                }
            }
        }
    }

    #region To actions

    /// <summary>
    /// Converts this filters panel to persisted filter actions.
    /// </summary>
    /// <returns><see cref="ActionBase"/> List that can be persisted to disk.</returns>
    public List<ActionBase> ToActions()
    {
        List<ActionBase> filterActions = new();
        foreach (FilterControl ctlFilter in FilterControls)
        {
            if (ctlFilter.CanAddAction)
            {
                filterActions.AddRange(ctlFilter.ToActions());
            }
        }

        return filterActions;
    }

    #endregion

    #region Commands

    /// <summary>
    /// Initialize commands and command handlers.
    /// </summary>
    protected virtual void InitializeCommands()
    {
        // Commands are re-registered on each Loaded, matched by Clear3 on Unloaded, so a control
        // that is loaded repeatedly does not stack handlers.
        CommandManager.Reset();

        // Define and register commands and option handlers
        CommandManager.Register(CopySelectedCellsCommandName, _mnuCopySelectedCells, null);
        // Each list command is bound to the same-named item in both context menus so both reflect
        // one enabled state.
        CommandManager.Register(AddFilterCommandName, new UIElement[] { _mnuAdd, _mnuFilterAdd });
        CommandManager.Register(RemoveFilterCommandName, new UIElement[] { _mnuRemove, _mnuFilterRemove });
        CommandManager.Register(RemoveAllFiltersCommandName, new UIElement[] { _mnuRemoveAll, _mnuFilterRemoveAll });
        CommandManager.Register(TableMetadataCommandName, _mnuTableMetadata, null);

        // Register command event handlers
        CommandManager.SetHostElement(this);
        CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
        CommandManager.AddTriggeredHandler(commandManager_CommandExecuted);

        // Update commands
        UpdateCommands();
    }

    /// <summary>
    /// Updates commands.
    /// </summary>
    public void UpdateCommands()
    {
        CommandManager.RequestAll();
    }

    /// <summary>
    /// Determines whether the specified command can be executed in the current state.
    /// If this method returns true, it executes the command.
    /// </summary>
    /// <param name="commandName">
    /// Name of the command to query execution state for.
    /// </param>
    /// <returns>
    /// <c>true</c> to execute the command, otherwise <c>false</c>.
    /// </returns>
    protected virtual bool CanExecuteCommand(string commandName)
    {
        switch (commandName)
        {
            case CopySelectedCellsCommandName:
                return CanCopySelectedCells;
            case AddFilterCommandName:
                return CanAddFiltersCallback?.Invoke() ?? false;
            case RemoveFilterCommandName:
                return CanRemoveFiltersCallback?.Invoke() ?? false;
            case RemoveAllFiltersCommandName:
                return !IsUnavailable && FilterControls.Any();
            case TableMetadataCommandName:
                return CanShowTableMetadataCallback?.Invoke() ?? false;
            default:
                // Unknown command names are treated as executable.
                return true;
        }
    }

    /// <summary>
    /// Executes the command with the specified name.
    /// </summary>
    /// <param name="commandName">
    /// Name of the command to execute.
    /// </param>
    protected virtual void ExecuteCommand(string commandName)
    {
        switch (commandName)
        {
            case CopySelectedCellsCommandName:
                CopySelectedCells();
                break;
            case AddFilterCommandName:
                // The returned task is not awaited, so the add runs on without this method waiting
                // for it.
                AddFiltersCallback?.Invoke();
                break;
            case RemoveFilterCommandName:
                RemoveFiltersCallback?.Invoke();
                break;
            case RemoveAllFiltersCommandName:
                RemoveAllFilters();
                break;
            case TableMetadataCommandName:
                ShowTableMetadataCallback?.Invoke();
                break;
        }
    }

    /// <summary>
    /// Handles the can-execute request of the command manager.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Event data.</param>
    private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
    {
        e.SetIsHandled(CanExecuteCommand(e.GetMessage()));
    }

    /// <summary>
    /// Handles the command executed notification of the command manager.
    /// </summary>
    /// <param name="sender">Sender of event.</param>
    /// <param name="e">Event data.</param>
    private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
    {
        ExecuteCommand(e.GetName());
    }

    #endregion

    #region Context menus

    /// <summary>
    /// Initializes the context menus.
    /// </summary>
    private void InitializeContextMenus()
    {
        _cmnuFilters = (System.Windows.Controls.ContextMenu)FindResource("cmnuFilters");
        // Both menus declare items with the same names, so each lookup is scoped to its own menu
        // resource.
        _mnuAdd = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFilters, "mnuAdd");
        _mnuRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFilters, "mnuRemove");
        _mnuRemoveAll = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFilters, "mnuRemoveAll");
        _mnuTableMetadata = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFilters, "mnuTableMetadata");

        _cmnuFilter = (System.Windows.Controls.ContextMenu)FindResource("cmnuFilter");
        _mnuCopySelectedCells = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFilter, "mnuCopySelectedCells");
        _mnuFilterAdd = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFilter, "mnuAdd");
        _mnuFilterRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFilter, "mnuRemove");
        _mnuFilterRemoveAll = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuFilter, "mnuRemoveAll");

        FilterControlContextMenu = _cmnuFilter;
    }

    /// <summary>
    /// Handles the Opened event on the context menu.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cmnuFilter_Opened(object sender, RoutedEventArgs e)
    {
        UpdateCommands();
    }

    /// <summary>
    /// Handles the Opened event on the context menu.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cmnuFilters_Opened(object sender, RoutedEventArgs e)
    {
        UpdateCommands();
    }

    /// <summary>
    /// Gets whether the filter on which the context menu was opened can copy its selected cells.
    /// </summary>
    protected bool CanCopySelectedCells
    {
        get
        {
            // The filter menu is only expected to open on a filter header; a placement target of
            // another type makes this cast throw.
            FilterControl? ctlFilter = ((FilterFacetHeader)FilterControlContextMenu!.PlacementTarget)?.GetFilterControl();
            return ctlFilter?.CanCopySelectedCells ?? false;
        }
    }

    /// <summary>
    /// Copies the selected cells of the filter on which the context menu was opened.
    /// </summary>
    protected void CopySelectedCells()
    {
        if (CanCopySelectedCells)
        {
            FilterControl? ctlFilter = ((FilterFacetHeader)FilterControlContextMenu!.PlacementTarget)?.GetFilterControl();
            ctlFilter?.CopySelectedCells();
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Event handled when the selected filter has changed.
    /// </summary>
    public event EventHandler? SelectedFilterChanged;

    /// <summary>
    /// Event handled when filters have changed.
    /// </summary>
    public event EventHandler? FiltersChanged;

    /// <summary>
    /// Event handled when the properties of one or more filters have changed.
    /// </summary>
    public event EventHandler? FilterPropertiesChanged;

    /// <summary>
    /// Event handled when the data has changed.
    /// </summary>
    public event ObjectEventHandler<IDataset>? DataChanged;

    /// <summary>
    /// Fires the SelectedFilterChanged event.
    /// </summary>
    /// <param name="e">Event data.</param>
    protected virtual void OnSelectedFilterChanged(EventArgs e)
    {
        SelectedFilterChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Fires the FiltersChanged event.
    /// </summary>
    /// <param name="e">Event data.</param>
    protected virtual void OnFiltersChanged(EventArgs e)
    {
        FiltersChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Fires the FilterPropertiesChanged event.
    /// </summary>
    /// <param name="e">Event data.</param>
    protected virtual void OnFilterPropertiesChanged(EventArgs e)
    {
        FilterPropertiesChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Fires the DataChanged event.
    /// </summary>
    /// <param name="e">Event data.</param>
    protected virtual void OnDataChanged(IDataset? ds)
    {
        DataChanged?.Invoke(this, new ObjectEventArgs<IDataset>(ds));
    }

    /// <summary>
    /// Fires the DataChanged event.
    /// </summary>
    /// <param name="e">Event data.</param>
    protected virtual void OnDataChanged(ObjectEventArgs<IDataset?> e)
    {
        DataChanged?.Invoke(this, e);
    }

    #endregion

    #region Localization methods

    /// <summary>
    /// Returns the localized string.
    /// </summary>
    /// <param name="str">String to localize.</param>
    protected string Localize(string str)
    {
        return Localizer.Localize(this, str);
    }

    #endregion

    #region Drag and Drop

    /// <summary>
    /// Override for the DragEnter.
    /// </summary>
    /// <param name="e">Event data.</param>
    protected override void OnDragEnter(DragEventArgs e)
    {
        scrollViewer.BeginAutoScroll();
        base.OnDragEnter(e);
    }

    /// <summary>
    /// Override for the DragLeave.
    /// </summary>
    /// <param name="e">Event data.</param>
    protected override void OnDragLeave(DragEventArgs e)
    {
        scrollViewer.EndAutoScroll();
        base.OnDragLeave(e);
    }

    /// <summary>
    /// Override for the PreviewDragOver.
    /// </summary>
    /// <param name="e">Event data.</param>
    protected override void OnPreviewDragOver(DragEventArgs e)
    {
        // ScrollViewer handles enabling/disabling of scrolling from within item EventHandler for PreviewDragOver

        if (!e.Data.GetDataPresent(typeof(FilterColumn)))
        {
            // Only drags that carry filter information are accepted here; anything else shows no
            // drop effect.
            e.Effects = DragDropEffects.None;
        }
        else
        {
            scrollViewer.UpdateAutoScroll(e);
            base.OnPreviewDragOver(e);
        }
    }

    /// <summary>
    /// Handles the See <see cref="FilterControl.DragRequest"/> event, when the
    /// user wants to start dragging a filter control. 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ctlFilter_DragRequest(object? sender, EventArgs e)
    {
        FilterControl ctlFilter = (FilterControl)sender!;

        ShowRemovalDropZone();
        // DoDragDrop blocks until the drag ends, so the removal zone is hidden only after a drop
        // or cancel.
        DragDrop.DoDragDrop(ctlFilter, ctlFilter.GetFilterInfo(), DragDropEffects.Move);
        HideRemovalDropZone();
    }

    /// <summary>
    /// Handles the See <see cref="FilterControl.DragOver"/> event. The user is
    /// dragging an item over a control.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ctlFilter_DragOver(object? sender, DragEventArgs e)
    {
        HandleDragOver((FilterControl)sender!, e);
    }

    /// <summary>
    /// See <see cref="FilterControl.DragLeave"/>. User is dragging an item
    /// over a control.
    /// </summary>
    /// <param name="sender">The filter control.</param>
    /// <param name="e">The event data.</param>
    private void ctlFilter_DragLeave(object? sender, DragEventArgs e)
    {
        RemoveInsertionAdorner();
    }

    /// <summary>
    /// See <see cref="FilterControl.Drop"/>. User has dragged an item over
    /// a control.
    /// </summary>
    /// <param name="sender">The filter control.</param>
    /// <param name="e">The event data.</param>
    private void ctlFilter_Drop(object? sender, DragEventArgs e)
    {
        HandleDrop((FilterControl)sender!, e);
    }

    /// <summary>
    /// Moves the specified control to another position.
    /// </summary>
    /// <param name="ctlFilter">The filter to move.</param>
    /// <param name="newIndex">The new index position.</param>
    /// <returns>
    /// True if the new position was valid.
    /// </returns>
    public bool Move(FilterControl ctlFilter, int newIndex)
    {
        int oldIndex = pnlFilters.Children.IndexOf(ctlFilter);
        // newIndex is checked against the count before removal, so the last position is still
        // valid; a negative index is not checked here.
        if (oldIndex == -1 || newIndex > (pnlFilters.Children.Count - 1))
        {
            return false;
        }

        pnlFilters.Children.RemoveAt(oldIndex);
        pnlFilters.Children.Insert(newIndex, ctlFilter);
        OnFiltersChanged(EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Adds an insertion adorner near the specified filter control.
    /// </summary>
    /// <param name="item">The filter control to move.</param>
    /// <param name="afterItem">If the insertion is after the control. False for
    /// before the control.</param>
    public void AddInsertionAdorner(FilterControl item, bool afterItem)
    {
        // Only one insertion marker exists at a time; a new one is ignored until the current one
        // is removed.
        if (_insertionAdorner == null)
        {
            _insertionAdorner = new OffsetMarkerAdorner(item, afterItem);
            item.BringIntoView();
            AdornerLayer.GetAdornerLayer(this).Add(_insertionAdorner);
        }
    }

    /// <summary>
    /// Ensures that the insertion adorner is removed from the filters panel.
    /// </summary>
    public void RemoveInsertionAdorner()
    {
        if (_insertionAdorner != null)
        {
            AdornerLayer.GetAdornerLayer(this).Remove(_insertionAdorner);
            _insertionAdorner = null;
        }
    }

    /// <summary>
    /// Handles the See <see cref="grid.DragOver"/>. Ensures that the scrollviewer
    /// always knows when items are dragged outside its boundries.
    /// </summary>
    /// <param name="sender">The Grid.</param>
    /// <param name="e">The event data.</param>
    private void grid_DragOver(object sender, DragEventArgs e)
    {
        // Ensures that the scrollviewer always knows when items are dragged outside it.
        if (WpfUtil.ObjectFromPoint(this, e.GetPosition(this)) == scrollViewer)
        {
            // Dragging over empty space in the scroll area is treated as dragging over the last
            // filter, so a drop there appends at the end.
            HandleDragOver(FilterControls.LastOrDefault(), e);
        }
        else if (!e.Data.GetDataPresent(typeof(FilterColumn)))
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }
    }

    /// <summary>
    /// Handles the See <see cref="grid.DragLeave"/>. Ensures that the adorners are
    /// removed when the file is dragged outside the dataview.
    /// </summary>
    /// <param name="sender">The Grid.</param>
    /// <param name="e">The event data.</param>
    private void grid_DragLeave(object sender, DragEventArgs e)
    {
        RemoveInsertionAdorner();
    }

    /// <summary>
    /// Handles the See <see cref="grid.Drop"/>. The data is added to the gridview
    /// when its dropped.
    /// </summary>
    /// <param name="sender">The gridview.</param>
    /// <param name="e">The event data.</param>
    private void grid_Drop(object sender, DragEventArgs e)
    {
        // A drop on the panel background is handled as a drop on the last filter; with no filters
        // this passes null.
        HandleDrop(FilterControls.LastOrDefault(), e);
    }

    /// <summary>
    /// Shows the add drop zone and hides other visual elements.
    /// </summary>
    public void ShowAdditionDropZone(bool multipleColumns)
    {
        dzAdd.Text = multipleColumns ? "Drag one or more columns here to filter..." : "Drag a column here to filter...";
        dzAdd.IsHighlighted = false;
        WpfUtil.SetVisibility(true, dzAdd);
        WpfUtil.SetVisibility(false, tbNoFilters);
        // The add zone stays below the removal zone, which is raised to 1 when shown.
        Panel.SetZIndex(dzAdd, 0);
    }

    /// <summary>
    /// Hides the additional drop zone.
    /// </summary>
    public void HideAdditionDropZone()
    {
        WpfUtil.SetVisibility(false, dzAdd);
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Enables or disables the addition drop zone.
    /// </summary>
    private void ActivateAdditionDropZone(bool isActive)
    {
        dzAdd.IsHighlighted = isActive;
    }

    /// <summary>
    /// Handles the See <see cref="dzAdd.DragEnter"/>. User is dragging an item
    /// over the addition drop zone. 
    /// </summary>
    /// <param name="sender">The DropZone.</param>
    /// <param name="e">The event data.</param>
    private void dzAdd_DragEnter(object sender, DragEventArgs e)
    {
        if (CanDropOnAdditionDropZone(sender, e))
        {
            ActivateAdditionDropZone(true);
        }
    }

    /// <summary>
    /// Handles the See <see cref="dzAdd.DragLeave"/>. User has moved the dragged
    /// item outside the addition drop zone.
    /// </summary>
    /// <param name="sender">The DropZone.</param>
    /// <param name="e">The event data.</param>
    private void dzAdd_DragLeave(object sender, DragEventArgs e)
    {
        ActivateAdditionDropZone(false);
    }

    /// <summary>
    /// Handles the See <see cref="dzAdd.DragOver"/>. The user is dragging an item
    /// over the addition drop zone.
    /// </summary>
    /// <param name="sender">The DropZone.</param>
    /// <param name="e">The event data.</param>
    private void dzAdd_DragOver(object sender, DragEventArgs e)
    {
        // Just calls method responsible for this drop zone
        CanDropOnAdditionDropZone(sender, e);
        e.Handled = true;
    }

    /// <summary>
    /// Handles the See <see cref="dzAdd.Drop"/>. User has dragged an item over the addition drop zone.
    /// </summary>
    /// <param name="sender">The Outport.</param>
    /// <param name="e">The event data.</param>
    private async void dzAdd_Drop(object sender, DragEventArgs e)
    {
        // Each dragged grid column of the dataset gets a filter, unless one already exists for it.
        foreach (DataGridColumn col in DraggedColumns(e))
        {
            if (!FilterExists(col.Name))
            {
                await AddFilterControl(col.Name);
            }
        }
    }

    /// <summary>
    /// Gets or sets the removal drop zone.
    /// </summary>
    public DropZone? RemovalDropZone
    {
        get { return _dzRemove; }
        set
        {
            // Handlers are moved from the old drop zone to the new one so a replaced zone no
            // longer removes filters.
            if (_dzRemove != null)
            {
                _dzRemove.DragEnter -= dzRemove_DragEnter;
                _dzRemove.DragLeave -= dzRemove_DragLeave;
                _dzRemove.DragOver -= dzRemove_DragOver;
                _dzRemove.Drop -= dzRemove_Drop;
            }

            _dzRemove = value;
            if (_dzRemove != null)
            {
                _dzRemove.DragEnter += dzRemove_DragEnter;
                _dzRemove.DragLeave += dzRemove_DragLeave;
                _dzRemove.DragOver += dzRemove_DragOver;
                _dzRemove.Drop += dzRemove_Drop;

                _dzRemove.Text = "Drag here to remove...";
                // The removal zone stays hidden until a filter drag starts.
                WpfUtil.SetVisibility(false, _dzRemove);
            }
        }
    }

    /// <summary>
    /// Shows the removal drop zone.
    /// </summary>
    public void ShowRemovalDropZone()
    {
        if (_dzRemove != null)
        {
            _dzRemove.IsHighlighted = false;
            WpfUtil.SetVisibility(true, _dzRemove);
            if (_dzRemove.Parent is Grid)
            {
                // The z-index is raised only when the zone sits in a Grid, so it draws above the
                // addition zone.
                Panel.SetZIndex(_dzRemove, 1);
            }
        }
    }

    /// <summary>
    /// Hides the removal drop zone.
    /// </summary>
    public void HideRemovalDropZone()
    {
        if (_dzRemove != null)
        {
            WpfUtil.SetVisibility(false, _dzRemove);
        }
    }

    /// <summary>
    /// Enables or disables the removal drop zone.
    /// </summary>
    private void ActivateRemovalDropZone(bool isActive)
    {
        if (_dzRemove != null)
        {
            _dzRemove.IsHighlighted = isActive;
        }
    }

    /// <summary>
    /// Handles the See <see cref="dzRemove.DragEnter"/>. User is dragging an item
    /// over the removal drop zone.
    /// </summary>
    /// <param name="sender">The DropZone.</param>
    /// <param name="e">The event data.</param>
    private void dzRemove_DragEnter(object sender, DragEventArgs e)
    {
        if (CanDropOnRemovalDropZone(sender, e))
        {
            ActivateRemovalDropZone(true);
        }
    }

    /// <summary>
    /// Handles the See <see cref="dzRemove.DragEnter"/>. User is no longer dragging
    /// the item over the removal drop zone.
    /// </summary>
    /// <param name="sender">The DropZone.</param>
    /// <param name="e">The event data.</param>
    private void dzRemove_DragLeave(object sender, DragEventArgs e)
    {
        ActivateRemovalDropZone(false);
    }

    /// <summary>
    /// Handles the See <see cref="dzRemove.DragOver"/>. The user is dragging an item
    /// over the removal drop zone.
    /// </summary>
    /// <param name="sender">The DropZone.</param>
    /// <param name="e">The event data.</param>
    private void dzRemove_DragOver(object sender, DragEventArgs e)
    {
        // Just calls method responsible for this drop zone
        CanDropOnRemovalDropZone(sender, e);
        e.Handled = true;
    }

    private void dzRemove_Drop(object sender, DragEventArgs e)
    {
        ActivateRemovalDropZone(false);
        if (e.Data.GetData(typeof(FilterColumn)) is FilterColumn info)
        {
            RemoveFilter(info.Id);
        }
        e.Handled = true;
    }

    /// <summary>
    /// The removal zone takes a dragged filter (its FilterColumn); the drag is told so.
    /// </summary>
    private bool CanDropOnRemovalDropZone(object sender, DragEventArgs e)
    {
        bool canDrop = e.Data.GetDataPresent(typeof(FilterColumn));
        e.Effects = canDrop ? DragDropEffects.Move : DragDropEffects.None;
        return canDrop;
    }

    /// <summary>
    /// The grid columns dragged from a table (the grid puts them in the drag data) that are fields of the dataset.
    /// </summary>
    private IEnumerable<DataGridColumn> DraggedColumns(DragEventArgs e) =>
        _ds != null && e.Data.GetData(typeof(List<DataGridColumn>)) is List<DataGridColumn> columns
            ? columns.Where(col => _ds.Fields.Any(field => field.Name == col.Name))
            : Enumerable.Empty<DataGridColumn>();

    /// <summary>
    /// The addition zone takes dragged grid columns of the dataset
    /// that have no filter yet; the drag is told so.
    /// </summary>
    private bool CanDropOnAdditionDropZone(object sender, DragEventArgs e)
    {
        bool canDrop = DraggedColumns(e).Any(col => !FilterExists(col.Name));
        e.Effects = canDrop ? DragDropEffects.Copy : DragDropEffects.None;
        return canDrop;
    }

    /// <summary>
    /// A filter dragged over another shows where it would go: before it, or after it over its right half.
    /// </summary>
    private void HandleDragOver(FilterControl? target, DragEventArgs e)
    {
        RemoveInsertionAdorner();
        if (target != null && e.Data.GetDataPresent(typeof(FilterColumn)))
        {
            AddInsertionAdorner(target, IsAfter(target, e));
            e.Effects = DragDropEffects.Move;
        }
        else
        {
            e.Effects = DragDropEffects.None;
        }
        e.Handled = true;
    }

    /// <summary>
    /// A filter dropped on another moves to its place, or after it over its right half.
    /// </summary>
    private void HandleDrop(FilterControl? target, DragEventArgs e)
    {
        RemoveInsertionAdorner();
        if (target != null && e.Data.GetData(typeof(FilterColumn)) is FilterColumn info &&
            FindById(info.Id) is FilterControl dragged && dragged != target)
        {
            int index = pnlFilters.Children.IndexOf(target) + (IsAfter(target, e) ? 1 : 0);
            // the dragged filter leaves its place first
            if (pnlFilters.Children.IndexOf(dragged) < index)
            {
                index--;
            }
            Move(dragged, index);
        }
        e.Handled = true;
    }

    private static bool IsAfter(FilterControl target, DragEventArgs e) => e.GetPosition(target).X > target.ActualWidth / 2;

    #endregion
}
