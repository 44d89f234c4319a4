using System;

/// <summary>
/// Represents a named mapping between a source type and a target type.
/// </summary>
internal sealed class FieldMapping
{
    private Type sourceType;
    private Type targetType;
    private bool required;

    /// <summary>
    /// Initializes a new instance of the <see cref="FieldMapping"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="sourceType">Type of the source.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="required">if set to <c>true</c> the mapping is required.</param>
    public FieldMapping(string name, Type sourceType, Type targetType, bool required = true)
    {
        Name = name;
        SetSourceType(sourceType);
        SetTargetType(targetType);
        SetRequired(required);
    }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    public string Name { get; set; } = string.Empty;

    public Type GetSourceType()
    {
        return sourceType;
    }

    public void SetSourceType(Type value)
    {
        sourceType = value;
    }

    public Type GetTargetType()
    {
        return targetType;
    }

    public void SetTargetType(Type value)
    {
        targetType = value;
    }

    public bool IsRequired()
    {
        return required;
    }

    public void SetRequired(bool value)
    {
        required = value;
    }
}
