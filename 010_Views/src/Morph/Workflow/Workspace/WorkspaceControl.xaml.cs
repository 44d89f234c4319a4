/*
 * Hosts a canvas of table controls in a WPF code-behind. Tables can be placed, selected, moved by
 * their title and resized at their edges, snapping to a 19-pixel grid while Shift is held. One
 * table can be maximized for analysis, and the control also keeps connectors, drag-and-drop hints
 * and a workspace context menu current. A mouse-down records the operation, anchor, start points
 * and grid step in shared fields, later mouse-moves read them, and a mouse-up or application
 * deactivation clears them. Table controls are wired in AddTableControl and unwired in
 * RemoveTableControl, and every selection change goes through the SelectedTableControl setter. The
 * connector manager is built when WorkArea is assigned, so WorkArea must be set before tables are
 * added or selected.
 */
using Morph.CSContracts;
using Table = Morph.CSContracts.Table;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.Workspace.Connectors;
using Morph.Workflow.WorkArea;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Raw = System.Windows;

namespace Morph.Workflow.Workspace
{
    // The drop arguments with the dropped files (ControlFactory.cs), which the FileDropEventHandler delegate
    // takes; the namespace Morph holds another FileDropEventArgs (a single file name)
    using FileDropEventArgs = global::FileDropEventArgs;

    internal partial class WorkspaceControl
    {
        /// <summary>
        /// Half-width in pixels of the band around each table edge that GetResizeMode treats as a
        /// resize hit. For a table whose left edge is at 100, the left band runs from 95 to 105.
        /// </summary>
        private const double ResizeOffset = 5; // Needs to be at least 4.5 because of rendering.

        /// <summary>
        /// Grid step used while Shift is held during a move or resize. canvas_Render draws grid
        /// dots only when the current step equals this value.
        /// </summary>
        public const int LargeGridStep = 19;

        /// <summary>
        /// Read and written through the MouseOperation property, whose setter also switches
        /// horizontal wheel scrolling.
        /// </summary>
        private MouseOperation _mouseOperation = MouseOperation.None;
        private ResizeAnchor _resizeMode = ResizeAnchor.None;
        /// <summary>
        /// Mouse position, in this control's coordinates, at the moment a title press starts a
        /// move. The move handler measures the pointer's offset from it. It is null when no move
        /// runs.
        /// </summary>
        private Point? _ptStartMove = null;
        /// <summary>
        /// Canvas Left and Top of the table when the move started. The new position is this point
        /// plus the pointer offset.
        /// </summary>
        private Point? _ptStartPos = null;
        /// <summary>
        /// Set by canvas_MouseDown and cleared on every canvas_MouseUp. Clicking empty canvas
        /// clears the selection only when the press also landed on the canvas.
        /// </summary>
        private bool _wasMouseDownOnCanvas = false;
        /// <summary>
        /// A value of 1 means no snapping. It becomes LargeGridStep when Shift is held at the
        /// press, or is pressed during the operation.
        /// </summary>
        private int _gridStep = 1;

        private WorkspaceTableControl _selectedTableControl = null;

        private WorkAreaControl _workArea = null;

        /// <summary>
        /// These context menu fields are filled by InitializeWorkspaceContextMenu from the
        /// cmnuWorkspace resource, then registered with CommandManager in InitializeCommands.
        /// </summary>
        private ContextMenu _cmnuWorkspace = null;
        private MenuItem _mnuPaste = null;
        private MenuItem _mnuPasteData = null;
        private MenuItem _mnuPasteActions = null;
        private MenuItem _mnuAddAction = null;
        private MenuItem _mnuDiagram = null;

        public const string PasteCommandName = "Paste";
        public const string PasteDataCommandName = "PasteData";
        public const string PasteActionsCommandName = "PasteActions";
        public const string AddActionCommandName = "AddAction";
        public const string DiagramCommandName = "Diagram";
        public ShortcutManager CommandManager = new ShortcutManager();

        /// <summary>
        /// Lets leaving analysis mode put a table back into the Minimized state, with MinHeight as
        /// its height, when it was minimized before being maximized.
        /// </summary>
        private bool _wasTableControlMinimizedBeforeAnalysisMode = false;

        private MessageAdorner _dragDropAdorner = null;
        /// <summary>
        /// Translucent overlay that HighlightCanvasOnDrag adds to the canvas and
        /// UnhighlightCanvasAfterDrag removes. A non-null Parent shows it is currently on the
        /// canvas.
        /// </summary>
        private readonly Rectangle _rectDrop = new Rectangle()
        {
            Opacity = 0.2,
            Fill = Brushes.Blue,
        };

        public event CancelObjectEventHandler SelectionChanging;

        public event EventHandler SelectionChanged;

        public event NoteChangedEventHandler TableRenaming;

        public event EventHandler TableRenamed;

        public event EventHandler TableRenamingCanceled;

        public event FileDropEventHandler FileDrop;

        /// <summary>
        /// Replaced with a new instance on every WorkArea assignment. It stays null until then.
        /// </summary>
        private ConnectorManager _connectorManager = null;

        /// <summary>
        /// Set when connectors are requested while this workspace is hidden or its tab is not
        /// selected. CreateConnectorsOnShow builds them later and resets the flag.
        /// </summary>
        private bool _needCreateConnectors = false;

        /// <summary>
        /// The Loaded handler unsubscribes before subscribing, so a Loaded raised more than once
        /// still leaves a single Deactivated subscription. Unloaded removes it again.
        /// </summary>
        public WorkspaceControl()
        {
            InitializeComponent();
            IsVisibleChanged += control_IsVisibleChanged;
            // Leaving the application cancels a pending mouse operation.
            Loaded += (sender, e) =>
            {
                Application.Current.Deactivated -= app_Deactivated;
                Application.Current.Deactivated += app_Deactivated;
            };
            Unloaded += (sender, e) => Application.Current.Deactivated -= app_Deactivated;
            // Created last: it takes this control, which is set up by then.
            DerivePinManager = new WorkspaceMenuController(this);
        }

        /// <summary>
        /// Assigning WorkArea here also creates the connector manager, which selection and
        /// connector methods need.
        /// </summary>
        public WorkspaceControl(WorkAreaControl workArea, Group tab)
            : this()
        {
            this.WorkArea = workArea;
            this.Group = tab;
        }

        /// <summary>
        /// A public delegate field rather than an event. OnTableStartRenaming invokes it with this
        /// control as sender.
        /// </summary>
        public EventHandler TableStartRenaming;

        public bool IsInitiallyShown { get; set; }

        public Group Group { get; set; }

        public WorkspaceMenuController DerivePinManager { get; private set; }

        #region Events

        /// <summary>
        /// Raised both when the control becomes visible and when it is hidden.
        /// CreateConnectorsOnShow acts only in the visible case.
        /// </summary>
        private void control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CreateConnectorsOnShow();
        }

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            SetVisibilityOfDragInfoControls();
        }

        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Resize();
        }

        /// <summary>
        /// Clears any move or resize state, so an operation does not stay active when the button is
        /// released outside the application.
        /// </summary>
        private void app_Deactivated(object sender, EventArgs e)
        {
            CancelMouseOperation();
        }

        #endregion

        public WorkAreaControl WorkArea
        {
            get
            {
                return _workArea;
            }
            set
            {
                _workArea = value;
                // The manager draws on the canvas and takes the work area, so it is rebuilt
                // whenever the work area changes.
                _connectorManager = new ConnectorManager(this, canvas, this.WorkArea);
            }
        }

        /// <summary>
        /// Keeps the welcome grid and the quick tutorial centered in the canvas after a size
        /// change.
        /// </summary>
        public void Resize()
        {
            WpfUtil.CenterElementOnCanvas(gridDrag, canvas, true, true);
            WpfUtil.CenterElementOnCanvas(ctlQuickTutorial, canvas, true, true);
        }

        public void Close()
        {
            this.CommandManager.Clear3();
            this.DerivePinManager.OpenCommandMenu();
        }

        #region TableControlEvents

        /// <summary>
        /// Only left-button presses start anything. Selection switches when another table is
        /// selected, or when the same table has an action or columns selected; clearing
        /// IsActiveActionSelected then leaves the table itself selected. When nothing is selected,
        /// this method does not select the table. tableControl_MouseDown, subscribed to the same
        /// control's MouseDown, does.
        /// </summary>
        private void tableControl_TitleMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            WorkspaceTableControl tblCtl = sender as WorkspaceTableControl;
            if (tblCtl != null)
            {
                if (SelectedTableControl != null && (SelectedTableControl != tblCtl ||
                    SelectedTableControl.IsActiveActionSelected || SelectedTableControl.HasSelectedColumns))
                {
                    SelectedTableControl = tblCtl;
                    SelectedTableControl.IsActiveActionSelected = false;
                }
                else if (SelectedTableControl?.ViewMode == Morph.CSContracts.TableViewMode.ActionsOnly)
                {
                    // The same table was already selected with nothing inside it selected. In the
                    // ActionsOnly view mode, the side bar is asked to show its abandon and apply
                    // buttons.
                    this.WorkArea.SideBar.ShowAbandonAndApplyButtons();
                }

                // No move starts while the title is being edited, or in analysis mode, where the
                // maximized table is pinned at 0,0 and fills the viewport.
                if (tblCtl.IsEditingTitle)
                {
                    return;
                }

                if (AnalysisMode)
                {
                    return;
                }

                // Capturing the title keeps move events arriving while the pointer leaves the
                // table. Both start points are stored in coordinates the move handler can compare
                // against.
                tblCtl.CaptureMouseOnTitle();
                _ptStartMove = tblCtl.TranslatePoint(e.GetPosition(tblCtl), this);
                _ptStartPos = new Point(
                    Canvas.GetLeft(tblCtl),
                    Canvas.GetTop(tblCtl));

                // The step chosen at the press can still change during the drag through
                // canvas_PreviewKeyDown and canvas_PreviewKeyUp.
                _gridStep = Keyboard.Modifiers == ModifierKeys.Shift ? LargeGridStep : 1;
                MouseOperation = MouseOperation.Move;
            }

            // Repaints so the grid dots appear at once when the large step is active.
            canvas.InvalidateVisual();
        }

        private void tableControl_TitleMouseMove(object sender, MouseEventArgs e)
        {
            if (MouseOperation != MouseOperation.Move)
            {
                return;
            }

            WorkspaceTableControl tblCtl = sender as WorkspaceTableControl;
            if (tblCtl != null)
            {
                // The pointer is clamped to the control's top-left quadrant, then its offset from
                // the press is added to the table's start position. For example, a start Left of
                // 152 and a pointer 38 pixels right of the press give 190, which is already a
                // multiple of 19. The result is rounded to the grid step and clamped at 0.
                Point pt = tblCtl.TranslatePoint(e.GetPosition(tblCtl), this);

                if (pt.X < 0)
                {
                    pt.X = 0;
                }

                if (pt.Y < 0)
                {
                    pt.Y = 0;
                }

                int xB = (int)pt.X;
                int yB = (int)pt.Y;
                int x = xB - (int)_ptStartMove.Value.X;
                int y = yB - (int)_ptStartMove.Value.Y;

                int xL = (int)_ptStartPos.Value.X + x;
                xL = (int)WindowHelper.RoundToMultiple(xL, _gridStep);

                if (xL < 0)
                {
                    xL = 0;
                }

                int yT = (int)_ptStartPos.Value.Y + y;
                yT = (int)WindowHelper.RoundToMultiple(yT, _gridStep);

                if (yT < 0)
                {
                    yT = 0;
                }

                // Returning here when the snapped position is unchanged avoids updating connectors
                // and marking the project changed on every small pointer move.
                if (Canvas.GetLeft(tblCtl) == xL && Canvas.GetTop(tblCtl) == yT)
                {
                    return;
                }

                bool skipXUpdate = false;
                bool skipYUpdate = false;

                // When the stored position is off the grid, small offsets keep the table where it
                // is. With Left 100 and step 19, rem is 5, and offsets between -5 and 14 skip the
                // X update until the pointer reaches the next grid line. With step 1, whole-number
                // positions give rem 0, so nothing is skipped.
                double rem = tblCtl.Table.Left % _gridStep;

                if (rem > 0)
                {
                    if (Morph.CSContracts.Util.NumberUtil.IsBetween(x, -rem, _gridStep - rem, true, true))
                    {
                        skipXUpdate = true;
                    }
                }

                rem = tblCtl.Table.Top % _gridStep;

                if (rem > 0)
                {
                    if (Morph.CSContracts.Util.NumberUtil.IsBetween(y, -rem, _gridStep - rem, true, true))
                    {
                        skipYUpdate = true;
                    }
                }

                // Canvas position and the Table model are updated together. Leaving analysis mode
                // reads the stored Left and Top back.
                if (!skipXUpdate)
                {
                    Canvas.SetLeft(tblCtl, xL);
                    tblCtl.Table.Left = xL;
                }

                if (!skipYUpdate)
                {
                    Canvas.SetTop(tblCtl, yT);
                    tblCtl.Table.Top = yT;
                }

                // Connectors follow the moved table, and the project is flagged as changed.
                UpdateConnectors();
                this.WorkArea.Project.IsChanged = true;
            }
        }

        private void tableControl_TitleMouseUp(object sender, MouseButtonEventArgs e)
        {
            WorkspaceTableControl tblCtl = sender as WorkspaceTableControl;
            if (tblCtl != null)
            {
                tblCtl.ReleaseMouseCaptureOnTitle();
                _ptStartMove = null;
                _ptStartPos = null;

                // The canvas measures again after the table's new position before the operation is
                // reset and the grid dots are cleared.
                canvas.InvalidateMeasure();

                MouseOperation = MouseOperation.None;
                canvas.InvalidateVisual();
            }
        }

        /// <summary>
        /// Any mouse-down on a table selects it. The setter returns early when it is already
        /// selected.
        /// </summary>
        private void tableControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WorkspaceTableControl tblCtl = sender as WorkspaceTableControl;
            if (tblCtl != null)
            {
                SelectedTableControl = tblCtl;
            }
        }

        // Required, because the event in the scroll bar has its 'Handled' set to 'True'.
        private void tableControl_ScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press on the selected table's scroll bar needs no selection change. Otherwise
            // SelectionChanging listeners may cancel the change, and cancelling marks the press
            // handled.
            if (SelectedTableControl == sender)
            {
                return;
            }

            CancelObjectEventArgs args = new CancelObjectEventArgs(sender);
            OnSelectionChanging(args);
            e.Handled = args.Cancel;

            if (!e.Handled)
            {
                WorkspaceTableControl tblCtl = (WorkspaceTableControl)sender;
                SelectedTableControl = tblCtl;

                tableControl_MouseDown(sender, e);
            }
        }

        private void tableControl_SelectionChanging(object sender, CancelObjectEventArgs e)
        {
            OnSelectionChanging(e);
        }

        private void tableControl_SelectionChanged(object sender, EventArgs e)
        {
            OnSelectionChanged();
        }

        private void tableControl_StartRenaming(object sender, EventArgs e)
        {
            OnTableStartRenaming(sender, e);
        }

        private void tableControl_Renaming(object sender, ValueChangingEventArgs e)
        {
            OnTableRenaming(sender, e);
        }

        private void tableControl_Renamed(object sender, EventArgs e)
        {
            OnTableRenamed(sender);
        }

        private void tableControl_RenamingCanceled(object sender, EventArgs e)
        {
            OnTableRenamingCanceled(sender);
        }

        /// <summary>
        /// A layout change in one table rebuilds every connector rather than only repositioning
        /// them, after refreshing the selection menu.
        /// </summary>
        private void tableControl_LayoutChanged(object sender, EventArgs e)
        {
            DerivePinManager.ShowMenuForSelection();
            _connectorManager.CreateConnectors();
        }

        /// <summary>
        /// Marking the request handled stops enclosing scroll viewers from scrolling to a table
        /// that does not allow it. Otherwise the request continues unchanged.
        /// </summary>
        private void tableControl_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (!((WorkspaceTableControl)sender).AllowBringIntoView)
            {
                e.Handled = true;
                return;
            }
        }

        #endregion

        #region canvas

        /// <summary>
        /// Runs before the table and canvas mouse-down handlers. A hit on a menu pin raises
        /// nothing. A connector hit raises SelectionChanging with the connector as candidate, and
        /// empty canvas raises it with null. A hit on a table leaves args null, because the table's
        /// own handlers raise the event.
        /// </summary>
        private void canvas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(canvas);
            CancelObjectEventArgs args = null;

            DerivePin pin = DerivePinManager.HitTestTableMenu(pt);
            if (pin != null)
            {
                return;
            }

            ConnectorSelectorBase conn = _connectorManager.ConnectorFromPoint(pt);
            if (conn != null)
            {
                args = new CancelObjectEventArgs(conn);
            }
            else
            {
                WorkspaceTableControl worktable = TableControlFromPoint(pt);
                if (worktable == null)
                {
                    args = new CancelObjectEventArgs(null);
                }
            }

            // A cancel marks the tunnelling event handled, so the mouse-down handlers that would
            // follow do not run.
            if (args != null)
            {
                OnSelectionChanging(args);
                e.Handled = args.Cancel;
            }
        }

        private void canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _wasMouseDownOnCanvas = true;

            // Focusing the canvas routes keyboard input through it, which the Shift preview
            // handlers below rely on.
            canvas.Focus();

            Point pt = e.GetPosition(canvas);
            WorkspaceTableControl tblCtl = TableControlFromPoint(pt);
            DerivePin pin = DerivePinManager.HitTestTableMenu(pt);
            // The right button opens the workspace menu only over empty canvas away from any menu
            // pin. A press over a table or pin opens nothing here.
            if (e.ChangedButton == MouseButton.Right)
            {
                if (tblCtl == null && pin == null)
                {
                    OpenWorkspaceContextMenu();
                }
            }
            else if (e.ChangedButton == MouseButton.Left)
            {
                if (tblCtl == null)
                {
                    return;
                }

                ResizeAnchor resizeMode = GetResizeMode(pt,
                Canvas.GetLeft(tblCtl), Canvas.GetTop(tblCtl),
                tblCtl.ActualWidth, tblCtl.ActualHeight);

                // A minimized table keeps a fixed height, so only its left and right edges can
                // resize it. Corner and top or bottom hits fall back to a plain selection.
                if (tblCtl.State == Morph.CSContracts.TableState.Minimized &&
                    !resizeMode.IsOneOf(ResizeAnchor.Left, ResizeAnchor.Right))
                {
                    resizeMode = ResizeAnchor.None;
                }

                if (resizeMode != ResizeAnchor.None)
                {
                    MouseOperation = MouseOperation.Resize;
                    _resizeMode = resizeMode;
                    _gridStep = Keyboard.Modifiers == ModifierKeys.Shift ? LargeGridStep : 1;
                    canvas.InvalidateVisual();
                }

                // Selecting moves the control to the end of the canvas children. Mouse capture is
                // taken only after that, because removing an element from the visual tree releases
                // its capture.
                SelectedTableControl = tblCtl;

                if (resizeMode != ResizeAnchor.None)
                {
                    tblCtl.CaptureMouse();
                }
            }
        }

        /// <summary>
        /// In analysis mode the maximized table cannot be resized, so the cursor is not changed
        /// either.
        /// </summary>
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (AnalysisMode)
            {
                return;
            }

            Point pt = e.GetPosition(canvas);
            // When idle with no capture, only the cursor over the hovered table is updated, using
            // the same edge rules as the mouse-down handler.
            if (MouseOperation == MouseOperation.None && Mouse.Captured == null)
            {
                WorkspaceTableControl tblCtl = TableControlFromPoint(pt);

                if (tblCtl == null)
                {
                    return;
                }

                ResizeAnchor resizeMode = GetResizeMode(pt,
                    Canvas.GetLeft(tblCtl), Canvas.GetTop(tblCtl),
                    tblCtl.ActualWidth, tblCtl.ActualHeight);

                if (tblCtl.State == TableState.Minimized &&
                !resizeMode.IsOneOf(ResizeAnchor.Left, ResizeAnchor.Right))
                {
                    resizeMode = ResizeAnchor.None;
                }

                tblCtl.Cursor = GetResizeCursor(resizeMode);
            }
            else if (MouseOperation == MouseOperation.Resize)
            {
                // Resizing continues only while the left button is still down and a table is
                // selected.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }

                if (_selectedTableControl == null)
                {
                    return;
                }

                // The number of visible action buttons before the resize shows later whether the
                // new size changed it. Action input connectors must then be rebuilt rather than
                // moved.
                int nActionButtonsVisible = SelectedTableControl != null ? SelectedTableControl.VisibleActionButtonCount : 0; // prior change

                Table table = _selectedTableControl.Table;
                bool skipXUpdate = false;
                bool skipYUpdate = false;

                // Here left holds the stored width and x the stored left edge, so right is the
                // stored right edge. The pointer X is snapped to the grid and clamped at 0.
                double left = table.Width;
                double x = table.Left;
                double right = x + left;
                double xB = WindowHelper.RoundToMultiple(pt.X, _gridStep);

                if (xB < 0)
                {
                    xB = 0;
                }

                // The current width, truncated to a whole number, is kept when no horizontal
                // anchor applies or the update is skipped.
                double width = (int)_selectedTableControl.Width;
                // For right-side anchors the width becomes snapped pointer X minus the left edge.
                // With Left 100 and a pointer at 250 on step 19, xB is 247 and the width 147. With
                // Width 150, right is 250 and rem 3, so pointer offsets between -3 and 16 from the
                // edge leave the width alone.
                if (_resizeMode == ResizeAnchor.Right || _resizeMode == ResizeAnchor.TopRight || _resizeMode == ResizeAnchor.BottomRight)
                {
                    double rem = right % _gridStep;

                    if (rem > 0)
                    {
                        if (Morph.CSContracts.Util.NumberUtil.IsBetween(pt.X - right, -rem, _gridStep - rem, true, true))
                        {
                            skipXUpdate = true;
                        }
                    }

                    if (!skipXUpdate)
                    {
                        width = xB - x;
                    }
                }

                // For left-side anchors the right edge stays fixed. The width is right minus the
                // snapped pointer X, and the new left edge is clamped between 0 and right minus
                // MinWidth, so it cannot cross the right edge.
                if (_resizeMode == ResizeAnchor.Left || _resizeMode == ResizeAnchor.TopLeft || _resizeMode == ResizeAnchor.BottomLeft)
                {
                    double rem = x % _gridStep;

                    if (rem > 0)
                    {
                        if (Morph.CSContracts.Util.NumberUtil.IsBetween(pt.X - x, -rem, _gridStep - rem, true, true))
                        {
                            skipXUpdate = true;
                        }
                    }

                    if (!skipXUpdate)
                    {
                        double xL = xB;
                        width = right - xL;
                        NumberUtil.MakeBetween(ref xL, 0, right - _selectedTableControl.MinWidth);

                        table.Left = xL;
                        Canvas.SetLeft(_selectedTableControl, xL);
                    }
                }

                // The minimum width wins over any computed width, including one that the left
                // clamp would otherwise leave too small.
                if (width < _selectedTableControl.MinWidth)
                {
                    width = _selectedTableControl.MinWidth;
                }

                // The control and the Table model get the same width, so the size survives leaving
                // analysis mode and is stored with the table.
                _selectedTableControl.Width = width;
                table.Width = width;

                // Height changes only in the Normal state, with the same snapping and skipping
                // rules as the width. Other states hold the control at MinHeight but leave
                // table.Height untouched, so the stored height is kept.
                if (_selectedTableControl.State == TableState.Normal)
                {
                    double height = table.Height;
                    double top = table.Top;
                    double bottom = top + height;
                    double yB = WindowHelper.RoundToMultiple(pt.Y, _gridStep);

                    if (yB < 0)
                    {
                        yB = 0;
                    }

                    double newHeight = height;
                    if (_resizeMode == ResizeAnchor.Bottom || _resizeMode == ResizeAnchor.BottomLeft || _resizeMode == ResizeAnchor.BottomRight)
                    {
                        double rem = bottom % _gridStep;

                        if (rem > 0)
                        {
                            if (Morph.CSContracts.Util.NumberUtil.IsBetween(pt.Y - bottom, -rem, _gridStep - rem, true, true))
                            {
                                skipYUpdate = true;
                            }
                        }

                        if (!skipYUpdate)
                        {
                            newHeight = yB - top;
                        }
                    }

                    // For top-side anchors the bottom edge stays fixed, and the top is clamped
                    // between 0 and bottom minus MinHeight.
                    if (_resizeMode == ResizeAnchor.Top || _resizeMode == ResizeAnchor.TopLeft || _resizeMode == ResizeAnchor.TopRight)
                    {
                        double rem = top % _gridStep;

                        if (rem > 0)
                        {
                            if (Morph.CSContracts.Util.NumberUtil.IsBetween(pt.Y - top, -rem, _gridStep - rem, true, true))
                            {
                                skipYUpdate = true;
                            }
                        }

                        if (!skipYUpdate)
                        {
                            double yT = yB;
                            newHeight = bottom - yT;
                            NumberUtil.MakeBetween(ref yT, 0, bottom - _selectedTableControl.MinHeight);

                            table.Top = yT;
                            Canvas.SetTop(_selectedTableControl, yT);
                        }
                    }

                    if (newHeight < _selectedTableControl.MinHeight)
                    {
                        newHeight = _selectedTableControl.MinHeight;
                    }

                    _selectedTableControl.Height = newHeight;
                    table.Height = newHeight;
                }
                else
                {
                    _selectedTableControl.Height = _selectedTableControl.MinHeight;
                }

                // UpdateLayout makes VisibleActionButtonCount reflect the new size before it is
                // compared with the count taken at the start.
                if (SelectedTableControl != null)
                {
                    SelectedTableControl.UpdateLayout();
                    if (SelectedTableControl.VisibleActionButtonCount != nActionButtonsVisible)
                    {
                        _connectorManager.CreateActionInputConnectorsForTable(SelectedTableControl, true);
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
                // The project is flagged as changed on every resize move event.
                this.WorkArea.Project.IsChanged = true;
            }
        }

        private void canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A resize ends by releasing the capture taken on the table. A left release over empty
            // canvas, not ending a scroll bar drag and pressed on the canvas too, clears the
            // selection and asks the side bar for its abandon and apply buttons.
            if (MouseOperation == MouseOperation.Resize && _selectedTableControl != null)
            {
                _selectedTableControl.ReleaseMouseCapture();
            }
            else if (e.ChangedButton == MouseButton.Left)
            {
                if (!scrollViewer.IsScrollBarDragged())
                {
                    if (_wasMouseDownOnCanvas)
                    {
                        Point pt = e.GetPosition(canvas);
                        WorkspaceTableControl tblCtl = TableControlFromPoint(pt);
                        if (tblCtl == null)
                        {
                            SelectedTableControl = null;
                            this.WorkArea.SideBar.ShowAbandonAndApplyButtons();
                        }
                    }
                }
            }

            // All mouse state is reset whatever the button or operation, which also ends title
            // moves.
            _wasMouseDownOnCanvas = false;
            _ptStartMove = null;
            _ptStartPos = null;
            _resizeMode = ResizeAnchor.None;
            MouseOperation = MouseOperation.None;
            canvas.InvalidateVisual();
        }

        /// <summary>
        /// While moving or resizing on the large step, gray one-pixel dots are drawn at every
        /// multiple of 19 on both axes. A 1900 by 950 canvas gets 101 times 51, or 5151, dots per
        /// render.
        /// </summary>
        private void canvas_Render(object sender, ObjectEventArgs<DrawingContext> e)
        {
            DrawingContext dc = e.Object;
            if (MouseOperation.IsOneOf(MouseOperation.Move, MouseOperation.Resize) && _gridStep == LargeGridStep)
            {
                // X
                for (double x = 0; x <= canvas.ActualWidth; x += _gridStep)
                {
                    // Y
                    for (double y = 0; y <= canvas.ActualHeight; y += _gridStep)
                    {
                        dc.DrawRectangle(Brushes.Gray, null, new Rect(x, y, 1, 1));
                    }
                }
            }
        }

        /// <summary>
        /// Pressing Shift during an operation switches to the large step and repaints. Idle presses
        /// are ignored, and the key event is left unhandled.
        /// </summary>
        private void canvas_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                if (MouseOperation != MouseOperation.None)
                {
                    _gridStep = LargeGridStep;
                    canvas.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Releasing Shift during an operation returns to step 1, removes the dots and marks the
        /// key event handled.
        /// </summary>
        private void canvas_PreviewKeyUp(object sender, KeyEventArgs e)
        {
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

        #endregion

        #region Helpers

        /// <summary>
        /// Tests the pointer against bands that extend ResizeOffset on both sides of each edge.
        /// Callers hit-test a table first, so in practice only the inner half of each band is
        /// reached. Corners are checked before single edges. A table at 100,50 sized 200 by 100
        /// gives BottomRight for the point 298,151.
        /// </summary>
        private static ResizeAnchor GetResizeMode(Point pt,
            double x, double y, double width, double height)
        {
            bool hasLeft = NumberUtil.IsBetween(pt.X, x - ResizeOffset, x + ResizeOffset, true, true);
            bool hasRight = NumberUtil.IsBetween(pt.X, x + width - ResizeOffset, x + width + ResizeOffset, true, true);

            bool hasTop = NumberUtil.IsBetween(pt.Y, y - ResizeOffset, y + ResizeOffset, true, true);
            bool hasBottom = NumberUtil.IsBetween(pt.Y, y + height - ResizeOffset, y + height + ResizeOffset, true, true);

            bool hasTopLeft = hasLeft && hasTop;
            bool hasTopRight = hasRight && hasTop;
            bool hasBottomLeft = hasLeft && hasBottom;
            bool hasBottomRight = hasRight && hasBottom;

            // When a table is 10 pixels wide or less, its left and right bands overlap, and left
            // wins because it is tested first.
            if (hasTopLeft)
            {
                return ResizeAnchor.TopLeft;
            }
            if (hasTopRight)
            {
                return ResizeAnchor.TopRight;
            }
            if (hasBottomLeft)
            {
                return ResizeAnchor.BottomLeft;
            }
            if (hasBottomRight)
            {
                return ResizeAnchor.BottomRight;
            }
            if (hasLeft)
            {
                return ResizeAnchor.Left;
            }
            if (hasRight)
            {
                return ResizeAnchor.Right;
            }
            if (hasTop)
            {
                return ResizeAnchor.Top;
            }
            if (hasBottom)
            {
                return ResizeAnchor.Bottom;
            }

            return ResizeAnchor.None;
        }

        /// <summary>
        /// Maps each anchor to the matching WPF sizing cursor. None maps to the arrow.
        /// </summary>
        private static Cursor GetResizeCursor(ResizeAnchor resizeMode)
        {
            if (resizeMode == ResizeAnchor.TopLeft || resizeMode == ResizeAnchor.BottomRight)
            {
                return Cursors.SizeNWSE;
            }
            if (resizeMode == ResizeAnchor.TopRight || resizeMode == ResizeAnchor.BottomLeft)
            {
                return Cursors.SizeNESW;
            }
            if (resizeMode == ResizeAnchor.Left || resizeMode == ResizeAnchor.Right)
            {
                return Cursors.SizeWE;
            }
            if (resizeMode == ResizeAnchor.Top || resizeMode == ResizeAnchor.Bottom)
            {
                return Cursors.SizeNS;
            }

            return Cursors.Arrow;
        }

        private MouseOperation MouseOperation
        {
            get
            {
                return _mouseOperation;
            }
            set
            {
                _mouseOperation = value;
                // Horizontal wheel scrolling is enabled only while no move or resize runs.
                scrollViewer.UseMouseWheelForHorizontalScrolling = _mouseOperation == MouseOperation.None;
            }
        }

        /// <summary>
        /// Used when the application loses activation. Unlike canvas_MouseUp, it neither releases
        /// mouse capture nor repaints the canvas.
        /// </summary>
        private void CancelMouseOperation()
        {
            MouseOperation = MouseOperation.None;
            _resizeMode = ResizeAnchor.None;
            _ptStartMove = null;
            _ptStartPos = null;
        }

        /// <summary>
        /// Finds the element under the point and walks up its parents to the enclosing table
        /// control. Returns null when nothing is hit or the hit element is not inside a table
        /// control.
        /// </summary>
        private WorkspaceTableControl TableControlFromPoint(Point pt)
        {
            var obj = WpfUtil.ObjectFromPoint(canvas, pt);
            if (obj == null)
            {
                return null;
            }
            return WpfUtil.FindParentByType<WorkspaceTableControl>(obj);
        }

        #endregion

        #region Control management

        /// <summary>
        /// A table added without selection is explicitly marked unselected. The current selection
        /// stays as it was.
        /// </summary>
        public WorkspaceTableControl AddTable(Table table, bool isSelected = true)
        {
            WorkspaceTableControl tblCtl = new WorkspaceTableControl(table, this);
            AddTableControl(tblCtl);
            if (isSelected)
            {
                SelectedTableControl = tblCtl;
            }
            else
            {
                tblCtl.IsSelected = false;
            }

            return tblCtl;
        }

        public void AddTableControl(WorkspaceTableControl tblCtl)
        {
            canvas.Children.Add(tblCtl);
            tblCtl.Workspace = this;

            // The control takes its canvas position from the Table model, which moves and resizes
            // keep current.
            Canvas.SetLeft(tblCtl, tblCtl.Table.Left);
            Canvas.SetTop(tblCtl, tblCtl.Table.Top);
            tblCtl.BringIntoView();

            // Each handler subscribed here has a matching unsubscription in RemoveTableControl.
            // Any new one needs both.
            tblCtl.TitleMouseDown += tableControl_TitleMouseDown;
            tblCtl.TitleMouseMove += tableControl_TitleMouseMove;
            tblCtl.TitleMouseUp += tableControl_TitleMouseUp;
            tblCtl.MouseDown += tableControl_MouseDown;

            tblCtl.SelectionChanging += tableControl_SelectionChanging;
            tblCtl.SelectionChanged += tableControl_SelectionChanged;

            tblCtl.StartRenaming += tableControl_StartRenaming;
            tblCtl.Renaming += tableControl_Renaming;
            tblCtl.Renamed += tableControl_Renamed;
            tblCtl.RenamingCanceled += tableControl_RenamingCanceled;

            tblCtl.LayoutChanged += tableControl_LayoutChanged;
            tblCtl.ScrollBarPreviewMouseDown += tableControl_ScrollBarPreviewMouseDown;

            tblCtl.RequestBringIntoView += tableControl_RequestBringIntoView;
            // The font size comes from the work area, so WorkArea must already be set.
            tblCtl.TableFontSize = this.WorkArea.TableFontSize;

            // The table count changed, so the tutorial and welcome controls may need to appear or
            // disappear.
            SetVisibilityOfDragInfoControls();
        }

        public void RemoveTableControl(WorkspaceTableControl tblCtl)
        {
            canvas.Children.Remove(tblCtl);
            tblCtl.Workspace = null;

            tblCtl.TitleMouseDown -= tableControl_TitleMouseDown;
            tblCtl.TitleMouseMove -= tableControl_TitleMouseMove;
            tblCtl.TitleMouseUp -= tableControl_TitleMouseUp;
            tblCtl.MouseDown -= tableControl_MouseDown;
            tblCtl.SelectionChanging -= tableControl_SelectionChanging;
            tblCtl.SelectionChanged -= tableControl_SelectionChanged;

            tblCtl.StartRenaming -= tableControl_StartRenaming;
            tblCtl.Renaming -= tableControl_Renaming;
            tblCtl.Renamed -= tableControl_Renamed;
            tblCtl.RenamingCanceled -= tableControl_RenamingCanceled;

            tblCtl.LayoutChanged -= tableControl_LayoutChanged;
            tblCtl.ScrollBarPreviewMouseDown -= tableControl_ScrollBarPreviewMouseDown;

            tblCtl.RequestBringIntoView -= tableControl_RequestBringIntoView;
            
            // Clearing through the setter raises SelectionChanged and refreshes connectors and
            // menus for the removed selection.
            if (tblCtl == _selectedTableControl)
            {
                SelectedTableControl = null;
            }

            SetVisibilityOfDragInfoControls();
        }

        /// <summary>
        /// Setting a table that has no control on the canvas clears the selection.
        /// </summary>
        public Table SelectedTable
        {
            get
            {
                return _selectedTableControl?.Table;
            }
            set
            {
                SelectedTableControl = FindTableControlByTable(value);
            }
        }

        /// <summary>
        /// Does not raise SelectionChanging; callers raise it beforehand. Setting the current value
        /// does nothing.
        /// </summary>
        public WorkspaceTableControl SelectedTableControl
        {
            get
            {
                return _selectedTableControl;
            }
            set
            {
                if (_selectedTableControl == value)
                {
                    return;
                }

                _selectedTableControl = value;
                WorkspaceTableControls.ForEach(tblCtl => tblCtl.IsSelected = tblCtl == _selectedTableControl);

                // Removing and re-adding the selected control puts it last among the canvas
                // children, so it is drawn above the other tables.
                if (_selectedTableControl != null)
                {
                    canvas.Children.Remove(_selectedTableControl);
                    canvas.Children.Add(_selectedTableControl);

                    _selectedTableControl.Focus();
                }

                _connectorManager.ZOrderConnectors();

                DerivePinManager.ShowMenuForSelection();

                // Group.Tables is rebuilt in canvas child order, so the group keeps the same
                // stacking as the canvas, with the selected table last. This runs on every
                // selection change, including a change to null.
                var newOrder = Group.Tables.OrderBy(tbl => canvas.Children.IndexOf(FindTableControlByTable(tbl)));
                Group.Tables = new TableCollection(Group, newOrder);

                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Builds a new list from the canvas children on every access. Other children, such as the
        /// drop rectangle, are left out.
        /// </summary>
        public List<WorkspaceTableControl> WorkspaceTableControls
        {
            get
            {
                return canvas.Children.OfType<WorkspaceTableControl>().ToList();
            }
        }

        /// <summary>
        /// SingleOrDefault returns null when no control shows the table, and throws when more than
        /// one does.
        /// </summary>
        public WorkspaceTableControl FindTableControlByTable(Table table)
        {
            return WorkspaceTableControls.SingleOrDefault(tc => tc.Table == table);
        }

        /// <summary>
        /// Refreshes a table when it has no active action or when the active action's output is not
        /// valid.
        /// </summary>
        public void RefreshTableControlsWithInvalidData()
        {
            foreach (WorkspaceTableControl tc in WorkspaceTableControls)
            {
                if (tc.ActiveAction == null || !tc.ActiveAction.IsOutputValid)
                {
                    tc.Refresh();
                }
            }
        }

        public void CancelEditingTitle()
        {
            WorkspaceTableControls.ForEach(b => b.CancelEditingTitle());
        }

        /// <summary>
        /// Stops at the first control that refuses its title edit. Later controls are not asked,
        /// and the result is false.
        /// </summary>
        public bool AcceptEditingTitle()
        {
            foreach (WorkspaceTableControl tblCtl in WorkspaceTableControls)
            {
                if (!tblCtl.AcceptEditingTitle())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Cycles through Group.Tables. Because selecting moves a table to the end, with A, B and C
        /// and C selected, the next call picks A, the order becomes B, C, A, and the following
        /// calls pick B and then C. A single selected table stays selected. A selected table
        /// outside the group gives index -1, so the first table is chosen.
        /// </summary>
        public void SelectNextTableControl()
        {
            if (this.SelectedTable == null)
            {
                if (this.Group.Tables.Count > 0)
                {
                    this.SelectedTable = this.Group.Tables[0];
                }
            }
            else
            {
                if (this.Group.Tables.Count > 1)
                {
                    int index = this.Group.Tables.IndexOf(this.SelectedTable);
                    if (index < (this.Group.Tables.Count - 1))
                    {
                        this.SelectedTable = this.Group.Tables[index + 1];
                    }
                    else
                    {
                        this.SelectedTable = this.Group.Tables[0];
                    }
                }
            }
        }

        public Cell ActiveCell
        {
            get
            {
                return SelectedTableControl?.ActiveCell;
            }
        }

        public string Title
        {
            get 
            {
                return ParentTabItem?.Title;
            }
        }

        public GroupTabControl ParentTabControl
        {
            get
            {
                return WpfUtil.FindParentByType<GroupTabControl>(this);
            }
        }

        public GroupTabItem ParentTabItem
        {
            get
            {
                // Null when the control is not hosted directly in a GroupTabItem, and Title is
                // then null as well.
                return Parent as GroupTabItem;
            }
        }

        public Module Module
        {
            get
            {
                return Group.Module;
            }
        }
        #endregion

        #region Analysis mode

        public WorkspaceTableControl MaximizedTableControl { get; private set; }

        /// <summary>
        /// True exactly while a control is maximized. Setting true without a selection, or false
        /// when nothing is maximized, returns before the menu and diagram button are refreshed.
        /// </summary>
        public bool AnalysisMode
        {
            get
            {
                return MaximizedTableControl != null;
            }
            set
            {
                if (value) // Maximize
                {
                    if (_selectedTableControl == null)
                    {
                        return;
                    }

                    // The Table model's position and size are not touched here, and restoring
                    // reads them back.
                    MaximizedTableControl = _selectedTableControl;
                    _wasTableControlMinimizedBeforeAnalysisMode = MaximizedTableControl.State == Morph.CSContracts.TableState.Minimized;
                    MaximizedTableControl.State = TableState.MaximizedForAnalysis;

                    // Scroll bars are disabled while the table fills the viewport. The other
                    // tables are hidden and their connectors cleared.
                    scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

                    Canvas.SetLeft(MaximizedTableControl, 0);
                    Canvas.SetTop(MaximizedTableControl, 0);

                    MaximizedTableControl.HideBorder();

                    MaximizedTableControl.Width = scrollViewer.ActualWidth;
                    MaximizedTableControl.Height = scrollViewer.ActualHeight;

                    var otherTableControls = WorkspaceTableControls.Except(new[] { MaximizedTableControl }).ToArray();
                    WpfUtil.SetVisibility(false, otherTableControls);
                    _connectorManager.ClearConnectors();

                    MaximizedTableControl.Focus();
                }
                else // Restore
                {
                    if (MaximizedTableControl == null)
                    {
                        return;
                    }

                    MaximizedTableControl.State = _wasTableControlMinimizedBeforeAnalysisMode ? TableState.Minimized : TableState.Normal;
                    // Size and position come back from the Table, which moves and resizes keep
                    // current; a minimized table takes MinHeight instead of the stored height.
                    MaximizedTableControl.Width = MaximizedTableControl.Table.Width;
                    MaximizedTableControl.Height = _wasTableControlMinimizedBeforeAnalysisMode ? MaximizedTableControl.MinHeight : MaximizedTableControl.Table.Height;

                    Canvas.SetLeft(MaximizedTableControl, MaximizedTableControl.Table.Left);
                    Canvas.SetTop(MaximizedTableControl, MaximizedTableControl.Table.Top);

                    scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                    var otherTableControls = WorkspaceTableControls.Except(new[] { MaximizedTableControl }).ToArray();
                    WpfUtil.SetVisibility(true, otherTableControls);
                    MaximizedTableControl.ShowBorder();
                    // MaximizedTableControl must be cleared before CreateConnectors, which does
                    // nothing while AnalysisMode is true.
                    MaximizedTableControl = null;
                    CreateConnectors();
                }

                DerivePinManager.ShowMenuForSelection();
                SetDiagramButtonPlacementAndVisibility();
            }
        }

        #endregion

        #region Object minimization

        /// <summary>
        /// A table maximized for analysis counts as not minimized, so it makes CanMinimizeObjects
        /// true.
        /// </summary>
        public bool CanMinimizeObjects
        {
            get
            {
                return WorkspaceTableControls.Any(b => b.State != Morph.CSContracts.TableState.Minimized);
            }
        }

        public bool CanRestoreObjects
        {
            get
            {
                return WorkspaceTableControls.Any(b => b.State == Morph.CSContracts.TableState.Minimized);
            }
        }

        public void MinimizeObjects()
        {
            WorkspaceTableControls.ForEach(b => b.SetState(TableState.Minimized));
        }

        public void RestoreObjects()
        {
            WorkspaceTableControls.ForEach(b => b.SetState(TableState.Normal));
        }

        #endregion

        #region Workspace events

        /// <summary>
        /// Shows at most one adorner at a time. A call with no image and empty text does nothing.
        /// The tutorial and welcome controls are hidden during the drag.
        /// </summary>
        public void AddDragDropAdorner(ImageSource img, string text)
        {
            if (_dragDropAdorner == null)
            {
                if (img != null || !string.IsNullOrEmpty(text))
                {
                    SetVisibilityOfDragInfoControls(true);
                    _dragDropAdorner = new MessageAdorner(this, img, text, true);
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                    layer.Add(_dragDropAdorner);
                }
            }
        }

        /// <summary>
        /// After removing the adorner, the tutorial or welcome control is shown again when there
        /// are no tables.
        /// </summary>
        public void RemoveDragDropAdorner()
        {
            if (_dragDropAdorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                layer.Remove(_dragDropAdorner);
                _dragDropAdorner = null;
                SetVisibilityOfDragInfoControls();
            }
        }

        /// <summary>
        /// Highlights only when the pointer is over empty canvas. The overlay is added once, sized
        /// to the viewport and placed at the scroll offsets, so it covers the visible part of the
        /// canvas. A zero-sized viewport adds no overlay.
        /// </summary>
        private void HighlightCanvasOnDrag(Point pt)
        {
            if (TableControlFromPoint(pt) == null)
            {
                canvas.Background = (Brush)FindResource("DragCanvasActive");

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
            canvas.Background = (Brush)FindResource("DragCanvasNormal");

            if (_rectDrop.Parent != null)
            {
                canvas.Children.Remove(_rectDrop);
            }
        }

        /// <summary>
        /// With no tables and no drag, exactly one control shows. The tutorial appears when its tip
        /// is not suppressed, and the welcome grid when it is. Otherwise both are hidden.
        /// </summary>
        private void SetVisibilityOfDragInfoControls(bool isDragging = false)
        {
            bool showTutorial = !isDragging && WorkspaceTableControls.Count == 0 && !QuickTutorialManager.IsTipSuppressed(default(ActionItem));
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(showTutorial, ctlQuickTutorial);

            bool showWelcome = !isDragging && WorkspaceTableControls.Count == 0 && QuickTutorialManager.IsTipSuppressed(default(ActionItem));
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(showWelcome, gridDrag);
        }

        /// <summary>
        /// Drags carrying a list of actions use the canvas highlight. Any other drag uses the
        /// message adorner.
        /// </summary>
        private void canvas_DragLeave(object sender, DragEventArgs e)
        {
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

        #endregion

        #region Action drop zone

        /// <summary>
        /// Passing null excludes nothing, so every table shows its drop zone.
        /// </summary>
        public void ShowActionDropZones(bool multipleActions, WorkspaceTableControl tblCtlExcept = null)
        {
            WorkspaceTableControls.Except(new[] { tblCtlExcept }).ToList().ForEach(b => b.ShowActionDropZone(multipleActions));
        }

        public void HideActionDropZones()
        {
            WorkspaceTableControls.ForEach(b => b.HideActionDropZone());
        }

        #endregion

        #region Connectors

        /// <summary>
        /// In analysis mode connectors are neither built nor deferred. Otherwise they are built
        /// only when this workspace is visible and its tab is the selected one, and deferred in
        /// every other case.
        /// </summary>
        public void CreateConnectors()
        {
            if (AnalysisMode)
            {
                return;
            }

            bool isWorkAreaSelected = ParentTabControl != null && ParentTabItem != null &&
                ParentTabControl.SelectedItem == ParentTabItem;
            if (IsVisible && isWorkAreaSelected)
            {
                _connectorManager.CreateConnectors();
            }
            else
            {
                _needCreateConnectors = true;
            }
        }

        /// <summary>
        /// Uses the work area's analysis mode, not this control's. The flag is cleared when the
        /// build is queued, so a second visibility change before it runs queues nothing more. The
        /// build is queued at Render priority instead of running inside the IsVisibleChanged
        /// handler.
        /// </summary>
        private void CreateConnectorsOnShow()
        {
            if (IsVisible && _needCreateConnectors && !_workArea.AnalysisMode)
            {
                Dispatcher.BeginInvoke(new Action(_connectorManager.CreateConnectors), System.Windows.Threading.DispatcherPriority.Render);
                _needCreateConnectors = false;
            }
        }

        public void UpdateConnectors()
        {
            UpdateLayout(); // Need to call since changing the text in an action may have changed its height, and need to reposition the connector accordingly.
            _connectorManager.UpdateConnectors();
            // The selection menu is shown again after the connectors move, since the table
            // positions or heights may have changed.
            DerivePinManager.ShowMenuForSelection();
        }

        public void Navigate(ConnectorSelectorBase connector)
        {
            _connectorManager.Navigate(connector);
        }

        #endregion

        protected virtual void OnSelectionChanging(CancelObjectEventArgs e)
        {
            SelectionChanging?.Invoke(this, e);
        }

        protected virtual void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Raises TableStartRenaming with this control as sender. The other three rename forwarders
        /// pass on the table control that raised the event.
        /// </summary>
        protected virtual void OnTableStartRenaming(object sender, EventArgs e)
        {
            TableStartRenaming?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnTableRenaming(object sender, ValueChangingEventArgs e)
        {
            TableRenaming?.Invoke(sender, e);
        }

        protected virtual void OnTableRenamed(object sender)
        {
            TableRenamed?.Invoke(sender, EventArgs.Empty);
        }

        protected virtual void OnTableRenamingCanceled(object sender)
        {
            TableRenamingCanceled?.Invoke(sender, EventArgs.Empty);
        }

        protected virtual void OnFileDrop(FileDropEventArgs e)
        {
            FileDrop?.Invoke(this, e);
        }

        /// <summary>
        /// Keeps the maximized table exactly as large as the viewport when the viewport resizes.
        /// </summary>
        private void scrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (AnalysisMode) 
            {
                MaximizedTableControl.Width = e.NewSize.Width;
                MaximizedTableControl.Height = e.NewSize.Height;
            }
        }

        /// <summary>
        /// Scrolling moves the viewport, so the diagram button is placed again to stay in its
        /// corner.
        /// </summary>
        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            SetDiagramButtonPlacementAndVisibility();
        }

        private void ctlQuickTutorial_QuickTutorialEventHandled(object sender, EventArgs e)
        {
            canvas.InvalidateMeasure();
            SetVisibilityOfDragInfoControls();
        }

        /// <summary>
        /// The button is hidden in analysis mode and otherwise kept 1 pixel inside the top-right
        /// corner of the visible area in canvas coordinates. A viewport 800 wide, a button 24 wide
        /// and a horizontal offset of 300 give a left of 1075.
        /// </summary>
        private void SetDiagramButtonPlacementAndVisibility()
        {
            WpfUtil.SetVisibility(!AnalysisMode, btnDiagram);
            Canvas.SetLeft(btnDiagram, scrollViewer.ViewportWidth - btnDiagram.Width - 1 + scrollViewer.HorizontalOffset);
            Canvas.SetTop(btnDiagram, 1 + scrollViewer.VerticalOffset);
        }

        #region Workspace context menu & commands

        /// <summary>
        /// Looks up the menu items by name inside the context menu resource. It must run before
        /// InitializeCommands, which registers these fields.
        /// </summary>
        private void InitializeWorkspaceContextMenu()
        {
            _cmnuWorkspace = (ContextMenu)FindResource("cmnuWorkspace");
            _mnuPaste = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuWorkspace, "mnuPaste");
            _mnuPasteData = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuWorkspace, "mnuPasteTable");
            _mnuPasteActions = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuWorkspace, "mnuPasteActions");
            _mnuAddAction = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuWorkspace, "mnuAddAction");
            _mnuDiagram = (MenuItem)LogicalTreeHelper.FindLogicalNode(_cmnuWorkspace, "mnuDiagram");
        }

        /// <summary>
        /// Commands are refreshed just before opening, so the paste items match what can be pasted
        /// at that moment.
        /// </summary>
        private void OpenWorkspaceContextMenu()
        {
            UpdateCommands();
            _cmnuWorkspace.IsOpen = true;
        }

        private void InitializeCommands()
        {
            // Reset clears earlier registrations, so running this again does not register the
            // commands twice.
            CommandManager.Reset();

            CommandManager.Register(PasteCommandName, _mnuPaste, null);
            CommandManager.Register(PasteDataCommandName, _mnuPasteData, null);
            CommandManager.Register(PasteActionsCommandName, _mnuPasteActions, null);
            CommandManager.Register(AddActionCommandName, _mnuAddAction, null);
            // The Diagram command is bound to both its menu item and the button on the canvas.
            CommandManager.Register(DiagramCommandName, new UIElement[] { _mnuDiagram, btnDiagram });

            CommandManager.SetHostElement(this);
            CommandManager.AddDiagramRequestedHandler(commandManager_CommandCanExecute);
            CommandManager.AddTriggeredHandler(commandManager_CommandExecuted);
        }

        public void UpdateCommands()
        {
            CommandManager.RequestAll();
        }

        /// <summary>
        /// The three paste commands depend on the work area and report false when WorkArea is null.
        /// Add Action, Diagram and any unknown name always report true.
        /// </summary>
        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            switch (e.GetMessage())
            {
                case PasteCommandName:
                    e.SetIsHandled(this.WorkArea?.CanPasteTable ?? false);
                    break;
                case PasteDataCommandName:
                    e.SetIsHandled(this.WorkArea?.CanPasteData ?? false);
                    break;
                case PasteActionsCommandName:
                    e.SetIsHandled(this.WorkArea?.CanPasteActionsToNewTable ?? false);
                    break;
                case AddActionCommandName:
                    e.SetIsHandled(true);
                    break;
                case DiagramCommandName:
                    e.SetIsHandled(true);
                    break;
                default:
                    e.SetIsHandled(true);
                    break;
            }
        }

        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            switch (e.GetName())
            {
                case PasteCommandName:
                    // Pastes the table at the current mouse position relative to the canvas,
                    // normally where the context menu was opened. Unknown command names are
                    // ignored.
                    this.WorkArea.PasteTableToSelectedWorkspace(Mouse.GetPosition(this.canvas));
                    break;
                case PasteDataCommandName:
                    this.WorkArea.AppControl.PasteData();
                    break;
                case PasteActionsCommandName:
                    this.WorkArea.PasteActionsToNewTable();
                    break;
                case AddActionCommandName:
                    this.WorkArea.AddAction(true, string.Empty, string.Empty);
                    break;
                case DiagramCommandName:
                    this.WorkArea.AppControl.SwitchToDiagramMode();
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
