/// <summary>
/// The properties of the two flags the constructor sets.
/// </summary>
internal sealed partial class NamedOption
{
    public bool IsChecked
    {
        get { return this.isChecked; }
        set { this.isChecked = value; }
    }

    public bool IsEnabled
    {
        get { return this.isEnabled; }
        set { this.isEnabled = value; }
    }
}
