/*
 * Hosts a group's tables and charts as movable, resizable controls on a canvas (grdWorkspace)
 * inside a scroll viewer, and keeps the canvas, the controls and the group's ModelObjects in step.
 * AttachControl places a control at its model position and wires its title, selection and rename
 * events, which this view re-raises to outside subscribers through the Add/Remove handler methods.
 * Selection goes through SelectControl, which brings the chosen control to the top and reorders
 * ModelObjects to match. Mouse handlers share currentMode, GrabbedCorner, the two changing points
 * and scrollAdjustment to drive move, resize and snapping, writing each change to both the control
 * and its model object. Drag-and-drop handlers accept files, actions, chart parts and grid
 * columns, and the action buttons live in DDControls, which SetController must create before
 * selection, refresh or drag work runs.
 */
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using AdornerLayer = System.Windows.Documents.AdornerLayer;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;
using Table = Morph.CSContracts.Table;

namespace Workbench
{
	/// <summary>
	/// Interaction logic for WorkspaceView2.xaml
	/// </summary>
	internal sealed partial class WorkspaceView2 : UserControl
		{
		/// <summary>
		/// Current drag state; always set through CurrentMode so that the scroll viewer's DDAllowed
		/// flag follows it.
		/// </summary>
		private DragMode currentMode;
		/// <summary>
		/// Edge or corner pressed when a resize began; read by the resize branch of
		/// HandleMouseCanvasMouseMove and reset to None on mouse up or when the application is
		/// deactivated.
		/// </summary>
		private ResizeHandle GrabbedCorner;
		/// <summary>
		/// Only SelectControl writes this; null means nothing is selected.
		/// </summary>
		private WorkspaceObjectControl selectedControl;
		/// <summary>
		/// Stored and returned by GetIsBusy/SetIsBusy only; nothing in this view reads it.
		/// </summary>
		private bool isBusy;
		private Group group;
		private WorkspaceView controller;
		/// <summary>
		/// Control currently maximised by SetMaximized. While it is non-null, IsMoving is true,
		/// which makes RequestRefresh and canvas mouse moves return early and lets
		/// scrollViewer_SizeChanged keep the control sized to the viewport.
		/// </summary>
		private WorkspaceObjectControl spObj;
		/// <summary>
		/// Whether the maximised control was collapsed before, so restoring returns it to Collapsed
		/// rather than Normal.
		/// </summary>
		private bool spObjOriginalIsCollapsedValue;
		/// <summary>
		/// The single adorner shown while one file is dragged over; null when none is shown, which
		/// ShowPlaceholder checks to avoid stacking a second one.
		/// </summary>
		private PlaceholderAdorner placeholder;
		/// <summary>
		/// Built in SetController and null until then, so SetController must run before
		/// SelectControl, RequestRefresh or any drag work.
		/// </summary>
		private ActionButtonManager DDControls;
		/// <summary>
		/// Starts true so that the first time the view becomes visible, ApplyPendingRefresh
		/// rebuilds the action buttons.
		/// </summary>
		private bool needsRefresh = true;

		/// <summary>
		/// Private events exposed only through the Add/Remove handler methods; the Raise methods
		/// invoke them with this view or the originating control as sender.
		/// </summary>
		private event CancelObjectEventHandler selectionChanging;
		private event EventHandler selectionChanged;
		private event ObjectClosingHandler renaming;
		private event EventHandler renamed;
		private event ActionEventHandler fileDrop;

		public WorkspaceView2() 
			{
			InitializeComponent();
			// Refreshes deferred while the view was hidden are applied when its visibility
			// changes.
			IsVisibleChanged += (e, s) => ApplyPendingRefresh();
			// Loaded can fire more than once for the same control, so the handler is removed
			// before it is added to avoid subscribing twice.
			Loaded += (e, s) =>
				{
				Application.Current.Deactivated -= HandleApplicationDeactivated;
				Application.Current.Deactivated += HandleApplicationDeactivated;
				};
			// Application.Current outlives this view; unsubscribing on Unloaded stops the
			// application event from holding a reference to it.
			Unloaded += (e, s) => Application.Current.Deactivated -= HandleApplicationDeactivated;
			// Dashed outline shown over the visible area while actions are dragged onto empty
			// canvas; it is built once here and added to or removed from grdWorkspace by
			// ShowDropTarget and HideDropTarget.
			dotteddrect = new Rectangle
						  {
							  Stroke          = (Brush)this.FindResource("selectedActionNameForegroundColor"),
							  StrokeThickness = 1,
							  StrokeDashArray = new DoubleCollection(new[] {3.0, 3.0})
						  };
			}
		/// <summary>
		/// The controller is set first because SetController builds DDControls, which later
		/// selection and refresh calls use.
		/// </summary>
		public WorkspaceView2(WorkspaceView controller, Group group)
			: this()
			{
			SetController(controller);
			SetGroup(group);
			}

		#region Public

		public bool GetIsBusy()
			{
			return isBusy;
			}
		public void SetIsBusy(bool value)
			{
			isBusy = value;
			}

		public Group GetGroup()
			{
			return group;
			}
		public void SetGroup(Group value)
			{
			group = value;
			}

		public WorkspaceView GetController()
			{
			return controller;
			}
		public void SetController(WorkspaceView value)
			{
			controller = value;
			// A new manager is built on every call, bound to this view, the canvas and the given
			// controller.
			DDControls = new ActionButtonManager(this, grdWorkspace, GetController());
			}

		/// <summary>
		/// Creates a table control and places and wires it through AttachControl. It then either
		/// selects the control, which also deselects the others and raises SelectionChanged, or
		/// marks it unselected without changing the current selection.
		/// </summary>
		public WorkspaceTableControl AddTable(Table table, bool selectAdded)
			{
			var tb = new WorkspaceTableControl(table, this);
			AttachControl(tb);
			if (selectAdded == true)
				{
				SelectControl(tb);
				}
			else
				{
				tb.IsSelected = false;
				}

			return tb;
			}
		/// <summary>
		/// Follows the same steps as AddTable, with the chart invalidated before its control is
		/// attached.
		/// </summary>
		public ChartItemView AddChart(Chart chart, bool selectAdded)
			{
			var cw = new ChartItemView(chart, this);
			chart.Invalidate();
			AttachControl(cw);
			if (selectAdded == true)
				{
				SelectControl(cw);
				}
			else
				{
				cw.IsSelected = false;
				}
			return cw;
			}

		/// <summary>
		/// Adds the control to the canvas, positions it from its model object's Left/Top and
		/// subscribes this view's handlers. DetachControl must undo the same subscriptions, so any
		/// handler added here needs a matching removal there.
		/// </summary>
		public void AttachControl(WorkspaceObjectControl workspaceObject)
			{
			grdWorkspace.Children.Add(workspaceObject);
			workspaceObject.Workspace = this;

			Canvas.SetLeft(workspaceObject,
						   workspaceObject.ModelObject.Left);
			Canvas.SetTop(workspaceObject,
						  workspaceObject.ModelObject.Top);
			workspaceObject.BringIntoView();

			workspaceObject.TitleMouseDown += HandleObjectTitleMouseDown;
			workspaceObject.TitleMouseMove += HandleObjectTitleMouseMove;
			workspaceObject.TitleMouseUp   += HandleObjectTitleMouseUp;
			workspaceObject.MouseDown      += HandleObjectMouseDown;

			workspaceObject.SelectionChanging += HandleObjectSelectionChanging;
			workspaceObject.SelectionChanged  += HandleObjectSelectionChanged;
			workspaceObject.Renaming          += HandleObjectStartRenaming;
			workspaceObject.Renamed           += HandleObjectDoneRenaming;

			// Only table controls expose scrollbar press events; a press on a scrollbar of an
			// unselected table goes through HandleObjectScrollBarReSelect.
			if (workspaceObject is WorkspaceTableControl)
				{
				var wtbl = (WorkspaceTableControl)workspaceObject;
				wtbl.HScrollBarPreviewMouseDown += HandleObjectScrollBarReSelect;
				wtbl.VScrollBarPreviewMouseDown += HandleObjectScrollBarReSelect;
				}

			// Once at least one object is on the canvas, this hides the hint text.
			ShowActionPopup(false);
			}

		/// <summary>
		/// Mirrors AttachControl. If the removed control was selected, the selection is cleared so
		/// that selectedControl never points at a control that is no longer on the canvas, and the
		/// hint text comes back when the canvas becomes empty.
		/// </summary>
		public void DetachControl(WorkspaceObjectControl workspaceObject)
			{
			grdWorkspace.Children.Remove(workspaceObject);

			workspaceObject.Workspace = null;

			workspaceObject.TitleMouseDown -= HandleObjectTitleMouseDown;
			workspaceObject.TitleMouseMove -= HandleObjectTitleMouseMove;
			workspaceObject.TitleMouseUp   -= HandleObjectTitleMouseUp;
			workspaceObject.MouseDown      -= HandleObjectMouseDown;

			workspaceObject.SelectionChanging -= HandleObjectSelectionChanging;
			workspaceObject.SelectionChanged  -= HandleObjectSelectionChanged;
			workspaceObject.Renaming          -= HandleObjectStartRenaming;
			workspaceObject.Renamed           -= HandleObjectDoneRenaming;

			if (workspaceObject is WorkspaceTableControl)
				{
				var wtbl = (WorkspaceTableControl)workspaceObject;
				wtbl.HScrollBarPreviewMouseDown -= HandleObjectScrollBarReSelect;
				wtbl.VScrollBarPreviewMouseDown -= HandleObjectScrollBarReSelect;
				}

			if (selectedControl == workspaceObject)
				{
				SelectControl(null);
				}

			ShowActionPopup(false);
			}

		public string GetSelectedTitle()
			{
			return selectedControl == null ? null : selectedControl.Title;
			}

		/// <summary>
		/// Matches on Title. No match clears the selection, and SingleOrDefault throws if two
		/// controls share a title.
		/// </summary>
		public void SelectByTitle(string objectName)
			{
			var selectedWorkspaceObject = (from e in GetObjectControls() where e.Title == objectName select e).SingleOrDefault();
			SelectControl(selectedWorkspaceObject);
			}

		public ModelObject GetSelectedModelObject()
			{
			return selectedControl == null ? null : selectedControl.ModelObject;
			}

		public void SelectModelObject(ModelObject modelObject)
			{
			SelectControl(FindControl(modelObject));
			}

		public WorkspaceObjectControl GetSelectedControl()
			{
			return selectedControl;
			}

		/// <summary>
		/// Returns early when the selection is unchanged, so a repeated click fires no events and
		/// causes no reordering.
		/// </summary>
		public void SelectControl(WorkspaceObjectControl workspaceObject)
			{
			if (selectedControl == workspaceObject) return;

			selectedControl = workspaceObject;

			// Exactly the chosen control ends up with IsSelected set; with null, every control is
			// cleared.
			GetObjectControls().ForEach(e => e.IsSelected = (e == selectedControl));

			if (selectedControl != null)
				{
				// Removing and re-adding puts the control last in Children, and on a canvas with
				// equal ZIndex the last child draws above the others.
				grdWorkspace.Children.Remove(selectedControl);
				grdWorkspace.Children.Add(selectedControl);
				selectedControl.Focus();
				}

			DDControls.Refresh();

			// Sorts the group's model objects by their control's index in Children, so model order
			// follows z-order with the selected object last. OrderBy is stable, so ties keep their
			// order. Example: Children order [B, A] with ModelObjects [A, B] gives [B, A].
			var sorted = GetGroup().ModelObjects.OrderBy(e => grdWorkspace.Children.IndexOf(FindControl(e)));
			GetGroup().ModelObjects = new ModelObjectCollection(GetGroup(), sorted);

			RaiseSelectionChanged();
			}

		public WorkspaceTableControl GetSelectedTable()
			{
			return selectedControl as WorkspaceTableControl;
			}
		public void SelectTable(WorkspaceTableControl table)
			{
			SelectControl(table);
			}

		public ChartItemView GetSelectedChart()
			{
			return GetSelectedControl() as ChartItemView;
			}
		public void SelectChart(ChartItemView chart)
			{
			SelectControl(chart);
			}

		public List<WorkspaceTableControl> GetTables()
			{
			return grdWorkspace.Children.OfType<WorkspaceTableControl>().ToList();
			}

		public List<ChartItemView> GetCharts()
			{
			return grdWorkspace.Children.OfType<ChartItemView>().ToList();
			}

		public List<WorkspaceObjectControl> GetObjectControls()
			{
			return grdWorkspace.Children.OfType<WorkspaceObjectControl>().ToList();
			}

		public WorkspaceTableControl FindTable(Table table)
			{
			return (from e in GetTables() where e.Table == table select e).SingleOrDefault();
			}

		public WorkspaceObjectControl FindControl(ModelObject modelObject)
			{
			var tobj = modelObject;
			return (from e in GetObjectControls() where e.ModelObject == tobj select e).SingleOrDefault();
			}

		public void ClearTables()
			{
			foreach (var table in GetTables())
				{
				table.Clear();
				}
			}

		public void CancelAllTitleEdits()
			{
			GetObjectControls().ForEach(e => e.CancelEditingTitle());
			}

		/// <summary>
		/// Cycles the selection through the group's ModelObjects. With nothing selected it picks
		/// the first; otherwise it picks the next one, wrapping from the last back to the first.
		/// With an empty list, or a single object that is already selected, nothing changes.
		/// Example: with three objects and index 1 selected it selects index 2; with index 2
		/// selected it selects index 0.
		/// </summary>
		public void SelectNextObject()
			{
			var objs = GetGroup().ModelObjects;

			if (GetSelectedModelObject() == null)
				{
				if (objs.Count > 0)
					{
					SelectModelObject(objs[0]);
					return;
					}
				}
			else
				{
				if (objs.Count > 1)
					{
					var index = objs.IndexOf(GetSelectedModelObject());
					if (index < objs.Count - 1)
						{
						SelectModelObject(objs[(index + 1)]);
						return;
						}
					SelectModelObject(objs[0]);
					}
				}
			}

		public Cell GetActiveCell()
			{
			return GetSelectedTable() != null ? GetSelectedTable().ActiveCell : null;
			}

		public string GetSheetTitle()
			{
			return GetHostTab() != null ? GetHostTab().Title : null;
			}

		/// <summary>
		/// The nearest ExplorerControl ancestor; null when the view is not inside one, which
		/// RequestRefresh treats as not being the active tab.
		/// </summary>
		public ExplorerControl GetHostPanel()
			{
			return WpfUtil.FindParentByType<ExplorerControl>(this);
			}

		public WorkspaceHost GetHostTab()
			{
			// Only the direct parent is checked.
			return Parent as WorkspaceHost;
			}

		public Module GetModule()
			{
			return GetGroup().Module;
			}

		/// <summary>
		/// Each item is enabled from the controller's state just before the menu opens, so paste
		/// and zoom reflect the moment of the right-click.
		/// </summary>
		private void ShowGridContextMenu()
			{
			var contextMenu = (ContextMenu)FindResource("MainWorkspaceContextMenu");
			((MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "pasteMenuItem")).IsEnabled   = GetController().CanPasteActions();
			((MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "zoomInMenuItem")).IsEnabled  = GetController().CanIncreaseZoom();
			((MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "zoomOutMenuItem")).IsEnabled = GetController().CanDecreaseZoom();
			contextMenu.IsOpen                                                                      = true;
			}
		private void itmPasteHere_Click(object sender, RoutedEventArgs e)
			{
			// The paste lands at the mouse position in canvas coordinates.
			GetController().PasteObjectFromClipboard(Mouse.GetPosition(grdWorkspace));
			}

		private void itmRunModule_Click(object sender, RoutedEventArgs e)
			{
			GetController().GetController().RunActiveModule();
			}

		private void itmPasteTables_Click(object sender, RoutedEventArgs e)
			{
			GetController().PasteTablesFromClipboard();
			}

		private void itmShowAction_Click(object sender, RoutedEventArgs e)
			{
			GetController().ShowAction(true);
			}

		/// <summary>
		/// Set only by SetMaximized; null when no control is maximised.
		/// </summary>
		public WorkspaceObjectControl GetMovingControl()
			{
			return spObj;
			}

		private void SetNewStartPointWorkspaceObject(WorkspaceObjectControl spObj)
			{
			this.spObj = spObj;
			}

		public bool IsMoving()
			{
			return GetMovingControl() != null;
			}

		/// <summary>
		/// Maximising needs a selected control, otherwise it does nothing. It fills the scroll
		/// viewer's visible area with that control at 0,0, hides its border and every other
		/// control, disables scrolling and cancels any resize in DDControls. Restoring does nothing
		/// unless a control is maximised; it puts back state, width and position, re-enables
		/// scrolling, shows the other controls and requests a refresh.
		/// </summary>
		public void SetMaximized(bool flag)
			{
			if (flag == true)
				{
				if (selectedControl == null) return;

				SetNewStartPointWorkspaceObject(selectedControl);

				// Remembered before the state change overwrites it.
				spObjOriginalIsCollapsedValue = GetMovingControl().State == ModelObjectState.Collapsed;

				GetMovingControl().State = ModelObjectState.Maximized;

				scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
				scrollViewer.VerticalScrollBarVisibility   = ScrollBarVisibility.Disabled;

				// Only the canvas position changes; ModelObject.Left/Top keep the normal position
				// for restoring.
				Canvas.SetLeft(GetMovingControl(), 0);
				Canvas.SetTop(GetMovingControl(), 0);

				GetMovingControl().HideBorder();

				// Sized from ActualWidth/ActualHeight, which are 0 before the scroll viewer has
				// been laid out; later size changes are tracked by scrollViewer_SizeChanged.
				GetMovingControl().Width  = scrollViewer.ActualWidth;
				GetMovingControl().Height = scrollViewer.ActualHeight;

				var visible = false;
				var tables  = GetObjectControls().Except(new[] {GetMovingControl()}).ToArray();
				WpfUtil.SetVisibility(visible, tables);

				DDControls.CancelResize();

				GetMovingControl().Focus();
				}
			else
				{
				if (GetMovingControl() == null) return;

				GetMovingControl().State = spObjOriginalIsCollapsedValue
														? ModelObjectState.Collapsed
														: ModelObjectState.Normal;

				// The State setter has set the height back (the model's for Normal, MinHeight for
				// Collapsed). Width and position come back from the model object, which maximising
				// did not change.
				GetMovingControl().Width = GetMovingControl().ModelObject.Width;

				Canvas.SetLeft(GetMovingControl(), GetMovingControl().ModelObject.Left);
				Canvas.SetTop(GetMovingControl(), GetMovingControl().ModelObject.Top);

				scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
				scrollViewer.VerticalScrollBarVisibility   = ScrollBarVisibility.Auto;

				var visible = true;
				var tables  = GetObjectControls().Except(new[] {GetMovingControl()}).ToArray();
				WpfUtil.SetVisibility(visible, tables);

				GetMovingControl().ShowBorder();
				// Clearing spObj ends IsMoving before RequestRefresh runs, since that method
				// returns early while a control is maximised.
				SetNewStartPointWorkspaceObject(null);

				RequestRefresh();
				}
			}

		/// <summary>
		/// While a control is maximised, keeps it matching the viewer's new size.
		/// </summary>
		private void scrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
			{
			if (IsMoving() == false) return;

			GetMovingControl().Width  = e.NewSize.Width;
			GetMovingControl().Height = e.NewSize.Height;
			}

		public bool HasExpandedObjects()
			{
			// Maximized counts as expanded here, since only Collapsed is excluded.
			return GetObjectControls().Any(e => e.State != ModelObjectState.Collapsed);
			}

		public bool HasCollapsedObjects()
			{
			return GetObjectControls().Any(e => e.State == ModelObjectState.Collapsed);
			}

		/// <summary>
		/// Applies to every control on the canvas, including controls hidden while another one is
		/// maximised.
		/// </summary>
		public void CollapseAll()
			{
			GetObjectControls().ForEach(e => e.State = ModelObjectState.Collapsed);
			}

		public void ExpandAll()
			{
			GetObjectControls().ForEach(e => e.State = ModelObjectState.Normal);
			}

		/// <summary>
		/// Shows nothing when a placeholder is already up or when there is neither an image nor
		/// text. Otherwise it hides the hint text and adds the adorner to this view's adorner
		/// layer.
		/// </summary>
		public void ShowPlaceholder(ImageSource image, string text)
			{
			if (placeholder != null) return;

			if (image != null || !string.IsNullOrEmpty(text))
				{
				ShowActionPopup(true);
				placeholder = new PlaceholderAdorner(this, image, text, true);
				AdornerLayer.GetAdornerLayer(this).Add(placeholder);
				}
			}

		/// <summary>
		/// Does nothing unless a placeholder is shown; afterwards the hint text returns if the
		/// canvas is empty.
		/// </summary>
		public void HidePlaceholder()
			{
			if (placeholder != null)
				{
				AdornerLayer.GetAdornerLayer(this).Remove(placeholder);
				placeholder = null;
				ShowActionPopup(false);
				}
			}

		/// <summary>
		/// Except with a one-element array skips only the given table; a null exceptTable matches
		/// no table, so every table is affected.
		/// </summary>
		public void ShowActionDropZones(bool show, WorkspaceTableControl exceptTable)
			{
			GetTables().Except(new[] {exceptTable}).ToList().ForEach(e => e.ShowActionDropZone(show));
			}

		public void HideActionDropZones()
			{
			GetTables().ForEach(e => e.HideActionDropZone());
			}

		/// <summary>
		/// While a control is maximised, nothing is refreshed or remembered. When the view is
		/// visible and is the selected item of its host panel, the buttons are rebuilt
		/// asynchronously at Render priority. Otherwise the refresh is deferred by setting
		/// needsRefresh, which ApplyPendingRefresh acts on when visibility changes.
		/// </summary>
		public void RequestRefresh()
			{
			if (IsMoving()) return;

			var isActiveTab = GetHostPanel() != null && GetHostTab() != null && GetHostPanel().SelectedItem == GetHostTab();
			if (IsVisible && isActiveTab)
				{
				Dispatcher.BeginInvoke(new Action(() => DDControls.RebuildButtons()), DispatcherPriority.Render);
				return;
				}

			needsRefresh = true;
			}

		/// <summary>
		/// UpdateLayout runs first so the action buttons are positioned from the current control
		/// sizes.
		/// </summary>
		public void RefreshLayout()
			{
			UpdateLayout();
			DDControls.UpdateButtons();
			}

		public void ApplyActionHit(ActionHitResult hit)
			{
			DDControls.ApplyHit(hit);
			}

		public void AddSelectionChangingHandler(CancelObjectEventHandler handler)
			{
			selectionChanging += handler;
			}

		public void RemoveSelectionChangingHandler(CancelObjectEventHandler handler)
			{
			selectionChanging -= handler;
			}

		public void AddSelectionChangedHandler(EventHandler handler)
			{
			selectionChanged += handler;
			}

		public void RemoveSelectionChangedHandler(EventHandler handler)
			{
			selectionChanged -= handler;
			}

		public void AddRenamingHandler(ObjectClosingHandler handler)
			{
			renaming += handler;
			}

		public void RemoveRenamingHandler(ObjectClosingHandler handler)
			{
			renaming -= handler;
			}

		public void AddRenamedHandler(EventHandler handler)
			{
			renamed += handler;
			}

		public void RemoveRenamedHandler(EventHandler handler)
			{
			renamed -= handler;
			}

		public void AddFileDropHandler(ActionEventHandler handler)
			{
			fileDrop += handler;
			}

		public void RemoveFileDropHandler(ActionEventHandler handler)
			{
			fileDrop -= handler;
			}

		#endregion Public

		#region Protected

		/// <summary>
		/// Handlers may set Cancel on the args; callers read it back after this returns.
		/// </summary>
		protected void RaiseSelectionChanging(CancelObjectEventArgs eventArgs)
			{
			selectionChanging?.Invoke(this, eventArgs);
			}

		protected void RaiseSelectionChanged()
			{
			selectionChanged?.Invoke(this, EventArgs.Empty);
			}

		protected void RaiseRenaming(object sender, NoteChangedArgs args)
			{
			renaming?.Invoke(sender, args);
			}

		protected void RaiseRenamed(object sender)
			{
			renamed?.Invoke(sender, EventArgs.Empty);
			}

		protected void RaiseFileDrop(FileDropArgs args)
			{
			fileDrop?.Invoke(this, args);
			}

		#endregion Protected

		#region Private

		/// <summary>
		/// A drag interrupted by switching away never gets its mouse up, so the drag state is
		/// cleared here; mouse capture is not released.
		/// </summary>
		private void HandleApplicationDeactivated(object sender, EventArgs e)
			{
			ResetMouseHandler();
			}

		/// <summary>
		/// Needs a controller. Nothing is rebuilt while the controller reports loading, and
		/// needsRefresh stays set so a later visibility change tries again.
		/// </summary>
		private void ApplyPendingRefresh()
			{
			if (IsVisible && needsRefresh && !controller.IsLoading())
				{
				Dispatcher.BeginInvoke(new Action(() => DDControls.RebuildButtons()), DispatcherPriority.Render);
				needsRefresh = false;
				}
			}

		#region MouseEvents

		/// <summary>
		/// Pointer position in this view's coordinates when a title drag began.
		/// </summary>
		private Point? changingFromPoint;
		/// <summary>
		/// The control's canvas Left/Top when the title drag began; the move handler adds the
		/// pointer's travel to it.
		/// </summary>
		private Point? changingToPoint;
		/// <summary>
		/// Snap step for move and resize: 19 while Shift is held, 1 otherwise. It also decides
		/// whether HandleMouseCanvasRender draws the dots.
		/// </summary>
		private int scrollAdjustment;
		/// <summary>
		/// Handles a left-button press on a title. For a table, the selection and its active action
		/// are reset when another table is selected or the selected table has an active action or
		/// selected columns; otherwise only the action pane is redrawn. Other controls are selected
		/// and the pane is redrawn. A drag then starts unless the title is being edited or a
		/// control is maximised.
		/// </summary>
		private void HandleObjectTitleMouseDown(object sender, MouseButtonEventArgs e)
			{
			if (e.LeftButton != MouseButtonState.Pressed) return;

			var wo = (WorkspaceObjectControl)sender;
			
			if(wo is WorkspaceTableControl)
			{
				if(GetSelectedTable()!=null && (GetSelectedTable()!=wo || GetSelectedTable().IsActiveActionSelected == true 
					|| GetSelectedTable().HasSelectedColumns == true))
				{
					SelectControl(wo);
					GetSelectedTable().SelectActiveAction(false, true);
				}
				else
				{
					GetController().actionPane.DrawTable();
				}
			}
			else
			{
				SelectControl(wo);
				GetController().actionPane.DrawTable();
			}
						
			if (wo.IsEditingTitle == true) return;

			if (IsMoving() == true) return;

			wo.CaptureMouseOnTitle();

			changingFromPoint = wo.TranslatePoint(e.GetPosition(wo), this);
			changingToPoint   = new Point(Canvas.GetLeft(wo), Canvas.GetTop(wo));
			scrollAdjustment  = (Keyboard.Modifiers == ModifierKeys.Shift) ? 19 : 1;

			CurrentMode = DragMode.Move;
			
			grdWorkspace.InvalidateVisual();
			}

		/// <summary>
		/// The new position is the start position plus the pointer's travel since the press,
		/// snapped by GridMath.Float to the step and kept at or above 0. Example with step 1: a
		/// press at (100,50) over a control at (40,20), with the pointer now at (130,60), gives xd
		/// 30, yd 10 and a target of (70,30).
		/// </summary>
		private void HandleObjectTitleMouseMove(object sender, MouseEventArgs e)
			{
			if (CurrentMode != DragMode.Move) return;
			var wo    = (WorkspaceObjectControl)sender;
			var point = wo.TranslatePoint(e.GetPosition(wo), this);

			if (point.X < 0) point.X = 0;
			if (point.Y < 0) point.Y = 0;

			int x = (int)point.X;
			int y = (int)point.Y;

			int xd = x - ((int)changingFromPoint.Value.X);
			int yd = y - ((int)changingFromPoint.Value.Y);

			int currX = (int)changingToPoint.Value.X + xd;
			int currY = (int)changingToPoint.Value.Y + yd;

			currX = (int)GridMath.Float(currX, scrollAdjustment); // Round to the grid
			currY = (int)GridMath.Float(currY, scrollAdjustment); // Round to the grid

			if (currX < 0) currX = 0;
			if (currY < 0) currY = 0;

			// Skips the update, layout refresh and change flag when the snapped position equals
			// the current one.
			if ((Canvas.GetLeft(wo) == currX) && (Canvas.GetTop(wo) == currY))
				{
				return;
				}
			// An axis whose model position is off the step (remainder oX) stays put while the
			// pointer's travel lies between -oX and step - oX, that is, until it reaches a
			// neighbouring multiple of the step. Example with step 19 and Left 45: oX is 7, so
			// travel from -7 to 12 leaves X at 45. With step 1 and whole-number positions the
			// remainder is 0, so the axis is never held.
			bool adjusting_x = false, adjusting_y = false;
			var  oX          = wo.ModelObject.Left % scrollAdjustment;
			if (oX > 0 && NumberUtil.IsBetween(xd, -oX, scrollAdjustment - oX))
				{
				adjusting_x = true;
				}

			var oY = wo.ModelObject.Top % scrollAdjustment;
			if (oY > 0 && NumberUtil.IsBetween(yd, -oY, scrollAdjustment - oY))
				{
				adjusting_y = true;
				}

			// The canvas position and the model are written together so the saved layout matches
			// the screen.
			if (adjusting_x == false)
				{
				Canvas.SetLeft(wo, currX);
				wo.ModelObject.Left = currX;
				}

			if (adjusting_y == false)
				{
				Canvas.SetTop(wo, currY);
				wo.ModelObject.Top = currY;
				}

			RefreshLayout();
			
			// Marks the project modified after each step that actually moved the control.
			GetController().GetProject().IsChanged = true;
			}

		/// <summary>
		/// Ends a title drag whether or not one started, releasing the title capture and clearing
		/// the start points.
		/// </summary>
		private void HandleObjectTitleMouseUp(object sender, MouseButtonEventArgs e)
			{
			var wo = (WorkspaceObjectControl)sender;
			wo.ReleaseMouseCaptureOnTitle();

			changingFromPoint = null;
			changingToPoint   = null;

			grdWorkspace.InvalidateMeasure();

			CurrentMode = DragMode.None;

			grdWorkspace.InvalidateVisual();
			}

		/// <summary>
		/// Any press on an object selects it; pressing the already selected control returns early
		/// in SelectControl.
		/// </summary>
		private void HandleObjectMouseDown(object sender, MouseButtonEventArgs e)
			{
			var wo = (WorkspaceObjectControl)sender;
			
			SelectControl(wo);
			
			}

		/// <summary>
		/// Lets SelectionChanging subscribers veto selecting a table through its scrollbar. A veto
		/// marks the press handled, so the scrollbar does not act on it. A press on the scrollbar
		/// of the selected table passes straight through.
		/// </summary>
		private void HandleObjectScrollBarReSelect(object sender, MouseButtonEventArgs e)
			{
			if (GetSelectedControl() == sender) return;

			var eventArgs = new CancelObjectEventArgs(sender);
			RaiseSelectionChanging(eventArgs);
			e.Handled = eventArgs.Cancel;

			if (e.Handled == false)
				{
				HandleObjectMouseDown(sender, e);
				}
			}

		/// <summary>
		/// These four forwarders re-raise the control's events to this view's subscribers. The
		/// selection events use this view as sender, while the rename events keep the control as
		/// sender.
		/// </summary>
		private void HandleObjectSelectionChanging(object sender, CancelObjectEventArgs eventArgs)
			{
			RaiseSelectionChanging(eventArgs);
			}

		private void HandleObjectSelectionChanged(object sender, EventArgs e)
			{
			RaiseSelectionChanged();
			}

		private void HandleObjectStartRenaming(object sender, NoteChangedArgs args)
			{
			RaiseRenaming(sender, args);
			}

		private void HandleObjectDoneRenaming(object sender, EventArgs e)
			{
			RaiseRenamed(sender);
			}

		#endregion MouseEvents

		private readonly Rectangle dotteddrect;
		/// <summary>
		/// Tunnelling press on the canvas. A press on an action button from DDControls, or on empty
		/// canvas, raises SelectionChanging with that action or with null. A veto marks the press
		/// handled, so the bubbling MouseDown handlers do not run. Presses on object controls raise
		/// nothing here.
		/// </summary>
		private void HandleMouseCanvasPreviewMouseDown(object sender, MouseButtonEventArgs e) 
		{
			Point p = e.GetPosition(grdWorkspace);
			CancelObjectEventArgs eventArgs = null;
			
			var type=DDControls.GetActionAtLocation(p);
			if(type!=null)
				eventArgs = new CancelObjectEventArgs(type);
			else if (ObjectFromPoint(p) == null)
				eventArgs = new CancelObjectEventArgs(null);
			
			if (eventArgs != null)
				{
				RaiseSelectionChanging(eventArgs);
				e.Handled = eventArgs.Cancel;
				}
			}
		/// <summary>
		/// Deactivates the host panel and focuses the canvas first. A right press on empty canvas
		/// opens the context menu, and a left press on empty canvas clears the selection. A left
		/// press on an object selects it and, when near an edge, starts a resize and captures the
		/// mouse on that control.
		/// </summary>
		private void HandleMouseCanvasMouseDown(object sender, MouseButtonEventArgs e)
			{
			var hostPanel = GetHostPanel();
			if (hostPanel != null)
				{
				hostPanel.Deactivate();
				}

			grdWorkspace.Focus();

			var p = e.GetPosition(grdWorkspace);
			var wo = ObjectFromPoint(p);

			if (e.ChangedButton == MouseButton.Right)
				{
				if (wo == null)
					{
					ShowGridContextMenu();
					}
				}

			else if (e.ChangedButton == MouseButton.Left)
				{
				if (wo == null)
					{
					SelectControl(null);
					GetController().actionPane.DrawTable();
					}
				else
					{
					var corner = CornerFromPoint(p,
												 Canvas.GetLeft(wo),
												 Canvas.GetTop(wo),
												 wo.ActualWidth,
												 wo.ActualHeight);

					// Collapsed objects keep a fixed height, so only the left and right edges can
					// start a resize.
					if (wo.State == ModelObjectState.Collapsed && !HelperUtil.IsOneOf(corner, new object[] {ResizeHandle.Left, ResizeHandle.Right}))
						{
						corner = ResizeHandle.None;
						}

					if (corner != ResizeHandle.None)
						{
						CurrentMode = DragMode.Resize;
						GrabbedCorner = corner;
						scrollAdjustment = (Keyboard.Modifiers == ModifierKeys.Shift) ? 19 : 1;
						grdWorkspace.InvalidateVisual();
						}

					// Selection comes before capture, so the captured control is the
					// selectedControl that the resize branch and mouse up work on.
					SelectControl(wo);

					if (corner != ResizeHandle.None)
						{
						wo.CaptureMouse();
						}
					}
				}
			}
		/// <summary>
		/// With no drag and no capture, this only sets the hover cursor for the edge under the
		/// pointer; in resize mode it moves the grabbed edges.
		/// </summary>
		private void HandleMouseCanvasMouseMove(object sender, MouseEventArgs e)
		{
			if (IsMoving())
				{
				return;
				}

			var p = e.GetPosition(grdWorkspace);
			
			if (CurrentMode == DragMode.None && Mouse.Captured == null)
				{
				var wo = ObjectFromPoint(p);
				if (wo == null) return;
				var corner = CornerFromPoint(p,
	                                             Canvas.GetLeft(wo),
	                                             Canvas.GetTop(wo),
	                                             wo.ActualWidth,
	                                             wo.ActualHeight);

				if (wo.State == ModelObjectState.Collapsed && !HelperUtil.IsOneOf(corner, new object[] {ResizeHandle.Left, ResizeHandle.Right}))
					{
					corner = ResizeHandle.None;
					}
				wo.Cursor = CornerCursor(corner);
				}
			else if (CurrentMode == DragMode.Resize)
				{
				if ((e.LeftButton != MouseButtonState.Pressed) || (selectedControl == null)) return;
				// Visible action-button count before the resize; compared afterwards to decide how
				// the buttons are laid out again.
				int addCount = GetSelectedTable() != null ? GetSelectedTable().VisibleActionButtonCount : 0;
		
				var mo       = selectedControl.ModelObject;
				bool x_adjusting = false, y_adjusting = false;
			
				// Edges come from the model object, while the pointer is snapped by GridMath.Float
				// and kept at or above 0.
				double mWidth  = mo.Width;
				double mLeft   = mo.Left;
				double mRight  = mLeft + mWidth;
				
				var rpX     = GridMath.Float(p.X, scrollAdjustment);
				if (rpX < 0) rpX = 0;
				double currX   = (int)Canvas.GetLeft(selectedControl);
				double currW   = (int)selectedControl.Width;

				// For right-side handles, the width becomes the snapped pointer minus the model
				// Left. This is skipped while the right edge is off the step and the pointer is
				// still between its neighbouring multiples, the same hold rule as in title
				// dragging. Example with step 1: Left 40 and a pointer snapped to 200 give a width
				// of 160.
				if ((GrabbedCorner == ResizeHandle.Right) || (GrabbedCorner == ResizeHandle.TopRight) || (GrabbedCorner == ResizeHandle.BottomRight))
					{
					var oW = mRight % scrollAdjustment;
					if (oW > 0 && NumberUtil.IsBetween(p.X - mRight, -oW, scrollAdjustment - oW))
						{
						x_adjusting = true;
						}

					if (x_adjusting == false)
						currW = rpX - mLeft;
					}

				// Left-side handles move Left to the snapped pointer and keep the right edge
				// fixed. Left is limited to between 0 and the right edge minus MinWidth before it
				// is written to the model and the canvas.
				if ((GrabbedCorner == ResizeHandle.Left) || (GrabbedCorner == ResizeHandle.TopLeft) || (GrabbedCorner == ResizeHandle.BottomLeft))
					{
					var oX = mLeft % scrollAdjustment;
					if (oX > 0 && NumberUtil.IsBetween(p.X - mLeft, -oX, scrollAdjustment - oX))
						{
						x_adjusting = true;
						}

					if (x_adjusting == false)
						{
						currX = rpX;
						currW = mRight - currX;

						NumberUtil.MakeBetween(ref currX, 0, mRight - selectedControl.MinWidth);

						mo.Left = currX;
						Canvas.SetLeft(selectedControl, currX);
						}
					}

				// The width never drops below MinWidth; for example, Left 40 with the pointer at
				// 60 and MinWidth 100 gives 100.
				if (currW < selectedControl.MinWidth) currW = selectedControl.MinWidth;

				selectedControl.Width = currW;
				mo.Width              = currW;

				// Height follows the same rules as width, but only for Normal objects; in any
				// other state the height is set to MinHeight.
				if (selectedControl.State == ModelObjectState.Normal)
					{
					double mHeight = mo.Height;
					double mTop    = mo.Top;
					double mBottom = mTop + mHeight;

					var rpY     = GridMath.Float(p.Y, scrollAdjustment);
					if (rpY<0) rpY = 0;
					double currY   = mTop;
					double currH   = mHeight;

					if ((GrabbedCorner == ResizeHandle.Bottom) || (GrabbedCorner == ResizeHandle.BottomLeft) || (GrabbedCorner == ResizeHandle.BottomRight))
						{
						var oH = mBottom % scrollAdjustment;
						if (oH > 0 && NumberUtil.IsBetween(p.Y - mBottom, -oH, scrollAdjustment - oH))
							{
							y_adjusting = true;
							}

						if (y_adjusting == false)
							currH = rpY - mTop;
						}

					if ((GrabbedCorner == ResizeHandle.Top) || (GrabbedCorner == ResizeHandle.TopLeft) || (GrabbedCorner == ResizeHandle.TopRight))
						{
						var oY = mTop % scrollAdjustment;
						if (oY > 0 && NumberUtil.IsBetween(p.Y - mTop, -oY, scrollAdjustment - oY))
							{
							y_adjusting = true;
							}

						if (y_adjusting == false)
							{
							currY = rpY;
							currH = mBottom - currY;

							NumberUtil.MakeBetween(ref currY, 0, mBottom - selectedControl.MinHeight);

							mo.Top = currY;
							Canvas.SetTop(selectedControl, currY);
							}
						}

					if (currH < selectedControl.MinHeight) currH = selectedControl.MinHeight;

					selectedControl.Height = currH;
					mo.Height              = currH;
					}
				else
					{
					selectedControl.Height = selectedControl.MinHeight;
					}

				// A resize can change a table's VisibleActionButtonCount. After the toolbar is
				// laid out, a changed count repositions the resize corner through DDControls;
				// otherwise only the layout is refreshed.
				if (GetSelectedTable() != null)
				{
					GetSelectedTable().tbrActions.UpdateLayout();
					if (GetSelectedTable().VisibleActionButtonCount != addCount)
						DDControls.SetResizeCornerRect(GetSelectedTable(), true);
					else
						RefreshLayout();
				}
				else
					RefreshLayout();
		
				GetController().GetProject().IsChanged = true;
				}
			}

		/// <summary>
		/// Releases the resize capture and always clears the drag state, which also stops the dots
		/// from being drawn.
		/// </summary>
		private void HandleMouseCanvasMouseUp(object sender, MouseButtonEventArgs e)
			{
			if (CurrentMode == DragMode.Resize)
				{
				if (selectedControl != null)
					{
					selectedControl.ReleaseMouseCapture();
					}
				}

			changingFromPoint = null;
			changingToPoint   = null;
			GrabbedCorner     = ResizeHandle.None;

			CurrentMode = DragMode.None;

			grdWorkspace.InvalidateVisual();
			}

		/// <summary>
		/// Keeps the hint text centred when the canvas size changes.
		/// </summary>
		private void grdWorkspace_SizeChanged(object sender, SizeChangedEventArgs e)
			{
			WpfUtil.CenterElementOnCanvas(hintText, grdWorkspace, true, true);
			}

		/// <summary>
		/// While moving or resizing with step 19, draws a 1x1 gray dot at every multiple of 19
		/// across the whole canvas; with step 1 nothing is drawn.
		/// </summary>
		private void HandleMouseCanvasRender(object sender, ObjectEventArgs eventArgs)
			{
			var drawingContext = (DrawingContext)eventArgs.Object;

			if ((CurrentMode == DragMode.Move) || (CurrentMode == DragMode.Resize))
				{
				if (scrollAdjustment == 19)
					{
					for (double px = 0; px <= grdWorkspace.ActualWidth; px += 19)
						{
						for (double py = 0; py <= grdWorkspace.ActualHeight; py += 19)
							{
							drawingContext.DrawRectangle(Brushes.Gray, null, new Rect(px, py, 1, 1));
							}
						}
					}
				}
			}

		/// <summary>
		/// Pressing Shift during a drag switches to step 19 at once and redraws so the dots appear;
		/// outside a drag nothing changes.
		/// </summary>
		private void HandleMouseCanvasPreviewKeyDown(object sender, KeyEventArgs e)
			{
			if ((e.Key == Key.LeftShift) || (e.Key == Key.RightShift))
				{
				if (CurrentMode != DragMode.None)
					{
					scrollAdjustment = 19;
					grdWorkspace.InvalidateVisual();
					}
				}
			}

		/// <summary>
		/// Releasing Shift during a drag returns to step 1 and marks the key handled; outside a
		/// drag the key passes on.
		/// </summary>
		private void HandleMouseCanvasPreviewKeyUp(object sender, KeyEventArgs e)
			{
			if ((e.Key == Key.LeftShift) || (e.Key == Key.RightShift))
				{
				if (CurrentMode != DragMode.None)
					{
					scrollAdjustment = 1;
					grdWorkspace.InvalidateVisual();
					e.Handled = true;
					}
				}
			}

		/// <summary>
		/// Works only over empty canvas. The dashed rectangle is sized to the viewport and placed
		/// at the scroll offsets so it frames the visible area. The Parent check keeps it from
		/// being added twice, and a zero-size viewport shows only the background change.
		/// </summary>
		private void ShowDropTarget(Point point)
			{
			if (ObjectFromPoint(point) != null) return;

			grdWorkspace.Background = (Brush)FindResource(Strings.Get(155868231));
			if (dotteddrect.Parent == null && scrollViewer.ViewportWidth > 0 && scrollViewer.ViewportHeight > 0)
				{
				dotteddrect.Width  = scrollViewer.ViewportWidth;
				dotteddrect.Height = scrollViewer.ViewportHeight;
				grdWorkspace.Children.Add(dotteddrect);
				Canvas.SetLeft(dotteddrect, scrollViewer.HorizontalOffset);
				Canvas.SetTop(dotteddrect, scrollViewer.VerticalOffset);
				}
			}

		/// <summary>
		/// Restores the canvas background and removes the rectangle if it is shown; it can be
		/// called when nothing is shown.
		/// </summary>
		private void HideDropTarget()
			{
			grdWorkspace.Background = (Brush)FindResource(Strings.Get(155870100));
			if (dotteddrect.Parent != null)
				{
				grdWorkspace.Children.Remove(dotteddrect);
				}
			}

		/// <summary>
		/// Refuses every drag while AccessGuard is locked or a FolderPicker is showing. A single
		/// dropped file shows a preview placeholder from ActionBinder, while several files show
		/// nothing. A list of actions shows the drop frame only when the pointer is over bare
		/// canvas and the data can be read.
		/// </summary>
		private void HandleMouseCanvasDragEnter(object sender, DragEventArgs e)
			{
			if (AccessGuard.IsLocked() || FolderPicker.IsShowing())
				{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return;
				}

			if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
				var files = (string[])e.Data.GetData(DataFormats.FileDrop);
				if (files.Length == 1)
					{
					string hint;
					ImageSource image;
					ActionBinder.GetDropPreview(files[0], out hint, out image);
					ShowPlaceholder(image, hint);
					e.Handled = true;
					return;
					}
				}
			else if (e.Data.GetDataPresent(typeof(List<ActionBase>)))
				{
				var position = e.GetPosition(this);
				// The position relative to this view is shifted by the scroll offsets to hit-test
				// the canvas content.
				position.Offset(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset);
				if (WpfUtil.ObjectFromPoint(grdWorkspace, position) != grdWorkspace) return;
				if (DragDataHelper.GetData<List<ActionBase>>(e.Data) == null) return;

				ShowDropTarget(e.GetPosition(this));
				e.Handled = true;
				}
			}

		/// <summary>
		/// Action drags hide the drop frame; any other drag hides the placeholder.
		/// </summary>
		private void HandleMouseCanvasDragLeave(object sender, DragEventArgs e)
			{
			if (e.Data.GetDataPresent(typeof(List<ActionBase>)))
				{
				HideDropTarget();
				}
			else
				{
				HidePlaceholder();
				}
			e.Handled = true;
			}

		/// <summary>
		/// Decides the drop effect for each payload. target is the object under the pointer, and
		/// action, chart and column drags are accepted only over empty canvas. Holding Ctrl means
		/// copy.
		/// </summary>
		private void HandleMouseCanvasDragOver(object sender, DragEventArgs e)
			{
			if (AccessGuard.IsLocked() || FolderPicker.IsShowing())
				{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return;
				}

			var target = ObjectFromPoint(e.GetPosition(grdWorkspace));
			var copy   = (e.KeyStates & DragDropKeyStates.ControlKey) != 0;

			if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
				e.Effects = DragDropEffects.None;
				var files = (string[])e.Data.GetData(DataFormats.FileDrop);
				// Exactly one path, resolved through any shortcut, is accepted if it is a
				// directory or ActionBinder can handle it. Move is preferred over Copy when the
				// source allows both.
				if (files.Length == 1)
					{
					var path = ShortcutHelper.ResolveShortcut(files[0]);
					if (FileSystemUtil.IsDirectoryPath(path) || ActionBinder.CanHandleFile(path))
						{
						var moveAllowed = (e.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move;
						var copyAllowed = (e.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy;
						if (moveAllowed)
							{
							e.Effects = DragDropEffects.Move;
							}
						else if (copyAllowed)
							{
							e.Effects = DragDropEffects.Copy;
							}
						}
					}
				}
			else if (e.Data.GetDataPresent(typeof(List<ActionBase>)) && target == null)
				{
				var actions = DragDataHelper.GetData<List<ActionBase>>(e.Data);
				if (CollectionUtil.IsListNullOrEmpty(actions))
					{
					e.Effects = DragDropEffects.None;
					}
				else if (actions[0].Table != null)
					{
					// Dragging every action of the source table is refused unless Ctrl makes it a
					// copy. Example: a table with 3 actions and all 3 dragged without Ctrl gives
					// None; dragging 2 of the 3 gives Move.
					if (actions.Count == actions[0].Table.Actions.Count && !copy)
						{
						e.Effects = DragDropEffects.None;
						}
					else
						{
						e.Effects = copy ? DragDropEffects.Copy : DragDropEffects.Move;
						}
					}
				else
					{
					// Actions with no table are always moved.
					e.Effects = DragDropEffects.Move;
					}
				}
			else if (e.Data.GetDataPresent(typeof(ChartDragData)) && DragDataHelper.GetData<ChartDragData>(e.Data) != null && target == null)
				{
				e.Effects = DragDropEffects.Move;
				}
			else if (e.Data.GetDataPresent(typeof(List<DataGridColumn>)) && DragDataHelper.GetData<List<DataGridColumn>>(e.Data) != null && target == null)
				{
				e.Effects = DragDropEffects.None;
				var columns = DragDataHelper.GetData<List<DataGridColumn>>(e.Data);
				// Columns are accepted only when the first column's grid sits inside a workspace
				// table control.
				if (!CollectionUtil.IsListNullOrEmpty(columns) && WpfUtil.FindParentByType<WorkspaceTableControl>(columns[0].DataGrid) != null)
					{
					e.Effects = DragDropEffects.Move;
					}
				}
			else
				{
				e.Effects = DragDropEffects.None;
				}

			e.Handled = true;
			}

		/// <summary>
		/// Runs the same lock check as the other drag handlers, then clears both drop visuals
		/// before acting on the payload at its canvas position.
		/// </summary>
		private void HandleMouseCanvasDrop(object sender, DragEventArgs e)
			{
			if (AccessGuard.IsLocked() || FolderPicker.IsShowing())
				{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return;
				}

			HidePlaceholder();
			HideDropTarget();

			var copy     = (e.KeyStates & DragDropKeyStates.ControlKey) != 0;
			var position = e.GetPosition(grdWorkspace);

			if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
				var files = (string[])e.Data.GetData(DataFormats.FileDrop);
				// Only a single file is passed on; its path is resolved through shortcuts and sent
				// with the drop position to fileDrop subscribers.
				if (files.Length == 1)
					{
					var path = ShortcutHelper.ResolveShortcut(files[0]);
					RaiseFileDrop(new FileDropArgs(path, position));
					}
				e.Handled = true;
				return;
				}

			if (e.Data.GetDataPresent(typeof(List<ActionBase>)))
				{
				// A drop that is not on bare canvas is ignored and left unhandled.
				if (WpfUtil.ObjectFromPoint(grdWorkspace, position) != grdWorkspace) return;

				var actions = DragDataHelper.GetData<List<ActionBase>>(e.Data);
				if (actions != null)
					{
					// When the controller's current action is among the dragged ones, the
					// controller's selected actions are copied or moved to the position; otherwise
					// the dragged list is inserted there.
					if (GetController().CurrentAction() != null && actions.Contains(GetController().CurrentAction()))
						{
						if (copy)
							{
							GetController().CopySelectedActions(position);
							}
						else
							{
							GetController().MoveSelectedActions(position);
							}
						}
					else
						{
						GetController().InsertActions(actions, position, null, true, false);
						}
					}
				e.Handled = true;
				return;
				}

			if (e.Data.GetDataPresent(typeof(ChartDragData)))
				{
				var chartData = DragDataHelper.GetData<ChartDragData>(e.Data);
				// Needs a selected chart. A Series is removed through the controller and a
				// Category from the selected chart; other tags are ignored.
				if (chartData != null && GetSelectedChart() != null)
					{
					if (chartData.Tag is Series)
						{
						GetController().RemoveSeries((Series)chartData.Tag);
						}
					else if (chartData.Tag is Category)
						{
						GetSelectedChart().RemoveCategory();
						}
					}
				e.Handled = true;
				return;
				}

			if (e.Data.GetDataPresent(typeof(List<DataGridColumn>)))
				{
				var columns = DragDataHelper.GetData<List<DataGridColumn>>(e.Data);
				// Column names are written only when GridMath finds their source table.
				if (GridMath.FindSourceTable(columns) != null)
					{
					DataGridColumnWriter.Write(columns.Select(c => c.Name).ToList());
					}
				e.Handled = true;
				}
			}

		/// <summary>
		/// Each edge has a band reaching 5 units to either side of it. Corners win over edges, then
		/// the order is left, right, top, bottom. Example: a control at Left 100, width 200, Top
		/// 50, height 80 with a point at (298, 52) is near both the right and top edges, so the
		/// result is TopRight.
		/// </summary>
		private ResizeHandle CornerFromPoint(Point point, double left, double top, double width, double height)
			{
			var nearLeft   = NumberUtil.IsBetween(point.X, left - 5, left + 5);
			var nearRight  = NumberUtil.IsBetween(point.X, left + width - 5, left + width + 5);
			var nearTop    = NumberUtil.IsBetween(point.Y, top - 5, top + 5);
			var nearBottom = NumberUtil.IsBetween(point.Y, top + height - 5, top + height + 5);

			var topLeft     = nearLeft & nearTop;
			var topRight    = nearRight & nearTop;
			var bottomLeft  = nearLeft & nearBottom;
			var bottomRight = nearRight & nearBottom;

			if (topLeft) return ResizeHandle.TopLeft;
			if (topRight) return ResizeHandle.TopRight;
			if (bottomLeft) return ResizeHandle.BottomLeft;
			if (bottomRight) return ResizeHandle.BottomRight;

			if (nearLeft) return ResizeHandle.Left;
			if (nearRight) return ResizeHandle.Right;
			if (nearTop) return ResizeHandle.Top;
			if (nearBottom) return ResizeHandle.Bottom;

			return ResizeHandle.None;
			}

		/// <summary>
		/// None and any unmatched handle give the arrow cursor.
		/// </summary>
		private Cursor CornerCursor(ResizeHandle corner)
			{
			if ((corner == ResizeHandle.TopLeft) || (corner == ResizeHandle.BottomRight)) return Cursors.SizeNWSE;
			if ((corner == ResizeHandle.TopRight) || (corner == ResizeHandle.BottomLeft)) return Cursors.SizeNESW;
			if ((corner == ResizeHandle.Left) || (corner == ResizeHandle.Right)) return Cursors.SizeWE;
			if ((corner == ResizeHandle.Top) || (corner == ResizeHandle.Bottom)) return Cursors.SizeNS;

			return Cursors.Arrow;
			}

		/// <summary>
		/// Any drag in progress turns off the scroll viewer's DDAllowed, and returning to None
		/// turns it back on.
		/// </summary>
		private DragMode CurrentMode
			{
			get { return currentMode; }
			set
				{
				currentMode            = value;
				scrollViewer.DDAllowed = (currentMode == DragMode.None);
				}
			}

		/// <summary>
		/// Leaves mouse capture and scrollAdjustment as they are.
		/// </summary>
		private void ResetMouseHandler()
			{
			CurrentMode       = DragMode.None;
			GrabbedCorner     = ResizeHandle.None;
			changingFromPoint = null;
			changingToPoint   = null;
			}

		/// <summary>
		/// Hit-tests the canvas and walks up to the enclosing object control; empty canvas, or
		/// anything not inside an object control, gives null.
		/// </summary>
		private WorkspaceObjectControl ObjectFromPoint(Point point)
			{
			var dependObject = WpfUtil.ObjectFromPoint(grdWorkspace, point);

			if (dependObject != null)
				{
				return WpfUtil.FindParentByType<WorkspaceObjectControl>(dependObject);
				}

			return null;
			}

		/// <summary>
		/// hintText is shown only when the argument is false and the canvas holds no object
		/// controls; true always hides it.
		/// </summary>
		private void ShowActionPopup(bool hidden)
			{
			WpfUtil.SetVisibility(!hidden && !CollectionChecks.HasItems(GetObjectControls()), new UIElement[] {hintText});
			}

		#endregion Private
		}
	}
