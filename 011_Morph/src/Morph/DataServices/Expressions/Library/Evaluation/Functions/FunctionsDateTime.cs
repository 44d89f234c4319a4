/*
 * Evaluates date and time functions for expression cells, where a date is a decimal OLE Automation
 * serial: whole days counted from the OLE base date, plus a fraction for the time of day. Most
 * public fun* methods follow one path: check that the Cell is a Number, check it with isValidDate,
 * convert it through DateTime.FromOADate, compute with DateTime, and wrap the result as a Number
 * serial, a Text or an Error Cell. The *WithDefault variants take a function that yields the
 * failure Cell, and each short wrapper passes one of the nested singleton default classes.
 * DisplayType and WeekStart are tag-based options that pick the output form and the first day of
 * the week. Workday counting combines weekday arithmetic on serials with include and exclude lists
 * parsed from newline-separated yyyyMMdd text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.FSContracts;
using System.Threading;
using System.Globalization;
using static Morph.FSContracts.Helper;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.PrintfModule;
using static Microsoft.FSharp.Core.OptionModule;

namespace Morph.DataServices.Expressions.Library.Evaluation.Functions
{
    public static partial class FunctionsDateTime
    {

        /// <summary>
        /// Converts through double. ToOADate gives whole days since the OLE base date plus a time
        /// fraction, so 12:00 on the day after the base is 1.5. Convert.ToDecimal(double) keeps at
        /// most 15 significant digits, which bounds the precision of the time fraction.
        /// </summary>
        public static decimal dateToDecimal(DateTime date) => Convert.ToDecimal(date.ToOADate());

        /// <summary>
        /// Gives the same serial as dateToDecimal, wrapped as a Number Cell so that a DateTime can
        /// be returned directly as a formula result.
        /// </summary>
        public static Cell dateToNumber(DateTime date) => Cell.NewNumber(Convert.ToDecimal(date.ToOADate()));

        /// <summary>
        /// Returns the shared OleDateValidator singleton on each access. The date functions call it
        /// before DateTime.FromOADate, which throws ArgumentException for values outside the OLE
        /// range, so such numbers take the error or default path instead.
        /// </summary>
        public static FSharpFunc<decimal, bool> isValidDate => OleDateValidator.Instance;

        /// <summary>
        /// Returns the calendar year of a valid date serial as a Number; the time fraction has no
        /// effect. A non-Number cell or an invalid serial yields whatever defaultValueFn returns.
        /// </summary>
        public static Cell funYearWithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                DateTime date = DateTime.FromOADate(Convert.ToDouble(oadate));
                return Cell.NewNumber(Convert.ToDecimal(date.Year));
            }
            else
                return defaultValueFn.Invoke(null);
        }

        /// <summary>
        /// This is the plain year function; an invalid argument gets YearDefault's error.
        /// </summary>
        public static Cell funYear(Cell input) => funYearWithDefault(YearDefault.Instance, input);

        /// <summary>
        /// Returns the quarter of a valid date as Text of the form Q1 to Q4, and otherwise the
        /// default Cell.
        /// </summary>
        public static Cell funQuarterWithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                // PrintFormatToStringThen with "Q%d" is the F# sprintf form. It yields a function
                // from int to string, which is invoked once below.
                var func = PrintFormatToStringThen<FSharpFunc<int, string>>(new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>("Q%d"));

                var month = date.Month;

                // The quarter is the ceiling of month / 3. Months 1-3 give 1, month 5 gives
                // ceiling(1.67) = 2 and month 12 gives 4, so the text runs from "Q1" to "Q4".
                return Cell.NewText(func.Invoke((int)Math.Ceiling(month / 3.0)));
            }
            else
                return defaultValueFn.Invoke(null);
        }

        /// <summary>
        /// Returns year and quarter together as one Text cell for a valid date; the result is Text
        /// even though both parts are numbers.
        /// </summary>
        public static Cell funYearQuarterWithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;

                // The curried format takes the year first and the quarter second. "%d Q%d" joins
                // them with one space, so year Y with month 8 gives "Y Q3".
                var func = PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, string>>, Unit, string, string, Tuple<int, int>>("%d Q%d"));
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));

                var y = date.Year;
                // This uses the same ceiling rule as funQuarterWithDefault, so months 7-9 map to
                // 3.
                var q = (int)Math.Ceiling(date.Month / 3.0);

                return Cell.NewText(func.Invoke(y).Invoke(q));
            }
            else
                return defaultValueFn.Invoke(null);
        }

        public static Cell funYearQuarter(Cell cell) => funYearQuarterWithDefault(YearQuarterDefault.Instance, cell);

        /// <summary>
        /// Returns the month of a valid date serial in one of three forms chosen by displayType: an
        /// invariant English abbreviation, the text from localMonth, or the month number 1-12. The
        /// number form is the fallthrough for any tag that is neither English nor Local.
        /// </summary>
        public static Cell funMonthWithDisplayType(FSharpFunc<Unit, Cell> defaultValueFn, DisplayType displayType, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                var month = date.Month;

                if (displayType.IsEnglish)
                {
                    // A newly built DateTimeFormatInfo carries the invariant culture's names, so
                    // month 3 always gives "Mar" whatever the thread culture is. Only the Local
                    // branch varies.
                    var info = new DateTimeFormatInfo();
                    return Cell.NewText(info.GetAbbreviatedMonthName(month).ToString());
                }

                else if (displayType.IsLocal)
                    return Cell.NewText(localMonth(month));

                else
                    return Cell.NewNumber(Convert.ToDecimal(month));
            }
            else
                return defaultValueFn.Invoke(null);
        }

        /// <summary>
        /// Combines year and month into one Text cell, with the month shown as in
        /// funMonthWithDisplayType; even the number form returns Text, not a Number.
        /// </summary>
        public static Cell funYearMonthWithDisplayType(FSharpFunc<Unit, Cell> defaultValueFn, DisplayType displayType, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                var month = date.Month;

                if (displayType.IsEnglish)
                {
                    string smonth;
                    var info = new DateTimeFormatInfo();
                    smonth = info.GetAbbreviatedMonthName(month).ToString();
                    // The year comes first, then the month name, separated by one space: month 3
                    // in the English form gives "Y Mar" for year Y.
                    var funcEng = PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("%d %s"));
                    return Cell.NewText(funcEng.Invoke(date.Year).Invoke(smonth));
                }

                else if (displayType.IsLocal)
                {
                    var lMonth = localMonth(month);
                    // This is the same "%d %s" layout as the English branch, with the localMonth
                    // text in place of the invariant abbreviation.
                    var funcLocal = PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("%d %s"));
                    return Cell.NewText(funcLocal.Invoke(date.Year).Invoke(lMonth));
                }

                else
                {
                    // %d does not pad, so month 3 gives "Y 3" rather than "Y 03".
                    var func = PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, string>>, Unit, string, string, Tuple<int, int>>("%d %d"));
                    return Cell.NewText(func.Invoke(date.Year).Invoke(month));

                }

            }
            else
                return defaultValueFn.Invoke(null);
        }

        /// <summary>
        /// Returns the numeric month of a date; MonthDefault supplies the error for invalid input.
        /// </summary>
        public static Cell funMonth(Cell cell) => funMonthWithDisplayType(MonthDefault.Instance, DisplayType.InNumber, cell);

        /// <summary>
        /// Unlike funMonth, this takes a month number as its argument, not a date serial, and
        /// returns its invariant English abbreviation.
        /// </summary>
        public static Cell funMonthName(Cell _arg1)
        {
            if (_arg1 is Cell.Number n1)
            {
                var monthOpt = Shared.ToOptionalInt(n1.Item);
                // An input with no int value from ToOptionalInt, or a value outside 1..12, returns
                // the error cell.
                if (monthOpt != null && monthOpt.Value >= 1 && monthOpt.Value <= 12)
                {
                    var month = monthOpt.Value;
                    DateTimeFormatInfo info = new System.Globalization.DateTimeFormatInfo();
                    // 1 gives "Jan" and 12 gives "Dec". GetAbbreviatedMonthName accepts 13 and
                    // returns an empty name for it in the Gregorian calendar, so the upper bound
                    // of 12 above keeps a blank result from being returned.
                    return Cell.NewText(info.GetAbbreviatedMonthName(month).ToString());
                }
            }

            return Cell.NewError("Not in the month range");
        }

        /// <summary>
        /// Uses the same 1-12 check as funMonthName, but takes the text from localMonth instead of
        /// the invariant names; numbers outside the range get the same error.
        /// </summary>
        public static Cell funMonthNameLocal(Cell _arg1)
        {
            if (_arg1 is Cell.Number n1)
            {
                var monthOpt = Shared.ToOptionalInt(n1.Item);
                if (monthOpt != null && monthOpt.Value >= 1 && monthOpt.Value <= 12)
                {
                    var month = monthOpt.Value;
                    return Cell.NewText(localMonth(month));

                }
            }

            return Cell.NewError("Not in the month range");
        }

        /// <summary>
        /// Returns the day of the month, 1 to 31, of a valid date serial as a Number.
        /// </summary>
        public static Cell funDayWithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                return Cell.NewNumber(Convert.ToDecimal(date.Day));
            }
            else
                return defaultValueFn.Invoke(null);
        }

        /// <summary>
        /// This is the plain day function; DayDefault supplies the error.
        /// </summary>
        public static Cell funDay(Cell cell) => funDayWithDefault(DayDefault.Instance, cell);

        /// <summary>
        /// Shifts a date serial by a whole number of months. Both cells must be Numbers and the
        /// month count must yield an int from Shared.ToOptionalInt; every failed check falls
        /// through to the single error at the end.
        /// </summary>
        public static Cell funAddMonths(Cell _arg1_0, Cell _arg1_1)
        {
            if (_arg1_0 is Cell.Number n1)
                if (_arg1_1 is Cell.Number n2)
                {
                    var monthsOpt = Shared.ToOptionalInt(n2.Item);
                    if (monthsOpt != null)
                    {
                        var months = monthsOpt.Value;
                        // The count must lie strictly between -10000 and 10000, so 9999 is the
                        // largest shift accepted in either direction.
                        if (isValidDate.Invoke(n1.Item) && months > -10000 && months < 10000)
                        {
                            var oadate = n1.Item;
                            // AddMonths keeps the time of day and clamps the day to the target
                            // month's length: day 31 plus one month into a 30-day month lands on
                            // day 30.
                            DateTime datetime = DateTime.FromOADate(Convert.ToDouble(oadate)).AddMonths(months);
                            return Cell.NewNumber(Convert.ToDecimal(datetime.ToOADate()));
                        }
                    }
                }

            return Cell.NewError("Enter a valid date and integer months value");
        }

        /// <summary>
        /// Counts completed years between two date serials, given in either order; both must be
        /// Numbers that pass isValidDate.
        /// </summary>
        public static Cell funAge(Cell _arg1_0, Cell _arg1_1)
        {
            if (_arg1_0 is Cell.Number n1)
                if (_arg1_1 is Cell.Number n2)
                    if (isValidDate.Invoke(n1.Item) && isValidDate.Invoke(n2.Item))
                    {
                        var oadate2 = n2.Item;
                        var oadate1 = n1.Item;
                        DateTime date1, date2;
                        // Orders the pair so that date1 is the later date and date2 the earlier,
                        // so the result is never negative.
                        if (oadate1 > oadate2)
                        {
                            date1 = DateTime.FromOADate(Convert.ToDouble(oadate1));
                            date2 = DateTime.FromOADate(Convert.ToDouble(oadate2));
                        }
                        else
                        {
                            date1 = DateTime.FromOADate(Convert.ToDouble(oadate2));
                            date2 = DateTime.FromOADate(Convert.ToDouble(oadate1));
                        }
                        // age is 1 when the earlier date's month and day have been reached in the
                        // later date's year. The months are compared first and the days only when
                        // the months are equal; time of day plays no part.
                        var age = date2.Month <= date1.Month && ((date2.Month == date1.Month && date2.Day <= date1.Day) || date2.Month < date1.Month) ? 1 : 0;
                        // The result is the year difference minus one, plus age. With the earlier
                        // date on month 3 day 15 and the later on month 3 day 14 ten years on, age
                        // is 0 and the result is 10 - 1 + 0 = 9; one day later age is 1 and the
                        // result is 10. Equal dates give 0 - 1 + 1 = 0.
                        return Cell.NewNumber(Convert.ToDecimal(date1.Year - date2.Year - 1 + age));
                    }

            return Cell.NewError("Enter a valid date");
        }

        /// <summary>
        /// Builds a date serial from year, month and day Numbers, each of which must give an int
        /// through Shared.ToOptionalInt. A missing value or a non-Number cell ends at the generic
        /// invalid-value error.
        /// </summary>
        public static Cell funMakeDate(Cell _arg1_0, Cell _arg1_1, Cell _arg1_2)
        {
            if (_arg1_0 is Cell.Number n1)
            {
                var yearOpt = Shared.ToOptionalInt(n1.Item);
                if (yearOpt != null && _arg1_1 is Cell.Number n2)
                {
                    var monthOpt = Shared.ToOptionalInt(n2.Item);
                    if (monthOpt != null && _arg1_2 is Cell.Number n3)
                    {
                        var dayOpt = Shared.ToOptionalInt(n3.Item);
                        if (dayOpt != null)
                        {
                            var year = yearOpt.Value;
                            var month = monthOpt.Value;
                            var day = dayOpt.Value;

                            // Two-digit years are rejected before the date is built, so 24 returns
                            // an error instead of being read as some nearby year; years of 100 and
                            // above go on.
                            if (year < 100)
                                return Cell.NewError("Year must have more than 2 digits");

                            try
                            {
                                // The DateTime constructor checks the combination. Month 13, day 0
                                // or day 30 in month 2 throw ArgumentOutOfRangeException, which
                                // becomes an error cell below.
                                var datetime = new DateTime(year, month, day);
                                return Cell.NewNumber(Convert.ToDecimal(datetime.ToOADate()));
                            }
                            catch (Exception ex)
                            {
                                // Only these two exception types are mapped to error cells; the
                                // range error keeps the same text as the generic failure at the
                                // end.
                                if (ex is ArgumentOutOfRangeException)
                                    return Cell.NewError("Invalid year, month or day value");

                                if (ex is OverflowException)
                                    return Cell.NewError("Year must have more than 2 digits");

                                // Any other exception type propagates to the caller, and the bare
                                // throw keeps its stack trace.
                                throw;
                            }
                        }
                    }
                }
            }

            return Cell.NewError("Invalid year, month or day value");
        }

        /// <summary>
        /// Returns the local current date at midnight, so the serial is a whole number; the unit
        /// argument is ignored.
        /// </summary>
        public static Cell funToday(Unit _arg1)
        {
            var date = DateTime.Today;
            return Cell.NewNumber(Convert.ToDecimal(date.ToOADate()));
        }

        /// <summary>
        /// Requires the format argument to be Text and passes it, with the date cell, to
        /// funFormatString. FormatDefault is that call's fallback result.
        /// </summary>
        public static Cell funFormat(Cell dateCell, Cell formatCell)
        {
            if (formatCell is Cell.Text t1)
            {
                return funFormatString(FormatDefault.Instance, t1.Item, dateCell);
            }
            else
                return Cell.NewError("'format' function: format value should be a string");
        }

        /// <summary>
        /// Parses text into a date serial. A Text second argument is used as an exact format, a
        /// blank one starts format detection, and any other cell type gives an error.
        /// </summary>
        public static Cell funDate(Cell _arg1_0, Cell _arg1_1)
        {
            // Shared.CellText turns the first cell into text before the format is examined, so
            // both branches parse the same string.
            var date = Shared.CellText(_arg1_0);
            switch (_arg1_1)
            {
                case Cell.Text f1:
                    {
                        try
                        {
                            var d = date;
                            var f = f1.Item;
                            // ParseExact uses the invariant culture, so month names and separators
                            // in the format are read in invariant form, and AllowWhiteSpaces
                            // accepts spaces in the text. Any parse exception becomes the single
                            // generic error below.
                            var dt1 = DateTime.ParseExact(d, f, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
                            return Cell.NewNumber(Convert.ToDecimal(dt1.ToOADate()));
                        }
                        catch (Exception)
                        {
                            return Cell.NewError("Unknown date conversion error");
                        }
                    }
                // A discard pattern with a guard: it matches any cell whose IsBlank is true, after
                // the Text case has been tried.
                case var _ when _arg1_1.IsBlank:
                    {
                        try
                        {
                            var d = date;
                            // DateTimeHelper.dectectDateText classifies the text. Unique carries
                            // one format string, which is then used for ParseExact; Ambiguous
                            // leads to an error; any other result is reported as undetectable.
                            var detectionResult = DateTimeHelper.dectectDateText(d);
                            switch (detectionResult)
                            {
                                case DateTimeHelper.DetectionResult.Unique caseUnique:
                                    {
                                        var f = caseUnique.Fmt;
                                        var res = DateTime.ParseExact(d, f, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
                                        return Cell.NewNumber(Convert.ToDecimal(res.ToOADate()));
                                    }
                                case DateTimeHelper.DetectionResult.Ambiguous _:
                                    return Cell.NewError("Ambiguous date format.");

                                default:
                                    return Cell.NewError("Text cannot be converted to a date detecting format automatically. See 'dec_detect' for more information.");
                            }

                        }
                        catch (Exception)
                        {
                            return Cell.NewError("Unknown date conversion error");
                        }
                    }

                default:
                    return Cell.NewError("Conversion date value should be a number or a string");
            }
        }

        /// <summary>
        /// Returns the day of the week as 1-7. DayOfWeek numbers Sunday as 0, so Sunday gives 1,
        /// Monday 2 and Saturday 7.
        /// </summary>
        public static Cell funWeekDay(Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
                {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                return Cell.NewNumber(Convert.ToDecimal(((int)date.DayOfWeek) + 1));
            }
            return Cell.NewError("Incorrect argument");
        }

        /// <summary>
        /// Returns the local current date and time; the serial includes a fraction for the time of
        /// day, so 18:00 adds 0.75.
        /// </summary>
        public static Cell funNow(Unit _arg1)
        {
            var date = DateTime.Now;
            return Cell.NewNumber(Convert.ToDecimal(date.ToOADate()));
        }

        /// <summary>
        /// Counts completed months between two date serials given in either order and returns a
        /// non-negative Number. The unit parameter is not read.
        /// </summary>
        internal static Cell MonthsBetween(decimal firstDate, decimal secondDate, Unit unit)
        {
            DateTime dateTime1, dateTime2;
            // dateTime1 becomes the later date and dateTime2 the earlier.
            if (secondDate > firstDate)
            {
                dateTime1 = DateTime.FromOADate(Convert.ToDouble(secondDate));
                dateTime2 = DateTime.FromOADate(Convert.ToDouble(firstDate));
            }
            else
            {
                dateTime1 = DateTime.FromOADate(Convert.ToDouble(firstDate));
                dateTime2 = DateTime.FromOADate(Convert.ToDouble(secondDate));
            }
            // age is 1 when the later date's month and day are on or after the earlier date's,
            // which means a full-year anniversary has been reached in the later year.
            var age = dateTime1.Month > dateTime2.Month
                || (dateTime1.Month == dateTime2.Month && dateTime1.Day >= dateTime2.Day) ? 1 : 0;
            // This gives the full years between the two dates.
            var year = dateTime1.Year - dateTime2.Year - 1 + age;
            // Moves the earlier date forward by those full years, so that fewer than twelve months
            // remain to be counted.
            var tempDate = dateTime2.AddYears(year);
            var month = 1;
            // Steps month by month from tempDate while the stepped date is still on or before the
            // later date, time of day included; the cap of 12 bounds the loop. On exit, month is
            // one past the last step that fit, hence the - 1 below.
            while (DateTime.Compare(tempDate.AddMonths(month), dateTime1) <= 0 && month < 12)
            {
                month = month + 1;
            }
            // With the earlier date on day 10 of month 1 and the later on day 9 of month 4 of the
            // same year: age is 1 and year is 0. Month 1 and month 2 steps fit (day 10 of months 2
            // and 3), the month 3 step does not, so month ends at 3 and the result is 0 * 12 + 3 -
            // 1 = 2.
            return Cell.NewNumber(Convert.ToDecimal(year * 12 + month - 1));
        }

        /// <summary>
        /// Returns the number of completed months between two valid date serials.
        /// </summary>
        public static Cell funAgeMonths(Cell _arg1_0, Cell _arg1_1)
        {
            if (_arg1_0 is Cell.Number n1)
                if (_arg1_1 is Cell.Number n2)
                    if (isValidDate.Invoke(n1.Item) && isValidDate.Invoke(n2.Item))
                    {
                        var b = n2.Item;
                        var a = n1.Item;
                        // The arguments are passed second first, but MonthsBetween orders them
                        // itself, so swapping them does not change the result. The null third
                        // argument fills the unused unit parameter.
                        return MonthsBetween(b, a, null);
                    }
            return Cell.NewError("Enter valid date");
        }

        /// <summary>
        /// Returns the first day of the month of a valid date.
        /// </summary>
        public static Cell funMonthStartWithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));

                // Building the date from year and month alone drops the time of day, so the result
                // is a whole-number serial.
                var startDate = new DateTime(date.Year, date.Month, 1);
                return Cell.NewNumber(Convert.ToDecimal(startDate.ToOADate()));
            }
            else
                return defaultValueFn.Invoke(null);

        }

        public static Cell funMonthStart(Cell cell) => funMonthStartWithDefault(MonthStartDefault.Instance, cell);

        /// <summary>
        /// Returns the last day of the month of a valid date, at midnight.
        /// </summary>
        public static Cell funMonthEndWithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));

                // AddMonths may clamp the day (day 31 of month 1 becomes the last day of month 2),
                // but only its year and month are used afterwards.
                var newMonth = date.AddMonths(1);
                var startOfNextMonth = new DateTime(newMonth.Year, newMonth.Month, 1);
                // Stepping back one day from the 1st of the next month gives the last day of the
                // original month: day 28 or 29 for month 2, and day 31 for month 12.
                var endDate = startOfNextMonth.AddDays(-1);
                return Cell.NewNumber(Convert.ToDecimal(endDate.ToOADate()));
            }
            else
                return defaultValueFn.Invoke(null);
        }
        public static Cell funMonthEnd(Cell cell) => funMonthEndWithDefault(MonthEndDefault.Instance, cell);

        /// <summary>
        /// Returns the serial of the first day of the week that contains dt. The offset is
        /// subtracted from the decimal itself, so any time-of-day fraction of dt is kept.
        /// </summary>
        public static decimal getWeekStart(WeekStart weekStart, decimal dt)
        {
            var date = DateTime.FromOADate(Convert.ToDouble(dt));
            var dayIndex = (int)date.DayOfWeek;

            int dayOffset;
            switch (weekStart)
            {
                case var _ when weekStart.IsMonday:
                    // For a Monday start, DayOfWeek is shifted so that Monday is 0 and Sunday 6:
                    // Wednesday (3) gives (3 + 6) % 7 = 2 and Sunday (0) gives 6.
                    dayOffset = (dayIndex + 6) % 7;
                    break;

                default:
                    // Any tag other than Monday uses DayOfWeek directly, so a Wednesday goes back
                    // 3 days to Sunday.
                    dayOffset = dayIndex;
                    break;
            }
            return dt - Convert.ToDecimal(dayOffset);
        }

        /// <summary>
        /// Returns the week-start serial for a valid date. The result keeps the input's time
        /// fraction, so it is not always midnight.
        /// </summary>
        public static Cell funWeekStartWithDefault(WeekStart weekStart, FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var dt = n1.Item;
                return Cell.NewNumber(getWeekStart(weekStart, dt));
            }
            else
                return defaultValueFn.Invoke(null);
        }

        /// <summary>
        /// The default form starts weeks on Sunday.
        /// </summary>
        public static Cell funWeekStart(Cell cell) => funWeekStartWithDefault(WeekStart.Sunday, WeekStartDefault.Instance, cell);

        /// <summary>
        /// Returns the last day of the week that contains a valid date, measured from the chosen
        /// week start.
        /// </summary>
        public static Cell funWeekEndWithDefault(WeekStart weekStart, FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var dt = n1.Item;
                var _weekStart = getWeekStart(weekStart, dt);
                // Adding six days to the week start gives Saturday for a Sunday start and Sunday
                // for a Monday start, with the input's time fraction kept.
                return Cell.NewNumber(6.0m + _weekStart);
            }
            else
                return defaultValueFn.Invoke(null);
        }

        /// <summary>
        /// The default form uses a Sunday week start, so it returns the Saturday.
        /// </summary>
        public static Cell funWeekEnd(Cell cell) => funWeekEndWithDefault(WeekStart.Sunday, WeekEndDefault.Instance, cell);

        /// <summary>
        /// Returns the day of the year, 1 to 366, of a valid date.
        /// </summary>
        public static Cell funYearDayWithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                return Cell.NewNumber(Convert.ToDecimal(date.DayOfYear));
            }
            else
                return defaultValueFn.Invoke(null);
        }

        public static Cell funYearDay(Cell cell) => funYearDayWithDefault(YearDayDefault.Instance, cell);
        /// <summary>
        /// Computes the ISO 8601 year and week number of a date serial. It finds the Thursday of
        /// the date's Monday-to-Sunday week, because ISO gives a week to the year that contains its
        /// Thursday. It then counts whole weeks from 1 January of that Thursday's year.
        /// </summary>
        public static ValueTuple<int, int> dateToYearWeekIsoTuple(decimal oleDate)
        {
            // ((DayOfWeek + 6) % 7 + 1) is the ISO weekday, from Monday 1 to Sunday 7. Adding 4
            // and subtracting it lands on Thursday: a Monday moves by +3 and a Sunday by -3.
            var datedec = Convert.ToDecimal(oleDate + 4 - (((int)DateTime.FromOADate(Convert.ToDouble(oleDate)).DayOfWeek + 6) % 7 + 1));
            var date = DateTime.FromOADate(Convert.ToDouble(datedec));
            // This is 1 January of the Thursday's year, as a whole-number serial.
            var dateStartOfYear = Convert.ToDecimal(new DateTime(date.Year, 1, 1).ToOADate());
            // Week = floor(days from 1 January to the Thursday / 7) + 1, so a Thursday at day
            // offset 0 to 6 is week 1 and offset 7 is week 2. A date early in January whose
            // Thursday falls in the previous December gets that previous year and its last week.
            return new ValueTuple<int, int>(date.Year, (int)(Math.Floor((datedec - dateStartOfYear) / 7m) + 1));
        }

        /// <summary>
        /// Returns only the ISO week number, 1 to 53, from the tuple.
        /// </summary>
        public static Cell funIsoWeekNumberWithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var tuple = dateToYearWeekIsoTuple(oadate);
                var isoWeekNo = tuple.Item2;

                return Cell.NewNumber(Convert.ToDecimal(isoWeekNo));
            }
            else
                return defaultValueFn.Invoke(null);
        }

        public static Cell funIsoWeekNumber(Cell cell) => funIsoWeekNumberWithDefault(IsoWeekNumberDefault.Instance, cell);

        /// <summary>
        /// Returns the ISO year and week as Text joined by a comma, both taken from the same tuple,
        /// so the year can differ from the calendar year near 1 January.
        /// </summary>
        public static Cell funYearWeek(Cell _arg1)
        {
            switch (_arg1)
            {
                case Cell.Number n1 when isValidDate.Invoke(n1.Item):
                    {
                        var oadate = n1.Item;
                        var tuple = dateToYearWeekIsoTuple(oadate);
                        var year = tuple.Item1;
                        var isoWeekNo = tuple.Item2;
                        // "%d,%d" puts no space after the comma and does not pad the week, so week
                        // 5 of year Y is "Y,5".
                        var func = PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<int, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, string>>, Unit, string, string, Tuple<int, int>>("%d,%d"));
                        return Cell.NewText(func.Invoke(year).Invoke(isoWeekNo));
                    }
                default:
                    return Cell.NewError("Enter a valid date");
            }
        }

        /// <summary>
        /// Returns the day of the week of a valid date in one of three forms. Only the number form
        /// uses weekStart; both text forms index AbbreviatedDayNames by DayOfWeek, and those arrays
        /// always start with Sunday.
        /// </summary>
        public static Cell funWeekDayNameWithDisplayType(WeekStart weekStart, FSharpFunc<Unit, Cell> defaultValueFn, DisplayType displayType, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                var dayIndex = ((int)date.DayOfWeek);

                if (displayType.IsInNumber)
                {
                    int dayIndexInLocalCulture;
                    switch (weekStart)
                    {
                        case var _ when weekStart.IsMonday:
                            // A Monday start renumbers the days so that Monday is 0 and Sunday 6,
                            // and the +1 below then makes Monday 1 and Sunday 7. With a Sunday
                            // start, Sunday is 1 and Saturday 7.
                            dayIndexInLocalCulture = (dayIndex + 6) % 7;
                            break;

                        default:
                            dayIndexInLocalCulture = dayIndex;
                            break;
                    }
                    return Cell.NewNumber(Convert.ToDecimal(dayIndexInLocalCulture + 1));
                }
                else if (displayType.IsEnglish)
                {
                    // These are invariant names from a newly built DateTimeFormatInfo, so Sunday
                    // is "Sun".
                    var info = new DateTimeFormatInfo();
                    return Cell.NewText(info.AbbreviatedDayNames[dayIndex]);
                }
                else
                {
                    // Any tag other than InNumber and English uses the current thread's culture,
                    // so the text depends on the culture of the thread that evaluates the formula.
                    var info = Thread.CurrentThread.CurrentCulture.DateTimeFormat;
                    return Cell.NewText(info.AbbreviatedDayNames[dayIndex]);
                }
            }
            else
                return defaultValueFn.Invoke(null);
        }

        /// <summary>
        /// Returns the invariant English abbreviated day name of a valid date, such as "Mon"; an
        /// invalid argument gives "Enter a valid date".
        /// </summary>
        public static Cell funWeekDayName(Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var info = new DateTimeFormatInfo();
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                var weekNo = (int)date.DayOfWeek;
                if (weekNo < info.AbbreviatedDayNames.Length)
                {
                    return Cell.NewText(info.AbbreviatedDayNames[weekNo]);
                }
                else
                    return Cell.NewError("Incorrect week day");
            }
            else
                return Cell.NewError("Enter a valid date");
        }

        /// <summary>
        /// Converts seconds since the Unix epoch into a date serial holding UTC clock time.
        /// </summary>
        public static Cell funFromUnixTime(Cell _arg1)
        {
            // Only Numbers strictly inside these two bounds are converted; anything else,
            // including non-Number cells, returns the error.
            if (_arg1 is Cell.Number n1 && n1.Item > -59011459201m && n1.Item < 253402300800m)
            {
                var unixTime = n1.Item;
                // decimal.ToInt64 truncates fractional seconds toward zero before the conversion.
                // The UTC DateTime is used, so the serial holds UTC clock time, not local time.
                var dt = DateTimeOffset.FromUnixTimeSeconds(decimal.ToInt64(unixTime))
                         .UtcDateTime;
                return Cell.NewNumber(Convert.ToDecimal(dt.ToOADate()));
            }
            else
                return Cell.NewError("Not valid date value");
        }

        /// <summary>
        /// Does the reverse of funFromUnixTime: the serial is read as UTC clock time and converted
        /// to seconds since the epoch.
        /// </summary>
        public static Cell funToUnixTime(Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var unixTime = n1.Item;
                // SpecifyKind marks the value as UTC without shifting it, so the machine's time
                // zone has no effect; ToUnixTimeSeconds drops fractions of a second.
                var dt = new DateTimeOffset(DateTime.SpecifyKind(DateTime.FromOADate(Convert.ToDouble(unixTime)), DateTimeKind.Utc));
                return Cell.NewNumber(Convert.ToDecimal(dt.ToUnixTimeSeconds()));
            }
            else
                return Cell.NewError("Not valid date value");
        }

        /// <summary>
        /// Reads the serial as UTC, converts it to the machine's local time zone and returns the
        /// shifted serial.
        /// </summary>
        public static Cell funLocalTime(Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var date = n1.Item;
                var actDate = DateTime.FromOADate(Convert.ToDouble(date));
                // SpecifyKind only relabels the value. ToLocalTime then applies the local offset,
                // including that zone's daylight saving rules for the date, so machines in
                // different zones give different results.
                var utcDate = DateTime.SpecifyKind(actDate, DateTimeKind.Utc);
                var localDate = utcDate.ToLocalTime();
                return Cell.NewNumber(Convert.ToDecimal(localDate.ToOADate()));
            }
            else
                return Cell.NewError("Incorrect datetime value");
        }

        /// <summary>
        /// Does the reverse of funLocalTime: it reads the serial as local time and returns the UTC
        /// serial.
        /// </summary>
        public static Cell funUtcTime(Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var date = n1.Item; //format local time

                var actDate = DateTime.FromOADate(Convert.ToDouble(date));
                // Marking the value Local makes ToUniversalTime apply the machine's zone rules for
                // that moment; the UTC result is what gets returned.
                var utcDate = DateTime.SpecifyKind(actDate, DateTimeKind.Local);
                var localDate = utcDate.ToUniversalTime();
                return Cell.NewNumber(Convert.ToDecimal(localDate.ToOADate()));
            }
            else
                return Cell.NewError("Incorrect datetime value");
        }

        /// <summary>
        /// Returns value as a Number, negated when negate is true; CountWorkdaysBetween uses it to
        /// restore the sign of a reversed range.
        /// </summary>
        internal static Cell NegateIf(bool negate, decimal value)
        {
            if (!negate)
            {
                return Cell.NewNumber(value);
            }
            return Cell.NewNumber(-value);
        }

        /// <summary>
        /// Returns true when date lies between start and end, both ends included. If start is after
        /// end, every date gives false.
        /// </summary>
        internal static bool IsDateInRange(DateTime start, DateTime end, DateTime date)
        {
            if (DateTime.Compare(date, start) >= 0)
            {
                return DateTime.Compare(date, end) <= 0;
            }
            return false;
        }

        /// <summary>
        /// Returns true for Saturday and Sunday only; the weekend here is fixed and does not depend
        /// on culture or WeekStart.
        /// </summary>
        internal static bool IsWeekendDate(DateTime date)
        {
            if (date.DayOfWeek != DayOfWeek.Saturday)
            {
                return date.DayOfWeek == DayOfWeek.Sunday;
            }
            return true;
        }

        /// <summary>
        /// Counts working days, Monday to Friday, from firstDate to secondDate with both ends
        /// included. The count is computed on the ordered pair and negated when secondDate is
        /// earlier. Include-list dates that fall on weekdays inside the range are subtracted, and
        /// exclude-list dates that fall on weekends inside it are added.
        /// </summary>
        internal static Cell CountWorkdaysBetween(decimal firstDate, decimal secondDate, DateTime[] inclArray, DateTime[] exclArray)
        {
            // Equal dates count as not reversed. A single weekday gives 1 and a single Saturday
            // gives 0.
            var isReversed = secondDate < firstDate;
            var minDecimalDate = isReversed ? secondDate : firstDate;
            var maxDecimalDate = isReversed ? firstDate : secondDate;
            // weekStart1 is the Saturday of the week before the start date's week: the
            // Sunday-start week of minDecimalDate - 7, plus six. weekStart2 is the Saturday of the
            // end date's own week.
            decimal weekStart1 = getWeekStart(WeekStart.Sunday, minDecimalDate - 7) + 6;
            decimal weekStart2 = getWeekStart(WeekStart.Sunday, maxDecimalDate) + 6;
            // Both anchors are Saturdays, so for whole-number dates their gap is a whole number of
            // weeks, and each week between them after the first adds two weekend days.
            var weekendDays = ((weekStart2 - weekStart1) / 7 - 1) * 2;
            // The start is clamped to no earlier than the Monday of its week (weekStart1 + 2) and
            // the end to no later than the Friday of its week (weekStart2 - 1). Weekend days are
            // then subtracted and 1 added for the inclusive end. Monday M to Friday M+4 gives
            // anchors M-2 and M+5, weekendDays 0, and a count of 5. Saturday M+5 to Monday M+7
            // gives anchors M-2 and M+12, weekendDays 2, and (M+7) - (M+5) - 2 + 1 = 1.
            var numDaysInWeeks = Math.Min(maxDecimalDate, weekStart2 - 1) - Math.Max(minDecimalDate, weekStart1 + 2) - weekendDays + 1;

            // The list adjustments run only when at least one list is non-empty; otherwise the
            // plain weekday count is returned.
            if (inclArray.Length > 0 || exclArray.Length > 0)
            {
                var decimalStart = minDecimalDate;
                var decimalEnd = maxDecimalDate;
                // .Date drops the time of day, so list dates, which are parsed at midnight,
                // compare inclusively against whole days.
                var startDateTime = DateTime.FromOADate(Convert.ToDouble(decimalStart)).Date;
                var endDateTime = DateTime.FromOADate(Convert.ToDouble(decimalEnd)).Date;
                //check if holidays and inclexcludedates are not the same
                var excl = SetModule.OfArray(exclArray);
                // Turning the lists into F# sets removes duplicates, so a date listed twice is
                // counted once.
                var incl = SetModule.OfArray(inclArray);
                // ExcludedDateFilter is built on the include set and tests membership, so Exists
                // over the exclude set is true when any date appears in both lists.
                if (SetModule.Exists(new ExcludedDateFilter(incl), excl))
                {
                    return Cell.NewError("Incorrect input: same holidays in both included and excluded");
                }

                // Only include-list dates that are weekdays inside the range reduce the count;
                // weekend or out-of-range entries are ignored.
                var inclDates = Convert.ToDecimal(SeqModule.Length(SeqModule.Filter(new WorkdayInRangePredicate(startDateTime, endDateTime), incl)));
                // Only exclude-list dates that are weekends inside the range increase the count.
                var exclDates = Convert.ToDecimal(SeqModule.Length(SeqModule.Filter(new WeekendInRangePredicate(startDateTime, endDateTime), excl))
                );

                // Monday to the Friday of the next week counts 10. One weekday in the include list
                // and the Saturday between them in the exclude list give 10 + 1 - 1 = 10.
                return NegateIf(isReversed, numDaysInWeeks + exclDates - inclDates);
            }
            return NegateIf(isReversed, numDaysInWeeks);
        }

        /// <summary>
        /// Splits text into lines and returns the trimmed, non-blank ones. Lines "a", " b " and "
        /// " give ["a", "b"].
        /// </summary>
        internal static string[] SplitAndTrimNonBlank(string text)
        {
            // RemoveEmptyEntries drops only zero-length pieces, so lines that hold only spaces or
            // a carriage return still reach the trim and the filter.
            var source = text.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            var array = new string[source.Length];
            var predicate = NonBlankPredicate.Instance;
            for (var i = 0; i < array.Length; i++)
            {
                // Trim also strips the trailing carriage return left by Windows line ends, since
                // the split is on the newline alone.
                array[i] = source[i].Trim();
            }
            // Filtering after the trim removes the lines that held only whitespace.
            return ArrayModule.Filter(predicate, array);
        }

        /// <summary>
        /// Parses every text as an exact yyyyMMdd date and returns Some of the array, or None
        /// (null) if any single entry fails, so there is no partial result. An empty array yields
        /// Some of an empty array.
        /// </summary>
        internal static FSharpOption<DateTime[]> TryParseDateList(string[] texts)
        {
            FSharpOption<DateTime[]> result;
            try
            {
                if (texts == null)
                {
                    throw new ArgumentNullException("source");
                }
                var array = new DateTime[texts.Length];
                for (var i = 0; i < array.Length; i++)
                {
                    // Each entry must be eight digits in year-month-day order, with whitespace
                    // allowed but no separators; impossible days such as day 31 of month 4 fail.
                    // Parsed dates have a midnight time.
                    array[i] = DateTime.ParseExact(texts[i], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
                }
                result = FSharpOption<DateTime[]>.Some(array);
            }
            catch (Exception)
            {
                // funWorkdays checks for this null (F# None) to choose its error message.
                result = null;
            }
            return result;
        }

        /// <summary>
        /// This is the fixed error text funWorkdays returns when the include list, its third
        /// argument, fails to parse.
        /// </summary>
        [DebuggerNonUserCode]
        internal static string GetDefaultPattern()
        {
            return "Cannot use results of different lines in one formula";
        }

        /// <summary>
        /// This is the fixed error text funWorkdays returns when the exclude list, its fourth
        /// argument, fails to parse.
        /// </summary>
        [DebuggerNonUserCode]
        internal static string GetFallbackPattern()
        {
            return "Please specify dates as strings";
        }

        /// <summary>
        /// Counts workdays from two date serials, with an optional include list and an optional
        /// exclude list given as newline-separated yyyyMMdd text. Each blank/Text combination of
        /// the last two arguments selects a case. Invalid dates break out of the switch to the
        /// generic error, as does any other combination, such as a Number in either list slot.
        /// </summary>
        public static Cell funWorkdays(Cell _arg1_0, Cell _arg1_1, Cell _arg1_2, Cell _arg1_3)
        {
            if (_arg1_0 is Cell.Number n1)
                if (_arg1_1 is Cell.Number n2)
                    switch ((_arg1_2, _arg1_3))
                    {
                        // With both lists blank, the plain weekday count is returned.
                        case (Cell c2, Cell c3) when c2.IsBlank && c3.IsBlank:
                            {
                                var dateTo = n2.Item;
                                var dateFrom = n1.Item;
                                if (isValidDate.Invoke(dateFrom) && isValidDate.Invoke(dateTo))
                                {
                                    //no parameters
                                    dateTo = n2.Item;
                                    dateFrom = n1.Item;
                                    return CountWorkdaysBetween(dateFrom, dateTo, new DateTime[0], new DateTime[0]);
                                }
                                break;
                            }
                        // With a blank third argument and a Text fourth, the fourth is parsed as
                        // the exclude list; a parse failure returns GetFallbackPattern's text.
                        case (Cell c2, Cell.Text t2) when c2.IsBlank:
                            {
                                var dateTo = n2.Item;
                                var dateFrom = n1.Item;
                                if (isValidDate.Invoke(dateFrom) && isValidDate.Invoke(dateTo))
                                {
                                    //exclDates only
                                    dateTo = n2.Item;
                                    dateFrom = n1.Item;
                                    var stringArray2 = t2.Item;
                                    var exclArrayOpt = TryParseDateList(SplitAndTrimNonBlank(stringArray2));
                                    if (exclArrayOpt != null)
                                        return CountWorkdaysBetween(dateFrom, dateTo, new DateTime[0], exclArrayOpt.Value);
                                    else
                                        return Cell.NewError(GetFallbackPattern());
                                }
                                break;
                            }
                        // With a Text third argument and a blank fourth, the third is parsed as
                        // the include list; a parse failure returns GetDefaultPattern's text.
                        case (Cell.Text t1, Cell c3) when c3.IsBlank:
                            {
                                var dateTo = n2.Item;
                                var dateFrom = n1.Item;
                                if (isValidDate.Invoke(dateFrom) && isValidDate.Invoke(dateTo))
                                {
                                    //inclDates only
                                    dateTo = n2.Item;
                                    dateFrom = n1.Item;
                                    var stringArray1 = t1.Item;
                                    var inclArrayOpt = TryParseDateList(SplitAndTrimNonBlank(stringArray1));
                                    if (inclArrayOpt != null)
                                        return CountWorkdaysBetween(dateFrom, dateTo, inclArrayOpt.Value, new DateTime[0]);
                                    else
                                        return Cell.NewError(GetDefaultPattern());
                                }
                                break;
                            }
                        case (Cell.Text t1, Cell.Text t2):
                            {
                                var dateTo = n2.Item;
                                var dateFrom = n1.Item;
                                if (isValidDate.Invoke(dateFrom) && isValidDate.Invoke(dateTo))
                                {
                                    //both parameter
                                    dateTo = n2.Item;
                                    dateFrom = n1.Item;
                                    var str2 = t2.Item;
                                    var str1 = t1.Item;
                                    var exclArrayOpt = TryParseDateList(SplitAndTrimNonBlank(str2));
                                    var inclArrayOpt = TryParseDateList(SplitAndTrimNonBlank(str1));
                                    // Both lists are parsed first; if both fail, the include-list
                                    // error is returned because it is checked first.
                                    if (inclArrayOpt == null)
                                        return Cell.NewError(GetDefaultPattern());
                                    else if (exclArrayOpt == null)
                                        return Cell.NewError(GetFallbackPattern());
                                    else
                                        return CountWorkdaysBetween(dateFrom, dateTo, inclArrayOpt.Value, exclArrayOpt.Value);
                                }
                                break;
                            }
                    }
            // This is reached for non-Number date cells, invalid serials, and list cells that are
            // neither Text nor blank.
            return Cell.NewError("Incorrect arguments");
        }

        /// <summary>
        /// Returns a Boolean Cell that is true for Saturday or Sunday, the same rule as
        /// IsWeekendDate but applied to a serial.
        /// </summary>
        public static Cell funIsWeekend(Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                return Cell.NewBoolean(date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday);
            }
            else
                return Cell.NewError("Incorrect date value");
        }

        /// <summary>
        /// Shifts a date by a whole number of years; the count must be strictly between -2000 and
        /// 2000.
        /// </summary>
        public static Cell funAddYears(Cell _arg1_0, Cell _arg1_1)
        {
            if (_arg1_0 is Cell.Number n1)
                if (_arg1_1 is Cell.Number n2)
                {
                    var yearsOpt = Shared.ToOptionalInt(n2.Item);
                    if (yearsOpt != null)
                    {
                        var years = yearsOpt.Value;
                        if (isValidDate.Invoke(n1.Item) && years < 2000 && years > -2000)
                        {
                            var oadate = n1.Item;
                            // AddYears keeps the month, day and time, except that day 29 of month
                            // 2 becomes day 28 when the target year is not a leap year.
                            DateTime datetime = DateTime.FromOADate(Convert.ToDouble(oadate)).AddYears(years);
                            return Cell.NewNumber(Convert.ToDecimal(datetime.ToOADate()));
                        }
                    }
                }

            return Cell.NewError("Enter a valid date and integer years value greater than -2000 and less than 2000");
        }

        /// <summary>
        /// Adds a possibly fractional number of hours to a valid date serial, so 1.5 adds 90
        /// minutes.
        /// </summary>
        public static Cell funAddHours(Cell _arg1_0, Cell _arg1_1)
        {
            if (_arg1_0 is Cell.Number n1)
                if (_arg1_1 is Cell.Number n2)
                    if (isValidDate.Invoke(n1.Item))
                    {
                        var hours = n2.Item;
                        var oadate = n1.Item;
                        DateTime datetime = DateTime.FromOADate(Convert.ToDouble(oadate));
                        // The decimal is converted to double for AddHours. The result keeps the
                        // date's time fraction plus the added hours, so crossing midnight changes
                        // the date part of the serial.
                        DateTime resultDateTime = datetime.AddHours(Convert.ToDouble(hours));
                        return Cell.NewNumber(Convert.ToDecimal(resultDateTime.ToOADate()));
                    }

            return Cell.NewError("Enter a valid date and integer months value");
        }

        /// <summary>
        /// Returns the hour, 0 to 23, of a valid date serial.
        /// </summary>
        public static Cell funHour24WithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                return Cell.NewNumber(Convert.ToDecimal(date.Hour));
            }
            else
                return defaultValueFn.Invoke(null);
        }

        /// <summary>
        /// Returns "AM" for hours 0-11 and "PM" for hours 12-23, so noon is PM and midnight is AM.
        /// </summary>
        public static Cell funAmPmWithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                var is12Hour = date.Hour >= 12;

                return Cell.NewText(is12Hour ? "PM" : "AM");
            }
            else
                return defaultValueFn.Invoke(null);
        }

        public static Cell funHour12WithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                // Maps hour 0 to 12 and hours 13-23 to 1-11: midnight gives 12, 12:00 gives 12 and
                // 13:00 gives 1.
                var hoursExt = date.Hour % 12;
                var hour12 = hoursExt == 0 ? 12 : hoursExt;

                return Cell.NewNumber(Convert.ToDecimal(hour12));
            }
            else
                return defaultValueFn.Invoke(null);
        }

        /// <summary>
        /// Returns the minute, 0 to 59, of the time part of a valid date serial.
        /// </summary>
        public static Cell funMinutesWithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                return Cell.NewNumber(Convert.ToDecimal(date.Minute));
            }
            else
                return defaultValueFn.Invoke(null);
        }

        /// <summary>
        /// Returns the second, 0 to 59, of the time part of a valid date serial.
        /// </summary>
        public static Cell funSecondsWithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                return Cell.NewNumber(Convert.ToDecimal(date.Second));
            }
            else
                return defaultValueFn.Invoke(null);
        }

        /// <summary>
        /// Returns the millisecond, 0 to 999, of the time part of a valid date serial, as
        /// FromOADate resolves it.
        /// </summary>
        public static Cell funMillisecondsWithDefault(FSharpFunc<Unit, Cell> defaultValueFn, Cell _arg1)
        {
            if (_arg1 is Cell.Number n1 && isValidDate.Invoke(n1.Item))
            {
                var oadate = n1.Item;
                var date = DateTime.FromOADate(Convert.ToDouble(oadate));
                return Cell.NewNumber(Convert.ToDecimal(date.Millisecond));
            }
            else
                return defaultValueFn.Invoke(null);
        }

        /// <summary>
        /// Returns, as Text, the format that DateTimeHelper.dectectDateText finds for a text.
        /// Ambiguous, undetected and throwing inputs give errors, and non-Text arguments give
        /// "Incorrect argument". The returned format is the one funDate would use with a blank
        /// format argument.
        /// </summary>
        public static Cell funDetectFormat(Cell _arg1)
        {
            if (_arg1 is Cell.Text t1)
            {
                Cell _out;
                var str = t1.Item;
                try
                {
                    var detectionResult = DateTimeHelper.dectectDateText(str);
                    switch (detectionResult)
                    {
                        case DateTimeHelper.DetectionResult.Unique caseUnique:
                            _out = Cell.NewText(caseUnique.Fmt);
                            break;

                        case DateTimeHelper.DetectionResult.Ambiguous _:
                            _out = Cell.NewError("Ambiguous date format.");
                            break;

                        default:
                            _out = Cell.NewError("Failed to detect format.");
                            break;
                    }
                }
                catch (Exception)
                {
                    _out = Cell.NewError("Failed to detect format.");
                }
                return _out;
            }
            else
                return Cell.NewError("Incorrect argument");
        }

        /// <summary>
        /// Returns true when dectectDateText finds a unique or an ambiguous format, so ambiguous
        /// texts count as dates here even though funDate rejects them. Non-Text cells and
        /// exceptions give false rather than an error.
        /// </summary>
        public static Cell funIsTextDate(Cell _arg1)
        {
            if (_arg1 is Cell.Text t1)
            {
                Cell _out;
                var str = t1.Item;
                try
                {
                    var detectionResult = DateTimeHelper.dectectDateText(str);
                    switch (detectionResult)
                    {
                        case DateTimeHelper.DetectionResult.Unique _:
                            _out = Cell.NewBoolean(true);
                            break;

                        case DateTimeHelper.DetectionResult.Ambiguous _:
                            _out = Cell.NewBoolean(true);
                            break;

                        default:
                            _out = Cell.NewBoolean(false);
                            break;
                    }
                }
                catch (Exception)
                {
                    _out = Cell.NewBoolean(false);
                }
                return _out;
            }
            else
                return Cell.NewBoolean(false);
        }

        /// <summary>
        /// A closed set of three output forms identified by _tag: 0 English, 1 Local, 2 InNumber.
        /// The instances are the static singletons exposed as English, Local and InNumber, and the
        /// Is* properties test the tag. Equality, ordering and hash code all use only the tag, so
        /// the order is English &lt; Local &lt; InNumber.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public sealed class DisplayType : IEquatable<DisplayType>, IComparable<DisplayType>, IComparable, IStructuralEquatable, IStructuralComparable
        {
            /// <summary>
            /// This is the only state of an instance; it is fixed at construction.
            /// </summary>
            internal readonly int _tag;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly DisplayType EnglishInstance = new DisplayType(0);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly DisplayType LocalInstance = new DisplayType(1);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly DisplayType InNumberInstance = new DisplayType(2);

            [DebuggerNonUserCode]
            internal DisplayType(int tag)
            {
                _tag = tag;
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static DisplayType English
            {
                [DebuggerNonUserCode]
                get
                {
                    return EnglishInstance;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsEnglish
            {
                [DebuggerNonUserCode]
                get
                {
                    return Tag == 0;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static DisplayType Local
            {
                [DebuggerNonUserCode]
                get
                {
                    return LocalInstance;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsLocal
            {
                [DebuggerNonUserCode]
                get
                {
                    return Tag == 1;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static DisplayType InNumber
            {
                [DebuggerNonUserCode]
                get
                {
                    return InNumberInstance;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsInNumber
            {
                [DebuggerNonUserCode]
                get
                {
                    return Tag == 2;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    return _tag;
                }
            }

            [DebuggerNonUserCode]
            [SpecialName]
            internal object __DebugDisplay()
            {
                // %+A prints the value with F#'s structured formatter; the debugger display and
                // ToString both use it.
                return PrintFormatToString<FSharpFunc<DisplayType, string>>(new PrintfFormat<FSharpFunc<DisplayType, string>, Unit, string, string, string>("%+A")).Invoke(this);
            }

            public override string ToString()
            {
                return PrintFormatToString<FSharpFunc<DisplayType, string>>(new PrintfFormat<FSharpFunc<DisplayType, string>, Unit, string, string, DisplayType>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by tag and returns the difference of the tags, so InNumber compared with
            /// English gives 2. A null argument sorts before any instance.
            /// </summary>
            public int CompareTo(DisplayType obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        var tag = _tag;
                        var tag2 = obj._tag;
                        if (tag == tag2)
                        {
                            return 0;
                        }
                        return tag - tag2;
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
            /// Casts and delegates; an object of another type throws InvalidCastException.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((DisplayType)obj);
            }

            /// <summary>
            /// Uses the same tag ordering as CompareTo(DisplayType); the comparer argument is not
            /// used.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                var displayType2 = (DisplayType)obj;
                if (this != null)
                {
                    if ((DisplayType)obj != null)
                    {
                        var tag = _tag;
                        var tag2 = displayType2._tag;
                        if (tag == tag2)
                        {
                            return 0;
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                if ((DisplayType)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// The tag is the hash, so the three instances hash to 0, 1 and 2; the comparer is
            /// ignored.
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
            /// Objects that are not a DisplayType, including null, compare unequal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is DisplayType displayType ? Equals(displayType, comp) : false;
            }

            public bool Equals(DisplayType obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        var tag = _tag;
                        var tag2 = obj._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Two instances are equal exactly when their tags match.
            /// </summary>
            public bool Equals(DisplayType obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        var tag = _tag;
                        var tag2 = obj._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                return obj is DisplayType displayType ? Equals(displayType) : false;
            }
        }

        /// <summary>
        /// A two-value first-day-of-week option: tag 0 is Sunday and 1 is Monday, reached through
        /// the Sunday and Monday singletons. The date code tests only IsMonday, so any other tag
        /// acts as a Sunday start. Equality, ordering and hashing follow the tag, as in
        /// DisplayType.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public sealed class WeekStart : IEquatable<WeekStart>, IComparable<WeekStart>, IComparable, IStructuralEquatable, IStructuralComparable
        {
            internal readonly int _tag;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly WeekStart SundayInstance = new WeekStart(0);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly WeekStart MondayInstance = new WeekStart(1);

            [DebuggerNonUserCode]
            internal WeekStart(int tag)
            {
                _tag = tag;
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static WeekStart Sunday
            {
                [DebuggerNonUserCode]
                get
                {
                    return SundayInstance;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsSunday
            {
                [DebuggerNonUserCode]
                get
                {
                    return Tag == 0;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static WeekStart Monday
            {
                [DebuggerNonUserCode]
                get
                {
                    return MondayInstance;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsMonday
            {
                [DebuggerNonUserCode]
                get
                {
                    return Tag == 1;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    return _tag;
                }
            }

            [DebuggerNonUserCode]
            [SpecialName]
            internal object __DebugDisplay()
            {
                return PrintFormatToString<FSharpFunc<WeekStart, string>>(new PrintfFormat<FSharpFunc<WeekStart, string>, Unit, string, string, string>("%+A")).Invoke(this);
            }

            public override string ToString()
            {
                return PrintFormatToString<FSharpFunc<WeekStart, string>>(new PrintfFormat<FSharpFunc<WeekStart, string>, Unit, string, string, WeekStart>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Returns the difference of the tags, so Monday compared with Sunday gives 1; null
            /// sorts first.
            /// </summary>
            public int CompareTo(WeekStart obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        var tag = _tag;
                        var tag2 = obj._tag;
                        if (tag == tag2)
                        {
                            return 0;
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                if (obj != null)
                {
                    return -1;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                return CompareTo((WeekStart)obj);
            }

            /// <summary>
            /// Uses the same ordering by tag; the comparer argument is unused.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                var weekStart2 = (WeekStart)obj;
                if (this != null)
                {
                    if ((WeekStart)obj != null)
                    {
                        var tag = _tag;
                        var tag2 = weekStart2._tag;
                        if (tag == tag2)
                        {
                            return 0;
                        }
                        return tag - tag2;
                    }
                    return 1;
                }
                if ((WeekStart)obj != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Returns the tag as the hash: 0 for Sunday and 1 for Monday.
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

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is WeekStart weekStart ? Equals(weekStart, comp) : false;
            }

            public bool Equals(WeekStart obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        var tag = _tag;
                        var tag2 = obj._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return obj == null;
            }

            public bool Equals(WeekStart obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        var tag = _tag;
                        var tag2 = obj._tag;
                        return tag == tag2;
                    }
                    return false;
                }
                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                return obj is WeekStart weekStart ? Equals(weekStart) : false;
            }
        }

        /// <summary>
        /// A predicate over a captured date set: Invoke is true when the date is in exclSet.
        /// CountWorkdaysBetween builds it from the include list and runs it over the exclude list
        /// to find dates that appear in both.
        /// </summary>
        [Serializable]
        internal sealed class ExcludedDateFilter : FSharpFunc<DateTime, bool>
        {
            public FSharpSet<DateTime> exclSet;

            [DebuggerNonUserCode]
            internal ExcludedDateFilter(FSharpSet<DateTime> set)
            {
                exclSet = set;
            }

            public override bool Invoke(DateTime date)
            {
                return SetModule.Contains(date, exclSet);
            }
        }

        /// <summary>
        /// A predicate for the exclude-list dates that count: true only for a Saturday or Sunday
        /// within [dateTimeA, dateTimeB], both ends included.
        /// </summary>
        [Serializable]
        internal sealed class WeekendInRangePredicate : FSharpFunc<DateTime, bool>
        {
            public DateTime dateTimeA;

            public DateTime dateTimeB;

            [DebuggerNonUserCode]
            internal WeekendInRangePredicate(DateTime start, DateTime end)
            {
                dateTimeA = start;
                dateTimeB = end;
            }

            public override bool Invoke(DateTime date)
            {
                if (FunctionsDateTime.IsDateInRange(dateTimeA, dateTimeB, date))
                {
                    return FunctionsDateTime.IsWeekendDate(date);
                }
                return false;
            }
        }

        /// <summary>
        /// The singleton fallback for funDay; it always returns the "Incorrect argument" error and
        /// ignores its unit argument.
        /// </summary>
        [Serializable]
        internal sealed class DayDefault : FSharpFunc<Unit, Cell>
        {
            [DebuggerNonUserCode]
            internal DayDefault()
            {
            }

            internal static readonly DayDefault Instance = new DayDefault();

            public override Cell Invoke(Unit unit)
            {
                return Cell.NewError("Incorrect argument");
            }
        }

        /// <summary>
        /// The fallback passed to funFormatString; its text matches the error funFormat returns for
        /// a non-Text format.
        /// </summary>
        [Serializable]
        internal sealed class FormatDefault : FSharpFunc<Unit, Cell>
        {
            [DebuggerNonUserCode]
            internal FormatDefault()
            {
            }

            internal static readonly FormatDefault Instance = new FormatDefault();

            public override Cell Invoke(Unit unit)
            {
                return Cell.NewError("'format' function: format value should be a string");
            }
        }

        /// <summary>
        /// The fallback for funIsoWeekNumber when the argument is not a valid date.
        /// </summary>
        [Serializable]
        internal sealed class IsoWeekNumberDefault : FSharpFunc<Unit, Cell>
        {
            [DebuggerNonUserCode]
            internal IsoWeekNumberDefault()
            {
            }

            internal static readonly IsoWeekNumberDefault Instance = new IsoWeekNumberDefault();

            public override Cell Invoke(Unit unit)
            {
                return Cell.NewError("Not in the ISO week range");
            }
        }

        /// <summary>
        /// The fallback for funMonth when the argument is not a valid date.
        /// </summary>
        [Serializable]
        internal sealed class MonthDefault : FSharpFunc<Unit, Cell>
        {
            [DebuggerNonUserCode]
            internal MonthDefault()
            {
            }

            internal static readonly MonthDefault Instance = new MonthDefault();

            public override Cell Invoke(Unit unit)
            {
                return Cell.NewError("Incorrect attribute value");
            }
        }

        /// <summary>
        /// The fallback for funMonthEnd; like the other date fallbacks, it returns "Incorrect date
        /// value".
        /// </summary>
        [Serializable]
        internal sealed class MonthEndDefault : FSharpFunc<Unit, Cell>
        {
            [DebuggerNonUserCode]
            internal MonthEndDefault()
            {
            }

            internal static readonly MonthEndDefault Instance = new MonthEndDefault();

            public override Cell Invoke(Unit unit)
            {
                return Cell.NewError("Incorrect date value");
            }
        }

        /// <summary>
        /// The fallback for funMonthStart.
        /// </summary>
        [Serializable]
        internal sealed class MonthStartDefault : FSharpFunc<Unit, Cell>
        {
            [DebuggerNonUserCode]
            internal MonthStartDefault()
            {
            }

            internal static readonly MonthStartDefault Instance = new MonthStartDefault();

            public override Cell Invoke(Unit unit)
            {
                return Cell.NewError("Incorrect date value");
            }
        }

        /// <summary>
        /// The fallback for funWeekEnd.
        /// </summary>
        [Serializable]
        internal sealed class WeekEndDefault : FSharpFunc<Unit, Cell>
        {
            [DebuggerNonUserCode]
            internal WeekEndDefault()
            {
            }

            internal static readonly WeekEndDefault Instance = new WeekEndDefault();

            public override Cell Invoke(Unit unit)
            {
                return Cell.NewError("Incorrect date value");
            }
        }

        /// <summary>
        /// The fallback for funWeekStart.
        /// </summary>
        [Serializable]
        internal sealed class WeekStartDefault : FSharpFunc<Unit, Cell>
        {
            [DebuggerNonUserCode]
            internal WeekStartDefault()
            {
            }

            internal static readonly WeekStartDefault Instance = new WeekStartDefault();

            public override Cell Invoke(Unit unit)
            {
                return Cell.NewError("Incorrect date value");
            }
        }

        /// <summary>
        /// The fallback for funYear.
        /// </summary>
        [Serializable]
        internal sealed class YearDefault : FSharpFunc<Unit, Cell>
        {
            [DebuggerNonUserCode]
            internal YearDefault()
            {
            }

            internal static readonly YearDefault Instance = new YearDefault();

            public override Cell Invoke(Unit unit)
            {
                return Cell.NewError("Incorrect date value");
            }
        }

        /// <summary>
        /// The fallback for funYearDay.
        /// </summary>
        [Serializable]
        internal sealed class YearDayDefault : FSharpFunc<Unit, Cell>
        {
            [DebuggerNonUserCode]
            internal YearDayDefault()
            {
            }

            internal static readonly YearDayDefault Instance = new YearDayDefault();

            public override Cell Invoke(Unit unit)
            {
                return Cell.NewError("Incorrect date value");
            }
        }

        /// <summary>
        /// The fallback for funYearQuarter, with its own error text.
        /// </summary>
        [Serializable]
        internal sealed class YearQuarterDefault : FSharpFunc<Unit, Cell>
        {
            [DebuggerNonUserCode]
            internal YearQuarterDefault()
            {
            }

            internal static readonly YearQuarterDefault Instance = new YearQuarterDefault();

            public override Cell Invoke(Unit unit)
            {
                return Cell.NewError("Cannot get year and quarter");
            }
        }

        /// <summary>
        /// A predicate for the include-list dates that count: true only for a Monday-to-Friday date
        /// within [dateTimeA, dateTimeB], both ends included.
        /// </summary>
        [Serializable]
        internal sealed class WorkdayInRangePredicate : FSharpFunc<DateTime, bool>
        {
            public DateTime dateTimeA;

            public DateTime dateTimeB;

            [DebuggerNonUserCode]
            internal WorkdayInRangePredicate(DateTime start, DateTime end)
            {
                dateTimeA = start;
                dateTimeB = end;
            }

            public override bool Invoke(DateTime date)
            {
                if (FunctionsDateTime.IsDateInRange(dateTimeA, dateTimeB, date))
                {
                    return !FunctionsDateTime.IsWeekendDate(date);
                }
                return false;
            }
        }

        /// <summary>
        /// Wraps Helper.isOADate as an F# function, so that isValidDate can be invoked like the
        /// other FSharpFunc values; one shared instance serves every call.
        /// </summary>
        [Serializable]
        internal sealed class OleDateValidator : FSharpFunc<decimal, bool>
        {
            [DebuggerNonUserCode]
            internal OleDateValidator()
            {
            }

            internal static readonly OleDateValidator Instance = new OleDateValidator();

            public override bool Invoke(decimal value)
            {
                return Morph.FSContracts.Helper.isOADate(value);
            }
        }

        /// <summary>
        /// Returns false for null, empty and whitespace-only strings; SplitAndTrimNonBlank filters
        /// its trimmed lines with it.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankPredicate : FSharpFunc<string, bool>
        {
            [DebuggerNonUserCode]
            internal NonBlankPredicate()
            {
            }

            internal static readonly NonBlankPredicate Instance = new NonBlankPredicate();

            public override bool Invoke(string text)
            {
                return !string.IsNullOrWhiteSpace(text);
            }
        }


    }
}
