/*
 * Reads a paged binary data file and turns its rows into typed cell values.
 * RecordSequenceGenerator and CancellableRecordGenerator seek the SasFile reader past the header,
 * read PageCount pages of PageLength bytes each, and pass every page to SasFile.ReadSubheader to
 * get a Frame. EntrySequenceFactory then works out where that Frame's rows start and how many
 * there are. ReadEntrySequences spaces the row offsets by a stride, ReadEntries copies each row or
 * expands it with DecompressBlock, and EntryGenerator slices the row per column descriptor and
 * decodes text, numbers and dates. ReadRecords walks a page's subheader pointer table, while the
 * small selector classes pick one Datum or Frame case out for filtering. The static tables are
 * built once in the static constructor, and every page read shares the single reader stream of the
 * SasFile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.Engine.Sas;
using Part = ComparisonHelpers.Part;
using LookupEntry = ComparisonHelpers.LookupEntry;
using Handle = ComparisonHelpers.Handle;
using Frame = ComparisonHelpers.Frame;
using Cell2 = ComparisonHelpers.Cell2;
using DataValue = ComparisonHelpers.DataValue;
using Element = ComparisonHelpers.Element;
using ByteSliceSpec = ComparisonHelpers.ByteSliceSpec;
using ValueKind = ComparisonHelpers.ValueKind;
using Encodings = ComparisonHelpers.Encodings;
using PayloadDescriptor = ComparisonHelpers.PayloadDescriptor;
using Datum = ComparisonHelpers.Datum;
using RecordLayout = ComparisonHelpers.RecordLayout;

internal static partial class SasRecordReader
{
  /// <summary>
  /// Byte form of a lookup string, produced by Encodings.GetBytes and assigned only in the static
  /// constructor.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly byte[] MagicBytes;
  /// <summary>
  /// Single-byte tag with value 51; TagByteB holds the same value in a separate array, so changing
  /// one array's contents leaves the other as it is.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly byte[] TagByteA;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly byte[] TagByteB;
  /// <summary>
  /// Maps byte-string keys to the LookupEntry kind they identify; 28 keys map onto eight kinds, so
  /// several keys share one kind. The F# dict builder compares keys structurally, so a byte array
  /// read from a file with the same contents finds its entry even though it is a different array
  /// object. The dictionary it returns also rejects Add and Remove.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly IDictionary<byte[], LookupEntry> KindByTag;
  /// <summary>
  /// Seven lookup strings kept in written order, because each Cons puts its string in front of the
  /// list built to its right.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly FSharpList<string> LookupNames;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static int CurrentIndex;

  /// <summary>
  /// Runs once, before the first use of any static member; if a lookup or encoding call here
  /// throws, the runtime reports a TypeInitializationException and the class stays unusable for the
  /// rest of the process.
  /// </summary>
  static SasRecordReader()
  {
    SasRecordReader.MagicBytes = Encodings.GetBytes(StringLookup.LookupString(-1667706716));
    SasRecordReader.TagByteA = new byte[1]{ 51 };
    SasRecordReader.TagByteB = new byte[1]{ 51 };
    // The nested Cons calls build the list from the innermost Empty outward, so the pairs appear
    // in written order; each kind receives between two and four keys.
    SasRecordReader.KindByTag = ExtraTopLevelOperators.CreateDictionary<byte[], LookupEntry>(
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706846)), LookupEntry.RowSize),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706835)), LookupEntry.RowSize),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706812)), LookupEntry.RowSize),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706753)), LookupEntry.ColumnSize),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706770)), LookupEntry.ColumnSize),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706495)), LookupEntry.ColumnSize),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706440)), LookupEntry.SubheaderCounts),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706453)), LookupEntry.SubheaderCounts),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706406)), LookupEntry.SubheaderCounts),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706419)), LookupEntry.SubheaderCounts),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706396)), LookupEntry.ColumnText),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706601)), LookupEntry.ColumnText),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706618)), LookupEntry.ColumnText),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706567)), LookupEntry.ColumnText),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706544)), LookupEntry.ColumnName),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706557)), LookupEntry.ColumnName),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706502)), LookupEntry.ColumnAttributes),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706523)), LookupEntry.ColumnAttributes),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706220)), LookupEntry.ColumnAttributes),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706225)), LookupEntry.ColumnAttributes),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706202)), LookupEntry.FormatAndLabel),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706159)), LookupEntry.FormatAndLabel),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706176)), LookupEntry.FormatAndLabel),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706117)), LookupEntry.FormatAndLabel),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706350)), LookupEntry.ColumnList),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706339)), LookupEntry.ColumnList),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706356)), LookupEntry.ColumnList),
      FSharpList<Tuple<byte[], LookupEntry>>.Cons(new Tuple<byte[], LookupEntry>(Encodings.GetBytes(StringLookup.LookupString(-1667706329)), LookupEntry.ColumnList),
      FSharpList<Tuple<byte[], LookupEntry>>.Empty)))))))))))))))))))))))))))));
    SasRecordReader.LookupNames = FSharpList<string>.Cons(StringLookup.LookupString(-1667706274), FSharpList<string>.Cons(StringLookup.LookupString(-1667706296), FSharpList<string>.Cons(StringLookup.LookupString(-1667706251), FSharpList<string>.Cons(StringLookup.LookupString(-1667706266), FSharpList<string>.Cons(StringLookup.LookupString(-1667705965), FSharpList<string>.Cons(StringLookup.LookupString(-1667705954), FSharpList<string>.Cons(StringLookup.LookupString(-1667705973), FSharpList<string>.Empty)))))));
  }

  /// <summary>
  /// Copies length bytes from offset, clamping the range to the array instead of throwing. With a
  /// 10-byte array, offset 8 and length 5: last = 12, end = 9, count = 2, so bytes 8 and 9 come
  /// back. A negative offset starts at 0 but keeps last = offset + length - 1, so offset -3 with
  /// length 5 yields bytes 0 and 1. A zero length or an offset past the end gives count 0 and an
  /// empty array.
  /// </summary>
  internal static byte[] CopySlice(byte[] data, int offset, int length)
  {
    int last = offset + length - 1;
    int start = offset >= 0 ? offset : 0;
    int end = last < data.Length ? last : data.Length - 1;
    int count = end - start + 1 < 0 ? 0 : end - start + 1;
    byte[] slice = new byte[count];
    for (int i = 0; i < count; ++i)
      slice[i] = data[start + i];
    return slice;
  }

  /// <summary>
  /// Does the same clamped copy through ByteSliceThunkFunc: InvokeFast applies data and range, gets
  /// back a ByteArrayThunk holding the copy, then applies that thunk to spec, so the result is
  /// whatever the thunk yields for spec.
  /// </summary>
  internal static byte[] SliceWithRange(byte[] data, ByteSliceSpec spec, int offset, int length)
  {
    return FSharpFunc<byte[], Tuple<int, int>>.InvokeFast<ByteSliceSpec, byte[]>(SasRecordReader.ByteSliceThunkFunc.Instance, data, new Tuple<int, int>(offset, length), spec);
  }

  /// <summary>
  /// Expands one compressed row into a RowLength buffer. Each control byte splits into a command
  /// (high nibble) and a count (low nibble), and commands below 128 also read the following byte as
  /// next. inIndex is the read cursor into the length compressed bytes and outIndex is the write
  /// cursor into output. The unit argument is ignored; callers pass null, the F# unit value.
  /// </summary>
  internal static byte[] DecompressBlock(byte[] page, int offset, int length, RecordLayout layout, Unit unit)
  {
    int outIndex = 0;
    int inIndex = 0;
    // Zero-filled, so a row whose commands produce fewer than RowLength bytes ends in zeros; any
    // write past RowLength throws inside the try below.
    byte[] output = ArrayModule.ZeroCreate<byte>(layout.RowLength);
    // The loop acts only when position has caught up with inIndex. Each command moves inIndex past
    // its operands, plus the shared +1 after the switch, so the positions in between are skipped.
    // Example: a literal run at inIndex 0 that consumes 6 bytes turns positions 1 to 5 into
    // no-ops, and the next command is read at 6.
    for (int position = 0; position <= length - 1; ++position)
    {
      if (position != inIndex)
        continue;
      byte command = (byte) (page[offset + inIndex] & 0xF0);
      int nibble = page[offset + inIndex] & 0x0F;
      // next is read only for the two-byte commands 0x00 to 0x70; for 128 and above it stays 0 and
      // the page is not touched, so a one-byte command in the last position does not read beyond
      // the block.
      int next = command < 128 ? page[offset + inIndex + 1] & 0xFF : 0;
      try
      {
        switch (command)
        {
          // Long literal copy of count = next + 64 + nibble * 256 bytes, taken after the two
          // header bytes. Example: nibble 1 and next 10 give 330 bytes, and inIndex advances by
          // 331 here plus 1 below, covering header and data. A 0x00 control in the final position
          // copies nothing.
          case 0:
            if (inIndex != length - 1)
            {
              int count = next + 64 + nibble * 256;
              Array.Copy(page, offset + inIndex + 2, output, outIndex, count);
              inIndex += count + 1;
              outIndex += count;
            }
            break;
          // Run of the byte two places after the control, written count + 18 times because the
          // loop runs 0..count+17. Example: nibble 0 and next 2 write 20 copies; three input bytes
          // are consumed in total.
          case 64:
          {
            int count = next + nibble * 16;
            for (int i = 0; i <= count + 17; ++i)
              output[outIndex++] = page[offset + inIndex + 2];
            inIndex += 2;
            break;
          }
          // Writes count + 1 spaces (byte 32), where count = nibble * 256 + next + 16, so every
          // such run is at least 17 bytes; the control and next are consumed.
          case 96:
          {
            int count = nibble * 256 + next + 16;
            for (int i = 0; i <= count; ++i)
              output[outIndex++] = 32;
            inIndex += 1;
            break;
          }
          // Same shape as the 96 case but writes zero bytes: nibble 0 and next 0 give 17 zeros.
          case 112:
          {
            int count = nibble * 256 + next + 16;
            for (int i = 0; i <= count; ++i)
              output[outIndex++] = 0;
            inIndex += 1;
            break;
          }
          // Short literal copies: 128, 144, 160 and 176 copy nibble + 1, + 17, + 33 and + 49 bytes
          // after the control byte. Example: control 0x83 copies 4 bytes and, with the +1 below,
          // advances inIndex by 5.
          case 128:
          {
            // The cap keeps Array.Copy inside the block when a command claims more than remains:
            // with only 3 bytes left after the control, just 3 are copied.
            int count = Math.Min(nibble + 1, length - inIndex - 1);
            Array.Copy(page, offset + inIndex + 1, output, outIndex, count);
            inIndex += count;
            outIndex += count;
            break;
          }
          case 144:
          {
            int count = Math.Min(nibble + 17, length - inIndex - 1);
            Array.Copy(page, offset + inIndex + 1, output, outIndex, count);
            inIndex += count;
            outIndex += count;
            break;
          }
          case 160:
          {
            int count = Math.Min(nibble + 33, length - inIndex - 1);
            Array.Copy(page, offset + inIndex + 1, output, outIndex, count);
            inIndex += count;
            outIndex += count;
            break;
          }
          case 176:
          {
            int count = Math.Min(nibble + 49, length - inIndex - 1);
            Array.Copy(page, offset + inIndex + 1, output, outIndex, count);
            inIndex += count;
            outIndex += count;
            break;
          }
          // Repeats the byte after the control nibble + 3 times (loop 0..nibble+2); the control
          // and that value byte are consumed.
          case 192:
          {
            int count = nibble + 2;
            for (int i = 0; i <= count; ++i)
              output[outIndex++] = page[offset + inIndex + 1];
            inIndex += 1;
            break;
          }
          // Single-byte commands: 208, 224 and 240 write byte 64, a space and a zero respectively,
          // nibble + 2 times each, and only the shared +1 below moves inIndex.
          case 208:
          {
            int count = nibble + 1;
            for (int i = 0; i <= count; ++i)
              output[outIndex++] = 64;
            break;
          }
          case 224:
          {
            int count = nibble + 1;
            for (int i = 0; i <= count; ++i)
              output[outIndex++] = 32;
            break;
          }
          case 240:
          {
            int count = nibble + 1;
            for (int i = 0; i <= count; ++i)
              output[outIndex++] = 0;
            break;
          }
          // Commands 16, 32, 48 and 80 land here; the formatter fails with the command value, and
          // the catch below replaces that failure.
          default:
            PrintfModule.PrintFormatToStringThenFail<FSharpFunc<byte, Unit>, Unit>(new PrintfFormat<FSharpFunc<byte, Unit>, Unit, string, Unit, byte>(StringLookup.LookupString(-1667705929))).Invoke(command);
            break;
        }
        // Steps past the control byte itself; the per-case increments above cover only the
        // operands.
        inIndex += 1;
      }
      catch (Exception)
      {
        // Any error raised by a command, including a write past RowLength or an Array.Copy beyond
        // the page, becomes a failure message formatted with the current inIndex and outIndex; the
        // original exception is not kept.
        FSharpFunc<int, FSharpFunc<int, Unit>> fail = PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, FSharpFunc<int, Unit>>, Unit>(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, Unit>>, Unit, string, Unit, Tuple<int, int>>(StringLookup.LookupString(-1667705917)));
        // The curried formatter is wrapped in CurriedIntAction so that InvokeFast can apply both
        // indices; the failure is raised once the second index is supplied, which ends the
        // decompression.
        FSharpFunc<int, int>.InvokeFast<Unit>(new SasRecordReader.CurriedIntAction(fail), inIndex, outIndex);
      }
    }
    // Reached only when every command succeeded.
    return output;
  }

  /// <summary>
  /// Turns one row into a lazy sequence of cell values, one per column. Compressed rows are
  /// expanded first. Raw rows take length bytes of the page buffer from offset. Otherwise RowLength bytes
  /// starting at offset are copied out.
  /// </summary>
  internal static IEnumerable<DataValue> ReadEntries(SasFile file, ComparisonHelpers.Index[] columns, Encoding encoding, byte[] page, int offset, int length)
  {
    // Row length and compression mode come from the file's metadata, so every row of one file is
    // read the same way.
    RecordLayout layout = file.Metadata;
    // The mode is matched by runtime type; a descriptor that is neither CompressedPayload nor
    // RawPayload takes the RowLength path below and ignores length.
    PayloadDescriptor compression = layout.Compression;
    byte[] row;
    if (compression is PayloadDescriptor.CompressedPayload)
      row = SasRecordReader.DecompressBlock(page, offset, length, layout, null);
    else if (compression is PayloadDescriptor.RawPayload)
      row = SasRecordReader.CopySlice(page, offset, length);
    else
    {
      // Same clamping as CopySlice. Example: RowLength 100 and offset 950 on a 1000-byte page give
      // last 1049 and end 999, a 50-byte row, so a row near the page end comes out short rather
      // than throwing.
      int last = layout.RowLength + offset - 1;
      int start = offset >= 0 ? offset : 0;
      int end = last < page.Length ? last : page.Length - 1;
      int count = end - start + 1 < 0 ? 0 : end - start + 1;
      row = new byte[count];
      for (int i = 0; i < count; ++i)
        row[i] = page[start + i];
    }
    // The row bytes are already a fresh array, so later changes to page do not affect the values.
    // Nothing is decoded until the sequence is enumerated, and each enumeration decodes again from
    // the same row.
    return new SasRecordReader.EntryGenerator(file, columns, encoding, row, null, 0, null);
  }

  /// <summary>
  /// Lazily yields count rows at offsets start, start + stride, start + 2 * stride and so on,
  /// reading each row with stride as its byte length. Example: start 40, stride 100 and count 3
  /// give rows at 40, 140 and 240, each 100 bytes long. Seq.init raises ArgumentException for a
  /// negative count.
  /// </summary>
  internal static IEnumerable<IEnumerable<DataValue>> ReadEntrySequences(
    SasFile file,
    ComparisonHelpers.Index[] columns,
    Encoding encoding,
    int count,
    int start,
    int stride,
    byte[] page)
  {
    // EntryPageFactory receives stride in its BaseOffset slot and passes it on as the length
    // argument of ReadEntries.
    return SeqModule.Map<int, IEnumerable<DataValue>>(new SasRecordReader.EntryPageFactory(file, columns, encoding, stride, page), SeqModule.Initialize<int>(count, new SasRecordReader.LinearIndexMapper(start, stride)));
  }

  /// <summary>
  /// Clamped copy for any element type through GenericSliceFunc; the GenericArrayResult holding the
  /// copy is then applied to the header's SliceSpec, and its result is returned.
  /// </summary>
  internal static T[] ReadArraySlice<T>(SasFile file, T[] items, int offset, int length)
  {
    return FSharpFunc<T[], Tuple<int, int>>.InvokeFast<ByteSliceSpec, T[]>(SasRecordReader.GenericSliceFunc<T>.Instance, items, new Tuple<int, int>(offset, length), file.Header.SliceSpec);
  }

  /// <summary>
  /// The number of subheader pointers is the signed 16-bit value 4 and 5 bytes after the page's
  /// PageBitOffset, put into the machine's byte order. A count of 0 gives an empty list, because the range 0..-1 is empty.
  /// </summary>
  internal static FSharpList<Datum> ReadRecords(SasFile file, byte[] page, Unit unit)
  {
    // If fewer than two bytes exist at that offset, for a page shorter than PageBitOffset + 6,
    // BitConverter.ToInt16 throws ArgumentException. A negative count also yields an empty range.
    int count = BitConverter.ToInt16(SasRecordReader.ReadArraySlice<byte>(file, page, file.Header.PageBitOffset + 4, 2), 0);
    FSharpList<int> indices = SeqModule.ToList<int>(Operators.CreateSequence<int>(Operators.OperatorIntrinsics.RangeInt32(0, 1, count - 1)));
    // Each pointer index becomes a byte window (ByteWindowReader), then a Handle
    // (RecordHeaderParser), then a Datum (RecordBuilder). The final ToList forces the whole chain,
    // so all pointers are read before returning. The same file is passed as both Source and Owner.
    return SeqModule.ToList<Datum>(SeqModule.Map<Handle, Datum>(new SasRecordReader.RecordBuilder(file, page, file), SeqModule.Map<byte[], Handle>(new SasRecordReader.RecordHeaderParser(file, file), SeqModule.Map<int, byte[]>(new SasRecordReader.ByteWindowReader(page, file), indices))));
  }

  /// <summary>
  /// Turns one page Frame into its rows. Tag 1 reads Code rows packed from PageBitOffset + 8 at
  /// RowLength spacing, tag 2 reads rows placed after the subheader pointer table, and tag 3 has
  /// none. Any other tag is cast to ListFrame, whose PairDatum items each point at one row, so a
  /// frame of some other case fails that cast.
  /// </summary>
  [Serializable]
  internal sealed class EntrySequenceFactory : FSharpFunc<Frame, IEnumerable<IEnumerable<DataValue>>>
  {
    /// <summary>
    /// Shared by every Invoke: the file supplies header offsets and row length, EntryTables
    /// supplies the column descriptors, and TextEncoding decodes text cells.
    /// </summary>
    public SasFile SasFile;
    public ComparisonHelpers.Index[] EntryTables;
    public Encoding TextEncoding;

    [DebuggerNonUserCode]
    internal EntrySequenceFactory(SasFile file, ComparisonHelpers.Index[] columns, Encoding encoding)
    {
      this.SasFile = file;
      this.EntryTables = columns;
      this.TextEncoding = encoding;
    }

    public override IEnumerable<IEnumerable<DataValue>> Invoke(Frame frame)
    {
      switch (frame.Tag)
      {
        case 1:
        {
          Frame.BytesFrame bytesFrame = (Frame.BytesFrame) frame;
          // BytesFrame.Code serves as the row count.
          return SasRecordReader.ReadEntrySequences(this.SasFile, this.EntryTables, this.TextEncoding, bytesFrame.Code, this.SasFile.Header.PageBitOffset + 8, this.SasFile.Metadata.RowLength, bytesFrame.Payload);
        }
        case 2:
        {
          Frame.ListBytesFrame listBytesFrame = (Frame.ListBytesFrame) frame;
          FSharpList<Datum> items = listBytesFrame.Items;
          byte[] data = listBytesFrame.Data;
          int total = listBytesFrame.Count;
          int length = items.Length;
          // The pointer table starts at PageBitOffset + 8 and holds one SubheaderPointerLength
          // entry per item; the remainder of its end offset mod 8 is added to it. Example:
          // PageBitOffset 32 and 3 items of 12 bytes end at 76, the remainder is 4, and rows start
          // at 80.
          int padding = (this.SasFile.Header.PageBitOffset + 8 + length * this.SasFile.Header.SubheaderPointerLength) % 8;
          // The row count is the frame's Count less the number of items, so a Count below the item
          // count makes Seq.init reject the negative total.
          return SasRecordReader.ReadEntrySequences(this.SasFile, this.EntryTables, this.TextEncoding, total - length, padding + this.SasFile.Header.PageBitOffset + 8 + length * this.SasFile.Header.SubheaderPointerLength, this.SasFile.Metadata.RowLength, data);
        }
        case 3:
          return SeqModule.Empty<IEnumerable<DataValue>>();
        default:
        {
          FSharpList<Datum> items = ((Frame.ListFrame) frame).Items;
          // ChunkPairSelector keeps only PairDatum items, ChunkEntriesFactory turns each one into
          // a one-row sequence, and Concat joins them lazily in item order.
          return SeqModule.Concat<IEnumerable<IEnumerable<DataValue>>, IEnumerable<DataValue>>(SeqModule.Map<Tuple<Handle, byte[]>, IEnumerable<IEnumerable<DataValue>>>(new SasRecordReader.ChunkEntriesFactory(this.SasFile, this.EntryTables, this.TextEncoding), SeqModule.Choose<Datum, Tuple<Handle, byte[]>>(SasRecordReader.ChunkPairSelector.Instance, items)));
        }
      }
    }
  }

  [Serializable]
  internal sealed partial class RecordFactory : FSharpFunc<int, Part>
  {
    /// <summary>
    /// Set once by the constructor, together with Payload and Offset, for this int-to-Part
    /// function.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public SasFile Source;
    public byte[] Payload;
    public int Offset;

    [DebuggerNonUserCode]
    internal RecordFactory(SasFile file, byte[] payload, int offset)
    {
      this.Source = file;
      this.Payload = payload;
      this.Offset = offset;
    }
  }

  /// <summary>
  /// Two-step clamped slice for any array type: the first two arguments copy the range, and the
  /// returned GenericArrayResult takes the ByteSliceSpec as the last argument. ReadArraySlice
  /// invokes it through InvokeFast.
  /// </summary>
  [Serializable]
  internal sealed class GenericSliceFunc<T0> : OptimizedClosures.FSharpFunc<T0[], Tuple<int, int>, FSharpFunc<ByteSliceSpec, T0[]>>
  {
    /// <summary>
    /// Holds no state, so one shared instance serves every call.
    /// </summary>
    internal static readonly SasRecordReader.GenericSliceFunc<T0> Instance = new SasRecordReader.GenericSliceFunc<T0>();

    [DebuggerNonUserCode]
    internal GenericSliceFunc()
    {
    }

    public override FSharpFunc<ByteSliceSpec, T0[]> Invoke(T0[] items, Tuple<int, int> range)
    {
      int offset = range.Item1;
      int length = range.Item2;
      // Same clamping as CopySlice: an out-of-range offset or length shortens the copy and never
      // throws.
      int last = offset + length - 1;
      int start = offset >= 0 ? offset : 0;
      int end = last < items.Length ? last : items.Length - 1;
      int count = end - start + 1 < 0 ? 0 : end - start + 1;
      T0[] slice = new T0[count];
      for (int i = 0; i < count; ++i)
        slice[i] = items[start + i];
      return new SasRecordReader.GenericArrayResult<T0>(slice);
    }
  }

  [Serializable]
  internal sealed partial class ByteArrayThunk : FSharpFunc<ByteSliceSpec, byte[]>
  {
    /// <summary>
    /// Clamped copy made by ByteSliceThunkFunc, held until this thunk is applied to a
    /// ByteSliceSpec.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public byte[] Data;

    [DebuggerNonUserCode]
    internal ByteArrayThunk(byte[] data)
    {
      this.Data = data;
    }
  }

  /// <summary>
  /// Choose filter: a NumberDatum (tag 2) gives Some of its Number, and every other case gives
  /// null, which is F# None and is dropped.
  /// </summary>
  [Serializable]
  internal sealed class IntRecordSelector : FSharpFunc<Datum, FSharpOption<int>>
  {
    internal static readonly SasRecordReader.IntRecordSelector Instance = new SasRecordReader.IntRecordSelector();

    [DebuggerNonUserCode]
    internal IntRecordSelector()
    {
    }

    public override FSharpOption<int> Invoke(Datum datum)
    {
      return datum.Tag == 2 ? FSharpOption<int>.Some(((Datum.NumberDatum) datum).Number) : null;
    }
  }

  /// <summary>
  /// Accepts a string and discards it; null is the F# unit value.
  /// </summary>
  [Serializable]
  internal sealed class StringSinkPrimary : FSharpFunc<string, Unit>
  {
    internal static readonly SasRecordReader.StringSinkPrimary Instance = new SasRecordReader.StringSinkPrimary();

    [DebuggerNonUserCode]
    internal StringSinkPrimary()
    {
    }

    public override Unit Invoke(string text)
    {
      return null;
    }
  }

  /// <summary>
  /// Lazy sequence of one value per column of a single row. State 0 means not started, 2 means a
  /// value has been yielded and the next call should advance, and 3 means finished. State 1 is set
  /// while the first call is running, and a call that finds it takes the finishing path.
  /// GenerateNext returns 1 with Current set for each column and 0 at the end.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class EntryGenerator : GeneratedSequenceBase<DataValue>
  {
    public SasFile Source;
    public ComparisonHelpers.Index[] EntryTables;
    public Encoding TextEncoding;
    /// <summary>
    /// The row bytes from ReadEntries; column offsets index into this array.
    /// </summary>
    public byte[] Payload;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public IEnumerator<int> Enumerator;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int State;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public DataValue Current;

    public EntryGenerator(
      SasFile file,
      ComparisonHelpers.Index[] columns,
      Encoding encoding,
      byte[] payload,
      IEnumerator<int> enumerator,
      int state,
      DataValue current)
    {
      this.Source = file;
      this.EntryTables = columns;
      this.TextEncoding = encoding;
      this.Payload = payload;
      this.Enumerator = enumerator;
      this.State = state;
      this.Current = current;
    }

    public override int GenerateNext(ref IEnumerable<DataValue> next)
    {
      bool advance;
      switch (this.State)
      {
        case 1:
          advance = false;
          break;
        case 2:
          advance = true;
          break;
        case 3:
          this.Current = null;
          return 0;
        default:
          // An empty EntryTables gives the range 0..-1, so the first MoveNext fails and the
          // sequence ends with no values.
          this.Enumerator = Operators.OperatorIntrinsics.RangeInt32(0, 1, ArrayModule.Length<ComparisonHelpers.Index>(this.EntryTables) - 1).GetEnumerator();
          this.State = 1;
          advance = true;
          break;
      }
      if (advance && this.Enumerator.MoveNext())
      {
        ComparisonHelpers.Index column = this.EntryTables[this.Enumerator.Current];
        ValueKind kind = column.Kind;
        byte[] bytes;
        // Text columns are cut with a plain clamped copy. Other kinds go through ByteSliceFunc,
        // and the resulting ByteArrayResult is applied to the header's SliceSpec. Example: offset
        // 10 and length 8 on a 14-byte row give 4 bytes.
        if (kind.Equals(ValueKind.Text, LanguagePrimitives.GenericEqualityComparer))
        {
          int offset = column.Offset;
          int last = offset + column.Length - 1;
          int start = offset >= 0 ? offset : 0;
          int end = last < this.Payload.Length ? last : this.Payload.Length - 1;
          int count = end - start + 1 < 0 ? 0 : end - start + 1;
          bytes = new byte[count];
          for (int i = 0; i < count; ++i)
            bytes[i] = this.Payload[start + i];
        }
        else
          bytes = FSharpFunc<byte[], Tuple<int, int>>.InvokeFast<ByteSliceSpec, byte[]>(SasRecordReader.ByteSliceFunc.Instance, this.Payload, new Tuple<int, int>(column.Offset, column.Length), this.Source.Header.SliceSpec);
        // Set before decoding, so a call after a decoder exception advances to the next column.
        this.State = 2;
        kind = column.Kind;
        string format = column.Format;
        DataValue value;
        // Tag 1 decodes text with TextEncoding; otherwise the Format string picks the decoder,
        // compared with the ordinal, case-sensitive string.Equals. An empty format or an unlisted
        // one reads a number, and two specific formats read a date kept either as a stamp or as a
        // plain date. A decoder that returns None produces DataValue.Empty.
        if (kind.Tag == 1)
          value = DataValue.FromText(this.TextEncoding.GetString(bytes));
        else if (string.Equals(format, string.Empty))
        {
          FSharpOption<double> number = Encodings.ReadNumber(bytes);
          value = number == null ? DataValue.Empty : DataValue.FromNumber(number.Value);
        }
        else if (string.Equals(format, StringLookup.LookupString(-1667705023)))
        {
          FSharpOption<DateTime> date = Encodings.ReadDate(bytes);
          value = date == null ? DataValue.Empty : DataValue.FromStamp(date.Value);
        }
        else if (string.Equals(format, StringLookup.LookupString(-1667705012)))
        {
          FSharpOption<DateTime> date = Encodings.ReadDate(bytes);
          value = date == null ? DataValue.Empty : DataValue.FromDate(date.Value);
        }
        else if (ListModule.Exists<string>(new SasRecordReader.StringEqualityTest(format), LayoutConstants.NameList))
        {
          // Reached when StringEqualityTest finds the format in LayoutConstants.NameList, again by
          // ordinal comparison; the bytes are read as a date-time and kept as UTC.
          FSharpOption<DateTime> date = Encodings.ReadDateTime(bytes);
          value = date == null ? DataValue.Empty : DataValue.FromUtcDate(date.Value);
        }
        else
        {
          FSharpOption<double> number = Encodings.ReadNumber(bytes);
          value = number == null ? DataValue.Empty : DataValue.FromNumber(number.Value);
        }
        this.Current = value;
        return 1;
      }
      // End of the columns: the enumerator is disposed here, so a later Close has nothing left to
      // release.
      this.State = 3;
      LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.Enumerator);
      this.Enumerator = null;
      this.Current = null;
      return 0;
    }

    /// <summary>
    /// Forces the generator to state 3. The enumerator is disposed only if it may have been created
    /// (state not 0), and an exception from Dispose is held until the state is final and then
    /// rethrown.
    /// </summary>
    public override void Close()
    {
      Exception error = null;
      while (this.State != 3)
      {
        try
        {
          if (this.State != 0)
          {
            this.State = 3;
            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.Enumerator);
          }
          this.State = 3;
          this.Current = null;
        }
        catch (Exception ex)
        {
          error = ex;
        }
      }
      if (error == null)
        return;
      throw error;
    }

    /// <summary>
    /// True only mid-sequence (state 1 or 2), which tells the sequence base that disposal must call
    /// Close.
    /// </summary>
    public override bool CheckClose
    {
      get
      {
        return this.State != 0 && this.State != 3;
      }
    }

    public override DataValue LastGenerated
    {
      [DebuggerNonUserCode]
      get
      {
        return this.Current;
      }
    }

    /// <summary>
    /// Each new enumeration starts at state 0 over the same row, columns and encoding.
    /// </summary>
    [DebuggerNonUserCode]
    public override IEnumerator<DataValue> GetFreshEnumerator()
    {
      return new SasRecordReader.EntryGenerator(this.Source, this.EntryTables, this.TextEncoding, this.Payload, null, 0, null);
    }
  }

  /// <summary>
  /// Extracts the Datum list from a ListFrame (tag 0) or a ListBytesFrame (tag 2); any other frame
  /// throws.
  /// </summary>
  [Serializable]
  internal sealed class RecordListSelector : FSharpFunc<Frame, FSharpList<Datum>>
  {
    internal static readonly SasRecordReader.RecordListSelector Instance = new SasRecordReader.RecordListSelector();

    [DebuggerNonUserCode]
    internal RecordListSelector()
    {
    }

    public override FSharpList<Datum> Invoke(Frame frame)
    {
      switch (frame.Tag)
      {
        case 0:
          return ((Frame.ListFrame) frame).Items;
        case 2:
          return ((Frame.ListBytesFrame) frame).Items;
        default:
          throw new Exception(StringLookup.LookupString(-1667706728));
      }
    }
  }

  /// <summary>
  /// Reads the bytes of subheader pointer number index from a page.
  /// </summary>
  [Serializable]
  internal sealed class ByteWindowReader : FSharpFunc<int, byte[]>
  {
    public byte[] Data;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public SasFile Source;

    [DebuggerNonUserCode]
    internal ByteWindowReader(byte[] data, SasFile file)
    {
      this.Data = data;
      this.Source = file;
    }

    public override byte[] Invoke(int index)
    {
      // Pointers start 8 bytes after PageBitOffset, are SubheaderPointerLength apart, and each
      // window is 2 * IntegerLength + 2 bytes. Example: PageBitOffset 32, pointer length 24,
      // IntegerLength 8 and index 2 give offset 88 and an 18-byte window 88..105, clamped at the
      // page end.
      int baseOffset = 8 + this.Source.Header.PageBitOffset;
      int offset = baseOffset + index * this.Source.Header.SubheaderPointerLength;
      int length = 2 * this.Source.Header.IntegerLength + 2;
      int last = offset + length - 1;
      int start = offset >= 0 ? offset : 0;
      int end = last < this.Data.Length ? last : this.Data.Length - 1;
      int count = end - start + 1 < 0 ? 0 : end - start + 1;
      byte[] window = new byte[count];
      for (int i = 0; i < count; ++i)
        window[i] = this.Data[start + i];
      return window;
    }
  }

  /// <summary>
  /// Choose filter: a SeqDatum (tag 5) gives Some of its Parts list, and every other case gives
  /// None.
  /// </summary>
  [Serializable]
  internal sealed class ChunkListSelector : FSharpFunc<Datum, FSharpOption<FSharpList<Part>>>
  {
    internal static readonly SasRecordReader.ChunkListSelector Instance = new SasRecordReader.ChunkListSelector();

    [DebuggerNonUserCode]
    internal ChunkListSelector()
    {
    }

    public override FSharpOption<FSharpList<Part>> Invoke(Datum datum)
    {
      return datum.Tag == 5 ? FSharpOption<FSharpList<Part>>.Some(((Datum.SeqDatum) datum).Parts) : null;
    }
  }

  /// <summary>
  /// Another sink that discards its string, behaving like StringSinkPrimary.
  /// </summary>
  [Serializable]
  internal sealed class StringSinkSecondary : FSharpFunc<string, Unit>
  {
    internal static readonly SasRecordReader.StringSinkSecondary Instance = new SasRecordReader.StringSinkSecondary();

    [DebuggerNonUserCode]
    internal StringSinkSecondary()
    {
    }

    public override Unit Invoke(string text)
    {
      return null;
    }
  }

  /// <summary>
  /// Choose filter for RecordDatum (tag 1): its row and column counts are packed into one tuple,
  /// and other cases give None.
  /// </summary>
  [Serializable]
  internal sealed class HeaderTupleSelector : FSharpFunc<Datum, FSharpOption<Tuple<int, int, int, int, short, short>>>
  {
    internal static readonly SasRecordReader.HeaderTupleSelector Instance = new SasRecordReader.HeaderTupleSelector();

    [DebuggerNonUserCode]
    internal HeaderTupleSelector()
    {
    }

    public override FSharpOption<Tuple<int, int, int, int, short, short>> Invoke(Datum datum)
    {
      if (datum.Tag != 1)
        return null;
      Datum.RecordDatum record = (Datum.RecordDatum) datum;
      int rowLength = record.RowLength;
      int rowCount = record.RowCount;
      short columnCountPart1 = record.ColumnCountPart1;
      short columnCountPart2 = record.ColumnCountPart2;
      int maxRowsPerPage = record.MaxRowsPerPage;
      int mixedRowCount = record.MixedRowCount;
      // The tuple order differs from the order of the field reads: MixedRowCount comes third and
      // MaxRowsPerPage fourth, so consumers must unpack it in that order.
      return FSharpOption<Tuple<int, int, int, int, short, short>>.Some(new Tuple<int, int, int, int, short, short>(rowLength, rowCount, mixedRowCount, maxRowsPerPage, columnCountPart1, columnCountPart2));
    }
  }

  /// <summary>
  /// Maps a row offset to that row's lazy cell sequence over Payload.
  /// </summary>
  [Serializable]
  internal sealed class EntryPageFactory : FSharpFunc<int, IEnumerable<DataValue>>
  {
    public SasFile Source;
    public ComparisonHelpers.Index[] EntryTables;
    public Encoding TextEncoding;
    /// <summary>
    /// Holds the row length: ReadEntrySequences stores its stride here, and Invoke passes it as the
    /// length argument.
    /// </summary>
    public int BaseOffset;
    public byte[] Payload;

    [DebuggerNonUserCode]
    internal EntryPageFactory(SasFile file, ComparisonHelpers.Index[] columns, Encoding encoding, int baseOffset, byte[] payload)
    {
      this.Source = file;
      this.EntryTables = columns;
      this.TextEncoding = encoding;
      this.BaseOffset = baseOffset;
      this.Payload = payload;
    }

    public override IEnumerable<DataValue> Invoke(int offset)
    {
      // Example: with BaseOffset 100, Invoke(140) reads the row starting at byte 140 with length
      // 100.
      return SasRecordReader.ReadEntries(this.Source, this.EntryTables, this.TextEncoding, this.Payload, offset, this.BaseOffset);
    }
  }

  /// <summary>
  /// True for tags 0 and 2, the same two cases RecordListSelector accepts, so filtering with this
  /// first keeps that selector from throwing.
  /// </summary>
  [Serializable]
  internal sealed class TerminalStateTest : FSharpFunc<Frame, bool>
  {
    internal static readonly SasRecordReader.TerminalStateTest Instance = new SasRecordReader.TerminalStateTest();

    [DebuggerNonUserCode]
    internal TerminalStateTest()
    {
    }

    public override bool Invoke(Frame frame)
    {
      switch (frame.Tag)
      {
        case 0:
        case 2:
          return true;
        default:
          return false;
      }
    }
  }

  [Serializable]
  internal sealed partial class RecordHeaderParser : FSharpFunc<byte[], Handle>
  {
    /// <summary>
    /// ReadRecords sets both this and Owner to the same SasFile.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public SasFile Source;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public SasFile Owner;

    [DebuggerNonUserCode]
    internal RecordHeaderParser(SasFile file, SasFile owner)
    {
      this.Source = file;
      this.Owner = owner;
    }
  }

  /// <summary>
  /// A third sink that ignores its argument and returns unit.
  /// </summary>
  [Serializable]
  internal sealed class StringSinkTertiary : FSharpFunc<string, Unit>
  {
    internal static readonly SasRecordReader.StringSinkTertiary Instance = new SasRecordReader.StringSinkTertiary();

    [DebuggerNonUserCode]
    internal StringSinkTertiary()
    {
    }

    public override Unit Invoke(string text)
    {
      return null;
    }
  }

  /// <summary>
  /// Choose filter: a ListDatum (tag 6) gives Some of its Cell2 list, and every other case gives
  /// None.
  /// </summary>
  [Serializable]
  internal sealed class EntryListSelector : FSharpFunc<Datum, FSharpOption<FSharpList<Cell2>>>
  {
    internal static readonly SasRecordReader.EntryListSelector Instance = new SasRecordReader.EntryListSelector();

    [DebuggerNonUserCode]
    internal EntryListSelector()
    {
    }

    public override FSharpOption<FSharpList<Cell2>> Invoke(Datum datum)
    {
      return datum.Tag == 6 ? FSharpOption<FSharpList<Cell2>>.Some(((Datum.ListDatum) datum).Items) : null;
    }
  }

  /// <summary>
  /// Builds the descriptor for column number position + 1 from a Part (name reference), a Cell2
  /// (cell layout) and an Element (format and label reference). The name, format and label are all
  /// cut from the one text block chosen by Part.TextBlockIndex, with each range clamped to that
  /// block.
  /// </summary>
  [Serializable]
  internal sealed class TableEntryBuilder : OptimizedClosures.FSharpFunc<int, Tuple<Part, Cell2, Element>, ComparisonHelpers.Index>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public SasFile Source;

    /// <summary>
    /// Text blocks in order. Seq.item walks this sequence from the start for every column, so a
    /// lazily computed sequence is re-evaluated each time, and the call throws when TextBlockIndex
    /// is past the end.
    /// </summary>
    public IEnumerable<byte[]> Blocks;

    [DebuggerNonUserCode]
    internal TableEntryBuilder(SasFile file, IEnumerable<byte[]> blocks)
    {
      this.Source = file;
      this.Blocks = blocks;
    }

    public override ComparisonHelpers.Index Invoke(int position, Tuple<Part, Cell2, Element> entry)
    {
      Part part = entry.Item1;
      Cell2 cell = entry.Item2;
      Element element = entry.Item3;
      byte[] block = SeqModule.Item<byte[]>(part.TextBlockIndex, this.Blocks);
      // Text offsets count from the end of the block's first IntegerLength bytes, and a negative
      // IntegerLength is treated as 0. Example: a 100-byte block with IntegerLength 8 gives a
      // 92-byte text.
      int textStart = this.Source.Header.IntegerLength >= 0 ? this.Source.Header.IntegerLength : 0;
      int textCount = block.Length - 1 - textStart + 1 < 0 ? 0 : block.Length - 1 - textStart + 1;
      byte[] text = new byte[textCount];
      for (int i = 0; i < textCount; ++i)
        text[i] = block[textStart + i];
      // Format and label lengths are capped at what remains after their offsets. Example: a
      // 92-byte text with FormatOffset 90 and FormatLength 5 gives 2. An offset past the end gives
      // a negative length, and the clamped copy below then yields an empty string.
      int formatLength = element.FormatLength < text.Length - element.FormatOffset ? element.FormatLength : text.Length - element.FormatOffset;
      int labelLength = element.LabelLength < text.Length - element.LabelOffset ? element.LabelLength : text.Length - element.LabelOffset;
      // Column numbers are 1-based.
      int number = position + 1;

      int nameLast = part.TextOffset + part.TextLength - 1;
      int nameStart = part.TextOffset >= 0 ? part.TextOffset : 0;
      int nameEnd = nameLast < text.Length ? nameLast : text.Length - 1;
      int nameCount = nameEnd - nameStart + 1 < 0 ? 0 : nameEnd - nameStart + 1;
      byte[] nameBytes = new byte[nameCount];
      for (int i = 0; i < nameCount; ++i)
        nameBytes[i] = text[nameStart + i];
      string name = Encodings.DecodeText(nameBytes);

      ValueKind kind;
      // Cell kind 1 means Number and 2 means Text; any other value throws and rejects the column.
      switch (cell.Kind - 1)
      {
        case 0:
          kind = ValueKind.Number;
          break;
        case 1:
          kind = ValueKind.Text;
          break;
        default:
          throw new Exception(StringLookup.LookupString(-1667705037));
      }
      int offset = cell.Offset;

      int formatLast = element.FormatOffset + formatLength - 1;
      int formatStart = element.FormatOffset >= 0 ? element.FormatOffset : 0;
      int formatEnd = formatLast < text.Length ? formatLast : text.Length - 1;
      int formatCount = formatEnd - formatStart + 1 < 0 ? 0 : formatEnd - formatStart + 1;
      byte[] formatBytes = new byte[formatCount];
      for (int i = 0; i < formatCount; ++i)
        formatBytes[i] = text[formatStart + i];
      string format = Encodings.DecodeText(formatBytes);

      int labelLast = element.LabelOffset + labelLength - 1;
      int labelStart = element.LabelOffset >= 0 ? element.LabelOffset : 0;
      int labelEnd = labelLast < text.Length ? labelLast : text.Length - 1;
      int labelCount = labelEnd - labelStart + 1 < 0 ? 0 : labelEnd - labelStart + 1;
      byte[] labelBytes = new byte[labelCount];
      for (int i = 0; i < labelCount; ++i)
        labelBytes[i] = text[labelStart + i];

      // The Cell2 Index passes through unchanged as the last argument.
      return new ComparisonHelpers.Index(number, name, kind, offset, format, Encodings.DecodeText(labelBytes), cell.Index);
    }
  }

  /// <summary>
  /// Predicate for ListModule.Exists; the static string.Equals is ordinal and case-sensitive, and
  /// two nulls compare equal.
  /// </summary>
  [Serializable]
  internal sealed class StringEqualityTest : FSharpFunc<string, bool>
  {
    public string Expected;

    [DebuggerNonUserCode]
    internal StringEqualityTest(string expected)
    {
      this.Expected = expected;
    }

    public override bool Invoke(string text)
    {
      return string.Equals(text, this.Expected);
    }
  }

  /// <summary>
  /// Choose filter: a DigestDatum (tag 4) gives Some of its Digest bytes, and every other case
  /// gives None.
  /// </summary>
  [Serializable]
  internal sealed class ByteArrayRecordSelector : FSharpFunc<Datum, FSharpOption<byte[]>>
  {
    internal static readonly SasRecordReader.ByteArrayRecordSelector Instance = new SasRecordReader.ByteArrayRecordSelector();

    [DebuggerNonUserCode]
    internal ByteArrayRecordSelector()
    {
    }

    public override FSharpOption<byte[]> Invoke(Datum datum)
    {
      return datum.Tag == 4 ? FSharpOption<byte[]>.Some(((Datum.DigestDatum) datum).Digest) : null;
    }
  }

  /// <summary>
  /// Adapts a curried two-int function so that InvokeFast can apply two ints: applying the first
  /// returns the inner function wrapped in an ActionWrapper, which applies the second. In
  /// DecompressBlock the wrapped function is the failure formatter, which throws on that second
  /// application.
  /// </summary>
  [Serializable]
  internal sealed class CurriedIntAction : FSharpFunc<int, FSharpFunc<int, Unit>>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<int, FSharpFunc<int, Unit>> Action;

    [DebuggerNonUserCode]
    internal CurriedIntAction(FSharpFunc<int, FSharpFunc<int, Unit>> action)
    {
      this.Action = action;
    }

    public override FSharpFunc<int, Unit> Invoke(int value)
    {
      FSharpFunc<int, Unit> inner = this.Action.Invoke(value);
      return new SasRecordReader.ActionWrapper(inner);
    }
  }

  /// <summary>
  /// Captures an array and a spec, then takes offset and length and forwards all four to
  /// SliceWithRange.
  /// </summary>
  [Serializable]
  internal sealed class SliceReaderClosure : OptimizedClosures.FSharpFunc<int, int, byte[]>
  {
    public byte[] Data;
    public ByteSliceSpec Range;

    [DebuggerNonUserCode]
    internal SliceReaderClosure(byte[] data, ByteSliceSpec range)
    {
      this.Data = data;
      this.Range = range;
    }

    public override byte[] Invoke(int offset, int length)
    {
      return SasRecordReader.SliceWithRange(this.Data, this.Range, offset, length);
    }
  }

  /// <summary>
  /// Byte-array version of GenericSliceFunc, used by EntryGenerator for non-text columns; the
  /// returned ByteArrayResult then takes the header's SliceSpec.
  /// </summary>
  [Serializable]
  internal sealed class ByteSliceFunc : OptimizedClosures.FSharpFunc<byte[], Tuple<int, int>, FSharpFunc<ByteSliceSpec, byte[]>>
  {
    internal static readonly SasRecordReader.ByteSliceFunc Instance = new SasRecordReader.ByteSliceFunc();

    [DebuggerNonUserCode]
    internal ByteSliceFunc()
    {
    }

    public override FSharpFunc<ByteSliceSpec, byte[]> Invoke(byte[] data, Tuple<int, int> range)
    {
      int offset = range.Item1;
      int length = range.Item2;
      int last = offset + length - 1;
      int start = offset >= 0 ? offset : 0;
      int end = last < data.Length ? last : data.Length - 1;
      int count = end - start + 1 < 0 ? 0 : end - start + 1;
      byte[] slice = new byte[count];
      for (int i = 0; i < count; ++i)
        slice[i] = data[start + i];
      return new SasRecordReader.ByteArrayResult(slice);
    }
  }

  /// <summary>
  /// Lazy sequence of one Frame per page. The first call seeks the reader to HeaderLength, so
  /// positioning happens on the first MoveNext rather than at construction; each later call reads
  /// the next PageLength bytes from the current stream position.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class RecordSequenceGenerator : GeneratedSequenceBase<Frame>
  {
    public SasFile Source;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public IEnumerator<int> Enumerator;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int State;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Frame Current;

    public RecordSequenceGenerator(SasFile file, IEnumerator<int> enumerator, int state, Frame current)
    {
      this.Source = file;
      this.Enumerator = enumerator;
      this.State = state;
      this.Current = current;
    }

    public override int GenerateNext(ref IEnumerable<Frame> next)
    {
      bool advance;
      switch (this.State)
      {
        case 1:
          advance = false;
          break;
        case 2:
          advance = true;
          break;
        case 3:
          this.Current = null;
          return 0;
        default:
          // The page numbers 1..PageCount are only counted, never used; a PageCount of 0 or less
          // gives no frames, though the seek still runs.
          this.Source.Reader.BaseStream.Seek(this.Source.Header.HeaderLength, SeekOrigin.Begin);
          this.Enumerator = ((IEnumerable<int>) SeqModule.ToList<int>(Operators.CreateSequence<int>(Operators.OperatorIntrinsics.RangeInt32(1, 1, this.Source.Header.PageCount)))).GetEnumerator();
          this.State = 1;
          advance = true;
          break;
      }
      if (advance && this.Enumerator.MoveNext())
      {
        // Pages come in sequence from the shared reader, so enumerations of this or the
        // cancellable generator over one SasFile must not be interleaved: each fresh enumeration
        // seeks back, and all of them move the same stream position.
        byte[] page = this.Source.Reader.ReadBytes(this.Source.Header.PageLength);
        // A short read at the end of the stream throws instead of passing a partial page to
        // ReadSubheader.
        if (page.Length < this.Source.Header.PageLength)
          throw new Exception(StringLookup.LookupString(-1667705048));
        this.State = 2;
        this.Current = this.Source.ReadSubheader(page);
        return 1;
      }
      this.State = 3;
      LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.Enumerator);
      this.Enumerator = null;
      this.Current = null;
      return 0;
    }

    /// <summary>
    /// Same closing logic as EntryGenerator.Close: the state is forced to 3, and an error from
    /// Dispose is rethrown after that.
    /// </summary>
    public override void Close()
    {
      Exception error = null;
      while (this.State != 3)
      {
        try
        {
          if (this.State != 0)
          {
            this.State = 3;
            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.Enumerator);
          }
          this.State = 3;
          this.Current = null;
        }
        catch (Exception ex)
        {
          error = ex;
        }
      }
      if (error == null)
        return;
      throw error;
    }

    public override bool CheckClose
    {
      get
      {
        return this.State != 0 && this.State != 3;
      }
    }

    public override Frame LastGenerated
    {
      [DebuggerNonUserCode]
      get
      {
        return this.Current;
      }
    }

    /// <summary>
    /// A fresh enumeration starts at state 0 and so seeks back to the first page.
    /// </summary>
    [DebuggerNonUserCode]
    public override IEnumerator<Frame> GetFreshEnumerator()
    {
      return new SasRecordReader.RecordSequenceGenerator(this.Source, null, 0, null);
    }
  }

  [Serializable]
  internal sealed partial class RecordBuilder : FSharpFunc<Handle, Datum>
  {
    /// <summary>
    /// Set by the constructor together with Data and Owner; ReadRecords passes the same file for
    /// Source and Owner and the page for Data.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public SasFile Source;

    public byte[] Data;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public SasFile Owner;

    [DebuggerNonUserCode]
    internal RecordBuilder(SasFile file, byte[] data, SasFile owner)
    {
      this.Source = file;
      this.Data = data;
      this.Owner = owner;
    }
  }

  /// <summary>
  /// Applies the second int of a CurriedIntAction by forwarding it to Inner.
  /// </summary>
  [Serializable]
  internal sealed class ActionWrapper : FSharpFunc<int, Unit>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<int, Unit> Inner;

    [DebuggerNonUserCode]
    internal ActionWrapper(FSharpFunc<int, Unit> inner)
    {
      this.Inner = inner;
    }

    public override Unit Invoke(int value)
    {
      return this.Inner.Invoke(value);
    }
  }

  /// <summary>
  /// Same clamped copy as ByteSliceFunc but returns a ByteArrayThunk; SliceWithRange invokes it.
  /// </summary>
  [Serializable]
  internal sealed class ByteSliceThunkFunc : OptimizedClosures.FSharpFunc<byte[], Tuple<int, int>, FSharpFunc<ByteSliceSpec, byte[]>>
  {
    internal static readonly SasRecordReader.ByteSliceThunkFunc Instance = new SasRecordReader.ByteSliceThunkFunc();

    [DebuggerNonUserCode]
    internal ByteSliceThunkFunc()
    {
    }

    public override FSharpFunc<ByteSliceSpec, byte[]> Invoke(byte[] data, Tuple<int, int> range)
    {
      int offset = range.Item1;
      int length = range.Item2;
      int last = offset + length - 1;
      int start = offset >= 0 ? offset : 0;
      int end = last < data.Length ? last : data.Length - 1;
      int count = end - start + 1 < 0 ? 0 : end - start + 1;
      byte[] slice = new byte[count];
      for (int i = 0; i < count; ++i)
        slice[i] = data[start + i];
      return new SasRecordReader.ByteArrayThunk(slice);
    }
  }

  [Serializable]
  internal sealed partial class ByteArrayResult : FSharpFunc<ByteSliceSpec, byte[]>
  {
    /// <summary>
    /// Clamped copy made by ByteSliceFunc, held until this function is applied to a ByteSliceSpec.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public byte[] Data;

    [DebuggerNonUserCode]
    internal ByteArrayResult(byte[] data)
    {
      this.Data = data;
    }
  }

  /// <summary>
  /// Choose filter: a PairDatum (tag 9) gives its Handle and bytes as the pair ChunkEntriesFactory
  /// reads one row from, and other cases give None.
  /// </summary>
  [Serializable]
  internal sealed class ChunkPairSelector : FSharpFunc<Datum, FSharpOption<Tuple<Handle, byte[]>>>
  {
    internal static readonly SasRecordReader.ChunkPairSelector Instance = new SasRecordReader.ChunkPairSelector();

    [DebuggerNonUserCode]
    internal ChunkPairSelector()
    {
    }

    public override FSharpOption<Tuple<Handle, byte[]>> Invoke(Datum datum)
    {
      if (datum.Tag != 9)
        return null;
      Datum.PairDatum pair = (Datum.PairDatum) datum;
      Handle handle = pair.Handle;
      byte[] data = pair.Data;
      return FSharpOption<Tuple<Handle, byte[]>>.Some(new Tuple<Handle, byte[]>(handle, data));
    }
  }

  /// <summary>
  /// Keeps a Part only when its TextLength is above zero, so zero and negative lengths are filtered
  /// out.
  /// </summary>
  [Serializable]
  internal sealed class PositiveCountTest : FSharpFunc<Part, bool>
  {
    internal static readonly SasRecordReader.PositiveCountTest Instance = new SasRecordReader.PositiveCountTest();

    [DebuggerNonUserCode]
    internal PositiveCountTest()
    {
    }

    public override bool Invoke(Part part)
    {
      return part.TextLength > 0;
    }
  }

  [Serializable]
  internal sealed partial class GenericArrayResult<T0> : FSharpFunc<ByteSliceSpec, T0[]>
  {
    /// <summary>
    /// Clamped copy made by GenericSliceFunc, held until this function is applied to a
    /// ByteSliceSpec.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public T0[] Items;

    [DebuggerNonUserCode]
    internal GenericArrayResult(T0[] items)
    {
      this.Items = items;
    }
  }

  /// <summary>
  /// Like SliceReaderClosure but without a spec: it forwards straight to CopySlice, so the clamped
  /// copy itself is the result.
  /// </summary>
  [Serializable]
  internal sealed class SliceReaderWrapper : OptimizedClosures.FSharpFunc<int, int, byte[]>
  {
    public byte[] Data;

    [DebuggerNonUserCode]
    internal SliceReaderWrapper(byte[] data)
    {
      this.Data = data;
    }

    public override byte[] Invoke(int offset, int length)
    {
      return SasRecordReader.CopySlice(this.Data, offset, length);
    }
  }

  /// <summary>
  /// Choose filter: a RefDatum (tag 7) gives Some of its Element, and every other case gives None.
  /// </summary>
  [Serializable]
  internal sealed class EntryRecordSelector : FSharpFunc<Datum, FSharpOption<Element>>
  {
    internal static readonly SasRecordReader.EntryRecordSelector Instance = new SasRecordReader.EntryRecordSelector();

    [DebuggerNonUserCode]
    internal EntryRecordSelector()
    {
    }

    public override FSharpOption<Element> Invoke(Datum datum)
    {
      return datum.Tag == 7 ? FSharpOption<Element>.Some(((Datum.RefDatum) datum).Item) : null;
    }
  }

  /// <summary>
  /// Reads exactly one row from each (Handle, bytes) pair.
  /// </summary>
  [Serializable]
  internal sealed class ChunkEntriesFactory : FSharpFunc<Tuple<Handle, byte[]>, IEnumerable<IEnumerable<DataValue>>>
  {
    public SasFile Source;
    public ComparisonHelpers.Index[] EntryTables;
    public Encoding TextEncoding;

    [DebuggerNonUserCode]
    internal ChunkEntriesFactory(SasFile file, ComparisonHelpers.Index[] columns, Encoding encoding)
    {
      this.Source = file;
      this.EntryTables = columns;
      this.TextEncoding = encoding;
    }

    public override IEnumerable<IEnumerable<DataValue>> Invoke(Tuple<Handle, byte[]> chunk)
    {
      Handle handle = chunk.Item1;
      byte[] data = chunk.Item2;
      // Count 1 with start handle.Offset and stride handle.Length, so ReadEntries gets
      // handle.Length as the row's byte length; for a compressed layout that is the number of
      // input bytes DecompressBlock expands.
      return SasRecordReader.ReadEntrySequences(this.Source, this.EntryTables, this.TextEncoding, 1, handle.Offset, handle.Length, data);
    }
  }

  [Serializable]
  internal sealed partial class IndexedEntryFactory : FSharpFunc<int, Cell2>
  {
    /// <summary>
    /// Set by the constructor together with Data, Start and Length for this int-to-Cell2 function.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public SasFile Source;

    public byte[] Data;

    public int Start;

    public int Length;

    [DebuggerNonUserCode]
    internal IndexedEntryFactory(SasFile file, byte[] data, int start, int length)
    {
      this.Source = file;
      this.Data = data;
      this.Start = start;
      this.Length = length;
    }
  }

  /// <summary>
  /// Same page walk as RecordSequenceGenerator, with a token check before each page read, so a
  /// cancellation takes effect between pages and surfaces from MoveNext as an
  /// OperationCanceledException.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class CancellableRecordGenerator : GeneratedSequenceBase<Frame>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public SasFile Source;
    public CancellationToken Cancellation;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public IEnumerator<int> Enumerator;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int State;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Frame Current;

    public CancellableRecordGenerator(
      SasFile file,
      CancellationToken cancellation,
      IEnumerator<int> enumerator,
      int state,
      Frame current)
    {
      this.Source = file;
      this.Cancellation = cancellation;
      this.Enumerator = enumerator;
      this.State = state;
      this.Current = current;
    }

    public override int GenerateNext(ref IEnumerable<Frame> next)
    {
      bool advance;
      switch (this.State)
      {
        case 1:
          advance = false;
          break;
        case 2:
          advance = true;
          break;
        case 3:
          this.Current = null;
          return 0;
        default:
          this.Source.Reader.BaseStream.Seek(this.Source.Header.HeaderLength, SeekOrigin.Begin);
          this.Enumerator = ((IEnumerable<int>) SeqModule.ToList<int>(Operators.CreateSequence<int>(Operators.OperatorIntrinsics.RangeInt32(1, 1, this.Source.Header.PageCount)))).GetEnumerator();
          this.State = 1;
          advance = true;
          break;
      }
      if (advance && this.Enumerator.MoveNext())
      {
        // The check comes before ReadBytes, so a cancelled walk stops without taking another page
        // from the stream.
        this.Cancellation.ThrowIfCancellationRequested();
        byte[] page = this.Source.Reader.ReadBytes(this.Source.Header.PageLength);
        if (page.Length < this.Source.Header.PageLength)
          throw new Exception(StringLookup.LookupString(-1667705048));
        this.State = 2;
        this.Current = this.Source.ReadSubheader(page);
        return 1;
      }
      this.State = 3;
      LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.Enumerator);
      this.Enumerator = null;
      this.Current = null;
      return 0;
    }

    public override void Close()
    {
      Exception error = null;
      while (this.State != 3)
      {
        try
        {
          if (this.State != 0)
          {
            this.State = 3;
            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.Enumerator);
          }
          this.State = 3;
          this.Current = null;
        }
        catch (Exception ex)
        {
          error = ex;
        }
      }
      if (error == null)
        return;
      throw error;
    }

    public override bool CheckClose
    {
      get
      {
        return this.State != 0 && this.State != 3;
      }
    }

    public override Frame LastGenerated
    {
      [DebuggerNonUserCode]
      get
      {
        return this.Current;
      }
    }

    [DebuggerNonUserCode]
    public override IEnumerator<Frame> GetFreshEnumerator()
    {
      // The token carries over into every fresh enumeration.
      return new SasRecordReader.CancellableRecordGenerator(this.Source, this.Cancellation, null, 0, null);
    }
  }

  /// <summary>
  /// Maps an item index to Offset + index * Stride; Seq.init in ReadEntrySequences feeds it 0, 1, 2
  /// and so on. Example: Offset 40 and Stride 100 map index 2 to 240.
  /// </summary>
  [Serializable]
  internal sealed class LinearIndexMapper : FSharpFunc<int, int>
  {
    public int Offset;
    public int Stride;

    [DebuggerNonUserCode]
    internal LinearIndexMapper(int offset, int stride)
    {
      this.Offset = offset;
      this.Stride = stride;
    }

    public override int Invoke(int index)
    {
      return this.Offset + index * this.Stride;
    }
  }

  /// <summary>
  /// A fourth sink that ignores its string and returns the F# unit value.
  /// </summary>
  [Serializable]
  internal sealed class StringSinkQuaternary : FSharpFunc<string, Unit>
  {
    internal static readonly SasRecordReader.StringSinkQuaternary Instance = new SasRecordReader.StringSinkQuaternary();

    [DebuggerNonUserCode]
    internal StringSinkQuaternary()
    {
    }

    public override Unit Invoke(string text)
    {
      return null;
    }
  }
}
