namespace Views
{
    /// <summary>
    /// The scroll viewer of the views (the name the views' pages and the control factory use): the desktop's
    /// extended scroll viewer (auto-scroll at the edges while dragging, panning, inner background).
    /// </summary>
    internal class ScrollHost : Morph.Controls.ScrollViewerEx
    {
    }
}
