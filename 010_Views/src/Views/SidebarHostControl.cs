/*
 * Hosts the single sidebar panel that matches the work area's current selection, plus an optional
 * docked top control and a drop-hint overlay. Work-area selection changes go to
 * `ShowForSelection`. That method picks a panel by mode, then by what is selected, and each `Show`
 * method either refreshes a matching panel or builds a new one. Every panel swap goes through
 * `SetPanel`, which disposes the old panel, wires and refreshes the new one, and raises
 * `PanelChanged`. Fixed-width mode pins the panel's width while a top control is shown. Dropping
 * dragged actions on the overlay removes the selected actions from the work area.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.PdfReporting;
using Morph.Workflow.ActionCatalog;
using Morph.Workflow.ModuleDiagram;
using Morph.Workflow.WorkArea;
using Morph.Workflow.WorkArea.Sidebar;
using Morph.Workflow.Workspace;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed class SidebarHostControl : UserControl, IDisposable
{
	/// <summary>
	/// While true, `ShowForSelection` does nothing, so selection changes leave the current panel in
	/// place.
	/// </summary>
	private bool suppressed;

	private SidebarPanelBase currentPanel;

	private Control topControl;

	private WorkAreaControl workArea;

	/// <summary>
	/// Hosts `panelGrid` and, when set, the top control. Both are docked left.
	/// </summary>
	private readonly DockPanel dockPanel;

	/// <summary>
	/// Holds the current panel and the drop-hint overlay in the same cell, 0,0.
	/// </summary>
	private readonly Grid panelGrid;

	/// <summary>
	/// Changed only through `SetFixedWidth`, which ignores calls that would not change it.
	/// </summary>
	private bool fixedWidth;

	private DropHintOverlay dropHint;

	public event EventHandler FixedWidthEntered;

	public event EventHandler FixedWidthExited;

	public event EventHandler PanelChanged;

	public event EventHandler PanelInvalidated;

	public SidebarHostControl()
	{
		base.AllowDrop = true;
		dockPanel = ControlFactory.CreateDockPanel(true, null, null);
		panelGrid = new Grid();
		DockPanel.SetDock(panelGrid, Dock.Left);
		CreateDropHint();
		dockPanel.Children.Add(panelGrid);
		base.Content = dockPanel;
	}

	public bool IsSuppressed()
	{
		return suppressed;
	}

	public void SetSuppressed(bool b)
	{
		suppressed = b;
	}

	public WorkAreaControl GetWorkArea()
	{
		return workArea;
	}

	public void SetWorkArea(WorkAreaControl b)
	{
		// The handler moves from a previous work area to the new one, so each selection change
		// rebuilds the panel once.
		if (workArea != null)
			workArea.SelectionChanged -= OnWorkAreaSelectionChanged;
		workArea = b;
		workArea.SelectionChanged += OnWorkAreaSelectionChanged;
	}

	private void OnWorkAreaSelectionChanged(object sender, EventArgs e)
	{
		ShowForSelection();
	}

	/// <summary>
	/// Priority order: extensions mode, then diagram mode, then several selected actions, then a
	/// selected table by view mode, then module overview. A selected table in any view mode other
	/// than the three handled leaves the panel unchanged.
	/// </summary>
	public void ShowForSelection()
	{
		if (IsSuppressed())
		{
			return;
		}
		if (GetWorkArea().ExtensionsMode)
		{
			if (GetWorkArea().ReportTabControl.GetSelectedReportObject() != null)
			{
				ShowReportObject();
			}
			else if (GetWorkArea().ReportTabControl.GetSelectedReportPage() != null)
			{
				ShowReportPageOverview(GetWorkArea().ReportTabControl.GetSelectedReportPage());
			}
			else
			{
				ShowReportOverview();
			}
		}
		else if (GetWorkArea().DiagramMode)
		{
			if (GetWorkArea().ModuleDiagram.SelectedTable != null)
			{
				ShowTableOverview(showAsSelectedTable: false, setInitialFocus: false, showInChartsView: false);
			}
			else if (GetWorkArea().ModuleDiagram.SelectedGroup != null)
			{
				ShowGroupOverview();
			}
			else
			{
				ShowModuleOverview();
			}
		}
		else if (GetWorkArea().HasMultipleSelectedActions)
		{
			ShowSelectedActions();
		}
		else if (GetWorkArea().SelectedTableControl != null)
		{
			if (GetWorkArea().SelectedTableControl.ViewMode == TableViewMode.Normal)
			{
				// The action panel is shown only if the active action is also selected. Otherwise
				// the table overview is shown.
				if (GetWorkArea().ActiveAction != null && GetWorkArea().IsActiveActionSelected)
				{
					ShowActionProperties();
				}
				else
				{
					ShowTableOverview(showAsSelectedTable: true, setInitialFocus: false, showInChartsView: false);
				}
			}
			else if (GetWorkArea().SelectedTableControl.ViewMode == TableViewMode.Chart)
			{
				ShowChartProperties();
			}
			else if (GetWorkArea().SelectedTableControl.ViewMode == TableViewMode.CrossTable)
			{
				ShowCrossTableProperties();
			}
		}
		else
		{
			ShowModuleOverview();
		}
	}

	public SidebarPanelBase GetCurrentPanel()
	{
		return currentPanel;
	}

	/// <summary>
	/// Order matters. The old panel is disposed and removed before the new one joins the grid. The
	/// new panel gets the work area before `Refresh`, and `Refresh` runs before `SetInitialFocus`,
	/// so controls built by `Refresh` exist when focus is set. Passing null just clears the panel
	/// and still raises `PanelChanged`.
	/// </summary>
	private void SetPanel(SidebarPanelBase b)
	{
		if (currentPanel != null)
		{
			GetCurrentPanel().Dispose();
			panelGrid.Children.Remove(GetCurrentPanel());
		}
		currentPanel = b;
		// Any panel swap drops the top control, which also leaves fixed-width mode.
		SetTopControl(null);
		if (currentPanel != null)
		{
			currentPanel.SetWorkArea(GetWorkArea());
			currentPanel.SetInvalidatedHandler(delegate
			{
				RaisePanelInvalidated();
			});
			WpfUtil.AddToGrid(currentPanel, panelGrid, 0, 0);
			currentPanel.Refresh();
			currentPanel.SetInitialFocus();
		}
		RaisePanelChanged();
	}

	public Control GetTopControl()
	{
		return topControl;
	}

	/// <summary>
	/// A null argument removes the old control and leaves fixed-width mode.
	/// </summary>
	public void SetTopControl(Control b)
	{
		if (topControl != null)
		{
			dockPanel.Children.Remove(topControl);
		}
		topControl = b;
		if (topControl != null)
		{
			dockPanel.Children.Add(topControl);
			DockPanel.SetDock(topControl, Dock.Left);
		}
		else
		{
			SetFixedWidth(false);
		}
	}

	/// <summary>
	/// If the catalog is already shown it is reused: `d`, when not empty, selects a category
	/// together with `e`, and `b` makes it flash. A new catalog receives `d` and `e` through its
	/// constructor, and `b` is ignored.
	/// </summary>
	public void ShowAddActionCatalog(bool b, string d, string e)
	{
		if (!IsAddActionShown())
		{
			SetPanel(new AddActionControl(d, e));
			return;
		}
		AddActionControl addActionControl = (AddActionControl)(object)GetCurrentPanel();
		if (!string.IsNullOrEmpty(d))
		{
			addActionControl.SelectCategory(d, e);
		}
		if (b)
		{
			addActionControl.Flash();
		}
	}

	public void ShowModuleOverview()
	{
		if (IsModuleOverviewShown())
		{
			AsModuleOverview().Refresh();
		}
		else
		{
			SetPanel(new ModuleOverviewControl());
		}
	}

	public void ShowGroupOverview()
	{
		if (!GetWorkArea().DiagramMode)
		{
			return;
		}
		Group selectedGroup = GetWorkArea().ModuleDiagram.SelectedGroup;
		if (selectedGroup != null)
		{
			// The panel is rebuilt only when a different group is selected. The same group just
			// refreshes it.
			if (IsGroupOverviewShown() && AsGroupOverview().Group == selectedGroup)
			{
				AsGroupOverview().Refresh();
			}
			else
			{
				SetPanel(new GroupOverviewControl(selectedGroup));
			}
		}
	}

	public void ShowTableOverview(bool showAsSelectedTable, bool setInitialFocus, bool showInChartsView)
	{
		WorkspaceTableControl workspaceTableControl = null;
		// In diagram mode the table control is looked up from the diagram's selected table.
		// Otherwise the work area's selected table control is used. With neither, nothing changes.
		if (GetWorkArea().DiagramMode)
		{
			Table selectedTable = GetWorkArea().ModuleDiagram.SelectedTable;
			if (selectedTable != null)
			{
				workspaceTableControl = GetWorkArea().FindTableControlByTable(selectedTable);
			}
		}
		else
		{
			workspaceTableControl = GetWorkArea().SelectedTableControl;
		}
		if (workspaceTableControl == null)
		{
			return;
		}
		// An overview of the same table control is kept as it is. Only the charts-tab switch below
		// still applies to it.
		if (!IsTableOverviewShown() || AsTableOverview().TableControl != workspaceTableControl)
		{
			TableOverviewControl tableOverviewControl = new TableOverviewControl(workspaceTableControl, showAsSelectedTable);
			if (setInitialFocus)
			{
				tableOverviewControl.SetInitialFocus();
			}
			SetPanel(tableOverviewControl);
		}
		if (showInChartsView)
		{
			AsTableOverview().SwitchToChartsTab();
		}
	}

	public void ShowTableOverviewFocused()
	{
		ShowTableOverview(showAsSelectedTable: true, setInitialFocus: true, showInChartsView: false);
	}

	private void ShowSelectedActions()
	{
		if (GetWorkArea().HasMultipleSelectedActions)
		{
			if (IsSelectedActionsShown())
			{
				AsSelectedActions().Refresh();
				return;
			}
			SetPanel(new SelectedActionsControl(GetWorkArea().SelectedTableControl));
		}
	}

	public void ShowActionProperties()
	{
		// A new container is built when none is shown or when it holds a different action.
		// Otherwise the current one is refreshed.
		if (!IsActionContainerShown() || AsActionContainer().ContentControl.Action != GetWorkArea().ActiveAction)
		{
			Type contentType = ActionIconResolver.GetContentControlType(GetWorkArea().ActiveAction.GetType());
			if (GetWorkArea().ActiveAction is IActionWithDataConnector)
			{
				// Actions with a data connector first clear the panel and build the container in a
				// job. The job checks that the active action is still the one captured, so a later
				// selection is not replaced by an outdated container.
				SetPanel(null);
				var action = GetWorkArea().ActiveAction;
				JobRunner.Run(delegate
				{
					if (GetWorkArea().ActiveAction == action)
						ShowActionContainer(contentType);
				}, false, null);
			}
			else
			{
				ShowActionContainer(contentType);
			}
		}
		else
		{
			AsActionContainer().Refresh(true);
		}
	}

	public void ShowChartProperties()
	{
		if (GetWorkArea().SelectedTableControl != null && GetWorkArea().SelectedTableControl.ViewMode == TableViewMode.Chart)
		{
			// Unlike the overviews, this always builds a new panel, even if chart properties are
			// already shown.
			ChartViewPropertiesControl chartViewPropertiesControl = new ChartViewPropertiesControl(GetWorkArea().SelectedTableControl);
			SetPanel(chartViewPropertiesControl);
			chartViewPropertiesControl.ShowProperties();
		}
	}

	public void ShowCrossTableProperties()
	{
		if (GetWorkArea().SelectedTableControl != null && GetWorkArea().SelectedTableControl.ViewMode == TableViewMode.CrossTable)
		{
			CrossTableViewPropertiesControl crossTableViewPropertiesControl = new CrossTableViewPropertiesControl(GetWorkArea().SelectedTableControl);
			SetPanel(crossTableViewPropertiesControl);
			crossTableViewPropertiesControl.ShowProperties();
		}
	}

	public void ShowReportOverview()
	{
		SetPanel(new ReportOverviewControl());
	}

	public void ShowReportPageOverview(ReportPage b)
	{
		SetPanel(new ReportPageOverviewControl(b));
	}

	public void ShowReportObject()
	{
		// With no selected object, this falls back to the report overview. The view model is set
		// after `SetPanel`, which means after the panel's `Refresh` has run.
		ReportObject reportObject = GetWorkArea().ReportTabControl.GetSelectedReportObject();
		if (reportObject != null)
		{
			ReportObjectPropertiesControl reportObjectControl = new ReportObjectPropertiesControl();
			SetPanel(reportObjectControl);
			ReportObjectViewModel viewModel = ReportObjectViewModel.Create(reportObject);
			reportObjectControl.SetViewModel(viewModel);
		}
		else
		{
			SetPanel(new ReportOverviewControl());
		}
	}

	public void ShowEmptyStatePanel()
	{
		// An empty-state panel that is already shown is highlighted instead of being rebuilt.
		if (GetCurrentPanel() is EmptyStateControl)
		{
			ReportTextFormatter.Highlight(GetCurrentPanel());
		}
		else
		{
			SetPanel(new EmptyStateControl());
		}
	}

	public bool IsFixedWidth()
	{
		return fixedWidth;
	}

	/// <summary>
	/// Entering pins the current panel to the host's present ActualWidth. Leaving removes the top
	/// control and sets the width back to NaN, so the panel sizes itself again. Each real change
	/// raises the matching event once.
	/// </summary>
	public void SetFixedWidth(bool b)
	{
		if (fixedWidth == b)
		{
			return;
		}
		fixedWidth = b;
		if (fixedWidth)
		{
			if (GetCurrentPanel() != null)
			{
				GetCurrentPanel().Width = base.ActualWidth;
			}
			RaiseFixedWidthEntered();
			return;
		}
		if (topControl != null)
		{
			dockPanel.Children.Remove(topControl);
			topControl = null;
		}
		if (GetCurrentPanel() != null)
		{
			GetCurrentPanel().Width = double.NaN;
		}
		RaiseFixedWidthExited();
	}

	/// <summary>
	/// Null means no panel is shown. Otherwise the panel decides, given `b`.
	/// </summary>
	public bool? RequestSelectionChange(bool b)
	{
		return GetCurrentPanel()?.AllowSelectionChange(b);
	}

	/// <summary>
	/// Returns true when no panel is shown, so callers can go ahead.
	/// </summary>
	public bool ApplyPanel()
	{
		if (GetCurrentPanel() != null)
		{
			return GetCurrentPanel().Apply();
		}
		return true;
	}

	public void RevertPanel()
	{
		GetCurrentPanel()?.Revert(true);
	}

	public void RefreshPanel()
	{
		GetCurrentPanel()?.Refresh();
	}

	public void ClearPanel()
	{
		SetPanel(null);
	}

	public bool IsAddActionShown()
	{
		return GetCurrentPanel() is AddActionControl;
	}

	public bool IsActionContainerShown()
	{
		return GetCurrentPanel() is ActionContainer;
	}

	public bool IsCrossTableShown()
	{
		return GetCurrentPanel() is CrossTableViewPropertiesControl;
	}

	public bool IsChartShown()
	{
		return GetCurrentPanel() is ChartViewPropertiesControl;
	}

	public bool IsSelectedActionsShown()
	{
		return GetCurrentPanel() is SelectedActionsControl;
	}

	public bool IsTableOverviewShown()
	{
		return GetCurrentPanel() is TableOverviewControl;
	}

	public bool IsGroupOverviewShown()
	{
		return GetCurrentPanel() is GroupOverviewControl;
	}

	public bool IsModuleOverviewShown()
	{
		return GetCurrentPanel() is ModuleOverviewControl;
	}

	public bool IsModuleParametersShown()
	{
		if (IsModuleOverviewShown())
		{
			return AsModuleOverview().IsParametersControlShown;
		}
		return false;
	}

	public bool IsReportObjectShown()
	{
		return GetCurrentPanel() is ReportObjectPropertiesControl;
	}

	public bool PanelHasBottomLine()
	{
		if (GetCurrentPanel() != null)
		{
			return GetCurrentPanel().HasLineAtBottom;
		}
		return false;
	}

	/// <summary>
	/// Each `As` method returns null unless the current panel has that type, so callers must check
	/// for null.
	/// </summary>
	public GroupOverviewControl AsGroupOverview()
	{
		if (!IsGroupOverviewShown())
		{
			return null;
		}
		return (GroupOverviewControl)(object)GetCurrentPanel();
	}

	public ModuleOverviewControl AsModuleOverview()
	{
		if (!IsModuleOverviewShown())
		{
			return null;
		}
		return (ModuleOverviewControl)(object)GetCurrentPanel();
	}

	public ActionContainer AsActionContainer()
	{
		if (!IsActionContainerShown())
		{
			return null;
		}
		return (ActionContainer)(object)GetCurrentPanel();
	}

	public ActionContentControl GetActionContent()
	{
		return AsActionContainer()?.ContentControl;
	}

	public SelectedActionsControl AsSelectedActions()
	{
		if (!IsSelectedActionsShown())
		{
			return null;
		}
		return (SelectedActionsControl)(object)GetCurrentPanel();
	}

	public TableOverviewControl AsTableOverview()
	{
		if (!IsTableOverviewShown())
		{
			return null;
		}
		return (TableOverviewControl)(object)GetCurrentPanel();
	}

	public ChartViewPropertiesControl AsChartProperties()
	{
		if (!IsChartShown())
		{
			return null;
		}
		return (ChartViewPropertiesControl)(object)GetCurrentPanel();
	}

	public CrossTableViewPropertiesControl AsCrossTableProperties()
	{
		if (!IsCrossTableShown())
		{
			return null;
		}
		return (CrossTableViewPropertiesControl)(object)GetCurrentPanel();
	}

	public ReportObjectPropertiesControl AsReportObject()
	{
		if (!IsReportObjectShown())
		{
			return null;
		}
		return (ReportObjectPropertiesControl)(object)GetCurrentPanel();
	}

	/// <summary>
	/// Unhooks the selection handler so the work area no longer calls into this host, then disposes
	/// the current panel.
	/// </summary>
	public void Dispose()
	{
		if (workArea != null)
			workArea.SelectionChanged -= OnWorkAreaSelectionChanged;
		GetCurrentPanel()?.Dispose();
	}

	public void SwitchToAnalysisMode2()
	{
		GetCurrentPanel()?.SwitchToAnalysisMode();
	}

	public void SwitchFromAnalysisMode2()
	{
		GetCurrentPanel()?.SwitchFromAnalysisMode();
	}

	/// <summary>
	/// The overlay starts hidden and shares the panel's grid cell. On a drop it accepts, it removes
	/// the selected actions when the work area allows it.
	/// </summary>
	private void CreateDropHint()
	{
		dropHint = new DropHintOverlay
		{
			Visibility = Visibility.Hidden
		};
		dropHint.DragEnter += OnDropHintDragEnter;
		dropHint.DragLeave += delegate
		{
			SetDropHintHighlighted(false);
		};
		dropHint.DragOver += OnDropHintDragOver;
		dropHint.Drop += delegate(object b, DragEventArgs d)
		{
			if (CanAcceptDrop(b, d))
			{
				if (GetWorkArea().CanRemoveSelectedActions)
				{
					GetWorkArea().RemoveSelectedActions();
				}
				d.Handled = true;
			}
		};
		WpfUtil.AddToGrid(dropHint, panelGrid, 0, 0);
	}

	public void ShowDropHint(bool b)
	{
		// `b` chooses which of two texts the overlay shows. Highlighting is reset each time.
		dropHint.Text = (b ? ResourceStrings.GetString(-1197564435) : ResourceStrings.GetString(-1197564423));
		dropHint.IsHighlighted = false;
		WpfUtil.SetVisibility(true, dropHint);
		// A Z-index of 1 draws the overlay above the panel in the shared cell.
		Panel.SetZIndex(dropHint, 1);
	}

	public void HideDropHint()
	{
		WpfUtil.SetVisibility(false, dropHint);
	}

	private void SetDropHintHighlighted(bool highlighted)
	{
		dropHint.IsHighlighted = highlighted;
	}

	private bool CanAcceptDrop(object b, DragEventArgs d)
	{
		// Effects starts at None, so every rejected drag shows no drop effect. Only a non-empty
		// list of actions whose first action has a table is accepted, as a move.
		d.Effects = DragDropEffects.None;
		if (!d.Data.GetDataPresent(typeof(List<ActionBase>)))
		{
			return false;
		}
		List<ActionBase> list = (List<ActionBase>)d.Data.GetData(typeof(List<ActionBase>));
		if (CollectionUtil.IsListNullOrEmpty(list) || list[0].Table == null)
		{
			return false;
		}
		d.Effects = DragDropEffects.Move;
		return true;
	}

	private void OnDropHintDragEnter(object b, DragEventArgs d)
	{
		if (CanAcceptDrop(b, d))
		{
			SetDropHintHighlighted(true);
		}
	}

	private void OnDropHintDragOver(object b, DragEventArgs d)
	{
		// Runs on every drag-over to keep Effects current. It marks the event handled whether or
		// not the drag is accepted.
		CanAcceptDrop(b, d);
		d.Handled = true;
	}

	protected void RaiseFixedWidthEntered()
	{
		this.FixedWidthEntered?.Invoke(this, EventArgs.Empty);
	}

	protected void RaiseFixedWidthExited()
	{
		this.FixedWidthExited?.Invoke(this, EventArgs.Empty);
	}

	protected void RaisePanelChanged()
	{
		this.PanelChanged?.Invoke(this, EventArgs.Empty);
	}

	protected void RaisePanelInvalidated()
	{
		this.PanelInvalidated?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// The container becomes the panel before its content is set. The content type is created with
	/// its parameterless constructor, and the cast throws InvalidCastException if the type is not
	/// an ActionContentControl.
	/// </summary>
	private void ShowActionContainer(Type b)
	{
		ActionContainer actionContainer = new ActionContainer();
		SetPanel(actionContainer);
		ActionContentControl contentControl = (ActionContentControl)Activator.CreateInstance(b);
		contentControl.Action = GetWorkArea().ActiveAction;
		actionContainer.ContentControl = contentControl;
	}
}
