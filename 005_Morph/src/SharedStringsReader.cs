/*
 * Builds a SharedStringsTable from the package's default entry, one entry per child element of the
 * root in document order, or an empty table when that entry is absent. Deserialize streams the XML
 * and requires the root to hold only entry elements at depth 1, throwing on any other element or
 * when the reader does not finish on the root's end tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using Morph.DataDrivers.Excel.Import;
using Morph.DataDrivers.Excel.Import.Model;

/// <summary>
/// Shared string table deserializer.
/// </summary>
internal static class SharedStringsReader
{
    public static SharedStringsTable ReadSharedStrings(ZipDocumentStore package, CancellationToken cancellationToken)
    {
        if (package is null) throw new ArgumentNullException(nameof(package));
        cancellationToken.ThrowIfCancellationRequested();

        if (!package.HasDefaultEntry())
            return SharedStringsTable.CreateEmpty();

        var entries = new List<SharedStringsTable.Entry>();
        Deserialize(package, entries, cancellationToken);
        return new SharedStringsTable(entries);
    }

    private static void Deserialize(ZipDocumentStore package, List<SharedStringsTable.Entry> result, CancellationToken cancellationToken)
    {
        // CloseInput makes disposing the reader also close the entry stream it opened.
        var settings = new XmlReaderSettings { CloseInput = true };
        using var reader = XmlReader.Create(package.OpenDefaultEntry(), settings);

        if (!XmlReaderExtensions.TryMoveToNextElement(reader) || reader.LocalName != XmlConstants.SharedStringsTableElementName) throw new FileFormatException("Shared strings table element not found.");

        // When no further element follows the root, the list stays empty and the closing-tag check
        // is skipped.
        if (!XmlReaderExtensions.TryMoveToNextElement(reader))
            return;

        // iterate child elements
        while (!XmlReaderExtensions.IsEndElementNamed(reader, XmlConstants.SharedStringsTableElementName) && XmlReaderExtensions.MoveToNextSibling(reader))
        {
            // Cancellation is checked per entry so a large table can be abandoned between items.
            cancellationToken.ThrowIfCancellationRequested();
            if (reader.Depth != 1) throw new ImportException(reader, Tokens.ElementConversionErrorMessage, StringResolver.Lookup(-1523375156));

            if (reader.LocalName != XmlConstants.SharedStringsTableEntryElementName) throw new ImportException(reader, Tokens.ElementConversionErrorMessage, StringResolver.Lookup(-1523375223));

            var text = XmlTextReader.ReadElementText(reader);

            result.Add(new SharedStringsTable.Entry(text));
        }

        if (!XmlReaderExtensions.IsEndElementNamed(reader, XmlConstants.SharedStringsTableElementName))
            throw new ImportException(reader, Tokens.ElementConversionErrorMessage, StringResolver.Lookup(-1523375256));
    }
}
