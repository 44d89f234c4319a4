/// <summary>
/// An option with a name, a display name and a tag.
/// </summary>
internal sealed partial class NamedOption
{
    private object tag;
    private bool isChecked;
    private bool isEnabled;
    private string name = string.Empty;
    private string displayName = string.Empty;

    /// <summary>
    /// When tag is omitted it defaults to null, which leaves Tag null.
    /// </summary>
    public NamedOption(string name, string displayName, bool isChecked, bool isEnabled, object tag = null)
    {
        Name = name;
        DisplayName = displayName;
        IsChecked = isChecked;
        IsEnabled = isEnabled;
        Tag = tag;
    }

    public string Name
    {
        get { return this.name; }
        set { this.name = value; }
    }

    public string DisplayName
    {
        get { return this.displayName; }
        set { this.displayName = value; }
    }

    public object Tag
    {
        get { return this.tag; }
        set { this.tag = value; }
    }

    /// <summary>
    /// Falls back to Name when DisplayName is null or empty. For example, an option built as
    /// ("Csv", "", ...) shows "Csv"; otherwise DisplayName is shown.
    /// </summary>
    public override string ToString()
    {
        if (string.IsNullOrEmpty(DisplayName))
        {
            return Name;
        }

        return DisplayName;
    }
}
