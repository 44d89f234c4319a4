/*
 * Shows one analysis chart inside a workspace table through the editor panel ctlCore, and keeps
 * that panel, the side bar, the undo stack and the project's changed flag in step with edits made
 * to the chart. SetAnalysisChart binds a chart to the panel. Edits reported by the panel go
 * through HandlePropertiesChanged, which either re-lays out the legend or reinitializes the panel
 * and awaits Update. Update computes the chart's fields on a worker task and uses _cts so that a
 * newer run cancels an older one. Title menu items are looked up in the constructor, registered
 * with CommandManager on each Loaded, and CommandManager.Clear3 is called on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Views;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Morph.Workflow.Workspace
{
  #region Type declaration

  internal partial class ChartViewControl : WorkspaceTableViewBase
  {
    #region Constants

    /// <summary>
    /// Each name is the key that links a title menu item to its case in the enable, visibility and
    /// execute switches below.
    /// </summary>
    public const string CopyTableCommandName = "CopyTable";
    public const string CopyChartCommandName = "CopyChart";
    public const string CopyDataCommandName = "CopyData";
    public const string CopyImageCommandName = "CopyImage";
    public const string OpenInAnalysisViewCommandName = "OpenInAnalysisView";
    public const string ShowInDiagramCommandName = "ShowInDiagram";
    public const string RenameCommandName = "Rename";
    public const string MoveCommandName = "Move";
    public const string MoveToNewGroupCommandName = "MoveToNewGroup";
    public const string RemoveCommandName = "Remove";

    #endregion

    #region Fields

    /// <summary>
    /// Filled by InitializeTitleContextMenu in the constructor, so they are set before Loaded
    /// passes them to CommandManager.Register.
    /// </summary>
    private ContextMenu _cmnuTitle;
    private MenuItem _mnuCopyTable;
    private MenuItem _mnuCopyChart;
    private MenuItem _mnuCopyData;
    private MenuItem _mnuCopyImage;
    private MenuItem _mnuOpenInAnalysisView;
    private MenuItem _mnuShowInDiagram;
    private MenuItem _mnuRename;
    private MenuItem _mnuMove;
    private MenuItem _mnuMoveToNewGroup;
    private MenuItem _mnuRemove;
    /// <summary>
    /// Source of the newest Update run; Cancel signals it, and Update's finally block compares
    /// against it to tell whether its own run is still the newest.
    /// </summary>
    private CancellationTokenSource _cts;

    public ShortcutManager CommandManager = new ShortcutManager();

    #endregion

    #region Constructors

    /// <summary>
    /// InitializeTitleContextMenu and the ctlCore setup come after InitializeComponent, which
    /// creates ctlCore and the control's resources.
    /// </summary>
    public ChartViewControl()
    {
      InitializeComponent();

      InitializeTitleContextMenu();

      // Series and categories accept a drop under the same base-class test, and dropped columns go
      // to SelectTableForColumns.
      ctlCore.SetCanDropToSeries(WorkspaceTableViewBase.HasTableForColumns);
      ctlCore.SetCanDropToCategories(WorkspaceTableViewBase.HasTableForColumns);
      ctlCore.SetDropColumnsCallback(SelectTableForColumns);
      // Puts a Find item at position 2 of the categories menu and at position 5 of the series
      // menu.
      ctlCore.InsertCategoriesMenu(ControlFactory.CreateMenuItem(
                                                                       "Fin&d",
                                                                       mnuCategoriesFind_Click,
                                                                       null,
                                                                       null,
                                                                       null)
                                                                     , 2, true);

      ctlCore.InsertSeriesMenu(ControlFactory.CreateMenuItem(
                                                                          "Fin&d",
                                                                          mnuSeriesFind_Click,
                                                                          null,
                                                                          null,
                                                                          null)
                                                                        , 5, true);

    }

    #endregion

    /// <summary>
    /// Commands are registered again on every Loaded, and InitializeCommands calls Reset before
    /// registering, so an unloaded and reloaded control gets a fresh registration.
    /// </summary>
    private void control_Loaded(object sender,
                                System.Windows.RoutedEventArgs e)
    {
      InitializeCommands();
    }

    private void control_Unloaded(object sender,
                                  System.Windows.RoutedEventArgs e)
    {
      CommandManager.Clear3();
    }

    #region Properties

    /// <summary>
    /// Stays null until SetAnalysisChart is called, so ChartCore throws before then; Update checks
    /// for null first.
    /// </summary>
    public Morph.CSContracts.Analysis.AnalysisChart AnalysisChart
    {
      get;
      private set;
    }

    public ChartEditorPanel ChartCoreControl
    {
      get
      {
        return ctlCore;
      }
    }

    public Morph.CSContracts.Charting.ChartCore ChartCore
    {
      get
      {
        return AnalysisChart.Core;
      }
    }

    public GraphCanvasRenderer Chart
    {
      get
      {
        return ctlCore.GetChartHistory();
      }
    }

    protected override System.Windows.FrameworkElement ContentControl
    {
      get
      {
        return gridContent;
      }
    }

    #endregion

    /// <summary>
    /// The Refreshed handler is removed and then added so repeated calls keep a single
    /// subscription. SelectedObject is cleared while the handler is detached, so a refresh raised
    /// by that reset does not reach ctlCore_SelectionChanged.
    /// </summary>
    public void SetAnalysisChart(Morph.CSContracts.Analysis.AnalysisChart analysisChart)
    {
      AnalysisChart = analysisChart;
      lblMinimized.Text = AnalysisChart.Name;
      ctlCore.Initialize(analysisChart.Core,
                         analysisChart);
      ChartCoreControl.Refreshed -= ctlCore_SelectionChanged;
      SelectedObject = null;
      ChartCoreControl.Refreshed += ctlCore_SelectionChanged;
    }

    /// <summary>
    /// A mouse down on the title clears the chart selection.
    /// </summary>
    public override void HandleTitleMouseDown()
    {
      ctlCore.SetSelectedItem(null);
    }

    #region Commands

    private void InitializeCommands()
    {
      CommandManager.Reset();
      CommandManager.Register(CopyTableCommandName, _mnuCopyTable, null);
      CommandManager.Register(CopyChartCommandName, _mnuCopyChart, null);
      CommandManager.Register(CopyDataCommandName, _mnuCopyData, null);
      CommandManager.Register(CopyImageCommandName, _mnuCopyImage, null);
      CommandManager.Register(OpenInAnalysisViewCommandName, _mnuOpenInAnalysisView, null);
      CommandManager.Register(ShowInDiagramCommandName, _mnuShowInDiagram, null);
      CommandManager.Register(RenameCommandName, _mnuRename, null);
      CommandManager.Register(MoveCommandName, _mnuMove, null);
      CommandManager.Register(MoveToNewGroupCommandName, _mnuMoveToNewGroup, null);
      CommandManager.Register(RemoveCommandName, _mnuRemove, null);
      CommandManager.SetHostElement(this);

      CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
      CommandManager.AddDependencyRequestedHandler(commandManager_CommandIsVisible);
      CommandManager.AddTriggeredHandler(commandManager_CommandExecuted);

      UpdateCommands();
    }

    /// <summary>
    /// Asks CommandManager to requery every command; this runs after registration and each time the
    /// title menu opens.
    /// </summary>
    public void UpdateCommands()
    {
      CommandManager.RequestAll();
    }

    /// <summary>
    /// Reports the enabled state of each command through SetIsHandled. Copy data and copy image
    /// need field names in the panel. Checks against the work area fall back to false when
    /// GetWorkArea returns null. Every other name, including unknown ones, gets true.
    /// </summary>
    private void commandManager_CommandCanExecute(object sender,
                                                  StatusEventArgs e)
    {
      switch (e.GetMessage())
      {
        case CopyTableCommandName:
          e.SetIsHandled(true);
          break;

        case CopyChartCommandName:
          e.SetIsHandled(true);
          break;

        case CopyDataCommandName:
          e.SetIsHandled(ctlCore.HasFieldNames());
          break;

        case CopyImageCommandName:
          e.SetIsHandled(ctlCore.HasFieldNames());
          break;

        case OpenInAnalysisViewCommandName:
          // The negation lifts over bool?: not in analysis mode gives true, analysis mode gives
          // false, and no work area gives null, which becomes false.
          e.SetIsHandled(!GetWorkArea()?.AnalysisMode ?? false);
          break;

        case ShowInDiagramCommandName:
          e.SetIsHandled(true);
          break;

        case RenameCommandName:
          e.SetIsHandled(true);
          break;

        case MoveCommandName:
          e.SetIsHandled(GetWorkArea()?.CanMoveSelectedTableToGroup ?? false);
          break;

        case MoveToNewGroupCommandName:
          e.SetIsHandled(GetWorkArea()?.CanMoveSelectedTableToNewGroup ?? false);
          break;

        case RemoveCommandName:
          e.SetIsHandled(true);
          break;

        default:
          e.SetIsHandled(true);
          break;
      }
    }

    /// <summary>
    /// Only three commands can be hidden, and they follow the same rules as their enabled state;
    /// every other command stays visible.
    /// </summary>
    private void commandManager_CommandIsVisible(object sender,
                                                 MessageEventArgs2 e)
    {
      switch (e.GetMessage())
      {
        case OpenInAnalysisViewCommandName:
          e.SetProceed(!GetWorkArea()?.AnalysisMode ?? false);
          break;

        case MoveCommandName:
          e.SetProceed(GetWorkArea()?.CanMoveSelectedTableToGroup ?? false);
          break;

        case MoveToNewGroupCommandName:
          e.SetProceed(GetWorkArea()?.CanMoveSelectedTableToNewGroup ?? false);
          break;

        default:
          e.SetProceed(true);
          break;
      }
    }

    /// <summary>
    /// Copy data and copy image stay inside the panel; the other commands go to the work area,
    /// which acts on its selected table, or to this table's control. Unknown names do nothing.
    /// </summary>
    private void commandManager_CommandExecuted(object sender,
                                                NamedValueEventArgs e)
    {
      switch (e.GetName())
      {
        case CopyTableCommandName:
          GetWorkArea().CopySelectedTable();
          break;

        case CopyChartCommandName:
          GetTableControl().CopyAnalysisObject();
          break;

        case CopyDataCommandName:
          ctlCore.CopyChartDataToClipboard();
          break;

        case CopyImageCommandName:
          ctlCore.CopyChartImageToClipboard();
          break;

        case OpenInAnalysisViewCommandName:
          GetTableControl().OpenInAnalysisView();
          break;

        case ShowInDiagramCommandName:
          GetTableControl().ShowInModuleDiagram();
          break;

        case RenameCommandName:
          GetTableControl().StartEditingTitle();
          break;

        case MoveCommandName:
          GetWorkArea().MoveSelectedTableToGroup();
          break;

        case MoveToNewGroupCommandName:
          GetWorkArea().MoveSelectedTableToNewGroup(false);
          break;

        case RemoveCommandName:
          GetWorkArea().RemoveSelectedTable();
          break;
      }
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Each lookup name must match a node inside the cmnuTitle resource; if a name is missing, the
    /// cast of the null result leaves that field null.
    /// </summary>
    private void InitializeTitleContextMenu()
    {
      _cmnuTitle = ((ContextMenu) (FindResource("cmnuTitle")));
      _mnuCopyTable = ((MenuItem) (LogicalTreeHelper.FindLogicalNode(_cmnuTitle, "mnuCopyTable")));
      _mnuCopyChart = ((MenuItem) (LogicalTreeHelper.FindLogicalNode(_cmnuTitle, "mnuCopyChart")));
      _mnuCopyData = ((MenuItem) (LogicalTreeHelper.FindLogicalNode(_cmnuTitle, "mnuCopyData")));
      _mnuCopyImage = ((MenuItem) (LogicalTreeHelper.FindLogicalNode(_cmnuTitle, "mnuCopyImage")));
      _mnuOpenInAnalysisView = ((MenuItem) (LogicalTreeHelper.FindLogicalNode(_cmnuTitle, "mnuOpenInAnalysisView")));
      _mnuShowInDiagram = ((MenuItem) (LogicalTreeHelper.FindLogicalNode(_cmnuTitle, "mnuShowInDiagram")));
      _mnuRename = ((MenuItem) (LogicalTreeHelper.FindLogicalNode(_cmnuTitle, "mnuRename")));
      _mnuMove = ((MenuItem) (LogicalTreeHelper.FindLogicalNode(_cmnuTitle, "mnuMove")));
      _mnuMoveToNewGroup = ((MenuItem) (LogicalTreeHelper.FindLogicalNode(_cmnuTitle, "mnuMoveToNewGroup")));
      _mnuRemove = ((MenuItem) (LogicalTreeHelper.FindLogicalNode(_cmnuTitle, "mnuRemove")));

      SetContextMenu(_cmnuTitle);
    }

    /// <summary>
    /// Requeries on every opening because analysis mode and movability depend on work-area state
    /// that can change between openings.
    /// </summary>
    private void cmnuTitle_Opened(object sender,
                                  System.Windows.RoutedEventArgs e)
    {
      UpdateCommands();
    }

    /// <summary>
    /// Opens the tool window for the category name currently selected in the panel.
    /// </summary>
    private void mnuCategoriesFind_Click(object sender,
                                         System.Windows.RoutedEventArgs e)
    {
      Global.WorkflowAppControl.ToolWindowManager.ShowTool(ctlCore.GetSelectedCategoryName());
    }

    private void mnuSeriesFind_Click(object sender,
                                     System.Windows.RoutedEventArgs e)
    {
      Global.WorkflowAppControl.ToolWindowManager.ShowTool(ctlCore.GetSelectedSeriesName());
    }

    /// <summary>
    /// Collapsing or expanding the legend flags the project as changed and then runs the select
    /// action if one is set; the expanded case below does the same.
    /// </summary>
    private void ctlCore_LegendCollapsed(object sender,
                                         System.EventArgs e)
    {
      GetWorkArea().Project.IsChanged = true;
      GetSelectAction()?.Invoke();
    }

    private void ctlCore_LegendExpanded(object sender,
                                        System.EventArgs e)
    {
      GetWorkArea().Project.IsChanged = true;
      GetSelectAction()?.Invoke();
    }

    /// <summary>
    /// Added series, changed categories and property edits all forward only Item1, the change set,
    /// and always refresh the side bar.
    /// </summary>
    private void ctlCore_SeriesAdded(object sender,
                                     Morph.CSContracts.ObjectEventArgs<Tuple<NamedItemCollection, List<DataGridColumn>>> e)
    {
      HandlePropertiesChanged(e.Object.Item1, refreshSideBar: true);
    }

    private void ctlCore_CategoryChanged(object sender,
                                         Morph.CSContracts.ObjectEventArgs<Tuple<NamedItemCollection, List<DataGridColumn>>> e)
    {
      HandlePropertiesChanged(e.Object.Item1, refreshSideBar: true);
    }

    private void ctlCore_PropertiesChanged(object sender,
                                           Morph.CSContracts.ObjectEventArgs<Tuple<NamedItemCollection, bool>> e)
    {
      HandlePropertiesChanged(e.Object.Item1, refreshSideBar: true);
    }

    /// <summary>
    /// Applies the selection to the panel first, then passes the pair (this control, selected
    /// object) to the row filter if one is set.
    /// </summary>
    private void ctlCore_SelectionChanging(object sender,
                                           Morph.CSContracts.CancelObjectEventArgs e)
    {
      ChartCoreControl.SetSelectedItem(e.Object);
      GetRowFilter()?.Invoke(new Tuple<ChartViewControl, object>(this, e.Object));
    }

    /// <summary>
    /// Attached to Refreshed in SetAnalysisChart. After each refresh it runs the deselect action
    /// and, if the side bar is shown, moves the side bar to the tab for the panel's selected item.
    /// </summary>
    private void ctlCore_SelectionChanged(object sender,
                                          System.EventArgs e)
    {
      GetDeselectAction()?.Invoke();

      if (GetWorkArea().SideBar.IsShown())
      {
        GetWorkArea().SideBar.GetSelectedItem().SelectTabByObject(ctlCore.GetSelectedItem());
      }
    }

    /// <summary>
    /// The argument is a series index; the double click is ignored while the side bar is hidden.
    /// </summary>
    private void ctlCore_SeriesDoubleClick(object sender,
                                           Morph.CSContracts.ObjectEventArgs<int> e)
    {
      if (GetWorkArea().SideBar.IsShown())
      {
        GetWorkArea().SideBar.GetSelectedItem().EditSeries(e.Object);
      }
    }

    /// <summary>
    /// While this table is not selected, a mouse down is offered to the row filter first. A true
    /// result marks the event handled so the chart does not see it; false or no filter lets the
    /// click through.
    /// </summary>
    private void ctlCore_PreviewMouseDown(object sender,
                                          MouseButtonEventArgs e)
    {
      if (!IsTableControlSelected)
      {
        bool? done = GetRowFilter()?.Invoke(this);
        e.Handled = done ?? false;
      }
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Because this is async void, callers do not wait for the Update it may start. An empty change
    /// set returns before the project is marked changed. With undo true, nothing is pushed or
    /// logged, so replaying a change adds no new undo entry. The log line looks like "Chart 'A' in
    /// table 'T' changed: X.P, Y.Q".
    /// </summary>
    public async void HandlePropertiesChanged(NamedItemCollection propertyChanges,
                                              bool refreshSideBar,
                                              bool undo = false)
    {
      if (!propertyChanges.HasItems())
      {
        return;
      }

      GetWorkArea().Project.IsChanged = true;

      if (!undo)
      {
        UndoRedoManager.Push(new NavigationCommand(propertyChanges, AnalysisChart));

        string message = $"Chart '{AnalysisChart.Name}' in table '{GetTableControl().Table.Name}' changed: ";
        message += StringUtil.JoinStringList(propertyChanges.Select(p => p.GetTarget().GetType().Name + "." + p.GetPropertyName()), ", ");
        Loggers.Ui.Debug(message);
      }

      // A true flag means only the layout changed. In that case the panel keeps its data, gets the
      // chart core again and re-lays out the legend. Otherwise the panel is reinitialized and
      // Update recomputes the data. The side bar is refreshed between these steps in both cases.
      bool layoutOnly = propertyChanges.GetFlag();

      if (!layoutOnly)
      {
        ctlCore.Initialize(AnalysisChart.Core, AnalysisChart);
      }

      if (refreshSideBar && GetWorkArea().SideBar.IsShown())
      {
        GetWorkArea().SideBar.RefreshContent();
      }

      if (layoutOnly)
      {
        ctlCore.ReplaceChart(AnalysisChart.Core);
        ctlCore.RefreshLegendLayout(false);
      }
      else
      {
        await Update();
      }
    }

    public object SelectedObject
    {
      get
      {
        return ctlCore.GetSelectedItem();
      }
      set
      {
        ctlCore.SetSelectedItem(value);
      }
    }

    /// <summary>
    /// A minimized table hides the panel and shows bdrMinimized, whose label holds the chart name
    /// set in SetAnalysisChart; any other state does the reverse.
    /// </summary>
    public override TableState State
    {
      get
      {
        return base.State;
      }
      set
      {
        base.State = value;
        WpfUtil.SetVisibility(base.State != TableState.Minimized, new UIElement[] { ctlCore });
        WpfUtil.SetVisibility(base.State == TableState.Minimized, new UIElement[] { bdrMinimized });
      }
    }

    /// <summary>
    /// The connector points at the legend's vertical middle. For example, a legend height of 41, a
    /// legend top margin of 8 and a panel top margin of 5 give 20.5 + 8 + 5 = 33.5, which truncates
    /// to 33. Returns null when the table is minimized or the legend is hidden.
    /// </summary>
    public override int? ConnectorTop
    {
      get
      {
        if (State == TableState.Minimized || !ctlCore.IsLegendVisible())
        {
          return null;
        }

        return (int)(ctlCore.GetLegendDesiredHeight() / 2d + ctlCore.GetLegendMarginTop() + ctlCore.Margin.Top);
      }
    }

    public override void Focus()
    {
      ctlCore.Focus();
    }

    public override AnalysisObject AnalysisObject
    {
      get
      {
        return AnalysisChart;
      }
    }

    /// <summary>
    /// The chip's Tag decides what is removed: a Series removes that series, and a Category calls
    /// RemoveCategory with no argument. A null chip or any other tag does nothing.
    /// </summary>
    public void RemoveFromLegend(ItemChipControl legendItem)
    {
      if (legendItem != null)
      {
        if (legendItem.Tag is Series series)
        {
          ChartCoreControl.RemoveSeries(series);
          return;
        }

        if (legendItem.Tag is Category)
        {
          ChartCoreControl.RemoveCategory();
        }
      }
    }

    /// <summary>
    /// Set to false at the start of each Update and to true once a run ends with a result or an
    /// error. It stays false after a cancellation or when Update clears for lack of a dataset or
    /// chart.
    /// </summary>
    public bool IsUpdated
    {
      get;
      set;
    }

    /// <summary>
    /// Cancels any earlier run before starting. If the dataset or chart is missing, the panel is
    /// cleared. Otherwise the properties are validated: errors are shown without computing, and
    /// valid properties lead to a computation on a worker task.
    /// </summary>
    public override async Task Update()
    {
      IsUpdated = false;
      Cancel();

      if (ResolveDataset() == null || AnalysisChart == null)
      {
        Clear();
        return;
      }

      // The local copy lets the finally block check identity even after a newer call has replaced
      // _cts.
      CancellationTokenSource cts = null;
      try
      {
        try
        {
          _cts = cts = new CancellationTokenSource();
          CancellationToken token = _cts.Token;
          ShowPlaceholderDelayed();

          var errors = new ErrorCollection();
          ChartCore.ValidateProperties(errors);

          if (!errors.IsSuccess)
          {
            ChartCoreControl.RefreshWithDatasets(ResolveDataset(), null, errors, true);
          }
          else
          {
            ChartCore.BuildColumnNameMappings();

            // ResolveDataset and ToChartConfig are evaluated inside the lambda, so they run on the
            // worker thread. Passing the token to Task.Run also stops a task that is already
            // cancelled from starting.
            Field[] fields = await Task.Run(() => Morph.DataServices.Charting.Execute(ResolveDataset(), ChartCore.ToChartConfig(), token),
                                            token);
            // A run cancelled by a newer Update may still get fields back; this check makes sure
            // those results are dropped instead of drawn.
            token.ThrowIfCancellationRequested();

            ChartCoreControl.RefreshWithDatasets(ResolveDataset(), new Dataset(fields), null, true);
          }

          IsUpdated = true;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
          // Any other failure appears in the panel as a single error and still counts as an
          // update.
          ChartCoreControl.RefreshWithDatasets(ResolveDataset(), null, new SingleItemList<Error>(new Error(ex, null)), true);
          IsUpdated = true;
        }
      }
      finally
      {
        // Undoes ShowPlaceholderDelayed, even after an error or a cancellation, unless a newer run owns it.
        if (_cts == cts)
        {
          ShowContent();
        }
      }
    }

    /// <summary>
    /// Passing null for every argument empties the panel of data and errors.
    /// </summary>
    public void Clear()
    {
      ChartCoreControl.RefreshWithDatasets(null, null, null, true);
    }

    /// <summary>
    /// Only signals the token; the running Update sees it at the await or at the check that
    /// follows.
    /// </summary>
    public void Cancel()
    {
      _cts?.Cancel();
    }

    #endregion
  }

  #endregion
}
