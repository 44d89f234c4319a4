/*
 * Scores how well the two numeric fields of a match line up by the span of their values.
 * applyScore samples the oo field and then the op field through fieldRange, which folds the
 * configured value function over each sample into a min–max Range. The two ranges are intersected.
 * The overlap must cover at least subsetPercentThreshold of the shorter range; a weighted blend of
 * that coverage and of the overlap's share of the merged span is then scaled by maxScore and added
 * to the match. The steps are chained with option binds through small function objects that carry
 * config, match and ranges forward, so an empty sample, a cell without a value, disjoint ranges,
 * coverage below threshold or the zero-range skip rule each end the chain with none instead of a
 * scored match.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.Engine.ColumnMatchAnalysis.ScoredMatching {
  /// <summary>
  /// Holds the scoring functions as statics, plus the Range and config records and the function
  /// objects that pass state between the chained option steps.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class RangeScore {
    /// <summary>
    /// Folds the sampled cell values into their minimum and maximum, none if a cell has no value.
    /// </summary>
    /// <param name="config">Config</param>
    /// <param name="count">Number of sampled cells</param>
    /// <param name="min">Minimum so far</param>
    /// <param name="max">Maximum so far</param>
    /// <param name="index">Index of the next cell</param>
    /// <param name="cells">Sampled cells</param>
    internal static FSharpOption<Tuple<double, double>> foldRange(RangeScore.RangeScoreConfig config, int count, double min, double max, int index, Cell[] cells) {
      // Loops instead of recursing: each pass consumes cells[index] and updates min and max, so
      // the stack depth stays constant for any sample length.
      while(true) {
        // Reaching count means every cell from the starting index produced a value, and the
        // accumulated bounds become the result; with count 0 the seeds would come back unchanged,
        // which is why fieldRange only calls this for a non-empty sample.
        if (index == count) {
          return FSharpOption<Tuple<double, double>>.Some(new Tuple<double, double>(min, max));
        }
        else {
          // Each cell is turned into a double by the configured value function; a none result from
          // it is represented as null here.
          FSharpOption<double> value = config.valueFunction.Invoke(cells[index]);
          // One cell without a value discards the whole field: the result is none rather than a
          // range built from the remaining cells.
          if (value == null)  {
            return null;
          }
          else {
            double current = value.Value;
            // Example: cells 3, 7, 5 starting from the MaxValue/MinValue seeds give min 3 and max
            // 7 after the third pass, so fieldRange produces Range(3, 7).
            max = Math.Max(current, max);
            min = Math.Min(current, min);
            index = index + 1;
          }
        }
      }
    }
    /// <summary>
    /// Build value range from field sample
    /// </summary>
    /// <param name="config">Config</param>
    /// <param name="field">Field</param>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static FSharpOption<RangeScore.Range> fieldRange(RangeScore.RangeScoreConfig config, Field field) {
      // Draws a sample sized by config.sampleSize; the returned array's length, not sampleSize
      // itself, bounds the fold below.
      Cell[] cells = field.Sample(config.sampleSize, true);
      int count = cells.Length;
      // An empty sample gives none, so a field without sampled cells never gets a range.
      if (count > 0) {
        // min starts at double.MaxValue and max at double.MinValue (the most negative double), so
        // the first value replaces both; ToRange turns the (min, max) tuple into a Range only when
        // the fold succeeded.
        return OptionModule.Map<Tuple<double, double>, RangeScore.Range>(new ToRange(), foldRange(config, count, double.MaxValue, double.MinValue, 0, cells));
      }
      else {
        return null;
      }
    }
    /// <summary>
    /// Returns intersection of two ranges, wiill return none for empty range.
    /// </summary>
    /// <param name="first">first range</param>
    /// <param name="second">second rang</param>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static FSharpOption<RangeScore.Range> intersect(RangeScore.Range first, RangeScore.Range second) {
      // The overlap starts at the later start and ends at the earlier end; for example (0, 10) and
      // (5, 20) give (5, 10).
      double from = Math.Max(first.fromValue, second.fromValue);
      double to = Math.Min(first.toValue, second.toValue);
      // Only a strictly inverted result counts as empty; ranges that just touch, such as (0, 5)
      // and (5, 9), yield the zero-length range (5, 5) rather than none.
      if (from > to) {
        return null;
      }
      else {
        return FSharpOption<RangeScore.Range>.Some(new RangeScore.Range(from, to));
      }
    }
    /// <summary>
    /// Creates range that will include both ranges (ranges can be discontinuous).
    /// </summary>
    /// <param name="range1"> range 1 </param>
    /// <param name="range2"> range 1 </param>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static RangeScore.Range merge(RangeScore.Range range1, RangeScore.Range range2) {
      // Takes the outer bounds, so any gap between the inputs is included: (0, 2) and (8, 10)
      // merge to (0, 10).
      return new RangeScore.Range(Math.Min(range1.fromValue, range2.fromValue), Math.Max(range1.toValue, range2.toValue));
    }
    /// <summary>
    /// Check if range and is subset of range2 and have length equal or bigger than config subsetPercentThreshold
    /// </summary>
    /// <param name="threshold">Threshold</param>
    /// <param name="subset">Subset</param>
    /// <param name="range1">range 1</param>
    /// <param name="range2">range 2</param>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
    internal static FSharpOption<double> subsetPercent(double threshold, RangeScore.Range subset, RangeScore.Range range1, RangeScore.Range range2) {
      // Coverage is measured against the shorter of the two input ranges. When subset is their
      // intersection its length cannot exceed minLength, so the ratio stays within 0 to 1.
      double minLength = Math.Min(range1.toValue - range1.fromValue, range2.toValue - range2.fromValue);
      double subsetLength = subset.toValue - subset.fromValue;
      // Equal lengths return exactly 1 before dividing; this also covers two zero lengths, where
      // both inputs are single points at the same value and the division would be 0/0.
      if (minLength == subsetLength) {
        return FSharpOption<double>.Some(1);
      }
      else if ((subsetLength / minLength) >= threshold) {
        // Example: a shorter range of length 10 and an overlap of length 5 give 0.5, which is kept
        // with threshold 0.4 and rejected as none with threshold 0.6.
        return FSharpOption<double>.Some(subsetLength / minLength);
      }
      else {
        // Below the threshold the overlap is not treated as a subset, which makes the whole score
        // none.
        return null;
      }
    }
    /// <summary>
    /// Calculate similarity, if ranges are the same length same, and 0 in worst case scnario.
    /// </summary>
    /// <param name="range">Range</param>
    /// <param name="range1">Range 1</param>
    /// <param name="range2">Range 2</param>
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal static double similarity(RangeScore.Range range, RangeScore.Range range1, RangeScore.Range range2) {
      // Compares the given range, the intersection when called from WeightScore, with the full
      // span of both inputs, gaps included.
      RangeScore.Range merged = merge(range1, range2);
      // Equal lengths yield 1 directly, which also avoids 0/0 when the merged span has zero
      // length.
      if ((range.toValue - range.fromValue) == (merged.toValue - merged.fromValue)) {
        return 1;
      }
      else {
        // Example: the intersection (5, 10) of (0, 10) and (5, 20) has length 5 against a merged
        // length of 20, giving 0.25.
        return (range.toValue - range.fromValue) / (merged.toValue - merged.fromValue);
      }
    }
    /// <summary>
    /// Return none of overlap happens or range is not a subset, the value is the subset percent
    /// <para> Subset percent is measured against the intersection of both ranges if it is significantly smaller, it is a measure of usefulness </para>
    /// <para> float  </para>
    /// </summary>
    /// <param name="config">Config</param>
    /// <param name="range1">Range</param>
    /// <param name="range2">Range 1 or range 2</param>
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal static FSharpOption<double> score(RangeScore.RangeScoreConfig config, RangeScore.Range range1, RangeScore.Range range2) {
      // intersect yields none for disjoint ranges, so ScoreIntersection runs only on a real
      // overlap and hands that overlap to the subset test and the weighting.
      return OptionModule.Bind<RangeScore.Range, double>(new ScoreIntersection(config, range1, range2), intersect(range1, range2));
    }
    /// <summary>
    /// Apply scoring to field match
    /// Score is built of similarity and subset difference
    /// <para>max program is config.maxScore</para>
    /// </summary>
    /// <param name="config">Config</param>
    /// <param name="fieldMatch">Field match</param>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static FSharpOption<ScoredFieldMatch> applyScore(RangeScore.RangeScoreConfig config, ScoredFieldMatch fieldMatch) {
      // Starts the chain with the oo field's range; ScoreFirstRange then builds the op field's
      // range, so nothing is scored unless both samples produce ranges. The result is the match
      // with the score added, or none.
      return OptionModule.Bind<RangeScore.Range, ScoredFieldMatch>(new ScoreFirstRange(config, fieldMatch), fieldRange(config, fieldMatch.oo));
    }
    /// <summary>
    /// Closed interval record compared, equated and hashed by its two bounds. Nothing in it
    /// enforces fromValue &lt;= toValue, though fieldRange and intersect only build ranges whose
    /// from does not exceed to.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Range of doubles (from - to) with comparison and equality base on limits.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Range : IEquatable<RangeScore.Range>, IStructuralEquatable, IComparable<RangeScore.Range>, IComparable, IStructuralComparable {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double fromValue;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double toValue;
      public Range(double from, double to) {
        fromValue = from;
        toValue = to;
      }
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public double From {
        get {
          return fromValue;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public double To {
        get {
          return toValue;
        }
      }
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RangeScore.Range, string>>(new PrintfFormat<FSharpFunc<RangeScore.Range, string>, Unit, string, string, RangeScore.Range>("%+A")).Invoke(this);
      }
      /// <summary>
      /// Orders by fromValue and, on a tie, by toValue, so (1, 5) sorts before (1, 8) and both sort
      /// before (2, 3).
      /// </summary>
      public int CompareTo(RangeScore.Range obj) {
        if (this != null) {
          if (obj != null) {
            int fromComparison;
            double left = this.fromValue;
            double right = obj.fromValue;
            if (left < right) {
              fromComparison = -1;
            }
            else if (left > right) {
              fromComparison = 1;
            }
            else if (left == right) {
              fromComparison = 0;
            }
            else {
              // Reached only when none of <, > and == holds, which for doubles means a NaN is
              // involved; the generic comparer then decides.
              fromComparison = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(LanguagePrimitives.GenericComparer, left, right);
            }
            if (fromComparison < 0) {
              return fromComparison;
            }
            else {
              if (fromComparison > 0) {
                return fromComparison;
              }
              else {
                double leftTo = this.toValue;
                double rightTo = obj.toValue;
                if (leftTo < rightTo) {
                  return -1;
                }
                else if (leftTo > rightTo) {
                  return 1;
                }
                else if (leftTo == rightTo) {
                  return 0;
                }
                else {
                  return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(LanguagePrimitives.GenericComparer, leftTo, rightTo);
                }
              }
            }
          }
          else {
            // A null argument sorts before any range, and two nulls compare equal below.
            return 1;
          }
        }
        else if (obj != null) {
          return -1;
        }
        else {
          return 0;
        }
      }
      /// <summary>
      /// Casts the argument, so an object that is not a Range throws InvalidCastException instead
      /// of comparing.
      /// </summary>
      public int CompareTo(object obj) {
        return CompareTo((RangeScore.Range)obj);
      }
      /// <summary>
      /// Same ordering as the typed CompareTo, except that the NaN fallback uses the supplied
      /// comparer.
      /// </summary>
      public int CompareTo(object obj, IComparer comp) {
        RangeScore.Range range = (RangeScore.Range)obj;
        if (this != null) {
          if ((RangeScore.Range)obj != null) {
            int fromComparison;
            double left = this.fromValue;
            double right = range.fromValue;
            if (left < right) {
              fromComparison = -1;
            }
            else if (left > right) {
              fromComparison = 1;
            }
            else if (left == right) {
              fromComparison = 0;
            }
            else {
              fromComparison = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, left, right);
            }
            if (fromComparison < 0) {
              return fromComparison;
            }
            else {
              if (fromComparison > 0) {
                return fromComparison;
              }
              else {
                double leftTo = this.toValue;
                double rightTo = range.toValue;
                if (leftTo < rightTo) {
                  return -1;
                }
                else if (leftTo > rightTo) {
                  return 1;
                }
                else if (leftTo == rightTo) {
                  return 0;
                }
                else {
                  return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, leftTo, rightTo);
                }
              }
            }
          }
          else {
            return 1;
          }
        }
        else if ((RangeScore.Range)obj != null) {
          return -1;
        }
        else {
          return 0;
        }
      }
      /// <summary>
      /// Folds the hash of toValue and then of fromValue into the running value with shifts and a
      /// fixed constant, so the bounds contribute in a set order.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if (this != null) {
          int hash = 0;
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, this.toValue) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, this.fromValue) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        else {
          return 0;
        }
      }
      /// <summary>
      /// Uses the F# generic equality comparer for hashing both bounds.
      /// </summary>
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Compares both bounds with ==, so here a NaN bound makes two ranges unequal, unlike the
      /// typed Equals below.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        if (this != null) {
          RangeScore.Range other = obj as RangeScore.Range;
          if (other == null) {
            return false;
          }
          else if (this.fromValue == other.fromValue) {
            return this.toValue == other.toValue;
          }
          else {
            return false;
          }
        }
        else {
          return obj == null;
        }
      }
      /// <summary>
      /// Length is to minus from, the same quantity that subsetPercent, similarity and
      /// ScoreSecondRange compute inline from the fields.
      /// </summary>
      public double Length { get { return toValue - fromValue; } }
      public bool Equals(RangeScore.Range obj) {
        if (this != null) {
          if (obj != null) {
            double left = this.fromValue;
            double right = obj.fromValue;
            bool bothNaN;
            // x != x is true only for NaN; bothNaN is set when both from bounds are NaN, and such
            // bounds then count as equal. The to bounds get the same treatment.
            if (left != left) {
              bothNaN = !(right == right);
            }
            else {
              bothNaN = false;
            }
            bool fromEqual = bothNaN ? true : left == right;
            if (fromEqual) {
              left = this.toValue;
              right = obj.toValue;
              bool bothToNaN;
              if (left != left) {
                bothToNaN = !(right == right);
              }
              else {
                bothToNaN = false;
              }
              if (bothToNaN) {
                return true;
              }
              else {
                return left == right;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }
        }
        else {
          return obj == null;
        }
      }
      /// <summary>
      /// Objects that are not a Range, including null, are unequal; a Range goes to the typed
      /// Equals with its NaN handling.
      /// </summary>
      public sealed override bool Equals(object obj) {
        var other = obj as RangeScore.Range;
        if (other != null) {
          return Equals(other);
        }
        else {
          return false;
        }
      }
    }
    /// <summary>
    /// Settings record read by every scoring step; its fields are used only through the functions
    /// above and the function objects below.
    /// </summary>
    [Serializable]
    /// <summary>
    /// RangeCooc score config
    /// <para>subsetPercenThreshold: Percent of cell of field matching cell in field candidate to consider it as subset .</para>
    /// <para>valueFunction: Value function to extract double value from cell</para>
    /// <para>sampleSize: Number of samples </para>
    /// <para>subsetPercentWeight: Weight of subset and similarity percent </para>
    /// <para>similarityPercentWeight: Weight of subset and similarity percent </para>
    /// <para>maxScore: Max match program, for no match it is 0 </para>
    /// </summary>
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class RangeScoreConfig {
      /// <summary>
      /// Minimum coverage, as a fraction of the shorter range, that subsetPercent accepts, so it is
      /// compared with ratios like 0.5.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double subsetPercentThreshold;
      /// <summary>
      /// Maps a cell to a double; a none for any sampled cell makes that field's range none.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly FSharpFunc<Cell, FSharpOption<double>> valueFunction;
      /// <summary>
      /// Passed to Field.Sample as the size of the sample drawn for each field.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int sampleSize;
      /// <summary>
      /// Weight of the coverage term in WeightScore's weighted average; with
      /// similarityPercentWeight it forms the divisor, so only the two weights' ratio changes the
      /// blend.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double subsetPercentWeight;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double similarityPercentWeight;
      /// <summary>
      /// Multiplier on the blended score, which lies between 0 and 1 when the weights are
      /// non-negative with a positive sum, so a score then ranges from 0 to maxScore.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly double maxScore;
      /// <summary>
      /// When true, a match whose oo range is a single value is dropped if its op range has any
      /// width; see ScoreSecondRange.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly bool skipNotZeroRangeMergeIntoZeroRange;
      public RangeScoreConfig(double subsetPercentThreshold, FSharpFunc<Cell, FSharpOption<double>> valueFunction, int sampleSize, double subsetPercentWeight, double similarityPercentWeight, double maxScore, bool skipNotZeroRangeMergeIntoZeroRange) {
        this.subsetPercentThreshold = subsetPercentThreshold;
        this.valueFunction = valueFunction;
        this.sampleSize = sampleSize;
        this.subsetPercentWeight = subsetPercentWeight;
        this.similarityPercentWeight = similarityPercentWeight;
        this.maxScore = maxScore;
        this.skipNotZeroRangeMergeIntoZeroRange = skipNotZeroRangeMergeIntoZeroRange;
      }
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public double SubsetPercentThreshold {
        get {
          return subsetPercentThreshold;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public FSharpFunc<Cell, FSharpOption<double>> ValueFunction {
        get {
          return valueFunction;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public int SampleSize {
        get {
          return sampleSize;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public double SubsetPercentWeight {
        get {
          return subsetPercentWeight;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public double SimilarityPercentWeight {
        get {
          return similarityPercentWeight;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 5)]
      public double MaxScore {
        get {
          return maxScore;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 6)]
      public bool SkipNotZeroRangeMergeIntoZeroRange {
        get {
          return skipNotZeroRangeMergeIntoZeroRange;
        }
      }
      /// <summary>
      /// Formats the record with %+A, the F# structured printing of its fields.
      /// </summary>
      public override string ToString() {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RangeScore.RangeScoreConfig, string>>(new PrintfFormat<FSharpFunc<RangeScore.RangeScoreConfig, string>, Unit, string, string, RangeScore.RangeScoreConfig>("%+A")).Invoke(this);
      }
    }
    /// <summary>
    /// First chained step: holds config and match, and on receiving the oo range builds the op
    /// range.
    /// </summary>
    [Serializable]
    internal sealed class ScoreFirstRange : FSharpFunc<RangeScore.Range, FSharpOption<ScoredFieldMatch>> {
      public RangeScore.RangeScoreConfig config;
      public ScoredFieldMatch fieldMatch;
      [DebuggerNonUserCode]
      internal ScoreFirstRange(RangeScore.RangeScoreConfig config, ScoredFieldMatch fieldMatch) 
        {
          this.config = config;
          this.fieldMatch = fieldMatch;
        }
      /// <summary>
      /// fieldRange over fieldMatch.op; a none there ends the chain, otherwise ScoreSecondRange
      /// receives both ranges.
      /// </summary>
      public override FSharpOption<ScoredFieldMatch> Invoke(RangeScore.Range range1) {
        return OptionModule.Bind<RangeScore.Range, ScoredFieldMatch>(new ScoreSecondRange(config, fieldMatch, range1), fieldRange(config, fieldMatch.op));
      }
    }
    /// <summary>
    /// Second step: carries the oo range as range1 and receives the op range as range2.
    /// </summary>
    [Serializable]
    internal sealed class ScoreSecondRange : FSharpFunc<RangeScore.Range, FSharpOption<ScoredFieldMatch>> {
      public RangeScore.RangeScoreConfig config;
      public ScoredFieldMatch fieldMatch;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public RangeScore.Range range1;
      [DebuggerNonUserCode]
      internal ScoreSecondRange(RangeScore.RangeScoreConfig config, ScoredFieldMatch fieldMatch, RangeScore.Range range1) 
        {
          this.config = config;
          this.fieldMatch = fieldMatch;
          this.range1 = range1;
        }
      public override FSharpOption<ScoredFieldMatch> Invoke(RangeScore.Range range2) {
        bool firstIsZeroRange;
        // The skip test applies only with the config flag set and needs a zero-width range1,
        // meaning every sampled oo value was equal, together with a range2 of positive width.
        if (config.skipNotZeroRangeMergeIntoZeroRange) {
          firstIsZeroRange = (range1.toValue - range1.fromValue) == 0;
        }
        else {
          firstIsZeroRange = false;
        }
        bool skip;
        if (firstIsZeroRange) {
          skip = (range2.toValue - range2.fromValue) > 0;
        }
        else {
          skip = false;
        }
        // Example: range1 (4, 4) and range2 (1, 9) are skipped. Without the skip that pair would
        // get coverage 1, since the shorter length and the overlap length are both 0, and
        // similarity 0 over the merged length 8.
        if (skip) {
          return null;
        }
        else {
          // score yields none for disjoint or under-threshold ranges; otherwise AddScore adds the
          // value to the match.
          return OptionModule.Map<double, ScoredFieldMatch>(new AddScore(fieldMatch), score(config, range1, range2));
        }
      }
    }
    /// <summary>
    /// Final step: adds the computed score to the captured match through
    /// ScoredFieldMatchModule.addScore.
    /// </summary>
    [Serializable]
    internal sealed class AddScore : FSharpFunc<double, ScoredFieldMatch> {
      public ScoredFieldMatch fieldMatch;
      [DebuggerNonUserCode]
      internal AddScore(ScoredFieldMatch fieldMatch) 
        {
          this.fieldMatch = fieldMatch;
        }
      public override ScoredFieldMatch Invoke(double score) {
        return ScoredFieldMatchModule.addScore(score, fieldMatch);
      }
    }
    /// <summary>
    /// Runs on a non-empty intersection and keeps both input ranges so coverage and similarity can
    /// be measured against them.
    /// </summary>
    [Serializable]
    internal sealed class ScoreIntersection : FSharpFunc<RangeScore.Range, FSharpOption<double>> {
      public RangeScore.RangeScoreConfig config;
      public RangeScore.Range range1;
      public RangeScore.Range range2;
      [DebuggerNonUserCode]
      internal ScoreIntersection(RangeScore.RangeScoreConfig config, RangeScore.Range range1, RangeScore.Range range2) 
        {
          this.config = config;
          this.range1 = range1;
          this.range2 = range2;
        }
      /// <summary>
      /// subsetPercent returns none for coverage below config.subsetPercentThreshold, in which case
      /// WeightScore never runs.
      /// </summary>
      public override FSharpOption<double> Invoke(RangeScore.Range intersection) {
        return OptionModule.Bind<double, double>(new WeightScore(config, range1, range2, intersection), subsetPercent(config.subsetPercentThreshold, intersection, range1, range2));
      }
    }
    /// <summary>
    /// Turns an accepted coverage into the final score using the intersection and both input
    /// ranges.
    /// </summary>
    [Serializable]
    internal sealed class WeightScore : FSharpFunc<double, FSharpOption<double>> {
      public RangeScore.RangeScoreConfig config;
      public RangeScore.Range range1;
      public RangeScore.Range range2;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public RangeScore.Range intersection;
      [DebuggerNonUserCode]
      internal WeightScore(RangeScore.RangeScoreConfig config, RangeScore.Range range1, RangeScore.Range range2, RangeScore.Range intersection) 
        {
          this.config = config;
          this.range1 = range1;
          this.range2 = range2;
          this.intersection = intersection;
        }
      public override FSharpOption<double> Invoke(double intersectionSubset) {
        double sim = similarity(intersection, range1, range2);
        // Weighted average of similarity and coverage. Example: similarity 0.25 with
        // similarityPercentWeight 1 and coverage 0.5 with subsetPercentWeight 3 give (0.25 + 1.5)
        // / 4 = 0.4375.
        double score = (sim * config.similarityPercentWeight + intersectionSubset * config.subsetPercentWeight) / (config.subsetPercentWeight + config.similarityPercentWeight);
        // Scaled by maxScore, so 0.4375 with maxScore 10 becomes 4.375; the result is always Some,
        // so this step never drops the match.
        return FSharpOption<double>.Some(score * config.maxScore);
      }
    }
    /// <summary>
    /// Converts the (min, max) tuple from foldRange into a Range, with Item1 becoming from and
    /// Item2 becoming to.
    /// </summary>
    [Serializable]
    internal sealed class ToRange : FSharpFunc<Tuple<double, double>, RangeScore.Range> {
      [DebuggerNonUserCode]
      internal ToRange() 
        {
        }
      public override RangeScore.Range Invoke(Tuple<double, double> spread) {
        double from = spread.Item1;
        double to = spread.Item2;
        return new RangeScore.Range(from, to);
      }
    }
  }
}
