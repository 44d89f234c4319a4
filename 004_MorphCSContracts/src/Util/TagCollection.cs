using System.Collections.Concurrent;

namespace Morph.CSContracts.Util;

/// <summary>
/// Tag collection class. An easy way to associate single use instance data to fields by class reference in a safe thread safe manner.
/// This works because the class is always unique, unlike fields and their names.
/// This is good for storing temporary data relative to calls or other ephemeral references
/// </summary>
public class TagCollection
{
    private readonly ConcurrentDictionary<string, object> _tagDictionary = new ConcurrentDictionary<string, object>();
    /// <summary>
    /// Gets the key for a tag using the full class name and optional name
    /// </summary>
    public static string GetTagKey<TTag>(string optionalName)
    {
        return typeof(TTag).FullName + "_" + (optionalName ?? string.Empty);
    }
    /// <summary>
    /// Gets the value of a tagged class stored in this field
    /// </summary>
    public TTag GetTag<TTag>(string optionalName = null) where TTag : class
    {
        return _tagDictionary.TryGetValue(GetTagKey<TTag>(optionalName), out var o) ? o as TTag : null;
    }

    /// <summary>
    /// Sets the tag to a class reference using the class name as a key
    /// </summary>
    public bool SetTag<TTag>(TTag tag, string optionalName = null) where TTag : class
    {
        return _tagDictionary.AddOrUpdate(GetTagKey<TTag>(optionalName), tag, (a, b) => tag) == tag;
    }
    /// <summary>
    /// Sets a tag to object reference using an explicit string key. Normalfy SetTag should be used, this is more dangerous
    /// </summary>
    public bool SetTagExplicit(string key, object tag)
    {
        return _tagDictionary.AddOrUpdate(key, tag, (a, b) => tag) == tag;
    }
}
