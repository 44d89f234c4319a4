/*
 * Hosts a filters panel and an analysis workspace view side by side in a three-column grid, with a
 * splitter between them. It shows or hides each control according to the layout mode stored on the
 * current AnalysisView. Derived classes supply both controls through the two abstract getters. The
 * constructor already calls these getters, so they must return usable controls before the derived
 * constructor body runs, and the same instance on every call. Workspace events are forwarded as
 * Changed and dataset changes as DatasetChanged. When layout settings are present, the right
 * column's width and the control's height are saved to them and read back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using FSContracts = Morph.FSContracts;
using Morph.Filters;
using Views;

internal abstract class AnalysisChartHostBase : UserControl
{
  #region private fields

  private readonly GridSplitter _splitter;
  /// <summary>
  /// _columnLeftFixed holds the filters panel, _columnSplitter the splitter and _columnRight the
  /// workspace view; UpdateLayoutMode resizes these three to switch layouts.
  /// </summary>
  private readonly ColumnDefinition _columnLeftFixed, _columnSplitter, _columnRight;

  /// <summary>
  /// Set through SetSuspended; while true, HandleDatasetChangedAsync drops dataset changes
  /// entirely, and none are replayed afterwards.
  /// </summary>
  private bool _isComputing;
  private WindowLayoutSettings _layoutSettings;

  /// <summary>
  /// Source of the layout mode. Replacing it with SetAnalysisView does not reapply visibility or
  /// column sizes; only SetLayoutMode does that.
  /// </summary>
  private AnalysisView _analysisView = new AnalysisView();

  #endregion private fields

  public AnalysisChartHostBase()
  {
    // assign main grid and columns and add controls
    Grid grid = new Grid();
    this.Content = grid;
    _columnLeftFixed = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
    _columnSplitter = new ColumnDefinition() { Width = new GridLength(5) };
    // Stays Auto until UpdateLayoutMode restores a saved width; its MaxWidth is recapped on every
    // resize.
    _columnRight = new ColumnDefinition() { Width = GridLength.Auto };
    grid.ColumnDefinitions.Add(_columnLeftFixed);
    grid.ColumnDefinitions.Add(_columnSplitter);
    grid.ColumnDefinitions.Add(_columnRight);
    WpfUtil.AddToGrid(this.GetFiltersPanel(), grid, 0, 0, 1, 1);

    // splitter
    _splitter = new GridSplitter()
    {
      ResizeDirection = GridResizeDirection.Columns,
      VerticalAlignment = VerticalAlignment.Stretch,
      HorizontalAlignment = HorizontalAlignment.Center,
      Width = 5,
    };
    _splitter.DragCompleted += _splitter_DragCompleted;
    WpfUtil.AddToGrid(_splitter, grid, 1, 0, 1, 1);
    WpfUtil.AddToGrid(this.GetAnalysisWorkspaceView(), grid, 2, 0, 1, 1);

    // event handlers
    this.SizeChanged += AnalysisChartHostBase_SizeChanged;
    // Runs after both controls are placed in the grid, and subscribes only if the derived class
    // returns a workspace view.
    InitializeTextOutputControl();
  }

  #region public

  public AnalysisView GetAnalysisView()
  {
    return _analysisView;
  }

  public void SetAnalysisView(AnalysisView analysisView)
  {
    _analysisView = analysisView;
  }

  #endregion public

  #region members exposed for advanced usage

  // abstract members, to be overridden

  /// <summary>
  /// The filter panel
  /// </summary>
  public abstract FiltersPanel GetFiltersPanel();

  /// <summary>
  /// The workspace view
  /// </summary>
  public abstract AnalysisWorkspaceView GetAnalysisWorkspaceView();

  #endregion members exposed for advanced usage

  #region event handling

  private void AnalysisChartHostBase_SizeChanged(object sender, SizeChangedEventArgs e)
  {
    // Caps the right column so the left column keeps its minimum and the splitter stays on screen.
    // For example, 1000 wide with a 200 minimum and a 5 splitter gives a cap of 795. The value
    // is held at zero if the control is narrower than those two together.
    _columnRight.MaxWidth = Math.Max(0, this.ActualWidth - _columnLeftFixed.MinWidth - _columnSplitter.ActualWidth);
  }

  private void _splitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
  {
    // Persists the right column width only in layouts that show the workspace view;
    // SaveSplitterWidth does nothing when no layout settings are set.
    if (GetLayoutMode().IsOneOf(AnalysisViewLayoutMode.FilterAndAccordingOutputTableAndGraphic, AnalysisViewLayoutMode.OutputTableAndGraphicToFullScreen))
    {
      SaveSplitterWidth(GetSplitterWidthText());
    }
  }

  #endregion

  #region handling of dataset selection

  /// <summary>
  /// Each workspace change (added, removed, renamed or reordered objects, and note edits) is
  /// reported as a bare Changed event, and the event details are dropped.
  /// </summary>
  private void InitializeTextOutputControl()
  {
    if (this.GetAnalysisWorkspaceView() != null)
    {
      this.GetAnalysisWorkspaceView().AddObjectAddedHandler((s, e) => OnChanged(EventArgs.Empty));
      this.GetAnalysisWorkspaceView().AddObjectRemovedHandler(WorkspaceObjectRemoved);
      this.GetAnalysisWorkspaceView().AddObjectRenamedHandler((s, e) => OnChanged(EventArgs.Empty));
      this.GetAnalysisWorkspaceView().AddObjectsReorderedHandler(WorkspaceObjectsReordered);
      this.GetAnalysisWorkspaceView().AddNoteChangedHandler(WorkspaceNoteChanged);
    }
  }

  private void WorkspaceObjectRemoved(object sender, ObjectEventArgs<Tuple<AnalysisObject, AnalysisView, int>> e)
  {
    OnChanged(EventArgs.Empty);
  }

  private void WorkspaceObjectsReordered(object sender, ObjectEventArgs<Tuple<AnalysisView, List<string>, List<string>>> e)
  {
    OnChanged(EventArgs.Empty);
  }

  private void WorkspaceNoteChanged(object sender, ObjectEventArgs<Tuple<AnalysisObject, string, string>> e)
  {
    OnChanged(EventArgs.Empty);
  }

  /// <summary>
  /// Raises DatasetChanged before refreshing, so listeners see the new dataset even in layouts that
  /// hide the workspace view. Being async void, it returns to the raiser at the first await.
  /// </summary>
  protected async void HandleDatasetChangedAsync(object sender, ObjectEventArgs<FSContracts.IDataset> e)
  {
    if (!_isComputing)
    {
      OnDatasetChanged(e.Object);

      if (GetLayoutMode().IsOneOf(AnalysisViewLayoutMode.FilterAndAccordingOutputTableAndGraphic, AnalysisViewLayoutMode.OutputTableAndGraphicToFullScreen))
      {
        await this.GetAnalysisWorkspaceView().UpdateControlsAsync();
      }
    }
  }

  public bool CanUnselectFilterValue(string variableName, FSContracts.Cell cell)
  {
    return this.GetFiltersPanel().CanUnselectValue(variableName, cell);
  }

  public async Task AddOrSelectValueAsync(string variableName, int datasetId, int constituent, bool selectOnly)
  {
    await this.GetFiltersPanel().AddOrSelectValue(variableName, datasetId, constituent, selectOnly);
  }

  public bool HasActiveFilters()
  {
    return this.GetFiltersPanel().HasFiltersApplied;
  }

  #endregion handling of dataset selection

  public virtual async Task RefreshAsync()
  {
    if (GetLayoutMode().IsOneOf(AnalysisViewLayoutMode.FilterAndAccordingOutputTableAndGraphic, AnalysisViewLayoutMode.OutputTableAndGraphicToFullScreen))
    {
      await this.GetAnalysisWorkspaceView().UpdateControlsAsync();
    }
  }

  /// <summary>
  /// Closes the filters panel before shutting down the workspace view; neither control is removed
  /// from the grid.
  /// </summary>
  public virtual void CloseAll()
  {
    this.GetFiltersPanel().Close();
    this.GetAnalysisWorkspaceView().Shutdown();
  }

  public LocationAndSize GetChartDialogLocation()
  {
    return this.GetAnalysisWorkspaceView().AnalysisChartDialogLocationAndSize;
  }

  public void SetChartDialogLocation(LocationAndSize location)
  {
    this.GetAnalysisWorkspaceView().SetAnalysisChartDialogLocationAndSize(location);
  }

  public LocationAndSize GetCrossTableDialogLocation()
  {
    return this.GetAnalysisWorkspaceView().AnalysisCrossTableDialogLocationAndSize;
  }

  public void SetCrossTableDialogLocation(LocationAndSize location)
  {
    this.GetAnalysisWorkspaceView().SetAnalysisCrossTableDialogLocationAndSize(location);
  }

  /// <summary>
  /// Serialized through ConfigurationUtil so that SetSplitterWidthFromText can restore it; this
  /// text is what gets saved as the splitter position.
  /// </summary>
  public string GetSplitterWidthText()
  {
    return ConfigurationUtil.GridLengthToString(_columnRight.Width);
  }

  public void SetSplitterWidthFromText(string serializedRightColumnWidth)
  {
    ConfigurationUtil.SetGridLengthFromString(serializedRightColumnWidth, width => _columnRight.Width = width);
  }

  /// <summary>
  /// Handles three modes. For any other mode, such as FilterAndAccordingOutputModuleVoice, the
  /// columns keep their previous sizes and only the splitter's visibility changes.
  /// </summary>
  private void UpdateLayoutMode()
  {
    if (GetLayoutMode() == AnalysisViewLayoutMode.FilterAndAccordingOutputTableAndGraphic)
    {
      // Restores the right column from the second setting, or from a single star width when no
      // settings are set.
      SetSplitterWidthFromText(GetSavedWidth());
      // With a 400 right minimum, a 200 left minimum and the 5-wide splitter in an Auto column,
      // the split layout needs at least 605 pixels of width.
      _columnRight.MinWidth = 400;
      _columnLeftFixed.Width = new GridLength(1, GridUnitType.Star);
      _columnLeftFixed.MinWidth = 200;
      _columnSplitter.Width = GridLength.Auto;
    }
    else if (GetLayoutMode() == AnalysisViewLayoutMode.GraphicToFullScreen)
    {
      _columnRight.MinWidth = 0;
      // Zero-width columns hide the workspace view and splitter while leaving them in the grid.
      _columnRight.Width = new GridLength(0);
      _columnSplitter.Width = new GridLength(0);
      _columnLeftFixed.MinWidth = 200;
      _columnLeftFixed.Width = new GridLength(1, GridUnitType.Star);
    }
    else if (GetLayoutMode() == AnalysisViewLayoutMode.OutputTableAndGraphicToFullScreen)
    {
      _columnLeftFixed.MinWidth = 0;
      _columnLeftFixed.Width = new GridLength(0);
      _columnSplitter.Width = new GridLength(0);
      _columnRight.MinWidth = 400;
      _columnRight.Width = new GridLength(1, GridUnitType.Star);
    }

    // The splitter is visible, and so can be dragged, only in the layout that shows both panels.
    WpfUtil.SetVisibility(GetLayoutMode() == AnalysisViewLayoutMode.FilterAndAccordingOutputTableAndGraphic,
      this._splitter);

    UpdateLayout();
  }

  public WindowLayoutSettings GetLayoutSettings()
  {
    return _layoutSettings;
  }

  public void SetLayoutSettings(WindowLayoutSettings layoutSettings)
  {
    _layoutSettings = layoutSettings;
  }

  /// <summary>
  /// Returns 320 without layout settings. Otherwise it converts the first setting, which
  /// SaveLayoutHeight fills with the control's ActualHeight, so the value read back is a saved
  /// height.
  /// </summary>
  public double GetPreferredWidth()
  {
    if (GetLayoutSettings() == null)
    {
      return 320;
    }
    else
    {
      return Convert.ToDouble(GetLayoutSettings().GetFirstSetting());
    }
  }

  /// <summary>
  /// Without settings, it falls back to a single star width, so the right column shares space
  /// proportionally.
  /// </summary>
  public string GetSavedWidth()
  {
    if (GetLayoutSettings() == null)
    {
      return new GridLength(1, GridUnitType.Star).ToString();
    }
    else
    {
      return GetLayoutSettings().GetSecondSetting();
    }
  }

  public void SaveSplitterWidth(string width)
  {
    if (GetLayoutSettings() != null)
    {
      GetLayoutSettings().SetSecondSetting(width);
    }
  }

  /// <summary>
  /// With no settings nothing is saved. Otherwise the height goes into the first setting and, only
  /// in the split layout, the right column width into the second.
  /// </summary>
  public void SaveLayoutHeight()
  {
    if (GetLayoutSettings() != null)
    {
      GetLayoutSettings().SetFirstSetting(this.ActualHeight.ToString());
      if (this.GetLayoutMode() == AnalysisViewLayoutMode.FilterAndAccordingOutputTableAndGraphic)
      {
        SaveSplitterWidth(GetSplitterWidthText());
      }
    }
  }

  #region layout mode

  public virtual AnalysisViewLayoutMode GetLayoutMode()
  {
    return GetAnalysisView().LayoutMode;
  }

  /// <summary>
  /// Order matters: visibility first, then column sizes, then the filter reset. The filters panel
  /// shows in the split and GraphicToFullScreen modes, and the workspace view in the split and
  /// OutputTableAndGraphicToFullScreen modes. In FilterAndAccordingOutputModuleVoice both are
  /// hidden.
  /// </summary>
  public virtual void SetLayoutMode(AnalysisViewLayoutMode layoutMode)
  {
    GetAnalysisView().LayoutMode = layoutMode;

    WpfUtil.SetVisibility(GetAnalysisView().LayoutMode.IsOneOf(AnalysisViewLayoutMode.FilterAndAccordingOutputTableAndGraphic, AnalysisViewLayoutMode.GraphicToFullScreen), this.GetFiltersPanel());
    WpfUtil.SetVisibility(GetAnalysisView().LayoutMode.IsOneOf(AnalysisViewLayoutMode.FilterAndAccordingOutputTableAndGraphic, AnalysisViewLayoutMode.OutputTableAndGraphicToFullScreen), this.GetAnalysisWorkspaceView());
    UpdateLayoutMode();

    // Both modes listed here hide the filters panel, so its selections are cleared rather than
    // left applied unseen.
    if (GetAnalysisView().LayoutMode.IsOneOf(AnalysisViewLayoutMode.OutputTableAndGraphicToFullScreen, AnalysisViewLayoutMode.FilterAndAccordingOutputModuleVoice))
    {
      this.GetFiltersPanel().ResetAll();
    }
  }

  /// <summary>
  /// This is the same mode test that gates splitter saving, dataset refresh and RefreshAsync.
  /// </summary>
  public bool HasVisibleChart()
  {
    return GetAnalysisView().LayoutMode.IsOneOf(AnalysisViewLayoutMode.FilterAndAccordingOutputTableAndGraphic, AnalysisViewLayoutMode.OutputTableAndGraphicToFullScreen);
  }

  #endregion layout mode

  #region events

  #region DatasetChanged event

  /// <summary>
  /// Occurs when the dataset is changed
  /// </summary>
  public event ObjectEventHandler<FSContracts.IDataset> DatasetChanged;

  #endregion DatasetChanged event

  #region Refreshed event

  /// <summary>
  /// Backing delegate for the refresh notification; it is reachable only through the Add/Remove
  /// methods and raised by OnRefreshed.
  /// </summary>
  private EventHandler _refreshed;

  public void AddRefreshedHandler(EventHandler handler)
  {
    _refreshed += handler;
  }

  public void RemoveRefreshedHandler(EventHandler handler)
  {
    _refreshed -= handler;
  }

  #endregion Refreshed event

  #region Changed event

  /// <summary>
  /// Occurs when the workspace content changed
  /// </summary>
  public event EventHandler Changed;

  protected virtual void OnDatasetChanged(FSContracts.IDataset dataset)
  {
    DatasetChanged?.Invoke(this, new ObjectEventArgs<FSContracts.IDataset>(dataset));
  }

  protected virtual void OnRefreshed(EventArgs e)
  {
    _refreshed?.Invoke(this, e);
  }

  protected virtual void OnChanged(EventArgs e)
  {
    Changed?.Invoke(this, e);
  }

  /// <summary>
  /// IsSuspended and SetSuspended let derived classes mark a computation in progress, during which
  /// dataset changes are dropped.
  /// </summary>
  protected bool IsSuspended()
  {
    return _isComputing;
  }

  protected void SetSuspended(bool value)
  {
    _isComputing = value;
  }

  #endregion

  #endregion events
}
