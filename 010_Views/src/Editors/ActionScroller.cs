/*
 * Turns a ScrollViewer into a control that pans its content when dragged with the left button, and
 * that auto-scrolls one axis on a timer while a point lies near a viewport edge. A press records
 * the point, and a move past the IsBigMouseMove threshold starts panning when CanMouseMove allows
 * it. Later moves shift the offsets by the pointer delta, and release gives back mouse capture and
 * the cursor. Auto-scroll needs StartAutoScrollTimer before EnableAutoScroll, and
 * UpdateAutoScrollDirection then sets the direction the timer ticks apply. Presses on either
 * template scroll bar are reported through the ScrollBarPressed handlers.
 */
namespace Editors
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    using Morph.CSContracts.Util;

    internal class ActionScroller : ScrollViewer
    {
        ScrollBar m_ScrollBarV;
        ScrollBar m_ScrollBarH;
        Grid m_ScrollBarGrid;
        Brush m_BackGroundBrush;
        /// <summary>
        /// Press point kept for the drag threshold check; null before any press and again once that
        /// check has been decided.
        /// </summary>
        Point? m_TempMovePoint;
        /// <summary>
        /// Stays null until StartAutoScrollTimer runs, and EnableAutoScroll and DisableAutoScroll
        /// do nothing while it is null.
        /// </summary>
        DispatcherTimer m_AutoScrollTimer;
        /// <summary>
        /// Holds -1, 0 or 1 and is multiplied by GetScrollStep() on each tick, so 0 lets the timer
        /// tick without scrolling.
        /// </summary>
        Int32 m_AutoScrollDirection;
        /// <summary>
        /// Last pointer position seen while panning; each DoMouseMove scrolls by the delta from it
        /// and then replaces it.
        /// </summary>
        Point m_MouseMovePoint;
        /// <summary>
        /// Cursor the content element had before panning, put back by MouseMoveEnd.
        /// </summary>
        Cursor m_TempCursor;
        /// <summary>
        /// Backs CanDragScroll and is false by default, so panning stays off until it is set.
        /// </summary>
        Boolean m_ScrollMove;
        Boolean m_IsMouseMove;
        /// <summary>
        /// Set once a pan has actually shifted the offsets; cleared on each left press and again
        /// when a pan starts.
        /// </summary>
        Boolean m_IsPointMove;
        MouseButtonEventHandler m_DragStartHandler;
        MouseButtonEventHandler m_ScrollBarPressedHandler;
        /// <summary>
        /// Read through GetScrollInterval and passed as the first argument to
        /// ControlFactory.CreateTimer for the auto-scroll timer.
        /// </summary>
        Int32 s_ScrollMouseWhell = 50;
        /// <summary>
        /// Read through GetEdgeSize as the width of the band at each end of the viewport that
        /// triggers auto-scroll.
        /// </summary>
        Int32 s_ScrollBarStepValue = 50;
        /// <summary>
        /// Read through GetScrollStep as the offset change applied on each timer tick.
        /// </summary>
        Int32 s_AutoScrollStepValue = 10;
        /// <summary>
        /// Chooses the axis auto-scroll moves along; drag panning moves both axes whatever this is
        /// set to.
        /// </summary>
        Orientation m_AutoScrollOrientation = Orientation.Vertical;

        public ActionScroller()
        {

        }

        protected override void OnInitialized(EventArgs e)
        {
            // In design mode the template and its parts are not looked up, so the scroll-bar and
            // grid fields stay null.
            if (WpfUtil.IsDesignMode()) { base.OnInitialized(e); return; }

            // FindResource throws when the key is missing, and the template must contain the three
            // named parts below, or the event subscriptions on them throw.
            this.Template = (ControlTemplate)this.FindResource("ece_zSJ666KY2P84XG4KZAUNXZXVV6M_ejd");
            // Applying the template here lets Template.FindName locate the parts before base
            // initialization finishes.
            base.ApplyTemplate();

            this.m_ScrollBarV = (ScrollBar)this.Template.FindName("PART_VerticalScrollBar", this);
            this.m_ScrollBarH = (ScrollBar)this.Template.FindName("PART_HorizontalScrollBar", this);
            // PreviewMouseDown tunnels, so ScrollBarPressed is raised before the scroll bar
            // handles the press itself; both bars end up in RaiseScrollBarPressed.
            this.m_ScrollBarV.PreviewMouseDown += new MouseButtonEventHandler(ScrollBarPreviewMouseDown);
            this.m_ScrollBarH.PreviewMouseDown += (v, s) => this.RaiseScrollBarPressed(s);
            this.m_ScrollBarGrid = (Grid)this.Template.FindName("PART_ScrollBarGrid", this);
            // Applies a brush that SetBackgroundBrush stored before the grid existed.
            if (this.m_BackGroundBrush != null) this.m_ScrollBarGrid.Background = this.m_BackGroundBrush;

            base.OnInitialized(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Clearing HasMoved here makes it describe only the gesture that starts with this
            // press.
            this.m_TempMovePoint = e.GetPosition(this);
            this.SetHasMoved(false);
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if(e.LeftButton == MouseButtonState.Pressed)
            {
                Point p = e.GetPosition(this);
                // While panning, every move with the button held scrolls; the threshold branch
                // runs only before panning has started.
                if (this.IsDragging())
                {
                    this.DoMouseMove(p);
                }
                else if (this.m_TempMovePoint != null)
                {
                    // The first move for which IsBigMouseMove holds against the press point decides
                    // once whether panning starts. m_TempMovePoint is cleared whichever way it
                    // goes, so the check is not repeated until the next press.
                    if (Morph.Util.ControlsUtil.IsBigMouseMove(p, this.m_TempMovePoint.Value, 10, 10))
                    {
                        this.m_TempMovePoint = null;
                        // CanMouseMove is tested at the moved point p, not at the press point.
                        if (this.CanMouseMove(p))
                        {
                           this.PrepareMouseMove(p);
                        }
                    }
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Only a pan started by PrepareMouseMove has capture and a cursor to undo; a plain
            // click passes straight through.
            if (this.IsDragging())
            {
                this.MouseMoveEnd();
            }
            base.OnMouseLeftButtonUp(e);
        }
        
        public Brush GetBackgroundBrush()
        {
            return this.m_BackGroundBrush;
        }

        public void SetBackgroundBrush(Brush value)
        {
            // Stored even before initialization; the grid gets it at once if it exists, otherwise
            // in OnInitialized.
            this.m_BackGroundBrush = value;
            if (this.m_ScrollBarGrid != null) this.m_ScrollBarGrid.Background = this.m_BackGroundBrush;
        }

        /// <summary>
        /// Primary maps to the vertical bar and secondary to the horizontal one; these accessors
        /// throw until OnInitialized has found the bars.
        /// </summary>
        public Double GetPrimarySmallChange()
        {
            return this.m_ScrollBarV.SmallChange ;
        }

        public void SetPrimarySmallChange(Double value)
        {
            this.m_ScrollBarV.SmallChange = value;
        }

        public Double GetPrimaryLargeChange()
        {
            return this.m_ScrollBarV.LargeChange;
        }

        public void SetPrimaryLargeChange(Double value)
        {
            this.m_ScrollBarV.LargeChange = value;
        }

        public Double GetSecondarySmallChange()
        {
            return this.m_ScrollBarH.SmallChange;
        }

        public void SetSecondarySmallChange(Double value)
        {
            this.m_ScrollBarH.SmallChange = value;
        }

        public Double GetSecondaryLargeChange()
        {
            return this.m_ScrollBarH.LargeChange;
        }

        public void SetSecondaryLargeChange(Double value)
        {
            this.m_ScrollBarH.LargeChange = value;
        }

        private FrameworkElement GetContentElement()
        {
            return this.Content as FrameworkElement;
        }

        public void DisableScrollBars()
        {
            // Disabled also stops scrolling in that direction, and the computed visibility is then
            // not Visible, so UpdateAutoScrollDirection keeps the last direction.
            this.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }

        public Int32 GetScrollInterval()
        {
            return this.s_ScrollMouseWhell;
        }

        public void SetScrollInterval(Int32 value)
        {
            this.s_ScrollMouseWhell = value;
        }

        public Int32 GetEdgeSize()
        {
            return this.s_ScrollBarStepValue;
        }

        public void SetEdgeSize(Int32 value)
        {
            this.s_ScrollBarStepValue = value;
        }

        public Int32 GetScrollStep()
        {
            return this.s_AutoScrollStepValue;
        }

        public void SetScrollStep(Int32 value)
        {
            this.s_AutoScrollStepValue = value;
        }

        public Orientation ScrollOrientation
        {
            get
            {
                return this.m_AutoScrollOrientation;
            }
            set
            {
                this.m_AutoScrollOrientation = value;
            }
        }

        public void StartAutoScrollTimer()
        {
            // Each call makes a new timer with AutoScrollTimerEventHandler as its callback and
            // GetScrollInterval() read at this moment, so a later SetScrollInterval does not reach
            // it.
            this.m_AutoScrollTimer = ControlFactory.CreateTimer(this.GetScrollInterval(), false, this.AutoScrollTimerEventHandler);
        }

        public void EnableAutoScroll()
        {
            if (this.m_AutoScrollTimer != null)
            {
                // Starting from direction 0, the timer scrolls nothing until
                // UpdateAutoScrollDirection sees a point in an edge band.
                this.m_AutoScrollDirection = 0;
                this.m_AutoScrollTimer.IsEnabled = true;
            }
        }

        public void DisableAutoScroll()
        {
            if (this.m_AutoScrollTimer != null)
            {
                this.m_AutoScrollDirection = 0;
                this.m_AutoScrollTimer.IsEnabled = false;
            }
        }

        public void UpdateAutoScrollDirection(DragEventArgs e)
        {
            // The position is taken relative to this control, the same coordinates the edge bands
            // are measured in.
            this.UpdateAutoScrollDirection(e.GetPosition(this));
        }

        public void UpdateAutoScrollDirection(Point p)
        {
            // Example with edge size 50 and ViewportHeight 400: Y from 0 to 50 gives -1, Y from
            // 350 to 400 gives 1, and anything else gives 0; if the viewport is narrower than two
            // bands, the start band is tested first and wins.
            if (this.ScrollOrientation == Orientation.Vertical)
            {
                // With no visible bar on the chosen axis, the previous direction is kept rather
                // than reset.
                if (this.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    if (p.Y.IsBetween(0, this.GetEdgeSize(), true, true))
                    {
                        this.m_AutoScrollDirection = -1;
                    }
                    else if (p.Y.IsBetween(this.ViewportHeight - this.GetEdgeSize() , this.ViewportHeight, true, true))
                    {
                        this.m_AutoScrollDirection = 1;
                    }
                    else
                    {
                        this.m_AutoScrollDirection = 0;
                    }
                }
            }
            else 
            {
                if (this.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                {
                    if (p.X.IsBetween(0, this.GetEdgeSize(), true, true))
                    {
                        this.m_AutoScrollDirection = -1;
                    }
                    else if (p.X.IsBetween(this.ViewportWidth - this.GetEdgeSize(), this.ViewportWidth, true, true))
                    {
                        this.m_AutoScrollDirection = 1;
                    }
                    else
                    {
                        this.m_AutoScrollDirection = 0;
                    }
                }
            }
        }

        private void AutoScrollTimerEventHandler(object s, EventArgs e)
        {
            if (this.m_AutoScrollDirection == 0) return;
            if (this.ScrollOrientation == Orientation.Vertical)
            {
                // Example: step 10 with direction -1 moves the offset 10 units back on each tick.
                this.ScrollToVerticalOffset(this.VerticalOffset + (this.GetScrollStep() * this.m_AutoScrollDirection));
            }
            else
            {
                this.ScrollToHorizontalOffset(this.HorizontalOffset + (this.GetScrollStep() * this.m_AutoScrollDirection));
            }
        }
    
        public Boolean CanDragScroll
        {
            get
            {
                return this.m_ScrollMove;
            }
            set
            {
                this.m_ScrollMove = value;
            }
        }

        public Boolean IsDragging()
        {
            return this.m_IsMouseMove;
        }

        private void SetIsDragging(Boolean value)
        {
            this.m_IsMouseMove = value;
        }

        public Boolean HasMoved()
        {
            return this.m_IsPointMove;
        }

        private void SetHasMoved(Boolean value)
        {
            this.m_IsPointMove = value;
        }

        private Boolean CanMouseMove(Point p)
        {
            // Panning needs CanDragScroll, FrameworkElement content larger than the viewport in at
            // least one axis, and a hit at p that WpfUtil.ObjectFromPoint reports as the content
            // element itself.
            if (this.CanDragScroll && this.GetContentElement() != null)
            {
                if (this.ExtentWidth > this.ViewportWidth || this.ExtentHeight > this.ViewportHeight)
                {
                    return WpfUtil.ObjectFromPoint(this, p) == this.GetContentElement();
                }
            }
            return false;
        }

        private void PrepareMouseMove(Point p)
        {
            // The guard stops a second call from overwriting the saved cursor with ScrollAll;
            // capturing on the content keeps moves and the release arriving after the pointer
            // leaves the control.
            if (!this.IsDragging())
            {
                this.m_TempCursor = this.GetContentElement().Cursor;
                this.m_MouseMovePoint = p;
                this.GetContentElement().CaptureMouse();
                this.GetContentElement().Cursor = Cursors.ScrollAll;
                this.SetHasMoved(false);
                this.SetIsDragging(true);
            }
        }

        private void DoMouseMove(Point p)
        {
            // Offsets move against the pointer so the content follows it: a move of 20 right and 5
            // down lowers HorizontalOffset by 20 and VerticalOffset by 5.
            Double mx = p.X - this.m_MouseMovePoint.X;
            Double my = p.Y - this.m_MouseMovePoint.Y;
            if (mx != 0)
            {
                this.ScrollToHorizontalOffset(this.HorizontalOffset - mx);
            }

            if (my != 0)
            {
                this.ScrollToVerticalOffset(this.VerticalOffset - my);
            }

            // Replacing the reference point makes each call scroll only by the delta since the
            // previous move.
            m_MouseMovePoint = p;
            if (!this.HasMoved())
            {
                // Latches true after the first nonzero delta and stays true until the next press
                // or pan start.
                this.SetHasMoved(!(mx == 0 && my == 0));
            }
        }

        private void MouseMoveEnd()
        {
            // Undoes what PrepareMouseMove set up: capture, the ScrollAll cursor and the dragging
            // flag.
            this.GetContentElement().ReleaseMouseCapture();
            this.GetContentElement().Cursor = this.m_TempCursor;
            this.SetIsDragging(false);
        }

        public void AddDragStartHandler(MouseButtonEventHandler value)
        {
            // Adds without a lock: the combined delegate is stored only if the field still holds
            // the value it was built from, otherwise the loop rebuilds from the newer value, so
            // concurrent adds are not lost.
            MouseButtonEventHandler preHandler;
            MouseButtonEventHandler expectedHandler = this.m_DragStartHandler;
            do
            {
                preHandler = expectedHandler;
                MouseButtonEventHandler newHandler = (MouseButtonEventHandler)Delegate.Combine(preHandler, value);
                expectedHandler = System.Threading.Interlocked.CompareExchange<MouseButtonEventHandler>(ref this.m_DragStartHandler, newHandler, preHandler);
            }
            while (expectedHandler != preHandler);
        }

        public void RemoveDragStartHandler(MouseButtonEventHandler value)
        {
            // Uses the same compare-and-retry loop; removing a handler that is not registered
            // leaves the list unchanged.
            MouseButtonEventHandler preHandler;
            MouseButtonEventHandler expectedHandler = this.m_DragStartHandler;
            do
            {
                preHandler = expectedHandler;
                MouseButtonEventHandler newHandler = (MouseButtonEventHandler)Delegate.Remove(preHandler, value);
                expectedHandler = System.Threading.Interlocked.CompareExchange<MouseButtonEventHandler>(ref this.m_DragStartHandler, newHandler, preHandler);
            }
            while (expectedHandler != preHandler);
        }

        public void AddScrollBarPressedHandler(MouseButtonEventHandler value)
        {
            MouseButtonEventHandler preHandler;
            MouseButtonEventHandler expectedHandler = this.m_ScrollBarPressedHandler;
            do
            {
                preHandler = expectedHandler;
                MouseButtonEventHandler newHandler = (MouseButtonEventHandler)Delegate.Combine(preHandler, value);
                expectedHandler = System.Threading.Interlocked.CompareExchange<MouseButtonEventHandler>(ref this.m_ScrollBarPressedHandler, newHandler, preHandler);
            }
            while (expectedHandler != preHandler);
        }

        public void RemoveScrollBarPressedHandler(MouseButtonEventHandler value)
        {
            MouseButtonEventHandler preHandler;
            MouseButtonEventHandler expectedHandler = this.m_ScrollBarPressedHandler;
            do
            {
                preHandler = expectedHandler;
                MouseButtonEventHandler newHandler = (MouseButtonEventHandler)Delegate.Remove(preHandler, value);
                expectedHandler = System.Threading.Interlocked.CompareExchange<MouseButtonEventHandler>(ref this.m_ScrollBarPressedHandler, newHandler, preHandler);
            }
            while (expectedHandler != preHandler);
        }

        protected virtual void RaiseDragStart(MouseButtonEventArgs e)
        {
            // Calls every registered handler with this control as sender, and does nothing when
            // none is registered.
            if (this.m_DragStartHandler != null) this.m_DragStartHandler(this, e);
        }

        protected virtual void RaiseScrollBarPressed(MouseButtonEventArgs e)
        {
            if (this.m_ScrollBarPressedHandler != null) this.m_ScrollBarPressedHandler(this, e);
        }

        private void ScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.RaiseScrollBarPressed(e);
        }
    }
}
