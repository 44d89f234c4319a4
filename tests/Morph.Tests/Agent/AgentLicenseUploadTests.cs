// The server hands its licence key to an agent as a chunked upload (021 RemoteComputingAgentProxy
// AgentManagement.LicenseInstall -> 003 AgentIncomingStreamingRpcController.UploadLicenseStream), which the
// agent gives to the engine's licensing service (021 LicenseAgentProvider).
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Morph.Agent.RPCControllers;
using Morph.AgentContracts.Grpc.Streaming;
using Morph.AgentContracts.RPCModels;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Xunit;

namespace Morph.Tests.Agent;

// The licensing service is one per process: the tests that set it up run one after another.
[Collection("Licensing service")]
public class AgentLicenseUploadTests
{
    [Fact]
    public async Task A_key_the_licensing_service_cannot_read_is_refused_with_its_message()
    {
        var configuration = new AgentConfigurationService();
        configuration.Configure("3f2504e0-4f89-11d3-9a0c-0305e82c3301", otherLogsFolder: null);
        var controller = new AgentIncomingStreamingRpcController(new LicenseAgentProvider(configuration), null, null);
        var chunks = ChunkedStreamHelper.ChunkStreamAsync(
            new MemoryStream(Encoding.ASCII.GetBytes("not a licence key")),
            (data, metadata) => new LicenseUploadChunk { Data = data, Metadata = metadata },
            new LicenseUploadMetadata());

        var response = await controller.UploadLicenseStream(chunks);

        Assert.False(response.IsValid);
        Assert.Contains("licence key", response.Message);
    }
}
