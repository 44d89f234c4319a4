using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts;

namespace Morph.Converters.DataConnector;

/// <summary>
/// Converts a data connector document of version 3 into version 4: the root's attributes take the
/// names the connector reader uses (<see cref="ContractsConstants.NameAttributeName"/>, note, id,
/// useMutableState, credentialScope), where an older document wrote them in another letter case
/// (NAME, as version 2 writes it).
/// </summary>
public static class DocumentMigrator
{
    static readonly string[] RootAttributeNames =
    {
        ContractsConstants.NameAttributeName,
        ContractsConstants.NoteAttributeName,
        ContractsConstants.DataConnectorIdAttributeName,
        ContractsConstants.UseMutableStateAttributeName,
        ContractsConstants.ConnectorCredentialScopeAttributeName,
    };

    /// <summary>
    /// Renames each root attribute that matches one of those names in another letter case, unless the
    /// root already has the attribute under its own name (then the other one is left as it is). A
    /// document without a root is returned unchanged.
    /// </summary>
    public static XDocument Migrate(XDocument doc, List<string> messages)
    {
        var root = doc.Root;
        if (root == null)
            return doc;

        foreach (var name in RootAttributeNames)
        {
            if (root.Attribute(name) != null)
                continue;
            var other = root.Attributes().FirstOrDefault(a =>
                a.Name.NamespaceName.Length == 0 &&
                string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
            if (other == null)
                continue;
            other.Remove();
            root.Add(new XAttribute(name, other.Value));
            messages.Add($"Data connector '{root.Name.LocalName}': attribute '{other.Name.LocalName}' renamed to '{name}'.");
        }
        return doc;
    }
}
