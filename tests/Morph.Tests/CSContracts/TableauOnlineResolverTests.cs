using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Xunit;

namespace Morph.Tests.CSContracts;

// The Tableau Online resolver sends its first request to the Tableau Online host, so a resolution cancelled
// before it starts ends as cancelled, not as a failed request.
public sealed class TableauOnlineResolverTests
{
    [Fact]
    public async Task A_cancelled_resolution_is_reported_as_cancelled()
    {
        using var cancellation = new CancellationTokenSource();
        cancellation.Cancel();

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            TableauOnlineResolver.ResolveAsync(new TableauOnlineResolver.Credentials("user@example.com", "secret"), cancellation.Token));
    }
}
