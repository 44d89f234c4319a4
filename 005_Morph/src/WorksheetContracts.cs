/*
 * Declares contracts for reading spreadsheet data: a worksheet reader, sheet catalog entries, a
 * row-reading sheet source, a range type and a set of namespace and relationship names. A reader
 * first yields an IRange from ReadUsedRange or ReadDatasetFromSource, which FillColumns and
 * GetColumnHeaders then take. A sheet source likewise returns a CellPositionRange from
 * OpenRowReader for ReadRange to consume. Both reader contracts extend IDisposable so they can be
 * disposed after reading.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Morph.DataDrivers.Excel.Import;
using Morph.DataDrivers.Excel.Import.Model;
using Morph.FSContracts;

internal interface WorksheetReaderBase : IDisposable
{
    IRange ReadUsedRange(CancellationToken cancellationToken);
    IRange ReadDatasetFromSource(NamedValue source, CancellationToken cancellationToken);
    void FillColumns(IRange range, WorksheetReaderOptions options, IProtoColumn[] columns, CancellationToken cancellationToken);
    Dictionary<int, int> GetColumnWidths(CancellationToken cancellationToken);
    Dictionary<int, string> GetColumnHeaders(IRange range, CancellationToken cancellationToken);
}

internal interface ISheetInfo
{
    string Name();
}

internal interface CatalogDefinition : ISheetInfo
{
    string RelationId();
    int SheetId();
    bool IsVisible();
    SheetState State();
}

internal interface ISheetSource : IDisposable
{
    ValueRecord GetHeader(CancellationToken cancellationToken);
    CellPositionRange OpenRowReader(CancellationToken cancellationToken);
    void ReadRange(CellPositionRange range, WorksheetReaderOptions options, IProtoColumn[] columns, CancellationToken cancellationToken);
}

internal interface IRange
{
    bool IsFinite();
    bool IsInverted();
    int StartRow();
    int RowSpan();
    ulong ColumnSpan();
    /// <summary>
    /// Each of these returns an IRange, so range adjustments can be chained.
    /// </summary>
    IRange ToFromOrigin();
    IRange ExtendEndColumn(uint columns);
    IRange ClampEndColumn();
    IRange Clone();
}

internal interface MatchCriteria
{
    string SharedStringsTableNamespace { get; }
    string TableNamespace { get; }
    string SharedStringsTableRelationship { get; }
    string WorksheetRelationship { get; }
    string CommentsRelationship { get; }
    string ChartSheetRelationship { get; }
    string DialogSheetRelationship { get; }
    string MacroSheetRelationship { get; }
    string IntMacroSheetRelationship { get; }
    string TableRelationship { get; }
}

internal partial struct ResourceEntry
{
    /// <summary>
    /// Holds a three-part number as unsigned 16-bit Major, Minor and Build fields.
    /// </summary>
    public ushort Major;
    public ushort Minor;
    public ushort Build;
}
