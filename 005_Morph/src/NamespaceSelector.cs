using Morph.DataDrivers.Excel.Common.Xml;

/// <summary>
/// Picks the namespaces and relationship types that match the workbook's main namespace
/// </summary>
internal static class NamespaceSelector {

    public static MatchCriteria ForNamespace(string namespaceName) {
        // Only the strict main namespace selects strict types; any other value falls back to ECMA.
        if (namespaceName == "http://purl.oclc.org/ooxml/spreadsheetml/main")
            return new StrictNamespacesAndRelationshipTypes();

        return new EcmaNamespacesAndRelationshipTypes();
    }
}
