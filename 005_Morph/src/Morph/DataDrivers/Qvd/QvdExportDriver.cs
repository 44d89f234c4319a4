using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using Morph.CSContracts.Util;
using Morph.DataServices.Aux.Utils;
using Morph.FSContracts;

namespace Morph.DataDrivers.Qvd;

/// <summary>
/// Writes a dataset to a QlikView data file (.qvd): the XML table header (the element names of
/// <see cref="QvdConstants"/>), ended by a zero byte, then the symbol table of each field (a type
/// byte per symbol, as <see cref="QvdType"/> tells), then the index table: one record of
/// RecordByteSize bytes per row, in which each field's symbol index, less its Bias, takes BitWidth
/// bits from BitOffset on (the record read as a little-endian number, as QvdLowLevelHelper reads
/// it). The fields are measured by <see cref="QvdFieldInfo"/>: a field with Nothing gets the Bias
/// -2, so that a stored 0 reads back as no symbol (a null).
/// </summary>
public class QvdExportDriver
{
    private readonly string fileName;
    private readonly QvdExportDriverOptions options;
    private readonly Dataset dataset;
    private readonly CancellationToken cancellationToken;

    public QvdExportDriver(string fileName, QvdExportDriverOptions options, Dataset dataset, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new Exception("File name undefined");
        }
        this.fileName = fileName;
        this.options = options;
        this.dataset = dataset ?? throw new ArgumentNullException(nameof(dataset));
        this.cancellationToken = cancellationToken;
    }

    /// <summary>
    /// Exports the fields to a new file (an existing one is overwritten) as the table tableName;
    /// projectPath is recorded as the document that created the file.
    /// </summary>
    public static void RunQuickExport(string fileName, Field[] fields, string tableName, string projectPath, CancellationToken cancellationToken)
    {
        new QvdExportDriver(fileName, new QvdExportDriverOptions(tableName, projectPath), new Dataset(fields), cancellationToken).Export();
    }

    /// <summary>
    /// The value a cell is stored as in a symbol table: a string for text and errors, an Int32 for
    /// a whole number in the Int32 range, a Double for any other number, a Boolean for a logical
    /// value; null for Nothing, which is no symbol.
    /// </summary>
    public static object CellToQlikViewType(Cell cell)
    {
        switch (cell)
        {
            case Cell.Text t:
                return t.Item;
            case Cell.Number n:
                decimal d = n.Item;
                if (decimal.Truncate(d) == d && d >= int.MinValue && d <= int.MaxValue)
                {
                    return (int)d;
                }
                return (double)d;
            case Cell.Boolean b:
                return b.Item;
            case Cell.Error e:
                return e.Item;
            default:
                return null;
        }
    }

    public void Export()
    {
        cancellationToken.ThrowIfCancellationRequested();
        var fields = new QvdFieldInfo[dataset.Width];
        for (int i = 0; i < fields.Length; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            fields[i] = new QvdFieldInfo(dataset.Fields[i]);
        }
        FileSystemUtil.ExportThroughTempFile(fileName, options.FileExistsOption, cancellationToken, delegate (string f)
        {
            using var stream = new FileStream(f, FileMode.Create, FileAccess.Write);
            WriteFile(stream, fields);
        });
    }

    private void WriteFile(Stream stream, QvdFieldInfo[] fields)
    {
        int rowCount = dataset.Length;
        var offsets = new long[fields.Length];
        var lengths = new long[fields.Length];
        var bitOffsets = new int[fields.Length];
        long symbolsLength = 0;
        int bitCount = 0;
        for (int i = 0; i < fields.Length; i++)
        {
            offsets[i] = symbolsLength;
            lengths[i] = SymbolTableLength(fields[i]);
            symbolsLength += lengths[i];
            bitOffsets[i] = bitCount;
            bitCount += fields[i].BitWidth();
        }
        // Whole bytes per record; the reader takes four bytes at the first byte of an index, so a
        // record is at least that long when it holds any bits.
        int recordByteSize = (bitCount + 7) / 8;

        WriteHeader(stream, fields, offsets, lengths, bitOffsets, recordByteSize, rowCount, symbolsLength);
        stream.WriteByte(0);

        var writer = new BinaryWriter(stream, Encoding.UTF8, true);
        for (int i = 0; i < fields.Length; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            foreach (Cell symbol in Symbols(fields[i]))
            {
                WriteSymbol(writer, CellToQlikViewType(symbol));
            }
        }
        writer.Flush();
        WriteRecords(stream, fields, bitOffsets, recordByteSize, rowCount);
    }

    /// <summary>
    /// The symbols of a field in index order: entry 0 of a vocabulary (compressed or constant
    /// column) is Nothing and no symbol.
    /// </summary>
    private static Cell[] Symbols(QvdFieldInfo field)
    {
        Cell[] vocabulary = field.Vocabulary();
        return vocabulary.Length <= 1 ? Array.Empty<Cell>() : vocabulary[1..];
    }

    /// <summary>
    /// The bytes of a field's symbols: ByteSize, which counts the vocabulary from entry 1.
    /// </summary>
    private static long SymbolTableLength(QvdFieldInfo field)
    {
        return field.ByteSize();
    }

    private static void WriteSymbol(BinaryWriter writer, object value)
    {
        switch (value)
        {
            case string s:
                writer.Write((byte)QvdType.Text);
                writer.Write(Encoding.UTF8.GetBytes(s));
                writer.Write((byte)0);
                break;
            case int i:
                writer.Write((byte)QvdType.Int);
                writer.Write(i);
                break;
            case bool b:
                // QlikView's true is -1.
                writer.Write((byte)QvdType.Int);
                writer.Write(b ? -1 : 0);
                break;
            case double d:
                writer.Write((byte)QvdType.Double);
                writer.Write(d);
                break;
        }
    }

    /// <summary>
    /// One record per row: the stored value of a field is its symbol index less the Bias, so with
    /// the Bias -2 a Nothing row stores 0 and the first symbol 2.
    /// </summary>
    private void WriteRecords(Stream stream, QvdFieldInfo[] fields, int[] bitOffsets, int recordByteSize, int rowCount)
    {
        if (recordByteSize == 0 || rowCount == 0)
        {
            return;
        }
        const int batchRows = 4096;
        var buffer = new byte[recordByteSize * batchRows];
        for (int start = 0; start < rowCount; start += batchRows)
        {
            cancellationToken.ThrowIfCancellationRequested();
            int count = Math.Min(batchRows, rowCount - start);
            Array.Clear(buffer, 0, count * recordByteSize);
            for (int f = 0; f < fields.Length; f++)
            {
                QvdFieldInfo field = fields[f];
                int width = field.BitWidth();
                if (width == 0)
                {
                    continue;
                }
                int bias = field.GetSpecialOffset();
                for (int row = 0; row < count; row++)
                {
                    int stored;
                    if (field.IsConstant())
                    {
                        stored = -bias;
                        if (field.HasNothing()) stored = 0;
                    }
                    else
                    {
                        int vocabularyIndex = field.BitVector()[start + row];
                        stored = vocabularyIndex == 0 ? 0 : vocabularyIndex - 1 - bias;
                    }
                    PutBits(buffer, row * recordByteSize, bitOffsets[f], width, (uint)stored);
                }
            }
            stream.Write(buffer, 0, count * recordByteSize);
        }
    }

    private static void PutBits(byte[] buffer, int recordStart, int bitOffset, int width, uint value)
    {
        for (int bit = 0; bit < width; bit++)
        {
            if ((value & (1u << bit)) != 0)
            {
                int position = bitOffset + bit;
                buffer[recordStart + (position >> 3)] |= (byte)(1 << (position & 7));
            }
        }
    }

    private void WriteHeader(Stream stream, QvdFieldInfo[] fields, long[] offsets, long[] lengths, int[] bitOffsets, int recordByteSize, int rowCount, long symbolsLength)
    {
        var settings = new XmlWriterSettings
        {
            Encoding = new UTF8Encoding(false),
            Indent = true,
            NewLineChars = "\r\n",
            CloseOutput = false
        };
        using (var xml = XmlWriter.Create(stream, settings))
        {
            xml.WriteStartDocument(true);
            xml.WriteStartElement(QvdConstants.xmlQvdTableHeader);
            xml.WriteElementString(QvdConstants.xmlCreatedBy, options.ProjectFilePath ?? string.Empty);
            xml.WriteElementString("CreateUtcTime", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            xml.WriteElementString(QvdConstants.xmlTagTableName, options.TableName);
            xml.WriteStartElement("Fields");
            for (int i = 0; i < fields.Length; i++)
            {
                QvdFieldInfo field = fields[i];
                xml.WriteStartElement(QvdConstants.xmlTagQvdFieldHeaders);
                xml.WriteElementString(QvdConstants.QVD_XML_HEADER_FIELDNAME, field.FieldName());
                xml.WriteElementString(QvdConstants.xmlTagBitOffset, Invariant(bitOffsets[i]));
                xml.WriteElementString(QvdConstants.xmlTagBitWidth, Invariant(field.BitWidth()));
                xml.WriteElementString(QvdConstants.xmlTagBias, Invariant(field.GetSpecialOffset()));
                xml.WriteStartElement(QvdConstants.xmlTagNumberFormat);
                xml.WriteElementString(QvdConstants.xmlTagType, "UNKNOWN");
                xml.WriteElementString("nDec", "0");
                xml.WriteElementString("UseThou", "0");
                xml.WriteElementString(QvdConstants.xmlTagFormat, string.Empty);
                xml.WriteEndElement();
                xml.WriteElementString(QvdConstants.xmlNoOfSymbols, Invariant(Symbols(field).Length));
                xml.WriteElementString(QvdConstants.xmlTagOffset, Invariant(offsets[i]));
                xml.WriteElementString(QvdConstants.xmlTagLength, Invariant(lengths[i]));
                xml.WriteElementString(QvdConstants.xmlTagComment, string.Empty);
                xml.WriteStartElement(QvdConstants.xmlTagTags);
                xml.WriteEndElement();
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
            xml.WriteElementString("Compression", string.Empty);
            xml.WriteElementString(QvdConstants.xmlRecordByteSize, Invariant(recordByteSize));
            xml.WriteElementString(QvdConstants.xmlTagNoOfRecords, Invariant(rowCount));
            xml.WriteElementString(QvdConstants.xmlTagOffset, Invariant(symbolsLength));
            xml.WriteElementString(QvdConstants.xmlTagLength, Invariant((long)recordByteSize * rowCount));
            xml.WriteElementString(QvdConstants.xmlTagComment, string.Empty);
            xml.WriteEndElement();
            xml.WriteEndDocument();
        }
        stream.Write(Encoding.ASCII.GetBytes("\r\n"));
    }

    private static string Invariant(long value) => value.ToString(CultureInfo.InvariantCulture);
}
