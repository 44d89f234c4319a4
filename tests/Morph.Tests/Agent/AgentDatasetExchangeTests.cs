// An input dataset the agent stages from one of its files (003 AgentRpcController.CreateInputDatasetTicketFromLocalFile
// -> 021 AgentLocalDatasetExchangeStore) and that a run of the same space opens by its ticket
// (003 AgentDatasetExchangeTicketResolver, agt. tickets answered by the agent's own store).
using System;
using System.IO;
using System.Threading.Tasks;
using Morph.Agent.Services;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using Xunit;

namespace Morph.Tests.Agent;

public class AgentDatasetExchangeTests
{
    [Fact]
    public async Task A_staged_file_opens_by_its_ticket_in_its_own_space_only_and_stays_after_dismissal()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dset");
        File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4 });
        try
        {
            IAgentLocalDatasetExchangeStore store = new AgentLocalDatasetExchangeStore();
            var resolver = new AgentDatasetExchangeTicketResolver(store, null, null);
            var ticket = await store.PutLocalFileAsync(path, estimatedSizeHint: null, securityValue: "Sales", ttl: DatasetExchangeDefaults.TicketTtl, cancellationToken: default);

            Assert.StartsWith("agt.", ticket);
            await using (var container = await resolver.OpenReadAsync(ticket, "Sales", default))
            {
                var read = new MemoryStream();
                await container.Stream.CopyToAsync(read);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, read.ToArray());
                Assert.Equal(4, container.EstimatedSize);
            }
            await using (var otherSpace = await resolver.OpenReadAsync(ticket, "Marketing", default))
                Assert.True(otherSpace.IsNotFound);

            await resolver.DismissAsync(ticket, "Sales", default);
            await using (var dismissed = await resolver.OpenReadAsync(ticket, "Sales", default))
                Assert.True(dismissed.IsNotFound);
            Assert.True(File.Exists(path));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
