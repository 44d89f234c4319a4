/*
 * Builds FormulaMetaInfo values. There is an empty default, and there are single-item constructors
 * that copy every member of empty and replace one set. merge joins two infos into one. The
 * single-item results are the pieces merge can combine, and the flag rules in merge decide how
 * each constructor's flags carry into a combined result.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Morph.DataServices.Expressions
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class FormulaMetaInfoModule
  {
    [CompilationMapping(SourceConstructFlags.Value)]
    public static FormulaMetaInfo empty => FormulaMetaInfoOps.DefaultMetaInfo;

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpSet<string> DefaultNameSetOne => FormulaMetaInfoOps.ExcludedNames;

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpSet<string> DefaultNameSetTwo => FormulaMetaInfoOps.IgnoredNames;

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpSet<string> DefaultNameSetThree => FormulaMetaInfoOps.ReservedNames;

    public static FormulaMetaInfo fromParameter(string parameterName)
    {
      // Only Parameters differs from empty. IsConstant and IsDeterministic keep whatever values
      // empty holds.
      return new FormulaMetaInfo(SetModule.Singleton(parameterName), empty.fieldNames, empty.declaredVariables, empty.usedVariables, empty.nestedFormulas, empty.hasNestedFormula, empty.isConstant, empty.isDeterministic, empty.warnings);
    }

    public static FormulaMetaInfo fromUsedVariable(string variableName)
    {
      return new FormulaMetaInfo(empty.parameterNames, empty.fieldNames, empty.declaredVariables, SetModule.Singleton(variableName), empty.nestedFormulas, empty.hasNestedFormula, empty.isConstant, empty.isDeterministic, empty.warnings);
    }

    public static FormulaMetaInfo fromField(string fieldName)
    {
      // IsConstant is forced to false here, whatever empty holds. Because merge ANDs IsConstant,
      // any merge that includes a field reference also gives false. For example, merging this
      // result with fromParameter("p") gives IsConstant false.
      return new FormulaMetaInfo(empty.parameterNames, SetModule.Singleton(fieldName), empty.declaredVariables, empty.usedVariables, empty.nestedFormulas, empty.hasNestedFormula, false, empty.isDeterministic, empty.warnings);
    }

    public static FormulaMetaInfo fromFormula(string formula)
    {
      // HasNestedFormula is forced to true along with the one-name NestedFormulas set. Because
      // merge ORs the flag, it stays true through any number of merges.
      return new FormulaMetaInfo(empty.parameterNames, empty.fieldNames, empty.declaredVariables, empty.usedVariables, SetModule.Singleton(formula), true, empty.isConstant, empty.isDeterministic, empty.warnings);
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    public static FormulaMetaInfo merge(FormulaMetaInfo info1, FormulaMetaInfo info2)
    {
      // Sets are unioned. HasNestedFormula is true if either side has it; IsConstant and
      // IsDeterministic are true only if both sides have them. Example: fromField("A") merged with
      // fromParameter("p") gives Fields {A}, Parameters {p} and IsConstant false. Warnings from
      // both inputs are appended, those of info1 first.
      return new FormulaMetaInfo(info1.parameterNames + info2.parameterNames, info1.fieldNames + info2.fieldNames, info1.declaredVariables + info2.declaredVariables, info1.usedVariables + info2.usedVariables, info1.nestedFormulas + info2.nestedFormulas, info1.hasNestedFormula || info2.hasNestedFormula, info1.isConstant && info2.isConstant, info1.isDeterministic && info2.isDeterministic, ArrayModule.Append<FormulaWarning>(info1.warnings, info2.warnings));
    }
  }
}
