using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.Engine.Types;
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
}
