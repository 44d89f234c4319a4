/*
 * Defines two tagged value types, Frame and DataValue, plus a small record Cell2, and gives each
 * of them ordering, equality and hashing. It also defines function objects that wrap curried
 * formatters. Each union stores its case number in Kind. Ordering first compares those numbers,
 * and only same-case values reach the per-case helpers CompareTree, CompareDatum, TreeEquals and
 * TreeHash. Cell2 compares its three fields in a fixed order. Each formatter object calls its
 * Inner function and either returns the result or wraps it in another function object.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal static partial class ComparisonHelpers {
    /// <summary>
    /// Curried formatter taking a T0 and then a DataValue. Invoke applies only the first argument
    /// to Inner and wraps the partial result in ValueStringFunc, so the DataValue argument is
    /// supplied later by whoever calls the returned function.
    /// </summary>
    [Serializable]
    internal sealed class RightMultiplyGenericFormatter<T0> : FSharpFunc<T0, FSharpFunc<DataValue, string>> {
        /// <summary>
        /// Wrapped two-step formatter; it is public and mutable, so it is read at each Invoke
        /// rather than captured once.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<T0, FSharpFunc<DataValue, string>> Inner;
        [DebuggerNonUserCode]
        internal RightMultiplyGenericFormatter(FSharpFunc<T0, FSharpFunc<DataValue, string>> inner) { Inner = inner; }
        /// <summary>
        /// Inner runs once for each Invoke; the ValueStringFunc returned for that call reuses the
        /// same partially applied formatter.
        /// </summary>
        public override FSharpFunc<DataValue, string> Invoke(T0 value) {
            FSharpFunc<DataValue, string> formatter = Inner.Invoke(value);
            return new ValueStringFunc(formatter);
        }
    }
    /// <summary>
    /// Four-case union: ListFrame (tag 0), BytesFrame (tag 1), ListBytesFrame (tag 2) and a
    /// field-less Empty case (tag 3). The tag decides the cross-case order, and the subclass fields
    /// decide equality within a case.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
    internal class Frame : IEquatable<Frame>, IStructuralEquatable, IComparable<Frame>, IComparable, IStructuralComparable {
        /// <summary>
        /// Case number 0 to 3, set once by the base constructor each subclass calls; Tag and every
        /// IsX property read it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int Kind;
        /// <summary>
        /// The only instance with tag 3, so every use of Empty shares one object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Frame Singleton = new Frame(3);
        [DebuggerNonUserCode]
        internal Frame(int kind) { Kind = kind; }
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [DebuggerNonUserCode]
        internal static Frame FromList(FSharpList<Datum> items) { return new ListFrame(items); }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal bool IsList {
            get {
                return Tag == 0;
            }
        }
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        internal static Frame FromBytes(int code, byte[] payload) { return new BytesFrame(code, payload); }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal bool IsBytes {
            get {
                return Tag == 1;
            }
        }
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        [DebuggerNonUserCode]
        internal static Frame FromListAndBytes(FSharpList<Datum> items, int count, byte[] data) { return new ListBytesFrame(items, count, data); }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal bool IsListBytes {
            get {
                return Tag == 2;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal static Frame Empty {
            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            [DebuggerNonUserCode]
            get { return Singleton; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal bool IsEmpty {
            get {
                return Tag == 3;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal int Tag {
            // Tag and Kind are the same value; the IsX properties test it against the numbers used
            // in the subclass constructors.
            get { return Kind; }
        }
        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay() {
            // Debugger display text, built by applying a printf-style format, fetched by key from
            // StringLookup, to this frame.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Frame, string>>(new PrintfFormat<FSharpFunc<Frame, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528))).Invoke(this);
        }
        public override string ToString() {
            // Formats the frame with a different lookup key; Cell2.ToString and DataValue.ToString
            // use this same key.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Frame, string>>(new PrintfFormat<FSharpFunc<Frame, string>, Unit, string, string, Frame>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }
        /// <summary>
        /// A null frame sorts before any non-null one, and two nulls are equal. Different cases
        /// order by tag difference: ListFrame against BytesFrame gives 0 - 1 = -1, so lower tags
        /// sort first. Same-case frames are passed to CompareTree with a null third argument.
        /// </summary>
        public int CompareTo(Frame other) {
            if (this != null) {
                if (other != null) {
                    int kind = Kind;
                    int otherKind = other.Kind;
                    if (kind == otherKind) {
                        return CompareTree(this, other, null);
                    } else {
                        // The result's sign is what matters; with tags limited to 0 to 3 the
                        // difference ranges from -3 to 3 and cannot overflow.
                        return kind - otherKind;
                    }
                } else {
                    return 1;
                }
            } else if (other != null) {
                return -1;
            } else {
                return 0;
            }
        }
        public int CompareTo(object other) {
            // A non-null argument that isn't a Frame makes the cast throw InvalidCastException; a
            // null argument reaches the null branch and yields 1.
            return CompareTo((Frame)other);
        }
        /// <summary>
        /// Same ordering as CompareTo(Frame), except that same-case frames go to CompareTreeWith
        /// together with the caller's comparer, so nested values can follow that comparer.
        /// </summary>
        public int CompareTo(object other, IComparer comparer) {
            Frame otherFrame = (Frame)other;
            if (this != null) {
                if (otherFrame != null) {
                    int kind = Kind;
                    int otherKind = otherFrame.Kind;
                    if (kind == otherKind) {
                        return CompareTreeWith(comparer, this, otherFrame, null);
                    } else {
                        return kind - otherKind;
                    }
                } else {
                    return 1;
                }
            } else if (otherFrame != null) {
                return -1;
            } else {
                return 0;
            }
        }
        public int GetHashCode(IEqualityComparer comparer) {
            if (this != null) {
                // The whole hash comes from TreeHash, which receives the comparer; the tag is not
                // mixed in at this level.
                return TreeHash(comparer, this, null);
            } else {
                return 0;
            }
        }
        /// <summary>
        /// Uses F# generic equality semantics so that the plain hash matches structural Equals.
        /// </summary>
        public sealed override int GetHashCode() {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Structural equality that threads a comparer through TreeEquals; two nulls are equal and
        /// null never equals a non-null frame.
        /// </summary>
        internal bool EqualsWith(Frame other, IEqualityComparer comparer) {
            if (this != null) {
                if (other != null) {
                    return TreeEquals(this, other, comparer, null);
                } else {
                    return false;
                }
            } else {
                return !(other != null);
            }
        }
        public bool Equals(object other, IEqualityComparer comparer) {
            // The as-cast yields null for non-Frame arguments, which then compare unequal instead
            // of throwing.
            Frame otherFrame = other as Frame;
            if (otherFrame != null) {
                return EqualsWith(otherFrame, comparer);
            } else {
                return false;
            }
        }
        /// <summary>
        /// Frames of different tags are never equal. Same-tag frames compare their fields with F#
        /// ER generic equality, under which NaN equals NaN and byte arrays match element by element
        /// rather than by reference.
        /// </summary>
        public bool Equals(Frame other) {
            if (this != null) {
                if (other != null) {
                    int kind = Kind;
                    int otherKind = other.Kind;
                    if (kind == otherKind) {
                        switch (Tag) {
                            case 0: {
                                ListFrame list = (ListFrame)this;
                                ListFrame otherList = (ListFrame)other;
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(list.Items, otherList.Items);
                            }
                            case 1: {
                                BytesFrame bytes = (BytesFrame)this;
                                BytesFrame otherBytes = (BytesFrame)other;
                                // The code is compared first, so the byte arrays are read only
                                // when the codes already match.
                                if (bytes.Code == otherBytes.Code) {
                                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(bytes.Payload, otherBytes.Payload);
                                } else {
                                    return false;
                                }
                            }
                            case 2: {
                                ListBytesFrame listBytes = (ListBytesFrame)this;
                                ListBytesFrame otherListBytes = (ListBytesFrame)other;
                                // Fields are checked in order: items, then count, then data. The
                                // first mismatch returns false without looking at the later
                                // fields.
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(listBytes.Items, otherListBytes.Items)) {
                                    if (listBytes.Count == otherListBytes.Count) {
                                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(listBytes.Data, otherListBytes.Data);
                                    } else {
                                        return false;
                                    }
                                } else {
                                    return false;
                                }
                            }
                            // Only tag 3 reaches here once the tags match, and Empty carries no
                            // fields, so equal tags are enough.
                            default: {
                                return true;
                            }
                        }
                    } else {
                        return false;
                    }
                } else {
                    return false;
                }
            } else {
                return !(other != null);
            }
        }
        public sealed override bool Equals(object other) {
            // Non-Frame arguments, null included, give false.
            Frame otherFrame = other as Frame;
            if (otherFrame != null) {
                return Equals(otherFrame);
            } else {
                return false;
            }
        }
        /// <summary>
        /// Tag 2 case; the debugger shows it through ListBytesFrameView.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(ListBytesFrameView))]
        internal sealed class ListBytesFrame : Frame {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpList<Datum> Items;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int Count;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly byte[] Data;
            [DebuggerNonUserCode]
            internal ListBytesFrame(FSharpList<Datum> items, int count, byte[] data) : base(2) {
                Items = items;
                Count = count;
                Data = data;
            }
        }
        /// <summary>
        /// Debugger proxy that holds a BytesFrame so the frame's fields show under one node.
        /// </summary>
        [SpecialName]
        internal sealed class BytesFrameView {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal BytesFrame Frame;
            [DebuggerNonUserCode]
            public BytesFrameView(BytesFrame frame) { Frame = frame; }
        }
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(BytesFrameView))]
        internal sealed class BytesFrame : Frame {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int Code;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly byte[] Payload;
            [DebuggerNonUserCode]
            internal BytesFrame(int code, byte[] payload) : base(1) {
                Code = code;
                Payload = payload;
            }
        }
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(ListFrameView))]
        internal sealed class ListFrame : Frame {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpList<Datum> Items;
            /// <summary>
            /// Base tag 0 connects this class to IsList and to case 0 in Equals.
            /// </summary>
            [DebuggerNonUserCode]
            internal ListFrame(FSharpList<Datum> items) : base(0) { Items = items; }
        }
        /// <summary>
        /// Debugger proxy for ListFrame, holding the frame it displays.
        /// </summary>
        [SpecialName]
        internal sealed class ListFrameView {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ListFrame Frame;
            [DebuggerNonUserCode]
            public ListFrameView(ListFrame frame) { Frame = frame; }
        }
        /// <summary>
        /// Debugger proxy for ListBytesFrame, holding the frame it displays.
        /// </summary>
        [SpecialName]
        internal sealed class ListBytesFrameView {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ListBytesFrame Frame;
            [DebuggerNonUserCode]
            public ListBytesFrameView(ListBytesFrame frame) { Frame = frame; }
        }
    }
    /// <summary>
    /// Single-argument formatter that forwards each DataValue unchanged to Inner and returns its
    /// string.
    /// </summary>
    [Serializable]
    internal sealed class StringFormatter : FSharpFunc<DataValue, string> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<DataValue, string> Inner;
        [DebuggerNonUserCode]
        internal StringFormatter(FSharpFunc<DataValue, string> inner) { Inner = inner; }
        public override string Invoke(DataValue value) {
            return Inner.Invoke(value);
        }
    }
    /// <summary>
    /// Curried formatter taking a DataValue and then an int. Invoke applies the first argument to
    /// Inner and wraps the resulting int-to-string function in IndexedStringFunc.
    /// </summary>
    [Serializable]
    internal sealed class IndexedFormatter : FSharpFunc<DataValue, FSharpFunc<int, string>> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public FSharpFunc<DataValue, FSharpFunc<int, string>> Inner;
        [DebuggerNonUserCode]
        internal IndexedFormatter(FSharpFunc<DataValue, FSharpFunc<int, string>> inner) { Inner = inner; }
        public override FSharpFunc<int, string> Invoke(DataValue value) {
            FSharpFunc<int, string> formatter = Inner.Invoke(value);
            return new IndexedStringFunc(formatter);
        }
    }
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed partial class Cell2 : IEquatable<Cell2>, IStructuralEquatable, IComparable<Cell2>, IComparable, IStructuralComparable {
        /// <summary>
        /// Cell2 is a record of Index, Offset and Kind, ordered lexicographically in that field
        /// order and equal only when all three match. Its fields are assignable, so a Cell2 must
        /// not be changed while it is a key in a hashed or sorted collection.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int Index;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal int Offset;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte Kind;
        internal Cell2(int index, int offset, byte kind) {
            Index = index;
            Offset = offset;
            Kind = kind;
        }
        /// <summary>
        /// Uses the same lookup key as Frame.ToString.
        /// </summary>
        public override string ToString() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Cell2, string>>(new PrintfFormat<FSharpFunc<Cell2, string>, Unit, string, string, Cell2>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }
        /// <summary>
        /// Lexicographic order: Index, then Offset, then Kind. For example (1,5,0) against (1,3,9)
        /// has equal indexes, and 5 &gt; 3 returns 1 before Kind is read. Null sorts first.
        /// </summary>
        public int CompareTo(Cell2 other) {
            if (this != null) {
                if (other != null) {
                    int result;
                    int index = Index;
                    int otherIndex = other.Index;
                    // (a>b)-(a<b) produces exactly -1, 0 or 1 and, unlike a - b, cannot overflow
                    // on extreme ints such as int.MinValue against 1.
                    result = ((index > otherIndex ? 1 : 0) - (index < otherIndex ? 1 : 0));
                    if (result < 0) {
                        return result;
                    } else if (result > 0) {
                        return result;
                    } else {
                        int offset = Offset;
                        int otherOffset = other.Offset;
                        int offsetResult = ((offset > otherOffset ? 1 : 0) - (offset < otherOffset ? 1 : 0));
                        if (offsetResult < 0) {
                            return offsetResult;
                        } else if (offsetResult > 0) {
                            return offsetResult;
                        } else {
                            byte kind = Kind;
                            byte otherKind = other.Kind;
                            // Both bytes widen to non-negative uints, so Kind is ordered from 0 to
                            // 255.
                            return ((uint)kind > (uint)otherKind) ? 1 : (((uint)kind < (uint)otherKind) ? (-1) : 0);
                        }
                    }
                } else {
                    return 1;
                }
            } else if (other != null) {
                return -1;
            } else {
                return 0;
            }
        }
        public int CompareTo(object other) {
            return CompareTo((Cell2)other);
        }
        /// <summary>
        /// The comparer is accepted but not used; the ordering is identical to CompareTo(Cell2).
        /// </summary>
        public int CompareTo(object other, IComparer comparer) {
            // Non-Cell2 arguments throw on the cast, while null takes the null branch and yields
            // 1.
            Cell2 otherCell = (Cell2)other;
            if (this != null) {
                if (otherCell != null) {
                    int result;
                    int index = Index;
                    int otherIndex = otherCell.Index;
                    result = (index > otherIndex ? 1 : 0) - (index < otherIndex ? 1 : 0);
                    if (result < 0) {
                        return result;
                    } else if (result > 0) {
                        return result;
                    } else {
                        int offset = Offset;
                        int otherOffset = otherCell.Offset;
                        int offsetResult = (offset > otherOffset ? 1 : 0) - (offset < otherOffset ? 1 : 0);
                        if (offsetResult < 0) {
                            return offsetResult;
                        } else if (offsetResult > 0) {
                            return offsetResult;
                        } else {
                            byte kind = Kind;
                            byte otherKind = otherCell.Kind;
                            return ((uint)kind > (uint)otherKind) ? 1 : (((uint)kind < (uint)otherKind) ? (-1) : 0);
                        }
                    }
                } else {
                    return 1;
                }
            } else if (otherCell != null) {
                return -1;
            } else {
                return 0;
            }
        }
        /// <summary>
        /// Folds Kind, then Offset, then Index, the reverse of the field order, each into hash = C
        /// + (field + (hash &lt;&lt; 6) + (hash &gt;&gt; 2)) starting from 0. Ints wrap on
        /// overflow. The comparer is ignored.
        /// </summary>
        public int GetHashCode(IEqualityComparer comparer) {
            if (this != null) {
                int hash = 0;
                // First step from hash 0: the shift terms are 0, so the result is the constant
                // plus Kind.
                hash = -1640531527 + (Kind + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (Offset + ((hash << 6) + (hash >> 2)));
                hash = -1640531527 + (Index + ((hash << 6) + (hash >> 2)));
                return hash;
            } else {
                return 0;
            }
        }
        public sealed override int GetHashCode() {
            // Gives the same value as the comparer overload, because that overload ignores its
            // argument.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object other, IEqualityComparer comparer) {
            Cell2 self = this;
            // Non-Cell2 arguments give false; matching ones go to EqualsWithComparer.
            Cell2 otherCell = other as Cell2;
            if (otherCell != null) {
                return self.EqualsWithComparer(otherCell, comparer);
            } else {
                return false;
            }
        }
        /// <summary>
        /// Fields are compared in the order Index, Offset, Kind, and the first difference stops the
        /// check. Two nulls are equal.
        /// </summary>
        public bool Equals(Cell2 other) {
            if (this != null) {
                if (other != null) {
                    if (Index == other.Index) {
                        if (Offset == other.Offset) {
                            return Kind == other.Kind;
                        } else {
                            return false;
                        }
                    } else {
                        return false;
                    }
                } else {
                    return false;
                }
            } else {
                return !(other != null);
            }
        }
        public sealed override bool Equals(object other) {
            // Null or non-Cell2 arguments give false.
            Cell2 otherCell = other as Cell2;
            if (otherCell != null) {
                return Equals(otherCell);
            } else {
                return false;
            }
        }
    }
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
    internal partial class DataValue : IEquatable<DataValue>, IStructuralEquatable, IComparable<DataValue>, IComparable, IStructuralComparable {
        /// <summary>
        /// DataValue is a six-case union: tag 0 holds a double (DoubleDatum), tags 1, 2 and 3 each
        /// hold a DateTime (DateCase, DateSpanValue, DateStampValue), tag 4 holds a string
        /// (TextCase), and tag 5 is a shared field-less Empty. Kind stores the case number.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int Kind;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly DataValue Singleton = new DataValue(5);
        [DebuggerNonUserCode]
        internal DataValue(int kind) { Kind = kind; }
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        [DebuggerNonUserCode]
        internal static DataValue FromNumber(double value) { return new DoubleDatum(value); }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal bool IsNumber {
            get {
                return Tag == 0;
            }
        }
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        internal static DataValue FromDate(DateTime value) { return new DateCase(value); }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal bool IsDate {
            get {
                return Tag == 1;
            }
        }
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        [DebuggerNonUserCode]
        internal static DataValue FromUtcDate(DateTime value) { return new DateSpanValue(value); }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal bool IsUtcDate {
            get {
                return Tag == 2;
            }
        }
        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        [DebuggerNonUserCode]
        internal static DataValue FromStamp(DateTime value) { return new DateStampValue(value); }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal bool IsStamp {
            get {
                return Tag == 3;
            }
        }
        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        [DebuggerNonUserCode]
        internal static DataValue FromText(string value) { return new TextCase(value); }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal bool IsText {
            get {
                return Tag == 4;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal static DataValue Empty {
            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            [DebuggerNonUserCode]
            get { return Singleton; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal bool IsEmpty {
            get {
                return Tag == 5;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        internal int Tag {
            // Tag is Kind; the IsX properties compare it with 0 through 5.
            get { return Kind; }
        }
        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay() {
            // Debugger text, formatted with the same lookup key that Frame uses for its debugger
            // display.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DataValue, string>>(new PrintfFormat<FSharpFunc<DataValue, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528))).Invoke(this);
        }
        public override string ToString() {
            // Uses the same format lookup as Frame.ToString and Cell2.ToString.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DataValue, string>>(new PrintfFormat<FSharpFunc<DataValue, string>, Unit, string, string, DataValue>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }
        /// <summary>
        /// Same null and tag rules as Frame, with tags 0 to 5: a number against text gives 0 - 4 =
        /// -4, so numbers sort first. Same-case values go to CompareDatum with a null third
        /// argument.
        /// </summary>
        public int CompareTo(DataValue other) {
            if (this != null) {
                if (other != null) {
                    int kind = Kind;
                    int otherKind = other.Kind;
                    if (kind == otherKind) {
                        return CompareDatum(this, other, null);
                    } else {
                        return kind - otherKind;
                    }
                } else {
                    return 1;
                }
            } else if (other != null) {
                return -1;
            } else {
                return 0;
            }
        }
        public int CompareTo(object other) {
            // Non-DataValue arguments throw on the cast; null reaches the null branch and yields
            // 1.
            return CompareTo((DataValue)other);
        }
    }
}
