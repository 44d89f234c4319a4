/*
 * Describes which location to open and which tags to attach to it. It starts from ForPath or
 * ForAnyPath and continues with chained calls to WithPartition, WithAnyPartition, AddTag and
 * AddTagBuilder, each of which returns the same instance. All tag entries live in one dictionary
 * keyed by TagCollection.GetTagKey.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager.Locations;

namespace Morph.DataDrivers.FileManager;

public class OpenLocationOptions
{
    /// <summary>
    /// Path to the location
    /// </summary>
    public string Path { get; set; }

    /// <summary>
    /// Set only by ForAnyPath, which leaves Path null.
    /// </summary>
    public bool UseAnyPath { get; private set; }

    /// <summary>
    /// Name of the partition, where the location is located
    /// </summary>
    public string Partition { get; set; }

    public bool UseAnyPartition { get; private set; }

    public OpenLocationOptions()
    {
    }

    public static OpenLocationOptions ForPath(string path)
    {
        return new OpenLocationOptions
        {
            Path = path
        };
    }

    public OpenLocationOptions WithPartition(string partition)
    {
        Partition = partition;
        return this;
    }

    public OpenLocationOptions WithAnyPartition()
    {
        UseAnyPartition = true;
        return this;
    }

    public static OpenLocationOptions ForAnyPath()
    {
        return new OpenLocationOptions()
        {
            UseAnyPath = true
        };
    }

    public OpenLocationOptions AddTagBuilder<TTag>(Func<ILocation, TTag> tagBuilder, string optionalTagName = null) where TTag : class
    {
        // Dictionary.Add throws ArgumentException on a repeated key, so each tag type and name
        // pair can be registered only once per options object.
        m_tagBuilders.Add(TagCollection.GetTagKey<TTag>(optionalTagName), tagBuilder);
        return this;
    }

    public OpenLocationOptions AddTag<TTag>(TTag tag, string optionalTagName = null) where TTag : class
    {
        // Wraps the fixed instance in a builder that ignores the location, so it shares keys and
        // the duplicate rule with AddTagBuilder.
        m_tagBuilders.Add(TagCollection.GetTagKey<TTag>(optionalTagName), _ => tag);
        return this;
    }

    private readonly Dictionary<string, Func<ILocation, object>> m_tagBuilders = new Dictionary<string, Func<ILocation, object>>();
    /// <summary>
    /// Hands out the internal dictionary itself, so changes the caller makes alter these options.
    /// </summary>
    public Dictionary<string, Func<ILocation, object>> GetTagBuilders() => m_tagBuilders;
}
