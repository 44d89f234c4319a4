/// <summary>
/// Holds a toggle's checked, enabled and visible flags, all false initially.
/// </summary>
public sealed class ToggleState
{
    private bool _isChecked;
    private bool _isEnabled;
    private bool _isVisible;

    public ToggleState() { }
}
