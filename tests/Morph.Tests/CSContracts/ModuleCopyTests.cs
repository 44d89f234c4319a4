using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.Engine;
using Xunit;

namespace Morph.Tests.CSContracts;

// The desktop's module bar copies and clones a module as XML (010 ModuleBarControl.CopyModule: the module saved under
// its schema's URI, an absolute URI, into an XDocument) and pastes it by reading the text into
// a new module (PasteModule), relinking each two-table action by its second table's name.
public class ModuleCopyTests
{
    [Fact]
    public void A_module_copied_as_the_module_bar_copies_it_is_pasted_with_its_tables_links_and_parameters()
    {
        var module = new Project().StartModule;
        module.Parameters.Add(new TextParameter { Name = "Region", Value = "North" });
        var a = new Table("A");
        var b = new Table("B");
        module.Groups[0].Tables.Add(a);
        module.Groups[0].Tables.Add(b);
        a.Actions.Add(new SandboxAction());
        b.Actions.Add(new SandboxAction());
        var lookup = new LookupAction();
        b.Actions.Add(lookup);
        lookup.SecondTable = a;

        var doc = new XDocument();
        doc.Add(module.Save("http://schemas.example/Module.xsd"));
        var copy = new Module();
        copy.Read(XDocument.Parse(doc.ToString()).Root);
        var copiedLookup = copy.Tables.FindByKey("B").Actions[1];
        copiedLookup.SecondTable = copy.Tables.FindByKey(copiedLookup.SecondTableName);

        Assert.Equal(new[] { "A", "B" }, copy.Tables.Names.OrderBy(n => n));
        Assert.Same(copy.Tables.FindByKey("A"), copiedLookup.SecondTable);
        Assert.Equal("North", copy.Parameters.FindByName("Region").Value);
    }

    // A call runs a clone of the called module (015 CallActionHelpers.LoadCallableModel: Module.Clone); its derived
    // table and its lookup use the clone's own tables.
    [Fact]
    public async Task The_module_a_call_runs_is_a_clone_whose_actions_use_the_clones_tables()
    {
        var project = new Project();
        var caller = new Table("T");
        project.StartModule.Groups[0].Tables.Add(caller);
        var call = new CallAction { UseDefaultResultTable = true, Mode = CallMode.ReturnResultTable };
        call.CallableUnitDefinition = new CallableUnitDefinition { Type = CallableUnitType.Module, ModuleName = new TypifiedText("Sub", TypifiedTextType.Text) };
        caller.Actions.Add(call);
        var sub = new Module("Sub");
        sub.Groups.Add(new Group("G"));
        project.Modules.Add(sub);
        var a = new Table("A");
        var d = new Table("D");
        sub.Groups[0].Tables.Add(a);
        sub.Groups[0].Tables.Add(d);
        a.Actions.Add(new SandboxAction());
        var derive = new DeriveTableAction();
        d.Actions.Add(derive);
        derive.SourceTable = a;
        var lookup = new LookupAction();
        d.Actions.Add(lookup);
        lookup.SecondTable = a;
        sub.ResultTable = FSharpOption<Table>.Some(d);
        Table[] used = null;
        var runModule = FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>.FromConverter(model =>
        {
            var table = model.ExpectedResult.Value;
            used = new[] { ((DeriveTableAction)table.Actions[0]).SourceTable, table.Actions[1].SecondTable, table.Module.FindTableByName("A") };
            throw new OperationCanceledException();
        });

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => CallActionHelpers.RunCallAsTask(runModule,
            new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test"), call));

        Assert.NotSame(a, used[2]);
        Assert.Same(used[2], used[0]);
        Assert.Same(used[2], used[1]);
    }
}
