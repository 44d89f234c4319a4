using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views {
    internal sealed class WorkspaceView : UserControl, IComponentConnector {
        private DragMode dragMode;
        private ResizeEdge resizeEdge;
        private Point? dragStartPoint;
        private Point? dragStartLocation;
        private int gridSize;
        private WorkspaceObjectControl selectedObject;
        private bool isDirty;
        private Tab tab;
        private WorkspaceEditor editor;
        private WorkspaceObjectControl maximizedObject;
        private DragAdorner dropAdorner;
        private Rectangle dropRectangle;
        private ActionDropManager actionDropManager;
        private DependencyObject lastHit;
        internal AutoScrollViewer scrollHost;
        internal ChildExtentCanvas surface;
        internal TextBlock placeholderText;
        private bool contentLoaded;
        private bool layoutPending = true;

        private event CancelObjectEventHandler SelectionChanging;
        private event EventHandler SelectionChanged;
        private event EditingEventHandler Renaming;
        private event EventHandler Renamed;
        private event ContentDroppedEventHandler ContentDropped;

        public WorkspaceView() {
            InitializeComponent();
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);
            this.Loaded += (sender, e) => {
                Application.Current.Deactivated -= OnApplicationDeactivated;
                Application.Current.Deactivated += OnApplicationDeactivated;
            };
            this.Unloaded += (sender, e) => Application.Current.Deactivated -= OnApplicationDeactivated;
            dropRectangle = new Rectangle {
                Stroke = (Brush)this.FindResource(ResourceStrings.Lookup(1419671610)),
                StrokeThickness = 1d,
                StrokeDashArray = new DoubleCollection(new double[] { 3d, 3d })
            };
        }

        public WorkspaceView(WorkspaceEditor editor, Tab tab) : this() {
            SetEditor(editor);
            SetTab(tab);
        }

        public bool GetIsDirty() {
            return isDirty;
        }

        public void SetIsDirty(bool value) {
            isDirty = value;
        }

        public Tab GetTab() {
            return tab;
        }

        public void SetTab(Tab value) {
            tab = value;
        }

        public WorkspaceEditor GetEditor() {
            return editor;
        }

        public void SetEditor(WorkspaceEditor value) {
            editor = value;
            actionDropManager = new ActionDropManager(this, surface, GetEditor(), GetEditor().GetProject());
        }

        private void OnTitleMouseDown(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton != MouseButtonState.Pressed) {
                return;
            }
            WorkspaceObjectControl control = (WorkspaceObjectControl)sender;
            if (control is WorkspaceTableControl) {
                if (GetSelectedTable() != null
                    && (GetSelectedTable() != control || GetSelectedTable().IsActiveActionSelected || GetSelectedTable().HasSelectedColumns)) {
                    SetSelectedObject(control);
                    GetSelectedTable().UnselectColumns();
                    GetSelectedTable().SelectActiveAction(false, true);
                } else {
                    GetEditor().GetSidePanel().RefreshSelection();
                }
            } else {
                SetSelectedObject(control);
                GetEditor().GetSidePanel().RefreshSelection();
            }
            if (control.IsEditingTitle) {
                return;
            }
            if (IsResizing()) {
                return;
            }
            control.CaptureMouseOnTitle();
            dragStartPoint = control.TranslatePoint(e.GetPosition(control), this);
            dragStartLocation = new Point(Canvas.GetLeft(control), Canvas.GetTop(control));
            gridSize = Keyboard.Modifiers == ModifierKeys.Shift ? 19 : 1;
            dragMode = DragMode.Move;
            surface.InvalidateVisual();
        }

        private void OnTitleMouseMove(object sender, MouseEventArgs e) {
            if (dragMode != DragMode.Move) {
                return;
            }
            WorkspaceObjectControl control = (WorkspaceObjectControl)sender;
            Point position = control.TranslatePoint(e.GetPosition(control), this);
            if (position.X < 0d) {
                position.X = 0d;
            }
            if (position.Y < 0d) {
                position.Y = 0d;
            }
            int deltaX = (int)position.X - (int)dragStartPoint.Value.X;
            int left = (int)dragStartLocation.Value.X + deltaX;
            left = (int)ClipboardHelper.SnapToGrid(left, gridSize);
            if (left < 0) {
                left = 0;
            }
            int deltaY = (int)position.Y - (int)dragStartPoint.Value.Y;
            int top = (int)dragStartLocation.Value.Y + deltaY;
            top = (int)ClipboardHelper.SnapToGrid(top, gridSize);
            if (top < 0) {
                top = 0;
            }
            if (Canvas.GetLeft(control) == left && Canvas.GetTop(control) == top) {
                return;
            }
            bool keepLeft = false;
            bool keepTop = false;
            double restX = control.ModelObject.Left % gridSize;
            if (restX > 0d && NumberUtil.IsBetween<double>(deltaX, -restX, gridSize - restX, true, true)) {
                keepLeft = true;
            }
            double restY = control.ModelObject.Top % gridSize;
            if (restY > 0d && NumberUtil.IsBetween<double>(deltaY, -restY, gridSize - restY, true, true)) {
                keepTop = true;
            }
            if (!keepLeft) {
                Canvas.SetLeft(control, left);
                control.ModelObject.Left = left;
            }
            if (!keepTop) {
                Canvas.SetTop(control, top);
                control.ModelObject.Top = top;
            }
            RefreshAllLayouts();
            GetEditor().MarkChanged();
        }

        private void OnTitleMouseUp(object sender, MouseButtonEventArgs e) {
            ((WorkspaceObjectControl)sender).ReleaseMouseCaptureOnTitle();
            dragStartPoint = null;
            dragStartLocation = null;
            surface.InvalidateMeasure();
            dragMode = DragMode.None;
            surface.InvalidateVisual();
        }

        private void OnObjectMouseDown(object sender, MouseButtonEventArgs e) {
            WorkspaceObjectControl control = (WorkspaceObjectControl)sender;
            SetSelectedObject(control);
        }

        private void OnScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e) {
            if (GetSelectedObject() == sender) {
                return;
            }
            CancelObjectEventArgs args = new CancelObjectEventArgs(sender);
            RaiseSelectionChanging(args);
            e.Handled = args.Cancel;
            if (!e.Handled) {
                OnObjectMouseDown(sender, e);
            }
        }

        private void OnObjectSelectionChanging(object sender, CancelObjectEventArgs e) {
            RaiseSelectionChanging(e);
        }

        private void OnObjectSelectionChanged(object sender, EventArgs e) {
            RaiseSelectionChanged();
        }

        private void OnObjectRenaming(object sender, EditingEventArgs e) {
            RaiseRenaming(sender, e);
        }

        private void OnObjectRenamed(object sender, EventArgs e) {
            RaiseRenamed(sender);
        }

        private void OnColumnResized(object sender, EventArgs e) {
            GetEditor().MarkChanged();
        }

        private void OnSurfacePreviewMouseDown(object sender, MouseButtonEventArgs e) {
            Point position = e.GetPosition(surface);
            CancelObjectEventArgs args = null;
            ActionTag tag = actionDropManager.GetTagAt(position);
            if (tag != null) {
                args = new CancelObjectEventArgs(tag);
            } else if (FindObjectAt(position) == null) {
                args = new CancelObjectEventArgs((object)null);
            }
            if (args != null) {
                RaiseSelectionChanging(args);
                e.Handled = args.Cancel;
            }
        }

        private void OnSurfaceMouseDown(object sender, MouseButtonEventArgs e) {
            WorkspaceHost host = FindParentHost();
            if (host != null) {
                host.EndEditing();
            }
            surface.Focus();
            Point position = e.GetPosition(surface);
            WorkspaceObjectControl control = FindObjectAt(position);
            if (e.ChangedButton == MouseButton.Right) {
                if (control == null) {
                    ShowContextMenu();
                    return;
                }
            } else if (e.ChangedButton == MouseButton.Left) {
                if (control == null) {
                    SetSelectedObject(null);
                    GetEditor().GetSidePanel().RefreshSelection();
                    return;
                }
                ResizeEdge edge = GetResizeEdge(position, Canvas.GetLeft(control), Canvas.GetTop(control), control.ActualWidth, control.ActualHeight);
                if (control.State == ModelObjectState.Minimized && !HelperUtil.IsOneOf(edge, new object[] { ResizeEdge.Left, ResizeEdge.Right })) {
                    edge = ResizeEdge.None;
                }
                if (edge != ResizeEdge.None) {
                    resizeEdge = edge;
                    dragMode = DragMode.Resize;
                    gridSize = Keyboard.Modifiers == ModifierKeys.Shift ? 19 : 1;
                    surface.InvalidateVisual();
                }
                SetSelectedObject(control);
                if (edge != ResizeEdge.None) {
                    control.CaptureMouse();
                }
            }
        }

        private void OnSurfaceMouseMove(object sender, MouseEventArgs e) {
            if (IsResizing()) {
                return;
            }
            Point position = e.GetPosition(surface);
            if (dragMode == DragMode.None && Mouse.Captured == null) {
                WorkspaceObjectControl control = FindObjectAt(position);
                if (control == null) {
                    return;
                }
                ResizeEdge edge = GetResizeEdge(position, Canvas.GetLeft(control), Canvas.GetTop(control), control.ActualWidth, control.ActualHeight);
                if (control.State == ModelObjectState.Minimized && !HelperUtil.IsOneOf(edge, new object[] { ResizeEdge.Left, ResizeEdge.Right })) {
                    edge = ResizeEdge.None;
                }
                control.Cursor = GetResizeCursor(edge);
                return;
            }
            if (dragMode != DragMode.Resize) {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed || selectedObject == null) {
                return;
            }
            int buttonCount = GetSelectedTable() != null ? GetSelectedTable().VisibleActionButtonCount : 0;
            ModelObject model = selectedObject.ModelObject;
            bool keepX = false;
            bool keepY = false;
            double oldWidth = model.Width;
            double oldLeft = model.Left;
            double oldRight = oldLeft + oldWidth;
            double snappedX = ClipboardHelper.SnapToGrid(position.X, gridSize);
            if (snappedX < 0d) {
                snappedX = 0d;
            }
            double left = (int)Canvas.GetLeft(selectedObject);
            double width = (int)selectedObject.Width;
            if (resizeEdge == ResizeEdge.Right || resizeEdge == ResizeEdge.TopRight || resizeEdge == ResizeEdge.BottomRight) {
                double rest = oldRight % gridSize;
                if (rest > 0d && NumberUtil.IsBetween<double>(position.X - oldRight, -rest, gridSize - rest, true, true)) {
                    keepX = true;
                }
                if (!keepX) {
                    width = snappedX - oldLeft;
                }
            }
            if (resizeEdge == ResizeEdge.Left || resizeEdge == ResizeEdge.TopLeft || resizeEdge == ResizeEdge.BottomLeft) {
                double rest = oldLeft % gridSize;
                if (rest > 0d && NumberUtil.IsBetween<double>(position.X - oldLeft, -rest, gridSize - rest, true, true)) {
                    keepX = true;
                }
                if (!keepX) {
                    left = snappedX;
                    width = oldRight - left;
                    if (left < 0d) {
                        left = 0d;
                    }
                    if (left > oldRight - selectedObject.MinWidth) {
                        left = oldRight - selectedObject.MinWidth;
                    }
                    model.Left = left;
                    Canvas.SetLeft(selectedObject, left);
                }
            }
            if (width < selectedObject.MinWidth) {
                width = selectedObject.MinWidth;
            }
            selectedObject.Width = width;
            model.Width = width;
            if (selectedObject.State == ModelObjectState.Normal) {
                double oldHeight = model.Height;
                double oldTop = model.Top;
                double oldBottom = oldTop + oldHeight;
                double snappedY = ClipboardHelper.SnapToGrid(position.Y, gridSize);
                if (snappedY < 0d) {
                    snappedY = 0d;
                }
                double top = oldTop;
                double height = oldHeight;
                if (resizeEdge == ResizeEdge.Bottom || resizeEdge == ResizeEdge.BottomLeft || resizeEdge == ResizeEdge.BottomRight) {
                    double rest = oldBottom % gridSize;
                    if (rest > 0d && NumberUtil.IsBetween<double>(position.Y - oldBottom, -rest, gridSize - rest, true, true)) {
                        keepY = true;
                    }
                    if (!keepY) {
                        height = snappedY - oldTop;
                    }
                }
                if (resizeEdge == ResizeEdge.Top || resizeEdge == ResizeEdge.TopLeft || resizeEdge == ResizeEdge.TopRight) {
                    double rest = oldTop % gridSize;
                    if (rest > 0d && NumberUtil.IsBetween<double>(position.Y - oldTop, -rest, gridSize - rest, true, true)) {
                        keepY = true;
                    }
                    if (!keepY) {
                        top = snappedY;
                        height = oldBottom - top;
                        if (top < 0d) {
                            top = 0d;
                        }
                        if (top > oldBottom - selectedObject.MinHeight) {
                            top = oldBottom - selectedObject.MinHeight;
                        }
                        model.Top = top;
                        Canvas.SetTop(selectedObject, top);
                    }
                }
                if (height < selectedObject.MinHeight) {
                    height = selectedObject.MinHeight;
                }
                selectedObject.Height = height;
                model.Height = height;
            } else {
                selectedObject.Height = selectedObject.MinHeight;
            }
            if (GetSelectedTable() != null) {
                GetSelectedTable().tbrActions.UpdateLayout();
                if (GetSelectedTable().VisibleActionButtonCount != buttonCount) {
                    actionDropManager.ShowActionsFor(GetSelectedTable(), true);
                } else {
                    RefreshAllLayouts();
                }
            } else {
                RefreshAllLayouts();
            }
            GetEditor().MarkChanged();
        }

        private void OnSurfaceMouseUp(object sender, MouseButtonEventArgs e) {
            if (dragMode == DragMode.Resize && selectedObject != null) {
                selectedObject.ReleaseMouseCapture();
            }
            dragStartPoint = null;
            dragStartLocation = null;
            resizeEdge = ResizeEdge.None;
            dragMode = DragMode.None;
            surface.InvalidateVisual();
        }

        private void OnSurfaceSizeChanged(object sender, SizeChangedEventArgs e) {
            WpfUtil.CenterElementOnCanvas(placeholderText, surface, true, true);
        }

        private void OnSurfaceRender(object sender, ObjectEventArgs e) {
            DrawingContext drawingContext = (DrawingContext)e.Object;
            if (HelperUtil.IsOneOf(dragMode, new object[] { DragMode.Move, DragMode.Resize }) && gridSize == 19) {
                double x = 0d;
                while (x <= surface.ActualWidth) {
                    double y = 0d;
                    while (y <= surface.ActualHeight) {
                        drawingContext.DrawRectangle(Brushes.Gray, null, new Rect(x, y, 1d, 1d));
                        y += gridSize;
                    }
                    x += gridSize;
                }
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift) {
                if (dragMode != DragMode.None) {
                    gridSize = 19;
                    surface.InvalidateVisual();
                }
            }
        }

        private void OnPreviewKeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift) {
                if (dragMode != DragMode.None) {
                    gridSize = 1;
                    surface.InvalidateVisual();
                    e.Handled = true;
                }
            }
        }

        private ResizeEdge GetResizeEdge(Point point, double left, double top, double width, double height) {
            bool nearLeft = NumberUtil.IsBetween<double>(point.X, left - 5d, left + 5d, true, true);
            bool nearRight = NumberUtil.IsBetween<double>(point.X, left + width - 5d, left + width + 5d, true, true);
            bool nearTop = NumberUtil.IsBetween<double>(point.Y, top - 5d, top + 5d, true, true);
            bool nearBottom = NumberUtil.IsBetween<double>(point.Y, top + height - 5d, top + height + 5d, true, true);
            if (nearLeft && nearTop) {
                return ResizeEdge.TopLeft;
            }
            if (nearRight && nearTop) {
                return ResizeEdge.TopRight;
            }
            if (nearLeft && nearBottom) {
                return ResizeEdge.BottomLeft;
            }
            if (nearRight && nearBottom) {
                return ResizeEdge.BottomRight;
            }
            if (nearLeft) {
                return ResizeEdge.Left;
            }
            if (nearRight) {
                return ResizeEdge.Right;
            }
            if (nearTop) {
                return ResizeEdge.Top;
            }
            if (nearBottom) {
                return ResizeEdge.Bottom;
            }
            return ResizeEdge.None;
        }

        private Cursor GetResizeCursor(ResizeEdge edge) {
            if (edge == ResizeEdge.TopLeft || edge == ResizeEdge.BottomRight) {
                return Cursors.SizeNWSE;
            }
            if (edge == ResizeEdge.TopRight || edge == ResizeEdge.BottomLeft) {
                return Cursors.SizeNESW;
            }
            if (edge == ResizeEdge.Left || edge == ResizeEdge.Right) {
                return Cursors.SizeWE;
            }
            if (edge == ResizeEdge.Top || edge == ResizeEdge.Bottom) {
                return Cursors.SizeNS;
            }
            return Cursors.Arrow;
        }

        private void OnApplicationDeactivated(object sender, EventArgs e) {
            ResetDrag();
        }

        private void ResetDrag() {
            dragMode = DragMode.None;
            resizeEdge = ResizeEdge.None;
            dragStartPoint = null;
            dragStartLocation = null;
        }

        private void UpdatePlaceholder(bool adornerShown) {
            WpfUtil.SetVisibility(!adornerShown && !CollectionChecks.HasItems<WorkspaceObjectControl>(GetObjects()), new UIElement[] { placeholderText });
        }

        public WorkspaceTableControl AddTable(Table table, bool select) {
            WorkspaceTableControl control = new WorkspaceTableControl(table, this);
            AttachObject(control);
            if (select) {
                SetSelectedObject(control);
            } else {
                control.IsSelected = false;
            }
            return control;
        }

        public ChartWindow AddChart(Chart chart, bool select) {
            ChartWindow control = new ChartWindow(chart, this);
            chart.Invalidate();
            AttachObject(control);
            if (select) {
                SetSelectedObject(control);
            } else {
                control.IsSelected = false;
            }
            return control;
        }

        public void AttachObject(WorkspaceObjectControl control) {
            surface.Children.Add(control);
            control.Workspace = this;
            Canvas.SetLeft(control, control.ModelObject.Left);
            Canvas.SetTop(control, control.ModelObject.Top);
            control.BringIntoView();
            control.TitleMouseDown += new MouseButtonEventHandler(OnTitleMouseDown);
            control.TitleMouseMove += new MouseEventHandler(OnTitleMouseMove);
            control.TitleMouseUp += new MouseButtonEventHandler(OnTitleMouseUp);
            control.MouseDown += new MouseButtonEventHandler(OnObjectMouseDown);
            control.SelectionChanging += new CancelObjectEventHandler(OnObjectSelectionChanging);
            control.SelectionChanged += new EventHandler(OnObjectSelectionChanged);
            control.Renaming += new EditingEventHandler(OnObjectRenaming);
            control.Renamed += new EventHandler(OnObjectRenamed);
            WorkspaceTableControl tableControl = control as WorkspaceTableControl;
            if (tableControl != null) {
                tableControl.HScrollBarPreviewMouseDown += new MouseButtonEventHandler(OnScrollBarPreviewMouseDown);
                tableControl.VScrollBarPreviewMouseDown += new MouseButtonEventHandler(OnScrollBarPreviewMouseDown);
                tableControl.ColumnResized += new EventHandler(OnColumnResized);
            }
            UpdatePlaceholder(false);
        }

        public void DetachObject(WorkspaceObjectControl control) {
            surface.Children.Remove(control);
            control.Workspace = null;
            control.TitleMouseDown -= new MouseButtonEventHandler(OnTitleMouseDown);
            control.TitleMouseMove -= new MouseEventHandler(OnTitleMouseMove);
            control.TitleMouseUp -= new MouseButtonEventHandler(OnTitleMouseUp);
            control.MouseDown -= new MouseButtonEventHandler(OnObjectMouseDown);
            control.SelectionChanging -= new CancelObjectEventHandler(OnObjectSelectionChanging);
            control.SelectionChanged -= new EventHandler(OnObjectSelectionChanged);
            control.Renaming -= new EditingEventHandler(OnObjectRenaming);
            control.Renamed -= new EventHandler(OnObjectRenamed);
            WorkspaceTableControl tableControl = control as WorkspaceTableControl;
            if (tableControl != null) {
                tableControl.HScrollBarPreviewMouseDown -= new MouseButtonEventHandler(OnScrollBarPreviewMouseDown);
                tableControl.VScrollBarPreviewMouseDown -= new MouseButtonEventHandler(OnScrollBarPreviewMouseDown);
                tableControl.ColumnResized -= new EventHandler(OnColumnResized);
            }
            if (control == selectedObject) {
                SetSelectedObject(null);
            }
            UpdatePlaceholder(false);
        }

        public string GetSelectedTitle() {
            if (selectedObject != null) {
                return selectedObject.Title;
            }
            return null;
        }

        public void SelectByTitle(string title) {
            SetSelectedObject(GetObjects().SingleOrDefault(control => control.Title == title));
        }

        public WorkspaceObjectControl GetSelectedObject() {
            return selectedObject;
        }

        public void SetSelectedObject(WorkspaceObjectControl control) {
            if (selectedObject == control) {
                return;
            }
            selectedObject = control;
            GetObjects().ForEach(item => item.IsSelected = item == selectedObject);
            if (selectedObject != null) {
                surface.Children.Remove(selectedObject);
                surface.Children.Add(selectedObject);
            }
            actionDropManager.Update();
            IOrderedEnumerable<ModelObject> ordered = GetTab().ModelObjects.OrderBy(model => surface.Children.IndexOf(FindObjectControl(model)));
            GetTab().ModelObjects = new ModelObjectCollection(GetTab(), ordered);
            RaiseSelectionChanged();
        }

        public Morph.FSContracts.Cell GetActiveCell() {
            if (GetSelectedTable() != null) {
                return GetSelectedTable().ActiveCell;
            }
            return null;
        }

        public WorkspaceTableControl GetSelectedTable() {
            return selectedObject as WorkspaceTableControl;
        }

        public void SelectTable(WorkspaceTableControl control) {
            SetSelectedObject(control);
        }

        public ChartWindow GetSelectedChart() {
            return GetSelectedObject() as ChartWindow;
        }

        public void SelectChart(ChartWindow control) {
            SetSelectedObject(control);
        }

        public List<WorkspaceTableControl> GetTables() {
            return surface.Children.OfType<WorkspaceTableControl>().ToList();
        }

        public List<ChartWindow> GetCharts() {
            return surface.Children.OfType<ChartWindow>().ToList();
        }

        public List<WorkspaceObjectControl> GetObjects() {
            return surface.Children.OfType<WorkspaceObjectControl>().ToList();
        }

        public WorkspaceTableControl FindTableControl(Table table) {
            return GetTables().SingleOrDefault(control => control.Table == table);
        }

        public WorkspaceObjectControl FindObjectControl(ModelObject model) {
            return GetObjects().SingleOrDefault(control => control.ModelObject == model);
        }

        public void ClearTables(bool keepValidOutput) {
            foreach (WorkspaceTableControl control in GetTables()) {
                bool clear = true;
                if (keepValidOutput && control.ActiveAction != null && control.ActiveAction.IsOutputValid) {
                    clear = false;
                }
                if (clear) {
                    control.Clear();
                }
            }
        }

        public void CancelAllTitleEdits() {
            GetObjects().ForEach(control => control.CancelEditingTitle());
        }

        public string GetParentHostName() {
            HostContainer host = this.Parent as HostContainer;
            if (host != null) {
                return host.GetHostName();
            }
            return null;
        }

        public WorkspaceHost FindParentHost() {
            return WpfUtil.FindParentByType<WorkspaceHost>(this);
        }

        private void ShowContextMenu() {
            ContextMenu menu = (ContextMenu)this.FindResource(ResourceStrings.Lookup(1419684287));
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419684435))).IsEnabled = GetEditor().ClipboardHasObject();
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419684444))).IsEnabled = GetEditor().ClipboardHasText();
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, ResourceStrings.Lookup(1419684465))).IsEnabled = GetEditor().CanPasteIntoTab();
            menu.IsOpen = true;
        }

        public WorkspaceObjectControl GetResizingObject() {
            return maximizedObject;
        }

        private void SetResizingObject(WorkspaceObjectControl control) {
            maximizedObject = control;
        }

        public bool IsResizing() {
            return GetResizingObject() != null;
        }

        public void SetMaximized(bool maximized) {
            UIElement[] others;
            if (maximized) {
                if (selectedObject == null) {
                    return;
                }
                SetResizingObject(selectedObject);
                GetResizingObject().State = ModelObjectState.Maximized;
                scrollHost.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                scrollHost.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                Canvas.SetLeft(GetResizingObject(), 0d);
                Canvas.SetTop(GetResizingObject(), 0d);
                GetResizingObject().HideBorder();
                GetResizingObject().Width = scrollHost.ActualWidth;
                GetResizingObject().Height = scrollHost.ActualHeight;
                others = GetObjects().Except(new WorkspaceObjectControl[] { GetResizingObject() }).ToArray();
                WpfUtil.SetVisibility(false, others);
                actionDropManager.HideAll();
                return;
            }
            if (GetResizingObject() == null) {
                return;
            }
            GetResizingObject().State = ModelObjectState.Normal;
            Canvas.SetLeft(GetResizingObject(), GetResizingObject().ModelObject.Left);
            Canvas.SetTop(GetResizingObject(), GetResizingObject().ModelObject.Top);
            GetResizingObject().Width = GetResizingObject().ModelObject.Width;
            GetResizingObject().Height = GetResizingObject().ModelObject.Height;
            scrollHost.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollHost.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            others = GetObjects().Except(new WorkspaceObjectControl[] { GetResizingObject() }).ToArray();
            WpfUtil.SetVisibility(true, others);
            GetResizingObject().ShowBorder();
            actionDropManager.RefreshAll();
            SetResizingObject(null);
        }

        private void OnScrollHostSizeChanged(object sender, SizeChangedEventArgs e) {
            if (IsResizing()) {
                GetResizingObject().Width = e.NewSize.Width;
                GetResizingObject().Height = e.NewSize.Height;
            }
        }

        public bool HasVisibleObjects() {
            return GetObjects().Any(control => control.State != ModelObjectState.Minimized);
        }

        public bool HasHiddenObjects() {
            return GetObjects().Any(control => control.State == ModelObjectState.Minimized);
        }

        public void HideAllObjects() {
            GetObjects().ForEach(control => control.State = ModelObjectState.Minimized);
        }

        public void ShowAllObjects() {
            GetObjects().ForEach(control => control.State = ModelObjectState.Normal);
        }

        public void ShowDropAdorner(ImageSource image, string text) {
            if (dropAdorner == null) {
                if (image != null || !string.IsNullOrEmpty(text)) {
                    UpdatePlaceholder(true);
                    dropAdorner = new DragAdorner(this, image, text, true);
                    AdornerLayer.GetAdornerLayer(this).Add(dropAdorner);
                }
            }
        }

        public void HideDropAdorner() {
            if (dropAdorner != null) {
                AdornerLayer.GetAdornerLayer(this).Remove(dropAdorner);
                dropAdorner = null;
                UpdatePlaceholder(false);
            }
        }

        private void ShowDropTarget(Point point) {
            if (FindObjectAt(point) == null) {
                surface.Background = (Brush)this.FindResource(ResourceStrings.Lookup(1419660529));
                if (dropRectangle.Parent == null && scrollHost.ViewportWidth > 0d && scrollHost.ViewportHeight > 0d) {
                    dropRectangle.Width = scrollHost.ViewportWidth;
                    dropRectangle.Height = scrollHost.ViewportHeight;
                    surface.Children.Add(dropRectangle);
                    Canvas.SetLeft(dropRectangle, scrollHost.HorizontalOffset);
                    Canvas.SetTop(dropRectangle, scrollHost.VerticalOffset);
                }
            }
        }

        private void HideDropTarget() {
            surface.Background = (Brush)this.FindResource(ResourceStrings.Lookup(1419684363));
            if (dropRectangle.Parent != null) {
                surface.Children.Remove(dropRectangle);
            }
        }

        private void OnDragEnter(object sender, DragEventArgs e) {
            if (MessageService.IsDialogOpen() || BusyGuard.IsBusy()) {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length == 1) {
                    string text;
                    ImageSource image;
                    DropFileHelper.GetPreview(files[0], out text, out image);
                    ShowDropAdorner(image, text);
                    e.Handled = true;
                    return;
                }
            } else if (e.Data.GetDataPresent(typeof(List<ActionBase>))) {
                Point position = e.GetPosition(this);
                position.Offset(scrollHost.HorizontalOffset, scrollHost.VerticalOffset);
                if (!(HitTestAt(position) is ChildExtentCanvas)) {
                    return;
                }
                if (ItemHighlighter.GetData<List<ActionBase>>(e.Data) == null) {
                    return;
                }
                ShowDropTarget(e.GetPosition(this));
                e.Handled = true;
            }
        }

        private void OnDragLeave(object sender, DragEventArgs e) {
            if (e.Data.GetDataPresent(typeof(List<ActionBase>))) {
                HideDropTarget();
            } else {
                HideDropAdorner();
            }
            e.Handled = true;
        }

        private void OnDragOver(object sender, DragEventArgs e) {
            if (MessageService.IsDialogOpen() || BusyGuard.IsBusy()) {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            WorkspaceObjectControl target = FindObjectAt(e.GetPosition(surface));
            bool copy = (e.KeyStates & DragDropKeyStates.ControlKey) != 0;
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                e.Effects = DragDropEffects.None;
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length == 1) {
                    string path = ShortcutHelper.ResolveShortcut(files[0]);
                    if (FileSystemUtil.IsDirectoryPath(path) || DropFileHelper.IsSupportedFile(path)) {
                        bool canMove = (e.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move;
                        bool canCopy = (e.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy;
                        if (canMove) {
                            e.Effects = DragDropEffects.Move;
                        } else if (canCopy) {
                            e.Effects = DragDropEffects.Copy;
                        }
                    }
                }
            } else if (e.Data.GetDataPresent(typeof(List<ActionBase>)) && target == null) {
                List<ActionBase> actions = ItemHighlighter.GetData<List<ActionBase>>(e.Data);
                if (CollectionUtil.IsListNullOrEmpty(actions)) {
                    e.Effects = DragDropEffects.None;
                } else if (copy) {
                    e.Effects = DragDropEffects.Copy;
                } else if (actions[0].Table != null) {
                    e.Effects = actions.Count < ((ModelObject)actions[0].Table).Actions.Count ? DragDropEffects.Move : DragDropEffects.None;
                } else {
                    e.Effects = DragDropEffects.Move;
                }
            } else if (e.Data.GetDataPresent(typeof(ChartTreeItem)) && ItemHighlighter.GetData<ChartTreeItem>(e.Data) != null && target == null) {
                e.Effects = DragDropEffects.Move;
            } else if (e.Data.GetDataPresent(typeof(List<Column>)) && ItemHighlighter.GetData<List<Column>>(e.Data) != null && target == null) {
                e.Effects = DragDropEffects.Move;
            } else {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e) {
            if (MessageService.IsDialogOpen() || BusyGuard.IsBusy()) {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            HideDropAdorner();
            HideDropTarget();
            bool copy = (e.KeyStates & DragDropKeyStates.ControlKey) != 0;
            Point position = e.GetPosition(surface);
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length == 1) {
                    string path = ShortcutHelper.ResolveShortcut(files[0]);
                    RaiseContentDropped(new FileDropEventArgs(path, position));
                }
                e.Handled = true;
                return;
            }
            if (e.Data.GetDataPresent(typeof(List<ActionBase>))) {
                if (!(HitTestAt(position) is ChildExtentCanvas)) {
                    return;
                }
                List<ActionBase> actions = ItemHighlighter.GetData<List<ActionBase>>(e.Data);
                if (actions != null) {
                    if (GetEditor().GetActiveAction() != null && actions.Contains(GetEditor().GetActiveAction())) {
                        if (copy) {
                            List<ActionBase> copies = new List<ActionBase>();
                            foreach (ActionBase action in actions) {
                                ActionBase actionCopy = action.Copy(GetEditor().GetProject());
                                actionCopy.IsEdited = true;
                                copies.Add(actionCopy);
                            }
                            GetEditor().AddTransformations(copies, position, null, true, false, true);
                        } else {
                            GetEditor().MoveActionsToNewTable(position);
                        }
                    } else {
                        GetEditor().AddTransformations(actions, position, null, true, false, true);
                    }
                }
                e.Handled = true;
                return;
            }
            if (e.Data.GetDataPresent(typeof(ChartTreeItem))) {
                ChartTreeItem item = ItemHighlighter.GetData<ChartTreeItem>(e.Data);
                if (item != null && GetSelectedChart() != null) {
                    if (item.Tag is Series) {
                        GetEditor().RemoveSeries((Series)item.Tag);
                    } else if (item.Tag is Category) {
                        GetSelectedChart().ApplyDefaultSettings();
                    }
                }
                e.Handled = true;
                return;
            }
            if (e.Data.GetDataPresent(typeof(List<Column>))) {
                List<Column> columns = ItemHighlighter.GetData<List<Column>>(e.Data);
                if (columns != null) {
                    GetEditor().RemoveColumns(columns.Select(column => column.Name).ToList());
                }
                e.Handled = true;
            }
        }

        public void SetActionDropZones(bool show, WorkspaceTableControl except) {
            GetTables().Except(new WorkspaceTableControl[] { except }).ToList().ForEach(control => control.ShowActionDropZone(show));
        }

        public void HideAllActionDropZones() {
            GetTables().ForEach(control => control.HideActionDropZone());
        }

        public void RefreshLayout() {
            if (IsResizing()) {
                return;
            }
            if (this.IsVisible) {
                actionDropManager.RefreshAll();
                return;
            }
            layoutPending = true;
        }

        private void RefreshLayoutIfPending() {
            if (this.IsVisible && layoutPending) {
                this.Dispatcher.BeginInvoke(new Action(() => actionDropManager.RefreshAll()), DispatcherPriority.Render);
                layoutPending = false;
            }
        }

        public void ShowActionsFor(WorkspaceTableControl control) {
            actionDropManager.ShowActionsFor(control, true);
        }

        public void RefreshAllLayouts() {
            this.UpdateLayout();
            actionDropManager.RefreshPositions();
        }

        public void AddAction(ActionTag tag) {
            actionDropManager.AddTag(tag);
        }

        public List<ActionTag> GetActionTags() {
            return surface.Children.OfType<System.Windows.Shapes.Path>().Select(path => (ActionTag)path.Tag).ToList();
        }

        public void AddSelectionChangingHandler(CancelObjectEventHandler handler) {
            SelectionChanging += handler;
        }

        public void RemoveSelectionChangingHandler(CancelObjectEventHandler handler) {
            SelectionChanging -= handler;
        }

        public void AddSelectionChangedHandler(EventHandler handler) {
            SelectionChanged += handler;
        }

        public void RemoveSelectionChangedHandler(EventHandler handler) {
            SelectionChanged -= handler;
        }

        public void AddRenamingHandler(EditingEventHandler handler) {
            Renaming += handler;
        }

        public void RemoveRenamingHandler(EditingEventHandler handler) {
            Renaming -= handler;
        }

        public void AddRenamedHandler(EventHandler handler) {
            Renamed += handler;
        }

        public void RemoveRenamedHandler(EventHandler handler) {
            Renamed -= handler;
        }

        public void AddContentDroppedHandler(ContentDroppedEventHandler handler) {
            ContentDropped += handler;
        }

        public void RemoveContentDroppedHandler(ContentDroppedEventHandler handler) {
            ContentDropped -= handler;
        }

        protected void RaiseSelectionChanging(CancelObjectEventArgs e) {
            SelectionChanging?.Invoke(this, e);
        }

        protected void RaiseSelectionChanged() {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseRenaming(object sender, EditingEventArgs e) {
            Renaming?.Invoke(sender, e);
        }

        protected void RaiseRenamed(object sender) {
            Renamed?.Invoke(sender, EventArgs.Empty);
        }

        protected void RaiseContentDropped(FileDropEventArgs e) {
            ContentDropped?.Invoke(this, e);
        }

        private WorkspaceObjectControl FindObjectAt(Point point) {
            lastHit = null;
            VisualTreeHelper.HitTest(surface, new HitTestFilterCallback(HitTestFilters.HitTestFilterVisibleOnly), new HitTestResultCallback(OnHitTestResult), new PointHitTestParameters(point));
            if (lastHit != null) {
                return WpfUtil.FindParentByType<WorkspaceObjectControl>(lastHit);
            }
            return null;
        }

        private DependencyObject HitTestAt(Point point) {
            lastHit = null;
            VisualTreeHelper.HitTest(surface, new HitTestFilterCallback(HitTestFilters.HitTestFilterVisibleOnly), new HitTestResultCallback(OnHitTestResult), new PointHitTestParameters(point));
            return lastHit;
        }

        private HitTestResultBehavior OnHitTestResult(HitTestResult result) {
            lastHit = result.VisualHit;
            return HitTestResultBehavior.Stop;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings.Lookup(1419684388), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        internal Delegate CreateHandler(Type delegateType, string handler) {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                ((MenuItem)target).Click += new RoutedEventHandler(OnPasteObjectMenuClick);
                return;
            case 2:
                ((MenuItem)target).Click += new RoutedEventHandler(OnOpenDatasetMenuClick);
                return;
            case 3:
                ((MenuItem)target).Click += new RoutedEventHandler(OnPasteActionsMenuClick);
                return;
            case 4:
                ((MenuItem)target).Click += new RoutedEventHandler(OnOpenPanelMenuClick);
                return;
            case 5:
                scrollHost = (AutoScrollViewer)target;
                return;
            case 6:
                surface = (ChildExtentCanvas)target;
                return;
            case 7:
                placeholderText = (TextBlock)target;
                return;
            default:
                contentLoaded = true;
                return;
            }
        }

        private void OnPasteObjectMenuClick(object sender, RoutedEventArgs e) {
            GetEditor().PasteObject(Mouse.GetPosition(surface));
        }

        private void OnOpenDatasetMenuClick(object sender, RoutedEventArgs e) {
            DatasetDialog.OpenDialog();
        }

        private void OnPasteActionsMenuClick(object sender, RoutedEventArgs e) {
            GetEditor().PasteActionsIntoTab();
        }

        private void OnOpenPanelMenuClick(object sender, RoutedEventArgs e) {
            GetEditor().GetSidePanel().OpenPanel();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            RefreshLayoutIfPending();
        }
    }
}
