/*
 * Models a closed set of selection choices as one base class plus nested subclasses, each instance
 * tagged with an integer. The four cases without data (tags 0–3) are shared singletons, and the
 * five cases with data (tags 4–8) are nested subclasses built through the New* factories. The Is*
 * properties, ordering, hashing and equality all switch on the tag and then downcast to the
 * matching subclass to read its data. Ordering compares tags first, so cases sort in tag order
 * before their data is consulted.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using MetadataSelection = Morph.FSContracts.Profiling.Views.TableMetadataSelection;
using TableMetadataSelectionMode = Morph.FSContracts.Profiling.Views.TableMetadataSelectionMode;

namespace Morph.DataServices.Profiling;

[Serializable]
public class SelectionMode : IEquatable<SelectionMode>, IStructuralEquatable, IComparable<SelectionMode>, IComparable, IStructuralComparable
{
    /// <summary>
    /// Discriminator that must agree with the runtime subclass (4 Rows, 5 Row, 6 PossibleAbove, 7
    /// PossibleBelow, 8 TableMetadataSelection), because Compare, Equals and GetHashCode cast on
    /// its value alone.
    /// </summary>
    internal readonly int _tag;

    /// <summary>
    /// Shared instances for the cases without data; because the default branches of Equals treat a
    /// matching tag as equal, any other instance built with tag 0 would still equal All.
    /// </summary>
    internal static readonly SelectionMode _all = new SelectionMode(0);
    internal static readonly SelectionMode _possible = new SelectionMode(1);
    internal static readonly SelectionMode _unselectAll = new SelectionMode(2);
    internal static readonly SelectionMode _excluded = new SelectionMode(3);

    /// <summary>
    /// Internal, so only this assembly picks tags; calling it directly with tags 4–8 and no
    /// subclass would make the tag-based casts throw InvalidCastException.
    /// </summary>
    internal SelectionMode(int tag)
    {
        _tag = tag;
    }

    public static SelectionMode All => _all;
    public bool IsAll => Tag == 0;

    public static SelectionMode Possible => _possible;
    public bool IsPossible => Tag == 1;

    public static SelectionMode UnselectAll => _unselectAll;
    public bool IsUnselectAll => Tag == 2;

    public static SelectionMode Excluded => _excluded;
    public bool IsExcluded => Tag == 3;

    /// <summary>
    /// The array reference is stored as given, so later changes to that array change this value's
    /// equality, hash and ordering.
    /// </summary>
    public static SelectionMode NewRows(int[] item) => new Rows(item);
    public bool IsRows => Tag == 4;

    public static SelectionMode NewRow(int item1, bool item2) => new Row(item1, item2);
    public bool IsRow => Tag == 5;

    public static SelectionMode NewPossibleAbove(int item1, bool item2) => new PossibleAbove(item1, item2);
    public bool IsPossibleAbove => Tag == 6;

    public static SelectionMode NewPossibleBelow(int item1, bool item2) => new PossibleBelow(item1, item2);
    public bool IsPossibleBelow => Tag == 7;

    public static SelectionMode NewTableMetadataSelection(MetadataSelection _metadataSelection, TableMetadataSelectionMode _metadataSelectionMode)
        => new TableMetadataSelection(_metadataSelection, _metadataSelectionMode);
    public bool IsTableMetadataSelection => Tag == 8;

    public int Tag => _tag;

    public int CompareTo(SelectionMode obj)
    {
        return Compare(obj, LanguagePrimitives.GenericComparer);
    }

    /// <summary>
    /// Casts the argument, so a non-SelectionMode throws InvalidCastException, while null reaches
    /// Compare and yields 1.
    /// </summary>
    public int CompareTo(object obj)
    {
        return CompareTo((SelectionMode)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
        return Compare((SelectionMode)obj, comp);
    }

    /// <summary>
    /// A null other sorts before every instance. Different tags return their difference, e.g. All
    /// (0) against Row (5) gives -5; tags stay within 0–8, so this cannot overflow.
    /// </summary>
    private int Compare(SelectionMode other, IComparer comp)
    {
        if (other == null)
        {
            return 1;
        }
        if (_tag != other._tag)
        {
            return _tag - other._tag;
        }
        switch (Tag)
        {
            case 4:
                // Int arrays are ordered by F#'s structural comparison through the supplied
                // comparer rather than by reference.
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, ((Rows)this).item, ((Rows)other).item);
            case 5:
            {
                var x = (Row)this;
                var y = (Row)other;
                // Row, PossibleAbove and PossibleBelow all order by the int first, then by the
                // bool with false before true.
                return CompareItems(x.item1, x.item2, y.item1, y.item2);
            }
            case 6:
            {
                var x = (PossibleAbove)this;
                var y = (PossibleAbove)other;
                return CompareItems(x.item1, x.item2, y.item1, y.item2);
            }
            case 7:
            {
                var x = (PossibleBelow)this;
                var y = (PossibleBelow)other;
                return CompareItems(x.item1, x.item2, y.item1, y.item2);
            }
            case 8:
            {
                var x = (TableMetadataSelection)this;
                var y = (TableMetadataSelection)other;
                // The selection decides the order, and the mode is only a tie-breaker.
                int result = x._metadataSelection.CompareTo(y._metadataSelection, comp);
                if (result != 0)
                {
                    return result;
                }
                return x._metadataSelectionMode.CompareTo(y._metadataSelectionMode, comp);
            }
            default:
                // Cases without data compare equal once their tags match.
                return 0;
        }
    }

    /// <summary>
    /// Yields -1, 0 or 1 using comparisons instead of subtraction, so extremes cannot overflow:
    /// int.MinValue against 1 gives -1. On equal ints, true against false gives 1.
    /// </summary>
    private static int CompareItems(int left1, bool left2, int right1, bool right2)
    {
        int result = (left1 > right1 ? 1 : 0) - (left1 < right1 ? 1 : 0);
        if (result != 0)
        {
            return result;
        }
        return (left2 ? 1 : 0) - (right2 ? 1 : 0);
    }

    /// <summary>
    /// Hash mixing step that wraps silently under unchecked. Example: Combine(5, 1) = -1640531527 +
    /// (1 + (320 + 1)) = -1640531205.
    /// </summary>
    private static int Combine(int hash, int value)
    {
        return unchecked(-1640531527 + (value + ((hash << 6) + (hash >> 2))));
    }

    /// <summary>
    /// The tag seeds every combination, so matching data in different cases tends to hash
    /// differently. Cases without data hash to their bare tag.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
        switch (Tag)
        {
            case 4:
                return Combine(4, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ((Rows)this).item));
            case 5:
            {
                var x = (Row)this;
                // The bool is folded in before the int, the reverse of the comparison order. That
                // is harmless because only consistency with Equals matters.
                return Combine(Combine(5, x.item2 ? 1 : 0), x.item1);
            }
            case 6:
            {
                var x = (PossibleAbove)this;
                return Combine(Combine(6, x.item2 ? 1 : 0), x.item1);
            }
            case 7:
            {
                var x = (PossibleBelow)this;
                return Combine(Combine(7, x.item2 ? 1 : 0), x.item1);
            }
            case 8:
            {
                var x = (TableMetadataSelection)this;
                // The mode is hashed before the selection. Both parts are also checked by Equals,
                // which keeps equal values hashing alike.
                return Combine(Combine(8, x._metadataSelectionMode.GetHashCode(comp)), x._metadataSelection.GetHashCode(comp));
            }
            default:
                return _tag;
        }
    }

    /// <summary>
    /// Sealed, so subclasses cannot break the hashing that Equals depends on; routes through F#'s
    /// generic equality comparer.
    /// </summary>
    public sealed override int GetHashCode()
    {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Same case-by-case checks as Equals(SelectionMode), except the comparer is passed down to the
    /// array and metadata data.
    /// </summary>
    public bool Equals(SelectionMode obj, IEqualityComparer comp)
    {
        if (obj == null || _tag != obj._tag)
        {
            return false;
        }
        switch (Tag)
        {
            case 4:
                // Arrays match element by element through the comparer, so two distinct arrays
                // with the same contents are equal.
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ((Rows)this).item, ((Rows)obj).item);
            case 5:
            {
                var x = (Row)this;
                var y = (Row)obj;
                return x.item1 == y.item1 && x.item2 == y.item2;
            }
            case 6:
            {
                var x = (PossibleAbove)this;
                var y = (PossibleAbove)obj;
                return x.item1 == y.item1 && x.item2 == y.item2;
            }
            case 7:
            {
                var x = (PossibleBelow)this;
                var y = (PossibleBelow)obj;
                return x.item1 == y.item1 && x.item2 == y.item2;
            }
            case 8:
            {
                var x = (TableMetadataSelection)this;
                var y = (TableMetadataSelection)obj;
                return x._metadataSelection.Equals(y._metadataSelection, comp)
                    && x._metadataSelectionMode.Equals(y._metadataSelectionMode, comp);
            }
            default:
                return true;
        }
    }

    /// <summary>
    /// Null or a foreign type returns false instead of throwing, unlike CompareTo(object).
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
        SelectionMode other = obj as SelectionMode;
        if (other != null)
        {
            return Equals(other, comp);
        }
        return false;
    }

    public bool Equals(SelectionMode obj)
    {
        if (obj == null || _tag != obj._tag)
        {
            return false;
        }
        switch (Tag)
        {
            case 4:
                // Uses F#'s element-wise structural equality for the arrays, so equal contents
                // suffice.
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((Rows)this).item, ((Rows)obj).item);
            case 5:
            {
                var x = (Row)this;
                var y = (Row)obj;
                return x.item1 == y.item1 && x.item2 == y.item2;
            }
            case 6:
            {
                var x = (PossibleAbove)this;
                var y = (PossibleAbove)obj;
                return x.item1 == y.item1 && x.item2 == y.item2;
            }
            case 7:
            {
                var x = (PossibleBelow)this;
                var y = (PossibleBelow)obj;
                return x.item1 == y.item1 && x.item2 == y.item2;
            }
            case 8:
            {
                var x = (TableMetadataSelection)this;
                var y = (TableMetadataSelection)obj;
                // The data's own parameterless Equals is used here, with no comparer involved.
                return x._metadataSelection.Equals(y._metadataSelection)
                    && x._metadataSelectionMode.Equals(y._metadataSelectionMode);
            }
            default:
                return true;
        }
    }

    /// <summary>
    /// Sealed together with GetHashCode so that equality and hashing stay paired for every case.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
        SelectionMode other = obj as SelectionMode;
        if (other != null)
        {
            return Equals(other);
        }
        return false;
    }

    /// <summary>
    /// Case with tag 6, holding an int and a bool that drive its ordering, hashing and equality.
    /// </summary>
    [Serializable]
    public class PossibleAbove : SelectionMode
    {
        internal readonly int item1;
        internal readonly bool item2;

        internal PossibleAbove(int item1, bool item2) : base(6)
        {
            this.item1 = item1;
            this.item2 = item2;
        }

        public int Item1 => item1;
        public bool Item2 => item2;
    }

    [Serializable]
    public class PossibleBelow : SelectionMode
    {
        internal readonly int item1;
        internal readonly bool item2;

        internal PossibleBelow(int item1, bool item2) : base(7)
        {
            this.item1 = item1;
            this.item2 = item2;
        }

        public int Item1 => item1;
        public bool Item2 => item2;
    }

    [Serializable]
    public class Row : SelectionMode
    {
        internal readonly int item1;
        internal readonly bool item2;

        internal Row(int item1, bool item2) : base(5)
        {
            this.item1 = item1;
            this.item2 = item2;
        }

        public int Item1 => item1;
        public bool Item2 => item2;
    }

    [Serializable]
    public class Rows : SelectionMode
    {
        /// <summary>
        /// A null array is accepted here without a check; equality, hashing and ordering then
        /// depend on F#'s generic handling of null.
        /// </summary>
        internal readonly int[] item;

        internal Rows(int[] item) : base(4)
        {
            this.item = item;
        }

        public int[] Item => item;
    }

    [Serializable]
    public class TableMetadataSelection : SelectionMode
    {
        internal readonly MetadataSelection _metadataSelection;
        internal readonly TableMetadataSelectionMode _metadataSelectionMode;

        /// <summary>
        /// Tag 8 combines a metadata selection with its mode; both take part in ordering, hashing
        /// and equality.
        /// </summary>
        internal TableMetadataSelection(MetadataSelection metadataSelection, TableMetadataSelectionMode metadataSelectionMode) : base(8)
        {
            _metadataSelection = metadataSelection;
            _metadataSelectionMode = metadataSelectionMode;
        }

        /// <summary>
        /// Lowercase read-only accessors over the two stored fields.
        /// </summary>
        public MetadataSelection metadataSelection => _metadataSelection;
        public TableMetadataSelectionMode metadataSelectionMode => _metadataSelectionMode;
    }
}
