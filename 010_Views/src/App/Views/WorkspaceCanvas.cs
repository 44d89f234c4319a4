/*
 * Hosts a WPF canvas workspace holding the table, chart and cross-table object controls of one
 * model group. It handles selection, moving objects by their titles, resizing them from their
 * edges, maximizing one object, drop hints and deferred relayout. AttachObject adds a control and
 * hooks its title, mouse, selection, rename and layout events back into this class. The move and
 * resize handlers share dragMode, dragStartPoint, dragStartPosition, gridSize and resizeHandle
 * across mouse-down, move and up. Each change is written to both the Canvas attached properties
 * and the control's ModelObject, then the WorkspaceLayout helper is refreshed and the model is
 * flagged changed. SetWorkspaceModel must run after InitializeComponent, because it builds the
 * layout helper from surface.
 */
#pragma warning disable 1591

namespace App.Views
{
    internal sealed class WorkspaceCanvas : 
        global::System.Windows.Controls.UserControl, 
        global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Current pointer gesture. It is written only through SetDragMode, which keeps a scroll
        /// viewer flag in step with it. None means no move or resize is in progress.
        /// </summary>
        private global::DragMode dragMode;
        /// <summary>
        /// Edge or corner that the current resize started on. It is read only while dragMode is
        /// Resize, and it is reset to None on surface mouse-up and on application deactivation.
        /// </summary>
        private global::ResizeHandle resizeHandle;
        /// <summary>
        /// Mouse position, in this control's coordinates, when a title drag began. The move handler
        /// reads .Value, so this must be set before dragMode becomes Move.
        /// </summary>
        private global::System.Nullable<global::System.Windows.Point> dragStartPoint;
        /// <summary>
        /// Canvas left and top of the control when the title drag began. Each move adds the total
        /// mouse offset to this start value, not to the current position, so truncation error does
        /// not build up over many moves.
        /// </summary>
        private global::System.Nullable<global::System.Windows.Point> dragStartPosition;
        /// <summary>
        /// Set by the surface mouse-down handler and cleared on surface mouse-up. Only a click that
        /// both starts and ends on empty surface clears the selection.
        /// </summary>
        private bool mouseDownOnSurface;
        /// <summary>
        /// Step passed to GridMath.kjz and used by the remainder checks. It is 19 while Shift is
        /// held during a drag and 1 otherwise, and the paint handler draws dots only when it is 19.
        /// </summary>
        private int gridSize;
        /// <summary>
        /// Selected object control, or null. It is changed only through SelectObject, which keeps
        /// the IsSelected flags, z-order and group ordering consistent with it.
        /// </summary>
        private global::Morph.Controls.Workspace.WorkspaceObjectControl selectedObject;
        private bool isSelectionLocked;
        private global::Morph.CSContracts.Group modelGroup;
        private global::App.Views.ProjectModel workspaceModel;
        /// <summary>
        /// Non-null exactly while one object fills the viewport. IsMaximized tests this, and
        /// several mouse handlers return early while it is set.
        /// </summary>
        private global::Morph.Controls.Workspace.WorkspaceObjectControl maximizedObject;
        /// <summary>
        /// Records whether the maximized object was minimized beforehand, so SetMaximized(false)
        /// can restore Minimized instead of Normal.
        /// </summary>
        private bool wasMinimized;
        /// <summary>
        /// Starts true, so the first time the control becomes visible, RefreshIfNeeded schedules a
        /// layout pass.
        /// </summary>
        private bool needsRefresh = true;
        /// <summary>
        /// Adorner shown by ShowDropHint. Null means no hint is shown, and ShowDropHint checks this
        /// so it never adds a second adorner.
        /// </summary>
        private global::DropAdorner dropAdorner;
        /// <summary>
        /// Dashed outline sized to the visible viewport and placed on the surface as a drop
        /// highlight. Its Parent being non-null shows that it is currently on the surface.
        /// </summary>
        private global::System.Windows.Shapes.Rectangle dropRectangle;
        /// <summary>
        /// Created by SetWorkspaceModel. The hit test and every relayout in this class go through
        /// its bs* members.
        /// </summary>
        private global::WorkspaceLayout layout;
        /// <summary>
        /// Backing delegates for the Add/Remove handler methods and the matching Raise methods
        /// further down.
        /// </summary>
        private global::Morph.CSContracts.CancelObjectEventHandler selectionChanging;
        private global::System.EventHandler selectionChanged;
        private global::ContentChangedHandler renaming;
        private global::System.EventHandler renamed;
        private global::ContextEventHandler layoutChanged;
        /// <summary>
        /// These three are assigned by Connect when the markup loads, so they stay null until
        /// InitializeComponent has run.
        /// </summary>
        internal global::App.Views.CollapsiblePanel scrollViewer;
        internal global::App.Views.ConditionCanvas surface;
        internal global::System.Windows.Controls.TextBlock emptyHintText;
        private bool contentLoaded;
        /// <summary>
        /// InitializeComponent runs first so that surface and the other named elements are
        /// connected before anything else uses them.
        /// </summary>
        public WorkspaceCanvas()
        {
            this.InitializeComponent();
            this.IsVisibleChanged += new global::System.Windows.DependencyPropertyChangedEventHandler(this.OnIsVisibleChanged);
            // Deactivated is subscribed on Loaded and removed on Unloaded, because
            // Application.Current outlives this control. Removing before adding means a control
            // that is loaded several times still holds one subscription.
            this.Loaded += delegate(object sender, global::System.Windows.RoutedEventArgs args)
            {
                global::System.Windows.Application.Current.Deactivated -= new global::System.EventHandler(this.OnApplicationDeactivated);
                global::System.Windows.Application.Current.Deactivated += new global::System.EventHandler(this.OnApplicationDeactivated);
            };
            this.Unloaded += delegate(object sender, global::System.Windows.RoutedEventArgs args)
            {
                global::System.Windows.Application.Current.Deactivated -= new global::System.EventHandler(this.OnApplicationDeactivated);
            };
            this.dropRectangle = new global::System.Windows.Shapes.Rectangle();
            // The stroke brush is looked up from resources by key. FindResource throws if the key
            // cannot be found.
            this.dropRectangle.Stroke = ((global::System.Windows.Media.Brush)(this.FindResource(global::ResourceStrings.bcp(1620318461))));
            this.dropRectangle.StrokeThickness = 1;
            // Dash pattern: 3 units on, then 3 units off, scaled by StrokeThickness.
            this.dropRectangle.StrokeDashArray = new global::System.Windows.Media.DoubleCollection(
                    new double[] {
                        3,
                        3});

        }
        /// <summary>
        /// The model must be set here, after the chained constructor: SetWorkspaceModel builds the
        /// layout helper from surface, which InitializeComponent has already connected by then.
        /// </summary>
        public WorkspaceCanvas(global::App.Views.ProjectModel model, global::Morph.CSContracts.Group group) : 
                this()
        {
            this.SetWorkspaceModel(model);
            this.SetModelGroup(group);
        }
        public bool GetIsSelectionLocked()
        {
            return this.isSelectionLocked;
        }
        public void SetIsSelectionLocked(bool value)
        {
            this.isSelectionLocked = value;
        }
        public global::Morph.CSContracts.Group GetModelGroup()
        {
            return this.modelGroup;
        }
        public void SetModelGroup(global::Morph.CSContracts.Group value)
        {
            this.modelGroup = value;
        }
        public global::App.Views.ProjectModel GetWorkspaceModel()
        {
            return this.workspaceModel;
        }
        /// <summary>
        /// Replacing the model also creates a new layout helper, so any state held by the previous
        /// helper is dropped.
        /// </summary>
        public void SetWorkspaceModel(global::App.Views.ProjectModel value)
        {
            this.workspaceModel = value;
            this.layout = new global::WorkspaceLayout(this, this.surface, this.GetWorkspaceModel());
        }
        /// <summary>
        /// Starts a title drag. It first decides the selection; then, unless the title is being
        /// edited or an object is maximized, it captures the mouse and records the start values
        /// that OnObjectTitleMouseMove reads.
        /// </summary>
        private void OnObjectTitleMouseDown(object sender, global::System.Windows.Input.MouseButtonEventArgs args)
        {
            if ((args.LeftButton != global::System.Windows.Input.MouseButtonState.Pressed))
            {
                return;
            }
            global::Morph.Controls.Workspace.WorkspaceObjectControl control = ((global::Morph.Controls.Workspace.WorkspaceObjectControl)(sender));
            // For tables, a second click on the table that is already selected, while none of its
            // action or columns are selected, leaves the selection alone and only calls
            // acdn.tht(). In every other case the table is reselected and IsActiveActionSelected
            // is cleared.
            if ((control is global::Morph.Controls.Workspace.WorkspaceTableControl))
            {
                if ((this.GetSelectedTable() != null))
                {
                    if (((this.GetSelectedTable() != control) 
                                || (this.GetSelectedTable().IsActiveActionSelected || this.GetSelectedTable().HasSelectedColumns)))
                    {
                        this.SelectObject(control);
                        this.GetSelectedTable().IsActiveActionSelected = false;
                    }
                    else
                    {
                        // Same table clicked again with nothing inside it selected: the selection
                        // is kept as it is.
                        this.GetWorkspaceModel().acdn.tht();
                    }
                }
                else
                {
                    this.GetWorkspaceModel().acdn.tht();
                }
            }
            else
            {
                this.SelectObject(control);
                this.GetWorkspaceModel().acdn.tht();
            }
            // Selection is still updated while a title is being edited, but no drag starts, so
            // mouse input goes to the title editor instead.
            if (control.IsEditingTitle)
            {
                return;
            }
            if (this.IsMaximized())
            {
                return;
            }
            // Capture keeps the title mouse-move and mouse-up events coming to this control even
            // after the pointer leaves the title.
            control.CaptureMouseOnTitle();
            // The start point is converted from the control's coordinates into this workspace's
            // coordinates, the same space that the move handler converts into.
            this.dragStartPoint = new global::System.Windows.Point?(control.TranslatePoint(args.GetPosition(((global::System.Windows.IInputElement)(control))), ((global::System.Windows.UIElement)(this))));
            this.dragStartPosition = new global::System.Windows.Point?(new global::System.Windows.Point(global::System.Windows.Controls.Canvas.GetLeft(((global::System.Windows.UIElement)(control))), global::System.Windows.Controls.Canvas.GetTop(((global::System.Windows.UIElement)(control)))));
            // The state of Shift when the button is pressed chooses step 19 or 1. The Shift key
            // handlers can change the step later in the same drag.
            this.gridSize = ((global::System.Windows.Input.Keyboard.Modifiers == global::System.Windows.Input.ModifierKeys.Shift) 
                        ? 19 : 1);
            // Entering Move also updates the scroll viewer flag through SetDragMode.
            // InvalidateVisual lets the paint handler draw the grid dots.
            this.SetDragMode(global::DragMode.Move);
            this.surface.InvalidateVisual();
        }

        /// <summary>
        /// Moves the dragged control by the mouse offset since mouse-down. Example with gridSize 1:
        /// start point (100,50), start position (200,80) and mouse now at (130,40) give deltaX 30
        /// and deltaY -10. That makes left 230 and top 70, before GridMath.kjz is applied and both
        /// values are clamped at 0.
        /// </summary>
        private void OnObjectTitleMouseMove(object sender, global::System.Windows.Input.MouseEventArgs args)
        {
            // Title moves that arrive without a drag in progress, for example after a
            // maximized-object click, are ignored.
            if ((this.GetDragMode() != global::DragMode.Move))
            {
                return;
            }
            global::Morph.Controls.Workspace.WorkspaceObjectControl control = ((global::Morph.Controls.Workspace.WorkspaceObjectControl)(sender));
            global::System.Windows.Point position = control.TranslatePoint(args.GetPosition(((global::System.Windows.IInputElement)(control))), ((global::System.Windows.UIElement)(this)));
            // Mouse coordinates are clamped at 0 before the offset is computed, so dragging past
            // the top or left edge does not push the delta further out.
            if ((position.X < 0))
            {
                position.X = 0;
            }
            if ((position.Y < 0))
            {
                position.Y = 0;
            }
            // Both the mouse position and the start values are truncated to int, so objects move
            // in whole units.
            int mouseX = ((int)(position.X));
            int deltaX = (mouseX - ((int)(this.dragStartPoint.Value.X)));
            int left = (((int)(this.dragStartPosition.Value.X)) + deltaX);
            left = ((int)(global::GridMath.kjz(left, this.gridSize)));
            if ((left < 0))
            {
                left = 0;
            }
            int mouseY = ((int)(position.Y));
            int deltaY = (mouseY - ((int)(this.dragStartPoint.Value.Y)));
            int top = (((int)(this.dragStartPosition.Value.Y)) + deltaY);
            top = ((int)(global::GridMath.kjz(top, this.gridSize)));
            if ((top < 0))
            {
                top = 0;
            }
            // Nothing is written when the new spot equals the current Canvas position. Small mouse
            // movements that round to the same place therefore do not flag the model as changed.
            if (((global::System.Windows.Controls.Canvas.GetLeft(((global::System.Windows.UIElement)(control))) 
                        == left) 
                        && (global::System.Windows.Controls.Canvas.GetTop(((global::System.Windows.UIElement)(control))) == top)))
            {
                return;
            }
            // When the model position is off the grid, small moves leave that axis where it is.
            // With gridSize 19 and Left 40, leftRemainder is 2, so any deltaX from -2 to 17 keeps
            // the old left; a larger move takes the new value. With gridSize 1, a whole-number
            // position has remainder 0, so this check never keeps anything.
            bool keepLeft = false;
            bool keepTop = false;
            double leftRemainder = (control.ModelObject.Left % this.gridSize);
            if (((leftRemainder > 0) 
                        && global::Morph.CSContracts.Util.NumberUtil.IsBetween<double>(((double)(deltaX)), -leftRemainder, ((double)((this.gridSize - leftRemainder))), true, true)))
            {
                keepLeft = true;
            }
            double topRemainder = (control.ModelObject.Top % this.gridSize);
            if (((topRemainder > 0) 
                        && global::Morph.CSContracts.Util.NumberUtil.IsBetween<double>(((double)(deltaY)), -topRemainder, ((double)((this.gridSize - topRemainder))), true, true)))
            {
                keepTop = true;
            }
            // Each axis is applied on its own, so one axis can move while the other is kept.
            if ((keepLeft == false))
            {
                global::System.Windows.Controls.Canvas.SetLeft(((global::System.Windows.UIElement)(control)), ((double)(left)));
                control.ModelObject.Left = left;
            }
            if ((keepTop == false))
            {
                global::System.Windows.Controls.Canvas.SetTop(((global::System.Windows.UIElement)(control)), ((double)(top)));
                control.ModelObject.Top = top;
            }
            // RefreshLayout calls UpdateLayout before layout.bsh, so the helper sees the new
            // Canvas position. After that, IsChanged is set on the object returned by aceg().
            this.RefreshLayout();
            this.GetWorkspaceModel().aceg().IsChanged = true;
        }
        /// <summary>
        /// Ends a title drag. It releases capture, clears the start values and returns to None.
        /// InvalidateMeasure lets the surface measure itself again for the new positions, and
        /// InvalidateVisual removes the grid dots.
        /// </summary>
        private void OnObjectTitleMouseUp(object sender, global::System.Windows.Input.MouseButtonEventArgs args)
        {
            ((global::Morph.Controls.Workspace.WorkspaceObjectControl)(sender)).ReleaseMouseCaptureOnTitle();
            this.dragStartPoint = default(global::System.Nullable<global::System.Windows.Point>);
            this.dragStartPosition = default(global::System.Nullable<global::System.Windows.Point>);
            this.surface.InvalidateMeasure();
            this.SetDragMode(global::DragMode.None);
            this.surface.InvalidateVisual();
        }
        /// <summary>
        /// Any mouse-down on an object selects it; SelectObject ignores a repeat selection of the
        /// same object.
        /// </summary>
        private void OnObjectMouseDown(object sender, global::System.Windows.Input.MouseButtonEventArgs args)
        {
            global::Morph.Controls.Workspace.WorkspaceObjectControl control = ((global::Morph.Controls.Workspace.WorkspaceObjectControl)(sender));
            this.SelectObject(control);
        }
        /// <summary>
        /// A scrollbar press on a table that is not selected first raises SelectionChanging with
        /// that table as the object. If a listener sets Cancel, the press is marked handled, so the
        /// scrollbar does not act and the table stays unselected.
        /// </summary>
        private void OnScrollBarPreviewMouseDown(object sender, global::System.Windows.Input.MouseButtonEventArgs args)
        {
            if ((this.GetSelectedObject() == sender))
            {
                return;
            }
            // The event args carry the sender table itself, so listeners can see which table would
            // become selected.
            global::Morph.CSContracts.CancelObjectEventArgs cancelArgs = new global::Morph.CSContracts.CancelObjectEventArgs(sender);
            this.RaiseSelectionChanging(cancelArgs);
            args.Handled = cancelArgs.Cancel;
            if ((args.Handled == false))
            {
                this.OnObjectMouseDown(sender, args);
            }
        }
        /// <summary>
        /// The handlers from here down re-raise each child's events through this control's own
        /// delegates, so listeners subscribe once here instead of to every object.
        /// </summary>
        private void OnObjectSelectionChanging(object sender, global::Morph.CSContracts.CancelObjectEventArgs args)
        {
            this.RaiseSelectionChanging(args);
        }
        private void OnObjectSelectionChanged(object sender, global::System.EventArgs args)
        {
            this.RaiseSelectionChanged();
        }
        /// <summary>
        /// Renaming and Renamed pass the child control as sender, while SelectionChanging and
        /// SelectionChanged report this workspace as sender.
        /// </summary>
        private void OnObjectRenaming(object sender, global::ChangeEventArgs args)
        {
            this.RaiseRenaming(sender, args);
        }
        private void OnObjectRenamed(object sender, global::System.EventArgs args)
        {
            this.RaiseRenamed(sender);
        }
        /// <summary>
        /// A layout change in any child runs the full layout.bsc pass straight away, whatever the
        /// visibility of the workspace.
        /// </summary>
        private void OnObjectLayoutChanged(object sender, global::System.EventArgs args)
        {
            this.layout.bsc();
        }
        /// <summary>
        /// Mouse-button handler that asks listeners whether the selection may change. If layout.bsk
        /// finds a hit object at the point, that object is offered. If there is no hit and no
        /// object control under the point, null is offered. A click on an object control without a
        /// layout hit raises nothing here. A Cancel from any listener marks the event handled.
        /// </summary>
        private void dje_zFCGYRA583DKHHSVANXAHSN36LLRA_ejd(object sender, global::System.Windows.Input.MouseButtonEventArgs args)
        {
            global::System.Windows.Point position = args.GetPosition(((global::System.Windows.IInputElement)(this.surface)));
            // Stays null, meaning no event is raised, when neither case below applies.
            global::Morph.CSContracts.CancelObjectEventArgs cancelArgs = null;
            global::HitObject hit = this.layout.bsk(position);
            if ((hit != null))
            {
                cancelArgs = new global::Morph.CSContracts.CancelObjectEventArgs(hit);
            }
            else
            {
                if ((this.FindObjectAt(position) == null))
                {
                    cancelArgs = new global::Morph.CSContracts.CancelObjectEventArgs(null);
                }
            }
            if ((cancelArgs != null))
            {
                this.RaiseSelectionChanging(cancelArgs);
                args.Handled = cancelArgs.Cancel;
            }
        }
        /// <summary>
        /// Surface mouse-down. It records that the press began on the surface, calls jhi() on the
        /// parent ModuleViewState when there is one, and focuses the surface, then handles the
        /// right and left buttons separately.
        /// </summary>
        private void dje_zEXD2BTK7F2947KV9N6U2D_ejd(object sender, global::System.Windows.Input.MouseButtonEventArgs args)
        {
            this.mouseDownOnSurface = true;
            global::ModuleViewState viewState = this.GetParentWorkspace();
            viewState?.jhi();
            this.surface.Focus();
            global::System.Windows.Point position = args.GetPosition(((global::System.Windows.IInputElement)(this.surface)));
            global::Morph.Controls.Workspace.WorkspaceObjectControl control = this.FindObjectAt(position);
            // A right click on empty surface opens the workspace context menu. A right click on an
            // object does nothing here.
            if ((args.ChangedButton == global::System.Windows.Input.MouseButton.Right))
            {
                if ((control == null))
                {
                    this.ShowContextMenu();
                }
            }
            else
            {
                if ((args.ChangedButton == global::System.Windows.Input.MouseButton.Left))
                {
                    // A left click on empty surface only sets mouseDownOnSurface; clearing the
                    // selection waits for the matching mouse-up.
                    if ((control == null))
                    {
                        return;
                    }
                    // The point is tested against the control's Canvas rectangle using
                    // GetResizeHandle's 5-unit band on each side of every edge.
                    global::ResizeHandle handle = this.GetResizeHandle(position, global::System.Windows.Controls.Canvas.GetLeft(((global::System.Windows.UIElement)(control))), global::System.Windows.Controls.Canvas.GetTop(((global::System.Windows.UIElement)(control))), control.ActualWidth, control.ActualHeight);
                    // Minimized objects can only be resized sideways, so a corner, top or bottom
                    // handle is dropped for them.
                    if (((control.State 
                                == global::Morph.CSContracts.ModelObjectState.Minimized) 
                                && (global::Morph.CSContracts.Util.HelperUtil.IsOneOf(handle, new object[] {
                                        global::ResizeHandle.Left,
                                        global::ResizeHandle.Right}) == false)))
                    {
                        handle = global::ResizeHandle.None;
                    }
                    // Resize mode and the handle are set before SelectObject, so SelectionChanged
                    // listeners already see a resize in progress.
                    if ((handle != global::ResizeHandle.None))
                    {
                        this.SetDragMode(global::DragMode.Resize);
                        this.resizeHandle = handle;
                        this.gridSize = ((global::System.Windows.Input.Keyboard.Modifiers == global::System.Windows.Input.ModifierKeys.Shift) 
                                    ? 19 : 1);
                        this.surface.InvalidateVisual();
                    }
                    this.SelectObject(control);
                    // Capturing on the object keeps mouse-move and mouse-up events coming while
                    // the pointer leaves the object's bounds.
                    if ((handle != global::ResizeHandle.None))
                    {
                        control.CaptureMouse();
                    }
                }
            }
        }
        /// <summary>
        /// Mouse-move handler with two roles. When no drag is running and nothing holds capture, it
        /// only sets the sizing cursor over the object's edges. In Resize mode with the left button
        /// held, it resizes selectedObject. Nothing happens while an object is maximized.
        /// </summary>
        private void dje_zFR4N6MLNQZRH257UXVNDE_ejd(object sender, global::System.Windows.Input.MouseEventArgs args)
        {
            if (this.IsMaximized())
            {
                return;
            }
            global::System.Windows.Point position = args.GetPosition(((global::System.Windows.IInputElement)(this.surface)));
            // Requiring Mouse.Captured to be null also stops hover cursors from changing while
            // another element, such as a dragged title, holds capture.
            if (((this.GetDragMode() == global::DragMode.None) 
                        && (global::System.Windows.Input.Mouse.Captured == null)))
            {
                global::Morph.Controls.Workspace.WorkspaceObjectControl control = this.FindObjectAt(position);
                if ((control == null))
                {
                    return;
                }
                global::ResizeHandle handle = this.GetResizeHandle(position, global::System.Windows.Controls.Canvas.GetLeft(((global::System.Windows.UIElement)(control))), global::System.Windows.Controls.Canvas.GetTop(((global::System.Windows.UIElement)(control))), control.ActualWidth, control.ActualHeight);
                if (((control.State 
                            == global::Morph.CSContracts.ModelObjectState.Minimized) 
                            && (global::Morph.CSContracts.Util.HelperUtil.IsOneOf(handle, new object[] {
                                    global::ResizeHandle.Left,
                                    global::ResizeHandle.Right}) == false)))
                {
                    handle = global::ResizeHandle.None;
                }
                control.Cursor = this.GetResizeCursor(handle);
            }
            else
            {
                if ((this.GetDragMode() == global::DragMode.Resize))
                {
                    // If the button is no longer held or nothing is selected, this move is
                    // skipped, but dragMode stays Resize until the next mouse-up or deactivation.
                    if (((args.LeftButton != global::System.Windows.Input.MouseButtonState.Pressed) 
                                || (this.selectedObject == null)))
                    {
                        return;
                    }
                    // The table's visible action button count is read before resizing, so a change
                    // can be detected afterwards and layout.bse chosen instead of RefreshLayout.
                    int actionButtonCount = ((this.GetSelectedTable() != null) 
                                ? this.GetSelectedTable().VisibleActionButtonCount : 0);
                    global::Morph.CSContracts.ModelObject modelObject = this.selectedObject.ModelObject;
                    bool keepHorizontal = false;
                    bool keepVertical = false;
                    // The old edges come from the model, not the control, so the keep checks test
                    // the alignment that is stored in the model.
                    double oldWidth = modelObject.Width;
                    double oldLeft = modelObject.Left;
                    double oldRight = (oldLeft + oldWidth);
                    // The mouse X goes through GridMath.kjz with the current step and is clamped
                    // at 0, so no edge is placed left of the surface.
                    double snappedX = global::GridMath.kjz(position.X, this.gridSize);
                    if ((snappedX < 0))
                    {
                        snappedX = 0;
                    }
                    // These defaults, the current Canvas left and control Width truncated to int,
                    // remain in use when the handle has no horizontal part.
                    double newLeft = ((int)(global::System.Windows.Controls.Canvas.GetLeft(((global::System.Windows.UIElement)(this.selectedObject)))));
                    double newWidth = ((int)(this.selectedObject.Width));
                    // Right-side handles move only the right edge: the width becomes the processed
                    // mouse X minus the old left. Example with gridSize 19: an old right of 100
                    // has remainder 5, so a mouse X from 95 to 114 keeps the width; beyond that
                    // range the new width is used.
                    if ((((this.resizeHandle == global::ResizeHandle.Right) 
                                || (this.resizeHandle == global::ResizeHandle.TopRight)) 
                                || (this.resizeHandle == global::ResizeHandle.BottomRight)))
                    {
                        double rightRemainder = (oldRight % this.gridSize);
                        if (((rightRemainder > 0) 
                                    && global::Morph.CSContracts.Util.NumberUtil.IsBetween<double>((position.X - oldRight), -rightRemainder, ((double)((this.gridSize - rightRemainder))), true, true)))
                        {
                            keepHorizontal = true;
                        }
                        if ((keepHorizontal == false))
                        {
                            newWidth = (snappedX - oldLeft);
                        }
                    }
                    // Left-side handles keep the right edge fixed. The new left comes from the
                    // mouse, the width is the old right minus that value, and the left is then
                    // held between 0 and oldRight minus MinWidth before it is written to both the
                    // model and the Canvas.
                    if ((((this.resizeHandle == global::ResizeHandle.Left) 
                                || (this.resizeHandle == global::ResizeHandle.TopLeft)) 
                                || (this.resizeHandle == global::ResizeHandle.BottomLeft)))
                    {
                        double leftRemainder = (oldLeft % this.gridSize);
                        if (((leftRemainder > 0) 
                                    && global::Morph.CSContracts.Util.NumberUtil.IsBetween<double>((position.X - oldLeft), -leftRemainder, ((double)((this.gridSize - leftRemainder))), true, true)))
                        {
                            keepHorizontal = true;
                        }
                        if ((keepHorizontal == false))
                        {
                            newLeft = snappedX;
                            newWidth = (oldRight - newLeft);
                            // MakeBetween adjusts newLeft in place through the ref argument.
                            global::Morph.CSContracts.Util.NumberUtil.MakeBetween(ref newLeft, 0, (oldRight - this.selectedObject.MinWidth));
                            modelObject.Left = newLeft;
                            global::System.Windows.Controls.Canvas.SetLeft(((global::System.Windows.UIElement)(this.selectedObject)), newLeft);
                        }
                    }
                    // The MinWidth floor applies to every handle, so dragging an edge past the
                    // opposite one stops at the minimum width instead of producing a negative
                    // width.
                    if ((newWidth < this.selectedObject.MinWidth))
                    {
                        newWidth = this.selectedObject.MinWidth;
                    }
                    this.selectedObject.Width = newWidth;
                    modelObject.Width = newWidth;
                    // Height changes only for objects in the Normal state. For any other state,
                    // the control's height is set to MinHeight and the model height is left as it
                    // was.
                    if ((this.selectedObject.State == global::Morph.CSContracts.ModelObjectState.Normal))
                    {
                        double oldHeight = modelObject.Height;
                        double oldTop = modelObject.Top;
                        double oldBottom = (oldTop + oldHeight);
                        // Vertical handling follows the horizontal steps: the mouse Y goes through
                        // GridMath.kjz and is clamped at 0, and newTop and newHeight default to
                        // the model values.
                        double snappedY = global::GridMath.kjz(position.Y, this.gridSize);
                        if ((snappedY < 0))
                        {
                            snappedY = 0;
                        }
                        double newTop = oldTop;
                        double newHeight = oldHeight;
                        // Bottom-side handles move only the bottom edge. An off-grid old bottom
                        // keeps the height for small moves, by the same remainder test used for
                        // the right edge.
                        if ((((this.resizeHandle == global::ResizeHandle.Bottom) 
                                    || (this.resizeHandle == global::ResizeHandle.BottomLeft)) 
                                    || (this.resizeHandle == global::ResizeHandle.BottomRight)))
                        {
                            double bottomRemainder = (oldBottom % this.gridSize);
                            if (((bottomRemainder > 0) 
                                        && global::Morph.CSContracts.Util.NumberUtil.IsBetween<double>((position.Y - oldBottom), -bottomRemainder, ((double)((this.gridSize - bottomRemainder))), true, true)))
                            {
                                keepVertical = true;
                            }
                            if ((keepVertical == false))
                            {
                                newHeight = (snappedY - oldTop);
                            }
                        }
                        // Top-side handles keep the bottom edge fixed. The top comes from the
                        // mouse, is held between 0 and oldBottom minus MinHeight, and is then
                        // written to both the model and the Canvas.
                        if ((((this.resizeHandle == global::ResizeHandle.Top) 
                                    || (this.resizeHandle == global::ResizeHandle.TopLeft)) 
                                    || (this.resizeHandle == global::ResizeHandle.TopRight)))
                        {
                            double topRemainder = (oldTop % this.gridSize);
                            if (((topRemainder > 0) 
                                        && global::Morph.CSContracts.Util.NumberUtil.IsBetween<double>((position.Y - oldTop), -topRemainder, ((double)((this.gridSize - topRemainder))), true, true)))
                            {
                                keepVertical = true;
                            }
                            if ((keepVertical == false))
                            {
                                newTop = snappedY;
                                newHeight = (oldBottom - newTop);
                                global::Morph.CSContracts.Util.NumberUtil.MakeBetween(ref newTop, 0, (oldBottom - this.selectedObject.MinHeight));
                                modelObject.Top = newTop;
                                global::System.Windows.Controls.Canvas.SetTop(((global::System.Windows.UIElement)(this.selectedObject)), newTop);
                            }
                        }
                        // The MinHeight floor keeps the height from going below the minimum when
                        // the top is dragged past the bottom.
                        if ((newHeight < this.selectedObject.MinHeight))
                        {
                            newHeight = this.selectedObject.MinHeight;
                        }
                        this.selectedObject.Height = newHeight;
                        modelObject.Height = newHeight;
                    }
                    else
                    {
                        // Non-normal objects keep the collapsed height while being widened.
                        this.selectedObject.Height = this.selectedObject.MinHeight;
                    }
                    // For tables, UpdateLayout on tbrActions makes VisibleActionButtonCount
                    // current. If the resize changed how many action buttons are visible,
                    // layout.bse is called for that table with true; otherwise RefreshLayout runs.
                    if ((this.GetSelectedTable() != null))
                    {
                        this.GetSelectedTable().tbrActions.UpdateLayout();
                        if ((this.GetSelectedTable().VisibleActionButtonCount != actionButtonCount))
                        {
                            this.layout.bse(this.GetSelectedTable(), true);
                        }
                        else
                        {
                            this.RefreshLayout();
                        }
                    }
                    else
                    {
                        this.RefreshLayout();
                    }
                    // Every resize step that reaches this point flags the model as changed, even
                    // if the size ended up the same.
                    this.GetWorkspaceModel().aceg().IsChanged = true;
                }
            }
        }
        /// <summary>
        /// While an object is maximized, it follows the new size so that it keeps filling the
        /// viewport. When no object is maximized, size changes are ignored here.
        /// </summary>
        private void dje_z4AMSLUKRWJZCUFZ_ejd(object sender, global::System.Windows.SizeChangedEventArgs args)
        {
            if (this.IsMaximized())
            {
                this.GetMaximizedObject().Width = args.NewSize.Width;
                this.GetMaximizedObject().Height = args.NewSize.Height;
            }
        }
        /// <summary>
        /// Surface mouse-up. After a resize it only releases capture. After a left click that
        /// started on the surface, with scrollViewer.tww() false and no object under the pointer,
        /// it clears the selection and calls acdn.tht(). In every case it then resets all drag
        /// state.
        /// </summary>
        private void dje_z7ENSNDRE3YBR8AEEARBB3_ejd(object sender, global::System.Windows.Input.MouseButtonEventArgs args)
        {
            if (((this.GetDragMode() == global::DragMode.Resize) 
                        && (this.selectedObject != null)))
            {
                this.selectedObject.ReleaseMouseCapture();
            }
            else
            {
                if (((args.ChangedButton == global::System.Windows.Input.MouseButton.Left) 
                            && ((this.scrollViewer.tww() == false) 
                            && (this.mouseDownOnSurface && (this.FindObjectAt(args.GetPosition(((global::System.Windows.IInputElement)(this.surface)))) == null)))))
                {
                    this.SelectObject(null);
                    this.GetWorkspaceModel().acdn.tht();
                }
            }
            this.mouseDownOnSurface = false;
            // The title start values are cleared here too, so a title drag whose own mouse-up was
            // missed cannot leave stale values behind.
            this.dragStartPoint = default(global::System.Nullable<global::System.Windows.Point>);
            this.dragStartPosition = default(global::System.Nullable<global::System.Windows.Point>);
            this.resizeHandle = global::ResizeHandle.None;
            this.SetDragMode(global::DragMode.None);
            this.surface.InvalidateVisual();
        }
        /// <summary>
        /// Centers the empty-workspace text on the surface again after every size change.
        /// </summary>
        private void dje_zB5GVLBDBCGGWKPL5YARFV_ejd(object sender, global::System.Windows.SizeChangedEventArgs args)
        {
            global::Morph.CSContracts.Util.WpfUtil.CenterElementOnCanvas(((global::System.Windows.FrameworkElement)(this.emptyHintText)), ((global::System.Windows.Controls.Canvas)(this.surface)), true, true);
        }
        /// <summary>
        /// Paint hook for the surface. During a move or resize with step 19, it draws a gray 1x1
        /// dot at every multiple of gridSize. Example: a 95x38 surface gets x = 0, 19, 38, 57, 76,
        /// 95 and y = 0, 19, 38, which is 18 dots.
        /// </summary>
        private void dje_z6UTUT78M3NX5HZV63W7E3_ejd(
                    object sender, 
                    global::Morph.CSContracts.ObjectEventArgs<global::System.Windows.Media.DrawingContext> args)
        {
            global::System.Windows.Media.DrawingContext context = args.Object;
            if (((global::Morph.CSContracts.Util.HelperUtil.IsOneOf(this.GetDragMode(), new object[] {
                                global::DragMode.Move,
                                global::DragMode.Resize}) == true) 
                        && (this.gridSize == 19)))
            {
                // Both loops include the far edge (<=), so a dot is drawn on the last line when
                // the size is an exact multiple of the step.
                for (double x = 0; (x <= this.surface.ActualWidth); x = (x + this.gridSize))
                {
                    for (double y = 0; (y <= this.surface.ActualHeight); y = (y + this.gridSize))
                    {
                        context.DrawRectangle(global::System.Windows.Media.Brushes.Gray, null, new global::System.Windows.Rect(x, y, 1, 1));
                    }
                }
            }
        }
        /// <summary>
        /// Pressing either Shift key during a drag switches to step 19 and repaints to show the
        /// dots. This key event is not marked handled.
        /// </summary>
        private void dje_zH4JXFNKYGQG7HQ4QBHPH4A66DXHQ_ejd(object sender, global::System.Windows.Input.KeyEventArgs args)
        {
            if (((args.Key == global::System.Windows.Input.Key.LeftShift) 
                        || (args.Key == global::System.Windows.Input.Key.RightShift)))
            {
                if ((this.GetDragMode() != global::DragMode.None))
                {
                    this.gridSize = 19;
                    this.surface.InvalidateVisual();
                }
            }
        }
        /// <summary>
        /// Releasing Shift during a drag switches back to step 1 and marks the key event handled.
        /// Outside a drag, Shift changes nothing.
        /// </summary>
        private void dje_zXK9H4C9XV3GDLNQWDCJSUEB2ETQA_ejd(object sender, global::System.Windows.Input.KeyEventArgs args)
        {
            if (((args.Key == global::System.Windows.Input.Key.LeftShift) 
                        || (args.Key == global::System.Windows.Input.Key.RightShift)))
            {
                if ((this.GetDragMode() != global::DragMode.None))
                {
                    this.gridSize = 1;
                    this.surface.InvalidateVisual();
                    args.Handled = true;
                }
            }
        }
        /// <summary>
        /// Classifies a point against a rectangle, using an inclusive band of 5 units on each side
        /// of every edge. Corners take priority over edges, and left and top are tested first, so
        /// on a rectangle narrower than 10 a point near both sides reports the left. Example:
        /// rectangle left 100, top 50, width 200, height 80 and point (297,131) lie in the right
        /// band (295..305) and the bottom band (125..135), giving BottomRight.
        /// </summary>
        private global::ResizeHandle GetResizeHandle(
                    global::System.Windows.Point point, 
                    double left, 
                    double top, 
                    double width, 
                    double height)
        {
            bool nearLeft = (global::Morph.CSContracts.Util.NumberUtil.IsBetween<double>(point.X, (left - 5), (left + 5), true, true) == true);
            bool nearRight = (global::Morph.CSContracts.Util.NumberUtil.IsBetween<double>(point.X, ((left + width) 
                                - 5), ((left + width) 
                                + 5), true, true) == true);
            bool nearTop = (global::Morph.CSContracts.Util.NumberUtil.IsBetween<double>(point.Y, (top - 5), (top + 5), true, true) == true);
            bool nearBottom = (global::Morph.CSContracts.Util.NumberUtil.IsBetween<double>(point.Y, ((top + height) 
                                - 5), ((top + height) 
                                + 5), true, true) == true);
            bool topLeft = (nearLeft && nearTop);
            bool topRight = (nearRight && nearTop);
            bool bottomLeft = (nearLeft && nearBottom);
            bool bottomRight = (nearRight && nearBottom);
            if (topLeft)
            {
                return global::ResizeHandle.TopLeft;
            }
            if (topRight)
            {
                return global::ResizeHandle.TopRight;
            }
            if (bottomLeft)
            {
                return global::ResizeHandle.BottomLeft;
            }
            if (bottomRight)
            {
                return global::ResizeHandle.BottomRight;
            }
            if (nearLeft)
            {
                return global::ResizeHandle.Left;
            }
            if (nearRight)
            {
                return global::ResizeHandle.Right;
            }
            if (nearTop)
            {
                return global::ResizeHandle.Top;
            }
            if (nearBottom)
            {
                return global::ResizeHandle.Bottom;
            }
            return global::ResizeHandle.None;
        }
        /// <summary>
        /// Maps each handle to the matching diagonal, horizontal or vertical sizing cursor. None
        /// gives the ordinary arrow.
        /// </summary>
        private global::System.Windows.Input.Cursor GetResizeCursor(global::ResizeHandle handle)
        {
            if (((handle == global::ResizeHandle.TopLeft) 
                        || (handle == global::ResizeHandle.BottomRight)))
            {
                return global::System.Windows.Input.Cursors.SizeNWSE;
            }
            if (((handle == global::ResizeHandle.TopRight) 
                        || (handle == global::ResizeHandle.BottomLeft)))
            {
                return global::System.Windows.Input.Cursors.SizeNESW;
            }
            if (((handle == global::ResizeHandle.Left) 
                        || (handle == global::ResizeHandle.Right)))
            {
                return global::System.Windows.Input.Cursors.SizeWE;
            }
            if (((handle == global::ResizeHandle.Top) 
                        || (handle == global::ResizeHandle.Bottom)))
            {
                return global::System.Windows.Input.Cursors.SizeNS;
            }
            return global::System.Windows.Input.Cursors.Arrow;
        }
        private global::DragMode GetDragMode()
        {
            return this.dragMode;
        }
        /// <summary>
        /// The only place dragMode is written. The scroll viewer flag is true exactly when no drag
        /// is running.
        /// </summary>
        private void SetDragMode(global::DragMode mode)
        {
            this.dragMode = mode;
            this.scrollViewer.dje_zASZUSLZX4EACA9Z_ejd = (mode == global::DragMode.None);
        }
        /// <summary>
        /// Clears the gesture state without releasing mouse capture or repainting.
        /// </summary>
        private void ResetDragState()
        {
            this.SetDragMode(global::DragMode.None);
            this.resizeHandle = global::ResizeHandle.None;
            this.dragStartPoint = default(global::System.Nullable<global::System.Windows.Point>);
            this.dragStartPosition = default(global::System.Nullable<global::System.Windows.Point>);
        }
        /// <summary>
        /// Losing application focus abandons any move or resize, so a mouse-up that happens outside
        /// the application cannot leave a drag running.
        /// </summary>
        private void OnApplicationDeactivated(object sender, global::System.EventArgs args)
        {
            this.ResetDragState();
        }
        /// <summary>
        /// Hit-tests the surface visual at the point and walks up from the element found to the
        /// nearest WorkspaceObjectControl. The result is null when nothing is hit.
        /// </summary>
        private global::Morph.Controls.Workspace.WorkspaceObjectControl FindObjectAt(global::System.Windows.Point point)
        {
            global::System.Windows.DependencyObject hit = global::Morph.CSContracts.Util.WpfUtil.ObjectFromPoint(((global::System.Windows.Media.Visual)(this.surface)), point);
            if ((hit != null))
            {
                return global::Morph.CSContracts.Util.WpfUtil.FindParentByType<global::Morph.Controls.Workspace.WorkspaceObjectControl>(hit);
            }
            return null;
        }
        /// <summary>
        /// Each Add method wraps a model item in its control and attaches it, then either selects
        /// it or clears IsSelected explicitly. Charts and cross tables are invalidated before they
        /// are attached; tables are not.
        /// </summary>
        public global::Morph.Controls.Workspace.WorkspaceTableControl AddTable(global::Morph.CSContracts.Table table, bool select)
        {
            global::Morph.Controls.Workspace.WorkspaceTableControl control = new global::Morph.Controls.Workspace.WorkspaceTableControl(table, this);
            this.AttachObject(control);
            if (select)
            {
                this.SelectObject(control);
            }
            else
            {
                control.IsSelected = false;
            }
            return control;
        }
        public global::App.Views.ChartWorkspaceItem AddChart(global::Morph.CSContracts.Chart chart, bool select)
        {
            global::App.Views.ChartWorkspaceItem control = new global::App.Views.ChartWorkspaceItem(chart, this);
            chart.Invalidate();
            this.AttachObject(control);
            if (select)
            {
                this.SelectObject(control);
            }
            else
            {
                control.IsSelected = false;
            }
            return control;
        }
        public global::WorkspaceCrossTableControl AddCrossTable(global::Morph.CSContracts.CrossTable crossTable, bool select)
        {
            global::WorkspaceCrossTableControl control = new global::WorkspaceCrossTableControl(crossTable, this);
            crossTable.Invalidate();
            this.AttachObject(control);
            if (select)
            {
                this.SelectObject(control);
            }
            else
            {
                control.IsSelected = false;
            }
            return control;
        }
        /// <summary>
        /// Adds the control on top of the surface at its model position and subscribes to all of
        /// its events. DetachObject removes these one by one, so any new subscription here needs a
        /// matching removal there.
        /// </summary>
        public void AttachObject(global::Morph.Controls.Workspace.WorkspaceObjectControl control)
        {
            this.surface.Children.Add(control);
            control.Workspace = this;
            global::System.Windows.Controls.Canvas.SetLeft(control, control.ModelObject.Left);
            global::System.Windows.Controls.Canvas.SetTop(control, control.ModelObject.Top);
            // BringIntoView scrolls the new control into the visible area.
            control.BringIntoView();
            control.TitleMouseDown += new global::System.Windows.Input.MouseButtonEventHandler(this.OnObjectTitleMouseDown);
            control.TitleMouseMove += new global::System.Windows.Input.MouseEventHandler(this.OnObjectTitleMouseMove);
            control.TitleMouseUp += new global::System.Windows.Input.MouseButtonEventHandler(this.OnObjectTitleMouseUp);
            control.MouseDown += new global::System.Windows.Input.MouseButtonEventHandler(this.OnObjectMouseDown);
            control.SelectionChanging += new global::Morph.CSContracts.CancelObjectEventHandler(this.OnObjectSelectionChanging);
            control.SelectionChanged += new global::System.EventHandler(this.OnObjectSelectionChanged);
            control.Renaming += new global::ContentChangedHandler(this.OnObjectRenaming);
            control.Renamed += new global::System.EventHandler(this.OnObjectRenamed);
            control.LayoutChanged += new global::System.EventHandler(this.OnObjectLayoutChanged);
            global::Morph.Controls.Workspace.WorkspaceTableControl tableControl = (control as global::Morph.Controls.Workspace.WorkspaceTableControl);
            if ((tableControl != null))
            {
                tableControl.HScrollBarPreviewMouseDown += new global::System.Windows.Input.MouseButtonEventHandler(this.OnScrollBarPreviewMouseDown);
                tableControl.VScrollBarPreviewMouseDown += new global::System.Windows.Input.MouseButtonEventHandler(this.OnScrollBarPreviewMouseDown);
            }
            // With at least one object on the surface, the empty hint is updated to hide.
            this.UpdateEmptyHint(false);
        }
        /// <summary>
        /// Removes the control and its event subscriptions. If the removed control was selected,
        /// the selection is cleared through SelectObject, which raises SelectionChanged and
        /// reorders the group.
        /// </summary>
        public void DetachObject(global::Morph.Controls.Workspace.WorkspaceObjectControl control)
        {
            this.surface.Children.Remove(control);
            control.Workspace = null;
            control.TitleMouseDown -= new global::System.Windows.Input.MouseButtonEventHandler(this.OnObjectTitleMouseDown);
            control.TitleMouseMove -= new global::System.Windows.Input.MouseEventHandler(this.OnObjectTitleMouseMove);
            control.TitleMouseUp -= new global::System.Windows.Input.MouseButtonEventHandler(this.OnObjectTitleMouseUp);
            control.MouseDown -= new global::System.Windows.Input.MouseButtonEventHandler(this.OnObjectMouseDown);
            control.SelectionChanging -= new global::Morph.CSContracts.CancelObjectEventHandler(this.OnObjectSelectionChanging);
            control.SelectionChanged -= new global::System.EventHandler(this.OnObjectSelectionChanged);
            control.Renaming -= new global::ContentChangedHandler(this.OnObjectRenaming);
            control.Renamed -= new global::System.EventHandler(this.OnObjectRenamed);
            control.LayoutChanged -= new global::System.EventHandler(this.OnObjectLayoutChanged);
            global::Morph.Controls.Workspace.WorkspaceTableControl tableControl = (control as global::Morph.Controls.Workspace.WorkspaceTableControl);
            if ((tableControl != null))
            {
                tableControl.HScrollBarPreviewMouseDown -= new global::System.Windows.Input.MouseButtonEventHandler(this.OnScrollBarPreviewMouseDown);
                tableControl.VScrollBarPreviewMouseDown -= new global::System.Windows.Input.MouseButtonEventHandler(this.OnScrollBarPreviewMouseDown);
            }
            if ((control == this.selectedObject))
            {
                this.SelectObject(null);
            }
            this.UpdateEmptyHint(false);
        }
        public string GetSelectedTitle()
        {
            if ((this.selectedObject != null))
            {
                return this.selectedObject.Title;
            }
            return null;
        }
        public void SelectByTitle(string title)
        {
            // SingleOrDefault throws if two objects share the title. No match selects null, which
            // clears the selection.
            this.SelectObject(global::System.Linq.Enumerable.SingleOrDefault<global::Morph.Controls.Workspace.WorkspaceObjectControl>(this.GetObjects(), ((control) 
                                    => (control.Title == title))));
        }
        public global::Morph.CSContracts.ModelObject GetSelectedModelObject()
        {
            if ((this.selectedObject != null))
            {
                return this.selectedObject.ModelObject;
            }
            return null;
        }
        public void SelectModelObject(global::Morph.CSContracts.ModelObject modelObject)
        {
            this.SelectObject(this.FindObjectControl(modelObject));
        }
        public global::Morph.Controls.Workspace.WorkspaceObjectControl GetSelectedObject()
        {
            return this.selectedObject;
        }
        /// <summary>
        /// Central selection path. It sets each object's IsSelected flag, moves the selected
        /// control to the end of the surface children so it is drawn on top, brings it into view
        /// and focuses it, and lets layout.bsi run. It then rebuilds the group's ModelObjects in
        /// surface child order and raises SelectionChanged. Example: with children [A,B,C],
        /// selecting A gives children [B,C,A] and ModelObjects B, C, A.
        /// </summary>
        public void SelectObject(global::Morph.Controls.Workspace.WorkspaceObjectControl control)
        {
            // Selecting the object that is already selected returns before any of this, so no
            // event is raised.
            if ((this.selectedObject == control))
            {
                return;
            }
            this.selectedObject = control;
            this.GetObjects().ForEach(((item) 
                            => (item.IsSelected = (item == this.selectedObject))));
            if ((this.selectedObject != null))
            {
                // Remove followed by Add is what changes z-order, because Canvas draws children in
                // collection order.
                this.surface.Children.Remove(this.selectedObject);
                this.surface.Children.Add(this.selectedObject);
                this.selectedObject.BringIntoView();
                this.selectedObject.Focus();
            }
            this.layout.bsi();
            // A model object with no control on the surface gets IndexOf -1 and sorts first.
            // OrderBy is stable, so ties keep their previous order.
            global::System.Linq.IOrderedEnumerable<global::Morph.CSContracts.ModelObject> ordered = global::System.Linq.Enumerable.OrderBy(this.GetModelGroup().ModelObjects, ((modelObject) 
                            => this.surface.Children.IndexOf(this.FindObjectControl(modelObject))));
            this.GetModelGroup().ModelObjects = new global::Morph.CSContracts.ModelObjectCollection(this.GetModelGroup(), ordered);
            this.RaiseSelectionChanged();
        }
        public global::Morph.Controls.Workspace.WorkspaceTableControl GetSelectedTable()
        {
            return (this.selectedObject as global::Morph.Controls.Workspace.WorkspaceTableControl);
        }
        public void SelectTable(global::Morph.Controls.Workspace.WorkspaceTableControl table)
        {
            this.SelectObject(table);
        }
        public global::App.Views.ChartWorkspaceItem GetSelectedChart()
        {
            return (this.GetSelectedObject() as global::App.Views.ChartWorkspaceItem);
        }
        public void SelectChart(global::App.Views.ChartWorkspaceItem chart)
        {
            this.SelectObject(chart);
        }
        public global::WorkspaceCrossTableControl GetSelectedCrossTable()
        {
            return (this.GetSelectedObject() as global::WorkspaceCrossTableControl);
        }
        public void SelectCrossTable(global::WorkspaceCrossTableControl crossTable)
        {
            this.SelectObject(crossTable);
        }
        /// <summary>
        /// Each Get* method builds a new list from the surface children in child order, which is
        /// draw order with the selected object last. Changing the returned list does not change the
        /// surface.
        /// </summary>
        public global::System.Collections.Generic.List<global::Morph.Controls.Workspace.WorkspaceTableControl> GetTables()
        {
            return global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.OfType<global::Morph.Controls.Workspace.WorkspaceTableControl>(this.surface.Children));
        }
        public global::System.Collections.Generic.List<global::App.Views.ChartWorkspaceItem> GetCharts()
        {
            return global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.OfType<global::App.Views.ChartWorkspaceItem>(this.surface.Children));
        }
        public global::System.Collections.Generic.List<global::WorkspaceCrossTableControl> GetCrossTables()
        {
            return global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.OfType<global::WorkspaceCrossTableControl>(this.surface.Children));
        }
        public global::System.Collections.Generic.List<global::Morph.Controls.Workspace.WorkspaceObjectControl> GetObjects()
        {
            return global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.OfType<global::Morph.Controls.Workspace.WorkspaceObjectControl>(this.surface.Children));
        }
        /// <summary>
        /// FindTable and FindObjectControl use SingleOrDefault: they return null when there is no
        /// match and throw if two controls hold the same model item.
        /// </summary>
        public global::Morph.Controls.Workspace.WorkspaceTableControl FindTable(global::Morph.CSContracts.Table table)
        {
            return global::System.Linq.Enumerable.SingleOrDefault(this.GetTables(), ((control) 
                            => (control.Table == table)));
        }
        public global::Morph.Controls.Workspace.WorkspaceObjectControl FindObjectControl(global::Morph.CSContracts.ModelObject modelObject)
        {
            return global::System.Linq.Enumerable.SingleOrDefault(this.GetObjects(), ((control) 
                            => (control.ModelObject == modelObject)));
        }
        /// <summary>
        /// Refreshes only items whose action output is not valid. A table with no active action is
        /// always refreshed.
        /// </summary>
        public void RefreshActions()
        {
            foreach (global::Morph.Controls.Workspace.WorkspaceTableControl table in this.GetTables())
            {
                if (((table.ActiveAction == null) 
                            || (table.ActiveAction.IsOutputValid == false)))
                {
                    table.Refresh();
                }
            }
            foreach (global::WorkspaceCrossTableControl crossTable in this.GetCrossTables())
            {
                if ((crossTable.abot().Action.IsOutputValid == false))
                {
                    crossTable.Refresh();
                }
            }
            foreach (global::App.Views.ChartWorkspaceItem chart in this.GetCharts())
            {
                if ((chart.GetChart().Action.IsOutputValid == false))
                {
                    chart.Refresh();
                }
            }
        }
        public void CancelAllTitleEdits()
        {
            this.GetObjects().ForEach(((control) 
                            => control.CancelEditingTitle()));
        }
        /// <summary>
        /// Stops at the first control that refuses its edit, so controls after it are left still
        /// editing. Returns true only when every control accepts, which includes the case of no
        /// controls.
        /// </summary>
        public bool AcceptAllTitleEdits()
        {
            foreach (global::Morph.Controls.Workspace.WorkspaceObjectControl control in this.GetObjects())
            {
                if ((control.AcceptEditingTitle() == false))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Cycles the selection through the group's ModelObjects order, which SelectObject keeps in
        /// draw order. With nothing selected it picks the first object, from the last object it
        /// wraps to the first, and a lone selected object stays selected. Example with three
        /// objects: index 1 moves to 2, and index 2 moves to 0.
        /// </summary>
        public void SelectNextObject()
        {
            if ((this.GetSelectedModelObject() == null))
            {
                if ((this.GetModelGroup().ModelObjects.Count > 0))
                {
                    this.SelectModelObject(this.GetModelGroup().ModelObjects[0]);
                }
            }
            else
            {
                if ((this.GetModelGroup().ModelObjects.Count > 1))
                {
                    int index = this.GetModelGroup().ModelObjects.IndexOf(this.GetSelectedModelObject());
                    if ((index < (this.GetModelGroup().ModelObjects.Count - 1)))
                    {
                        this.SelectModelObject(this.GetModelGroup().ModelObjects[index + 1]);
                    }
                    else
                    {
                        this.SelectModelObject(this.GetModelGroup().ModelObjects[0]);
                    }
                }
            }
        }
        public global::Morph.FSContracts.Cell GetActiveCell()
        {
            if ((this.GetSelectedTable() != null))
            {
                return this.GetSelectedTable().ActiveCell;
            }
            return null;
        }
        public string GetParentTitle()
        {
            if ((this.GetParentTab() != null))
            {
                return this.GetParentTab().Title;
            }
            return null;
        }
        /// <summary>
        /// Searches up from this control for a ModuleViewState. Callers in this class check the
        /// result for null.
        /// </summary>
        public global::ModuleViewState GetParentWorkspace()
        {
            return global::Morph.CSContracts.Util.WpfUtil.FindParentByType<global::ModuleViewState>(this);
        }
        /// <summary>
        /// Only the direct Parent is checked, so a WorkspaceTab is found only when this control is
        /// its immediate child.
        /// </summary>
        public global::WorkspaceTab GetParentTab()
        {
            return (this.Parent as global::WorkspaceTab);
        }
        public global::Morph.CSContracts.Module GetModule()
        {
            return this.GetModelGroup().Module;
        }
        /// <summary>
        /// Opens the context menu resource after enabling or disabling three of its items, found by
        /// name, from ackd(), achr() and ackj() on the model.
        /// </summary>
        private void ShowContextMenu()
        {
            global::System.Windows.Controls.ContextMenu menu = ((global::System.Windows.Controls.ContextMenu)(this.FindResource(global::ResourceStrings.bcp(1620426849))));
            ((global::System.Windows.Controls.MenuItem)(global::System.Windows.LogicalTreeHelper.FindLogicalNode(menu, global::ResourceStrings.bcp(1620426773)))).IsEnabled = this.GetWorkspaceModel().ackd();
            ((global::System.Windows.Controls.MenuItem)(global::System.Windows.LogicalTreeHelper.FindLogicalNode(menu, global::ResourceStrings.bcp(1620426756)))).IsEnabled = this.GetWorkspaceModel().achr();
            ((global::System.Windows.Controls.MenuItem)(global::System.Windows.LogicalTreeHelper.FindLogicalNode(menu, global::ResourceStrings.bcp(1620426795)))).IsEnabled = this.GetWorkspaceModel().ackj();
            menu.IsOpen = true;
        }
        private void OnContextMenuCommandClick(object sender, global::System.Windows.RoutedEventArgs args)
        {
            this.GetWorkspaceModel().acee().xwh();
        }
        private void OnContextMenuOptionClick(object sender, global::System.Windows.RoutedEventArgs args)
        {
            this.GetWorkspaceModel().acev(true);
        }
        public global::Morph.Controls.Workspace.WorkspaceObjectControl GetMaximizedObject()
        {
            return this.maximizedObject;
        }
        private void SetMaximizedObject(global::Morph.Controls.Workspace.WorkspaceObjectControl control)
        {
            this.maximizedObject = control;
        }
        public bool IsMaximized()
        {
            return (this.GetMaximizedObject() != null);
        }
        /// <summary>
        /// Maximizing takes the selected object, marks it Maximized, pins it at 0,0 sized to the
        /// scroll viewer, hides its border, hides all other objects, disables scrolling and then
        /// runs layout.bsl. Restoring reverses this using wasMinimized and the model's Width, Left
        /// and Top, then requests a refresh. Maximizing with nothing selected, or restoring when
        /// nothing is maximized, does nothing.
        /// </summary>
        public void SetMaximized(bool maximize)
        {
            if (maximize)
            {
                if ((this.selectedObject == null))
                {
                    return;
                }
                this.SetMaximizedObject(this.selectedObject);
                // Recorded before State is overwritten, because State alone could no longer tell
                // after this.
                this.wasMinimized = (this.GetMaximizedObject().State == global::Morph.CSContracts.ModelObjectState.Minimized);
                this.GetMaximizedObject().State = global::Morph.CSContracts.ModelObjectState.Maximized;
                this.scrollViewer.HorizontalScrollBarVisibility = global::System.Windows.Controls.ScrollBarVisibility.Disabled;
                this.scrollViewer.VerticalScrollBarVisibility = global::System.Windows.Controls.ScrollBarVisibility.Disabled;
                global::System.Windows.Controls.Canvas.SetLeft(this.GetMaximizedObject(), 0);
                global::System.Windows.Controls.Canvas.SetTop(this.GetMaximizedObject(), 0);
                this.GetMaximizedObject().HideBorder();
                // After this, the size follows scrollViewer through the SizeChanged handler that
                // checks IsMaximized.
                this.GetMaximizedObject().Width = this.scrollViewer.ActualWidth;
                this.GetMaximizedObject().Height = this.scrollViewer.ActualHeight;
                bool visible = false;
                global::System.Windows.UIElement[] others = global::System.Linq.Enumerable.ToArray(global::System.Linq.Enumerable.Except(this.GetObjects(), new global::Morph.Controls.Workspace.WorkspaceObjectControl[] {
                                this.GetMaximizedObject()}));
                global::Morph.CSContracts.Util.WpfUtil.SetVisibility(visible, others);
                this.layout.bsl();
                this.GetMaximizedObject().Focus();
            }
            else
            {
                if ((this.GetMaximizedObject() == null))
                {
                    return;
                }
                // Only Width and position are restored from the model in this branch; Height is
                // not set here.
                this.GetMaximizedObject().State = (this.wasMinimized ? global::Morph.CSContracts.ModelObjectState.Minimized : global::Morph.CSContracts.ModelObjectState.Normal);
                this.GetMaximizedObject().Width = this.GetMaximizedObject().ModelObject.Width;
                global::System.Windows.Controls.Canvas.SetLeft(this.GetMaximizedObject(), this.GetMaximizedObject().ModelObject.Left);
                global::System.Windows.Controls.Canvas.SetTop(this.GetMaximizedObject(), this.GetMaximizedObject().ModelObject.Top);
                this.scrollViewer.HorizontalScrollBarVisibility = global::System.Windows.Controls.ScrollBarVisibility.Auto;
                this.scrollViewer.VerticalScrollBarVisibility = global::System.Windows.Controls.ScrollBarVisibility.Auto;
                bool visible = true;
                global::System.Windows.UIElement[] others = global::System.Linq.Enumerable.ToArray(global::System.Linq.Enumerable.Except(this.GetObjects(), new global::Morph.Controls.Workspace.WorkspaceObjectControl[] {
                                this.GetMaximizedObject()}));
                global::Morph.CSContracts.Util.WpfUtil.SetVisibility(visible, others);
                this.GetMaximizedObject().ShowBorder();
                // Cleared before RequestRefresh, which returns early while any object is
                // maximized.
                this.SetMaximizedObject(null);
                this.RequestRefresh();
            }
        }
        /// <summary>
        /// True if any object is not minimized, and false for an empty workspace.
        /// HasCollapsedObjects below tests the opposite state the same way.
        /// </summary>
        public bool HasActiveObjects()
        {
            return global::System.Linq.Enumerable.Any(this.GetObjects(), ((control) 
                            => (control.State != global::Morph.CSContracts.ModelObjectState.Minimized)));
        }
        public bool HasCollapsedObjects()
        {
            return global::System.Linq.Enumerable.Any(this.GetObjects(), ((control) 
                            => (control.State == global::Morph.CSContracts.ModelObjectState.Minimized)));
        }
        /// <summary>
        /// Sets State on every object without requesting a layout refresh; ExpandAllObjects does
        /// the same with Normal.
        /// </summary>
        public void CollapseAllObjects()
        {
            this.GetObjects().ForEach(((control) 
                            => (control.State = global::Morph.CSContracts.ModelObjectState.Minimized)));
        }
        public void ExpandAllObjects()
        {
            this.GetObjects().ForEach(((control) 
                            => (control.State = global::Morph.CSContracts.ModelObjectState.Normal)));
        }
        /// <summary>
        /// Shows a single drop adorner with an image and/or text, and hides the empty hint while it
        /// is shown. A call while an adorner is already shown, or with neither image nor text, does
        /// nothing.
        /// </summary>
        public void ShowDropHint(global::System.Windows.Media.ImageSource image, string text)
        {
            if ((this.dropAdorner == null))
            {
                if (((image != null) 
                            || (string.IsNullOrEmpty(text) == false)))
                {
                    this.UpdateEmptyHint(true);
                    this.dropAdorner = new global::DropAdorner(this, image, text, true);
                    global::System.Windows.Documents.AdornerLayer.GetAdornerLayer(this).Add(this.dropAdorner);
                }
            }
        }
        /// <summary>
        /// Removes the adorner, if one is shown, and recomputes the empty hint with no drop hint.
        /// </summary>
        public void HideDropHint()
        {
            if ((this.dropAdorner != null))
            {
                global::System.Windows.Documents.AdornerLayer.GetAdornerLayer(this).Remove(this.dropAdorner);
                this.dropAdorner = null;
                this.UpdateEmptyHint(false);
            }
        }
        /// <summary>
        /// When the point is over empty surface, sets the highlight background and, once, adds a
        /// dashed rectangle covering the visible scroll area at the current scroll offsets. Points
        /// over an object leave the surface as it is. The rectangle is not added while the viewport
        /// has zero size.
        /// </summary>
        private void HighlightDropTarget(global::System.Windows.Point point)
        {
            if ((this.FindObjectAt(point) == null))
            {
                this.surface.Background = ((global::System.Windows.Media.Brush)(this.FindResource(global::ResourceStrings.bcp(1620417980))));
                if (((this.dropRectangle.Parent == null) 
                            && ((this.scrollViewer.ViewportWidth > 0) 
                            && (this.scrollViewer.ViewportHeight > 0))))
                {
                    this.dropRectangle.Width = this.scrollViewer.ViewportWidth;
                    this.dropRectangle.Height = this.scrollViewer.ViewportHeight;
                    this.surface.Children.Add(this.dropRectangle);
                    global::System.Windows.Controls.Canvas.SetLeft(this.dropRectangle, this.scrollViewer.HorizontalOffset);
                    global::System.Windows.Controls.Canvas.SetTop(this.dropRectangle, this.scrollViewer.VerticalOffset);
                }
            }
        }
        /// <summary>
        /// Restores the normal background and removes the dashed rectangle if it was added.
        /// </summary>
        private void ClearDropTarget()
        {
            this.surface.Background = ((global::System.Windows.Media.Brush)(this.FindResource(global::ResourceStrings.bcp(1620323185))));
            if ((this.dropRectangle.Parent != null))
            {
                this.surface.Children.Remove(this.dropRectangle);
            }
        }
        /// <summary>
        /// The empty hint is visible only when no drop hint is shown and CollectionHelper.beb on
        /// the current object list returns false.
        /// </summary>
        private void UpdateEmptyHint(bool dropHintShown)
        {
            global::Morph.CSContracts.Util.WpfUtil.SetVisibility(((dropHintShown == false) 
                            && (global::CollectionHelper.beb<global::Morph.Controls.Workspace.WorkspaceObjectControl>(this.GetObjects()) == false)), new global::System.Windows.UIElement[] {
                        this.emptyHintText});
        }
        /// <summary>
        /// Drag event handler. For a drag carrying a list of ActionBase it clears the drop-target
        /// highlight; for any other data it removes the drop hint. The event is always marked
        /// handled.
        /// </summary>
        private void dje_zT35PTT9AGASMLJH2U6AGA_ejd(object sender, global::System.Windows.DragEventArgs args)
        {
            if (args.Data.GetDataPresent(typeof(global::System.Collections.Generic.List<global::Morph.CSContracts.Actions.ActionBase>)))
            {
                this.ClearDropTarget();
            }
            else
            {
                this.HideDropHint();
            }
            args.Handled = true;
        }
        /// <summary>
        /// Shows or hides the action drop zone on every table except exceptTable. Passing null
        /// removes nothing from the set, so every table is affected.
        /// </summary>
        public void ShowDropZones(bool show, global::Morph.Controls.Workspace.WorkspaceTableControl exceptTable)
        {
            bool visible = show;
            global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.Except(this.GetTables(), new global::Morph.Controls.Workspace.WorkspaceTableControl[] {
                                exceptTable})).ForEach(((table) 
                            => table.ShowActionDropZone(visible)));
        }
        public void HideDropZones()
        {
            this.GetTables().ForEach(((table) 
                            => table.HideActionDropZone()));
        }
        /// <summary>
        /// Runs layout.bsc straight away only when this control is visible and its tab is the
        /// selected item of the parent ModuleViewState. Otherwise it sets needsRefresh, so the next
        /// visibility change schedules the pass. Nothing happens while an object is maximized.
        /// </summary>
        public void RequestRefresh()
        {
            if (this.IsMaximized())
            {
                return;
            }
            bool isActiveTab = ((this.GetParentWorkspace() != null) 
                        && ((this.GetParentTab() != null) 
                        && (this.GetParentWorkspace().SelectedItem == this.GetParentTab())));
            if ((this.IsVisible && isActiveTab))
            {
                this.layout.bsc();
            }
            else
            {
                this.needsRefresh = true;
            }
        }
        /// <summary>
        /// Queues the pass at Render priority instead of running it inline, and clears needsRefresh
        /// straight away so repeated visibility changes queue at most one pass. The check is
        /// skipped while workspaceModel.ackw() is true, leaving the flag set.
        /// </summary>
        private void RefreshIfNeeded()
        {
            if (((this.IsVisible && this.needsRefresh) 
                        && (this.workspaceModel.ackw() == false)))
            {
                this.Dispatcher.BeginInvoke(new global::System.Action(this.PerformRefresh), global::System.Windows.Threading.DispatcherPriority.Render, null);
                this.needsRefresh = false;
            }
        }
        /// <summary>
        /// UpdateLayout runs first, so positions and actual sizes are current before layout.bsh
        /// reads them.
        /// </summary>
        public void RefreshLayout()
        {
            this.UpdateLayout();
            this.layout.bsh();
        }
        public void UpdateObjectLayout(global::HitObject hit)
        {
            this.layout.bsj(hit);
        }
        /// <summary>
        /// Adds a handler without a lock: it combines with a snapshot of the delegate and retries
        /// if another thread replaced the delegate in between. The Add and Remove methods below use
        /// the same compare-and-swap loop.
        /// </summary>
        public void AddSelectionChangingHandler(global::Morph.CSContracts.CancelObjectEventHandler handler)
        {
            global::Morph.CSContracts.CancelObjectEventHandler current = this.selectionChanging;
            global::Morph.CSContracts.CancelObjectEventHandler original;
            do
            {
                original = current;
                global::Morph.CSContracts.CancelObjectEventHandler combined = ((global::Morph.CSContracts.CancelObjectEventHandler)(global::System.Delegate.Combine(original, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.selectionChanging, combined, original);
            }
            while ((current != original));
        }
        /// <summary>
        /// Same loop as the add, using Delegate.Remove; removing a handler that is not subscribed
        /// leaves the delegate unchanged.
        /// </summary>
        public void RemoveSelectionChangingHandler(global::Morph.CSContracts.CancelObjectEventHandler handler)
        {
            global::Morph.CSContracts.CancelObjectEventHandler current = this.selectionChanging;
            global::Morph.CSContracts.CancelObjectEventHandler original;
            do
            {
                original = current;
                global::Morph.CSContracts.CancelObjectEventHandler combined = ((global::Morph.CSContracts.CancelObjectEventHandler)(global::System.Delegate.Remove(original, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.selectionChanging, combined, original);
            }
            while ((current != original));
        }
        public void AddSelectionChangedHandler(global::System.EventHandler handler)
        {
            global::System.EventHandler current = this.selectionChanged;
            global::System.EventHandler original;
            do
            {
                original = current;
                global::System.EventHandler combined = ((global::System.EventHandler)(global::System.Delegate.Combine(original, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.selectionChanged, combined, original);
            }
            while ((current != original));
        }
        public void RemoveSelectionChangedHandler(global::System.EventHandler handler)
        {
            global::System.EventHandler current = this.selectionChanged;
            global::System.EventHandler original;
            do
            {
                original = current;
                global::System.EventHandler combined = ((global::System.EventHandler)(global::System.Delegate.Remove(original, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.selectionChanged, combined, original);
            }
            while ((current != original));
        }
        public void AddRenamingHandler(global::ContentChangedHandler handler)
        {
            global::ContentChangedHandler current = this.renaming;
            global::ContentChangedHandler original;
            do
            {
                original = current;
                global::ContentChangedHandler combined = ((global::ContentChangedHandler)(global::System.Delegate.Combine(original, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.renaming, combined, original);
            }
            while ((current != original));
        }
        public void RemoveRenamingHandler(global::ContentChangedHandler handler)
        {
            global::ContentChangedHandler current = this.renaming;
            global::ContentChangedHandler original;
            do
            {
                original = current;
                global::ContentChangedHandler combined = ((global::ContentChangedHandler)(global::System.Delegate.Remove(original, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.renaming, combined, original);
            }
            while ((current != original));
        }
        public void AddRenamedHandler(global::System.EventHandler handler)
        {
            global::System.EventHandler current = this.renamed;
            global::System.EventHandler original;
            do
            {
                original = current;
                global::System.EventHandler combined = ((global::System.EventHandler)(global::System.Delegate.Combine(original, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.renamed, combined, original);
            }
            while ((current != original));
        }
        public void RemoveRenamedHandler(global::System.EventHandler handler)
        {
            global::System.EventHandler current = this.renamed;
            global::System.EventHandler original;
            do
            {
                original = current;
                global::System.EventHandler combined = ((global::System.EventHandler)(global::System.Delegate.Remove(original, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.renamed, combined, original);
            }
            while ((current != original));
        }
        public void AddLayoutChangedHandler(global::ContextEventHandler handler)
        {
            global::ContextEventHandler current = this.layoutChanged;
            global::ContextEventHandler original;
            do
            {
                original = current;
                global::ContextEventHandler combined = ((global::ContextEventHandler)(global::System.Delegate.Combine(original, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.layoutChanged, combined, original);
            }
            while ((current != original));
        }
        public void RemoveLayoutChangedHandler(global::ContextEventHandler handler)
        {
            global::ContextEventHandler current = this.layoutChanged;
            global::ContextEventHandler original;
            do
            {
                original = current;
                global::ContextEventHandler combined = ((global::ContextEventHandler)(global::System.Delegate.Remove(original, handler)));
                current = global::System.Threading.Interlocked.CompareExchange(ref this.layoutChanged, combined, original);
            }
            while ((current != original));
        }
        /// <summary>
        /// Each Raise method copies the delegate to a local first, so a removal between the null
        /// check and the call cannot turn it null.
        /// </summary>
        protected void RaiseSelectionChanging(global::Morph.CSContracts.CancelObjectEventArgs args)
        {
            global::Morph.CSContracts.CancelObjectEventHandler handler = this.selectionChanging;
            handler?.Invoke(this, args);
        }
        protected void RaiseSelectionChanged()
        {
            global::System.EventHandler handler = this.selectionChanged;
            handler?.Invoke(this, global::System.EventArgs.Empty);
        }
        protected void RaiseRenaming(object sender, global::ChangeEventArgs args)
        {
            global::ContentChangedHandler handler = this.renaming;
            handler?.Invoke(sender, args);
        }
        protected void RaiseRenamed(object sender)
        {
            global::System.EventHandler handler = this.renamed;
            handler?.Invoke(sender, global::System.EventArgs.Empty);
        }
        protected void RaiseLayoutChanged(global::ContextEventArgs args)
        {
            global::ContextEventHandler handler = this.layoutChanged;
            handler?.Invoke(this, args);
        }
        /// <summary>
        /// contentLoaded makes repeated calls do nothing. LoadComponent builds the markup for this
        /// control and calls Connect for each connected element.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri(global::ResourceStrings.bcp(1620427229), global::System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        /// <summary>
        /// Lets the markup loader bind event handlers to methods of this instance by name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal global::System.Delegate CreateHandler(global::System.Type delegateType, string handler)
        {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        /// <summary>
        /// Connect maps ids 1 to 4 to the context menu item clicks and ids 5 to 7 to the named
        /// elements. Any other id only sets contentLoaded.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                // Menu item 1 passes the current mouse position over the surface to acke() on the
                // model.
                case 1:
                    ((global::System.Windows.Controls.MenuItem)(target)).Click += delegate(object sender, global::System.Windows.RoutedEventArgs args)
                    {
                        this.GetWorkspaceModel().acke(global::System.Windows.Input.Mouse.GetPosition(this.surface));
                    };

                    break;
                case 2:
                    ((global::System.Windows.Controls.MenuItem)(target)).Click += new global::System.Windows.RoutedEventHandler(this.OnContextMenuCommandClick);

                    break;
                case 3:
                    ((global::System.Windows.Controls.MenuItem)(target)).Click += delegate(object sender, global::System.Windows.RoutedEventArgs args)
                    {
                        this.GetWorkspaceModel().ackk();
                    };

                    break;
                case 4:
                    ((global::System.Windows.Controls.MenuItem)(target)).Click += new global::System.Windows.RoutedEventHandler(this.OnContextMenuOptionClick);

                    break;
                case 5:
                    this.scrollViewer = ((global::App.Views.CollapsiblePanel)(target));
                    break;
                case 6:
                    this.surface = ((global::App.Views.ConditionCanvas)(target));
                    break;
                case 7:
                    this.emptyHintText = ((global::System.Windows.Controls.TextBlock)(target));
                    break;
                default:
                    this.contentLoaded = true;
                    break;
            }
        }
        /// <summary>
        /// Both showing and hiding call RefreshIfNeeded, which itself requires IsVisible before it
        /// schedules anything.
        /// </summary>
        private void OnIsVisibleChanged(object sender, global::System.Windows.DependencyPropertyChangedEventArgs args)
        {
            this.RefreshIfNeeded();
        }
        /// <summary>
        /// The layout.bsc pass queued by RefreshIfNeeded.
        /// </summary>
        private void PerformRefresh()
        {
            this.layout.bsc();
        }
    }
}
