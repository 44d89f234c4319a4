/*
 * Edits one report page on DesignCanvas, where each ReportObject of the loaded page gets a
 * matching ReportElement control. Mouse and key handlers select, move and resize those controls
 * and write the new Left, Top, Width and Height back into the objects. LoadPage stores the page
 * and rebuilds every element, and CreateElement and RemoveObject attach and detach the same set of
 * mouse handlers. A press on an element body or resize handle fills the shared drag fields, later
 * mouse moves apply them, and mouse up, application deactivation or ResetState clears them. Edits
 * are announced through three handler lists and the project's IsChanged flag, while
 * ApplyPageLayout, DesignCanvas_DrawBackground and DrawToPdfPage size, paint and export the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Controls.WorkArea;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Editors
{
    internal sealed partial class ReportPageEditor : UserControl
    {
        /// <summary>
        /// Page whose objects are shown, set only by LoadPage through SetPage; the Get* navigation
        /// methods return null while it is null.
        /// </summary>
        ReportPage _reportPage;
        /// <summary>
        /// Current drag: Move while an element body is dragged, Resize while a handle is dragged,
        /// None otherwise. Each mouse-move handler acts only in its own mode, and the background
        /// dots are drawn only during Move or Resize.
        /// </summary>
        DragMode _currOperation;
        /// <summary>
        /// Handle pressed for the current resize; rootCanvas_MouseMove uses it to decide which
        /// edges follow the mouse.
        /// </summary>
        ResizeHandle _currMarkerAlign;
        /// <summary>
        /// Selected element or null. It is changed through SetSelectedElement so that the
        /// IsSelected flags and drawing order stay in step with it.
        /// </summary>
        ReportElement _currentReportObject;
        /// <summary>
        /// Mouse position at the start of a move, in this editor's coordinates; only its difference
        /// to later positions in the same coordinates is used.
        /// </summary>
        System.Windows.Point? _mouseDownPos;
        /// <summary>
        /// Canvas Left and Top of the element at the press, the base to which the mouse offset is
        /// added.
        /// </summary>
        System.Windows.Point? _controlDownPos;
        /// <summary>
        /// Snap step in pixels: 19 while Shift is held, 1 otherwise; it is also the spacing of the
        /// background dots.
        /// </summary>
        int _renderInc;
        /// <summary>
        /// Adorner on DesignCanvas's adorner layer, or null when none is attached; HideRubberBand
        /// tests this before removing it.
        /// </summary>
        HintAdorner _rubberBandAdorner;
        /// <summary>
        /// Created on first use by GetMarginPen and reused on every background render.
        /// </summary>
        Pen _marginPen;
        /// <summary>
        /// Created on first use by GetDefaultMarginBrush from the PageBackground resource.
        /// </summary>
        Brush _defaultMarginBrush;
        /// <summary>
        /// Backing delegate for the handler list run by RaiseObjectChanging; changed only through
        /// the add and remove methods below.
        /// </summary>
        CancelObjectEventHandler _objectChanging;
        EventHandler _contentChanged;
        ObjectEventHandler _objectChanged;

        public ReportPageEditor()
        {
            InitializeComponent();

            // The application-wide Deactivated event is joined only while the editor is loaded, so
            // the application keeps no reference to an unloaded editor; while joined, switching
            // away from the application resets any drag in progress.
            Loaded += (s, e) => System.Windows.Application.Current.Deactivated += Current_Deactivated;
            Unloaded += (s, e) => System.Windows.Application.Current.Deactivated -= Current_Deactivated;
        }

        #region public props/methods

        /// <summary>
        /// The work area comes from AppHost, not from this control's tree, and callers below check
        /// it for null.
        /// </summary>
        public WorkAreaControl GetWorkArea()
        {
            return AppHost.GetWorkArea();
        }

        public ReportPage GetPage()
        {
            return _reportPage;
        }

        private void SetPage(ReportPage e)
        {
            _reportPage = e;
        }

        /// <summary>
        /// Walks page, report, module and project, returning null at the first missing link.
        /// </summary>
        public Project GetProject()
        {
            if (GetReport() == null)
                return null;

            if (GetModule() == null)
                return null;

            if (GetReport().Module == null)
                return null;

            return GetReport().Module.Project;
        }

        public Module GetModule()
        {
            if (GetReport() == null)
                return null;

            return GetReport().Module;
        }

        public Report GetReport()
        {
            if (GetPage() == null)
                return null;

            if (GetPage().Report == null)
                return null;

            return GetPage().Report;
        }

        /// <summary>
        /// The preview event tunnels down before element handlers run, so the report tab page is
        /// refreshed on every press inside the editor, even presses that an element later marks
        /// handled.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            GetParentHost().RefreshReportTabPage();
        }

        public ReportObject GetSelectedReportObject()
        {
            // Returns the model object behind the selected element, or null when nothing is
            // selected.
            return _currentReportObject==null? null: _currentReportObject.GetReportObject();
        }

        public void SelectReportObject(ReportObject obj)
        {
            // An object without an element makes FindElement return null, which clears the
            // selection.
            SetSelectedElement(FindElement(obj));
        }

        public ReportElement GetSelectedElement()
        {
            return _currentReportObject;
        }

        public void SetSelectedElement(ReportElement obj)
        {
            // Reselecting the current element raises nothing and keeps the order unchanged.
            if (_currentReportObject == obj)
                return;

            // Changing handlers are called with the element about to become selected, before the
            // field is replaced.
            RaiseObjectChanging(new CancelObjectEventArgs(obj));

            _currentReportObject = obj;

            // Afterwards at most one element, the new selection, has IsSelected set; passing null
            // clears every flag.
            GetReportElements().ForEach(v => v.IsSelected = v == _currentReportObject);

            if (_currentReportObject != null)
            {
                DesignCanvas.Children.Remove(_currentReportObject); // запихнуть в конец списка, чтобы он рисовался поверх всех остальных контролов
                DesignCanvas.Children.Add(_currentReportObject);
            }

            // Rebuilds the page's object list in canvas order so the stored order matches the
            // drawing order. Example: children A, B, C and A is selected, so A is moved to the
            // end, giving B, C, A, and the list becomes B, C, A. An object without an element gets
            // index -1 and sorts first; OrderBy keeps ties in their old order.
            var objsOrdered = GetPage().ReportObjects.OrderBy(x => DesignCanvas.Children.IndexOf(FindElement(x)));
            GetPage().ReportObjects = new ReportObjectCollection(GetPage(), objsOrdered);

            // Raised on every real selection change, including a change to null.
            RaiseContentChanged();
        }

        public ReportElement FindElement(ReportObject obj1)
        {
            // SingleOrDefault returns null when no element matches and throws when two elements
            // share one object, so each object may have at most one element; RefreshUI checks this
            // before creating one.
            return GetReportElements().SingleOrDefault(v => v.GetReportObject() == obj1);
        }

        public List<ModelElement> FindElementsForModel(ModelObject modelObj)
        {
            // Several elements can be bound to the same model object, so every ReportModelObject
            // element that refers to modelObj is returned.
            return GetModelElements().Where(x =>
            {
                var reportModelObj = x.GetReportObject() as ReportModelObject;
                return reportModelObj != null && reportModelObj.ModelObject == modelObj;
            }).ToList();
        }

        public EditorHost GetParentHost()
        {
            // Nearest EditorHost above this control; the context-menu handlers and
            // OnPreviewMouseDown call it without a null check.
            return WpfUtil.FindParentByType<EditorHost>(this);
        }

        public List<ReportElement> GetReportElements()
        {
            // Builds a new list on each call, filtered by type and in the canvas children order,
            // which is also the drawing order.
            return DesignCanvas.Children.OfType<ReportElement>().ToList();
        }

        public List<ModelElement> GetModelElements()
        {
            return DesignCanvas.Children.OfType<ModelElement>().ToList();
        }

        public List<TableElement> GetTableElements()
        {
            return DesignCanvas.Children.OfType<TableElement>().ToList();
        }

        /// <summary>
        /// Undoes CreateElement: detaches every handler attached there, takes the element off the
        /// canvas and, if the object was selected, clears the selection. A null object does
        /// nothing.
        /// </summary>
        public void RemoveObject(ReportObject reportObject)
        {
            if (reportObject != null)
            {
                var reportObjControl = FindElement(reportObject);
                if (reportObjControl != null)
                {
                    // The row-dragging handler is removed through the ResizableElement cast; other
                    // elements skip this step.
                    var resizableControl = reportObjControl as ResizableElement;
                    if (resizableControl != null)
                        resizableControl.RemoveRowMouseDraggingChangedHandler(tableReportObjectControls_RowMouseDraggingChanged);

                    reportObjControl.MouseDown -= reportObjControls_MouseDown;
                    reportObjControl.RemoveContentMouseDownHandler(reportObjControls_ControlMouseDown);
                    reportObjControl.RemoveVisualContentMouseMoveHandler(reportObjControls_VisualContentMouseMove);
                    reportObjControl.RemoveVisualContentMouseUpHandler(reportObjControls_ControlMouseUp);
                    reportObjControl.RemoveMarkerMouseDownHandler(reportObjControls_MarkerMouseDown);
                    reportObjControl.RemoveMarkerMouseUpHandler(reportObjControls_MarkerMouseUp);
                    DesignCanvas.Children.Remove(reportObjControl);
                }

                // Runs after the element left the canvas, so the reordering in SetSelectedElement
                // no longer finds it.
                if (GetSelectedReportObject() == reportObject)
                    SetSelectedElement(null);
            }
        }

        public ReportElement AddElement(ReportObject obj, bool addAndSelectOnNewRepObj)
        {
            // Always adds the element to the canvas; selecting it as well also brings it to the
            // top and reorders the page list.
            var reportObjControl = CreateElement(obj);
            if (addAndSelectOnNewRepObj)
                SetSelectedElement(reportObjControl);

            return reportObjControl;
        }

        public ReportElement CreateElement(ReportObject obj)
        {
            // obj must be one of the six types tested below; for any other type this stays null
            // and the handler wiring below throws.
            ReportElement reportObjControl = null;

            var reportTable = obj as ReportTable;
            if (reportTable != null)
            {
                var tableControl = new TableElement(reportTable);
                // Tables and cross tables also report row dragging, which only marks the project
                // changed.
                tableControl.AddRowMouseDraggingChangedHandler(tableReportObjectControls_RowMouseDraggingChanged);
                reportObjControl = tableControl;
            }
            else if (obj is ReportChart)
                reportObjControl = new ChartElement((ReportChart)obj);
            else if (obj is ReportCrossTable)
            {
                var crossTable = new CrossTableElement((ReportCrossTable)obj);
                crossTable.AddRowMouseDraggingChangedHandler(tableReportObjectControls_RowMouseDraggingChanged);
                reportObjControl = crossTable;
            }
            else if (obj is ReportText)
                reportObjControl = new TextElement((ReportText)obj);
            else if (obj is ReportTitle)
                reportObjControl = new TitleElement((ReportTitle)obj);
            else if (obj is ReportImage)
                reportObjControl = new ImageElement((ReportImage)obj);

            reportObjControl.MouseDown += reportObjControls_MouseDown;
            reportObjControl.AddContentMouseDownHandler(reportObjControls_ControlMouseDown);
            reportObjControl.AddVisualContentMouseMoveHandler(reportObjControls_VisualContentMouseMove);
            reportObjControl.AddVisualContentMouseUpHandler(reportObjControls_ControlMouseUp);
            reportObjControl.AddMarkerMouseDownHandler(reportObjControls_MarkerMouseDown);
            reportObjControl.AddMarkerMouseUpHandler(reportObjControls_MarkerMouseUp);
            // Size and position are taken from the object in the same pixel units that the move
            // and resize handlers write back.
            reportObjControl.Width = obj.Width;
            reportObjControl.Height = obj.Height;
            Canvas.SetLeft(reportObjControl, obj.Left);
            Canvas.SetTop(reportObjControl, obj.Top);
            DesignCanvas.Children.Add(reportObjControl);

            // Every element shares the single reportObjectContextMenu resource.
            reportObjControl.ContextMenu = (ContextMenu)FindResource("reportObjectContextMenu");

            // Called once the element is placed; ApplyPageLayout calls it again for every element
            // when the layout changes.
            reportObjControl.UpdateRenderMode();

            return reportObjControl;
        }

        public void LoadPage(ReportPage item)
        {
            // Loading a page discards all existing elements and builds new ones from the page's
            // objects.
            SetPage(item);

            RefreshUI();
        }

        public void RemoveAllObjects()
        {
            // Runs from the end and re-reads the list on each pass, because every RemoveObject
            // shrinks DesignCanvas.Children.
            for (int i = GetReportElements().Count - 1; i >= 0; i--)
                RemoveObject(GetReportElements()[i].GetReportObject());
        }

        void RefreshUI()
        {
            // RemoveAllObjects reads the old page's elements only through the canvas, so the new
            // page being set already does not matter here.
            RemoveAllObjects();
            foreach (var reportObject in GetPage().ReportObjects)
            {
                // The check keeps one element per object even if the list holds the same object
                // twice.
                if (FindElement(reportObject) == null)
                    CreateElement(reportObject);
            }
        }

        void cmBuild_Opened(object sender, RoutedEventArgs e)
        {
            // The build item is enabled or disabled to match what GetIsExportingToPDF reports.
            var cmiBuild = (MenuItem)LogicalTreeHelper.FindLogicalNode((ContextMenu)FindResource("rootContextMenu"), "cmiBuild");
            WpfUtil.EnableControls(GetParentHost().GetIsExportingToPDF(), cmiBuild);
        }

        void cmiCopyReport_Click(object sender, RoutedEventArgs e)
        {
            // The mouse position relative to DesignCanvas is passed along as the place for the
            // copy.
            GetParentHost().CopyReportPage(Mouse.GetPosition(DesignCanvas));
        }

        void cmiShowReportPropertiesSection_Click(object sender, RoutedEventArgs e)
        {
            GetParentHost().GetWorkArea().SideBar.ExpandReportProperties();
        }

        void cmiPasteReport_Click(object sender, RoutedEventArgs e)
        {
            // Pastes at the mouse position relative to DesignCanvas.
            GetParentHost().PasteReportPage(Mouse.GetPosition(DesignCanvas));
        }

        void cmRootContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Although it runs for the root menu, it adjusts the object menu: Edit is shown only
            // while maximized and Maximize only while not.
            var contextMenu = (ContextMenu)FindResource("reportObjectContextMenu");
            var cmiEdit = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "cmiEdit");
            var cmiMaximize = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "cmiMaximize");
            WpfUtil.SetVisibility(GetParentHost().GetMaximized(), cmiEdit);
            WpfUtil.SetVisibility(!GetParentHost().GetMaximized(), cmiMaximize);
        }

        void cmiDelete_Click(object sender, RoutedEventArgs e)
        {
            // These menu handlers only forward to the parent host, which performs the action.
            GetParentHost().DeleteSelectedReportObject();
        }

        void cmiEdit_Click(object sender, RoutedEventArgs e)
        {
            GetParentHost().MaximizeReportDisplayMode();
        }

        void cmiMaximize_Click(object sender, RoutedEventArgs e)
        {
            GetParentHost().SetMaximized(true);
        }

        void cmiRestore_Click(object sender, RoutedEventArgs e)
        {
            GetParentHost().RestoreStudioMode();
        }

        void tableReportObjectControls_RowMouseDraggingChanged(object sender, ObjectEventArgs<int> e)
        {
            // Row dragging only marks the project changed; the row index in e is not used.
            if (GetProject() != null)
                GetProject().IsChanged = true;
        }

        void reportObjControls_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var control = (ReportElement)sender;
            // Selecting also shows the side bar if it is hidden.
            SetSelectedElement(control);

            if (GetWorkArea() != null && !GetWorkArea().SideBar.IsShown())
                GetWorkArea().SideBar.Show();

            // Marks the press handled so it stops bubbling up the tree, where a canvas-level
            // handler such as rootCanvas_MouseDown would clear the selection again.
            e.Handled = true;
        }

        void DesignCanvas_DrawBackground(object sender, ObjectEventArgs<DrawingContext> e)
        {
            // Without a project nothing is painted, and GetReport and GetPage below are then not
            // reached.
            if (GetProject() == null)
                return;

            var dc = e.Object;

            if (GetReport().ShowPageBorders)
            {
                // The white sheet covers only the printable area. The 0.5 offset places the
                // 1-pixel dashed border on pixel centres so it draws sharply.
                var printableSize = PageMath.GetPrintableSize(GetReport().PageSetup.Size, GetPage().ActualPageSetup.Orientation, GetPage().ActualPageSetup.Margin);
                var printableWidthPixels = PageMath.ToPixels(printableSize.Width);
                var printableHeightPixels = PageMath.ToPixels(printableSize.Height);
                dc.DrawRectangle(Brushes.White, GetMarginPen(), new Rect(0.5, 0.5, printableWidthPixels, printableHeightPixels));

                var pageMarginPixels = PageMath.ToPixels(PageMath.GetMarginSize(GetPage().ActualPageSetup.Margin));

                var pageSize = PageMath.GetPageSize(GetReport().PageSetup.Size, GetPage().ActualPageSetup.Orientation);
                var pageWidthPixels = PageMath.ToPixels(pageSize.Width);
                var pageHeightPixels = PageMath.ToPixels(pageSize.Height);

                // Paints the area right of the page edge minus margin. Example: page 800 pixels
                // wide, margin 40 and canvas 900 wide gives a strip from 760, 140 pixels wide; a
                // narrower canvas gives no strip.
                var rightGap = DesignCanvas.ActualWidth - (pageWidthPixels - pageMarginPixels);
                if (rightGap > 0)
                    dc.DrawRectangle(GetDefaultMarginBrush(), null, new Rect(pageWidthPixels - pageMarginPixels, 0, rightGap, DesignCanvas.ActualHeight));

                // Same as the right strip, below the page height minus margin, over the full
                // canvas width.
                var bottomGap = DesignCanvas.ActualHeight - (pageHeightPixels - pageMarginPixels);
                if (bottomGap > 0)
                    dc.DrawRectangle(GetDefaultMarginBrush(), null, new Rect(0, pageHeightPixels - pageMarginPixels, DesignCanvas.ActualWidth, bottomGap));
            }

            // The dot grid is drawn only during a drag and only with the Shift step, one gray
            // pixel every 19 pixels in both directions.
            if (HelperUtil.IsOneOf(_currOperation, new object[] { DragMode.Move, DragMode.Resize }) && _renderInc == 19)
            {
                for (double x = 0; x <= DesignCanvas.ActualWidth; x += _renderInc)
                {
                    for (double y = 0; y <= DesignCanvas.ActualHeight; y += _renderInc)
                        dc.DrawRectangle(Brushes.Gray, null, new Rect(x, y, 1, 1));
                }
            }
        }

        void reportObjControls_MarkerMouseDown(object sender, MouseButtonEventArgs e)
        {
            // For handle events the sender is a tuple of the element and the pressed handle, not
            // the element itself.
            var userData = (Tuple<ReportElement, ResizeHandle>)sender;
            var reportObjControl = userData.Item1;

            // Shift held at the press starts with the coarse step; the key handlers can switch it
            // later.
            _renderInc = Keyboard.Modifiers == ModifierKeys.Shift ? 19 : 1;

            _currMarkerAlign = userData.Item2;

            // Stored as in a move press, though the resize code below works from the object's own
            // Left, Top, Width and Height.
            _controlDownPos = new System.Windows.Point(Canvas.GetLeft(reportObjControl), Canvas.GetTop(reportObjControl));

            _currOperation = DragMode.Resize;

            // Redraws the background so the dot grid appears when the coarse step is active.
            DesignCanvas.InvalidateVisual();

            // The selected element is assumed to be set here; a press on a handle of another
            // element would focus the current one.
            GetSelectedElement().Focus();
        }

        void reportObjControls_MarkerMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a resize. InvalidateMeasure lets the canvas measure again with the new sizes,
            // and the redraw removes the dot grid.
            _mouseDownPos = null;
            _controlDownPos = null;

            DesignCanvas.InvalidateMeasure();

            _currOperation = DragMode.None;
            DesignCanvas.InvalidateVisual();
        }

        void reportObjControls_ControlMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a move; other buttons leave selection and drag state
            // untouched.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            var control = (ReportElement)sender;

            SetSelectedElement(control);

            // The press point is stored in editor coordinates, so later positions can be compared
            // in the same coordinates even as the element moves.
            _mouseDownPos = control.TranslatePoint(e.GetPosition(control), this);

            _controlDownPos = new System.Windows.Point(Canvas.GetLeft(control), Canvas.GetTop(control));

            _renderInc = Keyboard.Modifiers == ModifierKeys.Shift ? 19 : 1;

            _currOperation = DragMode.Move;

            DesignCanvas.InvalidateVisual();
            
            GetSelectedElement().Focus();
        }

        void reportObjControls_VisualContentMouseMove(object sender, MouseEventArgs e)
        {
            ReportElement control = (ReportElement)sender;
            // Only the selected element moves, and only during a Move drag.
            if (_currOperation != DragMode.Move || control != _currentReportObject)
                return;

            System.Windows.Point newmouse = control.TranslatePoint(e.GetPosition(control), this);
            // Keeps the mouse position at zero or above before the offset is taken.
            if (newmouse.X < 0)
                newmouse.X = 0;
            if (newmouse.Y < 0)
                newmouse.Y = 0;

            // New left is the Left at the press plus the mouse offset, rounded with the step and
            // kept at zero or above. Example: Left 100 at the press, mouse from 150 to 187 gives
            // offset 37 and dx 137, which a step of 1 leaves unchanged.
            int movedInPixX = (int)newmouse.X - (int)_mouseDownPos.Value.X;
            int dx = (int)_controlDownPos.Value.X + movedInPixX;
            dx = (int)ActionHelpers.GetNearest(dx, _renderInc);
            if (dx < 0)
                dx = 0;

            int movedInPixY = (int)newmouse.Y - (int)_mouseDownPos.Value.Y;
            int dy = (int)_controlDownPos.Value.Y + movedInPixY;
            dy = (int)ActionHelpers.GetNearest(dy, _renderInc);
            if (dy < 0)
                dy = 0;

            // Nothing moved, so the project is not marked changed and no event is raised.
            if (Canvas.GetLeft(control) == dx && Canvas.GetTop(control) == dy)
                return;

            var snappedX = false;
            var snappedY = false;

            // An object off the grid holds its place until the mouse has moved past the next grid
            // line. Example: step 19, Left 25, overlap 6; an offset between -6 and 13 leaves Left
            // at 25, and a larger offset moves it to the rounded dx.
            var overlapX = control.GetReportObject().Left % _renderInc;
            if (overlapX > 0 && NumberUtil.IsBetween<double>(movedInPixX, -overlapX, _renderInc - overlapX, true, true))
                snappedX = true;

            var overlapY = control.GetReportObject().Top % _renderInc;
            if (overlapY > 0 && NumberUtil.IsBetween<double>(movedInPixY, -overlapY, _renderInc - overlapY, true, true))
                snappedY = true;

            // The canvas position and the model value are updated together so they stay equal.
            if (!snappedX)
            {
                Canvas.SetLeft(control, dx);
                control.GetReportObject().Left = dx;
            }

            if (!snappedY)
            {
                Canvas.SetTop(control, dy);
                control.GetReportObject().Top = dy;
            }

            if (GetProject() != null)
                GetProject().IsChanged = true;

            // Raised on every applied move step, not only when the drag ends.
            RaiseObjectChanged(control.GetReportObject());
        }

        void reportObjControls_ControlMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a move the same way MarkerMouseUp ends a resize.
            _mouseDownPos = null;
            _controlDownPos = null;

            DesignCanvas.InvalidateMeasure();

            _currOperation = DragMode.None;
            DesignCanvas.InvalidateVisual();
        }

        void rootCanvas_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Shift during a drag switches to the coarse step at once and redraws the dot
            // grid; the key is marked handled only in that case.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                if (_currOperation != DragMode.None)
                {
                    _renderInc = 19;
                    DesignCanvas.InvalidateVisual();
                    e.Handled = true;
                }
            }
        }

        void rootCanvas_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Shift during a drag goes back to a step of 1 and redraws, which removes
            // the dot grid.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                if (_currOperation != DragMode.None)
                {
                    _renderInc = 1;
                    DesignCanvas.InvalidateVisual();
                    e.Handled = true;
                }
            }
        }

        void rootCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press that reaches the canvas itself focuses it and clears the selection.
            DesignCanvas.Focus();

            SetSelectedElement(null);
        }

        void rootCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Mouse position relative to DesignCanvas, the same space as the object's Left and
            // Top.
            var mouse = e.GetPosition(DesignCanvas);

            if (_currOperation == DragMode.Resize)
            {
                if (e.LeftButton != MouseButtonState.Pressed || _currentReportObject == null)
                    return;

                var reportObj = _currentReportObject.GetReportObject();

                var snappedW = false;
                var snappedH = false;

                var origw = reportObj.Width;
                var origx = reportObj.Left;

                // x2 is the right edge before this move. Example: Left 40 and Width 100 give 140;
                // with the right handle and mouse at 200, width becomes 160.
                var x2 = origx + origw;
                var mx = ActionHelpers.GetNearest(mouse.X, _renderInc);
                if (mx < 0)
                    mx = 0;

                var w = origw;

                if (_currMarkerAlign == ResizeHandle.Right || _currMarkerAlign == ResizeHandle.TopRight ||
                    _currMarkerAlign == ResizeHandle.BottomRight)
                {
                    // Same hold rule as in the move handler, measured from the right edge: an edge
                    // off the grid stays until the mouse passes the next grid line.
                    var overlapw = x2 % _renderInc;
                    if (overlapw > 0 && NumberUtil.IsBetween<double>(mouse.X - x2, -overlapw, _renderInc - overlapw, true, true))
                        snappedW = true;

                    if (!snappedW)
                        w = mx - origx;
                }

                // A left handle moves the left edge and keeps the right edge at x2. Example: Left
                // 40, x2 140, mouse at 60 gives Left 60 and width 80.
                if (_currMarkerAlign == ResizeHandle.Left || _currMarkerAlign == ResizeHandle.TopLeft ||
                    _currMarkerAlign == ResizeHandle.BottomLeft)
                {
                    var overlapx = origx % _renderInc;
                    if (overlapx > 0 && NumberUtil.IsBetween<double>(mouse.X - origx, -overlapx, _renderInc - overlapx, true, true))
                        snappedW = true;

                    if (!snappedW)
                    {
                        double x = mx;
                        w = x2 - x;
                        if (x < 0)
                            x = 0;
                        // The left edge may not pass x2 minus the minimum size. Example: if
                        // GetMinSize returned 20, mouse at 135 sets Left to 120, and the width
                        // check below raises width 5 to 20.
                        if (x > x2 - _currentReportObject.GetMinSize())
                            x = x2 - _currentReportObject.GetMinSize();
                        reportObj.Left = x;
                        Canvas.SetLeft(_currentReportObject, x);
                    }
                }

                // Width never goes below the element's minimum, whatever handle was used.
                if (w < _currentReportObject.GetMinSize())
                    w = _currentReportObject.GetMinSize();

                _currentReportObject.Width = w;
                reportObj.Width = w;

                var origh = reportObj.Height;
                var origy = reportObj.Top;

                // Height follows the same rules as width, with Bottom handles moving y2 and Top
                // handles moving the top edge while y2 stays fixed.
                var y2 = origy + origh;
                var my = ActionHelpers.GetNearest(mouse.Y, _renderInc);
                if (my < 0)
                    my = 0;

                var h = origh;

                if (_currMarkerAlign == ResizeHandle.Bottom || _currMarkerAlign == ResizeHandle.BottomLeft ||
                    _currMarkerAlign == ResizeHandle.BottomRight)
                {
                    var overlaph = y2 % _renderInc;
                    if (overlaph > 0 && NumberUtil.IsBetween<double>(mouse.Y - y2, -overlaph, _renderInc - overlaph, true, true))
                        snappedH = true;

                    if (!snappedH)
                        h = my - origy;
                }

                if (_currMarkerAlign == ResizeHandle.Top || _currMarkerAlign == ResizeHandle.TopLeft ||
                    _currMarkerAlign == ResizeHandle.TopRight)
                {
                    var overlapy = origy % _renderInc;
                    if (overlapy > 0 && NumberUtil.IsBetween<double>(mouse.Y - origy, -overlapy, _renderInc - overlapy, true, true))
                        snappedH = true;

                    if (!snappedH)
                    {
                        double y = my;
                        h = y2 - y;
                        if (y < 0)
                            y = 0;
                        if (y > y2 - _currentReportObject.GetMinSize())
                            y = y2 - _currentReportObject.GetMinSize();
                        reportObj.Top = y;
                        Canvas.SetTop(_currentReportObject, y);
                    }
                }

                if (h < _currentReportObject.GetMinSize())
                    h = _currentReportObject.GetMinSize();

                _currentReportObject.Height = h;
                reportObj.Height = h;

                // Here the changed flag is set on the work area's project, unlike the move
                // handler, which uses GetProject.
                if (GetWorkArea() != null)
                    GetWorkArea().Project.IsChanged = true;
                // Raised on every mouse move during a resize, with the model object as payload.
                RaiseObjectChanged(reportObj);
            }
        }

        public bool HasElements()
        {
            // True when any element reports IsOutOfReportPage; false when the canvas has no
            // elements.
            return (GetReportElements().Any(v => v.IsOutOfReportPage()));
        }

        public void DrawToPdfPage(PdfPage page, bool renderReportPageContent)
        {
            // Nothing is drawn without a project.
            if (GetProject() == null)
                return;

            // The graphics object is disposed after elements and background are drawn, before the
            // caller goes on with the page.
            using (var gfx = XGraphics.FromPdfPage(page))
            {
                // Elements are drawn in canvas order, which matches the page's object order after
                // SetSelectedElement.
                foreach (var reportObjControl in GetReportElements())
                {
                    reportObjControl.DrawToPdf(gfx);
                }

                if (renderReportPageContent)
                {
                    // в ЭТОМ контроле стиль не конкретной странице не применяется, а равен стилю отчета, поэтому не нужно вычислять ActualPageSetup
                    PdfPageRenderer.DrawPageBackground(page, gfx, GetReport().PageSetup.Margin);
                }
            }
        }

        public void ApplyPageLayout()
        {
            // Without a report the page grid is hidden and only the backdrop brush is set.
            if (GetReport() != null)
            {
                WpfUtil.SetVisibility(true, PageGrid);

                if (GetReport().ShowPageBorders)
                {
                    // With borders on, the first grid row and column take the margin and the
                    // second take the page size minus the margin. Example: page 800 by 1100 pixels
                    // with margin 40 gives a 760 by 1060 canvas.
                    var pageMarginPixels = PageMath.ToPixels(PageMath.GetMarginSize(GetPage().ActualPageSetup.Margin));

                    PageGrid.RowDefinitions[0].Height = new GridLength(pageMarginPixels);
                    PageGrid.ColumnDefinitions[0].Width = new GridLength(pageMarginPixels);

                    var pageSize = PageMath.GetPageSize(GetReport().PageSetup.Size, GetPage().ActualPageSetup.Orientation);

                    var pageWidthPixelsWithoutDefMargin = PageMath.ToPixels(pageSize.Width);
                    var pageHeightPixelsWithoutDefMargin = PageMath.ToPixels(pageSize.Height);

                    PageGrid.ColumnDefinitions[1].Width = new GridLength(pageWidthPixelsWithoutDefMargin - pageMarginPixels);
                    PageGrid.ColumnDefinitions[1].MaxWidth = pageWidthPixelsWithoutDefMargin - pageMarginPixels;
                    PageGrid.RowDefinitions[1].Height = new GridLength(pageHeightPixelsWithoutDefMargin - pageMarginPixels);
                    PageGrid.RowDefinitions[1].MaxHeight = pageHeightPixelsWithoutDefMargin - pageMarginPixels;

                    PageGrid.Margin = new Thickness(20, 20, 0, 0);

                    DesignCanvas.HorizontalAlignment = HorizontalAlignment.Left;
                    DesignCanvas.VerticalAlignment = VerticalAlignment.Top;
                    // The canvas is fixed to the page size instead of stretching, and the
                    // separator column is collapsed.
                    DesignCanvas.StretchToFit = false;
                    DesignCanvas.Width = pageWidthPixelsWithoutDefMargin - pageMarginPixels;
                    DesignCanvas.Height = pageHeightPixelsWithoutDefMargin - pageMarginPixels;

                    PageColumn.Width = new GridLength(0);
                    PageSeparator.Visibility = Visibility.Hidden;
                    PageBackdrop.SetBackground((Brush)FindResource("PageBackground"));
                }
                else
                {
                    // Without borders the margin cells collapse, the page cells use star sizing
                    // with their maximums lifted, and the canvas stretches to fill them.
                    PageGrid.ColumnDefinitions[0].Width = new GridLength(0);
                    PageGrid.RowDefinitions[0].Height = new GridLength(0);
                    PageGrid.ColumnDefinitions[1].MaxWidth = Double.PositiveInfinity;
                    PageGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                    PageGrid.RowDefinitions[1].MaxHeight = Double.PositiveInfinity;
                    PageGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                    PageGrid.Margin = new Thickness(0);

                    DesignCanvas.StretchToFit = true;
                    DesignCanvas.Width = Double.NaN;
                    DesignCanvas.Height = Double.NaN;
                    DesignCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
                    DesignCanvas.VerticalAlignment = VerticalAlignment.Stretch;
                    PageColumn.Width = new GridLength(3);
                    PageSeparator.Visibility = Visibility.Visible;
                    PageBackdrop.SetBackground((Brush)FindResource("ReportDisplayBackground"));
                }
            }
            else
            {
                WpfUtil.SetVisibility(false, PageGrid);
                PageBackdrop.SetBackground((Brush)FindResource("PageBackground"));
            }

            // Every element updates its render mode to match the layout just applied.
            foreach (var reportObjControl in GetReportElements())
            {
                reportObjControl.UpdateRenderMode();
            }
        }

        #endregion

        #region private

        /// <summary>
        /// Clears drag state without touching the selection or the snap step; used when the
        /// application is deactivated mid-drag.
        /// </summary>
        void ResetState()
        {
            _currOperation = DragMode.None;
            _currMarkerAlign = ResizeHandle.None;

            _mouseDownPos = null;
            _controlDownPos = null;
        }

        void ShowRubberBand(string controlKey, bool allowSelection)
        {
            if (_rubberBandAdorner == null)
            {
                _rubberBandAdorner = new HintAdorner(DesignCanvas, null, controlKey, allowSelection);
                _rubberBandAdorner.Toggle(false);
                AdornerLayer.GetAdornerLayer(DesignCanvas).Add(_rubberBandAdorner);
            }
        }

        void HideRubberBand()
        {
            // Removes the adorner from the canvas layer and forgets it, so a later ShowRubberBand
            // creates a new one.
            if (_rubberBandAdorner != null)
            {
                AdornerLayer.GetAdornerLayer(DesignCanvas).Remove(_rubberBandAdorner);
                _rubberBandAdorner = null;
            }
        }

        void rootCanvas_DragEnter(object sender, DragEventArgs e)
        {
            // A drag of outside data into the editor hides the adorner and is marked handled.
            HideRubberBand();
            e.Handled = true;
        }


        Pen GetMarginPen()
        {
            if (_marginPen == null)
            {
                // Dashed light-gray pen, frozen so the same instance can be reused on every
                // render.
                _marginPen = new Pen(Brushes.LightGray, 1) { DashCap = PenLineCap.Square, DashStyle = new DashStyle(new DoubleCollection { 3, 3 }, 0) };
                _marginPen.Freeze();
            }
            return _marginPen;
        }

        Brush GetDefaultMarginBrush()
        {
            if (_defaultMarginBrush == null)
            {
                // The resource brush is frozen once and then reused for the margin strips.
                _defaultMarginBrush = (Brush)FindResource("PageBackground");
                _defaultMarginBrush.Freeze();
            }
            return _defaultMarginBrush;
        }

        public void AddObjectChangingHandler(CancelObjectEventHandler handler)
        {
            // Combines the handler with the current list and stores it only if the field still
            // holds the list that was read; otherwise it retries with the newer list, so
            // concurrent adds and removes are not lost.
            CancelObjectEventHandler duh = _objectChanging;
            CancelObjectEventHandler tmp;
            do
            {
                tmp = duh;
                CancelObjectEventHandler ohyes = (CancelObjectEventHandler)Delegate.Combine(tmp, handler);
                duh = System.Threading.Interlocked.CompareExchange(ref _objectChanging, ohyes, tmp);
            } while (duh != tmp);
        }
        public void RemoveObjectChangingHandler(CancelObjectEventHandler handler)
        {
            // Same retry loop as the add method, with Delegate.Remove; removing a handler that is
            // not in the list leaves the list unchanged.
            CancelObjectEventHandler duh = _objectChanging;
            CancelObjectEventHandler tmp;
            do
            {
                tmp = duh;
                CancelObjectEventHandler ohyes = (CancelObjectEventHandler)Delegate.Remove(tmp, handler);
                duh = System.Threading.Interlocked.CompareExchange(ref _objectChanging, ohyes, tmp);
            } while (duh != tmp);
        }
        
        public void AddContentChangedHandler(EventHandler handler)
        {
            // Same compare-and-retry pattern for the content-changed list.
            EventHandler duh = _contentChanged;
            EventHandler tmp;
            do
            {
                tmp = duh;
                EventHandler ohyes = (EventHandler)Delegate.Combine(tmp, handler);
                duh = System.Threading.Interlocked.CompareExchange(ref _contentChanged, ohyes, tmp);
            } while (duh != tmp);
        }
        public void RemoveContentChangedHandler(EventHandler handler)
        {
            EventHandler duh = _contentChanged;
            EventHandler tmp;
            do
            {
                tmp = duh;
                EventHandler ohyes = (EventHandler)Delegate.Remove(tmp, handler);
                duh = System.Threading.Interlocked.CompareExchange(ref _contentChanged, ohyes, tmp);
            } while (duh != tmp);
        }

        public void AddObjectChangedHandler(ObjectEventHandler handler)
        {
            // Same compare-and-retry pattern for the object-changed list.
            ObjectEventHandler duh = _objectChanged;
            ObjectEventHandler tmp;
            do
            {
                tmp = duh;
                ObjectEventHandler ohyes = (ObjectEventHandler)Delegate.Combine(tmp, handler);
                duh = System.Threading.Interlocked.CompareExchange(ref _objectChanged, ohyes, tmp);
            } while (duh != tmp);
        }
        public void RemoveObjectChangedHandler(ObjectEventHandler handler)
        {
            ObjectEventHandler duh = _objectChanged;
            ObjectEventHandler tmp;
            do
            {
                tmp = duh;
                ObjectEventHandler ohyes = (ObjectEventHandler)Delegate.Remove(tmp, handler);
                duh = System.Threading.Interlocked.CompareExchange(ref _objectChanged, ohyes, tmp);
            } while (duh != tmp);
        }

        protected void RaiseObjectChanging(CancelObjectEventArgs e)
        {
            // Does nothing when no handler is registered.
            if (_objectChanging != null)
                _objectChanging(this, e);
        }

        protected void RaiseContentChanged()
        {
            // Raised by SetSelectedElement after each real selection change.
            if (_contentChanged != null)
                _contentChanged(this, EventArgs.Empty);
        }

        protected void RaiseObjectChanged(object o)
        {
            // Wraps the changed object in ObjectEventArgs for every handler.
            if (_objectChanged != null)
                _objectChanged(this, new ObjectEventArgs(o));
        }

        void Current_Deactivated(object sender, EventArgs e)
        {
            // Application deactivation can swallow the mouse-up, so the drag state is cleared here
            // to stop later mouse moves from continuing an old drag.
            ResetState();
        }

        #endregion

    }
}
