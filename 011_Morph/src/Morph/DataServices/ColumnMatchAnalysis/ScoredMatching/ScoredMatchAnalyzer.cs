/*
 * Ranks candidate pairings between the two field sets of a MatchGroup. getScoredMatches splits the
 * group by column type with DataTypeClustering.split. For each type cluster, MatchByTypeFunction
 * picks a scorer chain, trims the cluster to a pair budget, builds every pair from the trimmed
 * fields and keeps the pairs the chain returns. The pooled results are sorted by falling score,
 * reduced so each field on either side appears at most once, and cut to the requested count.
 * Clusters whose type has no scorer add nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.NumberScores;
using Morph.DataServices.ColumnMatchAnalysis.ScoredMatching.TextScores;
using Morph.FSContracts;

namespace Morph.DataServices.ColumnMatchAnalysis.ScoredMatching
{
  /// <summary>
  /// All members are static, and each nested function class holds one shared Instance, so calls
  /// share no mutable state.
  /// </summary>
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class ScoredMatchAnalyzer
  {
    /// <summary>
    /// Caps the pairs scored per type cluster at 10000. It is the n handed to SampleMatchGroup,
    /// separate from the result count given to getScoredMatches.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal static int DefaultComparisonBudget()
    {
      return 10000;
    }

    /// <summary>
    /// Trims a group so that fields × matched fields stays within n, keeping the leading fields of
    /// each array in their given order. A group already under n is rebuilt from the same arrays.
    /// Rows that are not needed shift budget to columns: with n = 10000 and 20 × 1000 fields, rows
    /// = min(max(100, 10), 20) = 20 and columns = min(10000 / 20, 1000) = 500, giving exactly 10000
    /// pairs.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static MatchGroup SampleMatchGroup(int n, MatchGroup matchGroup)
    {
      Field[] matchedFields = matchGroup.groupMatchedFields;
      Field[] fields = matchGroup.groupFields;
      int num = ArrayModule.Length<Field>(fields);
      int num2 = ArrayModule.Length<Field>(matchedFields);
      int num3 = num * num2;
      MatchGroup result;
      // An empty field or matched-field array makes the product 0, so for positive n the method
      // returns here before n / num2 or n / num6 could divide by zero.
      if (num3 < n)
      {
        result = new MatchGroup(fields, matchedFields);
      }
      else
      {
        // Rows are capped at √n, or at n / matched fields when that is larger, so the pairs divide
        // roughly evenly between the two sides. With n = 10000 and groups of 500 × 300, rows = 100
        // and columns = 10000 / 100 = 100.
        int num4 = global::System.Math.Max((int)global::System.Math.Sqrt((double)n), n / num2);
        int num5;
        if (num4 < num)
        {
          num5 = num4;
        }
        else
        {
          num5 = num;
        }
        int num6 = num5;
        // Columns take whatever budget the chosen rows leave, so a row count below √n lets more
        // matched fields through.
        int num7 = n / num6;
        int num8;
        if (num7 < num2)
        {
          num8 = num7;
        }
        else
        {
          num8 = num2;
        }
        int num9 = num8;
        result = new MatchGroup(ArrayModule.Take<Field>(num6, fields), ArrayModule.Take<Field>(num9, matchedFields));
      }
      return result;
    }

    /// <summary>
    /// Lazily yields every field × matched-field pair in row-major order, each starting at score
    /// 0.0. A 2 × 3 group yields six pairs, with the three pairs for fields[0] first. Nothing runs
    /// until the sequence is enumerated, which here happens inside SeqModule.Choose.
    /// </summary>
    internal static IEnumerable<ScoredFieldMatch> CreateFieldPairs(MatchGroup matchGroup)
    {
      Field[] matchedFields = matchGroup.groupMatchedFields;
      Field[] fields = matchGroup.groupFields;
      for (int i = 0; i < fields.Length; i++)
      {
        for (int j = 0; j < matchedFields.Length; j++)
        {
          yield return new ScoredFieldMatch(fields[i], matchedFields[j], 0.0);
        }
      }
    }

    /// <summary>
    /// Builds the scorer chain for one column type. Text composes the length scorer with the
    /// alphabet scorer, Integer and Decimal use the number range scorer, and any other type yields
    /// None (null), so that cluster scores nothing. Reducing the two-element array is a single
    /// call, compose(fuzzy name scorer, type scorer).
    /// </summary>
    internal static FSharpOption<FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>> SelectScorers(ColumnType dataType)
    {
      FSharpOption<FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>> option;
      switch (dataType)
      {
        case ColumnType.Text:
          option = FSharpOption<FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>>.Some(ScoringModule.compose(FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>.FromConverter(TextLengthScore.applyScore), TextAlphabetScoreFunction.Instance));
          break;
        case ColumnType.Integer:
        case ColumnType.Decimal:
          option = FSharpOption<FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>>.Some(FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>.FromConverter(NumberRangeScore.applyScore));
          break;
        default:
          option = null;
          break;
      }
      if (option == null)
      {
        return null;
      }
      FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> some = option.Value;
      return FSharpOption<FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>>.Some(ArrayModule.Reduce<FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>>(ComposeScoresFunction.Instance, new FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>[2]
      {
        FuzzyNameScoreFunction.Instance,
        some
      }));
    }

    /// <summary>
    /// Public entry point; here n is the largest number of matches returned, not the comparison
    /// budget. DistinctBy keeps the first occurrence, so sorting first makes each pass keep a
    /// field's highest-scoring pair. The passes are greedy: for (A,X) 0.9, (B,X) 0.8 and (B,Y) 0.7,
    /// the first pass drops (B,Y) and the second drops (B,X). Only (A,X) survives, and B gets no
    /// pair.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
    public static ScoredFieldMatch[] getScoredMatches(int n, MatchGroup matchGroup)
    {
      int num = n;
      SecondFieldSelector pickCsv = SecondFieldSelector.Instance;
      FirstFieldSelector pickDb = FirstFieldSelector.Instance;
      ScoredFieldMatch[] array = ArrayModule.Collect<Tuple<ColumnType, MatchGroup>, ScoredFieldMatch>(MatchByTypeFunction.Instance, DataTypeClustering.split(matchGroup));
      if (array == null)
      {
        throw new ArgumentNullException("matched");
      }
      return ArrayModule.Truncate<ScoredFieldMatch>(num, ArrayModule.DistinctBy<ScoredFieldMatch, Field>(pickCsv, ArrayModule.DistinctBy<ScoredFieldMatch, Field>(pickDb, ArrayModule.SortWith<ScoredFieldMatch>(ScoreDescendingComparer.Instance, array))));
    }

    /// <summary>
    /// Scores one (type, group) cluster: it samples to the budget, pairs the sampled fields, and
    /// keeps only the pairs the chain returns as Some. A type without scorers maps to an empty
    /// array rather than null, so Collect can still concatenate it.
    /// </summary>
    [global::System.Serializable]
    internal sealed class MatchByTypeFunction : FSharpFunc<Tuple<ColumnType, MatchGroup>, ScoredFieldMatch[]>
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal MatchByTypeFunction()
      {
      }

      internal static readonly MatchByTypeFunction Instance = new MatchByTypeFunction();

      public override ScoredFieldMatch[] Invoke(Tuple<ColumnType, MatchGroup> typedGroup)
      {
        ColumnType dataType = typedGroup.Item1;
        MatchGroup group = typedGroup.Item2;
        FSharpOption<FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>> scores = ScoredMatchAnalyzer.SelectScorers(dataType);
        FSharpOption<ScoredFieldMatch[]> obj;
        if (scores != null)
        {
          FSharpOption<FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>> value = scores;
          FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> scoring = value.Value;
          int n = ScoredMatchAnalyzer.DefaultComparisonBudget();
          MatchGroup matchGroup = ScoredMatchAnalyzer.SampleMatchGroup(n, group);
          obj = FSharpOption<ScoredFieldMatch[]>.Some(SeqModule.ToArray<ScoredFieldMatch>(SeqModule.Choose<ScoredFieldMatch, ScoredFieldMatch>(scoring, ScoredMatchAnalyzer.CreateFieldPairs(matchGroup))));
        }
        else
        {
          obj = null;
        }
        ScoredFieldMatch[] obj2;
        if (obj != null)
        {
          obj2 = obj.Value;
        }
        else
        {
          ScoredFieldMatch[] obj3 = new ScoredFieldMatch[0];
          obj2 = obj3;
        }
        return obj2;
      }
    }

    /// <summary>
    /// Orders pairs by descending matchScore by comparing b against a. NaN never compares true, so
    /// the later checks place any real score before NaN. For a = 0.5 and b = NaN the first three
    /// tests fail, a's score equals itself, and -1 keeps a first; two NaNs compare equal.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ScoreDescendingComparer : OptimizedClosures.FSharpFunc<ScoredFieldMatch, ScoredFieldMatch, int>
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ScoreDescendingComparer()
      {
      }

      internal static readonly ScoreDescendingComparer Instance = new ScoreDescendingComparer();

      public override int Invoke(ScoredFieldMatch a, ScoredFieldMatch b)
      {
        double score = b.matchScore;
        double score2 = a.matchScore;
        if (score < score2)
        {
          return -1;
        }
        if (score > score2)
        {
          return 1;
        }
        if (score == score2)
        {
          return 0;
        }
        if (score2 == score2)
        {
          return -1;
        }
        if (score == score)
        {
          return 1;
        }
        return 0;
      }
    }

    /// <summary>
    /// Key for the first DistinctBy pass: the pair's scoredField.
    /// </summary>
    [global::System.Serializable]
    internal sealed class FirstFieldSelector : FSharpFunc<ScoredFieldMatch, Field>
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal FirstFieldSelector()
      {
      }

      internal static readonly FirstFieldSelector Instance = new FirstFieldSelector();

      public override Field Invoke(ScoredFieldMatch match)
      {
        return match.scoredField;
      }
    }

    /// <summary>
    /// Key for the second DistinctBy pass: the pair's scoredMatchedField.
    /// </summary>
    [global::System.Serializable]
    internal sealed class SecondFieldSelector : FSharpFunc<ScoredFieldMatch, Field>
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal SecondFieldSelector()
      {
      }

      internal static readonly SecondFieldSelector Instance = new SecondFieldSelector();

      public override Field Invoke(ScoredFieldMatch match)
      {
        return match.scoredMatchedField;
      }
    }

    /// <summary>
    /// Wraps TextAlphabetScore.applyScore as a function value so it can be passed to
    /// ScoringModule.compose.
    /// </summary>
    [global::System.Serializable]
    internal sealed class TextAlphabetScoreFunction : FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal TextAlphabetScoreFunction()
      {
      }

      internal static readonly TextAlphabetScoreFunction Instance = new TextAlphabetScoreFunction();

      public override FSharpOption<ScoredFieldMatch> Invoke(ScoredFieldMatch x)
      {
        return TextAlphabetScore.applyScore(x);
      }
    }

    /// <summary>
    /// Adapts ScoringModule.compose to the two-argument function that ArrayModule.Reduce expects
    /// when chaining scorers.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ComposeScoresFunction : OptimizedClosures.FSharpFunc<FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>, FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>, FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>>
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal ComposeScoresFunction()
      {
      }

      internal static readonly ComposeScoresFunction Instance = new ComposeScoresFunction();

      public override FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> Invoke(FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> plugin1, FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>> plugin2)
      {
        return ScoringModule.compose(plugin1, plugin2);
      }
    }

    /// <summary>
    /// Wraps FuzzyNameMatchScore.applyScore as a function value. It is the first argument to
    /// compose in every chain that SelectScorers builds.
    /// </summary>
    [global::System.Serializable]
    internal sealed class FuzzyNameScoreFunction : FSharpFunc<ScoredFieldMatch, FSharpOption<ScoredFieldMatch>>
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      internal FuzzyNameScoreFunction()
      {
      }

      internal static readonly FuzzyNameScoreFunction Instance = new FuzzyNameScoreFunction();

      public override FSharpOption<ScoredFieldMatch> Invoke(ScoredFieldMatch x)
      {
        return FuzzyNameMatchScore.applyScore(x);
      }
    }
  }
}
