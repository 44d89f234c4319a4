/*
 * Connects a filters panel to a workspace table control. It reads the active action's first output
 * dataset, shows filter results in the table by overriding its dataset with a projection, and
 * writes the filter set back to the table's analysis view when filters are applied or the panel
 * closes. Initialize stores the table control and hooks the table view's column drag and
 * double-click callbacks, and most members check that stored control before acting. Changes to
 * filters, filter properties, selected values or metadata mark the work area's project as changed
 * and make WPF requery command states.
 */
using AnalysisPanels;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Filters;
using Morph.FSContracts;
using Morph.Workflow;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.Workspace;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Morph.Analysis;

internal class WorkspaceFiltersPanel
  : FiltersPanel
{
  /// <summary>
  /// Routes the base panel's add, remove and metadata buttons to this class. The lambdas re-read
  /// the properties on every call, so enabling follows the current state.
  /// </summary>
  public WorkspaceFiltersPanel()
  {
    NoDataMessage = Localize("workspace_filters_panel_no_data");
    NoFiltersText = Localize("workspace_filters_panel_no_filters");
    CanAddFiltersCallback = () => CanAddFilters;
    CanRemoveFiltersCallback = () => CanRemoveFilters;
    AddFiltersCallback = AddFilters;
    RemoveFiltersCallback = RemoveFilters;
    CanShowTableMetadataCallback = () => CanShowTableMetadata;
    ShowTableMetadataCallback = ShowTableMetadata;
    InitializeContextMenu();
  }

  /// <summary>
  /// A null control leaves the panel unbound. Otherwise Update sets the active dataset first, and
  /// then the filters saved on the table's analysis view are loaded.
  /// </summary>
  public async Task Initialize(WorkspaceTableControl tblCtl)
  {
    _tblCtl = tblCtl;
    if (tblCtl != null)
    {
      _tblCtl.TableView.ColumnsDragStartingCallback = HandleColumnsDragStarting;
      _tblCtl.TableView.ColumnsDragCompletedCallback = HandleColumnsDragCompleted;
      _tblCtl.TableView.OverrideColumnDoubleClickCallback = HandleColumnDoubleClick;
      await Update();
      await SetFilters(_tblCtl.Table.AnalysisView.Filters);
    }
  }
  /// <summary>
  /// Does nothing without an active action. Failures go to Global.HandleException and are not
  /// thrown, so an awaiting caller never sees a faulted task.
  /// </summary>
  public async Task Update()
  {
    try
    {
      if (_tblCtl?.ActiveAction != null)
      {
        var ds = GetActiveDataset();
        await SetDataset(ds);
      }
    }
    catch (Exception ex)
    {
      Global.HandleException(ex, Localize("error_filters_panel_01"), null);
    }
  }

  /// <summary>
  /// Dereferences _tblCtl with no check, so it needs Initialize to have run with a non-null
  /// control.
  /// </summary>
  Morph.Workflow.WorkArea.WorkAreaControl WorkArea => _tblCtl.WorkArea;

  /// <summary>
  /// Writes the panel's filters into the table's analysis view, but only when the panel is bound
  /// and available.
  /// </summary>
  public void ApplyFilters()
  {
    if (_tblCtl != null && !IsUnavailable)
    {
      _tblCtl.Table.AnalysisView.Filters = GetFilters(false);
    }
  }
  /// <summary>
  /// Filters are saved before teardown. Clearing the override and detaching the callbacks stops the
  /// table view from calling into the closed panel, and the refresh shows the table's own data
  /// again.
  /// </summary>
  public override void Close()
  {
    ApplyFilters();
    if (_tblCtl != null)
    {
      _tblCtl.OverrideDataset = null;
      _tblCtl.TableView.ColumnsDragStartingCallback = null;
      _tblCtl.TableView.ColumnsDragCompletedCallback = null;
      _tblCtl.TableView.OverrideColumnDoubleClickCallback = null;
      _tblCtl.Refresh();
    }
    base.Close();
  }
  protected override void OnDataChanged(IDataset ds)
  {
    ShowData(ds);
    base.OnDataChanged(ds);
  }
  protected override void OnFiltersChanged(EventArgs e)
  {
    HandleProjectChanged();
    base.OnFiltersChanged(e);
  }
  protected override void OnFilterPropertiesChanged(EventArgs e)
  {
    HandleProjectChanged();
    base.OnFilterPropertiesChanged(e);
  }

  Dataset GetActiveDataset()
  {
    return _tblCtl?.ActiveAction?.FirstOutput.Dataset;
  }
  /// <summary>
  /// Only a DatasetProjection replaces the table's content; any other dataset clears the override.
  /// The empty-result message is set only when several filters combine, otherwise it is an empty
  /// string.
  /// </summary>
  void ShowData(IDataset ds)
  {
    if (_tblCtl == null) return;
    if (ds is DatasetProjection)
    {
      _tblCtl.OverrideDataset = ds;
      _tblCtl.EmptyOverrideDatasetMessage = HasMultipleFilters ? Localize("workspace_filters_panel_no_data_rows_returned") : string.Empty;
    }
    else
    {
      _tblCtl.OverrideDataset = null;
    }
    _tblCtl.Refresh();
    WorkArea.UpdateSelectionBar(_tblCtl);
  }
  /// <summary>
  /// Ctrl plus double-click adds or selects a filter for that column. Returning true reports the
  /// click as handled, and false leaves it to the table view.
  /// </summary>
  async Task<bool> HandleColumnDoubleClick(int col)
  {
    if (_tblCtl != null && Keyboard.Modifiers == ModifierKeys.Control)
    {
      await AddOrSelect(_tblCtl.TableView.DataGrid.Columns[col].Name);
      HandleProjectChanged();
      return true;
    }
    return false;
  }
  void HandleColumnsDragStarting()
  {
    if (_tblCtl != null)
    {
      ShowAdditionDropZone(_tblCtl.TableView.DataGrid.GetColumnIndexes().Count() > 1);
    }
  }
  void HandleColumnsDragCompleted()
  {
    HideAdditionDropZone();
  }
  /// <summary>
  /// InvalidateRequerySuggested makes WPF re-evaluate CanExecute, so commands that depend on the
  /// dirty flag update.
  /// </summary>
  void HandleProjectChanged()
  {
    WorkArea.Project.IsChanged = true;
    CommandManager.InvalidateRequerySuggested();
  }
  /// <summary>
  /// Turns the selected filter into actions. If there are any, the filter is removed and the
  /// actions are added and run; a null or empty result leaves the filter in place.
  /// </summary>
  void AddAction()
  {
    if (SelectedFilterControl != null)
    {
      var actions = SelectedFilterControl.ToActions();
      if (!CollectionUtil.IsListNullOrEmpty(actions))
      {
        RemoveFilter(SelectedFilterControl);
        ActionAccelerator.AddAndRun(actions);
      }
    }
  }
  /// <summary>
  /// A missing facet service or a negative column or row returns false without calling the base.
  /// </summary>
  public override async Task<bool> AddOrSelectValue(string columnName, int column, int row, bool invertSelection)
  {
    if (FacetService != null && column >= 0 && row >= 0)
    {
      var b = await base.AddOrSelectValue(columnName, column, row, invertSelection);
      if (b)
      {
        HandleProjectChanged();
      }
      return b;
    }
    return false;
  }
  /// <summary>
  /// The project is marked changed only when the base reports something was removed.
  /// </summary>
  public override bool RemoveAllFilters()
  {
    if (base.RemoveAllFilters())
    {
      HandleProjectChanged();
      return true;
    }
    return false;
  }

  void InitializeContextMenu()
  {
    _cmnuFilter = new ContextMenu();
    _cmnuFilter.Opened += cmnuFilter_Opened;
    _mnuAddAction = ControlFactory.CreateMenuItem(Localize("workspace_filter_panel_mnu_add_action"), mnuAddAction_Click, null, null);
    _mnuCopySelectedCells = ControlFactory.CreateMenuItem(Localize("workspace_filter_panel_mnu_copy"), mnuCopySelectedCells_Click, null, null);
    _mnuAdd = ControlFactory.CreateMenuItem(Localize("workspace_filter_panel_mnu_add"), mnuAdd_Click, null, null);
    _mnuRemove = ControlFactory.CreateMenuItem(Localize("workspace_filter_panel_mnu_remove"), mnuRemove_Click, null, null);
    _mnuRemoveAll = ControlFactory.CreateMenuItem(Localize("workspace_filter_panel_mnu_remove_all"), mnuRemoveAll_Click, null, null);
    _cmnuFilter.Items.Add(_mnuAddAction);
    _cmnuFilter.Items.Add(new Separator());
    _cmnuFilter.Items.Add(_mnuCopySelectedCells);
    _cmnuFilter.Items.Add(new Separator());
    _cmnuFilter.Items.Add(_mnuAdd);
    _cmnuFilter.Items.Add(_mnuRemove);
    _cmnuFilter.Items.Add(_mnuRemoveAll);
    // Set on the base so that each filter control shows this menu.
    FilterControlContextMenu = _cmnuFilter;
  }
  /// <summary>
  /// Casts the menu's placement target to FilterControlView; this is false when that view holds no
  /// filter control.
  /// </summary>
  bool CanAddAction => ((FilterControlView)FilterControlContextMenu.PlacementTarget).GetFilterControl()?.CanAddAction ?? false;
  /// <summary>
  /// Item states are recomputed on each opening because filters and selection may have changed
  /// since the last one.
  /// </summary>
  void cmnuFilter_Opened(object sender, RoutedEventArgs e)
  {
    WpfUtil.EnableControls(CanAddAction, _mnuAddAction);
    WpfUtil.EnableControls(CanCopySelectedCells, _mnuCopySelectedCells);
    WpfUtil.EnableControls(CanAddFiltersCallback?.Invoke() ?? false, _mnuAdd);
    WpfUtil.EnableControls(CanRemoveFiltersCallback?.Invoke() ?? false, _mnuRemove);
    WpfUtil.EnableControls(FilterControls.Any(), _mnuRemoveAll);
  }
  void mnuAddAction_Click(object sender, RoutedEventArgs e)
  {
    AddAction();
  }
  void mnuCopySelectedCells_Click(object sender, RoutedEventArgs e)
  {
    CopySelectedCells();
  }
  void mnuAdd_Click(object sender, RoutedEventArgs e)
  {
    AddFiltersCallback?.Invoke();
  }
  void mnuRemove_Click(object sender, RoutedEventArgs e)
  {
    RemoveFiltersCallback?.Invoke();
  }
  void mnuRemoveAll_Click(object sender, RoutedEventArgs e)
  {
    RemoveAllFilters();
  }

  /// <summary>
  /// Uses the metadata condition, so adding needs an active dataset with at least one column.
  /// </summary>
  public bool CanAddFilters
  {
    get
    {
      return CanShowTableMetadata;
    }
  }
  public bool CanRemoveFilters
  {
    get
    {
      return HasFilters;
    }
  }
  public async Task AddFilters()
  {
    if (CanAddFilters)
    {
      // Builds the offered columns as the dataset's fields followed by filter columns not already
      // present. For example, fields A,B and filter columns B,C give A,B,C.
      var columnNames = GetActiveDataset().FieldNames.ToList();
      foreach (var columnNamesDistinct in ColumnNamesDistinct)
      {
        if (!columnNames.Contains(columnNamesDistinct))
        {
          columnNames.Add(columnNamesDistinct);
        }
      }
      if (FilterAdditionDialog.ShowFiltersEditor(columnNames, out var filterInfos, out var newFilterType, Window.GetWindow(this)))
      {
        // Adding filters needs the filter area visible, so layouts without it switch to their
        // counterpart that includes it.
        if (WorkArea.AnalysisViewLayoutMode == CSContracts.AnalysisViewLayoutMode.Chart)
        {
          WorkArea.AnalysisViewLayoutMode = CSContracts.AnalysisViewLayoutMode.FilterAndChart;
        }
        else if (WorkArea.AnalysisViewLayoutMode == CSContracts.AnalysisViewLayoutMode.Table)
        {
          WorkArea.AnalysisViewLayoutMode = CSContracts.AnalysisViewLayoutMode.Filter;
        }
        // A null ID means there is no new filter to select. The project is still marked changed
        // because the dialog was confirmed.
        var newFilterID = await AddFilters(filterInfos, newFilterType);
        if (newFilterID != null)
        {
          SelectFilter((Guid)newFilterID);
        }
        HandleProjectChanged();
      }
    }
  }
  /// <summary>
  /// Removes filters only when the removal dialog is confirmed, using the IDs it returns.
  /// </summary>
  public void RemoveFilters()
  {
    if (CanRemoveFilters && FilterRemovalDialog.ShowFiltersRemover(GetFilterInfos(), out var filterIDsToRemove, Window.GetWindow(this)))
    {
      RemoveFilters(filterIDsToRemove);
    }
  }
  public bool CanShowTableMetadata
  {
    get
    {
      if (_tblCtl != null)
      {
        var ds = GetActiveDataset();
        return ds != null && ds.Width > 0;
      }
      return false;
    }
  }
  public async void ShowTableMetadata()
  {
    if (CanShowTableMetadata)
    {
      var filterFieldNames = ColumnNamesDistinct;
      // Takes a copy before the dialog because the list is passed by ref and may be replaced.
      var filterFieldNamesLast = new List<string>(ColumnNamesDistinct);
      if (TableMetadataDialog.ShowTableMetadataDialog(GetActiveDataset()!, ref filterFieldNames, out TableMetadataResult facetFieldInfo, Global.Configuration.TableMetadataDialogLocationAndSize, Window.GetWindow(this)))
      {
        // SequenceEqual also counts reordering as a change, so A,B becoming B,A reloads the
        // filters.
        var filterFieldsChanged = !filterFieldNames.SequenceEqual(filterFieldNamesLast);
        if (filterFieldsChanged)
        {
          await SetFilters(filterFieldNames!);
        }
        if (facetFieldInfo != null)
        {
          await AddOrSelect(facetFieldInfo);
        }
        // Marks the project changed once if either the filter fields changed or a facet was
        // chosen.
        if (filterFieldsChanged || facetFieldInfo != null)
        {
          HandleProjectChanged();
        }
      }
    }
  }

  /// <summary>
  /// Assigned by Initialize and null until then; Close clears its callbacks but keeps the
  /// reference.
  /// </summary>
  WorkspaceTableControl _tblCtl;
  ContextMenu _cmnuFilter;
  MenuItem _mnuAddAction;
  MenuItem _mnuCopySelectedCells;
  MenuItem _mnuAdd;
  MenuItem _mnuRemove;
  MenuItem _mnuRemoveAll;
}
