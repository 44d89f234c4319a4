using System.Collections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions;

/// <summary>
/// The tail of FormulaContext's ordering: once project, call stack and parameters tie, the
/// contexts order by dataset, caller module (ordinal), caller table, caller block and user
/// identity, in that order; the first nonzero result wins.
/// </summary>
internal static class FormulaContextComparer
{
  internal static int Compare(FormulaContext a, FormulaContext b, Unit _) => CompareWithComparer(LanguagePrimitives.GenericComparer, a, b, _);

  internal static int CompareWithComparer(IComparer comp, FormulaContext a, FormulaContext b, Unit _)
  {
    int c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<FSharpMap<string, FormulaFieldInfo>>>(comp, a.contextDataset, b.contextDataset);
    if (c != 0)
      return c;
    c = string.CompareOrdinal(a.contextCallerModule, b.contextCallerModule);
    if (c != 0)
      return c;
    c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, a.contextCallerTable, b.contextCallerTable);
    if (c != 0)
      return c;
    c = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, a.contextCallerBlock, b.contextCallerBlock);
    if (c != 0)
      return c;
    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<string>>(comp, a.contextUserIdentity, b.contextUserIdentity);
  }
}
