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
    }
}
