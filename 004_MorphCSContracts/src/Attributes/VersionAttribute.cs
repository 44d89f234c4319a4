/*
 * Base for assembly-level attributes holding a version string; subclasses inherit this usage.
 */
using System;

namespace Morph.CSContracts.Attributes;

[AttributeUsage(AttributeTargets.Assembly)]
public class VersionAttribute : Attribute
{
    /// <summary>
    /// Always replaced by the constructor argument, even when that is null.
    /// </summary>
    private string version = string.Empty;

    public VersionAttribute(string version)
    {
        Version = version;
    }

    public string Version
    {
        get => version;
        set => version = value;
    }
}
