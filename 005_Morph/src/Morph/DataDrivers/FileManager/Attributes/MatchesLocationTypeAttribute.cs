/*
 * Marks a class with the location type it serves and, optionally, the type of path validator it
 * uses; the constructor sets both once and read-only properties expose them.
 */
using System;

namespace Morph.DataDrivers.FileManager.Attributes;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class MatchesLocationTypeAttribute : Attribute
{
    private readonly LocationType _locationType;
    /// <summary>
    /// Null when the attribute names no validator type.
    /// </summary>
    private readonly Type _pathValidatorType;

    public MatchesLocationTypeAttribute(
        LocationType locationType,
        Type pathValidatorType = null)
    {
        _locationType = locationType;
        _pathValidatorType = pathValidatorType;
    }

    public LocationType LocationType
    {
        get => _locationType;
    }

    public Type PathValidatorType
    {
        get => _pathValidatorType;
    }
}
