/*
 * Attribute that links a SourceConstructKind to a Type. The constructor sets both values, and
 * Owner and TargetType expose them read-only.
 */
using System;
using System.Diagnostics;

internal sealed class ProviderBindingAttribute : Attribute
{
    private SourceConstructKind owner;
    private Type targetType;

    /// <summary>
    /// DebuggerNonUserCode makes debuggers step over these members.
    /// </summary>
    [DebuggerNonUserCode]
    public ProviderBindingAttribute(SourceConstructKind owner, Type targetType)
    {
        this.owner = owner;
        this.targetType = targetType;
    }

    [DebuggerNonUserCode]
    public Type TargetType
    {
        [DebuggerNonUserCode]
        get
        {
            return targetType;
        }
    }

    [DebuggerNonUserCode]
    public SourceConstructKind Owner
    {
        [DebuggerNonUserCode]
        get
        {
            return owner;
        }
    }
}
