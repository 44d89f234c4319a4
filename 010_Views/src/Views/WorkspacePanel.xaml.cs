/*
 * Places a tab's tables and charts on a canvas and turns mouse, keyboard and drag-and-drop input
 * into moves, resizes, selection changes and calls on the workspace model. AttachObject wires each
 * object control's events to the panel's handlers and DetachObject unwires them. A title drag
 * moves an object, an edge drag found by GetResizeHandle resizes it, and both write the new
 * geometry into the control's ModelObject and mark the model changed. The drag fields are shared
 * by the mouse, key and render handlers, and are reset on mouse-up or when the application loses
 * activation. SetModel must run before any selection or layout call, because it creates the layout
 * manager those calls use.
 */
namespace Views
{
    using Morph.Controls;
    using Morph.CSContracts.Data;
    using Morph.CSContracts.Transformations;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.Server.Sdk.Util;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using Morph.CSContracts;
    using Morph.CSContracts.Charting;

    internal sealed partial class WorkspacePanel : UserControl
    {
        /// <summary>
        /// None while idle; Move is set by a press on an object's title and Resize by a press on an
        /// object's edge. The mouse-up handlers and ResetDragState set it back to None.
        /// </summary>
        private DragMode dragMode;
        /// <summary>
        /// The edge or corner being dragged during a Resize; it decides which of left, width, top
        /// and height UserControl_MouseMove changes.
        /// </summary>
        private ResizeHandle resizeHandle;
        /// <summary>
        /// Mouse position in panel coordinates when a title drag began; null when no move is in
        /// progress, and read with .Value only while dragMode is Move.
        /// </summary>
        private Point? dragStartMouse;
        /// <summary>
        /// Canvas.Left/Top of the moved control when the drag began, so each move step is measured
        /// from the start and not from the last step.
        /// </summary>
        private Point? dragStartPosition;
        /// <summary>
        /// Either 1 or 19: 19 while Shift is held during a drag, otherwise 1. Canvas_Render draws
        /// grid dots only when it is 19.
        /// </summary>
        private int gridSize;
        /// <summary>
        /// The canvas child that is currently selected, or null; GetSelectedTable and
        /// GetSelectedChart cast this field.
        /// </summary>
        private WorkspaceObjectControl selectedObject;
        private bool isPinned;
        private Tab tab;
        private WorkspaceView model;
        /// <summary>
        /// Non-null only while a file drop preview is shown; ShowDropPreview uses it to avoid
        /// adding a second adorner.
        /// </summary>
        private DropAdorner dropAdorner;
        /// <summary>
        /// Dashed outline that is put on the canvas while a transformation is dragged over empty
        /// space and removed again by HideDropFrame.
        /// </summary>
        private Rectangle dropFrame;
        private WorkspaceLayoutManager layoutManager;
        private EditorEventHandler selectionChanging;
        private EventHandler selectionChanged;
        private RenamingHandler renaming;
        private EventHandler renamed;
        private FileDroppedHandler fileDropped;
        /// <summary>
        /// Scratch result for the hit-test callback; each hit-test method resets it before it runs.
        /// </summary>
        private DependencyObject lastHit;
        /// <summary>
        /// Starts true so that the first time the panel becomes visible it arranges its layout
        /// once.
        /// </summary>
        private bool refreshPending = true;

        public WorkspacePanel()
        {
            this.InitializeComponent();
            // Visibility changes drive the deferred refresh that RefreshOnVisible requests while
            // the panel is hidden.
            this.IsVisibleChanged += (sender, args) => this.RefreshIfPending();
            this.Loaded += (sender, args) =>
            {
                // Removing the handler before adding it keeps a single subscription when Loaded
                // fires more than once.
                Application.Current.Deactivated -= this.OnApplicationDeactivated;
                Application.Current.Deactivated += this.OnApplicationDeactivated;
            };
            // Application.Current outlives the panel, so the handler is removed on unload;
            // otherwise the application would keep the panel referenced.
            this.Unloaded += (sender, args) => Application.Current.Deactivated -= this.OnApplicationDeactivated;
            // The drop frame is built once and reused; its brush comes from a resource so it
            // follows the control's resources.
            this.dropFrame = new Rectangle();
            this.dropFrame.Stroke = (Brush)this.FindResource(ResourceStrings.fsk(-891078830));
            this.dropFrame.StrokeThickness = 1;
            this.dropFrame.StrokeDashArray = new DoubleCollection(new double[] { 3, 3 });
        }

        /// <summary>
        /// The model must be set before the tab: SetModel builds the layout manager, and later
        /// selection calls need both.
        /// </summary>
        public WorkspacePanel(WorkspaceView view, Tab value)
            : this()
        {
            this.SetModel(view);
            this.SetTab(value);
        }

        public bool GetIsPinned()
        {
            return this.isPinned;
        }

        public void SetIsPinned(bool value)
        {
            this.isPinned = value;
        }

        public Tab GetTab()
        {
            return this.tab;
        }

        public void SetTab(Tab value)
        {
            this.tab = value;
        }

        public WorkspaceView GetModel()
        {
            return this.model;
        }

        public void SetModel(WorkspaceView value)
        {
            this.model = value;
            // A new layout manager is created for every model, bound to this panel, its canvas,
            // the model and the model's project. Replacing the model therefore drops any state the
            // previous manager held.
            this.layoutManager = new WorkspaceLayoutManager(this, this.canvas, this.GetModel(), this.GetModel().GetProject());
        }

        private void ShowContextMenu()
        {
            // The paste items are enabled or disabled each time the menu opens, so they reflect
            // the clipboard at that moment.
            var menu = (ContextMenu)this.FindResource(ResourceStrings.fsk(-891053744));
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.fsk(-891053789))).IsEnabled = this.GetModel().HasTableInClipboard();
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.fsk(-891053774))).IsEnabled = this.GetModel().HasClipboardText();
            // The menu is opened in code and not through ContextMenu on the control, so it appears
            // only when UserControl_MouseDown finds empty space.
            menu.IsOpen = true;
        }

        private void PasteTableMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The pasted table is placed at the mouse position in canvas coordinates, which is
            // where the context menu was opened.
            this.GetModel().PasteTableFromClipboard(Mouse.GetPosition(this.canvas));
        }

        private void PasteDatasetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.GetModel().PasteDatasetAsync();
        }

        private void HostCommandMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.GetModel().GetWorkspaceHost().knd();
        }

        private void OnTitleMouseDown(object sender, MouseButtonEventArgs value)
        {
            // Only a left press starts selection or a drag; other buttons pass through unchanged.
            if (value.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var control = (WorkspaceObjectControl)sender;
            // For tables, a press on the title of the table already selected, with no
            // transformation and no columns selected, leaves the selection as it is and only
            // notifies the host. Any other selected table, or one with a transformation or columns
            // selected, is replaced by this control, and then its column and transformation
            // selection is cleared.
            if (control is WorkspaceTableControl)
            {
                if (this.GetSelectedTable() != null)
                {
                    if (this.GetSelectedTable() != control || this.GetSelectedTable().IsTransformationSelected || this.GetSelectedTable().HasSelectedColumns)
                    {
                        this.SelectObject(control);
                        this.GetSelectedTable().UnselectColumns();
                        this.GetSelectedTable().IsTransformationSelected = false;
                    }
                    else
                    {
                        this.GetModel().GetWorkspaceHost().kmy();
                    }
                }
                else
                {
                    // With no table selected, a title press on a table does not call SelectObject
                    // here; it only notifies the host.
                    this.GetModel().GetWorkspaceHost().kmy();
                }
            }
            else
            {
                this.SelectObject(control);
                this.GetModel().GetWorkspaceHost().kmy();
            }

            // While the title is being edited, the press belongs to the text box, so no move drag
            // is started.
            if (control.IsEditingTitle)
            {
                return;
            }

            // Capturing on the title keeps move events arriving at OnTitleMouseMove even when the
            // pointer leaves the title.
            control.CaptureMouseOnTitle();
            // The start point is converted into panel coordinates, the same space OnTitleMouseMove
            // uses, so the two can be subtracted.
            this.dragStartMouse = control.TranslatePoint(value.GetPosition(control), this);
            this.dragStartPosition = new Point(Canvas.GetLeft(control), Canvas.GetTop(control));
            // Holding Shift at the start of the drag selects the 19-pixel grid; the key handlers
            // can switch it while the drag goes on.
            this.gridSize = Keyboard.Modifiers == ModifierKeys.Shift ? 19 : 1;
            this.dragMode = DragMode.Move;
            // A redraw is requested so Canvas_Render can show or hide the grid dots for the new
            // drag state.
            this.canvas.InvalidateVisual();
        }

        private void OnTitleMouseMove(object sender, MouseEventArgs value)
        {
            if (this.dragMode != DragMode.Move)
            {
                return;
            }

            var control = (WorkspaceObjectControl)sender;
            var location = control.TranslatePoint(value.GetPosition(control), this);
            // Positions left of or above the panel are clamped to zero, so dragging past the edge
            // cannot give a negative offset.
            if (location.X < 0)
            {
                location.X = 0;
            }

            if (location.Y < 0)
            {
                location.Y = 0;
            }

            // The horizontal offset is the current mouse X minus the start X, both truncated to
            // integers. It is added to the start Left and passed through ChildrenBinder.bzi with
            // the grid size, then clamped at zero.
            var col = (int)location.X;
            var z = this.dragStartMouse.Value;
            var num = col - (int)z.X;
            z = this.dragStartPosition.Value;
            var left = (int)z.X + num;
            left = (int)ChildrenBinder.bzi(left, this.gridSize);
            if (left < 0)
            {
                left = 0;
            }

            var num4 = (int)location.Y;
            z = this.dragStartMouse.Value;
            var num2 = num4 - (int)z.Y;
            z = this.dragStartPosition.Value;
            var top = (int)z.Y + num2;
            top = (int)ChildrenBinder.bzi(top, this.gridSize);
            if (top < 0)
            {
                top = 0;
            }

            // When neither coordinate changed, the step is skipped, so no layout refresh and no
            // change mark happen.
            if (Canvas.GetLeft(control) == left && Canvas.GetTop(control) == top)
            {
                return;
            }

            var flag = false;
            var flag2 = false;
            // With a grid of 19 and ModelObject.Left at 40, the remainder is 2. An offset between
            // -2 and 17 (checked by IsBetween with both flags true) sets the keep flag, so Left
            // stays where it is. With a grid of 1 the remainder is always 0, so the flag is never
            // set.
            var num8 = control.ModelObject.Left % this.gridSize;
            if (num8 > 0 && NumberUtil.IsBetween((double)num, -num8, this.gridSize - num8, true, true))
            {
                flag = true;
            }

            var num9 = control.ModelObject.Top % this.gridSize;
            if (num9 > 0 && NumberUtil.IsBetween((double)num2, -num9, this.gridSize - num9, true, true))
            {
                flag2 = true;
            }

            // The control's position and the model are written together; the model holds the
            // position that is saved.
            if (!flag)
            {
                Canvas.SetLeft(control, left);
                control.ModelObject.Left = left;
            }

            if (!flag2)
            {
                Canvas.SetTop(control, top);
                control.ModelObject.Top = top;
            }

            // Layout is refreshed on every step so that attached visuals, such as connectors,
            // follow the moving object.
            this.RefreshLayout();
            this.GetModel().MarkChanged();
        }

        private void OnTitleMouseUp(object sender, MouseButtonEventArgs value)
        {
            ((WorkspaceObjectControl)sender).ReleaseMouseCaptureOnTitle();
            this.dragStartMouse = null;
            this.dragStartPosition = null;
            // Measure is invalidated once the drag ends so the canvas can recompute its extent for
            // the new positions.
            this.canvas.InvalidateMeasure();
            // Setting None before the redraw lets Canvas_Render see that the drag has ended and
            // leave out the grid.
            this.dragMode = DragMode.None;
            this.canvas.InvalidateVisual();
        }

        private void OnObjectMouseDown(object e, MouseButtonEventArgs v)
        {
            var control = (WorkspaceObjectControl)e;
            this.SelectObject(control);
            this.GetModel().GetWorkspaceHost().kmy();
        }

        private void OnScrollBarPreviewMouseDown(object e, MouseButtonEventArgs v)
        {
            // A press on the scroll bar of the object that is already selected needs no selection
            // check, so scrolling goes ahead.
            if (this.GetSelectedObject() == e)
            {
                return;
            }

            // Listeners may cancel the change of selection; marking the event handled then stops
            // the scroll bar from acting on the press.
            var args = new CancelableEventArgs(e);
            this.RaiseSelectionChanging(args);
            v.Handled = args.Cancel;
            if (!v.Handled)
            {
                // When not cancelled, the press selects the table just as a click on its body
                // does.
                this.OnObjectMouseDown(e, v);
            }
        }

        private void OnObjectSelectionChanging(object e, CancelableEventArgs v)
        {
            // The control's own cancelable event is forwarded, so panel listeners can veto
            // selection changes that start inside a control.
            this.RaiseSelectionChanging(v);
        }

        private void OnObjectSelectionChanged(object e, EventArgs v)
        {
            var control = (WorkspaceObjectControl)e;
            // Only a control that became selected updates the field; a control that was deselected
            // leaves the field to whoever set the new selection.
            if (control.IsSelected)
            {
                this.selectedObject = control;
            }

            this.RaiseSelectionChanged();
        }

        private void OnObjectRenaming(object e, ItemEventArgs v)
        {
            // Renaming and renamed are re-raised with the control as sender, not the panel.
            this.RaiseRenaming(e, v);
        }

        private void OnObjectRenamed(object e, EventArgs v)
        {
            this.RaiseRenamed(e);
        }

        private void OnColumnResized(object e, EventArgs v)
        {
            // A column width change only marks the model changed; no layout is refreshed here.
            this.GetModel().MarkChanged();
        }

        /// <summary>
        /// This runs in the tunnelling phase, before any object handles the press. A press on a
        /// connector, found by the layout manager's gce, asks listeners with that connector as the
        /// target. A press on empty canvas asks with null. A press on an object raises nothing
        /// here, because the object's own selection events cover that case.
        /// </summary>
        private void UserControl_PreviewMouseDown(object e, MouseButtonEventArgs v)
        {
            var point = v.GetPosition(this.canvas);
            CancelableEventArgs args = null;
            var connector = this.layoutManager.gce(point);
            if (connector != null)
            {
                args = new CancelableEventArgs(connector);
            }
            else if (this.HitTestObject(point) == null)
            {
                args = new CancelableEventArgs(null);
            }

            if (args != null)
            {
                this.RaiseSelectionChanging(args);
                // If a listener cancels, the press is marked handled so the bubbling MouseDown
                // handlers do not change the selection.
                v.Handled = args.Cancel;
            }
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var container = this.FindContainer();
            if (container != null)
            {
                // The enclosing TabStrip, when there is one, gets its eeu call before the press is
                // handled here.
                container.eeu();
            }

            // Giving the canvas focus lets its key events bubble to UserControl_KeyDown and
            // UserControl_KeyUp, which switch the grid during a drag.
            this.canvas.Focus();
            var point = e.GetPosition(this.canvas);
            var control = this.HitTestObject(point);
            // A right press opens the menu only over empty space; over an object the right press
            // changes nothing here.
            if (e.ChangedButton == MouseButton.Right)
            {
                if (control == null)
                {
                    this.ShowContextMenu();
                }

                return;
            }

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // A left press on empty space clears the selection and notifies the host.
            if (control == null)
            {
                this.SelectObject(null);
                this.GetModel().GetWorkspaceHost().kmy();
                return;
            }

            // The handle is computed from the control's canvas position and its actual size,
            // within 5 pixels of each edge.
            var handle = this.GetResizeHandle(point, Canvas.GetLeft(control), Canvas.GetTop(control), control.ActualWidth, control.ActualHeight);
            // A minimized object can only be resized in width, so top and bottom handles, and
            // corners, count as no handle.
            if (control.IsMinimized && !HelperUtil.IsOneOf(handle, ResizeHandle.Left, ResizeHandle.Right))
            {
                handle = ResizeHandle.None;
            }

            if (handle != ResizeHandle.None)
            {
                this.resizeHandle = handle;
                this.dragMode = DragMode.Resize;
                this.gridSize = Keyboard.Modifiers == ModifierKeys.Shift ? 19 : 1;
                this.canvas.InvalidateVisual();
            }

            this.SelectObject(control);
            // Capture is taken only for a resize, so later moves keep arriving even outside the
            // object. A plain press inside an object only selects it.
            if (handle != ResizeHandle.None)
            {
                control.CaptureMouse();
            }
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(this.canvas);
            // While idle and with no captured element, moving the mouse only updates the hovered
            // object's cursor to show which edge would resize it.
            if (this.dragMode == DragMode.None && Mouse.Captured == null)
            {
                var hovered = this.HitTestObject(position);
                if (hovered == null)
                {
                    return;
                }

                var hoverHandle = this.GetResizeHandle(position, Canvas.GetLeft(hovered), Canvas.GetTop(hovered), hovered.ActualWidth, hovered.ActualHeight);
                if (hovered.IsMinimized && !HelperUtil.IsOneOf(hoverHandle, ResizeHandle.Left, ResizeHandle.Right))
                {
                    hoverHandle = ResizeHandle.None;
                }

                hovered.Cursor = this.GetResizeCursor(hoverHandle);
                return;
            }

            if (this.dragMode != DragMode.Resize)
            {
                return;
            }

            // A resize stops updating once the left button is up or nothing is selected, even if
            // dragMode is still Resize.
            if (e.LeftButton != MouseButtonState.Pressed || this.selectedObject == null)
            {
                return;
            }

            // The number of visible transformation buttons is recorded before the resize so it can
            // be compared once the new width is laid out.
            var buttonCount = this.GetSelectedTable() != null ? this.GetSelectedTable().VisibleTransformationButtonCount : 0;
            var modelObject = this.selectedObject.ModelObject;
            var keepHorizontal = false;
            var keepVertical = false;

            // Edges are taken from the model, and the mouse X passes through ChildrenBinder.bzi
            // with the grid size and is clamped at zero.
            var objectLeft = modelObject.Left;
            var objectRight = objectLeft + modelObject.Width;
            var mouseX = ChildrenBinder.bzi(position.X, this.gridSize);
            if (mouseX < 0)
            {
                mouseX = 0;
            }

            double newLeft = (int)Canvas.GetLeft(this.selectedObject);
            double newWidth = (int)this.selectedObject.Width;
            if (this.resizeHandle == ResizeHandle.Right || this.resizeHandle == ResizeHandle.TopRight || this.resizeHandle == ResizeHandle.BottomRight)
            {
                // The same keep test as a title move: with a grid of 19 and a right edge at 300,
                // the remainder is 15, so a pointer within -15 to 4 of the edge leaves the width
                // alone.
                var offset = objectRight % this.gridSize;
                if (offset > 0 && NumberUtil.IsBetween(position.X - objectRight, -offset, this.gridSize - offset, true, true))
                {
                    keepHorizontal = true;
                }

                if (!keepHorizontal)
                {
                    // For right-side handles, the new width is the distance from the unchanged
                    // left edge to the mouse.
                    newWidth = mouseX - objectLeft;
                }
            }

            if (this.resizeHandle == ResizeHandle.Left || this.resizeHandle == ResizeHandle.TopLeft || this.resizeHandle == ResizeHandle.BottomLeft)
            {
                var offset = objectLeft % this.gridSize;
                if (offset > 0 && NumberUtil.IsBetween(position.X - objectLeft, -offset, this.gridSize - offset, true, true))
                {
                    keepHorizontal = true;
                }

                if (!keepHorizontal)
                {
                    // For left-side handles, the right edge stays fixed. The width is taken before
                    // Left is clamped, so Left is clamped to zero and to no closer than MinWidth
                    // from the right edge. Example: right edge 300, MinWidth 50, mouseX 280 gives
                    // Left 250 and width 20, which is then raised to 50.
                    newLeft = mouseX;
                    newWidth = objectRight - newLeft;
                    if (newLeft < 0)
                    {
                        newLeft = 0;
                    }

                    if (newLeft > objectRight - this.selectedObject.MinWidth)
                    {
                        newLeft = objectRight - this.selectedObject.MinWidth;
                    }

                    modelObject.Left = newLeft;
                    Canvas.SetLeft(this.selectedObject, newLeft);
                }
            }

            // The width floor applies to every handle, and the control and the model get the same
            // value.
            if (newWidth < this.selectedObject.MinWidth)
            {
                newWidth = this.selectedObject.MinWidth;
            }

            this.selectedObject.Width = newWidth;
            modelObject.Width = newWidth;

            // Height follows the same rules as width, but only for objects that are not minimized.
            if (!this.selectedObject.IsMinimized)
            {
                var objectTop = modelObject.Top;
                var objectBottom = objectTop + modelObject.Height;
                var mouseY = ChildrenBinder.bzi(position.Y, this.gridSize);
                if (mouseY < 0)
                {
                    mouseY = 0;
                }

                var newHeight = modelObject.Height;
                if (this.resizeHandle == ResizeHandle.Bottom || this.resizeHandle == ResizeHandle.BottomLeft || this.resizeHandle == ResizeHandle.BottomRight)
                {
                    var offset = objectBottom % this.gridSize;
                    if (offset > 0 && NumberUtil.IsBetween(position.Y - objectBottom, -offset, this.gridSize - offset, true, true))
                    {
                        keepVertical = true;
                    }

                    if (!keepVertical)
                    {
                        newHeight = mouseY - objectTop;
                    }
                }

                if (this.resizeHandle == ResizeHandle.Top || this.resizeHandle == ResizeHandle.TopLeft || this.resizeHandle == ResizeHandle.TopRight)
                {
                    var offset = objectTop % this.gridSize;
                    if (offset > 0 && NumberUtil.IsBetween(position.Y - objectTop, -offset, this.gridSize - offset, true, true))
                    {
                        keepVertical = true;
                    }

                    if (!keepVertical)
                    {
                        var newTop = mouseY;
                        newHeight = objectBottom - newTop;
                        if (newTop < 0)
                        {
                            newTop = 0;
                        }

                        if (newTop > objectBottom - this.selectedObject.MinHeight)
                        {
                            newTop = objectBottom - this.selectedObject.MinHeight;
                        }

                        modelObject.Top = newTop;
                        Canvas.SetTop(this.selectedObject, newTop);
                    }
                }

                if (newHeight < this.selectedObject.MinHeight)
                {
                    newHeight = this.selectedObject.MinHeight;
                }

                this.selectedObject.Height = newHeight;
                modelObject.Height = newHeight;
            }
            else
            {
                // A minimized object is held at MinHeight on screen, and the model Height is not
                // written, so its stored height is kept.
                this.selectedObject.Height = this.selectedObject.MinHeight;
            }

            if (this.GetSelectedTable() != null)
            {
                // The toolbar is laid out at once so the button count reflects the new width. When
                // the count changed, the layout manager's gby arranges the table again; otherwise
                // a normal layout refresh is enough.
                this.GetSelectedTable().tbrTransformations.UpdateLayout();
                if (this.GetSelectedTable().VisibleTransformationButtonCount != buttonCount)
                {
                    this.layoutManager.gby(this.GetSelectedTable(), true);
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

            this.GetModel().MarkChanged();
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.dragMode == DragMode.Resize && this.selectedObject != null)
            {
                // Capture was taken on the selected object only for a resize, so only then is it
                // released here.
                this.selectedObject.ReleaseMouseCapture();
            }

            this.dragStartMouse = null;
            this.dragStartPosition = null;
            this.resizeHandle = ResizeHandle.None;
            // Every drag field is reset whatever mode was active, and the redraw removes the grid
            // dots.
            this.dragMode = DragMode.None;
            this.canvas.InvalidateVisual();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The empty-workspace hint stays centred on the canvas when the panel is resized.
            WpfUtil.CenterElementOnCanvas(this.emptyHintText, this.canvas, true, true);
        }

        private void Canvas_Render(object sender, RenderEventArgs e)
        {
            // Grid dots are drawn only during a move or resize with the 19-pixel grid. For a
            // canvas 380 wide, x runs 0, 19, … 380, which gives 21 columns of dots.
            var context = (DrawingContext)e.eah();
            if (!HelperUtil.IsOneOf(this.dragMode, DragMode.Move, DragMode.Resize) || this.gridSize != 19)
            {
                return;
            }

            for (double x = 0; x <= this.canvas.ActualWidth; x += this.gridSize)
            {
                for (double y = 0; y <= this.canvas.ActualHeight; y += this.gridSize)
                {
                    context.DrawRectangle(Brushes.Gray, null, new Rect(x, y, 1, 1));
                }
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Shift during a drag turns the grid on at once; in idle state Shift has no
            // effect.
            if ((e.Key == Key.LeftShift || e.Key == Key.RightShift) && this.dragMode != DragMode.None)
            {
                this.gridSize = 19;
                this.canvas.InvalidateVisual();
            }
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.LeftShift || e.Key == Key.RightShift) && this.dragMode != DragMode.None)
            {
                this.gridSize = 1;
                this.canvas.InvalidateVisual();
                // Only the release is marked handled; the press is left to bubble further.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each edge is 'near' when the point lies within 5 pixels on either side of it (IsBetween
        /// with both flags true). Example: left 100 and width 200 give a left band of 95–105 and a
        /// right band of 295–305. Corners are tested first, so a point near two edges becomes a
        /// corner handle.
        /// </summary>
        private ResizeHandle GetResizeHandle(Point point, double left, double top, double width, double height)
        {
            var nearLeft = NumberUtil.IsBetween(point.X, left - 5, left + 5, true, true);
            var nearRight = NumberUtil.IsBetween(point.X, left + width - 5, left + width + 5, true, true);
            var nearTop = NumberUtil.IsBetween(point.Y, top - 5, top + 5, true, true);
            var nearBottom = NumberUtil.IsBetween(point.Y, top + height - 5, top + height + 5, true, true);
            if (nearLeft && nearTop)
            {
                return ResizeHandle.TopLeft;
            }

            if (nearRight && nearTop)
            {
                return ResizeHandle.TopRight;
            }

            if (nearLeft && nearBottom)
            {
                return ResizeHandle.BottomLeft;
            }

            if (nearRight && nearBottom)
            {
                return ResizeHandle.BottomRight;
            }

            if (nearLeft)
            {
                return ResizeHandle.Left;
            }

            if (nearRight)
            {
                return ResizeHandle.Right;
            }

            if (nearTop)
            {
                return ResizeHandle.Top;
            }

            if (nearBottom)
            {
                return ResizeHandle.Bottom;
            }

            return ResizeHandle.None;
        }

        private Cursor GetResizeCursor(ResizeHandle handle)
        {
            // Opposite corners share a diagonal cursor; edges get a horizontal or vertical cursor,
            // and no handle gives the arrow.
            if (handle == ResizeHandle.TopLeft || handle == ResizeHandle.BottomRight)
            {
                return Cursors.SizeNWSE;
            }

            if (handle == ResizeHandle.TopRight || handle == ResizeHandle.BottomLeft)
            {
                return Cursors.SizeNESW;
            }

            if (handle == ResizeHandle.Left || handle == ResizeHandle.Right)
            {
                return Cursors.SizeWE;
            }

            if (handle == ResizeHandle.Top || handle == ResizeHandle.Bottom)
            {
                return Cursors.SizeNS;
            }

            return Cursors.Arrow;
        }

        /// <summary>
        /// Clears the drag state without releasing mouse capture or redrawing; it is used when the
        /// application loses activation, so a drag cannot survive a focus switch.
        /// </summary>
        private void ResetDragState()
        {
            this.dragMode = DragMode.None;
            this.resizeHandle = ResizeHandle.None;
            this.dragStartMouse = null;
            this.dragStartPosition = null;
        }

        private void OnApplicationDeactivated(object sender, EventArgs args)
        {
            this.ResetDragState();
        }

        private void UpdateEmptyHint(bool value)
        {
            // The hint shows only when the argument is false and the czx check on the current
            // objects is false. ShowDropPreview passes true so the hint is hidden behind the
            // preview.
            WpfUtil.SetVisibility(!value && !this.GetObjects().czx(), this.emptyHintText);
        }

        public WorkspaceTableControl AddTable(Morph.CSContracts.Table table, bool value)
        {
            var control = new WorkspaceTableControl(table, this);
            this.AttachObject(control);
            if (value)
            {
                // Selecting the new control also raises it to the top of the canvas and raises
                // SelectionChanged.
                this.SelectObject(control);
            }
            else
            {
                // Without selection, the flag is cleared explicitly so a new control never shows
                // as selected.
                control.IsSelected = false;
            }

            return control;
        }

        public ChartView AddChart(Chart chart, bool value)
        {
            var control = new ChartView(chart, this);
            // The chart is invalidated before it is attached, so it is rebuilt for its new view.
            chart.Invalidate();
            this.AttachObject(control);
            if (value)
            {
                this.SelectObject(control);
            }
            else
            {
                control.IsSelected = false;
            }

            return control;
        }

        public void AttachObject(WorkspaceObjectControl value)
        {
            // The control is added to the canvas before it is positioned, and its place is taken
            // from its model object.
            this.canvas.Children.Add(value);
            value.Workspace = this;
            Canvas.SetLeft(value, value.ModelObject.Left);
            Canvas.SetTop(value, value.ModelObject.Top);
            value.BringIntoView();
            // Each subscription here has a matching removal in DetachObject; adding one without
            // the other would leave a detached control still calling into the panel.
            value.TitleMouseDown += this.OnTitleMouseDown;
            value.TitleMouseMove += this.OnTitleMouseMove;
            value.TitleMouseUp += this.OnTitleMouseUp;
            value.MouseDown += this.OnObjectMouseDown;
            value.SelectionChanging += this.OnObjectSelectionChanging;
            value.SelectionChanged += this.OnObjectSelectionChanged;
            value.Renaming += this.OnObjectRenaming;
            value.Renamed += this.OnObjectRenamed;
            // Only tables have scroll bars and resizable columns, so those extra events are wired
            // only for them.
            if (value is WorkspaceTableControl)
            {
                var control = (WorkspaceTableControl)value;
                control.HScrollBarPreviewMouseDown += this.OnScrollBarPreviewMouseDown;
                control.VScrollBarPreviewMouseDown += this.OnScrollBarPreviewMouseDown;
                control.ColumnResized += this.OnColumnResized;
            }

            this.UpdateEmptyHint(false);
        }

        public void DetachObject(WorkspaceObjectControl value)
        {
            this.canvas.Children.Remove(value);
            value.Workspace = null;
            value.TitleMouseDown -= this.OnTitleMouseDown;
            value.TitleMouseMove -= this.OnTitleMouseMove;
            value.TitleMouseUp -= this.OnTitleMouseUp;
            value.MouseDown -= this.OnObjectMouseDown;
            value.SelectionChanging -= this.OnObjectSelectionChanging;
            value.SelectionChanged -= this.OnObjectSelectionChanged;
            value.Renaming -= this.OnObjectRenaming;
            value.Renamed -= this.OnObjectRenamed;
            if (value is WorkspaceTableControl)
            {
                var control = (WorkspaceTableControl)value;
                control.HScrollBarPreviewMouseDown -= this.OnScrollBarPreviewMouseDown;
                control.VScrollBarPreviewMouseDown -= this.OnScrollBarPreviewMouseDown;
                control.ColumnResized -= this.OnColumnResized;
            }

            // Removing the selected object clears the selection, so selectedObject never points at
            // a control that is off the canvas.
            if (value == this.selectedObject)
            {
                this.SelectObject(null);
            }

            this.UpdateEmptyHint(false);
        }

        public string GetSelectedTitle()
        {
            if (this.selectedObject != null)
            {
                return this.selectedObject.Title;
            }

            return null;
        }

        public void SelectByTitle(string value)
        {
            var title = value;
            // SingleOrDefault returns null when no title matches, which clears the selection, and
            // it throws when two objects share the title.
            this.SelectObject(this.GetObjects().SingleOrDefault(control => control.Title == title));
        }

        public WorkspaceObjectControl GetSelectedObject()
        {
            return this.selectedObject;
        }

        public void SelectObject(WorkspaceObjectControl value)
        {
            // Selecting the object that is already selected does nothing, so no reordering and no
            // SelectionChanged event happens.
            if (this.selectedObject == value)
            {
                return;
            }

            // The field is set before the flags are updated, so each control's IsSelected matches
            // the new selection.
            this.selectedObject = value;
            this.GetObjects().ForEach(
                control => { control.IsSelected = control == this.selectedObject; });
            if (this.selectedObject != null)
            {
                // Removing and re-adding the control makes it the last canvas child, which puts it
                // in front of objects with the same ZIndex.
                this.canvas.Children.Remove(this.selectedObject);
                this.canvas.Children.Add(this.selectedObject);
            }

            // The tab's model objects are then sorted by the canvas index of their controls, so
            // the saved order follows the new front-to-back order. OrderBy keeps the relative
            // order of items with equal keys.
            this.layoutManager.gcc();
            var tabs = this.GetTab().ModelObjects.OrderBy(modelObject => this.canvas.Children.IndexOf(this.FindObjectControl(modelObject)));
            this.GetTab().ModelObjects = new ModelObjectCollection(this.GetTab(), tabs);
            // Selection listeners are told after both the canvas and the model order have been
            // updated.
            this.RaiseSelectionChanged();
        }

        public Cell GetActiveCell()
        {
            if (this.GetSelectedTable() != null)
            {
                return this.GetSelectedTable().ActiveCell;
            }

            return null;
        }

        public WorkspaceTableControl GetSelectedTable()
        {
            return this.selectedObject as WorkspaceTableControl;
        }

        public void SelectTable(WorkspaceTableControl value)
        {
            this.SelectObject(value);
        }

        public ChartView GetSelectedChart()
        {
            return this.GetSelectedObject() as ChartView;
        }

        public void SelectChart(ChartView value)
        {
            this.SelectObject(value);
        }

        public List<WorkspaceTableControl> GetTables()
        {
            // The lists are built from the canvas children in their current order, so the selected
            // object comes last.
            return this.canvas.Children.OfType<WorkspaceTableControl>().ToList();
        }

        public List<ChartView> GetCharts()
        {
            return this.canvas.Children.OfType<ChartView>().ToList();
        }

        public List<WorkspaceObjectControl> GetObjects()
        {
            return this.canvas.Children.OfType<WorkspaceObjectControl>().ToList();
        }

        public WorkspaceTableControl FindTableControl(Morph.CSContracts.Table value)
        {
            return this.GetTables().SingleOrDefault(control => control.Table == value);
        }

        public WorkspaceObjectControl FindObjectControl(ModelObject value)
        {
            return this.GetObjects().SingleOrDefault(control => control.ModelObject == value);
        }

        public void ClearTables(bool flag)
        {
            // With the flag set, a table whose selected transformation has valid output keeps its
            // contents; every other table is cleared.
            foreach (var item in this.GetTables())
            {
                var flag2 = true;
                if (flag && item.SelectedTransformation != null && item.SelectedTransformation.IsOutputValid)
                {
                    flag2 = false;
                }

                if (flag2)
                {
                    item.Clear();
                }
            }
        }

        public void CancelAllTitleEditing()
        {
            this.GetObjects().ForEach(e => e.CancelEditingTitle());
        }

        public string GetHostName()
        {
            // A name comes only from a ReportModel that is the direct parent; any other parent
            // gives null.
            if (this.Parent is ReportModel)
            {
                return ((ReportModel)this.Parent).fxk();
            }

            return null;
        }

        public TabStrip FindContainer()
        {
            return this.FindParentByType<TabStrip>();
        }

        public bool HasVisibleTables()
        {
            return this.GetTables().Any(item => !item.IsMinimized);
        }

        public bool HasMinimizedTables()
        {
            return this.GetTables().Any(item => item.IsMinimized);
        }

        public void MinimizeAllObjects()
        {
            this.GetObjects().ForEach(control => { control.IsMinimized = true; });
        }

        public void RestoreAllObjects()
        {
            this.GetObjects().ForEach(e => { e.IsMinimized = false; });
        }

        public void ShowDropPreview(ImageSource value, string filename)
        {
            // Only one preview adorner exists at a time, and a drag that has neither image nor
            // file name shows nothing.
            if (this.dropAdorner != null)
            {
                return;
            }

            if (value == null && string.IsNullOrEmpty(filename))
            {
                return;
            }

            this.UpdateEmptyHint(true);
            this.dropAdorner = new DropAdorner(this, value, filename, true);
            // The preview is drawn on the panel's adorner layer, so it appears above the canvas
            // content without being added to the canvas.
            AdornerLayer.GetAdornerLayer(this).Add(this.dropAdorner);
        }

        public void HideDropPreview()
        {
            if (this.dropAdorner == null)
            {
                return;
            }

            AdornerLayer.GetAdornerLayer(this).Remove(this.dropAdorner);
            this.dropAdorner = null;
            this.UpdateEmptyHint(false);
        }

        private void ShowDropFrame(Point value)
        {
            // The frame and the highlight background are shown only when the point is over empty
            // canvas, not over an object.
            if (this.HitTestObject(value) == null)
            {
                this.canvas.Background = (Brush)this.FindResource(ResourceStrings.fsk(-891085963));
                // The frame is added once and only when the viewport has a size. Sizing it to the
                // viewport and placing it at the scroll offsets outlines the visible area, not the
                // whole canvas.
                if (this.dropFrame.Parent == null && this.scrollHost.ViewportWidth > 0 && this.scrollHost.ViewportHeight > 0)
                {
                    this.dropFrame.Width = this.scrollHost.ViewportWidth;
                    this.dropFrame.Height = this.scrollHost.ViewportHeight;
                    this.canvas.Children.Add(this.dropFrame);
                    Canvas.SetLeft(this.dropFrame, this.scrollHost.HorizontalOffset);
                    Canvas.SetTop(this.dropFrame, this.scrollHost.VerticalOffset);
                }
            }
        }

        private void HideDropFrame()
        {
            // The normal background is restored whether or not the frame was shown, and the frame
            // is removed only if it is on the canvas.
            this.canvas.Background = (Brush)this.FindResource(ResourceStrings.fsk(-891053795));
            if (this.dropFrame.Parent != null)
            {
                this.canvas.Children.Remove(this.dropFrame);
            }
        }

        private void UserControl_DragEnter(object sender, DragEventArgs value)
        {
            // When either MessageService.xz or FileDialogs.baj returns true, the drag is refused
            // with no effect and marked handled.
            if (MessageService.xz() || FileDialogs.baj())
            {
                value.Effects = DragDropEffects.None;
                value.Handled = true;
                return;
            }

            if (value.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var datum = (string[])value.Data.GetData(DataFormats.FileDrop);
                // Only a single dropped file gets a preview; several files fall through, and the
                // event is left unhandled.
                if (datum.Length == 1)
                {
                    ChildrenBinder.bza(datum[0], out var fileName, out var icon);
                    this.ShowDropPreview(icon, fileName);
                    value.Handled = true;
                    return;
                }
            }
            else if (value.Data.GetDataPresent(typeof(TransformationBase)))
            {
                var point = value.GetPosition(this);
                // The position is shifted by the scroll offsets before the hit test, and only a
                // hit on the canvas itself (a PositionedCanvas) shows the drop frame.
                point.Offset(this.scrollHost.HorizontalOffset, this.scrollHost.VerticalOffset);
                if (!(this.HitTest(point) is PositionedCanvas))
                {
                    return;
                }

                if (ChildrenBinder.bzd<TransformationBase>(value.Data) == null)
                {
                    return;
                }

                this.ShowDropFrame(value.GetPosition(this));
                value.Handled = true;
            }
        }

        private void UserControl_DragLeave(object e, DragEventArgs v)
        {
            // A transformation drag used the drop frame and any other drag used the preview, so
            // leaving removes the matching one.
            if (v.Data.GetDataPresent(typeof(TransformationBase)))
            {
                this.HideDropFrame();
            }
            else
            {
                this.HideDropPreview();
            }

            v.Handled = true;
        }

        private void UserControl_DragOver(object sender, DragEventArgs value)
        {
            if (MessageService.xz() || FileDialogs.baj())
            {
                value.Effects = DragDropEffects.None;
                value.Handled = true;
                return;
            }

            // The hit-tested object and the Ctrl state are used below: transformation, tree item
            // and column drops are accepted only over empty canvas.
            var control = this.HitTestObject(value.GetPosition(this.canvas));
            var flag = (value.KeyStates & DragDropKeyStates.ControlKey) != 0;
            if (value.Data.GetDataPresent(DataFormats.FileDrop))
            {
                value.Effects = DragDropEffects.None;
                var datum = (string[])value.Data.GetData(DataFormats.FileDrop);
                if (datum.Length == 1)
                {
                    // A shortcut is resolved first, and only a directory, or a path accepted by
                    // ChildrenBinder.bys, gets an effect. Move is preferred over Copy when the
                    // source allows both.
                    var path = ShortcutHelper.ResolveShortcut(datum[0]);
                    if (path.IsDirectoryPath() || ChildrenBinder.bys(path))
                    {
                        var flag4 = (value.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move;
                        var flag5 = (value.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy;
                        if (flag4)
                        {
                            value.Effects = DragDropEffects.Move;
                        }
                        else if (flag5)
                        {
                            value.Effects = DragDropEffects.Copy;
                        }
                    }
                }
            }
            else if (value.Data.GetDataPresent(typeof(TransformationBase)) 
                     && ChildrenBinder.bzd<TransformationBase>(value.Data) != null 
                     && control == null)
            {
                // Ctrl turns a transformation drag into a copy; without it the drag is a move.
                value.Effects = flag ? DragDropEffects.Copy : DragDropEffects.Move;
            }
            else if (value.Data.GetDataPresent(typeof(TreeDragItem)) 
                     && ChildrenBinder.bzd<TreeDragItem>(value.Data) != null 
                     && control == null)
            {
                value.Effects = DragDropEffects.Move;
            }
            else if (value.Data.GetDataPresent(typeof(List<Column>))
                     && ChildrenBinder.bzd<List<Column>>(value.Data) != null
                     && control == null)
            {
                value.Effects = DragDropEffects.Move;
            }
            else
            {
                value.Effects = DragDropEffects.None;
            }

            value.Handled = true;
        }

        private void UserControl_Drop(object e, DragEventArgs v)
        {
            if (MessageService.xz() || FileDialogs.baj())
            {
                v.Effects = DragDropEffects.None;
                v.Handled = true;
                return;
            }

            // Both drop visuals are removed before the data is handled, whatever kind of drop it
            // is.
            this.HideDropPreview();
            this.HideDropFrame();
            var point = v.GetPosition(this.canvas);
            var flag = (v.KeyStates & DragDropKeyStates.ControlKey) != 0;
            if (v.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])v.Data.GetData(DataFormats.FileDrop);
                // Only a drop of exactly one file raises FileDropped, with the resolved path and
                // the canvas drop point; more files are ignored, but the event is still handled.
                if (files.Length == 1)
                {
                    var path = ShortcutHelper.ResolveShortcut(files[0]);
                    this.RaiseFileDropped(new FileDropEventArgs(path, point));
                }

                v.Handled = true;
                return;
            }
            if (v.Data.GetDataPresent(typeof(TransformationBase)))
            {
                var transformation = ChildrenBinder.bzd<TransformationBase>(v.Data);
                if (transformation != null)
                {
                    // Dropping the model's selected transformation back onto the workspace copies
                    // it into a new table when Ctrl is held, with the copy marked as edited.
                    // Without Ctrl it splits at the drop point. Any other transformation gets a
                    // new table at the drop point.
                    if (this.GetModel().GetSelectedTransformation() != null && transformation == this.GetModel().GetSelectedTransformation())
                    {
                        if (flag)
                        {
                            var copy = transformation.Copy();
                            copy.IsEdited = true;
                            this.GetModel().AddTransformationTable(copy, point, null, true, false, true);
                        }
                        else
                        {
                            this.GetModel().SplitTransformation(point);
                        }
                    }
                    else
                    {
                        this.GetModel().AddTransformationTable(transformation, point, null, true, false, true);
                    }
                }

                v.Handled = true;
                return;
            }
            if (v.Data.GetDataPresent(typeof(TreeDragItem)))
            {
                var item = ChildrenBinder.bzd<TreeDragItem>(v.Data);
                // A tree item dropped on the workspace acts on the selected chart: a Series tag
                // deletes that series and a Category tag resets the chart's sorting. With no chart
                // selected, nothing happens.
                if (item != null && this.GetSelectedChart() != null)
                {
                    if (item.Tag is Series)
                    {
                        var tag = (Series)item.Tag;
                        this.GetModel().DeleteSeries(tag);
                    }
                    else if (item.Tag is Category)
                    {
                        this.GetSelectedChart().ResetSorting();
                    }
                }

                v.Handled = true;
                return;
            }

            if (v.Data.GetDataPresent(typeof(List<Column>)))
            {
                var columns = ChildrenBinder.bzd<List<Column>>(v.Data);
                if (columns != null)
                {
                    // Dropped columns are removed from the model by name.
                    this.GetModel().RemoveColumns(columns.Select(column => column.Name).ToList());
                }

                v.Handled = true;
            }
        }

        public void MinimizeOtherTables(WorkspaceTableControl value)
        {
            // Every table except the given one gets ShowDataGridDropZone(false).
            this.GetTables().Except(new WorkspaceTableControl[] { value }).ToList().ForEach(
                table => { table.ShowDataGridDropZone(false); });
        }

        public void ShowDropZones()
        {
            this.GetTables().ForEach(e => { e.HideDataGridDropZone(); });
        }

        public void RefreshOnVisible()
        {
            // While hidden, the refresh is only flagged; RefreshIfPending runs it when the panel
            // becomes visible again.
            if (this.IsVisible)
            {
                this.layoutManager.gbw();
            }
            else
            {
                this.refreshPending = true;
            }
        }

        private void RefreshIfPending()
        {
            if (!this.IsVisible || !this.refreshPending)
            {
                return;
            }

            // The arrangement is queued at Render priority and not run inline. The flag is cleared
            // as soon as it is queued, so repeated visibility changes do not queue it twice.
            this.Dispatcher.BeginInvoke(
                new Action(this.RefreshArrangement), DispatcherPriority.Render, null);
            this.refreshPending = false;
        }

        public void ArrangeTable(WorkspaceTableControl value)
        {
            this.layoutManager.gby(value, true);
        }

        public void RefreshLayout()
        {
            // The panel is laid out first, so the layout manager's gcb call reads current sizes.
            this.UpdateLayout();
            this.layoutManager.gcb();
        }

        public void AddConnectorPath(ConnectorPath value)
        {
            this.layoutManager.gcd(value);
        }

        public List<ConnectorPath> GetConnectorPaths()
        {
            // Every Path child on the canvas is treated as a connector and its Tag is cast to
            // ConnectorPath. The drop frame is a Rectangle, so it is not included.
            return this.canvas.Children.OfType<System.Windows.Shapes.Path>().Select(path => (ConnectorPath)path.Tag).ToList();
        }

        public void AddSelectionChangingHandler(EditorEventHandler value)
        {
            // Adding and removing handlers uses a compare-exchange loop: the new combined delegate
            // is stored only if the field still holds the value that was read, and otherwise the
            // loop tries again with the newer value. The same pattern is repeated for each event
            // below.
            EditorEventHandler x = this.selectionChanging, y;
            do
            {
                y = x;
                var value2 = (EditorEventHandler)Delegate.Combine(y, value);
                x = Interlocked.CompareExchange(ref this.selectionChanging, value2, y);
            }
            while (x != y);
        }

        public void RemoveSelectionChangingHandler(EditorEventHandler value)
        {
            EditorEventHandler x = this.selectionChanging, y;
            do
            {
                y = x;
                var value2 = (EditorEventHandler)Delegate.Remove(y, value);
                x = Interlocked.CompareExchange(ref this.selectionChanging, value2, y);
            }
            while (x != y);
        }

        public void AddSelectionChangedHandler(EventHandler value)
        {
            EventHandler x = this.selectionChanged, y;
            do
            {
                y = x;
                var value2 = (EventHandler)Delegate.Combine(y, value);
                x = Interlocked.CompareExchange(ref this.selectionChanged, value2, y);
            }
            while (x != y);
        }

        public void RemoveSelectionChangedHandler(EventHandler value)
        {
            EventHandler x = this.selectionChanged, y;
            do
            {
                y = x;
                var value2 = (EventHandler)Delegate.Remove(y, value);
                x = Interlocked.CompareExchange(ref this.selectionChanged, value2, y);
            }
            while (x != y);
        }

        public void AddRenamingHandler(RenamingHandler value)
        {
            RenamingHandler x = this.renaming, y;
            do
            {
                y = x;
                var value2 = (RenamingHandler)Delegate.Combine(y, value);
                x = Interlocked.CompareExchange(ref this.renaming, value2, y);
            }
            while (x != y);
        }

        public void RemoveRenamingHandler(RenamingHandler value)
        {
            RenamingHandler x = this.renaming, y;
            do
            {
                y = x;
                var value2 = (RenamingHandler)Delegate.Remove(y, value);
                x = Interlocked.CompareExchange(ref this.renaming, value2, y);
            }
            while (x != y);
        }

        public void AddRenamedHandler(EventHandler value)
        {
            EventHandler x = this.renamed, y;
            do
            {
                y = x;
                var value2 = (EventHandler)Delegate.Combine(y, value);
                x = Interlocked.CompareExchange(ref this.renamed, value2, y);
            }
            while (x != y);
        }

        public void RemoveRenamedHandler(EventHandler value)
        {
            EventHandler x = this.renamed, y;
            do
            {
                y = x;
                var value2 = (EventHandler)Delegate.Remove(y, value);
                x = Interlocked.CompareExchange(ref this.renamed, value2, y);
            }
            while (x != y);
        }

        public void AddFileDroppedHandler(FileDroppedHandler value)
        {
            FileDroppedHandler x = this.fileDropped, y;
            do
            {
                y = x;
                var value2 = (FileDroppedHandler)Delegate.Combine(y, value);
                x = Interlocked.CompareExchange(ref this.fileDropped, value2, y);
            }
            while (x != y);
        }

        public void RemoveFileDroppedHandler(FileDroppedHandler value)
        {
            FileDroppedHandler x = this.fileDropped, y;
            do
            {
                y = x;
                var value2 = (FileDroppedHandler)Delegate.Remove(y, value);
                x = Interlocked.CompareExchange(ref this.fileDropped, value2, y);
            }
            while (x != y);
        }

        protected void RaiseSelectionChanging(CancelableEventArgs ea)
        {
            // The null-conditional call reads the field once, so a handler removed at the same
            // moment cannot cause a null call.
            this.selectionChanging?.Invoke(this, ea);
        }

        protected void RaiseSelectionChanged()
        {
            this.selectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseRenaming(object e, ItemEventArgs v)
        {
            this.renaming?.Invoke(e, v);
        }

        protected void RaiseRenamed(object value)
        {
            this.renamed?.Invoke(value, EventArgs.Empty);
        }

        protected void RaiseFileDropped(FileDropEventArgs value)
        {
            this.fileDropped?.Invoke(this, value);
        }

        /// <summary>
        /// Each hit test resets lastHit, and the callback stops at the first visible hit, which is
        /// the topmost visual under the point. That visual is then mapped to the object control
        /// that contains it, or to null over empty canvas.
        /// </summary>
        private WorkspaceObjectControl HitTestObject(Point point)
        {
            this.lastHit = null;
            VisualTreeHelper.HitTest(
                this.canvas, HitTestFilters.HitTestFilterVisibleOnly, this.OnHitTestResult, new PointHitTestParameters(point));
            if (this.lastHit != null)
            {
                return this.lastHit.FindParentByType<WorkspaceObjectControl>();
            }

            return null;
        }

        /// <summary>
        /// Unlike HitTestObject, this returns the raw topmost visual. DragEnter uses it to check
        /// that the point is over the canvas itself.
        /// </summary>
        private DependencyObject HitTest(Point point)
        {
            this.lastHit = null;
            VisualTreeHelper.HitTest(
                this.canvas, HitTestFilters.HitTestFilterVisibleOnly, this.OnHitTestResult, new PointHitTestParameters(point));
            return this.lastHit;
        }

        private HitTestResultBehavior OnHitTestResult(HitTestResult result)
        {
            this.lastHit = result.VisualHit;
            // Stopping after the first result keeps only the topmost hit in lastHit.
            return HitTestResultBehavior.Stop;
        }

        private void RefreshArrangement()
        {
            // Called from the dispatcher queue that RefreshIfPending fills, once the panel is
            // visible.
            this.layoutManager.gbw();
        }
    }
}
