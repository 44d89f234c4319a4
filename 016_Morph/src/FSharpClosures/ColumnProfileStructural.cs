using System.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace FSharpClosures
{
    /// <summary>
    /// The field-by-field part of ColumnProfile's structural equality and hash: the fields after
    /// Counts and MaxCount, in declaration order.
    /// </summary>
    internal static class ColumnProfileStructural
    {
        internal static bool EqualsRemainingFields(ColumnProfile a, ColumnProfile b, IEqualityComparer comp, Unit unit)
        {
            return a.MaxCount == b.MaxCount && EqualsRemainingFields(a, b, unit);
        }

        internal static bool EqualsRemainingFields(ColumnProfile a, ColumnProfile b, Unit unit)
        {
            return a.MaxCount == b.MaxCount
                && a.TextCount == b.TextCount
                && a.NumCount == b.NumCount
                && a.IntegerCount == b.IntegerCount
                && a.NonIntegerCount == b.NonIntegerCount
                && a.DateCount == b.DateCount
                && a.DateTimeCount == b.DateTimeCount
                && a.BoolCount == b.BoolCount
                && a.ErrorCount == b.ErrorCount
                && a.NullCount == b.NullCount
                && a.UniqueCount == b.UniqueCount
                && a.Uniqueness == b.Uniqueness
                && a.IsUnique == b.IsUnique
                && a.MinNumber == b.MinNumber
                && a.MaxNumber == b.MaxNumber
                && a.MinTextLength == b.MinTextLength
                && a.MaxTextLength == b.MaxTextLength
                && a.NumSum == b.NumSum
                && a.NumAvg == b.NumAvg;
        }

        internal static int HashFields(IEqualityComparer comp, ColumnProfile p, Unit unit)
        {
            int num = 0;
            num = Mix(num, p.NumAvg.HasValue ? p.NumAvg.Value.GetHashCode() : 0);
            num = Mix(num, p.NumSum.HasValue ? p.NumSum.Value.GetHashCode() : 0);
            num = Mix(num, p.MaxTextLength);
            num = Mix(num, p.MinTextLength);
            num = Mix(num, p.MaxNumber.GetHashCode());
            num = Mix(num, p.MinNumber.GetHashCode());
            num = Mix(num, p.IsUnique ? 1 : 0);
            num = Mix(num, p.Uniqueness.GetHashCode());
            num = Mix(num, p.UniqueCount);
            num = Mix(num, p.NullCount);
            num = Mix(num, p.ErrorCount);
            num = Mix(num, p.BoolCount);
            num = Mix(num, p.DateTimeCount);
            num = Mix(num, p.DateCount);
            num = Mix(num, p.NonIntegerCount);
            num = Mix(num, p.IntegerCount);
            num = Mix(num, p.NumCount);
            num = Mix(num, p.TextCount);
            num = Mix(num, p.MaxCount);
            int countsHash = p.Counts == null ? 0 : LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, p.Counts);
            return Mix(num, countsHash);
        }

        private static int Mix(int acc, int hash) => -1640531527 + (hash + ((acc << 6) + (acc >> 2)));
    }

    internal static class CompressedColumnClosures
    {
        /// <summary>
        /// The new vocabulary index of an old one. Index 0 is the Nothing entry, so mapping to it
        /// records that the rebuilt column holds Nothing.
        /// </summary>
        internal static int RemapVocabularyId(int[] mapping, FSharpRef<bool> outNothing, int oldId)
        {
            int newId = mapping[oldId];
            if (newId == 0)
            {
                outNothing.Value = true;
            }
            return newId;
        }
    }
}
