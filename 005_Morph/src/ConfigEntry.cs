/// <summary>
/// One named entry whose raw value is the name, a space, then a range expression.
/// </summary>
internal struct ConfigEntry
{
    public string name;
    public bool isEnabled;
    public string rawValue;
    public ConfigEntry(string name, bool isEnabled, string rawValue)
    {
        this.name = name;
        this.isEnabled = isEnabled;
        this.rawValue = rawValue;
    }
    /// <summary>
    /// Splits at the first space: the part before it is unquoted into the name, the rest has all
    /// spaces removed and becomes the range. Returns false with both outputs null when there is no
    /// space.
    /// </summary>
    public bool TryParseEntry(out string entryName, out CellPositionRange range)
    {
        range = null;
        entryName = null;
        int idx = rawValue.IndexOf(' ');
        if (idx == -1)
        {
            return false;
        }
        entryName = SheetHelper.UnquoteValue(rawValue.Substring(0, idx));
        var csEx = rawValue.Substring(idx + 1).Replace(" ", string.Empty);
        range = new CellPositionRange(csEx);
        return true;
    }
}
