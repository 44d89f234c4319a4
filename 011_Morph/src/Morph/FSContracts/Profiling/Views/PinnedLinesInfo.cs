/*
 * Records which lines are pinned as a bit vector, along with a pin count and a flag for pinning by
 * the selection, and gives the record F#-style structural equality, hashing and ordering. Equality
 * and both comparisons check the bit vector first, then the count, then the flag, and stop at the
 * first difference. Hashing folds the same three fields in the reverse order. ToString defers to
 * F#'s %A printer.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Profiling.Views
{
    [Serializable]
    public sealed class PinnedLinesInfo : IEquatable<PinnedLinesInfo>, IStructuralEquatable, IComparable<PinnedLinesInfo>, IComparable, IStructuralComparable
    {
        internal BitArrayInline pinnedBits;
        internal int pinTally;
        internal bool selectionPinned;

        /// <summary>
        /// Stores the arguments as given. PinnedCount is not computed from the bits, so the caller
        /// must keep the two consistent.
        /// </summary>
        public PinnedLinesInfo(BitArrayInline vector, int pinnedCount, bool pinnedBySelected)
        {
            pinnedBits = vector;
            pinTally = pinnedCount;
            selectionPinned = pinnedBySelected;
        }

        public BitArrayInline Vector
        {
            get { return pinnedBits; }
        }

        public int PinnedCount
        {
            get { return pinTally; }
        }

        public bool PinnedBySelected
        {
            get { return selectionPinned; }
        }

        /// <summary>
        /// True only when some but not all lines are pinned. With a vector of length 10, counts of
        /// 0 or 10 give false and a count of 3 gives true.
        /// </summary>
        public bool ShouldPin
        {
            get { return pinTally != 0 && pinTally != pinnedBits.Length; }
        }

        public override string ToString()
        {
            var format = new PrintfFormat<FSharpFunc<PinnedLinesInfo, string>, Unit, string, string, PinnedLinesInfo>("%A");
            return ExtraTopLevelOperators.PrintFormatToString(format).Invoke(this);
        }

        public int CompareTo(PinnedLinesInfo obj)
        {
            // A null argument sorts before any instance, so this returns 1.
            if (obj == null)
            {
                return 1;
            }
            // The typed overload always uses F#'s generic comparer for the vector. The IComparer
            // overload below passes on the comparer it is given.
            int result = pinnedBits.CompareTo(obj.pinnedBits, LanguagePrimitives.GenericComparer);
            if (result != 0)
            {
                return result;
            }
            result = pinTally.CompareTo(obj.pinTally) > 0 ? 1 : (pinTally < obj.pinTally ? -1 : 0);
            if (result != 0)
            {
                return result;
            }
            // Subtracting the flags as 0 or 1 yields -1, 0 or 1, so false orders before true.
            return (selectionPinned ? 1 : 0) - (obj.selectionPinned ? 1 : 0);
        }

        public int CompareTo(object obj)
        {
            // An argument of another type throws InvalidCastException. Null casts through and
            // reaches the null check above.
            return CompareTo((PinnedLinesInfo)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            PinnedLinesInfo that = (PinnedLinesInfo)obj;
            if (that == null)
            {
                return 1;
            }
            int result = pinnedBits.CompareTo(that.pinnedBits, comp);
            if (result != 0)
            {
                return result;
            }
            result = pinTally > that.pinTally ? 1 : (pinTally < that.pinTally ? -1 : 0);
            if (result != 0)
            {
                return result;
            }
            return (selectionPinned ? 1 : 0) - (that.selectionPinned ? 1 : 0);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            // Each step shifts the running hash left 6 and right 2, adds the sum, the next field
            // and the constant. Because of this chaining, swapping field order changes the result.
            hash = -1640531527 + ((selectionPinned ? 1 : 0) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (pinTally + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (pinnedBits.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode()
        {
            // Routes through F#'s generic equality comparer so the vector's hash is taken the same
            // way as in the structural overload.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(PinnedLinesInfo obj, IEqualityComparer comp)
        {
            if (obj == null)
            {
                return false;
            }
            if (pinnedBits.Equals(obj.pinnedBits, comp))
            {
                if (pinTally == obj.pinTally)
                {
                    return selectionPinned == obj.selectionPinned;
                }
                return false;
            }
            return false;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            // Null or a non-matching type yields false rather than throwing.
            PinnedLinesInfo that = obj as PinnedLinesInfo;
            if (that != null)
            {
                return Equals(that, comp);
            }
            return false;
        }

        public bool Equals(PinnedLinesInfo obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Unlike the comparer overload, this relies on the vector's own Equals.
            if (pinnedBits.Equals(obj.pinnedBits))
            {
                if (pinTally == obj.pinTally)
                {
                    return selectionPinned == obj.selectionPinned;
                }
                return false;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            PinnedLinesInfo that = obj as PinnedLinesInfo;
            if (that != null)
            {
                return Equals(that);
            }
            return false;
        }
    }
}
