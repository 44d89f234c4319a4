using System.Collections.Generic;
using System.Threading;
using Morph.DataDrivers.Excel.Import;
using Morph.FSContracts;

/// <summary>
/// The reader members under the names WorksheetReaderBase gives them.
/// </summary>
internal sealed partial class SheetReader
{
    IRange WorksheetReaderBase.ReadUsedRange(CancellationToken cancellationToken) => GetContentRange(cancellationToken);

    IRange WorksheetReaderBase.ReadDatasetFromSource(NamedValue source, CancellationToken cancellationToken) => ResolveRange(source, cancellationToken);

    void WorksheetReaderBase.FillColumns(IRange range, WorksheetReaderOptions options, IProtoColumn[] columns, CancellationToken cancellationToken) => ReadColumns(range, options, columns, cancellationToken);

    Dictionary<int, int> WorksheetReaderBase.GetColumnWidths(CancellationToken cancellationToken) => GetRowHeights(cancellationToken);

    Dictionary<int, string> WorksheetReaderBase.GetColumnHeaders(IRange range, CancellationToken cancellationToken) => GetSharedStringMap(range, cancellationToken);
}
