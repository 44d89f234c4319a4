using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

/// <summary>
/// The record and union types of the SAS7BDAT reader (SasFile, SasRecordReader) that the comparison
/// helpers order, hash and compare: the file header (Snapshot), the row layout (RecordLayout), a
/// column (Index), the parsed subheaders (Datum and the pieces they hold) and the cell values.
/// </summary>
internal static partial class ComparisonHelpers
{
    /// <summary>Forwards a formatter that takes a cell value (a printf closure).</summary>
    [Serializable]
    internal sealed class ValueStringFunc : FSharpFunc<DataValue, string>
    {
        public FSharpFunc<DataValue, string> Inner;

        internal ValueStringFunc(FSharpFunc<DataValue, string> inner) { Inner = inner; }

        public override string Invoke(DataValue value) { return Inner.Invoke(value); }
    }

    /// <summary>Forwards a formatter that takes an index (a printf closure).</summary>
    [Serializable]
    internal sealed class IndexedStringFunc : FSharpFunc<int, string>
    {
        public FSharpFunc<int, string> Inner;

        internal IndexedStringFunc(FSharpFunc<int, string> inner) { Inner = inner; }

        public override string Invoke(int value) { return Inner.Invoke(value); }
    }

    /// <summary>
    /// The printf closures of the DataValue operators' error messages: each takes the two operands
    /// one at a time and hands them to the format. The captured conversion functions play no part
    /// in the message.
    /// </summary>
    [Serializable]
    internal class OperandFormatter<TLeft, TRight> : FSharpFunc<TLeft, FSharpFunc<TRight, string>>
    {
        public FSharpFunc<TLeft, FSharpFunc<TRight, string>> Inner;

        internal OperandFormatter(FSharpFunc<TLeft, FSharpFunc<TRight, string>> inner) { Inner = inner; }

        public override FSharpFunc<TRight, string> Invoke(TLeft left) { return Inner.Invoke(left); }
    }

    [Serializable]
    internal sealed class AddErrorFormatter : OperandFormatter<DataValue, DataValue>
    {
        internal AddErrorFormatter(FSharpFunc<DataValue, FSharpFunc<DataValue, string>> inner) : base(inner) { }
    }

    [Serializable]
    internal sealed class SubtractErrorFormatter : OperandFormatter<DataValue, DataValue>
    {
        internal SubtractErrorFormatter(FSharpFunc<DataValue, FSharpFunc<DataValue, string>> inner) : base(inner) { }
    }

    [Serializable]
    internal sealed class MultiplyErrorFormatter : OperandFormatter<DataValue, DataValue>
    {
        internal MultiplyErrorFormatter(FSharpFunc<DataValue, FSharpFunc<DataValue, string>> inner) : base(inner) { }
    }

    [Serializable]
    internal sealed class DivideErrorFormatter : OperandFormatter<DataValue, DataValue>
    {
        internal DivideErrorFormatter(FSharpFunc<DataValue, FSharpFunc<DataValue, string>> inner) : base(inner) { }
    }

    [Serializable]
    internal sealed class SubtractGenericFormatter<T> : OperandFormatter<DataValue, T>
    {
        internal SubtractGenericFormatter(FSharpFunc<DataValue, FSharpFunc<T, string>> inner) : base(inner) { }
    }

    [Serializable]
    internal sealed class MapErrorFormatter<T> : OperandFormatter<DataValue, T>
    {
        public FSharpFunc<T, double> ToNumber;
        public FSharpFunc<T, T> Negate;

        internal MapErrorFormatter(FSharpFunc<T, double> toNumber, FSharpFunc<T, T> negate, FSharpFunc<DataValue, FSharpFunc<T, string>> inner) : base(inner)
        {
            ToNumber = toNumber;
            Negate = negate;
        }
    }

    [Serializable]
    internal sealed class LeftSubtractFormatter<T> : OperandFormatter<T, DataValue>
    {
        internal LeftSubtractFormatter(FSharpFunc<T, FSharpFunc<DataValue, string>> inner) : base(inner) { }
    }

    [Serializable]
    internal sealed class LeftMapFormatter<T> : OperandFormatter<T, DataValue>
    {
        public FSharpFunc<T, double> ToNumber;

        internal LeftMapFormatter(FSharpFunc<T, double> toNumber, FSharpFunc<T, FSharpFunc<DataValue, string>> inner) : base(inner) { ToNumber = toNumber; }
    }

    [Serializable]
    internal sealed class RightMultiplyFormatter<T> : OperandFormatter<T, DataValue>
    {
        internal RightMultiplyFormatter(FSharpFunc<T, FSharpFunc<DataValue, string>> inner) : base(inner) { }
    }

    [Serializable]
    internal sealed class ScaleErrorFormatter<T> : OperandFormatter<T, DataValue>
    {
        public FSharpFunc<T, double> ToNumber;
        public FSharpFunc<T, int> ToCount;

        internal ScaleErrorFormatter(FSharpFunc<T, double> toNumber, FSharpFunc<T, int> toCount, FSharpFunc<T, FSharpFunc<DataValue, string>> inner) : base(inner)
        {
            ToNumber = toNumber;
            ToCount = toCount;
        }
    }

    [Serializable]
    internal sealed class RightScaleFormatter<T> : OperandFormatter<T, DataValue>
    {
        public FSharpFunc<T, double> ToNumber;
        public FSharpFunc<T, int> ToCount;

        internal RightScaleFormatter(FSharpFunc<T, double> toNumber, FSharpFunc<T, int> toCount, FSharpFunc<T, FSharpFunc<DataValue, string>> inner) : base(inner)
        {
            ToNumber = toNumber;
            ToCount = toCount;
        }
    }

    /// <summary>
    /// Byte order of the file. Numbers cut out of a page are turned into the machine's order through
    /// it (see the slice closures of SasRecordReader).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class ByteSliceSpec : IEquatable<ByteSliceSpec>, IComparable<ByteSliceSpec>, IComparable
    {
        internal readonly int Tag;

        private ByteSliceSpec(int tag) { Tag = tag; }

        internal static readonly ByteSliceSpec LittleEndian = new ByteSliceSpec(0);

        internal static readonly ByteSliceSpec BigEndian = new ByteSliceSpec(1);

        internal bool IsLittleEndian => Tag == 0;

        /// <summary>True when bytes read in this order must be reversed for BitConverter.</summary>
        internal bool NeedsReverse => IsLittleEndian != BitConverter.IsLittleEndian;

        /// <summary>Copies the bytes in the machine's order.</summary>
        internal T[] ToMachineOrder<T>(T[] items)
        {
            if (!NeedsReverse)
            {
                return items;
            }
            T[] copy = (T[])items.Clone();
            Array.Reverse(copy);
            return copy;
        }

        public bool Equals(ByteSliceSpec other) => other != null && Tag == other.Tag;

        public override bool Equals(object obj) => Equals(obj as ByteSliceSpec);

        public override int GetHashCode() => Tag;

        public int CompareTo(ByteSliceSpec other) => other == null ? 1 : Tag.CompareTo(other.Tag);

        public int CompareTo(object obj) => CompareTo((ByteSliceSpec)obj);
    }

    /// <summary>
    /// The file header. Equality and ordering go through the helpers above (FullEquals,
    /// CompareWithDates); the page geometry follows from the header's fields.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class Snapshot : IEquatable<Snapshot>, IStructuralEquatable, IComparable<Snapshot>, IComparable, IStructuralComparable
    {
        /// <summary>Data set name.</summary>
        internal readonly string Name;
        /// <summary>Date the file was created.</summary>
        internal readonly DateTime StartDate;
        /// <summary>Date the file was last modified.</summary>
        internal readonly DateTime EndDate;
        /// <summary>Release the file was written by: major, minor and revision numbers.</summary>
        internal readonly int Major;
        internal readonly int Minor;
        internal readonly int Revision;
        /// <summary>Host, operating system version, maker and name, as the header stores them.</summary>
        internal readonly string Scope;
        internal readonly string Category;
        internal readonly string Group;
        internal readonly string Label;
        /// <summary>Character set code of the text columns.</summary>
        internal readonly byte Encoding;
        internal readonly ByteSliceSpec SliceSpec;
        /// <summary>4 for a 32-bit file, 8 for a 64-bit one.</summary>
        internal readonly int IntegerLength;
        internal readonly int HeaderLength;
        internal readonly int PageLength;
        internal readonly int PageCount;

        internal Snapshot(string name, DateTime startDate, DateTime endDate, int major, int minor, int revision,
            string scope, string category, string group, string label, byte encoding, ByteSliceSpec sliceSpec,
            int integerLength, int headerLength, int pageLength, int pageCount)
        {
            Name = name;
            StartDate = startDate;
            EndDate = endDate;
            Major = major;
            Minor = minor;
            Revision = revision;
            Scope = scope;
            Category = category;
            Group = group;
            Label = label;
            Encoding = encoding;
            SliceSpec = sliceSpec;
            IntegerLength = integerLength;
            HeaderLength = headerLength;
            PageLength = pageLength;
            PageCount = pageCount;
        }

        /// <summary>Bytes before the page type in each page: 16 in a 32-bit file, 32 in a 64-bit one.</summary>
        internal int PageBitOffset => IntegerLength == 8 ? 32 : 16;

        /// <summary>One subheader pointer: two integers and two flag bytes, padded (12 or 24 bytes).</summary>
        internal int SubheaderPointerLength => IntegerLength == 8 ? 24 : 12;

        public int CompareTo(Snapshot other) => other == null ? 1 : CompareWithDates(this, other, null);

        public int CompareTo(object obj) => CompareTo((Snapshot)obj);

        public int CompareTo(object obj, IComparer comparer) => CompareTo((Snapshot)obj);

        public bool Equals(Snapshot other) => other != null && FullEquals(this, other, null);

        public override bool Equals(object obj) => Equals(obj as Snapshot);

        public bool Equals(object obj, IEqualityComparer comparer) => Equals(obj as Snapshot);

        public int GetHashCode(IEqualityComparer comparer)
        {
            int hash = 0;
            hash = CombineHash(hash, Label == null ? 0 : Label.GetHashCode());
            hash = CombineHash(hash, Group == null ? 0 : Group.GetHashCode());
            hash = CombineHash(hash, Category == null ? 0 : Category.GetHashCode());
            hash = CombineHash(hash, Scope == null ? 0 : Scope.GetHashCode());
            hash = CombineHash(hash, Revision);
            hash = CombineHash(hash, Minor);
            hash = CombineHash(hash, Major);
            hash = CombineHash(hash, EndDate.GetHashCode());
            hash = CombineHash(hash, StartDate.GetHashCode());
            return CombineHash(hash, Name == null ? 0 : Name.GetHashCode());
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>How the rows of the file are packed.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
    internal class PayloadDescriptor
    {
        internal readonly int Tag;

        internal PayloadDescriptor(int tag) { Tag = tag; }

        /// <summary>Rows are stored as they are, RowLength bytes each.</summary>
        internal static readonly PayloadDescriptor Uncompressed = new PayloadDescriptor(0);

        /// <summary>Rows are run-length packed; Name is the compression name the file gives.</summary>
        internal sealed class CompressedPayload : PayloadDescriptor
        {
            internal readonly string Name;

            internal CompressedPayload(string name) : base(1) { Name = name; }
        }

        /// <summary>Rows are read from the page buffer itself; Name is the compression name the file gives.</summary>
        internal sealed class RawPayload : PayloadDescriptor
        {
            internal readonly string Name;

            internal RawPayload(string name) : base(2) { Name = name; }
        }
    }

    /// <summary>The layout of one row: its length, packing and columns.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class RecordLayout
    {
        internal readonly int RowLength;
        internal readonly PayloadDescriptor Compression;
        internal readonly Index[] Columns;

        internal RecordLayout(int rowLength, PayloadDescriptor compression, Index[] columns)
        {
            RowLength = rowLength;
            Compression = compression;
            Columns = columns;
        }

        /// <summary>The columns (the name the import helpers use).</summary>
        internal Index[] kzq => Columns;
    }

    /// <summary>Type of a column.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class ValueKind : IEquatable<ValueKind>, IStructuralEquatable, IComparable<ValueKind>, IComparable
    {
        internal readonly int Tag;

        private ValueKind(int tag) { Tag = tag; }

        internal static readonly ValueKind Number = new ValueKind(0);

        internal static readonly ValueKind Text = new ValueKind(1);

        public bool Equals(ValueKind other) => other != null && Tag == other.Tag;

        public bool Equals(object obj, IEqualityComparer comparer) => Equals(obj as ValueKind);

        public override bool Equals(object obj) => Equals(obj as ValueKind);

        public int GetHashCode(IEqualityComparer comparer) => Tag;

        public override int GetHashCode() => Tag;

        public int CompareTo(ValueKind other) => other == null ? 1 : Tag.CompareTo(other.Tag);

        public int CompareTo(object obj) => CompareTo((ValueKind)obj);
    }

    /// <summary>One column: its one-based number, name, type, place in the row, format and label.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class Index : IEquatable<Index>, IComparable<Index>, IComparable
    {
        internal readonly int Number;
        internal readonly string Name;
        internal readonly ValueKind Kind;
        internal readonly int Offset;
        internal readonly string Format;
        internal readonly string Label;
        internal readonly int Length;

        internal Index(int number, string name, ValueKind kind, int offset, string format, string label, int length)
        {
            Number = number;
            Name = name;
            Kind = kind;
            Offset = offset;
            Format = format;
            Label = label;
            Length = length;
        }

        /// <summary>The names CompareIndex reads: the column number, its format and its width.</summary>
        internal int Position => Number;
        internal string Key => Format;
        internal int Count => Length;

        public int CompareTo(Index other) => other == null ? 1 : CompareIndex(this, other, 0, null);

        public int CompareTo(object obj) => CompareTo((Index)obj);

        public bool Equals(Index other) =>
            other != null && Number == other.Number && string.Equals(Name, other.Name) && Kind.Equals(other.Kind)
            && Offset == other.Offset && string.Equals(Format, other.Format) && string.Equals(Label, other.Label)
            && Length == other.Length;

        public override bool Equals(object obj) => Equals(obj as Index);

        public override int GetHashCode()
        {
            int hash = 0;
            hash = CombineHash(hash, Length);
            hash = CombineHash(hash, Label == null ? 0 : Label.GetHashCode());
            hash = CombineHash(hash, Format == null ? 0 : Format.GetHashCode());
            hash = CombineHash(hash, Offset);
            hash = CombineHash(hash, Kind.Tag);
            hash = CombineHash(hash, Name == null ? 0 : Name.GetHashCode());
            return CombineHash(hash, Number);
        }
    }

    /// <summary>Kind of a metadata subheader, found by its signature.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class LookupEntry : IEquatable<LookupEntry>, IComparable<LookupEntry>, IComparable
    {
        internal readonly int Tag;

        private LookupEntry(int tag) { Tag = tag; }

        internal static readonly LookupEntry RowSize = new LookupEntry(0);
        internal static readonly LookupEntry ColumnSize = new LookupEntry(1);
        internal static readonly LookupEntry SubheaderCounts = new LookupEntry(2);
        internal static readonly LookupEntry ColumnText = new LookupEntry(3);
        internal static readonly LookupEntry ColumnName = new LookupEntry(4);
        internal static readonly LookupEntry ColumnAttributes = new LookupEntry(5);
        internal static readonly LookupEntry FormatAndLabel = new LookupEntry(6);
        internal static readonly LookupEntry ColumnList = new LookupEntry(7);

        public bool Equals(LookupEntry other) => other != null && Tag == other.Tag;

        public override bool Equals(object obj) => Equals(obj as LookupEntry);

        public override int GetHashCode() => Tag;

        public int CompareTo(LookupEntry other) => other == null ? 1 : Tag.CompareTo(other.Tag);

        public int CompareTo(object obj) => CompareTo((LookupEntry)obj);
    }

    /// <summary>
    /// A subheader pointer: where the subheader stands in the page, its length, its compression flag
    /// and its type. Ordered by ComparePosition.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class Handle : IEquatable<Handle>, IComparable<Handle>, IComparable
    {
        internal readonly int Offset;
        internal readonly int Length;
        internal readonly int Compression;
        internal readonly int SubheaderType;

        internal Handle(int offset, int length, int compression, int subheaderType)
        {
            Offset = offset;
            Length = length;
            Compression = compression;
            SubheaderType = subheaderType;
        }

        internal int First => Offset;
        internal int Second => Length;
        internal int Third => Compression;
        internal int Fourth => SubheaderType;

        public int CompareTo(Handle other) => other == null ? 1 : ComparePosition(this, other, null);

        public int CompareTo(object obj) => CompareTo((Handle)obj);

        public bool Equals(Handle other) =>
            other != null && Offset == other.Offset && Length == other.Length && Compression == other.Compression
            && SubheaderType == other.SubheaderType;

        public override bool Equals(object obj) => Equals(obj as Handle);

        public override int GetHashCode()
        {
            int hash = 0;
            hash = CombineHash(hash, SubheaderType);
            hash = CombineHash(hash, Compression);
            hash = CombineHash(hash, Length);
            return CombineHash(hash, Offset);
        }
    }

    /// <summary>A column name pointer: the text block, and the offset and length of the name in it.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class Part : IEquatable<Part>
    {
        internal readonly short TextBlockIndex;
        internal readonly short TextOffset;
        internal readonly short TextLength;

        internal Part(short textBlockIndex, short textOffset, short textLength)
        {
            TextBlockIndex = textBlockIndex;
            TextOffset = textOffset;
            TextLength = textLength;
        }

        public bool Equals(Part other) =>
            other != null && TextBlockIndex == other.TextBlockIndex && TextOffset == other.TextOffset && TextLength == other.TextLength;

        public override bool Equals(object obj) => Equals(obj as Part);

        public override int GetHashCode() => CombineHash(CombineHash(CombineHash(0, TextLength), TextOffset), TextBlockIndex);
    }

    /// <summary>
    /// A column's format and label pointers: text block, offset and length of the format (Value1 to
    /// Value3), then of the label (Value4 to Value6). Ordered by CompareFingerprint, hashed by
    /// FingerprintHash.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class Element : IEquatable<Element>, IComparable<Element>, IComparable
    {
        internal readonly short Value1;
        internal readonly short Value2;
        internal readonly short Value3;
        internal readonly short Value4;
        internal readonly short Value5;
        internal readonly short Value6;

        internal Element(short value1, short value2, short value3, short value4, short value5, short value6)
        {
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
            Value4 = value4;
            Value5 = value5;
            Value6 = value6;
        }

        internal short FormatOffset => Value2;
        internal short FormatLength => Value3;
        internal short LabelOffset => Value5;
        internal short LabelLength => Value6;

        public int CompareTo(Element other) => other == null ? 1 : CompareFingerprint(this, other, null);

        public int CompareTo(object obj) => CompareTo((Element)obj);

        public bool Equals(Element other) =>
            other != null && Value1 == other.Value1 && Value2 == other.Value2 && Value3 == other.Value3
            && Value4 == other.Value4 && Value5 == other.Value5 && Value6 == other.Value6;

        public override bool Equals(object obj) => Equals(obj as Element);

        public override int GetHashCode() => FingerprintHash(this, null);
    }

    /// <summary>
    /// One parsed subheader. Cases: 0 Unknown (a subheader the reader skips), 1 RecordDatum (row
    /// size), 2 NumberDatum (column count), 3 Counts (subheader counts), 4 DigestDatum (column text
    /// block), 5 SeqDatum (column name pointers), 6 ListDatum (column attributes), 7 RefDatum (format
    /// and label), 8 ColumnListing (column list), 9 PairDatum (a packed row and the page it stands in).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
    internal class Datum : IEquatable<Datum>, IStructuralEquatable, IComparable<Datum>, IComparable, IStructuralComparable
    {
        internal readonly int Tag;

        internal Datum(int tag) { Tag = tag; }

        internal static readonly Datum Unknown = new Datum(0);
        internal static readonly Datum Counts = new Datum(3);
        internal static readonly Datum ColumnListing = new Datum(8);

        /// <summary>The case's fields in declaration order, for structural equality and ordering.</summary>
        internal virtual object[] Fields => Array.Empty<object>();

        public int CompareTo(object obj, IComparer comparer)
        {
            Datum other = (Datum)obj;
            if (other == null)
            {
                return 1;
            }
            if (Tag != other.Tag)
            {
                return Tag - other.Tag;
            }
            object[] mine = Fields;
            object[] theirs = other.Fields;
            for (int i = 0; i < mine.Length; i++)
            {
                int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comparer, mine[i], theirs[i]);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        public int CompareTo(Datum other) => CompareTo(other, LanguagePrimitives.GenericComparer);

        public int CompareTo(object obj) => CompareTo(obj, LanguagePrimitives.GenericComparer);

        public bool Equals(object obj, IEqualityComparer comparer)
        {
            Datum other = obj as Datum;
            if (other == null || Tag != other.Tag)
            {
                return false;
            }
            object[] mine = Fields;
            object[] theirs = other.Fields;
            for (int i = 0; i < mine.Length; i++)
            {
                if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, mine[i], theirs[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public bool Equals(Datum other) => Equals(other, LanguagePrimitives.GenericEqualityERComparer);

        public override bool Equals(object obj) => Equals(obj, LanguagePrimitives.GenericEqualityERComparer);

        public int GetHashCode(IEqualityComparer comparer)
        {
            int hash = Tag;
            foreach (object field in Fields)
            {
                hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, field));
            }
            return hash;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>Row size subheader: the row length, row count, column counts and rows per page.</summary>
        internal sealed class RecordDatum : Datum
        {
            internal readonly int RowLength;
            internal readonly int RowCount;
            internal readonly short ColumnCountPart1;
            internal readonly short ColumnCountPart2;
            internal readonly int MaxRowsPerPage;
            internal readonly int MixedRowCount;

            internal RecordDatum(int rowLength, int rowCount, short columnCountPart1, short columnCountPart2, int maxRowsPerPage, int mixedRowCount)
                : base(1)
            {
                RowLength = rowLength;
                RowCount = rowCount;
                ColumnCountPart1 = columnCountPart1;
                ColumnCountPart2 = columnCountPart2;
                MaxRowsPerPage = maxRowsPerPage;
                MixedRowCount = mixedRowCount;
            }

            /// <summary>The names CompareRegion reads: row length, row count, rows per page, mixed row count.</summary>
            internal int Value1 => RowLength;
            internal int Value2 => RowCount;
            internal int Value3 => MaxRowsPerPage;
            internal int Value4 => MixedRowCount;

            internal override object[] Fields => new object[] { RowLength, RowCount, ColumnCountPart1, ColumnCountPart2, MaxRowsPerPage, MixedRowCount };
        }

        /// <summary>Column size subheader: the number of columns.</summary>
        internal sealed class NumberDatum : Datum
        {
            internal readonly int Number;

            internal NumberDatum(int number) : base(2) { Number = number; }

            internal override object[] Fields => new object[] { Number };
        }

        /// <summary>Column text subheader: the whole block the names, formats and labels are cut from.</summary>
        internal sealed class DigestDatum : Datum
        {
            internal readonly byte[] Digest;

            internal DigestDatum(byte[] digest) : base(4) { Digest = digest; }

            internal override object[] Fields => new object[] { Digest };
        }

        /// <summary>Column name subheader: one name pointer per column.</summary>
        internal sealed class SeqDatum : Datum
        {
            internal readonly FSharpList<Part> Parts;

            internal SeqDatum(FSharpList<Part> parts) : base(5) { Parts = parts; }

            internal override object[] Fields => new object[] { Parts };
        }

        /// <summary>Column attributes subheader: offset, width and type per column.</summary>
        internal sealed class ListDatum : Datum
        {
            internal readonly FSharpList<Cell2> Items;

            internal ListDatum(FSharpList<Cell2> items) : base(6) { Items = items; }

            internal override object[] Fields => new object[] { Items };
        }

        /// <summary>Format and label subheader of one column.</summary>
        internal sealed class RefDatum : Datum
        {
            internal readonly Element Item;

            internal RefDatum(Element item) : base(7) { Item = item; }

            internal override object[] Fields => new object[] { Item };
        }

        /// <summary>A packed row kept as a subheader: its pointer and the page it stands in.</summary>
        internal sealed class PairDatum : Datum
        {
            internal readonly Handle Handle;
            internal readonly byte[] Data;

            internal PairDatum(Handle handle, byte[] data) : base(9)
            {
                Handle = handle;
                Data = data;
            }

            internal override object[] Fields => new object[] { Handle, Data };
        }
    }

    internal sealed partial class Cell2
    {
        /// <summary>Structural equality under a comparer: every field is a primitive.</summary>
        internal bool EqualsWithComparer(Cell2 other, IEqualityComparer comparer)
        {
            return Index == other.Index && Offset == other.Offset && Kind == other.Kind;
        }
    }

    internal partial class DataValue
    {
        public bool Equals(DataValue other)
        {
            if (other == null)
            {
                return false;
            }
            return DatumEquals(this, other, null);
        }

        public sealed override bool Equals(object obj) => Equals(obj as DataValue);

        /// <summary>Case 0: a number.</summary>
        internal sealed class DoubleDatum : DataValue
        {
            internal readonly double Value;

            internal DoubleDatum(double value) : base(0) { Value = value; }

            internal double Number => Value;
            internal double ktg => Value;
        }

        /// <summary>Case 1: a date.</summary>
        internal sealed class DateCase : DataValue
        {
            internal readonly DateTime Date;

            internal DateCase(DateTime date) : base(1) { Date = date; }

            internal DateTime kso => Date;
        }

        /// <summary>Case 2: a date and time.</summary>
        internal sealed class DateSpanValue : DataValue
        {
            internal readonly DateTime Date;

            internal DateSpanValue(DateTime date) : base(2) { Date = date; }

            internal DateTime ksw => Date;
        }

        /// <summary>Case 3: a time stamp.</summary>
        internal sealed class DateStampValue : DataValue
        {
            internal readonly DateTime Date;

            internal DateStampValue(DateTime date) : base(3) { Date = date; }

            internal DateTime ksy => Date;
        }

        /// <summary>Case 4: text.</summary>
        internal sealed class TextCase : DataValue
        {
            internal readonly string Text;

            internal TextCase(string text) : base(4) { Text = text; }

            internal string kss => Text;
        }
    }

    /// <summary>Reading numbers, dates and text out of the bytes of a row or a subheader.</summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class Encodings
    {
        /// <summary>Day 0 of the file's dates and date-times.</summary>
        private static readonly DateTime Epoch = new DateTime(1960, 1, 1);

        internal static byte[] GetBytes(string text)
        {
            return System.Text.Encoding.ASCII.GetBytes(text);
        }

        /// <summary>ASCII text with trailing blanks and zero bytes cut off.</summary>
        internal static string DecodeText(byte[] bytes)
        {
            return System.Text.Encoding.ASCII.GetString(bytes).TrimEnd(' ', '\0');
        }

        /// <summary>
        /// Character set of a header code: 20 UTF-8, 28 US-ASCII, 29 ISO-8859-1, 62 windows-1252;
        /// any other code, or a code page this machine does not have, gives ISO-8859-1.
        /// </summary>
        internal static System.Text.Encoding GetEncodingOrDefault(byte code)
        {
            try
            {
                switch (code)
                {
                    case 20:
                        return System.Text.Encoding.UTF8;
                    case 28:
                        return System.Text.Encoding.ASCII;
                    case 62:
                        return System.Text.Encoding.GetEncoding(1252);
                    default:
                        return System.Text.Encoding.Latin1;
                }
            }
            catch (ArgumentException)
            {
                return System.Text.Encoding.Latin1;
            }
            catch (NotSupportedException)
            {
                return System.Text.Encoding.Latin1;
            }
        }

        /// <summary>
        /// A stored number, in the machine's byte order, 1 to 8 bytes long: shorter numbers keep only
        /// the high bytes of the double. A missing value (NaN) gives None.
        /// </summary>
        internal static FSharpOption<double> ReadNumber(byte[] bytes)
        {
            if (bytes.Length == 0 || bytes.Length > 8)
            {
                return null;
            }
            byte[] full = new byte[8];
            Array.Copy(bytes, 0, full, BitConverter.IsLittleEndian ? 8 - bytes.Length : 0, bytes.Length);
            double value = BitConverter.ToDouble(full, 0);
            return double.IsNaN(value) ? null : FSharpOption<double>.Some(value);
        }

        /// <summary>A number of days since 1 January 1960.</summary>
        internal static FSharpOption<DateTime> ReadDate(byte[] bytes)
        {
            FSharpOption<double> days = ReadNumber(bytes);
            if (days == null || days.Value < -(Epoch - DateTime.MinValue).TotalDays || days.Value > (DateTime.MaxValue - Epoch).TotalDays)
            {
                return null;
            }
            return FSharpOption<DateTime>.Some(Epoch.AddDays(days.Value));
        }

        /// <summary>A number of seconds since midnight, 1 January 1960.</summary>
        internal static FSharpOption<DateTime> ReadDateTime(byte[] bytes)
        {
            FSharpOption<double> seconds = ReadNumber(bytes);
            if (seconds == null || seconds.Value < -(Epoch - DateTime.MinValue).TotalSeconds || seconds.Value > (DateTime.MaxValue - Epoch).TotalSeconds)
            {
                return null;
            }
            return FSharpOption<DateTime>.Some(Epoch.AddSeconds(seconds.Value));
        }
    }
}
