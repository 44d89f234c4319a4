/*
 * Gathers the expression language's built-in functions behind one static class. Pass-through
 * properties re-expose FunctionLibrary's binding and metadata tables, and lookup resolves a name
 * through the FunctionInfoByName dictionary. Every function has two halves: an evaluating one that
 * maps Cell arguments to a Cell, and a compiling one that maps argument expressions to an
 * expression tree. FunctionSignature pairs the two halves with an argument count. The nested
 * FSharpFunc subclasses supply those halves: singleton wrappers forward to the Functions* library
 * classes, Propagating* adapters apply an error-propagation mode before a deferred call, and
 * BindFunction and BuildSignatureMap derive shorter signatures by appending default arguments.
 */
namespace Morph.DataServices.Expressions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;
    using Morph.FSContracts;
    using Morph.DataServices.Expressions.Library;
    using Morph.DataServices.Expressions.Compilation;
    using Morph.DataServices.Expressions.Library.Compilation;
    using Morph.DataServices.Expressions.Library.Evaluation;
    using Morph.DataServices.Expressions.Library.Evaluation.Functions;
    using CompiledText = Morph.DataServices.Expressions.Library.Compilation.Functions.FunctionsText;
    using CompiledSpecial = Morph.DataServices.Expressions.Library.Compilation.Functions.SpecialFunctions;

    /// <summary>
    /// Holds no state of its own. Every property reads straight through to FunctionLibrary on each
    /// access, and the nested classes hold only what their constructors capture.
    /// </summary>
    public static class FunctionTable
    {
        /// <summary>
        /// Builds the compiling half for a function backed by a static .NET method. The returned
        /// MethodCallFunction emits a call with the argument expressions in order and lets
        /// CompiledErrorPropagation.propagate wrap it for the given mode. Nothing is checked here:
        /// a MethodInfo whose parameters do not fit the arguments fails only later, when
        /// Expression.Call runs inside Invoke.
        /// </summary>
        internal static FSharpFunc<Expression[], Expression> BindFunction(
            PropagateErrorMode propagateMode,
            MethodInfo methodInfo
        ) =>
            new MethodCallFunction(propagateMode, methodInfo);

        /// <summary>
        /// Derives a shorter signature from an existing one by fixing its last defaults.Length
        /// arguments. The new count is signature.argumentCount minus defaults.Length, and callers
        /// pass only the leading arguments. Both halves append the defaults after them. Example: a
        /// 3-argument signature with defaults [c] becomes a 2-argument one, and a call with (x, y)
        /// reaches the original as (x, y, c) on the compiled path and on the evaluated path.
        /// </summary>
        internal static FunctionSignature BindFunction(
            Cell[] defaults,
            FunctionSignature signature
        )
        {
            // A null defaults array is rejected before any wrapper is built, so neither derived
            // half can hold a missing array.
            if (defaults == null) throw new ArgumentNullException("args");

            // Each default Cell becomes a constant expression once, here. Every compiled call then
            // appends these same nodes instead of rebuilding them. The cast keeps the array typed
            // as Expression[], which is what DefaultedArgumentsFunction concatenates with.
            var defaultExpressions = (from i in defaults select (Expression)Expression.Constant(i)).ToArray();

            // Both wrappers keep a reference to the original signature and call through it, so the
            // derived signature adds only the padding and none of the original's logic. The two
            // constructors take their arguments in opposite orders.
            return new FunctionSignature(signature.argumentCount - defaults.Length,
                                         new DefaultedArgumentsFunction(signature, defaultExpressions),
                                         new DefaultedCellsFunction(defaults, signature));
        }

        /// <summary>
        /// Drops the first skip defaults before binding, so the derived signature keeps only the
        /// trailing defaults. With defaults [b, c] on a 3-argument signature, skip 0 gives a
        /// 1-argument signature padded with (b, c), and skip 1 gives a 2-argument one padded with
        /// (c). A skip larger than the array length makes ArrayModule.Skip throw.
        /// </summary>
        internal static FunctionSignature BindFunction(
            Cell[] defaults,
            FunctionSignature signature,
            int skip
        ) =>
            BindFunction(ArrayModule.Skip(skip, defaults), signature);

        /// <summary>
        /// Produces one signature for each number of supplied arguments, from the full count down
        /// to the count where every default is used, and keys them by argument count so a caller
        /// can pick the one matching a call. Example: a 3-argument signature with defaults [b, c]
        /// yields key 3 (the original), key 1 (pads b, c) and key 2 (pads c). With an empty
        /// defaults array, only the original's key is present.
        /// </summary>
        internal static FSharpMap<int, FunctionSignature> BuildSignatureMap(
            Cell[] defaults,
            FunctionSignature signature
        )
        {
            // defaults must not be null, because its Length is read here before BindFunction's own
            // check can run.
            var length = defaults.Length;

            // Holds one derived signature per skip value from 0 to length - 1. A skip equal to
            // length would mean no defaults, and that case is the original signature added below.
            var tmp = new FunctionSignature[length];

            for (int i = 0; i < tmp.Length; i++)
            {
                // Skip i keeps defaults from index i onward, so the derived count rises by one
                // with each i. For a 3-argument signature with two defaults, i = 0 gives count 1
                // and i = 1 gives count 2.
                tmp[i] = BindFunction(defaults, signature, i);
            }

            // The original goes first. Its count is larger than any derived count, and the derived
            // counts differ from each other by one, so no two entries share a key and none is
            // overwritten when the map is built.
            var signFunctions = ArrayModule.Append(new[] { signature }, tmp);

            // MapModule.OfArray builds an immutable F# map keyed on argumentCount. A lookup by a
            // call's count then finds the signature whose padding fills the call out to the
            // original arity.
            return MapModule.OfArray(
                signFunctions
                    .Select(si => new Tuple<int, FunctionSignature>(si.argumentCount, si))
                    .ToArray()
            );
        }

        /// <summary>
        /// These properties re-read the matching FunctionLibrary member on every access and add no
        /// caching or filtering. The metadata properties pair a function name with its
        /// FunctionMetadata.
        /// </summary>
        internal static Tuple<string, FunctionMetadata>[] MetadataEntries => FunctionLibrary.ScalarFunctionMetadata;

        /// <summary>
        /// Niladic entries hold a name, a callable from unit to Cell, a MethodInfo and a flag.
        /// ThunkAdapterFunction and NoArgMethodCallFunction below are the evaluating and compiling
        /// shapes that accept the two middle items.
        /// </summary>
        internal static Tuple<string, FSharpFunc<Unit, Cell>, MethodInfo, bool>[] DirectFunctionEntries => FunctionLibrary.NiladicMethodBindings;

        /// <summary>
        /// Has the same tuple shape as DirectFunctionEntries, read from NiladicFactoryBindings.
        /// </summary>
        internal static Tuple<string, FSharpFunc<Unit, Cell>, MethodInfo, bool>[] DirectFunctionEntriesAlt => FunctionLibrary.NiladicFactoryBindings;

        internal static Tuple<string, FunctionMetadata>[] MetadataEntriesB => FunctionLibrary.ExtraScalarMetadata;

        internal static Tuple<string, FunctionMetadata>[] MetadataEntriesC => FunctionLibrary.AuxiliaryScalarMetadata;

        /// <summary>
        /// Unary entries hold a name, a Cell-to-Cell evaluator of the kind LogFunction is, a
        /// MethodInfo, an error mode and a Cell array. The evaluator and mode fit the constructor
        /// of PropagatingUnaryFunction. The MethodInfo and mode fit the first BindFunction
        /// overload. A Cell array is what BindFunction and BuildSignatureMap take as defaults.
        /// </summary>
        internal static Tuple<string, FSharpFunc<Cell, Cell>, MethodInfo, PropagateErrorMode, Cell[]>[] PropagatingUnaryEntries => FunctionLibrary.UnaryMethodBindings;

        /// <summary>
        /// Has the same unary tuple shape, read from UnaryPropagatingBindings.
        /// </summary>
        internal static Tuple<string, FSharpFunc<Cell, Cell>, MethodInfo, PropagateErrorMode, Cell[]>[] PropagatingUnaryEntriesAlt => FunctionLibrary.UnaryPropagatingBindings;

        internal static Tuple<string, FunctionMetadata>[] TrailingScalarMetadata => FunctionLibrary.TrailingScalarMetadata;

        internal static Tuple<string, FunctionMetadata>[] ClosingScalarMetadata => FunctionLibrary.ClosingScalarMetadata;

        /// <summary>
        /// Binary expression entries differ from the binary method entries further down in their
        /// third item. It is a curried builder from two argument expressions to a result
        /// expression, the field type CompiledBinaryPropagation applies with InvokeFast. The bool
        /// after the error mode is passed through untouched here.
        /// </summary>
        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>, PropagateErrorMode, bool, Cell[]>[] BinaryExpressionBindings => FunctionLibrary.BinaryExpressionBindings;

        /// <summary>
        /// Has the same binary expression shape, read from the overloads table.
        /// </summary>
        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>, PropagateErrorMode, bool, Cell[]>[] BinaryExpressionOverloads => FunctionLibrary.BinaryExpressionOverloads;

        internal static Tuple<string, FunctionMetadata>[] ReserveScalarMetadata => FunctionLibrary.ReserveScalarMetadata;

        internal static Tuple<string, FunctionMetadata>[] OverflowScalarMetadata => FunctionLibrary.OverflowScalarMetadata;

        /// <summary>
        /// Binary method entries replace the curried builder with a MethodInfo, which is the shape
        /// MethodCallFunction compiles into a direct static call. The evaluator takes a two-cell
        /// tuple, the type that PropagatingPairFunction and PropagatingPairFunctionB build from a
        /// Cell array.
        /// </summary>
        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell>, Cell>, MethodInfo, PropagateErrorMode, bool, Cell[]>[] BinaryMethodBindings => FunctionLibrary.BinaryMethodBindings;

        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell>, Cell>, MethodInfo, PropagateErrorMode, bool, Cell[]>[] BinaryMethodOverloads => FunctionLibrary.BinaryMethodOverloads;

        internal static Tuple<string, FunctionMetadata>[] BinaryScalarMetadata => FunctionLibrary.BinaryScalarMetadata;

        internal static Tuple<string, FunctionMetadata>[] ExtendedScalarMetadata => FunctionLibrary.ExtendedScalarMetadata;

        /// <summary>
        /// Ternary expression entries mirror the binary ones with a three-level curried builder,
        /// which matches CompiledTernaryPropagation. Unlike the binary tuples, they carry no bool.
        /// </summary>
        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>, PropagateErrorMode, Cell[]>[] TernaryExpressionBindings => FunctionLibrary.TernaryExpressionBindings;

        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>, FSharpFunc<Expression, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>>, PropagateErrorMode, Cell[]>[] TernaryExpressionOverloads => FunctionLibrary.TernaryExpressionOverloads;

        internal static Tuple<string, FunctionMetadata>[] TernaryScalarMetadata => FunctionLibrary.TernaryScalarMetadata;

        internal static Tuple<string, FunctionMetadata>[] TernaryScalarMetadataAlt => FunctionLibrary.TernaryScalarMetadataAlt;

        /// <summary>
        /// The ternary, quaternary, quinary and senary method entries all share one layout: name,
        /// tuple evaluator, MethodInfo, error mode and Cell array. They differ only in tuple width,
        /// and that width must match the Propagating adapter and lazy thunk that unpack args for
        /// it.
        /// </summary>
        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>, MethodInfo, PropagateErrorMode, Cell[]>[] TernaryMethodBindings => FunctionLibrary.TernaryMethodBindings;

        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>, MethodInfo, PropagateErrorMode, Cell[]>[] TernaryMethodOverloads => FunctionLibrary.TernaryMethodOverloads;

        internal static Tuple<string, FunctionMetadata>[] SpareScalarMetadata => FunctionLibrary.SpareScalarMetadata;

        internal static Tuple<string, FunctionMetadata>[] SpareScalarMetadataTwo => FunctionLibrary.SpareScalarMetadataTwo;

        /// <summary>
        /// Four-cell evaluators here have the type that PropagatingQuadFunction takes, and
        /// LazyQuadThunk fills their tuple from args[0] through args[3].
        /// </summary>
        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell, Cell, Cell>, Cell>, MethodInfo, PropagateErrorMode, Cell[]>[] QuaternaryMethodBindings => FunctionLibrary.QuaternaryMethodBindings;

        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell, Cell, Cell>, Cell>, MethodInfo, PropagateErrorMode, Cell[]>[] QuaternaryMethodOverloads => FunctionLibrary.QuaternaryMethodOverloads;

        internal static Tuple<string, FunctionMetadata>[] LateScalarMetadata => FunctionLibrary.LateScalarMetadata;

        internal static Tuple<string, FunctionMetadata>[] LateScalarMetadataTwo => FunctionLibrary.LateScalarMetadataTwo;

        /// <summary>
        /// Five-cell evaluators fit PropagatingQuintFunction. PmtFunction and the other
        /// five-argument wrappers below have this evaluator type.
        /// </summary>
        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell>, Cell>, MethodInfo, PropagateErrorMode, Cell[]>[] QuinaryMethodBindings => FunctionLibrary.QuinaryMethodBindings;

        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell>, Cell>, MethodInfo, PropagateErrorMode, Cell[]>[] QuinaryMethodOverloads => FunctionLibrary.QuinaryMethodOverloads;

        internal static Tuple<string, FunctionMetadata>[] FinalScalarMetadata => FunctionLibrary.FinalScalarMetadata;

        internal static Tuple<string, FunctionMetadata>[] FinalScalarMetadataTwo => FunctionLibrary.FinalScalarMetadataTwo;

        /// <summary>
        /// Six-cell evaluators fit PropagatingSextFunction. IpmtFunction, PpmtFunction and
        /// CoalesceFunction have this evaluator type.
        /// </summary>
        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell, Cell>, Cell>, MethodInfo, PropagateErrorMode, Cell[]>[] SenaryMethodBindings => FunctionLibrary.SenaryMethodBindings;

        internal static Tuple<string, FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell, Cell>, Cell>, MethodInfo, PropagateErrorMode, Cell[]>[] SenaryMethodOverloads => FunctionLibrary.SenaryMethodOverloads;

        internal static Tuple<string, FunctionMetadata>[] TerminalScalarMetadata => FunctionLibrary.TerminalScalarMetadata;

        /// <summary>
        /// Special functions are listed by name with a SpecialFunction value.
        /// getColumnExistsOperation below builds its metadata on demand instead, since its
        /// callables capture a dataset passed in at call time.
        /// </summary>
        internal static Tuple<string, SpecialFunction>[] SpecialFunctionEntries => FunctionLibrary.SpecialFunctionTable;

        /// <summary>
        /// This public dictionary is keyed by function name. lookup reads it through TryGetValue,
        /// so name matching follows whatever comparer the dictionary was built with.
        /// </summary>
        public static Dictionary<string, FunctionInfo> table => FunctionLibrary.FunctionInfoByName;

        /// <summary>
        /// Gives name and FunctionInfo pairs as a flat array. FunctionInfoGroups below gives them
        /// as an array of arrays. Both come straight from FunctionLibrary without regrouping.
        /// </summary>
        internal static Tuple<string, FunctionInfo>[] FunctionInfoEntries => FunctionLibrary.FunctionInfoEntries;

        internal static Tuple<string, FunctionInfo>[][] FunctionInfoGroups => FunctionLibrary.FunctionInfoGroups;

        /// <summary>
        /// Gives metadata as one flat array here and split into groups in MetadataGroups.
        /// FunctionLibrary alone decides the contents of each.
        /// </summary>
        internal static Tuple<string, FunctionMetadata>[] AllMetadataEntries => FunctionLibrary.MetadataEntries;

        internal static Tuple<string, FunctionMetadata>[][] MetadataGroups => FunctionLibrary.MetadataGroups;

        /// <summary>
        /// Exposes the primary, secondary and tertiary FunctionInfo lists as three separate arrays,
        /// each read from its own FunctionLibrary member.
        /// </summary>
        internal static Tuple<string, FunctionInfo>[] PrimaryFunctionInfoEntries => FunctionLibrary.PrimaryFunctionInfoEntries;

        internal static Tuple<string, FunctionInfo>[] SecondaryFunctionInfoEntries => FunctionLibrary.SecondaryFunctionInfoEntries;

        internal static Tuple<string, FunctionInfo>[] TertiaryFunctionInfoEntries => FunctionLibrary.TertiaryFunctionInfoEntries;

        /// <summary>
        /// This public property has a different name from its source: the set it returns is
        /// FunctionLibrary.ReservedFunctionNames. F# set membership on strings uses ordinal
        /// comparison, so a name that differs only in case is not a member.
        /// </summary>
        public static FSharpSet<string> constantLastArgumentFunctions => FunctionLibrary.ReservedFunctionNames;

        /// <summary>
        /// Exposes two plain string arrays of names, primary and secondary, read from
        /// FunctionLibrary.
        /// </summary>
        internal static string[] FunctionNamesA => FunctionLibrary.NameListPrimary;

        internal static string[] FunctionNamesB => FunctionLibrary.NameListSecondary;

        /// <summary>
        /// Bridges the .NET dictionary to an F# option for callers written in F#. A null
        /// functionName makes TryGetValue throw ArgumentNullException before any lookup happens.
        /// </summary>
        public static FSharpOption<FunctionInfo> lookup(string functionName)
        {
            FunctionInfo value;
            if (table.TryGetValue(functionName, out value))
            {
                // A found entry is wrapped as Some, so F# callers can match on the FunctionInfo
                // directly.
                return FSharpOption<FunctionInfo>.Some(value);
            }
            // F# represents None as null, so this return is the "not found" case for an F# caller,
            // not a missing value.
            return null;
        }

        /// <summary>
        /// Builds metadata for a one-argument columnExists function tied to one dataset. Both
        /// halves capture the given map, so this method must be called again for each dataset. The
        /// type parameter is the map's value type, and it is threaded unchanged to
        /// CompiledSpecial.columnExists and SpecialFunctions.columnExists. The final true is passed
        /// to FunctionMetadata as is.
        /// </summary>
        public static FunctionMetadata getColumnExistsOperation<a>(FSharpMap<string, a> dataset)
        {
            // Only a 1-argument signature exists, so the resulting map has the single key 1, with
            // no defaults and no shorter forms.
            var signatures = new[]
            {
                new FunctionSignature(
                    1,
                    new ColumnExistsExpression<a>(dataset),
                    new ColumnExistsFunction<a>(dataset))
            };

            // Keys the map by argumentCount as BuildSignatureMap does, so callers can look this
            // function up by call arity in the same way as the built-in ones.
            return new FunctionMetadata("columnExists",
                                        MapModule.OfArray(
                                            signatures
                                                .Select(s => new Tuple<int, FunctionSignature>(s.argumentCount, s))
                                                .ToArray()),
                                        true);
        }

        /// <summary>
        /// The two-argument evaluators from here on share one pattern. The tuple's Item1 and Item2
        /// go in that order to the library function. The class has no fields, so the single static
        /// Instance can be shared wherever the evaluator is needed.
        /// </summary>
        internal sealed class LeftFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly LeftFunction Instance = new LeftFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funLeft(args.Item1, args.Item2);
        }

        internal sealed class RightFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly RightFunction Instance = new RightFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funRight(args.Item1, args.Item2);
        }

        internal sealed class ContainsFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly ContainsFunction Instance = new ContainsFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funContains(args.Item1, args.Item2);
        }

        internal sealed class EndsWithFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly EndsWithFunction Instance = new EndsWithFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funEndsWith(args.Item1, args.Item2);
        }

        internal sealed class StartsWithFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly StartsWithFunction Instance = new StartsWithFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funStartsWith(args.Item1, args.Item2);
        }

        /// <summary>
        /// RemoveStartFunction and RemoveEndFunction forward to separate library functions, so
        /// trimming at each end is decided entirely in FunctionsText.
        /// </summary>
        internal sealed class RemoveStartFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly RemoveStartFunction Instance = new RemoveStartFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funRemoveStart(args.Item1, args.Item2);
        }

        internal sealed class RemoveEndFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly RemoveEndFunction Instance = new RemoveEndFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funRemoveEnd(args.Item1, args.Item2);
        }

        internal sealed class SubstringCountFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly SubstringCountFunction Instance = new SubstringCountFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funSubstringCount(args.Item1, args.Item2);
        }

        internal sealed class RemoveTextFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly RemoveTextFunction Instance = new RemoveTextFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funRemoveText(args.Item1, args.Item2);
        }

        internal sealed class RemoveCharsFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly RemoveCharsFunction Instance = new RemoveCharsFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funRemoveChars(args.Item1, args.Item2);
        }

        internal sealed class KeepCharsFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly KeepCharsFunction Instance = new KeepCharsFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funKeepChars(args.Item1, args.Item2);
        }

        /// <summary>
        /// DistanceFunction and the set, word and substring wrappers after it keep the same
        /// argument order. Any asymmetry between Item1 and Item2 comes from the library function,
        /// not from this wrapper.
        /// </summary>
        internal sealed class DistanceFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly DistanceFunction Instance = new DistanceFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funDistance(args.Item1, args.Item2);
        }

        internal sealed class SetLengthFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly SetLengthFunction Instance = new SetLengthFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funSetLength(args.Item1, args.Item2);
        }

        internal sealed class SetSortFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly SetSortFunction Instance = new SetSortFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funSetSort(args.Item1, args.Item2);
        }

        internal sealed class CountWordsFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly CountWordsFunction Instance = new CountWordsFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funCountWords(args.Item1, args.Item2);
        }

        internal sealed class CommonSubstringFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly CommonSubstringFunction Instance = new CommonSubstringFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funCommonSubstring(args.Item1, args.Item2);
        }

        /// <summary>
        /// The numeric two-argument wrappers begin here. They forward to FunctionsNumber with the
        /// same pairing, Item1 first.
        /// </summary>
        internal sealed class MinFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly MinFunction Instance = new MinFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsNumber.funMin(args.Item1, args.Item2);
        }

        internal sealed class MaxFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly MaxFunction Instance = new MaxFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsNumber.funMax(args.Item1, args.Item2);
        }

        internal sealed class RoundFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly RoundFunction Instance = new RoundFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsNumber.funRound(args.Item1, args.Item2);
        }

        /// <summary>
        /// RoundXlFunction and RoundFunction forward to two different library routines. Rounding
        /// behaviour is chosen by which wrapper a table entry holds, not by any flag here.
        /// </summary>
        internal sealed class RoundXlFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly RoundXlFunction Instance = new RoundXlFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsNumber.funRoundXl(args.Item1, args.Item2);
        }

        internal sealed class PowFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly PowFunction Instance = new PowFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsNumber.funPow(args.Item1, args.Item2);
        }

        internal sealed class DivFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly DivFunction Instance = new DivFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsNumber.funDiv(args.Item1, args.Item2);
        }

        internal sealed class RemFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly RemFunction Instance = new RemFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsNumber.funRem(args.Item1, args.Item2);
        }

        internal sealed class ArctanFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly ArctanFunction Instance = new ArctanFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsNumber.funArctan(args.Item1, args.Item2);
        }

        internal sealed class MroundFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly MroundFunction Instance = new MroundFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsNumber.funMround(args.Item1, args.Item2);
        }

        /// <summary>
        /// Calls funRandBetween on every Invoke. Nothing is cached on the shared Instance, so each
        /// evaluation can produce a new value.
        /// </summary>
        internal sealed class RandBetweenFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly RandBetweenFunction Instance = new RandBetweenFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsNumber.funRandBetween(args.Item1, args.Item2);
        }

        /// <summary>
        /// The date and time two-argument wrappers forward to FunctionsDateTime, with the date cell
        /// as whatever Item1 the caller supplies.
        /// </summary>
        internal sealed class AddMonthsFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly AddMonthsFunction Instance = new AddMonthsFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsDateTime.funAddMonths(args.Item1, args.Item2);
        }

        internal sealed class AgeFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly AgeFunction Instance = new AgeFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsDateTime.funAge(args.Item1, args.Item2);
        }

        internal sealed class FormatFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly FormatFunction Instance = new FormatFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsDateTime.funFormat(args.Item1, args.Item2);
        }

        internal sealed class DateFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly DateFunction Instance = new DateFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsDateTime.funDate(args.Item1, args.Item2);
        }

        internal sealed class AgeMonthsFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly AgeMonthsFunction Instance = new AgeMonthsFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsDateTime.funAgeMonths(args.Item1, args.Item2);
        }

        internal sealed class AddYearsFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly AddYearsFunction Instance = new AddYearsFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsDateTime.funAddYears(args.Item1, args.Item2);
        }

        internal sealed class AddHoursFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly AddHoursFunction Instance = new AddHoursFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsDateTime.funAddHours(args.Item1, args.Item2);
        }

        /// <summary>
        /// The miscellaneous pair wrappers forward to FunctionsMisc, except FallbackFunction, which
        /// decides its result inline.
        /// </summary>
        internal sealed class CombinePathFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly CombinePathFunction Instance = new CombinePathFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsMisc.funCombinePath(args.Item1, args.Item2);
        }

        /// <summary>
        /// This is the only two-argument wrapper here with its own logic. An error in Item1 yields
        /// Item2 unchanged, and any non-error Item1 is returned as is. Item2 is returned even when
        /// it too is an error, so (err1, err2) gives err2. Under a Propagating adapter in any mode
        /// but DontPropagate, an error in the first argument is returned before this runs.
        /// </summary>
        internal sealed class FallbackFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly FallbackFunction Instance = new FallbackFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => args.Item1.IsError ? args.Item2 : args.Item1;
        }

        internal sealed class IfEmptyFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly IfEmptyFunction Instance = new IfEmptyFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsMisc.funIfEmpty(args.Item1, args.Item2);
        }

        internal sealed class WhenFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly WhenFunction Instance = new WhenFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsMisc.funWhen(args.Item1, args.Item2);
        }

        /// <summary>
        /// The web and encoding pair wrappers forward to FunctionsWeb, with Item2 passed as the
        /// second parameter of each library call.
        /// </summary>
        internal sealed class HashHexFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly HashHexFunction Instance = new HashHexFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsWeb.funHashhex(args.Item1, args.Item2);
        }

        internal sealed class UriEncodeFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly UriEncodeFunction Instance = new UriEncodeFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsWeb.funUriEncode(args.Item1, args.Item2);
        }

        internal sealed class UriDecodeFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly UriDecodeFunction Instance = new UriDecodeFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsWeb.funUriDecode(args.Item1, args.Item2);
        }

        internal sealed class EncodeFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly EncodeFunction Instance = new EncodeFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsWeb.funEncode(args.Item1, args.Item2);
        }

        internal sealed class DecodeFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly DecodeFunction Instance = new DecodeFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsWeb.funDecode(args.Item1, args.Item2);
        }

        internal sealed class JsonValueFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly JsonValueFunction Instance = new JsonValueFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsWeb.funJsonvalue(args.Item1, args.Item2);
        }

        internal sealed class XmlValueFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly XmlValueFunction Instance = new XmlValueFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsWeb.funXmlValue(args.Item1, args.Item2);
        }

        internal sealed class CombineUrlFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly CombineUrlFunction Instance = new CombineUrlFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsWeb.funCombineUrl(args.Item1, args.Item2);
        }

        internal sealed class HexDecodeFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly HexDecodeFunction Instance = new HexDecodeFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsWeb.funHexDecode(args.Item1, args.Item2);
        }

        internal sealed class HexEncodeFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly HexEncodeFunction Instance = new HexEncodeFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsWeb.funHexEncode(args.Item1, args.Item2);
        }

        /// <summary>
        /// The regex functions come in pairs: an evaluating wrapper over FunctionsText and a
        /// compiled one over CompiledText. Together they give one function its Cell path and its
        /// expression path.
        /// </summary>
        internal sealed class IsRegexMatchFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly IsRegexMatchFunction Instance = new IsRegexMatchFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funIsRegexMatch(args.Item1, args.Item2);
        }

        /// <summary>
        /// Derives from the two-parameter OptimizedClosures.FSharpFunc. InvokeFast, as called by
        /// CompiledBinaryPropagation, therefore reaches this Invoke with both expressions at once
        /// instead of building an intermediate one-argument closure. It only builds an expression
        /// node and evaluates nothing.
        /// </summary>
        internal sealed class IsRegexMatchCompiled : OptimizedClosures.FSharpFunc<Expression, Expression, Expression>
        {
            internal static readonly IsRegexMatchCompiled Instance = new IsRegexMatchCompiled();
            public override Expression Invoke(Expression input, Expression pattern) => CompiledText.isregexmatch(input, pattern);
        }

        internal sealed class RegexMatchFunction : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal static readonly RegexMatchFunction Instance = new RegexMatchFunction();
            public override Cell Invoke(Tuple<Cell, Cell> args) => FunctionsText.funRegexMatch(args.Item1, args.Item2);
        }

        /// <summary>
        /// Has the same two-parameter optimized form as IsRegexMatchCompiled, building the
        /// regexmatch expression.
        /// </summary>
        internal sealed class RegexMatchCompiled : OptimizedClosures.FSharpFunc<Expression, Expression, Expression>
        {
            internal static readonly RegexMatchCompiled Instance = new RegexMatchCompiled();
            public override Expression Invoke(Expression input, Expression pattern) => CompiledText.regexmatch(input, pattern);
        }

        /// <summary>
        /// Takes a three-cell tuple and passes its items in order. The parameter order matches the
        /// input, pattern and replacement order of RegexReplaceCompiled.
        /// </summary>
        internal sealed class RegexReplaceFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly RegexReplaceFunction Instance = new RegexReplaceFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funRegexReplace(args.Item1, args.Item2, args.Item3);
        }

        /// <summary>
        /// This three-parameter optimized closure is the shape that CompiledTernaryPropagation's
        /// three-argument InvokeFast call reaches directly.
        /// </summary>
        internal sealed class RegexReplaceCompiled : OptimizedClosures.FSharpFunc<Expression, Expression, Expression, Expression>
        {
            internal static readonly RegexReplaceCompiled Instance = new RegexReplaceCompiled();
            public override Expression Invoke(Expression input, Expression pattern, Expression replacement) => CompiledText.regexreplace(input, pattern, replacement);
        }

        /// <summary>
        /// Adapts a one-Cell evaluator to the Cell-array form that signatures use, with the
        /// error-propagation check in front of it. Both fields are set once in the constructor, so
        /// one instance can serve any number of calls.
        /// </summary>
        internal sealed class PropagatingUnaryFunction : FSharpFunc<Cell[], Cell>
        {
            /// <summary>
            /// evaluate receives only args[0]. Any further cells in args are seen by the error scan
            /// but never passed on.
            /// </summary>
            private readonly FSharpFunc<Cell, Cell> evaluate;
            private readonly PropagateErrorMode propagateMode;

            internal PropagatingUnaryFunction(FSharpFunc<Cell, Cell> evaluate, PropagateErrorMode propagateMode)
            {
                this.evaluate = evaluate;
                this.propagateMode = propagateMode;
            }

            /// <summary>
            /// The evaluator is wrapped in a Lazy so it runs only when no error cell is returned in
            /// its place. With DontPropagate it always runs, even if the input is an error. With
            /// PropagateFirst only args[0] is checked, and that error cell is returned as it
            /// stands. Every other mode scans all of args in order and returns the first error, so
            /// for [ok, err1, err2] the result is err1 and the evaluator is never called.
            /// </summary>
            public override Cell Invoke(Cell[] args)
            {
                // The thunk captures args by reference, so the cell it evaluates comes from the
                // same array that the checks below inspect.
                var result = LazyExtensions.Create(new LazyUnaryThunk(evaluate, args));
                if (propagateMode.IsDontPropagate)
                    return result.Value;
                if (propagateMode.IsPropagateFirst)
                    return args[0].IsError ? args[0] : result.Value;
                // ArrayModule.TryFind gives null, the F# None, when no cell matches, so the null
                // test below means no error was found. An empty args array also gives None, and
                // reading Value then fails on args[0] inside the thunk.
                var error = ArrayModule.TryFind(IsNotErrorPredicate1.Instance, args);
                return error != null ? error.Value : result.Value;
            }
        }

        /// <summary>
        /// Holds the evaluator and the whole argument array so that the Lazy can make the call
        /// later. It reads only args[0].
        /// </summary>
        internal sealed class LazyUnaryThunk : FSharpFunc<Unit, Cell>
        {
            private readonly FSharpFunc<Cell, Cell> evaluate;
            private readonly Cell[] args;

            internal LazyUnaryThunk(FSharpFunc<Cell, Cell> evaluate, Cell[] args)
            {
                this.evaluate = evaluate;
                this.args = args;
            }

            /// <summary>
            /// The unit argument carries nothing and is ignored.
            /// </summary>
            public override Cell Invoke(Unit unit) => evaluate.Invoke(args[0]);
        }

        /// <summary>
        /// Returns true exactly for error cells. Passed to TryFind, it makes the scan return the
        /// first error in the argument array.
        /// </summary>
        internal sealed class IsNotErrorPredicate1 : FSharpFunc<Cell, bool>
        {
            internal static readonly IsNotErrorPredicate1 Instance = new IsNotErrorPredicate1();
            public override bool Invoke(Cell cell) => cell.IsError;
        }

        /// <summary>
        /// This is the compiling counterpart of the pair evaluators. InvokeFast calls a
        /// two-parameter optimized Invoke directly when the builder is one, and otherwise applies
        /// it one argument at a time. The full args array, not only the two used, goes to
        /// propagate, so error handling sees every argument expression.
        /// </summary>
        internal sealed class CompiledBinaryPropagation : FSharpFunc<Expression[], Expression>
        {
            private readonly FSharpFunc<Expression, FSharpFunc<Expression, Expression>> compile;
            private readonly PropagateErrorMode propagateMode;

            internal CompiledBinaryPropagation(FSharpFunc<Expression, FSharpFunc<Expression, Expression>> compile, PropagateErrorMode propagateMode)
            {
                this.compile = compile;
                this.propagateMode = propagateMode;
            }

            public override Expression Invoke(Expression[] args) =>
                CompiledErrorPropagation.propagate(propagateMode, args, FSharpFunc<Expression, Expression>.InvokeFast(compile, args[0], args[1]));
        }

        /// <summary>
        /// This is the binary form of PropagatingUnaryFunction: the same three-way choice on the
        /// mode, with the thunk building a two-cell tuple. Example with PropagateFirst: args (ok,
        /// err) reaches the evaluator, while (err, ok) returns that err without calling it.
        /// </summary>
        internal sealed class PropagatingPairFunction : FSharpFunc<Cell[], Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell>, Cell> evaluate;
            private readonly PropagateErrorMode propagateMode;

            internal PropagatingPairFunction(FSharpFunc<Tuple<Cell, Cell>, Cell> evaluate, PropagateErrorMode propagateMode)
            {
                this.evaluate = evaluate;
                this.propagateMode = propagateMode;
            }

            public override Cell Invoke(Cell[] args)
            {
                // If args holds fewer than two cells, nothing fails until Value is read, where
                // args[1] is out of range. When an error is returned first, that read never
                // happens.
                var result = LazyExtensions.Create(new LazyPairThunk(evaluate, args));
                if (propagateMode.IsDontPropagate)
                    return result.Value;
                if (propagateMode.IsPropagateFirst)
                    return args[0].IsError ? args[0] : result.Value;
                // For any mode other than DontPropagate and PropagateFirst, every cell is scanned,
                // including cells past the two that the evaluator reads.
                var error = ArrayModule.TryFind(IsNotErrorPredicate2.Instance, args);
                return error != null ? error.Value : result.Value;
            }
        }

        /// <summary>
        /// Builds the tuple only when forced, so no Tuple is allocated on calls that return an
        /// error cell instead.
        /// </summary>
        internal sealed class LazyPairThunk : FSharpFunc<Unit, Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell>, Cell> evaluate;
            private readonly Cell[] args;

            internal LazyPairThunk(FSharpFunc<Tuple<Cell, Cell>, Cell> evaluate, Cell[] args)
            {
                this.evaluate = evaluate;
                this.args = args;
            }

            public override Cell Invoke(Unit unit) => evaluate.Invoke(new Tuple<Cell, Cell>(args[0], args[1]));
        }

        /// <summary>
        /// Has the same test as IsNotErrorPredicate1, as its own singleton for the pair adapter.
        /// </summary>
        internal sealed class IsNotErrorPredicate2 : FSharpFunc<Cell, bool>
        {
            internal static readonly IsNotErrorPredicate2 Instance = new IsNotErrorPredicate2();
            public override bool Invoke(Cell cell) => cell.IsError;
        }

        /// <summary>
        /// Matches PropagatingPairFunction step for step, with its own thunk and predicate classes.
        /// Either class wraps a two-cell evaluator with identical results.
        /// </summary>
        internal sealed class PropagatingPairFunctionB : FSharpFunc<Cell[], Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell>, Cell> evaluate;
            private readonly PropagateErrorMode propagateMode;

            internal PropagatingPairFunctionB(FSharpFunc<Tuple<Cell, Cell>, Cell> evaluate, PropagateErrorMode propagateMode)
            {
                this.evaluate = evaluate;
                this.propagateMode = propagateMode;
            }

            public override Cell Invoke(Cell[] args)
            {
                var result = LazyExtensions.Create(new LazyPairThunkB(evaluate, args));
                if (propagateMode.IsDontPropagate)
                    return result.Value;
                if (propagateMode.IsPropagateFirst)
                    return args[0].IsError ? args[0] : result.Value;
                var error = ArrayModule.TryFind(IsNotErrorPredicate3.Instance, args);
                return error != null ? error.Value : result.Value;
            }
        }

        /// <summary>
        /// Is identical to LazyPairThunk: it pairs args[0] and args[1] only when Value is read.
        /// </summary>
        internal sealed class LazyPairThunkB : FSharpFunc<Unit, Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell>, Cell> evaluate;
            private readonly Cell[] args;

            internal LazyPairThunkB(FSharpFunc<Tuple<Cell, Cell>, Cell> evaluate, Cell[] args)
            {
                this.evaluate = evaluate;
                this.args = args;
            }

            public override Cell Invoke(Unit unit) => evaluate.Invoke(new Tuple<Cell, Cell>(args[0], args[1]));
        }

        /// <summary>
        /// Has the same error test as the other numbered predicates.
        /// </summary>
        internal sealed class IsNotErrorPredicate3 : FSharpFunc<Cell, bool>
        {
            internal static readonly IsNotErrorPredicate3 Instance = new IsNotErrorPredicate3();
            public override bool Invoke(Cell cell) => cell.IsError;
        }

        /// <summary>
        /// This is the three-argument version of CompiledBinaryPropagation. InvokeFast with three
        /// expressions calls a three-parameter optimized closure such as RegexReplaceCompiled in
        /// one step. args must hold at least three expressions, or the indexing throws while the
        /// expression is being built.
        /// </summary>
        internal sealed class CompiledTernaryPropagation : FSharpFunc<Expression[], Expression>
        {
            private readonly FSharpFunc<Expression, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>> compile;
            private readonly PropagateErrorMode propagateMode;

            internal CompiledTernaryPropagation(FSharpFunc<Expression, FSharpFunc<Expression, FSharpFunc<Expression, Expression>>> compile, PropagateErrorMode propagateMode)
            {
                this.compile = compile;
                this.propagateMode = propagateMode;
            }

            public override Expression Invoke(Expression[] args) =>
                CompiledErrorPropagation.propagate(propagateMode, args, FSharpFunc<Expression, Expression>.InvokeFast(compile, args[0], args[1], args[2]));
        }

        /// <summary>
        /// This is the triple form of the propagation adapter. With the any-error scan, args (ok,
        /// ok, err) returns that err, and neither the tuple nor the evaluator call is ever made.
        /// </summary>
        internal sealed class PropagatingTripleFunction : FSharpFunc<Cell[], Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> evaluate;
            private readonly PropagateErrorMode propagateMode;

            internal PropagatingTripleFunction(FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> evaluate, PropagateErrorMode propagateMode)
            {
                this.evaluate = evaluate;
                this.propagateMode = propagateMode;
            }

            public override Cell Invoke(Cell[] args)
            {
                var result = LazyExtensions.Create(new LazyTripleThunk(evaluate, args));
                if (propagateMode.IsDontPropagate)
                    return result.Value;
                if (propagateMode.IsPropagateFirst)
                    return args[0].IsError ? args[0] : result.Value;
                var error = ArrayModule.TryFind(IsNotErrorPredicate4.Instance, args);
                return error != null ? error.Value : result.Value;
            }
        }

        /// <summary>
        /// Reads args[0] to args[2] into the tuple, but only when forced.
        /// </summary>
        internal sealed class LazyTripleThunk : FSharpFunc<Unit, Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> evaluate;
            private readonly Cell[] args;

            internal LazyTripleThunk(FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> evaluate, Cell[] args)
            {
                this.evaluate = evaluate;
                this.args = args;
            }

            public override Cell Invoke(Unit unit) => evaluate.Invoke(new Tuple<Cell, Cell, Cell>(args[0], args[1], args[2]));
        }

        /// <summary>
        /// Has the same error test as the other numbered predicates, used by the triple adapter.
        /// </summary>
        internal sealed class IsNotErrorPredicate4 : FSharpFunc<Cell, bool>
        {
            internal static readonly IsNotErrorPredicate4 Instance = new IsNotErrorPredicate4();
            public override bool Invoke(Cell cell) => cell.IsError;
        }

        /// <summary>
        /// Matches PropagatingTripleFunction step for step, with its own thunk and predicate
        /// classes.
        /// </summary>
        internal sealed class PropagatingTripleFunctionB : FSharpFunc<Cell[], Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> evaluate;
            private readonly PropagateErrorMode propagateMode;

            internal PropagatingTripleFunctionB(FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> evaluate, PropagateErrorMode propagateMode)
            {
                this.evaluate = evaluate;
                this.propagateMode = propagateMode;
            }

            public override Cell Invoke(Cell[] args)
            {
                var result = LazyExtensions.Create(new LazyTripleThunkB(evaluate, args));
                if (propagateMode.IsDontPropagate)
                    return result.Value;
                if (propagateMode.IsPropagateFirst)
                    return args[0].IsError ? args[0] : result.Value;
                var error = ArrayModule.TryFind(IsNotErrorPredicate5.Instance, args);
                return error != null ? error.Value : result.Value;
            }
        }

        /// <summary>
        /// Is identical to LazyTripleThunk.
        /// </summary>
        internal sealed class LazyTripleThunkB : FSharpFunc<Unit, Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> evaluate;
            private readonly Cell[] args;

            internal LazyTripleThunkB(FSharpFunc<Tuple<Cell, Cell, Cell>, Cell> evaluate, Cell[] args)
            {
                this.evaluate = evaluate;
                this.args = args;
            }

            public override Cell Invoke(Unit unit) => evaluate.Invoke(new Tuple<Cell, Cell, Cell>(args[0], args[1], args[2]));
        }

        /// <summary>
        /// Has the same error test, used by PropagatingTripleFunctionB.
        /// </summary>
        internal sealed class IsNotErrorPredicate5 : FSharpFunc<Cell, bool>
        {
            internal static readonly IsNotErrorPredicate5 Instance = new IsNotErrorPredicate5();
            public override bool Invoke(Cell cell) => cell.IsError;
        }

        /// <summary>
        /// This four-cell adapter takes the evaluator type that WorkdaysFunction has. Under
        /// PropagateFirst, only the first of the four cells is checked, so an error in the fourth
        /// reaches the evaluator.
        /// </summary>
        internal sealed class PropagatingQuadFunction : FSharpFunc<Cell[], Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell, Cell, Cell>, Cell> evaluate;
            private readonly PropagateErrorMode propagateMode;

            internal PropagatingQuadFunction(FSharpFunc<Tuple<Cell, Cell, Cell, Cell>, Cell> evaluate, PropagateErrorMode propagateMode)
            {
                this.evaluate = evaluate;
                this.propagateMode = propagateMode;
            }

            public override Cell Invoke(Cell[] args)
            {
                var result = LazyExtensions.Create(new LazyQuadThunk(evaluate, args));
                if (propagateMode.IsDontPropagate)
                    return result.Value;
                if (propagateMode.IsPropagateFirst)
                    return args[0].IsError ? args[0] : result.Value;
                var error = ArrayModule.TryFind(IsNotErrorPredicate6.Instance, args);
                return error != null ? error.Value : result.Value;
            }
        }

        /// <summary>
        /// Builds the four-cell tuple from args[0] through args[3] when forced. A shorter array
        /// throws at that point, not at construction.
        /// </summary>
        internal sealed class LazyQuadThunk : FSharpFunc<Unit, Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell, Cell, Cell>, Cell> evaluate;
            private readonly Cell[] args;

            internal LazyQuadThunk(FSharpFunc<Tuple<Cell, Cell, Cell, Cell>, Cell> evaluate, Cell[] args)
            {
                this.evaluate = evaluate;
                this.args = args;
            }

            public override Cell Invoke(Unit unit) => evaluate.Invoke(new Tuple<Cell, Cell, Cell, Cell>(args[0], args[1], args[2], args[3]));
        }

        /// <summary>
        /// Has the same error test, used by the four-cell adapter.
        /// </summary>
        internal sealed class IsNotErrorPredicate6 : FSharpFunc<Cell, bool>
        {
            internal static readonly IsNotErrorPredicate6 Instance = new IsNotErrorPredicate6();
            public override bool Invoke(Cell cell) => cell.IsError;
        }

        /// <summary>
        /// This five-cell adapter matches the width of PmtFunction, PvFunction, FvFunction,
        /// NperFunction, RateFunction and the two ReplaceBetween wrappers.
        /// </summary>
        internal sealed class PropagatingQuintFunction : FSharpFunc<Cell[], Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell>, Cell> evaluate;
            private readonly PropagateErrorMode propagateMode;

            internal PropagatingQuintFunction(FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell>, Cell> evaluate, PropagateErrorMode propagateMode)
            {
                this.evaluate = evaluate;
                this.propagateMode = propagateMode;
            }

            public override Cell Invoke(Cell[] args)
            {
                var result = LazyExtensions.Create(new LazyQuintThunk(evaluate, args));
                if (propagateMode.IsDontPropagate)
                    return result.Value;
                if (propagateMode.IsPropagateFirst)
                    return args[0].IsError ? args[0] : result.Value;
                var error = ArrayModule.TryFind(IsNotErrorPredicate7.Instance, args);
                return error != null ? error.Value : result.Value;
            }
        }

        /// <summary>
        /// Reads args[0] through args[4] into the tuple when forced.
        /// </summary>
        internal sealed class LazyQuintThunk : FSharpFunc<Unit, Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell>, Cell> evaluate;
            private readonly Cell[] args;

            internal LazyQuintThunk(FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell>, Cell> evaluate, Cell[] args)
            {
                this.evaluate = evaluate;
                this.args = args;
            }

            public override Cell Invoke(Unit unit) => evaluate.Invoke(new Tuple<Cell, Cell, Cell, Cell, Cell>(args[0], args[1], args[2], args[3], args[4]));
        }

        /// <summary>
        /// Has the same error test, used by the five-cell adapter.
        /// </summary>
        internal sealed class IsNotErrorPredicate7 : FSharpFunc<Cell, bool>
        {
            internal static readonly IsNotErrorPredicate7 Instance = new IsNotErrorPredicate7();
            public override bool Invoke(Cell cell) => cell.IsError;
        }

        /// <summary>
        /// This six-cell adapter, the widest here, matches IpmtFunction, PpmtFunction and
        /// CoalesceFunction.
        /// </summary>
        internal sealed class PropagatingSextFunction : FSharpFunc<Cell[], Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell, Cell>, Cell> evaluate;
            private readonly PropagateErrorMode propagateMode;

            internal PropagatingSextFunction(FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell, Cell>, Cell> evaluate, PropagateErrorMode propagateMode)
            {
                this.evaluate = evaluate;
                this.propagateMode = propagateMode;
            }

            public override Cell Invoke(Cell[] args)
            {
                var result = LazyExtensions.Create(new LazySextThunk(evaluate, args));
                if (propagateMode.IsDontPropagate)
                    return result.Value;
                if (propagateMode.IsPropagateFirst)
                    return args[0].IsError ? args[0] : result.Value;
                var error = ArrayModule.TryFind(IsNotErrorPredicate8.Instance, args);
                return error != null ? error.Value : result.Value;
            }
        }

        /// <summary>
        /// Reads args[0] through args[5] into the tuple when forced.
        /// </summary>
        internal sealed class LazySextThunk : FSharpFunc<Unit, Cell>
        {
            private readonly FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell, Cell>, Cell> evaluate;
            private readonly Cell[] args;

            internal LazySextThunk(FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell, Cell>, Cell> evaluate, Cell[] args)
            {
                this.evaluate = evaluate;
                this.args = args;
            }

            public override Cell Invoke(Unit unit) => evaluate.Invoke(new Tuple<Cell, Cell, Cell, Cell, Cell, Cell>(args[0], args[1], args[2], args[3], args[4], args[5]));
        }

        /// <summary>
        /// Has the same error test, used by the six-cell adapter.
        /// </summary>
        internal sealed class IsNotErrorPredicate8 : FSharpFunc<Cell, bool>
        {
            internal static readonly IsNotErrorPredicate8 Instance = new IsNotErrorPredicate8();
            public override bool Invoke(Cell cell) => cell.IsError;
        }

        /// <summary>
        /// This is the compiled half of columnExists. The captured dataset goes to
        /// CompiledSpecial.columnExists with the first argument expression. The mode is fixed at
        /// PropagateAny rather than taken from a table, which matches the all-argument scan in
        /// ColumnExistsFunction.
        /// </summary>
        internal sealed class ColumnExistsExpression<T> : FSharpFunc<Expression[], Expression>
        {
            private readonly FSharpMap<string, T> dataset;

            internal ColumnExistsExpression(FSharpMap<string, T> dataset)
            {
                this.dataset = dataset;
            }

            public override Expression Invoke(Expression[] args) =>
                CompiledErrorPropagation.propagate(PropagateErrorMode.PropagateAny, args, CompiledSpecial.columnExists<T>(dataset, args[0]));
        }

        /// <summary>
        /// This evaluated half has no mode field. Every call scans all args for an error first, and
        /// only when none is found does it ask SpecialFunctions.columnExists about args[0].
        /// </summary>
        internal sealed class ColumnExistsFunction<T> : FSharpFunc<Cell[], Cell>
        {
            private readonly FSharpMap<string, T> dataset;

            internal ColumnExistsFunction(FSharpMap<string, T> dataset)
            {
                this.dataset = dataset;
            }

            public override Cell Invoke(Cell[] args)
            {
                // The thunk defers the dataset lookup, so the lookup is skipped whenever any
                // argument is already an error.
                var result = LazyExtensions.Create(new ColumnExistsThunk<T>(dataset, args));
                var error = ArrayModule.TryFind(IsNotErrorPredicate9.Instance, args);
                return error != null ? error.Value : result.Value;
            }
        }

        /// <summary>
        /// Captures the same dataset as its outer function plus the argument array, and passes only
        /// args[0] on.
        /// </summary>
        internal sealed class ColumnExistsThunk<T> : FSharpFunc<Unit, Cell>
        {
            private readonly FSharpMap<string, T> dataset;
            private readonly Cell[] args;

            internal ColumnExistsThunk(FSharpMap<string, T> dataset, Cell[] args)
            {
                this.dataset = dataset;
                this.args = args;
            }

            public override Cell Invoke(Unit unit) => SpecialFunctions.columnExists<T>(dataset, args[0]);
        }

        /// <summary>
        /// Has the same error test, used by the columnExists scan.
        /// </summary>
        internal sealed class IsNotErrorPredicate9 : FSharpFunc<Cell, bool>
        {
            internal static readonly IsNotErrorPredicate9 Instance = new IsNotErrorPredicate9();
            public override bool Invoke(Cell cell) => cell.IsError;
        }

        /// <summary>
        /// Holds the mode and method for one bound function. Each Invoke builds a fresh call node,
        /// with args passed as the method's arguments in the same order.
        /// </summary>
        internal sealed class MethodCallFunction : FSharpFunc<Expression[], Expression>
        {
            private readonly PropagateErrorMode propagateMode;
            private readonly MethodInfo methodInfo;

            internal MethodCallFunction(PropagateErrorMode propagateMode, MethodInfo methodInfo)
            {
                this.propagateMode = propagateMode;
                this.methodInfo = methodInfo;
            }

            /// <summary>
            /// Expression.Call with a MethodInfo and no instance targets a static method. A count
            /// or type mismatch between args and the method's parameters raises ArgumentException
            /// here, while the tree is built, not when it runs.
            /// </summary>
            public override Expression Invoke(Expression[] args) =>
                CompiledErrorPropagation.propagate(propagateMode, args, Expression.Call(methodInfo, args));
        }

        /// <summary>
        /// Niladic evaluators take F# unit and ignore it. Each Invoke calls into the library again,
        /// so this one, TodayFunction, NowFunction and NewGuidFunction yield a fresh value per call
        /// while the shared Instance objects stay stateless.
        /// </summary>
        internal sealed class RandomFunction : FSharpFunc<Unit, Cell>
        {
            internal static readonly RandomFunction Instance = new RandomFunction();
            public override Cell Invoke(Unit unit) => FunctionsNumber.funRandom();
        }

        /// <summary>
        /// Returns the stored NumPi cell rather than computing a value.
        /// </summary>
        internal sealed class PiFunction : FSharpFunc<Unit, Cell>
        {
            internal static readonly PiFunction Instance = new PiFunction();
            public override Cell Invoke(Unit unit) => FunctionsNumber.NumPi;
        }

        /// <summary>
        /// Yields a text cell rather than Cell.Nothing, so it is a different value from what
        /// NothingFunction returns.
        /// </summary>
        internal sealed class EmptyTextFunction : FSharpFunc<Unit, Cell>
        {
            internal static readonly EmptyTextFunction Instance = new EmptyTextFunction();
            public override Cell Invoke(Unit unit) => Cell.NewText(string.Empty);
        }

        /// <summary>
        /// Environment.NewLine differs by platform, two characters on Windows and one elsewhere, so
        /// text built with it depends on the host.
        /// </summary>
        internal sealed class NewLineFunction : FSharpFunc<Unit, Cell>
        {
            internal static readonly NewLineFunction Instance = new NewLineFunction();
            public override Cell Invoke(Unit unit) => Cell.NewText(Environment.NewLine);
        }

        /// <summary>
        /// DateTime.Today is local midnight, so ToOADate gives a whole number of days. The result
        /// is stored as a decimal Number cell, not as a date value; noon on any day would carry a
        /// .5 fraction, which this never has.
        /// </summary>
        internal sealed class TodayFunction : FSharpFunc<Unit, Cell>
        {
            internal static readonly TodayFunction Instance = new TodayFunction();

            public override Cell Invoke(Unit unit)
            {
                var today = DateTime.Today;
                return Cell.NewNumber(Convert.ToDecimal(today.ToOADate()));
            }
        }

        /// <summary>
        /// Uses the same OLE Automation encoding as TodayFunction, but the local time of day is the
        /// fractional part; for example, 18:00 adds 0.75 to the day count.
        /// </summary>
        internal sealed class NowFunction : FSharpFunc<Unit, Cell>
        {
            internal static readonly NowFunction Instance = new NowFunction();

            public override Cell Invoke(Unit unit)
            {
                var now = DateTime.Now;
                return Cell.NewNumber(Convert.ToDecimal(now.ToOADate()));
            }
        }

        /// <summary>
        /// Returns the shared Cell.Nothing value rather than an empty text or an error.
        /// </summary>
        internal sealed class NothingFunction : FSharpFunc<Unit, Cell>
        {
            internal static readonly NothingFunction Instance = new NothingFunction();
            public override Cell Invoke(Unit unit) => Cell.Nothing;
        }

        internal sealed class TrueFunction : FSharpFunc<Unit, Cell>
        {
            internal static readonly TrueFunction Instance = new TrueFunction();
            public override Cell Invoke(Unit unit) => Cell.NewBoolean(true);
        }

        internal sealed class FalseFunction : FSharpFunc<Unit, Cell>
        {
            internal static readonly FalseFunction Instance = new FalseFunction();
            public override Cell Invoke(Unit unit) => Cell.NewBoolean(false);
        }

        /// <summary>
        /// Joins the domain name and the user name with a backslash. Both are read from the process
        /// environment on each call, so they describe the account running the process.
        /// </summary>
        internal sealed class UserNameFunction : FSharpFunc<Unit, Cell>
        {
            internal static readonly UserNameFunction Instance = new UserNameFunction();
            public override Cell Invoke(Unit unit) => Cell.NewText(Environment.UserDomainName + @"\" + Environment.UserName);
        }

        /// <summary>
        /// Guid.ToString() with no format gives the 36-character hyphenated form: 32 hex digits in
        /// groups of 8-4-4-4-12.
        /// </summary>
        internal sealed class NewGuidFunction : FSharpFunc<Unit, Cell>
        {
            internal static readonly NewGuidFunction Instance = new NewGuidFunction();

            public override Cell Invoke(Unit unit)
            {
                var id = Guid.NewGuid();
                return Cell.NewText(id.ToString());
            }
        }

        /// <summary>
        /// This is the compiling half for niladic method-backed functions. args is ignored and the
        /// call is built with an empty argument list. Unlike MethodCallFunction, the result is not
        /// passed through propagate.
        /// </summary>
        internal sealed class NoArgMethodCallFunction : FSharpFunc<Expression[], Expression>
        {
            private readonly MethodInfo methodInfo;

            internal NoArgMethodCallFunction(MethodInfo methodInfo)
            {
                this.methodInfo = methodInfo;
            }

            public override Expression Invoke(Expression[] args) => Expression.Call(methodInfo, Array.Empty<Expression>());
        }

        /// <summary>
        /// Lifts a niladic evaluator to the Cell-array form. args is ignored, and null is passed as
        /// the unit value, which is how F# represents unit.
        /// </summary>
        internal sealed class ThunkAdapterFunction : FSharpFunc<Cell[], Cell>
        {
            private readonly FSharpFunc<Unit, Cell> evaluate;

            internal ThunkAdapterFunction(FSharpFunc<Unit, Cell> evaluate)
            {
                this.evaluate = evaluate;
            }

            public override Cell Invoke(Cell[] args) => evaluate.Invoke(null);
        }

        /// <summary>
        /// The four-cell evaluator passes Item1 to Item4 to funWorkdays in tuple order.
        /// </summary>
        internal sealed class WorkdaysFunction : FSharpFunc<Tuple<Cell, Cell, Cell, Cell>, Cell>
        {
            internal static readonly WorkdaysFunction Instance = new WorkdaysFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell, Cell> args) => FunctionsDateTime.funWorkdays(args.Item1, args.Item2, args.Item3, args.Item4);
        }

        /// <summary>
        /// The five-cell financial wrappers forward to FunctionsNumber in tuple order. Each is
        /// reached through PropagatingQuintFunction when wrapped for a Cell array.
        /// </summary>
        internal sealed class PmtFunction : FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell>, Cell>
        {
            internal static readonly PmtFunction Instance = new PmtFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell, Cell, Cell> args) => FunctionsNumber.funPmt(args.Item1, args.Item2, args.Item3, args.Item4, args.Item5);
        }

        internal sealed class PvFunction : FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell>, Cell>
        {
            internal static readonly PvFunction Instance = new PvFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell, Cell, Cell> args) => FunctionsNumber.funPv(args.Item1, args.Item2, args.Item3, args.Item4, args.Item5);
        }

        internal sealed class FvFunction : FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell>, Cell>
        {
            internal static readonly FvFunction Instance = new FvFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell, Cell, Cell> args) => FunctionsNumber.funFv(args.Item1, args.Item2, args.Item3, args.Item4, args.Item5);
        }

        internal sealed class NperFunction : FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell>, Cell>
        {
            internal static readonly NperFunction Instance = new NperFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell, Cell, Cell> args) => FunctionsNumber.funNper(args.Item1, args.Item2, args.Item3, args.Item4, args.Item5);
        }

        internal sealed class RateFunction : FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell>, Cell>
        {
            internal static readonly RateFunction Instance = new RateFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell, Cell, Cell> args) => FunctionsNumber.funRate(args.Item1, args.Item2, args.Item3, args.Item4, args.Item5);
        }

        /// <summary>
        /// ReplaceBetweenFunction and ReplaceBetweenManyFunction take the same five cells and
        /// differ only in which FunctionsText routine they call.
        /// </summary>
        internal sealed class ReplaceBetweenFunction : FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell>, Cell>
        {
            internal static readonly ReplaceBetweenFunction Instance = new ReplaceBetweenFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell, Cell, Cell> args) => FunctionsText.funReplaceBetween(args.Item1, args.Item2, args.Item3, args.Item4, args.Item5);
        }

        internal sealed class ReplaceBetweenManyFunction : FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell>, Cell>
        {
            internal static readonly ReplaceBetweenManyFunction Instance = new ReplaceBetweenManyFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell, Cell, Cell> args) => FunctionsText.funReplaceBetweenMany(args.Item1, args.Item2, args.Item3, args.Item4, args.Item5);
        }

        /// <summary>
        /// The six-cell wrappers pass Item1 to Item6 in order, and LazySextThunk builds that tuple
        /// from args[0] through args[5].
        /// </summary>
        internal sealed class IpmtFunction : FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell, Cell>, Cell>
        {
            internal static readonly IpmtFunction Instance = new IpmtFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell, Cell, Cell, Cell> args) => FunctionsNumber.funIpmt(args.Item1, args.Item2, args.Item3, args.Item4, args.Item5, args.Item6);
        }

        internal sealed class PpmtFunction : FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell, Cell>, Cell>
        {
            internal static readonly PpmtFunction Instance = new PpmtFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell, Cell, Cell, Cell> args) => FunctionsNumber.funPpmt(args.Item1, args.Item2, args.Item3, args.Item4, args.Item5, args.Item6);
        }

        /// <summary>
        /// Always takes six cells, so a shorter call needs its missing slots filled, for example by
        /// DefaultedCellsFunction, before it reaches this evaluator.
        /// </summary>
        internal sealed class CoalesceFunction : FSharpFunc<Tuple<Cell, Cell, Cell, Cell, Cell, Cell>, Cell>
        {
            internal static readonly CoalesceFunction Instance = new CoalesceFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell, Cell, Cell, Cell> args) => FunctionsMisc.funCoalesce(args.Item1, args.Item2, args.Item3, args.Item4, args.Item5, args.Item6);
        }

        /// <summary>
        /// Pads at compile time. The caller's expressions come first and the default constants
        /// after them, and the combined array goes to the original signature's compileFunc. When
        /// args has the derived count, the padded array has exactly the original arity.
        /// </summary>
        internal sealed class DefaultedArgumentsFunction : FSharpFunc<Expression[], Expression>
        {
            private readonly FunctionSignature originalSignature;
            private readonly Expression[] defaultExpressions;

            internal DefaultedArgumentsFunction(FunctionSignature originalSignature, Expression[] defaultExpressions)
            {
                this.originalSignature = originalSignature;
                this.defaultExpressions = defaultExpressions;
            }

            /// <summary>
            /// ArrayModule.Concat returns a new array on each call, so neither args nor the shared
            /// default expressions are modified.
            /// </summary>
            public override Expression Invoke(Expression[] args) =>
                originalSignature.compileFunc.Invoke(ArrayModule.Concat(new[] { args, defaultExpressions }));
        }

        /// <summary>
        /// This is the evaluation-time counterpart, with the same order. Example: with original
        /// arity 3 and defaults [c], args [x, y] becomes [x, y, c] before evaluateFunc runs, so any
        /// error check in the original sees the default cells too.
        /// </summary>
        internal sealed class DefaultedCellsFunction : FSharpFunc<Cell[], Cell>
        {
            private readonly Cell[] defaultValues;
            private readonly FunctionSignature originalSignature;

            internal DefaultedCellsFunction(Cell[] defaultValues, FunctionSignature originalSignature)
            {
                this.defaultValues = defaultValues;
                this.originalSignature = originalSignature;
            }

            public override Cell Invoke(Cell[] args) =>
                originalSignature.evaluateFunc.Invoke(ArrayModule.Concat(new[] { args, defaultValues }));
        }

        /// <summary>
        /// The three-cell set and text wrappers start here. Each passes Item1 to Item3 in order to
        /// its FunctionsText routine.
        /// </summary>
        internal sealed class SetUnionFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly SetUnionFunction Instance = new SetUnionFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funSetUnion(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class SetDifferenceFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly SetDifferenceFunction Instance = new SetDifferenceFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funSetDifference(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class SetIntersectionFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly SetIntersectionFunction Instance = new SetIntersectionFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funSetIntersection(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class SetContainsAllFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly SetContainsAllFunction Instance = new SetContainsAllFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funSetContainsAll(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class SetContainsAnyFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly SetContainsAnyFunction Instance = new SetContainsAnyFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funSetContainsAny(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class MidFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly MidFunction Instance = new MidFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funMid(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class ReplaceFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly ReplaceFunction Instance = new ReplaceFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funReplace(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class RemoveFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly RemoveFunction Instance = new RemoveFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funRemove(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class KeepBetweenFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly KeepBetweenFunction Instance = new KeepBetweenFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funKeepBetween(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class PadStartFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly PadStartFunction Instance = new PadStartFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funPadStart(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class PadEndFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly PadEndFunction Instance = new PadEndFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funPadEnd(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class FindFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly FindFunction Instance = new FindFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funFind(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class KeepBeforeFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly KeepBeforeFunction Instance = new KeepBeforeFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funKeepBefore(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class KeepAfterFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly KeepAfterFunction Instance = new KeepAfterFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsText.funKeepAfter(args.Item1, args.Item2, args.Item3);
        }

        /// <summary>
        /// MakeDateFunction forwards its three cells to funMakeDate in tuple order.
        /// </summary>
        internal sealed class MakeDateFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly MakeDateFunction Instance = new MakeDateFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsDateTime.funMakeDate(args.Item1, args.Item2, args.Item3);
        }

        /// <summary>
        /// All three arguments arrive as already evaluated cells, so on this path both branch
        /// values exist before funIf sees them.
        /// </summary>
        internal sealed class IfFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly IfFunction Instance = new IfFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsMisc.funIf(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class MatchFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly MatchFunction Instance = new MatchFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsMisc.funMatch(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class InFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly InFunction Instance = new InFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsMisc.funIn(args.Item1, args.Item2, args.Item3);
        }

        internal sealed class PickFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly PickFunction Instance = new PickFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsMisc.funPick(args.Item1, args.Item2, args.Item3);
        }

        /// <summary>
        /// Forwards three cells to FunctionsWeb. Like the other evaluators, it is given the cells
        /// in tuple order.
        /// </summary>
        internal sealed class HmacHexFunction : FSharpFunc<Tuple<Cell, Cell, Cell>, Cell>
        {
            internal static readonly HmacHexFunction Instance = new HmacHexFunction();
            public override Cell Invoke(Tuple<Cell, Cell, Cell> args) => FunctionsWeb.funHmachex(args.Item1, args.Item2, args.Item3);
        }

        /// <summary>
        /// The one-cell wrappers from here to the end take the Cell directly, without a tuple. This
        /// is the evaluator type that PropagatingUnaryFunction wraps.
        /// </summary>
        internal sealed class LogFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly LogFunction Instance = new LogFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funLog(cell);
        }

        internal sealed class ExpFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly ExpFunction Instance = new ExpFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funExp(cell);
        }

        internal sealed class SinFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly SinFunction Instance = new SinFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funSin(cell);
        }

        internal sealed class CosFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly CosFunction Instance = new CosFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funCos(cell);
        }

        internal sealed class TanFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly TanFunction Instance = new TanFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funTan(cell);
        }

        internal sealed class AsinFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly AsinFunction Instance = new AsinFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funAsin(cell);
        }

        internal sealed class AcosFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly AcosFunction Instance = new AcosFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funAcos(cell);
        }

        internal sealed class AtanFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly AtanFunction Instance = new AtanFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funAtan(cell);
        }

        internal sealed class IsEvenFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsEvenFunction Instance = new IsEvenFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funIsEven(cell);
        }

        internal sealed class IsOddFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsOddFunction Instance = new IsOddFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funIsOdd(cell);
        }

        internal sealed class TruncateFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly TruncateFunction Instance = new TruncateFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funTruncate(cell);
        }

        internal sealed class IsIntegerFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsIntegerFunction Instance = new IsIntegerFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funIsInteger(cell);
        }

        /// <summary>
        /// The date and time one-cell wrappers forward to FunctionsDateTime, each reading a single
        /// cell.
        /// </summary>
        internal sealed class YearFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly YearFunction Instance = new YearFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funYear(cell);
        }

        internal sealed class MonthFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly MonthFunction Instance = new MonthFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funMonth(cell);
        }

        internal sealed class MonthNameFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly MonthNameFunction Instance = new MonthNameFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funMonthName(cell);
        }

        internal sealed class MonthNameLocalFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly MonthNameLocalFunction Instance = new MonthNameLocalFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funMonthNameLocal(cell);
        }

        internal sealed class DayFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly DayFunction Instance = new DayFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funDay(cell);
        }

        internal sealed class WeekDayFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly WeekDayFunction Instance = new WeekDayFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funWeekDay(cell);
        }

        internal sealed class MonthStartFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly MonthStartFunction Instance = new MonthStartFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funMonthStart(cell);
        }

        internal sealed class MonthEndFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly MonthEndFunction Instance = new MonthEndFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funMonthEnd(cell);
        }

        internal sealed class WeekStartFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly WeekStartFunction Instance = new WeekStartFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funWeekStart(cell);
        }

        internal sealed class WeekEndFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly WeekEndFunction Instance = new WeekEndFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funWeekEnd(cell);
        }

        internal sealed class YearDayFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly YearDayFunction Instance = new YearDayFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funYearDay(cell);
        }

        internal sealed class IsoWeekNumberFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsoWeekNumberFunction Instance = new IsoWeekNumberFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funIsoWeekNumber(cell);
        }

        internal sealed class WeekDayNameFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly WeekDayNameFunction Instance = new WeekDayNameFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funWeekDayName(cell);
        }

        internal sealed class FromUnixTimeFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly FromUnixTimeFunction Instance = new FromUnixTimeFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funFromUnixTime(cell);
        }

        internal sealed class ToUnixTimeFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly ToUnixTimeFunction Instance = new ToUnixTimeFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funToUnixTime(cell);
        }

        internal sealed class LocalTimeFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly LocalTimeFunction Instance = new LocalTimeFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funLocalTime(cell);
        }

        internal sealed class UtcTimeFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly UtcTimeFunction Instance = new UtcTimeFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funUtcTime(cell);
        }

        internal sealed class IsWeekendFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsWeekendFunction Instance = new IsWeekendFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funIsWeekend(cell);
        }

        internal sealed class DetectFormatFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly DetectFormatFunction Instance = new DetectFormatFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funDetectFormat(cell);
        }

        internal sealed class IsTextDateFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsTextDateFunction Instance = new IsTextDateFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funIsTextDate(cell);
        }

        internal sealed class YearQuarterFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly YearQuarterFunction Instance = new YearQuarterFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funYearQuarter(cell);
        }

        internal sealed class YearWeekFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly YearWeekFunction Instance = new YearWeekFunction();
            public override Cell Invoke(Cell cell) => FunctionsDateTime.funYearWeek(cell);
        }

        /// <summary>
        /// The miscellaneous one-cell wrappers forward to FunctionsMisc, except
        /// ContentAsTextFunction, which builds its cell inline.
        /// </summary>
        internal sealed class ErrorFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly ErrorFunction Instance = new ErrorFunction();
            public override Cell Invoke(Cell cell) => FunctionsMisc.funError(cell);
        }

        internal sealed class FileNameFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly FileNameFunction Instance = new FileNameFunction();
            public override Cell Invoke(Cell cell) => FunctionsMisc.funFileName(cell);
        }

        internal sealed class DirectoryFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly DirectoryFunction Instance = new DirectoryFunction();
            public override Cell Invoke(Cell cell) => FunctionsMisc.funDirectory(cell);
        }

        internal sealed class IsPathRootedFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsPathRootedFunction Instance = new IsPathRootedFunction();
            public override Cell Invoke(Cell cell) => FunctionsMisc.funIsPathRooted(cell);
        }

        internal sealed class FileExtensionFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly FileExtensionFunction Instance = new FileExtensionFunction();
            public override Cell Invoke(Cell cell) => FunctionsMisc.funFileExtension(cell);
        }

        internal sealed class IsEmptyFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsEmptyFunction Instance = new IsEmptyFunction();
            public override Cell Invoke(Cell cell) => FunctionsMisc.funIsEmpty(cell);
        }

        internal sealed class IsErrorFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsErrorFunction Instance = new IsErrorFunction();
            public override Cell Invoke(Cell cell) => FunctionsMisc.funIsError(cell);
        }

        internal sealed class IsNumFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsNumFunction Instance = new IsNumFunction();
            public override Cell Invoke(Cell cell) => FunctionsMisc.funIsNum(cell);
        }

        internal sealed class IsTextFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsTextFunction Instance = new IsTextFunction();
            public override Cell Invoke(Cell cell) => FunctionsMisc.funIsText(cell);
        }

        internal sealed class IsBooleanFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsBooleanFunction Instance = new IsBooleanFunction();
            public override Cell Invoke(Cell cell) => FunctionsMisc.funIsBoolean(cell);
        }

        internal sealed class IsNumericFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsNumericFunction Instance = new IsNumericFunction();
            public override Cell Invoke(Cell cell) => FunctionsMisc.funIsNumeric(cell);
        }

        /// <summary>
        /// Wraps whatever Cell.Content returns in a text cell, without going through
        /// Shared.CellText as the case and trim wrappers below do.
        /// </summary>
        internal sealed class ContentAsTextFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly ContentAsTextFunction Instance = new ContentAsTextFunction();
            public override Cell Invoke(Cell cell) => Cell.NewText(cell.Content);
        }

        internal sealed class AsNumberFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly AsNumberFunction Instance = new AsNumberFunction();
            public override Cell Invoke(Cell cell) => FunctionsMisc.funAsNumber(cell);
        }

        internal sealed class Hash128Function : FSharpFunc<Cell, Cell>
        {
            internal static readonly Hash128Function Instance = new Hash128Function();
            public override Cell Invoke(Cell cell) => FunctionsMisc.funHash128(cell);
        }

        /// <summary>
        /// IsJsonFunction and IsXmlFunction forward to FunctionsWeb and return whatever cell that
        /// library gives back.
        /// </summary>
        internal sealed class IsJsonFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsJsonFunction Instance = new IsJsonFunction();
            public override Cell Invoke(Cell cell) => FunctionsWeb.funIsJson(cell);
        }

        internal sealed class IsXmlFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsXmlFunction Instance = new IsXmlFunction();
            public override Cell Invoke(Cell cell) => FunctionsWeb.funIsXml(cell);
        }

        /// <summary>
        /// The one-cell text wrappers start here. Most forward to FunctionsText, but case changes
        /// and Trim work on Shared.CellText inline.
        /// </summary>
        internal sealed class LengthFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly LengthFunction Instance = new LengthFunction();
            public override Cell Invoke(Cell cell) => FunctionsText.funLen(cell);
        }

        /// <summary>
        /// Gets a string for any cell kind through Shared.CellText, then lowercases it with
        /// invariant culture rules. The result does not change with the current culture; for
        /// example, 'I' always becomes 'i'.
        /// </summary>
        internal sealed class LowerCaseFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly LowerCaseFunction Instance = new LowerCaseFunction();
            public override Cell Invoke(Cell cell) => Cell.NewText(Shared.CellText(cell).ToLowerInvariant());
        }

        /// <summary>
        /// Also uses invariant culture rules, so 'i' becomes 'I' whatever the current culture.
        /// </summary>
        internal sealed class UpperCaseFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly UpperCaseFunction Instance = new UpperCaseFunction();
            public override Cell Invoke(Cell cell) => Cell.NewText(Shared.CellText(cell).ToUpperInvariant());
        }

        /// <summary>
        /// String.Trim removes leading and trailing characters for which char.IsWhiteSpace is true.
        /// Unlike TrimStartFunction and TrimEndFunction, this trim is done here rather than in
        /// FunctionsText.
        /// </summary>
        internal sealed class TrimFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly TrimFunction Instance = new TrimFunction();
            public override Cell Invoke(Cell cell) => Cell.NewText(Shared.CellText(cell).Trim());
        }

        internal sealed class TrimStartFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly TrimStartFunction Instance = new TrimStartFunction();
            public override Cell Invoke(Cell cell) => FunctionsText.funTrimStart(cell);
        }

        internal sealed class TrimEndFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly TrimEndFunction Instance = new TrimEndFunction();
            public override Cell Invoke(Cell cell) => FunctionsText.funTrimEnd(cell);
        }

        internal sealed class CharFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly CharFunction Instance = new CharFunction();
            public override Cell Invoke(Cell cell) => FunctionsText.funChar(cell);
        }

        internal sealed class CompactFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly CompactFunction Instance = new CompactFunction();
            public override Cell Invoke(Cell cell) => FunctionsText.funCompact(cell);
        }

        internal sealed class MirrorFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly MirrorFunction Instance = new MirrorFunction();
            public override Cell Invoke(Cell cell) => FunctionsText.funMirror(cell);
        }

        internal sealed class ParseFloatFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly ParseFloatFunction Instance = new ParseFloatFunction();
            public override Cell Invoke(Cell cell) => FunctionsText.funParseFloat(cell);
        }

        internal sealed class ProperCaseFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly ProperCaseFunction Instance = new ProperCaseFunction();
            public override Cell Invoke(Cell cell) => FunctionsText.funProper(cell);
        }

        internal sealed class SanitizeFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly SanitizeFunction Instance = new SanitizeFunction();
            public override Cell Invoke(Cell cell) => FunctionsText.funSanitize(cell);
        }

        internal sealed class StripFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly StripFunction Instance = new StripFunction();
            public override Cell Invoke(Cell cell) => FunctionsText.funStrip(cell);
        }

        internal sealed class CodeFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly CodeFunction Instance = new CodeFunction();
            public override Cell Invoke(Cell cell) => FunctionsText.funCode(cell);
        }

        internal sealed class IsEmailFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsEmailFunction Instance = new IsEmailFunction();
            public override Cell Invoke(Cell cell) => FunctionsText.funIsEmail(cell);
        }

        internal sealed class IsUrlFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly IsUrlFunction Instance = new IsUrlFunction();
            public override Cell Invoke(Cell cell) => FunctionsText.funIsUrl(cell);
        }

        /// <summary>
        /// The one-cell numeric wrappers forward to FunctionsNumber and run through the end of the
        /// class.
        /// </summary>
        internal sealed class AbsFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly AbsFunction Instance = new AbsFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funAbs(cell);
        }

        internal sealed class SignFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly SignFunction Instance = new SignFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funSign(cell);
        }

        internal sealed class FloorFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly FloorFunction Instance = new FloorFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funFloor(cell);
        }

        internal sealed class SqrtFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly SqrtFunction Instance = new SqrtFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funSqrt(cell);
        }

        internal sealed class SquareFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly SquareFunction Instance = new SquareFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funSquare(cell);
        }

        internal sealed class CeilingFunction : FSharpFunc<Cell, Cell>
        {
            internal static readonly CeilingFunction Instance = new CeilingFunction();
            public override Cell Invoke(Cell cell) => FunctionsNumber.funCeiling(cell);
        }
    }
}
