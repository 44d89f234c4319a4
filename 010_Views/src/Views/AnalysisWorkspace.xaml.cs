/*
 * Hosts a data grid together with a filters editor for analysing a dataset. It routes column-menu
 * commands through a ShortcutManager, and it keeps the grid, the filters panel and the persisted
 * AnalysisView in step. A dataset enters through SetDataset and reaches the grid and the filters
 * panel. Each time the filters panel produces new data, that output is stored as the current
 * dataset, loaded into the grid and announced to subscribers through the DataChanged event.
 * Sorting, column widths and layout mode are read from and written to the AnalysisView that the
 * filters editor holds. ApplySortAsync re-sorts through the filters panel and then reloads the
 * grid from its filtered output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Filters;
using Morph.Wpf.Common.Utils;

namespace Views
{
  internal partial class AnalysisWorkspace : UserControl
  {
    #region Constants

    /// <summary>
    /// Resource key of the column context menu. InitializeMenuItems and InitializeDataGrid both
    /// look it up with FindResource, so the XAML resources must define it before those calls run.
    /// </summary>
    private const string DataGridCellMenuKey = "DataGridCellMenu";
    private const string SelectedColumnColorKey = "SelectedColumnHeaderColor";
    private const string FilteredColumnColorKey = "FilteredColumnHeaderColor";

    /// <summary>
    /// Command names are the link between RegisterCommands and the four command handlers. A name
    /// registered here but matched nowhere in a handler falls into that handler's default branch.
    /// </summary>
    private const string CopyCommandName = "CopyCells";
    private const string ExportCommandName = "ExportCells";
    private const string AddFiltersCommandName = "AddFilters";
    private const string RemoveFiltersCommandName = "RemoveFilters";
    private const string SortAscendingCommandName = "SortAscending";
    private const string SortDescendingCommandName = "SortDescending";
    private const string ClearSortCommandName = "ClearSort";
    private const string FilterByValueCommandName = "FilterByValue";
    private const string FilterByValueOnlyCommandName = "FilterByValueOnly";

    /// <summary>
    /// Last-resort width returned by GetColumnWidth when neither the analysis view nor the dataset
    /// field metadata supplies a width.
    /// </summary>
    private const int DefaultColumnWidth = 80;

    #endregion

    #region Static Members

    /// <summary>
    /// Static, so one reporter is shared by every workspace instance. ApplySortAsync calls it
    /// through a null-conditional, so sort errors are silently dropped until SetErrorReporter has
    /// been called.
    /// </summary>
    private static Action<Exception, string, string> _errorReporter;

    /// <summary>
    /// Walks up the visual tree from the DataGrid of the first column only. It assumes all the
    /// given columns belong to the same grid, and it returns null for a null or empty list.
    /// </summary>
    public static AnalysisWorkspace FindOwner(List<Morph.Controls.DataGrid.DataGridColumn> gridColumns)
    {
      if (!CollectionUtil.IsListNullOrEmpty(gridColumns))
      {
        return WpfUtil.FindParentByType<AnalysisWorkspace>(gridColumns[0].DataGrid);
      }

      return null;
    }

    public static Action<Exception, string, string> GetErrorReporter()
    {
      return _errorReporter;
    }

    public static void SetErrorReporter(Action<Exception, string, string> errorReporter)
    {
      _errorReporter = errorReporter;
    }

    /// <summary>
    /// Clears the wait cursor that ApplySortAsync sets and tells DialogLauncher that its blocking
    /// dialog is finished. Every exit path of a sort calls it, so the cursor and the dialog never
    /// outlive the operation.
    /// </summary>
    internal static void ResetBusyCursor()
    {
      Mouse.OverrideCursor = null;
      DialogLauncher.OnDialogClosed();
    }
    #endregion

    #region Constructors

    /// <summary>
    /// InitializeComponent must run first so the named XAML elements and resources exist.
    /// </summary>
    public AnalysisWorkspace()
    {
      InitializeComponent();

      // The order matters: InitializeMenuItems creates the two filter-by-value menu items, and
      // InitializeDataGrid then adds them to the grid's row menu. If the order were swapped, those
      // two items would still be null when they are added to the menu.
      this.InitializeFiltersPanel();
      this.InitializeMenuItems();
      this.InitializeDataGrid();
    }

    #endregion

    #region Fields

    /// <summary>
    /// Dataset currently shown in the grid: the output of the filters panel's DataChanged event, or
    /// the panel's FilteredDataset after a sort. It differs from _filteredDataset, which holds the
    /// input passed to SetDataset.
    /// </summary>
    private IDataset _dataset;
    private LocationAndSize _datasetLocationAndSize;
    /// <summary>
    /// Token source for the sort in flight. ApplySortAsync cancels it and replaces it on each new
    /// sort, and CancelRefresh cancels it on request.
    /// </summary>
    private CancellationTokenSource _overrideCursorCancellationTokenSource;
    private Action _showTableMetadataCallback;
    private Action _refreshCompletedCallback;

    protected ContextMenu ColumnContextMenu;
    private MenuItem _copyTextMenuItem;
    private MenuItem _exportMenuItem;
    private MenuItem _addFilterMenuItem;
    private MenuItem _removeFilterMenuItem;
    private MenuItem _sortAscendingMenuItem;
    private MenuItem _sortDescendingMenuItem;
    private MenuItem _clearSortMenuItem;
    private MenuItem _filterByValueMenuItem;
    private MenuItem _filterByValueOnlyMenuItem;
    /// <summary>
    /// Dataset last passed to SetDataset. CanAddFilters, CanShowTableMetadata, SetColumnWidth and
    /// ApplySortAsync all test this value, not the current dataset.
    /// </summary>
    private Dataset _filteredDataset;

    public ShortcutManager MenuManager = new ShortcutManager();
    /// <summary>
    /// Height used for the filters row whenever a layout other than DataGrid is applied (see
    /// UpdatePanelLayout). It starts at 350 and is overwritten after each splitter drag.
    /// </summary>
    private double _dataGridRowHeight = 350.0;
    #endregion

    #region Events

    /// <summary>
    /// The events are private and are exposed only through the Add/Remove method pairs below. Each
    /// Raise method invokes its event null-safely, so raising with no subscribers does nothing.
    /// </summary>
    private event ObjectEventHandler<IDataset> DataChanged;
    private event EventHandler SelectionChanged;
    private event EventHandler ContentRefreshed;
    private event EventHandler LayoutModeChanged;
    private event EventHandler FiltersChanged;
    private event EventHandler FilterPropertiesChanged;
    private event EventHandler FilterMetadataChanged;

    public void AddDataChangedHandler(ObjectEventHandler<IDataset> handler)
    {
      this.DataChanged += handler;
    }

    public void RemoveDataChangedHandler(ObjectEventHandler<IDataset> handler)
    {
      this.DataChanged -= handler;
    }

    public void AddSelectionChangedHandler(EventHandler handler)
    {
      this.SelectionChanged += handler;
    }

    public void RemoveSelectionChangedHandler(EventHandler handler)
    {
      this.SelectionChanged -= handler;
    }

    public void AddContentRefreshedHandler(EventHandler handler)
    {
      this.ContentRefreshed += handler;
    }

    public void RemoveContentRefreshedHandler(EventHandler handler)
    {
      this.ContentRefreshed -= handler;
    }

    public void AddLayoutModeChangedHandler(EventHandler handler)
    {
      this.LayoutModeChanged += handler;
    }

    public void RemoveLayoutModeChangedHandler(EventHandler handler)
    {
      this.LayoutModeChanged -= handler;
    }

    public void AddFiltersChangedHandler(EventHandler handler)
    {
      this.FiltersChanged += handler;
    }

    public void RemoveFiltersChangedHandler(EventHandler handler)
    {
      this.FiltersChanged -= handler;
    }

    public void AddFilterPropertiesChangedHandler(EventHandler handler)
    {
      this.FilterPropertiesChanged += handler;
    }

    public void RemoveFilterPropertiesChangedHandler(EventHandler handler)
    {
      this.FilterPropertiesChanged -= handler;
    }

    public void AddFilterMetadataChangedHandler(EventHandler handler)
    {
      this.FilterMetadataChanged += handler;
    }

    public void RemoveFilterMetadataChangedHandler(EventHandler handler)
    {
      this.FilterMetadataChanged -= handler;
    }

    protected virtual void RaiseDataChanged(ObjectEventArgs<IDataset> e)
    {
      this.DataChanged?.Invoke(this, e);
    }

    protected virtual void RaiseSelectionChanged(EventArgs e)
    {
      this.SelectionChanged?.Invoke(this, e);
    }

    protected virtual void RaiseSelectionChanged()
    {
      this.RaiseSelectionChanged(EventArgs.Empty);
    }

    protected virtual void RaiseContentRefreshed(EventArgs e)
    {
      this.ContentRefreshed?.Invoke(this, e);
    }

    protected virtual void RaiseContentRefreshed()
    {
      this.RaiseContentRefreshed(EventArgs.Empty);
    }

    protected virtual void RaiseLayoutModeChanged(EventArgs e)
    {
      this.LayoutModeChanged?.Invoke(this, e);
    }

    protected virtual void RaiseFiltersChanged(EventArgs e)
    {
      this.FiltersChanged?.Invoke(this, e);
    }

    protected virtual void RaiseFilterPropertiesChanged(EventArgs e)
    {
      this.FilterPropertiesChanged?.Invoke(this, e);
    }

    protected virtual void RaiseFilterMetadataChanged(EventArgs e)
    {
      this.FilterMetadataChanged?.Invoke(this, e);
    }
    #endregion

    #region Properties

    /// <summary>
    /// Returns the grid's current (filtered and sorted) data, as opposed to GetLoadedDataset, which
    /// returns the unfiltered input.
    /// </summary>
    public IDataset GetCurrentDataset()
    {
      return this._dataset;
    }

    private void SetCurrentDataset(IDataset dataset)
    {
      this._dataset = dataset;
    }

    public Dataset GetLoadedDataset()
    {
      return this._filteredDataset;
    }

    private void SetLoadedDataset(Dataset dataset)
    {
      this._filteredDataset = dataset;
    }

    public LocationAndSize GetSavedLocation()
    {
      return this._datasetLocationAndSize;
    }

    public void SetSavedLocation(LocationAndSize locationAndSize)
    {
      this._datasetLocationAndSize = locationAndSize;
    }

    public bool IsGridEmpty()
    {
      return this.AnalysisGrid.CanEditCells();
    }

    /// <summary>
    /// Asks the grid directly, so it returns whatever the grid last loaded, and null when
    /// AnalysisGrid itself is null.
    /// </summary>
    public IDataset GetActiveDataset()
    {
      return this.AnalysisGrid?.GetDataset();
    }

    /// <summary>
    /// Determines whether this control has a dataset.
    /// </summary>
    public bool HasLoadedDataset()
    {
      return this.GetLoadedDataset() != null && !this.GetLoadedDataset().IsEmpty;
    }

    public bool GetGridOption()
    {
      return this.AnalysisGrid.ShowFilterRow;
    }

    public void SetGridOption(bool value)
    {
      this.AnalysisGrid.ShowFilterRow = value;
    }

    public Cell GetCurrentCell()
    {
      return this.AnalysisGrid.GetCurrentCell();
    }

    public ColumnFormat GetColumnFormat()
    {
      return this.AnalysisGrid.GetCurrentColumnFormat();
    }

    public FontSizeSetting GetGridSettings()
    {
      return this.AnalysisGrid.GetGridSettings();
    }

    public void SetGridSettings(FontSizeSetting settings)
    {
      this.AnalysisGrid.SetGridSettings(settings);
    }

    /// <summary>
    /// The callback for the Show Table Metadata command.
    /// If not specified, the command is bound to the
    /// default behavior.
    /// </summary>
    public Action GetTableMetadataOverride()
    {
      return this._showTableMetadataCallback;
    }

    public void SetTableMetadataOverride(Action callback)
    {
      this._showTableMetadataCallback = callback;
    }

    public Action GetRefreshCompletedAction()
    {
      return this._refreshCompletedCallback;
    }

    public void SetRefreshCompletedAction(Action callback)
    {
      this._refreshCompletedCallback = callback;
    }

    /// <summary>
    /// The analysis view of this panel.
    /// </summary>
    public AnalysisView GetAnalysisView()
    {
      return this._filtersEditor.GetAnalysisView();
    }

    /// <summary>
    /// The analysis layout mode.
    /// </summary>
    public AnalysisViewLayoutMode GetLayoutMode()
    {
      return this.GetAnalysisView().LayoutMode;
    }

    public WindowLayoutSettings GetPanelSettings()
    {
      return this._filtersEditor.GetLayoutSettings();
    }

    public void SetPanelSettings(WindowLayoutSettings settings)
    {
      this._filtersEditor.SetLayoutSettings(settings);
      this._dataGridRowHeight = this._filtersEditor.GetPreferredWidth();
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Makes the menu manager re-query enabled, visible and checked state for every registered
    /// command, using the handlers attached in RegisterCommands.
    /// </summary>
    public virtual void UpdateMenuState()
    {
      this.MenuManager.RequestAll();
    }

    /// <summary>
    /// Clears both the analysis view and the dataset. SetAnalysisViewAsync is async void and is not
    /// awaited, so its remaining awaits can still be running when SetDataset(null) starts.
    /// </summary>
    public async void ReloadDatasetAsync()
    {
      this.SetAnalysisViewAsync(null);
      await this.SetDataset(null);
    }

    /// <summary>
    /// Cancelling the token also closes the "Sorting ..." dialog path: ApplySortAsync catches the
    /// resulting OperationCanceledException and only resets the cursor.
    /// </summary>
    public void CancelRefresh()
    {
      this._overrideCursorCancellationTokenSource?.Cancel();
    }

    /// <summary>
    /// Determines whether the Add Filter command can be executed.
    /// </summary>
    public bool CanAddFilters()
    {
      return this.GetLoadedDataset() != null && !this.GetLoadedDataset().IsEmpty;
    }

    /// <summary>
    /// Determines whether the Remove Filters command can be executed.
    /// </summary>
    public bool HasActiveFilters()
    {
      return this._filtersEditor.GetFilters().HasFilters;
    }

    /// <summary>
    /// The callback for the Add Filter command.
    /// </summary>
    public async Task AddFiltersAsync()
    {
      // The same guard as HasLoadedDataset. With no data, or an empty dataset, there are no
      // columns to offer, so the method returns silently.
      if (!this.CanAddFilters())
      {
        return;
      }

      // Candidate names are the dataset's fields followed by any filtered columns the dataset
      // lacks, with no duplicates. Example: fields [A,B] with filters on [B,C] give [A,B,C].
      List<string> columnNames = this.GetLoadedDataset().FieldNames.ToList();
      foreach (string columnName in this._filtersEditor.GetFilters().ColumnNamesDistinct)
      {
        if (!columnNames.Contains(columnName))
        {
          columnNames.Add(columnName);
        }
      }

      List<string> selectedColumnNames;
      FilterFacetType facetType;
      if (!FacetSelectionDialog.SelectNames(columnNames, out selectedColumnNames, out facetType, Window.GetWindow(this)))
      {
        return;
      }

      // A filter is about to be added, so the layout is widened if needed: TopOnly becomes All and
      // DataGrid becomes BottomOnly. Any other mode is left as it is.
      if (this.GetLayoutMode() == AnalysisViewLayoutMode.TopOnly)
      {
        this.ApplyLayoutMode(AnalysisViewLayoutMode.All);
      }
      else if (this.GetLayoutMode() == AnalysisViewLayoutMode.DataGrid)
      {
        this.ApplyLayoutMode(AnalysisViewLayoutMode.BottomOnly);
      }

      // AddFilters may return no id. In that case nothing is selected and the existing selection
      // stays.
      Guid? filterId = await this._filtersEditor.GetFilters().AddFilters(selectedColumnNames, facetType);
      if (filterId.HasValue)
      {
        this._filtersEditor.GetFilters().SelectFilter(filterId.Value);
      }
    }

    /// <summary>
    /// The callback for the Remove Filters command.
    /// </summary>
    public void RemoveFilters2()
    {
      List<FilterColumn> filterColumns;
      // Short-circuits, so the tag dialog opens only when some filter exists, and filters are
      // removed only if the user confirms a selection.
      if (this.HasActiveFilters() && TagSelectionDialog.TrySelectTags(this._filtersEditor.GetFilters().GetFilterInfos(), out filterColumns, Window.GetWindow(this)))
      {
        this._filtersEditor.GetFilters().RemoveFilters(filterColumns);
      }
    }

    /// <summary>
    /// Determines whether this control can show the
    /// table metadata.
    /// </summary>
    public bool CanShowTableMetadata()
    {
      return this.GetLoadedDataset() != null && !this.GetLoadedDataset().IsEmpty;
    }

    /// <summary>
    /// The callback for the Show Table Metadata command.
    /// </summary>
    public async void ShowTableMetadataAsync()
    {
      if (this.CanShowTableMetadata())
      {
        // A callback set through SetTableMetadataOverride replaces the built-in dialog entirely.
        if (this.GetTableMetadataOverride() != null)
        {
          this.GetTableMetadataOverride().Invoke();
        }
        else
        {
          ColumnSelectionOption filterCreationPrompt;
          // Seeded with the currently filtered columns and passed by ref, so on return it holds
          // the user's edited column choice.
          List<string> selectedColumnNames =
            this._filtersEditor.GetFilters().ColumnNamesDistinct;
          if (TableMetadataDialog.ShowTableMetadataDialog(
            this.GetLoadedDataset(),
            ref selectedColumnNames,
            out filterCreationPrompt,
            this.GetSavedLocation(),
            Window.GetWindow(this)))
          {
            // The filter set is replaced first. The optional column prompt then adds a filter, or
            // selects an existing one, on top of that new set.
            await this._filtersEditor.GetFilters().SetFilters(selectedColumnNames);
            if (filterCreationPrompt != null)
            {
              await this._filtersEditor.GetFilters().AddOrSelect(filterCreationPrompt);
            }
          }
        }
      }
    }

    public void ApplyFiltersToView(bool value)
    {
      this.GetAnalysisView().Filters = this._filtersEditor.GetFilters().GetFilters(value);
    }

    /// <summary>
    /// SetDataset under the name the catalog execution tab calls.
    /// </summary>
    public Task ShowDatasetAsync(Dataset dataset) => this.SetDataset(dataset);

    /// <summary>
    /// Sets the specified dataset to the control.
    /// </summary>
    /// <param name="dataset"></param>
    public async virtual Task SetDataset(Dataset dataset)
    {
      // Order matters: the grid and the filters panel must hold the new dataset before
      // ApplySortAsync looks up the sort column's index in it. A null dataset is accepted, and
      // ApplySortAsync then returns at once.
      this.SetLoadedDataset(dataset);
      this.AnalysisGrid.LoadDataset(this.GetLoadedDataset());
      await this._filtersEditor.GetFilters().SetDataset(this.GetLoadedDataset());
      this._filtersEditor.GetTypedPanel().InitializeDataset(this.GetLoadedDataset());

      await this.ApplySortAsync();
    }

    /// <summary>
    /// Sets the specified analysis view to the control.
    /// </summary>
    /// <param name="analysisView"></param>
    public async void SetAnalysisViewAsync(AnalysisView analysisView)
    {
      // The layout mode is read before the view is replaced, so an empty or null incoming view
      // keeps the mode the user already had.
      AnalysisViewLayoutMode layoutMode =
        this.GetLayoutMode();
      this._filtersEditor.SetAnalysisView(
        analysisView ?? new AnalysisView());

      // Only a non-empty view imposes its own saved layout mode. The extra UpdatePanelLayout call
      // repeats the layout step already done inside ApplyLayoutMode.
      if (!AnalysisView.IsNullOrEmpty(this._filtersEditor.GetAnalysisView()))
      {
        this.ApplyLayoutMode(this._filtersEditor.GetAnalysisView().LayoutMode);
        this.UpdatePanelLayout(this._filtersEditor.GetAnalysisView().LayoutMode);
      }
      else
      {
        this.ApplyLayoutMode(layoutMode);
      }

      // Filters come from the newly set view, and statistics are refreshed before the view's sort
      // is applied to the data.
      await this._filtersEditor.GetFilters().SetFilters(this._filtersEditor.GetAnalysisView().Filters);
      this._filtersEditor.GetTypedPanel().RefreshStatistics(this._filtersEditor.GetAnalysisView());
      await this.ApplySortAsync();
    }

    /// <summary>
    /// The single place that changes layout mode. It updates the stored view, the filters editor
    /// and the row sizes, then raises LayoutModeChanged, so callers should not set LayoutMode
    /// directly.
    /// </summary>
    public void ApplyLayoutMode(AnalysisViewLayoutMode layoutMode)
    {
      this.GetAnalysisView().LayoutMode = layoutMode;
      this._filtersEditor.SetLayoutMode(layoutMode);
      this.UpdatePanelLayout(layoutMode);
      this.RaiseLayoutModeChanged(EventArgs.Empty);
    }

    /// <summary>
    /// Only BottomOnly→All and DataGrid→TopOnly are handled. In TopOnly or All the call does
    /// nothing, so the method never hides the top panel.
    /// </summary>
    public void ToggleTopPanel()
    {
      if (this.GetLayoutMode() == AnalysisViewLayoutMode.BottomOnly)
      {
        this.ApplyLayoutMode(AnalysisViewLayoutMode.All);
        return;
      }

      if (this.GetLayoutMode() == AnalysisViewLayoutMode.DataGrid)
      {
        this.ApplyLayoutMode(AnalysisViewLayoutMode.TopOnly);
      }
    }

    /// <summary>
    /// Mirror of ToggleTopPanel: TopOnly→All and DataGrid→BottomOnly. Every other mode is left
    /// unchanged.
    /// </summary>
    public void ToggleBottomPanel()
    {
      if (this.GetLayoutMode() == AnalysisViewLayoutMode.TopOnly)
      {
        this.ApplyLayoutMode(AnalysisViewLayoutMode.All);
        return;
      }

      if (this.GetLayoutMode() == AnalysisViewLayoutMode.DataGrid)
      {
        this.ApplyLayoutMode(AnalysisViewLayoutMode.BottomOnly);
      }
    }

    public bool HasGridRows()
    {
      return !this.IsGridEmpty();
    }

    public void DelayGridUpdate()
    {
      this.AnalysisGrid.SetCurrentRow(1000);
    }
    #endregion

    #region Event Handlers

    /// <summary>
    /// Commands are registered on each Loaded event, not in the constructor, so a control that is
    /// unloaded and later reloaded re-registers after Root_Unloaded has cleared the manager.
    /// </summary>
    private void Root_Loaded(object sender, RoutedEventArgs e)
    {
      this.RegisterCommands();
    }

    private void Root_Unloaded(object sender, RoutedEventArgs e)
    {
      this.MenuManager.Clear3();
    }

    private void Root_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Caps the filters row so the grid row keeps its minimum height. Example: new height 600,
      // drag bar 6 and grid minimum 100 give a cap of 494, and a filters row 520 high is shrunk to
      // 494. Math.Max stops a very small window from producing a negative cap.
      double maxHeight = Math.Max(0.0,
        e.NewSize.Height - this._dragBarRowDefinition.ActualHeight - this._gridRowDefinition.MinHeight);
      this._filtersRowDefinition.MaxHeight = maxHeight;
      if (this._filtersRowDefinition.ActualHeight > maxHeight)
      {
        this._filtersRowDefinition.Height = new GridLength(maxHeight);
      }
    }

    private void RootGrid_DragCompleted(object sender,
      DragCompletedEventArgs e)
    {
      // The filters editor's height after the splitter drag becomes the height restored by the
      // next UpdatePanelLayout.
      this._dataGridRowHeight =
        this._filtersEditor.ActualHeight;
      this._filtersEditor.SaveLayoutHeight();
    }

    private void FiltersPanel_FilterPropertiesChanged(object sender,
      EventArgs e)
    {
      this.RaiseFilterPropertiesChanged(e);
    }

    private void FiltersPanel_SelectedFilterChanged(object sender,
      EventArgs e)
    {
      // Selecting a filter changes which column gets the "selected" highlight, so the headers are
      // redrawn.
      this.RefreshColumnHeaders();
    }

    private void DataGridCellContextMenu_Opened(
      object sender,
      RoutedEventArgs e)
    {
      // Menu state is refreshed before the menu is shown, because Add/Remove filter and the sort
      // check marks depend on the column under the cursor.
      this.UpdateMenuState();
      this.UpdateColumnContextMenuItems(
        this.ColumnContextMenu.Items,
        this.GetActiveDataset(),
        this.AnalysisGrid.GetCurrentColumn());

      // The copy-text item is offered only when the current cell has non-empty text.
      if (!string.IsNullOrEmpty(this.AnalysisGrid.GetCurrentCellText()))
      {
        this.CreateCopyTextContextMenuItem(
          this.ColumnContextMenu.Items,
          this.GetActiveDataset(),
          this.AnalysisGrid.GetCurrentRow());
      }
    }

    private void RowContextMenu_Opened(
      object sender,
      RoutedEventArgs e)
    {
      this.UpdateContextMenuItems(
        this.AnalysisGrid.GetRowContextMenu().Items,
        this.GetActiveDataset(),
        this.AnalysisGrid.GetCurrentRow(),
        this.AnalysisGrid.GetCurrentColumn());
    }

    /// <summary>
    /// Hooks for subclasses. The base versions add no menu items, and CanSelectColumn reports false
    /// for every column.
    /// </summary>
    protected virtual void CreateCopyTextContextMenuItem(
        ItemCollection items,
        IDataset copyableDataset,
        int copyableRecordIndex)
    {
    }

    /// <summary>Lets a subclass put the commands of the current column into the column menu as it opens.</summary>
    protected virtual void UpdateColumnContextMenuItems(
        ItemCollection items,
        IDataset dataset,
        int columnIndex)
    {
    }

    /// <summary>
    /// Called each time the row context menu opens, with the grid's current row and column indices.
    /// </summary>
    protected virtual void UpdateContextMenuItems(
        ItemCollection items,
        IDataset copyableDataset,
        int copyableRecordIndex,
        int copyableFieldIndex)
    {
    }

    protected virtual bool CanSelectColumn(int columnIndex)
    {
      return false;
    }
    #endregion

    #region Initialization

    private void InitializeFiltersPanel()
    {
      FiltersPanel filtersPanel = this._filtersEditor.GetFilters();
      filtersPanel.RemovalDropZone = this._removalDropZone;
      // These callbacks let the filters panel's own buttons reuse this control's checks and
      // actions, so they stay consistent with the column menu.
      filtersPanel.CanAddFiltersCallback = () => this.CanAddFilters();
      filtersPanel.CanRemoveFiltersCallback = this.HasActiveFilters;
      filtersPanel.AddFiltersCallback = this.AddFiltersAsync;
      filtersPanel.RemoveFiltersCallback = this.RemoveFilters2;
      filtersPanel.CanShowTableMetadataCallback = this.CanShowTableMetadata;
      filtersPanel.ShowTableMetadataCallback = this.ShowTableMetadataAsync;
      // Runs each time the filters panel produces new data. The event is raised before the grid
      // loads the data, so subscribers see the new dataset even when the grid load below fails.
      filtersPanel.DataChanged += async (sender, e) =>
      {
        this.SetCurrentDataset(e.Object);
        this.RaiseDataChanged(new ObjectEventArgs<IDataset>(this.GetCurrentDataset()));

        try
        {
          this.AnalysisGrid.LoadDataset(this.GetCurrentDataset());
          this._filtersEditor.GetTypedPanel().UpdateDataset(this.GetCurrentDataset());
          this.RefreshColumnHeaders();
          await this._filtersEditor.RefreshAsync();
          // The completion callback runs only after the filters editor has refreshed without
          // throwing.
          this.GetRefreshCompletedAction()?.Invoke();
        }
        catch (Exception ex)
        {
          // A failure during reload is not rethrown. It is shown as text in the grid's search box
          // and the grid is emptied.
          this.AnalysisGrid.SetSearchText("Error: " + ex.Message);
          this.AnalysisGrid.ClearGrid();
        }
      };
      filtersPanel.SelectedFilterChanged += this.FiltersPanel_SelectedFilterChanged;
      filtersPanel.FiltersChanged += (sender, e) => this.RaiseFiltersChanged(e);
      filtersPanel.FilterPropertiesChanged += this.FiltersPanel_FilterPropertiesChanged;
    }

    /// <summary>
    /// Initializes the data grid.
    /// </summary>
    private void InitializeDataGrid()
    {
      // These lines wire the grid's notifications to this control's events and filter actions.
      // Each grid action is paired with the handler named in its own call.
      this.AnalysisGrid.SetSelectionChangedAction(this.RaiseContentRefreshed);
      this.AnalysisGrid.SetDataLoadedAction(this.RaiseSelectionChanged);
      this.AnalysisGrid.SetColumnChangedAction(this.SelectField);
      // The addition drop zone is shown only while more than one grid index is selected, and the
      // focus-changed action below hides it.
      this.AnalysisGrid.SetScrollChangedAction(() =>
        this._filtersEditor.GetFilters().ShowAdditionDropZone(this.AnalysisGrid.GetSelectedIndices().Count > 1));
      this.AnalysisGrid.SetFocusChangedAction(this.HideAdditionDropZone);
      this.AnalysisGrid.SetCornerIndicatorProvider(this.CanSelectColumn);
      this.AnalysisGrid.SetCellActivatedAction(this.SetColumnWidth);
      // This grid notification adds a value filter. With Control held alone it uses the exclusive
      // variant; otherwise, including Control with other modifiers, it uses the additive one.
      this.AnalysisGrid.SetSortChangedAction(async () =>
      {
        if (Keyboard.Modifiers == ModifierKeys.Control)
        {
          await this.AddOrSelectValueExclusiveAsync();
        }
        else
        {
          await this.AddOrSelectValueAsync();
        }
      });
      this.AnalysisGrid.SetWidthByNameProvider(this.GetColumnWidth);
      // The header menu is the same resource instance that InitializeMenuItems searched, so the
      // items found there are the ones shown in the header.
      this.AnalysisGrid.SetColumnHeaderMenu((ContextMenu)this.FindResource(DataGridCellMenuKey));
      // Appends a separator and the two filter-by-value items to the grid's existing row menu.
      // This relies on InitializeMenuItems having run first.
      this.AnalysisGrid.GetRowContextMenu().Opened += this.RowContextMenu_Opened;
      this.AnalysisGrid.GetRowContextMenu().Items.Add(new Separator());
      this.AnalysisGrid.GetRowContextMenu().Items.Add(this._filterByValueMenuItem);
      this.AnalysisGrid.GetRowContextMenu().Items.Add(this._filterByValueOnlyMenuItem);
    }

    /// <summary>
    /// Initializes the data grid cell context menu.
    /// </summary>
    private void InitializeMenuItems()
    {
      // Menu items are located by their XAML names. A renamed item makes FindLogicalNode return
      // null, and that null item is still registered with the menu manager.
      this.ColumnContextMenu =
        (ContextMenu)this.FindResource(DataGridCellMenuKey);

      this._copyTextMenuItem =
        (MenuItem)LogicalTreeHelper.FindLogicalNode(this.ColumnContextMenu, "_ctxCopyTextAsMenuItem");
      this._exportMenuItem =
        (MenuItem)LogicalTreeHelper.FindLogicalNode(this.ColumnContextMenu, "_ctxExportMenuItem");
      this._addFilterMenuItem =
        (MenuItem)LogicalTreeHelper.FindLogicalNode(this.ColumnContextMenu, "_ctxAddFilterMenuItem");
      this._removeFilterMenuItem =
        (MenuItem)LogicalTreeHelper.FindLogicalNode(this.ColumnContextMenu, "_ctxRemoveFilterMenuItem");
      this._sortAscendingMenuItem =
        (MenuItem)LogicalTreeHelper.FindLogicalNode(this.ColumnContextMenu, "_ctxSortAscendingMenuItem");
      this._sortDescendingMenuItem =
        (MenuItem)LogicalTreeHelper.FindLogicalNode(this.ColumnContextMenu, "_ctxSortDescendingMenuItem");
      this._clearSortMenuItem =
        (MenuItem)LogicalTreeHelper.FindLogicalNode(this.ColumnContextMenu, "_ctxClearSortMenuItem");

      // These two items are built in code rather than in XAML because they go into the grid's row
      // menu, not the column menu.
      this._filterByValueMenuItem =
        global::ControlFactory.CreateMenuItem(Localizer.Localize("Filter By Value"), null, null, null, null);
      this._filterByValueOnlyMenuItem =
        global::ControlFactory.CreateMenuItem(Localizer.Localize("Filter By This Value Only"), null, null, null, null);
    }

    private void RegisterCommands()
    {
      // The manager is reset first so that registrations from an earlier load do not pile up.
      // SetHostElement and the query handlers follow, and a final UpdateMenuState applies the
      // initial state.
      this.MenuManager.Reset();
      this.MenuManager.Register(CopyCommandName, this._copyTextMenuItem, null);
      this.MenuManager.Register(ExportCommandName, this._exportMenuItem, null);
      this.MenuManager.Register(AddFiltersCommandName, this._addFilterMenuItem, null);
      this.MenuManager.Register(RemoveFiltersCommandName, this._removeFilterMenuItem, null);
      this.MenuManager.Register(SortAscendingCommandName, this._sortAscendingMenuItem, null);
      this.MenuManager.Register(SortDescendingCommandName, this._sortDescendingMenuItem, null);
      this.MenuManager.Register(ClearSortCommandName, this._clearSortMenuItem, null);
      this.MenuManager.Register(FilterByValueCommandName, this._filterByValueMenuItem, null);
      this.MenuManager.Register(FilterByValueOnlyCommandName, this._filterByValueOnlyMenuItem, null);
      this.MenuManager.SetHostElement(this);
      // Four handlers are attached: enabled state (OnCanExecuteCommand), visibility
      // (OnQueryCommandVisible), checked state (OnQueryCommandToggled) and execution
      // (OnCommandExecuted).
      this.MenuManager.AddDiagramRequestedHandler(this.OnCanExecuteCommand);
      this.MenuManager.AddDependencyRequestedHandler(this.OnQueryCommandVisible);
      this.MenuManager.AddLayoutRequestedHandler(this.OnQueryCommandToggled);
      this.MenuManager.AddTriggeredHandler(this.OnCommandExecuted);
      this.UpdateMenuState();
    }
    #endregion

    #region Command Handlers

    /// <summary>
    /// Add and Remove filter are mutually exclusive, depending on whether the current column
    /// already has a filter. Every other command is always enabled.
    /// </summary>
    private void OnCanExecuteCommand(object sender, StatusEventArgs e)
    {
      string commandName = e.GetMessage();
      if (commandName == AddFiltersCommandName)
      {
        e.SetIsHandled(!this.SelectedColumnHasFilter());
      }
      else if (commandName == RemoveFiltersCommandName)
      {
        e.SetIsHandled(this.SelectedColumnHasFilter());
      }
      else
      {
        e.SetIsHandled(true);
      }
    }

    /// <summary>
    /// Uses the same rule as enabling: only one of Add filter and Remove filter is visible at a
    /// time, and all other commands stay visible.
    /// </summary>
    private void OnQueryCommandVisible(object sender, MessageEventArgs2 e)
    {
      string commandName = e.GetMessage();
      if (commandName == AddFiltersCommandName)
      {
        e.SetProceed(!this.SelectedColumnHasFilter());
      }
      else if (commandName == RemoveFiltersCommandName)
      {
        e.SetProceed(this.SelectedColumnHasFilter());
      }
      else
      {
        e.SetProceed(true);
      }
    }

    /// <summary>
    /// The check marks come from the first sort description. Clear Sort shows as checked when the
    /// current column is not sorted, and non-sort commands are never checked.
    /// </summary>
    private void OnQueryCommandToggled(object sender, MessageEventArgs e)
    {
      string commandName = e.GetMessage();
      if (commandName == SortAscendingCommandName)
      {
        e.SetHandled(this.GetSortOrder() == SortOrder.Ascending);
      }
      else if (commandName == SortDescendingCommandName)
      {
        e.SetHandled(this.GetSortOrder() == SortOrder.Descending);
      }
      else if (commandName == ClearSortCommandName)
      {
        e.SetHandled(!this.GetSortOrder().HasValue);
      }
      else
      {
        e.SetHandled(false);
      }
    }

    /// <summary>
    /// Dispatch by registered name. Names that match no case are ignored. Because the method is
    /// async void, exceptions from the awaited filter-by-value calls are not returned to the menu
    /// manager.
    /// </summary>
    private async void OnCommandExecuted(object sender, NamedValueEventArgs e)
    {
      switch (e.GetName())
      {
        case CopyCommandName:
          this.AnalysisGrid.CopySelection();
          break;
        case ExportCommandName:
          this.AnalysisGrid.ExportSelection();
          break;
        case AddFiltersCommandName:
          this.AddFilterControls();
          break;
        case RemoveFiltersCommandName:
          this.RemoveSelectedColumnFilters();
          break;
        case SortAscendingCommandName:
          this.SetSortOrder(SortOrder.Ascending);
          break;
        case SortDescendingCommandName:
          this.SetSortOrder(SortOrder.Descending);
          break;
        case ClearSortCommandName:
          this.SetSortOrder(null);
          break;
        case FilterByValueCommandName:
          await this.AddOrSelectValueAsync();
          break;
        case FilterByValueOnlyCommandName:
          await this.AddOrSelectValueExclusiveAsync();
          break;
      }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// The column index is resolved against the grid's dataset, not the loaded dataset, so it
    /// matches the columns the grid currently shows.
    /// </summary>
    private async void SelectField(int columnIndex)
    {
      await this._filtersEditor.GetFilters().AddOrSelect(this.AnalysisGrid.GetDataset().Fields[columnIndex].Name);
    }

    private void HideAdditionDropZone()
    {
      this._filtersEditor.GetFilters().HideAdditionDropZone();
    }

    /// <summary>
    /// The inclusive bounds check keeps the index valid. With 5 fields, indices 0 to 4 pass and 5
    /// is skipped.
    /// </summary>
    private void SetColumnWidth(int columnIndex, int width)
    {
      if (NumberUtil.IsBetween(columnIndex, 0, this.GetLoadedDataset().Fields.Length - 1, true, true))
      {
        Field field = this.GetLoadedDataset().Fields[columnIndex];
        if (field != null)
        {
          // The width is written both to the field metadata and to the view. The view is what
          // GetColumnWidth consults first, so it keeps the width across dataset reloads.
          field.MetaColumn.Width = width;
          if (this.GetAnalysisView() != null)
          {
            // A column entry is created on first resize, so the view holds only columns the user
            // has resized or that were saved before.
            AnalysisColumn analysisColumn = this.GetAnalysisView().Columns.FindByKey(field.Name);
            if (analysisColumn == null)
            {
              analysisColumn = new AnalysisColumn(field.Name);
              this.GetAnalysisView().Columns.Add(analysisColumn);
            }
            analysisColumn.Width = width;
          }
        }
      }
    }

    /// <summary>
    /// Width lookup order: the view's saved width, then the active dataset's field metadata width,
    /// then DefaultColumnWidth (80). A view column without a width falls through to the dataset.
    /// </summary>
    private int GetColumnWidth(string value)
    {
      if (this.GetAnalysisView() != null &&
        !CollectionUtil.IsListNullOrEmpty(
          this.GetAnalysisView().Columns))
      {
        AnalysisColumn analysisColumn =
          this.GetAnalysisView().Columns.FindByKey(value);

        if (analysisColumn != null)
        {
          if (analysisColumn.Width.HasValue)
          {
            return analysisColumn.Width.Value;
          }
        }
      }

      if (this.GetActiveDataset() != null)
      {
        FSharpOption<IField> field = this.GetActiveDataset().FindField(value);
        if (OptionExt.IsSome(field))
        {
          return field.Value.MetaColumn.Width;
        }
      }

      return DefaultColumnWidth;
    }

    /// <summary>
    /// Highlights and the sort arrow are recomputed before RefreshGrid, so a single redraw shows
    /// both.
    /// </summary>
    private void RefreshColumnHeaders()
    {
      this.UpdateColumnHighlights();
      this.UpdateSortIndicator();
      this.AnalysisGrid.RefreshGrid();
    }

    private void UpdateSortIndicator()
    {
      // Only the first sort description is shown. An order that is neither ascending nor
      // descending leaves the indicator untouched.
      if (this.GetAnalysisView() != null && !CollectionUtil.IsListNullOrEmpty(this.GetAnalysisView().SortDescriptions))
      {
        SortDescription sortDescription = this.GetAnalysisView().SortDescriptions[0];
        if (sortDescription.SortOrder == SortOrder.Ascending)
        {
          this.AnalysisGrid.SetSortIndicator(sortDescription.SortColumn, SortIndicator.Ascending);
          return;
        }

        if (sortDescription.SortOrder == SortOrder.Descending)
        {
          this.AnalysisGrid.SetSortIndicator(sortDescription.SortColumn, SortIndicator.Descending);
        }
      }
    }

    private void UpdateColumnHighlights()
    {
      if (this.GetActiveDataset() != null)
      {
        // The selected-column highlight takes precedence: a column that is both selected and
        // filtered gets only the selected colour.
        for (int i = 0; i <= this.GetActiveDataset().Fields.Length - 1; i++)
        {
          string columnName = this.GetActiveDataset().Fields[i].Name;
          if (this._filtersEditor.GetFilters().SelectedColumnName == columnName)
          {
            this.AnalysisGrid.SetColumnHighlight(i, HighlightKind.Selected, (Color)this.FindResource(SelectedColumnColorKey));
          }
          else if (this._filtersEditor.GetFilters().FilterExists(columnName))
          {
            this.AnalysisGrid.SetColumnHighlight(i, HighlightKind.Filtered, (Color)this.FindResource(FilteredColumnColorKey));
          }
          else
          {
            this.AnalysisGrid.SetColumnHighlight(i, HighlightKind.None, null);
          }
        }
      }
    }

    private SortOrder? GetSortOrder()
    {
      // Reports an order only when the current cell's text equals the first sort column's name. On
      // any other column it returns null, which makes Clear Sort appear checked.
      if (this.GetAnalysisView() != null &&
        !CollectionUtil.IsListNullOrEmpty(this.GetAnalysisView().SortDescriptions) &&
        this.AnalysisGrid.GetCurrentCellText() == this.GetAnalysisView().SortDescriptions[0].SortColumn)
      {
        if (this.GetAnalysisView().SortDescriptions[0].SortOrder == SortOrder.Ascending)
        {
          return SortOrder.Ascending;
        }

        if (this.GetAnalysisView().SortDescriptions[0].SortOrder == SortOrder.Descending)
        {
          return SortOrder.Descending;
        }
      }

      return null;
    }

    private async void SetSortOrder(SortOrder? sortOrder)
    {
      // All existing sort descriptions are dropped, so the view holds at most one sort at a time.
      // A null order, or an empty current cell text, leaves the view unsorted.
      this.GetAnalysisView().SortDescriptions.Clear();
      if (!string.IsNullOrEmpty(this.AnalysisGrid.GetCurrentCellText()) && sortOrder.HasValue)
      {
        this.GetAnalysisView().SortDescriptions.Add(
          new SortDescription(this.AnalysisGrid.GetCurrentCellText(), sortOrder.Value));
      }

      await this.ApplySortAsync();
    }

    private async Task ApplySortAsync()
    {
      // Returns without work when no dataset is loaded or the view is empty, so SetDataset(null)
      // and a blank view never show the sorting dialog.
      if (this.GetLoadedDataset() == null || this.GetAnalysisView().IsEmpty)
      {
        return;
      }

      try
      {
        // The defaults -1 and None stand for "no sort". If the saved sort column is missing from
        // the loaded dataset, they stay in place, so the Sort call is skipped but the grid is
        // still reloaded below.
        int sortColumnIndex = -1;
        SortOrderWithNone sortOrder = SortOrderWithNone.None;
        if (this.GetAnalysisView() != null && !CollectionUtil.IsListNullOrEmpty(this.GetAnalysisView().SortDescriptions))
        {
          FSharpOption<int> fieldIndex = this.GetLoadedDataset().FindFieldIndex(this.GetAnalysisView().SortDescriptions[0].SortColumn);
          if (OptionExt.IsSome(fieldIndex))
          {
            sortColumnIndex = fieldIndex.Value;
            sortOrder = this.GetAnalysisView().SortDescriptions[0].SortOrder == SortOrder.Ascending
              ? SortOrderWithNone.Ascending
              : SortOrderWithNone.Descending;
          }
        }

        // Any earlier sort is cancelled before its token source is replaced, so only the newest
        // sort can finish. The new token is handed both to the blocking dialog and to the Sort
        // call.
        Mouse.OverrideCursor = Cursors.Wait;
        this._overrideCursorCancellationTokenSource?.Cancel();
        this._overrideCursorCancellationTokenSource =
          new CancellationTokenSource();
        DialogLauncher.ShowBlockingDialog(
          "Sorting ...",
          this._overrideCursorCancellationTokenSource,
          Window.GetWindow(this),
          500);

        // Without a resolved column no sort runs, yet the grid is still reloaded from the filters
        // panel's FilteredDataset.
        if (sortColumnIndex != -1)
        {
          await this._filtersEditor.GetFilters().Sort(sortColumnIndex, sortOrder, this._overrideCursorCancellationTokenSource.Token);
        }

        // The cursor is reset before the reload steps. An exception from the reload therefore
        // lands in the generic catch below, which resets it a second time.
        ResetBusyCursor();
        this.SetCurrentDataset(this._filtersEditor.GetFilters().FilteredDataset);
        this.AnalysisGrid.LoadDataset(this.GetCurrentDataset());
        this._filtersEditor.GetTypedPanel().UpdateDataset(this.GetCurrentDataset());
        this.RefreshColumnHeaders();
        await this._filtersEditor.RefreshAsync();
      }
      catch (OperationCanceledException)
      {
        // Cancellation through CancelRefresh or a newer sort ends here quietly, with no error
        // report.
        ResetBusyCursor();
      }
      catch (Exception ex)
      {
        ResetBusyCursor();
        // A cancellation wrapped in another exception is also suppressed. Any other failure goes
        // to the static error reporter, if one is set.
        if (!(ex.InnerException is OperationCanceledException))
        {
          GetErrorReporter()?.Invoke(
            ex,
            "An error has occurred while sorting the selected columns.",
            string.Empty);
        }
      }
    }

    private bool SelectedColumnHasFilter()
    {
      return this._filtersEditor.GetFilters().FilterExists(this.AnalysisGrid.GetCurrentCellText());
    }

    private async void AddFilterControls()
    {
      // Tracks whether at least one new filter was created, so that headers and layout are changed
      // only when something was actually added.
      bool filterAdded = false;
      foreach (string columnName in this.AnalysisGrid.GetSelectedColumnNames())
      {
        // Columns that already have a filter are skipped, so repeating the command does not create
        // duplicates.
        if (this._filtersEditor.GetFilters().FilterExists(columnName))
        {
          continue;
        }

        await this._filtersEditor.GetFilters().AddFilterControl(columnName, default(FilterFacetType));
        filterAdded = true;
      }

      if (filterAdded)
      {
        this.RefreshColumnHeaders();
        // After adding, the filters must be visible. A mode other than All or BottomOnly is
        // switched to BottomOnly.
        if (!HelperUtil.IsOneOf(this.GetLayoutMode(), AnalysisViewLayoutMode.All, AnalysisViewLayoutMode.BottomOnly))
        {
          this.ApplyLayoutMode(AnalysisViewLayoutMode.BottomOnly);
        }
      }
    }

    private void RemoveSelectedColumnFilters()
    {
      // Filters are removed one column at a time, and only for the selected columns that actually
      // have a filter.
      foreach (string columnName in this.AnalysisGrid.GetSelectedColumnNames())
      {
        if (this._filtersEditor.GetFilters().FilterExists(columnName))
        {
          this._filtersEditor.GetFilters().RemoveFilters(new List<string> { columnName });
        }
      }
    }

    private async Task AddOrSelectValueAsync()
    {
      // The final false marks the ordinary "Filter By Value" variant.
      // AddOrSelectValueExclusiveAsync passes true for "Filter By This Value Only".
      await this._filtersEditor.GetFilters().AddOrSelectValue(
        this.AnalysisGrid.GetCurrentCellText(),
        this.AnalysisGrid.GetCurrentRow(),
        this.AnalysisGrid.GetCurrentColumn(),
        false);
    }

    private async Task AddOrSelectValueExclusiveAsync()
    {
      await this._filtersEditor.GetFilters().AddOrSelectValue(
        this.AnalysisGrid.GetCurrentCellText(),
        this.AnalysisGrid.GetCurrentRow(),
        this.AnalysisGrid.GetCurrentColumn(),
        true);
    }

    private void UpdatePanelLayout(AnalysisViewLayoutMode layoutMode)
    {
      // The filter border and the splitter are hidden only in DataGrid mode.
      WpfUtil.SetVisibility(
        layoutMode != AnalysisViewLayoutMode.DataGrid,
        new UIElement[] { this.FilterBorder, this.RowSplitter });

      if (layoutMode == AnalysisViewLayoutMode.DataGrid)
      {
        // In DataGrid mode the filters row and the drag bar collapse to zero. The minimum height
        // is cleared as well, since otherwise it would keep the row open.
        this._filtersRowDefinition.Height =
          new GridLength(0.0);
        this._filtersRowDefinition.MinHeight = 0.0;
        this._dragBarRowDefinition.Height =
          new GridLength(0.0);
      }
      else
      {
        // In every other mode the filters row returns to the remembered height, with a minimum of
        // 200, and the drag bar sizes to its content.
        this._filtersRowDefinition
          .Height = new GridLength(this._dataGridRowHeight);
        this._filtersRowDefinition.MinHeight = 200.0;
        this._dragBarRowDefinition.Height =
          GridLength.Auto;
      }

      // Forces an immediate layout pass so that ActualHeight values read afterwards, as in
      // Root_SizeChanged and RootGrid_DragCompleted, reflect the new row sizes.
      this.UpdateLayout();
    }
    #endregion
  }
}
