/*
 * Event data that carries a name string and an object value, set through the two-argument
 * constructor or the setters and read back through the getters.
 */
using System;

/// <summary>
/// Event data carrying a name and an arbitrary value.
/// </summary>
public sealed class NamedValueEventArgs : EventArgs
{
    private object value;
    /// <summary>
    /// Starts as an empty string, so an instance from the parameterless constructor reports an
    /// empty name until SetName is called.
    /// </summary>
    private string name = string.Empty;

    public NamedValueEventArgs()
    {
    }

    public NamedValueEventArgs(string name, object value)
    {
        SetName(name);
        SetValue(value);
    }

    public string GetName()
    {
        return name;
    }

    public void SetName(string name)
    {
        this.name = name;
    }

    public object GetValue()
    {
        return value;
    }

    public void SetValue(object value)
    {
        this.value = value;
    }
}
