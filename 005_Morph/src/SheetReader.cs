/*
 * Answers range and layout questions for one worksheet and reads its cells into columns, on top of
 * a sheet source it owns and disposes. The content range is worked out once, from the header's
 * dimension when that is finite and wider than one column, otherwise from the source, and then
 * cached; ResolveRange and GetRowHeights both build on it. Cell reads and shared-string lookups
 * are passed on to the source and the result reader.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Morph.DataDrivers.Excel.Import;
using Morph.FSContracts;

/// <summary>
/// Determines worksheet ranges and column widths and reads cell values from a sheet source.
/// </summary>
internal sealed partial class SheetReader : WorksheetReaderBase, IDisposable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SheetReader"/> class.
    /// </summary>
    /// <param name="source">The sheet source.</param>
    /// <param name="resultReader">The result reader.</param>
    /// <param name="catalog">The catalog.</param>
    public SheetReader(ISheetSource source, XmlResultReader resultReader, OfferCatalog catalog)
    {
        this.source = source ?? throw new ArgumentNullException(nameof(source));
        this.resultReader = resultReader ?? throw new ArgumentNullException(nameof(resultReader));
        // The catalog is not null-checked; it is only passed on to the result reader.
        this.catalog = catalog;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        this.source.Dispose();
    }

    /// <summary>
    /// Turns a custom range into a concrete one: a fully unbounded range gives an empty range, a
    /// finite one is cloned, and a partly open one takes its missing start row, start column and
    /// counts from the content range.
    /// </summary>
    private static CellPositionRange ExpandRange(CellPositionRange customRange, CellPositionRange contentRange)
    {
        if (customRange.IsUnbounded())
        {
            return CellPositionRange.CreateEmpty();
        }

        if (!customRange.IsFinite())
        {
            // Nullable.Value throws if the content range lacks a count that the custom range also
            // lacks.
            var rowCount = customRange.GetRowCount() ?? contentRange.GetRowCount().Value;
            var columnCount = customRange.GetColumnCount() ?? contentRange.GetColumnCount().Value;

            var column = customRange.GetStart().HasColumn() ? customRange.GetStart().Column : contentRange.GetStart().Column;
            var row = customRange.GetStart().HasRow() ? customRange.GetStart().Row : contentRange.GetStart().Row;

            return new CellPositionRange(column, row, column + rowCount - 1, row + columnCount - 1);
        }

        return customRange.Clone() as CellPositionRange;
    }

    /// <summary>
    /// Uses the dimension of the sheet when it is usable, otherwise reads the sheet to find the range.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Range of the sheet.</returns>
    public CellPositionRange GetDimensionRange(CancellationToken cancellationToken)
    {
        var dimension = this.source.GetHeader(cancellationToken).GetName();
        var range = dimension != null ? new CellPositionRange(dimension) : null;

        if (range != null && range.IsFinite() && range.GetColumnCount() > 1)
        {
            return range;
        }

        return this.source.OpenRowReader(cancellationToken);
    }

    public IRange GetContentRange(CancellationToken cancellationToken)
    {
        // LazyInitializer caches the first result in contentRange, so the token given on the first
        // call is the one used, and a null result throws InvalidOperationException.
        return LazyInitializer.EnsureInitialized(ref this.contentRange, () => this.GetDimensionRange(cancellationToken));
    }

    public IRange ResolveRange(NamedValue value, CancellationToken cancellationToken)
    {
        var range = value.GetOwner() as CellPositionRange;
        if (range == null)
            throw new ArgumentException(StringResolver.Lookup(-1523361389), nameof(value));

        // Finite ranges are returned as given; only open ones are completed against the content
        // range.
        if (!range.IsFinite())
        {
            var contentRange = this.GetContentRange(cancellationToken) as CellPositionRange;
            range = ExpandRange(range, contentRange);
        }

        return range;
    }

    public void ReadColumns(IRange range, WorksheetReaderOptions options, IProtoColumn[] columns, CancellationToken cancellationToken)
    {
        // Only a CellPositionRange can be read; any other IRange is rejected before the source is
        // touched.
        var r = range is CellPositionRange lr ? lr : throw new ArgumentException(Tokens.WorkSheetRangeIsInvalid, nameof(range));
        this.source.ReadRange(r, options, columns, cancellationToken);
    }

    public Dictionary<int, int> GetRowHeights(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var sheetData = this.source.GetHeader(cancellationToken);

        const double defaultColumnWidthUnits = 9.140625;

        var defaultWidth = sheetData.GetThreshold();
        if (defaultWidth is null || defaultWidth.Value < 0d)
        {
            defaultWidth = defaultColumnWidthUnits;
        }

        // Widths are scaled by 6 and rounded up: the fallback 9.140625 gives 54.84375, stored as
        // 55, and a custom width of 10 gives 60.
        var defaultWidthCh = (int)Math.Ceiling(defaultWidth.Value * 6d);

        var customWidths = sheetData.GetValues();

        var result = new Dictionary<int, int>();

        var range = this.GetContentRange(cancellationToken) as CellPositionRange;

        // Every column of the content range, both ends included, gets an entry; columns without a
        // custom width get the default.
        for (var column = range.GetStart().Column; column <= range.GetEnd().Column; column++)
        {
            if (customWidths != null && customWidths.ContainsKey(column))
            {
                result[column] = (int)Math.Ceiling(customWidths[column] * 6d);
            }
            else
            {
                result[column] = defaultWidthCh;
            }
        }

        return result;
    }

    public Dictionary<int, string> GetSharedStringMap(IRange range, CancellationToken cancellationToken)
    {
        // Shared string lookup is left to the result reader, filtered by this sheet's catalog.
        return this.resultReader.GetFilteredValues(range, this.catalog, cancellationToken);
    }

    readonly ISheetSource source;
    readonly XmlResultReader resultReader;
    readonly OfferCatalog catalog;
    /// <summary>
    /// Filled lazily by GetContentRange and never reset.
    /// </summary>
    CellPositionRange contentRange;
}
