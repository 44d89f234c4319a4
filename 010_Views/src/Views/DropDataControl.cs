namespace Views
{
    /// <summary>
    /// The drop area laid over a button of the navigation panel while something is dragged: a text (the drop hint)
    /// whose background shows while IsHighlighted is set, that is a <see cref="HighlightedBorder" />.
    /// </summary>
    internal sealed class DropDataControl : HighlightedBorder
    {
    }
}
