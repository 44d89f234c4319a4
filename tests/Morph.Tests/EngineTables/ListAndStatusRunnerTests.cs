using System;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.EngineTables;

/// <summary>
/// The create list, remove empty rows, match, status and calendar runners, called as the dispatch
/// calls them, with the modes the project file saves.
/// </summary>
public class ListAndStatusRunnerTests
{
    private static ColumnBase Compressed(Cell[] cells) => Compression.compressCells(CancellationToken.None, cells);

    private static EvaluationContext NewContext() => new EvaluationContext(null, null, CancellationToken.None, null, "test");

    private static ActionMetaDataset Input(params Field[] fields) => new ActionMetaDataset(null) { Dataset = new Dataset(fields) };

    private static Cell[] Column(Field[] fields, string name)
    {
        var result = new Dataset(fields);
        var field = result.GetField(name);
        return Enumerable.Range(0, result.Length).Select(i => field[i]).ToArray();
    }

    [Fact]
    public void Create_list_in_two_columns_appends_both_value_columns()
    {
        var action = new CreateListAction { Mode = CreateListMode.TwoColumns, ColumnName = "Code", ColumnName2 = "Label" };
        action.Values.Add(new CreateListItem("a", "one"));
        action.Values.Add(new CreateListItem("b", "two"));
        action.FirstInput = Input(new Field("X", Compressed(new[] { Cell.NewText("x"), Cell.NewText("y") })));

        var fields = CreateListBuilder.CreateList(NewContext(), action);

        Assert.Equal(new[] { "X", "Code", "Label" }, fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewText("a"), Cell.NewText("b") }, Column(fields, "Code"));
        Assert.Equal(new[] { Cell.NewText("one"), Cell.NewText("two") }, Column(fields, "Label"));
    }

    [Fact]
    public void Remove_empty_rows_counts_whitespace_as_empty_and_keeps_the_middle()
    {
        var action = new RemoveEmptyRowsAction
        {
            Mode = RemoveEmptyRowsMode.EmptyOrWhitespace,
            RemoveTop = true,
            RemoveBetweenFirstAndLastNonEmpty = false,
            RemoveBottom = true,
        };
        action.FirstInput = Input(new Field("A", Compressed(new[]
        {
            Cell.NewText("  "), Cell.NewText("a"), Cell.Nothing, Cell.NewText("b"), Cell.NewText(" "),
        })));

        var fields = RemoveEmptyRowsActionExecutor.RemoveEmptyRows(NewContext(), action);

        Assert.Equal(new[] { Cell.NewText("a"), Cell.Nothing, Cell.NewText("b") }, Column(fields, "A"));
    }

    [Fact]
    public void Match_contains_puts_the_lookup_value_and_empties_the_rest()
    {
        var action = new MatchAction
        {
            ColumnName = "Name",
            LookupColumnName = "Fruit",
            MatchMode = MatchMode.Contains,
            NoMatchOption = NoMatchOption.MakeEmpty,
        };
        action.FirstInput = Input(new Field("Name", Compressed(new[] { Cell.NewText("apple pie"), Cell.NewText("banana"), Cell.NewText("Pear tart") })));
        action.SecondInput = Input(new Field("Fruit", Compressed(new[] { Cell.NewText("apple"), Cell.NewText("pear") })));

        var result = MatchFunctions.ExecuteMatch(NewContext(), action);

        Assert.Equal(new[] { Cell.NewText("apple"), Cell.Nothing, Cell.NewText("pear") }, Column(result.Fields, "Name"));
    }

    // Fuzzy: the closest lookup value within the edit distance (Damerau-Levenshtein: a swap of neighbours is one step),
    // compared in lower case; a value farther off keeps its original with KeepOriginal.
    [Fact]
    public void Match_fuzzy_puts_the_closest_lookup_value_within_the_edit_distance()
    {
        var action = new MatchAction
        {
            ColumnName = "Name",
            LookupColumnName = "Fruit",
            MatchMode = MatchMode.Fuzzy,
            EditDistance = 1,
            NoMatchOption = NoMatchOption.KeepOriginal,
        };
        action.FirstInput = Input(new Field("Name", Compressed(new[] { Cell.NewText("aple"), Cell.NewText("PERA"), Cell.NewText("bnanaa") })));
        action.SecondInput = Input(new Field("Fruit", Compressed(new[] { Cell.NewText("apple"), Cell.NewText("pear"), Cell.NewText("banana") })));

        var result = MatchFunctions.ExecuteMatch(NewContext(), action);

        Assert.Equal(new[] { Cell.NewText("apple"), Cell.NewText("pear"), Cell.NewText("bnanaa") }, Column(result.Fields, "Name"));
    }

    [Fact]
    public void Status_in_text_mode_reports_the_text_and_passes_the_table_through()
    {
        var action = new StatusAction { Mode = StatusMode.Text, Text = "done", ShowNotification = true };
        action.FirstInput = Input(new Field("A", Compressed(new[] { Cell.NewText("a") })));
        Tuple<bool, string> reported = null;
        var report = FuncConvert.FromFunc<bool, string, Unit>((show, text) => { reported = Tuple.Create(show, text); return null; });

        var result = Status.status(NewContext(), report, action);

        Assert.Equal(Tuple.Create(true, "done"), reported);
        Assert.Equal(new[] { "A" }, result.Fields.Select(f => f.Name));
    }

    // A status text typed over lines (saved with "\r\n" by the desktop) is reported on one line, on any platform.
    [Fact]
    public void Status_text_over_lines_is_reported_on_one_line()
    {
        var action = new StatusAction { Mode = StatusMode.Text, Text = "done\r\nall", ShowNotification = true };
        action.FirstInput = Input(new Field("A", Compressed(new[] { Cell.NewText("a") })));
        string reported = null;
        var report = FuncConvert.FromFunc<bool, string, Unit>((show, text) => { reported = text; return null; });

        Status.status(NewContext(), report, action);

        Assert.Equal("done all", reported);
    }

    [Fact]
    public void Calendar_builds_the_chosen_columns_named_by_their_labels()
    {
        var action = new CalendarAction();
        action.FromDate.Type = CalendarDateType.Today;
        action.ToDate.Type = CalendarDateType.Today;
        action.Columns = new CalendarColumnCollection { CalendarColumn.Day, CalendarColumn.WeekendFlag, CalendarColumn.FormattedDate };
        var today = DateTime.Now.Date;

        var fields = Calendar.BuildFields(action);
        if (DateTime.Now.Date != today) { today = DateTime.Now.Date; fields = Calendar.BuildFields(action); }

        Assert.Equal(new[] { "Day", "Weekend flag", "Formatted date" }, fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewNumber(today.Day) }, Column(fields, "Day"));
        Assert.Equal(new[] { Cell.NewBoolean(today.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) }, Column(fields, "Weekend flag"));
        // The default format, d/M/yy as its label and the documentation name it.
        Assert.Equal(new[] { Cell.NewText(today.ToString("d/M/yy", System.Globalization.CultureInfo.InvariantCulture)) }, Column(fields, "Formatted date"));
    }
}
