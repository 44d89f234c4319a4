/// <summary>
/// Texts of the action container's enable button (a resource class the tree does not hold; each text is read off its
/// name).
/// </summary>
internal static class UiStrings
{
    public const string ActionEnabledText = "Enable action";
    public const string ActionSkippedText = "Action skipped";
}
