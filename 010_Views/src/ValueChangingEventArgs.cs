/// <summary>
/// Event arguments carrying old and new string values, fixed at construction, with the source
/// passed to the base class. Null arguments are stored as null, replacing the empty-string field
/// defaults.
/// </summary>
public sealed class ValueChangingEventArgs : Morph.CSContracts.CancelObjectEventArgs
{
    private string oldValue = string.Empty;
    private string newValue = string.Empty;

    public ValueChangingEventArgs(object source, string oldValue, string newValue) : base(source)
    {
        this.SetOldValue(oldValue);
        this.SetNewValue(newValue);
    }

    public string GetOldValue()
    {
        return this.oldValue;
    }

    private void SetOldValue(string value)
    {
        this.oldValue = value;
    }

    public string GetNewValue()
    {
        return this.newValue;
    }

    private void SetNewValue(string value)
    {
        this.newValue = value;
    }
}
