/// <summary>
/// The resource keys of the base colour brushes a condition group frame is filled with (ConditionGroupView: red for
/// an And group, purple for an Or group, the full brushes while selected or hovered). Each key is the member name
/// without its Key suffix.
/// </summary>
internal static class BaseColorKeys
{
    public const string RedBrushKey = "RedBrush";
    public const string RedFullBrushKey = "RedFullBrush";
    public const string PurpleBrushKey = "PurpleBrush";
    public const string PurpleFullBrushKey = "PurpleFullBrush";
}
