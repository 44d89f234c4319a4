using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The hidden test actions' runners as the dispatch calls them (TestActionHandlers).
public class TestActionRunnerTests
{
    [Fact]
    public async Task Test_action_A_yields_no_columns_and_no_warnings()
    {
        var result = await TestActionHandlers.RunTestA(new EvaluationContext(null, null, CancellationToken.None, null, "test"), new TestAAction());

        Assert.Empty(result.Fields);
        Assert.Empty(result.Warnings);
    }

    // The Test action's large sample: two constant columns of 200 million rows, none of them held in memory.
    [Fact]
    public void Test_action_gives_the_rows_of_the_named_sample_table()
    {
        var action = new TestAction { DatasetName = "5 columns (200M rows)" };
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);

        var result = DispatchedRunnerTests.Dispatch(action, new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test"));

        Assert.Equal(new[] { "text2", "number2" }, System.Array.ConvertAll(result.Fields, f => f.Name));
        Assert.Equal(200 * 1000 * 1000, result.Fields[0].Length);
        Assert.Equal(Cell.NewText("this is a sample text value 1234"), result.Fields[0][199999999]);
        Assert.Equal(Cell.NewNumber(123456789m), result.Fields[1][0]);
    }
}
