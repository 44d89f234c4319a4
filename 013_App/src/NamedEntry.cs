sealed partial class NamedEntry
{
    private string name, displayName;
    private object tag;
    /// <summary>
    /// The tag is optional and defaults to null; no argument is checked, so null names are stored
    /// as given.
    /// </summary>
    public NamedEntry(string name, string displayName, object tag = null)
    {
        this.name = name;
        this.displayName = displayName;
        this.tag = tag;
    }
    public string Name
    {
        get 
        { 
            return this.name; 
        }
        set 
        { 
            this.name = value; 
        }
    }
    public string DisplayName
    {
        get 
        { 
            return this.displayName; 
        }
        set 
        { 
            this.displayName = value; 
        }
    }

    /// <summary>
    /// Tag holds any object the caller supplies, and it is stored and returned without any type
    /// check.
    /// </summary>
    public object Tag
    {
        get
        {
            return this.tag;
        }
        set 
        { 
            this.tag = value; 
        }
    }
}
