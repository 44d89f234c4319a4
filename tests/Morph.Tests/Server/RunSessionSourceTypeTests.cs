using System;
using Morph.Server.FSLogic.Models;
using Xunit;

namespace Morph.Tests.Server;

// Computations are counted and found by their source (a task, a catalog item ...): two sources built apart must be
// equal exactly when they name the same thing.
public class RunSessionSourceTypeTests
{
    [Fact]
    public void Sources_are_equal_by_case_and_fields()
    {
        var id = Guid.NewGuid();
        Assert.Equal(RunSessionSourceType.NewRegularTask(id), RunSessionSourceType.NewRegularTask(id));
        Assert.Equal(RunSessionSourceType.NewRegularTask(id).GetHashCode(), RunSessionSourceType.NewRegularTask(id).GetHashCode());
        Assert.NotEqual(RunSessionSourceType.NewRegularTask(id), RunSessionSourceType.NewRegularTask(Guid.NewGuid()));
        Assert.NotEqual(RunSessionSourceType.NewRegularTask(id), RunSessionSourceType.NewCatalog(id, "Dataset"));
        Assert.NotEqual(RunSessionSourceType.NewCatalog(id, "Dataset"), RunSessionSourceType.NewCatalog(id, "Metric"));
    }
}
