namespace Morph.Server.BusinessLogic.Boards.SpeedDial;

/// <summary>
/// Represents a URL-based item.
/// </summary>
public class SpeedDialUrlItem : BoardSectionItem, ICanBeIncomplete
{
    /// <summary>
    /// Web URL.
    /// </summary>
    public string Url { get; set; } = string.Empty;

    /// <summary>
    /// Text to show on the glance button.
    /// </summary>
    public string Label { get; set; } = string.Empty;

    public bool IsIncomplete
    {
        // Only the URL decides completeness. An empty label does not make the item incomplete.
        get { return string.IsNullOrEmpty(Url); }
    }
}
