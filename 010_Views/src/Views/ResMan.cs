namespace Views;

/// <summary>
/// Resource keys of the brushes that the event panels draw their frame with: the normal background and the
/// normal border, the keys the desktop's control factory falls back to for a border.
/// </summary>
internal static class ResMan
{
    public const string BgND = "NormalBackgroundBrush";
    public const string BdND = "NormalBorderBrush";
}
