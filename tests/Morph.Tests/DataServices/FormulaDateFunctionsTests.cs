using System;
using System.Linq;
using Morph.DataServices.Expressions.Library.Evaluation.Functions;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.DataServices;

// The date family of the formula functions, over rows of text, as the evaluator calls it. The parser
// looks each function up in FunctionTable, whose FunctionLibrary tables stop at a hidden-string marker
// key (see FormulaModuleTests), so the functions are called directly. DATE with a blank format detects
// the format of each text through DateTimeHelper.
public class FormulaDateFunctionsTests
{
    [Fact]
    public void Date_without_a_format_detects_the_format_of_each_row()
    {
        var rows = new[] { "2024-03-31", "31.01.2024", "not a date" };

        var dates = rows.Select(t => FunctionsDateTime.funDate(Cell.NewText(t), Cell.Nothing)).ToArray();

        Assert.Equal(Cell.NewNumber(Convert.ToDecimal(new DateTime(2024, 3, 31).ToOADate())), dates[0]);
        Assert.Equal(Cell.NewNumber(Convert.ToDecimal(new DateTime(2024, 1, 31).ToOADate())), dates[1]);
        Assert.True(dates[2].IsError);
        Assert.Equal(Cell.NewNumber(2024m), FunctionsDateTime.funYear(dates[0]));
        Assert.Equal(Cell.NewText("yyyy-MM-dd"), FunctionsDateTime.funDetectFormat(Cell.NewText(rows[0])));
    }

    // The format is detected on the trimmed text, so the text with its spaces reads in it too.
    [Fact]
    public void Date_without_a_format_reads_a_text_with_spaces_around_it()
    {
        Assert.Equal(Day(2024, 3, 31), FunctionsDateTime.funDate(Cell.NewText(" 2024-03-31 "), Cell.Nothing));
    }

    // 01/02/2024 reads as 1 February and as 2 January: DATE refuses it, ISTEXTDATE still takes it.
    [Fact]
    public void A_day_and_month_that_both_fit_make_no_date()
    {
        Assert.Equal(Cell.NewError("Ambiguous date format."), FunctionsDateTime.funDate(Cell.NewText("01/02/2024"), Cell.Nothing));
        Assert.Equal(Cell.NewBoolean(true), FunctionsDateTime.funIsTextDate(Cell.NewText("01/02/2024")));
        Assert.Equal(Cell.NewBoolean(false), FunctionsDateTime.funIsTextDate(Cell.NewText("not a date")));
    }

    private static Cell Day(int year, int month, int day) => Cell.NewNumber(Convert.ToDecimal(new DateTime(year, month, day).ToOADate()));

    // 1 January 2027 is a Friday: its ISO week is the 53rd of 2026. Weeks start on Sunday.
    [Fact]
    public void Week_numbers_and_week_bounds_of_a_date()
    {
        Assert.Equal(Cell.NewText("2026,53"), FunctionsDateTime.funYearWeek(Day(2027, 1, 1)));
        Assert.Equal(Day(2026, 12, 27), FunctionsDateTime.funWeekStart(Day(2027, 1, 1)));
        Assert.Equal(Day(2027, 1, 2), FunctionsDateTime.funWeekEnd(Day(2027, 1, 1)));
    }

    // WORKDAYS counts Monday to Friday with both ends, less the listed holidays on weekdays, plus
    // the listed weekend days worked; reversed dates give a negative count.
    [Fact]
    public void Workdays_between_two_dates()
    {
        Assert.Equal(Cell.NewNumber(6m), FunctionsDateTime.funWorkdays(Day(2024, 1, 1), Day(2024, 1, 8), Cell.Nothing, Cell.Nothing));
        Assert.Equal(Cell.NewNumber(-6m), FunctionsDateTime.funWorkdays(Day(2024, 1, 8), Day(2024, 1, 1), Cell.Nothing, Cell.Nothing));
        Assert.Equal(Cell.NewNumber(6m), FunctionsDateTime.funWorkdays(Day(2024, 1, 1), Day(2024, 1, 8), Cell.NewText("20240102"), Cell.NewText("20240106")));
    }
}
