/*
 * Holds a JSON metadata object and an items array and gives them record-style behaviour: equality
 * over both fields, a printed form, a copy method and deconstruction. Both fields can be replaced
 * through setters, so equality and the hash code follow the current values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json.Linq;

internal sealed class JsonPayload : IEquatable<JsonPayload>
{
    private JObject metadata;
    private JArray items;

    public JsonPayload(JObject metadata, JArray items)
    {
        this.metadata = metadata;
        this.items = items;
    }

    /// <summary>
    /// Only the references are copied, so a clone shares the same JObject and JArray with the
    /// original. Replacing a field through a setter affects one instance, but editing the JSON
    /// itself shows in both.
    /// </summary>
    private JsonPayload(JsonPayload original)
    {
        metadata = original.metadata;
        items = original.items;
    }

    private Type EqualityContract => typeof(JsonPayload);

    public JObject GetMetadata()
    {
        return metadata;
    }

    public void SetMetadata(JObject value)
    {
        metadata = value;
    }

    public JArray GetItems()
    {
        return items;
    }

    public void SetItems(JArray value)
    {
        items = value;
    }

    public override string ToString()
    {
        var builder = new StringBuilder(StringResolver.Lookup(-1523453436));
        builder.Append(StringResolver.Lookup(-1523346653));
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException when the stack is nearly exhausted, rather
        // than overflowing it.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(StringResolver.Lookup(-1523453465));
        builder.Append(GetMetadata());
        builder.Append(StringResolver.Lookup(-1523453485));
        builder.Append(GetItems());
        return true;
    }

    public static bool operator !=(JsonPayload left, JsonPayload right)
    {
        return !(left == right);
    }

    public static bool operator ==(JsonPayload left, JsonPayload right)
    {
        // Two null operands compare equal, and a null left operand with a non-null right operand
        // gives false.
        return ReferenceEquals(left, right) || left is not null && left.Equals(right);
    }

    public override int GetHashCode()
    {
        // Mixes the type hash and both field hashes with one multiplier. The fields are mutable,
        // so the hash changes after a setter runs, and an instance used as a dictionary key should
        // not be changed.
        return (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
            + EqualityComparer<JObject>.Default.GetHashCode(metadata)) * -1521134295
            + EqualityComparer<JArray>.Default.GetHashCode(items);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as JsonPayload);
    }

    public bool Equals(JsonPayload other)
    {
        return ReferenceEquals(this, other)
            || other is not null
            && EqualityContract == other.EqualityContract
            && EqualityComparer<JObject>.Default.Equals(metadata, other.metadata)
            && EqualityComparer<JArray>.Default.Equals(items, other.items);
    }

    public JsonPayload Clone()
    {
        return new JsonPayload(this);
    }

    public void Deconstruct(out JObject metadata, out JArray items)
    {
        metadata = GetMetadata();
        items = GetItems();
    }
}
