// The VerificationChecks module's types, in the shape VerificationHelpers (VerificationChecks.cs)
// uses them: the time offset of a period condition and the first-row and count tables of a
// column's vocabulary.
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class VerificationChecks
    {
        /// <summary>
        /// A span of whole days, weeks, months or years (tags 0 to 3), as a verification period
        /// names it.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        internal abstract class TimeOffset : IEquatable<TimeOffset>
        {
            internal readonly int _tag;
            internal readonly int item;

            private TimeOffset(int tag, int item)
            {
                _tag = tag;
                this.item = item;
            }

            public int Tag => _tag;

            public int Item => item;

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static TimeOffset NewDays(int item) => new Days(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static TimeOffset NewWeeks(int item) => new Weeks(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static TimeOffset NewMonths(int item) => new Months(item);

            [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
            public static TimeOffset NewYears(int item) => new Years(item);

            public bool IsDays => Tag == 0;
            public bool IsWeeks => Tag == 1;
            public bool IsMonths => Tag == 2;
            public bool IsYears => Tag == 3;

            public bool Equals(TimeOffset other) => other is not null && other._tag == _tag && other.item == item;

            public override bool Equals(object obj) => Equals(obj as TimeOffset);

            public override int GetHashCode() => HashCode.Combine(_tag, item);

            internal sealed class Days : TimeOffset { internal Days(int item) : base(0, item) { } }
            internal sealed class Weeks : TimeOffset { internal Weeks(int item) : base(1, item) { } }
            internal sealed class Months : TimeOffset { internal Months(int item) : base(2, item) { } }
            internal sealed class Years : TimeOffset { internal Years(int item) : base(3, item) { } }
        }

        /// <summary>
        /// Per vocabulary entry: the 1-based row of its first occurrence (0: never seen) and the
        /// number of rows holding it.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        internal sealed class VocabCounts : IEquatable<VocabCounts>, IStructuralEquatable
        {
            internal readonly int[] firsts;
            internal readonly int[] counts;

            public VocabCounts(int[] firsts, int[] counts)
            {
                this.firsts = firsts;
                this.counts = counts;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int[] Firsts => firsts;

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int[] Counts => counts;

            public bool Equals(VocabCounts other, IEqualityComparer comp) =>
                other is not null
                && StructuralComparisons.StructuralEqualityComparer.Equals(firsts, other.firsts)
                && StructuralComparisons.StructuralEqualityComparer.Equals(counts, other.counts);

            public bool Equals(VocabCounts other) => Equals(other, StructuralComparisons.StructuralEqualityComparer);

            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as VocabCounts, comp);

            public override bool Equals(object obj) => Equals(obj as VocabCounts);

            public int GetHashCode(IEqualityComparer comp) =>
                HashCode.Combine(StructuralComparisons.StructuralEqualityComparer.GetHashCode(firsts ?? Array.Empty<int>()),
                                 StructuralComparisons.StructuralEqualityComparer.GetHashCode(counts ?? Array.Empty<int>()));

            public override int GetHashCode() => GetHashCode(StructuralComparisons.StructuralEqualityComparer);
        }
    }
}
