/*
 * Builds up to a requested number of field-to-field matches between two field lists. getMatches
 * first narrows the candidate list with CardinalityFilter and collects exact matches from
 * ExactMatchAnalyzer. If those already reach the target, it stops there. Otherwise ExcludeMatched
 * strips every field that an exact match has already paired, and ScoredMatchAnalyzer is asked only
 * for the shortfall on what remains. The nested FSharpFunc subclasses are the predicates handed to
 * ArrayModule.Filter along the way, and each of the two exclusion filters holds a set built per
 * call.
 */
using Morph.DataServices.ColumnMatchAnalysis.ExactMatching;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.DataServices.ColumnMatchAnalysis.ScoredMatching;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Morph.FSContracts;

namespace Morph.DataServices.ColumnMatchAnalysis
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ColumnMatchAnalyzer
    {
        /// <summary>
        /// Returns a new group that drops any source field appearing as sourceField, and any
        /// candidate field appearing as candidateField, in the exact matches. Membership uses
        /// Field's own equality through the hash sets. With no exact matches, the same group
        /// instance comes back unchanged.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1})]
        internal static MatchGroup ExcludeMatched(FieldMatch[] exactMatches, MatchGroup current)
        {
            if (ArrayModule.IsEmpty<FieldMatch>(exactMatches))
                return current;
            // The two sides get separate sets, because a field is removed from a side only if it
            // was used on that side.
            HashSet<Field> hashSet = new HashSet<Field>((exactMatches != null ? exactMatches : throw new ArgumentNullException(FormatStringSource.awh(-1288351416))).Select<FieldMatch, Field>((Func<FieldMatch, Field>)(p => p.sourceField)));
            HashSet<Field> usedMatchedFieldsSet = new HashSet<Field>((exactMatches != null ? exactMatches : throw new ArgumentNullException(FormatStringSource.awh(-1288351416))).Select<FieldMatch, Field>((Func<FieldMatch, Field>)(p => p.candidateField)));
            return new MatchGroup(ArrayModule.Filter<Field>(new UnusedFieldFilter(hashSet), current.groupFields), ArrayModule.Filter<Field>(new UnusedMatchedFieldFilter(usedMatchedFieldsSet), current.groupMatchedFields));
        }

        /// <summary>
        /// Returns exact matches first, then scored ones. For example, with n = 5 and 3 exact
        /// matches, 2 scored matches are requested. With 6 exact matches, all 6 are returned, so
        /// the result can exceed n.
        /// </summary>
        [CompilationArgumentCounts(new int[] {1, 1, 1})]
        public static FieldMatch[] getMatches(int n, Field[] fields, Field[] matchedFields)
        {
            MatchGroup fullMatchGroup = new MatchGroup(fields, ArrayModule.Filter<Field>((FSharpFunc<Field, bool>)CardinalityFilterAdapter.Shared, matchedFields));
            FieldMatch[] source1 = ExactMatchAnalyzer.getExactMatches(fullMatchGroup);
            int count = ArrayModule.Length<FieldMatch>(source1);
            if (count >= n)
                return source1;
            int num = n - count;
            // Scoring sees only the reduced group, so fields already paired exactly are not
            // offered to it again.
            ScoredFieldMatch[] scoredMatches = ScoredMatchAnalyzer.getScoredMatches(num, ExcludeMatched(source1, fullMatchGroup));
            if (scoredMatches == null)
                throw new ArgumentNullException(FormatStringSource.awh(-1288351416));
            // Scores are dropped here; only the pair of fields is kept.
            FieldMatch[] source2 = scoredMatches.Select<ScoredFieldMatch, FieldMatch>((Func<ScoredFieldMatch, FieldMatch>)(a => new FieldMatch(a.scoredField, a.scoredMatchedField))).ToArray<FieldMatch>();
            return ArrayModule.Append<FieldMatch>(source1, source2);
        }

        [Serializable]
        internal sealed class UnusedFieldFilter : FSharpFunc<Field, bool>
        {
            public HashSet<Field> usedFieldsSet;

            [DebuggerNonUserCode]
            internal UnusedFieldFilter(HashSet<Field> usedFieldsSet)
            {
                this.usedFieldsSet = usedFieldsSet;
            }

            /// <summary>
            /// Returning true keeps the field, so Filter retains only fields absent from the set.
            /// </summary>
            public override bool Invoke(Field field) => !usedFieldsSet.Contains(field);
        }

        [Serializable]
        internal sealed class UnusedMatchedFieldFilter : FSharpFunc<Field, bool>
        {
            public HashSet<Field> usedMatchedFieldsSet;

            [DebuggerNonUserCode]
            internal UnusedMatchedFieldFilter(HashSet<Field> usedMatchedFieldsSet)
            {
                this.usedMatchedFieldsSet = usedMatchedFieldsSet;
            }

            public override bool Invoke(Field field) => !usedMatchedFieldsSet.Contains(field);
        }

        [Serializable]
        internal sealed class CardinalityFilterAdapter : FSharpFunc<Field, bool>
        {
            /// <summary>
            /// The adapter holds no state, so one shared instance serves every call.
            /// </summary>
            internal static readonly CardinalityFilterAdapter Shared = new CardinalityFilterAdapter();

            [DebuggerNonUserCode]
            internal CardinalityFilterAdapter()
            {
            }

            public override bool Invoke(Field field) => CardinalityFilter.apply(field);
        }
    }
}
