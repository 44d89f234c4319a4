#pragma warning disable 1591

namespace App.Views {
    using Morph.CSContracts;
    using Morph.CSContracts.PdfReporting;
    using Morph.CSContracts.Util;
    using PdfSharp.Drawing;
    using PdfSharp.Pdf;
    using System;
    using System.Collections.Generic;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    
    
    /// <summary>
    /// PageView
    /// </summary>
    internal sealed class ReportPageView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        private Morph.CSContracts.PdfReporting.ReportPage page;
        private DragMode dragMode;
        private ResizeHandle activeResizeHandle;
        private ReportElement selectedElement;
        private System.Nullable<System.Windows.Point> dragStartMousePoint;
        private System.Nullable<System.Windows.Point> dragStartElementPosition;
        private int snapStep;
        private DropAdorner dropAdorner;
        private System.Windows.Media.Pen pageBorderPen;
        private System.Windows.Media.Brush outsidePageBrush;
        private Morph.CSContracts.CancelObjectEventHandler objectChangingHandler;
        private System.EventHandler refreshedHandler;
        private Morph.CSContracts.ObjectEventHandler objectChangedHandler;
        
        
        internal System.Windows.Controls.ColumnDefinition leftMarginColumn;
        
        internal System.Windows.Controls.Border splitterBorder;
        
        internal ContentHost pageBorderFrame;
        
        internal System.Windows.Controls.Grid pageGrid;
        
        internal DesignCanvas designCanvas;

        private bool contentLoaded;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ReportPageView() {
            this.InitializeComponent();
            EventHandler onDeactivated = delegate (object e, EventArgs s)
            {
                this.ResetDragState();
            };
            this.Loaded += (e, s) => System.Windows.Application.Current.Deactivated += onDeactivated;
            this.Unloaded += (e, s) => System.Windows.Application.Current.Deactivated -= onDeactivated;
        }

        public DesignerContext GetDesignerContext() {
            return AppContext2.bvw();
        }

        public Morph.CSContracts.PdfReporting.ReportPage GetPage() {
            return this.page;
        }

        private void SetPage(Morph.CSContracts.PdfReporting.ReportPage e) {
            this.page = e;
        }

        public Morph.CSContracts.Project GetProject() {
            return this.GetModule()?.Project;
        }

        public Morph.CSContracts.Module GetModule() {
            return this.GetReport()?.Module;
        }

        public Morph.CSContracts.PdfReporting.Report GetReport() {
            return this.GetPage()?.Report;
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseDown(e);
            this.GetDesignerWindow().jhi();
        }

        public Morph.CSContracts.PdfReporting.ReportObject GetSelectedObject() {
            if (this.selectedElement == null) {
                return null;
            }
            return this.selectedElement.jpf();
        }

        public void SelectObject(Morph.CSContracts.PdfReporting.ReportObject e) {
            this.SetSelectedElement(this.FindElement(e));
        }

        public ReportElement GetSelectedElement() {
            return this.selectedElement;
        }

        public void SetSelectedElement(ReportElement e) {
            if (this.selectedElement == e) {
                return;
            }
            this.RaiseObjectChanging(new Morph.CSContracts.CancelObjectEventArgs(e));
            this.selectedElement = e;
            this.GetElements().ForEach(delegate (ReportElement s)
            {
                s.IsSelected = (s == this.selectedElement);
            });
            if (this.selectedElement != null) {
                this.designCanvas.Children.Remove(this.selectedElement);
                this.designCanvas.Children.Add(this.selectedElement);
            }
            IOrderedEnumerable<Morph.CSContracts.PdfReporting.ReportObject> obj = this.GetPage().ReportObjects.OrderBy((Morph.CSContracts.PdfReporting.ReportObject reportObject) => this.designCanvas.Children.IndexOf(this.FindElement(reportObject)));
            this.GetPage().ReportObjects = new Morph.CSContracts.PdfReporting.ReportObjectCollection(this.GetPage(), obj);
            this.RaiseRefreshed();
        }

        public ReportElement FindElement(Morph.CSContracts.PdfReporting.ReportObject e) {
            return this.GetElements().SingleOrDefault((ReportElement element) => element.jpf() == e);
        }

        public List<ModelObjectElement> FindModelElements(Morph.CSContracts.ModelObject e) {
            return this.GetModelElements().Where(delegate (ModelObjectElement s)
            {
                Morph.CSContracts.PdfReporting.ReportModelObject reportModelObject = s.jpf() as Morph.CSContracts.PdfReporting.ReportModelObject;
                return reportModelObject != null && reportModelObject.ModelObject == e;
            }).ToList<ModelObjectElement>();
        }

        public DesignerWindow GetDesignerWindow() {
            return WpfUtil.FindParentByType<DesignerWindow>(this);
        }

        public List<ReportElement> GetElements() {
            return this.designCanvas.Children.OfType<ReportElement>().ToList<ReportElement>();
        }

        public List<ModelObjectElement> GetModelElements() {
            return this.designCanvas.Children.OfType<ModelObjectElement>().ToList<ModelObjectElement>();
        }

        public List<TableElement> GetTableElements() {
            return this.designCanvas.Children.OfType<TableElement>().ToList<TableElement>();
        }

        public void RemoveElement(Morph.CSContracts.PdfReporting.ReportObject e) {
            if (e == null) {
                return;
            }
            ReportElement element = FindElement(e);
            if (element != null) {
                IDataBoundElement dataBoundElement = element as IDataBoundElement;
                if (dataBoundElement != null) {
                    dataBoundElement.iqg(new Morph.CSContracts.ObjectEventHandler<int>(this.OnElementValueChanged));
                }
                element.MouseDown -= new MouseButtonEventHandler(this.OnElementMouseDown);
                element.jpz(new MouseButtonEventHandler(this.OnElementDragStart));
                element.jqb(new MouseEventHandler(this.OnElementDragMove));
                element.jqd(new MouseButtonEventHandler(this.OnElementDragEnd));
                element.jqf(new MouseButtonEventHandler(this.OnResizeHandleMouseDown));
                element.jqj(new MouseButtonEventHandler(this.OnResizeHandleMouseUp));
                this.designCanvas.Children.Remove(element);
            }
            if (this.GetSelectedObject() == e) {
                this.SetSelectedElement(null);
            }
        }

        public ReportElement CreateElement(Morph.CSContracts.PdfReporting.ReportObject e, bool s) {
            ReportElement result = this.CreateElementView(e);
            if (s) {
                this.SetSelectedElement(result);
            }
            return result;
        }

        public ReportElement CreateElementView(Morph.CSContracts.PdfReporting.ReportObject e) {
            ReportElement element = null;
            Morph.CSContracts.PdfReporting.ReportTable reportTable = e as Morph.CSContracts.PdfReporting.ReportTable;
            if (reportTable != null) {
                TableElement tableElement = new TableElement(reportTable);
                tableElement.iqf(new Morph.CSContracts.ObjectEventHandler<int>(this.OnElementValueChanged));
                element = tableElement;
            } else {
                Morph.CSContracts.PdfReporting.ReportChart reportChart = e as Morph.CSContracts.PdfReporting.ReportChart;
                if (reportChart != null) {
                    ChartElement chartElement = new ChartElement(reportChart);
                    element = chartElement;
                } else {
                    Morph.CSContracts.PdfReporting.ReportCrossTable reportCrossTable = e as Morph.CSContracts.PdfReporting.ReportCrossTable;
                    if (reportCrossTable != null) {
                        CrossTableElement crossTableElement = new CrossTableElement(reportCrossTable);
                        crossTableElement.iqf(new Morph.CSContracts.ObjectEventHandler<int>(this.OnElementValueChanged));
                        element = crossTableElement;
                    } else {
                        Morph.CSContracts.PdfReporting.ReportText reportText = e as Morph.CSContracts.PdfReporting.ReportText;
                        if (reportText != null) {
                            global::TextElement textElement = new global::TextElement(reportText);
                            element = textElement;
                        } else {
                            Morph.CSContracts.PdfReporting.ReportTitle reportTitle = e as Morph.CSContracts.PdfReporting.ReportTitle;
                            if (reportTitle != null) {
                                TitleElement titleElement = new TitleElement(reportTitle);
                                element = titleElement;
                            } else {
                                Morph.CSContracts.PdfReporting.ReportImage reportImage = e as Morph.CSContracts.PdfReporting.ReportImage;
                                if (reportImage != null) {
                                    ImageElement imageElement = new ImageElement(reportImage);
                                    element = imageElement;
                                }
                            }
                        }
                    }
                }
            }
            element.MouseDown += new MouseButtonEventHandler(this.OnElementMouseDown);
            element.jpy(new MouseButtonEventHandler(this.OnElementDragStart));
            element.jqa(new MouseEventHandler(this.OnElementDragMove));
            element.jqc(new MouseButtonEventHandler(this.OnElementDragEnd));
            element.jqe(new MouseButtonEventHandler(this.OnResizeHandleMouseDown));
            element.jqi(new MouseButtonEventHandler(this.OnResizeHandleMouseUp));
            element.Width = e.Width;
            element.Height = e.Height;
            Canvas.SetLeft(element, (double)e.Left);
            Canvas.SetTop(element, (double)e.Top);
            this.designCanvas.Children.Add(element);
            element.ContextMenu = (System.Windows.Controls.ContextMenu)this.FindResource("ObjectContextMenu");
            element.__n717f6e0454f3396ed9991fc2();
            return element;
        }

        public void LoadPage(Morph.CSContracts.PdfReporting.ReportPage e) {
            this.SetPage(e);
            this.RebuildElements();
        }

        public void RemoveAllElements() {
            for (int i = this.GetElements().Count - 1; i >= 0; i--) {
                this.RemoveElement(this.GetElements()[i].jpf());
            }
        }

        private void RebuildElements() {
            this.RemoveAllElements();
            foreach (Morph.CSContracts.PdfReporting.ReportObject reportObject in this.GetPage().ReportObjects) {
                if (this.FindElement(reportObject) == null) {
                    this.CreateElementView(reportObject);
                }
            }
        }

        private void OnCanvasContextMenuOpened(object e, RoutedEventArgs s) {
            MenuItem menuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode((ContextMenu)this.FindResource("ObjectContextMenu"), "PasteObjectMenuItem");
            WpfUtil.EnableControls(this.GetDesignerWindow().exm(), new UIElement[]
            {
                menuItem
            });
        }

        private void OnCanvasMenuCommandClick(object e, RoutedEventArgs s) {
            this.GetDesignerWindow().evg().acdn.tij();
        }

        private void OnObjectContextMenuOpened(object e, RoutedEventArgs s) {
            ContextMenu contextMenu = (ContextMenu)this.FindResource("ObjectContextMenu");
            MenuItem menuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "EditObjectMenuItem");
            MenuItem menuItem2 = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "UseObjectMenuItem");
            WpfUtil.SetVisibility(this.GetDesignerWindow().evx(), new UIElement[]
            {
                menuItem
            });
            WpfUtil.SetVisibility(!this.GetDesignerWindow().evx(), new UIElement[]
            {
                menuItem2
            });
        }

        private void OnObjectMenuCommandClick(object e, RoutedEventArgs s) {
            this.GetDesignerWindow().exl();
        }

        private void OnObjectMenuSecondCommandClick(object e, RoutedEventArgs s) {
            this.GetDesignerWindow().evy();
        }

        private void OnElementValueChanged(object e, Morph.CSContracts.ObjectEventArgs<int> s) {
            if (this.GetProject() != null) {
                this.GetProject().IsChanged = true;
            }
        }

        private void OnElementMouseDown(object e, MouseButtonEventArgs s) {
            ReportElement element = (ReportElement)e;
            this.SetSelectedElement(element);
            if (this.GetDesignerContext() != null && !this.GetDesignerContext().acdn.tix()) {
                this.GetDesignerContext().acdn.tii();
            }
            s.Handled = true;
        }

        private void OnDesignCanvasRender(object e, Morph.CSContracts.ObjectEventArgs<DrawingContext> s) {
            if (this.GetProject() == null) {
                return;
            }
            DrawingContext drawingContext = s.Object;
            if (this.GetReport().ShowPageBorders) {
                Size size = PageGeometry.hvi(this.GetReport().PageSetup.Size, this.GetPage().ActualPageSetup.Orientation, this.GetPage().ActualPageSetup.Margin);
                double num = PageGeometry.hvb(size.Width);
                double num2 = PageGeometry.hvb(size.Height);
                drawingContext.DrawRectangle(Brushes.White, this.GetPageBorderPen(), new System.Windows.Rect(0.5, 0.5, num, num2));
                double num3 = PageGeometry.hvb(PageGeometry.hvf(this.GetPage().ActualPageSetup.Margin));
                Size size2 = PageGeometry.hvh(this.GetReport().PageSetup.Size, this.GetPage().ActualPageSetup.Orientation);
                double num4 = PageGeometry.hvb(size2.Width);
                double num5 = PageGeometry.hvb(size2.Height);
                double num6 = this.designCanvas.ActualWidth - (num4 - num3);
                if (num6 > 0.0) {
                    drawingContext.DrawRectangle(this.GetOutsidePageBrush(), null, new System.Windows.Rect(num4 - num3, 0.0, num6, this.designCanvas.ActualHeight));
                }
                double num7 = this.designCanvas.ActualHeight - (num5 - num3);
                if (num7 > 0.0) {
                    drawingContext.DrawRectangle(this.GetOutsidePageBrush(), null, new System.Windows.Rect(0.0, num5 - num3, this.designCanvas.ActualWidth, num7));
                }
            }
            if (HelperUtil.IsOneOf(this.dragMode, new object[]
            {
                DragMode.Move,
                DragMode.Resize
            }) && this.snapStep == 19) {
                for (double num8 = 0.0; num8 <= this.designCanvas.ActualWidth; num8 += (double)this.snapStep) {
                    for (double num9 = 0.0; num9 <= this.designCanvas.ActualHeight; num9 += (double)this.snapStep) {
                        drawingContext.DrawRectangle(Brushes.Gray, null, new System.Windows.Rect(num8, num9, 1.0, 1.0));
                    }
                }
            }
        }

        private void OnResizeHandleMouseDown(object e, MouseButtonEventArgs s) {
            Tuple<ReportElement, ResizeHandle> tuple = (Tuple<ReportElement, ResizeHandle>)e;
            ReportElement item = tuple.Item1;
            this.snapStep = ((Keyboard.Modifiers == ModifierKeys.Shift) ? 19 : 1);
            this.activeResizeHandle = tuple.Item2;
            this.dragStartElementPosition = new System.Nullable<System.Windows.Point>(new System.Windows.Point(Canvas.GetLeft(item), Canvas.GetTop(item)));
            this.dragMode = DragMode.Resize;
            this.designCanvas.InvalidateVisual();
            this.GetSelectedElement().Focus();
        }

        private void OnResizeHandleMouseUp(object e, MouseButtonEventArgs s) {
            this.dragStartMousePoint = null;
            this.dragStartElementPosition = null;
            this.designCanvas.InvalidateMeasure();
            this.dragMode = DragMode.None;
            this.designCanvas.InvalidateVisual();
        }

        private void OnElementDragStart(object e, MouseButtonEventArgs s) {
            if (s.LeftButton != MouseButtonState.Pressed) {
                return;
            }
            ReportElement element = (ReportElement)e;
            this.SetSelectedElement(element);
            this.dragStartMousePoint = new System.Nullable<System.Windows.Point>(element.TranslatePoint(s.GetPosition(element), this));
            this.dragStartElementPosition = new System.Nullable<System.Windows.Point>(new System.Windows.Point(Canvas.GetLeft(element), Canvas.GetTop(element)));
            this.snapStep = ((Keyboard.Modifiers == ModifierKeys.Shift) ? 19 : 1);
            this.dragMode = DragMode.Move;
            this.designCanvas.InvalidateVisual();
            this.GetSelectedElement().Focus();
        }

        private void OnElementDragMove(object e, MouseEventArgs s) {
            ReportElement element = (ReportElement)e;
            if (this.dragMode != DragMode.Move || element != this.selectedElement) {
                return;
            }
            System.Windows.Point v = element.TranslatePoint(s.GetPosition(element), this);
            if (v.X < 0.0) {
                v.X = 0.0;
            }
            if (v.Y < 0.0) {
                v.Y = 0.0;
            }
            int x = (int)v.X;
            int num = x - (int)this.dragStartMousePoint.Value.X;
            int num2 = (int)this.dragStartElementPosition.Value.X + num;
            num2 = (int)GridMath.kjz(num2, this.snapStep);
            if (num2 < 0) {
                num2 = 0;
            }
            int y = (int)v.Y;
            int num3 = y - (int)this.dragStartMousePoint.Value.Y;
            int num4 = (int)this.dragStartElementPosition.Value.Y + num3;
            num4 = (int)GridMath.kjz(num4, this.snapStep);
            if (num4 < 0) {
                num4 = 0;
            }
            if (Canvas.GetLeft(element) == num2 && Canvas.GetTop(element) == num4) {
                return;
            }
            bool flag = false;
            bool flag2 = false;
            double num5 = element.jpf().Left % this.snapStep;
            if (num5 > 0.0 && NumberUtil.IsBetween<double>((double)num, -num5, (double)this.snapStep - num5, true, true)) {
                flag = true;
            }
            double num6 = element.jpf().Top % this.snapStep;
            if (num6 > 0.0 && NumberUtil.IsBetween<double>((double)num3, -num6, (double)this.snapStep - num6, true, true)) {
                flag2 = true;
            }
            if (!flag) {
                Canvas.SetLeft(element, (double)num2);
                element.jpf().Left = (double)num2;
            }
            if (!flag2) {
                Canvas.SetTop(element, (double)num4);
                element.jpf().Top = (double)num4;
            }
            if (this.GetProject() != null) {
                this.GetProject().IsChanged = true;
            }
            this.RaiseObjectChanged(element.jpf());
        }

        private void OnElementDragEnd(object e, MouseButtonEventArgs s) {
            this.dragStartMousePoint = null;
            this.dragStartElementPosition = null;
            this.designCanvas.InvalidateMeasure();
            this.dragMode = DragMode.None;
            this.designCanvas.InvalidateVisual();
        }

        private void OnDesignCanvasKeyDown(object e, KeyEventArgs s) {
            if ((s.Key == Key.LeftShift || s.Key == Key.RightShift) && this.dragMode != DragMode.None) {
                this.snapStep = 19;
                this.designCanvas.InvalidateVisual();
                s.Handled = true;
            }
        }

        private void OnDesignCanvasKeyUp(object e, KeyEventArgs s) {
            if ((s.Key == Key.LeftShift || s.Key == Key.RightShift) && this.dragMode != DragMode.None) {
                this.snapStep = 1;
                this.designCanvas.InvalidateVisual();
                s.Handled = true;
            }
        }

        private void OnDesignCanvasMouseDown(object e, MouseButtonEventArgs s) {
            this.designCanvas.Focus();
            this.SetSelectedElement(null);
        }

        private void OnDesignCanvasMouseMove(object e, MouseEventArgs s) {
            System.Windows.Point position = s.GetPosition(this.designCanvas);
            if (this.dragMode != DragMode.Resize) {
                return;
            }
            if (s.LeftButton != MouseButtonState.Pressed || this.selectedElement == null) {
                return;
            }
            Morph.CSContracts.PdfReporting.ReportObject reportObject = this.selectedElement.jpf();
            bool flag = false;
            bool flag2 = false;
            double num = reportObject.Width;
            double left = reportObject.Left;
            double num2 = left + num;
            double num3 = GridMath.kjz(position.X, this.snapStep);
            if (num3 < 0.0) {
                num3 = 0.0;
            }
            double num4 = num;
            if (this.activeResizeHandle == ResizeHandle.Right || this.activeResizeHandle == ResizeHandle.TopRight || this.activeResizeHandle == ResizeHandle.BottomRight) {
                double num5 = num2 % this.snapStep;
                if (num5 > 0.0 && NumberUtil.IsBetween<double>(position.X - num2, -num5, (double)this.snapStep - num5, true, true)) {
                    flag = true;
                }
                if (!flag) {
                    num4 = num3 - left;
                }
            }
            if (this.activeResizeHandle == ResizeHandle.Left || this.activeResizeHandle == ResizeHandle.TopLeft || this.activeResizeHandle == ResizeHandle.BottomLeft) {
                double num6 = left % this.snapStep;
                if (num6 > 0.0 && NumberUtil.IsBetween<double>(position.X - left, -num6, (double)this.snapStep - num6, true, true)) {
                    flag = true;
                }
                if (!flag) {
                    double num7 = num3;
                    num4 = num2 - num7;
                    if (num7 < 0.0) {
                        num7 = 0.0;
                    }
                    if (num7 > num2 - this.selectedElement.__n7738c62cc7851a10cee31210()) {
                        num7 = num2 - this.selectedElement.__n7738c62cc7851a10cee31210();
                    }
                    reportObject.Left = num7;
                    Canvas.SetLeft(this.selectedElement, num7);
                }
            }
            if (num4 < this.selectedElement.__n7738c62cc7851a10cee31210()) {
                num4 = this.selectedElement.__n7738c62cc7851a10cee31210();
            }
            this.selectedElement.Width = num4;
            reportObject.Width = num4;
            double num8 = reportObject.Height;
            double top = reportObject.Top;
            double num9 = top + num8;
            double num10 = GridMath.kjz(position.Y, this.snapStep);
            if (num10 < 0.0) {
                num10 = 0.0;
            }
            double num11 = num8;
            if (this.activeResizeHandle == ResizeHandle.Bottom || this.activeResizeHandle == ResizeHandle.BottomLeft || this.activeResizeHandle == ResizeHandle.BottomRight) {
                double num12 = num9 % this.snapStep;
                if (num12 > 0.0 && NumberUtil.IsBetween<double>(position.Y - num9, -num12, (double)this.snapStep - num12, true, true)) {
                    flag2 = true;
                }
                if (!flag2) {
                    num11 = num10 - top;
                }
            }
            if (this.activeResizeHandle == ResizeHandle.Top || this.activeResizeHandle == ResizeHandle.TopLeft || this.activeResizeHandle == ResizeHandle.TopRight) {
                double num13 = top % this.snapStep;
                if (num13 > 0.0 && NumberUtil.IsBetween<double>(position.Y - top, -num13, (double)this.snapStep - num13, true, true)) {
                    flag2 = true;
                }
                if (!flag2) {
                    double num14 = num10;
                    num11 = num9 - num14;
                    if (num14 < 0.0) {
                        num14 = 0.0;
                    }
                    if (num14 > num9 - this.selectedElement.__n7738c62cc7851a10cee31210()) {
                        num14 = num9 - this.selectedElement.__n7738c62cc7851a10cee31210();
                    }
                    reportObject.Top = num14;
                    Canvas.SetTop(this.selectedElement, num14);
                }
            }
            if (num11 < this.selectedElement.__n7738c62cc7851a10cee31210()) {
                num11 = this.selectedElement.__n7738c62cc7851a10cee31210();
            }
            this.selectedElement.Height = num11;
            reportObject.Height = num11;
            if (this.GetDesignerContext() != null) {
                this.GetDesignerContext().aceg().IsChanged = true;
            }
            this.RaiseObjectChanged(reportObject);
        }

        public bool HasElements() {
            return this.GetElements().Any((ReportElement element) => element.__nb6e706608d96fdc26ae095fe());
        }

        public void RenderToPdf(PdfPage e, bool s) {
            if (this.GetProject() == null) {
                return;
            }
            using (XGraphics xGraphics = XGraphics.FromPdfPage(e)) {
                foreach (ReportElement element in this.GetElements()) {
                    element.__n2202954f4bfe807a34c76205(xGraphics);
                }
                if (s) {
                    PdfMarginRenderer.dyl(e, xGraphics, ((Morph.CSContracts.PdfReporting.PageSetupBase)this.GetReport().PageSetup).Margin);
                }
            }
        }

        public void UpdatePageLayout() {
            if (this.GetReport() != null) {
                WpfUtil.SetVisibility(true, new UIElement[]
                {
                    this.pageGrid
                });
                if (this.GetReport().ShowPageBorders) {
                    double num = PageGeometry.hvb(PageGeometry.hvf(this.GetPage().ActualPageSetup.Margin));
                    this.pageGrid.RowDefinitions[0].Height = new GridLength(num);
                    this.pageGrid.ColumnDefinitions[0].Width = new GridLength(num);
                    Size size = PageGeometry.hvh(this.GetReport().PageSetup.Size, this.GetPage().ActualPageSetup.Orientation);
                    double num2 = PageGeometry.hvb(size.Width);
                    double num3 = PageGeometry.hvb(size.Height);
                    this.pageGrid.ColumnDefinitions[1].Width = new GridLength(num2 - num);
                    this.pageGrid.ColumnDefinitions[1].MaxWidth = num2 - num;
                    this.pageGrid.RowDefinitions[1].Height = new GridLength(num3 - num);
                    this.pageGrid.RowDefinitions[1].MaxHeight = num3 - num;
                    this.pageGrid.Margin = new Thickness(20.0, 20.0, 0.0, 0.0);
                    this.designCanvas.HorizontalAlignment = HorizontalAlignment.Left;
                    this.designCanvas.VerticalAlignment = VerticalAlignment.Top;
                    this.designCanvas.dje_z56F2RRP8_ejd = false;
                    this.designCanvas.Width = num2 - num;
                    this.designCanvas.Height = num3 - num;
                    this.leftMarginColumn.Width = new GridLength(0.0);
                    this.splitterBorder.Visibility = Visibility.Hidden;
                    this.pageBorderFrame.tvu((Brush)this.FindResource("DarkDesignBackGroundMenuBrush"));
                } else {
                    this.pageGrid.ColumnDefinitions[0].Width = new GridLength(0.0);
                    this.pageGrid.RowDefinitions[0].Height = new GridLength(0.0);
                    this.pageGrid.ColumnDefinitions[1].MaxWidth = double.PositiveInfinity;
                    this.pageGrid.ColumnDefinitions[1].Width = new GridLength(1.0, GridUnitType.Star);
                    this.pageGrid.RowDefinitions[1].MaxHeight = double.PositiveInfinity;
                    this.pageGrid.RowDefinitions[1].Height = new GridLength(1.0, GridUnitType.Star);
                    this.pageGrid.Margin = new Thickness(0.0);
                    this.designCanvas.dje_z56F2RRP8_ejd = true;
                    this.designCanvas.Width = double.NaN;
                    this.designCanvas.Height = double.NaN;
                    this.designCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.designCanvas.VerticalAlignment = VerticalAlignment.Stretch;
                    this.leftMarginColumn.Width = new GridLength(3.0);
                    this.splitterBorder.Visibility = Visibility.Visible;
                    this.pageBorderFrame.tvu((Brush)this.FindResource("OffDesignBackGroundBrush"));
                }
            } else {
                WpfUtil.SetVisibility(false, new UIElement[]
                {
                    this.pageGrid
                });
                this.pageBorderFrame.tvu((Brush)this.FindResource("DarkDesignBackGroundMenuBrush"));
            }
            foreach (ReportElement element in this.GetElements()) {
                element.__n717f6e0454f3396ed9991fc2();
            }
        }

        private void ResetDragState() {
            this.dragMode = DragMode.None;
            this.activeResizeHandle = ResizeHandle.None;
            this.dragStartMousePoint = null;
            this.dragStartElementPosition = null;
        }

        private void ShowDropAdorner(string e, bool s) {
            if (this.dropAdorner == null) {
                DropAdorner adorner = this.dropAdorner = new DropAdorner(this.designCanvas, null, e, s);
                adorner.hmk(false);
                AdornerLayer.GetAdornerLayer(this.designCanvas).Add(this.dropAdorner);
            }
        }

        private void HideDropAdorner() {
            if (this.dropAdorner != null) {
                AdornerLayer.GetAdornerLayer(this.designCanvas).Remove(this.dropAdorner);
                this.dropAdorner = null;
            }
        }

        private void OnDesignCanvasDragLeave(object e, DragEventArgs s) {
            this.HideDropAdorner();
            s.Handled = true;
        }

        private Pen GetPageBorderPen() {
            if (this.pageBorderPen == null) {
                this.pageBorderPen = new Pen(Brushes.LightGray, 1.0) {
                    DashCap = PenLineCap.Square,
                    DashStyle = new DashStyle(new DoubleCollection
                    {
                        3.0,
                        3.0
                    }, 0.0)
                };
                this.pageBorderPen.Freeze();
            }
            return this.pageBorderPen;
        }

        private Brush GetOutsidePageBrush() {
            if (this.outsidePageBrush == null) {
                this.outsidePageBrush = (System.Windows.Media.Brush)this.FindResource("DarkDesignBackGroundMenuBrush");
                this.outsidePageBrush.Freeze();
            }
            return this.outsidePageBrush;
        }

        public void AddObjectChangingHandler(Morph.CSContracts.CancelObjectEventHandler e) {
            Morph.CSContracts.CancelObjectEventHandler xstLoc;
            Morph.CSContracts.CancelObjectEventHandler value;
            xstLoc = this.objectChangingHandler;
            do {
                value = xstLoc;
                Morph.CSContracts.CancelObjectEventHandler value2 = (Morph.CSContracts.CancelObjectEventHandler)System.Delegate.Combine(value, e);
                xstLoc = Interlocked.CompareExchange(ref this.objectChangingHandler, value2, value);
            }
            while (xstLoc != value);
        }

        public void RemoveObjectChangingHandler(Morph.CSContracts.CancelObjectEventHandler e) {
            Morph.CSContracts.CancelObjectEventHandler xstLoc;
            Morph.CSContracts.CancelObjectEventHandler value;
            xstLoc = this.objectChangingHandler;
            do {
                value = xstLoc;
                Morph.CSContracts.CancelObjectEventHandler value2 = (Morph.CSContracts.CancelObjectEventHandler)System.Delegate.Remove(value, e);
                xstLoc = Interlocked.CompareExchange(ref this.objectChangingHandler, value2, value);
            }
            while (xstLoc != value);
        }

        public void AddRefreshedHandler(System.EventHandler e) {
            System.EventHandler xstLoc;
            System.EventHandler value;
            xstLoc = this.refreshedHandler;
            do {
                value = xstLoc;
                System.EventHandler value2 = (System.EventHandler)System.Delegate.Combine(value, e);
                xstLoc = Interlocked.CompareExchange(ref this.refreshedHandler, value2, value);
            }
            while (xstLoc != value);
        }

        public void RemoveRefreshedHandler(System.EventHandler e) {
            System.EventHandler xstLoc;
            System.EventHandler value;
            xstLoc = this.refreshedHandler;
            do {
                value = xstLoc;
                System.EventHandler value2 = (System.EventHandler)System.Delegate.Remove(value, e);
                xstLoc = Interlocked.CompareExchange(ref this.refreshedHandler, value2, value);
            }
            while (xstLoc != value);
        }

        public void AddObjectChangedHandler(Morph.CSContracts.ObjectEventHandler e) {
            Morph.CSContracts.ObjectEventHandler xstLoc;
            Morph.CSContracts.ObjectEventHandler value;
            xstLoc = this.objectChangedHandler;
            do {
                value = xstLoc;
                Morph.CSContracts.ObjectEventHandler value2 = (Morph.CSContracts.ObjectEventHandler)System.Delegate.Combine(value, e);
                xstLoc = Interlocked.CompareExchange(ref this.objectChangedHandler, value2, value);
            }
            while (xstLoc != value);
        }

        public void RemoveObjectChangedHandler(Morph.CSContracts.ObjectEventHandler e) {
            Morph.CSContracts.ObjectEventHandler xstLoc;
            Morph.CSContracts.ObjectEventHandler value;
            xstLoc = this.objectChangedHandler;
            do {
                value = xstLoc;
                Morph.CSContracts.ObjectEventHandler value2 = (Morph.CSContracts.ObjectEventHandler)System.Delegate.Remove(value, e);
                xstLoc = Interlocked.CompareExchange(ref this.objectChangedHandler, value2, value);
            }
            while (xstLoc != value);
        }

        protected void RaiseObjectChanging(Morph.CSContracts.CancelObjectEventArgs e) {
            Morph.CSContracts.CancelObjectEventHandler cancelObjectEventHandler = this.objectChangingHandler;
            if (cancelObjectEventHandler != null) {
                cancelObjectEventHandler(this, e);
            }
        }

        protected void RaiseRefreshed() {
            System.EventHandler eventHandler = this.refreshedHandler;
            if (eventHandler != null) {
                eventHandler(this, System.EventArgs.Empty);
            }
        }

        protected void RaiseObjectChanged(object e) {
            Morph.CSContracts.ObjectEventHandler objectEventHandler = this.objectChangedHandler;
            if (objectEventHandler != null) {
                objectEventHandler(this, new Morph.CSContracts.ObjectEventArgs(e));
            }
        }

        [DebuggerNonUserCode()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("CSAddonsWPF;component/pagecontrols/pageview.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        internal System.Delegate CreateEventDelegate(System.Type e, string s) {
            return System.Delegate.CreateDelegate(e, this, s);
        }

        [DebuggerNonUserCode()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int e, object s) {
            switch (e) {
            case 1:
                ((System.Windows.Controls.ContextMenu)(s)).Opened += new System.Windows.RoutedEventHandler(this.OnCanvasContextMenuOpened);
                return;
            case 2:
                ((System.Windows.Controls.MenuItem)(s)).Click += new System.Windows.RoutedEventHandler(delegate (object sender, System.Windows.RoutedEventArgs args)
                {
                    this.GetDesignerWindow().evq(new System.Nullable<System.Windows.Point>(System.Windows.Input.Mouse.GetPosition(this.designCanvas)));
                });
                return;
            case 3:
                ((System.Windows.Controls.MenuItem)(s)).Click += new System.Windows.RoutedEventHandler(this.OnCanvasMenuCommandClick);
                return;
            case 4:
                ((System.Windows.Controls.MenuItem)(s)).Click += new System.Windows.RoutedEventHandler(delegate (object sender, System.Windows.RoutedEventArgs args)
                {
                    this.GetDesignerWindow().exn(System.Windows.Input.Mouse.GetPosition(this.designCanvas));
                });
                return;
            case 5:
                ((System.Windows.Controls.ContextMenu)(s)).Opened += new System.Windows.RoutedEventHandler(this.OnObjectContextMenuOpened);
                return;
            case 6:
                ((System.Windows.Controls.MenuItem)(s)).Click += new System.Windows.RoutedEventHandler(this.OnObjectMenuCommandClick);
                return;
            case 7:
                ((System.Windows.Controls.MenuItem)(s)).Click += new System.Windows.RoutedEventHandler(this.OnObjectMenuSecondCommandClick);
                return;
            case 8:
                ((System.Windows.Controls.MenuItem)(s)).Click += new System.Windows.RoutedEventHandler(delegate (object sender, System.Windows.RoutedEventArgs args)
                {
                    this.GetDesignerWindow().evz(false);
                });
                return;
            case 9:
                ((System.Windows.Controls.MenuItem)(s)).Click += new System.Windows.RoutedEventHandler(delegate (object sender, System.Windows.RoutedEventArgs args)
                {
                    this.GetDesignerWindow().evs();
                });
                return;
            case 10:
                this.leftMarginColumn = ((System.Windows.Controls.ColumnDefinition)(s));
                return;
            case 11:
                this.splitterBorder = ((System.Windows.Controls.Border)(s));
                return;
            case 12:
                this.pageBorderFrame = ((ContentHost)(s));
                return;
            case 13:
                this.pageGrid = ((System.Windows.Controls.Grid)(s));
                return;
            case 14:
                this.designCanvas = ((DesignCanvas)(s));
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
    }
}

#pragma warning restore 1591
