/*
 * Holds a display name together with an optional value type and item type. The constructor sets
 * all three, each can be read or replaced later, and null types are allowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
internal sealed class DisplayTypeInfo
{
    private string _DisplayName = string.Empty;
    Type? _ValueType;
    Type? _ItemType;
    public DisplayTypeInfo(string name, Type? valueType, Type? itemType)
    {
        DisplayName = name;
        SetValueType(valueType);
        SetItemType(itemType);
    }
    public string DisplayName
    {
        get => _DisplayName;
        set => _DisplayName = value;
    }
    public Type? GetValueType() => _ValueType;
    public void SetValueType(Type? val) => _ValueType = val;
    public Type? GetItemType() => _ItemType;
    public void SetItemType(Type? val) => _ItemType = val;
}
