/*
 * Computes median, percentile, variance, standard deviation and standard error over the numeric
 * cells of one selected column, either as a single result row for the whole column or as one row
 * per group of equal group-key values. Run calls runPure, which turns the action's flags and
 * parameters into a StatisticalAggregationConfig through parseConfig, maps that config to output
 * fields with ConfigEvaluation, and hands any StatisticalAggregationError to Result.failError as
 * text. For each set of rows the numeric rows are found once by selectNumbers as a
 * NumberSelectionVector, and every requested statistic reads that same selection. Per-group
 * results become compressed columns through buildColumn, and whole-column results become one-row
 * constant columns. The nested classes are tagged unions and records with structural equality,
 * hashing and ordering built from combineHash and printAny.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace Morph.Engine.Statistic {
  /// <summary>
  /// This action aggregates any statistical function on field(s) of data (e.g. median). Optionally allows grouped-by fields.
  /// </summary>
  public static partial class StatisticalAggregation {
    /// <summary>
    /// Median over a number selection: a constant selection yields its value, an empty one yields
    /// Nothing, and otherwise StatisticFunctions.median gets the list of numeric row indices. Being
    /// a static readonly field, it is built once when the class is initialised and shared by
    /// aggregateRows and aggregateAll.
    /// </summary>
    internal static readonly FSharpFunc<CancellationToken, FSharpFunc<NumberSelectionVector, FSharpFunc<ColumnBase, Cell>>> median =
      overNumbers(FuncConvert.FromFunc<CancellationToken, List<int>, ColumnBase, Cell>((token, rows, column) => StatisticFunctions.median(token, rows, column)));

    /// <summary>
    /// Formats any value with the F# "%+A" structured printer; every nested type's ToString goes
    /// through here.
    /// </summary>
    internal static string printAny<T>(T value) {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<T, string>>(new PrintfFormat<FSharpFunc<T, string>, Unit, string, string, T>("%+A")).Invoke(value);
    }

    /// <summary>
    /// Mixes a value into a running hash by adding it to the hash shifted left by 6 and right by 2,
    /// plus a fixed constant. For example, combineHash(1, 0) is -1640531527 + (0 + (64 + 0)) =
    /// -1640531463. The equality types below fold their fields through this in a fixed order, so
    /// changing the order changes every hash.
    /// </summary>
    internal static int combineHash(int hash, int value) {
      return -1640531527 + (value + ((hash << 6) + (hash >> 2)));
    }

    /// <summary>
    /// Maps an error to its case name by tag: tags 1 to 3 are the percentile range errors, and
    /// every other tag, including 0, falls to "NoAggregationsSelected".
    /// </summary>
    internal static string errorToString(StatisticalAggregationError error) {
      switch (error.Tag) {
        case 1:
          return "PercentileIncIsNotInRange";
        case 2:
          return "PercentileExcIsNotInRange";
        case 3:
          return "PercentileRankIsNotInRange";
        default:
          return "NoAggregationsSelected";
      }
    }

    /// <summary>
    /// Reads the percentile threshold as a decimal from the model's parameters and the first input,
    /// checks it against the range for the chosen mode, and stores it as a fraction. The threshold
    /// 25 becomes 0.25. A missing threshold fails the HasValue test and gives that mode's range
    /// error.
    /// </summary>
    internal static FSharpResult<FSharpOption<Percentile>, StatisticalAggregationError> parsePercentile(Model model, StatisticalAggregationAction action) {
      var threshold = action.PercentileThreshold.GetDecimalValue(model.Parameters, (action).FirstInput);
      Percentile percentile;
      switch (action.PercentileMode) {
        // Inclusive accepts the closed range 0 to 100, so both 0 and 100 are valid.
        case PercentileMode.Inclusive:
          if (threshold.HasValue && threshold.Value >= 0M && threshold.Value <= 100M) {
            percentile = new Percentile(threshold.Value / 100M, PercentileType.Inclusive);
            return FSharpResult<FSharpOption<Percentile>, StatisticalAggregationError>.NewOk(FSharpOption<Percentile>.Some(percentile));
          }
          return FSharpResult<FSharpOption<Percentile>, StatisticalAggregationError>.NewError(StatisticalAggregationError.PercentileIncIsNotInRange);
        // Exclusive accepts only the open range, so 0 and 100 are rejected and give
        // PercentileExcIsNotInRange.
        case PercentileMode.Exclusive:
          if (threshold.HasValue && threshold.Value > 0M && threshold.Value < 100M) {
            percentile = new Percentile(threshold.Value / 100M, PercentileType.Exclusive);
            return FSharpResult<FSharpOption<Percentile>, StatisticalAggregationError>.NewOk(FSharpOption<Percentile>.Some(percentile));
          }
          return FSharpResult<FSharpOption<Percentile>, StatisticalAggregationError>.NewError(StatisticalAggregationError.PercentileExcIsNotInRange);
        // Nearest rank rejects 0 but accepts 100.
        case PercentileMode.NearestRank:
          if (threshold.HasValue && threshold.Value > 0M && threshold.Value <= 100M) {
            percentile = new Percentile(threshold.Value / 100M, PercentileType.NearestRank);
            return FSharpResult<FSharpOption<Percentile>, StatisticalAggregationError>.NewOk(FSharpOption<Percentile>.Some(percentile));
          }
          return FSharpResult<FSharpOption<Percentile>, StatisticalAggregationError>.NewError(StatisticalAggregationError.PercentileRankIsNotInRange);
        default:
          // Any other PercentileMode value goes to Helper.systemfail.
          return Helper.systemfail<FSharpResult<FSharpOption<Percentile>, StatisticalAggregationError>>("impossible case");
      }
    }

    /// <summary>
    /// When the percentile flag is off this succeeds with null, which is how F# represents None for
    /// an option, so the config gets no percentile and no range check is made.
    /// </summary>
    internal static FSharpResult<FSharpOption<Percentile>, StatisticalAggregationError> tryGetPercentile(Model model, StatisticalAggregationAction action) {
      if (action.Percentile) {
        return parsePercentile(model, action);
      }
      return FSharpResult<FSharpOption<Percentile>, StatisticalAggregationError>.NewOk(null);
    }

    /// <summary>
    /// Validates the action before any data is touched. At least one of the five statistics must be
    /// selected, or NoAggregationsSelected is returned. The sampling type is translated, and then a
    /// percentile error, if any, is propagated unchanged through ResultModule.Map. Only on success
    /// does buildConfig run.
    /// </summary>
    internal static FSharpResult<StatisticalAggregationConfig, StatisticalAggregationError> parseConfig(Model model, StatisticalAggregationAction action) {
      if (!action.Variance && !action.Percentile && !action.Median && !action.StandardDeviation && !action.StandardError) {
        return FSharpResult<StatisticalAggregationConfig, StatisticalAggregationError>.NewError(StatisticalAggregationError.NoAggregationsSelected);
      }
      // Column and group fields are both looked up in the first input's dataset.
      var fields = ((action).FirstInput).Dataset.Fields;
      SamplingType samplingType;
      switch (action.SamplingType) {
        case StatisticalSamplingType.Sample:
          samplingType = SamplingType.Sample;
          break;
        case StatisticalSamplingType.Population:
          samplingType = SamplingType.Population;
          break;
        default:
          samplingType = Helper.systemfail<SamplingType>("impossible case");
          break;
      }
      // A single sampling type is shared by variance, standard deviation and standard error; they
      // cannot differ within one config.
      var selectedSamplingType = samplingType;
      return ResultModule.Map<FSharpOption<Percentile>, StatisticalAggregationConfig, StatisticalAggregationError>(
        FuncConvert.FromFunc<FSharpOption<Percentile>, StatisticalAggregationConfig>(percentile => buildConfig(action, fields, selectedSamplingType, percentile)),
        tryGetPercentile(model, action));
    }

    /// <summary>
    /// Builds the config from the action's flags. Each enabled spread statistic carries
    /// Some(samplingType), while a disabled one carries null (None), which the aggregation code
    /// reads as "skip".
    /// </summary>
    internal static StatisticalAggregationConfig buildConfig(StatisticalAggregationAction action, Field[] fields, SamplingType samplingType, FSharpOption<Percentile> percentile) {
      var field = DatasetModule.TrySelectField(action.ColumnName, fields);
      var addMedian = action.Median;
      var addVariance = action.Variance ? FSharpOption<SamplingType>.Some(samplingType) : null;
      var addStandardDeviation = action.StandardDeviation ? FSharpOption<SamplingType>.Some(samplingType) : null;
      var addStandardError = action.StandardError ? FSharpOption<SamplingType>.Some(samplingType) : null;
      GroupMode groupMode;
      // An empty group-column list means the whole column is aggregated into one row; any group
      // columns switch to Grouped with the fields found by TrySelectFields.
      if (action.GroupColumns.Count > 0) {
        groupMode = GroupMode.NewGrouped(DatasetModule.TrySelectFields(action.GroupColumns, fields));
      } else {
        groupMode = GroupMode.NotGrouped;
      }
      return new StatisticalAggregationConfig(field, addMedian, addVariance, addStandardDeviation, addStandardError, percentile, groupMode);
    }

    /// <summary>
    /// Finds which rows of the whole column hold numbers. A zero-length column gives Empty. A
    /// constant column gives Constant(value, column.Length) when its constant is a number, and
    /// Empty otherwise. A compressed column is scanned cell by cell, checking for cancellation on
    /// each row. Any other column type goes to Helper.systemfail.
    /// </summary>
    internal static NumberSelectionVector selectNumbers(CancellationToken token, ColumnBase column) {
      if (column.Length == 0) {
        return NumberSelectionVector.Empty;
      }
      var constantColumn = column as ConstantColumn;
      if (constantColumn != null) {
        var number = constantColumn.Constant as Cell.Number;
        if (number != null) {
          return NumberSelectionVector.NewConstant(number.Item, column.Length);
        }
        return NumberSelectionVector.Empty;
      }
      var compressedColumn = column as CompressedColumn;
      if (compressedColumn == null) {
        return Helper.systemfail<NumberSelectionVector>("no such column type");
      }
      // Collects the indices of numeric cells, so cells [3, "a", 5] give NotEmpty [0, 2]. If no
      // cell is numeric, the result is Empty rather than NotEmpty with an empty list, which lets
      // the statistics rely on NotEmpty always having at least one index.
      var list = new List<int>();
      for (var i = 0; i < column.Length; i++) {
        token.ThrowIfCancellationRequested();
        if (column.GetItem(i).IsNumber) {
          list.Add(i);
        }
      }
      if (list.Count == 0) {
        return NumberSelectionVector.Empty;
      }
      return NumberSelectionVector.NewNotEmpty(list);
    }

    /// <summary>
    /// Same as the whole-column overload, but restricted to the given rows, as used for one group.
    /// The kept entries are the original row indices, not positions in rows, so rows [4, 7, 9] with
    /// only row 7 numeric give NotEmpty [7]. For a constant numeric column the count is
    /// rows.Length, not the column length.
    /// </summary>
    internal static NumberSelectionVector selectNumbers(CancellationToken token, int[] rows, ColumnBase column) {
      if (column.Length == 0) {
        return NumberSelectionVector.Empty;
      }
      var constantColumn = column as ConstantColumn;
      if (constantColumn != null) {
        var number = constantColumn.Constant as Cell.Number;
        if (number != null) {
          return NumberSelectionVector.NewConstant(number.Item, rows.Length);
        }
        return NumberSelectionVector.Empty;
      }
      var compressedColumn = column as CompressedColumn;
      if (compressedColumn == null) {
        return Helper.systemfail<NumberSelectionVector>("no such column type");
      }
      var list = new List<int>();
      for (var i = 0; i < rows.Length; i++) {
        token.ThrowIfCancellationRequested();
        var row = rows[i];
        if (column.GetItem(row).IsNumber) {
          list.Add(row);
        }
      }
      if (list.Count == 0) {
        return NumberSelectionVector.Empty;
      }
      return NumberSelectionVector.NewNotEmpty(list);
    }

    /// <summary>
    /// Shared dispatch for statistics whose result on all-equal values is that value itself. A
    /// Constant selection returns its value with no call to the statistic, Empty returns Nothing,
    /// and NotEmpty passes the argument, the numeric row indices and the column to the curried
    /// statistic.
    /// </summary>
    internal static Cell applyToNumbers<TArg, TColumn>(FSharpFunc<TArg, FSharpFunc<List<int>, FSharpFunc<TColumn, Cell>>> statistic, TArg arg, NumberSelectionVector numbers, TColumn column) {
      var constant = numbers as NumberSelectionVector.Constant;
      if (constant != null) {
        return Cell.NewNumber(constant.item1);
      }
      var notEmpty = numbers as NumberSelectionVector.NotEmpty;
      if (notEmpty == null) {
        return Cell.Nothing;
      }
      return FSharpFunc<TArg, List<int>>.InvokeFast<TColumn, Cell>(statistic, arg, notEmpty._vector, column);
    }

    /// <summary>
    /// Lifts a statistic over row-index lists into one over NumberSelectionVector through
    /// applyToNumbers. This is used for the median and for the inclusive and nearest-rank
    /// percentiles, but not for the exclusive percentile, whose constant case needs a rank check.
    /// </summary>
    internal static FSharpFunc<CancellationToken, FSharpFunc<NumberSelectionVector, FSharpFunc<ColumnBase, Cell>>> overNumbers(FSharpFunc<CancellationToken, FSharpFunc<List<int>, FSharpFunc<ColumnBase, Cell>>> statistic) {
      return FuncConvert.FromFunc<CancellationToken, NumberSelectionVector, ColumnBase, Cell>((token, numbers, column) => applyToNumbers(statistic, token, numbers, column));
    }

    /// <summary>
    /// Invokes a curried three-argument statistic with the token, the selection and the column in a
    /// single call.
    /// </summary>
    internal static Cell applyStatistic(FSharpFunc<CancellationToken, FSharpFunc<NumberSelectionVector, FSharpFunc<ColumnBase, Cell>>> statistic, CancellationToken token, NumberSelectionVector numbers, ColumnBase column) {
      return FSharpFunc<CancellationToken, NumberSelectionVector>.InvokeFast<ColumnBase, Cell>(statistic, token, numbers, column);
    }

    /// <summary>
    /// Builds an inclusive percentile statistic for a fractional percentile such as 0.25.
    /// </summary>
    internal static FSharpFunc<CancellationToken, FSharpFunc<NumberSelectionVector, FSharpFunc<ColumnBase, Cell>>> percentileInclusive(decimal percentile) {
      return overNumbers(FuncConvert.FromFunc<CancellationToken, List<int>, ColumnBase, Cell>((token, rows, column) => StatisticFunctions.percentileInc(percentile, token, rows, column)));
    }

    /// <summary>
    /// Builds a nearest-rank percentile statistic for a fractional percentile.
    /// </summary>
    internal static FSharpFunc<CancellationToken, FSharpFunc<NumberSelectionVector, FSharpFunc<ColumnBase, Cell>>> percentileNearestRank(decimal percentile) {
      return overNumbers(FuncConvert.FromFunc<CancellationToken, List<int>, ColumnBase, Cell>((token, rows, column) => StatisticFunctions.percentileNearestRank(percentile, token, rows, column)));
    }

    /// <summary>
    /// Builds the error cell for an exclusive percentile that cannot be placed. The %M format
    /// prints the decimal, so it shows the fraction as stored, such as 0.9, not 90.
    /// </summary>
    internal static Cell percentileTooSmall(decimal percentile) {
      return Cell.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<decimal, string>>(new PrintfFormat<FSharpFunc<decimal, string>, Unit, string, string, decimal>("The sample size is too small to find the (exclusive) percentile value, given percentile value equals %M.")).Invoke(percentile));
    }

    /// <summary>
    /// Unlike the other percentiles, this can fail even with numbers present. The constant case
    /// checks the rank itself, and the general case turns a None result from
    /// StatisticFunctions.percentileExc into the too-small error.
    /// </summary>
    internal static Cell percentileExclusive(decimal percentile, CancellationToken token, NumberSelectionVector numbers, ColumnBase column) {
      var constant = numbers as NumberSelectionVector.Constant;
      if (constant != null) {
        // For a constant selection the exclusive rank position is percentile * (count + 1) - 1 and
        // must lie within 0..count-1, as in percentileExc. With 0.25 and 3 values it is
        // 0.25 * 4 - 1 = 0, the smallest value; with 0.9 and 4 values it is 3.5, which reports the
        // too-small error. Since every value is equal the constant itself is the answer.
        var rank = percentile * (Convert.ToDecimal(constant.item2) + 1M) - 1M;
        if (rank >= 0M && rank <= Convert.ToDecimal(constant.item2) - 1M) {
          return Cell.NewNumber(constant.item1);
        }
        return percentileTooSmall(percentile);
      }
      var notEmpty = numbers as NumberSelectionVector.NotEmpty;
      if (notEmpty == null) {
        return Cell.Nothing;
      }
      var result = StatisticFunctions.percentileExc(percentile, token, notEmpty._vector, column);
      return result == null ? percentileTooSmall(percentile) : result.Value;
    }

    /// <summary>
    /// Population variance: all-equal values vary by nothing, so a Constant selection gives 0
    /// without calling StatisticFunctions.
    /// </summary>
    internal static Cell variancePopulation(CancellationToken token, NumberSelectionVector numbers, ColumnBase column) {
      if (numbers is NumberSelectionVector.Constant) {
        return Cell.NewNumber(0M);
      }
      var notEmpty = numbers as NumberSelectionVector.NotEmpty;
      if (notEmpty == null) {
        return Cell.Nothing;
      }
      return Cell.NewNumber(StatisticFunctions.variancePopulation(token, notEmpty._vector, column));
    }

    /// <summary>
    /// Sample variance: a constant selection with a count of 0 or 1 gives the error cell, while two
    /// or more equal values give 0. In the general case, a None result from
    /// StatisticFunctions.varianceSample is reported with the same message.
    /// </summary>
    internal static Cell varianceSample(CancellationToken token, NumberSelectionVector numbers, ColumnBase column) {
      const string noValues = "There are no values in the group to calculate the variance of. Consider disabling Group By.";
      var constant = numbers as NumberSelectionVector.Constant;
      if (constant != null) {
        if (constant.item2 <= 1) {
          return Cell.NewError(noValues);
        }
        return Cell.NewNumber(0M);
      }
      var notEmpty = numbers as NumberSelectionVector.NotEmpty;
      if (notEmpty == null) {
        return Cell.Nothing;
      }
      var result = StatisticFunctions.varianceSample(token, notEmpty._vector, column);
      return result == null ? Cell.NewError(noValues) : Cell.NewNumber(result.Value);
    }

    /// <summary>
    /// Population standard deviation is the square root of the population variance, computed
    /// through double and converted back to decimal. A variance of 4 gives 2, but the value passes
    /// through double precision.
    /// </summary>
    internal static Cell standardDeviationPopulation(CancellationToken token, NumberSelectionVector numbers, ColumnBase column) {
      if (numbers is NumberSelectionVector.Constant) {
        return Cell.NewNumber(0M);
      }
      var notEmpty = numbers as NumberSelectionVector.NotEmpty;
      if (notEmpty == null) {
        return Cell.Nothing;
      }
      return Cell.NewNumber(Convert.ToDecimal(Math.Sqrt(Convert.ToDouble(StatisticFunctions.variancePopulation(token, notEmpty._vector, column)))));
    }

    /// <summary>
    /// Follows the same rules as varianceSample: a constant count of at most 1 is an error, equal
    /// values give 0, and a None from StatisticFunctions is reported as the error message.
    /// </summary>
    internal static Cell standardDeviationSample(CancellationToken token, NumberSelectionVector numbers, ColumnBase column) {
      const string noValues = "There are no values in the group to calculate the standard deviation of. Consider disabling Group By.";
      var constant = numbers as NumberSelectionVector.Constant;
      if (constant != null) {
        if (constant.item2 <= 1) {
          return Cell.NewError(noValues);
        }
        return Cell.NewNumber(0M);
      }
      var notEmpty = numbers as NumberSelectionVector.NotEmpty;
      if (notEmpty == null) {
        return Cell.Nothing;
      }
      var result = StatisticFunctions.standardDeviationSample(token, notEmpty._vector, column);
      return result == null ? Cell.NewError(noValues) : Cell.NewNumber(result.Value);
    }

    /// <summary>
    /// Population standard error: a constant selection gives 0, an empty one gives Nothing, and
    /// otherwise the decimal from StatisticFunctions.standardErrorPopulation is used.
    /// </summary>
    internal static Cell standardErrorPopulation(CancellationToken token, NumberSelectionVector numbers, ColumnBase column) {
      if (numbers is NumberSelectionVector.Constant) {
        return Cell.NewNumber(0M);
      }
      var notEmpty = numbers as NumberSelectionVector.NotEmpty;
      if (notEmpty == null) {
        return Cell.Nothing;
      }
      return Cell.NewNumber(StatisticFunctions.standardErrorPopulation(token, notEmpty._vector, column));
    }

    /// <summary>
    /// Sample standard error, with the same count rule and None handling as the other sample
    /// statistics.
    /// </summary>
    internal static Cell standardErrorSample(CancellationToken token, NumberSelectionVector numbers, ColumnBase column) {
      const string noValues = "There are no values in the group to calculate the standard error of. Consider disabling Group By.";
      var constant = numbers as NumberSelectionVector.Constant;
      if (constant != null) {
        if (constant.item2 <= 1) {
          return Cell.NewError(noValues);
        }
        return Cell.NewNumber(0M);
      }
      var notEmpty = numbers as NumberSelectionVector.NotEmpty;
      if (notEmpty == null) {
        return Cell.Nothing;
      }
      var result = StatisticFunctions.standardErrorSample(token, notEmpty._vector, column);
      return result == null ? Cell.NewError(noValues) : Cell.NewNumber(result.Value);
    }

    /// <summary>
    /// Dispatches on the sampling type: Population picks the population formula, and every other
    /// value uses the sample formula.
    /// </summary>
    internal static Cell computeVariance(SamplingType samplingType, CancellationToken token, NumberSelectionVector numbers, ColumnBase column) {
      if (samplingType.IsPopulation) {
        return variancePopulation(token, numbers, column);
      }
      return varianceSample(token, numbers, column);
    }

    /// <summary>
    /// Same dispatch as computeVariance, for the standard deviation.
    /// </summary>
    internal static Cell computeStandardDeviation(SamplingType samplingType, CancellationToken token, NumberSelectionVector numbers, ColumnBase column) {
      if (samplingType.IsPopulation) {
        return standardDeviationPopulation(token, numbers, column);
      }
      return standardDeviationSample(token, numbers, column);
    }

    /// <summary>
    /// Same dispatch as computeVariance, for the standard error.
    /// </summary>
    internal static Cell computeStandardError(SamplingType samplingType, CancellationToken token, NumberSelectionVector numbers, ColumnBase column) {
      if (samplingType.IsPopulation) {
        return standardErrorPopulation(token, numbers, column);
      }
      return standardErrorSample(token, numbers, column);
    }

    /// <summary>
    /// Chooses the percentile routine by type. Exclusive and NearestRank are tested explicitly, and
    /// anything else is treated as Inclusive. The value is the fraction stored by parsePercentile.
    /// </summary>
    internal static Cell computePercentile(Percentile percentile, CancellationToken token, NumberSelectionVector numbers, ColumnBase column) {
      if (percentile.Type.IsExclusive) {
        return percentileExclusive(percentile.Value, token, numbers, column);
      }
      if (percentile.Type.IsNearestRank) {
        return applyStatistic(percentileNearestRank(percentile.Value), token, numbers, column);
      }
      return applyStatistic(percentileInclusive(percentile.Value), token, numbers, column);
    }

    /// <summary>
    /// Turns one result per group into a compressed column with one row per group. Vocabulary slot
    /// 0 is reserved for Nothing, result i is stored in slot i + 1, and the index vector maps row i
    /// to i + 1. For 3 results the vocabulary has 4 entries and the indexes are [1, 2, 3]. No
    /// results give ConstantColumn.empty.
    /// </summary>
    internal static ColumnBase buildColumn<T>(T[] results, Func<T, Cell> resultFn) {
      if (results.Length == 0) {
        return ConstantColumn.empty;
      }
      var vocabulary = new Cell[results.Length + 1];
      vocabulary[0] = Cell.Nothing;
      var indexes = ColumnVector.init(true, vocabulary.Length - 1, results.Length, FuncConvert.FromFunc<int, int>(i => i + 1));
      var hasNothing = false;
      for (var i = 0; i < results.Length; i++) {
        var cell = resultFn(results[i]);
        // Records whether any result cell equals Nothing, under F# generic equality, and passes
        // that to DeduplicateVocabulary together with the vocabulary and indexes.
        hasNothing = hasNothing || cell.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer);
        vocabulary[i + 1] = cell;
      }
      return CompressedColumn.DeduplicateVocabulary(vocabulary, indexes, hasNothing, true);
    }

    /// <summary>
    /// Computes all requested statistics for one group's rows. The numeric selection is built once
    /// and shared by every statistic. A statistic not enabled in the config gets Nothing, so every
    /// result has all five cells.
    /// </summary>
    internal static StatisticalAggregationResult aggregateRows(CancellationToken token, StatisticalAggregationConfig config, int[] rows) {
      var column = config.Field.Column;
      var numbers = selectNumbers(token, rows, column);
      var medianCell = config.AddMedian ? applyStatistic(median, token, numbers, column) : Cell.Nothing;
      return new StatisticalAggregationResult(
        config.AddVariance == null ? Cell.Nothing : computeVariance(config.AddVariance.Value, token, numbers, column),
        config.AddStandardDeviation == null ? Cell.Nothing : computeStandardDeviation(config.AddStandardDeviation.Value, token, numbers, column),
        config.AddStandardError == null ? Cell.Nothing : computeStandardError(config.AddStandardError.Value, token, numbers, column),
        medianCell,
        config.AddPercentile == null ? Cell.Nothing : computePercentile(config.AddPercentile.Value, token, numbers, column));
    }

    /// <summary>
    /// Splits rows into groups by the compressed columns of the given fields. With zero rows it
    /// makes no groups and skips the grouping call. Each group is aggregated in parallel; the
    /// parallel map keeps group order, so results[i] belongs to groups[i].
    /// </summary>
    internal static Tuple<Field[], List<Tuple<string, ColumnBase>>> aggregateGrouped(CancellationToken token, Field[] fields, StatisticalAggregationConfig config) {
      var rowCount = config.Field.Length;
      var groups = rowCount == 0 ? new int[0][] : Morph.DataServices.RowGrouping.groupColumns(rowCount, token, FieldModule.selectCompressedColumns(fields));
      var results = ArrayModule.Parallel.Map(FuncConvert.FromFunc<int[], StatisticalAggregationResult>(rows => aggregateRows(token, config, rows)), groups);
      // Takes each group's first row as its representative; this relies on every group holding at
      // least one row. SelectRows then picks those rows from the fields to give one key row per
      // group.
      var firstRows = ArrayModule.Map(FuncConvert.FromFunc<int[], int>(rows => rows[0]), groups);
      var groupFields = DatasetModule.SelectRows(firstRows, token, fields);
      var resultColumns = new List<Tuple<string, ColumnBase>>();
      // Result columns are always appended in this order: median, percentile, standard deviation,
      // standard error, variance. Only the statistics enabled in the config are added, and each
      // column has one row per group.
      if (config.AddMedian) {
        resultColumns.Add(new Tuple<string, ColumnBase>(fp.cja(-1604495840), buildColumn(results, result => result.Median)));
      }
      if (config.AddPercentile != null) {
        resultColumns.Add(new Tuple<string, ColumnBase>(fp.cja(-1604496195), buildColumn(results, result => result.Percentile)));
      }
      if (config.AddStandardDeviation != null) {
        resultColumns.Add(new Tuple<string, ColumnBase>(fp.cja(-1604496054), buildColumn(results, result => result.StandardDeviation)));
      }
      if (config.AddStandardError != null) {
        resultColumns.Add(new Tuple<string, ColumnBase>(fp.cja(-1604496030), buildColumn(results, result => result.StandardError)));
      }
      if (config.AddVariance != null) {
        resultColumns.Add(new Tuple<string, ColumnBase>(fp.cja(-1604496002), buildColumn(results, result => result.Variance)));
      }
      return new Tuple<Field[], List<Tuple<string, ColumnBase>>>(groupFields, resultColumns);
    }

    /// <summary>
    /// Aggregates the whole column into at most one row, which is zero rows for an empty column.
    /// The same statistics are returned as constant columns, in the same order as aggregateGrouped.
    /// The empty T array stands for the absent group-key fields in the returned pair.
    /// </summary>
    internal static Tuple<T[], List<Tuple<string, ColumnBase>>> aggregateAll<T>(CancellationToken token, StatisticalAggregationConfig config) {
      var resultColumns = new List<Tuple<string, ColumnBase>>();
      var column = config.Field.Column;
      // The length is 1 for any non-empty column, even if none of its cells is numeric; that row
      // then holds Nothing or the statistic's error cell.
      var length = column.Length > 0 ? 1 : 0;
      var numbers = selectNumbers(token, column);
      if (config.AddMedian) {
        var cell = applyStatistic(median, token, numbers, column);
        resultColumns.Add(new Tuple<string, ColumnBase>(fp.cja(-1604495840), new ConstantColumn(length, cell)));
      }
      if (config.AddPercentile != null) {
        var cell = computePercentile(config.AddPercentile.Value, token, numbers, column);
        resultColumns.Add(new Tuple<string, ColumnBase>(fp.cja(-1604496195), new ConstantColumn(length, cell)));
      }
      if (config.AddStandardDeviation != null) {
        var cell = computeStandardDeviation(config.AddStandardDeviation.Value, token, numbers, column);
        resultColumns.Add(new Tuple<string, ColumnBase>(fp.cja(-1604496054), new ConstantColumn(length, cell)));
      }
      if (config.AddStandardError != null) {
        var cell = computeStandardError(config.AddStandardError.Value, token, numbers, column);
        resultColumns.Add(new Tuple<string, ColumnBase>(fp.cja(-1604496030), new ConstantColumn(length, cell)));
      }
      if (config.AddVariance != null) {
        var cell = computeVariance(config.AddVariance.Value, token, numbers, column);
        resultColumns.Add(new Tuple<string, ColumnBase>(fp.cja(-1604496002), new ConstantColumn(length, cell)));
      }
      return new Tuple<T[], List<Tuple<string, ColumnBase>>>(new T[0], resultColumns);
    }

    /// <summary>
    /// The name comes from resultColumn.Item1, which goes through Utils.UniqueColumnName together with the
    /// existing fields before the field is created.
    /// </summary>
    internal static Field newResultField(StatisticalAggregationAction action, Field[] fields, Tuple<string, ColumnBase> resultColumn) {
      var name = Utils.UniqueColumnName(resultColumn.Item1, fields);
      return action.NewField(name, resultColumn.Item2, null, null, null);
    }

    /// <summary>
    /// Parses the config and, only on success, applies ConfigEvaluation to it. A
    /// StatisticalAggregationError from parseConfig is returned untouched, and no data is read.
    /// </summary>
    public static FSharpResult<Field[], StatisticalAggregationError> runPure(EvaluationContext context, StatisticalAggregationAction action) {
      return ResultModule.Map<StatisticalAggregationConfig, Field[], StatisticalAggregationError>(new ConfigEvaluation(context, action), parseConfig(context.Model, action));
    }

    public static Field[] Run(EvaluationContext context, StatisticalAggregationAction action) {
      // Renders any error to its case name with errorToString and passes it, with the runPure
      // result, to Result.failError to get the output fields.
      return Result.failError<StatisticalAggregationError, Field[]>(FuncConvert.FromFunc<StatisticalAggregationError, string>(errorToString), runPure(context, action));
    }

    [Serializable]
    internal sealed partial class ConfigEvaluation : FSharpFunc<StatisticalAggregationConfig, Field[]> {
      /// <summary>
      /// Holds the context and action that runPure captures so that this function object can be
      /// applied to the parsed config by ResultModule.Map.
      /// </summary>
      public EvaluationContext context;
      public StatisticalAggregationAction action;
      internal ConfigEvaluation(EvaluationContext context, StatisticalAggregationAction action) {
        this.context = context;
        this.action = action;
      }
    }

    /// <summary>
    /// Union for whether rows are grouped: NotGrouped (tag 0) is a single shared instance, and
    /// Grouped (tag 1) carries the group fields. Equality and hashing compare the tag first, then
    /// the field arrays structurally.
    /// </summary>
    [Serializable]
    public abstract class GroupMode : IEquatable<GroupMode>, IStructuralEquatable {
      internal static readonly GroupMode notGrouped = new _NotGrouped();
      internal GroupMode() {
      }
      public static GroupMode NotGrouped {
        get {
          return notGrouped;
        }
      }
      public bool IsNotGrouped {
        get {
          return this is _NotGrouped;
        }
      }
      public static GroupMode NewGrouped(Field[] _groupFields) {
        return new Grouped(_groupFields);
      }
      public bool IsGrouped {
        get {
          return this is Grouped;
        }
      }
      public int Tag {
        get {
          return this is Grouped ? 1 : 0;
        }
      }
      public override string ToString() {
        return printAny(this);
      }
      /// <summary>
      /// NotGrouped hashes to its tag 0. Grouped mixes tag 1 with the structural hash of its field
      /// array, so two Grouped values with equal fields hash the same.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        var grouped = this as Grouped;
        if (grouped != null) {
          return combineHash(1, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Field[]>(comp, grouped._groupFields));
        }
        return Tag;
      }
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// A tag mismatch is checked before the cast to Grouped, so the cast can only run when both
      /// values are Grouped.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        var other = obj as GroupMode;
        if (other == null || Tag != other.Tag) {
          return false;
        }
        var grouped = this as Grouped;
        if (grouped != null) {
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Field[]>(comp, grouped._groupFields, ((Grouped)other)._groupFields);
        }
        return true;
      }
      /// <summary>
      /// Same as the comparer overload, but uses F# generic equality for the field arrays instead
      /// of a supplied comparer.
      /// </summary>
      public bool Equals(GroupMode obj) {
        if (obj == null || Tag != obj.Tag) {
          return false;
        }
        var grouped = this as Grouped;
        if (grouped != null) {
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Field[]>(grouped._groupFields, ((Grouped)obj)._groupFields);
        }
        return true;
      }
      public sealed override bool Equals(object obj) {
        var groupMode = obj as GroupMode;
        if (groupMode != null) {
          return Equals(groupMode);
        }
        return false;
      }
      [Serializable]
      public class Grouped : GroupMode {
        internal readonly Field[] _groupFields;
        internal Grouped(Field[] groupFields) {
          _groupFields = groupFields;
        }
        public Field[] groupFields {
          get {
            return _groupFields;
          }
        }
      }
      [Serializable]
      internal sealed class _NotGrouped : GroupMode {
        internal _NotGrouped() {
        }
      }
    }

    /// <summary>
    /// Result of selectNumbers. Empty (tag 0) means no numeric cells. NotEmpty (tag 1) holds the
    /// row indices of numeric cells and is only built with at least one index. Constant (tag 2)
    /// holds a single value and how many rows carry it. Every statistic branches on these three
    /// cases.
    /// </summary>
    [Serializable]
    public abstract class NumberSelectionVector : IEquatable<NumberSelectionVector>, IStructuralEquatable {
      internal static readonly NumberSelectionVector empty = new _Empty();
      internal NumberSelectionVector() {
      }
      public static NumberSelectionVector Empty {
        get {
          return empty;
        }
      }
      public bool IsEmpty {
        get {
          return this is _Empty;
        }
      }
      public static NumberSelectionVector NewNotEmpty(List<int> _vector) {
        return new NotEmpty(_vector);
      }
      public bool IsNotEmpty {
        get {
          return this is NotEmpty;
        }
      }
      public static NumberSelectionVector NewConstant(decimal item1, int item2) {
        return new Constant(item1, item2);
      }
      public bool IsConstant {
        get {
          return this is Constant;
        }
      }
      public int Tag {
        get {
          if (this is Constant) {
            return 2;
          }
          if (this is NotEmpty) {
            return 1;
          }
          return 0;
        }
      }
      public override string ToString() {
        return printAny(this);
      }
      /// <summary>
      /// Empty hashes to its tag 0. NotEmpty mixes 1 with the hash of its index list. Constant
      /// mixes 2 with its count and then its value.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        var notEmpty = this as NotEmpty;
        if (notEmpty != null) {
          return combineHash(1, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<List<int>>(comp, notEmpty._vector));
        }
        var constant = this as Constant;
        if (constant != null) {
          var hash = combineHash(2, constant.item2);
          return combineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, constant.item1));
        }
        return Tag;
      }
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Constant cases are equal only when both value and count match, so Constant(5, 2) differs
      /// from Constant(5, 3).
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        var other = obj as NumberSelectionVector;
        if (other == null || Tag != other.Tag) {
          return false;
        }
        var notEmpty = this as NotEmpty;
        if (notEmpty != null) {
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<List<int>>(comp, notEmpty._vector, ((NotEmpty)other)._vector);
        }
        var constant = this as Constant;
        if (constant != null) {
          var otherConstant = (Constant)other;
          return constant.item1 == otherConstant.item1 && constant.item2 == otherConstant.item2;
        }
        return true;
      }
      public bool Equals(NumberSelectionVector obj) {
        if (obj == null || Tag != obj.Tag) {
          return false;
        }
        var notEmpty = this as NotEmpty;
        if (notEmpty != null) {
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<List<int>>(notEmpty._vector, ((NotEmpty)obj)._vector);
        }
        var constant = this as Constant;
        if (constant != null) {
          var otherConstant = (Constant)obj;
          return constant.item1 == otherConstant.item1 && constant.item2 == otherConstant.item2;
        }
        return true;
      }
      public sealed override bool Equals(object obj) {
        var vector = obj as NumberSelectionVector;
        if (vector != null) {
          return Equals(vector);
        }
        return false;
      }
      /// <summary>
      /// The value shared by every selected row is item1, and the number of such rows is item2; the
      /// sample statistics read item2 to reject counts of 1 or less.
      /// </summary>
      [Serializable]
      public class Constant : NumberSelectionVector {
        internal readonly decimal item1;
        internal readonly int item2;
        internal Constant(decimal item1, int item2) {
          this.item1 = item1;
          this.item2 = item2;
        }
        public decimal Item1 {
          get {
            return item1;
          }
        }
        public int Item2 {
          get {
            return item2;
          }
        }
      }
      /// <summary>
      /// The list holds row indices into the column, not the numbers themselves; the statistics
      /// read values through the column.
      /// </summary>
      [Serializable]
      public class NotEmpty : NumberSelectionVector {
        internal readonly List<int> _vector;
        internal NotEmpty(List<int> vector) {
          _vector = vector;
        }
        public List<int> vector {
          get {
            return _vector;
          }
        }
      }
      /// <summary>
      /// Only the shared instance in the static field is used through the Empty property.
      /// </summary>
      [Serializable]
      internal sealed class _Empty : NumberSelectionVector {
        internal _Empty() {
        }
      }
    }

    /// <summary>
    /// A percentile as a fraction in the range 0 to 1, as stored by parsePercentile, together with
    /// its type. Ordering compares the value first and breaks ties by type tag, so 0.25 Exclusive
    /// comes after 0.25 Inclusive.
    /// </summary>
    [Serializable]
    public sealed class Percentile : IEquatable<Percentile>, IStructuralEquatable, IComparable<Percentile>, IComparable, IStructuralComparable {
      internal decimal value;
      internal PercentileType type;
      public Percentile(decimal value, PercentileType type) {
        this.value = value;
        this.type = type;
      }
      public decimal Value {
        get {
          return value;
        }
      }
      public PercentileType Type {
        get {
          return type;
        }
      }
      public override string ToString() {
        return printAny(this);
      }
      /// <summary>
      /// A null argument compares as smaller, so any Percentile sorts after null.
      /// </summary>
      public int CompareTo(Percentile obj) {
        if (obj == null) {
          return 1;
        }
        var result = decimal.Compare(value, obj.value);
        if (result != 0) {
          return result;
        }
        return type.CompareTo(obj.type, LanguagePrimitives.GenericComparer);
      }
      public int CompareTo(object obj) {
        return CompareTo((Percentile)obj);
      }
      /// <summary>
      /// The cast throws for an object of another type, while null casts to null and returns 1.
      /// </summary>
      public int CompareTo(object obj, IComparer comp) {
        var other = (Percentile)obj;
        if (other == null) {
          return 1;
        }
        var result = decimal.Compare(value, other.value);
        if (result != 0) {
          return result;
        }
        return type.CompareTo(other.type, comp);
      }
      /// <summary>
      /// Hashes the type's hash first, then mixes in the value's hash.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        var hash = combineHash(0, type.GetHashCode(comp));
        return combineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, value));
      }
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      public bool Equals(object obj, IEqualityComparer comp) {
        var other = obj as Percentile;
        if (other == null) {
          return false;
        }
        return value == other.value && type.Equals(other.type, comp);
      }
      public bool Equals(Percentile obj) {
        if (obj == null) {
          return false;
        }
        return value == obj.value && type.Equals(obj.type);
      }
      public sealed override bool Equals(object obj) {
        var percentile = obj as Percentile;
        if (percentile != null) {
          return Equals(percentile);
        }
        return false;
      }
    }

    /// <summary>
    /// Three-case enumeration with tags Inclusive 0, Exclusive 1 and NearestRank 2. Equality,
    /// hashing and ordering all use the tag alone.
    /// </summary>
    [Serializable]
    public sealed class PercentileType : IEquatable<PercentileType>, IStructuralEquatable, IComparable<PercentileType>, IComparable, IStructuralComparable {
      internal readonly int _tag;
      internal static readonly PercentileType inclusive = new PercentileType(0);
      internal static readonly PercentileType exclusive = new PercentileType(1);
      internal static readonly PercentileType nearestRank = new PercentileType(2);
      internal PercentileType(int tag) {
        _tag = tag;
      }
      public static PercentileType Inclusive {
        get {
          return inclusive;
        }
      }
      public bool IsInclusive {
        get {
          return Tag == 0;
        }
      }
      public static PercentileType Exclusive {
        get {
          return exclusive;
        }
      }
      public bool IsExclusive {
        get {
          return Tag == 1;
        }
      }
      public static PercentileType NearestRank {
        get {
          return nearestRank;
        }
      }
      public bool IsNearestRank {
        get {
          return Tag == 2;
        }
      }
      public int Tag {
        get {
          return _tag;
        }
      }
      public override string ToString() {
        return printAny(this);
      }
      /// <summary>
      /// Ordering is the tag difference, so Inclusive before Exclusive gives -1, and Inclusive
      /// before NearestRank gives -2.
      /// </summary>
      public int CompareTo(PercentileType obj) {
        if (obj == null) {
          return 1;
        }
        return _tag - obj._tag;
      }
      public int CompareTo(object obj) {
        return CompareTo((PercentileType)obj);
      }
      /// <summary>
      /// The comparer argument is ignored; the comparison is the same tag difference.
      /// </summary>
      public int CompareTo(object obj, IComparer comp) {
        return CompareTo((PercentileType)obj);
      }
      public int GetHashCode(IEqualityComparer comp) {
        return _tag;
      }
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      public bool Equals(object obj, IEqualityComparer comp) {
        var other = obj as PercentileType;
        return other != null && _tag == other._tag;
      }
      public bool Equals(PercentileType obj) {
        return obj != null && _tag == obj._tag;
      }
      public sealed override bool Equals(object obj) {
        var percentileType = obj as PercentileType;
        if (percentileType != null) {
          return Equals(percentileType);
        }
        return false;
      }
    }

    /// <summary>
    /// Two-case enumeration with tags Sample 0 and Population 1. Equality, hashing and ordering use
    /// only the tag, so the shared static instances and any other instance with the same tag are
    /// equal.
    /// </summary>
    [Serializable]
    public sealed class SamplingType : IEquatable<SamplingType>, IStructuralEquatable, IComparable<SamplingType>, IComparable, IStructuralComparable {
      internal readonly int _tag;
      internal static readonly SamplingType sample = new SamplingType(0);
      internal static readonly SamplingType population = new SamplingType(1);
      internal SamplingType(int tag) {
        _tag = tag;
      }
      public static SamplingType Sample {
        get {
          return sample;
        }
      }
      public bool IsSample {
        get {
          return Tag == 0;
        }
      }
      public static SamplingType Population {
        get {
          return population;
        }
      }
      public bool IsPopulation {
        get {
          return Tag == 1;
        }
      }
      public int Tag {
        get {
          return _tag;
        }
      }
      public override string ToString() {
        return printAny(this);
      }
      /// <summary>
      /// A null argument returns 1; otherwise the tag difference decides, so Sample sorts before
      /// Population.
      /// </summary>
      public int CompareTo(SamplingType obj) {
        if (obj == null) {
          return 1;
        }
        return _tag - obj._tag;
      }
      public int CompareTo(object obj) {
        return CompareTo((SamplingType)obj);
      }
      public int CompareTo(object obj, IComparer comp) {
        return CompareTo((SamplingType)obj);
      }
      public int GetHashCode(IEqualityComparer comp) {
        return _tag;
      }
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      public bool Equals(object obj, IEqualityComparer comp) {
        var other = obj as SamplingType;
        return other != null && _tag == other._tag;
      }
      public bool Equals(SamplingType obj) {
        return obj != null && _tag == obj._tag;
      }
      public sealed override bool Equals(object obj) {
        var samplingType = obj as SamplingType;
        if (samplingType != null) {
          return Equals(samplingType);
        }
        return false;
      }
    }

    /// <summary>
    /// Parsed settings for one run: the column's field, whether to add the median, and for
    /// variance, standard deviation and standard error a sampling type when enabled or null when
    /// not. It also holds the optional percentile and the grouping mode.
    /// </summary>
    [Serializable]
    public sealed class StatisticalAggregationConfig : IEquatable<StatisticalAggregationConfig>, IStructuralEquatable {
      internal Field field;
      internal bool addMedian;
      internal FSharpOption<SamplingType> addVariance;
      internal FSharpOption<SamplingType> addStandardDeviation;
      internal FSharpOption<SamplingType> addStandardError;
      internal FSharpOption<Percentile> addPercentile;
      internal GroupMode groupMode;
      public StatisticalAggregationConfig(Field field, bool addMedian, FSharpOption<SamplingType> addVariance, FSharpOption<SamplingType> addStandardDeviation, FSharpOption<SamplingType> addStandardError, FSharpOption<Percentile> addPercentile, GroupMode groupMode) {
        this.field = field;
        this.addMedian = addMedian;
        this.addVariance = addVariance;
        this.addStandardDeviation = addStandardDeviation;
        this.addStandardError = addStandardError;
        this.addPercentile = addPercentile;
        this.groupMode = groupMode;
      }
      public Field Field {
        get {
          return this.field;
        }
      }
      public bool AddMedian {
        get {
          return addMedian;
        }
      }
      public FSharpOption<SamplingType> AddVariance {
        get {
          return addVariance;
        }
      }
      public FSharpOption<SamplingType> AddStandardDeviation {
        get {
          return addStandardDeviation;
        }
      }
      public FSharpOption<SamplingType> AddStandardError {
        get {
          return addStandardError;
        }
      }
      public FSharpOption<Percentile> AddPercentile {
        get {
          return addPercentile;
        }
      }
      public GroupMode GroupMode {
        get {
          return groupMode;
        }
      }
      public override string ToString() {
        return printAny(this);
      }
      /// <summary>
      /// Fields are folded in reverse order of declaration, starting from groupMode and ending with
      /// field. The Boolean addMedian contributes 1 or 0.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        var hash = combineHash(0, groupMode.GetHashCode(comp));
        hash = combineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Percentile>>(comp, addPercentile));
        hash = combineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<SamplingType>>(comp, addStandardError));
        hash = combineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<SamplingType>>(comp, addStandardDeviation));
        hash = combineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<SamplingType>>(comp, addVariance));
        hash = combineHash(hash, addMedian ? 1 : 0);
        return combineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Field>(comp, field));
      }
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Compares every field, using the supplied comparer for the field and options but
      /// GroupMode's own comparer overload for the grouping.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        var other = obj as StatisticalAggregationConfig;
        if (other == null) {
          return false;
        }
        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Field>(comp, field, other.field)
          && addMedian == other.addMedian
          && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<SamplingType>>(comp, addVariance, other.addVariance)
          && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<SamplingType>>(comp, addStandardDeviation, other.addStandardDeviation)
          && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<SamplingType>>(comp, addStandardError, other.addStandardError)
          && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<Percentile>>(comp, addPercentile, other.addPercentile)
          && groupMode.Equals(other.groupMode, comp);
      }
      /// <summary>
      /// Same field-by-field comparison with F# generic equality in place of a supplied comparer.
      /// </summary>
      public bool Equals(StatisticalAggregationConfig obj) {
        if (obj == null) {
          return false;
        }
        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Field>(field, obj.field)
          && addMedian == obj.addMedian
          && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<SamplingType>>(addVariance, obj.addVariance)
          && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<SamplingType>>(addStandardDeviation, obj.addStandardDeviation)
          && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<SamplingType>>(addStandardError, obj.addStandardError)
          && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<Percentile>>(addPercentile, obj.addPercentile)
          && groupMode.Equals(obj.groupMode);
      }
      public sealed override bool Equals(object obj) {
        var config = obj as StatisticalAggregationConfig;
        if (config != null) {
          return Equals(config);
        }
        return false;
      }
    }

    /// <summary>
    /// Four validation failures from parseConfig, by tag: 0 means no statistic selected, and 1 to 3
    /// are the inclusive, exclusive and nearest-rank threshold range errors. errorToString depends
    /// on these tag numbers.
    /// </summary>
    [Serializable]
    public sealed class StatisticalAggregationError : IEquatable<StatisticalAggregationError>, IStructuralEquatable, IComparable<StatisticalAggregationError>, IComparable, IStructuralComparable {
      internal readonly int _tag;
      internal static readonly StatisticalAggregationError noAggregationsSelected = new StatisticalAggregationError(0);
      internal static readonly StatisticalAggregationError percentileIncIsNotInRange = new StatisticalAggregationError(1);
      internal static readonly StatisticalAggregationError percentileExcIsNotInRange = new StatisticalAggregationError(2);
      internal static readonly StatisticalAggregationError percentileRankIsNotInRange = new StatisticalAggregationError(3);
      internal StatisticalAggregationError(int tag) {
        _tag = tag;
      }
      public static StatisticalAggregationError NoAggregationsSelected {
        get {
          return noAggregationsSelected;
        }
      }
      public bool IsNoAggregationsSelected {
        get {
          return Tag == 0;
        }
      }
      public static StatisticalAggregationError PercentileIncIsNotInRange {
        get {
          return percentileIncIsNotInRange;
        }
      }
      public bool IsPercentileIncIsNotInRange {
        get {
          return Tag == 1;
        }
      }
      public static StatisticalAggregationError PercentileExcIsNotInRange {
        get {
          return percentileExcIsNotInRange;
        }
      }
      public bool IsPercentileExcIsNotInRange {
        get {
          return Tag == 2;
        }
      }
      public static StatisticalAggregationError PercentileRankIsNotInRange {
        get {
          return percentileRankIsNotInRange;
        }
      }
      public bool IsPercentileRankIsNotInRange {
        get {
          return Tag == 3;
        }
      }
      public int Tag {
        get {
          return _tag;
        }
      }
      public override string ToString() {
        return printAny(this);
      }
      /// <summary>
      /// Errors order by tag, and null sorts before any error.
      /// </summary>
      public int CompareTo(StatisticalAggregationError obj) {
        if (obj == null) {
          return 1;
        }
        return _tag - obj._tag;
      }
      public int CompareTo(object obj) {
        return CompareTo((StatisticalAggregationError)obj);
      }
      public int CompareTo(object obj, IComparer comp) {
        return CompareTo((StatisticalAggregationError)obj);
      }
      /// <summary>
      /// The hash is the tag itself, so each of the four errors has a fixed hash from 0 to 3.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        return _tag;
      }
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      public bool Equals(object obj, IEqualityComparer comp) {
        var other = obj as StatisticalAggregationError;
        return other != null && _tag == other._tag;
      }
      public bool Equals(StatisticalAggregationError obj) {
        return obj != null && _tag == obj._tag;
      }
      public sealed override bool Equals(object obj) {
        var error = obj as StatisticalAggregationError;
        if (error != null) {
          return Equals(error);
        }
        return false;
      }
    }

    /// <summary>
    /// The five cells computed for one group, with Nothing standing for any statistic not
    /// requested. buildColumn reads one property from each result to form a column.
    /// </summary>
    [Serializable]
    public sealed class StatisticalAggregationResult : IEquatable<StatisticalAggregationResult>, IStructuralEquatable, IComparable<StatisticalAggregationResult>, IComparable, IStructuralComparable {
      internal Cell variance;
      internal Cell standardDeviation;
      internal Cell standardError;
      internal Cell median;
      internal Cell percentile;
      public StatisticalAggregationResult(Cell variance, Cell standardDeviation, Cell standardError, Cell median, Cell percentile) {
        this.variance = variance;
        this.standardDeviation = standardDeviation;
        this.standardError = standardError;
        this.median = median;
        this.percentile = percentile;
      }
      public Cell Variance {
        get {
          return variance;
        }
      }
      public Cell StandardDeviation {
        get {
          return standardDeviation;
        }
      }
      public Cell StandardError {
        get {
          return standardError;
        }
      }
      public Cell Median {
        get {
          return median;
        }
      }
      public Cell Percentile {
        get {
          return percentile;
        }
      }
      public override string ToString() {
        return printAny(this);
      }
      /// <summary>
      /// Uses the F# generic comparer for the cell comparisons.
      /// </summary>
      public int CompareTo(StatisticalAggregationResult obj) {
        return CompareTo(obj, LanguagePrimitives.GenericComparer);
      }
      public int CompareTo(object obj) {
        return CompareTo((StatisticalAggregationResult)obj);
      }
      /// <summary>
      /// Orders lexicographically by variance, standard deviation, standard error, median, then
      /// percentile, returning at the first cell that differs.
      /// </summary>
      public int CompareTo(object obj, IComparer comp) {
        var other = (StatisticalAggregationResult)obj;
        if (other == null) {
          return 1;
        }
        var result = variance.CompareTo(other.variance, comp);
        if (result != 0) {
          return result;
        }
        result = standardDeviation.CompareTo(other.standardDeviation, comp);
        if (result != 0) {
          return result;
        }
        result = standardError.CompareTo(other.standardError, comp);
        if (result != 0) {
          return result;
        }
        result = median.CompareTo(other.median, comp);
        if (result != 0) {
          return result;
        }
        return percentile.CompareTo(other.percentile, comp);
      }
      /// <summary>
      /// Mixes the cell hashes in the reverse of constructor order, from percentile back to
      /// variance.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        var hash = combineHash(0, percentile.GetHashCode(comp));
        hash = combineHash(hash, median.GetHashCode(comp));
        hash = combineHash(hash, standardError.GetHashCode(comp));
        hash = combineHash(hash, standardDeviation.GetHashCode(comp));
        return combineHash(hash, variance.GetHashCode(comp));
      }
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Equality requires all five cells to be equal under the supplied comparer.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        var other = obj as StatisticalAggregationResult;
        if (other == null) {
          return false;
        }
        return variance.Equals(other.variance, comp)
          && standardDeviation.Equals(other.standardDeviation, comp)
          && standardError.Equals(other.standardError, comp)
          && median.Equals(other.median, comp)
          && percentile.Equals(other.percentile, comp);
      }
      /// <summary>
      /// Same five-cell check, using each cell's own Equals.
      /// </summary>
      public bool Equals(StatisticalAggregationResult obj) {
        if (obj == null) {
          return false;
        }
        return variance.Equals(obj.variance)
          && standardDeviation.Equals(obj.standardDeviation)
          && standardError.Equals(obj.standardError)
          && median.Equals(obj.median)
          && percentile.Equals(obj.percentile);
      }
      public sealed override bool Equals(object obj) {
        var result = obj as StatisticalAggregationResult;
        if (result != null) {
          return Equals(result);
        }
        return false;
      }
    }
  }
}
