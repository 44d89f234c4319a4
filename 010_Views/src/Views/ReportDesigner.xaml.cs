/*
 * Lays out report objects as controls on a canvas, where the user selects, moves, resizes and
 * drops them, and can render them to a PDF page. Each report object of the current tab gets one
 * control from CreateItem, and that control's mouse events feed back into this view. Mouse-down
 * records a start point and a snap size, the move and resize handlers use them to change both the
 * control and its report object, and mouse-up clears them. Selection changes also put the tab's
 * report objects in canvas order. Listeners hear of this through the selection-changed, changed
 * and rendering events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using Morph.CSContracts;

namespace Views
{
    /// <summary>
    /// Interaction logic for ReportDesigner.xaml
    /// </summary>
    internal sealed partial class ReportCanvasView : UserControl
    {
        /// <summary>
        /// Tab whose report objects are shown here; GetProject and the page drawing read the
        /// project through it.
        /// </summary>
        private Tab _tab;
        private WorkspaceView _editor;
        /// <summary>
        /// Current drag state. Move and Resize are set on mouse-down and reset to None on mouse-up
        /// or when the application is deactivated.
        /// </summary>
        private DragMode _mousePointerMode;
        /// <summary>
        /// Handle grabbed for a resize; it decides which edges OnCanvasMouseMove changes.
        /// </summary>
        private ResizeHandle _mouseDownAnchor;
        private ReportItemControl _selected;
        /// <summary>
        /// Mouse position at move start, in this view's coordinates; null when no move is in
        /// progress.
        /// </summary>
        private Point? _mouseDownLocationOnControl;
        /// <summary>
        /// Canvas position of the dragged control at mouse-down, the base that the mouse travel is
        /// added to.
        /// </summary>
        private Point? _jControlInitialLocation;
        /// <summary>
        /// Grid step in pixels: 19 while Shift is held, otherwise 1. The dot grid is drawn only at
        /// 19.
        /// </summary>
        private int _snapSize;
        /// <summary>
        /// The drop hint adorner currently on the canvas, or null when none is shown.
        /// </summary>
        private DropAdorner _explanationHud;
        private System.Windows.Media.Pen _pagePen;
        private System.Windows.Media.Brush _workingAreaBrush;
        /// <summary>
        /// Scratch slot written by HitTestCallback and read right after by HitTestItem.
        /// </summary>
        private DependencyObject _lastHitElement;
        private EditorEventHandler _selectionChanged;
        private EventHandler _changed;
        private ItemEventHandler _rendering;

        public ReportCanvasView() {
            InitializeComponent();

            // A mouse-up missed while the application is inactive would leave a drag in progress,
            // so deactivation resets the drag state.
            EventHandler onDeactivated = ( sender, e ) => this.StopMove();
            // The handler is attached on Loaded and removed on Unloaded, so the application-wide
            // event holds this view only while it is shown.
            Loaded += ( sender, e ) => Application.Current.Deactivated += onDeactivated;
            Unloaded += ( sender, e ) => Application.Current.Deactivated -= onDeactivated;
        }

        public Tab GetTab() {
            return _tab;
        }

        public void SetTab(Tab value) {
            _tab = value;
        }

        public WorkspaceView GetEditor() {
            return _editor;
        }

        public void SetEditor(WorkspaceView value) {
            _editor = value;
        }

        /// <summary>
        /// A press anywhere inside, tunnelling before children see it, makes the enclosing designer
        /// host active.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseDown( e );

            ReportDesignerHost parentReportDesigner = this.FindParentDesigner();
            if ((object) parentReportDesigner != null) {
                parentReportDesigner.Activate();
            }
        }

        public ReportObject GetSelectedReportObject() {
            if( _selected == null ) {
                return null;
            }

            return _selected.GetReportObject();
        }

        public void SelectReportObject( ReportObject value ) {
            this.SelectItem( this.FindItem( value ) );
        }

        public ReportItemControl GetSelectedItem() {
            return _selected;
        }

        /// <summary>
        /// Does nothing when the control is already selected. Otherwise it raises selection-changed
        /// before the field changes, marks only the new control as selected, and moves it to the
        /// end of the canvas children so it draws on top. The tab's report objects are then rebuilt
        /// in canvas child order, so the collection follows the z-order, and the changed event
        /// fires.
        /// </summary>
        public void SelectItem( ReportItemControl value ) {
            if ( _selected == value ) {
                return;
            }

            this.OnSelectionChanged(new CancelableEventArgs( value ));

            _selected = value;

            this.GetItems().ForEach( item => item.IsSelected = item == _selected );

            if ( _selected != null ) {
                // Removing and re-adding puts the control last in the children, which draws it
                // above the others.
                canvas.Children.Remove( _selected );
                canvas.Children.Add( _selected );
            }

            // An object with no control gets index -1 and so sorts to the front.
            var reportObjects = this.GetTab().ReportObjects.OrderBy( ds => canvas.Children.IndexOf( this.FindItem( ds ) ) );
            this.GetTab().ReportObjects = new ReportObjectCollection(
                this.GetTab(),
                reportObjects );

            this.OnChanged();
        }

        /// <summary>
        /// SingleOrDefault throws if two controls show the same report object, so each object must
        /// appear at most once on the canvas.
        /// </summary>
        public ReportItemControl FindItem( ReportObject reportObject ) {
            return this.GetItems().SingleOrDefault( k => k.GetReportObject() == reportObject );
        }

        /// <summary>
        /// Matches only controls whose report object wraps a model object, comparing the wrapped
        /// model object by reference.
        /// </summary>
        public ModelItemControl FindModelItem(ModelObject modelObject) {
            var modelObjectLocal = modelObject;
            return this.GetModelItems().SingleOrDefault(jv => ( jv.GetReportObject() is ReportModelObject) && ((ReportModelObject ) jv.GetReportObject()).ModelObject == modelObjectLocal);
        }

        public ReportDesignerHost FindParentDesigner() {
            return WpfUtil.FindParentByType<ReportDesignerHost>( this );
        }

        /// <summary>
        /// Asks the editor for the report model of this view's tab, so it needs SetEditor to have
        /// been called.
        /// </summary>
        public ReportModel GetReportModel() {
            return this.GetEditor().FindTabItem( this.GetTab() );
        }

        public List<ReportItemControl> GetItems() {
            return canvas.Children.OfType<ReportItemControl>().ToList();
        }

        public List<ModelItemControl> GetModelItems() {
            return canvas.Children.OfType<ModelItemControl>().ToList();
        }

        public List<TableControl> GetTableItems() {
            return canvas.Children.OfType<TableControl>().ToList();
        }

        /// <summary>
        /// Null input and objects without a control are tolerated. The handlers attached in
        /// CreateItem are detached before the control leaves the canvas, so it no longer calls into
        /// this view. Selection is cleared only if the removed object was selected.
        /// </summary>
        public void RemoveReportObject( ReportObject reportObject ) {
            if (reportObject != null) {
                var item = this.FindItem(reportObject);
                if ( item != null ) {
                    if( item is TableControl ) {
                        ((TableControl ) item).RemoveTableDataReplaced(new EventHandler(OnTableDataReplaced));
                    }

                    // Remove mouse events
                    item.MouseDown -= OnItemMouseDown;
                    item.RemoveMoveMouseDown(OnMoveMouseDown);
                    item.RemoveMoveMouseMove(OnMoveMouseMove);
                    item.RemoveMoveMouseUp(OnMoveMouseUp);
                    item.RemoveResizeMouseDown(OnResizeMouseDown);
                    item.RemoveResizeMouseUp(OnResizeMouseUp);

                    // Remove from designer
                    canvas.Children.Remove(item);
                }

                // Runs after the removal, so the reordering inside SelectItem no longer sees the
                // removed control.
                if( this.GetSelectedReportObject() == reportObject ) {
                    this.SelectItem(null);
                }
            }
        }

        /// <summary>
        /// Builds and places the control, and makes it the selection only when select is true.
        /// </summary>
        public ReportItemControl AddReportObject( ReportObject reportObject, bool select ) {

            ReportItemControl jControl = CreateItem( reportObject );

            if( select ) {
                this.SelectItem(jControl);
            }

            return jControl;
        }

        /// <summary>
        /// Picks a control type from the report object: a table or chart for wrapped model objects,
        /// or a text, title or image control. It attaches the move, resize, click and context-menu
        /// handlers, copies size and position from the object, adds the control to the canvas and
        /// assigns the shared context menu. RemoveReportObject detaches the same handlers.
        /// </summary>
        public ReportItemControl CreateItem( ReportObject reportObject ) {
            ReportItemControl jControl = null;
            if (reportObject is ReportModelObject) {
                ReportModelObject modelReportObject = (ReportModelObject ) reportObject;
                if (modelReportObject.ModelObject is Morph.CSContracts.Table) {
                    TableControl dgvTableView = new TableControl();
                    // Only table controls report replaced data; OnTableDataReplaced refreshes the
                    // matching result.
                    dgvTableView.AddTableDataReplaced(new EventHandler(OnTableDataReplaced));
                    dgvTableView.SetTable((Morph.CSContracts.Table ) modelReportObject.ModelObject);
                    jControl = dgvTableView;
                }
                else if (modelReportObject.ModelObject is Chart) {
                    jControl = new ChartControl((Chart ) modelReportObject.ModelObject);
                }
            }
            else if( reportObject is ReportText ) {
                jControl = new TextControl();
            }
            else if( reportObject is ReportTitle ) {
                jControl = new TitleControl();
            }
            else if( reportObject is ReportImage ) {
                jControl = new ImageControl();
            }

            jControl.SetReportObject(reportObject);
            jControl.MouseDown += new MouseButtonEventHandler(OnItemMouseDown);
            jControl.AddMoveMouseDown(OnMoveMouseDown);
            jControl.AddMoveMouseMove(OnMoveMouseMove);
            jControl.AddMoveMouseUp(OnMoveMouseUp);
            jControl.AddResizeMouseDown(OnResizeMouseDown);
            jControl.AddResizeMouseUp(OnResizeMouseUp);
            jControl.ContextMenuOpening += new ContextMenuEventHandler(OnItemContextMenuOpening);

            // Bind size
            jControl.Width = reportObject.Width;
            // Size and position are copied once here. Later moves and resizes write both the
            // control and the report object themselves.
            jControl.Height = reportObject.Height;

            // Bind position
            Canvas.SetLeft( jControl, reportObject.Left );
            Canvas.SetTop(jControl, reportObject.Top);

            // Add to report designer
            canvas.Children.Add(jControl);

            // Bind context menu
            jControl.ContextMenu = (ContextMenu ) this.FindResource(StringTable.Get( -891153894 ));

            // Called after the control is on the canvas and has its size and position.
            jControl.RefreshLayout();

            return jControl;
        }

        /// <summary>
        /// Names are made unique across the tab before the controls are rebuilt from it.
        /// </summary>
        public void Reload() {
            NameUniquifier.MakeUnique( GetTab() );
            SyncItems();
        }

        /// <summary>
        /// Counts down and reads the item list again on each pass, because every removal changes
        /// the canvas children.
        /// </summary>
        public void RemoveAllItems() {
            // Remove all from report designer
            for ( int i = this.GetItems().Count - 1 ; i >= 0 ; i-- )
                this.RemoveReportObject(this.GetItems()[i].GetReportObject());
        }

        /// <summary>
        /// Every control is removed first, so each report object gets a fresh control. The FindItem
        /// check only skips an object that appears twice in the tab.
        /// </summary>
        public void SyncItems() {
            this.RemoveAllItems();

            // Add all missing ones
            foreach (var ds in this.GetTab().ReportObjects)
                if (this.FindItem(ds) == null)
                    this.CreateItem(ds);
        }

        /// <summary>
        /// Copies position and size from the wrapped model object into the report object, then onto
        /// its control. The control is found through FindModelItem by model object, not by report
        /// object.
        /// </summary>
        public void UpdateItemFromModel(ReportModelObject jv ) {
            jv.Left = jv.ModelObject.Left;
            jv.Top = jv.ModelObject.Top;
            jv.Width = jv.ModelObject.Width;
            jv.Height = jv.ModelObject.Height;

            var x = this.FindModelItem( jv.ModelObject );
            x.Width = jv.Width;
            x.Height = jv.Height;
            Canvas.SetLeft(x, jv.Left);
            Canvas.SetTop(x, jv.Top);
        }

        private void OnRemoveMenuItemClick(object sender, RoutedEventArgs e) {
            if (this.GetEditor() != null) {
                this.GetEditor().RemoveSelectedReportObject();
            }
        }

        /// <summary>
        /// Refreshes the table's result in the report model and marks the editor changed. Nothing
        /// happens while no editor is set.
        /// </summary>
        private void OnTableDataReplaced(object sender, EventArgs e) {
            if( this.GetEditor() != null) {
                var table = (TableControl ) sender;
                this.GetReportModel().GetResults().FindTableResult( table.GetTableSource().Table ).Refresh();

                this.GetEditor().MarkChanged();
            }
        }

        // .. Actions

        private void OnItemMouseDown(object sender, MouseButtonEventArgs e) {
            // The canvas preview handler has already cleared the selection as this press tunnelled
            // down, so this bubbling handler selects the clicked item again.
            var control = (ReportItemControl)sender;
            this.SelectItem(control);
            // Opens the action tray only when it is hidden, so clicking an item never closes it.
            if ((this.GetEditor() != null) && !this.GetEditor().GetWorkspaceHost().IsActionTrayVisible())
            {
                this.GetEditor().GetWorkspaceHost().ToggleActionTray();
            }
            // Stops the press from bubbling further up past the item.
            e.Handled = true;
        }

        // .. Drawing

        private void OnCanvasRender(object sender, ConnectorSelectedEventArgs e) {
            // Without a project there is no page setup to draw from, so nothing is drawn.
            if( this.GetProject() == null ) {
                return;
            }

            // The drawing context arrives as the event's data object.
            DrawingContext drawingContext = (DrawingContext ) e.GetData();

            // .. Draw page border
            if (this.GetProject().ShowPageBorders) {
                // The page rectangle starts at 0.5 so the 1-pixel pen falls on whole device pixels
                // instead of blurring across two.
                double left, top;
                Size pageSize = TypeIcons.GetPageSize( this.GetProject().PageSetup );
                double w = TypeIcons.ToPixels(pageSize.Width);
                double h = TypeIcons.ToPixels(pageSize.Height);

                // Page border
                drawingContext.DrawRectangle(Brushes.White, GetPagePen(), new Rect(0.5, 0.5, w, h));

                // Padding
                left = TypeIcons.ToPixels(TypeIcons.GetMarginLength(this.GetProject().PageSetup.Margin));
                // Left and top both use the same margin length, so the margin is the same on both
                // sides.
                top = TypeIcons.ToPixels(TypeIcons.GetMarginLength(this.GetProject().PageSetup.Margin));

                // Right and bottom space of paper
                Size printSize = TypeIcons.GetPrintSize( this.GetProject().PageSetup );
                double printWidth = TypeIcons.ToPixels(printSize.Width);
                double printHeight = TypeIcons.ToPixels(printSize.Height);

                // Shades the canvas right of the print width, measured from the margin. With a
                // canvas 900 wide, a print width of 800 and a margin of 50, the band starts at 750
                // and is 150 wide.
                double roomRight = canvas.ActualWidth - (printWidth - left);
                if ( roomRight > 0)
                    drawingContext.DrawRectangle( GetWorkingAreaBrush() , null, new Rect(printWidth - left, 0, roomRight , canvas.ActualHeight));

                // Same rule vertically: the band below the print height minus the top margin is
                // shaded if any canvas height is left.
                double roomBottom = canvas.ActualHeight - (printHeight - top);
                if (roomBottom > 0)
                    drawingContext.DrawRectangle( GetWorkingAreaBrush() , null, new Rect(0, printHeight - top, canvas.ActualWidth, roomBottom));
            }

            // .. Draw dot marks if move or resize
            if ( HelperUtil.IsOneOf((object)_mousePointerMode, new object[]{DragMode.Move, DragMode.Resize}) && _snapSize == 19) {
                // A gray 1x1 dot every 19 pixels in both directions shows the grid that Shift
                // snapping uses.
                for (int x = 0; x <= canvas.ActualWidth; x += _snapSize) {
                    for (int y = 0; y <= canvas.ActualHeight; y += _snapSize) {
                        drawingContext.DrawRectangle(Brushes.Gray, null, new Rect(x, y, 1, 1));
                    }
                }
            }
        }

        // .. Mouse actions (for resize/relocate)

        private void OnResizeMouseDown(object sender, MouseButtonEventArgs e) {
            // The sender is a pair of the control being resized and the handle that was grabbed.
            var tuple = (Tuple<ReportItemControl, ResizeHandle>)sender;
            ReportItemControl reportObject = tuple.Item1;
            // Shift held at press time picks the coarse 19-pixel grid; the Shift key handlers can
            // switch it during the drag.
            this._snapSize = Keyboard.Modifiers == ModifierKeys.Shift ? 19 : 1;

            this._mouseDownAnchor = tuple.Item2;
            this._jControlInitialLocation = new Point(Canvas.GetLeft( reportObject ), Canvas.GetTop( reportObject ));
            this._mousePointerMode = DragMode.Resize;
            // Redraws the canvas so the dot grid appears as the resize begins.
            this.canvas.InvalidateVisual();

            this.GetSelectedItem().Focus();
        }

        /// <summary>
        /// Clears the drag state, re-measures the canvas for the new item bounds, and redraws it to
        /// remove the dot grid.
        /// </summary>
        private void OnResizeMouseUp(object sender, MouseButtonEventArgs e) {
            _jControlInitialLocation = null;
            _mouseDownLocationOnControl = null;
            canvas.InvalidateMeasure();
            _mousePointerMode = DragMode.None;
            canvas.InvalidateVisual();
        }

        private void OnMoveMouseDown(object sender, MouseButtonEventArgs e) {
            // Only the left button starts a move; other buttons leave the state untouched.
            if (e.LeftButton != MouseButtonState.Pressed) {
                return;
            }

            var control = (ReportItemControl)sender;
            this.SelectItem(control);
            // The position is stored in this view's coordinates so later moves can be compared
            // with it even after the control has moved.
            this._mouseDownLocationOnControl = control.TranslatePoint(e.GetPosition(control), this);
            this._jControlInitialLocation = new Point(Canvas.GetLeft( control ), Canvas.GetTop( control ));
            this._snapSize = Keyboard.Modifiers == ModifierKeys.Shift ? 19 : 1;
            this._mousePointerMode = DragMode.Move;
            this.canvas.InvalidateVisual();

            this.GetSelectedItem().Focus();
        }

        /// <summary>
        /// Only the selected control moves, and only while in Move mode. The new position is the
        /// start position plus the mouse travel, snapped to the grid and kept at 0 or more. A
        /// control starting at left 40 with the mouse pressed at x 100 and now at 137 gets 40 + 37
        /// = 77 before snapping.
        /// </summary>
        private void OnMoveMouseMove(object sender, MouseEventArgs e) {
            ReportItemControl control = (ReportItemControl)sender;

            if (_mousePointerMode != DragMode.Move || control != _selected) {
                return;
            }

            // Determine mouse location

            Point mouseLocation = control.TranslatePoint(e.GetPosition(control), this);
            // Negative pointer coordinates are cut to 0 before the travel is computed.
            if (mouseLocation.X < 0) {
                mouseLocation.X = 0;
            }
            if (mouseLocation.Y < 0) {
                mouseLocation.Y = 0;
            }
            int mouseX = (int)mouseLocation.X;
            int x_mouseDownLocationOnControl = (int)_mouseDownLocationOnControl.Value.X;
            int x_mouseDifference = mouseX - x_mouseDownLocationOnControl;
            int newControlLeft = (int)_jControlInitialLocation.Value.X + x_mouseDifference;
            newControlLeft = (int) CellFormatter.SnapTo(newControlLeft, _snapSize);
            if (newControlLeft < 0)
                newControlLeft = 0;

            int mouseY = (int)mouseLocation.Y;
            int y_mouseDownLocationOnControl = (int)_mouseDownLocationOnControl.Value.Y;
            int y_mouseDifference = mouseY - y_mouseDownLocationOnControl;
            int newControlTop = (int)_jControlInitialLocation.Value.Y + y_mouseDifference;
            newControlTop = (int) CellFormatter.SnapTo(newControlTop, _snapSize);
            if (newControlTop < 0)
                newControlTop = 0;

            // No change means no writes and no rendering event.
            if (Canvas.GetLeft(control) == newControlLeft && Canvas.GetTop(control) == newControlTop) // .. No changes
                return;

            bool skipMoveLeftMarkLine = false;
            bool skipMoveTopMarkLine = false;

            // Check if snap size controls left
            double mod = control.GetReportObject().Left % _snapSize;
            if (mod > 0 && NumberUtil.IsBetween<double>(x_mouseDifference, -mod, _snapSize - mod, true, true))
                skipMoveLeftMarkLine = true;

            // Check if snap size controls top
            double modTop = control.GetReportObject().Top % _snapSize;
            if (modTop > 0 && NumberUtil.IsBetween<double>(y_mouseDifference, -modTop, _snapSize - modTop, true, true))
                skipMoveTopMarkLine = true;

            // Move mark line to new location on the left
            if (!skipMoveLeftMarkLine) {
                // The control and its report object are updated together, so the model keeps the
                // dragged position.
                Canvas.SetLeft(control, newControlLeft);
                control.GetReportObject().Left = newControlLeft;
            }

            // Move mark line to new location on the top
            if (!skipMoveTopMarkLine) {
                Canvas.SetTop(control, newControlTop);
                control.GetReportObject().Top = newControlTop;
            }

            // Tells rendering listeners which report object moved.
            this.OnRendering(control.GetReportObject());
        }

        /// <summary>
        /// Same reset as the end of a resize: clear the start points, re-measure, leave Move mode,
        /// and redraw without the dot grid.
        /// </summary>
        private void OnMoveMouseUp(object sender, MouseButtonEventArgs e) {
            _jControlInitialLocation = null;
            _mouseDownLocationOnControl = null;
            canvas.InvalidateMeasure();
            _mousePointerMode = DragMode.None;
            canvas.InvalidateVisual();
        }

        // .. Context

        private void OnItemContextMenuOpening(object sender, ContextMenuEventArgs e) {
            ((MenuItem)LogicalTreeHelper.FindLogicalNode((ContextMenu)this.FindResource(StringTable.Get( -891153894 )), StringTable.Get( -891057393 ))).Header = this.GetSelectedReportObject() is ReportModelObject ? StringTable.Get( -891054619 ) : StringTable.Get( -891080422 );
        }

        /// <summary>
        /// A Shift press during a drag switches to the coarse grid at once and shows the dots;
        /// outside a drag the key passes through.
        /// </summary>
        private void OnShiftKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift) {
                if ( _mousePointerMode != DragMode.None) {
                    this._snapSize = 19;
                    this.canvas.InvalidateVisual();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Releasing Shift during a drag returns to 1-pixel steps and redraws without the dots.
        /// </summary>
        private void OnShiftKeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift) {
                if ( _mousePointerMode != DragMode.None) {
                    this._snapSize = 1;
                    this.canvas.InvalidateVisual();
                    e.Handled = true;
                }
            }
        }

        // .. Others

        private void OnCanvasPreviewMouseDown(object sender, MouseButtonEventArgs e) {
            // The canvas takes keyboard focus so the Shift handlers can receive key events.
            canvas.Focus();

            // A left press on the canvas clears the selection. A press on an item then reselects
            // it in that item's handler.
            if (e.ChangedButton == MouseButton.Left)
                this.SelectItem(null); // Unselect
        }

        /// <summary>
        /// Only resizing is handled here, in canvas coordinates; moves go through the item's own
        /// move handler. Each axis is worked out on its own from the object's current bounds. Right
        /// or bottom handles change only the size, while left or top handles move that edge and
        /// keep the opposite edge fixed.
        /// </summary>
        private void OnCanvasMouseMove(object sender, MouseEventArgs e) {
            Point p = e.GetPosition(this.canvas);

            if ( _mousePointerMode == DragMode.Resize) {
                if (e.LeftButton != MouseButtonState.Pressed || _selected == null) {
                    return;
                }

                ReportObject reportObject = _selected.GetReportObject();

                bool skipLeftMarkLine = false;
                bool skipTopMarkLine = false;

                // .. Prepare original size and location
                double origWidth = reportObject.Width;
                double origControlLeft = reportObject.Left;
                double origControlRight = origControlLeft + origWidth;
                // Both the right-edge and left-edge branches use the snapped pointer X, clamped to
                // 0 or more.
                double newLeftMark = CellFormatter.SnapTo(p.X, _snapSize);

                if (newLeftMark < 0) newLeftMark = 0;

                double newControlLeft = origControlLeft;
                double newWidth = origWidth;

                // ..Right resizers
                if ( _mouseDownAnchor == ResizeHandle.Right || _mouseDownAnchor == ResizeHandle.TopRight || _mouseDownAnchor == ResizeHandle.BottomRight) {
                    double mod = origControlRight % _snapSize;

                    // Check if snap size controls right
                    if (mod > 0 && NumberUtil.IsBetween<double>(p.X - origControlRight, -mod, _snapSize - mod, true, true))
                        skipLeftMarkLine = true;

                    if (!skipLeftMarkLine)
                        newWidth = newLeftMark - origControlLeft;
                }

                // ..Left resizers
                if ( _mouseDownAnchor == ResizeHandle.Left || _mouseDownAnchor == ResizeHandle.TopLeft || _mouseDownAnchor == ResizeHandle.BottomLeft) {
                    double mod = origControlLeft % _snapSize;

                    // Check if snap size controls left
                    if (mod > 0 && NumberUtil.IsBetween<double>(p.X - origControlLeft, -mod, _snapSize - mod, true, true))
                        skipLeftMarkLine = true;

                    if (!skipLeftMarkLine) {
                        newControlLeft = newLeftMark;
                        newWidth = origControlRight - newControlLeft;
                        if (newControlLeft < 0)
                            newControlLeft = 0;

                        // Stops the left edge within the minimum size of the right edge. With a
                        // minimum of 20, a pointer at 140 puts left at 130, and the width of 10 is
                        // then raised to 20 below.
                        if (newControlLeft > origControlRight - _selected.GetMinimumSize( )) {
                            newControlLeft = origControlRight - _selected.GetMinimumSize( );
                        }

                        reportObject.Left = newControlLeft;
                        Canvas.SetLeft(_selected, newControlLeft);
                    }
                }

                // The minimum applies to every handle, including ones that did not touch the
                // width.
                if (newWidth < _selected.GetMinimumSize( ))
                    newWidth = _selected.GetMinimumSize( );

                // The control and the report object get the same width in one statement.
                _selected.Width = reportObject.Width = newWidth;

                // .. Bottom resizers
                double origControlHeight = reportObject.Height;
                double origControlTop = reportObject.Top;
                double origControlBottom = origControlTop + origControlHeight;
                double newTopMark = CellFormatter.SnapTo(p.Y, _snapSize);

                if (newTopMark < 0) newTopMark = 0;

                double newControlTop = origControlTop;
                double newHeight = origControlHeight;

                // Bottom handles set the height from the snapped pointer Y minus the top, skipped
                // while travel stays in the bottom edge's grid cell.
                if ( _mouseDownAnchor == ResizeHandle.Bottom || _mouseDownAnchor == ResizeHandle.BottomLeft || _mouseDownAnchor == ResizeHandle.BottomRight) {
                    double mod = origControlBottom % _snapSize;

                    // Check if snap size controls bottom
                    if (mod > 0 && NumberUtil.IsBetween<double>(p.Y - origControlBottom, -mod, _snapSize - mod, true, true))
                        skipTopMarkLine = true;

                    if (!skipTopMarkLine)
                        newHeight = newTopMark - origControlTop;
                }

                // Top handles move the top edge, keep the bottom fixed, and clamp like the left
                // edge: at 0 or more and at least the minimum size above the bottom.
                if ( _mouseDownAnchor == ResizeHandle.Top || _mouseDownAnchor == ResizeHandle.TopLeft || _mouseDownAnchor == ResizeHandle.TopRight) {
                    double mod = origControlTop % _snapSize;

                    // Check if snap size controls top
                    if (mod > 0 && NumberUtil.IsBetween<double>(p.Y - origControlTop, -mod, _snapSize - mod, true, true))
                        skipTopMarkLine = true;

                    if (!skipTopMarkLine) {
                        newControlTop = newTopMark;
                        newHeight = origControlBottom - newControlTop;
                        if (newControlTop < 0)
                            newControlTop = 0;

                        if (newControlTop > origControlBottom - _selected.GetMinimumSize( )) {
                            newControlTop = origControlBottom - _selected.GetMinimumSize( );
                        }

                        reportObject.Top = newControlTop;
                        Canvas.SetTop(_selected, newControlTop);
                    }
                }

                if (newHeight < _selected.GetMinimumSize( ))
                    newHeight = _selected.GetMinimumSize( );

                _selected.Height = reportObject.Height = newHeight;

                // Rendering listeners get the resized report object on each mouse move of a
                // resize.
                OnRendering(reportObject);
            }
        }

        // .. Helpers & Calculations

        public void RenderToPdfPage(PdfSharp.Pdf.PdfPage page, bool p) {
            if (this.GetProject() == null)
                return;

            using (PdfSharp.Drawing.XGraphics graphics = PdfSharp.Drawing.XGraphics.FromPdfPage(page)) {
                foreach (ReportItemControl control in GetItems())
                    control.RenderToPdf(graphics);

                if (p)
                {
                    MarginRenderer.DrawMargins(page, graphics, this.GetProject().PageSetup.Margin);
                }
            }
        }

        /// <summary>
        /// With page borders on, the grid's first row and column take the margin and the second
        /// take the print size minus the margin. The grid is inset 20 pixels, and the separate
        /// margin column and border are hidden. With borders off, those settings are reverted. The
        /// page background is then redrawn and each item lays itself out again.
        /// </summary>
        public new void UpdateLayout() {
            if (this.GetProject() != null && this.GetProject().ShowPageBorders) {
                double margin = TypeIcons.ToPixels(TypeIcons.GetMarginLength( this.GetProject().PageSetup.Margin));

                // Both the row and the column use the same margin length, matching the rendering
                // code.
                pageGrid.RowDefinitions[0].Height = new GridLength(margin);
                pageGrid.ColumnDefinitions[0].Width = new GridLength(margin);

                Size pageSize = TypeIcons.GetPrintSize(this.GetProject().PageSetup);
                double w = TypeIcons.ToPixels(pageSize.Width);
                double h = TypeIcons.ToPixels(pageSize.Height);

                pageGrid.ColumnDefinitions[1].Width = new GridLength(w - margin);
                pageGrid.ColumnDefinitions[1].MaxWidth = w - margin;

                pageGrid.RowDefinitions[1].Height = new GridLength(h - margin);
                pageGrid.RowDefinitions[1].MaxHeight = h - margin;

                pageGrid.Margin = new Thickness(20, 20, 0, 0);

                marginColumn.Width = new GridLength(0);
                marginBorder.Visibility = Visibility.Hidden;
            }
            else {
                pageGrid.ColumnDefinitions[0].Width = new GridLength(0);
                pageGrid.RowDefinitions[0].Height = new GridLength(0);
                pageGrid.Margin = new Thickness(0);
                marginColumn.Width = new GridLength(3);
                marginBorder.Visibility = Visibility.Visible;
            }

            // Redraw page border
            canvas.InvalidateVisual();

            foreach (ReportItemControl control in GetItems())
                control.RefreshLayout();
        }

        // .. Misc

        private void StopMove() {
            // Resets the drag state without a redraw; it runs when the application is deactivated.
            _mousePointerMode = DragMode.None;
            _mouseDownAnchor = ResizeHandle.None;
            _jControlInitialLocation = null;
            _mouseDownLocationOnControl = null;
        }

        /// <summary>
        /// Returns null when no tab is set, which the drawing and PDF code treat as nothing to
        /// draw.
        /// </summary>
        public Project GetProject() {
            if( GetTab() != null )
                return GetTab().Project;
            return null;
        }

        /// <summary>
        /// Only one hint is shown at a time. While a hint is up, later calls leave its text
        /// unchanged until RemoveHighlightOnDragEnter clears it.
        /// </summary>
        private void HighlightOnDragEnter(string highlightText, bool p) {
            if (_explanationHud == null) {
                var hintText = new DropAdorner(canvas, null, highlightText, p);

                // The hint does not take focus.
                hintText.SetFocusable(false);
                _explanationHud = hintText;

                AdornerLayer.GetAdornerLayer(this.canvas).Add(_explanationHud);
            }
        }

        private void RemoveHighlightOnDragEnter() {
            if (_explanationHud != null) {
                AdornerLayer.GetAdornerLayer(this.canvas).Remove(_explanationHud);
                _explanationHud = null;
            }
        }

        #region Drag and drop

        /// <summary>
        /// Drops are refused while a dialog or file dialog is open. A hint is shown for a single
        /// dragged file whose shortcut-resolved path is an image, or for a dragged report object.
        /// The drop effect shown to the user is decided in OnCanvasDragOver.
        /// </summary>
        private void OnCanvasDragEnter(object sender, DragEventArgs e) {
            if (DialogService.IsDialogOpen() || FileDialog.IsOpen()) {
                e.Effects = DragDropEffects.None; // Reject
                e.Handled = true;
                return;
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                e.Effects = DragDropEffects.None;

                string[] s = (string[])e.Data.GetData(DataFormats.FileDrop);

                // An image file from disk
                if (s.Length == 1 && CellFormatter.IsImageFile(ShortcutHelper.ResolveShortcut(s[0]))) {
                    HighlightOnDragEnter(StringTable.Get( -891153696 ), true);
                    e.Handled = true;
                    return;
                }
            }
            else if (e.Data.GetDataPresent(typeof(ReportObject))) {
                ReportObject source = CellFormatter.GetData<ReportObject>(e.Data);
                // An object whose data cannot be read as a report object gets no hint and is not
                // marked handled.
                if (source == null)
                    return;

                // The hint text ends with the dragged object's display name in lower case.
                HighlightOnDragEnter(StringTable.Get( -891033771 ) + source.DisplayName.ToLower(), true);
                e.Handled = true;
            }
        }

        private void OnCanvasDragLeave(object sender, DragEventArgs e) {
            RemoveHighlightOnDragEnter();
            e.Handled = true;
        }

        /// <summary>
        /// Works out the effect on every drag step: Move for a single image file or a readable
        /// report object, None for anything else, and always marks the event handled.
        /// </summary>
        private void OnCanvasDragOver(object sender, DragEventArgs e) {
            if (DialogService.IsDialogOpen() || FileDialog.IsOpen()) {
                e.Effects = DragDropEffects.None; // Reject
                e.Handled = true;
                return;
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                e.Effects = DragDropEffects.None; // Reject

                string[] s = (string[])e.Data.GetData(DataFormats.FileDrop);

                // An image file from disk
                if (s.Length == 1 && CellFormatter.IsImageFile(ShortcutHelper.ResolveShortcut(s[0])))
                    e.Effects = DragDropEffects.Move; // Accept
            }
            else if (e.Data.GetDataPresent(typeof(ReportObject)) && CellFormatter.GetData<ReportObject>(e.Data) != null) {
                e.Effects = DragDropEffects.Move; // Accept
            }
            else
                e.Effects = DragDropEffects.None; // Reject

            e.Handled = true;
        }

        /// <summary>
        /// Removes the hint, then adds the dropped image or report object through the editor at the
        /// drop point, selecting it. Without an editor the drop is ignored after the hint is
        /// removed.
        /// </summary>
        private void OnCanvasDrop(object sender, DragEventArgs e) {
            if (DialogService.IsDialogOpen() || FileDialog.IsOpen()) {
                e.Effects = DragDropEffects.None; // Reject
                e.Handled = true;
                return;
            }

            RemoveHighlightOnDragEnter();

            if (this.GetEditor() == null)
                return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                string[] s = (string[])e.Data.GetData(DataFormats.FileDrop);

                // An image file from disk
                if (s.Length == 1) {
                    try {
                        string str = ShortcutHelper.ResolveShortcut(s[0]);
                        // Files over 1,048,576 bytes are refused with a message before any image
                        // object is created.
                        if( FileSystemUtil.SafeGetFileSize(str) > 1048576 /* 1 MB */) {
                            DialogService.ShowMessage(StringTable.Get( -891153680 ), null);
                            return;
                        }

                        ReportImage reportObject = new ReportImage(str);

                        // The editor places the object at the drop point in canvas coordinates.
                        GetEditor().AddReportObject(reportObject, e.GetPosition(this.canvas), true);
                    }
                    catch (Exception ex) {
                        // Any failure while resolving, sizing or loading the file is logged and
                        // shown to the user instead of ending the drop handler with an exception.
                        ActionLogger.LogException(ex, StringTable.Get( -891153749 ));
                        DialogService.ShowMessage(StringTable.Get( -891153771 ) + ex.Message, null);
                    }
                }

                e.Handled = true;
                return;
            }
            else if (e.Data.GetDataPresent(typeof(ReportObject))) {
                ReportObject source = CellFormatter.GetData<ReportObject>(e.Data);
                if( source != null )
                    GetEditor().AddReportObject(source, e.GetPosition(this.canvas), true);

                e.Handled = true;
            }
        }

        #endregion

        // .. Brushes

        private System.Windows.Media.Pen GetPagePen() {
            // Made once and frozen, so every render reuses the same dashed light-gray pen.
            if (_pagePen == null) {
                _pagePen = new System.Windows.Media.Pen(Brushes.LightGray , 1);
                _pagePen.DashCap = PenLineCap.Square;
                _pagePen.DashStyle = new DashStyle(new DoubleCollection { 3, 3 }, 0);
                _pagePen.Freeze();
            }

            return _pagePen;
        }

        private System.Windows.Media.Brush GetWorkingAreaBrush() {
            // Looked up from resources on first use and frozen, then cached in the field.
            if (_workingAreaBrush == null) {
                _workingAreaBrush = (Brush)FindResource(StringTable.Get( -891053795 ));
                _workingAreaBrush.Freeze();
            }

            return _workingAreaBrush;
        }

        // .. Hit test visible element only

        private ReportItemControl HitTestItem(Point point) {
            // The callback keeps the first visible hit and stops, so the topmost element decides
            // the result; _lastHitElement is reset first, so an empty hit returns null.
            _lastHitElement = null;
            VisualTreeHelper.HitTest(canvas, HitTestFilters.HitTestFilterVisibleOnly, HitTestCallback, new PointHitTestParameters(point));
            return _lastHitElement != null ? WpfUtil.FindParentByType<ReportItemControl>(_lastHitElement) : null;
        }

        /// <summary>
        /// Keeps the first visible hit and stops the walk, which gives HitTestItem the topmost
        /// element.
        /// </summary>
        public HitTestResultBehavior HitTestCallback(HitTestResult e) {
            _lastHitElement = e.VisualHit;
            return HitTestResultBehavior.Stop;
        }

        // .. Events

        public void AddSelectionChanged(EditorEventHandler value) {
            // The event methods keep plain delegate fields; adding a handler twice makes it run
            // twice.
            _selectionChanged += value;
        }

        public void RemoveSelectionChanged(EditorEventHandler value) {
            _selectionChanged -= value;
        }

        public void AddChanged(EventHandler value) {
            _changed += value;
        }

        public void RemoveChanged(EventHandler value) {
            _changed -= value;
        }

        public void AddRendering(ItemEventHandler value) {
            _rendering += value;
        }

        public void RemoveRendering(ItemEventHandler value) {
            _rendering -= value;
        }

        /// <summary>
        /// SelectItem raises this before the selected field changes.
        /// </summary>
        protected void OnSelectionChanged(CancelableEventArgs e) {
            _selectionChanged?.Invoke(this, e);
        }

        protected void OnChanged() {
            _changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The report object is wrapped in the same event-args type that the canvas render handler
        /// reads its drawing context from.
        /// </summary>
        protected void OnRendering(object e) {
            _rendering?.Invoke(this, new ConnectorSelectedEventArgs(e));
        }
    }
}
