/// <summary>
/// Holds a column name, a ColumnDataType and an untyped value, all replaceable after construction.
/// GetValueAs&lt;T&gt; casts the stored value to T and returns default(T) when it is null. A
/// non-null value of an incompatible type makes the cast throw InvalidCastException. The
/// constructor overwrites the empty-string default name with whatever it is given, including null.
/// </summary>
internal sealed class ColumnBinding
{
    private ColumnDataType dataType;
    private object value;
    private string columnName = string.Empty;

    public ColumnBinding(string name, ColumnDataType value, object internalValue = null)
    {
        this.ColumnName = name;
        this.SetDataType(value);
        this.SetValue(internalValue);
    }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    public string ColumnName
    {
        get { return this.columnName; }
        set { this.columnName = value; }
    }

    public ColumnDataType GetDataType()
    {
        return this.dataType;
    }

    public void SetDataType(ColumnDataType value)
    {
        this.dataType = value;
    }

    public object GetValue()
    {
        return this.value;
    }

    public void SetValue(object value)
    {
        this.value = value;
    }

    /// <summary>
    /// Typed version of the value
    /// </summary>
    public T GetValueAs<T>()
    {
        if (this.GetValue() != null)
        {
            return (T)this.GetValue();
        }
        else
        {
            return default(T);
        }
    }
}
