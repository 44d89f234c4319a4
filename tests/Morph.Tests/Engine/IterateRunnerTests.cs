using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The Iterate, IterateTable, IterateColumn and Repeat runners as the dispatch calls them. The dispatch hands them the run
// session's module runner (RunModelAsync), which needs a licensed session; here the module run is the
// function given to the runner, which notes what the called module was given for each row.
public class IterateRunnerTests
{
    private static Dataset Cities() =>
        new Dataset(new[] { new Field("City", new UncompressedColumn(new[] { Cell.NewText("Oslo"), Cell.NewText("Rome") })) });

    /// <summary>A project whose start module holds the action and whose module "Sub" has a text parameter P and one table.</summary>
    private static EvaluationContext Place(ActionBase action)
    {
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        var sub = new Module("Sub");
        sub.Parameters.Add(new TextParameter("P", "none"));
        var subTable = new Table("R");
        sub.Groups.Add(new Group("G"));
        sub.Groups[0].Tables.Add(subTable);
        subTable.Actions.Add(new TestAAction());
        project.Modules.Add(sub);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = Cities() };
        return new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test");
    }

    private static FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> Noting(List<(Cell value, Dataset input)> seen) =>
        FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>.FromConverter(model =>
        {
            seen.Add((model.Parameters.FindByName("P").ResultOverride.Value, model.InputDataset?.Value));
            return Task.FromResult(Tuple.Create(false, Array.Empty<Error>(), Array.Empty<Warning>(), (FSharpOption<Table>)null));
        });

    private static CallableUnitDefinition SubModule() =>
        new CallableUnitDefinition { Type = CallableUnitType.Module, ModuleName = new TypifiedText("Sub", TypifiedTextType.Text) };

    [Fact]
    public async Task Iterate_runs_the_module_once_per_row_with_the_column_value_and_passes_the_input_through()
    {
        var action = new IterateAction { CallableUnitDefinition = SubModule(), IterationMode = IterationMode.Iterate };
        action.CallParameters.Add(new CallParameter("P", "City"));
        var context = Place(action);
        var seen = new List<(Cell value, Dataset input)>();

        var result = await Iterate.RunIterateAction(Noting(seen), context, action);

        Assert.Equal(new[] { Cell.NewText("Oslo"), Cell.NewText("Rome") }, seen.Select(s => s.value));
        Assert.Equal(new[] { "City" }, result.Fields.Select(f => f.Name));
        Assert.Equal(2, result.Fields[0].Length);
    }

    [Fact]
    public async Task Iterate_reads_a_parameter_the_call_parameters_box_gives_as_a_column()
    {
        var action = new IterateAction { CallableUnitDefinition = SubModule(), IterationMode = IterationMode.Iterate };
        action.CallParameters.Add(new CallParameter("P", new TypifiedText("City", TypifiedTextType.Column)));
        var seen = new List<(Cell value, Dataset input)>();

        await Iterate.RunIterateAction(Noting(seen), Place(action), action);

        Assert.Equal(new[] { Cell.NewText("Oslo"), Cell.NewText("Rome") }, seen.Select(s => s.value));
    }

    [Fact]
    public async Task Iterate_table_gives_the_module_the_second_input_on_every_row()
    {
        var action = new IterateTableAction { CallableUnitDefinition = SubModule(), IterationMode = IterationMode.Iterate };
        action.CallParameters.Add(new CallParameter("P", "City"));
        var context = Place(action);
        var other = new Dataset(new[] { new Field("Id", new UncompressedColumn(new[] { Cell.NewNumber(7m) })) });
        action.SecondInput = new ActionMetaDataset(null) { Dataset = other };
        var seen = new List<(Cell value, Dataset input)>();

        await Iterate.RunIterateTableAction(Noting(seen), context, action);

        Assert.Equal(new[] { Cell.NewText("Oslo"), Cell.NewText("Rome") }, seen.Select(s => s.value));
        Assert.All(seen, s => Assert.Same(other, s.input));
    }

    [Fact]
    public async Task Iterate_column_hands_each_column_not_excluded_to_the_module_under_the_column_name()
    {
        var action = new IterateColumnAction { CallableUnitDefinition = SubModule(), IterationMode = IterationMode.Iterate, ColumnName = "Value", ExcludeColumns = true };
        action.ExcludeColumnNames.Add("Id");
        var context = Place(action);
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Id", new UncompressedColumn(new[] { Cell.NewNumber(1m) })),
                new Field("A", new UncompressedColumn(new[] { Cell.NewText("a") })),
                new Field("B", new UncompressedColumn(new[] { Cell.NewText("b") })),
            }),
        };
        var handed = new List<(string name, Cell first)>();
        var run = FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>.FromConverter(model =>
        {
            Field field = Assert.Single(model.InputDataset.Value.Fields);
            handed.Add((field.Name, field[0]));
            return Task.FromResult(Tuple.Create(false, Array.Empty<Error>(), Array.Empty<Warning>(), (FSharpOption<Table>)null));
        });

        var result = await IterateColumn.Run(run, context, action);

        Assert.Equal(new[] { ("Value", Cell.NewText("a")), ("Value", Cell.NewText("b")) }, handed);
        // Without appending, the input comes back as it was.
        Assert.Equal(new[] { "Id", "A", "B" }, result.Fields.Select(f => f.Name));
    }

    [Fact]
    public async Task Repeat_until_empty_feeds_each_run_the_last_result_and_appends_all_results()
    {
        var action = new RepeatAction
        {
            CallableUnitDefinition = SubModule(),
            RepeatType = RepeatType.RepeatUntil,
            UntilRepeatMode = UntilRepeatMode.AppendAndReturnAllResults,
        };
        var context = Place(action);
        var inputs = new List<Dataset>();
        int runs = 0;
        // Each run returns one row fewer: 2, 1, then none, which ends the repeat.
        var run = FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>.FromConverter(model =>
        {
            inputs.Add(model.InputDataset?.Value);
            Table result = model.Tables[0];
            Cell[] cells = Enumerable.Range(0, 2 - runs).Select(i => Cell.NewNumber(10m * runs + i)).ToArray();
            result.Actions[0].FirstOutput.Dataset = new Dataset(new[] { new Field("N", new UncompressedColumn(cells)) });
            runs++;
            return Task.FromResult(Tuple.Create(false, Array.Empty<Error>(), Array.Empty<Warning>(), FSharpOption<Table>.Some(result)));
        });

        var fields = (await Repeat.Run(run, context, action)).Fields;

        Assert.Equal(3, runs);
        Assert.Equal(new[] { "City" }, inputs[0].Fields.Select(f => f.Name));
        Assert.Equal(new[] { "N" }, inputs[1].Fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewNumber(0m), Cell.NewNumber(1m), Cell.NewNumber(10m) }, Enumerable.Range(0, 3).Select(i => fields[0][i]));
    }

    [Fact]
    public async Task Iterate_and_append_results_puts_each_row_value_beside_the_rows_its_run_returned()
    {
        var action = new IterateAction { CallableUnitDefinition = SubModule(), IterationMode = IterationMode.IterateAndAppendResults, UseDefaultResultTable = true };
        action.CallParameters.Add(new CallParameter("P", "City"));
        var context = Place(action);
        // Each run returns two rows.
        var run = FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>.FromConverter(model =>
        {
            Table result = model.Tables[0];
            result.Actions[0].FirstOutput.Dataset = new Dataset(new[] { new Field("N", new UncompressedColumn(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m) })) });
            return Task.FromResult(Tuple.Create(false, Array.Empty<Error>(), Array.Empty<Warning>(), FSharpOption<Table>.Some(result)));
        });

        var fields = (await Iterate.RunIterateAction(run, context, action)).Fields;

        Assert.Equal(new[] { "City", "N" }, fields.Select(f => f.Name));
        Assert.Equal(new[] { "Oslo", "Oslo", "Rome", "Rome" }, Enumerable.Range(0, 4).Select(i => fields[0][i].Content));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(1m), Cell.NewNumber(2m) }, Enumerable.Range(0, 4).Select(i => fields[1][i]));
    }

    // A called module with several tables returns its result table (Module.ResultTable) for "default result table".
    [Fact]
    public async Task Iterate_and_append_results_of_a_module_with_several_tables_takes_its_result_table()
    {
        var action = new IterateAction { CallableUnitDefinition = SubModule(), IterationMode = IterationMode.IterateAndAppendResults, UseDefaultResultTable = true };
        action.CallParameters.Add(new CallParameter("P", "City"));
        var context = Place(action);
        Module sub = context.Model.Project.Modules.FindModule("Sub");
        var other = new Table("Other");
        other.Actions.Add(new TestAAction());
        sub.Groups[0].Tables.Add(other);
        sub.ResultTable = FSharpOption<Table>.Some(sub.Groups[0].Tables[0]);
        var run = FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>.FromConverter(model =>
        {
            Table result = model.ExpectedResult.Value;
            result.Actions[0].FirstOutput.Dataset = new Dataset(new[] { new Field(result.Name, new UncompressedColumn(new[] { Cell.NewNumber(1m) })) });
            return Task.FromResult(Tuple.Create(false, Array.Empty<Error>(), Array.Empty<Warning>(), model.ExpectedResult));
        });

        var fields = (await Iterate.RunIterateAction(run, context, action)).Fields;

        Assert.Equal(new[] { "City", "R" }, fields.Select(f => f.Name));
    }

    // Appending, each column's run gives its own number of rows; the shorter results are padded with empty cells
    // (ColumnCombinator.addColumns of the result column and a constant column).
    [Fact]
    public async Task Iterate_column_and_append_results_pads_the_shorter_results_with_empty_cells()
    {
        var action = new IterateColumnAction { CallableUnitDefinition = SubModule(), IterationMode = IterationMode.IterateAndAppendResults, ColumnName = "Value", UseDefaultResultTable = true };
        var context = Place(action);
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { new Field("A", new UncompressedColumn(new[] { Cell.NewNumber(3m) })), new Field("B", new UncompressedColumn(new[] { Cell.NewNumber(1m) })) }),
        };
        // The run of a column returns as many rows as the column's value says.
        var run = FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>.FromConverter(model =>
        {
            Table result = model.Tables[0];
            int rows = (int)((Cell.Number)model.InputDataset.Value.Fields[0][0]).Item;
            Cell[] cells = Enumerable.Range(0, rows).Select(i => Cell.NewText("r" + i)).ToArray();
            result.Actions[0].FirstOutput.Dataset = new Dataset(new[] { new Field("Value", Compression.compressCells(CancellationToken.None, cells)) });
            return Task.FromResult(Tuple.Create(false, Array.Empty<Error>(), Array.Empty<Warning>(), FSharpOption<Table>.Some(result)));
        });

        var fields = (await IterateColumn.Run(run, context, action)).Fields;

        Assert.Equal(new[] { "A", "B" }, fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewText("r0"), Cell.NewText("r1"), Cell.NewText("r2") }, Enumerable.Range(0, 3).Select(i => fields[0][i]));
        Assert.Equal(new[] { Cell.NewText("r0"), Cell.Nothing, Cell.Nothing }, Enumerable.Range(0, 3).Select(i => fields[1][i]));
    }

    // "Continue" on failure: a row whose run fails does not stop the iteration; the input comes back with a
    // status column beside it holding the run's error as an error cell (its name is a hidden string here).
    [Fact]
    public async Task Iterate_set_to_continue_runs_every_row_and_notes_the_failed_run_beside_its_row()
    {
        var action = new IterateAction { CallableUnitDefinition = SubModule(), IterationMode = IterationMode.Iterate, FailureOption = IterationFailureOption.Continue };
        action.CallParameters.Add(new CallParameter("P", "City"));
        var context = Place(action);
        int runs = 0;
        var run = FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>.FromConverter(model =>
        {
            Error[] errors = runs++ == 0 ? new[] { new Error("bad row") } : Array.Empty<Error>();
            return Task.FromResult(Tuple.Create(false, errors, Array.Empty<Warning>(), (FSharpOption<Table>)null));
        });

        var fields = (await Iterate.RunIterateAction(run, context, action)).Fields;

        Assert.Equal(2, runs);
        Assert.Equal(2, fields.Length);
        Assert.Equal(new[] { Cell.NewError("bad row"), Cell.Nothing }, Enumerable.Range(0, 2).Select(i => fields[1][i]));
    }

    // "Fail after" a number of iterations: a repeat that would run once more fails naming the module.
    [Fact]
    public async Task Repeat_fails_naming_the_module_when_it_would_run_past_its_iteration_limit()
    {
        var action = new RepeatAction
        {
            CallableUnitDefinition = SubModule(),
            RepeatType = RepeatType.RepeatUntil,
            UntilRepeatMode = UntilRepeatMode.DontReturnResult,
            UseFailAfterIterations = true,
            FailAfterIterations = new TypifiedNumber("2", TypifiedNumberType.Number),
        };
        var context = Place(action);
        int runs = 0;
        // Every run returns a row, so the repeat never ends on its own.
        var run = FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>.FromConverter(model =>
        {
            if (runs == 5) throw new InvalidOperationException("the limit did not stop the repeat");
            Table result = model.Tables[0];
            result.Actions[0].FirstOutput.Dataset = new Dataset(new[] { new Field("N", new UncompressedColumn(new[] { Cell.NewNumber(runs++) })) });
            return Task.FromResult(Tuple.Create(false, Array.Empty<Error>(), Array.Empty<Warning>(), FSharpOption<Table>.Some(result)));
        });

        var error = await Assert.ThrowsAnyAsync<Exception>(() => Repeat.Run(run, context, action));

        Assert.Equal(2, runs);
        Assert.Contains("'Sub'", error.Message);
    }
}
