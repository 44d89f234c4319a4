using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Network;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.FSContracts.LicensingTypes;
using Xunit;

namespace Morph.Tests.Engine;

// ModelServices.RunSequence gives the desktop's list of tables still to compute (TableStateBuilder) and the
// documentation's table order: a table comes after the tables it reads from, whatever the module's order. A run
// (under the desktop's free licence, as DesktopHeadlessRunTests) computes a table after the tables it reads.
[Collection("Licensing service")]
public class RunSequenceTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-run-sequence").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void A_table_comes_after_the_tables_it_reads_from()
    {
        var project = new Project();
        Module module = project.StartModule;
        var summary = new Table("Summary");
        var monthly = new Table("Monthly");
        var sales = new Table("Sales");
        module.Groups[0].Tables.Add(summary);
        module.Groups[0].Tables.Add(monthly);
        module.Groups[0].Tables.Add(sales);
        sales.Actions.Add(new SandboxAction());
        monthly.Actions.Add(new DeriveTableAction(sales));
        summary.Actions.Add(new DeriveTableAction(monthly));

        Assert.Equal(new[] { "Sales", "Monthly", "Summary" }, ModelServices.RunSequence(module).Select(t => t.Name).ToArray());
    }

    [Fact]
    public void A_table_comes_after_the_table_it_joins_and_that_table_after_the_table_it_appends()
    {
        var (module, orders, _) = JoinedTables();
        var returns = new Table("Returns");
        module.Groups[0].Tables.Add(returns);
        returns.Actions.Add(new SandboxAction());
        var append = new AppendTableAction();
        orders.Actions.Add(append);
        append.AppendTable = returns;

        Assert.Equal(new[] { "Returns", "Orders", "Sales" }, ModelServices.RunSequence(module).Select(t => t.Name).ToArray());
    }

    [Fact]
    public async Task A_run_computes_the_actions_after_a_join()
    {
        var (module, _, total) = JoinedTables();

        Assert.IsType<RunSessionState.Success>(await RunAsync(module));
        Assert.Equal(ActionState.CalculatedSuccess, total.State);
    }

    // A call runs a copy of the called module (CallActionHelpers.LoadCallableModel): its result table, derived from
    // another of its tables and given a calculated column, comes back to the caller.
    [Fact]
    public async Task A_call_returns_the_called_modules_result_table_derived_from_another_of_its_tables()
    {
        var project = new Project();
        var sub = new Module("Sub");
        sub.Groups.Add(new Group("G"));
        var source = new Table("Source");
        var result = new Table("Result");
        sub.Groups[0].Tables.Add(result);
        sub.Groups[0].Tables.Add(source);
        source.Actions.Add(Import("source", "X\n1\n"));
        result.Actions.Add(new DeriveTableAction(source));
        result.Actions.Add(new AddColumnsAction { Columns = new NameExpressionPairCollection(new[] { new NameExpressionPair("T", "3") }) });
        sub.ResultTable = FSharpOption<Table>.Some(result);
        project.Modules.Add(sub);
        var caller = new Table("Caller");
        project.StartModule.Groups[0].Tables.Add(caller);
        caller.Actions.Add(Import("caller", "Y\n5\n"));
        var call = new CallAction
        {
            CallableUnitDefinition = new CallableUnitDefinition { Type = CallableUnitType.Module, ModuleName = new TypifiedText("Sub", TypifiedTextType.Text) },
            Mode = CallMode.ReturnResultTable,
            UseDefaultResultTable = true,
        };
        caller.Actions.Add(call);
        string output = Path.Combine(_folder, "out.csv");
        caller.Actions.Add(new ExportDelimitedTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path) });

        Assert.IsType<RunSessionState.Success>(await RunAsync(project.StartModule));
        Assert.Equal(new[] { "X,T", "1,3" }, File.ReadAllLines(output));
    }

    // A disabled action is skipped: its input goes on unchanged, the empty table for the first action of a table.
    [Fact]
    public async Task A_run_skips_a_disabled_first_import_and_computes_the_actions_after_it()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = Import("sales", "Key\n1\n");
        import.EnabledState = ActionEnabledState.Disabled;
        table.Actions.Add(import);
        var add = new AddColumnsAction { Columns = new NameExpressionPairCollection(new[] { new NameExpressionPair("Flag", "1") }) };
        table.Actions.Add(add);

        Assert.IsType<RunSessionState.Success>(await RunAsync(project.StartModule));
        Assert.Equal(new[] { "Flag" }, add.FirstOutput.Dataset.Fields.Select(f => f.Name));
    }

    // Without the dataset cache (DatasetCacheMode.NoCache: morph-cmd's and the server's runs) a run keeps none of the
    // outputs it computed on the way to a table's last action.
    [Fact]
    public async Task A_run_without_the_dataset_cache_keeps_no_output_on_the_way_and_writes_the_export()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        var import = Import("sales", "Key\n1\n");
        table.Actions.Add(import);
        var add = new AddColumnsAction { Columns = new NameExpressionPairCollection(new[] { new NameExpressionPair("Flag", "1") }) };
        table.Actions.Add(add);
        string output = Path.Combine(_folder, "out.csv");
        table.Actions.Add(new ExportDelimitedTextAction { FileName = new TypifiedPath(output, TypifiedPathType.Path) });

        Assert.IsType<RunSessionState.Success>(await RunAsync(project.StartModule, DatasetCacheMode.NoCache));
        Assert.Equal(new[] { "Key,Flag", "1,1" }, File.ReadAllLines(output));
        Assert.False(import.IsOutputValid);
        Assert.False(add.IsOutputValid);
    }

    // A called module's Input action (InputAction) gives the table the caller hands in.
    [Fact]
    public async Task A_call_hands_its_table_to_the_called_modules_input_action()
    {
        var project = new Project();
        var sub = new Module("Sub");
        sub.Groups.Add(new Group("G"));
        var result = new Table("Result");
        sub.Groups[0].Tables.Add(result);
        result.Actions.Add(new InputAction());
        result.Actions.Add(new AddColumnsAction { Columns = new NameExpressionPairCollection(new[] { new NameExpressionPair("T", "3") }) });
        sub.ResultTable = FSharpOption<Table>.Some(result);
        project.Modules.Add(sub);
        var caller = new Table("Caller");
        project.StartModule.Groups[0].Tables.Add(caller);
        caller.Actions.Add(Import("caller", "Y\n5\n"));
        var call = new CallAction
        {
            CallableUnitDefinition = new CallableUnitDefinition { Type = CallableUnitType.Module, ModuleName = new TypifiedText("Sub", TypifiedTextType.Text) },
            Mode = CallMode.ReturnResultTable,
            UseDefaultResultTable = true,
        };
        caller.Actions.Add(call);

        Assert.IsType<RunSessionState.Success>(await RunAsync(project.StartModule));
        Assert.Equal(new[] { "Y", "T" }, call.FirstOutput.Dataset.Fields.Select(f => f.Name));
    }

    // A run up to an action (the desktop's "run to here") computes that action and not the ones after it.
    [Fact]
    public async Task A_run_up_to_an_action_leaves_the_actions_after_it_not_calculated()
    {
        var project = new Project();
        var table = new Table("Sales");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(Import("sales", "Key\n1\n2\n"));
        var first = new TrimTableAction { RowCount = new TypifiedNumber(1) };
        var second = new TrimTableAction { RowCount = new TypifiedNumber(1) };
        table.Actions.Add(first);
        table.Actions.Add(second);

        Assert.IsType<RunSessionState.Success>(await RunAsync(project.StartModule, mode: RunSessionMode.NewUpToAction(first)));
        Assert.Equal(ActionState.CalculatedSuccess, first.State);
        Assert.Equal(ActionState.NotCalculated, second.State);
    }

    // Editing an action (ModelServices.InvalidateDependentActions) invalidates it and what is computed from it, in its
    // table and in the tables derived from it; another table keeps its results.
    [Fact]
    public async Task Invalidating_an_action_invalidates_the_actions_computed_from_it_and_no_other()
    {
        var project = new Project();
        Module module = project.StartModule;
        var sales = new Table("Sales");
        var derived = new Table("Derived");
        var other = new Table("Other");
        module.Groups[0].Tables.Add(sales);
        module.Groups[0].Tables.Add(derived);
        module.Groups[0].Tables.Add(other);
        sales.Actions.Add(Import("sales", "Key\n1\n"));
        var edited = new TrimTableAction { RowCount = new TypifiedNumber(1) };
        sales.Actions.Add(edited);
        derived.Actions.Add(new DeriveTableAction(sales));
        other.Actions.Add(Import("other", "Key\n2\n"));
        other.Actions.Add(new TrimTableAction { RowCount = new TypifiedNumber(1) });
        Assert.IsType<RunSessionState.Success>(await RunAsync(module));

        ModelServices.InvalidateDependentActions(module, edited);

        Assert.Equal(ActionState.NotCalculated, edited.State);
        Assert.Equal(ActionState.NotCalculated, derived.Actions[0].State);
        Assert.Equal(ActionState.CalculatedSuccess, other.Actions[1].State);
    }

    private static async Task<RunSessionState> RunAsync(Module module, DatasetCacheMode cache = null, RunSessionMode mode = null)
    {
        var command = await Morph.Tests.Desktop.DesktopHeadlessRunTests.DesktopCommandAsync(module);
        command.DatasetCacheMode = cache ?? command.DatasetCacheMode;
        command.Mode = mode ?? command.Mode;
        var (result, _) = await RunSessionFactory.create(command);
        return await new RunSessionManager().RunAsync(result.ResultValue);
    }

    // Sales (first in the module) joins Orders by Key and then adds a column.
    private (Module, Table, ActionBase) JoinedTables()
    {
        var project = new Project();
        Module module = project.StartModule;
        var sales = new Table("Sales");
        var orders = new Table("Orders");
        module.Groups[0].Tables.Add(sales);
        module.Groups[0].Tables.Add(orders);
        orders.Actions.Add(Import("orders", "Key,Amount\n1,10\n"));
        sales.Actions.Add(Import("sales", "Key\n1\n2\n"));
        var join = new MergeAction { Columns = new StringCollection { "Amount" } };
        sales.Actions.Add(join);
        join.SecondTable = orders;
        join.MatchingColumns = new MatchingColumnCollection(new[] { new NamePair("Key", "Key") });
        var total = new AddColumnsAction { Columns = new NameExpressionPairCollection(new[] { new NameExpressionPair("Flag", "1") }) };
        sales.Actions.Add(total);
        return (module, orders, total);
    }

    private ImportDelimitedTextAction Import(string name, string text)
    {
        string path = Path.Combine(_folder, name + ".csv");
        File.WriteAllText(path, text);
        var import = new ImportDelimitedTextAction();
        import.InputFileDefinition = new InputFileDefinition(import, path);
        return import;
    }
}
