/*
 * Opens a zipped workbook package from a file, reads its model catalog once, and answers sheet
 * lookups against that catalog. OpenFile is the only way to construct it: it checks the file,
 * opens the package and reads the model, and only then does the constructor build a
 * SheetReaderFactory over the same package and relationships. The shared strings table is read
 * lazily on the first request and reused by every sheet reader after that.
 */
using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel.Import.Model;
using Morph.FSContracts;
using System;
using System.Threading;

internal sealed class ExcelDataSource : WorkbookReaderBase
{
    private readonly ZipDocumentStore _pkg;

    private readonly ColumnCatalog _catalog;

    private readonly SheetReaderFactory _worksheetManager;

    private SharedStringsTable? _sharedStringsTable;

    private ExcelDataSource(ZipDocumentStore pkg, ColumnCatalog catalog)
        : base(catalog.BuildModel())
    {
        if (pkg == null) throw new ArgumentNullException(nameof(pkg));
        if (catalog == null) throw new ArgumentNullException(nameof(catalog));

        this._pkg = pkg;
        this._catalog = catalog;
        this._worksheetManager = new SheetReaderFactory(pkg, catalog.Relationships);
    }

    public static ExcelDataSource OpenFile(string filePath, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        FileSystemUtil.CheckFile(filePath, true);

        var pkg = new ZipDocumentStore(filePath);
        var catalog = ModelReader.ReadModel(pkg, cancellationToken);
        return new ExcelDataSource(pkg, catalog);
    }

    public override void Dispose()
    {
    }

    public override WorksheetReaderBase ReadSheet(string worksheetName, CancellationToken cancellationToken)
    {
        var worksheetDefinition = this._catalog.FindSheet(worksheetName);
        if (worksheetDefinition == null)
        {
            throw new Exception("worksheet " + worksheetName + " not found");
        }

        return this._worksheetManager.CreateSheetReader(worksheetDefinition, this.GetSharedStringsTable(cancellationToken), cancellationToken);
    }

    public override NamedValue FindSheet(string worksheetName)
    {
        StringUtil.EnsureNonEmptyStringArgument(worksheetName, nameof(worksheetName));

        ConfigEntry? entry = this._catalog.FindTable(worksheetName);
        // Rejects the sheet both when no entry exists and when the entry's isEnabled flag is true,
        // so only entries with isEnabled false go on to parsing.
        if (!entry.HasValue || entry.Value.isEnabled)
        {
            throw new Exception("failed to find worksheet " + worksheetName + " not found");
        }

        // TryParseEntry yields the target and the cell range that make up the returned NamedValue.
        if (!entry.Value.TryParseEntry(out string target, out CellPositionRange range))
        {
            throw new Exception("failed to find worksheet " + worksheetName + " when exploring type");
        }

        return new NamedValue(worksheetName, target, range);
    }

    public override SharedStringsTable GetSharedStringsTable(CancellationToken cancellationToken)
    {
        // The first result is stored in the field and reused; the token of the first caller is the
        // one used for the read.
        return LazyInitializer.EnsureInitialized(ref this._sharedStringsTable, () =>
        {
            return SharedStringsReader.ReadSharedStrings(this._pkg, cancellationToken);
        });
    }

    public override Func<BufferedProtoColumnProcessor> CreateColumnProcessorFactory(CancellationToken cancellationToken)
    {
        // Each call of the returned factory makes a new default processor, and the token is not
        // used.
        return () => BufferedProtoColumnProcessor.CreateDefaultProcessor();
    }
}
