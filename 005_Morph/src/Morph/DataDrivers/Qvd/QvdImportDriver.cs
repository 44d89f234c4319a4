using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.DataDrivers.Qvd;

/// <summary>
/// Reads a QlikView data file (.qvd): the XML table header (read by <see cref="QvdMetadataLoader"/>,
/// ended by a zero byte), then each field's symbol table at the field's Offset past that byte (read
/// by <see cref="QvdColumnVocabulary"/>: slot 0 is no symbol, the symbols follow from slot 1), then
/// the index table at the header's Offset: one record of RecordByteSize bytes per row, in which a
/// field's BitWidth bits from its BitOffset on (the record read as a little-endian number), plus the
/// field's Bias, give the row's symbol number; a negative one is a null.
/// In the data mode a file gives one column per chosen field (all fields when none are named, in
/// the file's order; else in the order named), with at most topRows rows when topRows is above 0;
/// in the metadata mode it gives the header's elements under the column names the action lists.
/// </summary>
public sealed class QvdImportDriver
{
    private readonly ImportQvdMode mode;
    private readonly bool importFileMetadata;
    private readonly bool importColumnMetadata;
    private readonly string path;
    private readonly int topRows;
    private readonly string[] columns;
    private readonly CancellationToken cancellationToken;

    /// <summary>The file metadata columns, as 004 ImportQlikViewAction names them.</summary>
    private static readonly string[] FileMetadataColumns =
        { "DocumentName", "DocumentGuid", "DocumentGuidMD5", "DocText", "UserName", "CreateUtcTime", "ModifyUtcTime" };

    /// <summary>The column metadata columns, as 004 ImportQlikViewAction names them.</summary>
    private static readonly string[] ColumnMetadataColumns =
    {
        "FieldName", "FieldTags", "Comment", "InternalType", "InternalFlags", "Counter", "NoOfSymbols",
        "NumberFormat_Type", "NumberFormat_nDec", "NumberFormat_UseThou", "NumberFormat_Fmt", "NumberFormat_Dec", "NumberFormat_Thou"
    };

    /// <summary>
    /// topRows of 0 (or less) reads every row; an empty (or null) columns array reads every field.
    /// </summary>
    public QvdImportDriver(ImportQvdMode mode, bool importFileMetadata, bool importColumnMetadata, string path, int topRows, string[] columns)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("File name undefined", nameof(path));
        }
        this.mode = mode;
        this.importFileMetadata = importFileMetadata;
        this.importColumnMetadata = importColumnMetadata;
        this.path = path;
        this.topRows = topRows;
        this.columns = columns ?? Array.Empty<string>();
    }

    /// <summary>Every row of the file's data; the columns are given to LoadDataset(string[]).</summary>
    public QvdImportDriver(string path, CancellationToken cancellationToken)
        : this(ImportQvdMode.ImportData, false, false, path, 0, Array.Empty<string>())
    {
        this.cancellationToken = cancellationToken;
    }

    /// <summary>The named fields (all when none are named) of the file, with the token given to the constructor.</summary>
    public Field[] LoadDataset(string[] columnsToLoad)
    {
        return new QvdImportDriver(mode, importFileMetadata, importColumnMetadata, path, topRows, columnsToLoad)
            .LoadDataset(0, cancellationToken);
    }

    /// <summary>
    /// The file's columns. rowsAlreadyImported, the rows earlier files of the same step gave, counts
    /// against the model's row limit (FieldModule.MaxRows) with the rows this file adds.
    /// </summary>
    public Field[] LoadDataset(int rowsAlreadyImported, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var loader = new QvdMetadataLoader();
        var metadata = loader.ReadMetadataAsync(path, token).GetAwaiter().GetResult();
        if (mode == ImportQvdMode.ImportMetadata)
        {
            return LoadMetadata(loader.GetHeaderXml(), metadata);
        }

        int rowCount = loader.GetRecordCount();
        if (topRows > 0 && topRows < rowCount)
        {
            rowCount = topRows;
        }
        if ((long)rowsAlreadyImported + rowCount > FieldModule.MaxRows)
        {
            throw new Exception(string.Format(Localizer.Localize("MaximumDatasetSize"), (long)rowsAlreadyImported + rowCount, FieldModule.MaxRows));
        }

        var chosen = ChooseFields(loader.GetFields(), metadata);
        long dataStart = metadata.HeaderLength + 1L;
        using var stream = FileSystemUtil.OpenFileForImport(path);
        foreach (var field in chosen)
        {
            token.ThrowIfCancellationRequested();
            ReadVocabulary(stream, dataStart, field, token);
        }

        var rows = ReadRows(stream, dataStart + metadata.Offset, loader.GetRecordByteSize(), rowCount, chosen, token);
        var result = new Field[chosen.Count];
        for (int i = 0; i < chosen.Count; i++)
        {
            string name = chosen[i].FieldMetadata().SanitizedFieldName;
            result[i] = new Field(name, Compression.compressCells(token, rows[i]), new MetaColumn(name, chosen[i].GetColumnFormat()));
        }
        return result;
    }

    /// <summary>
    /// The fields to read: all of them in the file's order, or those named, in the order named; a
    /// name is looked up as the column is shown (sanitized) and as the file has it.
    /// </summary>
    private List<QvdColumnVocabulary> ChooseFields(List<QvdColumnVocabulary> fields, QvdFileMetadata metadata)
    {
        if (columns.Length == 0)
        {
            return fields;
        }
        var chosen = new List<QvdColumnVocabulary>(columns.Length);
        foreach (string name in columns)
        {
            var field = fields.FirstOrDefault(f => string.Equals(f.FieldMetadata().SanitizedFieldName, name, StringComparison.Ordinal))
                ?? fields.FirstOrDefault(f => string.Equals(f.GetFieldName(), name, StringComparison.Ordinal))
                ?? fields.FirstOrDefault(f => string.Equals(f.FieldMetadata().SanitizedFieldName, name, StringComparison.OrdinalIgnoreCase));
            if (field == null)
            {
                throw new Exception(string.Format(Localizer.Localize("Column '{0}' not found in the QVD file '{1}'"), name, Path.GetFileName(path)));
            }
            if (!chosen.Contains(field))
            {
                chosen.Add(field);
            }
        }
        return chosen;
    }

    /// <summary>Reads a field's symbol table, from memory or, when too long for one buffer, from the stream.</summary>
    private static void ReadVocabulary(FileStream stream, long dataStart, QvdColumnVocabulary field, CancellationToken token)
    {
        stream.Seek(dataStart + field.GetOffset(), SeekOrigin.Begin);
        if (field.IsLengthLarge())
        {
            field.ReadVocabFromStream(stream, token);
            return;
        }
        var buffer = new byte[(int)field.GetLength()];
        stream.ReadExactly(buffer, 0, buffer.Length);
        field.ScanVocab(buffer, 0, token);
    }

    /// <summary>
    /// The cells of the chosen fields, row by row from the index table: the bytes from a field's
    /// start byte to its end byte, as a little-endian number, shifted by the bit offset within the
    /// start byte and cut to the bit width, plus the Bias, are the symbol number (slot number + 1 in
    /// the vocabulary); a negative number is Nothing.
    /// </summary>
    private static Cell[][] ReadRows(FileStream stream, long tableStart, int recordByteSize, int rowCount,
        List<QvdColumnVocabulary> fields, CancellationToken token)
    {
        var rows = new Cell[fields.Count][];
        for (int f = 0; f < fields.Count; f++)
        {
            rows[f] = new Cell[rowCount];
        }
        if (rowCount == 0)
        {
            return rows;
        }
        if (recordByteSize <= 0)
        {
            // No field takes a bit: every row holds each field's symbol number Bias.
            for (int f = 0; f < fields.Count; f++)
            {
                Array.Fill(rows[f], SymbolCell(fields[f], 0));
            }
            return rows;
        }

        stream.Seek(tableStart, SeekOrigin.Begin);
        int batchRows = Math.Max(1, (1 << 20) / recordByteSize);
        var buffer = new byte[(long)recordByteSize * Math.Min(batchRows, rowCount)];
        for (int start = 0; start < rowCount; start += batchRows)
        {
            token.ThrowIfCancellationRequested();
            int count = Math.Min(batchRows, rowCount - start);
            int length = count * recordByteSize;
            int read = stream.ReadAtLeast(buffer.AsSpan(0, length), length, false);
            if (read < length)
            {
                throw new Exception(Localizer.Localize("The QVD file ends before its last record"));
            }
            for (int f = 0; f < fields.Count; f++)
            {
                var field = fields[f];
                var cells = rows[f];
                int width = field.GetBitWidth();
                int startByte = field.GetStartByte();
                int endByte = field.GetEndByte();
                int shift = field.GetBitOffset() & 7;
                ulong mask = width >= 64 ? ulong.MaxValue : (1UL << width) - 1;
                if (endByte >= recordByteSize && width > 0)
                {
                    throw new Exception(string.Format(Localizer.Localize("Field '{0}' in QVD file lies outside its record"), field.GetFieldName()));
                }
                for (int row = 0; row < count; row++)
                {
                    long bits = 0;
                    if (width > 0)
                    {
                        int recordStart = row * recordByteSize;
                        ulong value = 0;
                        for (int b = endByte; b >= startByte; b--)
                        {
                            value = (value << 8) | buffer[recordStart + b];
                        }
                        bits = (long)((value >> shift) & mask);
                    }
                    cells[start + row] = SymbolCell(field, bits);
                }
            }
        }
        return rows;
    }

    private static Cell SymbolCell(QvdColumnVocabulary field, long bits)
    {
        long symbol = bits + field.GetBias();
        if (symbol < 0)
        {
            return Cell.Nothing;
        }
        if (symbol + 1 >= field.cells.Length)
        {
            throw new Exception(string.Format(Localizer.Localize("Field '{0}' in QVD file refers to a symbol it has not ({1})"), field.GetFieldName(), symbol));
        }
        return field.cells[symbol + 1];
    }

    /// <summary>
    /// The metadata mode: the file metadata columns take the table header's element of their name
    /// (one row), the column metadata columns the field header's element of their name (one row a
    /// field): FieldTags its Tags' strings joined by commas, NumberFormat_X its NumberFormat's
    /// element X. A name whose element the header has not gives an empty cell; a value that reads
    /// as a number is a number. With both, each field's row carries the file's values too.
    /// </summary>
    private Field[] LoadMetadata(XDocument header, QvdFileMetadata metadata)
    {
        var tableHeader = header.Root;
        var names = new List<string>();
        var rows = new List<Cell[]>();
        Cell[] fileRow = importFileMetadata
            ? FileMetadataColumns.Select(n => MetadataCell(tableHeader?.Element(n)?.Value)).ToArray()
            : Array.Empty<Cell>();
        if (importFileMetadata)
        {
            names.AddRange(FileMetadataColumns);
        }
        if (importColumnMetadata)
        {
            names.AddRange(ColumnMetadataColumns);
            var fieldHeaders = header.Descendants(QvdConstants.xmlTagQvdFieldHeaders).ToList();
            for (int i = 0; i < fieldHeaders.Count; i++)
            {
                var fieldHeader = fieldHeaders[i];
                var fieldMetadata = i < metadata.FieldMetadata.Count ? metadata.FieldMetadata[i] : null;
                var row = fileRow.Concat(ColumnMetadataColumns.Select(n => MetadataCell(ColumnMetadataValue(fieldHeader, fieldMetadata, n))));
                rows.Add(row.ToArray());
            }
        }
        else if (importFileMetadata)
        {
            rows.Add(fileRow);
        }

        var fields = new Field[names.Count];
        for (int c = 0; c < names.Count; c++)
        {
            var cells = rows.Select(r => r[c]).ToArray();
            fields[c] = new Field(names[c], new UncompressedColumn(cells));
        }
        return fields;
    }

    private static string ColumnMetadataValue(XElement fieldHeader, QvdFieldMetadata fieldMetadata, string name)
    {
        switch (name)
        {
            case "FieldName":
                return fieldMetadata?.FieldName ?? fieldHeader.Element(QvdConstants.QVD_XML_HEADER_FIELDNAME)?.Value;
            case "FieldTags":
                return fieldMetadata?.Tags;
        }
        const string numberFormat = "NumberFormat_";
        if (name.StartsWith(numberFormat, StringComparison.Ordinal))
        {
            return fieldHeader.Element(QvdConstants.xmlTagNumberFormat)?.Element(name.Substring(numberFormat.Length))?.Value;
        }
        return fieldHeader.Element(name)?.Value;
    }

    private static Cell MetadataCell(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return Cell.Nothing;
        }
        if (decimal.TryParse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var number))
        {
            return Cell.NewNumber(number);
        }
        return Cell.NewText(value);
    }
}
