/*
 * Holds the result and error types of a simple linear regression, plus the function objects that
 * carry its data from groups of rows to output columns. GroupRegression handles one group of row
 * indices: it collects that group's data points and runs a regression calculator on them, and
 * GroupErrorMapping attaches the group's context to any error. RegressionCellsBuilder takes
 * per-group (alpha, beta, cells) tuples, pairs them with their groups by position, and writes them
 * into arrays as long as the dataset through GroupCellsWriter and GroupCellsWriterStep.
 * ResultToColumns turns a finished SimpleLinearRegressionResult into a field list plus new named
 * columns. SumPointsFolder and SumPointsFolderStep add up x and y over data points, checking a
 * cancellation token before each point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.DataServices;
using System.Threading;


namespace Morph.Engine
{
    public static partial class SimpleLinearRegression
    {
        public partial class SimpleLinearRegressionError : IEquatable<SimpleLinearRegressionError>, IStructuralEquatable, IComparable<SimpleLinearRegressionError>, IComparable, IStructuralComparable
        {
            public partial class LessThanTwoDataPointsInGroup : SimpleLinearRegressionError
            {
                /// <summary>
                /// Returns the _groupCells array itself, not a copy, so a caller that changes its
                /// elements changes what this error value holds.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public Cell[] groupCells
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _groupCells;
                    }
                }
            }
            /// <summary>
            /// Error case that carries a decimal category value. Its constructor passes 3 to the
            /// base constructor, and that value is the only thing this case sends to the base type.
            /// </summary>
            [Serializable]
            [DebuggerTypeProxy(typeof(NonNumberSeriesValueDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class NonNumberSeriesValue : SimpleLinearRegressionError
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly decimal _category;
                /// <summary>
                /// Internal, so only code in this assembly can create this error case; the category
                /// is stored as given.
                /// </summary>
                [DebuggerNonUserCode]
                internal NonNumberSeriesValue(decimal category) : base(3)
                {
                    this._category = category;
                }
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
                public decimal category
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _category;
                    }
                }
            }
        }
        /// <summary>
        /// Immutable record of one regression's output: the regression column, plus alpha and beta
        /// columns that are each None when not produced. Equality and hashing cover all three
        /// fields, so two results match only if all three match.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class SimpleLinearRegressionResult : IEquatable<SimpleLinearRegressionResult>, IStructuralEquatable
        {
            /// <summary>
            /// Either a trend column or an extrapolated column; ResultToColumns checks which of the
            /// two it is to decide how the output is shaped.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal RegressionColumn _regressionColumn;
            /// <summary>
            /// None when no alpha column was produced; ResultToColumns then adds no alpha entry.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<ColumnBase> _alphaColumn;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal FSharpOption<ColumnBase> _betaColumn;
            public SimpleLinearRegressionResult(SimpleLinearRegression.RegressionColumn regressionColumn, FSharpOption<ColumnBase> alphaColumn, FSharpOption<ColumnBase> betaColumn)
            {
                _regressionColumn = regressionColumn;
                _alphaColumn = alphaColumn;
                _betaColumn = betaColumn;
            }
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public SimpleLinearRegression.RegressionColumn RegressionColumn
            {
                get
                {
                    return _regressionColumn;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public FSharpOption<ColumnBase> AlphaColumn
            {
                get
                {
                    return _alphaColumn;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public FSharpOption<ColumnBase> BetaColumn
            {
                get
                {
                    return _betaColumn;
                }
            }
            /// <summary>
            /// Formats the record by passing the PrintfFormat built from the value fp.cja returns
            /// to PrintFormatToString, then applying the resulting function to this instance.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SimpleLinearRegression.SimpleLinearRegressionResult, string>, Unit, string, string, SimpleLinearRegression.SimpleLinearRegressionResult>(fp.cja(-1604462969))).Invoke(this);
            }
            /// <summary>
            /// Mixes the field hashes in reverse order (beta, then alpha, then the regression
            /// column), starting from 0. Each step adds the field hash to the running value shifted
            /// left by 6 plus the running value shifted right by 2, then adds the constant. For
            /// example, with a beta hash of 1, the first step gives -1640531527 + (1 + 0) =
            /// -1640531526. Changing the order changes every hash, so keep it in line with whatever
            /// other code relies on these values. The int arithmetic wraps on overflow instead of
            /// throwing.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<ColumnBase>>(comp, _betaColumn) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<ColumnBase>>(comp, _alphaColumn) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (_regressionColumn.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }
            /// <summary>
            /// Uses F#'s generic equality comparer, so the default hash comes from the same
            /// per-field hashing as the comparer overload.
            /// </summary>
            public override sealed int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
            /// <summary>
            /// Compares the regression column first and stops at the first mismatch, then alpha,
            /// then beta, passing the comparer to each. Null, or an object of another type, yields
            /// false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    SimpleLinearRegression.SimpleLinearRegressionResult simpleLinearRegressionResult = obj as SimpleLinearRegression.SimpleLinearRegressionResult;
                    if (simpleLinearRegressionResult != null)
                    {
                        SimpleLinearRegression.RegressionColumn v = this._regressionColumn;
                        SimpleLinearRegression.RegressionColumn v2 = simpleLinearRegressionResult._regressionColumn;
                        if (v.Equals(v2, comp))
                        {
                            bool num = LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._alphaColumn, simpleLinearRegressionResult._alphaColumn);
                            if (num)
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this._betaColumn, simpleLinearRegressionResult._betaColumn);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }
            /// <summary>
            /// Same field order and short-circuiting as the comparer overload, but the option
            /// fields use the ER form of F# generic equality instead of a supplied comparer. A null
            /// argument gives false.
            /// </summary>
            public bool Equals(SimpleLinearRegression.SimpleLinearRegressionResult obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        bool num = this._regressionColumn.Equals(obj._regressionColumn);
                        if (num)
                        {
                            bool num2 = LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<ColumnBase>>(this._alphaColumn, obj._alphaColumn);
                            if (num2)
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<ColumnBase>>(this._betaColumn, obj._betaColumn);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }
            /// <summary>
            /// Sends any object of this type to the typed Equals; null or any other type gives
            /// false without comparing fields.
            /// </summary>
            public override sealed bool Equals(object obj)
            {
                SimpleLinearRegression.SimpleLinearRegressionResult simpleLinearRegressionResult = obj as SimpleLinearRegression.SimpleLinearRegressionResult;
                if (simpleLinearRegressionResult != null)
                {
                    return Equals(simpleLinearRegressionResult);
                }
                return false;
            }
        }
        /// <summary>
        /// Immutable record pairing a decimal X with an int I. Ordering is by X first and then by
        /// I, while equality and hashing use both fields.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class UndefinedDataPoint : IEquatable<UndefinedDataPoint>, IStructuralEquatable, IComparable<UndefinedDataPoint>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal decimal _x;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal int _i;
            public UndefinedDataPoint(decimal x, int i)
            {
                _x = x;
                _i = i;
            }
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public decimal X
            {
                get
                {
                    return _x;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public int I
            {
                get
                {
                    return _i;
                }
            }
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<SimpleLinearRegression.UndefinedDataPoint, string>, Unit, string, string, SimpleLinearRegression.UndefinedDataPoint>(fp.cja(-1604462969))).Invoke(this);
            }
            public int CompareTo(SimpleLinearRegression.UndefinedDataPoint obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int num = decimal.Compare(_x, obj._x);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        int num2 = this._i;
                        int num3 = obj._i;
                        if (num2 < num3)
                        {
                            return -1;
                        }
                        return (num2 > num3) ? 1 : 0;
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }
            /// <summary>
            /// The cast throws InvalidCastException for any object that is not an
            /// UndefinedDataPoint. A null passes the cast and compares as described in the typed
            /// overload.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((SimpleLinearRegression.UndefinedDataPoint)obj);
            }
            /// <summary>
            /// Applies the same X-then-I order as the typed CompareTo; the comparer argument is not
            /// used. As in the object overload, an argument of another type fails at the cast.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                SimpleLinearRegression.UndefinedDataPoint undefinedDataPoint = (SimpleLinearRegression.UndefinedDataPoint)obj;
                if (this != null)
                {
                    if ((SimpleLinearRegression.UndefinedDataPoint)obj != null)
                    {
                        int num = decimal.Compare(this._x, undefinedDataPoint._x);
                        if (num < 0)
                        {
                            return num;
                        }
                        if (num > 0)
                        {
                            return num;
                        }
                        int num2 = this._i;
                        int num3 = undefinedDataPoint._i;
                        if (num2 < num3)
                        {
                            return -1;
                        }
                        return (num2 > num3) ? 1 : 0;
                    }
                    return 1;
                }
                if ((SimpleLinearRegression.UndefinedDataPoint)obj != null)
                {
                    return -1;
                }
                return 0;
            }
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int num = 0;
                    num = -1640531527 + (this._i + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, this._x) + ((num << 6) + (num >> 2)));
                    return num;
                }
                return 0;
            }
            public override sealed int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    SimpleLinearRegression.UndefinedDataPoint undefinedDataPoint = obj as SimpleLinearRegression.UndefinedDataPoint;
                    if (undefinedDataPoint != null)
                    {
                        if (this._x == undefinedDataPoint._x)
                        {
                            return this._i == undefinedDataPoint._i;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }
            /// <summary>
            /// Typed equality with the same X-and-I test. A null argument gives false.
            /// </summary>
            public bool Equals(SimpleLinearRegression.UndefinedDataPoint obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (this._x == obj._x)
                        {
                            return this._i == obj._i;
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }
            public override sealed bool Equals(object obj)
            {
                SimpleLinearRegression.UndefinedDataPoint undefinedDataPoint = obj as SimpleLinearRegression.UndefinedDataPoint;
                if (undefinedDataPoint != null)
                {
                    return Equals(undefinedDataPoint);
                }
                return false;
            }
        }
        /// <summary>
        /// Curried folder for summing data points. Given the running (xSum, ySum) state, it returns
        /// a step that adds one DefinedDataPoint to that state.
        /// </summary>
        [Serializable]
        internal sealed class SumPointsFolder : FSharpFunc<Tuple<decimal, decimal>, FSharpFunc<SimpleLinearRegression.DefinedDataPoint, Tuple<decimal, decimal>>>
        {
            /// <summary>
            /// Passed on to every step so that cancellation is checked once per data point instead
            /// of once per fold.
            /// </summary>
            public CancellationToken token;
            [DebuggerNonUserCode]
            internal SumPointsFolder(CancellationToken token)
            {
                this.token = token;
            }
            /// <summary>
            /// Splits the tuple state into two decimals and closes over them in a new step object,
            /// which is created for each point.
            /// </summary>
            public override FSharpFunc<SimpleLinearRegression.DefinedDataPoint, Tuple<decimal, decimal>> Invoke(Tuple<decimal, decimal> tupledArg)
            {
                decimal item = tupledArg.Item1;
                decimal item2 = tupledArg.Item2;
                return new SumPointsFolderStep(this.token, item, item2);
            }
        }
        [Serializable]
        internal sealed class SumPointsFolderStep : FSharpFunc<SimpleLinearRegression.DefinedDataPoint, Tuple<decimal, decimal>>
        {
            public CancellationToken token;
            public decimal xSum;
            public decimal ySum;
            [DebuggerNonUserCode]
            internal SumPointsFolderStep(CancellationToken token, decimal xSum, decimal ySum)
            {
                this.token = token;
                this.xSum = xSum;
                this.ySum = ySum;
            }
            /// <summary>
            /// Checks for cancellation before adding, so a cancelled token stops the fold at the
            /// next point with OperationCanceledException. For example, state (3, 5) with a point
            /// whose x is 2 and y is 4 returns (5, 9). Decimal addition throws OverflowException if
            /// a sum goes out of range.
            /// </summary>
            public override Tuple<decimal, decimal> Invoke(SimpleLinearRegression.DefinedDataPoint dataPoint)
            {
                this.token.ThrowIfCancellationRequested();
                return new Tuple<decimal, decimal>(this.xSum + dataPoint._x, this.ySum + dataPoint._y);
            }
        }
        /// <summary>
        /// Turns a regression result into the dataset's fields together with the extra named
        /// columns to add. It depends on config._dataset and config._series.
        /// </summary>
        [Serializable]
        internal sealed class ResultToColumns : FSharpFunc<SimpleLinearRegression.SimpleLinearRegressionResult, Tuple<Field[], Tuple<string, ColumnBase>[]>>
        {
            public SimpleLinearRegression.SimpleLinearRegressionConfig config;
            [DebuggerNonUserCode]
            internal ResultToColumns(SimpleLinearRegression.SimpleLinearRegressionConfig config)
            {
                this.config = config;
            }
            /// <summary>
            /// Fills the list of new columns in a fixed order: the trend column if there is one,
            /// then alpha, then beta. The field array is either the dataset unchanged or the
            /// dataset with the series field replaced.
            /// </summary>
            public override Tuple<Field[], Tuple<string, ColumnBase>[]> Invoke(SimpleLinearRegression.SimpleLinearRegressionResult result)
            {
                List<Tuple<string, ColumnBase>> list = new List<Tuple<string, ColumnBase>>();
                SimpleLinearRegression.RegressionColumn regressionColumn = result._regressionColumn;
                SimpleLinearRegression.RegressionColumn _arg = regressionColumn;
                ColumnBase column;
                Field[] fields;
                // A trend column is added as a new named column, and the existing fields in _dataset
                // are returned unchanged.
                if (_arg is SimpleLinearRegression.RegressionColumn.TrendColumn)
                {
                    SimpleLinearRegression.RegressionColumn.TrendColumn trendColumn = (SimpleLinearRegression.RegressionColumn.TrendColumn)_arg;
                    string item = trendColumn.item1;
                    column = trendColumn.item2;
                    list.Add(new Tuple<string, ColumnBase>(item, column));
                    fields = this.config._dataset;
                }
                else
                {
                    // An extrapolated column adds no new column. It replaces the field _series inside
                    // _dataset, so the output keeps the same field list with the extrapolated values in
                    // that field's place.
                    SimpleLinearRegression.RegressionColumn.ExtrapolatedColumn extrapolatedColumn = (SimpleLinearRegression.RegressionColumn.ExtrapolatedColumn)_arg;
                    column = extrapolatedColumn.item;
                    Field field = new Field(this.config._series, column);
                    fields = DatasetModule.ReplaceFieldsIn(this.config._dataset, new Field[] { field });
                }
                Field[] item2 = fields;
                // Alpha goes in before beta, and each is added only when its option is Some, so
                // the new columns come out in the order trend, alpha, beta.
                OptionModule.Iterate<ColumnBase>(new AddAlphaColumn(list), result._alphaColumn);
                OptionModule.Iterate<ColumnBase>(new AddBetaColumn(list), result._betaColumn);
                // The list is copied into an array, so the returned columns no longer depend on
                // the list that AddAlphaColumn and AddBetaColumn wrote to.
                return new Tuple<Field[], Tuple<string, ColumnBase>[]>(item2, list.ToArray());
            }
        }
        /// <summary>
        /// Option callback that appends the alpha column to the shared list under the name fp.cja
        /// returns for its argument.
        /// </summary>
        [Serializable]
        internal sealed class AddAlphaColumn : FSharpFunc<ColumnBase, Unit>
        {
            /// <summary>
            /// This is the same list instance that ResultToColumns owns; appending here shows up in
            /// its output.
            /// </summary>
            public List<Tuple<string, ColumnBase>> newColumns;
            [DebuggerNonUserCode]
            internal AddAlphaColumn(List<Tuple<string, ColumnBase>> newColumns)
            {
                this.newColumns = newColumns;
            }
            /// <summary>
            /// Returns null, which is how F# represents the unit value.
            /// </summary>
            public override Unit Invoke(ColumnBase x)
            {
                newColumns.Add(new Tuple<string, ColumnBase>(fp.cja(-1604498774), x));
                return null;
            }
        }
        /// <summary>
        /// Option callback that appends the beta column to the shared list, in the same way as
        /// AddAlphaColumn but under the name from its own fp.cja argument.
        /// </summary>
        [Serializable]
        internal sealed class AddBetaColumn : FSharpFunc<ColumnBase, Unit>
        {
            public List<Tuple<string, ColumnBase>> newColumns;
            [DebuggerNonUserCode]
            internal AddBetaColumn(List<Tuple<string, ColumnBase>> newColumns)
            {
                this.newColumns = newColumns;
            }
            public override Unit Invoke(ColumnBase x)
            {
                newColumns.Add(new Tuple<string, ColumnBase>(fp.cja(-1604498760), x));
                return null;
            }
        }
        /// <summary>
        /// Runs the regression for one group of dataset row indices. It collects the group's data
        /// points from the category column and the series column, then applies the regression
        /// calculator, giving Ok (alpha, beta, cells) or an error tagged with the group.
        /// </summary>
        [Serializable]
        internal sealed class GroupRegression<T> : FSharpFunc<int[], FSharpResult<Tuple<decimal, decimal, T[]>, SimpleLinearRegression.SimpleLinearRegressionError>>
        {
            /// <summary>
            /// Takes the token first and then the data points; it is given this token on every
            /// call.
            /// </summary>
            public FSharpFunc<CancellationToken, FSharpFunc<SimpleLinearRegression.DataPoint[], Tuple<decimal, decimal, T[]>>> regressionCalculator;
            public CancellationToken token;
            public SimpleLinearRegression.SimpleLinearRegressionConfig config;
            /// <summary>
            /// Passed to GroupErrorMapping so that errors can name the grouping fields as well as
            /// the row indices.
            /// </summary>
            public Field[] groupFields;
            [DebuggerNonUserCode]
            internal GroupRegression(FSharpFunc<CancellationToken, FSharpFunc<SimpleLinearRegression.DataPoint[], Tuple<decimal, decimal, T[]>>> regressionCalculator, CancellationToken token, SimpleLinearRegression.SimpleLinearRegressionConfig config, Field[] groupFields)
            {
                this.regressionCalculator = regressionCalculator;
                this.token = token;
                this.config = config;
                this.groupFields = groupFields;
            }
            /// <summary>
            /// Map runs the calculator only when collection succeeded. MapError then wraps any
            /// error with the group context; since the calculator returns a plain tuple, those
            /// errors can only come from CollectDataPoints.
            /// </summary>
            public override FSharpResult<Tuple<decimal, decimal, T[]>, SimpleLinearRegression.SimpleLinearRegressionError> Invoke(int[] group)
            {
                GroupErrorMapping errorMapping = new GroupErrorMapping(this.groupFields, group);
                FSharpResult<SimpleLinearRegression.DataPoint[], SimpleLinearRegression.SimpleLinearRegressionError> result = SimpleLinearRegression.CollectDataPoints(this.token, this.config._categoryColumn, this.config._series.Column, group);
                return ResultModule.MapError<SimpleLinearRegression.SimpleLinearRegressionError, SimpleLinearRegression.SimpleLinearRegressionError, Tuple<decimal, decimal, T[]>>(errorMapping, ResultModule.Map<SimpleLinearRegression.DataPoint[], Tuple<decimal, decimal, T[]>, SimpleLinearRegression.SimpleLinearRegressionError>(this.regressionCalculator.Invoke(this.token), result));
            }
        }
        /// <summary>
        /// Error mapper that passes an error, together with the group's row indices and grouping
        /// fields, to WithGroupContext and returns the result in its place.
        /// </summary>
        [Serializable]
        internal sealed class GroupErrorMapping : FSharpFunc<SimpleLinearRegression.SimpleLinearRegressionError, SimpleLinearRegression.SimpleLinearRegressionError>
        {
            public Field[] groupFields;
            public int[] group;
            [DebuggerNonUserCode]
            internal GroupErrorMapping(Field[] groupFields, int[] group)
            {
                this.groupFields = groupFields;
                this.group = group;
            }
            public override SimpleLinearRegression.SimpleLinearRegressionError Invoke(SimpleLinearRegression.SimpleLinearRegressionError groupingError)
            {
                return SimpleLinearRegression.WithGroupContext(this.group, this.groupFields, groupingError);
            }
        }
        /// <summary>
        /// Builds output arrays as long as the whole dataset from per-group regression results.
        /// Alpha and beta arrays are made only when the config asks for them.
        /// </summary>
        [Serializable]
        internal sealed class RegressionCellsBuilder<T> : FSharpFunc<Tuple<decimal, decimal, T[]>[], Tuple<FSharpOption<Cell[]>, FSharpOption<Cell[]>, T[]>>
        {
            public CancellationToken token;
            public SimpleLinearRegression.SimpleLinearRegressionConfig config;
            public int datasetLength;
            /// <summary>
            /// Row indices for each group. Element k must match element k of the regressions array
            /// given to Invoke.
            /// </summary>
            public int[][] groups;

            [DebuggerNonUserCode]
            internal RegressionCellsBuilder(CancellationToken token, SimpleLinearRegression.SimpleLinearRegressionConfig config, int datasetLength, int[][] groups)
            {
                this.token = token;
                this.config = config;
                this.datasetLength = datasetLength;
                this.groups = groups;
            }
            /// <summary>
            /// Array.iter2 pairs regressions with groups by position and throws ArgumentException
            /// if their lengths differ. Positions that no group covers keep the default value from
            /// ZeroCreate.
            /// </summary>
            public override Tuple<FSharpOption<Cell[]>, FSharpOption<Cell[]>, T[]> Invoke(Tuple<decimal, decimal, T[]>[] regressions)
            {
                T[] regressionCells = ArrayModule.ZeroCreate<T>(this.datasetLength);
                FSharpOption<Cell[]> alphaOption;
                // The alpha array exists only when _addAlphaColumn is set and the beta array only when _addBetaColumn is
                // set. Otherwise the option is None, which F# stores as null, and nothing is
                // written for it.
                if (this.config._addAlphaColumn)
                {
                    alphaOption = FSharpOption<Cell[]>.Some(ArrayModule.ZeroCreate<Cell>(this.datasetLength));
                }
                else
                {
                    alphaOption = null;
                }
                FSharpOption<Cell[]> alphaCells = alphaOption;
                FSharpOption<Cell[]> betaOption;
                if (this.config._addBetaColumn)
                {
                    betaOption = FSharpOption<Cell[]>.Some(ArrayModule.ZeroCreate<Cell>(this.datasetLength));
                }
                else
                {
                    betaOption = null;
                }
                FSharpOption<Cell[]> betaCells = betaOption;
                ArrayModule.Iterate2<Tuple<decimal, decimal, T[]>, int[]>(new GroupCellsWriter<T>(this.token, regressionCells, alphaCells, betaCells), regressions, this.groups);
                return new Tuple<FSharpOption<Cell[]>, FSharpOption<Cell[]>, T[]>(alphaCells, betaCells, regressionCells);
            }
        }
        /// <summary>
        /// Curried writer: given one group's (alpha, beta, cells) tuple, it returns a step that
        /// takes that group's dataset indices. All groups share the three output arrays, so groups
        /// that overlap overwrite each other's positions.
        /// </summary>
        [Serializable]
        internal sealed class GroupCellsWriter<T> : FSharpFunc<Tuple<decimal, decimal, T[]>, FSharpFunc<int[], Unit>>
        {
            public CancellationToken token;
            public T[] regressionCells;
            public FSharpOption<Cell[]> alphaCells;
            public FSharpOption<Cell[]> betaCells;
            [DebuggerNonUserCode]
            internal GroupCellsWriter(CancellationToken token, T[] regressionCells, FSharpOption<Cell[]> alphaCells, FSharpOption<Cell[]> betaCells)
            {
                this.token = token;
                this.regressionCells = regressionCells;
                this.alphaCells = alphaCells;
                this.betaCells = betaCells;
            }
            /// <summary>
            /// Unpacks the tuple and captures its values, along with the shared arrays, in a new
            /// step object for each group.
            /// </summary>
            public override FSharpFunc<int[], Unit> Invoke(Tuple<decimal, decimal, T[]> tupledArg)
            {
                decimal item = tupledArg.Item1;
                decimal item2 = tupledArg.Item2;
                T[] item3 = tupledArg.Item3;
                return new GroupCellsWriterStep<T>(this.token, this.regressionCells, this.alphaCells, this.betaCells, item, item2, item3);
            }
        }
        /// <summary>
        /// Writes one group's values into the shared dataset-length arrays at that group's row
        /// indices.
        /// </summary>
        [Serializable]
        internal sealed class GroupCellsWriterStep<T> : FSharpFunc<int[], Unit>
        {
            public CancellationToken token;
            public T[] regressionCells;
            public FSharpOption<Cell[]> alphaCells;
            public FSharpOption<Cell[]> betaCells;
            public decimal alpha;
            public decimal beta;
            /// <summary>
            /// Per-row regression values for this group, in the same order as the datasetIndices
            /// given to Invoke.
            /// </summary>
            public T[] groupRegressionCells;
            [DebuggerNonUserCode]
            internal GroupCellsWriterStep(CancellationToken token, T[] regressionCells, FSharpOption<Cell[]> alphaCells, FSharpOption<Cell[]> betaCells, decimal alpha, decimal beta, T[] groupRegressionCells)
            {
                this.token = token;
                this.regressionCells = regressionCells;
                this.alphaCells = alphaCells;
                this.betaCells = betaCells;
                this.alpha = alpha;
                this.beta = beta;
                this.groupRegressionCells = groupRegressionCells;
            }
            /// <summary>
            /// The alpha and beta cells are created once per group and shared by every row in it.
            /// The indices and the group's regression cells are paired by position, so they must
            /// have the same length or Array.iter2 throws. Each index and its cell are passed to
            /// StoreRegressionCell together with the token, the shared arrays and both cells.
            /// </summary>
            public override Unit Invoke(int[] datasetIndices)
            {
                Cell cell = Cell.NewNumber(this.alpha);
                Cell cell2 = Cell.NewNumber(this.beta);
                ArrayModule.Iterate2<int, T>(FSharpFunc<int, FSharpFunc<T, Unit>>.FromConverter(i => FSharpFunc<T, Unit>.FromConverter(c => { StoreRegressionCell(token, regressionCells, alphaCells, betaCells, cell, cell2, i, c); return null; })), datasetIndices, this.groupRegressionCells);
                return null;
            }
        }
    }
}
