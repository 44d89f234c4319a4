#pragma warning disable 1591

namespace App {
    
    
    /// <summary>
    /// TabLayoutView
    /// </summary>
    internal sealed class TabLayoutView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        private System.Nullable<System.Windows.Point> startPoint;
        private System.Nullable<System.Windows.Point> origPoint;
        private Morph.CSContracts.Module clore;
        private LayoutDocument sexcutor;
        
        private DragMode smorpheme;
        
        internal ToolbarHost ToolbarHostPanel;
        
        internal DesignCanvas DiagramSurfacePanel;
        
        private bool _contentLoaded;
        
        public TabLayoutView() {
            this.InitializeComponent();
        }
        
        public void PopulateTabs(Morph.CSContracts.Module mod, LayoutDocument ex) {
            this.sexcutor = ex;
            this.clore = mod;
            this.UpdateLayout();
            this.DiagramSurfacePanel.Children.Clear();
            TabCanvasView tabbut;
            
            double xptr = 20;
            
            double yptr = 20;
            
            double canymax = 0;
            foreach (Morph.CSContracts.Tab tab in this.clore.Tabs) {
                tabbut = new TabCanvasView(tab);
                tabbut.Width = 10;
                tabbut.Height = 10;
                tabbut.AddCanvasMouseDownHandler(new System.Windows.Input.MouseButtonEventHandler(
                            (sender, e) => {
                                var bang = (TabCanvasView)sender;
                                bang.CaptureCanvasMouse();
                                startPoint = bang.TranslatePoint(e.GetPosition(bang), this);
                                origPoint = new System.Windows.Point(System.Windows.Controls.Canvas.GetLeft(bang), System.Windows.Controls.Canvas.GetTop(bang));
                                this.smorpheme = DragMode.Move;
                                this.DiagramSurfacePanel.InvalidateVisual();
                            }
                            )
                );

                tabbut.AddCanvasMouseMoveHandler(new System.Windows.Input.MouseEventHandler(
                            (sender, e) => {
                                if (this.smorpheme != DragMode.Move) return;
                                var pnt = ((TabCanvasView)sender).TranslatePoint(e.GetPosition(((TabCanvasView)sender)), this);
                                if (pnt.X < 0) pnt.X = 0;
                                if (pnt.Y < 0) pnt.Y = 0;

                                int x;
                                int x_diff = (int)pnt.X - (int)startPoint.Value.X;
                                x = (int)origPoint.Value.X + x_diff;
                                if (x < 0) x = 0;

                                int y;
                                int y_diff = (int)pnt.Y - (int)startPoint.Value.Y;
                                y = (int)origPoint.Value.Y + y_diff;
                                if (y < 0) y = 0;

                                var cleft = System.Windows.Controls.Canvas.GetLeft((TabCanvasView)sender) == x;
                                var ctop = System.Windows.Controls.Canvas.GetTop(((TabCanvasView)sender)) == y;

                                if (cleft && ctop) return;

                                System.Windows.Controls.Canvas.SetLeft(((TabCanvasView)sender), x);
                                ((TabCanvasView)sender).GetTab().Left = x;

                                System.Windows.Controls.Canvas.SetTop(((TabCanvasView)sender), y);
                                ((TabCanvasView)sender).GetTab().Top = y;

                                this.sexcutor.Workspace().IsChanged = true;
                            }
                )
                );

                tabbut.AddCanvasMouseUpHandler(new System.Windows.Input.MouseButtonEventHandler(
							(sender, e) => {
                                ((TabCanvasView)sender).ReleaseCanvasMouse();
                                startPoint = null;
                                origPoint = null;
                                this.DiagramSurfacePanel.InvalidateMeasure();
                                this.smorpheme = DragMode.None;
                                this.DiagramSurfacePanel.InvalidateVisual();
                            }
                            )
                );

				tabbut.AddAllBlocks();

				if (tab.Width == null) tab.Width = 100;
				if (tab.Height == null) tab.Height = 50;

				
                if ((xptr + tab.Width) > this.ActualWidth - 50) {
                	xptr = 10;
                	yptr += canymax + 20;
                	canymax = (double) tab.Height;
                } else {
                	if ((double)tab.Height > canymax)
                	canymax = (double) tab.Height;
                }

                tab.Left = xptr;
                tab.Top = yptr;

				this.DiagramSurfacePanel.Children.Add(tabbut);
                System.Windows.Controls.Canvas.SetLeft(tabbut, (double)tab.Left);
                System.Windows.Controls.Canvas.SetTop(tabbut, (double)tab.Top);
                tabbut.Width = (double) tab.Width;
                tabbut.Height = (double) tab.Height;
                
                xptr = xptr + (double) tab.Width + 20;
            }
        }

        
        private void ExecuterCanvasMain_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        
        }
        
        private void ExecuterCanvasMain_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
        
        }
        
        private void ExecuterCanvasMain_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        
        }
        
        private void ExecuterCanvasMain_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        
        }
        
        private void ExecuterCanvasMain_OnDragEnter(object sender, System.Windows.DragEventArgs e) {
        
        }
        
        private void ExecuterCanvasMain_OnDragOver(object sender, System.Windows.DragEventArgs e) {
        
        }
        
        private void ExecuterCanvasMain_OnDragLeave(object sender, System.Windows.DragEventArgs e) {
        
        }
        
        private void ExecuterCanvasMain_OnDrop(object sender, System.Windows.DragEventArgs e) {
        
        }
        
        private void TabBang_MouseDown(object sender, System.Windows.Input.KeyEventArgs e) {
        
        }
        
        private void TabBang_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
        
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/view/executercanvas.xaml", System.UriKind.Relative);
            
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification="Generated code.")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ToolbarHostPanel = ((ToolbarHost)(target));
            return;
            case 2:
            this.DiagramSurfacePanel = ((App.DesignCanvas)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
