using System;
using System.Threading;
using Morph.DataDrivers.Excel.Import.Model;

/// <summary>
/// Creation helper for <see cref="SheetReader"/>.
/// </summary>
internal sealed class SheetReaderFactory
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SheetReaderFactory"/> class.
    /// </summary>
    /// <param name="package">The package.</param>
    /// <param name="criteria">The criteria.</param>
    public SheetReaderFactory(ZipDocumentStore package, MatchCriteria criteria)
    {
        // One result reader is shared by every sheet reader this factory creates.
        this.package = package ?? throw new ArgumentNullException(nameof(package));
        this.criteria = criteria;
        this.resultReader = new XmlResultReader(package);
    }

    /// <summary>
    /// Create a <see cref="SheetReader"/> for the given sheet.
    /// </summary>
    public SheetReader CreateSheetReader(CatalogDefinition sheet, SharedStringsTable sharedStrings, CancellationToken cancellationToken)
    {
        if (sheet == null) throw new ArgumentNullException(nameof(sheet));
        if (sharedStrings == null) throw new ArgumentNullException(nameof(sharedStrings));

        return new SheetReader(
            new ExcelSheetReader(this.package, sheet, sharedStrings),
            this.resultReader,
            OfferCatalog.Load(this.package, sheet, this.criteria));
    }

    readonly ZipDocumentStore package;
    readonly MatchCriteria criteria;
    readonly XmlResultReader resultReader;
}
