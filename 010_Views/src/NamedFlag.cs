/*
 * Holds a mutable name and enabled flag that compare, hash and print by value. Equals, ==, != and
 * GetHashCode all read the same inputs (RuntimeType, name and flag), so two flags with equal name
 * and state are equal and hash alike. Clone uses the protected copy constructor to give a separate
 * instance with the same values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

#region Types
/// <summary>
/// A name paired with an enabled flag, compared by value.
/// </summary>
internal sealed class NamedFlag :
    IEquatable<NamedFlag>
{
    #region Fields
    private string m_Name;
    /// <summary>
    /// Both constructors overwrite this default, so it never reaches a caller.
    /// </summary>
    private bool m_Enabled = true;
    #endregion
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="NamedFlag"/> class.
    /// </summary>
    public NamedFlag(string name, bool enabled)
    {
        SetName(name);
        SetEnabled(enabled);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NamedFlag"/> class.
    /// </summary>
    protected NamedFlag(NamedFlag item)
    {
        m_Name = item.m_Name;
        m_Enabled = item.m_Enabled;
    }
    #endregion
    #region Properties
    /// <summary>
    /// This is always typeof(NamedFlag), so the type test in Equals passes for any two instances
    /// and adds a constant term to the hash.
    /// </summary>
    protected Type RuntimeType => typeof(NamedFlag);

    public string GetName()
    {
        return m_Name;
    }

    public void SetName(string value)
    {
        m_Name = value;
    }

    public bool IsEnabled()
    {
        return m_Enabled;
    }

    public void SetEnabled(bool value)
    {
        m_Enabled = value;
    }
    #endregion
    #region Additional interface implementations
    public override string ToString()
    {
        var sb = new StringBuilder(ResourceStrings.ResolveString(548658005));
        _ = sb.Append(ResourceStrings.ResolveString(548658046));
        // AppendFields always returns true, so a space always precedes the closing brace.
        if (AppendFields(sb))
        {
            _ = sb.Append(' ');
        }
        _ = sb.Append('}');
        return sb.ToString();
    }

    protected bool AppendFields(StringBuilder stringBuilder)
    {
        // When the stack is nearly exhausted, this throws InsufficientExecutionStackException
        // rather than letting it overflow.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        _ = stringBuilder.Append(ResourceStrings.ResolveString(548658036));
        _ = stringBuilder.Append((object?)GetName());
        _ = stringBuilder.Append(ResourceStrings.ResolveString(548658018));
        _ = stringBuilder.Append(IsEnabled().ToString());
        return true;
    }

    public static bool operator !=(NamedFlag? left, NamedFlag? right)
    {
        return !(left == right);
    }

    public static bool operator ==(NamedFlag? left, NamedFlag? right)
    {
        // ReferenceEquals covers both sides being null. Otherwise a null left side gives false,
        // and a non-null left side defers to Equals, which returns false for a null right side.
        return ReferenceEquals(left, right) || (left is not null && left.Equals(right));
    }

    public override int GetHashCode()
    {
        // The hash depends on the current name and flag, so SetName or SetEnabled changes it.
        return ((EqualityComparer<Type>.Default.GetHashCode(RuntimeType) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(m_Name)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(m_Enabled);
    }

    public override bool Equals(object? obj) =>
        Equals(obj as NamedFlag);

    public bool Equals(NamedFlag? other) =>
        ReferenceEquals(this, other) || (other is not null && RuntimeType == other.RuntimeType && EqualityComparer<string>.Default.Equals(m_Name, other.m_Name) && EqualityComparer<bool>.Default.Equals(m_Enabled, other.m_Enabled));

    public NamedFlag Clone() =>
        new NamedFlag(this);
    #endregion
}
#endregion
