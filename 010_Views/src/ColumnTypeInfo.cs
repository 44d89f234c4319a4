/*
 * Holds a text label and a type as plain get/set state; the label starts as an empty string and
 * the type starts as null.
 */
using System;

internal sealed class ColumnTypeInfo
{
    private Type valueType;

    private string label = string.Empty;

    public ColumnTypeInfo()
    {
    }

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    public Type GetValueType()
    {
        return valueType;
    }

    public void SetValueType(Type value)
    {
        valueType = value;
    }
}
