/// <summary>
/// Provides data for a value changed event.
/// </summary>
public sealed partial class ValueChangedEventArgs : System.EventArgs
{
    /// <summary>
    /// No public accessors for these fields appear here; the constructor assigns them through
    /// PropertyName and Value.
    /// </summary>
    private object value;
    private string propertyName = string.Empty;

    public ValueChangedEventArgs()
    {
    }

    public ValueChangedEventArgs(string propertyName, object value)
    {
        this.PropertyName = propertyName;
        this.Value = value;
    }
}
