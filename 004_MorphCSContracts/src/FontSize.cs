namespace Morph.CSContracts
{
    /// <summary>
    /// The size of the text of a report text or title. The editors pick it by its place in their
    /// size list, so the values follow that order.
    /// </summary>
    public enum FontSize
    {
        Small = 0,
        Medium,
        Large
    }
}
