using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.Converters.DataConnector;

/// <summary>
/// Converts a data connector document of version 1 (the legacy form) into version 2. A version 2
/// document names its connector in the NAME attribute of its root, which the repository's v1 to v2
/// migration reads to stamp the row's NAME; a version 1 root may carry that attribute under another
/// letter case.
/// </summary>
public static class LegacyDocumentConverter
{
    const string NameAttribute = "NAME";

    /// <summary>
    /// Adds NAME to a root that has the attribute only in another letter case, with its value; the
    /// other attribute stays, for readers that take that one. A document without a root, one whose
    /// root already has NAME, or one with no such attribute is returned unchanged.
    /// </summary>
    public static XDocument Convert(XDocument doc, List<string> messages)
    {
        var root = doc.Root;
        if (root == null || root.Attribute(NameAttribute) != null)
            return doc;

        var legacy = root.Attributes().FirstOrDefault(a =>
            a.Name.NamespaceName.Length == 0 &&
            string.Equals(a.Name.LocalName, NameAttribute, StringComparison.OrdinalIgnoreCase));
        if (legacy == null)
            return doc;

        root.Add(new XAttribute(NameAttribute, legacy.Value));
        messages.Add($"Data connector '{legacy.Value}': attribute '{legacy.Name.LocalName}' copied to '{NameAttribute}'.");
        return doc;
    }
}
