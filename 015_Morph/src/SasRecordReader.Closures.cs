using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Engine.Sas;
using Part = ComparisonHelpers.Part;
using LookupEntry = ComparisonHelpers.LookupEntry;
using Handle = ComparisonHelpers.Handle;
using Cell2 = ComparisonHelpers.Cell2;
using Element = ComparisonHelpers.Element;
using ByteSliceSpec = ComparisonHelpers.ByteSliceSpec;
using Datum = ComparisonHelpers.Datum;

/// <summary>
/// The parsing steps of the reader: the slice results that put bytes into the machine's order, and
/// the closures that read subheader pointers, subheaders, column name pointers and column attributes
/// out of a page (SAS7BDAT layout; integers are IntegerLength bytes wide, 4 or 8).
/// </summary>
internal static partial class SasRecordReader
{
    /// <summary>Reads a signed integer of the given width (1, 2, 4 or 8 bytes) at offset, in the file's byte order.</summary>
    private static long ReadInteger(SasFile file, byte[] data, int offset, int width)
    {
        byte[] bytes = SasRecordReader.ReadArraySlice<byte>(file, data, offset, width);
        if (bytes.Length < width)
        {
            throw new IndexOutOfRangeException();
        }
        switch (width)
        {
            case 1:
                return bytes[0];
            case 2:
                return BitConverter.ToInt16(bytes, 0);
            case 4:
                return BitConverter.ToInt32(bytes, 0);
            default:
                return BitConverter.ToInt64(bytes, 0);
        }
    }

    internal sealed partial class ByteArrayThunk
    {
        public override byte[] Invoke(ByteSliceSpec spec)
        {
            return spec.ToMachineOrder(this.Data);
        }
    }

    internal sealed partial class ByteArrayResult
    {
        public override byte[] Invoke(ByteSliceSpec spec)
        {
            return spec.ToMachineOrder(this.Data);
        }
    }

    internal sealed partial class GenericArrayResult<T0>
    {
        public override T0[] Invoke(ByteSliceSpec spec)
        {
            return spec.ToMachineOrder(this.Items);
        }
    }

    internal sealed partial class RecordHeaderParser
    {
        /// <summary>
        /// One subheader pointer: the subheader's offset in the page and its length (one integer
        /// each), then its compression flag and its type (one byte each).
        /// </summary>
        public override Handle Invoke(byte[] window)
        {
            int width = this.Source.Header.IntegerLength;
            int offset = (int)SasRecordReader.ReadInteger(this.Source, window, 0, width);
            int length = (int)SasRecordReader.ReadInteger(this.Source, window, width, width);
            return new Handle(offset, length, window[2 * width], window[2 * width + 1]);
        }
    }

    internal sealed partial class RecordBuilder
    {
        /// <summary>
        /// Reads the subheader a pointer points at. An empty or truncated one (flag 1) is skipped; a
        /// packed row (flag 4, type 1) is kept with its page; any other is known by its signature.
        /// </summary>
        public override Datum Invoke(Handle handle)
        {
            if (handle.Length == 0 || handle.Compression == 1)
            {
                return Datum.Unknown;
            }
            if (handle.Compression == 4 && handle.SubheaderType == 1)
            {
                return new Datum.PairDatum(handle, this.Data);
            }
            SasFile file = this.Source;
            int width = file.Header.IntegerLength;
            byte[] block = SasRecordReader.CopySlice(this.Data, handle.Offset, handle.Length);
            LookupEntry kind;
            if (!SasRecordReader.KindByTag.TryGetValue(SasRecordReader.CopySlice(block, 0, width), out kind)
                && !SasRecordReader.KindByTag.TryGetValue(SasRecordReader.CopySlice(block, 0, 4), out kind))
            {
                return Datum.Unknown;
            }
            switch (kind.Tag)
            {
                case 0:
                    return new Datum.RecordDatum(
                        (int)SasRecordReader.ReadInteger(file, block, width * LayoutConstants.LayoutValue55(), width),
                        (int)SasRecordReader.ReadInteger(file, block, width * LayoutConstants.LayoutValue56(), width),
                        (short)SasRecordReader.ReadInteger(file, block, width * LayoutConstants.LayoutValue57(), width),
                        (short)SasRecordReader.ReadInteger(file, block, width * LayoutConstants.LayoutValue58(), width),
                        (int)SasRecordReader.ReadInteger(file, block, width * LayoutConstants.LayoutValue59(), width),
                        (int)SasRecordReader.ReadInteger(file, block, width * LayoutConstants.LayoutValue54(), width));
                case 1:
                    return new Datum.NumberDatum((int)SasRecordReader.ReadInteger(file, block, width, width));
                case 2:
                    return Datum.Counts;
                case 3:
                    return new Datum.DigestDatum(block);
                case 4:
                {
                    // Name pointers follow the signature and 8 bytes; 12 more bytes close the block.
                    int count = Math.Max(0, (handle.Length - 2 * width - 12) / 8);
                    return new Datum.SeqDatum(ListModule.Initialize<Part>(count, new SasRecordReader.RecordFactory(file, this.Data, handle.Offset + width + 8)));
                }
                case 5:
                {
                    // Attribute entries follow the signature and 8 bytes, IntegerLength + 8 bytes each.
                    int count = Math.Max(0, (handle.Length - 2 * width - 12) / (width + 8));
                    return new Datum.ListDatum(ListModule.Initialize<Cell2>(count, new SasRecordReader.IndexedEntryFactory(file, this.Data, handle.Offset + width + 8, width + 8)));
                }
                case 6:
                {
                    int start = 3 * width;
                    return new Datum.RefDatum(new Element(
                        (short)SasRecordReader.ReadInteger(file, block, start + LayoutConstants.LayoutValue72(), 2),
                        (short)SasRecordReader.ReadInteger(file, block, start + LayoutConstants.LayoutValue74(), 2),
                        (short)SasRecordReader.ReadInteger(file, block, start + LayoutConstants.LayoutValue76(), 2),
                        (short)SasRecordReader.ReadInteger(file, block, start + LayoutConstants.LayoutValue78(), 2),
                        (short)SasRecordReader.ReadInteger(file, block, start + LayoutConstants.LayoutValue80(), 2),
                        (short)SasRecordReader.ReadInteger(file, block, start + LayoutConstants.LayoutValue82(), 2)));
                }
                default:
                    return Datum.ColumnListing;
            }
        }
    }

    internal sealed partial class RecordFactory
    {
        /// <summary>The index-th column name pointer: text block, offset and length, 8 bytes each entry.</summary>
        public override Part Invoke(int index)
        {
            int at = this.Offset + index * 8;
            return new Part(
                (short)SasRecordReader.ReadInteger(this.Source, this.Payload, at, 2),
                (short)SasRecordReader.ReadInteger(this.Source, this.Payload, at + 2, 2),
                (short)SasRecordReader.ReadInteger(this.Source, this.Payload, at + 4, 2));
        }
    }

    internal sealed partial class IndexedEntryFactory
    {
        /// <summary>
        /// The index-th column's attributes, Length bytes each entry: its offset in the row (one
        /// integer), its width (4 bytes), a name flag (2 bytes) and its type (1 number, 2 text).
        /// </summary>
        public override Cell2 Invoke(int index)
        {
            int width = this.Source.Header.IntegerLength;
            int at = this.Start + index * this.Length;
            int offset = (int)SasRecordReader.ReadInteger(this.Source, this.Data, at, width);
            int columnWidth = (int)SasRecordReader.ReadInteger(this.Source, this.Data, at + width, 4);
            byte type = this.Data[at + width + 6];
            return new Cell2(columnWidth, offset, type);
        }
    }
}
