using System;

namespace Morph.CSContracts.Attributes;

/// <summary>
/// Marks a property of a command as one of the command's settings (its parameters), as opposed to the
/// owning action and the data connector the command base holds.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ParameterAttribute : Attribute
{
}
