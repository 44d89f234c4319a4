/*
 * Builds a ColumnCatalog from a zipped workbook store, reading the sheet list and defined names
 * from the primary XML document and the relationships from the secondary one. Element names are
 * resolved in the root's own namespace, so either namespace variant is read by the same code, and
 * the catalog gets the matching namespace set. The sheet, relationship and defined-name sequences
 * are lazy Select queries, so their cancellation checks and attribute reads run only when the
 * catalog enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

using Morph.CSContracts.Util;

/// <summary>
/// Reads the workbook structure from its XML parts
/// </summary>
internal static class ModelReader {

    public static ColumnCatalog ReadModel(ZipDocumentStore store, CancellationToken cancellation) {
        if (store == null)
            throw new ArgumentNullException(nameof(store));

        cancellation.ThrowIfCancellationRequested();

        XDocument document = store.LoadPrimaryDocument();
        // The namespace set is chosen from the root's element namespace.
        return new ColumnCatalog(
            NamespaceSelector.ForNamespace(document.Root.Name.NamespaceName),
            ReadSheets(document, cancellation),
            ReadRelations(store, cancellation),
            ReadDefinedNames(document, cancellation));
    }

    private static IEnumerable<ColumnDefinition> ReadSheets(XDocument document, CancellationToken cancellation) {
        if (document == null)
            throw new ArgumentNullException(nameof(document));

        cancellation.ThrowIfCancellationRequested();

        XNamespace ns = document.Root.Name.Namespace;
        XNamespace relationshipNamespace = document.Root.GetNamespaceOfPrefix("r");
        // If the root declares no "r" prefix, the sheet's id attribute is looked up in the
        // standard relationships namespace.
        if (relationshipNamespace == null)
            relationshipNamespace = XNamespace.Get("http://schemas.openxmlformats.org/officeDocument/2006/relationships");

        XElement sheets = document.Root.Element(ns + "sheets");
        if (sheets == null)
            return new ColumnDefinition[0];

        return sheets.Elements(ns + "sheet").Select((sheet, index) => {
            cancellation.ThrowIfCancellationRequested();
            // A sheetId that does not parse as an integer becomes 0. The sheetId, name and r:id
            // attributes must all be present, because their Value is read directly.
            int.TryParse(sheet.Attribute("sheetId").Value, out int sheetId);
            // The position is the one-based document order, separate from sheetId: the third sheet
            // element gets 3 whatever its sheetId is.
            return new ColumnDefinition(
                sheet.Attribute("name").Value,
                index + 1,
                sheet.Attribute(relationshipNamespace + "id").Value,
                sheetId,
                XmlUtil.GetXAttributeValue(sheet, "state", true, false));
        });
    }

    private static IEnumerable<SheetRelation> ReadRelations(ZipDocumentStore store, CancellationToken cancellation) {
        cancellation.ThrowIfCancellationRequested();

        XDocument document = store.LoadSecondaryDocument();
        XNamespace ns = document.Root.Name.Namespace;

        return document.Root.Elements(ns + "Relationship").Select(relationship => {
            cancellation.ThrowIfCancellationRequested();
            return new SheetRelation(
                relationship.Attribute("Id").Value,
                XmlUtil.GetXAttributeValue(relationship, "Target", true, false),
                relationship.Attribute("Type").Value);
        });
    }

    private static IEnumerable<ConfigEntry> ReadDefinedNames(XDocument document, CancellationToken cancellation) {
        XNamespace ns = document.Root.Name.Namespace;

        XElement definedNames = document.Root.Element(ns + "definedNames");
        if (definedNames == null)
            return new ConfigEntry[0];

        return definedNames.Elements(ns + "definedName").Select(definedName => {
            cancellation.ThrowIfCancellationRequested();
            // Only the exact attribute text "1" marks a name as hidden, so a value of "true"
            // counts as not hidden.
            return new ConfigEntry(
                definedName.Attribute("name").Value,
                XmlUtil.GetXAttributeValue(definedName, "hidden", true, false) == "1",
                definedName.Value);
        });
    }
}
