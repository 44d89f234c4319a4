/*
 * Scores how well two text fields match by comparing their alphabets: the sets of first and last
 * characters found across a sample of each field's values. applyScore builds the scored field's
 * alphabet. FieldAlphabetBinder then builds the matched field's alphabet.
 * AlphabetIntersectionScorer intersects the two alphabets and adds the resulting score to the
 * ScoredFieldMatch. The steps are chained through maybe.Bind over option results, with null
 * standing for none. A match is dropped when the two fields share no first letter or no last
 * letter.
 */
namespace Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.TextScores
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Collections;
  using Morph.FSContracts;
  using static Morph.FSContracts.Helper;

  /// <summary>
  /// Matches a field with another on those fields alphabets. Considering that an alphabet is a collection of
  /// the known values of the field, checks if the alphabets have common first and last letters.
  /// </summary>
  public static class TextAlphabetScore
  {
    /// <summary>
    /// Upper end of the score range: AlphabetIntersectionScorer averages two ratios that are each
    /// at most 1 and multiplies by 100, so its scores never exceed this value.
    /// </summary>
    internal static double PerfectScore() => 100.0;

    internal static int PerfectScoreCount() => 100;

    /// <summary>
    /// Aux fn used to build the alphabets
    /// </summary>
    /// <param name="len"></param>
    /// <param name="firstLetters"></param>
    /// <param name="lastLetters"></param>
    /// <param name="position"></param>
    /// <param name="sample"></param>
    /// <returns></returns>
    internal static FSharpOption<Tuple<FSharpList<char>, FSharpList<char>>> CollectEdgeLetters(int   len,     FSharpList<char>
                                                                                   firstLetters, FSharpList<char>
                                                                                   lastLetters,  int position, Cell[] sample)
    {
      // Walks sample from position up to len, consing each value's first and last character onto
      // the two accumulators; the loop carries the grown accumulators forward instead of calling
      // itself again. Letters end up in reverse sample order, which does not matter because
      // BuildAlphabet turns them into sets. Example: texts "cat" then "dog" give first letters [d;
      // c] and last letters [g; t].
      while(true)
      {
        // Reaching len means every cell from the starting position was a non-empty text, so both
        // lists are returned wrapped in Some.
        if (position == len)
          return FSharpOption<Tuple<FSharpList<char>, FSharpList<char>>>.Some(new Tuple<FSharpList<char>, FSharpList<char>>(firstLetters, lastLetters));

        switch (sample[position])
        {
          case Cell.Text s:
            // An empty string has no edge letters; returning null (None) discards the whole sample
            // rather than skipping just this cell.
            if (s.Item.Length <= 0)
              return null;

            var firstLetter = s.Item[0];
            var lastLetter  = s.Item[s.Item.Length - 1];
            var ll          = len;
            var fl          = FSharpList<char>.Cons(firstLetter, firstLetters);
            var ltrs        = FSharpList<char>.Cons(lastLetter, lastLetters);
            var pos = position + 1;
            // Reassigning the parameters and continuing moves to the next cell with the grown
            // lists; len never changes.
            position    = pos;
            len         = ll;
            lastLetters = ltrs;
            firstLetters = fl;
            continue;
          // Any non-text cell likewise makes the whole field unusable for this score.
          default: return null;
        }
      }
    }

    /// <summary>
    /// Computes the alphabet of a field
    /// </summary>
    /// <param name="f"></param>
    /// <returns></returns>
    internal static FSharpOption<Alphabet> BuildAlphabet(Field f)
    {
      // The sample's length bounds the letter walk below, so CollectEdgeLetters visits every
      // sampled cell.
      var sample = f.Sample(100, true);
      var rlen = sample.Length;
      // An empty sample yields null (None) rather than an alphabet with empty sets.
      if (rlen > 0)
      {
        var result = CollectEdgeLetters(rlen, FSharpList<char>.Empty, FSharpList<char>.Empty, 0, sample);
        if (result == null) return null;
        var letters    = result.Value;
        var firstLetters     = letters.Item1;
        var lastLetters      = letters.Item2;
        // Hash sets drop repeated letters, so "apple" and "axe" contribute a single 'a' to the
        // first-letter set.
        var fhs              = new HashSet<char>(firstLetters);
        var lhs              = new HashSet<char>(lastLetters);
        return FSharpOption<Alphabet>.Some(new Alphabet(fhs, lhs));
      }
      return null;
    }

    /// <summary>
    /// Pair of first-letter and last-letter sets for one field. Equality and hashing both look at
    /// the two sets through F# generic equality. The sets are exposed as mutable HashSets, and
    /// AlphabetIntersectionScorer narrows them in place.
    /// </summary>
    [Serializable]
    public sealed class Alphabet : IEquatable<Alphabet>, IStructuralEquatable
    {
      [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal HashSet<char> FirstLetterSet;
      [System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      internal HashSet<char> LastLetterSet;

      public Alphabet(HashSet<char> firstLetters, HashSet<char> lastLetters)
      {
        FirstLetterSet = firstLetters;
        LastLetterSet = lastLetters;
      }

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public HashSet<char> FirstLetters
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return FirstLetterSet;
        }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public HashSet<char> LastLetters
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get
        {
          return LastLetterSet;
        }
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Alphabet, string>>((PrintfFormat<FSharpFunc<Alphabet, string>,Unit,string,string,Alphabet>)new PrintfFormat<FSharpFunc<Alphabet, string>,Unit,string,string,Alphabet>(FormatStringSource.awh(-1288353767))).Invoke(this);
      }

      public int GetHashCode(global::System.Collections.IEqualityComparer comp)
      {
        object obj = this;
        if (obj != null)
        {
          int h = 0;
          // Mixes the last-letter set's hash in before the first-letter set's, each step folding
          // the previous value in with shifts.
          h = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<HashSet<char>>(comp, LastLetterSet) + ((h << 6) + (h >> 2)));
          h = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<HashSet<char>>(comp, FirstLetterSet) + ((h << 6) + (h >> 2)));
          return h;
        }
        return 0;
      }

      public override sealed int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(Alphabet obj, global::System.Collections.IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<HashSet<char>>(comp, FirstLetterSet, obj.FirstLetterSet))
            {
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<HashSet<char>>(comp, LastLetterSet, obj.LastLetterSet);
            }
            return false;
          }
          return false;
        }
        return obj is null;
      }

      public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
      {
        // Any object that is not an Alphabet, including null, compares unequal.
        Alphabet alphabet = obj as Alphabet;
        if (alphabet != null)
        {
          return Equals(alphabet, comp);
        }
        return false;
      }

      public bool Equals(Alphabet obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<HashSet<char>>(FirstLetterSet, obj.FirstLetterSet))
            {
              return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<HashSet<char>>(LastLetterSet, obj.LastLetterSet);
            }
            return false;
          }
          return false;
        }
        return obj is null;
      }

      public override sealed bool Equals(object obj)
      {
        Alphabet alphabet = obj as Alphabet;
        if (alphabet != null)
        {
          return Equals(alphabet);
        }
        return false;
      }
    }
    
    /// <summary>
    /// Second step of applyScore: receives the scored field's alphabet, builds the alphabet of
    /// fieldMatch.scoredMatchedField, and hands both alphabets to AlphabetIntersectionScorer.
    /// </summary>
    [Serializable]
    internal sealed class FieldAlphabetBinder : FSharpFunc<Alphabet, FSharpOption<ScoredFieldMatch>>
    {
      public ScoredFieldMatch fieldMatch;

      [System.Diagnostics.DebuggerNonUserCode]
      internal FieldAlphabetBinder(ScoredFieldMatch    fieldMatch)
      {
        this.fieldMatch    = fieldMatch;
      }

      public override FSharpOption<ScoredFieldMatch> Invoke(Alphabet a)
      {
        // The scored field's alphabet travels in the scorer's constructor, while the matched
        // field's alphabet arrives as the Invoke argument.
        return maybe.Bind<Alphabet, ScoredFieldMatch>(BuildAlphabet(fieldMatch.scoredMatchedField), new AlphabetIntersectionScorer(fieldMatch, a));
      }
    }

    /// <summary>
    /// Final step: scores the overlap between the scored field's alphabet, held in fieldAlphabet,
    /// and the matched field's alphabet passed to Invoke.
    /// </summary>
    [Serializable]
    internal sealed class AlphabetIntersectionScorer : FSharpFunc<Alphabet, FSharpOption<ScoredFieldMatch>>
    {
      public ScoredFieldMatch fieldMatch;

      public Alphabet         fieldAlphabet;

      [System.Diagnostics.DebuggerNonUserCode]
      internal AlphabetIntersectionScorer(  ScoredFieldMatch
                    fieldMatch,
                  Alphabet       
                    fieldAlphabet)
      {
        this.fieldMatch = fieldMatch;
        this.fieldAlphabet = fieldAlphabet;
      }

      public override FSharpOption<ScoredFieldMatch> Invoke(Alphabet a)
      {
        // IntersectWith narrows fieldAlphabet's own sets in place, so after Invoke they hold only
        // the letters shared with a, and this scorer instance no longer holds the original
        // alphabet.
        fieldAlphabet.FirstLetterSet.IntersectWith(a.FirstLetterSet);
        fieldAlphabet.LastLetterSet.IntersectWith(a.LastLetterSet);
        // No shared first letter or no shared last letter means no match, returned as null (None)
        // instead of a zero score. This also keeps the divisors below non-zero, since a non-empty
        // intersection implies a non-empty set in a.
        if (fieldAlphabet.FirstLetterSet.Count == 0 || fieldAlphabet.LastLetterSet.Count == 0) return null;

        // Each ratio is the share of the matched field's letters that are also found in the scored
        // field, so it lies in (0, 1]. Example: shared first letters {a, b} out of matched {a, b,
        // d, e} gives 0.5, and shared last letters {t} out of {t, s} gives 0.5. scoreVal is then
        // (0.5 + 0.5) / 2 * 100 = 50.
        var firstLetters = ((double)fieldAlphabet.FirstLetterSet.Count / a.FirstLetterSet.Count);
        var lastLetters  = ((double)fieldAlphabet.LastLetterSet.Count / a.LastLetterSet.Count);
        var scoreVal     = ((firstLetters + lastLetters) / 2 * 100);
        return FSharpOption<ScoredFieldMatch>.Some(ScoredFieldMatchModule.addScore(scoreVal, fieldMatch));
      }
    }

    /// <summary>
    /// Entry point: builds the alphabet of fieldMatch.scoredField and binds it into
    /// FieldAlphabetBinder, which finishes the comparison against the matched field.
    /// </summary>
    public static FSharpOption<ScoredFieldMatch> applyScore(ScoredFieldMatch fieldMatch)
    {
      return maybe.Bind<Alphabet, ScoredFieldMatch>(BuildAlphabet(fieldMatch.scoredField), new FieldAlphabetBinder(fieldMatch));
    }
  }
}
