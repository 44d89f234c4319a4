// The profile comparisons of a column pair that ColumnDiffs.cs calls and declares with no body: the seven-argument
// PrependBoundCase (ColumnPairComparer) and the Invoke of SpecializedComparer. A kind of value that one table's column
// holds and the other's not (nulls, errors, Booleans, texts, integers, other numbers: a count of zero on one side) is
// reported by CreateBoundFilter; the number bounds, when both columns hold numbers, and the text length bounds, when
// both hold texts, by PrependBoundCase. Each message is labelled with the ColumnProfile measure it compares (the
// labels the runner's other messages take are hidden strings, and no file holds the ids of these); the first and
// second values tell the direction.
using Microsoft.FSharp.Core;
using Morph.FSContracts;

internal static partial class ColumnDiffs {
  internal static global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>> PrependBoundCase(ColumnProfile pp1, ColumnProfile pp2, string name, FSharpTypeFunc comparisons, bool bothText, bool bothNumeric, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>> res) {
    res = ColumnDiffs.CreateBoundFilter(pp1, pp2, name, NullCountSelector.Instance, nameof(ColumnProfile.NullCount), nameof(ColumnProfile.NullCount)).Invoke(res);
    res = ColumnDiffs.CreateBoundFilter(pp1, pp2, name, ErrorCountSelector.Instance, nameof(ColumnProfile.ErrorCount), nameof(ColumnProfile.ErrorCount)).Invoke(res);
    res = ColumnDiffs.CreateBoundFilter(pp1, pp2, name, BoolCountSelector.Instance, nameof(ColumnProfile.BoolCount), nameof(ColumnProfile.BoolCount)).Invoke(res);
    res = ColumnDiffs.CreateBoundFilter(pp1, pp2, name, TextCountSelector.Instance, nameof(ColumnProfile.TextCount), nameof(ColumnProfile.TextCount)).Invoke(res);
    res = ColumnDiffs.CreateBoundFilter(pp1, pp2, name, IntegerCountSelector.Instance, nameof(ColumnProfile.IntegerCount), nameof(ColumnProfile.IntegerCount)).Invoke(res);
    res = ColumnDiffs.CreateBoundFilter(pp1, pp2, name, NonIntegerCountSelector.Instance, nameof(ColumnProfile.NonIntegerCount), nameof(ColumnProfile.NonIntegerCount)).Invoke(res);
    var compare = (OptimizedClosures.FSharpFunc<FSharpFunc<ColumnProfile, decimal>, string, string, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>>, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, decimal, decimal>>>)comparisons.Specialize<string>();
    if (bothNumeric) {
      res = compare.Invoke(MinNumberSelector.Instance, nameof(ColumnProfile.MinNumber), nameof(ColumnProfile.MinNumber), res);
      res = compare.Invoke(MaxNumberSelector.Instance, nameof(ColumnProfile.MaxNumber), nameof(ColumnProfile.MaxNumber), res);
    }
    if (bothText) {
      res = compare.Invoke(MinTextLengthSelector.Instance, nameof(ColumnProfile.MinTextLength), nameof(ColumnProfile.MinTextLength), res);
      res = compare.Invoke(MaxTextLengthSelector.Instance, nameof(ColumnProfile.MaxTextLength), nameof(ColumnProfile.MaxTextLength), res);
    }
    return res;
  }

  internal sealed partial class SpecializedComparer<T0> {
    /// <summary>Compares the measure on the pair's two profiles (PrependBoundCase).</summary>
    public override global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T0, string, decimal, decimal>> Invoke(FSharpFunc<ColumnProfile, decimal> prop, T0 numMsg, T0 textMsg, global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<T0, string, decimal, decimal>> res) {
      return ColumnDiffs.PrependBoundCase<T0>(LeftProfile, RightProfile, Name, prop, numMsg, textMsg, res);
    }
  }
}
