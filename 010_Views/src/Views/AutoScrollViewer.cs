/*
 * Extends ScrollViewer with edge auto-scrolling while dragging, and exposes settings of its scroll
 * bars. On initialization it swaps in a template taken from resources, finds the two scroll bars
 * and the corner grid by name, and forwards presses on the bars to two custom handler lists. For
 * auto-scrolling, a caller runs InitializeTimer once, then StartScrolling, feeds pointer positions
 * through HandleDragOver or UpdateScrollDirection, and ends with StopScrolling. The shared
 * scrollDirection field links these steps: position updates set it to -1, 0 or 1, and each timer
 * tick moves the offset by scrollStep times that value along the configured orientation.
 */
namespace Views {
    using System.Windows.Input;
    using System;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Morph.CSContracts.Util;
    using System.Windows.Threading;
    
    
    
    internal sealed class AutoScrollViewer : ScrollViewer {
        
        /// <summary>
        /// Template parts found in OnInitialized. They stay null in design mode or before
        /// initialization, so the bar accessors below need initialization to have run.
        /// </summary>
        private ScrollBar verticalBar;
        
        private ScrollBar horizontalBar;
        
        private Grid corner;
        
        /// <summary>
        /// Held in its own field so that a brush set before the template is applied can be copied
        /// onto the corner grid in OnInitialized.
        /// </summary>
        private Brush cornerBackground;
        
        /// <summary>
        /// Read only when InitializeTimer builds the timer, so later changes do not alter the
        /// interval of a timer that already exists.
        /// </summary>
        private int timerIntervalMs = 50;
        
        /// <summary>
        /// Depth of the band at the start and at the end of the viewport, in the units of the
        /// pointer position, that starts scrolling.
        /// </summary>
        private int edgeZoneSize = 50;
        
        /// <summary>
        /// Offset change applied on each tick. With the defaults of 10 and 50 ms this moves 200
        /// units per second.
        /// </summary>
        private int scrollStep = 10;
        
        private Orientation orientation = Orientation.Vertical;
        
        private DispatcherTimer timer;
        
        /// <summary>
        /// -1 scrolls toward the start, 1 toward the end, and 0 pauses. Ticks still fire while it
        /// is 0 but do nothing.
        /// </summary>
        private int scrollDirection;
        
        public AutoScrollViewer() {
            
        }
        
        protected override void OnInitialized(EventArgs e) {

            // In design mode the resource template and the named parts are not looked up, which
            // leaves the bar fields null.
            if (WpfUtil.IsDesignMode()) {
                base.OnInitialized(e);
                return;
            }

            this.Template = ((ControlTemplate)(this.FindResource(ResourceStrings.Lookup(1419649593))));
            // ApplyTemplate runs right away so that Template.FindName below can resolve the named
            // parts. Without it the lookups would find no instantiated elements.
            this.ApplyTemplate();
            verticalBar = ((ScrollBar)(this.Template.FindName(ResourceStrings.Lookup(1419649745), this)));
            horizontalBar = ((ScrollBar)(this.Template.FindName(ResourceStrings.Lookup(1419649778), this)));
            // Presses on the vertical bar go to the barPressed handlers, and presses on the
            // horizontal bar go to the trackPressed handlers. PreviewMouseDown raises them before
            // the bar itself handles the press.
            verticalBar.PreviewMouseDown += (s, v) => this.OnVerticalBarPressed(v);
            horizontalBar.PreviewMouseDown += (s, v) => this.OnTrackPressed(v);
            corner = ((Grid)(this.Template.FindName(ResourceStrings.Lookup(1419649677), this)));
            // A brush assigned before initialization is applied here. Later assignments go through
            // the CornerBackground setter.
            if ((cornerBackground != null)) {
                corner.Background = cornerBackground;
            }
            base.OnInitialized(e);
        }
        
        public Brush CornerBackground {
            get {
                return cornerBackground;
            }
            // Updates the corner grid at once only after it exists. Until then the value waits in
            // the field for OnInitialized.
            set {
                cornerBackground = value;
                if ((corner != null)) {
                    corner.Background = cornerBackground;
                }
            }
        }
        
        /// <summary>
        /// This and the other bar accessors throw NullReferenceException if they are called before
        /// OnInitialized has found the bars.
        /// </summary>
        public double GetVerticalSmallChange() {
            return verticalBar.SmallChange;
        }
        
        public void SetVerticalSmallChange(double value) {
            verticalBar.SmallChange = value;
        }
        
        public double GetVerticalLargeChange() {
            return verticalBar.LargeChange;
        }
        
        public void SetVerticalLargeChange(double value) {
            verticalBar.LargeChange = value;
        }
        
        public double GetHorizontalSmallChange() {
            return horizontalBar.SmallChange;
        }
        
        public void SetHorizontalSmallChange(double value) {
            horizontalBar.SmallChange = value;
        }
        
        public double GetHorizontalLargeChange() {
            return horizontalBar.LargeChange;
        }
        
        public void SetHorizontalLargeChange(double value) {
            horizontalBar.LargeChange = value;
        }
        
        public int GetTimerIntervalMs() {
            return timerIntervalMs;
        }
        
        public void SetTimerIntervalMs(int value) {
            timerIntervalMs = value;
        }
        
        public int GetEdgeZoneSize() {
            return edgeZoneSize;
        }
        
        public void SetEdgeZoneSize(int value) {
            edgeZoneSize = value;
        }
        
        public int GetScrollStep() {
            return scrollStep;
        }
        
        public void SetScrollStep(int value) {
            scrollStep = value;
        }
        
        public Orientation GetOrientation() {
            return orientation;
        }
        
        public void SetOrientation(Orientation value) {
            orientation = value;
        }
        
        /// <summary>
        /// Must run before StartScrolling or StopScrolling, because both dereference timer. Calling
        /// it again creates a new timer, and any earlier timer keeps its own subscription and
        /// enabled state.
        /// </summary>
        public void InitializeTimer() {
            timer = new DispatcherTimer {
                        Interval = new TimeSpan(0, 0, 0, 0, this.GetTimerIntervalMs())
                    };
            timer.Tick += new EventHandler(this.OnTimerTick);
        }
        
        public void StartScrolling() {
            // Resetting the direction makes the first ticks do nothing until a position update
            // lands in an edge band.
            scrollDirection = 0;
            timer.IsEnabled = true;
        }
        
        public void StopScrolling() {
            scrollDirection = 0;
            timer.IsEnabled = false;
        }

        public void HandleDragOver(DragEventArgs e) {
            this.UpdateScrollDirection(e.GetPosition(this));
        }
        
        /// <summary>
        /// Example with edgeZoneSize 50 and ViewportHeight 400: a Y of 20 gives -1, a Y of 380
        /// gives 1, and a Y of 200 gives 0. The start band is tested first, so when the viewport is
        /// smaller than two bands, a position in the overlap scrolls toward the start.
        /// </summary>
        public void UpdateScrollDirection(Point position) {
            if ((this.GetOrientation() == Orientation.Vertical)) {

                // When the bar along the active orientation is not visible, the direction is left
                // unchanged rather than reset to 0.
                if ((this.ComputedVerticalScrollBarVisibility == Visibility.Visible)) {

                    if (NumberUtil.IsBetween(position.Y, 0d, this.GetEdgeZoneSize(), true, true)) {
                        scrollDirection = -1;
                    }
                    else {
                        if (NumberUtil.IsBetween(position.Y, (this.ViewportHeight - this.GetEdgeZoneSize()), this.ViewportHeight, true, true)) {
                            scrollDirection = 1;
                        }
                        else {
                            scrollDirection = 0;
                        }
                    }

                }

            }
            else {

                if ((this.ComputedHorizontalScrollBarVisibility == Visibility.Visible)) {

                    if (NumberUtil.IsBetween(position.X, 0d, this.GetEdgeZoneSize(), true, true)) {
                        scrollDirection = -1;
                    }
                    else {
                        if (NumberUtil.IsBetween(position.X, (this.ViewportWidth - this.GetEdgeZoneSize()), this.ViewportWidth, true, true)) {
                            scrollDirection = 1;
                        }
                        else {
                            scrollDirection = 0;
                        }
                    }

                }

            }

        }
        
        /// <summary>
        /// Moves the offset by scrollStep times the direction. For example, with VerticalOffset
        /// 100, step 10 and direction -1, the target offset is 90.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e) {

            if ((scrollDirection == 0)) {
                return;
            }

            if ((this.GetOrientation() == Orientation.Vertical)) {    
                ScrollToVerticalOffset((VerticalOffset + (this.GetScrollStep() * scrollDirection)));
            }
            else {
                ScrollToHorizontalOffset((HorizontalOffset + (this.GetScrollStep() * scrollDirection)));
            }

        }
        
        /// <summary>
        /// Handlers for presses on the vertical scroll bar, raised from OnVerticalBarPressed.
        /// </summary>
        private MouseButtonEventHandler barPressed;

        /// <summary>
        /// Compare-and-swap loop: it builds the combined delegate from the value it read and
        /// installs it only if the field still holds that value. Otherwise it retries with the
        /// newer value, so concurrent adds and removes are not lost.
        /// </summary>
        public void AddBarPressedHandler(MouseButtonEventHandler handler) {
            MouseButtonEventHandler current = this.barPressed;
            MouseButtonEventHandler previous;
            do {
                previous = current;
                current = System.Threading.Interlocked.CompareExchange(ref this.barPressed, (MouseButtonEventHandler)Delegate.Combine(previous, handler), previous);
            } while (current != previous);
        }
        
        /// <summary>
        /// Same retry loop as the add method, but it removes the handler. Removing a handler that
        /// is not in the list leaves the list unchanged.
        /// </summary>
        public void RemoveBarPressedHandler(MouseButtonEventHandler handler) {
            MouseButtonEventHandler current = this.barPressed;
            MouseButtonEventHandler previous;
            do {
                previous = current;
                current = System.Threading.Interlocked.CompareExchange(ref this.barPressed, (MouseButtonEventHandler)Delegate.Remove(previous, handler), previous);
            } while (current != previous);
        }

        protected void OnVerticalBarPressed(MouseButtonEventArgs e) {
            // The null-conditional call makes a press with no subscribers a no-op.
            this.barPressed?.Invoke(this, e);
        }
        
        /// <summary>
        /// Handlers for presses on the horizontal scroll bar, raised from OnTrackPressed.
        /// </summary>
        private MouseButtonEventHandler trackPressed;

        /// <summary>
        /// Uses the same compare-and-swap pattern as AddBarPressedHandler.
        /// </summary>
        public void AddTrackPressedHandler(MouseButtonEventHandler handler) {
            MouseButtonEventHandler current = this.trackPressed;
            MouseButtonEventHandler previous;
            do {
                previous = current;
                current = System.Threading.Interlocked.CompareExchange(ref this.trackPressed, (MouseButtonEventHandler)Delegate.Combine(previous, handler), previous);
            } while (current != previous);
        }
        
        public void RemoveTrackPressedHandler(MouseButtonEventHandler handler) {
            MouseButtonEventHandler current = this.trackPressed;
            MouseButtonEventHandler previous;
            do {
                previous = current;
                current = System.Threading.Interlocked.CompareExchange(ref this.trackPressed, (MouseButtonEventHandler)Delegate.Remove(previous, handler), previous);
            } while (current != previous);
        }

        protected void OnTrackPressed(MouseButtonEventArgs e) {
            this.trackPressed?.Invoke(this, e);
        }
    }
}
