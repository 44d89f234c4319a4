/*
 * Shared static values for number functions: a Cell holding FunctionsNumber.PI, a single Random
 * instance, and decimal copies of two int-range bounds.
 */
using Morph.DataServices.Expressions.Library.Evaluation.Functions;
using Morph.FSContracts;
using System;
using System.Diagnostics;

internal static partial class MathConstants
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly Cell PiCell = Cell.NewNumber(FunctionsNumber.PI);

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly Random RandomSource = new Random();

  /// <summary>
  /// 2147483646 is one below int.MaxValue, while the lower bound below is exactly int.MinValue
  /// (-2147483648).
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly Decimal MaxIntDecimal = Convert.ToDecimal(2147483646);

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly Decimal MinIntDecimal = Convert.ToDecimal(int.MinValue);

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static int InitCounter;
}
