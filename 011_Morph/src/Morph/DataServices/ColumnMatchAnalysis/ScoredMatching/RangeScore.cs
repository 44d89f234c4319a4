/*
 * Scores how far the numeric value ranges of two sampled fields overlap, and adds that score to a
 * ScoredFieldMatch. applyScore samples the scored field and then the matched field, and turns each
 * sample into a min–max Range. It gets no score if either sample is empty or holds a value that
 * the config's ValueFunction cannot read as a number. The two ranges are intersected; a non-empty
 * overlap must cover at least the threshold share of the shorter range. A weighted blend of that
 * share and the overlap's share of the merged span is then scaled by MaxScore and added, with the
 * steps chained as F# closure classes passed to Helper.maybe.Bind and all reading one immutable
 * RangeScoreConfig.
 */
using System;
using Morph.FSContracts;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.ColumnMatchAnalysis.ScoredMatching
{
    /// <summary>
    /// Score the overlap between number ranges.
    /// everything is lost if non number types used: no inference made against other column types. 
    /// </summary>
    public static class RangeScore
    {
        /// <summary>
        /// Numeric interval with structural equality, hashing and ordering over Start then End; the
        /// constructor stores the bounds as given and does not reorder them, so Length is negative
        /// when from exceeds to.
        /// </summary>
        [Serializable]
        public sealed class Range : IEquatable<Range>, System.Collections.IStructuralEquatable, IComparable<Range>, System.IComparable, System.Collections.IStructuralComparable
        {
            internal double Start;
            internal double End;
            public Range(double from, double to)
            {
                this.Start = from;
                this.End = to;
            }
            public double From
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Start;
                }
            }
            public double To
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.End;
                }
            }
            public override string ToString()
            {
                // Formats the interval through F#'s printf machinery, with the format text taken
                // from FormatStringSource.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Range, string>>(new PrintfFormat<FSharpFunc<Range, string>, Unit, string, string, Range>(FormatStringSource.awh(-1288353767))).Invoke(this);
            }
            /// <summary>
            /// Orders by Start and, on a tie, by End, so [1,5] sorts before [1,8] and [0,9] sorts
            /// before both; a null argument sorts below this instance, giving 1.
            /// </summary>
            public int CompareTo(Range obj)
            {
                Range _ = this;
                if (_ != null)
                {
                    if (obj != null)
                    {
                        int num = LanguagePrimitives.GenericComparer.Compare(_.Start, obj.Start);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        return LanguagePrimitives.GenericComparer.Compare(_.End, obj.End);
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }
            public int CompareTo(object obj)
            {
                return CompareTo((Range)obj);
            }
            /// <summary>
            /// Same Start-then-End ordering as CompareTo(Range), but each bound is compared with
            /// the supplied comparer, which decides how equal and NaN values rank.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                Range range = (Range)obj;
                Range _ = this;
                if (_ != null)
                {
                    if ((Range)obj != null)
                    {
                        int num = comp.Compare(_.Start, range.Start);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        return comp.Compare(_.End, range.End);
                    }
                    return 1;
                }
                if ((Range)obj != null)
                {
                    return -1;
                }
                return 0;
            }
            /// <summary>
            /// Hashes End first and then Start with the supplied comparer, folding each into the
            /// running value with shifts and an add, so ranges whose bounds hash alike under that
            /// comparer get the same hash.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                Range _ = this;
                if (_ != null)
                {
                    int num = 0;
                    num = -1640531527 + (comp.GetHashCode(_.End) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (comp.GetHashCode(_.Start) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }
            public override int GetHashCode()
            {
                // Delegates to the comparer overload using F#'s generic equality comparer.
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
            /// <summary>
            /// Compares both bounds with ==, so under this overload a range with a NaN bound is
            /// unequal to every range, itself included.
            /// </summary>
            public bool Equals(Range obj, System.Collections.IEqualityComparer comp)
            {
                Range _ = this;
                if (_ != null)
                {
                    if (obj != null)
                    {
                        if (_.Start == obj.Start)
                        {
                            return _.End == obj.End;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }
            /// <summary>
            /// Any argument that is not a Range, including null, gives false.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                Range a = this;
                Range range = obj as Range;
                if (range != null)
                {
                    return a.Equals(range, comp);
                }
                return false;
            }
            /// <summary>
            /// Width of the interval; a single-point range such as [5,5] has length 0.
            /// </summary>
            public double Length => this.End - this.Start;
            /// <summary>
            /// Bound-by-bound equality in which NaN counts as equal to NaN: num != num is true only
            /// for NaN, and the other side must then also be NaN, so [NaN,1] equals [NaN,1] here
            /// but not under Equals(Range, comp).
            /// </summary>
            public bool Equals(Range obj)
            {
                Range _ = this;
                if (_ != null)
                {
                    if (obj != null)
                    {
                        double num = _.Start;
                        double num2 = obj.Start;
                        bool flag;
                        if (num == num2)
                        {
                            flag = true;
                        }
                        else if (num != num)
                        {
                            flag = !(num2 == num2);
                        }
                        else
                        {
                            flag = false;
                        }
                        if (flag)
                        {
                            num = _.End;
                            num2 = obj.End;
                            if (num == num2)
                            {
                                return true;
                            }
                            if (num != num)
                            {
                                return !(num2 == num2);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }
            public override bool Equals(object obj)
            {
                // Non-Range arguments give false; Range arguments go to the NaN-aware
                // Equals(Range).
                Range range = obj as Range;
                if (range != null)
                {
                    return this.Equals(range);
                }
                return false;
            }
        }

        /// <summary>
        /// configuration for scoring the overlap of number ranges
        /// </summary>
        /// <param name="subsetPercentThreshold">minimum ratio of the intersection to the shorter range required before a score is given</param>
        /// <param name="valueFunction">range can be found in incoming data that satisfies this function</param>
        /// <param name="sampleSize">maximum number of sample values to check in the incoming data</param>
        /// <param name="subsetPercentWeight">weighting</param>
        /// <param name="similarityPercentWeight">weighting</param>
        /// <param name="maxScore">maximum possible score</param>
        /// <param name="skipNotZeroRangeMergeIntoZeroRange">skip attempts to merge not zero ranges into zero ranges</param>
        [Serializable]
        public sealed class RangeScoreConfig
        {
            /// <summary>
            /// Minimum share of the shorter range that the intersection must cover; checked in
            /// LengthRatioAtLeast, where a full cover always passes.
            /// </summary>
            internal double Threshold;
            /// <summary>
            /// Returns Some number for a readable cell; a single None while scanning a sample drops
            /// that field from range scoring.
            /// </summary>
            internal FSharpFunc<Cell, FSharpOption<double>> ValueSelector;
            /// <summary>
            /// Passed to Field.Sample as the requested sample size.
            /// </summary>
            internal int SampleCount;
            /// <summary>
            /// SubsetWeight and SimilarityWeight are divided by their own sum in
            /// WeightedScoreCombiner, so only their proportion shapes the blend: 2 and 2 act like 1
            /// and 1.
            /// </summary>
            internal double SubsetWeight;
            internal double SimilarityWeight;
            /// <summary>
            /// Multiplier for the blended ratio; when both ratios are 1, as for identical ranges,
            /// the score is exactly this value.
            /// </summary>
            internal double MaximumScore;
            /// <summary>
            /// When set, FieldRangeScorer gives no score when the scored field's range is a single
            /// point and the matched field's range has width.
            /// </summary>
            internal bool SkipZeroRangeMerge;
            public RangeScoreConfig(double subsetPercentThreshold, FSharpFunc<Cell, FSharpOption<double>> valueFunction, int sampleSize, double subsetPercentWeight, double similarityPercentWeight, double maxScore, bool skipNotZeroRangeMergeIntoZeroRange)
            {
                this.Threshold = subsetPercentThreshold;
                this.ValueSelector = valueFunction;
                this.SampleCount = sampleSize;
                this.SubsetWeight = subsetPercentWeight;
                this.SimilarityWeight = similarityPercentWeight;
                this.MaximumScore = maxScore;
                this.SkipZeroRangeMerge = skipNotZeroRangeMergeIntoZeroRange;
            }
            public double SubsetPercentThreshold
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Threshold;
                }
            }
            public FSharpFunc<Cell, FSharpOption<double>> ValueFunction
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.ValueSelector;
                }
            }
            public int SampleSize
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.SampleCount;
                }
            }
            public double SubsetPercentWeight
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.SubsetWeight;
                }
            }
            public double SimilarityPercentWeight
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.SimilarityWeight;
                }
            }
            public double MaxScore
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.MaximumScore;
                }
            }
            public bool SkipNotZeroRangeMergeIntoZeroRange
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.SkipZeroRangeMerge;
                }
            }
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RangeScoreConfig, string>>(new PrintfFormat<FSharpFunc<RangeScoreConfig, string>, Unit, string, string, RangeScoreConfig>(FormatStringSource.awh(-1288353767))).Invoke(this);
            }
        }
        /// <summary>
        /// Walks cells from index up to count, widening min and max with each value the selector
        /// returns; the caller seeds min with double.MaxValue and max with double.MinValue, so the
        /// first value replaces both. Samples 3, -1, 7 give (-1, 7), and the first unreadable cell
        /// ends the scan with None.
        /// </summary>
        internal static FSharpOption<Tuple<double, double>> ScanSampleBounds(RangeScoreConfig config, int count, double min, double max, int index, Cell[] cells)
        {
            while (index != count)
            {
                FSharpOption<double> value = config.ValueSelector.Invoke(cells[index]);
                if (value == null)
                {
                    return null;
                }
                max = Math.Max(value.Value, max);
                min = Math.Min(value.Value, min);
                index++;
            }
            return FSharpOption<Tuple<double, double>>.Some(new Tuple<double, double>(min, max));
        }
        /// <summary>
        /// Builds the field's range from the cells Field.Sample returns for SampleCount; an empty
        /// sample or any non-numeric sampled cell gives None, so a field gets a range only when
        /// every sampled value is numeric.
        /// </summary>
        internal static FSharpOption<Range> ComputeFieldRange(RangeScoreConfig config, Field field)
        {
            Cell[] cells = field.Sample(config.SampleCount, true);
            int num = cells.Length;
            if (num > 0)
            {
                FSharpOption<Tuple<double, double>> bounds = ScanSampleBounds(config, num, double.MaxValue, double.MinValue, 0, cells);
                if (bounds == null)
                {
                    return null;
                }
                Tuple<double, double> item = bounds.Value;
                return FSharpOption<Range>.Some(new Range(item.Item1, item.Item2));
            }
            return null;
        }
        /// <summary>
        /// Overlap runs from the larger start to the smaller end: [0,10] and [4,20] give [4,10].
        /// Disjoint ranges give None, while ranges that only touch, such as [0,5] and [5,9], give
        /// the zero-width [5,5].
        /// </summary>
        internal static FSharpOption<Range> IntersectRanges(Range first, Range second)
        {
            double num = Math.Max(first.Start, second.Start);
            double num2 = Math.Min(first.End, second.End);
            if (num > num2)
            {
                return null;
            }
            return FSharpOption<Range>.Some(new Range(num, num2));
        }
        /// <summary>
        /// Smallest range covering both inputs: [0,10] and [4,20] give [0,20]; LengthRatio uses it
        /// as the denominator span.
        /// </summary>
        internal static Range MergeRanges(Range first, Range second)
        {
            return new Range(Math.Min(first.Start, second.Start), Math.Max(first.End, second.End));
        }
        /// <summary>
        /// Measures how much of the shorter range the intersection covers. For [0,10] and [4,20]
        /// the shorter length is 10 and the overlap 6, so 0.6 is returned when the threshold is
        /// 0.5, and None when it is 0.7.
        /// </summary>
        internal static FSharpOption<double> LengthRatioAtLeast(double threshold, Range intersect, Range range1, Range range2)
        {
            double shortest = Math.Min(range1.End - range1.Start, range2.End - range2.Start);
            double num = intersect.End - intersect.Start;
            // The intersection can never be longer than the shorter range, so equality means one
            // range contains the other; returning 1 here also avoids 0/0 when the shorter range is
            // a single point.
            if (shortest == num)
            {
                return FSharpOption<double>.Some(1);
            }
            double num2 = num / shortest;
            if (num2 >= threshold)
            {
                return FSharpOption<double>.Some(num2);
            }
            return null;
        }
        /// <summary>
        /// Overlap length over the merged span, which drops as the ranges extend past each other:
        /// [0,10] and [4,20] give 6/20 = 0.3.
        /// </summary>
        internal static double LengthRatio(Range intersect, Range range1, Range range2)
        {
            Range range = MergeRanges(range1, range2);
            // Equal lengths occur for identical ranges, including when all are the same single
            // point, where returning 1 keeps the result from becoming 0/0.
            if (intersect.End - intersect.Start == range.End - range.Start)
            {
                return 1;
            }
            return (intersect.End - intersect.Start) / (range.End - range.Start);
        }

        /// <summary>
        /// the score for the match of intersect schema to candidate schema -
        /// to restrict the schema range to the candidate schema's range
        /// </summary>
        /// <param name="config">configuration object for the score calculation</param>
        /// <param name="fieldRange">range of the candidate record set to match against</param>
        /// <param name="intersectRangeConstructRange">the range of the schema record set</param>
        internal static FSharpOption<double> ScoreRangePair(RangeScoreConfig config, Range fieldRange, Range intersectRangeConstructRange)
        {
            // Disjoint ranges stop here with no ratio computed; otherwise IntersectionScorer
            // receives the actual overlap together with both original ranges.
            return Helper.maybe.Bind<Range, double>(IntersectRanges(fieldRange, intersectRangeConstructRange), new IntersectionScorer(config, fieldRange, intersectRangeConstructRange));
        }
        /// <summary>
        /// add the range overlap score of the candidate field to the field match
        /// </summary>
        /// <param name="config">configuration object for the score calculation</param>
        /// <param name="fieldMatch">field for which the score is applied</param>
        public static FSharpOption<ScoredFieldMatch> applyScore(RangeScoreConfig config, ScoredFieldMatch fieldMatch)
        {
            // The scored field's range is computed first and FieldMatchScorer then computes the
            // matched field's range; the result is either the match with the score added or None,
            // never the unscored fieldMatch.
            return Helper.maybe.Bind<Range, ScoredFieldMatch>(ComputeFieldRange(config, fieldMatch.scoredField), new FieldMatchScorer(config, fieldMatch));
        }

        /// <summary>
        /// Continuation for the scored field's range: it samples the matched field and passes both
        /// ranges on to FieldRangeScorer.
        /// </summary>
        [Serializable]
        internal sealed class FieldMatchScorer : FSharpFunc<Range, FSharpOption<ScoredFieldMatch>>
        {
            public RangeScoreConfig config;
            public ScoredFieldMatch fieldMatch;
            [System.Diagnostics.DebuggerNonUserCode]
            internal FieldMatchScorer(RangeScoreConfig config, ScoredFieldMatch fieldMatch)
            {
                this.config = config;
                this.fieldMatch = fieldMatch;
            }
            public override FSharpOption<ScoredFieldMatch> Invoke(Range rangeConstruct)
            {
                return Helper.maybe.Bind<Range, ScoredFieldMatch>(RangeScore.ComputeFieldRange(this.config, this.fieldMatch.scoredMatchedField), new FieldRangeScorer(this.config, this.fieldMatch, rangeConstruct));
            }
        }

        /// <summary>
        /// Final step: fieldRange holds the scored field's range and the Invoke argument, named
        /// intersect, holds the matched field's range; it applies the zero-range skip rule, scores
        /// the pair and adds the score to the match.
        /// </summary>
        [Serializable]
        internal sealed class FieldRangeScorer : FSharpFunc<Range, FSharpOption<ScoredFieldMatch>>
        {
            public RangeScoreConfig config;
            public ScoredFieldMatch fieldMatch;
            public Range fieldRange;
            [System.Diagnostics.DebuggerNonUserCode]
            internal FieldRangeScorer(RangeScoreConfig config, ScoredFieldMatch fieldMatch, Range fieldRange)
            {
                this.config = config;
                this.fieldMatch = fieldMatch;
                this.fieldRange = fieldRange;
            }
            public override FSharpOption<ScoredFieldMatch> Invoke(Range intersect)
            {
                // Example: scored field values that are all 5 give [5,5]; if the matched field
                // spans [0,10] and skipping is on, no score is added even though 5 lies inside it.
                // A single-point matched range against a wider scored range is still scored.
                if (this.config.SkipZeroRangeMerge && this.fieldRange.End - this.fieldRange.Start == 0 && intersect.End - intersect.Start > 0)
                {
                    return null;
                }
                FSharpOption<double> score = RangeScore.ScoreRangePair(this.config, this.fieldRange, intersect);
                if (score == null)
                {
                    return null;
                }
                double value = score.Value;
                return FSharpOption<ScoredFieldMatch>.Some(ScoredFieldMatchModule.addScore(value, this.fieldMatch));
            }
        }

        /// <summary>
        /// Runs on the actual overlap from IntersectRanges and applies the subset threshold before
        /// WeightedScoreCombiner blends the two ratios.
        /// </summary>
        [Serializable]
        internal sealed class IntersectionScorer : FSharpFunc<Range, FSharpOption<double>>
        {
            public RangeScoreConfig config;
            public Range range1;
            public Range range2;
            [System.Diagnostics.DebuggerNonUserCode]
            internal IntersectionScorer(RangeScoreConfig config, Range range1, Range range2)
            {
                this.config = config;
                this.range1 = range1;
                this.range2 = range2;
            }
            public override FSharpOption<double> Invoke(Range intersect)
            {
                return Helper.maybe.Bind<double, double>(RangeScore.LengthRatioAtLeast(this.config.Threshold, intersect, this.range1, this.range2), new WeightedScoreCombiner(this.config, this.range1, this.range2, intersect));
            }
        }

        /// <summary>
        /// Blends the subset ratio from LengthRatioAtLeast with the similarity ratio from
        /// LengthRatio as a weighted mean, then scales by MaximumScore.
        /// </summary>
        [Serializable]
        internal sealed class WeightedScoreCombiner : FSharpFunc<double, FSharpOption<double>>
        {
            public RangeScoreConfig config;
            public Range range1;
            public Range range2;
            public Range intersectRange;
            [System.Diagnostics.DebuggerNonUserCode]
            internal WeightedScoreCombiner(RangeScoreConfig config, Range range1, Range range2, Range intersectRange)
            {
                this.config = config;
                this.range1 = range1;
                this.range2 = range2;
                this.intersectRange = intersectRange;
            }
            public override FSharpOption<double> Invoke(double subsetRatio)
            {
                double num = RangeScore.LengthRatio(this.intersectRange, this.range1, this.range2);
                // With [0,10] and [4,20], subset 0.6 and similarity 0.3, equal weights and
                // MaximumScore 10: (0.3 + 0.6) / 2 = 0.45, giving a score of 4.5.
                double num2 = (num * this.config.SimilarityWeight + subsetRatio * this.config.SubsetWeight) / (this.config.SubsetWeight + this.config.SimilarityWeight);
                return FSharpOption<double>.Some(num2 * this.config.MaximumScore);
            }
        }
    }
}
