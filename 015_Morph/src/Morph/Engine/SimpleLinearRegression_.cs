/*
 * Fits a least-squares line (y = intercept + slope·x), taking x from a numeric category column and
 * y from a series column. It then either predicts a value for every row or fills only the rows
 * whose series cell has tag 1, keeping the other cells as they are. CollectDataPoints decodes each
 * row's category code from a bit-packed vector and sorts the row into a Defined, Undefined or
 * Skipped data point, stopping at the first error. ComputeCoefficients runs over the Defined
 * points alone, and the Predict and Fill helpers turn each point back into a cell. Errors travel
 * as SimpleLinearRegressionError inside FSharpResult, and FormatError renders them as text using
 * the action's dataset fields.
 */
namespace Morph.Engine
{
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Core;
  using System;
  using System.Diagnostics;

  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class SimpleLinearRegression
  {
    /// <summary>
    /// Turns an error into a message by checking its Tag, casting to the matching case and
    /// formatting the offending value with the dataset field's own format before passing it to a
    /// one-argument printf format.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static string FormatError(Morph.CSContracts.Actions.LinearRegressionAction action, SimpleLinearRegressionError error)
    {
      string text;
      Morph.FSContracts.Field[] fields = action.FirstInput.Dataset.Fields;
      // The category field is looked up once up front because its MetaColumn format is used for
      // both the duplicate case and the non-number case.
      Morph.FSContracts.Field categoryField = Morph.DataServices.DatasetModule.TrySelectField(action.Category, fields);
      // Tag 0 is the duplicate case: the repeated category cell is rendered as text and inserted
      // into the message.
      if (error.Tag == 0)
      {
        SimpleLinearRegressionError.DuplicateCategoryValue duplicate = (SimpleLinearRegressionError.DuplicateCategoryValue) error;
        Morph.FSContracts.Cell category = duplicate._duplicatedCategory;
        text = Morph.CSContracts.Util.ContractsUtil.GetCellText(category, categoryField.MetaColumn.Format, null);
        return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(fp.cja(-1604498612))).Invoke(text);
      }
      // The tag-2 case carries no data, so it maps to a fixed message with nothing substituted.
      if (error.Tag == 2)
      {
        return fp.cja(-1604498574);
      }
      if (error.Tag == 1)
      {
        SimpleLinearRegressionError.LessThanTwoDataPointsInGroup group = (SimpleLinearRegressionError.LessThanTwoDataPointsInGroup) error;
        Morph.FSContracts.Cell[] groupCells = group._groupCells;
        // The group fields come from the action's GroupColumns, and Map2 pairs them position by
        // position with the stored group cells, so both arrays must have the same length or Map2
        // throws.
        Morph.FSContracts.Field[] groupFields = Morph.DataServices.DatasetModule.TrySelectFields(action.GroupColumns, fields);
        string[] groupTexts = ArrayModule.Map2<Morph.FSContracts.Field, Morph.FSContracts.Cell, string>(FSharpFunc<Morph.FSContracts.Field, FSharpFunc<Morph.FSContracts.Cell, string>>.FromConverter(f => FSharpFunc<Morph.FSContracts.Cell, string>.FromConverter(c => GetCellText(f, c))), groupFields, groupCells);
        // The per-field texts are joined into one string so the message shows the whole group key,
        // e.g. two group columns give "a" + separator + "b".
        text = string.Join(fp.cja(-1604460093), groupTexts);
        return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(fp.cja(-1604498652))).Invoke(text);
      }
      // Any tag not handled above is treated as the non-number case; a different tag here would
      // make the cast throw InvalidCastException.
      SimpleLinearRegressionError.NonNumberSeriesValue nonNumber = (SimpleLinearRegressionError.NonNumberSeriesValue) error;
      decimal number = nonNumber._category;
      // The stored value is the category's x number, not the series value, so it is formatted with
      // the category field's format.
      text = Morph.CSContracts.Util.ContractsUtil.FormatNumber(number, categoryField.MetaColumn.Format, null);
      return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(fp.cja(-1604498476))).Invoke(text);
    }

    [DebuggerNonUserCode]
    internal static string GetName()
    {
      // Returns the display name as a stored string.
      return fp.cja(-1604498774);
    }

    [DebuggerNonUserCode]
    internal static string GetDescription()
    {
      // Returns the description as a stored string.
      return fp.cja(-1604498760);
    }

    /// <summary>
    /// Gives a tag-2 error the group's identity by replacing it with LessThanTwoDataPointsInGroup,
    /// built from the group-field values of the group's first row; every other error is returned
    /// unchanged.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal static SimpleLinearRegressionError WithGroupContext(int[] rowIndices, Morph.FSContracts.Field[] groupFields, SimpleLinearRegressionError error)
    {
      if (error.Tag == 2)
      {
        // ArrayModule.Head needs at least one row index, and any row works here because all rows
        // of a group share the same group-field values.
        return SimpleLinearRegressionError.NewLessThanTwoDataPointsInGroup(Morph.DataServices.DatasetModule.GetRow(ArrayModule.Head<int>(rowIndices), groupFields));
      }
      return error;
    }

    /// <summary>
    /// Collects data points for just the given rows. The result array is indexed by position in
    /// rowIndices, while each point records its real row number.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
    internal static FSharpResult<DataPoint[], SimpleLinearRegressionError> CollectDataPoints(System.Threading.CancellationToken cancellationToken, Morph.FSContracts.CompressedColumn categoryColumn, Morph.FSContracts.ColumnBase seriesColumn, int[] rowIndices)
    {
      // Slots after the first failure stay null, which is harmless because the array is only
      // returned on success.
      DataPoint[] points = ArrayModule.ZeroCreate<DataPoint>(rowIndices.Length);
      // One flag per vocabulary entry marks which numeric category codes have already been used,
      // so a repeat is caught in constant time.
      bool[] seen = ArrayModule.ZeroCreate<bool>(categoryColumn.Vocabulary.Length);
      FSharpOption<SimpleLinearRegressionError> failure = null;
      int position = 0;
      int definedCount = 0;
      // The loop ends early as soon as a failure is recorded; only the first error is reported.
      while ((position < rowIndices.Length) && (failure == null))
      {
        cancellationToken.ThrowIfCancellationRequested();
        int row = rowIndices[position];
        Morph.FSContracts.CompressedBitArray vector = categoryColumn.Vector;
        ulong elementIndex = (ulong) row;
        // Guards the hand-inlined bit-vector read, because rows beyond the vector's element count
        // would otherwise read unrelated bits.
        if (elementIndex >= vector.CountUL)
        {
          throw new IndexOutOfRangeException();
        }
        // Element i starts at bit i·width. For width 5 and i = 13, bitPosition is 65, giving
        // bitOffset 1 and wordIndex 1.
        ulong bitPosition = elementIndex * vector.BitWidthUL;
        int bitOffset = (int) (bitPosition & 63UL);
        int wordIndex = (int) (bitPosition >> 6);
        ulong[] words = vector.Array;
        int bitWidth = vector.BitWidth;
        int bitsLeft = 64 - bitOffset;
        ulong packed;
        // The value straddles two words when it needs more bits than remain in the current word.
        // For example, with width 5 and i = 12 the value starts at bit 60 and only 4 bits remain
        // in that word.
        if (bitWidth > bitsLeft)
        {
          // In the straddling case the shift leaves just the top bitsLeft bits of the first word,
          // the low 5 − 4 = 1 bits are taken from the next word, and the two parts are joined with
          // the high part shifted up by bitsLeft.
          ulong low = words[wordIndex] >> bitOffset;
          ulong high = words[wordIndex + 1] & ((1UL << (bitWidth - bitsLeft)) - 1UL);
          packed = low | (high << bitsLeft);
        }
        else
        {
          // When the value fits in one word, shifting it down and masking with the vector's mask
          // keeps exactly bitWidth bits.
          packed = (words[wordIndex] >> bitOffset) & vector.Mask;
        }
        // The decoded code indexes the vocabulary directly, so it must lie below
        // Vocabulary.Length, which is also the size of the seen array.
        int code = (int) packed;
        Morph.FSContracts.Cell category = categoryColumn.Vocabulary[code];
        // A code seen before means two rows share the same numeric category, and x values must not
        // repeat.
        if (seen[code])
        {
          failure = FSharpOption<SimpleLinearRegressionError>.Some(SimpleLinearRegressionError.NewDuplicateCategoryValue(category));
        }
        else
        {
          FSharpResult<DataPoint, SimpleLinearRegressionError> result;
          // Tag 4 is the Number case, as the cast that follows shows. Only numeric categories give
          // an x value.
          if (category.Tag == 4)
          {
            decimal x = ((Morph.FSContracts.Cell.Number) category).Item;
            Morph.FSContracts.Cell seriesCell = seriesColumn.GetItem(row);
            // The code is marked as used before the series cell is checked, so a second row with
            // this category is reported as a duplicate whatever the series cell holds.
            seen[code] = true;
            if (seriesCell.Tag == Morph.FSContracts.Cell.Tags.Number)
            {
              decimal y = ((Morph.FSContracts.Cell.Number) seriesCell).Item;
              // Only rows whose series cell is a number count toward the two points needed for a
              // fit.
              definedCount++;
              result = FSharpResult<DataPoint, SimpleLinearRegressionError>.NewOk(DataPoint.NewDefined(new DefinedDataPoint(x, y, row)));
            }
            else if (seriesCell.Tag == 1)
            {
              result = FSharpResult<DataPoint, SimpleLinearRegressionError>.NewOk(DataPoint.NewUndefined(new UndefinedDataPoint(x, row)));
            }
            else
            {
              // Any series cell that is neither a number nor tag 1 stops collection with an error
              // carrying the row's x value.
              result = FSharpResult<DataPoint, SimpleLinearRegressionError>.NewError(SimpleLinearRegressionError.NewNonNumberSeriesValue(x));
            }
          }
          else
          {
            // Rows with a non-numeric category are kept as Skipped so they still take an output
            // slot. Their codes are never marked, so repeats of them are not duplicates.
            result = FSharpResult<DataPoint, SimpleLinearRegressionError>.NewOk(DataPoint.NewSkipped(row));
          }
          // Tag 1 of FSharpResult is the Error case.
          if (result.Tag == 1)
          {
            failure = FSharpOption<SimpleLinearRegressionError>.Some(result.ErrorValue);
          }
          else
          {
            points[position] = result.ResultValue;
          }
        }
        position++;
      }
      // An earlier failure wins over the count check, so a duplicate or non-number error is
      // reported even when fewer than two defined points were seen.
      if (failure != null)
      {
        return FSharpResult<DataPoint[], SimpleLinearRegressionError>.NewError(failure.Value);
      }
      // Fewer than two defined points cannot fix a line. Reaching Ok therefore means
      // ComputeCoefficients gets at least two points.
      return (definedCount < 2) ? FSharpResult<DataPoint[], SimpleLinearRegressionError>.NewError(SimpleLinearRegressionError.LessThanTwoDataPoints) : FSharpResult<DataPoint[], SimpleLinearRegressionError>.NewOk(points);
    }

    /// <summary>
    /// Same collection as the row-list overload, but it walks every row from 0 to
    /// categoryColumn.Length − 1, so the result array is indexed by row number itself.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal static FSharpResult<DataPoint[], SimpleLinearRegressionError> CollectDataPoints(System.Threading.CancellationToken cancellationToken, Morph.FSContracts.CompressedColumn categoryColumn, Morph.FSContracts.ColumnBase seriesColumn)
    {
      // The output has one slot per category-column row, and the series column is read at the same
      // row numbers, so it is expected to be at least as long.
      DataPoint[] points = ArrayModule.ZeroCreate<DataPoint>(categoryColumn.Length);
      bool[] seen = ArrayModule.ZeroCreate<bool>(categoryColumn.Vocabulary.Length);
      FSharpOption<SimpleLinearRegressionError> failure = null;
      int row = 0;
      int definedCount = 0;
      while ((row < categoryColumn.Length) && (failure == null))
      {
        cancellationToken.ThrowIfCancellationRequested();
        Morph.FSContracts.CompressedBitArray vector = categoryColumn.Vector;
        ulong elementIndex = (ulong) row;
        if (elementIndex >= vector.CountUL)
        {
          throw new IndexOutOfRangeException();
        }
        ulong bitPosition = elementIndex * vector.BitWidthUL;
        int bitOffset = (int) (bitPosition & 63UL);
        int wordIndex = (int) (bitPosition >> 6);
        ulong[] words = vector.Array;
        int bitWidth = vector.BitWidth;
        int bitsLeft = 64 - bitOffset;
        ulong packed;
        if (bitWidth > bitsLeft)
        {
          ulong low = words[wordIndex] >> bitOffset;
          ulong high = words[wordIndex + 1] & ((1UL << (bitWidth - bitsLeft)) - 1UL);
          packed = low | (high << bitsLeft);
        }
        else
        {
          packed = (words[wordIndex] >> bitOffset) & vector.Mask;
        }
        int code = (int) packed;
        Morph.FSContracts.Cell category = categoryColumn.Vocabulary[code];
        if (seen[code])
        {
          failure = FSharpOption<SimpleLinearRegressionError>.Some(SimpleLinearRegressionError.NewDuplicateCategoryValue(category));
        }
        else
        {
          FSharpResult<DataPoint, SimpleLinearRegressionError> result;
          if (category.Tag == 4)
          {
            decimal x = ((Morph.FSContracts.Cell.Number) category).Item;
            Morph.FSContracts.Cell seriesCell = seriesColumn.GetItem(row);
            seen[code] = true;
            if (seriesCell.Tag == Morph.FSContracts.Cell.Tags.Number)
            {
              decimal y = ((Morph.FSContracts.Cell.Number) seriesCell).Item;
              definedCount++;
              result = FSharpResult<DataPoint, SimpleLinearRegressionError>.NewOk(DataPoint.NewDefined(new DefinedDataPoint(x, y, row)));
            }
            else if (seriesCell.Tag == 1)
            {
              result = FSharpResult<DataPoint, SimpleLinearRegressionError>.NewOk(DataPoint.NewUndefined(new UndefinedDataPoint(x, row)));
            }
            else
            {
              result = FSharpResult<DataPoint, SimpleLinearRegressionError>.NewError(SimpleLinearRegressionError.NewNonNumberSeriesValue(x));
            }
          }
          else
          {
            result = FSharpResult<DataPoint, SimpleLinearRegressionError>.NewOk(DataPoint.NewSkipped(row));
          }
          if (result.Tag == 1)
          {
            failure = FSharpOption<SimpleLinearRegressionError>.Some(result.ErrorValue);
          }
          else
          {
            // Here position and row are the same, so points[row] lines up with the column's rows.
            points[row] = result.ResultValue;
          }
        }
        row++;
      }
      if (failure != null)
      {
        return FSharpResult<DataPoint[], SimpleLinearRegressionError>.NewError(failure.Value);
      }
      return (definedCount < 2) ? FSharpResult<DataPoint[], SimpleLinearRegressionError>.NewError(SimpleLinearRegressionError.LessThanTwoDataPoints) : FSharpResult<DataPoint[], SimpleLinearRegressionError>.NewOk(points);
    }

    /// <summary>
    /// Returns (x − meanX)², one term of the x variance sum. For x = 3 and meanX = 2 this is 1.
    /// </summary>
    internal static decimal SquaredDeviation(System.Threading.CancellationToken cancellationToken, decimal meanX, DefinedDataPoint point)
    {
      cancellationToken.ThrowIfCancellationRequested();
      decimal deviation = point._x - meanX;
      return deviation * deviation;
    }

    /// <summary>
    /// Returns (x − meanX)(y − meanY), one term of the covariance sum. For (3, 6) with means (2, 4)
    /// this is 2.
    /// </summary>
    internal static decimal CrossDeviation(System.Threading.CancellationToken cancellationToken, decimal meanX, decimal meanY, DefinedDataPoint point)
    {
      cancellationToken.ThrowIfCancellationRequested();
      return (point._x - meanX) * (point._y - meanY);
    }

    /// <summary>
    /// Ordinary least squares: slope = Σ(x−x̄)(y−ȳ) / Σ(x−x̄)², and intercept = ȳ − slope·x̄. For
    /// (1,2), (2,4), (3,6) the sums are 4 and 2, so slope is 2 and intercept is 0. Returns
    /// (intercept, slope).
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static Tuple<decimal, decimal> ComputeCoefficients(System.Threading.CancellationToken cancellationToken, DefinedDataPoint[] points)
    {
      // The fold starts from (0, 0), and its result is read as the sum of x followed by the sum of
      // y.
      Tuple<decimal, decimal> sums = ArrayModule.Fold<DefinedDataPoint, Tuple<decimal, decimal>>(new SumPointsFolder(cancellationToken), new Tuple<decimal, decimal>(0M, 0M), points);
      // Decimal one written with 28 fractional digits. Dividing by it below leaves each
      // coefficient's numeric value unchanged.
      decimal unit = 1.0000000000000000000000000000M;
      decimal sumX = sums.Item1;
      decimal sumY = sums.Item2;
      // The means divide by the number of defined points, so an empty array would throw
      // DivideByZeroException; CollectDataPoints ensures at least two points.
      decimal pointCount = Convert.ToDecimal(points.Length);
      decimal meanX = sumX / pointCount;
      decimal meanY = sumY / pointCount;
      decimal sumSquares = 0M;
      for (int i = 0; i < points.Length; i++)
      {
        sumSquares += SquaredDeviation(cancellationToken, meanX, points[i]);
      }
      decimal sumProducts = 0M;
      for (int i = 0; i < points.Length; i++)
      {
        sumProducts += CrossDeviation(cancellationToken, meanX, meanY, points[i]);
      }
      // Decimal division throws DivideByZeroException if every x equals the mean, that is, if the
      // sum of squared deviations is zero.
      decimal slope = sumProducts / sumSquares;
      decimal intercept = (meanY - (slope * meanX)) / unit;
      return new Tuple<decimal, decimal>(intercept, slope / unit);
    }

    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal static decimal Predict(decimal intercept, decimal slope, decimal x)
    {
      return (intercept + (slope * x));
    }

    /// <summary>
    /// Prediction mode: Defined and Undefined points both get intercept + slope·x, so even rows
    /// with a known value are replaced by the line's value, while Skipped points become Nothing.
    /// </summary>
    internal static Morph.FSContracts.Cell PredictCell(System.Threading.CancellationToken cancellationToken, decimal slope, decimal intercept, DataPoint point)
    {
      cancellationToken.ThrowIfCancellationRequested();
      DataPoint.Undefined undefined = point as DataPoint.Undefined;
      if (undefined == null)
      {
        DataPoint.Skipped skipped = point as DataPoint.Skipped;
        if (skipped != null)
        {
          return Morph.FSContracts.Cell.Nothing;
        }
        DataPoint.Defined defined = (DataPoint.Defined) point;
        DefinedDataPoint definedPoint = defined.item;
        decimal number = definedPoint._x;
        return Morph.FSContracts.Cell.NewNumber(intercept + (slope * number));
      }
      UndefinedDataPoint undefinedPoint = undefined.item;
      decimal x = undefinedPoint._x;
      return Morph.FSContracts.Cell.NewNumber(intercept + (slope * x));
    }

    /// <summary>
    /// Fits the line on the Defined points, then maps every point, Skipped ones included, to a
    /// predicted cell so the output lines up one-to-one with the input points. Returns (intercept,
    /// slope, cells).
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static Tuple<decimal, decimal, Morph.FSContracts.Cell[]> ComputePredictedCells(System.Threading.CancellationToken cancellationToken, DataPoint[] points)
    {
      DefinedDataPoint[] definedPoints = ArrayModule.Choose<DataPoint, DefinedDataPoint>(ChooseDefinedPoint, points);
      Tuple<decimal, decimal> coefficients = ComputeCoefficients(cancellationToken, definedPoints);
      decimal intercept = coefficients.Item1;
      decimal slope = coefficients.Item2;
      Morph.FSContracts.Cell[] cells = new Morph.FSContracts.Cell[points.Length];
      for (int i = 0; i < cells.Length; i++)
      {
        cells[i] = PredictCell(cancellationToken, slope, intercept, points[i]);
      }
      return new Tuple<decimal, decimal, Morph.FSContracts.Cell[]>(intercept, slope, cells);
    }

    /// <summary>
    /// Same mapping as PredictCell, but appends the cell to a ColumnBuilder. The order of calls
    /// sets row order in the built column.
    /// </summary>
    internal static void AddPredictedCell(System.Threading.CancellationToken cancellationToken, decimal slope, decimal intercept, Morph.FSContracts.ColumnBuilder builder, DataPoint point)
    {
      cancellationToken.ThrowIfCancellationRequested();
      Morph.FSContracts.Cell cell;
      if (point is DataPoint.Undefined)
      {
        DataPoint.Undefined undefined = (DataPoint.Undefined) point;
        UndefinedDataPoint undefinedPoint = undefined.item;
        decimal x = undefinedPoint._x;
        cell = Morph.FSContracts.Cell.NewNumber(intercept + (slope * x));
      }
      else if (point is DataPoint.Skipped)
      {
        cell = Morph.FSContracts.Cell.Nothing;
      }
      else
      {
        DataPoint.Defined defined = (DataPoint.Defined) point;
        DefinedDataPoint definedPoint = defined.item;
        decimal number = definedPoint._x;
        cell = Morph.FSContracts.Cell.NewNumber(intercept + (slope * number));
      }
      builder.Add(cell);
    }

    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal static FSharpResult<SimpleLinearRegressionResult, SimpleLinearRegressionError> CalculatePrediction(System.Threading.CancellationToken cancellationToken, SimpleLinearRegressionConfig config, string columnName)
    {
      // Collects points over all rows of the category column and, on success, hands them to
      // ComputeTrendResult. Result.Map passes any collection error through untouched.
      return ResultModule.Map<DataPoint[], SimpleLinearRegressionResult, SimpleLinearRegressionError>(FSharpFunc<DataPoint[], SimpleLinearRegressionResult>.FromConverter(points => ComputeTrendResult(cancellationToken, config, columnName, points)), CollectDataPoints(cancellationToken, config._categoryColumn, config._series.Column));
    }

    /// <summary>
    /// Fill mode: Defined and Skipped points keep their original cell from the field at their
    /// stored row, and only Undefined points get the line's value.
    /// </summary>
    internal static Morph.FSContracts.Cell FillCell(Morph.FSContracts.Field field, System.Threading.CancellationToken cancellationToken, decimal slope, decimal intercept, DataPoint point)
    {
      cancellationToken.ThrowIfCancellationRequested();
      if (point is DataPoint.Defined)
      {
        DataPoint.Defined defined = (DataPoint.Defined) point;
        DefinedDataPoint definedPoint = defined.item;
        return field[definedPoint._i];
      }
      if (point is DataPoint.Skipped)
      {
        DataPoint.Skipped skipped = (DataPoint.Skipped) point;
        return field[skipped._index];
      }
      DataPoint.Undefined undefined = (DataPoint.Undefined) point;
      UndefinedDataPoint undefinedPoint = undefined.item;
      decimal x = undefinedPoint._x;
      return Morph.FSContracts.Cell.NewNumber(intercept + (slope * x));
    }

    /// <summary>
    /// Fits on the Defined points and maps every point through FillCell. Known values survive, and
    /// tag-1 series cells are filled from the line. Returns (intercept, slope, cells).
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal static Tuple<decimal, decimal, Morph.FSContracts.Cell[]> ComputeFilledCells(Morph.FSContracts.Field field, System.Threading.CancellationToken cancellationToken, DataPoint[] points)
    {
      DefinedDataPoint[] definedPoints = ArrayModule.Choose<DataPoint, DefinedDataPoint>(ChooseDefinedPoint, points);
      Tuple<decimal, decimal> coefficients = ComputeCoefficients(cancellationToken, definedPoints);
      decimal intercept = coefficients.Item1;
      decimal slope = coefficients.Item2;
      Morph.FSContracts.Cell[] cells = new Morph.FSContracts.Cell[points.Length];
      for (int i = 0; i < cells.Length; i++)
      {
        cells[i] = FillCell(field, cancellationToken, slope, intercept, points[i]);
      }
      return new Tuple<decimal, decimal, Morph.FSContracts.Cell[]>(intercept, slope, cells);
    }

    /// <summary>
    /// Builder version of FillCell. The original cells come from config's series, indexed by each
    /// point's stored row number.
    /// </summary>
    internal static void AddFilledCell(System.Threading.CancellationToken cancellationToken, SimpleLinearRegressionConfig config, decimal slope, decimal intercept, Morph.FSContracts.ColumnBuilder builder, DataPoint point)
    {
      cancellationToken.ThrowIfCancellationRequested();
      Morph.FSContracts.Cell cell;
      if (point is DataPoint.Defined)
      {
        DataPoint.Defined defined = (DataPoint.Defined) point;
        DefinedDataPoint definedPoint = defined.item;
        cell = config._series[definedPoint._i];
      }
      else if (point is DataPoint.Skipped)
      {
        DataPoint.Skipped skipped = (DataPoint.Skipped) point;
        cell = config._series[skipped._index];
      }
      else
      {
        DataPoint.Undefined undefined = (DataPoint.Undefined) point;
        UndefinedDataPoint undefinedPoint = undefined.item;
        decimal x = undefinedPoint._x;
        cell = Morph.FSContracts.Cell.NewNumber(intercept + (slope * x));
      }
      builder.Add(cell);
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static FSharpResult<SimpleLinearRegressionResult, SimpleLinearRegressionError> CalculateFill(System.Threading.CancellationToken cancellationToken, SimpleLinearRegressionConfig config)
    {
      // Collects points over all rows of the category column and, on success, passes them to
      // ComputeExtrapolatedResult. Errors pass through unchanged.
      return ResultModule.Map<DataPoint[], SimpleLinearRegressionResult, SimpleLinearRegressionError>(FSharpFunc<DataPoint[], SimpleLinearRegressionResult>.FromConverter(points => ComputeExtrapolatedResult(cancellationToken, config, points)), CollectDataPoints(cancellationToken, config._categoryColumn, config._series.Column));
    }
  }
}
