/*
 * Exposes three shared cell arithmetic operators for add, subtract and multiply, each built once
 * at type initialization and hidden from debugger variable windows. Each one takes a pair of cells
 * and returns a cell.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
internal static class CellOperators {
  /// <summary>
  /// Each operator is a closure object wrapping a singleton operation instance, so callers apply it
  /// by invoking the function with a Tuple of two cells. The subtract and multiply fields below
  /// follow the same pattern.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpFunc<Tuple<Cell,Cell>,Cell> CellAddOperator = new Morph.DataServices.Expressions.Library.Evaluation.Operators.ArithmeticAddClosure(Morph.DataServices.Expressions.Library.Evaluation.Operators.AddOperation.Instance);
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpFunc<Tuple<Cell,Cell>,Cell> CellSubtractOperator = new Morph.DataServices.Expressions.Library.Evaluation.Operators.ArithmeticSubtractClosure(Morph.DataServices.Expressions.Library.Evaluation.Operators.SubtractOperation.Instance);
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly FSharpFunc<Tuple<Cell,Cell>,Cell> CellMultiplyOperator = new Morph.DataServices.Expressions.Library.Evaluation.Operators.ArithmeticMultiplyClosure(Morph.DataServices.Expressions.Library.Evaluation.Operators.MultiplyOperation.Instance);
  /// <summary>
  /// Has no initializer, so it starts at zero.
  /// </summary>
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static int InitOrderStamp;
}
