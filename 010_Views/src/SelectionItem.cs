/// <summary>
/// Holds the key, display name and optional value for one choice in a list. ToString returns the
/// display name, so WPF list controls show it by default. The one-argument constructor uses the key
/// as the display name and leaves the value null.
/// </summary>
public sealed class SelectionItem
{
    private object value;
    private string key = string.Empty;
    private string displayName = string.Empty;

    public SelectionItem(string key)
    {
        SetKey(key);
        DisplayName = key;
    }

    public SelectionItem(string key, string displayName, object value)
    {
        SetKey(key);
        DisplayName = displayName;
        SetValue(value);
    }

    public string GetKey()
    {
        return key;
    }

    public void SetKey(string value)
    {
        key = value;
    }

    public string DisplayName
    {
        get { return displayName; }
        set { displayName = value; }
    }

    public object GetValue()
    {
        return value;
    }

    public void SetValue(object value)
    {
        this.value = value;
    }

    public override string ToString()
    {
        return DisplayName;
    }
}
