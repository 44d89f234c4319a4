using System;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Marks a constructor that reaches the named members of a type through reflection (structural
/// equality, printing), so that they are kept; the same statement DynamicDependencyAttribute makes.
/// </summary>
[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
public sealed class TypeMemberAccessAttribute : Attribute
{
    public TypeMemberAccessAttribute(DynamicallyAccessedMemberTypes memberTypes, Type type)
    {
        MemberTypes = memberTypes;
        Type = type;
    }

    public DynamicallyAccessedMemberTypes MemberTypes { get; }

    public Type Type { get; }
}
