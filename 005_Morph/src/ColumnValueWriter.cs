using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;

using Morph.DataDrivers.Common.ProtoDataset;
using Morph.FSContracts;

/// <summary>
/// Writes values taken from objects into proto columns
/// </summary>
internal sealed class ColumnValueWriter<T> {

    public ColumnValueWriter() {
    }

    /// <summary>
    /// Reads the bound value from the item and adds it to the column
    /// </summary>
    internal void WriteValue(T item, ColumnBinding<T> binding, ProtoColumn column) {
        // Each call adds exactly one value; a null item or null value adds a null entry.
        object value = item == null ? null : binding.Accessor(item);
        if (value == null) {
            AddValue(null, column);
            return;
        }

        // Nullable target types are unwrapped, so int? is treated as int.
        Type valueType = Nullable.GetUnderlyingType(binding.TargetType) ?? binding.TargetType;
        // String is excluded because it is IEnumerable of char and would otherwise be joined
        // character by character.
        if (!IsString(valueType) && typeof(IEnumerable).IsAssignableFrom(valueType))
            value = JoinValues((IEnumerable)value, binding);
        else
            value = ReadProperty(value, binding);

        AddValue(value, column);
    }

    private object JoinValues(IEnumerable values, ColumnBinding<T> binding) {
        // Null results are dropped before joining, so [1, null, 3] gives "1, 3". With nothing
        // left, an empty string is written.
        return values
            .OfType<object>()
            .Select(v => ReadProperty(v, binding))
            .Where(v => v != null)
            .Select(v => v?.ToString())
            .DefaultIfEmpty(string.Empty)
            .Aggregate((left, right) => left + ", " + right);
    }

    private object ReadProperty(object value, ColumnBinding<T> binding) {
        // Without a property name the value itself is written.
        if (string.IsNullOrEmpty(binding.PropertyName))
            return value;

        if (value == null)
            return null;

        PropertyInfo property = value.GetType().GetProperty(binding.PropertyName);
        if (property == null)
            throw new InvalidDataException($"Property '{binding.PropertyName}' used by '{binding.Property.Name}' of type {typeof(T)} was not found.");

        return property.GetValue(value);
    }

    private bool IsString(Type type) {
        return typeof(string).IsAssignableFrom(type);
    }

    private void AddValue(object value, ProtoColumn column) {
        ProtoColumnExtensions.AddObject(column, value, false);
    }
}
