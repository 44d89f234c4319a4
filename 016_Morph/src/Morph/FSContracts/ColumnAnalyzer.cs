/*
 * Counts the cells in a column that pass per-cell tests, such as error tag, trailing or doubled
 * spaces, numeric text, quotes, listed character codes and integers in a phone range. It also
 * flags small positive, negative, fractional or duplicate groups against a percent threshold. Two
 * countMatching overloads do the counting: one walks a ColumnBase row by row, with shortcuts for
 * constant columns and exact-vocabulary compressed columns, and one walks a Field's vocabulary,
 * adding profile.qm[i] for each matching entry i. Each test is a small FSharpFunc<Cell, Boolean>
 * subclass handed to one of them. Every loop polls the CancellationToken, so cancellation ends a
 * scan with OperationCanceledException.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

using ns_globInt = System.Int32;
using System.Globalization;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Morph.FSContracts {
[CompilationMapping(SourceConstructFlags.Module)]
public static class ColumnAnalyzer {
  /// <summary>
  /// Returns how many rows of column satisfy predicate. A ConstantColumn takes one predicate call
  /// and yields either all Length rows or 0. Other columns are read through GetItem, and the
  /// predicate runs once per row unless the compressed shortcut below applies. An empty column
  /// returns 0 without calling the predicate.
  /// </summary>
  [CompilationArgumentCounts(new Int32[] { 1, 1, 1 })]
  internal static ns_globInt countMatching(CancellationToken token, ColumnBase column, FSharpFunc<Cell, Boolean> predicate) {
    FSharpRef<ns_globInt> count;
    ns_globInt index, last;
    CompressedColumn compressed;
    ConstantColumn constant = column as ConstantColumn;
    if (constant != null) {
      if (predicate.Invoke(constant.Constant)) {
        return constant.Length;
      }
      return 0;
    }
    compressed = column as CompressedColumn;
    // With an exact vocabulary, the predicate runs once per vocabulary entry, and each row is then
    // counted if its value is one of the matching entries.
    if (compressed != null && compressed.exactVocabulary) {
      Cell[] vocabulary;
      // The set holds the vocabulary entries that passed, so the row loop tests membership by Cell
      // equality and hashing instead of calling the predicate again for each row.
      HashSet<Cell> matches = new HashSet<Cell>();
      count = new FSharpRef<ns_globInt>(0);
      vocabulary = compressed.Vocabulary;
      index = 0;
      for (;index < vocabulary.Length; index = index + 1) {
        token.ThrowIfCancellationRequested();
        if (predicate.Invoke(vocabulary[index])) {
          matches.Add(vocabulary[index]);
        }
      }
      // Rows are still read one by one through GetItem, so this branch costs one set lookup per
      // row plus one predicate call per vocabulary entry.
      last = column.Length - 1;
      for (index = 0; index <= last; index = index + 1) {
        token.ThrowIfCancellationRequested();
        if (matches.Contains(column.GetItem(index))) {
          count.contents = count.contents + 1;
        }
      }
      return count.contents;
    }
    // The general path handles any other column type, including compressed columns whose
    // vocabulary is not exact.
    count = new FSharpRef<ns_globInt>(0);
    index = 0;
    last = column.Length - 1;
    // The do-while needs at least one row; this guard skips it when Length is 0, and the loop ends
    // once index moves past last.
    if (last >= index) {
      do {
        token.ThrowIfCancellationRequested();
        if (predicate.Invoke(column.GetItem(index))) {
          count.contents = count.contents + 1;
        }
        index = index + 1;
      } while (index != last + 1);
    }
    return count.contents;
  }
  /// <summary>
  /// Each count* wrapper passes one predicate object to the column-based countMatching; the tests
  /// themselves live in the predicate classes at the end of the module.
  /// </summary>
  [CompilationArgumentCounts(new Int32[] { 1, 1 })]
  public static ns_globInt countErrorCells(CancellationToken token, ColumnBase column) {
    return countMatching(token, column, new IsErrorCell());
  }
  /// <summary>
  /// HasTrailingSpace only looks at text of two or more characters, so a cell holding a single
  /// space is not counted here.
  /// </summary>
  [CompilationArgumentCounts(new Int32[] { 1, 1 })]
  public static ns_globInt countTrailingSpace(CancellationToken token, ColumnBase column) {
    return countMatching(token, column, new HasTrailingSpace());
  }
  [CompilationArgumentCounts(new Int32[] { 1, 1 })]
  public static ns_globInt countTextNumbers(CancellationToken token, ColumnBase column) {
    return countMatching(token, column, new IsTextNumber());
  }
  /// <summary>
  /// Empty text is not counted as whitespace, because IsWhitespaceText checks the length before
  /// testing.
  /// </summary>
  [CompilationArgumentCounts(new Int32[] { 1, 1 })]
  public static ns_globInt countWhitespaces(CancellationToken token, ColumnBase column) {
    return countMatching(token, column, new IsWhitespaceText());
  }
  [CompilationArgumentCounts(new Int32[] { 1, 1 })]
  public static ns_globInt countWrappedInQuotes(CancellationToken token, ColumnBase column) {
    return countMatching(token, column, new IsWrappedInQuotes());
  }
  [CompilationArgumentCounts(new Int32[] { 1, 1 })]
  public static ns_globInt countTextNumbersWithComma(CancellationToken token, ColumnBase column) {
    return countMatching(token, column, new IsTextNumberWithComma());
  }
  [CompilationArgumentCounts(new Int32[] { 1, 1 })]
  public static ns_globInt countTextWithRepeatingSpaces(CancellationToken token, ColumnBase column) {
    return countMatching(token, column, new HasRepeatingSpaces());
  }
  /// <summary>
  /// Builds the character set again on every call from the listed integer codes, each cast directly
  /// to Char by IntToChar, then counts text cells that contain any of them.
  /// </summary>
  [CompilationArgumentCounts(new Int32[] { 1, 1 })]
  public static ns_globInt countTextWithSystemChars(CancellationToken token, ColumnBase column) {
    FSharpSet<Char> systemChars;
    FSharpList<Char> chars = ListModule.Map<ns_globInt, Char>(new IntToChar(), FSharpList<ns_globInt>.Cons(0, FSharpList<ns_globInt>.Cons(1, FSharpList<ns_globInt>.Cons(2, FSharpList<ns_globInt>.Cons(3, FSharpList<ns_globInt>.Cons(4, FSharpList<ns_globInt>.Cons(5, FSharpList<ns_globInt>.Cons(6, FSharpList<ns_globInt>.Cons(7, FSharpList<ns_globInt>.Cons(8, FSharpList<ns_globInt>.Cons(11, FSharpList<ns_globInt>.Cons(12, FSharpList<ns_globInt>.Cons(14, FSharpList<ns_globInt>.Cons(15, FSharpList<ns_globInt>.Cons(16, FSharpList<ns_globInt>.Cons(17, FSharpList<ns_globInt>.Cons(18, FSharpList<ns_globInt>.Cons(19, FSharpList<ns_globInt>.Cons(20, FSharpList<ns_globInt>.Cons(21, FSharpList<ns_globInt>.Cons(22, FSharpList<ns_globInt>.Cons(23, FSharpList<ns_globInt>.Cons(24, FSharpList<ns_globInt>.Cons(25, FSharpList<ns_globInt>.Cons(26, FSharpList<ns_globInt>.Cons(27, FSharpList<ns_globInt>.Cons(28, FSharpList<ns_globInt>.Cons(29, FSharpList<ns_globInt>.Cons(30, FSharpList<ns_globInt>.Cons(31, FSharpList<ns_globInt>.Cons(254, FSharpList<ns_globInt>.Cons(255, FSharpList<ns_globInt>.Empty))))))))))))))))))))))))))))))));
    systemChars = new FSharpSet<Char>(chars);
    return countMatching(token, column, new HasSystemChars(systemChars));
  }
  /// <summary>
  /// Looks for a small group of positive numbers or of negative numbers in a field. The vocabulary
  /// is walked, and profile.qm[index] is added to the positive or negative tally for each number
  /// entry. A side is returned only if its tally is non-zero and at or below the threshold.
  /// </summary>
  [CompilationArgumentCounts(new Int32[] { 1, 1, 1 })]
  public static SuspiciousPositiveNegativeResult suspiciousPositiveNegative(CancellationToken token, ns_globInt percent, Field field) {
    ns_globInt nonZeroCount;
    ColumnProfile profile = field.GetProfile(token);
    ns_globInt threshold, index;
    Cell.Number number;
    Tuple<ns_globInt, ns_globInt> counts;
    ns_globInt positives, negatives;
    Cell cell;
    ns_globInt total;
    Cell[] vocabulary = field.column.GetVocabulary();
    total = profile.qp;
    // The int cast truncates toward zero: qp 30 with percent 10 gives 3, while qp 9 with percent
    // 10 gives 0, which makes the method return None below.
    threshold = (ns_globInt)(Convert.ToDouble(total) * Convert.ToDouble(percent) / 100);
    // total is reused: it held qp for the threshold and now holds qo + qu + qv, and any positive
    // sum ends the check with None.
    total = ((profile.qo + profile.qu) + profile.qv);
    if (threshold == 0 || total > 0) {
      return SuspiciousPositiveNegativeResult.None;
    }
    positives = 0;
    negatives = 0;
    index = 0;
    // The scan stops early once both tallies exceed threshold, since neither side could then be
    // returned.
    while (index < vocabulary.Length && (positives <= threshold || negatives <= threshold)) {
      token.ThrowIfCancellationRequested();
      cell = vocabulary[index];
      if (cell.Tag == Cell.Tags.Number) {
        number = ((Cell.Number)cell);
        // A zero entry recomputes threshold from qp minus that entry's qm count, so zeros are left
        // out of the base: qp 200, zero count 40 and percent 5 give 8. Tallies gathered before the
        // zero entry are kept.
        if (number.item == 0) {
          nonZeroCount = (profile.qp - profile.qm[index]);
          threshold = (ns_globInt)(Convert.ToDouble(nonZeroCount) * Convert.ToDouble(percent) / 100);
        }
        else if (number.item < 0) {
          negatives = negatives + profile.qm[index];
        }
        else {
          positives = positives + profile.qm[index];
        }
      }
      else if (cell.Tag != 1 && profile.qm[index] > 0) {
        Helper.systemfail<Unit>(aa.ml(232096413));
      }
      index = index + 1;
    }
    counts = new Tuple<ns_globInt, ns_globInt>(positives, negatives);
    ns_globInt positiveCount = counts.Item1;
    ns_globInt negativeCount = counts.Item2;
    // When both sides are non-zero and within threshold, neither is picked. Otherwise the first
    // qualifying side wins: positives 3, negatives 97 and threshold 10 give Positive 3.
    if (positiveCount != 0 && positiveCount <= threshold && negativeCount != 0 && negativeCount <= threshold) {
      return SuspiciousPositiveNegativeResult.None;
    }
    if (positiveCount != 0 && positiveCount <= threshold) {
      return SuspiciousPositiveNegativeResult.NewPositive(counts.Item1);
    }
    if (negativeCount != 0 && negativeCount <= threshold) {
      return SuspiciousPositiveNegativeResult.NewNegative(counts.Item2);
    }
    return SuspiciousPositiveNegativeResult.None;
  }
  /// <summary>
  /// Adds up the profile.qm values above 1 and returns the sum only if it stays at or below percent
  /// of the column length; otherwise it returns 0. For example, Length 100 and percent 5 give
  /// threshold 5; values 2 and 2 sum to 4, which is returned, but a further 3 makes 7, which gives
  /// 0. A threshold under 2 returns 0 at once.
  /// </summary>
  [CompilationArgumentCounts(new Int32[] { 1, 1, 1 })]
  public static ns_globInt suspiciousDuplicate(CancellationToken token, ns_globInt percent, Field field) {
    ColumnProfile profile = field.GetProfile(token);
    ns_globInt threshold;
    // index first holds the column length for the threshold and is reset to 0 before the scan.
    ns_globInt index = field.column.Length;
    threshold = (ns_globInt)(Convert.ToDouble(index) * Convert.ToDouble(percent) / 100);
    if (threshold < 2) {
      return 0;
    }
    index = 0;
    ns_globInt duplicates = 0;
    // The loop stops as soon as the sum passes threshold, because that sum can only lead to 0.
    while (index < profile.qm.Length && duplicates <= threshold) {
      token.ThrowIfCancellationRequested();
      ns_globInt frequency = profile.qm[index];
      if (frequency > 1) {
        duplicates = duplicates + frequency;
      }
      index = index + 1;
    }
    if (duplicates <= threshold) {
      return duplicates;
    }
    return 0;
  }
  /// <summary>
  /// Uses the same guards and zero-entry threshold reset as suspiciousPositiveNegative, but sums
  /// the qm counts of number entries that have a fractional part. The sum is returned when it is at
  /// or below threshold, and 0 otherwise. With no zero entry, qp 1000 and percent 2 give threshold
  /// 20; entries 1.5 (count 4) and 2.25 (count 3) give 7, which is returned.
  /// </summary>
  [CompilationArgumentCounts(new Int32[] { 1, 1, 1 })]
  public static ns_globInt suspiciousFractional(CancellationToken token, ns_globInt percent, Field field) {
    ColumnProfile profile = field.GetProfile(token);
    ns_globInt index, fractionals, threshold, total;
    Cell cell;
    Cell.Number number;
    Cell[] vocabulary = field.column.GetVocabulary();
    total = profile.qp;
    threshold = (ns_globInt)(Convert.ToDouble(total) * Convert.ToDouble(percent) / 100);
    total = ((profile.qo + profile.qu) + profile.qv);
    if (threshold == 0 || total > 0) {
      return 0;
    }
    index = 0;
    fractionals = 0;
    // vocabulary and profile.qm are read at the same index, so vocabulary must have at least
    // qm.Length entries.
    while (index < profile.qm.Length && fractionals <= threshold) {
      token.ThrowIfCancellationRequested();
      cell = vocabulary[index];
      if (cell.Tag == Cell.Tags.Number) {
        number = ((Cell.Number)cell);
        if (number.item == 0) {
          ns_globInt nonZeroCount = profile.qp - profile.qm[index];
          threshold = (ns_globInt)(Convert.ToDouble(nonZeroCount) * Convert.ToDouble(percent) / 100);
        }
        else if (!(number.item % 1M == 0)) {
          fractionals = fractionals + profile.qm[index];
        }
      }
      else if (cell.Tag != 1 && profile.qm[index] > 0) {
        Helper.systemfail<Unit>(aa.ml(232096413));
      }
      index = index + 1;
    }
    if (fractionals <= threshold) {
      return fractionals;
    }
    return 0;
  }
  /// <summary>
  /// Counts from the profile: the predicate runs once per vocabulary entry, and a match adds
  /// profile.qm at the same index, so a value shared by many rows costs one call. vocabulary must
  /// be at least as long as qm.
  /// </summary>
  [CompilationArgumentCounts(new Int32[] { 1, 1, 1 })]
  internal static ns_globInt countMatching(CancellationToken token, Field field, FSharpFunc<Cell, Boolean> predicate) {
    ColumnProfile profile = field.GetProfile(token);
    Cell[] vocabulary = field.column.GetVocabulary();
    ns_globInt index = 0;
    ns_globInt count = 0;
    while (index < profile.qm.Length) {
      token.ThrowIfCancellationRequested();
      if (predicate.Invoke(vocabulary[index])) {
        count = count + profile.qm[index];
      }
      index = index + 1;
    }
    return count;
  }
  [CompilationArgumentCounts(new Int32[] { 1, 1 })]
  public static ns_globInt countTextAsExponentialNumber(CancellationToken token, Field field) {
    return countMatching(token, field, new IsExponentialText());
  }
  /// <summary>
  /// Counts integer number cells from minPhone to maxPhone inclusive and keeps the count only if it
  /// reaches percent of the column length, truncated; otherwise it returns 0. For example, Length
  /// 500 and percent 10 give threshold 50, so 60 matches returns 60 and 49 returns 0. With percent
  /// 0 the threshold is 0, so any count, even 0, is returned.
  /// </summary>
  [CompilationArgumentCounts(new Int32[] { 1, 1, 1 })]
  public static ns_globInt countNumberAsPhone(CancellationToken token, ns_globInt percent, Field field) {
    Decimal minPhone = 1000000000M;
    Decimal maxPhone = 9999999999M;
    FSharpFunc<Cell, Boolean> isPhone = new IsPhoneNumber(minPhone, maxPhone);
    ns_globInt matches = countMatching(token, field, isPhone);
    ns_globInt threshold;
    ns_globInt length = field.column.Length;
    threshold = (ns_globInt)(Convert.ToDouble(length) * Convert.ToDouble(percent) / 100);
    if (matches >= threshold) {
      return matches;
    }
    return 0;
  }
  /// <summary>
  /// Result of suspiciousPositiveNegative. Negative or Positive carries the tally of the flagged
  /// side, and None means no side was flagged. It has the F# union shape: New* factories, Is*
  /// tests, a Tag (Negative 0, Positive 1, None 2) and structural equality, comparison and hashing.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public abstract class SuspiciousPositiveNegativeResult : IEquatable<SuspiciousPositiveNegativeResult>, IStructuralEquatable, IComparable<SuspiciousPositiveNegativeResult>, IComparable, IStructuralComparable {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly SuspiciousPositiveNegativeResult noneValue = new SuspiciousPositiveNegativeResult._None();
    [DebuggerNonUserCode]
    internal SuspiciousPositiveNegativeResult() {
    }
    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    public static SuspiciousPositiveNegativeResult NewNegative(ns_globInt item) {
      return new SuspiciousPositiveNegativeResult.Negative(item);
    }
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Boolean IsNegative {
      [DebuggerNonUserCode]
      get {
        return this is SuspiciousPositiveNegativeResult.Negative;
      }
    }
    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    public static SuspiciousPositiveNegativeResult NewPositive(ns_globInt item) {
      return new SuspiciousPositiveNegativeResult.Positive(item);
    }
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Boolean IsPositive {
      [DebuggerNonUserCode]
      get {
        return this is SuspiciousPositiveNegativeResult.Positive;
      }
    }
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static SuspiciousPositiveNegativeResult None {
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      get {
        return noneValue;
      }
    }
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Boolean IsNone {
      [DebuggerNonUserCode]
      get {
        return this is SuspiciousPositiveNegativeResult._None;
      }
    }
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public ns_globInt Tag {
      [DebuggerNonUserCode]
      get {
        ns_globInt tag;
        if (this is SuspiciousPositiveNegativeResult._None) {
          tag = 2;
        }
        else if (this is SuspiciousPositiveNegativeResult.Positive) {
          tag = 1;
        }
        else {
          tag = 0;
        }
        return tag;
      }
    }
    /// <summary>
    /// Serves the DebuggerDisplay attributes on the union and its cases; this method and ToString
    /// both format the value through PrintFormatToString.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    [DebuggerNonUserCode]
    internal Object __DebugDisplay() {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SuspiciousPositiveNegativeResult, String>>(new PrintfFormat<FSharpFunc<SuspiciousPositiveNegativeResult, String>, Unit, String, String, String>(aa.ml(232096523))).Invoke(this);
    }
    public override String ToString() {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SuspiciousPositiveNegativeResult, String>>(new PrintfFormat<FSharpFunc<SuspiciousPositiveNegativeResult, String>, Unit, String, String, SuspiciousPositiveNegativeResult>(aa.ml(232096710))).Invoke(this);
    }
    /// <summary>
    /// Orders by Tag first, so Negative &lt; Positive &lt; None, then by item within the same case.
    /// A null argument sorts after this value, which returns 1.
    /// </summary>
    public Int32 CompareTo(SuspiciousPositiveNegativeResult obj) {
      if (obj == null) {
        return 1;
      }
      ns_globInt thisTag = Tag;
      ns_globInt otherTag = obj.Tag;
      if (thisTag != otherTag) {
        return thisTag - otherTag;
      }
      SuspiciousPositiveNegativeResult.Negative negative = this as SuspiciousPositiveNegativeResult.Negative;
      if (negative != null) {
        return negative.item.CompareTo(((SuspiciousPositiveNegativeResult.Negative)obj).item);
      }
      SuspiciousPositiveNegativeResult.Positive positive = this as SuspiciousPositiveNegativeResult.Positive;
      if (positive != null) {
        return positive.item.CompareTo(((SuspiciousPositiveNegativeResult.Positive)obj).item);
      }
      return 0;
    }
    /// <summary>
    /// Both object overloads cast directly to the union type, so an argument of another type throws
    /// InvalidCastException; the IComparer argument is not used.
    /// </summary>
    public Int32 CompareTo(Object obj) {
      return CompareTo((SuspiciousPositiveNegativeResult)obj);
    }
    public Int32 CompareTo(Object obj, IComparer comp) {
      return CompareTo((SuspiciousPositiveNegativeResult)obj);
    }
    /// <summary>
    /// Negative and Positive mix their item with a per-case seed (0 or 1) and a fixed constant;
    /// None hashes to its Tag, 2. The comparer argument is ignored.
    /// </summary>
    public Int32 GetHashCode(IEqualityComparer comp) {
      ns_globInt hash;
      SuspiciousPositiveNegativeResult.Negative negative = this as SuspiciousPositiveNegativeResult.Negative;
      if (negative != null) {
        hash = 0;
        return -1640531527 + (negative.item + ((hash << 6) + (hash >> 2)));
      }
      SuspiciousPositiveNegativeResult.Positive positive = this as SuspiciousPositiveNegativeResult.Positive;
      if (positive != null) {
        hash = 1;
        return -1640531527 + (positive.item + ((hash << 6) + (hash >> 2)));
      }
      return Tag;
    }
    public sealed override Int32 GetHashCode() {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    /// <summary>
    /// Ignores the comparer and uses the typed Equals; an object of another type becomes null there
    /// and gives false.
    /// </summary>
    public Boolean Equals(Object obj, IEqualityComparer comp) {
      return Equals(obj as SuspiciousPositiveNegativeResult);
    }
    /// <summary>
    /// The cases must match by Tag before items are compared, so two None values are always equal.
    /// </summary>
    public Boolean Equals(SuspiciousPositiveNegativeResult obj) {
      if (obj == null) {
        return false;
      }
      if (Tag != obj.Tag) {
        return false;
      }
      SuspiciousPositiveNegativeResult.Negative negative = this as SuspiciousPositiveNegativeResult.Negative;
      if (negative != null) {
        return negative.item == ((SuspiciousPositiveNegativeResult.Negative)obj).item;
      }
      SuspiciousPositiveNegativeResult.Positive positive = this as SuspiciousPositiveNegativeResult.Positive;
      if (positive != null) {
        return positive.item == ((SuspiciousPositiveNegativeResult.Positive)obj).item;
      }
      return true;
    }
    public sealed override Boolean Equals(Object obj) {
      SuspiciousPositiveNegativeResult other = obj as SuspiciousPositiveNegativeResult;
      if (other != null) {
        return Equals(other);
      }
      return false;
    }
    /// <summary>
    /// Debugger proxies, one per case, each holding the case value; they have no logic.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal sealed class NegativeDebugView {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal SuspiciousPositiveNegativeResult.Negative value;
      [DebuggerNonUserCode]
      public NegativeDebugView(SuspiciousPositiveNegativeResult.Negative value) {
        this.value = value;
      }
    }
    [global::System.Runtime.CompilerServices.SpecialName]
    internal sealed class PositiveDebugView {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal SuspiciousPositiveNegativeResult.Positive value;
      [DebuggerNonUserCode]
      public PositiveDebugView(SuspiciousPositiveNegativeResult.Positive value) {
        this.value = value;
      }
    }
    [global::System.Runtime.CompilerServices.SpecialName]
    internal sealed class NoneDebugView {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal SuspiciousPositiveNegativeResult._None value;
      [DebuggerNonUserCode]
      public NoneDebugView(SuspiciousPositiveNegativeResult._None value) {
        this.value = value;
      }
    }
    [Serializable]
    [global::System.Runtime.CompilerServices.SpecialName]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof(NegativeDebugView))]
    public class Negative : SuspiciousPositiveNegativeResult {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ns_globInt item;
      [DebuggerNonUserCode]
      internal Negative(ns_globInt item) {
        this.item = item;
      }
      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
      public ns_globInt Item {
        [DebuggerNonUserCode]
        get {
          return item;
        }
      }
    }
    [Serializable]
    [global::System.Runtime.CompilerServices.SpecialName]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof(PositiveDebugView))]
    public class Positive : SuspiciousPositiveNegativeResult {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly ns_globInt item;
      [DebuggerNonUserCode]
      internal Positive(ns_globInt item) {
        this.item = item;
      }
      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      public ns_globInt Item {
        [DebuggerNonUserCode]
        get {
          return item;
        }
      }
    }
    [Serializable]
    [global::System.Runtime.CompilerServices.SpecialName]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [DebuggerTypeProxy(typeof(NoneDebugView))]
    internal sealed class _None : SuspiciousPositiveNegativeResult {
      [DebuggerNonUserCode]
      internal _None() {
      }
    }
  }
  /// <summary>
  /// Matches cells whose Tag is 0; no other part of the cell is read.
  /// </summary>
  [Serializable]
  internal sealed class IsErrorCell : FSharpFunc<Cell, Boolean> {
    [DebuggerNonUserCode]
    internal IsErrorCell() {
    }
    public override Boolean Invoke(Cell cell) {
      return cell.Tag == 0;
    }
  }
  /// <summary>
  /// Applies to text cells only. The text must contain the aa.ml(232096397) string, compared
  /// ignoring case, and must then parse with Double.TryParse under the current culture. The parsed
  /// value is discarded.
  /// </summary>
  [Serializable]
  internal sealed class IsExponentialText : FSharpFunc<Cell, Boolean> {
    [DebuggerNonUserCode]
    internal IsExponentialText() {
    }
    public override Boolean Invoke(Cell cell) {
      if (cell.Tag == Cell.Tags.Text) {
        Cell.Text text = ((Cell.Text)cell);
        String value = text.item;
        if (value.IndexOf(aa.ml(232096397), StringComparison.OrdinalIgnoreCase) > -1) {
          Double parsed = 0.0;
          return Double.TryParse(value, out parsed);
        }
        return false;
      }
      return false;
    }
  }
  /// <summary>
  /// Matches non-empty text that parses as a decimal with NumberStyles.Number in the invariant
  /// culture. Surrounding whitespace, a sign, ',' thousands separators and a '.' point are allowed,
  /// so "1,234.5" matches but "1e3" does not.
  /// </summary>
  [Serializable]
  internal sealed class IsTextNumber : FSharpFunc<Cell, Boolean> {
    [DebuggerNonUserCode]
    internal IsTextNumber() {
    }
    public override Boolean Invoke(Cell cell) {
      if (cell.Tag == Cell.Tags.Text) {
        Cell.Text text = ((Cell.Text)cell);
        String value = text.item;
        if (value.Length > 0) {
          decimal parsed = default(decimal);
          return Decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out parsed);
        }
      }
      return false;
    }
  }
  /// <summary>
  /// Only text that passes the aa.ml(232096405) Contains check is tried. Every ',' becomes '.'
  /// before the invariant parse, so "3,5" is read as 3.5, while "1,234,5" becomes "1.234.5" and
  /// fails.
  /// </summary>
  [Serializable]
  internal sealed class IsTextNumberWithComma : FSharpFunc<Cell, Boolean> {
    [DebuggerNonUserCode]
    internal IsTextNumberWithComma() {
    }
    public override Boolean Invoke(Cell cell) {
      if (cell.Tag == Cell.Tags.Text) {
        Cell.Text text = ((Cell.Text)cell);
        if (text.item.Contains(aa.ml(232096405))) {
          String value = text.item;
          decimal parsed = default(decimal);
          return Decimal.TryParse(value.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out parsed);
        }
      }
      return false;
    }
  }
  /// <summary>
  /// Looks for two adjacent ' ' characters and ignores tabs. When a space is followed by a
  /// non-space, both are skipped, since that non-space cannot start a pair: for "a b  c" the scan
  /// checks index 1, jumps to 3 and finds the spaces at 3 and 4.
  /// </summary>
  [Serializable]
  internal sealed class HasRepeatingSpaces : FSharpFunc<Cell, Boolean> {
    [DebuggerNonUserCode]
    internal HasRepeatingSpaces() {
    }
    public override Boolean Invoke(Cell cell) {
      if (cell.Tag == Cell.Tags.Text) {
        Cell.Text text = ((Cell.Text)cell);
        String value = text.item;
        if (value.Length > 1) {
          ns_globInt index = 0;
          Boolean found = false;
          while (index <= value.Length - 2 && !found) {
            if (value[index] == ' ') {
              if (value[index + 1] == ' ') {
                found = true;
              }
              else {
                index = index + 2;
              }
            }
            else {
              index = index + 1;
            }
          }
          return found;
        }
      }
      return false;
    }
  }
  /// <summary>
  /// True only for text of length 2 or more ending in ' '; a single-space text and other trailing
  /// whitespace characters are not counted.
  /// </summary>
  [Serializable]
  internal sealed class HasTrailingSpace : FSharpFunc<Cell, Boolean> {
    [DebuggerNonUserCode]
    internal HasTrailingSpace() {
    }
    public override Boolean Invoke(Cell cell) {
      if (cell.Tag == Cell.Tags.Text) {
        Cell.Text text = ((Cell.Text)cell);
        String value = text.item;
        Boolean trailing;
        if (value.Length > 1) {
          trailing = value[value.Length - 1] == ' ';
        }
        else {
          trailing = false;
        }
        if (trailing) {
          return true;
        }
      }
      return false;
    }
  }
  /// <summary>
  /// Matches non-empty text that string.IsNullOrWhiteSpace accepts; the length check keeps empty
  /// text out, which IsNullOrWhiteSpace alone would accept.
  /// </summary>
  [Serializable]
  internal sealed class IsWhitespaceText : FSharpFunc<Cell, Boolean> {
    [DebuggerNonUserCode]
    internal IsWhitespaceText() {
    }
    public override Boolean Invoke(Cell cell) {
      if (cell.Tag == Cell.Tags.Text) {
        Cell.Text text = ((Cell.Text)cell);
        String value = text.item;
        if (value.Length > 0) {
          return string.IsNullOrWhiteSpace(value);
        }
      }
      return false;
    }
  }
  /// <summary>
  /// Matches text of length 2 or more whose first and last characters are both '"', so a bare pair
  /// of quotes matches but a lone quote does not.
  /// </summary>
  [Serializable]
  internal sealed class IsWrappedInQuotes : FSharpFunc<Cell, Boolean> {
    [DebuggerNonUserCode]
    internal IsWrappedInQuotes() {
    }
    public override Boolean Invoke(Cell cell) {
      if (cell.Tag == Cell.Tags.Text) {
        Cell.Text text = ((Cell.Text)cell);
        String value = text.item;
        if (value.Length > 1) {
          if (value[0] == '"') {
            return value[value.Length - 1] == '"';
          }
          return false;
        }
      }
      return false;
    }
  }
  /// <summary>
  /// A plain cast of an integer code to Char, used to build the character set in
  /// countTextWithSystemChars.
  /// </summary>
  [Serializable]
  internal sealed class IntToChar : FSharpFunc<ns_globInt, Char> {
    [DebuggerNonUserCode]
    internal IntToChar() {
    }
    public override Char Invoke(ns_globInt code) {
      return (Char)code;
    }
  }
  /// <summary>
  /// Scans text left to right and stops at the first character found in systemChars; empty text and
  /// non-text cells give false. The caller supplies the set.
  /// </summary>
  [Serializable]
  internal sealed class HasSystemChars : FSharpFunc<Cell, Boolean> {
    public FSharpSet<Char> systemChars;
    [DebuggerNonUserCode]
    internal HasSystemChars(FSharpSet<Char> systemChars) {
      this.systemChars = systemChars;
    }
    public override Boolean Invoke(Cell cell) {
      if (cell.Tag == Cell.Tags.Text) {
        Cell.Text text = ((Cell.Text)cell);
        String value = text.item;
        if (value.Length > 0) {
          ns_globInt index = 0;
          Boolean found = false;
          while (index < value.Length && !found) {
            Char current = value[index];
            if (SetModule.Contains(current, systemChars)) {
              found = true;
            }
            else {
              index = index + 1;
            }
          }
          return found;
        }
      }
      return false;
    }
  }
  /// <summary>
  /// Matches number cells with no fractional part from minPhone to maxPhone inclusive. With the
  /// bounds from countNumberAsPhone, 1234567890 matches, while 123456789 and 1234567890.5 do not.
  /// </summary>
  [Serializable]
  internal sealed class IsPhoneNumber : FSharpFunc<Cell, Boolean> {
    public Decimal minPhone;
    public Decimal maxPhone;
    [DebuggerNonUserCode]
    internal IsPhoneNumber(Decimal minPhone, Decimal maxPhone) {
      this.minPhone = minPhone;
      this.maxPhone = maxPhone;
    }
    public override Boolean Invoke(Cell cell) {
      if (cell.Tag == Cell.Tags.Number) {
        Cell.Number number = ((Cell.Number)cell);
        Decimal value = number.item;
        Boolean aboveMin;
        if (!(value % 1M == 0)) {
          aboveMin = false;
        }
        else {
          aboveMin = value >= minPhone;
        }
        Boolean inRange;
        if (!aboveMin) {
          inRange = false;
        }
        else {
          inRange = value <= maxPhone;
        }
        if (inRange) {
          return true;
        }
      }
      return false;
    }
  }
}
}
