namespace Views
{
    /// <summary>
    /// The scroll viewer of the views (the name the views' pages and the control factory use): the desktop's
    /// extended scroll viewer (auto-scroll at the edges while dragging, panning, inner background).
    /// </summary>
    internal class ScrollHost : Morph.Controls.ScrollViewerEx
    {
        /// <summary>A press on the vertical scroll bar calls the handler (the grid host's mouse-down).</summary>
        public void AddMouseDownHandler(System.Windows.Input.MouseButtonEventHandler handler) => VScrollBarPreviewMouseDown += handler;

        /// <summary>A press on the horizontal scroll bar calls the handler (the grid host's mouse-up).</summary>
        public void AddMouseUpHandler(System.Windows.Input.MouseButtonEventHandler handler) => HScrollBarPreviewMouseDown += handler;

        /// <summary>Stops scrolling through the bars: both are hidden.</summary>
        public void SuspendScroll() => HideScrollBars();

        /// <summary>Sets up scrolling at the edges while something is dragged over the viewer (the sidebar's action list).</summary>
        public void EnableDragScrolling() => InitializeAutoScroll();

        /// <summary>A drag entered: the viewer scrolls while the pointer stays near an edge.</summary>
        public void BeginAutoScroll() => EnableAutoScroll();

        /// <summary>A drag moved: the edge the pointer is near sets the direction.</summary>
        public void UpdateAutoScroll(System.Windows.DragEventArgs e) => AutoScroll(e);

        /// <summary>The drag left or dropped: the edge scrolling stops.</summary>
        public void EndAutoScroll() => DisableAutoScroll();

        /// <summary>The drag scrolling under the names the location tiles panel calls.</summary>
        public void Initialize() => InitializeAutoScroll();

        public void BeginDragScroll() => EnableAutoScroll();

        public void DragScroll(System.Windows.DragEventArgs e) => AutoScroll(e);

        public void EndDragScroll() => DisableAutoScroll();

        /// <summary>Sets the background the viewer shows around and behind its content (the report designer's margin).</summary>
        public void OverrideBackground(System.Windows.Media.Brush brush) => InnerBackground = brush;

        /// <summary>The scroll bars read the scrolled content's extent anew (after its scrolling was switched off).</summary>
        public void RefreshScrollBars() => InvalidateScrollInfo();

        /// <summary>Whether the mouse is down on a scroll bar (its thumb is dragged); the module diagram keeps its selection then.</summary>
        public bool IsMouseDown => IsScrollBarDragged();

        /// <summary>Whether the thumb of either scroll bar is being dragged.</summary>
        public bool IsScrollBarDragged()
        {
            return IsThumbDragging("PART_HorizontalScrollBar") || IsThumbDragging("PART_VerticalScrollBar");
        }

        private bool IsThumbDragging(string partName)
        {
            var scrollBar = Template?.FindName(partName, this) as System.Windows.Controls.Primitives.ScrollBar;
            return scrollBar?.Track?.Thumb?.IsDragging == true;
        }

        /// <summary>While set, a turn of the mouse wheel scrolls sideways instead of up and down.</summary>
        public bool UseMouseWheelForHorizontalScrolling { get; set; }

        protected override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            if (UseMouseWheelForHorizontalScrolling && !e.Handled)
            {
                ScrollToHorizontalOffset(HorizontalOffset - e.Delta);
                e.Handled = true;
                return;
            }
            base.OnMouseWheel(e);
        }
    }
}
