/*
 * Sorts, filters and counts the unique values of one profiled field. Comparers order profile lines
 * and rank unique values by per-vocabulary counts. Small function objects map between unique-value
 * positions, the index vector and the vocabulary so that F# array functions can call them. Three
 * filter tests check a cell's text against a search string. Counter classes run those tests over
 * index ranges, mark hits in a shared isChosen array and return running totals, while the
 * OutputLength classes add per-worker totals into one shared long under a lock. Every filter step
 * checks the cancellation token first, so a cancelled search stops with
 * OperationCanceledException.
 */
#nullable disable
namespace FieldProfiling
{
  using System;
  using System.Collections;
  using System.Diagnostics;
  using System.Threading;
  using System.Threading.Tasks;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Collections;
  using Morph.FSContracts;
  using Morph.DataServices.Profiling;
  using Morph.FSContracts.Profiling.Views;

  internal static class ProfileFunctions
  {
    /// <summary>
    /// Orders profile lines by value first, then count, then isSelected (false before true), then totalCount; the
    /// first non-zero result decides.
    /// </summary>
    internal static int CompareProfileLines(
      ProfileLine obj1,
      ProfileLine obj2,
      Unit unitVar1)
    {
      // The first key goes through F# generic comparison, so Cell's structural ordering decides it
      // before any count is looked at.
      IComparer genericComparer1 = LanguagePrimitives.GenericComparer;
      Cell obj3 = obj1.value;
      Cell cell = obj2.value;
      int num1 = obj3.CompareTo(cell, genericComparer1);
      if (num1 < 0)
        return num1;
      if (num1 > 0)
        return num1;
      int count1 = obj1.count;
      int count2 = obj2.count;
      // Yields -1, 0 or 1 without subtraction, so extreme int values cannot overflow; e.g. count 3
      // against 7 gives 0 - 1 = -1.
      int num2 = (count1 > count2 ? 1 : 0) - (count1 < count2 ? 1 : 0);
      if (num2 < 0)
        return num2;
      if (num2 > 0)
        return num2;
      int selected1 = obj1.isSelected ? 1 : 0;
      int selected2 = obj2.isSelected ? 1 : 0;
      int num3 = selected1 - selected2;
      if (num3 < 0)
        return num3;
      if (num3 > 0)
        return num3;
      int totalCount1 = obj1.totalCount;
      int totalCount2 = obj2.totalCount;
      // This is the last key, so lines equal on all four keys compare as 0.
      return (totalCount1 > totalCount2 ? 1 : 0) - (totalCount1 < totalCount2 ? 1 : 0);
    }

    /// <summary>
    /// Uses the same four-key order as CompareProfileLines, but Cells are compared with the
    /// supplied comparer. The keys come from obj1 and obj3. obj2 only decides whether the
    /// comparison runs, and when it is null the result is 1.
    /// </summary>
    internal static int CompareProfileLinesWith(
      IComparer comparer,
      ProfileLine obj1,
      object obj2,
      ProfileLine obj3,
      Unit unitVar1)
    {
      if ((ProfileLine) obj2 != null)
      {
        Cell value = obj1.value;
        Cell cell = obj3.value;
        int num1 = value.CompareTo(cell, comparer);
        if (num1 < 0)
          return num1;
        if (num1 > 0)
          return num1;
        int count1 = obj1.count;
        int count2 = obj3.count;
        int num2 = (count1 > count2 ? 1 : 0) - (count1 < count2 ? 1 : 0);
        if (num2 < 0)
          return num2;
        if (num2 > 0)
          return num2;
        int selected1 = obj1.isSelected ? 1 : 0;
        int selected2 = obj3.isSelected ? 1 : 0;
        int num3 = selected1 - selected2;
        if (num3 < 0)
          return num3;
        if (num3 > 0)
          return num3;
        int totalCount1 = obj1.totalCount;
        int totalCount2 = obj3.totalCount;
        return (totalCount1 > totalCount2 ? 1 : 0) - (totalCount1 < totalCount2 ? 1 : 0);
      }
      return 1;
    }

    /// <summary>
    /// Looks up the cell for unique-value index ix and reports whether filterLowered occurs
    /// anywhere in its Content, ignoring case by ordinal rules. For example, content "Apple" with
    /// filter "PP" gives IndexOf 1, so the result is true.
    /// </summary>
    internal static bool MatchesFilter(ProfileFieldView @this, CancellationToken token, string filterLowered, int ix)
    {
      // The check runs before each lookup, so a long scan ends with OperationCanceledException
      // soon after cancellation.
      token.ThrowIfCancellationRequested();
      return @this.getCellByUniqueValueIndex.Invoke(ix).Content.IndexOf(filterLowered, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    internal static bool ContainsFilter(
      ProfileFieldView @this,
      CancellationToken token,
      string filterLowered,
      int ix)
    {
      token.ThrowIfCancellationRequested();
      return @this.getCellByUniqueValueIndex.Invoke(ix).Content.IndexOf(filterLowered, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    internal static bool ContainsFilterIfPresent(
      ProfileFieldView @this,
      CancellationToken token,
      string filterLowered,
      int ix)
    {
      token.ThrowIfCancellationRequested();
      Cell cell = @this.getCellByUniqueValueIndex.Invoke(ix);
      // Number-tagged cells are rejected before any text test, so numeric values never match even
      // when their Content contains the filter.
      return cell.Tag != Cell.Tags.Number && cell.Content.IndexOf(filterLowered, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Does a two-step lookup: the position in vector gives a vocabulary index, which gives the
    /// Cell. For example, vector [5, 2] with index 1 returns vocabulary[2]. An index outside vector
    /// throws IndexOutOfRangeException.
    /// </summary>
    [Serializable]
    internal sealed class CellByVectorIndex : FSharpFunc<int, Cell>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ProfileFieldView @this;
      public int[] vector;

      [DebuggerNonUserCode]
      internal CellByVectorIndex(ProfileFieldView @this, int[] vector)
      {
        this.@this = @this;
        this.vector = vector;
      }

      public override Cell Invoke(int index) => this.@this.vocabulary[this.vector[index]];
    }

    /// <summary>
    /// Reads vocabulary at the index exactly as given, with none of the vector remapping that
    /// CellByVectorIndex applies.
    /// </summary>
    [Serializable]
    internal sealed class CellByVocabularyIndex : FSharpFunc<int, Cell>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ProfileFieldView @this;

      [DebuggerNonUserCode]
      internal CellByVocabularyIndex(ProfileFieldView @this) => this.@this = @this;

      public override Cell Invoke(int index) => this.@this.vocabulary[index];
    }

    /// <summary>
    /// Reverses a vector lookup by linear search and returns the first position whose entry equals
    /// vocabularyIndex. For example, vector [4, 7, 4] with 4 gives 0. The cost grows with vector
    /// length on each call, and Array.findIndex raises KeyNotFoundException when no entry matches.
    /// </summary>
    [Serializable]
    internal sealed class VocabularyIndexFinder : FSharpFunc<int, int>
    {
      public int[] vector;

      [DebuggerNonUserCode]
      internal VocabularyIndexFinder(int[] vector) => this.vector = vector;

      public override int Invoke(int vocabularyIndex) => ArrayModule.FindIndex<int>(new IndexEqualsPredicate(vocabularyIndex), this.vector);
    }

    /// <summary>
    /// This predicate is handed to Array.findIndex and is true when an element equals the captured
    /// vocabulary index.
    /// </summary>
    [Serializable]
    internal sealed class IndexEqualsPredicate : FSharpFunc<int, bool>
    {
      public int vocabularyIndex;

      [DebuggerNonUserCode]
      internal IndexEqualsPredicate(int vocabularyIndex) => this.vocabularyIndex = vocabularyIndex;

      public override bool Invoke(int index) => index == this.vocabularyIndex;
    }

    /// <summary>
    /// A stateless identity mapping, so one shared Instance serves every caller.
    /// </summary>
    [Serializable]
    internal sealed class IdentityIndexFunc : FSharpFunc<int, int>
    {
      [DebuggerNonUserCode]
      internal IdentityIndexFunc()
      {
      }

      internal static readonly ProfileFunctions.IdentityIndexFunc Instance = new ProfileFunctions.IdentityIndexFunc();

      public override int Invoke(int index) => index;
    }

    /// <summary>
    /// Maps a position to the vocabulary index stored there, the forward direction of what
    /// VocabularyIndexFinder searches back.
    /// </summary>
    [Serializable]
    internal sealed class VectorLookup : FSharpFunc<int, int>
    {
      public int[] vector;

      [DebuggerNonUserCode]
      internal VectorLookup(int[] vector) => this.vector = vector;

      public override int Invoke(int index) => this.vector[index];
    }

    /// <summary>
    /// Also stateless and returns its input unchanged, so a single Instance is enough.
    /// </summary>
    [Serializable]
    internal sealed class IdentityIntFunc : FSharpFunc<int, int>
    {
      [DebuggerNonUserCode]
      internal IdentityIntFunc()
      {
      }

      internal static readonly ProfileFunctions.IdentityIntFunc Instance = new ProfileFunctions.IdentityIntFunc();

      public override int Invoke(int index) => index;
    }

    [Serializable]
    internal sealed class SortedCellsProvider
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ProfileFieldView @this;

      public SortedCellsProvider(ProfileFieldView @this) => this.@this = @this;

      /// <summary>
      /// Builds 0..uniqueValuesCount-1 and sorts those positions by the Cell each one maps to,
      /// giving unique-value positions in cell order. For example, cells b, a, c give [1, 0, 2].
      /// Array.sortBy is not a stable sort, so positions with equal cells have no fixed relative
      /// order.
      /// </summary>
      internal int[] GetSortedIndices()
      {
        FSharpFunc<int, Cell> dat = new CellGetter(this.@this);
        int num1 = this.@this.uniqueValuesCount;
        // A negative count throws ArgumentException before any array is allocated, and a count of
        // zero yields an empty array.
        if (num1 < 0)
        {
          object[] objArray = new object[3]
          {
                  Microsoft.FSharp.Core.LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString,
                    FormatStringSource.awh(-1288353294),
                    num1
          };
          string str = string.Format(FormatStringSource.awh(-1288353282), objArray);
          throw new ArgumentException(str, FormatStringSource.awh(-1288353294));
        }
        int[] numArray1 = new int[num1];
        for (int index = 0; index < numArray1.Length; ++index)
          numArray1[index] = index;
        int[] numArray2 = numArray1;
        FSharpFunc<int, Cell> fsharpFunc = dat;
        return ArrayModule.SortBy<int, Cell>(fsharpFunc, numArray2);
      }
    }

    /// <summary>
    /// Wraps the view's getCellByUniqueValueIndex as an FSharpFunc so it can be used as the sort
    /// key in GetSortedIndices.
    /// </summary>
    [Serializable]
    internal sealed class CellGetter : FSharpFunc<int, Cell>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ProfileFieldView @this;

      [DebuggerNonUserCode]
      internal CellGetter(ProfileFieldView @this) => this.@this = @this;

      public override Cell Invoke(int index) => this.@this.getCellByUniqueValueIndex.Invoke(index);
    }

    /// <summary>
    /// Unlike the other filters, this one uses string.Contains, which is ordinal and
    /// case-sensitive, so content "Apple" does not match filter "apple".
    /// </summary>
    [Serializable]
    internal sealed class ContentFilterPredicate : FSharpFunc<int, bool>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ProfileFieldView @this;
      public CancellationToken token;
      public string filter;

      [DebuggerNonUserCode]
      internal ContentFilterPredicate(ProfileFieldView @this, CancellationToken token, string filter)
      {
        this.@this = @this;
        this.token = token;
        this.filter = filter;
      }

      public override bool Invoke(int index)
      {
        this.token.ThrowIfCancellationRequested();
        return this.@this.getCellByUniqueValueIndex.Invoke(index).Content.Contains(this.filter);
      }
    }

    [Serializable]
    internal static class ZeroDefaults
    {
      /// <summary>
      /// Returns zero, a starting value that fits the per-worker initial count the CountMatches
      /// methods take.
      /// </summary>
      internal static int Zero() => 0;
    }

    /// <summary>
    /// Tests position i through vector[i], so isChosen here is indexed by position in vector, not
    /// by unique-value index.
    /// </summary>
    [Serializable]
    internal sealed class FilterMatchCounter
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ProfileFieldView @this;
      public CancellationToken token;
      public int[] vector;
      public string filterLowered;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool[] isChosen;

      public FilterMatchCounter(ProfileFieldView @this, CancellationToken token, int[] vector, string filterLowered, bool[] isChosen)
      {
        this.@this = @this;
        this.token = token;
        this.vector = vector;
        this.filterLowered = filterLowered;
        this.isChosen = isChosen;
      }

      /// <summary>
      /// The signature fits the body delegate of Parallel.ForEach over index ranges with
      /// thread-local state. It scans [Item1, Item2), adds its hits to the incoming count and
      /// returns the new total, and loopState is not read. Each call writes isChosen only inside
      /// its own range, so disjoint ranges never write the same slot.
      /// </summary>
      internal int CountMatches(Tuple<int, int> range, ParallelLoopState loopState, int count)
      {
        int result = count;
        for (int index = range.Item1; index < range.Item2; ++index)
        {
          if (ProfileFunctions.MatchesFilter(this.@this, this.token, this.filterLowered, this.vector[index]))
          {
            this.isChosen[index] = true;
            ++result;
          }
        }
        return result;
      }
    }

    [Serializable]
    internal sealed class OutputLengthCounter
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpRef<long> outputLength;

      public OutputLengthCounter(FSharpRef<long> outputLength) => this.outputLength = outputLength;

      /// <summary>
      /// Adds one worker's total to the shared long. The lock on the shared ref makes the read, add
      /// and write one step, so concurrent adds cannot lose updates. For example, two workers
      /// adding 3 and 4 to 0 always leave 7.
      /// </summary>
      internal void AddLength(int length)
      {
        lock (this.outputLength)
          this.outputLength.Value += length;
      }
    }

    [Serializable]
    internal static class ZeroHelpers
    {
      /// <summary>
      /// Returns zero, a starting count shaped like the others.
      /// </summary>
      internal static int Zero() => 0;
    }

    /// <summary>
    /// Runs the same range scan as FilterMatchCounter but treats each index itself as a
    /// unique-value index, so isChosen here is indexed by unique value.
    /// </summary>
    [Serializable]
    internal sealed class FilterLoweredMatcher
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ProfileFieldView @this;
      public CancellationToken token;
      public string filterLowered;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool[] isChosen;

      public FilterLoweredMatcher(ProfileFieldView @this, CancellationToken token, string filterLowered, bool[] isChosen)
      {
        this.@this = @this;
        this.token = token;
        this.filterLowered = filterLowered;
        this.isChosen = isChosen;
      }

      internal int CountMatches(Tuple<int, int> range, ParallelLoopState loopState, int count)
      {
        int result = count;
        for (int index = range.Item1; index < range.Item2; ++index)
        {
          if (ProfileFunctions.ContainsFilter(this.@this, this.token, this.filterLowered, index))
          {
            this.isChosen[index] = true;
            ++result;
          }
        }
        return result;
      }
    }

    [Serializable]
    internal sealed class OutputLengthTracker
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpRef<long> outputLength;

      public OutputLengthTracker(FSharpRef<long> outputLength) => this.outputLength = outputLength;

      /// <summary>
      /// Uses the same locked add, so totals from concurrent workers accumulate without lost
      /// updates.
      /// </summary>
      internal void AddLength(int length)
      {
        lock (this.outputLength)
          this.outputLength.Value += length;
      }
    }

    [Serializable]
    internal static class ZeroCounters
    {
      internal static int Zero() => 0;
    }

    /// <summary>
    /// Runs the same range scan, but through ContainsFilterIfPresent, so Number-tagged cells are
    /// never marked or counted.
    /// </summary>
    [Serializable]
    internal sealed class ContentMatchCounter
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ProfileFieldView @this;
      public CancellationToken token;
      public string filterLowered;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool[] isChosen;

      public ContentMatchCounter(ProfileFieldView @this, CancellationToken token, string filterLowered, bool[] isChosen)
      {
        this.@this = @this;
        this.token = token;
        this.filterLowered = filterLowered;
        this.isChosen = isChosen;
      }

      internal int CountMatches(Tuple<int, int> range, ParallelLoopState loopState, int count)
      {
        int result = count;
        for (int index = range.Item1; index < range.Item2; ++index)
        {
          if (ProfileFunctions.ContainsFilterIfPresent(this.@this, this.token, this.filterLowered, index))
          {
            this.isChosen[index] = true;
            ++result;
          }
        }
        return result;
      }
    }

    [Serializable]
    internal sealed class OutputLengthAccumulator
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpRef<long> outputLength;

      public OutputLengthAccumulator(FSharpRef<long> outputLength) => this.outputLength = outputLength;

      /// <summary>
      /// Uses the same locked add as the other length classes, which keeps the shared total exact
      /// under concurrent calls.
      /// </summary>
      internal void AddLength(int length)
      {
        lock (this.outputLength)
          this.outputLength.Value += length;
      }
    }

    /// <summary>
    /// Maps a unique-value index through getVocabularyIndex and returns that vocabulary entry's
    /// count, because counts is indexed by vocabulary. For example, getVocabularyIndex(3) = 8
    /// returns counts[8].
    /// </summary>
    [Serializable]
    internal sealed class CountsByVocabulary : FSharpFunc<int, int>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ProfileFieldView @this;
      public CancellationToken token;
      public int[] counts;

      [DebuggerNonUserCode]
      internal CountsByVocabulary(ProfileFieldView @this, CancellationToken token, int[] counts)
      {
        this.@this = @this;
        this.token = token;
        this.counts = counts;
      }

      public override int Invoke(int index)
      {
        this.token.ThrowIfCancellationRequested();
        return this.counts[this.@this.getVocabularyIndex.Invoke(index)];
      }
    }

    [Serializable]
    internal sealed class CountsComparer : OptimizedClosures.FSharpFunc<int, int, int>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ProfileFieldView @this;
      public CancellationToken token;
      public int[] counts;

      [DebuggerNonUserCode]
      internal CountsComparer(ProfileFieldView @this, CancellationToken token, int[] counts)
      {
        this.@this = @this;
        this.token = token;
        this.counts = counts;
      }

      /// <summary>
      /// Orders unique-value indices by count, highest first, taking the sign of second's count
      /// minus first's without subtracting. For example, first count 5 and second count 2 gives 0 -
      /// 1 = -1, so first sorts earlier, and equal counts give 0.
      /// </summary>
      public override int Invoke(int first, int second)
      {
        this.token.ThrowIfCancellationRequested();
        int secondCount = this.counts[this.@this.getVocabularyIndex.Invoke(second)];
        this.token.ThrowIfCancellationRequested();
        int firstCount = this.counts[this.@this.getVocabularyIndex.Invoke(first)];
        return (secondCount > firstCount ? 1 : 0) - (secondCount < firstCount ? 1 : 0);
      }
    }
  }
}
