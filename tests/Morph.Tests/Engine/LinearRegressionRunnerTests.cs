using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

public class LinearRegressionRunnerTests
{
    private static Field Compressed(string name, params Cell[] cells) => new Field(name, Compression.compressCells(CancellationToken.None, cells));

    private static Field[] Run(LinearRegressionAction action, params Field[] input)
    {
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(input) };
        return SimpleLinearRegression.Run(new EvaluationContext(null, null, CancellationToken.None, null, "test"), action);
    }

    private static decimal[] Numbers(Field[] fields, string name)
    {
        var field = new Dataset(fields).GetField(name);
        return Enumerable.Range(0, field.Length).Select(i => ((Cell.Number)field[i]).Item).ToArray();
    }

    [Fact]
    public void Extrapolation_fills_the_missing_series_value_on_the_fitted_line()
    {
        var action = new LinearRegressionAction { Category = "X", Series = "Y", Mode = LinearRegressionMode.ExtraInterpolate };

        var result = Run(action,
            Compressed("X", Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(3m), Cell.NewNumber(4m)),
            new Field("Y", new UncompressedColumn(new[] { Cell.NewNumber(2m), Cell.NewNumber(4m), Cell.Nothing, Cell.NewNumber(8m) })));

        Assert.Equal(new[] { 2m, 4m, 6m, 8m }, Numbers(result, "Y"));
    }

    [Fact]
    public void Grouped_trend_fits_each_group_on_its_own()
    {
        var action = new LinearRegressionAction { Category = "X", Series = "Y", Mode = LinearRegressionMode.LinearTrend, NewColumnName = "Trend", GroupByColumns = true, GroupColumns = new StringCollection("G") };

        var result = Run(action,
            Compressed("G", Cell.NewText("a"), Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("b")),
            Compressed("X", Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(3m), Cell.NewNumber(4m)),
            new Field("Y", new UncompressedColumn(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(10m), Cell.NewNumber(7m) })));

        Assert.Equal(new[] { 1m, 2m, 10m, 7m }, Numbers(result, "Trend"));
    }

    [Fact]
    public void A_category_value_twice_is_reported_as_duplicate()
    {
        var action = new LinearRegressionAction { Category = "X", Series = "Y", Mode = LinearRegressionMode.LinearTrend, NewColumnName = "Trend" };
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] {
            Compressed("X", Cell.NewNumber(1m), Cell.NewNumber(1m), Cell.NewNumber(2m)),
            new Field("Y", new UncompressedColumn(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(3m) })) }) };

        var result = SimpleLinearRegression.runPure(new EvaluationContext(null, null, CancellationToken.None, null, "test"), action);

        Assert.Equal(Cell.NewNumber(1m), ((SimpleLinearRegression.SimpleLinearRegressionError.DuplicateCategoryValue)result.ErrorValue).duplicatedCategory);
    }
}
