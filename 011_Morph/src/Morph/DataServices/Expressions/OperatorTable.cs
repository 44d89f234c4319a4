/*
 * Supplies the spreadsheet-style operators (arithmetic, comparison, logic, concatenation,
 * conditional, negation and not) in two forms: functions that compute a Cell from Cell arguments,
 * and builders that produce System.Linq.Expressions trees for the compiled path. The static
 * properties expose per-arity tables from OperatorTables that pair each Operator with its metadata
 * or with its evaluator, builder and error mode. getOperation reads metadata from the combined
 * map. The propagator and propagating-evaluator classes wrap one evaluator or builder so that it
 * takes an argument array and error cells are handled before the wrapped operator runs.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.DataServices.Expressions.Library;
using Morph.FSContracts;
using System;
namespace Morph.DataServices.Expressions {
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class OperatorTable {
        /// <summary>
        /// Returns the array held by OperatorTables.UnaryOperators on each read. Nothing is cached
        /// or copied here, so callers share that array with every other reader.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Tuple<Operator, OperatorMetadata>[] OperatorMetadataEntries => OperatorTables.UnaryOperators;

        /// <summary>
        /// Each entry holds a unary operator's Cell evaluator, its expression builder and the
        /// PropagateErrorMode that goes with it. The PropagateErrorMode is what
        /// UnaryErrorPropagator stores on the compiled side.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Tuple<Operator, FSharpFunc<Cell, Cell>, FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>, PropagateErrorMode>[] UnaryCellEntries => OperatorTables.UnaryOperatorDefinitions;

        /// <summary>
        /// Has the same entry shape as UnaryCellEntries but reads
        /// OperatorTables.UnaryDefinitionSource, so the two can differ in content. Check which
        /// source a caller uses before changing either one.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Tuple<Operator, FSharpFunc<Cell, Cell>, FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>, PropagateErrorMode>[] UnaryCellEntriesAlt => OperatorTables.UnaryDefinitionSource;

        /// <summary>
        /// Unary metadata drawn from OperatorTables.UnaryOperatorMetadata, a different member from
        /// the one OperatorMetadataEntries reads.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Tuple<Operator, OperatorMetadata>[] OperatorMetadataEntriesTwo => OperatorTables.UnaryOperatorMetadata;

        /// <summary>
        /// Binary metadata entries. This and the unary and ternary lists appear to feed the grouped
        /// and mapped views further down, though their construction is not done here.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Tuple<Operator, OperatorMetadata>[] OperatorMetadataEntriesThree => OperatorTables.BinaryOperators;

        /// <summary>
        /// Binary entries carry no PropagateErrorMode. The binary compiled wrapper uses
        /// PropagateAny, and the binary cell wrapper checks every argument. The builder is curried,
        /// taking the left expression and then the right.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<System.Linq.Expressions.Expression, FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>>>[] BinaryCellEntries => OperatorTables.BinaryOperatorDefinitions;

        /// <summary>
        /// Has the same shape as BinaryCellEntries but reads OperatorTables.BinaryDefinitionSource.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Tuple<Operator, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<System.Linq.Expressions.Expression, FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>>>[] BinaryCellEntriesAlt => OperatorTables.BinaryDefinitionSource;

        /// <summary>
        /// Binary metadata drawn from OperatorTables.BinaryOperatorMetadata.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Tuple<Operator, OperatorMetadata>[] OperatorMetadataEntriesFour => OperatorTables.BinaryOperatorMetadata;

        /// <summary>
        /// Ternary metadata entries. The conditional operator built by IfCellEvaluator and
        /// IfExpressionBuilder belongs to this arity.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Tuple<Operator, OperatorMetadata>[] OperatorMetadataEntriesFive => OperatorTables.TernaryOperators;

        /// <summary>
        /// Ternary entries keep their own PropagateErrorMode. TernaryPropagatingEvaluator and
        /// TernaryErrorPropagator both honour this mode, so an operator can choose not to pass
        /// errors through, or to pass through only its first argument.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Tuple<Operator, FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>, FSharpFunc<System.Linq.Expressions.Expression, FSharpFunc<System.Linq.Expressions.Expression, FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>>>, PropagateErrorMode>[] TernaryCellEntries => OperatorTables.TernaryOperatorDefinitions;

        /// <summary>
        /// Has the same shape as TernaryCellEntries but reads
        /// OperatorTables.TernaryDefinitionSource.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Tuple<Operator, FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>, FSharpFunc<System.Linq.Expressions.Expression, FSharpFunc<System.Linq.Expressions.Expression, FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>>>, PropagateErrorMode>[] TernaryCellEntriesAlt => OperatorTables.TernaryDefinitionSource;

        /// <summary>
        /// Ternary metadata drawn from OperatorTables.TernaryOperatorMetadata.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Tuple<Operator, OperatorMetadata>[] OperatorMetadataEntriesSix => OperatorTables.TernaryOperatorMetadata;

        /// <summary>
        /// A single map from Operator to metadata across all arities. getOperation looks up
        /// operators here.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static FSharpMap<Operator, OperatorMetadata> OperatorMetadataMap => OperatorTables.OperatorMetadataMap;

        /// <summary>
        /// Holds the metadata arrays grouped as an array of arrays. The order and meaning of the
        /// groups are set by OperatorTables.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static Tuple<Operator, OperatorMetadata>[][] OperatorMetadataEntryGroups => OperatorTables.OperatorMetadataGroups;

        /// <summary>
        /// Uses the FSharpMap indexer, so an Operator with no entry in OperatorMetadataMap throws
        /// KeyNotFoundException instead of returning a default value.
        /// </summary>
        public static OperatorMetadata getOperation(Operator @operator) => OperatorMetadataMap[@operator];

        /// <summary>
        /// Adapts Evaluation.Operators.opDiv to the tupled Cell function shape used by the binary
        /// tables. The other *CellEvaluator classes below do the same for their own operators.
        /// </summary>
        [Serializable]
        internal sealed class DivideCellEvaluator : FSharpFunc<Tuple<Cell, Cell>, Cell> {
            internal DivideCellEvaluator() { }
            /// <summary>
            /// All of these adapters hold no state, so one shared instance per class is enough. The
            /// internal constructor keeps construction inside the assembly.
            /// </summary>
            internal static readonly DivideCellEvaluator Instance = new DivideCellEvaluator();
            /// <summary>
            /// Item1 is the left operand and Item2 is the right, so their order decides which value
            /// is the dividend.
            /// </summary>
            public override Cell Invoke(Tuple<Cell, Cell> args) => Library.Evaluation.Operators.opDiv(args.Item1, args.Item2);
        }

        /// <summary>
        /// Derives from the two-argument OptimizedClosures base. InvokeFast can then call this
        /// two-argument Invoke directly instead of applying left and right one at a time through
        /// curried closures.
        /// </summary>
        [Serializable]
        internal sealed class DivideExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal DivideExpressionBuilder() { }
            internal static readonly DivideExpressionBuilder Instance = new DivideExpressionBuilder();
            /// <summary>
            /// Only builds an expression tree. Any division happens later, when the compiled tree
            /// is executed.
            /// </summary>
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression left, System.Linq.Expressions.Expression right) => Library.Compilation.Operators.divide(left, right);
        }

        /// <summary>
        /// Multiply has an expression builder here but no matching Cell evaluator class in this
        /// set. Its evaluator, if any, comes from OperatorTables.
        /// </summary>
        [Serializable]
        internal sealed class MultiplyExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal MultiplyExpressionBuilder() { }
            internal static readonly MultiplyExpressionBuilder Instance = new MultiplyExpressionBuilder();
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression left, System.Linq.Expressions.Expression right) => Library.Compilation.Operators.multiply(left, right);
        }

        /// <summary>
        /// Concatenation goes through Evaluation.Operators.opConcat. Conversion of non-text cells
        /// is left to that function.
        /// </summary>
        [Serializable]
        internal sealed class ConcatCellEvaluator : FSharpFunc<Tuple<Cell, Cell>, Cell> {
            internal ConcatCellEvaluator() { }
            internal static readonly ConcatCellEvaluator Instance = new ConcatCellEvaluator();
            public override Cell Invoke(Tuple<Cell, Cell> args) => Library.Evaluation.Operators.opConcat(args.Item1, args.Item2);
        }

        [Serializable]
        internal sealed class ConcatExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal ConcatExpressionBuilder() { }
            internal static readonly ConcatExpressionBuilder Instance = new ConcatExpressionBuilder();
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression left, System.Linq.Expressions.Expression right) => Library.Compilation.Operators.concat(left, right);
        }

        /// <summary>
        /// Add and subtract appear here only as expression builders. As with multiply, no Cell
        /// evaluator classes for them are in this set.
        /// </summary>
        [Serializable]
        internal sealed class AddExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal AddExpressionBuilder() { }
            internal static readonly AddExpressionBuilder Instance = new AddExpressionBuilder();
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression left, System.Linq.Expressions.Expression right) => Library.Compilation.Operators.@add(left, right);
        }

        [Serializable]
        internal sealed class SubtractExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal SubtractExpressionBuilder() { }
            internal static readonly SubtractExpressionBuilder Instance = new SubtractExpressionBuilder();
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression left, System.Linq.Expressions.Expression right) => Library.Compilation.Operators.subtract(left, right);
        }

        /// <summary>
        /// Comparison evaluators return a Cell and not a bool, so the result can be stored and
        /// chained like any other value.
        /// </summary>
        [Serializable]
        internal sealed class GreaterCellEvaluator : FSharpFunc<Tuple<Cell, Cell>, Cell> {
            internal GreaterCellEvaluator() { }
            internal static readonly GreaterCellEvaluator Instance = new GreaterCellEvaluator();
            public override Cell Invoke(Tuple<Cell, Cell> args) => Library.Evaluation.Operators.opGreater(args.Item1, args.Item2);
        }

        [Serializable]
        internal sealed class GreaterExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal GreaterExpressionBuilder() { }
            internal static readonly GreaterExpressionBuilder Instance = new GreaterExpressionBuilder();
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression left, System.Linq.Expressions.Expression right) => Library.Compilation.Operators.greater(left, right);
        }

        /// <summary>
        /// Wraps the &gt;= builder. Its evaluator counterpart, GreaterEqualCellEvaluator, follows
        /// directly after it.
        /// </summary>
        [Serializable]
        internal sealed class GreaterEqualExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal GreaterEqualExpressionBuilder() { }
            internal static readonly GreaterEqualExpressionBuilder Instance = new GreaterEqualExpressionBuilder();
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression left, System.Linq.Expressions.Expression right) => Library.Compilation.Operators.greaterEqual(left, right);
        }

        [Serializable]
        internal sealed class GreaterEqualCellEvaluator : FSharpFunc<Tuple<Cell, Cell>, Cell> {
            internal GreaterEqualCellEvaluator() { }
            internal static readonly GreaterEqualCellEvaluator Instance = new GreaterEqualCellEvaluator();
            public override Cell Invoke(Tuple<Cell, Cell> args) => Library.Evaluation.Operators.opGreaterEqual(args.Item1, args.Item2);
        }

        [Serializable]
        internal sealed class LessCellEvaluator : FSharpFunc<Tuple<Cell, Cell>, Cell> {
            internal LessCellEvaluator() { }
            internal static readonly LessCellEvaluator Instance = new LessCellEvaluator();
            public override Cell Invoke(Tuple<Cell, Cell> args) => Library.Evaluation.Operators.opLess(args.Item1, args.Item2);
        }

        [Serializable]
        internal sealed class LessExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal LessExpressionBuilder() { }
            internal static readonly LessExpressionBuilder Instance = new LessExpressionBuilder();
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression left, System.Linq.Expressions.Expression right) => Library.Compilation.Operators.less(left, right);
        }

        /// <summary>
        /// Less-or-equal evaluator that passes both operands in order to opLessEqual.
        /// </summary>
        [Serializable]
        internal sealed class LessEqualCellEvaluator : FSharpFunc<Tuple<Cell, Cell>, Cell> {
            internal LessEqualCellEvaluator() { }
            internal static readonly LessEqualCellEvaluator Instance = new LessEqualCellEvaluator();
            public override Cell Invoke(Tuple<Cell, Cell> args) => Library.Evaluation.Operators.opLessEqual(args.Item1, args.Item2);
        }

        [Serializable]
        internal sealed class LessEqualExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal LessEqualExpressionBuilder() { }
            internal static readonly LessEqualExpressionBuilder Instance = new LessEqualExpressionBuilder();
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression left, System.Linq.Expressions.Expression right) => Library.Compilation.Operators.lessEqual(left, right);
        }

        /// <summary>
        /// Equality produces a Cell through opEqual. How values of different cell kinds compare is
        /// decided there.
        /// </summary>
        [Serializable]
        internal sealed class EqualCellEvaluator : FSharpFunc<Tuple<Cell, Cell>, Cell> {
            internal EqualCellEvaluator() { }
            internal static readonly EqualCellEvaluator Instance = new EqualCellEvaluator();
            public override Cell Invoke(Tuple<Cell, Cell> args) => Library.Evaluation.Operators.opEqual(args.Item1, args.Item2);
        }

        [Serializable]
        internal sealed class EqualExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal EqualExpressionBuilder() { }
            internal static readonly EqualExpressionBuilder Instance = new EqualExpressionBuilder();
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression left, System.Linq.Expressions.Expression right) => Library.Compilation.Operators.equal(left, right);
        }

        /// <summary>
        /// Inequality goes through its own opNotEqual and is not built from EqualCellEvaluator.
        /// </summary>
        [Serializable]
        internal sealed class NotEqualCellEvaluator : FSharpFunc<Tuple<Cell, Cell>, Cell> {
            internal NotEqualCellEvaluator() { }
            internal static readonly NotEqualCellEvaluator Instance = new NotEqualCellEvaluator();
            public override Cell Invoke(Tuple<Cell, Cell> args) => Library.Evaluation.Operators.opNotEqual(args.Item1, args.Item2);
        }

        [Serializable]
        internal sealed class NotEqualExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal NotEqualExpressionBuilder() { }
            internal static readonly NotEqualExpressionBuilder Instance = new NotEqualExpressionBuilder();
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression left, System.Linq.Expressions.Expression right) => Library.Compilation.Operators.notEqual(left, right);
        }

        /// <summary>
        /// Logical or over two Cells. Both operands are already evaluated Cells by the time Invoke
        /// runs, so no short-circuiting can happen at this level.
        /// </summary>
        [Serializable]
        internal sealed class OrCellEvaluator : FSharpFunc<Tuple<Cell, Cell>, Cell> {
            internal OrCellEvaluator() { }
            internal static readonly OrCellEvaluator Instance = new OrCellEvaluator();
            public override Cell Invoke(Tuple<Cell, Cell> args) => Library.Evaluation.Operators.opOr(args.Item1, args.Item2);
        }

        /// <summary>
        /// Builder for Or. Whether the produced tree short-circuits depends on
        /// Compilation.Operators.Or.
        /// </summary>
        [Serializable]
        internal sealed class OrExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal OrExpressionBuilder() { }
            internal static readonly OrExpressionBuilder Instance = new OrExpressionBuilder();
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression left, System.Linq.Expressions.Expression right) => Library.Compilation.Operators.Or(left, right);
        }

        /// <summary>
        /// Logical and over two already evaluated Cells, passed to opAnd.
        /// </summary>
        [Serializable]
        internal sealed class AndCellEvaluator : FSharpFunc<Tuple<Cell, Cell>, Cell> {
            internal AndCellEvaluator() { }
            internal static readonly AndCellEvaluator Instance = new AndCellEvaluator();
            public override Cell Invoke(Tuple<Cell, Cell> args) => Library.Evaluation.Operators.opAnd(args.Item1, args.Item2);
        }

        [Serializable]
        internal sealed class AndExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal AndExpressionBuilder() { }
            internal static readonly AndExpressionBuilder Instance = new AndExpressionBuilder();
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression left, System.Linq.Expressions.Expression right) => Library.Compilation.Operators.And(left, right);
        }

        /// <summary>
        /// Turns a curried binary builder into a function over an expression array, so every arity
        /// can be called the same way.
        /// </summary>
        [Serializable]
        internal sealed class BinaryErrorPropagator : FSharpFunc<System.Linq.Expressions.Expression[], System.Linq.Expressions.Expression> {
            /// <summary>
            /// A curried builder such as AddExpressionBuilder.Instance. InvokeFast uses its
            /// two-argument override when it has one and otherwise applies the arguments one after
            /// the other.
            /// </summary>
            public FSharpFunc<System.Linq.Expressions.Expression, FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>> compile;
            internal BinaryErrorPropagator(FSharpFunc<System.Linq.Expressions.Expression, FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>> compile) {
                this.compile = compile;
            }
            /// <summary>
            /// The mode is fixed to PropagateAny for every binary operator. The builder's
            /// expression and the raw argument expressions are both handed to
            /// CompiledErrorPropagation.propagate. args needs at least two entries, or indexing
            /// throws, and entries past the second reach only propagate.
            /// </summary>
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression[] args) =>
                Compilation.CompiledErrorPropagation.propagate(PropagateErrorMode.PropagateAny, args, FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>.InvokeFast<System.Linq.Expressions.Expression>(compile, args[0], args[1]));
        }

        /// <summary>
        /// Cell-side counterpart of BinaryErrorPropagator. It returns the first error argument when
        /// there is one and otherwise the operator's result.
        /// </summary>
        [Serializable]
        internal sealed class BinaryPropagatingEvaluator : FSharpFunc<Cell[], Cell> {
            public FSharpFunc<Tuple<Cell, Cell>, Cell> evaluate;
            internal BinaryPropagatingEvaluator(FSharpFunc<Tuple<Cell, Cell>, Cell> evaluate) {
                this.evaluate = evaluate;
            }
            public override Cell Invoke(Cell[] args) {
                // The Lazy delays calling the operator. The operator runs only if result.Value is
                // read, which happens only when no argument is an error.
                Lazy<Cell> result = LazyExtensions.Create<Cell>(new BinaryEvaluationThunk(evaluate, args));
                // TryFind scans from the start and stops at the first error cell. The F# None
                // option is null, which is why null is tested below. For [a, e1, e2] where e1 and
                // e2 are errors, e1 is returned and evaluate never runs.
                FSharpOption<Cell> found = ArrayModule.TryFind<Cell>(IsErrorCellBinaryPredicate.Instance, args);
                return found != null ? found.Value : result.Value;
            }
        }

        /// <summary>
        /// Captures the evaluator and the argument array so the call can be deferred inside a Lazy.
        /// </summary>
        [Serializable]
        internal sealed class BinaryEvaluationThunk : FSharpFunc<Unit, Cell> {
            public FSharpFunc<Tuple<Cell, Cell>, Cell> evaluate;
            public Cell[] args;
            internal BinaryEvaluationThunk(FSharpFunc<Tuple<Cell, Cell>, Cell> evaluate, Cell[] args) {
                this.evaluate = evaluate;
                this.args = args;
            }
            /// <summary>
            /// Only args[0] and args[1] are paired. A shorter array throws IndexOutOfRangeException
            /// when forced, and any later entries are ignored.
            /// </summary>
            public override Cell Invoke(Unit unit) => evaluate.Invoke(new Tuple<Cell, Cell>(args[0], args[1]));
        }

        /// <summary>
        /// Pass-through test for binary operators: true only for the Cell union case with Tag 0.
        /// IsErrorCellTernaryPredicate and IsErrorCellUnaryPredicate make the same test for ternary and
        /// unary operators. Changing one alters pass-through for that arity only.
        /// </summary>
        [Serializable]
        internal sealed class IsErrorCellBinaryPredicate : FSharpFunc<Cell, bool> {
            /// <summary>
            /// Stateless, so a single shared Instance serves every TryFind call made by
            /// BinaryPropagatingEvaluator.
            /// </summary>
            internal IsErrorCellBinaryPredicate() { }
            internal static readonly IsErrorCellBinaryPredicate Instance = new IsErrorCellBinaryPredicate();
            public override bool Invoke(Cell cell) => cell.Tag == Cell.Tags.Error;
        }

        [Serializable]
        internal sealed class IfCellEvaluator : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> {
            internal IfCellEvaluator() { }
            internal static readonly IfCellEvaluator Instance = new IfCellEvaluator();
            /// <summary>
            /// Passes the condition and both branch values to opIf. On this path all three are
            /// already evaluated Cells before the choice is made.
            /// </summary>
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => Library.Evaluation.Operators.opIf(args.Item1, args.Item2, args.Item3);
        }

        [Serializable]
        internal sealed class IfExpressionBuilder : OptimizedClosures.FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal IfExpressionBuilder() { }
            internal static readonly IfExpressionBuilder Instance = new IfExpressionBuilder();
            /// <summary>
            /// Builds the conditional from three expressions in order: condition, value when true,
            /// and value when false.
            /// </summary>
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression condition, System.Linq.Expressions.Expression whenTrue, System.Linq.Expressions.Expression whenFalse) => Library.Compilation.Operators.If(condition, whenTrue, whenFalse);
        }

        /// <summary>
        /// Ternary counterpart of BinaryErrorPropagator. It uses the mode it is given and not a
        /// fixed PropagateAny.
        /// </summary>
        [Serializable]
        internal sealed class TernaryErrorPropagator : FSharpFunc<System.Linq.Expressions.Expression[], System.Linq.Expressions.Expression> {
            public FSharpFunc<System.Linq.Expressions.Expression, FSharpFunc<System.Linq.Expressions.Expression, FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>>> compile;
            public PropagateErrorMode propagateMode;
            internal TernaryErrorPropagator(FSharpFunc<System.Linq.Expressions.Expression, FSharpFunc<System.Linq.Expressions.Expression, FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>>> compile, PropagateErrorMode propagateMode) {
                this.compile = compile;
                this.propagateMode = propagateMode;
            }
            /// <summary>
            /// The three-argument InvokeFast applies the curried builder to args[0], args[1] and
            /// args[2]. args needs at least three entries.
            /// </summary>
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression[] args) =>
                Compilation.CompiledErrorPropagation.propagate(propagateMode, args, FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>.InvokeFast<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression>(compile, args[0], args[1], args[2]));
        }

        /// <summary>
        /// Pairs a ternary evaluator with a PropagateErrorMode. Unlike the unary and binary cell
        /// wrappers, it can skip pass-through or limit it to one argument.
        /// </summary>
        [Serializable]
        internal sealed class TernaryPropagatingEvaluator : FSharpFunc<Cell[], Cell> {
            public FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> evaluate;
            public PropagateErrorMode propagateMode;
            internal TernaryPropagatingEvaluator(FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> evaluate, PropagateErrorMode propagateMode) {
                this.evaluate = evaluate;
                this.propagateMode = propagateMode;
            }
            public override Cell Invoke(Cell[] args) {
                // The operator is deferred in the same way as on the binary path. Each branch
                // below decides whether result.Value is ever forced.
                Lazy<Cell> result = LazyExtensions.Create<Cell>(new TernaryEvaluationThunk(evaluate, args));
                switch (propagateMode.Tag) {
                    // Mode tag 1 skips error checks. The operator always runs and receives any
                    // error cells as ordinary arguments.
                    case 1:
                        return result.Value;
                    // Mode tag 2 checks only the first argument. For [a, e, b] where only e is an
                    // error, the operator still runs and handles e. For [e, a, b], e is returned
                    // unchanged.
                    case 2:
                        return args[0].Tag == Cell.Tags.Error ? args[0] : result.Value;
                    // All other mode tags scan every argument and return the first error found, as
                    // on the binary path.
                    default:
                        FSharpOption<Cell> found = ArrayModule.TryFind<Cell>(IsErrorCellTernaryPredicate.Instance, args);
                        return found != null ? found.Value : result.Value;
                }
            }
        }

        /// <summary>
        /// Captures the evaluator and arguments for the deferred ternary call.
        /// </summary>
        [Serializable]
        internal sealed class TernaryEvaluationThunk : FSharpFunc<Unit, Cell> {
            public FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> evaluate;
            public Cell[] args;
            internal TernaryEvaluationThunk(FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> evaluate, Cell[] args) {
                this.evaluate = evaluate;
                this.args = args;
            }
            /// <summary>
            /// Needs at least three arguments when forced. Entries past the third are not used.
            /// </summary>
            public override Cell Invoke(Unit unit) => evaluate.Invoke(new Tuple<Cell, Cell, Cell>(args[0], args[1], args[2]));
        }

        /// <summary>
        /// Same test as IsErrorCellBinaryPredicate, but used only by the default branch of
        /// TernaryPropagatingEvaluator.
        /// </summary>
        [Serializable]
        internal sealed class IsErrorCellTernaryPredicate : FSharpFunc<Cell, bool> {
            internal IsErrorCellTernaryPredicate() { }
            internal static readonly IsErrorCellTernaryPredicate Instance = new IsErrorCellTernaryPredicate();
            public override bool Invoke(Cell cell) => cell.Tag == Cell.Tags.Error;
        }

        [Serializable]
        internal sealed class NegateCellEvaluator : FSharpFunc<Cell, Cell> {
            internal NegateCellEvaluator() { }
            internal static readonly NegateCellEvaluator Instance = new NegateCellEvaluator();
            /// <summary>
            /// Negation is delegated entirely to opUnaryMinus, including how it treats cells that
            /// are not numbers.
            /// </summary>
            public override Cell Invoke(Cell cell) => Library.Evaluation.Operators.opUnaryMinus(cell);
        }

        [Serializable]
        internal sealed class NegateExpressionBuilder : FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal NegateExpressionBuilder() { }
            internal static readonly NegateExpressionBuilder Instance = new NegateExpressionBuilder();
            /// <summary>
            /// Unary builders are plain single-argument FSharpFuncs, so no OptimizedClosures base
            /// is needed.
            /// </summary>
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression operand) => Library.Compilation.Operators.unaryMinus(operand);
        }

        [Serializable]
        internal sealed class NotCellEvaluator : FSharpFunc<Cell, Cell> {
            internal NotCellEvaluator() { }
            internal static readonly NotCellEvaluator Instance = new NotCellEvaluator();
            /// <summary>
            /// Logical not goes through opNot, which decides the result for cells that are not
            /// logical values.
            /// </summary>
            public override Cell Invoke(Cell cell) => Library.Evaluation.Operators.opNot(cell);
        }

        [Serializable]
        internal sealed class NotExpressionBuilder : FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> {
            internal NotExpressionBuilder() { }
            internal static readonly NotExpressionBuilder Instance = new NotExpressionBuilder();
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression operand) => Library.Compilation.Operators.Not(operand);
        }

        /// <summary>
        /// Unary counterpart of TernaryErrorPropagator. It stores its mode and forwards it to
        /// propagate with the builder's expression.
        /// </summary>
        [Serializable]
        internal sealed class UnaryErrorPropagator : FSharpFunc<System.Linq.Expressions.Expression[], System.Linq.Expressions.Expression> {
            public FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> compile;
            public PropagateErrorMode propagateMode;
            internal UnaryErrorPropagator(FSharpFunc<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> compile, PropagateErrorMode propagateMode) {
                this.compile = compile;
                this.propagateMode = propagateMode;
            }
            /// <summary>
            /// Builds from args[0] only. Any further expressions reach only propagate, and an empty
            /// array throws.
            /// </summary>
            public override System.Linq.Expressions.Expression Invoke(System.Linq.Expressions.Expression[] args) =>
                Compilation.CompiledErrorPropagation.propagate(propagateMode, args, compile.Invoke(args[0]));
        }

        /// <summary>
        /// This cell wrapper takes no mode, so every argument is checked even when a unary table
        /// entry carries a different PropagateErrorMode.
        /// </summary>
        [Serializable]
        internal sealed class UnaryPropagatingEvaluator : FSharpFunc<Cell[], Cell> {
            public FSharpFunc<Cell, Cell> evaluate;
            internal UnaryPropagatingEvaluator(FSharpFunc<Cell, Cell> evaluate) {
                this.evaluate = evaluate;
            }
            public override Cell Invoke(Cell[] args) {
                // As on the binary path, evaluate runs only if no error cell is found in args.
                Lazy<Cell> result = LazyExtensions.Create<Cell>(new UnaryEvaluationThunk(evaluate, args));
                // With the single expected argument, an error cell is returned as is. For example,
                // negating an error gives back that same error cell.
                FSharpOption<Cell> found = ArrayModule.TryFind<Cell>(IsErrorCellUnaryPredicate.Instance, args);
                return found != null ? found.Value : result.Value;
            }
        }

        [Serializable]
        internal sealed class UnaryEvaluationThunk : FSharpFunc<Unit, Cell> {
            public FSharpFunc<Cell, Cell> evaluate;
            public Cell[] args;
            internal UnaryEvaluationThunk(FSharpFunc<Cell, Cell> evaluate, Cell[] args) {
                this.evaluate = evaluate;
                this.args = args;
            }
            /// <summary>
            /// Uses only the first element. An empty array throws when forced.
            /// </summary>
            public override Cell Invoke(Unit unit) => evaluate.Invoke(args[0]);
        }

        [Serializable]
        internal sealed class IsErrorCellUnaryPredicate : FSharpFunc<Cell, bool> {
            internal IsErrorCellUnaryPredicate() { }
            internal static readonly IsErrorCellUnaryPredicate Instance = new IsErrorCellUnaryPredicate();
            /// <summary>
            /// Same test as the binary and ternary predicates. It is used only by
            /// UnaryPropagatingEvaluator.
            /// </summary>
            public override bool Invoke(Cell cell) => cell.Tag == Cell.Tags.Error;
        }
    }
}
