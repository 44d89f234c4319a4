/*
 * Runs simple linear regression over a dataset as a row-level action. Run and runPure build a
 * SimpleLinearRegressionConfig from a LinearRegressionAction and pass it to AppendColumnFields.
 * Every step is carried in an FSharpResult, so the first SimpleLinearRegressionError stops the
 * chain. createConfig checks the category field and picks the regression mode and grouping;
 * runSimpleLinearRegression dispatches on those two choices and maps the outcome to columns. run
 * groups rows by the dataset's compressed columns and regresses each group in parallel. DataPoint
 * is a three-case value (defined, undefined or skipped) with tag-first ordering, equality and
 * hashing.
 */
namespace Morph.Engine
{
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Core;
  using Morph.CSContracts;
  using Morph.CSContracts.Actions;
  using Morph.DataServices;
  using Morph.FSContracts;
  using System;
  using System.Collections;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Threading;

  /// <summary>
  /// The alpha coefficient represents the y-value where the line intercepts the y-axis in a linear regression.
  /// The beta coefficient represents the slope of the line in a regression.
  /// </summary>
  public static partial class SimpleLinearRegression
  {
    /// <summary>
    /// Splits rows into groups, runs regress on each group through GroupRegression, and merges the
    /// per-group results with oksOrFirstError. RegressionCellsBuilder then builds the output cells
    /// only when that merged result is Ok; an Error passes through unchanged.
    /// </summary>
    internal static FSharpResult<Tuple<FSharpOption<Cell[]>, FSharpOption<Cell[]>, T[]>, SimpleLinearRegressionError> run<T>(FSharpFunc<CancellationToken, FSharpFunc<DataPoint[], Tuple<decimal, decimal, T[]>>> regress, CancellationToken cancellationToken, SimpleLinearRegressionConfig config, Morph.FSContracts.Field[] dataset)
    {
      // The category column's length is the row count used both for grouping and for
      // RegressionCellsBuilder.
      var rowCount = config._category.Length;

      // Each inner array holds the row indices of one group. Parallel.Map keeps array order, so
      // RegressionCellsBuilder receives the same rowGrouping in the same order as the per-group
      // results.
      int[][] rowGrouping = Morph.DataServices.RowGrouping.groupColumns(
        rowCount, 
        cancellationToken, 
        Morph.DataServices.FieldModule.selectCompressedColumns(dataset));

      // Default array-map method is sequential. Use the Parallel variant to map groups concurrently.
      return ResultModule.Map(
        new RegressionCellsBuilder<T>(cancellationToken, config, rowCount, rowGrouping),
        Morph.FSContracts.Result.oksOrFirstError(
          ArrayModule.Parallel.Map(
            new GroupRegression<T>(regress, cancellationToken, config, dataset), 
            rowGrouping)));
    }

    /// <summary>
    /// Chooses one of four calculations from the regression mode and the grouping mode.
    /// ResultToColumns then maps an Ok SimpleLinearRegressionResult to output fields and named
    /// columns; an Error is returned unchanged.
    /// </summary>
    internal static FSharpResult<Tuple<Morph.FSContracts.Field[], Tuple<string, ColumnBase>[]>, SimpleLinearRegressionError> runSimpleLinearRegression(
      CancellationToken cancellationToken,
      SimpleLinearRegressionConfig config)
    {
      var mkOutputField = new ResultToColumns(config);

      FSharpResult<SimpleLinearRegressionResult, SimpleLinearRegressionError> unitOp;
      var regressionMode = config._regressionMode;

      if (regressionMode is RegressionMode._ExtrapolateMissingValues)
      {
        var grouping = config._groupingMode;

        // Filling missing values runs CalculateFill for the whole dataset without grouping, or
        // extrapolate with the group fields when grouping is on.
        if (grouping is GroupingMode._NoGrouping)
          unitOp = CalculateFill(
            cancellationToken,
            config);
        else
        {
          // Any grouping other than NoGrouping is cast to GroupedRegression, so no third grouping
          // case can pass this branch without the cast throwing.
          var grouped = (GroupingMode.GroupedRegression)grouping;
          unitOp = extrapolate(
            cancellationToken,
            config,
            grouped._groupFields);
        }
      }
      else
      {
        // Any mode other than ExtrapolateMissingValues is cast to CalculateTrend, and its new
        // column name is passed to the trend calculation.
        var calc = (RegressionMode.CalculateTrend)regressionMode;
        var newCol = calc._newColumnName;
        var grouping = config._groupingMode;

        if (grouping is GroupingMode._NoGrouping)
          unitOp = CalculatePrediction(
            cancellationToken,
            config,
            newCol);
        else
        {
          var grouped = (GroupingMode.GroupedRegression)grouping;
          unitOp = calculateTrend(
            cancellationToken,
            config,
            grouped._groupFields,
            newCol);
        }
      }

      return ResultModule.Map(
        mkOutputField,
        unitOp);
    }

    /// <summary>
    /// Returns an error whenever the category column is a ConstantColumn and builds a config when
    /// it is a CompressedColumn. Any other column type goes to systemfail.
    /// </summary>
    internal static FSharpResult<SimpleLinearRegressionConfig, SimpleLinearRegressionError> createConfig(
      CancellationToken cancellationToken,
      LinearRegressionAction action,
      Morph.FSContracts.Field[] dataset,
      Morph.FSContracts.Field category,
      Unit unit)
    {
      var category2 = category.Column;

      if (category2 is ConstantColumn)
      {
        var constantColumn = (ConstantColumn)category2;

        SimpleLinearRegressionError result;
        // A constant with tag 4 yields a duplicate-category error, unless grouping is on and some
        // group has too few points. Any other constant tag is reported as LessThanTwoDataPoints.
        if (constantColumn.Constant.Tag == 4)
        {
          if (action.GroupByColumns)
          {
            // Group fields are selected by name, and rows are grouped by their compressed columns
            // using the full dataset length as the row count.
            var groupFields = Morph.DataServices.DatasetModule.TrySelectFields(action.GroupColumns, dataset);

            int[][] groupRows =
              Morph.DataServices.RowGrouping.groupColumns(
                DatasetModule.length(dataset),
                cancellationToken,
                FieldModule.selectCompressedColumns(groupFields));

            // TryFind returns the first group, in grouping order, for which HasTooFewPoints holds;
            // a null option means no group matched.
            var findResult = ArrayModule.TryFind(FSharpFunc<int[], bool>.FromConverter(HasTooFewPoints), groupRows);

            if (findResult == null)
              result = SimpleLinearRegressionError.NewDuplicateCategoryValue(constantColumn.Constant);
            else
            {
              int[] rows = findResult.Value;
              // The error carries the group-field values of that group's first row, which
              // identifies the group.
              result = SimpleLinearRegressionError.NewLessThanTwoDataPointsInGroup(DatasetModule.GetRow(rows[0], groupFields));
            }
          }
          else
          {
            result = SimpleLinearRegressionError.NewDuplicateCategoryValue(constantColumn.Constant);
          }
        }
        else
        {
          result = SimpleLinearRegressionError.LessThanTwoDataPoints;
        }

        return FSharpResult<SimpleLinearRegressionConfig, SimpleLinearRegressionError>.NewError(result);
      }
      else if (category2 is Morph.FSContracts.CompressedColumn)
      {
        var c = (Morph.FSContracts.CompressedColumn)category2;

        var series2 = DatasetModule.TrySelectField(action.Series, dataset);

        var d = action.Mode;

        RegressionMode mode;

        // LinearTrend carries the action's new column name into the mode, and ExtraInterpolate
        // maps to ExtrapolateMissingValues. Any other value goes to systemfail.
        switch (d)
        {
          case LinearRegressionMode.LinearTrend:
            mode = RegressionMode.NewCalculateTrend(action.NewColumnName);
            break;

          case LinearRegressionMode.ExtraInterpolate:
            mode = RegressionMode.ExtrapolateMissingValues;
            break;

          default:
            mode = Morph.FSContracts.Helper.systemfail<RegressionMode>(
              @"wd1mzrcpdxhfzihy3uerh50rbmk6z2sz");
            break;
        }

        GroupingMode grouping;

        // Group fields are selected by name only when grouping is switched on; otherwise the whole
        // dataset is one regression.
        if (action.GroupByColumns)
        {
          var groupFields = Morph.DataServices.DatasetModule.TrySelectFields(action.GroupColumns, dataset);
          grouping = GroupingMode.NewGroupedRegression(groupFields);
        }
        else
        {
          grouping = GroupingMode.NoGrouping;
        }

        // The config keeps both the compressed category column c and the original category field,
        // along with the flags for adding alpha and beta coefficient columns.
        return FSharpResult<SimpleLinearRegressionConfig, SimpleLinearRegressionError>.NewOk(
          new SimpleLinearRegressionConfig(
            dataset,
            c,
            category,
            series2,
            action.AddColumnWithAlphaCoefficient,
            action.AddColumnWithBetaCoefficient,
            mode,
            grouping));
      }

      // Reached only when the category column is neither a ConstantColumn nor a CompressedColumn.
      return Morph.FSContracts.Helper.systemfail<FSharpResult<SimpleLinearRegressionConfig, SimpleLinearRegressionError>>(
        @"wd1mzrcpdxhfnwy3aakngazg");
    }

    /// <summary>
    /// Reads the first input's fields and selects the category field by name. A Length below 2 is
    /// rejected as LessThanTwoDataPoints before any column-type checks. The trailing null is the F#
    /// unit argument.
    /// </summary>
    internal static FSharpResult<SimpleLinearRegressionConfig, SimpleLinearRegressionError> createConfig(
      CancellationToken cancellationToken,
      Morph.CSContracts.Actions.LinearRegressionAction action)
    {
      var dataset = action.FirstInput.Dataset.Fields;
      var fieldByName = Morph.DataServices.DatasetModule.TrySelectField(action.Category, dataset);

      if (fieldByName.Length < 2)
        return FSharpResult<SimpleLinearRegressionConfig, SimpleLinearRegressionError>.NewError(
          SimpleLinearRegressionError.LessThanTwoDataPoints);

      return createConfig(
        cancellationToken,
        action,
        dataset,
        fieldByName,
        null);
    }

    /// <summary>
    /// The name comes from UniqueColumnName applied to prefix and the dataset's fields. The
    /// remaining three NewField arguments are passed as null.
    /// </summary>
    internal static Morph.FSContracts.Field mkOutputField(
      Morph.CSContracts.Actions.LinearRegressionAction action,
      Morph.FSContracts.Field[] dataset,
      string prefix,
      Morph.FSContracts.ColumnBase column)
    {
      string newName = Utils.UniqueColumnName(prefix, dataset);
      return action.NewField(newName, column, null, null, null);
    }

    /// <summary>
    /// Config creation runs first, and AppendColumnFields runs only on an Ok config. A
    /// SimpleLinearRegressionError from either step becomes the result.
    /// </summary>
    public static FSharpResult<Morph.FSContracts.Field[], SimpleLinearRegressionError> runPure(
      EvaluationContext context, 
      Morph.CSContracts.Actions.LinearRegressionAction action)
    {
      return ResultModule.Bind(
        FSharpFunc<SimpleLinearRegressionConfig, FSharpResult<Morph.FSContracts.Field[], SimpleLinearRegressionError>>.FromConverter(config => AppendColumnFields(context, action, config))
        , createConfig(context.CancellationToken, action));
    }

    /// <summary>
    /// Unwraps runPure: Ok fields are returned, and an error is handed to Result.failError together
    /// with FormatError, which renders it as text using the action.
    /// </summary>
    public static Morph.FSContracts.Field[] Run(
      EvaluationContext context,
      Morph.CSContracts.Actions.LinearRegressionAction action)
    {
      return Morph.FSContracts.Result.failError(
        FSharpFunc<SimpleLinearRegressionError, string>.FromConverter(error => FormatError(action, error)),
        runPure(context, action));
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract partial class DataPoint : IEquatable<DataPoint>, IStructuralEquatable, IComparable<DataPoint>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Internal, so types outside this assembly cannot derive from DataPoint.
      /// </summary>
      [DebuggerNonUserCode]
      internal DataPoint()
      {
      }

      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      public static DataPoint NewDefined(DefinedDataPoint item)
      {
        return new Defined(item);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsDefined
      {
        [DebuggerNonUserCode]
        get
        {
          return this is Defined;
        }
      }

      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static DataPoint NewUndefined(UndefinedDataPoint item)
      {
        return new Undefined(item);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsUndefined
      {
        [DebuggerNonUserCode]
        get
        {
          return this is Undefined;
        }
      }

      /// <summary>
      /// Skipped carries only a row index, and it is compared, equated and hashed by that index
      /// alone.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      public static DataPoint NewSkipped(int _index)
      {
        return new Skipped(_index);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsSkipped
      {
        [DebuggerNonUserCode]
        get
        {
          return this is Skipped;
        }
      }

      /// <summary>
      /// Defined is 0, Undefined 1 and Skipped 2. Ordering, equality and hashing all start from
      /// this tag.
      /// </summary>
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          int num;
          if (this is Skipped)
            num = 2;
          else if (this is Undefined)
            num = 1;
          else
            num = 0;
          return num;
        }
      }

      /// <summary>
      /// Backs the DebuggerDisplay attribute with the %A rendering, while ToString uses %+A.
      /// </summary>
      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DataPoint, string>>(
                (PrintfFormat<FSharpFunc<DataPoint, string>, Unit, string, string>)
                new PrintfFormat<FSharpFunc<DataPoint, string>, Unit, string, string, string>(
                  @"%A")).
                  Invoke(this);
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DataPoint, string>>(
                (PrintfFormat<FSharpFunc<DataPoint, string>, Unit, string, string>)
                new PrintfFormat<FSharpFunc<DataPoint, string>, Unit, string, string, DataPoint>(
                  @"%+A")).
                  Invoke(this);
      }

      /// <summary>
      /// Orders first by Tag, so any Defined sorts before any Undefined, which sorts before any
      /// Skipped; for example, Defined against Skipped returns 0 - 2 = -2. A null argument returns
      /// 1. Equal tags compare payloads with the generic comparer, and Skipped compares indices, so
      /// 3 against 7 gives -1.
      /// </summary>
      public int CompareTo(DataPoint obj)
      {
        if (obj == null)
          return 1;

        int left = this.Tag;
        int right = obj.Tag;
        if (left != right)
          return left - right;

        IComparer comparer = LanguagePrimitives.GenericComparer;
        // Defined skips this block and reaches the payload comparison below. The casts on obj rely
        // on the tags having matched.
        if (!(this is Defined))
        {
          if (this is Undefined)
          {
            UndefinedDataPoint undefinedItem1 = ((Undefined) this).item;
            UndefinedDataPoint undefinedItem2 = ((Undefined) obj).item;
            return undefinedItem1.CompareTo(undefinedItem2, comparer);
          }
          if (this is Skipped)
          {
            int index1 = ((Skipped) this)._index;
            int index2 = ((Skipped) obj)._index;
            if (index1 < index2)
              return -1;
            return index1 > index2 ? 1 : 0;
          }
        }

        DefinedDataPoint definedItem1 = ((Defined) this).item;
        DefinedDataPoint definedItem2 = ((Defined) obj).item;
        return definedItem1.CompareTo(definedItem2, comparer);
      }

      /// <summary>
      /// Casts to DataPoint and reuses the typed comparison, so a null argument returns 1.
      /// </summary>
      public int CompareTo(object obj)
      {
        return this.CompareTo((DataPoint) obj);
      }

      /// <summary>
      /// Same ordering as CompareTo(DataPoint), but payloads are compared with the supplied
      /// comparer instead of the generic one.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        DataPoint dataPoint = (DataPoint) obj;
        if (dataPoint == null)
          return 1;

        int left = this.Tag;
        int right = dataPoint.Tag;
        if (left != right)
          return left - right;

        if (!(this is Defined))
        {
          if (this is Undefined)
          {
            UndefinedDataPoint undefinedItem1 = ((Undefined) this).item;
            UndefinedDataPoint undefinedItem2 = ((Undefined) dataPoint).item;
            return undefinedItem1.CompareTo(undefinedItem2, comp);
          }
          if (this is Skipped)
          {
            int index1 = ((Skipped) this)._index;
            int index2 = ((Skipped) dataPoint)._index;
            if (index1 < index2)
              return -1;
            return index1 > index2 ? 1 : 0;
          }
        }

        DefinedDataPoint definedItem1 = ((Defined) this).item;
        DefinedDataPoint definedItem2 = ((Defined) dataPoint).item;
        return definedItem1.CompareTo(definedItem2, comp);
      }

      /// <summary>
      /// Adds the payload hash, a tag term (x &lt;&lt; 6) + (x &gt;&gt; 2) and a fixed offset. For
      /// Skipped(5), x = 2 gives 128, so the hash is -1640531527 + 5 + 128 = -1640531394; Defined
      /// adds 0 and Undefined 64.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        int x;
        if (!(this is Defined))
        {
          if (this is Undefined)
          {
            x = 1;
            return -1640531527 + (((Undefined) this).item.GetHashCode(comp) + ((x << 6) + (x >> 2)));
          }
          if (this is Skipped)
          {
            x = 2;
            return -1640531527 + (((Skipped) this)._index + ((x << 6) + (x >> 2)));
          }
        }

        x = 0;
        return -1640531527 + (((Defined) this).item.GetHashCode(comp) + ((x << 6) + (x >> 2)));
      }

      /// <summary>
      /// Uses the generic equality comparer, so the hash follows the same structural rules as
      /// Equals(object, IEqualityComparer).
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// A null or non-DataPoint argument gives false. Otherwise the tags must match, and payloads
      /// are compared with comp; Skipped is compared by index.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        DataPoint dataPoint = obj as DataPoint;
        if (dataPoint == null)
          return false;

        if (this.Tag != dataPoint.Tag)
          return false;

        if (!(this is Defined))
        {
          if (this is Undefined)
          {
            UndefinedDataPoint undefinedItem1 = ((Undefined) this).item;
            UndefinedDataPoint undefinedItem2 = ((Undefined) dataPoint).item;
            return undefinedItem1.Equals(undefinedItem2, comp);
          }
          if (this is Skipped)
            return ((Skipped) this)._index == ((Skipped) dataPoint)._index;
        }

        DefinedDataPoint definedItem1 = ((Defined) this).item;
        DefinedDataPoint definedItem2 = ((Defined) dataPoint).item;
        return definedItem1.Equals(definedItem2, comp);
      }

      /// <summary>
      /// Typed equality compares payloads with their own Equals, without an external comparer.
      /// </summary>
      public bool Equals(DataPoint obj)
      {
        if (obj == null)
          return false;

        if (this.Tag != obj.Tag)
          return false;

        if (!(this is Defined))
        {
          if (this is Undefined)
            return ((Undefined) this).item.Equals(((Undefined) obj).item);
          if (this is Skipped)
            return ((Skipped) this)._index == ((Skipped) obj)._index;
        }

        return ((Defined) this).item.Equals(((Defined) obj).item);
      }

      /// <summary>
      /// Reuses typed equality after an 'as' cast, so objects of any other type give false.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        DataPoint dataPoint = obj as DataPoint;
        if (dataPoint != null)
          return this.Equals(dataPoint);
        return false;
      }
    }
  }
}
