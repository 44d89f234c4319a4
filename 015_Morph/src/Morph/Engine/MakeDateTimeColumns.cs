using System;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.DataServices;
using Morph.DataServices.Expressions.Library.Evaluation.Functions;
using Morph.CSContracts.Actions;
using Morph.FSContracts;

namespace Morph.Engine
{
  static class MakeDateTimeColumns
  {
    #region Helper Types

    /// <summary>
    /// Immutable settings for one split step. Each part is either a flag or an optional display
    /// type, where None means that column is not produced.
    /// </summary>
    internal sealed class MakeDateTimeColumnsConfig
    {
      #region Const & Static Data
      #endregion

      #region Static Methods

      static FunctionsDateTime.DisplayType NewDisplayType(DateTimePartDisplayType displayType)
      {
        FunctionsDateTime.DisplayType FSharpDisplayType;
        switch (displayType)
        {
          case DateTimePartDisplayType.English:
            FSharpDisplayType = FunctionsDateTime.DisplayType.English;
            break;

          case DateTimePartDisplayType.Local:
            FSharpDisplayType = FunctionsDateTime.DisplayType.Local;
            break;

          case DateTimePartDisplayType.Number:
            FSharpDisplayType = FunctionsDateTime.DisplayType.InNumber;
            break;

          default:
            // Any enum value not listed above stops the conversion through systemfail instead of
            // falling back to a default display type.
            FSharpDisplayType = Helper.systemfail<FunctionsDateTime.DisplayType>("Trying to convert a DateTimePartDisplayType value that is not handled");
            break;
        }
        return FSharpDisplayType;
      }

      /// <summary>
      /// An option that is switched off becomes None, represented in F# by null, so the config
      /// holds a display type only for the parts that should be produced.
      /// </summary>
      static FSharpOption<FunctionsDateTime.DisplayType> NewDisplayType(bool isOn, DateTimePartDisplayType displayType)
      {
        return isOn
          ? FSharpOption<FunctionsDateTime.DisplayType>.Some(NewDisplayType(displayType))
          : null;
      }

      static FunctionsDateTime.WeekStart NewWeekStart(WeekStartDay weekStart)
      {
        switch (weekStart)
        {
          case WeekStartDay.Sunday:
            return FunctionsDateTime.WeekStart.Sunday;

          case WeekStartDay.Monday:
            return FunctionsDateTime.WeekStart.Monday;

          default:
            // Only Sunday and Monday are accepted as week starts; any other value fails through
            // systemfail.
            return Helper.systemfail<FunctionsDateTime.WeekStart>("Trying to convert a WeekStartDay value that is not handled");
        }
      }

      internal static MakeDateTimeColumnsConfig Create(MakeDateTimeColumnsAction record)
      {
        // The source column is looked up by name among the first input's fields; this lookup is
        // the only step that reads the dataset itself.
        var field = DatasetModule.TrySelectField(record.ColumnName, record.FirstInput.Dataset.Fields);
        var year = record.Year;
        var quarter = record.Quarter;
        var yearQuarter = record.YearQuarter;
        var month = NewDisplayType(record.Month, record.MonthDisplayType);
        var yearMonth = NewDisplayType(record.YearMonth, record.YearMonthDisplayType);
        var day = record.Day;
        var weekday = NewDisplayType(record.Weekday, record.WeekdayDisplayType);
        var dayOfYear = record.DayOfYear;
        var isoWeekNumber = record.IsoWeekNumber;
        var monthStart = record.MonthStart;
        var monthEnd = record.MonthEnd;
        var weekStart = record.WeekStart;
        var weekEnd = record.WeekEnd;
        var hour12 = record.Hour12;
        var hour24 = record.Hour24;
        var amPm = record.AmPm;
        var minutes = record.Minutes;
        var seconds = record.Seconds;
        var milliseconds = record.Milliseconds;
        // The week start setting is always converted, whether or not any week-related part is
        // requested, so an unhandled value fails even when no week column is made.
        var weekStartDay = NewWeekStart(record.WeekStartDay);
        // The format text is kept only when formatted output is switched on; otherwise it is None
        // even if the record holds a format string.
        var format = record.FormattedDate
          ? FSharpOption<string>.Some(record.Format)
          : null;

        return new MakeDateTimeColumnsConfig(
          field,
          year,
          quarter,
          yearQuarter,
          month,
          yearMonth,
          day,
          weekday,
          dayOfYear,
          isoWeekNumber,
          monthStart,
          monthEnd,
          weekStart,
          weekEnd,
          hour12,
          hour24,
          amPm,
          minutes,
          seconds,
          milliseconds,
          weekStartDay,
          format
        );
      }
      #endregion

      #region Private Data
      internal readonly Field fieldToTransform;
      internal readonly bool shouldCreateYear;
      internal readonly bool shouldCreateQuarter;
      internal readonly bool shouldCreateYearQuarter;
      internal readonly FSharpOption<FunctionsDateTime.DisplayType> monthDisplayType;
      internal readonly FSharpOption<FunctionsDateTime.DisplayType> yearMonthDisplayType;
      internal readonly bool shouldCreateDay;
      internal readonly FSharpOption<FunctionsDateTime.DisplayType> weekdayDisplayType;
      internal readonly bool shouldCreateDayOfYear;
      internal readonly bool shouldCreateWeekNumber;
      internal readonly bool shouldCreateMonthStart;
      internal readonly bool shouldCreateMonthEnd;
      internal readonly bool shouldCreateWeekStart;
      internal readonly bool shouldCreateWeekEnd;
      internal readonly bool shouldCreateHour12;
      internal readonly bool shouldCreateHour24;
      internal readonly bool shouldCreateAmPm;
      internal readonly bool shouldCreateMinutes;
      internal readonly bool shouldCreateSeconds;
      internal readonly bool shouldCreateMilliseconds;
      /// <summary>
      /// Used for the week start and week end parts; ISO week numbers follow their own rule.
      /// </summary>
      internal readonly FunctionsDateTime.WeekStart weekStart;
      internal readonly FSharpOption<string> format;
      #endregion

      #region Constructors & Finalizers
      /// <summary>Creates a new instance of this class.</summary>
      /// <param name="fieldToTransform">The field on which the tranformation takes place.</param>
      /// <param name="shouldCreateYear">does the user want to create a column for year component</param>
      /// <param name="shouldCreateQuarter">does the user want to create a column for quarter component</param>
      /// <param name="shouldCreateYearQuarter">does the user want to create a column for year-quarter component</param>
      /// <param name="monthDisplayType">How the user wants to see the month name, or, if he doesn't want to create a month column at all, we use null here</param>
      /// <param name="yearMonthDisplayType">How the user wants to see the year-month</param>
      /// <param name="shouldCreateDay">does the user want to create a column for day component</param>
      /// <param name="weekdayDisplayType">How the user wants to see the week day name, or, if he doesn't want to create a week day column at all, we use null here</param>
      /// <param name="shouldCreateDayOfYear">does the user want to create a column for day of year component</param>
      /// <param name="shouldCreateWeekNumber">does the user want to create a column for week number component</param>
      /// <param name="shouldCreateMonthStart">does the user want to create a column for start of the month</param>
      /// <param name="shouldCreateMonthEnd">does the user want to create a column for end of the month</param>
      /// <param name="shouldCreateWeekStart">does the user want to create a column for start of the week</param>
      /// <param name="shouldCreateWeekEnd">does the user want to create a column for end of the week</param>
      /// <param name="shouldCreateHour12">does the user want to create a column for 12 hour clock</param>
      /// <param name="shouldCreateHour24">does the user want to create a column for 24 hour clock</param>
      /// <param name="shouldCreateAmPm">does the user want to create a column for String for AM/PM</param>
      /// <param name="shouldCreateMinutes">does the user want to create a column for minutes in the time component</param>
      /// <param name="shouldCreateSeconds">does the user want to create a column for seconds in the time component</param>
      /// <param name="shouldCreateMilliseconds">does the user want to create a column for milliseconds</param>
      /// <param name="weekStartDay">The week start day configuration to use when performing week related transformations</param>
      /// <param name="format">The optional format to use for formatting the date value as a string</param>
      internal MakeDateTimeColumnsConfig(
        Field fieldToTransform,
        bool shouldCreateYear,
        bool shouldCreateQuarter,
        bool shouldCreateYearQuarter,
        FSharpOption<FunctionsDateTime.DisplayType> monthDisplayType,
        FSharpOption<FunctionsDateTime.DisplayType> yearMonthDisplayType,
        bool shouldCreateDay,
        FSharpOption<FunctionsDateTime.DisplayType> weekdayDisplayType,
        bool shouldCreateDayOfYear,
        bool shouldCreateWeekNumber,
        bool shouldCreateMonthStart,
        bool shouldCreateMonthEnd,
        bool shouldCreateWeekStart,
        bool shouldCreateWeekEnd,
        bool shouldCreateHour12,
        bool shouldCreateHour24,
        bool shouldCreateAmPm,
        bool shouldCreateMinutes,
        bool shouldCreateSeconds,
        bool shouldCreateMilliseconds,
        FunctionsDateTime.WeekStart weekStartDay,
        FSharpOption<string> format
      )
      {
        this.fieldToTransform = fieldToTransform;
        this.shouldCreateYear = shouldCreateYear;
        this.shouldCreateQuarter = shouldCreateQuarter;
        this.shouldCreateYearQuarter = shouldCreateYearQuarter;
        this.monthDisplayType = monthDisplayType;
        this.yearMonthDisplayType = yearMonthDisplayType;
        this.shouldCreateDay = shouldCreateDay;
        this.weekdayDisplayType = weekdayDisplayType;
        this.shouldCreateDayOfYear = shouldCreateDayOfYear;
        this.shouldCreateWeekNumber = shouldCreateWeekNumber;
        this.shouldCreateMonthStart = shouldCreateMonthStart;
        this.shouldCreateMonthEnd = shouldCreateMonthEnd;
        this.shouldCreateWeekStart = shouldCreateWeekStart;
        this.shouldCreateWeekEnd = shouldCreateWeekEnd;
        this.shouldCreateHour12 = shouldCreateHour12;
        this.shouldCreateHour24 = shouldCreateHour24;
        this.shouldCreateAmPm = shouldCreateAmPm;
        this.shouldCreateMinutes = shouldCreateMinutes;
        this.shouldCreateSeconds = shouldCreateSeconds;
        this.shouldCreateMilliseconds = shouldCreateMilliseconds;
        this.weekStart = weekStartDay;
        this.format = format;

      }
      #endregion
    }
    #endregion
    #region Const & Static Data
    #endregion

    #region Static Methods
    /// <summary>
    /// Pairs the new column name with a deferred transformation, so a caller can list several
    /// output columns before any data is mapped.
    /// </summary>
    internal static Tuple<string, FSharpFunc<TColumn, ColumnBase>> MakeColumn<TColumn>(CancellationToken token, string newColName, FSharpFunc<Cell, Cell> mapping) where TColumn : ColumnBase
    {
      // The column is not transformed here; the returned function does the work later, when it is
      // called with the source column, and it uses the token captured now.
      FSharpFunc<TColumn, ColumnBase> createColumn = FSharpFunc<TColumn, ColumnBase>.FromConverter(colToTransform => MakeColumn(token, mapping, colToTransform));
      return new Tuple<string, FSharpFunc<TColumn, ColumnBase>>(newColName, createColumn);
    }

    //Usefule wrapper to create a single column from scratch, with a certain cell length
    internal static ColumnBase MakeColumn(CancellationToken token, FSharpFunc<Cell, Cell> mapping, ColumnBase colToTransform)
    {
      // An empty column is returned as is, without calling the mapping at all.
      if (colToTransform.Length == 0)
      {
        return colToTransform;
      }
      else if (colToTransform is ConstantColumn)
      {
        // A constant column maps its single value once and keeps its length, so no per-row work or
        // cancellation check happens here.
        var asConst = (ConstantColumn)colToTransform;

        return new ConstantColumn(asConst.Length, mapping.Invoke(asConst.Constant));
      }
      else if (colToTransform is CompressedColumn && ((CompressedColumn)colToTransform).IsVocabularyExact)
      {
        var asComp = (CompressedColumn)colToTransform;
        var hasNothing = new FSharpRef<bool>(false);
        var newVocabulary = ArrayModule.MapIndexed(FSharpFunc<int, FSharpFunc<Cell, Cell>>.FromConverter(i => FSharpFunc<Cell, Cell>.FromConverter(cell =>
        {
          // Vocabulary slot 0 is passed through unmapped; every other entry goes through the
          // mapping, so only slots 1 and up can introduce a new Nothing value.
          if (i == 0) return cell;

          // Cancellation is checked once per vocabulary entry rather than per row, since rows are
          // not visited on this path.
          token.ThrowIfCancellationRequested();

          var newCell = mapping.Invoke(cell);

          // Records whether any mapped vocabulary entry became Nothing, so the rebuilt compressed
          // column can report it; the flag is a ref cell because the lambda cannot assign a
          // captured local that F# code reads back.
          hasNothing.contents = hasNothing.contents || newCell.Equals(Cell.Nothing);

          return newCell;
        })), asComp.Vocabulary);

        // Mapping can turn distinct vocabulary entries into equal cells (two dates in the same
        // month both become that month), so the vocabulary is deduplicated while the index vector
        // is kept. The column still has Nothing if it did before or if any mapped entry produced
        // it.
        return CompressedColumn.DeduplicateVocabulary(newVocabulary, asComp.Vector, hasNothing.contents || asComp.HasNothing, true);
      }
      else
      {
        // Fallback for every other column kind: each cell is mapped in order and the builder is
        // sized up front to the source length, so the result has exactly one cell per source cell.
        var builder = new ColumnBuilder(colToTransform.Length);
        SeqModule.Iterate(FSharpFunc<Cell, Unit>.FromConverter(cell =>
        {
          // Cancellation is checked before each cell, so a cancelled token stops the work with an
          // OperationCanceledException and no partial column is returned.
          token.ThrowIfCancellationRequested();

          builder.Add(mapping.Invoke(cell));
          return null;
        }), colToTransform.toSeq());
        return builder.ToColumn();
      }
    }

    /// <summary>
    /// Supplies the shared Nothing cell to callers that need it as a function value.
    /// </summary>
    internal static Cell MkNothing()
    {
      return Cell.Nothing;
    }
    #endregion
  }
}
