/*
 * Hosts a sidebar that shows one content control at a time, chosen to match what is selected in a
 * work area. SetWorkArea subscribes to the work area's SelectionChanged event, and each selection
 * change runs RefreshSidebar. RefreshSidebar checks report mode first, then diagram mode, then the
 * ordinary action, table, chart and cross-table selection, and falls back to the module overview.
 * Every swap goes through SetContentControl, which disposes the old content, wires the new one to
 * the work area and raises ContentChanged. A drop zone shares the content's grid cell; when
 * dragged actions are dropped on it, the work area's selected actions are removed.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.ActionCatalog;
using Morph.Actions;
using Morph.Charting;
using Morph.CrossTables;
using Morph.PdfReporting;
using Morph.Workflow.ModuleDiagram;
using Morph.Workflow.WorkArea;
using Morph.Workflow.WorkArea.Sidebar;
using Morph.Workflow.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;

#endregion

namespace AnalysisPanel
{
	#region Class 'SidebarHost'

	internal sealed class SidebarHost : UserControl, IDisposable
	{
		#region Fields

		/// <summary>
		/// When true, RefreshSidebar returns at once and the current content stays, so callers can
		/// batch selection changes without the sidebar rebuilding each time.
		/// </summary>
		private bool _lock;
		/// <summary>
		/// The content now shown, or null after ClearContent or before the first Show call; only
		/// SetContentControl replaces it.
		/// </summary>
		private SidebarContent _mainContentControl;
		/// <summary>
		/// Optional control docked left in _mainPanel beside the content grid; it is removed
		/// whenever the content changes or the sidebar collapses.
		/// </summary>
		private Control _currentPanel;
		/// <summary>
		/// RefreshSidebar and the Show methods dereference this without null checks, so SetWorkArea
		/// must run before any of them.
		/// </summary>
		private WorkAreaControl _mgr;
		private readonly DockPanel _mainPanel;
		private readonly Grid _panelContainer;
		/// <summary>
		/// Expanded state; SetExpanded compares against it, so Expanded and Collapsed fire only on
		/// a real change.
		/// </summary>
		private bool _visible;
		private DropZone _dropControl;

		#endregion

		#region Constructors

		/// <summary>
		/// Builds the layout: a DockPanel holding a grid docked left, in which the drop zone and
		/// the content share cell 0,0.
		/// </summary>
		public SidebarHost()
		{
			// AllowDrop is an inherited WPF property, so setting it on the host lets the drop zone
			// inside receive drag events.
			AllowDrop = true;

			_mainPanel = ControlFactory.CreateDockPanel(true, null, null);
			_panelContainer = new Grid();
			DockPanel.SetDock(_panelContainer, Dock.Left);

			// The drop zone goes into the grid before any content, so content added later to the
			// same cell draws over it unless ShowDropZone raises its ZIndex.
			CreateDropPanel();

			_mainPanel.Children.Add(_panelContainer);

			Content = _mainPanel;
		}

		#endregion

		#region Methods

		public bool IsRefreshSuspended()
		{
			return _lock;
		}

		public void SetRefreshSuspended(bool suspended)
		{
			_lock = suspended;
		}

		public WorkAreaControl GetWorkArea()
		{
			return _mgr;
		}

		/// <summary>
		/// Moves the SelectionChanged subscription from a previous work area to the new one, so each
		/// selection change refreshes the sidebar once.
		/// </summary>
		public void SetWorkArea(WorkAreaControl workArea)
		{
			if (_mgr != null)
				_mgr.SelectionChanged -= OnWorkAreaSelectionChanged;
			_mgr = workArea;
			_mgr.SelectionChanged += OnWorkAreaSelectionChanged;
		}

		/// <summary>
		/// Shows the content that fits the current selection of the work area.
		/// </summary>
		public void RefreshSidebar()
		{
			if (IsRefreshSuspended())
				return;

			// Report mode wins over every other mode: a selected report object shows its
			// properties; otherwise a selected page shows the page overview; otherwise the report
			// overview is shown.
			if (GetWorkArea().ExtensionsMode)
			{
				if (GetWorkArea().ReportTabControl.GetSelectedReportObject() != null)
					ShowReportProperties();
				else if (GetWorkArea().ReportTabControl.GetSelectedReportPage() != null)
					ShowReportPageOverview(GetWorkArea().ReportTabControl.GetSelectedReportPage());
				else
					ShowReportOverview();
				return;
			}

			// In diagram mode a selected table opens the table overview without forcing it. A
			// chart or cross table gets the generic diagram object control. A selected group comes
			// next, and the module overview is last.
			if (GetWorkArea().DiagramMode)
			{
				object selectedObject = GetWorkArea().ModuleDiagram.SelectedObject;
				if (selectedObject is Table)
					ShowTableOverview(false, false);
				else if (selectedObject is Chart || selectedObject is CrossTable)
					SetContentControl(new DiagramObjectControl(GetWorkArea(), selectedObject));
				else if (GetWorkArea().ModuleDiagram.SelectedGroup != null)
					ShowGroupOverview();
				else
					ShowModuleOverview();
				return;
			}

			// Order matters here: if two actions are selected while one of them is active, the
			// selected-actions summary is shown, not the action editor.
			if (GetWorkArea().HasMultipleSelectedActions)
				ShowSelectedActions();
			else if (GetWorkArea().ActiveAction != null && GetWorkArea().IsActiveActionSelected)
				ShowActionEditor();
			else if (GetWorkArea().SelectedTableControl != null)
				ShowTableOverview(true, false);
			else if (GetWorkArea().SelectedChartControl != null)
				ShowChartProperties();
			else if (GetWorkArea().SelectedCrossTableControl != null)
				ShowCrossTableProperties();
			else
				ShowModuleOverview();
		}

		public SidebarContent GetCurrentContent()
		{
			return _mainContentControl;
		}

		/// <summary>
		/// Replaces the shown content; passing null just clears it. The new content is tied to the
		/// work area, refreshed and focused before ContentChanged is raised.
		/// </summary>
		private void SetContentControl(SidebarContent content)
		{
			if (_mainContentControl != null)
			{
				// The old content is disposed and then removed from the grid, so it releases its
				// resources before the next content is wired in.
				GetCurrentContent().Dispose();
				_panelContainer.Children.Remove(GetCurrentContent());
			}
			_mainContentControl = content;
			// Clearing the side panel also collapses the sidebar through SetExpanded(false).
			SetCurrentPanel(null);

			if (_mainContentControl != null)
			{
				_mainContentControl.SetWorkArea(GetWorkArea());
				// Relays the content's finished notification as this host's ContentFinished event.
				_mainContentControl.AddFinishedHandler((sender, e) => OnContentFinished());
				WpfUtil.AddToGrid(_mainContentControl, _panelContainer, 0, 0, 1, 1);
				// Refresh runs after SetWorkArea, so the content can read the work area when it
				// fills itself.
				_mainContentControl.Refresh();
				_mainContentControl.SetInitialFocus();
			}
			// Raised even when content is null, as with ClearContent.
			OnContentChanged();
		}

		public Control GetCurrentPanel()
		{
			return _currentPanel;
		}

		/// <summary>
		/// Swaps the docked side panel; null removes it and collapses the sidebar.
		/// </summary>
		public void SetCurrentPanel(Control panel)
		{
			if (_currentPanel != null)
				_mainPanel.Children.Remove(_currentPanel);

			_currentPanel = panel;
			if (_currentPanel != null)
			{
				_mainPanel.Children.Add(_currentPanel);
				DockPanel.SetDock(_currentPanel, Dock.Left);
			}
			else
				SetExpanded(false);
		}

		/// <summary>
		/// Shows the utility UI to add actions to tables.
		/// </summary>
		public void ShowAddAction(bool flash, string category, string subCategory)
		{
			// If other content is shown, a new add-action control opens at the given category. If
			// it is already shown, it is reused: the category is selected only when not empty, and
			// it flashes only on request. For example, (true, null, null) just flashes it.
			if (!IsAddActionShown())
			{
				SetContentControl(new AddActionControl(category, subCategory));
				return;
			}

			var addActionControl = (AddActionControl)GetCurrentContent();
			if (!string.IsNullOrEmpty(category))
				addActionControl.SelectCategory(category, subCategory);
			if (flash)
				addActionControl.Flash();
		}

		/// <summary>
		/// Shows the module overview in the sidebar.
		/// </summary>
		public void ShowModuleOverview()
		{
			// An existing module overview is refreshed in place instead of being rebuilt.
			if (IsModuleOverviewShown())
				GetModuleOverview().Refresh();
			else
			{
				var b = new ModuleOverviewControl();
				SetContentControl(b);
			}
		}

		/// <summary>
		/// Shows the group overview in the sidebar.
		/// </summary>
		public void ShowGroupOverview()
		{
			// Outside diagram mode, or with no group selected, the current content is left
			// unchanged.
			if (!GetWorkArea().DiagramMode)
				return;

			Group selectedGroup = GetWorkArea().ModuleDiagram.SelectedGroup;
			if (selectedGroup == null)
				return;

			// The same group refreshes the shown overview; a different group builds a new one.
			if (IsGroupOverviewShown() && GetGroupOverview().Group == selectedGroup)
				GetGroupOverview().Refresh();
			else
			{
				var b = new GroupOverviewControl(selectedGroup);
				SetContentControl(b);
			}
		}

		/// <summary>
		/// Shows the table overview in the sidebar.
		/// </summary>
		/// <param name="forceOverview">if set to <c>true</c> [force overview].</param>
		/// <param name="setInitialFocus">if set to <c>true</c> [set initial focus].</param>
		public void ShowTableOverview(bool forceOverview, bool setInitialFocus)
		{
			// The table control is found from the diagram's selected Table in diagram mode, or
			// from the work area's selection otherwise.
			WorkspaceTableControl tableControl = null;
			if (GetWorkArea().DiagramMode)
			{
				var table = GetWorkArea().ModuleDiagram.SelectedObject as Table;
				if (table != null)
					tableControl = GetWorkArea().FindTableControlByTable(table);
			}
			else
				tableControl = GetWorkArea().SelectedTableControl;

			if (tableControl == null)
				return;

			// If that table's overview is already shown, this returns without a refresh, and both
			// flags are ignored.
			if (IsTableOverviewShown() && GetTableOverview().TableControl == tableControl)
				return;
			var manageTableOverviewControl = new TableOverviewControl(tableControl,
				forceOverview);
			if (setInitialFocus)
				manageTableOverviewControl.SetInitialFocus();
			SetContentControl(manageTableOverviewControl);
		}

		public void ShowTableOverviewWithFocus()
		{
			ShowTableOverview(true, true);
		}

		/// <summary>
		/// Displays the action count information about the selected actions.
		/// </summary>
		private void ShowSelectedActions()
		{
			if (!GetWorkArea().HasMultipleSelectedActions)
				return;

			if (IsSelectedActionsShown())
				GetSelectedActions().Refresh();
			else
			{
				var b = new SelectedActionsControl(GetWorkArea().SelectedTableControl);
				SetContentControl(b);
			}
		}

		/// <summary>
		/// Shows or refreshes the action container that holds the ui for the active action.
		/// </summary>
		public void ShowActionEditor()
		{
			if (IsActionEditorShown() && GetActionContainer().ContentControl.Action == GetWorkArea().ActiveAction)
			{
				GetActionContainer().Refresh(true);
				return;
			}

			Type type = ActionImages.GetActionControlType(GetWorkArea().ActiveAction.GetType());
			// Actions with a data connector clear the sidebar now and build their editor later on
			// the background dispatcher. The lambda first checks that the active action is
			// unchanged, so a later selection is not overwritten by a stale editor.
			if (GetWorkArea().ActiveAction is IActionWithDataConnector)
			{
				SetContentControl(null);
				var action = GetWorkArea().ActiveAction;
				BackgroundDispatcher.Run(() => { if (GetWorkArea().ActiveAction == action) ShowActionControl(type); }, false, null);
			}
			else
				ShowActionControl(type);
		}

		/// <summary>
		/// Removes the action container and shows the active action control in a new one.
		/// </summary>
		private void ShowActionControl(Type type)
		{
			// The container is attached first, so it already has the work area when the action
			// control goes in. The type must derive from ActionContentControl and have a public
			// parameterless constructor, or the creation or cast throws.
			var actionContainer = new ActionContainer();
			SetContentControl(actionContainer);

			var newActionControl =
				(ActionContentControl)Activator.CreateInstance(type);
			newActionControl.Action = GetWorkArea().ActiveAction;
			actionContainer.ContentControl = newActionControl;
		}

		/// <summary>
		/// Shows the chart properties.
		/// </summary>
		public void ShowChartProperties()
		{
			// Chart properties always get a new control, unlike the overviews, which are reused.
			if (GetWorkArea().SelectedChartControl == null)
				return;

			var chartPropertiesControl = new ModelChartPropertiesControl(GetWorkArea().SelectedChartControl);
			SetContentControl(chartPropertiesControl);
			chartPropertiesControl.ShowProperties();
		}

		public void ShowCrossTableProperties()
		{
			if (GetWorkArea().SelectedCrossTableControl == null)
				return;

			var b = new CrossTablePropertiesControl(GetWorkArea().SelectedCrossTableControl);
			SetContentControl(b);
			// Opens the tab that matches the legend tag of the selected cross table.
			b.SelectTabByLegendTag(GetWorkArea().SelectedCrossTableControl.GetLegendTag());
		}

		/// <summary>
		/// Shows the report overview in the sidebar.
		/// </summary>
		public void ShowReportOverview()
		{
			var reportCategoryOverviewControl = new ReportOverviewControl();
			SetContentControl(reportCategoryOverviewControl);
		}

		/// <summary>
		/// Shows the report page overview.
		/// </summary>
		/// <param name="reportPage">The report page.</param>
		public void ShowReportPageOverview(ReportPage reportPage)
		{
			var reportPageOverviewControl = new ReportPageOverviewControl(reportPage);
			SetContentControl(reportPageOverviewControl);
		}

		/// <summary>
		/// Shows the properties of the selected report element.
		/// </summary>
		public void ShowReportProperties()
		{
			ReportObject reportObject = GetWorkArea().ReportTabControl.GetSelectedReportObject();
			// With no report object selected, the report overview is shown instead.
			if (reportObject != null)
			{
				var reportPropertiesControl = new ReportPropertiesControl();
				SetContentControl(reportPropertiesControl);
				// The editor is created for the selected object and handed over after the control
				// is attached.
				ReportObjectEditor editor = ReportObjectEditor.Create(reportObject);
				reportPropertiesControl.SetEditor(editor);
			}
			else
			{
				var reportCategoryOverviewControl = new ReportOverviewControl();
				SetContentControl(reportCategoryOverviewControl);
			}
		}

		public void ShowOverviewPlaceholder()
		{
			// If a placeholder is already shown, it only gets focus and no new instance is made.
			if (GetCurrentContent() is OverviewPlaceholderControl)
			{
				ControlFocusHelper.FocusControl(GetCurrentContent());
				return;
			}
			SetContentControl(new OverviewPlaceholderControl());
		}

		public bool IsExpanded()
		{
			return _visible;
		}

		public void SetExpanded(bool expanded)
		{
			// Returns early when the state is unchanged, so each event fires once per change.
			if (_visible == expanded)
				return;
			_visible = expanded;

			if (_visible)
			{
				// Expanded content is pinned to the host's current width; collapsing sets NaN,
				// which returns the width to automatic sizing.
				if (GetCurrentContent() != null)
					GetCurrentContent().Width = ActualWidth;
				OnExpanded();
			}
			else
			{
				if (_currentPanel != null)
				{
					_mainPanel.Children.Remove(_currentPanel);
					_currentPanel = null;
				}
				if (GetCurrentContent() != null)
					GetCurrentContent().Width = double.NaN;
				OnCollapsed();
			}
		}

		/// <summary>
		/// Returns null when there is no content to ask; otherwise the content decides and may show
		/// a message.
		/// </summary>
		public bool? RequestSelectionChange(bool showMessage)
		{
			if (GetCurrentContent() != null)
				return GetCurrentContent().AllowSelectionChange(showMessage);
			return null;
		}

		public bool ApplyContent()
		{
			// With no content there is nothing to apply, so the call counts as successful.
			if (GetCurrentContent() == null)
				return true;
			return GetCurrentContent().Apply();
		}

		public void RevertContent()
		{
			GetCurrentContent()?.Revert(true);
		}

		public void RefreshContent()
		{
			GetCurrentContent()?.Refresh();
		}

		public void ClearContent()
		{
			SetContentControl(null);
		}

		public bool IsAddActionShown()
		{
			return GetCurrentContent() is AddActionControl;
		}

		public bool IsActionEditorShown()
		{
			return GetCurrentContent() is ActionContainer;
		}

		public bool IsChartPropertiesShown()
		{
			return GetCurrentContent() is ModelChartPropertiesControl;
		}

		public bool IsSelectedActionsShown()
		{
			return GetCurrentContent() is SelectedActionsControl;
		}

		public bool IsTableOverviewShown()
		{
			return GetCurrentContent() is TableOverviewControl;
		}

		public bool IsGroupOverviewShown()
		{
			return GetCurrentContent() is GroupOverviewControl;
		}

		public bool IsModuleOverviewShown()
		{
			return GetCurrentContent() is ModuleOverviewControl;
		}

		public bool IsModuleParametersShown()
		{
			return IsModuleOverviewShown() && GetModuleOverview().IsParametersControlShown;
		}

		public bool IsReportPropertiesShown()
		{
			return GetCurrentContent() is ReportPropertiesControl;
		}

		public bool IsCrossTablePropertiesShown()
		{
			return GetCurrentContent() is CrossTablePropertiesControl;
		}

		public bool HasLineAtBottom()
		{
			return GetCurrentContent() != null && GetCurrentContent().HasLineAtBottom;
		}

		/// <summary>
		/// Each typed getter returns null when a different kind of content is shown, so callers
		/// must check for null.
		/// </summary>
		public GroupOverviewControl GetGroupOverview()
		{
			if (!IsGroupOverviewShown())
				return null;
			return (GroupOverviewControl)GetCurrentContent();
		}

		public ModuleOverviewControl GetModuleOverview()
		{
			if (!IsModuleOverviewShown())
				return null;
			return (ModuleOverviewControl)GetCurrentContent();
		}

		public ActionContainer GetActionContainer()
		{
			if (!IsActionEditorShown())
				return null;
			return (ActionContainer)GetCurrentContent();
		}

		/// <summary>
		/// Null unless the action editor is shown.
		/// </summary>
		public ActionContentControl GetActionContentControl()
		{
			if (GetActionContainer() == null)
				return null;
			return GetActionContainer().ContentControl;
		}

		public SelectedActionsControl GetSelectedActions()
		{
			if (!IsSelectedActionsShown())
				return null;
			return (SelectedActionsControl)GetCurrentContent();
		}

		public TableOverviewControl GetTableOverview()
		{
			if (!IsTableOverviewShown())
				return null;
			return (TableOverviewControl)GetCurrentContent();
		}

		public ModelChartPropertiesControl GetChartProperties()
		{
			if (!IsChartPropertiesShown())
				return null;
			return (ModelChartPropertiesControl)GetCurrentContent();
		}

		public CrossTablePropertiesControl GetCrossTableProperties()
		{
			if (!IsCrossTablePropertiesShown())
				return null;
			return (CrossTablePropertiesControl)GetCurrentContent();
		}

		public ReportPropertiesControl GetReportProperties()
		{
			if (!IsReportPropertiesShown())
				return null;
			return (ReportPropertiesControl)GetCurrentContent();
		}

		/// <summary>
		/// Unsubscribing stops the work area from keeping this host alive through its event. The
		/// content is disposed but stays in the grid.
		/// </summary>
		public void Dispose()
		{
			if (_mgr != null)
				_mgr.SelectionChanged -= OnWorkAreaSelectionChanged;
			GetCurrentContent()?.Dispose();
		}

		/// <summary>
		/// Forwards the mode switch to the content; it does nothing when there is no content.
		/// </summary>
		public void SwitchToAnalysisMode2()
		{
			GetCurrentContent()?.SwitchToAnalysisMode();
		}

		public void SwitchFromAnalysisMode2()
		{
			GetCurrentContent()?.SwitchFromAnalysisMode();
		}

		private void OnWorkAreaSelectionChanged(object sender, EventArgs e)
		{
			RefreshSidebar();
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs when the sidebar is expanded.
		/// </summary>
		public event EventHandler Expanded;

		/// <summary>
		/// Occurs when the sidebar is collapsed.
		/// </summary>
		public event EventHandler Collapsed;

		/// <summary>
		/// Occurs when the displayed content changes.
		/// </summary>
		public event EventHandler ContentChanged;

		/// <summary>
		/// Relayed from the finished handler that SetContentControl registers on each content.
		/// </summary>
		public event EventHandler ContentFinished;

		protected void OnExpanded()
		{
			Expanded?.Invoke(this, EventArgs.Empty);
		}

		protected void OnCollapsed()
		{
			Collapsed?.Invoke(this, EventArgs.Empty);
		}

		protected void OnContentChanged()
		{
			ContentChanged?.Invoke(this, EventArgs.Empty);
		}

		protected void OnContentFinished()
		{
			ContentFinished?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Drag drop

		/// <summary>
		/// The drop zone starts collapsed. DragEnter puts it into its dragging state only for an
		/// accepted list of actions.
		/// </summary>
		void CreateDropPanel()
		{
			_dropControl = new DropZone()
			{
				Visibility = Visibility.Collapsed
			};

			_dropControl.DragEnter += (b, e) =>
			{
				if (DraggingActions(b, e))
				{
					SetDragging(true);
				}
			};
			_dropControl.DragLeave += DropControl_DragLeave;
			_dropControl.DragOver += DropControl_DragOver;
			_dropControl.Drop += DropControl_Drop;
			WpfUtil.AddToGrid(_dropControl, _panelContainer, 0, 0, 1, 1);
		}

		/// <summary>
		/// Effects is first set to None, so rejected drags show no-drop. Only a non-empty
		/// List&lt;ActionBase&gt; whose first action has a table is accepted; the other actions are
		/// not checked.
		/// </summary>
		bool DraggingActions(object sender, DragEventArgs e)
		{
			e.Effects = DragDropEffects.None;
			if (!e.Data.GetDataPresent(typeof(List<ActionBase>)))
				return false;

			var actions = (List<ActionBase>)e.Data.GetData(typeof(List<ActionBase>));
			if (CollectionUtil.IsListNullOrEmpty(actions) || actions[0].Table == null)
				return false;

			e.Effects = DragDropEffects.Move;
			return true;
		}

		void DropControl_DragLeave(object sender, DragEventArgs e)
		{
			SetDragging(false);
		}

		void DropControl_DragOver(object sender, DragEventArgs e)
		{
			// Re-checks on every move and marks the event handled, so the effect set here is kept.
			DraggingActions(sender, e);
			e.Handled = true;
		}

		void DropControl_Drop(object sender, DragEventArgs e)
		{
			if (!DraggingActions(sender, e))
				return;

			// Removes the work area's selected actions, and only when the work area allows
			// removing them; the dropped list itself is not used.
			if (GetWorkArea().CanRemoveSelectedActions)
				GetWorkArea().RemoveSelectedActions();
			e.Handled = true;
		}

		/// <summary>
		/// Shows the drop zone.
		/// </summary>
		/// <param name="show">if set to <c>true</c> [show].</param>
		public void ShowDropZone(bool show)
		{
			// The flag only chooses the text. In either case the zone becomes visible in its
			// non-dragging state and moves to ZIndex 1, above the content in the same cell.
			_dropControl.Text = show ? ResourceStrings.GetString(-472269612) :
				ResourceStrings.GetString(-472269656);
			_dropControl.Showing = false;
			WpfUtil.SetVisibility(true, _dropControl);
			Panel.SetZIndex(_dropControl, 1);
		}

		/// <summary>
		/// Hides the drop zone.
		/// </summary>
		public void HideDropZone()
		{
			WpfUtil.SetVisibility(false, _dropControl);
		}

		/// <summary>
		/// Sets the drop zone to its non-showing (non-dragging), or showing (dragging) state.
		/// </summary>
		void SetDragging(bool dragging)
		{
			_dropControl.Showing = dragging;
		}

		#endregion
	}

	#endregion
}
