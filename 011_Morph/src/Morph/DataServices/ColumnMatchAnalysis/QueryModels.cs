/*
 * Defines the three immutable records passed between the matching steps. A FieldMatch pairs a
 * source field with a candidate field, a MatchGroup holds the two field arrays still to be
 * matched, and a ScoredFieldMatch adds a numeric score to a pair. Each type gives structural
 * equality and hashing over all of its fields, so two instances with equal contents are equal,
 * hash alike, and behave as one key in sets and dictionaries. The analyzers in this namespace read
 * the internal fields directly, while the public properties expose the same values read-only.
 */
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using System;
using System.Collections;
using System.Diagnostics;
using static Microsoft.FSharp.Core.LanguagePrimitives;

namespace Morph.DataServices.ColumnMatchAnalysis
{
    /// <summary>
    /// Fields are assigned only in the constructor, so an instance does not change after creation
    /// and its hash stays stable while it sits in a set.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class FieldMatch : IEquatable<FieldMatch>, IStructuralEquatable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Field sourceField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Field candidateField;

        public FieldMatch(Field field, Field matchedField)
        {
            sourceField = field;
            candidateField = matchedField;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Field Field
        {
            [DebuggerNonUserCode]
            get { return sourceField; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Field MatchedField
        {
            [DebuggerNonUserCode]
            get { return candidateField; }
        }

        public override string ToString()
        {
            // Formats the record through an F# printf format read from FormatStringSource; all
            // three records here use the same format source.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FieldMatch, string>>(new PrintfFormat<FSharpFunc<FieldMatch, string>, Unit, string, string, FieldMatch>(FormatStringSource.awh(-1288353767))).Invoke(this);
        }

        /// <summary>
        /// Hashes with the supplied comparer, so callers with a custom IEqualityComparer get hashes
        /// consistent with Equals(object, IEqualityComparer).
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            // Each step mixes the running hash with one field hash: hash = -1640531527 + h + (hash
            // << 6) + (hash >> 2). On the first step hash is 0, so the result is -1640531527 +
            // h(candidateField); the second step folds in sourceField. Because the fields are
            // mixed in sequence, swapping source and candidate generally changes the hash, and
            // Equals likewise treats the two positions as distinct.
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<Field>(comp, candidateField) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<Field>(comp, sourceField) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode()
        {
            // Uses the F# generic equality comparer, so the default hash agrees with the default
            // Equals.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(FieldMatch obj, IEqualityComparer comp)
        {
            if (obj == null)
                return false;
            // Fields are compared by position: source against source and candidate against
            // candidate.
            return HashCompare.GenericEqualityWithComparerIntrinsic<Field>(comp, sourceField, obj.sourceField)
                && HashCompare.GenericEqualityWithComparerIntrinsic<Field>(comp, candidateField, obj.candidateField);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            // Null and objects of any other type compare unequal.
            FieldMatch other = obj as FieldMatch;
            return other != null && Equals(other, comp);
        }

        /// <summary>
        /// Uses F# equivalence-relation equality directly instead of a caller-supplied comparer.
        /// </summary>
        public bool Equals(FieldMatch obj)
        {
            if (obj == null)
                return false;
            return HashCompare.GenericEqualityERIntrinsic<Field>(sourceField, obj.sourceField)
                && HashCompare.GenericEqualityERIntrinsic<Field>(candidateField, obj.candidateField);
        }

        public override bool Equals(object obj)
        {
            FieldMatch other = obj as FieldMatch;
            return other != null && Equals(other);
        }
    }

    /// <summary>
    /// Stores the arrays exactly as given, so changing an array after construction also changes the
    /// group's equality and hash.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class MatchGroup : IEquatable<MatchGroup>, IStructuralEquatable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Field[] groupFields;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Field[] groupMatchedFields;

        public MatchGroup(Field[] fields, Field[] matchedFields)
        {
            groupFields = fields;
            groupMatchedFields = matchedFields;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Field[] Fields
        {
            [DebuggerNonUserCode]
            get { return groupFields; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Field[] MatchedFields
        {
            [DebuggerNonUserCode]
            get { return groupMatchedFields; }
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MatchGroup, string>>(new PrintfFormat<FSharpFunc<MatchGroup, string>, Unit, string, string, MatchGroup>(FormatStringSource.awh(-1288353767))).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            // F# generic hashing on arrays looks at their elements, so two groups built from
            // separate arrays with equal contents hash alike.
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<Field[]>(comp, groupMatchedFields) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<Field[]>(comp, groupFields) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(MatchGroup obj, IEqualityComparer comp)
        {
            if (obj == null)
                return false;
            // Arrays are compared element by element, not by reference, so length and order both
            // matter.
            return HashCompare.GenericEqualityWithComparerIntrinsic<Field[]>(comp, groupFields, obj.groupFields)
                && HashCompare.GenericEqualityWithComparerIntrinsic<Field[]>(comp, groupMatchedFields, obj.groupMatchedFields);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            MatchGroup other = obj as MatchGroup;
            return other != null && Equals(other, comp);
        }

        public bool Equals(MatchGroup obj)
        {
            if (obj == null)
                return false;
            return HashCompare.GenericEqualityERIntrinsic<Field[]>(groupFields, obj.groupFields)
                && HashCompare.GenericEqualityERIntrinsic<Field[]>(groupMatchedFields, obj.groupMatchedFields);
        }

        public override bool Equals(object obj)
        {
            MatchGroup other = obj as MatchGroup;
            return other != null && Equals(other);
        }
    }

    /// <summary>
    /// The score takes part in both equality and hashing, so the same pair with two different
    /// scores gives two distinct values.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ScoredFieldMatch : IEquatable<ScoredFieldMatch>, IStructuralEquatable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Field scoredField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Field scoredMatchedField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal double matchScore;

        public ScoredFieldMatch(Field field, Field matchedField, double score)
        {
            scoredField = field;
            scoredMatchedField = matchedField;
            matchScore = score;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Field Field
        {
            [DebuggerNonUserCode]
            get { return scoredField; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Field MatchedField
        {
            [DebuggerNonUserCode]
            get { return scoredMatchedField; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public double Score
        {
            [DebuggerNonUserCode]
            get { return matchScore; }
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ScoredFieldMatch, string>>(new PrintfFormat<FSharpFunc<ScoredFieldMatch, string>, Unit, string, string, ScoredFieldMatch>(FormatStringSource.awh(-1288353767))).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            // Mixes score, then candidate, then source. Since hash starts at 0, the first step
            // gives -1640531527 + h(matchScore).
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<double>(comp, matchScore) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<Field>(comp, scoredMatchedField) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<Field>(comp, scoredField) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Scores are compared with ==, so under this overload two matches whose scores are both
        /// NaN are unequal.
        /// </summary>
        public bool Equals(ScoredFieldMatch obj, IEqualityComparer comp)
        {
            if (obj == null)
                return false;
            return HashCompare.GenericEqualityWithComparerIntrinsic<Field>(comp, scoredField, obj.scoredField)
                && HashCompare.GenericEqualityWithComparerIntrinsic<Field>(comp, scoredMatchedField, obj.scoredMatchedField)
                && matchScore == obj.matchScore;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            ScoredFieldMatch other = obj as ScoredFieldMatch;
            return other != null && Equals(other, comp);
        }

        /// <summary>
        /// Unlike the comparer overload, this one treats two NaN scores as equal. That keeps Equals
        /// reflexive, so an instance with a NaN score can still be found in a HashSet or
        /// Dictionary.
        /// </summary>
        public bool Equals(ScoredFieldMatch obj)
        {
            if (obj == null)
                return false;
            if (!HashCompare.GenericEqualityERIntrinsic<Field>(scoredField, obj.scoredField))
                return false;
            if (!HashCompare.GenericEqualityERIntrinsic<Field>(scoredMatchedField, obj.scoredMatchedField))
                return false;
            double a = matchScore;
            double b = obj.matchScore;
            // Ordinary values settle here; 0.0 and -0.0 also compare equal at this step.
            if (a == b)
                return true;
            return double.IsNaN(a) && double.IsNaN(b);
        }

        /// <summary>
        /// Returns false for null or for any object that is not a ScoredFieldMatch.
        /// </summary>
        public override bool Equals(object obj)
        {
            ScoredFieldMatch other = obj as ScoredFieldMatch;
            return other != null && Equals(other);
        }
    }
}
