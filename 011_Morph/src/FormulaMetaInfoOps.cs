/// <summary>
/// Provides fixed defaults for formula meta-information, together with the structural ordering,
/// equality and hashing of FormulaMetaInfo values. Ordering is lexicographic over nine fields. The
/// null-guarding entry points compare parameterNames, fieldNames, declaredVariables and
/// usedVariables, then pass ties to a tail comparer for nestedFormulas, the hasNestedFormula,
/// isConstant and isDeterministic flags, and warnings. Each comparer comes in a variant that uses
/// F#'s generic comparer and one that takes a caller's IComparer. Equality and hashing read the
/// same nine fields, so equal values hash alike whenever the supplied comparer's equality and
/// hashing agree.
/// </summary>
internal static class FormulaMetaInfoOps
{
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  internal static readonly global::Morph.DataServices.Expressions.FormulaMetaInfo DefaultMetaInfo;

  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  internal static readonly global::Microsoft.FSharp.Collections.FSharpSet<string> ExcludedNames;

  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  internal static readonly global::Microsoft.FSharp.Collections.FSharpSet<string> IgnoredNames;

  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  internal static readonly global::Microsoft.FSharp.Collections.FSharpSet<string> ReservedNames;

  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  internal static int StateCounter;

  static FormulaMetaInfoOps()
  {
      // All three name sets start empty. They are readonly fields holding immutable F# sets, so
      // they stay empty and any membership test on them returns false.
      ExcludedNames = global::Microsoft.FSharp.Collections.SetModule.Empty<string>();
      IgnoredNames = global::Microsoft.FSharp.Collections.SetModule.Empty<string>();
      ReservedNames = global::Microsoft.FSharp.Collections.SetModule.Empty<string>();
      // The shared default is built from three module-level default name sets, two empty sets, the
      // flags false, true and true in constructor order, and a zero-length warning array. Reading
      // FormulaMetaInfoModule here makes that module's statics initialize first.
      DefaultMetaInfo = new global::Morph.DataServices.Expressions.FormulaMetaInfo(global::Morph.DataServices.Expressions.FormulaMetaInfoModule.DefaultNameSetOne, global::Morph.DataServices.Expressions.FormulaMetaInfoModule.DefaultNameSetTwo, global::Microsoft.FSharp.Collections.SetModule.Empty<string>(), global::Microsoft.FSharp.Collections.SetModule.Empty<string>(), global::Morph.DataServices.Expressions.FormulaMetaInfoModule.DefaultNameSetThree, false, true, true, global::System.Array.Empty<global::Morph.DataServices.Expressions.FormulaWarning>());
  }

  /// <summary>
  /// Tail comparison: orders two values by nestedFormulas, then hasNestedFormula, isConstant and
  /// isDeterministic, and finally warnings, all through F#'s generic comparer, and the first
  /// non-zero result wins. Both arguments must be non-null; CompareMetaInfoSafe guards b before
  /// delegating here.
  /// </summary>
  internal static int CompareMetaInfo(global::Morph.DataServices.Expressions.FormulaMetaInfo a, global::Morph.DataServices.Expressions.FormulaMetaInfo b, global::Microsoft.FSharp.Core.Unit c)
  {
      // F# generic comparison orders two sets by their elements, so sets holding the same strings
      // compare as 0 whatever order they were built in.
      int num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, a.nestedFormulas, b.nestedFormulas);
      if (num < 0)
      {
          return num;
      }
      if (num > 0)
      {
          return num;
      }
      bool flag = a.hasNestedFormula;
      bool flag2 = b.hasNestedFormula;
      // Booleans become 0 or 1 and are subtracted, so false sorts before true. For example,
      // a.hasNestedFormula true and b false give 1 - 0 = 1, and the reverse gives -1.
      int num2 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
      if (num2 < 0)
      {
          return num2;
      }
      if (num2 > 0)
      {
          return num2;
      }
      // Same 0/1 subtraction as above, reached only when nestedFormulas and hasNestedFormula both
      // tie.
      flag = a.isConstant;
      flag2 = b.isConstant;
      int num3 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
      if (num3 < 0)
      {
          return num3;
      }
      if (num3 > 0)
      {
          return num3;
      }
      flag = a.isDeterministic;
      flag2 = b.isDeterministic;
      int num4 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
      if (num4 < 0)
      {
          return num4;
      }
      if (num4 > 0)
      {
          return num4;
      }
      // Warnings break the last tie. The array comparison result is returned unchanged, so 0 here
      // means all five tail fields matched.
      return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Morph.DataServices.Expressions.FormulaWarning[]>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, a.warnings, b.warnings);
  }

  /// <summary>
  /// Full ordering entry point: compares the four name sets in order, each with F#'s generic
  /// comparer, and falls through to CompareMetaInfo for the rest. a is read without a null test and
  /// must be non-null.
  /// </summary>
  internal static int CompareMetaInfoSafe(global::Morph.DataServices.Expressions.FormulaMetaInfo a, global::Morph.DataServices.Expressions.FormulaMetaInfo b, global::Microsoft.FSharp.Core.Unit c)
  {
      // A null b sorts below every value, so comparing any non-null a with null returns 1.
      if (b != null)
      {
          // Each name-set comparison returns at once on a non-zero result. For example, if
          // parameterNames differ, fieldNames and the later fields are never read.
          int num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, a.parameterNames, b.parameterNames);
          int result;
          if (num < 0)
          {
              result = num;
          }
          else if (num > 0)
          {
              result = num;
          }
          else
          {
              int num2 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, a.fieldNames, b.fieldNames);
              if (num2 < 0)
              {
                  result = num2;
              }
              else if (num2 > 0)
              {
                  result = num2;
              }
              else
              {
                  int num3 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, a.declaredVariables, b.declaredVariables);
                  if (num3 < 0)
                  {
                      result = num3;
                  }
                  else if (num3 > 0)
                  {
                      result = num3;
                  }
                  else
                  {
                      int num4 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, a.usedVariables, b.usedVariables);
                      if (num4 < 0)
                      {
                          result = num4;
                      }
                      else if (num4 > 0)
                      {
                          result = num4;
                      }
                      else
                      {
                          // Only when parameterNames, fieldNames, declaredVariables and
                          // usedVariables all tie does the tail comparison decide.
                          result = CompareMetaInfo(a, b, null);
                      }
                  }
              }
          }
          return result;
      }
      return 1;
  }

  /// <summary>
  /// Same tail ordering as CompareMetaInfo, but the set and warning comparisons use the caller's
  /// IComparer a instead of F#'s generic comparer. The flags still use 0/1 subtraction, so false
  /// sorts before true regardless of a.
  /// </summary>
  internal static int CompareMetaInfoWith(global::System.Collections.IComparer a, global::Morph.DataServices.Expressions.FormulaMetaInfo b, global::Morph.DataServices.Expressions.FormulaMetaInfo c, global::Microsoft.FSharp.Core.Unit d)
  {
      int num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a, b.nestedFormulas, c.nestedFormulas);
      if (num < 0)
      {
          return num;
      }
      if (num > 0)
      {
          return num;
      }
      bool flag = b.hasNestedFormula;
      bool flag2 = c.hasNestedFormula;
      int num2 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
      if (num2 < 0)
      {
          return num2;
      }
      if (num2 > 0)
      {
          return num2;
      }
      flag = b.isConstant;
      flag2 = c.isConstant;
      int num3 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
      if (num3 < 0)
      {
          return num3;
      }
      if (num3 > 0)
      {
          return num3;
      }
      flag = b.isDeterministic;
      flag2 = c.isDeterministic;
      int num4 = (flag ? 1 : 0) - (flag2 ? 1 : 0);
      if (num4 < 0)
      {
          return num4;
      }
      if (num4 > 0)
      {
          return num4;
      }
      return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Morph.DataServices.Expressions.FormulaWarning[]>(a, b.warnings, c.warnings);
  }

  /// <summary>
  /// Comparer-driven entry point with a boxed object argument. The null test reads c, while the
  /// fields compared are those of b and d, in the same order as CompareMetaInfoSafe; ties are
  /// handed to CompareMetaInfoWith with the same comparer a.
  /// </summary>
  internal static int CompareMetaInfoBoxed(global::System.Collections.IComparer a, global::Morph.DataServices.Expressions.FormulaMetaInfo b, object c, global::Morph.DataServices.Expressions.FormulaMetaInfo d, global::Microsoft.FSharp.Core.Unit f)
  {
      // The cast throws InvalidCastException when c is a non-null object of another type. A null c
      // skips every comparison and yields 1.
      if ((global::Morph.DataServices.Expressions.FormulaMetaInfo)c != null)
      {
          int num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a, b.parameterNames, d.parameterNames);
          int result;
          if (num < 0)
          {
              result = num;
          }
          else if (num > 0)
          {
              result = num;
          }
          else
          {
              int num2 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a, b.fieldNames, d.fieldNames);
              if (num2 < 0)
              {
                  result = num2;
              }
              else if (num2 > 0)
              {
                  result = num2;
              }
              else
              {
                  int num3 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a, b.declaredVariables, d.declaredVariables);
                  if (num3 < 0)
                  {
                      result = num3;
                  }
                  else if (num3 > 0)
                  {
                      result = num3;
                  }
                  else
                  {
                      int num4 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a, b.usedVariables, d.usedVariables);
                      if (num4 < 0)
                      {
                          result = num4;
                      }
                      else if (num4 > 0)
                      {
                          result = num4;
                      }
                      else
                      {
                          // When all four name sets tie, a is passed on, so the same comparer also
                          // orders the tail fields.
                          result = CompareMetaInfoWith(a, b, d, null);
                      }
                  }
              }
          }
          return result;
      }
      return 1;
  }

  /// <summary>
  /// Folds the nine fields into one int in the reverse of comparison order: warnings first,
  /// parameterNames last. Each step adds the field hash, the running value shifted left by 6 and
  /// right by 2, and the fixed constant, so field order changes the result. b is read without a
  /// null test.
  /// </summary>
  internal static int HashMetaInfo(global::System.Collections.IEqualityComparer a, global::Morph.DataServices.Expressions.FormulaMetaInfo b, global::Microsoft.FSharp.Core.Unit c)
  {
      int num = 0;
      // Starting from 0, both shifts are 0, so after this line num is -1640531527 plus the
      // warnings hash. The >> on a negative int shifts in sign bits.
      num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Morph.DataServices.Expressions.FormulaWarning[]>(a, b.warnings) + ((num << 6) + (num >> 2)));
      // Flags hash as 0 or 1; for example, isDeterministic true adds 1 more than false before
      // mixing.
      num = -1640531527 + ((b.isDeterministic ? 1 : 0) + ((num << 6) + (num >> 2)));
      num = -1640531527 + ((b.isConstant ? 1 : 0) + ((num << 6) + (num >> 2)));
      num = -1640531527 + ((b.hasNestedFormula ? 1 : 0) + ((num << 6) + (num >> 2)));
      // The sets are hashed through comparer a, matching the equality test that EqualMetaInfoWith
      // applies with the same comparer.
      num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a, b.nestedFormulas) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a, b.usedVariables) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a, b.declaredVariables) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a, b.fieldNames) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a, b.parameterNames) + ((num << 6) + (num >> 2)));
      return num;
  }

  /// <summary>
  /// Field-by-field equality through the caller's IEqualityComparer c, in the same order as the
  /// comparers. The nested ifs stop at the first mismatch, so later fields are not read once one
  /// differs. Neither a nor b is null-checked.
  /// </summary>
  internal static bool EqualMetaInfoWith(global::Morph.DataServices.Expressions.FormulaMetaInfo a, global::Morph.DataServices.Expressions.FormulaMetaInfo b, global::System.Collections.IEqualityComparer c, global::Microsoft.FSharp.Core.Unit d)
  {
      bool result;
      if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(c, a.parameterNames, b.parameterNames))
      {
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(c, a.fieldNames, b.fieldNames))
          {
              if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(c, a.declaredVariables, b.declaredVariables))
              {
                  if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(c, a.usedVariables, b.usedVariables))
                  {
                      if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(c, a.nestedFormulas, b.nestedFormulas))
                      {
                          // The three flags are compared directly, without c.
                          if (a.hasNestedFormula == b.hasNestedFormula)
                          {
                              if (a.isConstant == b.isConstant)
                              {
                                  if (a.isDeterministic == b.isDeterministic)
                                  {
                                      // All eight preceding fields matched, so the result now
                                      // rests on the warnings arrays alone.
                                      result = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Morph.DataServices.Expressions.FormulaWarning[]>(c, a.warnings, b.warnings);
                                  }
                                  else
                                  {
                                      result = false;
                                  }
                              }
                              else
                              {
                                  result = false;
                              }
                          }
                          else
                          {
                              result = false;
                          }
                      }
                      else
                      {
                          result = false;
                      }
                  }
                  else
                  {
                      result = false;
                  }
              }
              else
              {
                  result = false;
              }
          }
          else
          {
              result = false;
          }
      }
      else
      {
          result = false;
      }
      return result;
  }

  /// <summary>
  /// Equality without a caller comparer. A null b gives false; otherwise the nine fields are
  /// checked with F#'s equivalence-relation generic equality, which treats NaN as equal to itself,
  /// and &amp;&amp; stops at the first field that differs.
  /// </summary>
  internal static bool EqualsMetaInfo(global::Morph.DataServices.Expressions.FormulaMetaInfo a, global::Morph.DataServices.Expressions.FormulaMetaInfo b, global::Microsoft.FSharp.Core.Unit c)
  {
      if (b == null)
      {
          return false;
      }
      return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a.parameterNames, b.parameterNames)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a.fieldNames, b.fieldNames)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a.declaredVariables, b.declaredVariables)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a.usedVariables, b.usedVariables)
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Collections.FSharpSet<string>>(a.nestedFormulas, b.nestedFormulas)
          && a.hasNestedFormula == b.hasNestedFormula
          && a.isConstant == b.isConstant
          && a.isDeterministic == b.isDeterministic
          && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Morph.DataServices.Expressions.FormulaWarning[]>(a.warnings, b.warnings);
  }
}
