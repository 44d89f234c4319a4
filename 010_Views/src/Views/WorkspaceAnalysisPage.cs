namespace Views;

internal sealed class WorkspaceAnalysisPage : AnalysisChartHostBase
{
    private Morph.Workflow.Workspace.WorkspaceTableControl? tableControl = null;

    private Morph.Workflow.Analysis.WorkspaceFiltersPanel filtersPanel = new();

    public WorkspaceAnalysisPage()
    {
        GetWorkspaceFiltersPanel().DataChanged += HandleDatasetChangedAsync;
        // Any change to the analysis objects (added, removed, renamed, reordered) is reported as ObjectsChanged.
        GetObjectsPanel().AddObjectAddedHandler((sender, e) => RaiseObjectsChanged());
        GetObjectsPanel().AddObjectRemovedHandler((sender, e) => RaiseObjectsChanged());
        GetObjectsPanel().AddObjectRenamedHandler((sender, e) => RaiseObjectsChanged());
        GetObjectsPanel().AddObjectsReorderedHandler((sender, e) => RaiseObjectsChanged());
    }

    /// <summary>Raised when the analysis objects of the panel change (the table overview lists them).</summary>
    public event System.EventHandler? ObjectsChanged;

    private void RaiseObjectsChanged() => ObjectsChanged?.Invoke(this, System.EventArgs.Empty);

    /// <summary>Whether the analysis panel is shown.</summary>
    public bool IsOpen => IsVisible;

    /// <summary>The filters panel under the name the workflow app control calls (it applies the pending filter edits before a save).</summary>
    public Morph.Workflow.Analysis.WorkspaceFiltersPanel GetAnalysisCollectionControl() => GetWorkspaceFiltersPanel();

    public Morph.Workflow.Analysis.WorkspaceFiltersPanel GetWorkspaceFiltersPanel() => filtersPanel;

    private void SetFiltersPanel(Morph.Workflow.Analysis.WorkspaceFiltersPanel panel) => filtersPanel = panel;

    private Morph.Workflow.Analysis.WorkspaceAnalysisObjectsPanel objectsPanel = new();

    public Morph.Workflow.Analysis.WorkspaceAnalysisObjectsPanel GetObjectsPanel() => objectsPanel;

    private void SetObjectsPanel(Morph.Workflow.Analysis.WorkspaceAnalysisObjectsPanel panel) => objectsPanel = panel;

    public async System.Threading.Tasks.Task InitializeWorkspaceAsync(Morph.Workflow.Workspace.WorkspaceTableControl control)
    {
        tableControl = control;
        SetAnalysisView(tableControl.Table.AnalysisView);
        SetLayoutSettings(Morph.Global.Configuration.AnalysisViewConfiguration);
        // Suspended while the filters panel initializes so that its DataChanged events do not
        // trigger refreshes halfway through.
        SetSuspended(true);
        await GetWorkspaceFiltersPanel().Initialize(tableControl);
        SetSuspended(false);

        // The objects panel is initialized after the filters, so it sees the table with the
        // filters already set up.
        GetObjectsPanel().Initialize(tableControl);
        await GetObjectsPanel().UpdateControlsAsync();
    }

    public override Morph.Filters.FiltersPanel GetFiltersPanel() => GetWorkspaceFiltersPanel();

    public override AnalysisWorkspaceView GetAnalysisWorkspaceView() => GetObjectsPanel();

    public override async System.Threading.Tasks.Task RefreshAsync()
    {
        SetSuspended(true);
        // Input stays blocked only while the filters update, and it is released before the filters
        // are applied.
        tableControl!.WorkArea.AppControl.MainWindow.BlockInput();

        await GetWorkspaceFiltersPanel().Update();
        tableControl.WorkArea.AppControl.MainWindow.UnblockInput();
        // Filters are applied while still suspended, and the base refresh runs once at the end.
        GetWorkspaceFiltersPanel().ApplyFilters();
        SetSuspended(false);

        await base.RefreshAsync();
    }

    public override void CloseAll()
    {
        base.CloseAll();
        // The layout height is saved after the base close.
        SaveLayoutHeight();
    }

    public override Morph.CSContracts.AnalysisViewLayoutMode GetLayoutMode() =>
        base.GetLayoutMode();

    public override void SetLayoutMode(Morph.CSContracts.AnalysisViewLayoutMode mode)
    {
        // The mode is compared before it is set, so the project is marked changed only on a real
        // switch.
        var changed = base.GetLayoutMode() != mode;
        base.SetLayoutMode(mode);

        if (changed)
        {
            // Requires InitializeWorkspaceAsync to have run, since tableControl is null before
            // that.
            tableControl!.Table.Project.IsChanged = true;
        }
    }

    public bool CanAddFilters() => GetWorkspaceFiltersPanel().CanAddFilters;

    public async System.Threading.Tasks.Task AddFiltersAsync() => await GetWorkspaceFiltersPanel().AddFilters();

    public bool CanShowTableMetadata() => GetWorkspaceFiltersPanel().CanShowTableMetadata;

    public void ShowTableMetadata2()
    {
        GetWorkspaceFiltersPanel().ShowTableMetadata();
    }

    // The members the work area, its table overview and its workflow panel read under their own names.

    public Morph.CSContracts.Analysis.AnalysisView AnalysisView => GetAnalysisView();

    public bool HasFilters => HasActiveFilters();

    /// <summary>The analysis panel height saved in the layout settings (320 without settings).</summary>
    public double LayoutHeight => GetPreferredWidth();

    public event Morph.CSContracts.ObjectEventHandler<Morph.FSContracts.IDataset> DataChanged
    {
        add => DatasetChanged += value;
        remove => DatasetChanged -= value;
    }

    /// <summary>Selects the value of a cell in the basic filter of its column (adding that filter); unselect deselects it.</summary>
    public System.Threading.Tasks.Task UpdateFilterValue(string columnName, int column, int row, bool unselect) =>
        AddOrSelectValueAsync(columnName, column, row, unselect);

    /// <summary>Updates the panel for the current data (the work area calls it whenever the analysis view changes).</summary>
    public System.Threading.Tasks.Task InitializeAsync() => RefreshAsync();

    public System.Threading.Tasks.Task RecalculateAsync() => RefreshAsync();

    /// <summary>The objects panel (charts and cross tables) of the analysis panel.</summary>
    public Morph.Workflow.Analysis.WorkspaceAnalysisObjectsPanel TableViewAnalysisControl() => GetObjectsPanel();

    /// <summary>Saves the panel height after the user dragged the splitter above it.</summary>
    public void CheckSize() => SaveLayoutHeight();
}
