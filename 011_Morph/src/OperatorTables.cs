/*
 * Builds, during static type initialization, operator tables for one-, two- and three-operand
 * operators. For each operand count it reads entries that pair an Operator with a cell evaluator
 * and an Expression builder, plus a PropagateErrorMode for unary and ternary entries. It wraps
 * each entry into an OperatorMetadata tagged with that count and writes the result in place into
 * arrays held by OperatorTable. It then points this class's UnaryOperators, BinaryOperators and
 * TernaryOperators fields at those same arrays. The constructor finishes by grouping three further
 * metadata arrays and merging a concatenation of metadata groups into one Operator-keyed F# map.
 */
using System;
using System.Linq.Expressions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.DataServices.Expressions;
using Morph.DataServices.Expressions.Library;
using EvaluationOperators = Morph.DataServices.Expressions.Library.Evaluation.Operators;

/// <summary>
/// All members are static readonly fields set in the static constructor below, so their contents
/// are fixed once type initialization finishes.
/// </summary>
internal static class OperatorTables
{
  /// <summary>
  /// After initialization this holds the same array object as
  /// OperatorTable.OperatorMetadataEntriesTwo, not a copy.
  /// </summary>
  internal static readonly Tuple<Operator, OperatorMetadata>[] UnaryOperators;

  /// <summary>
  /// Holds the local Minus and Not definitions; the metadata loop reads
  /// OperatorTable.UnaryCellEntriesAlt instead of this array.
  /// </summary>
  internal static readonly Tuple<Operator, FSharpFunc<Cell, Cell>, FSharpFunc<Expression, Expression>, PropagateErrorMode>[] UnaryOperatorDefinitions;

  internal static readonly Tuple<Operator, FSharpFunc<Cell, Cell>, FSharpFunc<Expression, Expression>, PropagateErrorMode>[] UnaryDefinitionSource;

  internal static readonly Tuple<Operator, OperatorMetadata>[] UnaryOperatorMetadata;

  /// <summary>
  /// After initialization this holds the same array object as
  /// OperatorTable.OperatorMetadataEntriesFour.
  /// </summary>
  internal static readonly Tuple<Operator, OperatorMetadata>[] BinaryOperators;

  /// <summary>
  /// Binary entries have no PropagateErrorMode element, unlike the unary and ternary tuples.
  /// </summary>
  internal static readonly Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>[] BinaryOperatorDefinitions;

  internal static readonly Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>[] BinaryDefinitionSource;

  internal static readonly Tuple<Operator, OperatorMetadata>[] BinaryOperatorMetadata;

  /// <summary>
  /// After initialization this holds the same array object as
  /// OperatorTable.OperatorMetadataEntriesSix.
  /// </summary>
  internal static readonly Tuple<Operator, OperatorMetadata>[] TernaryOperators;

  internal static readonly Tuple<Operator, FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>, PropagateErrorMode>[] TernaryOperatorDefinitions;

  internal static readonly Tuple<Operator, FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>, PropagateErrorMode>[] TernaryDefinitionSource;

  internal static readonly Tuple<Operator, OperatorMetadata>[] TernaryOperatorMetadata;

  /// <summary>
  /// Lookup from each Operator to its metadata, merged from several metadata arrays at the end of
  /// the constructor.
  /// </summary>
  internal static readonly FSharpMap<Operator, OperatorMetadata> OperatorMetadataMap;

  internal static readonly Tuple<Operator, OperatorMetadata>[][] OperatorMetadataGroups;

  internal static int InitCount;

  /// <summary>
  /// The runtime runs this once, before the first access to any member. If it throws, every later
  /// access to the type fails with TypeInitializationException.
  /// </summary>
  static OperatorTables()
  {
    // Both unary operators are declared with PropagateAny, while the ternary If below uses
    // PropagateFirst.
    UnaryOperatorDefinitions = new Tuple<Operator, FSharpFunc<Cell, Cell>, FSharpFunc<Expression, Expression>, PropagateErrorMode>[]
    {
      new Tuple<Operator, FSharpFunc<Cell, Cell>, FSharpFunc<Expression, Expression>, PropagateErrorMode>(Operator.Minus, OperatorTable.NegateCellEvaluator.Instance, OperatorTable.NegateExpressionBuilder.Instance, PropagateErrorMode.PropagateAny),
      new Tuple<Operator, FSharpFunc<Cell, Cell>, FSharpFunc<Expression, Expression>, PropagateErrorMode>(Operator.Not, OperatorTable.NotCellEvaluator.Instance, OperatorTable.NotExpressionBuilder.Instance, PropagateErrorMode.PropagateAny)
    };
    UnaryDefinitionSource = OperatorTable.UnaryCellEntries;
    // Checking here, before the Length read two lines down, makes a missing source array surface
    // as ArgumentNullException rather than as a NullReferenceException.
    if (OperatorTable.UnaryCellEntriesAlt == null)
    {
      throw new ArgumentNullException(FormatStringSource.awh(-1288351416));
    }
    // Sized from the source entries, but the loop below writes into
    // OperatorTable.OperatorMetadataEntriesTwo rather than into this array.
    UnaryOperatorMetadata = new Tuple<Operator, OperatorMetadata>[OperatorTable.UnaryCellEntriesAlt.Length];
    int index = 0;
    // The bound is the target array's length while entries are read from UnaryCellEntriesAlt at
    // the same index. The source must have at least as many elements, or an
    // IndexOutOfRangeException aborts type initialization.
    while (index < OperatorTable.OperatorMetadataEntriesTwo.Length)
    {
      Tuple<Operator, OperatorMetadata>[] target = OperatorTable.OperatorMetadataEntriesTwo;
      int slot = index;
      Tuple<Operator, FSharpFunc<Cell, Cell>, FSharpFunc<Expression, Expression>, PropagateErrorMode> entry = OperatorTable.UnaryCellEntriesAlt[index];
      Operator op = entry.Item1;
      FSharpFunc<Cell, Cell> cellFunc = entry.Item2;
      FSharpFunc<Expression, Expression> expressionFunc = entry.Item3;
      PropagateErrorMode mode = entry.Item4;
      // Each slot is overwritten with a fresh pair. The error propagator receives the expression
      // builder and the mode, the evaluator receives only the cell function, and 1 is the operand
      // count. For example, if the target holds two slots, slots 0 and 1 are rebuilt from
      // UnaryCellEntriesAlt[0] and [1].
      target[slot] = new Tuple<Operator, OperatorMetadata>(op, new OperatorMetadata(op, new OperatorTable.UnaryErrorPropagator(expressionFunc, mode), new OperatorTable.UnaryPropagatingEvaluator(cellFunc), 1));
      index++;
    }
    // This is a reference assignment, so any later change to the OperatorTable array is seen
    // through UnaryOperators too.
    UnaryOperators = OperatorTable.OperatorMetadataEntriesTwo;
    // Multiply, Add and Subtract take their cell evaluators from the library Evaluation.Operators
    // functions. The other binary operators use OperatorTable evaluator singletons.
    BinaryOperatorDefinitions = new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>[]
    {
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>(Operator.Div, OperatorTable.DivideCellEvaluator.Instance, OperatorTable.DivideExpressionBuilder.Instance),
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>(Operator.Mul, EvaluationOperators.opMultiply, OperatorTable.MultiplyExpressionBuilder.Instance),
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>(Operator.Concat, OperatorTable.ConcatCellEvaluator.Instance, OperatorTable.ConcatExpressionBuilder.Instance),
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>(Operator.Add, EvaluationOperators.opAdd, OperatorTable.AddExpressionBuilder.Instance),
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>(Operator.Subtract, EvaluationOperators.opSubtract, OperatorTable.SubtractExpressionBuilder.Instance),
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>(Operator.Greater, OperatorTable.GreaterCellEvaluator.Instance, OperatorTable.GreaterExpressionBuilder.Instance),
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>(Operator.GreaterEqual, OperatorTable.GreaterEqualCellEvaluator.Instance, OperatorTable.GreaterEqualExpressionBuilder.Instance),
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>(Operator.Less, OperatorTable.LessCellEvaluator.Instance, OperatorTable.LessExpressionBuilder.Instance),
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>(Operator.LessEqual, OperatorTable.LessEqualCellEvaluator.Instance, OperatorTable.LessEqualExpressionBuilder.Instance),
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>(Operator.Equal, OperatorTable.EqualCellEvaluator.Instance, OperatorTable.EqualExpressionBuilder.Instance),
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>(Operator.NotEqual, OperatorTable.NotEqualCellEvaluator.Instance, OperatorTable.NotEqualExpressionBuilder.Instance),
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>(Operator.Or, OperatorTable.OrCellEvaluator.Instance, OperatorTable.OrExpressionBuilder.Instance),
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>(Operator.And, OperatorTable.AndCellEvaluator.Instance, OperatorTable.AndExpressionBuilder.Instance)
    };
    BinaryDefinitionSource = OperatorTable.BinaryCellEntries;
    // This uses the same null guard as the unary section, protecting the Length read that follows.
    if (OperatorTable.BinaryCellEntriesAlt == null)
    {
      throw new ArgumentNullException(FormatStringSource.awh(-1288351416));
    }
    BinaryOperatorMetadata = new Tuple<Operator, OperatorMetadata>[OperatorTable.BinaryCellEntriesAlt.Length];
    index = 0;
    // The same length rule applies here: BinaryCellEntriesAlt needs at least as many elements as
    // OperatorMetadataEntriesFour.
    while (index < OperatorTable.OperatorMetadataEntriesFour.Length)
    {
      Tuple<Operator, OperatorMetadata>[] target = OperatorTable.OperatorMetadataEntriesFour;
      int slot = index;
      Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>> entry = OperatorTable.BinaryCellEntriesAlt[index];
      Operator op = entry.Item1;
      FSharpFunc<Tuple<Cell, Cell>, Cell> cellFunc = entry.Item2;
      FSharpFunc<Expression, FSharpFunc<Expression, Expression>> expressionFunc = entry.Item3;
      // The binary wrappers are built without a PropagateErrorMode, and the operand count recorded
      // is 2.
      target[slot] = new Tuple<Operator, OperatorMetadata>(op, new OperatorMetadata(op, new OperatorTable.BinaryErrorPropagator(expressionFunc), new OperatorTable.BinaryPropagatingEvaluator(cellFunc), 2));
      index++;
    }
    // This shares the OperatorMetadataEntriesFour array by reference.
    BinaryOperators = OperatorTable.OperatorMetadataEntriesFour;
    // If is the only ternary definition here. Its PropagateFirst mode is carried into both
    // wrappers in the loop below.
    TernaryOperatorDefinitions = new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>, PropagateErrorMode>[]
    {
      new Tuple<Operator, FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>, PropagateErrorMode>(Operator.If, OperatorTable.IfCellEvaluator.Instance, OperatorTable.IfExpressionBuilder.Instance, PropagateErrorMode.PropagateFirst)
    };
    TernaryDefinitionSource = OperatorTable.TernaryCellEntries;
    // This uses the same null guard before TernaryCellEntriesAlt.Length is read.
    if (OperatorTable.TernaryCellEntriesAlt == null)
    {
      throw new ArgumentNullException(FormatStringSource.awh(-1288351416));
    }
    TernaryOperatorMetadata = new Tuple<Operator, OperatorMetadata>[OperatorTable.TernaryCellEntriesAlt.Length];
    index = 0;
    // TernaryCellEntriesAlt must have at least as many elements as OperatorMetadataEntriesSix.
    while (index < OperatorTable.OperatorMetadataEntriesSix.Length)
    {
      Tuple<Operator, OperatorMetadata>[] target = OperatorTable.OperatorMetadataEntriesSix;
      int slot = index;
      Tuple<Operator, FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>, PropagateErrorMode> entry = OperatorTable.TernaryCellEntriesAlt[index];
      Operator op = entry.Item1;
      FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> cellFunc = entry.Item2;
      FSharpFunc<Expression, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>> expressionFunc = entry.Item3;
      PropagateErrorMode mode = entry.Item4;
      // Unlike the unary case, the ternary evaluator also receives the mode, and the recorded
      // operand count is 3.
      target[slot] = new Tuple<Operator, OperatorMetadata>(op, new OperatorMetadata(op, new OperatorTable.TernaryErrorPropagator(expressionFunc, mode), new OperatorTable.TernaryPropagatingEvaluator(cellFunc, mode), 3));
      index++;
    }
    TernaryOperators = OperatorTable.OperatorMetadataEntriesSix;
    // Groups three more OperatorTable metadata arrays in this fixed order; the arrays are
    // referenced, not copied.
    OperatorMetadataGroups = new Tuple<Operator, OperatorMetadata>[][]
    {
      OperatorTable.OperatorMetadataEntries,
      OperatorTable.OperatorMetadataEntriesThree,
      OperatorTable.OperatorMetadataEntriesFive
    };
    // The groups are concatenated in array order before the map is built. Map.ofArray adds the
    // pairs one at a time, so when an Operator appears twice, the later pair replaces the earlier
    // one.
    OperatorMetadataMap = MapModule.OfArray<Operator, OperatorMetadata>(ArrayModule.Concat<Tuple<Operator, OperatorMetadata>>(OperatorTable.OperatorMetadataEntryGroups));
  }
}
