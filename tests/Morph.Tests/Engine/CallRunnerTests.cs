using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The Call runner as the dispatch calls it. The dispatch hands it the run session's module runner (ValidateModelAsync),
// which needs a licensed session; here the module run gives each table of the called module a one-column output
// named after the table and returns the table the call selected.
public class CallRunnerTests
{
    private static Table NewTable(string name)
    {
        var table = new Table(name);
        table.Actions.Add(new DeriveTableAction());
        return table;
    }

    private static FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> RunModule() =>
        FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>.FromConverter(model =>
        {
            foreach (var table in model.Tables)
                table.Actions.Last().FirstOutput.Dataset = new Dataset(new[] { new Field(table.Name, new UncompressedColumn(new[] { Cell.NewText("x") })) });
            return Task.FromResult(Tuple.Create(false, Array.Empty<Error>(), Array.Empty<Warning>(), model.ExpectedResult));
        });

    /// <summary>A call of module "Sub" (tables First and Result) from table T of the start module.</summary>
    private static (CallAction Call, Module Sub, EvaluationContext Context) Place(CallAction call)
    {
        var project = new Project();
        var caller = new Table("T");
        project.StartModule.Groups[0].Tables.Add(caller);
        call.CallableUnitDefinition = new CallableUnitDefinition { Type = CallableUnitType.Module, ModuleName = new TypifiedText("Sub", TypifiedTextType.Text) };
        call.Mode = CallMode.ReturnResultTable;
        caller.Actions.Add(call);
        call.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("Id", new UncompressedColumn(new[] { Cell.NewNumber(1m) })) }) };
        var sub = new Module("Sub");
        sub.Groups.Add(new Group("G"));
        sub.Groups[0].Tables.Add(NewTable("First"));
        sub.Groups[0].Tables.Add(NewTable("Result"));
        project.Modules.Add(sub);
        return (call, sub, new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test"));
    }

    [Fact]
    public async Task A_call_for_the_default_result_table_returns_the_called_modules_result_table()
    {
        var (call, sub, context) = Place(new CallAction { UseDefaultResultTable = true });
        sub.ResultTable = FSharpOption<Table>.Some(sub.Groups[0].Tables[1]);

        var result = await CallActionHelpers.RunCallAsTask(RunModule(), context, call);

        Assert.Equal(new[] { "Result" }, result.Fields.Select(f => f.Name));
    }

    [Fact]
    public async Task A_call_for_a_table_the_called_module_lacks_fails_with_that_tables_name()
    {
        var (call, _, context) = Place(new CallAction { UseDefaultResultTable = false, ResultTableName = "Missing" });

        var error = await Assert.ThrowsAnyAsync<Exception>(() => CallActionHelpers.RunCallAsTask(RunModule(), context, call));

        Assert.Contains("\"Missing\"", error.Message);
    }

    // "Capture errors": the called module's errors become the rows of the result instead of failing the call
    // (the two column names are hidden strings here).
    [Fact]
    public async Task A_call_capturing_errors_gives_the_called_modules_errors_as_rows()
    {
        var (call, _, context) = Place(new CallAction());
        call.Mode = CallMode.CaptureErrors;
        var failing = FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>.FromConverter(model =>
            Task.FromResult(Tuple.Create(false, new[] { new Error("boom") }, Array.Empty<Warning>(), (FSharpOption<Table>)null)));

        var result = await CallActionHelpers.RunCallAsTask(failing, context, call);

        Assert.Equal(2, result.Fields.Length);
        Assert.Equal(Cell.NewText("boom"), Assert.Single(Enumerable.Range(0, result.Fields[0].Length).Select(i => result.Fields[0][i])));
    }
}
