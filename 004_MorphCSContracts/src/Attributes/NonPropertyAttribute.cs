using System;

namespace Morph.CSContracts.Attributes;

/// <summary>
/// Marks a public property that is not one of the action's editable properties (not shown, not listed).
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class NonPropertyAttribute : Attribute
{
}
