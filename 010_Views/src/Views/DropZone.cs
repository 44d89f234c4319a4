namespace Views
{
    /// <summary>
    /// A drop target shown while something is dragged (the file manager's delete area, the filter panel's add and
    /// remove areas): a text whose background shows while IsHighlighted is set, that is a
    /// <see cref="HighlightedBorder" />.
    /// </summary>
    internal sealed class DropZone : HighlightedBorder
    {
    }
}
