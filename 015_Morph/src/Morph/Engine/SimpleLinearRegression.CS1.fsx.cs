using System;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using Cell = Morph.FSContracts.Cell;
using ColumnBase = Morph.FSContracts.ColumnBase;
using ColumnBuilder = Morph.FSContracts.ColumnBuilder;
using ConstantColumn = Morph.FSContracts.ConstantColumn;
using Field = Morph.FSContracts.Field;
using UncompressedColumn = Morph.FSContracts.UncompressedColumn;

namespace Morph.Engine
{
    /// <summary>
    /// A module supporting execution of 'Linear Regression' type actions
    /// </summary>
    public static partial class SimpleLinearRegression
    {
        /// <summary>
        /// This wraps the constructor as an F# function so OptionModule.Map can turn an optional
        /// cell array into an optional column.
        /// </summary>
        private static readonly FSharpFunc<Cell[], ColumnBase> ToUncompressedColumn =
            FSharpFunc<Cell[], ColumnBase>.FromConverter(cells => new UncompressedColumn(cells));

        private static readonly FSharpFunc<DataPoint, FSharpOption<DefinedDataPoint>> ChooseDefinedPoint =
            FSharpFunc<DataPoint, FSharpOption<DefinedDataPoint>>.FromConverter(TryGetDefinedPoint);

        /// <summary>
        /// Returns the defined data point wrapped by the passed point, if any.
        /// </summary>
        internal static FSharpOption<DefinedDataPoint> TryGetDefinedPoint(DataPoint point)
        {
            DataPoint.Defined defined = point as DataPoint.Defined;
            if (defined != null)
            {
                return FSharpOption<DefinedDataPoint>.Some(defined.Item);
            }
            // Returning null is how F# represents None, so ArrayModule.Choose drops every point
            // that is not DataPoint.Defined.
            return null;
        }

        /// <summary>
        /// Stores a regression cell at the given index, along with the alpha and beta cells when those are requested.
        /// </summary>
        internal static void StoreRegressionCell<T>(CancellationToken token, T[] regressionCells, FSharpOption<Cell[]> alphaCells, FSharpOption<Cell[]> betaCells, Cell alphaCell, Cell betaCell, int index, T cell)
        {
            // Cancellation is checked once per cell, so a long column stops part-way through with
            // OperationCanceledException.
            token.ThrowIfCancellationRequested();
            regressionCells[index] = cell;
            // A null option means the alpha output was not requested and no array exists to write
            // into.
            if (alphaCells != null)
            {
                alphaCells.Value[index] = alphaCell;
            }
            // Beta follows the same rule: no beta array exists unless it was requested.
            if (betaCells != null)
            {
                betaCells.Value[index] = betaCell;
            }
        }

        /// <summary>
        /// Builds a result holding a trend column with the given name and the optional alpha and beta columns.
        /// </summary>
        internal static SimpleLinearRegressionResult ToTrendResult(string columnName, Tuple<FSharpOption<Cell[]>, FSharpOption<Cell[]>, Cell[]> cells)
        {
            FSharpOption<Cell[]> alphaCells = cells.Item1;
            FSharpOption<Cell[]> betaCells = cells.Item2;
            Cell[] trendCells = cells.Item3;
            // Alpha and beta arrays that are None stay None, and those columns are left out of the
            // result.
            return new SimpleLinearRegressionResult(
                RegressionColumn.NewTrendColumn(columnName, new UncompressedColumn(trendCells)),
                OptionModule.Map(ToUncompressedColumn, alphaCells),
                OptionModule.Map(ToUncompressedColumn, betaCells));
        }

        /// <summary>
        /// Builds a result holding an extrapolated column and the optional alpha and beta columns.
        /// </summary>
        internal static SimpleLinearRegressionResult ToExtrapolatedResult(Tuple<FSharpOption<Cell[]>, FSharpOption<Cell[]>, Cell[]> cells)
        {
            FSharpOption<Cell[]> alphaCells = cells.Item1;
            FSharpOption<Cell[]> betaCells = cells.Item2;
            Cell[] extrapolatedCells = cells.Item3;
            return new SimpleLinearRegressionResult(
                RegressionColumn.NewExtrapolatedColumn(new UncompressedColumn(extrapolatedCells)),
                OptionModule.Map(ToUncompressedColumn, alphaCells),
                OptionModule.Map(ToUncompressedColumn, betaCells));
        }

        /// <summary>
        /// Runs the regression on the passed data points and outputs the trend over the range of the original data set.
        /// </summary>
        internal static SimpleLinearRegressionResult ComputeTrendResult(CancellationToken token, SimpleLinearRegressionConfig config, string columnName, DataPoint[] dataPoints)
        {
            // Only defined points feed the fit. The loop below still emits one value for every
            // original point, so the output column always has dataPoints.Length rows.
            DefinedDataPoint[] definedPoints = ArrayModule.Choose(ChooseDefinedPoint, dataPoints);
            Tuple<decimal, decimal> coefficients = ComputeCoefficients(token, definedPoints);
            // ComputeCoefficients returns (alpha, beta) in that order. Swapping the items would
            // exchange the intercept and the gradient.
            decimal beta = coefficients.Item2;
            decimal alpha = coefficients.Item1;
            ColumnBuilder builder = new ColumnBuilder(dataPoints.Length);
            for (int i = 0; i < dataPoints.Length; i++)
            {
                AddPredictedCell(token, beta, alpha, builder, dataPoints[i]);
            }
            RegressionColumn trendColumn = RegressionColumn.NewTrendColumn(columnName, builder.ToColumn());
            return new SimpleLinearRegressionResult(
                trendColumn,
                ConstantColumnWhen(config._addAlphaColumn, config, alpha),
                ConstantColumnWhen(config._addBetaColumn, config, beta));
        }

        /// <summary>
        /// Runs the regression on the passed data points and outputs the trend extrapolated as specified in the configuration.
        /// </summary>
        internal static SimpleLinearRegressionResult ComputeExtrapolatedResult(CancellationToken token, SimpleLinearRegressionConfig config, DataPoint[] dataPoints)
        {
            DefinedDataPoint[] definedPoints = ArrayModule.Choose(ChooseDefinedPoint, dataPoints);
            Tuple<decimal, decimal> coefficients = ComputeCoefficients(token, definedPoints);
            decimal beta = coefficients.Item2;
            decimal alpha = coefficients.Item1;
            ColumnBuilder builder = new ColumnBuilder(dataPoints.Length);
            for (int i = 0; i < dataPoints.Length; i++)
            {
                AddFilledCell(token, config, beta, alpha, builder, dataPoints[i]);
            }
            RegressionColumn extrapolatedColumn = RegressionColumn.NewExtrapolatedColumn(builder.ToColumn());
            return new SimpleLinearRegressionResult(
                extrapolatedColumn,
                ConstantColumnWhen(config._addAlphaColumn, config, alpha),
                ConstantColumnWhen(config._addBetaColumn, config, beta));
        }

        private static FSharpOption<ColumnBase> ConstantColumnWhen(bool enabled, SimpleLinearRegressionConfig config, decimal value)
        {
            if (!enabled)
            {
                return null;
            }
            // The constant column repeats the single coefficient across config._category.Length rows,
            // for example 5 rows all holding 2.5.
            return FSharpOption<ColumnBase>.Some(new ConstantColumn(config._category.Length, Cell.NewNumber(value)));
        }

        /// <summary>
        /// Formats a cell using the format of the passed field.
        /// </summary>
        internal static string GetCellText(Field field, Cell cell)
        {
            return ContractsUtil.GetCellText(cell, field.MetaColumn.Format, null);
        }

        /// <summary>
        /// Whether there are too few points to compute a regression.
        /// </summary>
        internal static bool HasTooFewPoints(int[] indices)
        {
            // A line needs at least two points to fix both the intercept and the gradient. With
            // zero or one point the gradient is undefined.
            return ArrayModule.Length(indices) < 2;
        }

        /// <summary>
        /// Prepares the regression columns for the passed configuration and appends them as fields.
        /// </summary>
        internal static FSharpResult<Field[], SimpleLinearRegressionError> AppendColumnFields(EvaluationContext context, LinearRegressionAction action, SimpleLinearRegressionConfig config)
        {
            // The action and config are captured here so that Bind can pass only the prepared
            // columns to AppendFields.
            FSharpFunc<Tuple<Field[], Tuple<string, ColumnBase>[]>, FSharpResult<Field[], SimpleLinearRegressionError>> appendFields =
                FSharpFunc<Tuple<Field[], Tuple<string, ColumnBase>[]>, FSharpResult<Field[], SimpleLinearRegressionError>>.FromConverter(columns => AppendFields(action, config, columns));
            // AppendFields runs only when PrepareColumns returns Ok. An Error passes through
            // unchanged.
            return ResultModule.Bind(appendFields, runSimpleLinearRegression(context.CancellationToken, config));
        }

        /// <summary>
        /// Appends a field for every named column to the original fields.
        /// </summary>
        internal static FSharpResult<Field[], SimpleLinearRegressionError> AppendFields(LinearRegressionAction action, SimpleLinearRegressionConfig config, Tuple<Field[], Tuple<string, ColumnBase>[]> columns)
        {
            Field[] fields = columns.Item1;
            Tuple<string, ColumnBase>[] namedColumns = columns.Item2;
            // A null column list throws instead of producing a SimpleLinearRegressionError result.
            if (namedColumns == null)
            {
                throw new ArgumentNullException("source");
            }
            Field[] newFields = new Field[namedColumns.Length];
            for (int i = 0; i < newFields.Length; i++)
            {
                Tuple<string, ColumnBase> namedColumn = namedColumns[i];
                newFields[i] = mkOutputField(action, fields, namedColumn.Item1, namedColumn.Item2);
            }
            // The X and Y fields are reported as involved only after every result field has been
            // created.
            action.InvolvedFields(new Field[] { config._category, config._series });
            // The new fields go after the original ones, in the same order as the prepared
            // columns.
            return FSharpResult<Field[], SimpleLinearRegressionError>.NewOk(ArrayModule.Append(fields, newFields));
        }
    }
}
