/*
 * Provides the date and time functions of the Morph engine, which work on cells that hold dates as
 * OLE Automation (OA) day numbers in decimal form. Most functions check the same thing first: the
 * cell must be a Number that passes IsOADate. They then convert it with DateTime.FromOADate,
 * compute a part, shift, difference or text form, and wrap the answer back into a Number, Text,
 * Boolean or Error cell. Callers pass defaultValueFn to decide what an unusable input yields, and
 * it is invoked only on that path. The nested DisplayType and WeekStart unions pick between name
 * and number output and between Sunday-first and Monday-first weeks. The Curried properties hand
 * out ready-made cell-to-cell functions.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Microsoft.FSharp.Core;

using Morph.DataServices;

namespace Morph.Engine
{
  /// <summary>
  /// Application logic for handling DateTime values
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  internal static class FunctionsDateTime
  {
    /// <summary>
    /// Converts a DateTime to its OA day number, whose fractional part is the time of day; for
    /// example 2000-01-01 at midnight gives 36526 and noon on that day gives 36526.5.
    /// </summary>
    internal static decimal DateAsNumber(DateTime a)
    {
      return Convert.ToDecimal(a.ToOADate());
    }
    
    /// <summary>
    /// Same conversion as DateAsNumber, wrapped straight into a Number cell.
    /// </summary>
    internal static Morph.FSContracts.Cell DateAsCell(DateTime a)
    {
      return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(a.ToOADate()));
    }
    
    /// <summary>
    /// Inverse of DateAsNumber: the decimal is narrowed to double before DateTime.FromOADate reads
    /// whole days and the fractional time.
    /// </summary>
    internal static DateTime NumberAsDate(decimal a)
    {
      return DateTime.FromOADate(Convert.ToDouble(a));
    }
    
    /// <summary>
    /// Every cell-based function below runs a number through this check before calling
    /// DateTime.FromOADate on it, so the accepted date range is set here and not in each function.
    /// </summary>
    internal static bool IsOADate(decimal a)
    {
      return Morph.CSContracts.Util.ContractsUtil.IsOADate(a);
    }
    
    /// <summary>
    /// Uses a parameterless DateTimeFormatInfo, which is culture-independent, so the result does
    /// not change with the thread culture; for example 1 gives "Jan". Values outside 1 to 13 make
    /// GetAbbreviatedMonthName throw ArgumentOutOfRangeException.
    /// </summary>
    internal static string MonthNameFromNumber(int a)
    {
      var f = new DateTimeFormatInfo();
      return f.GetAbbreviatedMonthName(a);
    }
    
    /// <summary>
    /// Reads the abbreviated month name from the current thread culture, so the same month number
    /// can give different text on differently configured hosts.
    /// </summary>
    internal static string MonthNameFromNumberCurrentCulture(int a)
    {
      var f = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat;
      return f.GetAbbreviatedMonthName(a);
    }
    
    /// <summary>
    /// Maps a month 1 to 12 onto quarter 1 to 4 by rounding month/3 up: 1 to 3 give 1, 5 gives
    /// ceil(1.67) = 2, and 12 gives 4.
    /// </summary>
    internal static int CalculateQuarter(int a)
    {
      return Convert.ToInt32(Math.Ceiling(Convert.ToDouble(a) / 3.0));
    }
    
    /// <summary>
    /// Returns the calendar year of a valid date number as a Number cell, for example 36526 gives
    /// 2000; non-numbers and numbers failing IsOADate fall through to defaultValueFn.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateYear(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number)
      {
        var number = ((Morph.FSContracts.Cell.Number)dateValue).Item;
        if (IsOADate(number))
        {
          var date = DateTime.FromOADate(Convert.ToDouble(number));
          return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(date.Year));
        }
      }
      // The F# unit argument is passed as null.
      return defaultValueFn.Invoke(null);
    }
    
    /// <summary>
    /// Typed as a single-argument function from Cell to Cell; the getter returns eh.buw on each
    /// read.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> NdxDateYearCurried
    {
      get
      {
        return eh.buw;
      }
    }
    
    /// <summary>
    /// Produces text such as "Q2" for a date in May, using CalculateQuarter on the month of the
    /// decoded date.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxQuarterAsText(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number)
      {
        var number = ((Morph.FSContracts.Cell.Number)dateValue).Item;
        if (IsOADate(number))
        {
          var date = DateTime.FromOADate(Convert.ToDouble(number));
          // The F# format "Q%d" takes the quarter number, so the text is the letter Q followed by
          // 1 to 4 with no padding.
          return Morph.FSContracts.Cell.NewText(PrintfModule.PrintFormatToStringThen<FSharpFunc<int, string>>(new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>("Q%d")).Invoke(CalculateQuarter(date.Month)));
        }
      }
      return defaultValueFn.Invoke(null);
    }
    
    /// <summary>
    /// Produces year and quarter text; a date in 2024-05 gives "2024-Q2".
    /// </summary>
    internal static Morph.FSContracts.Cell NdxQuarterAndYearAsText(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number)
      {
        var number = ((Morph.FSContracts.Cell.Number)dateValue).Item;
        if (IsOADate(number))
        {
          var date = DateTime.FromOADate(Convert.ToDouble(number));
          // The curried format is applied first to the year and then to the quarter, matching the
          // two %d slots in order.
          return Morph.FSContracts.Cell.NewText(PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, string>>, Unit, string, string, Tuple<int, int>>("%d-Q%d")).Invoke(date.Year).Invoke(CalculateQuarter(date.Month)));
        }
      }
      return defaultValueFn.Invoke(null);
    }
    
    /// <summary>
    /// Returns a month as the invariant abbreviated name, the current-culture abbreviated name, or
    /// the month number, depending on displayType. Only IsShortName and IsName are tested, so any
    /// other case takes the numeric branch.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxMonthDisplay(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, DisplayType displayType, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number)
      {
        var number = ((Morph.FSContracts.Cell.Number)dateValue).Item;
        if (IsOADate(number))
        {
          var date = DateTime.FromOADate(Convert.ToDouble(number));
          var month = date.Month;
          if (displayType.IsIsShortName)
          {
            // A fresh DateTimeFormatInfo is culture-independent, so the short name is the same on
            // every host, for example "Mar".
            var d = new DateTimeFormatInfo();
            return Morph.FSContracts.Cell.NewText(d.GetAbbreviatedMonthName(month));
          }
          else if (displayType.IsIsName)
          {
            // The IsName case goes through MonthNameFromNumberCurrentCulture, which also returns
            // an abbreviated name, but in the thread culture.
            return Morph.FSContracts.Cell.NewText(MonthNameFromNumberCurrentCulture(month));
          }
          else
          {
            // Month numbers come back as plain numbers 1 to 12 without padding.
            return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(month));
          }
        }
      }
      return defaultValueFn.Invoke(null);
    }
    
    /// <summary>
    /// Same choice as NdxMonthDisplay, but always returns text prefixed with the year, so March
    /// 2024 gives "2024-Mar", a culture-dependent name, or "2024-3".
    /// </summary>
    internal static Morph.FSContracts.Cell NdxMonthDisplayAsText(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, DisplayType displayType, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number)
      {
        var number = ((Morph.FSContracts.Cell.Number)dateValue).Item;
        if (IsOADate(number))
        {
          var date = DateTime.FromOADate(Convert.ToDouble(number));
          var month = date.Month;
          if (displayType.IsIsShortName)
          {
            var d = new DateTimeFormatInfo();
            var mn = d.GetAbbreviatedMonthName(month);
            // "%d-%s" takes the year first, then the month name.
            return Morph.FSContracts.Cell.NewText(PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("%d-%s")).Invoke(date.Year).Invoke(mn));
          }
          else if (displayType.IsIsName)
          {
            var monthName = MonthNameFromNumberCurrentCulture(month);
            return Morph.FSContracts.Cell.NewText(PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("%d-%s")).Invoke(date.Year).Invoke(monthName));
          }
          else
          {
            // The month number is not zero-padded, so the result is "2024-3", not "2024-03".
            return Morph.FSContracts.Cell.NewText(PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, string>>, Unit, string, string, Tuple<int, int>>("%d-%d")).Invoke(date.Year).Invoke(month));
          }
        }
      }
      return defaultValueFn.Invoke(null);
    }
    
    /// <summary>
    /// Single-argument Cell function; the getter returns eh.bux on each read.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> NdxMonthDisplayAsTextCurried
    {
      get
      {
        return eh.bux;
      }
    }
    
    /// <summary>
    /// Turns a month number cell into the invariant abbreviated month name. The number goes through
    /// Syntax.__nb279b4346b029d045cf8da34, and only a non-null result whose value lies in 1 to 13
    /// is looked up; anything else gives the invalid-month-number error.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxMonthNameShort(Morph.FSContracts.Cell monthValue)
    {
      if (monthValue.Tag == Morph.FSContracts.Cell.Tags.Number)
      {
        var monthAsInt = Syntax.__nb279b4346b029d045cf8da34(((Morph.FSContracts.Cell.Number)monthValue).Item);
        // The upper bound 13 matches the highest index that GetAbbreviatedMonthName accepts, so
        // the call cannot throw for any value that passes this test.
        if (monthAsInt != null && monthAsInt.Value >= 1 && monthAsInt.Value <= 13)
        {
          var f = new DateTimeFormatInfo();
          return Morph.FSContracts.Cell.NewText(f.GetAbbreviatedMonthName(monthAsInt.Value));
        }
      }
      return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidMonthNumber);
    }
    
    /// <summary>
    /// Same checks as NdxMonthNameShort, but the name comes from the current thread culture through
    /// MonthNameFromNumberCurrentCulture.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxMonthNameLong(Morph.FSContracts.Cell monthValue)
    {
      if (monthValue.Tag == Morph.FSContracts.Cell.Tags.Number)
      {
        var monthAsInt = Syntax.__nb279b4346b029d045cf8da34(((Morph.FSContracts.Cell.Number)monthValue).Item);
        if (monthAsInt != null && monthAsInt.Value >= 1 && monthAsInt.Value <= 13)
        {
          return Morph.FSContracts.Cell.NewText(MonthNameFromNumberCurrentCulture(monthAsInt.Value));
        }
      }
      return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidMonthNumber);
    }
    
    /// <summary>
    /// Returns the day of the month, 1 to 31, of a valid date number; the time fraction is ignored.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateDay(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(date.Day));
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    /// <summary>
    /// Single-argument Cell function; the getter returns eh.buy on each read.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> NdxDateDayCurried
    {
      get
      {
        return eh.buy;
      }
    }
    
    /// <summary>
    /// Moves a date by whole months and returns the new OA number, keeping the time of day. Both
    /// cells must be numbers, the offset must convert through Syntax.__nb279b4346b029d045cf8da34 to
    /// a non-null value, and the date must pass IsOADate.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateShiftMonth(Morph.FSContracts.Cell dateValue, Morph.FSContracts.Cell monthOffset)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && monthOffset.Tag == Morph.FSContracts.Cell.Tags.Number)
      {
        var inputAsInt = Syntax.__nb279b4346b029d045cf8da34(((Morph.FSContracts.Cell.Number)monthOffset).Item);
        var dateNumber = ((Morph.FSContracts.Cell.Number)dateValue).Item;
        // The offset is limited to the open range -10000 to 10000; offsets at or past either bound
        // take the error path.
        if (inputAsInt != null && IsOADate(dateNumber) && inputAsInt.Value > -10000 && inputAsInt.Value < 10000)
        {
          var inputAsDate = DateTime.FromOADate(Convert.ToDouble(dateNumber));
          // AddMonths clamps to the last day of the target month, so January 31 shifted by 1 gives
          // February 28, or February 29 in a leap year.
          var date = inputAsDate.AddMonths(inputAsInt.Value);
          return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(date.ToOADate()));
        }
      }
      return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidOffsetOrOutOfBoundsDate);
    }
    
    /// <summary>
    /// Counts whole years between two valid date numbers, with the result never negative whatever
    /// the argument order; either cell failing the checks gives the invalid-date-number error.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxYearsBetweenDates(Morph.FSContracts.Cell baseDateValue, Morph.FSContracts.Cell newDateValue)
    {
      if (baseDateValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && newDateValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && IsOADate(((Morph.FSContracts.Cell.Number)baseDateValue).Item)
          && IsOADate(((Morph.FSContracts.Cell.Number)newDateValue).Item))
      {
        var baseDateNumber = ((Morph.FSContracts.Cell.Number)baseDateValue).Item;
        var newDateNumber = ((Morph.FSContracts.Cell.Number)newDateValue).Item;
        // The larger number becomes dateA, so swapping the arguments gives the same result.
        var g = (baseDateNumber > newDateNumber
                   ? new Tuple<DateTime, DateTime>(DateTime.FromOADate(Convert.ToDouble(baseDateNumber)),
                                                   DateTime.FromOADate(Convert.ToDouble(newDateNumber)))
                   : new Tuple<DateTime, DateTime>(DateTime.FromOADate(Convert.ToDouble(newDateNumber)),
                                                   DateTime.FromOADate(Convert.ToDouble(baseDateNumber))));
        DateTime dateA = g.Item1, dateB = g.Item2;

        // Takes the year difference minus one, and adds the one back only if dateA's month and day
        // have reached dateB's. For dateA 2024-03-01 and dateB 2020-03-02: 2024-2020-1 = 3, same
        // month but day 1 < 2, so the result is 3; with dateA 2024-03-02 it is 4. Time of day is
        // not compared.
        return Morph.FSContracts.Cell.NewNumber
                 (Convert.ToDecimal(dateA.Year - dateB.Year - 1 + ((dateA.Month > dateB.Month || (dateA.Month == dateB.Month && dateA.Day >= dateB.Day)) ? 1 : 0)));
      }
      else
      {
        return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidDateNumber);
      }
    }
    
    /// <summary>
    /// Builds a date number from separate year, month and day cells, taken in that parameter order.
    /// Each must be a number that Syntax.__nb279b4346b029d045cf8da34 turns into a non-null value.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateNumberMDY(Morph.FSContracts.Cell yearValue, Morph.FSContracts.Cell monthValue, Morph.FSContracts.Cell dayValue)
    {
      if (yearValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && monthValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && dayValue.Tag == Morph.FSContracts.Cell.Tags.Number)
      {
        var year = Syntax.__nb279b4346b029d045cf8da34(((Morph.FSContracts.Cell.Number)yearValue).Item);
        var month = Syntax.__nb279b4346b029d045cf8da34(((Morph.FSContracts.Cell.Number)monthValue).Item);
        var day = Syntax.__nb279b4346b029d045cf8da34(((Morph.FSContracts.Cell.Number)dayValue).Item);
        if (year != null && month != null && day != null)
        {
          var yearAsInt = year.Value;
          var monthAsInt = month.Value;
          var dayAsInt = day.Value;
          // The DateTime constructor does the range checking, so month 13, February 30 or year 0
          // throw ArgumentOutOfRangeException, which is mapped to the same error as non-numeric
          // input.
          try
          {
            var value = new DateTime(yearAsInt, monthAsInt, dayAsInt);
            return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(value.ToOADate()));
          }
          catch (ArgumentOutOfRangeException)
          {
            return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidDateValues);
          }
        }
      }
      return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidDateValues);
    }
    
    /// <summary>
    /// Returns today's local date at midnight as an OA number, so the result has no fractional
    /// part; it changes from call to call across midnight.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateToday(Unit unusedArg)
    {
      var today = DateTime.Today;
      return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(today.ToOADate()));
    }
    
    /// <summary>
    /// Formats a valid date number with a .NET date format string under the invariant culture, so
    /// month and day names in the output are the invariant ones.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateToTextWithCulture(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, string format, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        try
        {
          var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
          // An ArgumentOutOfRangeException raised while decoding or formatting is routed to
          // defaultValueFn, the same as an invalid input.
          return Morph.FSContracts.Cell.NewText(date.ToString(format, CultureInfo.InvariantCulture));
        }
        catch (ArgumentOutOfRangeException)
        {
          return defaultValueFn.Invoke(null);
        }
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    /// <summary>
    /// Formats a date cell using a Text cell as the format string; if the format cell is not text,
    /// or the date is unusable, the result is the invalid-culture-value error.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateFormatAsText(Morph.FSContracts.Cell dateValue, Morph.FSContracts.Cell dateFormat)
    {
      if (dateFormat.Tag == Morph.FSContracts.Cell.Tags.Text)
      {
        // The fallback is wrapped as an F# function, so the error cell is only built when
        // NdxDateToTextWithCulture takes its default path.
        return NdxDateToTextWithCulture(FSharpFunc<Unit, Morph.FSContracts.Cell>.FromConverter(_ => Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidCultureValueInput)), ((Morph.FSContracts.Cell.Text)dateFormat).Item, dateValue);
      }
      else
      {
        return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidCultureValueInput);
      }
    }
    
    /// <summary>
    /// Parses text into a date number using a single exact format string from formatValue under the
    /// invariant culture. A non-text format gives the invalid-format-string error, and any parse
    /// failure gives the could-not-be-parsed error.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateFromTextWithStyles(Morph.FSContracts.Cell dateValue, Morph.FSContracts.Cell formatValue)
    {
      Morph.FSContracts.Cell dateFromTextWithStyles;
      // The date text is obtained through Syntax.TextOfCell before the format cell is checked, so
      // the date cell need not be a Text cell.
      var date = Syntax.TextOfCell(dateValue);
      if (formatValue.Tag == Morph.FSContracts.Cell.Tags.Text)
      {
        var s = date;
        string formats = ((Morph.FSContracts.Cell.Text)formatValue).Item;
        try
        {
          // AllowWhiteSpaces lets leading, trailing and inner extra spaces pass ParseExact. Every
          // exception from parsing or converting becomes the parse error, so this call never
          // throws out of the method.
          dateFromTextWithStyles = Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(DateTime.ParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces).ToOADate()));
        }
        catch (Exception)
        {
          dateFromTextWithStyles = Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalueInputCouldNotBeParsedByProvidedDateFormat);
        }

        return dateFromTextWithStyles;
      }
      else
      {
        return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidFormatStringValueInput);
      }
    }
    
    /// <summary>
    /// Returns the weekday of a valid date number as 1 to 7 with Sunday fixed as 1; there is no
    /// week-start option here.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateDayOfWeekValue(Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        // DayOfWeek runs from Sunday 0 to Saturday 6, so adding 1 gives 1 for Sunday and 7 for
        // Saturday; 36526 (a Saturday) gives 7.
        var dayOfWeek = (int)date.DayOfWeek + 1;
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(dayOfWeek));
      }
      else
      {
        return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidDateInput);
      }
    }
    
    /// <summary>
    /// Returns the current local date and time as an OA number, with the time of day in the
    /// fractional part.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateTimeNow(Unit unusedArg)
    {
      var now = DateTime.Now;
      return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(now.ToOADate()));
    }
    
    /// <summary>
    /// Counts whole calendar months between two OA numbers, whichever is larger, so the result is
    /// never negative. The caller must have checked both with IsOADate, because no check is made
    /// here. The third argument exists only for the call shape and is not read.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateMonthsBetweenDates(decimal firstDateAsNumber, decimal secondDateAsNumber, Unit unusedArg)
    {
      // Orders the dates so that first is the later date and second the earlier one.
      var dateValues = (secondDateAsNumber > firstDateAsNumber
                          ? new Tuple<DateTime, DateTime>(DateTime.FromOADate(Convert.ToDouble(secondDateAsNumber)),
                                                          DateTime.FromOADate(Convert.ToDouble(firstDateAsNumber)))
                          : new Tuple<DateTime, DateTime>(DateTime.FromOADate(Convert.ToDouble(firstDateAsNumber)),
                                                          DateTime.FromOADate(Convert.ToDouble(secondDateAsNumber))));
      DateTime first = dateValues.Item1, second = dateValues.Item2;
      // Whole years between the two, found the same way as in NdxYearsBetweenDates by comparing
      // month and day.
      var yearDifference = first.Year - second.Year -
                           1 + ((first.Month > second.Month || (first.Month == second.Month && first.Day >= second.Day)) ? 1 : 0);
      // Moves the earlier date forward by those whole years, leaving under a year to cover;
      // AddYears turns February 29 into February 28 in non-leap years.
      var valB = second.AddYears(yearDifference);
      decimal monthOffset;
      // Steps month by month from valB while the shifted date has not passed first, stopping at 12
      // at most; the loop has no body because only the final monthOffset matters. Time of day
      // takes part in the <= comparison.
      for (monthOffset = 1M; valB.AddMonths(Convert.ToInt32(monthOffset)) <= first && monthOffset < 12M; monthOffset++) { }

      // Example: earlier 2019-01-20 and later 2020-03-15 give yearDifference 1 and valB
      // 2020-01-20. Offset 1 (2020-02-20) fits and offset 2 (2020-03-20) does not, so monthOffset
      // ends at 2 and the result is 12 + 2 - 1 = 13.
      return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(yearDifference * 12 + monthOffset - 1));
    }
    
    /// <summary>
    /// Cell-level entry for the month count: both cells must be numbers passing IsOADate, otherwise
    /// the result is the invalid-date-number error.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateMonthsBetweenDates(Morph.FSContracts.Cell lastDateValue, Morph.FSContracts.Cell firstDateValue)
    {
      if (lastDateValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && firstDateValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && IsOADate(((Morph.FSContracts.Cell.Number)lastDateValue).Item)
          && IsOADate(((Morph.FSContracts.Cell.Number)firstDateValue).Item))
      {
        // The argument order does not change the result, because the decimal overload sorts the
        // two dates itself; null stands for the unit argument.
        return NdxDateMonthsBetweenDates(((Morph.FSContracts.Cell.Number)firstDateValue).Item, ((Morph.FSContracts.Cell.Number)lastDateValue).Item, null);
      }
      else
      {
        return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidDateNumber);
      }
    }
    
    /// <summary>
    /// Returns the first day of the date's month at midnight, so both the day and the time of day
    /// are dropped.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateWithDateAsFirstDayOfMonth(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        // Building a new DateTime from year and month only is what removes the time fraction from
        // the result.
        var value = new DateTime(date.Year, date.Month, 1);

        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(value.ToOADate()));
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> NdxDateWithDateAsFirstDayOfMonthCurried
    {
      get
      {
        return eh.buz;
      }
    }
    
    /// <summary>
    /// Returns the last day of the date's month at midnight, leap years included.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateWithDateAsLastDayOfMonth(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        // Finds the first day of the following month and steps back one day; for 2024-02-10 that
        // is 2024-03-01 minus one day = 2024-02-29, and for December it rolls into January of the
        // next year and back to December 31.
        var value = new DateTime(date.AddMonths(1).Year, date.AddMonths(1).Month, 1).AddDays(-1.0);
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(value.ToOADate()));
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> NdxDateWithDateAsLastDayOfMonthCurried
    {
      get
      {
        return eh.bva;
      }
    }
    
    /// <summary>
    /// Returns the OA number of the first day of the week that contains dateNumber. No IsOADate
    /// check is made, so callers must validate first. Whole days are subtracted from the decimal,
    /// so any time fraction carries through.
    /// </summary>
    internal static decimal NdxDateAsWeekFirstDate(WeekStart weekStart, decimal dateNumber)
    {
      var date = DateTime.FromOADate(Convert.ToDouble(dateNumber));
      var dayOfWeek = (int)date.DayOfWeek;
      // With Monday origin, Sunday (0) maps to 6 and Monday (1) to 0; with Sunday origin the
      // DayOfWeek value is the offset. For 36526, a Saturday, Sunday origin subtracts 6 to reach
      // 36520, and Monday origin subtracts (6+6)%7 = 5 to reach 36521.
      var offset = weekStart.IsIsMondayOrigin ? (dayOfWeek + 6) % 7 : dayOfWeek;
      return dateNumber - Convert.ToDecimal(offset);
    }
    
    /// <summary>
    /// Cell wrapper around the decimal overload: validates the cell, then returns the week's first
    /// date as a Number cell, or defaultValueFn's value.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateAsWeekFirstDate(WeekStart weekStart, FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var dateNumber = ((Morph.FSContracts.Cell.Number)dateValue).Item;
        return Morph.FSContracts.Cell.NewNumber(NdxDateAsWeekFirstDate(weekStart, dateNumber));
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> NdxDateAsWeekFirstDateCurried
    {
      get
      {
        return eh.bvb;
      }
    }
    
    /// <summary>
    /// Returns the last day of the week, computed as the first day plus 6, so it is Saturday for
    /// Sunday origin and Sunday for Monday origin, with the time fraction kept.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateAsWeekLastDate(WeekStart weekStart, FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var dateNumber = ((Morph.FSContracts.Cell.Number)dateValue).Item;
        var firstDateOfWeekNumber = NdxDateAsWeekFirstDate(weekStart, dateNumber);
        return Morph.FSContracts.Cell.NewNumber(decimal.Add(6.0M, firstDateOfWeekNumber));
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> NdxDateAsWeekLastDateCurried
    {
      get
      {
        return eh.bvc;
      }
    }
    
    /// <summary>
    /// Returns the day of the year, 1 to 366, of a valid date number.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateDayOfYear(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(date.DayOfYear));
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> NdxDateDayOfYearCurried
    {
      get
      {
        return eh.bvd;
      }
    }
    
    /// <summary>
    /// Computes the ISO-8601 week number, 1 to 53, by finding the Thursday of the date's
    /// Monday-to-Sunday week and counting whole weeks from January 1 of that Thursday's year. Only
    /// the week number is returned, not the week-based year.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateWeekOfYear(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var dateNumber = ((Morph.FSContracts.Cell.Number)dateValue).Item;
        var date = DateTime.FromOADate(Convert.ToDouble(dateNumber));
        // Converts DayOfWeek to ISO numbering with Monday 1 and Sunday 7.
        var thursdayNumber = Convert.ToDecimal(((int)date.DayOfWeek + 6) % 7 + 1);
        // Thursday is ISO day 4, so moving by 4 minus the ISO day lands on that week's Thursday,
        // either forward or back.
        var thursdayDateNumber = dateNumber + 4M - thursdayNumber;
        var thursdayDate = DateTime.FromOADate(Convert.ToDouble(thursdayDateNumber));
        // The Thursday's year, not the input's year, decides the week's year; this is how
        // early-January dates can fall into week 52 or 53 of the previous year.
        var firstDayNumberOfYear = Convert.ToDecimal(new DateTime(thursdayDate.Year, 1, 1).ToOADate());
        // Example: 2021-01-01 is a Friday, so its Thursday is 2020-12-31, which is 365 days after
        // 2020-01-01; floor(365/7) + 1 = 53.
        return Morph.FSContracts.Cell.NewNumber(Math.Floor((thursdayDateNumber - firstDayNumberOfYear) / 7M) + 1M);
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpFunc<Morph.FSContracts.Cell, Morph.FSContracts.Cell> NdxDateWeekOfYearCurried
    {
      get
      {
        return eh.bve;
      }
    }
    
    /// <summary>
    /// Returns the weekday either as an invariant abbreviated name, a current-culture abbreviated
    /// name, or a number 1 to 7 whose start depends on weekStart; any displayType other than
    /// IsShortName and IsName takes the numeric branch.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateDayOfWeek(WeekStart weekStart, FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, DisplayType displayType, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        var dayOfWeek = (int)date.DayOfWeek;
        if (displayType.IsIsShortName)
        {
          var d = new DateTimeFormatInfo();
          // Indexes AbbreviatedDayNames by DayOfWeek, which starts at Sunday 0, so 36526 gives
          // "Sat".
          return Morph.FSContracts.Cell.NewText(d.AbbreviatedDayNames[dayOfWeek]);
        }
        else if (displayType.IsIsName)
        {
          var f = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat;
          // Same lookup against the current thread culture, so the text depends on the host
          // settings.
          return Morph.FSContracts.Cell.NewText(f.AbbreviatedDayNames[dayOfWeek]);
        }
        else
        {
          // With Monday origin, Monday gives 1 and Sunday gives 7; with Sunday origin, Sunday
          // gives 1 and Saturday gives 7.
          var dayOfWeekValue = weekStart.IsIsMondayOrigin ? (dayOfWeek + 6) % 7 : dayOfWeek;
          return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(dayOfWeekValue + 1));
        }
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    /// <summary>
    /// Returns the invariant abbreviated day name of a valid date number; non-numbers and invalid
    /// dates give the invalid-input error rather than a caller-chosen default.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateDayOfWeekName(Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var d = new DateTimeFormatInfo();
        var dateNumber = ((Morph.FSContracts.Cell.Number)dateValue).Item;
        var date = DateTime.FromOADate(Convert.ToDouble(dateNumber));
        var dayOfWeek = (int)date.DayOfWeek;
        // The index is compared with the name array's length before use, and the error cell is
        // returned when it is out of range.
        if (dayOfWeek < d.AbbreviatedDayNames.Length)
        {
          return Morph.FSContracts.Cell.NewText(d.AbbreviatedDayNames[dayOfWeek]);
        }
        else
        {
          return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minfailedToCalculateDayOfWeek);
        }
      }
      else
      {
        return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidInput);
      }
    }
    
    /// <summary>
    /// Converts a count of seconds since 1970-01-01 UTC into an OA number for that UTC time. Only
    /// number cells strictly between the two literal bounds are converted; all others give the
    /// invalid-file-time error.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateASPNetFileTimeToDateNumber(Morph.FSContracts.Cell fileTimeValue)
    {
      if (fileTimeValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && (((Morph.FSContracts.Cell.Number)fileTimeValue).Item > -59011459201M && ((Morph.FSContracts.Cell.Number)fileTimeValue).Item < 253402300800M))
      {
        // The cast to long drops any fractional seconds toward zero, so 1.9 is read as 1; 0 gives
        // 1970-01-01, OA number 25569.
        var offset = DateTimeOffset.FromUnixTimeSeconds((long)((Morph.FSContracts.Cell.Number)fileTimeValue).Item);
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(offset.UtcDateTime.ToOADate()));
      }
      else
      {
        return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidFileTimeValue);
      }
    }
    
    /// <summary>
    /// Inverse of NdxDateASPNetFileTimeToDateNumber: reads a valid date number as a UTC wall time
    /// and returns its seconds since 1970-01-01 UTC, so 25569 gives 0.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateConvertDateTimeToASPNetFileTime(Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        // Marking the value as UTC makes the DateTimeOffset use a zero offset, so the host time
        // zone does not shift the result.
        var a = DateTime.SpecifyKind(date, DateTimeKind.Utc);
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(new DateTimeOffset(a).ToUnixTimeSeconds()));
      }
      else
      {
        return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidInput);
      }
    }
    
    /// <summary>
    /// Treats the date number as UTC and converts it to the host's local time zone, including its
    /// daylight-saving rules, so the same input can give different results on different machines.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateConvertDateTimeUtcToLocal(Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        // SpecifyKind only relabels the value; ToLocalTime is what applies the offset.
        var a = DateTime.SpecifyKind(date, DateTimeKind.Utc);
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(a.ToLocalTime().ToOADate()));
      }
      else
      {
        return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidInput);
      }
    }
    
    /// <summary>
    /// Reverse of NdxDateConvertDateTimeUtcToLocal: treats the date number as host local time and
    /// converts it to UTC.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateConvertDateTimeLocalToUtc(Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        var a = DateTime.SpecifyKind(date, DateTimeKind.Local);
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(a.ToUniversalTime().ToOADate()));
      }
      else
      {
        return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidInput);
      }
    }
    
    /// <summary>
    /// Counts Monday-to-Friday days between two valid dates, both ends included; if the end is
    /// before the start the same count is returned negated.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxWeekdaysBetweenDatesINC(Morph.FSContracts.Cell startDateValue, Morph.FSContracts.Cell endDateValue)
    {
      if (startDateValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && endDateValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && IsOADate(((Morph.FSContracts.Cell.Number)startDateValue).Item)
          && IsOADate(((Morph.FSContracts.Cell.Number)endDateValue).Item))
      {
        var endDateAsNumber = ((Morph.FSContracts.Cell.Number)endDateValue).Item;
        var startDateAsNumber = ((Morph.FSContracts.Cell.Number)startDateValue).Item;
        // Orders the two numbers so the arithmetic always runs from the earlier to the later date,
        // and remembers whether to negate at the end.
        var isReversed = endDateAsNumber < startDateAsNumber;
        var dateValues = (isReversed ? new Tuple<decimal, decimal>(endDateAsNumber, startDateAsNumber) : new Tuple<decimal, decimal>(startDateAsNumber, endDateAsNumber));
        var laterDateAsNumber = dateValues.Item2;
        var earlierDateAsNumber = dateValues.Item1;
        // The Sunday-origin week start of the date one week earlier, plus 6, is the Saturday just
        // before the week that contains the earlier date.
        var lastSaturdayNumber = NdxDateAsWeekFirstDate(WeekStart.NewIsSundayOrigin, (earlierDateAsNumber - 7M)) + 6M;
        // The Saturday that ends the week containing the later date.
        var currentSaturdayNumber = NdxDateAsWeekFirstDate(WeekStart.NewIsSundayOrigin, laterDateAsNumber) + 6M;
        // Whole weeks between the two Saturdays minus one, times two, gives the weekend days
        // inside the span that do not come from the partial end weeks.
        var fullWeekendsInDays = (((currentSaturdayNumber - lastSaturdayNumber) / 7M) - 1M) * 2M;
        // The end points are clipped to the weekdays of their weeks: the later date to at most the
        // Friday before currentSaturday, and the earlier date to at least the Monday after
        // lastSaturday. Example: Monday 36528 to the next Monday 36535 gives lastSaturday 36526,
        // currentSaturday 36540 and 2 weekend days, so 36535 - 36528 - 2 + 1 = 6.
        var fullWorkdaysInDays = Math.Min(laterDateAsNumber, currentSaturdayNumber - 1M) - Math.Max(earlierDateAsNumber, lastSaturdayNumber + 2M) - fullWeekendsInDays + 1M;
        if (isReversed)
        {
          return Morph.FSContracts.Cell.NewNumber(-fullWorkdaysInDays);
        }
        else
        {
          return Morph.FSContracts.Cell.NewNumber(fullWorkdaysInDays);
        }
      }
      else
      {
        return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidDateInput);
      }
    }
    
    /// <summary>
    /// Returns a Boolean cell that is true for Saturday and Sunday and false otherwise; invalid
    /// input gives an error cell.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateIsWeekendDay(Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        switch (date.DayOfWeek)
        {
          case DayOfWeek.Sunday:
            return Morph.FSContracts.Cell.NewBoolean(true);
          case DayOfWeek.Saturday:
            return Morph.FSContracts.Cell.NewBoolean(true);
          default:
            return Morph.FSContracts.Cell.NewBoolean(false);
        }
      }
      else
      {
        return Morph.FSContracts.Cell.NewError(bq.bua(744105265));
      }
    }
    
    /// <summary>
    /// Moves a date by whole years and returns the new OA number with the time kept. The offset
    /// must convert through Syntax.__nb279b4346b029d045cf8da34 to a non-null value in the open
    /// range -2000 to 2000, and the date must pass IsOADate.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateShiftYear(Morph.FSContracts.Cell dateValue, Morph.FSContracts.Cell yearOffsetValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && yearOffsetValue.Tag == Morph.FSContracts.Cell.Tags.Number)
      {
        var yearOffset = Syntax.__nb279b4346b029d045cf8da34(((Morph.FSContracts.Cell.Number)yearOffsetValue).Item);
        var dateNumber = ((Morph.FSContracts.Cell.Number)dateValue).Item;
        if (yearOffset != null && IsOADate(dateNumber) && yearOffset.Value < 2000 && yearOffset.Value > -2000)
        {
          var offset = yearOffset.Value;
          var date = DateTime.FromOADate(Convert.ToDouble(dateNumber));
          // AddYears maps February 29 to February 28 when the target year is not a leap year.
          var value = date.AddYears(offset);

          return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(value.ToOADate()));
        }
      }
      return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidInputOrYearOffsetIsntInteger);
    }
    
    /// <summary>
    /// Adds a possibly fractional or negative number of hours to a valid date, so 1.5 adds 90
    /// minutes. The hours cell only needs to be a number, with no range check here.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateShiftHours(Morph.FSContracts.Cell dateValue, Morph.FSContracts.Cell hoursValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && hoursValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        // The decimal hours are narrowed to double for AddHours.
        var value = date.AddHours(Convert.ToDouble(((Morph.FSContracts.Cell.Number)hoursValue).Item));
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(value.ToOADate()));
      }
      else
      {
        return Morph.FSContracts.Cell.NewError(ExpressionElements.Transformation__minvalidInput);
      }
    }
    
    /// <summary>
    /// Returns the hour, 0 to 23, of a valid date number.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateHour(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(date.Hour));
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    /// <summary>
    /// Returns the AM text for hours 0 to 11 and the PM text for 12 to 23, both taken from
    /// ExpressionElements.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateTime12Hour(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        return Morph.FSContracts.Cell.NewText(date.Hour < 12 ? ExpressionElements.Transformation__mintAM : ExpressionElements.Transformation__mintPM);
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    /// <summary>
    /// Returns the hour on a 12-hour clock, 1 to 12.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateTimeHours12(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        // Hours 0 and 12 both give 0 here and are shown as 12, so midnight and noon are both 12
        // and 15:00 gives 3.
        var hourAsInt = date.Hour % 12;
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(hourAsInt == 0 ? 12 : hourAsInt));
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    /// <summary>
    /// Returns the minute, 0 to 59, of a valid date number.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateMinute(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(date.Minute));
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    /// <summary>
    /// Returns the second, 0 to 59, of a valid date number.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateSecond(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(date.Second));
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    /// <summary>
    /// Returns the millisecond part of the decoded time, 0 to 999; it is limited by how finely the
    /// OA double holds the time.
    /// </summary>
    internal static Morph.FSContracts.Cell NdxDateMillisecond(FSharpFunc<Unit, Morph.FSContracts.Cell> defaultValueFn, Morph.FSContracts.Cell dateValue)
    {
      if (dateValue.Tag == Morph.FSContracts.Cell.Tags.Number
          && IsOADate(((Morph.FSContracts.Cell.Number)dateValue).Item))
      {
        var date = DateTime.FromOADate(Convert.ToDouble(((Morph.FSContracts.Cell.Number)dateValue).Item));
        return Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(date.Millisecond));
      }
      else
      {
        return defaultValueFn.Invoke(null);
      }
    }
    
    /// <summary>
    /// Three-case F# union with no data, kept as an int tag: IsShortName 0, IsName 1, IsNumeric 2.
    /// A single shared instance exists per case, and equality, hashing and ordering all go through
    /// the tag alone.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class DisplayType : IEquatable<DisplayType>, IStructuralEquatable, IComparable<DisplayType>, IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;
      
      [DebuggerNonUserCode]
      internal DisplayType(int tag)
      {
        _tag = tag;
      }
      
      /// <summary>
      /// Shared instance for tag 0; NewIsShortName returns this same object.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly DisplayType IsShortName = new DisplayType(0);
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal static DisplayType NewIsShortName
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        get
        {
          return IsShortName;
        }
      }
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsIsShortName
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 0;
        }
      }
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly DisplayType IsName = new DisplayType(1);
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal static DisplayType NewIsName
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        get
        {
          return IsName;
        }
      }
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsIsName
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 1;
        }
      }
      
      /// <summary>
      /// Shared instance for tag 2, the numeric output case.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly DisplayType IsNumeric = new DisplayType(2);
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal static DisplayType NewIsNumeric
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        get
        {
          return IsNumeric;
        }
      }
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsIsNumeric
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 2;
        }
      }
      
      /// <summary>
      /// Tag is the only state, and every case test, comparison, hash and equality reads it.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag;
        }
      }
      
      /// <summary>
      /// Debugger display text, built with the F# structured format "%+0.8A".
      /// </summary>
      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DisplayType, string>>(new PrintfFormat<FSharpFunc<DisplayType, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }
      
      /// <summary>
      /// Formats the case with F# "%+A", so the text is the case name.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DisplayType, string>>(new PrintfFormat<FSharpFunc<DisplayType, string>, Unit, string, string, DisplayType>("%+A")).Invoke(this);
      }
      
      /// <summary>
      /// Orders cases by tag difference, so IsShortName.CompareTo(IsNumeric) gives -2. A null
      /// argument sorts before any instance and yields 1.
      /// </summary>
      public int CompareTo(DisplayType obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            var _this = _tag;
            var other = obj._tag;
            if (_this == other)
            {
              return 0;
            }
            else
            {
              return _this - other;
            }
          }
          else
          {
            return 1;
          }
        }
        else if (obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }
      
      /// <summary>
      /// Casts the argument to DisplayType, so an object of another type raises
      /// InvalidCastException.
      /// </summary>
      public int CompareTo(object obj)
      {
        return CompareTo((DisplayType) obj);
      }
      
      /// <summary>
      /// The comparer argument is not used; the result is the same tag difference as the typed
      /// CompareTo.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        var other = (DisplayType) obj;
        if (this != null)
        {
          if ((DisplayType) obj != null)
          {
            var _this = _tag;
            var other2 = other._tag;
            if (_this == other2)
            {
              return 0;
            }
            else
            {
              return _this - other2;
            }
          }
          else
          {
            return 1;
          }
        }
        else if ((DisplayType) obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }
      
      /// <summary>
      /// The hash is the tag itself, 0 to 2, and the comparer is not used.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          return _tag;
        }
        
        return 0;
      }
      
      /// <summary>
      /// Goes through the comparer overload, which returns the tag.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      
      /// <summary>
      /// True only for another DisplayType with the same tag; the comparer is not used.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj is DisplayType)
          {
            var _this = _tag;
            var other = ((DisplayType) obj)._tag;
            return _this == other;
          }
          else
          {
            return false;
          }
        }
        else
        {
          return obj == null;
        }
      }
      
      /// <summary>
      /// Equal exactly when both tags match; a null argument gives false.
      /// </summary>
      public bool Equals(DisplayType obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            var _this = _tag;
            var other = obj._tag;
            return _this == other;
          }
          else
          {
            return false;
          }
        }
        else
        {
          return obj == null;
        }
      }
      
      /// <summary>
      /// Non-DisplayType objects, null included, give false; otherwise the typed Equals decides.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        var _this = obj as DisplayType;
        if (_this != null)
        {
          return Equals(_this);
        }
        else
        {
          return false;
        }
      }
    }
    
    /// <summary>
    /// Two-case F# union with no data, kept as an int tag: IsSundayOrigin 0 and IsMondayOrigin 1.
    /// The week functions only test IsIsMondayOrigin, so every other value counts as Sunday origin.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
    internal sealed class WeekStart : IEquatable<WeekStart>, IStructuralEquatable, IComparable<WeekStart>, IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;
      
      [DebuggerNonUserCode]
      internal WeekStart(int tag)
      {
        _tag = tag;
      }
      
      /// <summary>
      /// Shared Sunday-origin instance, which NdxWeekdaysBetweenDatesINC passes through
      /// NewIsSundayOrigin.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly WeekStart IsSundayOrigin = new WeekStart(0);
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal static WeekStart NewIsSundayOrigin
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        get
        {
          return IsSundayOrigin;
        }
      }
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsIsSundayOrigin
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 0;
        }
      }
      
      /// <summary>
      /// Shared Monday-origin instance; choosing it moves week starts to Monday and day numbers to
      /// Monday = 1.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly WeekStart IsMondayOrigin = new WeekStart(1);
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal static WeekStart NewIsMondayOrigin
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        get
        {
          return IsMondayOrigin;
        }
      }
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsIsMondayOrigin
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 1;
        }
      }
      
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag;
        }
      }
      
      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<WeekStart, string>>(new PrintfFormat<FSharpFunc<WeekStart, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }
      
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<WeekStart, string>>(new PrintfFormat<FSharpFunc<WeekStart, string>, Unit, string, string, WeekStart>("%+A")).Invoke(this);
      }
      
      /// <summary>
      /// Orders by tag difference, so Sunday origin sorts before Monday origin; a null argument
      /// gives 1.
      /// </summary>
      public int CompareTo(WeekStart obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            var _this = _tag;
            var other = obj._tag;
            if (_this == other)
            {
              return 0;
            }
            else
            {
              return _this - other;
            }
          }
          else
          {
            return 1;
          }
        }
        else if (obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }
      
      /// <summary>
      /// Casts the argument to WeekStart, so an object of another type raises InvalidCastException.
      /// </summary>
      public int CompareTo(object obj)
      {
        return CompareTo((WeekStart) obj);
      }
      
      public int CompareTo(object obj, IComparer comp)
      {
        var other = (WeekStart) obj;
        if (this != null)
        {
          if ((WeekStart) obj != null)
          {
            var _this = _tag;
            var other2 = other._tag;
            if (_this == other2)
            {
              return 0;
            }
            else
            {
              return _this - other2;
            }
          }
          else
          {
            return 1;
          }
        }
        else if ((WeekStart) obj != null)
        {
          return -1;
        }
        else
        {
          return 0;
        }
      }
      
      /// <summary>
      /// The hash is the tag, 0 or 1, and the comparer is not used.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          return _tag;
        }
        
        return 0;
      }
      
      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      
      /// <summary>
      /// True only for another WeekStart with the same tag; the comparer is not used.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj is WeekStart)
          {
            var _this = _tag;
            var other = ((WeekStart) obj)._tag;
            return _this == other;
          }
          else
          {
            return false;
          }
        }
        else
        {
          return obj == null;
        }
      }
      
      public bool Equals(WeekStart obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            var _this = _tag;
            var other = obj._tag;
            return _this == other;
          }
          else
          {
            return false;
          }
        }
        else
        {
          return obj == null;
        }
      }
      
      /// <summary>
      /// Non-WeekStart objects, null included, give false; otherwise the typed Equals compares
      /// tags.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        var _this = obj as WeekStart;
        if (_this != null)
        {
          return Equals(_this);
        }
        else
        {
          return false;
        }
      }
    }
  }
}
