/*
 * Hosts a group's model objects (tables, charts and cross tables) as child controls on a canvas,
 * and handles the mouse work on them: dragging by the title, resizing by the edges, selecting, and
 * clearing the selection on empty space. A move or resize starts in a mouse-down handler that
 * records start points and a grid step. Mouse-move handlers then write each new position and size
 * to both the canvas and the model object. The operation ends on mouse-up or when the application
 * loses activation. Selection flows through SelectedObjectControl, which restacks the canvas
 * children, reorders the group's model objects to match, and refreshes connectors and derive pins.
 * Connectors come from a ConnectorManager that exists only once WorkArea is set, and they are
 * deferred while the control is hidden or its tab is not selected.
 */
using Editors;
using Morph.Connectors;
using Morph.Controls.WorkArea;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Morph.Controls.Workspace
{
    /// <summary>
    /// Interaction logic for WorkspaceControl.xaml
    /// </summary>
    internal partial class WorkspaceControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Half-width, in device-independent pixels, of the band around each edge of an object
        /// control that counts as a resize handle. For example, an edge at x=100 can be grabbed
        /// anywhere from about 95 to 105.
        /// </summary>
        private const double ResizeOffset = 5;
        /// <summary>
        /// Grid step used while Shift is held during a move or resize. Otherwise the step is 1, so
        /// positions follow the mouse pixel by pixel.
        /// </summary>
        public const int LargeGridStep = 19;         // Use a prime number so there is no overlap with actual values.

        /// <summary>
        /// Current drag state. It is read and written through the MouseOperation property so that
        /// scroll panning stays in step with it.
        /// </summary>
        private MouseOperation _mouseOperation = MouseOperation.None;
        /// <summary>
        /// Which edge or corner is being dragged during a resize. It is reset to None on mouse-up
        /// and when the operation is cancelled.
        /// </summary>
        private ResizeMode2 _resizeMode = ResizeMode2.None;
        /// <summary>
        /// Mouse position where a title drag began, in this control's coordinates rather than the
        /// object's, so the delta stays stable while the object itself moves. It is null when no
        /// move is in progress.
        /// </summary>
        private Point? _ptStartMove;
        /// <summary>
        /// Canvas left and top of the dragged control when the move began. The new position is this
        /// value plus the mouse delta.
        /// </summary>
        private Point? _ptStartPos;
        /// <summary>
        /// Set by a mouse-down on the canvas and cleared on every mouse-up. A release on empty
        /// space clears the selection only when the press also happened on the canvas.
        /// </summary>
        private bool _wasMouseDownOnCanvas;
        /// <summary>
        /// Snap step for the current move or resize, either 1 or LargeGridStep. It is chosen from
        /// Shift at mouse-down and switched by the Shift key handlers while an operation runs.
        /// </summary>
        private int _gridStep;
        private WorkspaceObjectControl _selectedObjectControl;
        private WorkAreaControl _workArea;
        private readonly DerivePinManager _derivePinManager;
        /// <summary>
        /// Remembers whether the control entered analysis mode minimized, so leaving analysis mode
        /// can put it back to Minimized instead of Normal.
        /// </summary>
        private bool _wasObjectControlMainimizedBeforeMaximizedMode;
        /// <summary>
        /// The drag-drop adorner currently on the adorner layer, or null. AddDragDropAdorner adds
        /// one only when this is null.
        /// </summary>
        private DragDropAdorner _dragDropAdorner;
        /// <summary>
        /// Dashed outline that is added to the canvas over the visible viewport while something is
        /// dragged over empty space, and removed when the drag leaves.
        /// </summary>
        private readonly Rectangle _rectDrop;
        /// <summary>
        /// Created only when WorkArea is assigned. Until then this field is null, and every member
        /// that uses it depends on WorkArea having been set first.
        /// </summary>
        private ConnectorManager _connectorManager;
        /// <summary>
        /// Starts true so the connectors are built the first time the control becomes visible. It
        /// is set again when CreateConnectors is called while the control is hidden or its tab is
        /// inactive.
        /// </summary>
        private bool _needCreateConnectors = true;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="WorkspaceControl"/> is initially
        /// shown.
        /// </summary>
        /// <value>
        ///   <c>true</c> if initially shown; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitiallyShown { get; set; }

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        /// <value>
        /// The group.
        /// </value>
        public Group Group { get; set; }

        /// <summary>
        /// Gets or sets the work area.
        /// </summary>
        /// <value>
        /// The work area.
        /// </value>
        public WorkAreaControl WorkArea
        {
            get { return _workArea; }
            set
            {
                _workArea = value;
                // Each assignment builds a fresh ConnectorManager bound to this control, its
                // canvas and the new work area.
                _connectorManager = new ConnectorManager(this, canvas, WorkArea);
            }
        }

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceControl"/> class.
        /// </summary>
        public WorkspaceControl()
        {
            InitializeComponent();
            // Connectors that were postponed while the control was hidden are built when it
            // becomes visible.
            IsVisibleChanged += (sender, e) => CreateConnectorsOnShow();

            // If we switch to another application, cancel any pending mouse operations.
            Loaded += (sender, e) =>
            {
                // Unsubscribing first keeps a single handler attached when Loaded fires more than
                // once, as it does when the control is removed from and re-added to the visual
                // tree.
                Application.Current.Deactivated -= Application_Deactivated;
                Application.Current.Deactivated += Application_Deactivated;
            };
            // Detaching on unload keeps the application-wide Deactivated event from holding on to
            // this control after it leaves the tree.
            Unloaded += (sender, e) => Application.Current.Deactivated -= Application_Deactivated;

            // Built once here and reused by HighlightCanvasOnDrag. Its stroke is looked up as a
            // resource, so this must come after InitializeComponent.
            _rectDrop = new Rectangle
            {
                Stroke = (Brush)FindResource("C"),
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection(new[] { 3.0, 3.0 })
            };

            // Unlike the connector manager, this is created in the parameterless constructor.
            // Derive pin lookups in the canvas handlers therefore work even before WorkArea is
            // set.
            _derivePinManager = new DerivePinManager(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceControl" /> class.
        /// </summary>
        /// <param name="workArea">The workArea.</param>
        /// <param name="tab">The tab.</param>
        public WorkspaceControl(WorkAreaControl workArea, Group tab)
        : this()
        {
            // Assigning through the property, not the field, is what creates the connector
            // manager.
            WorkArea = workArea;
            Group = tab;
        }

        #endregion Constructors

        #region ObjectControl events

        /// <summary>
        /// Starts a title-bar move. It adjusts the selection first. Then, unless the title is being
        /// edited or analysis mode is on, it captures the mouse and records the start point, start
        /// position and grid step for objectControl_TitleMouseMove.
        /// </summary>
        private void objectControl_TitleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press with the left button held does anything. Everything below assumes a
            // left-button drag.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return; // E.g. Pressing right-mouse button while dragging has a weird effect.
            }

            var objCtl = (WorkspaceObjectControl)sender;

            // If an active table control was already selected and its header is clicked again with no columns selected
            // and no cells selected in a visible action, then consider the Title as selected instead.
            if (objCtl is WorkspaceTableControl)
            {
                // For table controls the result depends on what is already selected. If another
                // table is selected, or this table has an active action or columns selected, this
                // control becomes the selection and the action selection is cleared. If no table
                // is selected, or this table is selected with nothing inside it selected, only the
                // sidebar switches to project mode.
                if (SelectedTableControl != null && (SelectedTableControl != objCtl ||
                    SelectedTableControl.IsActiveActionSelected || SelectedTableControl.HasSelectedColumns))
                {
                    SelectedObjectControl = objCtl;
                    // SelectedTableControl now returns objCtl, so this clears the active action
                    // flag on the table that was just clicked.
                    SelectedTableControl.IsActiveActionSelected = false;
                }
                else
                {
                    WorkArea.SideBar.SetProjectMode();
                }
            }
            else
            {
                SelectedObjectControl = objCtl;
                WorkArea.SideBar.SetProjectMode();   // After clicking the header of a table control, and then on 
            }                                       // another control, the sidebar was erroneously showing actions mode.

            // The selection still changes while a title is being edited, but no move begins, so
            // the mouse stays with the title editor.
            if (objCtl.IsEditingTitle)
            {
                return;
            }

            // In analysis mode the maximized control is pinned at the origin, so dragging it is
            // not started.
            if (AnalysisMode)
            {
                return;
            }

            // Capturing keeps move events coming to the title even when the pointer outruns the
            // control.
            objCtl.CaptureMouseOnTitle();
            _ptStartMove = objCtl.TranslatePoint(e.GetPosition(objCtl), this);
            _ptStartPos = new Point(Canvas.GetLeft(objCtl), Canvas.GetTop(objCtl));
            // Holding Shift at press time snaps to the large grid. The Shift key handlers can
            // switch the step in mid-drag.
            _gridStep = Keyboard.Modifiers == ModifierKeys.Shift ? LargeGridStep : 1;
            // Setting the operation through the property also turns off panning for the scroll
            // viewer.
            MouseOperation = MouseOperation.Move;

            // Redraws so canvas_Render can show or hide the grid dots for the new state.
            canvas.InvalidateVisual();
        }

        /// <summary>
        /// Moves the captured control so its top-left corner shifts by the same delta the mouse has
        /// moved since the press. The result is snapped to the grid step, kept non-negative, and
        /// written to both the canvas and the model object.
        /// </summary>
        private void objectControl_TitleMouseMove(object sender, MouseEventArgs e)
        {
            // This check also protects _ptStartMove and _ptStartPos, which are set only when a
            // move has started.
            if (MouseOperation != MouseOperation.Move)
            {
                return;
            }

            var objCtl = (WorkspaceObjectControl)sender;
            Point pt = objCtl.TranslatePoint(e.GetPosition(objCtl), this);

            // Bound drag to workspace canvas - restrict negative XY movement
            if (pt.X < 0)
            {
                pt.X = 0;
            }
            if (pt.Y < 0)
            {
                pt.Y = 0;
            }

            // Worked example with step 1: mouse starts at (120, 80), control at (100, 50), mouse
            // now at (135, 70). The delta is (15, -10), so the control goes to (115, 40).
            int newX = (int)pt.X;
            int moveDeltaX = newX - (int)_ptStartMove.Value.X;
            int newLeft = (int)_ptStartPos.Value.X + moveDeltaX;
            // Snapping is applied after the delta, so the object's edge lands on the grid, not the
            // mouse pointer.
            newLeft = (int)ActionVisualState.MakeMultipleOf(newLeft, _gridStep);
            if (newLeft < 0)
            {
                newLeft = 0;
            }

            int newY = (int)pt.Y;
            int moveDeltaY = newY - (int)_ptStartMove.Value.Y;
            int newTop = (int)_ptStartPos.Value.Y + moveDeltaY;
            newTop = (int)ActionVisualState.MakeMultipleOf(newTop, _gridStep);
            if (newTop < 0)
            {
                newTop = 0;
            }

            // Returns early when snapping leaves the position unchanged. With the large grid this
            // is common, because most mouse moves stay inside one cell.
            if (Canvas.GetLeft(objCtl) == newLeft && Canvas.GetTop(objCtl) == newTop)
            {
                return;
            }

            bool xWithinGridBoundaries = false;
            bool yWithinGridBoundaries = false;

            // Test whether new position stays within 1 grid boundary of the original position.
            double remainderX = objCtl.ModelObject.Left % _gridStep;
            // An object whose left edge is not a multiple of the step stays put until the drag
            // reaches a neighbouring grid line. Example with step 19 and Left 40: the remainder is
            // 2, so deltas from about -2 to 17 leave Left at 40. With step 1 and whole-number
            // positions the remainder is 0, and this check never applies.
            if (remainderX > 0 && Morph.CSContracts.Util.NumberUtil.IsBetween(moveDeltaX, -remainderX, _gridStep - remainderX))
            {
                xWithinGridBoundaries = true;
            }

            double remainderY = objCtl.ModelObject.Top % _gridStep;
            if (remainderY > 0 && Morph.CSContracts.Util.NumberUtil.IsBetween(moveDeltaY, -remainderY, _gridStep - remainderY))
            {
                yWithinGridBoundaries = true;
            }

            // Each axis is written only when it left its cell. A horizontal drag therefore does
            // not disturb an off-grid top, and the reverse.
            if (!xWithinGridBoundaries)
            {
                Canvas.SetLeft(objCtl, newLeft);
                objCtl.ModelObject.Left = newLeft;
            }

            if (!yWithinGridBoundaries)
            {
                Canvas.SetTop(objCtl, newTop);
                objCtl.ModelObject.Top = newTop;
            }

            // Connectors and derive pins follow the moved control, and the project is flagged as
            // changed.
            UpdateConnectors();
            WorkArea.Project.IsChanged = true;
        }

        /// <summary>
        /// Ends a title move. It releases the title capture, clears both start points and
        /// remeasures the canvas after the positions changed. It then clears the operation, which
        /// re-enables panning, and redraws to remove the grid dots.
        /// </summary>
        private void objectControl_TitleMouseUp(object sender, MouseButtonEventArgs e)
        {
            ((WorkspaceObjectControl)sender).ReleaseMouseCaptureOnTitle();
            _ptStartMove = null;
            _ptStartPos = null;
            canvas.InvalidateMeasure();

            MouseOperation = MouseOperation.None;
            canvas.InvalidateVisual();
        }

        /// <summary>
        /// Any press that reaches an object control selects it.
        /// </summary>
        private void objectControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var objCtl = (WorkspaceObjectControl)sender;
            SelectedObjectControl = objCtl;
        }

        /// <summary>
        /// A click on a table's scrollbar first asks SelectionChanging listeners. If one cancels,
        /// the press is marked handled and the table is not selected. When the table is already
        /// selected, that question is skipped.
        /// </summary>
        private void objectControl_ScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (SelectedObjectControl == sender)
            {
                return; // Do not change this check. Otherwise the ActivePanel will not show up when clicking the local vertical scrollbar.
            }

            // The scrollbar's sender becomes the target object in the event data, so listeners see
            // which control would be selected.
            var ce = new CancelObjectEventArgs(sender);
            OnSelectionChanging(ce);
            e.Handled = ce.Cancel;

            if (!e.Handled)
            {
                objectControl_MouseDown(sender, e);
            }
        }

        private void objectControl_SelectionChanging(object sender, CancelObjectEventArgs e)
        {
            // Selection events from child controls are forwarded as this workspace's own
            // SelectionChanging and SelectionChanged events.
            OnSelectionChanging(e);
        }

        private void objectControl_SelectionChanged(object sender, EventArgs e)
        {
            OnSelectionChanged();
        }

        private void objectControl_Renaming(object sender, ValueChangingEventArgs e)
        {
            // Rename events are forwarded with the object control, not the workspace, as the
            // sender.
            OnObjectRenaming(sender, e);
        }

        private void objectControl_Renamed(object sender, EventArgs e)
        {
            OnObjectRenamed(sender);
        }

        private void objectControl_LayoutChanged(object sender, EventArgs e)
        {
            // Any layout change in a child rebuilds all connectors, not only the ones attached to
            // that child.
            _connectorManager.CreateConnectors();
        }

        #endregion ObjectControl events

        #region Canvas events

        /// <summary>
        /// Runs before the mouse-down handlers further along the route. A click on a connector or
        /// on empty space raises SelectionChanging, with the connector or null as the target. A
        /// listener that cancels marks the event handled, which stops the later mouse-down
        /// handling. A click on an object control raises nothing here.
        /// </summary>
        private void canvas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(canvas);

            CancelObjectEventArgs ce = null;

            // A derive pin at the point takes precedence over any connector or object under it.
            if (_derivePinManager.GetDerivePinFromPoint(pt) != null)
            {
                return; // Do not change. Otherwise a prohibited sign will be shown when clicking on a derivepin.
            }

            Connector connector = _connectorManager.ConnectorFromPoint(pt);
            if (connector != null)
            {
                ce = new CancelObjectEventArgs(connector);
            }
            else if (ObjectControlFromPoint(pt) == null)
            {
                ce = new CancelObjectEventArgs(null);
            }

            if (ce != null)
            {
                OnSelectionChanging(ce);
                e.Handled = ce.Cancel;
            }
        }

        /// <summary>
        /// Handles presses that reach the canvas. It focuses the canvas, opens the workspace menu
        /// on a right-click over empty space, and on a left-click over an object selects it. If
        /// that left-click lands within ResizeOffset of an edge, it also starts a resize.
        /// </summary>
        private void canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _wasMouseDownOnCanvas = true;
            // Focus goes first to the explorer tree of the parent tab control, when there is one,
            // and then to the canvas, so the canvas ends up focused and its Shift key handlers
            // receive input.
            ParentTabControl?.SetFocusExplorerTreeView();
            canvas.Focus();
            Point pt = e.GetPosition(canvas);

            // See if we should resize an object on the workspace.
            var objCtl = ObjectControlFromPoint(pt);
            var derivePin = _derivePinManager.GetDerivePinFromPoint(pt);

            // A right-click on an object or a derive pin is left to those elements. Only empty
            // space opens the workspace menu.
            if (e.ChangedButton == MouseButton.Right)
            {
                if (objCtl != null || derivePin != null)
                {
                    return;
                }

                OpenWorkspaceContextMenu();
            }
            else if (e.ChangedButton == MouseButton.Left)
            {
                if (objCtl == null)
                {
                    return;
                }

                var mode = GetResizeMode(pt, Canvas.GetLeft(objCtl), Canvas.GetTop(objCtl), objCtl.ActualWidth, objCtl.ActualHeight);
                // A minimized control's height is fixed at MinHeight by the resize code, so only
                // its left and right edges can start a resize.
                if (objCtl.State == ModelObjectState.Minimized && !Morph.CSContracts.Util.HelperUtil.IsOneOf(mode, ResizeMode2.Left, ResizeMode2.Right))
                {
                    mode = ResizeMode2.None;
                }

                if (mode != ResizeMode2.None)
                {
                    MouseOperation = MouseOperation.Resize;
                    _resizeMode = mode;
                    _gridStep = Keyboard.Modifiers == ModifierKeys.Shift ? LargeGridStep : 1;
                    canvas.InvalidateVisual();
                }

                // The object is selected whether or not a resize starts. Capture is taken only for
                // a resize, so moves keep bubbling from objCtl to canvas_MouseMove after the
                // pointer leaves it.
                SelectedObjectControl = objCtl;

                if (mode != ResizeMode2.None)
                {
                    objCtl.CaptureMouse();
                }
            }
        }

        /// <summary>
        /// With no operation and no capture, this only sets the resize cursor for the object under
        /// the pointer. During a resize, it moves the dragged edges of the selected control to the
        /// snapped pointer position and enforces MinWidth and MinHeight. It then writes the sizes
        /// to the control and the model, and rebuilds or updates the connectors.
        /// </summary>
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (AnalysisMode)
            {
                return;
            }

            var pt = e.GetPosition(canvas);

            // A non-null Mouse.Captured means some element, such as a title during a move, owns
            // the mouse, so the cursor is left alone.
            if (MouseOperation == MouseOperation.None && Mouse.Captured == null)
            {
                var objCtl = ObjectControlFromPoint(pt);
                if (objCtl == null)
                {
                    return;
                }

                var mode = GetResizeMode(pt, Canvas.GetLeft(objCtl), Canvas.GetTop(objCtl), objCtl.ActualWidth, objCtl.ActualHeight);
                if (objCtl.State == ModelObjectState.Minimized && !Morph.CSContracts.Util.HelperUtil.IsOneOf(mode, ResizeMode2.Left, ResizeMode2.Right))
                {
                    mode = ResizeMode2.None;
                }

                objCtl.Cursor = GetResizeCursor(mode);
            }
            else if (MouseOperation == MouseOperation.Resize)
            {
                if (e.LeftButton != MouseButtonState.Pressed || _selectedObjectControl == null)
                {
                    return;
                }

                // Recorded before resizing, so a change in how many action buttons fit can be
                // detected afterwards.
                int visibleActionButtonCount = SelectedTableControl != null ? SelectedTableControl.VisibleActionButtonCount : 0;

                var modelObj = _selectedObjectControl.ModelObject;
                var xMovedWithinGridBoundaries = false;
                var yMovedWithinGridBoundaries = false;

                // The edges come from the model object, which holds the values accepted in the
                // previous step.
                double width = modelObj.Width;
                double left = modelObj.Left;
                double right = left + width;
                // The pointer itself is snapped and becomes the new position of whichever
                // horizontal edge is dragged.
                double right2 = ActionVisualState.MakeMultipleOf(pt.X, _gridStep);
                if (right2 < 0)
                {
                    right2 = 0;
                }

                // Starts from the control's current left and width, truncated to whole pixels.
                // Top-only and bottom-only modes keep the width at this value.
                double tempLeft = (int)Canvas.GetLeft(_selectedObjectControl);
                double tempWidth = (int)_selectedObjectControl.Width;

                if (_resizeMode == ResizeMode2.Right || _resizeMode == ResizeMode2.TopRight || _resizeMode == ResizeMode2.BottomRight)
                {
                    // Same off-grid rule as moving: a right edge that is not on the grid stays put
                    // until the pointer passes a neighbouring grid line. Example with step 19 and
                    // right edge 200: the remainder is 10, so pointer offsets from about -10 to 9
                    // leave the width unchanged.
                    double remainder = right % _gridStep;
                    if (remainder > 0 && NumberUtil.IsBetween(pt.X - right, -remainder, _gridStep - remainder))
                    {
                        xMovedWithinGridBoundaries = true;
                    }

                    if (!xMovedWithinGridBoundaries)
                    {
                        // Example with step 1: left 100 and pointer at 260 give a width of 160.
                        tempWidth = right2 - left;
                    }
                }

                if (_resizeMode == ResizeMode2.Left || _resizeMode == ResizeMode2.TopLeft || _resizeMode == ResizeMode2.BottomLeft)
                {
                    var remainder = left % _gridStep;
                    if (remainder > 0 && NumberUtil.IsBetween(pt.X - left, -remainder, _gridStep - remainder))
                    {
                        xMovedWithinGridBoundaries = true;
                    }

                    if (!xMovedWithinGridBoundaries)
                    {
                        // The left edge jumps to the snapped pointer, and the width changes by the
                        // same amount so the right edge stays fixed. Left is then clamped between
                        // 0 and right minus MinWidth. Example: left 100, width 200 (right edge
                        // 300), pointer at 50 gives left 50 and width 250.
                        tempLeft = right2;
                        tempWidth = right - tempLeft;
                        NumberUtil.MakeBetween(ref tempLeft, 0, right - _selectedObjectControl.MinWidth);
                        modelObj.Left = tempLeft;
                        Canvas.SetLeft(_selectedObjectControl, tempLeft);
                    }
                }

                // MinWidth is a floor in every mode, including when the pointer crosses the
                // opposite edge and tempWidth would go negative.
                if (tempWidth < _selectedObjectControl.MinWidth)
                {
                    tempWidth = _selectedObjectControl.MinWidth;
                }

                _selectedObjectControl.Width = tempWidth;
                modelObj.Width = tempWidth;

                // Only a Normal control changes height. A minimized control is forced to MinHeight
                // in the else branch below.
                if (_selectedObjectControl.State == ModelObjectState.Normal)
                {
                    double height = modelObj.Height;
                    double top = modelObj.Top;
                    double bottom = top + height;
                    double bottom2 = ActionVisualState.MakeMultipleOf(pt.Y, _gridStep);
                    if (bottom2 < 0)
                    {
                        bottom2 = 0;
                    }

                    var tempHeight = height;

                    // Vertical handling mirrors the horizontal. Bottom modes set the height from
                    // the snapped pointer. Top modes move the top and keep the bottom fixed, with
                    // the top clamped between 0 and bottom minus MinHeight.
                    if (_resizeMode == ResizeMode2.Bottom || _resizeMode == ResizeMode2.BottomLeft || _resizeMode == ResizeMode2.BottomRight)
                    {
                        var remainder = bottom % _gridStep;
                        if (remainder > 0 && Morph.CSContracts.Util.NumberUtil.IsBetween(pt.Y - bottom, -remainder, _gridStep - remainder))
                        {
                            yMovedWithinGridBoundaries = true;
                        }

                        if (!yMovedWithinGridBoundaries)
                        {
                            tempHeight = bottom2 - top;
                        }
                    }

                    if (_resizeMode == ResizeMode2.Top || _resizeMode == ResizeMode2.TopLeft || _resizeMode == ResizeMode2.TopRight)
                    {
                        var remainder = top % _gridStep;
                        if (remainder > 0 && Morph.CSContracts.Util.NumberUtil.IsBetween(pt.Y - top, -remainder, _gridStep - remainder))
                        {
                            yMovedWithinGridBoundaries = true;
                        }

                        if (!yMovedWithinGridBoundaries)
                        {
                            double tempTop = bottom2;
                            tempHeight = bottom - tempTop;
                            NumberUtil.MakeBetween(ref tempTop, 0, bottom - _selectedObjectControl.MinHeight);
                            modelObj.Top = tempTop;
                            Canvas.SetTop(_selectedObjectControl, tempTop);
                        }
                    }

                    // MinHeight is the floor for the same reason as MinWidth above.
                    if (tempHeight < _selectedObjectControl.MinHeight)
                    {
                        tempHeight = _selectedObjectControl.MinHeight;
                    }

                    _selectedObjectControl.Height = tempHeight;
                    modelObj.Height = tempHeight;
                }
                else // Minimized
                {
                    _selectedObjectControl.Height = _selectedObjectControl.MinHeight;
                }

                // Resizing a table can change how many action buttons fit in its toolbar. The
                // layout is forced so the count is current. If the count changed, the table's
                // action input connectors are rebuilt; otherwise they are only repositioned.
                if (SelectedTableControl != null)
                {
                    SelectedTableControl.tbrActions.UpdateLayout(); // Update Layout, so that VisibleActionButtonCount is updated accordingly.
                    if (SelectedTableControl.VisibleActionButtonCount != visibleActionButtonCount)
                    {
                        _connectorManager.CreateActionInputConnectorsForTable(SelectedTableControl, true); // Clear old connectors and create new ones.
                    }
                    else
                    {
                        UpdateConnectors();
                    }
                }
                else
                {
                    UpdateConnectors();
                }

                // Every resize step marks the project as changed.
                WorkArea.Project.IsChanged = true;
            }
        }

        /// <summary>
        /// Ends any operation. A resize releases the capture taken in canvas_MouseDown. Otherwise,
        /// a left-button release on empty canvas clears the selection, provided the press was on
        /// the canvas and no scrollbar holds the capture. All drag state is reset in every case.
        /// </summary>
        private void canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (MouseOperation == MouseOperation.Resize && _selectedObjectControl != null)
            {
                _selectedObjectControl.ReleaseMouseCapture();
            }
            else if (e.ChangedButton == MouseButton.Left && !scrollViewer.HasScrollBarMouseCapture()
                && _wasMouseDownOnCanvas && ObjectControlFromPoint(e.GetPosition(canvas)) == null)
            {
                SelectedObjectControl = null;
                WorkArea.SideBar.SetProjectMode();
            }

            _wasMouseDownOnCanvas = false;
            _ptStartMove = null;
            _ptStartPos = null;
            _resizeMode = ResizeMode2.None;
            MouseOperation = MouseOperation.None;
            canvas.InvalidateVisual();
        }

        private void canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the drag hint text block centered whenever the canvas changes size.
            Morph.CSContracts.Util.WpfUtil.CenterElementOnCanvas(tbDrag, canvas);
        }

        private void canvas_Render(object sender, ObjectEventArgs<DrawingContext> e)
        {
            // Draws a one-pixel gray dot at every large-grid point, but only while a move or
            // resize uses the large grid. Example: a canvas 100 wide gets columns of dots at x 0,
            // 19, 38, 57, 76 and 95.
            if (Morph.CSContracts.Util.HelperUtil.IsOneOf(MouseOperation, MouseOperation.Move, MouseOperation.Resize) && _gridStep == WorkspaceControl.LargeGridStep)
            {
                var dc = e.Object;

                double i = 0;
                while (i <= canvas.ActualWidth)
                {
                    double j = 0;
                    while (j <= canvas.ActualHeight)
                    {
                        dc.DrawRectangle(System.Windows.Media.Brushes.Gray, null, new System.Windows.Rect(i, j, 1, 1));
                        j += _gridStep;
                    }

                    i += _gridStep;
                }
            }
        }

        private void canvas_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Shift during an operation switches to the large grid and redraws so the
            // dots appear. Outside an operation, Shift has no effect here.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                if (MouseOperation != MouseOperation.None)
                {
                    _gridStep = WorkspaceControl.LargeGridStep;
                    canvas.InvalidateVisual();
                }
            }
        }

        private void canvas_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Shift returns to step 1 for the rest of the operation, hides the dots, and
            // marks the key as handled.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                if (MouseOperation != MouseOperation.None)
                {
                    _gridStep = 1;
                    canvas.InvalidateVisual();
                    e.Handled = true;
                }
            }
        }

        #endregion Canvas events

        #region Behavior

        private ResizeMode2 GetResizeMode(Point pt, double x, double y, double width, double height)
        {
            // Each edge counts as hit within ResizeOffset on either side. Corners are tested
            // before single edges, so a point near two edges picks the corner. Example: a control
            // at (100, 50) sized 200 by 100 and a point at (297, 148) is within 5 of the right
            // edge (300) and the bottom edge (150), giving BottomRight.
            bool isLeft = NumberUtil.IsBetween(pt.X, x - ResizeOffset, x + ResizeOffset, true);
            bool isRight = NumberUtil.IsBetween(pt.X, x + width - ResizeOffset, x + width + ResizeOffset, true);
            bool isTop = NumberUtil.IsBetween(pt.Y, y - ResizeOffset, y + ResizeOffset, true);
            bool isBottom = NumberUtil.IsBetween(pt.Y, y + height - ResizeOffset, y + height + ResizeOffset, true);
            bool isTopLeft = isLeft && isTop;
            bool isTopRight = isRight && isTop;
            bool isBottomLeft = isLeft && isBottom;
            bool isBottomRight = isRight && isBottom;

            if (isTopLeft) return ResizeMode2.TopLeft;
            if (isTopRight) return ResizeMode2.TopRight;
            if (isBottomLeft) return ResizeMode2.BottomLeft;
            if (isBottomRight) return ResizeMode2.BottomRight;
            if (isLeft) return ResizeMode2.Left;
            if (isRight) return ResizeMode2.Right;
            if (isTop) return ResizeMode2.Top;
            if (isBottom) return ResizeMode2.Bottom;
            return ResizeMode2.None;
        }

        private Cursor GetResizeCursor(ResizeMode2 resizeMode)
        {
            // Maps each resize mode to the matching two-headed system cursor. None maps to the
            // arrow.
            if (resizeMode == ResizeMode2.TopLeft || resizeMode == ResizeMode2.BottomRight) return Cursors.SizeNWSE;
            if (resizeMode == ResizeMode2.TopRight || resizeMode == ResizeMode2.BottomLeft) return Cursors.SizeNESW;
            if (resizeMode == ResizeMode2.Left || resizeMode == ResizeMode2.Right) return Cursors.SizeWE;
            if (resizeMode == ResizeMode2.Top || resizeMode == ResizeMode2.Bottom) return Cursors.SizeNS;
            return Cursors.Arrow;
        }

        private MouseOperation MouseOperation
        {
            get { return _mouseOperation; }
            set
            {
                _mouseOperation = value;
                // Panning is enabled only while no move or resize is active, so dragging an object
                // does not also scroll the view.
                scrollViewer.EnablePanning = _mouseOperation == MouseOperation.None;
            }
        }

        private void Application_Deactivated(object sender, EventArgs e)
        {
            // Losing activation resets the drag state through CancelMouseOperation.
            CancelMouseOperation();
        }

        private void CancelMouseOperation()
        {
            // Clears the operation, resize mode and start points, the same fields that mouse-up
            // resets.
            MouseOperation = MouseOperation.None;
            _resizeMode = ResizeMode2.None;
            _ptStartMove = null;
            _ptStartPos = null;
        }

        private WorkspaceObjectControl ObjectControlFromPoint(Point pt)
        {
            // Hit-tests the canvas and walks up from the element found to its enclosing object
            // control. A point over empty space gives null.
            var obj = WpfUtil.ObjectFromPoint(canvas, pt);
            if (obj == null)
            {
                return null;
            }

            return WpfUtil.FindParentByType<WorkspaceObjectControl>(obj);
        }

        /// <summary>
        /// Adds the table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="isSelected">if set to <c>true</c> [is selected].</param>
        /// <returns></returns>
        public WorkspaceTableControl AddTable(Table table, bool isSelected = true)
        {
            // Wraps the table in a new control and places it on the canvas. It then either selects
            // it, which raises the selection events, or explicitly marks it unselected.
            var objCtl = new WorkspaceTableControl(table, this);

            AddObjectControl(objCtl);
            if (isSelected)
            {
                SelectedObjectControl = objCtl;
            }
            else
            {
                objCtl.IsSelected = false;
            }

            return objCtl;
        }

        /// <summary>
        /// Adds the chart.
        /// </summary>
        /// <param name="chart">The chart.</param>
        /// <param name="isSelected">if set to <c>true</c> [is selected].</param>
        /// <returns>
        /// Added chart object control instance.
        /// </returns>
        public WorkspaceChartControl AddChart(CSContracts.Chart chart, bool isSelected = true)
        {
            var objCtl = new WorkspaceChartControl(chart, this);

            // The chart is invalidated before its control joins the canvas; the rest follows the
            // same flow as AddTable.
            chart.Invalidate();

            AddObjectControl(objCtl);
            if (isSelected)
            {
                SelectedObjectControl = objCtl;
            }
            else
            {
                objCtl.IsSelected = false;
            }

            return objCtl;
        }

        /// <summary>
        /// Adds the cross table.
        /// </summary>
        /// <param name="crossTable">The cross table.</param>
        /// <param name="isSelected">Is the object control selected.</param>
        /// <returns>Added cross table object control instance</returns>
        public CrossTableControl AddCrossTable(CrossTable crossTable, bool isSelected = true)
        {
            var objCtl = new CrossTableControl(crossTable, this);

            // The cross table is invalidated before its control joins the canvas, as with charts.
            crossTable.Invalidate();

            AddObjectControl(objCtl);
            if (isSelected)
            {
                SelectedObjectControl = objCtl;
            }
            else
            {
                objCtl.IsSelected = false;
            }

            return objCtl;
        }

        /// <summary>
        /// Adds the object control.
        /// </summary>
        /// <param name="objCtl">The obj CTL.</param>
        public void AddObjectControl(WorkspaceObjectControl objCtl)
        {
            // Positions the control from its model object's Left and Top and scrolls it into view.
            // It then subscribes every handler this workspace needs, and RemoveObjectControl must
            // unsubscribe exactly the same set.
            canvas.Children.Add(objCtl);
            objCtl.Workspace = this;

            Canvas.SetLeft(objCtl, objCtl.ModelObject.Left);
            Canvas.SetTop(objCtl, objCtl.ModelObject.Top);
            objCtl.BringIntoView();

            objCtl.TitleMouseDown += objectControl_TitleMouseDown;
            objCtl.TitleMouseMove += objectControl_TitleMouseMove;
            objCtl.TitleMouseUp += objectControl_TitleMouseUp;
            objCtl.MouseDown += objectControl_MouseDown;
            objCtl.SelectionChanging += objectControl_SelectionChanging;
            objCtl.SelectionChanged += objectControl_SelectionChanged;
            objCtl.Renaming += objectControl_Renaming;
            objCtl.Renamed += objectControl_Renamed;
            objCtl.LayoutChanged += objectControl_LayoutChanged;
            var tableObjectControl = objCtl as WorkspaceTableControl;
            if (tableObjectControl != null)
            {
                // Only table controls have scrollbar events, and both scrollbars share one
                // handler.
                tableObjectControl.HScrollBarPreviewMouseDown += objectControl_ScrollBarPreviewMouseDown;
                tableObjectControl.VScrollBarPreviewMouseDown += objectControl_ScrollBarPreviewMouseDown;
            }

            // Hides the drag hint now that the canvas holds at least one object.
            SetDragTextBlockVisibility();
        }

        /// <summary>
        /// Removes the object control.
        /// </summary>
        /// <param name="objCtl">The obj CTL.</param>
        public void RemoveObjectControl(WorkspaceObjectControl objCtl)
        {
            // Mirror of AddObjectControl. If the removed control was selected, the selection is
            // cleared so it no longer points at a control that is off the canvas.
            canvas.Children.Remove(objCtl);
            objCtl.Workspace = null;

            objCtl.TitleMouseDown -= objectControl_TitleMouseDown;
            objCtl.TitleMouseMove -= objectControl_TitleMouseMove;
            objCtl.TitleMouseUp -= objectControl_TitleMouseUp;
            objCtl.MouseDown -= objectControl_MouseDown;
            objCtl.SelectionChanging -= objectControl_SelectionChanging;
            objCtl.SelectionChanged -= objectControl_SelectionChanged;
            objCtl.Renaming -= objectControl_Renaming;
            objCtl.Renamed -= objectControl_Renamed;
            objCtl.LayoutChanged -= objectControl_LayoutChanged;
            var tableObjectControl = objCtl as WorkspaceTableControl;
            if (tableObjectControl != null)
            {
                tableObjectControl.HScrollBarPreviewMouseDown -= objectControl_ScrollBarPreviewMouseDown;
                tableObjectControl.VScrollBarPreviewMouseDown -= objectControl_ScrollBarPreviewMouseDown;
            }

            if (objCtl == _selectedObjectControl)
            {
                SelectedObjectControl = null;
            }

            // Shows the drag hint again when the last object has been removed.
            SetDragTextBlockVisibility();
        }

        #endregion Behavior

        #region Properties

        /// <summary>
        /// Gets or sets the selected name of the object.
        /// </summary>
        /// <value>
        /// The selected name of the object.
        /// </value>
        public string SelectedObjectName
        {
            get
            {
                return _selectedObjectControl?.Title;
            }
            set
            {
                // SingleOrDefault gives null when no title matches, which clears the selection. It
                // throws when two controls share the title.
                SelectedObjectControl = WorkspaceObjectControls.SingleOrDefault(d => d.Title == value);
            }
        }

        /// <summary>
        /// Gets or sets the selected object.
        /// </summary>
        /// <value>
        /// The selected object.
        /// </value>
        public ModelObject SelectedObject
        {
            get
            {
                if (_selectedObjectControl == null)
                {
                    return null;
                }

                return _selectedObjectControl.ModelObject;
            }
            set
            {
                // Matches by reference, so a distinct model object with equal values selects
                // nothing.
                SelectedObjectControl = FindObjectControlByModelObject(value);
            }
        }

        /// <summary>
        /// Gets or sets the selected object control.
        /// </summary>
        /// <value>
        /// The selected object control.
        /// </value>
        public WorkspaceObjectControl SelectedObjectControl
        {
            get
            {
                return _selectedObjectControl;
            }
            set
            {
                // Assigning the current control again returns here, so the events fire only on a
                // real change.
                if (_selectedObjectControl == value)
                {
                    return;
                }

                _selectedObjectControl = value;

                // Marks exactly one control as selected, or none when value is null.
                WorkspaceObjectControls.ForEach(objCtl => objCtl.IsSelected = objCtl == _selectedObjectControl);
                if (_selectedObjectControl != null)
                {
                    // Removing and re-adding puts the control last among the canvas children, so
                    // it draws above siblings that share its z-index.
                    canvas.Children.Remove(_selectedObjectControl);
                    canvas.Children.Add(_selectedObjectControl);
                    _selectedObjectControl.BringIntoView();
                    _selectedObjectControl.Focus();
                }

                // Connectors are restacked and derive pins refreshed for the new top control.
                _connectorManager.ZOrderConnectors();
                _derivePinManager.ShowDerivePins();

                // Reorders the group's model objects to follow the canvas stacking order, so the
                // selected object becomes the last item in Group.ModelObjects.
                var modelObjectsOrderedByZIndex = Group.ModelObjects.OrderBy(obj => canvas.Children.IndexOf(FindObjectControlByModelObject(obj)));
                Group.ModelObjects = new ModelObjectCollection(Group, modelObjectsOrderedByZIndex);

                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected table control.
        /// </summary>
        /// <value>
        /// The selected table control.
        /// </value>
        public WorkspaceTableControl SelectedTableControl
        {
            get
            {
                return _selectedObjectControl as WorkspaceTableControl;
            }
            set
            {
                SelectedObjectControl = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected chart control.
        /// </summary>
        /// <value>
        /// The selected chart control.
        /// </value>
        public WorkspaceChartControl SelectedChartControl
        {
            get
            {
                return _selectedObjectControl as WorkspaceChartControl;
            }
            set
            {
                SelectedObjectControl = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected cross table control.
        /// </summary>
        /// <value>
        /// The selected cross table control.
        /// </value>
        public CrossTableControl SelectedCrossTableControl
        {
            get
            {
                return _selectedObjectControl as CrossTableControl;
            }
            set
            {
                SelectedObjectControl = value;
            }
        }

        /// <summary>
        /// Gets the workspace table controls.
        /// </summary>
        /// <value>
        /// The workspace table controls.
        /// </value>
        public List<WorkspaceTableControl> WorkspaceTableControls
        {
            // Each of these lists is rebuilt from the canvas children on every call. It reflects
            // the canvas at that moment and leaves out children that are not object controls, such
            // as the drop outline.
            get { return canvas.Children.OfType<WorkspaceTableControl>().ToList(); }
        }

        /// <summary>
        /// Gets the workspace chart controls.
        /// </summary>
        /// <value>
        /// The workspace chart controls.
        /// </value>
        public List<WorkspaceChartControl> WorkspaceChartControls
        {
            get { return canvas.Children.OfType<WorkspaceChartControl>().ToList(); }
        }

        /// <summary>
        /// Gets the workspace cross table controls.
        /// </summary>
        /// <value>
        /// The workspace cross table controls.
        /// </value>
        public List<CrossTableControl> WorkspaceCrossTableControls
        {
            get { return canvas.Children.OfType<CrossTableControl>().ToList(); }
        }

        /// <summary>
        /// Gets the workspace object controls.
        /// </summary>
        /// <value>
        /// The workspace object controls.
        /// </value>
        public List<WorkspaceObjectControl> WorkspaceObjectControls
        {
            get { return canvas.Children.OfType<WorkspaceObjectControl>().ToList(); }
        }

        /// <summary>
        /// Finds the table control by table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns></returns>
        public WorkspaceTableControl FindTableControlByTable(Table table)
        {
            // Matches by reference. SingleOrDefault throws if two controls show the same table.
            return WorkspaceTableControls.SingleOrDefault(d => ReferenceEquals(d.Table, table));
        }

        /// <summary>
        /// Finds the object control by object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public WorkspaceObjectControl FindObjectControlByModelObject(ModelObject obj)
        {
            return WorkspaceObjectControls.SingleOrDefault(d => ReferenceEquals(d.ModelObject, obj));
        }

        /// <summary>
        /// Refreshes the model object controls with invalid data.
        /// </summary>
        public void RefreshModelObjectControlsWithInvalidData()
        {
            // A table is refreshed when it has no active action or that action's output is not
            // valid. Cross tables and charts are refreshed when their action's output is not
            // valid.
            foreach (var tableControl in WorkspaceTableControls)
            {
                if (tableControl.ActiveAction == null || !tableControl.ActiveAction.IsOutputValid)
                {
                    tableControl.Refresh();
                }
            }

            foreach (var crossTableControl in WorkspaceCrossTableControls)
            {
                if (!crossTableControl.GetCrossTable().Action.IsOutputValid)
                {
                    crossTableControl.Refresh();
                }
            }

            foreach (var chartControl in WorkspaceChartControls)
            {
                if (!chartControl.GetChart().Action.IsOutputValid)
                {
                    chartControl.Refresh();
                }
            }
        }

        /// <summary>
        /// Cancels the editing title.
        /// </summary>
        public void CancelEditingTitle()
        {
            // Cancels the title edit on every object control, whether or not each one is editing.
            WorkspaceObjectControls.ForEach(d => d.CancelEditingTitle());
        }

        /// <summary>
        /// Accepts the editing title.
        /// </summary>
        /// <returns></returns>
        public bool AcceptEditingTitle()
        {
            // Stops at the first control that rejects its title, so the controls after it are not
            // asked.
            foreach (var objCtl in WorkspaceObjectControls)
            {
                if (!objCtl.AcceptEditingTitle())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Selects the next object control.
        /// </summary>
        public void SelectNextObjectControl()
        {
            // Cycles through Group.ModelObjects, which the selection setter keeps in stacking
            // order with the selected object last. Trace with [A, B, C] and C selected: C is at
            // the end, so A is chosen and moves to the end, giving [B, C, A]. Next, B is chosen,
            // giving [C, A, B], so each object is visited in turn. With nothing selected, the
            // first object is chosen.
            if (SelectedObject == null)
            {
                if (Group.ModelObjects.Count > 0)
                {
                    SelectedObject = Group.ModelObjects[0];
                }
            }
            else
            {
                // With a single object that is already selected, nothing changes.
                if (Group.ModelObjects.Count > 1)
                {
                    int i = Group.ModelObjects.IndexOf(SelectedObject);
                    if (i < Group.ModelObjects.Count - 1)
                    {
                        SelectedObject = Group.ModelObjects[i + 1];
                    }
                    else
                    {
                        SelectedObject = Group.ModelObjects[0];
                    }
                }
            }
        }

        /// <summary>
        /// Gets the active cell.
        /// </summary>
        /// <value>
        /// The active cell.
        /// </value>
        public Cell ActiveCell
        {
            get
            {
                // Null when the selection is not a table control, or there is no selection.
                if (SelectedTableControl == null)
                {
                    return null;
                }

                return SelectedTableControl.ActiveCell;
            }
        }

        /// <summary>
        /// Gets the name of the tab.
        /// </summary>
        /// <value>
        /// The name of the tab.
        /// </value>
        public string Title
        {
            get
            {
                // Null when this control's direct parent is not a WorkspaceTabItem.
                if (ParentTabItem == null)
                {
                    return null;
                }

                return ParentTabItem.Title;
            }
        }

        /// <summary>
        /// Gets the parent tab.
        /// </summary>
        /// <value>
        /// The parent tab.
        /// </value>
        public ModuleTabControl ParentTabControl
        {
            // Looked up by walking the visual tree on every access, not cached.
            get { return WpfUtil.FindParentByType<ModuleTabControl>(this); }
        }

        /// <summary>
        /// Gets the parent tab item.
        /// </summary>
        /// <value>
        /// The parent tab item.
        /// </value>
        public WorkspaceTabItem ParentTabItem
        {
            get { return this.Parent as WorkspaceTabItem; }
        }

        /// <summary>
        /// Gets the module of the group.
        /// </summary>
        /// <value>
        /// The module.
        /// </value>
        public Module Module
        {
            // Reads through Group, so Group must be set before this is used.
            get { return Group.Module; }
        }

        private void OpenWorkspaceContextMenu()
        {
            // The paste items are enabled from the work area's CanPaste flags each time the menu
            // opens, so the menu reflects the state at that moment.
            var contextMenu = (ContextMenu)FindResource("WorkspaceContextMenu");
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "mnuPaste")).IsEnabled = WorkArea.CanPasteObject;
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "mnuPasteData")).IsEnabled = WorkArea.CanPasteData;
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "mnuPasteActions")).IsEnabled = WorkArea.CanPasteActionsToNewTable;
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Non-null only while analysis mode is on. AnalysisMode is derived from it.
        /// </summary>
        public WorkspaceObjectControl MaximizedObjectControl { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether we are in analysis mode.
        /// </summary>
        /// <value><c>true</c> if analysis mode; otherwise, <c>false</c>.</value>
        public bool AnalysisMode
        {
            get { return MaximizedObjectControl != null; }
            set
            {
                // Turning analysis mode on needs a selection, and turning it off needs a maximized
                // control. Without one, the setter returns with no change at all.
                if (value)
                {
                    if (_selectedObjectControl == null)
                    {
                        return; // Nothing to change.
                    }

                    // The selected control is pinned at the origin, stripped of its border and
                    // sized to the viewport with scrollbars disabled. All other controls and
                    // connectors are hidden. Its position and width are restored from the model
                    // object when analysis mode ends.
                    MaximizedObjectControl = _selectedObjectControl;
                    _wasObjectControlMainimizedBeforeMaximizedMode = MaximizedObjectControl.State == ModelObjectState.Minimized;

                    MaximizedObjectControl.State = ModelObjectState.Maximized;

                    scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

                    Canvas.SetLeft(MaximizedObjectControl, 0);
                    Canvas.SetTop(MaximizedObjectControl, 0);

                    MaximizedObjectControl.HideBorder();
                    MaximizedObjectControl.Width = scrollViewer.ActualWidth;
                    MaximizedObjectControl.Height = scrollViewer.ActualHeight;

                    var otherObjectControls = WorkspaceObjectControls.Except(new[] { MaximizedObjectControl });
                    WpfUtil.SetVisibility(false, otherObjectControls.ToArray());

                    _connectorManager.ClearConnectors();
                    MaximizedObjectControl.Focus();
                }
                else
                {
                    if (MaximizedObjectControl == null)
                    {
                        return; // Nothing to change
                    }

                    // Restores the state the control had before maximizing, and takes its width
                    // and position back from the model object, before showing the other controls.
                    MaximizedObjectControl.State = _wasObjectControlMainimizedBeforeMaximizedMode ? ModelObjectState.Minimized : ModelObjectState.Normal;
                    MaximizedObjectControl.Width = MaximizedObjectControl.ModelObject.Width;

                    Canvas.SetLeft(MaximizedObjectControl, MaximizedObjectControl.ModelObject.Left);
                    Canvas.SetTop(MaximizedObjectControl, MaximizedObjectControl.ModelObject.Top);

                    scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                    var otherObjectControls = WorkspaceObjectControls.Except(new[] { MaximizedObjectControl });
                    WpfUtil.SetVisibility(true, otherObjectControls.ToArray());

                    MaximizedObjectControl.ShowBorder();
                    MaximizedObjectControl = null;
                    CreateConnectors(); // Restore connectors.
                }

                // Derive pins are refreshed after entering or leaving analysis mode.
                _derivePinManager.ShowDerivePins();
            }
        }

        private void scrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the maximized control filling the viewport when the viewport is resized.
            if (AnalysisMode)
            {
                MaximizedObjectControl.Width = e.NewSize.Width;
                MaximizedObjectControl.Height = e.NewSize.Height;
            }
        }

        /// <summary>
        /// Gets a value indicating whether any of the object controls can be minimized.
        /// </summary>
        /// <value><c>true</c> if this instance can minimize objects; otherwise, <c>false</c>.</value>
        public bool CanMinimizeObjects
        {
            get
            {
                // True when at least one control is not already minimized.
                return WorkspaceObjectControls.Any(d => d.State != ModelObjectState.Minimized);
            }
        }

        /// <summary>
        /// Gets a value indicating whether any of the object controls can be restored.
        /// </summary>
        /// <value><c>true</c> if this instance can restore objects; otherwise, <c>false</c>.</value>
        public bool CanRestoreObjects
        {
            get
            {
                // True when at least one control is minimized.
                return WorkspaceObjectControls.Any(d => d.State == ModelObjectState.Minimized);
            }
        }

        /// <summary>
        /// Minimizes all object controls.
        /// </summary>
        public void MinimizeObjects()
        {
            // Sets every control to Minimized, including ones that already are.
            WorkspaceObjectControls.ForEach(d => d.State = ModelObjectState.Minimized);
        }

        /// <summary>
        /// Restores all object controls.
        /// </summary>
        public void RestoreObjects()
        {
            WorkspaceObjectControls.ForEach(d => d.State = ModelObjectState.Normal);
        }

        /// <summary>
        /// Adds the drag drop adorner.
        /// </summary>
        /// <param name="img">The img.</param>
        /// <param name="text">The text.</param>
        public void AddDragDropAdorner(ImageSource img, string text)
        {
            // An adorner is added only when none exists and there is an image or text to show. The
            // drag hint is hidden while the adorner is shown.
            if (_dragDropAdorner == null)
            {
                if (img != null || !string.IsNullOrEmpty(text))
                {
                    SetDragTextBlockVisibility(true);

                    _dragDropAdorner = new DragDropAdorner(this, img, text, true);
                    AdornerLayer.GetAdornerLayer(this).Add(_dragDropAdorner);
                }
            }
        }

        /// <summary>
        /// Removes the drag drop adorner.
        /// </summary>
        public void RemoveDragDropAdorner()
        {
            // Does nothing when no adorner is present, and shows the drag hint again after
            // removing one.
            if (_dragDropAdorner != null)
            {
                AdornerLayer.GetAdornerLayer(this).Remove(_dragDropAdorner);
                _dragDropAdorner = null;

                SetDragTextBlockVisibility(false);
            }
        }

        private void HighlightCanvasOnDrag(Point pt)
        {
            // Applies only while dragging over empty canvas; over an object control nothing
            // changes here.
            if (ObjectControlFromPoint(pt) == null)
            {
                canvas.Background = (Brush)FindResource("D");

                // The outline is added once, sized and placed to cover exactly the visible
                // viewport at the current scroll offset. A zero-sized viewport skips it.
                if (_rectDrop.Parent == null && scrollViewer.ViewportWidth > 0 && scrollViewer.ViewportHeight > 0)
                {
                    _rectDrop.Width = scrollViewer.ViewportWidth;
                    _rectDrop.Height = scrollViewer.ViewportHeight;
                    canvas.Children.Add(_rectDrop);
                    Canvas.SetLeft(_rectDrop, scrollViewer.HorizontalOffset);
                    Canvas.SetTop(_rectDrop, scrollViewer.VerticalOffset);
                }
            }
        }

        private void UnhighlightCanvasAfterDrag()
        {
            // Restores the background and removes the outline if it is on the canvas.
            canvas.Background = (Brush)FindResource("B");

            if (_rectDrop.Parent != null)
            {
                canvas.Children.Remove(_rectDrop);
            }
        }

        /// <summary>
        /// Sets the drag text block visibility.
        /// </summary>
        /// <param name="isDragging">if set to <c>true</c> [is dragging].</param>
        private void SetDragTextBlockVisibility(bool isDragging = false)
        {
            // The hint shows only when nothing is being dragged and the canvas holds no object
            // controls.
            WpfUtil.SetVisibility(!isDragging && !WorkspaceObjectControls.Any(), tbDrag);
        }

        private void canvas_DragLeave(object sender, DragEventArgs e)
        {
            // Drags that carry a list of actions use the canvas highlight, and other drags use the
            // adorner. Each is undone on leave according to its type.
            if (e.Data.GetDataPresent(typeof(List<ActionBase>)))
            {
                UnhighlightCanvasAfterDrag();
            }
            else
            {
                RemoveDragDropAdorner();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Shows the action drop zones for all tables except the specified one.
        /// </summary>
        /// <param name="multipleActions">Indicates if we must add more than 1 action from the row drop event data from DragInfo class</param>
        /// <param name="tblCtlExcept">The table control to exclude.</param>
        public void ShowActionDropZones(bool multipleActions, WorkspaceTableControl tblCtlExcept = null)
        {
            // Copied for the lambda. With no table to exclude, the array holds null and Except
            // removes nothing.
            bool multipleActionsCopy = multipleActions;
            WorkspaceTableControls.Except(new[] { tblCtlExcept }).ToList().ForEach(d => d.ShowActionDropZone(multipleActionsCopy));
        }

        /// <summary>
        /// Hides all action drop zones.
        /// </summary>
        public void HideActionDropZones()
        {
            WorkspaceTableControls.ForEach(d => d.HideActionDropZone());
        }

        #endregion Behavior

        /// <summary>
        /// Creates the connectors. If the <see cref="WorkspaceControl"/> is currently visible connectors
        /// are created. Otherwise, a flag is set to create these connectors when the
        /// <see cref="WorkspaceControl"/> is shown later on.
        /// </summary>
        public void CreateConnectors()
        {
            if (AnalysisMode)
            {
                return; // Do not create connectors when Layout is serialized to Xaml in analysis mode.
            }

            // Connectors are built now only when this control is visible and its tab item is the
            // selected one. Otherwise the flag defers them to CreateConnectorsOnShow.
            bool isActiveTab = ParentTabControl != null && ParentTabItem != null && ParentTabControl.SelectedItem == ParentTabItem;
            if (IsVisible && isActiveTab)
            {
                _connectorManager.CreateConnectors();
            }
            else
            {
                _needCreateConnectors = true;
            }
        }

        /// <summary>
        /// Creates the connectors on show. This method is called when the
        /// <see cref="WorkspaceControl"/> is shown later on.
        /// </summary>
        private void CreateConnectorsOnShow()
        {
            // Runs on every visibility change and checks the work area's analysis mode, not this
            // control's. The build is queued on the dispatcher at Render priority instead of
            // running inside the change notification. The flag is cleared so later shows do not
            // rebuild again.
            if (IsVisible && _needCreateConnectors && !_workArea.AnalysisMode)
            {
                Dispatcher.BeginInvoke(new Action(_connectorManager.CreateConnectors), System.Windows.Threading.DispatcherPriority.Render, null);
                _needCreateConnectors = false;
            }
        }

        /// <summary>
        /// Updates the connectors.
        /// </summary>
        public void UpdateConnectors()
        {
            // Layout is forced first so the connector manager reads the positions and sizes just
            // set on the canvas.
            this.UpdateLayout();
            _connectorManager.UpdateConnectors();
            _derivePinManager.ShowDerivePins();
        }

        /// <summary>
        /// Navigates the specified connector.
        /// </summary>
        /// <param name="connector">The connector.</param>
        public void Navigate(Connector connector)
        {
            _connectorManager.Navigate(connector);
        }

        #region Events

        /// <summary>
        /// Occurs when the selection is changing.
        /// </summary>
        public event CancelObjectEventHandler SelectionChanging;

        /// <summary>
        /// Occurs when the selection has been changed.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Occurs when an object is renaming.
        /// </summary>
        public event ObjectRenamingEventHandler ObjectRenaming;

        /// <summary>
        /// Occurs when an object has been renamed.
        /// </summary>
        public event EventHandler ObjectRenamed;

        /// <summary>
        /// Occurs when a file is dropped on the workspace.
        /// </summary>
        public event FileDropEventHandler FileDrop;

        /// <summary>
        /// Raises the <see cref="E:SelectionChanging" /> event.
        /// </summary>
        /// <param name="e">The <see cref="CancelObjectEventArgs" /> instance containing the event data.</param>
        protected virtual void OnSelectionChanging(CancelObjectEventArgs e)
        {
            // Listeners may set Cancel on e, and the caller reads it after this returns.
            SelectionChanging?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:SelectionChanged" /> event.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="E:ObjectRenaming" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ValueChangingEventArgs" /> instance containing the event data.</param>
        protected virtual void OnObjectRenaming(object sender, ValueChangingEventArgs e)
        {
            ObjectRenaming?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises the <see cref="E:ObjectRenamed" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        protected virtual void OnObjectRenamed(object sender)
        {
            ObjectRenamed?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="E:FileDrop"/> event.
        /// </summary>
        /// <param name="e">The <see cref="FileDropEventArgs"/> instance containing the event data.</param>
        protected virtual void OnFileDrop(FileDropEventArgs e)
        {
            FileDrop?.Invoke(this, e);
        }

        #endregion Events

        private void mnuPaste_Click(object sender, RoutedEventArgs e)
        {
            // Pastes at the current mouse position in canvas coordinates.
            this.WorkArea.PasteObjectToSelectedWorkspace(Mouse.GetPosition(canvas));
        }

        private void mnuPasteData_Click(object sender, RoutedEventArgs e)
        {
            // We optimize data pasting by pasting object and data at the same time.
            // Yet we have to call AppControl.PasteData here because the ActiveObject might still not be set.
            this.WorkArea.AppControl.PasteData();
        }

        private void mnuPasteActions_Click(object sender, RoutedEventArgs e)
        {
            this.WorkArea.PasteActionsToNewTable();
        }

        private void mnuAddAction_Click(object sender, RoutedEventArgs e)
        {
            this.WorkArea.AddAction(true, string.Empty, String.Empty);
        }

    }
}
