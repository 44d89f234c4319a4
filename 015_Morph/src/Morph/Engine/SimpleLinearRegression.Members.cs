using System;
using System.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.Engine
{
    public static partial class SimpleLinearRegression
    {
        public sealed partial class SimpleLinearRegressionConfig
        {
            internal Field[] _dataset;
            internal CompressedColumn _categoryColumn;
            internal Field _category;
            internal Field _series;
            internal bool _addAlphaColumn;
            internal bool _addBetaColumn;
            internal RegressionMode _regressionMode;
            internal GroupingMode _groupingMode;

            public SimpleLinearRegressionConfig(Field[] dataset, CompressedColumn categoryColumn, Field category, Field series, bool addAlphaColumn, bool addBetaColumn, RegressionMode regressionMode, GroupingMode groupingMode)
            {
                _dataset = dataset;
                _categoryColumn = categoryColumn;
                _category = category;
                _series = series;
                _addAlphaColumn = addAlphaColumn;
                _addBetaColumn = addBetaColumn;
                _regressionMode = regressionMode;
                _groupingMode = groupingMode;
            }
        }

        public abstract class RegressionMode : IEquatable<RegressionMode>, IStructuralEquatable
        {
            internal RegressionMode()
            {
            }

            public static RegressionMode NewCalculateTrend(string _newColumnName)
            {
                return new CalculateTrend(_newColumnName);
            }

            public static RegressionMode ExtrapolateMissingValues { get; } = new _ExtrapolateMissingValues();

            public class CalculateTrend : RegressionMode
            {
                internal readonly string _newColumnName;

                internal CalculateTrend(string _newColumnName)
                {
                    this._newColumnName = _newColumnName;
                }
            }

            internal sealed class _ExtrapolateMissingValues : RegressionMode
            {
            }

            public bool Equals(RegressionMode obj)
            {
                return obj != null && (this is CalculateTrend a ? obj is CalculateTrend b && string.Equals(a._newColumnName, b._newColumnName) : obj is _ExtrapolateMissingValues);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return Equals(obj as RegressionMode);
            }

            public sealed override bool Equals(object obj)
            {
                return Equals(obj as RegressionMode);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                return this is CalculateTrend a ? -1640531527 + (a._newColumnName?.GetHashCode() ?? 0) : 1;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
        }

        public abstract partial class RegressionColumn
        {
            public class TrendColumn : RegressionColumn
            {
                internal readonly string item1;
                internal readonly ColumnBase item2;

                internal TrendColumn(string item1, ColumnBase item2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }
            }

            public class ExtrapolatedColumn : RegressionColumn
            {
                internal readonly ColumnBase item;

                internal ExtrapolatedColumn(ColumnBase item)
                {
                    this.item = item;
                }
            }

            public bool Equals(RegressionColumn obj)
            {
                return Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this is TrendColumn a)
                    return obj is TrendColumn b && string.Equals(a.item1, b.item1) && comp.Equals(a.item2, b.item2);
                return obj is ExtrapolatedColumn c && comp.Equals(((ExtrapolatedColumn)this).item, c.item);
            }

            public sealed override bool Equals(object obj)
            {
                return Equals(obj as RegressionColumn);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                return this is TrendColumn a ? -1640531527 + comp.GetHashCode(a.item2) : 1 + comp.GetHashCode(((ExtrapolatedColumn)this).item);
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
        }

        internal static FSharpResult<SimpleLinearRegressionResult, SimpleLinearRegressionError> calculateTrend(System.Threading.CancellationToken cancellationToken, SimpleLinearRegressionConfig config, Field[] groupFields, string newColumnName)
        {
            return ResultModule.Map(FSharpFunc<Tuple<FSharpOption<Cell[]>, FSharpOption<Cell[]>, Cell[]>, SimpleLinearRegressionResult>.FromConverter(cells => ToTrendResult(newColumnName, cells)),
                run(FSharpFunc<System.Threading.CancellationToken, FSharpFunc<DataPoint[], Tuple<decimal, decimal, Cell[]>>>.FromConverter(token => FSharpFunc<DataPoint[], Tuple<decimal, decimal, Cell[]>>.FromConverter(points => ComputePredictedCells(token, points))), cancellationToken, config, groupFields));
        }

        internal static FSharpResult<SimpleLinearRegressionResult, SimpleLinearRegressionError> extrapolate(System.Threading.CancellationToken cancellationToken, SimpleLinearRegressionConfig config, Field[] groupFields)
        {
            return ResultModule.Map(FSharpFunc<Tuple<FSharpOption<Cell[]>, FSharpOption<Cell[]>, Cell[]>, SimpleLinearRegressionResult>.FromConverter(ToExtrapolatedResult),
                run(FSharpFunc<System.Threading.CancellationToken, FSharpFunc<DataPoint[], Tuple<decimal, decimal, Cell[]>>>.FromConverter(token => FSharpFunc<DataPoint[], Tuple<decimal, decimal, Cell[]>>.FromConverter(points => ComputeFilledCells(config._series, token, points))), cancellationToken, config, groupFields));
        }
    }
}
