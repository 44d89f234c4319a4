/*
 * Reads one worksheet part of a zipped workbook as a forward-only XML stream. It reads the header
 * section once (a properties attribute, a format value and the column widths), scans the cell
 * range, and reads cell values for a span of rows. The entry stream sits behind a 1 MiB prefetch
 * buffer that both the XmlReader and the range reader use. XmlReader cannot rewind, so
 * OpenRowReader and ReadRange run inside a ReaderScope that reopens the entry afterwards;
 * GetHeader does not, and leaves the reader where the header ended. Structural errors raise
 * format, import or system exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Exceptions;
using Morph.DataDrivers.Excel.Import;
using Morph.DataDrivers.Excel.Import.Model;
using Morph.DataDrivers.Excel.Import.Xml.Worksheet;
using Morph.FSContracts;

internal sealed class ExcelSheetReader : ISheetSource, IDisposable
{
    /// <summary>
    /// The worksheet name in the workbook.
    /// </summary>
    private readonly string _sheetName;

    /// <summary>
    /// The entry's path in the archive.
    /// </summary>
    private readonly string _path;

    /// <summary>
    /// The archive in which the worksheet is stored.
    /// </summary>
    private ZipDocumentStore _document;

    /// <summary>
    /// The shared strings.
    /// </summary>
    private readonly SharedStringsTable _sharedStringsTable;

    /// <summary>
    /// An <see cref="XmlReader"/> instance used for document reading.
    /// </summary>
    private XmlReader _reader;

    /// <summary>
    /// The XmlReader and WorksheetRangeReader both read through this stream, and every Reopen
    /// replaces it together with the reader.
    /// </summary>
    private PrefetchProxyStream _prefetchStream;

    /// <summary>
    /// The highest column number a worksheet can have.
    /// </summary>
    private const int MaxColumnNumber = 16384;

    /// <summary>
    /// The header of the worksheet, read once on demand.
    /// </summary>
    private ValueRecord _header;

    /// <summary>
    /// Creates an new instance of <see cref="ExcelSheetReader"/>
    /// </summary>
    /// <param name="workbookEntry">The archive containing the worksheet part.</param>
    /// <param name="worksheetDef"> A worksheet definition</param>
    /// <param name="sharedStringsTable">The shared strings.</param>
    public ExcelSheetReader(ZipDocumentStore workbookEntry, CatalogDefinition worksheetDef, SharedStringsTable sharedStringsTable)
    {
        if (workbookEntry == null)
        {
            throw new ArgumentNullException(nameof(workbookEntry));
        }

        if (worksheetDef == null)
        {
            throw new ArgumentNullException(nameof(worksheetDef));
        }

        if (sharedStringsTable == null)
        {
            throw new ArgumentNullException(nameof(sharedStringsTable));
        }

        this._sheetName = worksheetDef.GetName();
        this._path = worksheetDef.GetPath();
        this._document = workbookEntry;

        // The entry is opened here, so a new instance holds it open until Dispose or Reopen
        // releases it.
        ZipDocumentStore.ZipEntryStream entryStream = this._document.OpenEntry(EntryPath());
        // 1048576 bytes is a 1 MiB prefetch buffer.
        PrefetchProxyStream stream = new PrefetchProxyStream(entryStream, bufferSize: 1048576);
        this._prefetchStream = stream;
        this._reader = CreateReader(stream);
        this._sharedStringsTable = sharedStringsTable;
    }

    /// <summary>
    /// Gets the worksheet name
    /// </summary>
    /// <returns>The worksheet name in the workbook.</returns>
    public string SheetName()
    {
        return this._sheetName;
    }

    public string EntryPath()
    {
        return this._path;
    }

    public string CurrentPosition()
    {
        return XmlReaderExtensions.DescribeNode(this._reader);
    }

    private static XmlReader CreateReader(Stream stream)
    {
        return XmlReader.Create(stream);
    }

    /// <summary>
    /// Drops the current position and starts again at the beginning of the part. The old stream and
    /// reader are disposed first, so the entry is never open twice. The other fields, including the
    /// cached header, remain valid afterwards.
    /// </summary>
    public void Reopen()
    {
        if (this._prefetchStream != null)
        {
            this._prefetchStream.Dispose();
        }

        if (this._reader != null)
        {
            this._reader.Dispose();
        }

        ZipDocumentStore.ZipEntryStream entryStream = this._document.OpenEntry(EntryPath());
        // As in the constructor, the prefetch wraps the entry stream itself, so disposing it
        // also releases the entry's archive.
        PrefetchProxyStream stream = new PrefetchProxyStream(entryStream, bufferSize: 1048576);
        this._prefetchStream = stream;
        this._reader = CreateReader(stream);
    }

    /// <summary>
    /// The reader is disposed after the stream it reads from, and the null checks let this run in
    /// any state.
    /// </summary>
    public void Dispose()
    {
        this._prefetchStream?.Dispose();
        this._reader?.Dispose();
    }

    /// <summary>
    /// Callers have already matched the element name before calling this, so a mismatch means the
    /// calls are wired wrongly. It is therefore raised as a system failure, not a file error.
    /// </summary>
    private void EnsureStartElement(string localName)
    {
        if (!XmlReaderExtensions.IsElementNamed(this._reader, localName))
        {
            throw new SheetSystemException($"The element '{localName}' was expected.");
        }
    }

    /// <summary>
    /// Unlike EnsureStartElement, a mismatch here comes from the file content, so it is reported as
    /// an ImportException tied to this reader.
    /// </summary>
    private void EnsureStartElementOrBroken(string localName)
    {
        if (!XmlReaderExtensions.IsElementNamed(this._reader, localName))
        {
            throw new ImportException(this, $"The element '{localName}' was expected.");
        }
    }

    private void EnsureEndElement(string localName)
    {
        if (!XmlReaderExtensions.IsEndElementNamed(this._reader, localName))
        {
            throw new ImportException(this, $"The end element of '{localName}' was expected.");
        }
    }

    public ValueRecord GetHeader(CancellationToken ct)
    {
        // The header is parsed on the first call only and cached in _header; later calls return
        // the same object without touching the reader. If parsing throws, nothing is cached.
        return LazyInitializer.EnsureInitialized(ref this._header, () => ReadHeader(ct));
    }

    private ValueRecord ReadHeader(CancellationToken ct)
    {
        // The header must be read starting from the very first node. That holds for a fresh or
        // reopened reader, but not once another call has advanced the reader outside a scope.
        if (this._reader.ReadState != ReadState.Initial)
        {
            throw new SheetSystemException($"{StringResolver.Lookup(-1523360826)}{this._reader.ReadState}{StringResolver.Lookup(-1523374987)}");
        }

        // The first element must be the root, and the next move steps into its first child.
        if (!XmlReaderExtensions.TryMoveToNextElement(this._reader) || this._reader.LocalName != StringResolver.Lookup(-1523370747))
        {
            throw new SheetFormatException(this, StringResolver.Lookup(-1523360917), true);
        }

        if (!XmlReaderExtensions.TryMoveToNextElement(this._reader))
        {
            throw new SheetFormatException(this, StringResolver.Lookup(-1523360967), true);
        }

        string propertiesValue = null;
        double? formatValue = null;
        Dictionary<int, double> columnWidths = null;

        // Walks the root's direct children until reaching the element that starts the cell data. A
        // node deeper than depth 1 means the sibling walk has gone off track. Unknown children are
        // skipped along with their subtrees, and a child that appears twice overwrites the earlier
        // value.
        while (XmlReaderExtensions.MoveToNextSibling(this._reader) && this._reader.LocalName != StringResolver.Lookup(-1523370026))
        {
            if (this._reader.Depth != 1)
            {
                throw new ImportException(this, StringResolver.Lookup(-1523361038));
            }

            string localName = this._reader.LocalName;
            if (localName == StringResolver.Lookup(-1523369962))
            {
                propertiesValue = ReadPropertiesAttribute();
            }
            else if (localName == StringResolver.Lookup(-1523369993))
            {
                formatValue = ReadFormatAttribute();
            }
            else if (localName == StringResolver.Lookup(-1523370013))
            {
                columnWidths = ReadColumnWidths(ct);
            }
            else
            {
                this._reader.Skip();
            }
        }

        // Reaching end of file or the root's end element means the loop never found the data
        // element, so the sheet is rejected. On success the reader is left positioned on that
        // element.
        if (this._reader.EOF || XmlReaderExtensions.IsEndElementNamed(this._reader, StringResolver.Lookup(-1523370747)))
        {
            throw new SheetFormatException(this, StringResolver.Lookup(-1523361111), true);
        }

        return new ValueRecord(propertiesValue, formatValue, columnWidths);
    }

    private string ReadPropertiesAttribute()
    {
        EnsureStartElement(StringResolver.Lookup(-1523369962));
        // GetAttribute returns null when the attribute is absent, so ValueRecord may receive null.
        // Skip then moves past the element and its subtree, so the caller's sibling walk continues
        // after it.
        string value = this._reader.GetAttribute(StringResolver.Lookup(-1523369253));
        this._reader.Skip();
        return value;
    }

    private double? ReadFormatAttribute()
    {
        EnsureStartElement(StringResolver.Lookup(-1523369993));
        string value = this._reader.GetAttribute(StringResolver.Lookup(-1523361156));
        this._reader.Skip();

        // A missing attribute is not an error; it simply leaves the format value null.
        if (value == null)
        {
            return null;
        }

        try
        {
            // Invariant culture keeps '.' as the decimal separator whatever the machine's locale.
            // Any parse failure becomes a FileFormatException that includes the raw text.
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            throw new FileFormatException(StringResolver.Lookup(-1523361178) + value);
        }
    }

    /// <summary>
    /// Reads the custom widths of the columns, keyed by the column number.
    /// </summary>
    private Dictionary<int, double> ReadColumnWidths(CancellationToken ct)
    {
        EnsureStartElement(StringResolver.Lookup(-1523370013));
        Dictionary<int, double> widths = new Dictionary<int, double>();
        XmlReaderExtensions.TryMoveToNextElement(this._reader);

        // Loops over the child elements until the closing tag. Cancellation is checked once per
        // child, so a very long list can be interrupted.
        while (!XmlReaderExtensions.IsEndElementNamed(this._reader, StringResolver.Lookup(-1523370013)) && XmlReaderExtensions.MoveToNextSibling(this._reader))
        {
            ct.ThrowIfCancellationRequested();
            EnsureStartElementOrBroken(StringResolver.Lookup(-1523370978));

            // Only entries whose flag attribute equals the expected text contribute widths.
            bool isCustomWidth = this._reader.GetAttribute(StringResolver.Lookup(-1523370988)) == StringResolver.Lookup(-1523344202);
            // A missing min or max defaults to 0, and a missing width defaults to 0, which stores
            // nothing.
            int min = this._reader.MoveToAttribute(StringResolver.Lookup(-1523371016)) ? this._reader.ReadContentAsInt() : 0;
            int max = this._reader.MoveToAttribute(StringResolver.Lookup(-1523371006)) ? this._reader.ReadContentAsInt() : 0;
            double width = this._reader.MoveToAttribute(StringResolver.Lookup(-1523381216)) ? this._reader.ReadContentAsDouble() : 0d;

            // The span is clamped to 0..16384. Example: min=2, max=4 and width=12.5 with the flag
            // set store 12.5 under keys 2, 3 and 4. An entry with neither min nor max covers only
            // column 0, and min greater than max stores nothing. Overlapping entries overwrite
            // earlier widths.
            int first = Math.Max(min, 0);
            int last = Math.Min(max, MaxColumnNumber);
            for (int column = first; column <= last; column++)
            {
                if (isCustomWidth && width > 0d)
                {
                    widths[column] = width;
                }
            }

            this._reader.Skip();
        }

        // After the loop the reader must be on the closing tag. ReadEndElement consumes it, so the
        // header loop's next sibling move starts after the list.
        EnsureEndElement(StringResolver.Lookup(-1523370013));
        this._reader.ReadEndElement();
        return widths;
    }

    public CellPositionRange OpenRowReader(CancellationToken ct)
    {
        // The scope reopens the reader when the scan ends, even on an exception, so the next
        // ReadRange starts from the beginning.
        using (ReaderScope scope = new ReaderScope(this))
        {
            return WorksheetRangeReader.ScanRange(this._reader, ct);
        }
    }

    /// <summary>
    /// Maps each sheet column (shifted by the offset) to the position of the requested column, or -1.
    /// </summary>
    private static int[] BuildColumnMap(int offset, int[] columnIndexes)
    {
        // When no columns are requested, the map is empty.
        if (columnIndexes == null || columnIndexes.Length == 0)
        {
            return Array.Empty<int>();
        }

        int maxIndex = columnIndexes.Max() + offset;
        if (maxIndex <= 0)
        {
            return Array.Empty<int>();
        }

        // Example: offset 1 and requested columns [2, 0] give maxIndex 3 and the map [-1, 1, -1,
        // 0]. Sheet index 3 feeds position 0 and index 1 feeds position 1. Shifted indexes below
        // zero are left out.
        int[] map = new int[maxIndex + 1];
        map.AsSpan().Fill(-1);

        for (int position = 0; position < columnIndexes.Length; position++)
        {
            int index = columnIndexes[position] + offset;
            if (index >= 0)
            {
                map[index] = position;
            }
        }

        return map;
    }

    public void ReadRange(CellPositionRange range, WorksheetReaderOptions options, IProtoColumn[] protoColumns, CancellationToken ct)
    {
        using (ReaderScope scope = new ReaderScope(this))
        {
            // columnCount is nullable, and a null count compares false here. So only a known count
            // of zero or less returns early; an unknown count still reads.
            int? columnCount = range.GetColumnCount();
            if (columnCount <= 0)
            {
                return;
            }

            int[] columnMap = BuildColumnMap(range.GetStart().Column, options.ColumnIndexes);
            // Strict parsing is on only when conversion errors are set to produce an error.
            bool strictParse = options.FloatingPointConversionErrorOption == FloatingPointConversionErrorOption.ProduceError;

            // A freshly reopened reader has not started yet, so the root is checked here the same
            // way as in ReadHeader. A reader left behind by GetHeader is already past the root.
            if (this._reader.ReadState == ReadState.Initial)
            {
                if (!XmlReaderExtensions.TryMoveToNextElement(this._reader) || this._reader.LocalName != StringResolver.Lookup(-1523370747))
                {
                    throw new SheetFormatException(this, StringResolver.Lookup(-1523360917), true);
                }
            }

            // This is the same element where ReadHeader's loop stops, so after GetHeader the
            // reader is already on it. Otherwise the element is searched for forward, and failing
            // to find it is an import error.
            if (!this._reader.IsStartElement(StringResolver.Lookup(-1523370026), this._reader.NamespaceURI)
                && !this._reader.ReadToFollowing(StringResolver.Lookup(-1523370026), this._reader.NamespaceURI))
            {
                throw new ImportException(this, StringResolver.Lookup(-1523361218));
            }

            WorksheetRangeReader rr = new WorksheetRangeReader(this._reader, this._prefetchStream, this._sharedStringsTable, protoColumns, strictParse);
            // Reads the rows from the range's start row through its end row; the scope then
            // reopens the reader.
            rr.ReadRange(columnMap, range.GetStart().Row, range.GetEnd().Row, ct);
        }
    }

    private sealed class SheetFormatException : FileFormatException
    {
        /// <summary>
        /// Creates a new instance of the <see cref="SheetFormatException"/> class 
        /// with a full information of worksheet scope, position, etc. when it is suitable
        /// </summary>
        /// <param name="worksheetReader">worksheet reader instance, available to produce descriptive messages</param>
        /// <param name="message">the description of the error</param>
        /// <param name="addFileAndPositionInfo">indicator whether the description messages should be injected with the position</param>
        public SheetFormatException(ExcelSheetReader worksheetReader, string message, bool addFileAndPositionInfo)
                          : base(GetExceptionMessage(worksheetReader, message, addFileAndPositionInfo))
        {

        }

        private static string GetExceptionMessage(ExcelSheetReader worksheetReader, string message, bool addFileAndPositionInfo)
        {
            // The message is built from a fixed prefix, the sheet name in quotes and the given
            // text. When requested, the current node description is appended on its own line.
            string exceptionMessage = "Structure error of the worksheet " + worksheetReader.SheetName().InQuotes() + StringResolver.Lookup(-1523360642);
            exceptionMessage += message;

            if (addFileAndPositionInfo)
            {
                exceptionMessage = exceptionMessage.AppendIfNotEndsWith("\n", false);
                exceptionMessage = $"{exceptionMessage}Relative position {worksheetReader.CurrentPosition()}\n";
            }

            return exceptionMessage;
        }
    }

    /// <summary>
    /// Being a struct, the scope needs no heap allocation in the using blocks. Its only effect is
    /// calling Reopen on disposal, and the null check covers a default value.
    /// </summary>
    private struct ReaderScope : IDisposable
    {
        private readonly ExcelSheetReader _worksheetReader;

        public ReaderScope(ExcelSheetReader wr)
        {
            this._worksheetReader = wr;
        }

        public void Dispose()
        {
            this._worksheetReader?.Reopen();
        }
    }

    private sealed class SheetSystemException : SystemFailureException
    {
        /// <summary>
        /// Every system-failure message gets the same resolved prefix.
        /// </summary>
        public SheetSystemException(string message) : base(string.Concat(StringResolver.Lookup(-1523360535), message))
        {
        }
    }
}
