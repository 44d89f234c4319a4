internal sealed class NameValue
{
    private string name = string.Empty;
    private string value = string.Empty;

    public NameValue(string name, string value)
    {
        Name = name;
        Value = value;
    }

    public string Name
    {
        get { return name; }
        set { name = value; }
    }

    public string Value
    {
        get { return this.value; }
        set { this.value = value; }
    }
}
