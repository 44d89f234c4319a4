/*
 * Class-only flag attribute without data; its presence on a class is what counts.
 */
using System;

namespace Morph.CSContracts.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public class UnavailableInFreeVersionAttribute : Attribute
{
    public UnavailableInFreeVersionAttribute()
    {
    }
}
