/*
 * Defines the cases of the SubHeader union as sealed subclasses, plus the structural equality and
 * hashing they share. Each subclass wraps one or more values and passes a fixed case number to the
 * base constructor. GetHashCode and both Equals overloads switch on fxy. Each case casts this to
 * the subclass whose constructor passes that number, and Equals casts the other object the same
 * way once the _tag check has passed. A hash starts from the case number and folds in each field
 * through CombineHash, and equality compares those same fields. A nested proxy class per case
 * gives the debugger a view object.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Sas
{
    internal static partial class Core
    {
        internal partial class SubHeader : global::System.IEquatable<SubHeader>, global::System.Collections.IStructuralEquatable, global::System.IComparable<SubHeader>, global::System.IComparable, global::System.Collections.IStructuralComparable
        {
            /// <summary>
            /// Case 6 wraps an immutable F# list of ColumnAttribute values, and equality and
            /// hashing walk that list element by element rather than comparing references.
            /// </summary>
            [SpecialName]
            [global::System.Serializable]
            [DebuggerTypeProxy(typeof(ColumnAttributesProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class ColumnAttributes : SubHeader
            {
                /// <summary>
                /// Passes 6 to the base constructor, which is the number the switches in
                /// GetHashCode and Equals use to cast back to this class and the seed of its hash.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal ColumnAttributes(FSharpList<ColumnAttribute> item) : base(6)
                {
                    this.item = item;
                }

                /// <summary>
                /// The CompilationMapping attribute marks this property as field 0 of case 6, which
                /// is how F# reflection and printing find the case's fields.
                /// </summary>
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal FSharpList<ColumnAttribute> Item
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return item;
                    }
                }

                /// <summary>
                /// Hidden from the debugger so the proxy view is shown instead; being readonly, the
                /// reference cannot be reassigned after construction, which keeps the hash stable
                /// while the value sits in a dictionary or set.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpList<ColumnAttribute> item;
            }

            /// <summary>
            /// Case 2 holds a single int, so equality is plain integer comparison and the hash is
            /// CombineHash(2, item).
            /// </summary>
            [SpecialName]
            [global::System.Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(ColumnCountProxy))]
            internal sealed class ColumnCount : SubHeader
            {
                /// <summary>
                /// The number 2 passed here must match the case label in the switches below, or the
                /// casts there would throw InvalidCastException.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal ColumnCount(int item) : base(2)
                {
                    this.item = item;
                }

                /// <summary>
                /// Field 0 of case 2 for F# reflection.
                /// </summary>
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal int Item
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return item;
                    }
                }

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly int item;
            }

            /// <summary>
            /// Case 7 wraps a Core.ColumnFormatLabel, which is a different type from this nested
            /// class. Inside SubHeader the bare name would resolve to the nested class, so the
            /// outer type has to be written with its Core qualifier.
            /// </summary>
            [SpecialName]
            [global::System.Serializable]
            [DebuggerTypeProxy(typeof(ColumnFormatLabelProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class ColumnFormatLabel : SubHeader
            {
                /// <summary>
                /// Passes 7 to the base; equality and hashing for this case defer entirely to the
                /// wrapped value's own Equals and GetHashCode(comp).
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal ColumnFormatLabel(Core.ColumnFormatLabel item) : base(7)
                {
                    this.item = item;
                }

                /// <summary>
                /// Field 0 of case 7; the property type is the outer Core.ColumnFormatLabel, not
                /// this class.
                /// </summary>
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal Core.ColumnFormatLabel Item
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return item;
                    }
                }

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Core.ColumnFormatLabel item;
            }

            /// <summary>
            /// Case 5 wraps an F# list of Core.ColumnName, qualified for the same reason as case 7,
            /// because the nested class shares the name.
            /// </summary>
            [SpecialName]
            [global::System.Serializable]
            [DebuggerTypeProxy(typeof(ColumnNameProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed class ColumnName : SubHeader
            {
                /// <summary>
                /// Passes 5 to the base; the list reference is stored as given.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal ColumnName(FSharpList<Core.ColumnName> item) : base(5)
                {
                    this.item = item;
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal FSharpList<Core.ColumnName> Item
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return item;
                    }
                }

                /// <summary>
                /// Readonly reference to an immutable F# list, so the contents compared by Equals
                /// cannot change after construction.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly FSharpList<Core.ColumnName> item;
            }

            /// <summary>
            /// Case 4 holds raw bytes; equality compares array contents through F# generic
            /// equality, so two distinct arrays with the same bytes are equal.
            /// </summary>
            [SpecialName]
            [global::System.Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(ColumnTextProxy))]
            internal sealed class ColumnText : SubHeader
            {
                /// <summary>
                /// Keeps the caller's array reference without copying, so writing into that array
                /// afterwards changes this value's equality and hash.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal ColumnText(byte[] item) : base(4)
                {
                    this.item = item;
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal byte[] Item
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return item;
                    }
                }

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly byte[] item;
            }

            [SpecialName]
            [global::System.Serializable]
            [DebuggerTypeProxy(typeof(UnknownSubHeaderProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal sealed partial class UnknownSubHeader : SubHeader
            {
                /// <summary>
                /// Case 10 holds raw bytes; like case 4 its equality and hash are by array content,
                /// and the caller's array is kept by reference.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal UnknownSubHeader(byte[] item) : base(10)
                {
                    this.item = item;
                }

                /// <summary>
                /// The debugger reads this field through UnknownSubHeaderProxy.Item.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly byte[] item;
            }

            /// <summary>
            /// Case 9 pairs a SubHeaderPointer with a byte array; two values are equal only when
            /// both parts are equal.
            /// </summary>
            [SpecialName]
            [global::System.Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(DataPointerProxy))]
            internal sealed class DataPointer : SubHeader
            {
                /// <summary>
                /// Passes 9 to the base and stores both references as given; the array is not
                /// copied.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal DataPointer(Core.SubHeaderPointer item1, byte[] item2) : base(9)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }

                /// <summary>
                /// Field 0 of case 9 for F# reflection; its equality and hash come from
                /// SubHeaderPointer's own members.
                /// </summary>
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal Core.SubHeaderPointer Item1
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return item1;
                    }
                }

                /// <summary>
                /// Field 1 of case 9; compared by content, not by reference.
                /// </summary>
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9, 1)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal byte[] Item2
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return item2;
                    }
                }

                /// <summary>
                /// Readonly pointer part, folded into the hash last in GetHashCode.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly Core.SubHeaderPointer item1;

                /// <summary>
                /// Readonly array reference, whose elements can still be written through the
                /// caller's reference.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly byte[] item2;
            }

            /// <summary>
            /// Case 1 carries four ints and two shorts; equality requires all six to match pairwise
            /// and in position.
            /// </summary>
            [SpecialName]
            [global::System.Serializable]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(RowsProxy))]
            internal sealed class Rows : SubHeader
            {
                /// <summary>
                /// Passes 1 to the base; argument order matters, since item1 to item6 are compared
                /// by position.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal Rows(int item1, int item2, int item3, int item4, short item5, short item6) : base(1)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                    this.item3 = item3;
                    this.item4 = item4;
                    this.item5 = item5;
                    this.item6 = item6;
                }

                /// <summary>
                /// Fields 0 to 5 of case 1 are numbered in constructor order for F# reflection.
                /// </summary>
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal int Item1
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return item1;
                    }
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 1)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal int Item2
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return item2;
                    }
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 2)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal int Item3
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return item3;
                    }
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 3)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal int Item4
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return item4;
                    }
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 4)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal short Item5
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return item5;
                    }
                }

                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 5)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                internal short Item6
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return item6;
                    }
                }

                /// <summary>
                /// All six Rows fields are readonly value types, so a Rows value is fully immutable
                /// once built.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly int item1;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly int item2;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly int item3;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly int item4;

                /// <summary>
                /// The two short fields pass through ShortHash before being combined, while the
                /// four int fields are combined directly.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly short item5;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly short item6;
            }

            /// <summary>
            /// Mixes one value into a running hash by adding the value to the hash shifted left 6
            /// plus the hash shifted right 2, then adding -1640531527. The right shift is
            /// arithmetic, so a negative hash stays negative in that term, and the sum wraps on
            /// overflow in the default unchecked context. Example: hash 2, value 3 gives 128 + 0 +
            /// 3 = 131, and -1640531527 + 131 = -1640531396.
            /// </summary>
            private static int CombineHash(int hash, int value)
            {
                return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
            }

            /// <summary>
            /// Widens a short to an int whose low 16 bits are the raw bits and whose high 16 bits
            /// are the value shifted up. Examples: 2 gives 2 | 131072 = 131074, and -1 gives 65535
            /// | -65536 = -1.
            /// </summary>
            private static int ShortHash(short value)
            {
                return (ushort)value | value << 16;
            }

            /// <summary>
            /// Structural hash that uses comp for the array and list fields and each field type's
            /// own GetHashCode(comp) for nested values. Each case seeds with its case number, so
            /// different cases holding equal payloads usually hash apart.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                int result;
                // Each label matches the number a subclass passes to the base constructor, and the
                // cast in that branch depends on that match.
                switch (this.fxy)
                {
                    case 1:
                        {
                            var rows = (Rows)this;
                            // The fields are folded from item6 down to item1, so swapping two
                            // fields usually changes the hash even when their values are the same.
                            result = 1;
                            result = CombineHash(result, ShortHash(rows.item6));
                            result = CombineHash(result, ShortHash(rows.item5));
                            result = CombineHash(result, rows.item4);
                            result = CombineHash(result, rows.item3);
                            result = CombineHash(result, rows.item2);
                            result = CombineHash(result, rows.item1);
                            return result;
                        }

                    case 2:
                        {
                            var columnCount = (ColumnCount)this;
                            result = 2;
                            // Example: item 3 gives CombineHash(2, 3) = -1640531396.
                            return CombineHash(result, columnCount.item);
                        }

                    case 4:
                        {
                            var columnText = (ColumnText)this;
                            result = 4;
                            // Hashes the array by its contents through the F# intrinsic with comp,
                            // so equal byte sequences in different arrays get the same hash.
                            return CombineHash(result, global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, columnText.item));
                        }

                    case 5:
                        {
                            var columnName = (ColumnName)this;
                            result = 5;
                            // Delegates to the F# list's structural hash, which visits the
                            // elements with comp.
                            return CombineHash(result, columnName.item.GetHashCode(comp));
                        }

                    case 6:
                        {
                            var columnAttributes = (ColumnAttributes)this;
                            result = 6;
                            return CombineHash(result, columnAttributes.item.GetHashCode(comp));
                        }

                    case 7:
                        {
                            var columnFormatLabel = (ColumnFormatLabel)this;
                            result = 7;
                            return CombineHash(result, columnFormatLabel.item.GetHashCode(comp));
                        }

                    case 9:
                        {
                            var dataPointer = (DataPointer)this;
                            result = 9;
                            // Hashes the bytes before the pointer, the reverse of the field order,
                            // so the pointer's hash is mixed in last.
                            result = CombineHash(result, global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, dataPointer.item2));
                            result = CombineHash(result, dataPointer.item1.GetHashCode(comp));
                            return result;
                        }

                    case 10:
                        {
                            var unknownSubHeader = (UnknownSubHeader)this;
                            result = 10;
                            return CombineHash(result, global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, unknownSubHeader.item));
                        }

                    default:
                        // Any number without a branch hashes to _tag itself with no field data.
                        return _tag;
                }
            }

            /// <summary>
            /// Uses F# generic equality semantics for the nested structural hash, which pairs with
            /// the content-based comparison in Equals.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Structural equality through an external comparer, as used by IStructuralEquatable
            /// callers; comp is passed on to every array, list and nested value.
            /// </summary>
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                // A null or non-SubHeader argument is simply unequal, with no exception.
                var subHeader = obj as SubHeader;
                if (subHeader == null)
                    return false;

                // Checking _tag first lets the branches below cast the other object to the same
                // subclass as this.
                if (_tag != subHeader._tag)
                    return false;

                switch (this.fxy)
                {
                    case 1:
                        {
                            var rows = (Rows)this;
                            var rows2 = (Rows)subHeader;
                            // The && chain stops at the first field that differs.
                            return rows.item1 == rows2.item1 && rows.item2 == rows2.item2 && rows.item3 == rows2.item3 && rows.item4 == rows2.item4 && rows.item5 == rows2.item5 && rows.item6 == rows2.item6;
                        }

                    case 2:
                        return ((ColumnCount)this).item == ((ColumnCount)subHeader).item;

                    case 4:
                        // Compares array contents element by element through the intrinsic with
                        // comp; two null arrays compare equal there.
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, ((ColumnText)this).item, ((ColumnText)subHeader).item);

                    case 5:
                        // The list's own structural Equals walks both lists pairwise with comp, so
                        // lists of different lengths are unequal.
                        return ((ColumnName)this).item.Equals((object)((ColumnName)subHeader).item, comp);

                    case 6:
                        return ((ColumnAttributes)this).item.Equals((object)((ColumnAttributes)subHeader).item, comp);

                    case 7:
                        return ((ColumnFormatLabel)this).item.Equals((object)((ColumnFormatLabel)subHeader).item, comp);

                    case 9:
                        {
                            var dataPointer = (DataPointer)this;
                            var dataPointer2 = (DataPointer)subHeader;
                            // The pointer is compared first, and the byte comparison runs only
                            // when the pointers match.
                            return dataPointer.item1.Equals((object)dataPointer2.item1, comp) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, dataPointer.item2, dataPointer2.item2);
                        }

                    case 10:
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, ((UnknownSubHeader)this).item, ((UnknownSubHeader)subHeader).item);

                    default:
                        // With equal _tag and no fields to compare, any remaining case counts as
                        // equal.
                        return true;
                }
            }

            /// <summary>
            /// Typed equality used by IEquatable callers and by Equals(object). It follows the same
            /// field order as the comparer overload, but uses the F# ER intrinsics for arrays and
            /// lists in place of an external comparer.
            /// </summary>
            public bool Equals(SubHeader obj)
            {
                // Null is never equal to an instance, so Equals(null) returns false rather than
                // throwing.
                if (obj == null)
                    return false;

                // Different _tag values are unequal before any cast is tried.
                if (_tag != obj._tag)
                    return false;

                switch (this.fxy)
                {
                    case 1:
                        {
                            var rows = (Rows)this;
                            var rows2 = (Rows)obj;
                            return rows.item1 == rows2.item1 && rows.item2 == rows2.item2 && rows.item3 == rows2.item3 && rows.item4 == rows2.item4 && rows.item5 == rows2.item5 && rows.item6 == rows2.item6;
                        }

                    case 2:
                        return ((ColumnCount)this).item == ((ColumnCount)obj).item;

                    case 4:
                        // The ER intrinsic compares the byte arrays element by element.
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(((ColumnText)this).item, ((ColumnText)obj).item);

                    case 5:
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<Core.ColumnName>>(((ColumnName)this).item, ((ColumnName)obj).item);

                    case 6:
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpList<Core.ColumnAttribute>>(((ColumnAttributes)this).item, ((ColumnAttributes)obj).item);

                    case 7:
                        // Uses the typed Equals of Core.ColumnFormatLabel, while the comparer
                        // overload above calls its Equals(object, comp).
                        return ((ColumnFormatLabel)this).item.Equals(((ColumnFormatLabel)obj).item);

                    case 9:
                        {
                            var dataPointer = (DataPointer)this;
                            var dataPointer2 = (DataPointer)obj;
                            // Both parts must match, and the array is compared only once the
                            // pointers are equal.
                            return dataPointer.item1.Equals(dataPointer2.item1) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(dataPointer.item2, dataPointer2.item2);
                        }

                    case 10:
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(((UnknownSubHeader)this).item, ((UnknownSubHeader)obj).item);

                    default:
                        // Any number without a branch compares equal once the tags have matched.
                        return true;
                }
            }

            /// <summary>
            /// Casting with as sends any non-SubHeader to the null check in Equals(SubHeader),
            /// which returns false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                return this.Equals(obj as SubHeader);
            }

            /// <summary>
            /// The DebuggerTypeProxy attributes on the cases name these classes, and the debugger
            /// shows the proxy's members in place of the case object. Each proxy holds the
            /// displayed value in a field hidden from the debugger.
            /// </summary>
            [SpecialName]
            internal sealed class ColumnAttributesProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ColumnAttributes value;

                [global::System.Diagnostics.DebuggerNonUserCode]
                public ColumnAttributesProxy(ColumnAttributes value)
                {
                    this.value = value;
                }
            }

            [SpecialName]
            internal sealed class ColumnCountProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ColumnCount value;

                [global::System.Diagnostics.DebuggerNonUserCode]
                public ColumnCountProxy(ColumnCount value)
                {
                    this.value = value;
                }
            }

            [SpecialName]
            internal sealed class UnknownSubHeaderProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal UnknownSubHeader value;

                [global::System.Diagnostics.DebuggerNonUserCode]
                public UnknownSubHeaderProxy(UnknownSubHeader value)
                {
                    this.value = value;
                }

                /// <summary>
                /// Exposes the case's bytes to the debugger as field 0 of case 10, reading the
                /// hidden field of the wrapped value.
                /// </summary>
                [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 10, 0)]
                [global::System.Diagnostics.DebuggerNonUserCode]
                public byte[] Item
                {
                    [global::System.Diagnostics.DebuggerNonUserCode]
                    get
                    {
                        return value.item;
                    }
                }
            }

            [SpecialName]
            internal sealed class ColumnFormatLabelProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ColumnFormatLabel value;

                [global::System.Diagnostics.DebuggerNonUserCode]
                public ColumnFormatLabelProxy(ColumnFormatLabel value)
                {
                    this.value = value;
                }
            }

            [SpecialName]
            internal sealed class ColumnTextProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ColumnText value;

                [global::System.Diagnostics.DebuggerNonUserCode]
                public ColumnTextProxy(ColumnText value)
                {
                    this.value = value;
                }
            }

            [SpecialName]
            internal sealed class ColumnNameProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal ColumnName value;

                [global::System.Diagnostics.DebuggerNonUserCode]
                public ColumnNameProxy(ColumnName value)
                {
                    this.value = value;
                }
            }

            [SpecialName]
            internal sealed class DataPointerProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal DataPointer value;

                [global::System.Diagnostics.DebuggerNonUserCode]
                public DataPointerProxy(DataPointer value)
                {
                    this.value = value;
                }
            }

            [SpecialName]
            internal sealed class RowsProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Rows value;

                [global::System.Diagnostics.DebuggerNonUserCode]
                public RowsProxy(Rows value)
                {
                    // Keeps the Rows instance being displayed; the hidden field stops the debugger
                    // from showing it twice.
                    this.value = value;
                }
            }
        }
    }
}
