/*
 * Holds the outcome of writing one batch of journal events: how many were inserted, how many were
 * already in the target, and the discarded events. It implements F# record-style structural
 * equality, hashing and ordering by hand. All of these use the same three fields, so results
 * compare by value.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// Result of writing a batch of journal events into the target repository.
    /// </summary>
    [Serializable]
    internal sealed class TargetWrite : IEquatable<TargetWrite>, IStructuralEquatable, IComparable<TargetWrite>, IComparable, IStructuralComparable
    {
        internal int insertedCount;
        internal int alreadyInTargetCount;
        internal JournalEventDiscard[] discardedEvents;

        internal TargetWrite(int inserted, int alreadyInTarget, JournalEventDiscard[] discarded)
        {
            insertedCount = inserted;
            alreadyInTargetCount = alreadyInTarget;
            discardedEvents = discarded;
        }

        internal int Inserted => insertedCount;

        internal int AlreadyInTarget => alreadyInTargetCount;

        internal JournalEventDiscard[] Discarded => discardedEvents;

        public override string ToString()
        {
            // Formats with F#'s %+A structured printer, which prints the fields of the record.
            var format = new PrintfFormat<FSharpFunc<TargetWrite, string>, Unit, string, string, TargetWrite>("%+A");
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TargetWrite, string>>(format).Invoke(this);
        }

        private int CompareWith(TargetWrite other, IComparer comparer)
        {
            // Any instance sorts after null.
            if (other == null)
            {
                return 1;
            }

            // Ordering is lexicographic: inserted count first, then already-in-target count, then
            // the discard arrays under the given comparer. For example, counts (3,0) sort before
            // (3,1) whatever the discards are.
            int result = insertedCount.CompareTo(other.insertedCount);
            if (result != 0)
            {
                return result;
            }

            result = alreadyInTargetCount.CompareTo(other.alreadyInTargetCount);
            if (result != 0)
            {
                return result;
            }

            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comparer, discardedEvents, other.discardedEvents);
        }

        public int CompareTo(TargetWrite obj)
        {
            return CompareWith(obj, LanguagePrimitives.GenericComparer);
        }

        public int CompareTo(object obj)
        {
            // A non-null argument of another type fails the cast with InvalidCastException. A null
            // argument reaches CompareWith and yields 1.
            return CompareTo((TargetWrite)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            return CompareWith((TargetWrite)obj, comp);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // Fields are folded in the order discards, already-in-target, inserted, covering the
            // same three fields Equals compares. Changing the order changes every hash value.
            int hash = 0;
            hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, discardedEvents));
            hash = Mix(hash, alreadyInTargetCount);
            hash = Mix(hash, insertedCount);
            return hash;
        }

        private static int Mix(int hash, int value)
        {
            // Each step shifts the running hash left and right, then adds the value and a fixed
            // constant, so the result depends on the order of mixing.
            return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        internal bool Equals(TargetWrite obj, IEqualityComparer comp)
        {
            // Uses the supplied comparer for the discard arrays, as the IStructuralEquatable path
            // requires.
            return obj != null
                && insertedCount == obj.insertedCount
                && alreadyInTargetCount == obj.alreadyInTargetCount
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, discardedEvents, obj.discardedEvents);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is TargetWrite other && Equals(other, comp);
        }

        public bool Equals(TargetWrite obj)
        {
            // Uses F#'s default equivalence-relation equality for the discard arrays instead of a
            // passed comparer.
            return obj != null
                && insertedCount == obj.insertedCount
                && alreadyInTargetCount == obj.alreadyInTargetCount
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(discardedEvents, obj.discardedEvents);
        }

        public override bool Equals(object obj)
        {
            return obj is TargetWrite other && Equals(other);
        }
    }
}
